/*
 * Drives the locally controlled player each frame. It samples the input actions, or a debug
 * pattern, into one InputsData and stores active frames in the prediction buffer. It then applies
 * them through Player_Movement and sends them to the server once per frame while connected. The
 * camera side applies look input, reads yaw and pitch back from the camera rig, and derives tilt,
 * crouch and slide height, dash field of view with speed lines, and head bobbing from the movement
 * state. When clientSide is false nothing is sampled or simulated, and the state comes from
 * ReceiveServerData instead.
 */
using Online.Client;
using Online.Shared.Game;
using Online.Shared.Utils;
using UnityEngine;
using UnityEngine.InputSystem;

public class Player_Controller : MonoBehaviour
{
    /// <summary>
    /// Filled in Start only if a NetworkClient exists at that moment; HandleServerSide reads it
    /// with TryGet.
    /// </summary>
    private Validator<NetworkClient> net;

    [Header("Main Settings")]
    [SerializeField] private bool clientSide = true;
    private Player_Movement movement;
    private Player_Prediction prediction;
    private Player_Movement.playerState currentState;
    /// <summary>
    /// Sets how far the camera drops: a quarter of it (0.5) when crouching, half (1.0) when
    /// sliding.
    /// </summary>
    private float characterHeight = 2.0f;
    /// <summary>
    /// Offset of the camera head target from the player root, measured once in SetupReferences.
    /// </summary>
    private Vector3 standingOffset = new Vector3();
    /// <summary>
    /// SmoothDamp velocity shared by the crouch and slide transitions.
    /// </summary>
    private Vector3 crouchVelocity = new Vector3(0, 2, 0);


    // INPUTS DATA
    private InputAction movementInput;
    private InputAction lookInput;
    private InputAction jumpInput;
    private InputAction crouchInput;
    private InputAction sprintInput;
    private InputAction dashInput;

    InputsData inputs;
    [Header("Components references")]
    [SerializeField] private Ranged_Weapon_Online rwo;
    private Transform playerModel;
    private Transform playerCamera;


    // CAMERA EFFECTS
    [Header("Camera parameters")]
    [SerializeField] private bool enableCameraEffects = true;
    [Space]
    [SerializeField] private float maxTilt = 3f;
    [SerializeField] private float tiltSpeed = 10f;
    [SerializeField] private bool recoil = true;
    /// <summary>
    /// True from the frame DashView widens the field of view until CameraHandler resets it 0.5 s
    /// later; this keeps the widening from compounding every frame.
    /// </summary>
    private bool hasDash;
    private float dashTimer;
    [SerializeField] private float dashFOVMult = 1.15f;
    private float currentTilt;
    private float xRotation;
    private float yRotation;
    private float bobbingTimer;
    private int frame;
    int dirMacro = 1;
    [SerializeField] bool macroDebug = false;
    public bool GetClientSideBool()
    {
        return clientSide;
    }

    public void SetClientSideBool(bool client)
    {
        clientSide = client;
    }


    void Start()
    {
        SetupReferences();
        SetupInputActions();

        // Created even without a NetworkClient, so HandleServerSide can always call TryGet.
        net = new();
        if (NetworkClient.GetInstance() != null) net.Set(NetworkClient.GetInstance(), true);

        inputs = new InputsData();
        movement = GetComponent<Player_Movement>();
    }

    private void SetupReferences()
    {
        // Needs a sibling named Player_Network under the parent, and a Player_Model child that
        // holds Head_Target.
        prediction = transform.parent.Find("Player_Network").GetComponent<Player_Prediction>();
        playerModel = transform.Find("Player_Model").GetComponent<Transform>();

        playerCamera = playerModel.Find("Head_Target");
        standingOffset = playerCamera.position - transform.position;
    }

    private void SetupInputActions()
    {
        movementInput = InputSystem.actions.FindAction("Move");
        lookInput = InputSystem.actions.FindAction("Look");
        jumpInput = InputSystem.actions.FindAction("Jump");
        crouchInput = InputSystem.actions.FindAction("Crouch");
        sprintInput = InputSystem.actions.FindAction("Sprint");
        dashInput = InputSystem.actions.FindAction("Dash");
    }

    private void Update()
    {
        if(clientSide)
        {
            if (macroDebug)
            {
                InputDebugMacro(dirMacro);
                // Flipping the sign makes the macro feed x = 1, -1, 1, ... on successive frames.
                dirMacro *= -1;
            }
            else
            {
                GetInputs();
            }
        }

        // The client side runs first, so yaw and pitch are written into inputs before
        // HandleServerSide sends them.
        HandleClientSide();
        HandleServerSide();
    }

    private void GetInputs()
    {
        frame++;
        // INPUT HANDLING
        inputs.x = movementInput.ReadValue<Vector2>().x;
        inputs.z = movementInput.ReadValue<Vector2>().y;

        inputs.posX = transform.position.x;
        inputs.posY = transform.position.y;
        inputs.posZ = transform.position.z;

        // Jump Input
        inputs.hasJump = jumpInput.WasPressedThisFrame();
        inputs.isJumping = jumpInput.IsPressed();
        inputs.isGrounded = movement.GetGrounded();

        // Sprint Input
        inputs.hasRun = sprintInput.WasPressedThisFrame();
        inputs.isRunning = sprintInput.IsPressed();

        // Crouch Input
        inputs.hasCrouch = crouchInput.WasPressedThisFrame();
        inputs.isCrouching = crouchInput.IsPressed();

        // Dash fields are sampled only while moving; otherwise they keep the values from the last
        // moving frame.
        if (inputs.x != 0 || inputs.z != 0)
        {
            inputs.hasDash = dashInput.WasPressedThisFrame();
            inputs.isDashing = dashInput.IsPressed();
        }

        //View Input
        inputs.xView = lookInput.ReadValue<Vector2>().x;
        inputs.yView = lookInput.ReadValue<Vector2>().y;

        inputs.time = Time.time;
        inputs.deltaTime = Time.deltaTime;

        // Reset on every sampled frame, so HandleServerSide sends once per frame even when nothing
        // is pressed.
        inputs.wasSent = false;



        // Only frames with movement, look or a fresh button press enter the prediction buffer. On
        // other frames, bufferIndex keeps its previous value.
        if (
        inputs.x != 0 ||
        inputs.z != 0 ||
        jumpInput.WasPressedThisFrame() ||
        dashInput.WasPressedThisFrame() ||
        crouchInput.WasPressedThisFrame() ||
        sprintInput.WasPressedThisFrame() ||
        inputs.xView != 0 ||
        inputs.yView != 0)
        {
            inputs.bufferIndex = prediction.StockInputInBuffer(inputs);
        }
    }

    public void InputDebugMacro(int dir)
    {
        frame++;

        inputs.x = dir;
        inputs.posX = transform.position.x;
        inputs.posY = transform.position.y;
        inputs.posZ = transform.position.z;
        inputs.time = Time.time;
        inputs.wasSent = false;



        // Unlike GetInputs, every macro frame is buffered, and fields other than x, position and
        // time keep their last values.
        inputs.bufferIndex = prediction.StockInputInBuffer(inputs);

    }
    

    private void HandleServerSide()
    {
        NetworkClient client;
        // The wasSent flag limits sending to one call per sampled frame.
        if (net.TryGet(out client) && client.GetState() != NetworkClient.ClientState.DISCONNECTED && !inputs.wasSent)
        {
            client.SendInputs(inputs);
            inputs.wasSent = true;
        }
    }

    private void HandleClientSide()
    {
        // Applied even when clientSide is false, using whatever look values inputs holds.
        movement.ApplyLookInput(new Vector2(inputs.xView, inputs.yView), inputs.deltaTime);

        inputs.yaw = ST_Local_Camera_Rig.Instance.GetTargetRotation().x;
        inputs.pitch = ST_Local_Camera_Rig.Instance.GetTargetRotation().y;

        if (clientSide)
        {
            // Only the controlling side simulates; otherwise currentState is set by
            // ReceiveServerData.
            movement.ManageInputs(inputs);
            currentState = movement.GetPlayerState();
        }


        CameraHandler();

        if (enableCameraEffects)
            HeadBobbing();
    }

    private void CameraHandler()
    {
        ST_Local_Camera_Rig cr = ST_Local_Camera_Rig.Instance;
        // Without the rig singleton, tilt, the state-based view and the dash timer all skip this
        // frame.
        if (cr == null) return;


        Vector2 dir = new Vector2(inputs.x, inputs.z);

        if(enableCameraEffects)
        HandleCameraTilt(dir);

        UpdateViewFromState();

        if(hasDash)
        {
            // Counts from the frame DashView set hasDash. After 0.5 s the field of view resets and
            // hasDash clears, so while the state stays DASHING or SLIDING, DashView widens it
            // again on the next frame, once every 0.5 s.
            dashTimer += Time.deltaTime;

            if(dashTimer >= 0.5f)
            {
                cr.ResetFOV();
                dashTimer = 0;
                hasDash = false;
            }
        }
    }

    private void HeadBobbing()
    {
        if (inputs.x != 0 || inputs.z != 0)
        {
            // Sprinting doubles how fast the sine phase advances.
            float strength = sprintInput.IsPressed() ? 2f : 1f;

            bobbingTimer += Time.deltaTime * 10f * strength;
            // Adds to the current height rather than setting it, so the camera is nudged by at
            // most 0.0025 per frame.
            playerCamera.transform.position = new Vector3(playerCamera.transform.position.x, playerCamera.transform.position.y + Mathf.Sin(bobbingTimer) * 0.0025f, playerCamera.transform.position.z);
        }
    }

    private void HandleCameraTilt(Vector2 _dir)
    {
        // Strafing right (x = 1) targets -3 with the default maxTilt.
        float targetTilt = -_dir.x * maxTilt;

        // Frame-rate dependent easing: at 60 fps with tiltSpeed 10, it closes about a sixth of the
        // remaining gap per frame.
        currentTilt = Mathf.Lerp(currentTilt, targetTilt, tiltSpeed * Time.deltaTime);

        ST_Local_Camera_Rig.Instance.SetTilt(currentTilt);
    }

    public void ReceiveServerData(Player_Movement.playerState _state)
    {
        // Ignored on the controlling side, which takes its state from its own simulation.
        if(!clientSide) currentState = _state;
    }

    private void UpdateViewFromState()
    {
        switch (currentState)
        {
            case Player_Movement.playerState.STANDING:
                StandView();
                break;
            case Player_Movement.playerState.CROUCHING:
                CrouchView();
                break;
            case Player_Movement.playerState.DASHING:
                DashView();
                break;
            case Player_Movement.playerState.SLIDING:
                SlideView();
                // Sliding lowers the camera further and also applies the dash field of view.
                DashView();
                break;
        }
    }

    private void CrouchView()
    {
        //Cr√©er une position standing au sol √† partir de la position du player + playeroffset
        Vector3 currentCameraPosition = playerCamera.transform.position;
        Vector3 standingPositionOnGround = transform.position + standingOffset + Vector3.down * characterHeight * 0.25f;
        
        // Eases toward the target, then snaps once within 0.1 units so it ends exactly on it.
        if (Vector3.Distance(currentCameraPosition, standingPositionOnGround) > 0.1f)
        {
            playerCamera.transform.position = Vector3.SmoothDamp(currentCameraPosition, standingPositionOnGround, ref crouchVelocity, 0.1f);
        }
        else
        {
            playerCamera.transform.position = standingPositionOnGround;
        }
    }

    private void SlideView()
    {
        Vector3 currentCameraPosition = playerCamera.transform.position;
        Vector3 slidingPositionOnGround = transform.position + standingOffset + Vector3.down * characterHeight * 0.5f;
        
        if (Vector3.Distance(currentCameraPosition, slidingPositionOnGround) > 0.1f)
        {
            playerCamera.transform.position = Vector3.SmoothDamp(currentCameraPosition, slidingPositionOnGround, ref crouchVelocity, 0.1f);
        }
        else
        {
            playerCamera.transform.position = slidingPositionOnGround;
        }
    }

    private void StandView()
    {
        Vector3 currentCameraPosition = playerCamera.transform.position;
        Vector3 standingPositionOnGround = transform.position + standingOffset;
        
        Vector3.Distance(currentCameraPosition, standingPositionOnGround);
    }

    private void DashView()
    {
        if(!hasDash)
        {
            ST_Local_Camera_Rig cr = ST_Local_Camera_Rig.Instance;

            // Multiplies the current lens value once per dash: 60 becomes 69 with the default
            // 1.15.
            if(cr != null) cr.SetFOV(cr.virtualCamera.Lens.FieldOfView * dashFOVMult);
            else Debug.LogWarning("[PLAYER_CONTROLLER] Camera singleton not found !");

            ST_Speed_Lines sl = ST_Speed_Lines.Instance;

            if(sl != null){
                sl.AddLines(false);
                Debug.Log("Draw lines !");
            } 
            else Debug.LogWarning("[PLAYER_CONTROLLER] SpeedLines singleton not found !");

            hasDash = true;
        }
    }

    public Ranged_Weapon_Online GetWeaponController()
    {
        return rwo;
    }
}
