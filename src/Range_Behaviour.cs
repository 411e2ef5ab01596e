/*
 * Persistent singleton for the shooting-range options menu: F3 toggles a panel, and while the
 * panel is open the cursor is free and the player's movement, look and action inputs are disabled.
 * Its toggle handlers set flags that range enemies and targets read through the static instance
 * (isMove, isRespawn), or forward infinite ammunition to the weapon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
public class Range_Behaviour : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later copies hand their weapon to it and then destroy themselves.
    /// </summary>
    public static Range_Behaviour instance;

    [SerializeField]
    private Ranged_Weapon_Debug ranged_weapon;
    [SerializeField]
    private GameObject panel;

    private List<InputAction> playerActions = new List<InputAction>();

    public bool isMove;
    public bool isRespawn;


    private void Awake()
    {
        // A second copy, e.g. from a reloaded scene, destroys itself. The first copy's panel is the
        // one kept; it takes the weapon of the reloaded scene's player.
        if (instance != null && instance != this)
        {
            instance.ranged_weapon = ranged_weapon;
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        // Actions are looked up by name in the project-wide action asset; a name that is not found
        // adds null, which SetPlayerInputsState skips.
        InitPlayerActions();
    }
    void Update()
    {
        if (Keyboard.current.f3Key.wasPressedThisFrame)
        {
            ToggleRangeMenu();
        }
    }

    public void ToggleRangeMenu()
    {
        // The panel flips first; cursor lock, cursor visibility and input state are then all
        // derived from its new activeInHierarchy, so the three stay in step with it.
        panel.SetActive(!panel.activeInHierarchy);
        Cursor.lockState = panel.activeInHierarchy ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = panel.activeInHierarchy;
        SetPlayerInputsState(!panel.activeInHierarchy);
    }
    /// <summary>
    /// Forwards to the current weapon, which after a scene reload is the one passed over by the
    /// discarded copy in Awake.
    /// </summary>
    public void Infinite_Ammunition(bool _bool){
        ranged_weapon.SetInfiniteAmmunition(_bool);
    }

    /// <summary>
    /// Read every frame by Range_Enemies_Behaviour to decide whether targets move.
    /// </summary>
    public void Enemy_Moving(bool _bool){
        isMove = _bool;
    }

    /// <summary>
    /// Read by Shooting_Target at the moment life reaches 0, to choose between respawning and
    /// staying down.
    /// </summary>
    public void Enemy_Respawn(bool _bool){
        isRespawn = _bool;
    }


    private void SetPlayerInputsState(bool _enable)
    {
        foreach (InputAction inputAction in playerActions)
        {
            if (inputAction != null)
            {
                if (_enable)
                {
                    inputAction.Enable();
                }
                else
                {
                    inputAction.Disable();
                }

            }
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
