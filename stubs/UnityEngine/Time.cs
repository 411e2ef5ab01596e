// Stand-in for the Unity engine (UnityEngine): Time, advanced by Engine.Step.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>
    /// Returns deltaTime unsmoothed here, unlike Unity, which smooths it over recent frames.
    /// </summary>
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float scaledFixedTime;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float fixedTime { get => scaledFixedTime; internal set => scaledFixedTime = value; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static double timeAsDouble => time;
        public static float timeSinceLevelLoad => time;
        public static float smoothDeltaTime => deltaTime;
        internal static bool inFixedStep;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        internal static void Reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0; scaledFixedTime = 0; frameCount = 0; timeScale = 1; }
    }
}
