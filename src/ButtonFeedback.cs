/*
 * Plays hover and click sounds through the AudioManager instance for the UI element it sits on,
 * and skips them when no instance exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonFeedback : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
{
    // Son quand la souris passe sur le bouton
    public void OnPointerEnter(PointerEventData eventData)
    {
        AudioManager.instance?.PlaySound("HoverButton", gameObject, true);
    }

    // Son quand on clique
    public void OnPointerClick(PointerEventData eventData)
    {
        AudioManager.instance?.PlaySound("ClickButton", gameObject, true);
    }
    
    /// <summary>
    /// Stops the music, then destroys the AudioSource component on the manager's own GameObject.
    /// </summary>
    public void StopMusic(){
        AudioManager.instance.StopMusic();
        Destroy(AudioManager.instance.gameObject.GetComponent<AudioSource>());
    }
}
