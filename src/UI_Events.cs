/*
 * Gives UI controls handlers to load a scene by name, quit the application and swap this object's
 * Image sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UI_Events : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }

    public void LoadScene(string _name)
    {
        SceneManager.LoadScene(_name);
    }

    public void Quit()
    {
        // The editor ignores Application.Quit; it closes only a built player.
        Application.Quit();
    }

    public void ChangeImage(Sprite _sprite)
    {
        GetComponent<Image>().sprite = _sprite;
        GetComponent<Image>().SetNativeSize();
    }
}
