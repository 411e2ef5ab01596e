/*
 * Shows or hides the pause menu's main layout whenever Pause_Manager raises OnMenuOpen, and lets
 * buttons swap that layout out for options and back. The subscription is made in Start, so
 * Pause_Manager's Awake must already have set its instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Pause_Menu_UI : MonoBehaviour
{
    private Pause_Manager pauseManager;

    [SerializeField] private GameObject menuLayout;
    [SerializeField] private GameObject optionsLayout;

    private void Start()
    {
        pauseManager = Pause_Manager.Instance;

        if (pauseManager != null)
        {
            pauseManager.OnMenuOpen += OnMenuEvent;
        }
        else
        {
            Debug.LogWarning("PauseManager instance is null");
        }
    }

    private void OnMenuEvent(bool _isMenuOpen)
    {
        if (_isMenuOpen)
        {
            EnableMenuLayout();
        }
        else
        {
            DisableMenuLayout();
        }
    }

    private void EnableMenuLayout()
    {
        menuLayout.SetActive(true);
    }

    private void DisableMenuLayout()
    {
        menuLayout.SetActive(false);
    }


    public void OnLeavePressed()
    {
        Debug.Log("Load main menu");
    }
    

    /// <summary>
    /// Only hides the main layout; OnReturnPressed shows it again.
    /// </summary>
    public void OnOptionsPressed()
    {
        DisableMenuLayout();
    }

    public void OnReturnPressed()
    {
        EnableMenuLayout();
    }
}
