/*
 * Moves a rigidbody character from per-tick InputsData and keeps its collider, audio and
 * remote-player animator in step with that movement. ManageInputs is the input entry point: it
 * resets pState, stores the packet's deltaTime, then runs HandleInputs (direction, jump, dash),
 * Crouch (slide, crouch, hitbox), StatesManager (movement state and horizontal speed) and finally
 * WalkingMovements (acceleration, slope handling, air clamp, footsteps). Because StatesManager
 * runs after Crouch, Crouch reads the movement state of the previous tick. Update runs every frame
 * apart from inputs: it refreshes speed from stats, recomputes grounded and damping, runs the dash
 * cooldown, adds manual gravity while airborne and updates the animator, so input handling sees
 * the grounded value from the last frame. ReceiveServerData applies server state, either through
 * Player_Prediction or by lerping position directly.
 */
using System;
using Online.Client;
using Online.Shared.Networking;
using Online.Shared.Utils;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

namespace Online.Shared.Game
{
    public class Player_Movement : MonoBehaviour
    {
        private Validator<InputsData> lastInputs = null;
        /// <summary>
        /// Overwritten every frame by Stats() with the MOVE_SPEED stat whenever a PlayerStats is
        /// assigned, so the inspector value only holds while stats is empty.
        /// </summary>
        [SerializeField] private float speed = 50f; // Speed of the character
        /// <summary>
        /// Multiplies acceleration on flat ground only; slope movement in WalkingMovements does not
        /// use it.
        /// </summary>
        [SerializeField] private float accelerationSpeed = 1.5f;
        /// <summary>
        /// Added on top of base speed rather than multiplied: with speed 50 a sprint gives 50 + 1.2
        /// * 50 = 110.
        /// </summary>
        [SerializeField] private float sprintMultiplier = 1.2f; // Speed multiplier when sprinting
        [SerializeField] private float tiltAngle = 2f; // Angle of the camera tilt when strafing
        /// <summary>
        /// Drives every ray length and the collider height; with defaults the ground ray reaches 2
        /// * 0.5 + 0.2 = 1.2 below the root.
        /// </summary>
        [SerializeField] private float characterHeight = 2f;
        /// <summary>
        /// OnSlope only reports a slope when the surface angle is strictly between 0 and this
        /// value.
        /// </summary>
        [SerializeField] private float maxSlopeAngle = 50f; //Maximum angle for walking uphill or walking downhill
        /// <summary>
        /// Velocity captured when a slide starts while the slope move direction points downward;
        /// reset to zero when the slide ends.
        /// </summary>
        private Vector3 slideDownSlopeDirection = new Vector3(0, 0, 0);
        /// <summary>
        /// A slide ends once horizontal speed drops below this value.
        /// </summary>
        [SerializeField] private float minSlideSpeed = 2f;
        [SerializeField] private float jumpForce = 5f;
        [SerializeField] private float groundedCheckLength = 0.2f; // Length of the ray to see if we are grounded
        /// <summary>
        /// Base grounded damping; GroundDetection divides it by 4 on own paint and doubles it on
        /// enemy paint.
        /// </summary>
        [SerializeField] private float dampingOnGround = 8f;
        /// <summary>
        /// Added manually in Update while airborne and also decides through ChangeGravity whether
        /// the rigidbody's built-in gravity is on.
        /// </summary>
        [SerializeField] private float gravity = 9.81f;

        [HeaderAttribute("MovementsValues")]
        [SerializeField] private movementStates playerMovementState;
        [SerializeField] private float dashPower = 5f;
        [SerializeField] private float dashCooldown = 2f;
        /// <summary>
        /// Divisor for dash impulse that doubles on each dash: 1 then 2 then 4. Dash only fires
        /// while it is below 4, so two dashes fit in one cooldown, the second at half power. It
        /// returns to 1 in DashCooldownTimer.
        /// </summary>
        private int dashDecrementIteration = 1;
        /// <summary>
        /// Cleared by an airborne dash so the air clamp does not cut the dash impulse; Update sets
        /// it back once grounded.
        /// </summary>
        public bool canClampVelocity = true;
        /// <summary>
        /// Reset to STANDING at the start of each ManageInputs, then overwritten by Jump, Dash and
        /// Crouch in that order, so the last one to run wins.
        /// </summary>
        private playerState pState;
        private RaycastHit slopeHit;
        /// <summary>
        /// Snapshot of velocity used by UpdateAnimationFromState to choose the MoveSpeed animator
        /// value.
        /// </summary>
        private Vector3 currentVelocity;
        [SerializeField] private bool grounded = false; // Is player touching ground
        [SerializeField] private LayerMask maskGround;
        private RaycastHit hitGround;
        private float dashTimer;
        public bool IsSliding { get; private set; } = false;
        public float CurrentHorizontalSpeed { get; private set; } = 0;
        /// <summary>
        /// Reference velocity kept between calls for Vector3.SmoothDamp when the camera target
        /// returns to standing height.
        /// </summary>
        private Vector3 crouchVelocity = new Vector3(0, 2f, 0);
        private paintState myPaintState = paintState.NONE;
        /// <summary>
        /// True for any paint state other than NONE; GroundDetection only applies paint damping
        /// when set.
        /// </summary>
        private bool affectedByPaint = false;

        private Vector3 movementDirection;
        private Vector2 lookDirection;

        [SerializeField] private ST_Local_Camera_Rig cameraHandler;

        [SerializeField] private PlayerStats stats;

        private Rigidbody playerRigidbody;
        private Transform playerCamera;
        private Transform playerModel;
        private CapsuleCollider playerCollider;
        /// <summary>
        /// Camera target offset from the root, measured once in SetupReferences and used as the
        /// standing position when uncrouching.
        /// </summary>
        private Vector3 standingOffset;
        public bool dashed { get; private set; } = false;

        private Player_Controller playerController;
        [SerializeField] private Player_Prediction playerPrediction;

        [HeaderAttribute("Footsteps Audio Settings")]
        [SerializeField] private float baseStepSpeed = 0.5f;
        private float footstepTimer;

        [HeaderAttribute("Jump Audio Settings")]
        [SerializeField] private string jumpSoundName = "Jump";

        [HeaderAttribute("Slide Audio Settings")]
        [SerializeField] private string slideSoundName = "Slide";

        [HeaderAttribute("Dash Audio Settings")]
        [SerializeField] private string dashSoundName = "Dash";

        [SerializeField] private AudioMixerSnapshot normalSnapshot;
        [SerializeField] private AudioMixerSnapshot crouchSnapshot;

        [HeaderAttribute("Animator")]
        [SerializeField] private bool isOtherPlayer = false;
        [SerializeField] private Animator animator;

        private InputAction attackAction;
        private InputAction aimAction;
        /// <summary>
        /// Guards the slide trigger so it fires once per slide; cleared when the slide ends.
        /// </summary>
        private bool dashAnimPlayed = false;

        /// <summary>
        /// Receives dashDecrementIteration after a dash (2 or 4) and 1 when the cooldown resets.
        /// </summary>
        public delegate void UpdateDashUI(int _increment);
        public UpdateDashUI updateDashDelegate;

        [Serializable]
        public enum movementStates
        {
            NONE,
            WALKING,
            RUNNING,
            AIR
        }
        public enum playerState
        {
            STANDING,
            CROUCHING,
            DASHING,
            SLIDING,
            JUMPING
        }
        public enum paintState
        {
            NONE,
            OWN,
            ENNEMY
        }

        /// <summary>
        /// Delta time taken from the last input packet and used for acceleration and footstep
        /// timing instead of the frame time; -1 until the first input arrives.
        /// </summary>
        private float lastDeltaTime = -1f;

        private void Start()
        {
            SetupReferences();
            lastInputs = new Validator<InputsData>();
            SetupAnimator();
        }
        /// <summary>
        /// Runs every frame so speed follows stat changes without an explicit notification.
        /// </summary>
        private void Stats()
        {
            if (stats)
                speed = stats.GetValue(StatType.MOVE_SPEED);
        }
        /// <summary>
        /// Assumes a child named Player_Model holding a CapsuleCollider and a grandchild named
        /// Head_Target; Find returns null otherwise and the following calls fail.
        /// </summary>
        private void SetupReferences()
        {
            TryGetComponent(out playerController);
            playerRigidbody = GetComponent<Rigidbody>();
            playerModel = transform.Find("Player_Model").GetComponent<Transform>();
            playerCollider = playerModel.GetComponent<CapsuleCollider>();
            playerCamera = playerModel.Find("Head_Target");

            // Falls back to the shared camera rig singleton when none is assigned in the
            // inspector.
            if (cameraHandler == null && ST_Local_Camera_Rig.Instance != null)
            {
                cameraHandler = ST_Local_Camera_Rig.Instance;
            }

            hitGround = new();
            // Measured at Start, so the camera target must be in its standing pose at that moment
            // for uncrouching to return to the right height.
            standingOffset = playerCamera.position - transform.position;
        }
        private void SetupAnimator()
        {

            // Animator setup applies only to the other-player variant; the local player skips it
            // entirely.
            if (!isOtherPlayer)
                return;

            animator.SetBool("isGrounded", grounded);

            attackAction = InputSystem.actions.FindAction("Attack");
            aimAction = InputSystem.actions.FindAction("Aim");
        }

        // Update is called once per frame
        void Update()
        {
            Stats();
            GroundDetection();

            // The cooldown only advances after at least one dash has raised the divisor above 1.
            if (dashDecrementIteration > 1)
                DashCooldownTimer();

            if (grounded && !canClampVelocity)
                canClampVelocity = true;

            // Adds a fixed gravity * 0.02 per frame, 0.1962 with the default 9.81, regardless of
            // frame duration, on top of any built-in gravity.
            if (!grounded)
                playerRigidbody.linearVelocity += gravity * 0.02f * Vector3.down;

            UpdateAnimator();
        }

        public void ManageInputs(InputsData _inputs)
        {
            // Cleared first so a tick without jump, dash or crouch reports STANDING.
            pState = playerState.STANDING;
            lastDeltaTime = _inputs.deltaTime;
            HandleInputs(_inputs);
            Crouch(_inputs);
            StatesManager(_inputs);

            // Looks up the first WeaponAnimation in the scene on every call and passes it this
            // tick's inputs, grounded flag and horizontal speed.
            WeaponAnimation anim = FindAnyObjectByType<WeaponAnimation>();
            if (anim != null)
            {
                anim.HandleAllAnimations(_inputs, grounded, CurrentHorizontalSpeed);
            }


            if (AudioManager.instance != null)
            {
                // Switches the audio mixer snapshot over 0.15 seconds whenever crouching is held
                // or released.
                if (_inputs.isCrouching)
                {
                    AudioManager.instance.TransitionToSnapshot(crouchSnapshot, 0.15f);
                }
                else
                {
                    AudioManager.instance.TransitionToSnapshot(normalSnapshot, 0.15f);
                }

            }

            // Runs after StatesManager so footstep timing uses this tick's movement state.
            WalkingMovements(_inputs);
            currentVelocity = playerRigidbody.linearVelocity;
        }

        public void FixedUpdate()
        {

        }

        /// <summary>
        /// Movement input is checked before grounded, so moving in the air still reports WALKING or
        /// RUNNING; AIR only appears when there is no input.
        /// </summary>
        private void StatesManager(InputsData _inputs)
        {
            Vector3 horizontalVelocity = new Vector3(playerRigidbody.linearVelocity.x, 0, playerRigidbody.linearVelocity.z);
            // Stored before the state checks so Crouch on the next tick and the weapon animation
            // can compare against it.
            CurrentHorizontalSpeed = horizontalVelocity.magnitude;
            if(movementDirection != Vector3.zero && !_inputs.isRunning)
            {
                playerMovementState = movementStates.WALKING;
                return;
            }
            if (movementDirection != Vector3.zero && _inputs.isRunning)
            {
                playerMovementState = movementStates.RUNNING;
                return;
            }
            if (!grounded)
            {
                playerMovementState = movementStates.AIR;
                return;
            }
            playerMovementState = movementStates.NONE;
        }

        public void SetSensitivity(float _sensitivity)
        {
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, "PLAYER_MVT", "sensitivity={0}", _sensitivity);
            cameraHandler.SetSensitivity(_sensitivity);
        }

        /// <summary>
        /// Casts from the root down to half the height plus groundedCheckLength against maskGround,
        /// ignoring triggers. Damping then follows: own paint 8 / 4 = 2, enemy paint 16, unpainted
        /// or no paint state 8, and 0 in the air with the default 8.
        /// </summary>
        private void GroundDetection()
        {
            grounded = Physics.Raycast(transform.position, Vector3.down, out hitGround, characterHeight * 0.5f + groundedCheckLength, maskGround, QueryTriggerInteraction.Ignore);
            if (affectedByPaint)
            {
                if (grounded && myPaintState == paintState.OWN)
                {
                    playerRigidbody.linearDamping = dampingOnGround / 4;
                }
                else if (grounded && myPaintState == paintState.ENNEMY)
                {
                    playerRigidbody.linearDamping = dampingOnGround * 2;
                }
                else if (grounded)
                {
                    playerRigidbody.linearDamping = dampingOnGround;
                }
                else
                {
                    playerRigidbody.linearDamping = 0;
                }
            }
            else
            {
                playerRigidbody.linearDamping = grounded ? dampingOnGround : 0;
            }
        }
        /// <summary>
        /// Setting NONE turns paint damping off so GroundDetection falls back to the plain grounded
        /// rule.
        /// </summary>
        public void OnPaint(paintState newState)
        {
            myPaintState = newState;
            affectedByPaint = newState != paintState.NONE;
        }
        private void HandleInputs(InputsData _inputs)
        {
            dashed = _inputs.hasDash;
            // Built from the model's axes so input is relative to where the model faces;
            // normalising keeps diagonal input from being faster, and zero input stays zero.
            movementDirection = playerModel.forward * _inputs.z + playerModel.right * _inputs.x;
            movementDirection.Normalize();
            // grounded comes from the last Update, so a jump is only accepted if the previous
            // frame's ground ray hit.
            if (_inputs.hasJump && grounded)
            {
                Jump();
            }
            if (_inputs.hasDash)
            {
                Dash();
                if (!grounded)
                    canClampVelocity = false;
            }
        }

        /// <summary>
        /// With prediction active the server position and view go to Player_Prediction and only the
        /// hitbox is refreshed here. Otherwise velocity is zeroed so local physics does not drift
        /// from the server, and the body is moved halfway to the server position each packet: 1 m
        /// off becomes 0.5 m, then 0.25 m.
        /// </summary>
        public void ReceiveServerData(Vector3 _position, Vector3 _velocity, Vector2 _view, playerState _state, int _bufferIndex)
        {
            if (playerController && playerPrediction && playerPrediction.activatePrediction)
            {
                playerPrediction.GetPredictionPackets(_position, _view, _bufferIndex);
                currentVelocity = playerRigidbody.linearVelocity;
                UpdateHitboxFromState();
            }
            else
            {
                currentVelocity = _velocity;
                playerRigidbody.linearVelocity = Vector3.zero;
                if (playerController)
                {
                    transform.position = Vector3.Lerp(transform.position, _position, 0.5f);
                }
                else
                {
                    // Remote players ignore corrections of 0.1 or less to avoid jitter, and also
                    // take their camera rotation from the server view.
                    if ((_position - transform.position).magnitude > 0.1f)
                    {
                        transform.position = Vector3.Lerp(transform.position, _position, 0.5f);
                    }

                    RotateCamera(_view.x, _view.y);
                }

                UpdateAnimationFromState(_state);
            }
        }

        public void RotateCamera(float _yaw, float _pitch)
        {
            if (cameraHandler != null)
            {
                cameraHandler.SetYaw(_yaw);
                cameraHandler.SetPitch(_pitch);
            }
            else
            {
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.LOW, "PLAYER_MVT", "No camera handler!");
            }
        }

        /// <summary>
        /// Uses the locally held pState, not the server's state; CrouchHitbox gets default inputs,
        /// so isRunning is false and the smaller crouch reduction applies.
        /// </summary>
        private void UpdateHitboxFromState()
        {
            switch (pState)
            {
                case playerState.STANDING:
                case playerState.DASHING:
                case playerState.JUMPING:
                    StandHitbox();
                    break;

                case playerState.CROUCHING:
                case playerState.SLIDING:
                    CrouchHitbox(new InputsData());
                    break;
            }
        }

        public void ApplyLookInput(Vector2 _inputs, float _dt)
        {
            cameraHandler.ApplyLookInput(_inputs, _dt);
        }
        /// <summary>
        /// Returns zero when no camera handler is set.
        /// </summary>
        public Vector2 GetViewRotation()
        {
            if (cameraHandler != null)
            {
                return cameraHandler.GetTargetRotation();
            }
            else
            {
                return Vector2.zero;
            }
        }

        public void SetStats(PlayerStats _stats) => stats = _stats;
        /// <summary>
        /// Speed example with speed 50: walking 50, sprinting 110, crouch-walking 50 * 0.25 = 12.5
        /// since sprint is dropped when crouching, airborne sprint 110 * 0.1 = 11, and sliding 0,
        /// so a slide only carries its own impulse.
        /// </summary>
        private void WalkingMovements(InputsData _inputs)
        {
            int running = 0;
            if (_inputs.isRunning && !_inputs.isCrouching)
            {
                running = 1;
            }
            float airCoeff = grounded ? 1f : 0.1f;
            float crouchCoeff = _inputs.isCrouching ? 0.25f : 1f;
            if (IsSliding) crouchCoeff = 0f;
            float speed_ = (speed + running * sprintMultiplier * speed) * airCoeff * crouchCoeff;
            if (OnSlope())
            {
                // Standing still on a slope projects a zero direction, giving y == 0 while
                // grounded, so built-in gravity turns off and the player does not creep downhill;
                // any uphill or downhill input turns it back on.
                playerRigidbody.useGravity = (GetSlopeMoveDir().y == 0f && grounded) ? false : true;
                // While crouching in a slide that started down a slope, the velocity captured at
                // slide start is added again every tick instead of the normal acceleration.
                if (_inputs.isCrouching && slideDownSlopeDirection.y < 0.0f)
                {
                    playerRigidbody.linearVelocity += slideDownSlopeDirection;
                }
                else
                {
                    // Slope acceleration follows the surface but is not scaled by
                    // accelerationSpeed, unlike flat ground.
                    playerRigidbody.linearVelocity += GetSlopeMoveDir() * speed_ * lastDeltaTime;
                }
            }
            else
            {
                playerRigidbody.linearVelocity += movementDirection * speed_ * lastDeltaTime * accelerationSpeed;
            }
            // The per-axis clamp only applies in the air, and not after an air dash until landing.
            if (!grounded && canClampVelocity)
            {
                ClampVelocity();
            }
            HandleFootsteps(speed_, _inputs);
        }

        /// <summary>
        /// Example with baseStepSpeed 0.5 and speed 50: walking gives 1 * 0.9 * 0.9 = 0.81, so a
        /// step every 0.62 s; sprinting gives 2.2 * 1.0 * 0.9 = 1.98, about 0.25 s; crouch-walking
        /// gives 0.25 * 0.9 * 1.8 = 0.405, about 1.23 s.
        /// </summary>
        private void HandleFootsteps(float currentSpeed, InputsData _inputs)
        {
            if (playerMovementState == movementStates.NONE || !grounded)
            {
                // Resetting to zero means the first tick of movement after stopping or landing
                // plays a step at once.
                footstepTimer = 0f;
                return;
            }

            Vector3 horizontalVelocity = new Vector3(playerRigidbody.linearVelocity.x, 0, playerRigidbody.linearVelocity.z);
            if (horizontalVelocity.magnitude > 0.1f)
            {
                float crouchFactor = _inputs.isCrouching ? 1.8f : 0.9f;
                float movementCoeff = (playerMovementState == movementStates.RUNNING) ? 1.0f : 0.9f;
                float normalizedSpeed = (currentSpeed / speed) * movementCoeff * crouchFactor;

                footstepTimer -= lastDeltaTime * normalizedSpeed;

                if (footstepTimer <= 0f)
                {
                    PlayFootstepSound();
                    footstepTimer = baseStepSpeed;
                }
            }
        }
        private void PlayFootstepSound()
        {
            if (AudioManager.instance == null) return;

            // Starts 0.1 above the root and reaches 0.2 further than the ground check, with no
            // layer mask, so a hit on the player's own object ends the call without a sound.
            Vector3 rayStart = transform.position + Vector3.up * 0.1f;
            float rayDistance = characterHeight * 0.5f + groundedCheckLength + 0.2f;

            if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, rayDistance))
            {
                if (hit.collider.gameObject == gameObject)
                {
                    return;
                }

                string surfaceTag = hit.collider.tag;
                // Picks a surface sound from the hit collider's tag, falling back to the generic
                // FootStep sound when none is registered for that tag.
                string surfaceSound = "FootStep_" + surfaceTag;

                if (AudioManager.instance.HasSound(surfaceSound))
                {
                    AudioManager.instance.PlaySound(surfaceSound, gameObject);
                    AudioManager.instance.SetRandomPitch(surfaceSound, gameObject, 0.9f, 1.1f);
                }
                else if (AudioManager.instance.HasSound("FootStep"))
                {
                    AudioManager.instance.PlaySound("FootStep", gameObject);
                    AudioManager.instance.SetRandomPitch("FootStep", gameObject, 0.9f, 1.1f);
                }
            }
        }
        /// <summary>
        /// Each horizontal axis above 6 is replaced by 6 times the input direction on that axis, so
        /// speed and sign follow the input: vx 9 with direction x 0.6 becomes 3.6, and with no
        /// input it becomes 0. Vertical speed is kept.
        /// </summary>
        private void ClampVelocity()
        {
            playerRigidbody.linearVelocity =Vector3.right * (Mathf.Abs(playerRigidbody.linearVelocity.x) > 6f ? (6f * movementDirection.x) : playerRigidbody.linearVelocity.x)
             +Vector3.forward * (Mathf.Abs(playerRigidbody.linearVelocity.z) > 6f ? (6f * movementDirection.z) : playerRigidbody.linearVelocity.z)
             + Vector3.up * playerRigidbody.linearVelocity.y;

        }
        /// <summary>
        /// Also stores slopeHit, which GetSlopeMoveDir reads, so it must run before that call for
        /// the normal to be current. Flat ground at 0 degrees is not a slope.
        /// </summary>
        private bool OnSlope()
        {
            if (Physics.Raycast(transform.position, Vector3.down, out slopeHit, characterHeight * 0.5f + groundedCheckLength * 2f))
            {
                float angle = Vector3.Angle(Vector3.up, slopeHit.normal);
                return angle < maxSlopeAngle && angle != 0f;
            }
            return false;
        }

        /// <summary>
        /// Projects the input onto the last slope surface and normalises it; zero input stays zero.
        /// </summary>
        private Vector3 GetSlopeMoveDir()
        {
            return Vector3.ProjectOnPlane(movementDirection, slopeHit.normal).normalized;
        }

        private void Jump()
        {
            if (AudioManager.instance != null)
            {
                AudioManager.instance.PlaySound(jumpSoundName, gameObject);
            }

            playerRigidbody.useGravity = true;
            // Zeroing vertical speed before the impulse keeps jump height the same whether the
            // body was rising or falling.
            playerRigidbody.linearVelocity = new Vector3(playerRigidbody.linearVelocity.x, 0, playerRigidbody.linearVelocity.z);
            playerRigidbody.AddForce(transform.up * jumpForce, ForceMode.Impulse);
            pState = playerState.JUMPING;

            if (isOtherPlayer)
            {
                animator?.SetTrigger("OnJump");
            }
        }

        private void Dash()
        {
            // Example with dashPower 5: on the ground the first dash gives an impulse of 5 and the
            // second 2.5; in the air they give 2.5 and 1.25.
            if (dashDecrementIteration < 4)
            {
                float airCoeff = grounded ? 1f : 0.5f;
                if (dashDecrementIteration == 0)
                {
                    Debug.LogError("dashDecrementIteration is equal to 0, can't divide by 0");
                    return;
                }
                playerRigidbody.AddForce(movementDirection * dashPower * airCoeff / dashDecrementIteration, ForceMode.Impulse);
                pState = playerState.DASHING;
                dashDecrementIteration *= 2;
                // Each dash restarts the cooldown, so the reset comes dashCooldown seconds after
                // the last dash rather than the first.
                dashTimer = 0f;
                updateDashDelegate?.Invoke(dashDecrementIteration);

                if (AudioManager.instance != null)
                {
                    AudioManager.instance.PlaySound(dashSoundName, gameObject);
                }

                if (isOtherPlayer)
                {
                    animator.SetTrigger("OnDash");
                }
            }
        }
        /// <summary>
        /// Uses frame time, not packet delta time. Between 0.5 s and the cooldown it calls ResetFOV
        /// on the camera rig every frame; reaching the cooldown restores the full dash divisor.
        /// </summary>
        private void DashCooldownTimer()
        {
            dashTimer += Time.deltaTime;
            if (dashTimer >= dashCooldown)
            {
                dashTimer = 0;
                dashDecrementIteration = 1;
                updateDashDelegate?.Invoke(dashDecrementIteration);
            }
            else if (dashTimer >= 0.5f)
            {
                var camera = ST_Local_Camera_Rig.Instance;
                if (camera == null)
                    return;
                camera.ResetFOV(true, 12f);
            }
        }

        private void Crouch(InputsData _inputs)
        {
            // Starting a slide needs a RUNNING state from the previous tick, the crouch press
            // flag, no slide in progress and ground. It gives an impulse of dashPower / 2, 2.5 by
            // default, along the slope or flat direction.
            if (playerMovementState == movementStates.RUNNING && _inputs.hasCrouch && !IsSliding && grounded)
            {
                IsSliding = true;

                if (AudioManager.instance != null)
                {
                    AudioManager.instance.PlaySound(slideSoundName, gameObject);
                }

                Vector3 slideDirection = OnSlope() ? GetSlopeMoveDir() : movementDirection;
                playerRigidbody.AddForce(slideDirection * (dashPower / 2f), ForceMode.Impulse);

                // Only a downhill slope direction stores the velocity that WalkingMovements then
                // adds back every crouched tick.
                if (GetSlopeMoveDir().y < 0.0f)
                {
                    slideDownSlopeDirection = playerRigidbody.linearVelocity;
                }
            }

            if (IsSliding)
            {
                pState = playerState.SLIDING;

                if (isOtherPlayer && !dashAnimPlayed)
                {
                    animator?.SetTrigger("OnSlide");
                    animator?.SetBool("isCrouching", true);
                    dashAnimPlayed = true;
                }

                // The end check runs after pState is set, so the tick on which a slide ends still
                // reports SLIDING.
                if (!_inputs.isCrouching || CurrentHorizontalSpeed < minSlideSpeed || !grounded)
                {
                    IsSliding = false;
                    dashAnimPlayed = false; // reset for next slide
                    slideDownSlopeDirection = Vector3.zero;
                }
            }

            if (_inputs.isCrouching)
            {
                // Crouching at a run halves the grounded damping, 4 by default, and leaves pState
                // unchanged; otherwise pState becomes CROUCHING with normal damping.
                if (playerMovementState == movementStates.RUNNING)
                {
                    playerRigidbody.linearDamping = dampingOnGround / 2;
                }
                else
                {
                    pState = playerState.CROUCHING;
                    playerRigidbody.linearDamping = grounded ? dampingOnGround : 0;
                }

                CrouchHitbox(_inputs);

                if (isOtherPlayer)
                {
                    animator?.SetBool("isCrouching", true);
                }
            }
            else if (!_inputs.isCrouching && !Physics.Raycast(transform.position, Vector3.up, characterHeight * 0.1f + groundedCheckLength))
            {
                StandHitbox();
                playerCamera.transform.position = Vector3.SmoothDamp(playerCamera.transform.position, (transform.position + standingOffset), ref crouchVelocity, 0.1f);

                if (isOtherPlayer)
                {
                    animator?.SetBool("isCrouching", false);
                }
            }
        }

        /// <summary>
        /// Keeps the capsule bottom in place while lowering the top: with height 2, coeff 1 gives
        /// center -0.25 and height 1.5, and running gives coeff 2, center -0.5 and height 1, both
        /// with their bottom at -1.
        /// </summary>
        private void CrouchHitbox(InputsData _inputs = default)
        {
            float coeff = _inputs.isRunning ? 2 : 1;
            playerCollider.center = new Vector3(0, -characterHeight * 0.125f * coeff, 0);
            playerCollider.height = characterHeight * (1 - 0.25f * coeff);
        }

        private void StandHitbox()
        {
            playerCollider.center = new Vector3(0, 0, 0);
            playerCollider.height = characterHeight;
        }

        /// <summary>
        /// Draws the ground ray and the latest slope move direction in the editor when selected.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            Vector3 direction = Vector3.down * characterHeight * 0.5f;
            direction.y -= groundedCheckLength;
            Gizmos.DrawRay(transform.position, direction);
            Gizmos.DrawRay(transform.position, GetSlopeMoveDir());
        }
        public Vector3 GetMovement()
        {
            return movementDirection;
        }
        public Vector3 GetVelocity()
        {
            return playerRigidbody.linearVelocity;
        }

        public playerState GetPlayerState()
        {
            return pState;
        }
        public movementStates GetMovementState()
        {
            return playerMovementState;
        }
        /// <summary>
        /// Only rebuilds direction and triggers jump and dash; it resets no pState and applies no
        /// acceleration, crouch or footsteps.
        /// </summary>
        public void ReplaySequence(InputsData _data)
        {
            // Uses the model's axes, normalised as in HandleInputs, and triggers a jump from
            // isJumping rather than hasJump.
            movementDirection = playerModel.forward * _data.z + playerModel.right * _data.x;
            movementDirection.Normalize();
            if (_data.isJumping && grounded)
            {
                Jump();
            }

            if (_data.hasDash)
            {
                Dash();

                if (!grounded)
                    canClampVelocity = false;
            }
        }

        private void UpdateAnimator()
        {
            if (!isOtherPlayer)
                return;

            animator?.SetBool("isGrounded", grounded);
        }

        /// <summary>
        /// Returns early when the server state matches the current one, so MoveSpeed is only
        /// updated on a state change. SLIDING has no animator case here.
        /// </summary>
        private void UpdateAnimationFromState(playerState _newState)
        {
            if (!isOtherPlayer)
                return;

            if (pState == _newState)
                return;

            pState = _newState;

            switch (pState)
            {
                case playerState.STANDING:
                    animator?.SetBool("isCrouching", false);
                    break;

                case playerState.CROUCHING:
                    animator?.SetBool("isCrouching", true);
                    break;

                case playerState.DASHING:
                    animator?.SetTrigger("OnDash");
                    break;

                case playerState.JUMPING:
                    animator?.SetTrigger("OnJump");
                    break;
            }

            if (isOtherPlayer)
            {
                // Speeds of 0.1 or less map to 0 so a nearly still remote player shows no movement
                // animation.
                float animSpeed = SpeedToAnimSpeed(currentVelocity.magnitude);
                animSpeed = (currentVelocity.magnitude <= 0.1f) ? 0f : animSpeed;
                animator?.SetFloat("MoveSpeed", animSpeed);
                Debug.Log("Move speed : " + animSpeed);
            }
        }



        /// <summary>
        /// Maps 0 to walk speed onto 0 to 1, and walk to sprint speed onto 1 to 5. With speed 50
        /// and sprint 110, 25 gives 0.5 and 80 gives 3; InverseLerp clamps, so anything above 110
        /// gives 5.
        /// </summary>
        private float SpeedToAnimSpeed(float _currentSpeed)
        {
            float speedWalk = speed;
            float speedRun = speed + (speed * sprintMultiplier);

            if (_currentSpeed <= 0.01f)
            {
                return 0f;
            }

            if (_currentSpeed <= speedWalk)
            {
                return Mathf.InverseLerp(0f, speedWalk, _currentSpeed);
            }

            float t = Mathf.InverseLerp(speedWalk, speedRun, _currentSpeed);
            return Mathf.Lerp(1f, 5f, t);
        }

        /// <summary>
        /// Zero or negative turns built-in gravity off; the value is also used by the manual
        /// gravity in Update, where a negative value pushes upward.
        /// </summary>
        public void ChangeGravity(float grav)
        {
            gravity = grav;
            if (gravity <= 0)
            {
                playerRigidbody.useGravity = false;
            }
            else
            {
                playerRigidbody.useGravity = true;
            }
        }

        public bool GetGrounded() => grounded;
    }
}
