/*
 * Keeps one pause menu per scene: Escape toggles it (online only while in a game), and opening or
 * closing sets the static isPaused flag, frees or locks the cursor, enables or disables the
 * player's input actions and raises OnMenuOpen for listeners such as the menu layout. The
 * game-state gate is a static flag updated from the network client's state changes. The slider
 * handler stores mouse sensitivity in PlayerPrefs and raises SensiAction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Pause_Manager : MonoBehaviour
{
    [SerializeField] private GameObject menuVisual;

    public static Pause_Manager Instance { get; private set; }

    public Action<bool> OnMenuOpen;
    public Action<float> SensiAction;

    private InputAction pauseMenuAction;
    public static bool isPaused = false;
    /// <summary>
    /// Static, so the gate is shared by any later instance; it starts false until an IN_GAME state
    /// arrives.
    /// </summary>
    private static bool isEnabled = false;

    /// <summary>
    /// Filled once in Start; until then enabling or disabling inputs touches nothing.
    /// </summary>
    List<InputAction> playerActions = new();

    [SerializeField] Slider sliderComp;

    private void Awake()
    {

        // A second instance is destroyed; its OnDestroy leaves the static isPaused, the cursor and
        // player inputs to the first one.
        if (Instance != null && Instance != this)
        {

            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    void Start()
    {
        if (Online.Client.NetworkClient.GetInstance())
        {
            Online.Client.NetworkClient.GetInstance().onStateChange += EnableOnStateChange;
        }

        pauseMenuAction = InputSystem.actions.FindAction("Escape");
        InitPlayerActions();   
    }

    private void Update()
    {
        // Online, the menu opens only in a game; offline (no connection) it always does.
        if (pauseMenuAction.WasPressedThisFrame() && (isEnabled || Online.Client.NetworkClient.GetInstance()?.GetState() is null or Online.Client.NetworkClient.ClientState.DISCONNECTED))
        {
            TogglePauseMenu();
        }
    }


    void OnDestroy()
    {
        if (Instance != this) return;

        // On exit the scene is left unpaused, with a free visible cursor and all player inputs on.
        menuVisual.SetActive(false);

        isPaused = false;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        SetPlayerInputsState(true);

        if (Instance == this)
        {
            if (Online.Client.NetworkClient.GetInstance())
                Online.Client.NetworkClient.GetInstance().onStateChange -= EnableOnStateChange;
            Instance = null;
        }
    }

    private void EnableOnStateChange(Online.Client.NetworkClient.ClientState _state)
    {
        // States not listed here leave the gate as it was.
        switch (_state)
        {
            case Online.Client.NetworkClient.ClientState.DISCONNECTED:
            case Online.Client.NetworkClient.ClientState.CONNECTED:
            case Online.Client.NetworkClient.ClientState.TRYING:
            case Online.Client.NetworkClient.ClientState.IN_LOBBY:
                isEnabled = false;
                break;

            case Online.Client.NetworkClient.ClientState.IN_GAME:
                isEnabled = true;
                break;
        }
    }

    public void TogglePauseMenu()
    {

        // The sound is picked before the flag flips, so an unpaused menu plays the opening sound.
        if (!isPaused)
        {
            AudioManager.instance?.PlaySound("OpenMenu", this.gameObject);
        }
        else
        {
            AudioManager.instance?.PlaySound("CloseMenu", this.gameObject);
        }
        
        menuVisual.SetActive(!menuVisual.activeInHierarchy);
        isPaused = !isPaused;

        // Paused frees and shows the cursor; unpaused locks and hides it.
        Cursor.lockState = isPaused ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = isPaused;

        SetPlayerInputsState(!isPaused);

        OnMenuOpen?.Invoke(isPaused);
    }

    /// <summary>
    /// Unlike the toggle, OpenPauseMenu and ClosePauseMenu set a fixed state and play their sound
    /// even when already in that state.
    /// </summary>
    public void OpenPauseMenu()
    {

        AudioManager.instance?.PlaySound("OpenMenu", this.gameObject);

        menuVisual.SetActive(true);

        isPaused = true;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        SetPlayerInputsState(false);

        OnMenuOpen?.Invoke(isPaused);
    }

    public void ClosePauseMenu()
    {
        AudioManager.instance?.PlaySound("CloseMenu", this.gameObject);

        menuVisual.SetActive(false);

        isPaused = false;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        SetPlayerInputsState(true);

        OnMenuOpen?.Invoke(isPaused);
    }

    private void SetPlayerInputsState(bool _enable)
    {
        // Actions FindAction could not find are stored as null and skipped.
        foreach (InputAction action in playerActions)
        {
            if (action != null)
            {
                if (_enable)
                {
                    action.Enable();
                }
                else
                {
                    action.Disable();
                }
            }
        }
    }


    //could be put in another script wich manage options or a general options script
    public void OnSensitivityChanged()
    {
        if (sliderComp != null)
        {
            // The value is saved under "mouse_sensitivity" before listeners are told, so a
            // listener reading PlayerPrefs sees the new value.
            PlayerPrefs.SetFloat("mouse_sensitivity", sliderComp.value);
            SensiAction?.Invoke(sliderComp.value);

        } else
        {
            Debug.LogWarning("Eho le slider ne marche pas, eeehooo");
        }
           
    }

    private void InitPlayerActions()
    {
        playerActions.Add(InputSystem.actions.FindAction("Move"));
        playerActions.Add(InputSystem.actions.FindAction("Look"));
        playerActions.Add(InputSystem.actions.FindAction("Jump"));
        playerActions.Add(InputSystem.actions.FindAction("Crouch"));
        playerActions.Add(InputSystem.actions.FindAction("Sprint"));
        playerActions.Add(InputSystem.actions.FindAction("Dash"));
        playerActions.Add(InputSystem.actions.FindAction("Attack"));
        playerActions.Add(InputSystem.actions.FindAction("Interact"));
        playerActions.Add(InputSystem.actions.FindAction("Aim"));
    }
}
