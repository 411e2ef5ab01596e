namespace Online.Shared.Game
{
    /// <summary>
    /// One frame of a player's inputs: sent by the client, replayed by the server and by the
    /// client's prediction. A struct, so a copy must be written back after it is changed.
    /// </summary>
    public struct InputsData
    {
        public float x, z;
        public float xView, yView;
        public float yaw, pitch;
        public float time, deltaTime;
        public float posX, posY, posZ;
        public bool hasJump, isJumping, isGrounded;
        public bool hasRun, isRunning;
        public bool hasCrouch, isCrouching;
        public bool hasDash, isDashing;
        public bool wasSent;
        public int bufferIndex;
    }
}
