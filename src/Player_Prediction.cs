using System;
using System.Collections;
using System.Collections.Generic;

using Online.Client;
using Online.Shared.Game;
using Online.Shared.Networking;
using Online.Shared.Utils;

using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Keeps every local input under a sequential index. When the server position for an index differs
/// beyond a threshold, the buffer is rewritten and, if correction is on, the player is pulled
/// toward the server position.
/// </summary>
public class Player_Prediction : MonoBehaviour
{
    Player_Movement playerMovement;
    Player_Controller playerController;

    [Header("Server related")]
    [SerializeField] int bufferIndex = 0;
    [SerializeField] int bufferLimit = 1000;

    Dictionary<int, InputsData> inputBuffer = new Dictionary<int, InputsData>();
    Transform player;

    [SerializeField] float edgingCeilling = 0.1f;
    [SerializeField] float adaptiveEdging = 0.1f;
    [SerializeField] float edgingCeillingCam = 0.5f;
    [SerializeField] float lerpStopMag = 0.05f;


    bool isPlayingBack = false;
    bool correct = false;

    //Correction Stuff
    Vector3 targetPos;
    Vector2 targetView;

    //Debug Stuff
    InputAction debugShow;
    InputAction debugCorrection;
    InputAction debugPrediction;
    [SerializeField] GameObject debugUI;

    [SerializeField] Transform showServPos;
    [SerializeField] Transform showServPosRaw;

    Vector3 serverPosRaw;

    bool showDebug = false;
    bool activateCorrection = false;
    public bool activatePrediction = false;


    public delegate void UpdateUIDebug(bool prediction, bool correction);
    public UpdateUIDebug updateUIDelegate;
    void Start()
    {
        showServPos?.transform.SetParent(null);
        showServPosRaw?.transform.SetParent(null);
        // Requires a child named "Canvas" and a sibling named "Player". Otherwise Find returns
        // null and Start throws.
        debugUI = transform.Find("Canvas").gameObject;
        debugShow = InputSystem.actions.FindAction("Network info");
        debugPrediction = InputSystem.actions.FindAction("Prediction");
        debugCorrection = InputSystem.actions.FindAction("Correction");
        player = transform.parent.Find("Player");
        playerMovement = player.GetComponent<Player_Movement>();
        playerController = player.GetComponent<Player_Controller>();

        adaptiveEdging = edgingCeilling;

    }

    float timerStuck = 0;
    [ContextMenu("LagDebug")]
    public void CreateLag()
    {
        // Fakes a server packet for the index 20 inputs back. It does nothing when that index is
        // not stored yet.
        GetPredictionPackets(new Vector3(10, 10, 10), Vector2.zero, bufferIndex - 20);
    }
    void Update()
    {
        // Widens the tolerance while airborne or running. With a ceiling of 0.1, this gives 1.0 in
        // the air and 0.2 running.
        if (!playerMovement.GetGrounded())
        {
            adaptiveEdging = edgingCeilling * 10;
            lerpStopMag = 0.8f;
        }
        else if (playerMovement.GetMovementState() == Player_Movement.movementStates.RUNNING)
        {
            adaptiveEdging = edgingCeilling * 2;
            lerpStopMag = 0.05f;
        }
        else
        {
            adaptiveEdging = edgingCeilling;
            lerpStopMag = 0.05f;
        }

        if (correct)
        {
            timerStuck += Time.deltaTime;
            // Moves a fixed share of the remaining distance each frame. At 60 fps this is about
            // 0.42 of the distance, capped at the whole.
            player.position = Vector3.Lerp(player.position, targetPos, Math.Clamp(Time.deltaTime * 25, 0, 1));
            if ((player.position - targetPos).magnitude < lerpStopMag)
            {
                correct = false;
                // Client-side control returns once the player is within lerpStopMag.
                playerController.SetClientSideBool(true);
            }

            /// In case the player yeet into the sky or into an edge. Too high of a value of timerStuck when the position is reapplied leads to yeet
            if (correct && timerStuck > 0.5f)
            {
                // After 0.5 s without converging, the player snaps to the raw server position
                // instead.
                player.position = serverPosRaw;
                correct = false;
                playerController.SetClientSideBool(true);
            }
        }

        DebugInputs();

    }

    void DebugInputs()
    {
        if (debugShow.WasPressedThisFrame())
        {
            debugUI.SetActive(!debugUI.activeSelf);
            showServPos.gameObject.SetActive(!showServPos.gameObject.activeSelf);
            showServPosRaw.gameObject.SetActive(!showServPosRaw.gameObject.activeSelf);
        }

        if (debugPrediction.WasPressedThisFrame())
        {
            activatePrediction = !activatePrediction;
        }

        if (debugCorrection.WasPressedThisFrame())
        {
            activateCorrection = !activateCorrection;
        }

        if (debugUI.activeSelf)
        {
            updateUIDelegate?.Invoke(activatePrediction, activateCorrection);
            showServPos.position = targetPos + (Vector3.down* 0.5f);
            showServPosRaw.position = serverPosRaw + (Vector3.down * 0.5f);
        }
    }

    /// <summary>
    /// Gets the packets sent (expectedly) by server about the player's movement.
    /// If the difference between where the object should be according to server & actual client position is too high, attempts to recorrect.
    /// </summary>
    /// <param name="posServer">Position Expected from the server</param>
    /// <param name="inputBufferIndex">InputBufferIndex corresponding to the server forecast. Required and maintained by server</param>
    /// <returns></returns>
    public bool GetPredictionPackets(Vector3 posServer, Vector2 view, int inputBufferIndex)
    {
        //Check if the buffer contain the specific index. 
        if (!inputBuffer.ContainsKey(inputBufferIndex)) return false;

        // The raw position is kept for the debug marker and the stuck fallback.
        serverPosRaw = posServer;

        //Both position are specifically retrieved here because the server might send a delayed packet.
        //As such, we get the clientside position of the player using the given index.
        Vector3 backPos = new Vector3(inputBuffer[inputBufferIndex].posX, inputBuffer[inputBufferIndex].posY, inputBuffer[inputBufferIndex].posZ);

        Vector3 frontPos = posServer;

        //Double checking if difference is too high & if its toggled
        if ((frontPos - backPos).magnitude > adaptiveEdging && playerController.GetClientSideBool())
        {

            // While a correction holds the client-side flag false, further packets cannot start
            // another one. With correction off, the buffer is still rewritten but the player is
            // not moved.
            if (activateCorrection)
            {
                playerController.SetClientSideBool(false);

            }

            CorrectInputs(inputBufferIndex, frontPos);
            return true;
        }

        return false;

    }

    //BE CAREFUL because due to the fact we're conserving velocity in PlayerController, our input check gets messy.

    /// <summary>
    /// Fix the stored client side position. It recorrects by adding the difference to every following position.
    /// </summary>
    /// <param name="startIndexInBuffer">Buffer index. Input further this buffer will be updated accordingly to the correction</param>
    /// <param name="posServer">The position expected by server</param>
    public void CorrectInputs(int startIndexInBuffer, Vector3 posServer)
    {
        //First Iteration
        InputsData inputToCorrect = inputBuffer[startIndexInBuffer];
        // The stored position before the correction: each delta is taken between stored positions.
        Vector3 previousPos = new Vector3(inputToCorrect.posX, inputToCorrect.posY, inputToCorrect.posZ);

        //How far are we off 
        inputToCorrect.posX = posServer.x;
        inputToCorrect.posY = posServer.y;
        inputToCorrect.posZ = posServer.z;

        inputBuffer[startIndexInBuffer] = inputToCorrect;

        //Basically we're shifting the entire timeline with the posServer position as our zero, retriveing the delta and apply it everywhere.
        int limit = bufferIndex;
        // Get position to correct
        Vector3 targetPos = new Vector3(posServer.x, posServer.y, posServer.z);
        // Indices are contiguous from StockInputInBuffer. The loop stops at bufferIndex - 1, the
        // last stored entry.
        for (int i = startIndexInBuffer; i < limit - 1; i++)
        {
            Vector3 nextPos = new Vector3(inputBuffer[i + 1].posX, inputBuffer[i + 1].posY, inputBuffer[i + 1].posZ);
            Vector3 deltaV = nextPos - previousPos;
            previousPos = nextPos;

            targetPos += deltaV;

            inputToCorrect = inputBuffer[i + 1];

            inputToCorrect.posX = targetPos.x;
            inputToCorrect.posY = targetPos.y;
            inputToCorrect.posZ = targetPos.z;

            inputBuffer[i + 1] = inputToCorrect;
        }

        // Set even with correction off, so the debug marker still shows it.
        this.targetPos = targetPos;

        // Resetting timerStuck gives each correction its own 0.5 s before the snap fallback.
        if (activateCorrection)
        {
            timerStuck = 0;
            correct = true;
        }
    }

    /// <summary>
    /// Function in case of the camera clientside is at odd with its server side presumption
    /// </summary>
    /// <param name="startIndexInBuffer"></param>
    /// <param name="view"></param>
    public void CorrectInputs(int startIndexInBuffer, Vector2 view)
    {
        //First Iteration
        InputsData inputToCorrect = inputBuffer[startIndexInBuffer];
        // The stored view before the correction: each delta is taken between stored views.
        Vector2 previousView = new Vector2(inputToCorrect.yaw, inputToCorrect.pitch);

        //How far are we off 
        inputToCorrect.yaw = view.x;
        inputToCorrect.pitch = view.y;

        inputBuffer[startIndexInBuffer] = inputToCorrect;

        int limit = bufferIndex;
        for (int i = startIndexInBuffer; i < limit - 1; i++)
        {
            Vector2 nextView = new Vector2(inputBuffer[i + 1].yaw, inputBuffer[i + 1].pitch);
            Vector2 deltaV = nextView - previousView;
            previousView = nextView;

            view += deltaV;

            inputToCorrect = inputBuffer[i + 1];
            inputToCorrect.yaw = view.x;
            inputToCorrect.pitch = view.y;
            inputBuffer[i + 1] = inputToCorrect;
        }

        targetView = view;

        if (activateCorrection)
        {
            // The camera is only changed when correction is toggled on.
            ST_Local_Camera_Rig.Instance.SetYaw(view.x);
            ST_Local_Camera_Rig.Instance.SetPitch(view.y);
        }
    }

    /// <summary>
    /// The players store inputs' data into a list overtime, with an index (since we're unable to know if something went wrong in transit or just doesn't exist / collided / didnt happen)
    /// </summary>
    /// <param name="input">The data to save</param>
    /// <returns>The index it was saved on</returns>
    public int StockInputInBuffer(InputsData input)
    {
        // bufferIndex only grows, so keys never collide. Nothing here removes entries, so the
        // buffer grows for the whole session.
        inputBuffer.Add(bufferIndex, input);
        bufferIndex++;
        // Returns the index that was just used.
        return bufferIndex - 1;
    }

    /// <summary>
    /// Debug Function, just a dumb replay.
    /// To implement in case we want to move the entire procedure serverside only. Indexes needs to be transmitted with the correction, and the back-client copy needs to be reused naturally. 
    /// </summary>
    /// <param name="indexToStartAt"></param>
    /// <returns></returns>
    IEnumerator ReplayInputBuffer(int indexToStartAt)
    {
        isPlayingBack = true;
        int limit = bufferIndex;
        for (int i = indexToStartAt; i < limit; i++)
        {
            inputBuffer.TryGetValue(i, out InputsData currentInput);
            Debug.Log(currentInput.x);
            playerMovement.ReplaySequence(currentInput);
            if (i < limit - 1)
            {
                inputBuffer.TryGetValue(i + 1, out InputsData nextInput);
                // Waits the recorded gap between consecutive inputs so the replay keeps their
                // original pacing.
                yield return new WaitForSeconds(nextInput.time - currentInput.time);

            }
        }
        isPlayingBack = false;
        yield return null;
    }

    [ContextMenu("Replay")]
    void DebugReplay()
    {
        // Replays at most the last 1000 inputs, starting from 0 when fewer are stored.
        StartCoroutine(ReplayInputBuffer(((bufferIndex - 1000) < 0) ? 0 : (bufferIndex - 1000)));
    }

}
