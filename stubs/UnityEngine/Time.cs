// Stand-in for the Unity engine: Time, advanced by the headless frame loop.
namespace UnityEngine
{
    /// <summary>
    /// Time moves forward only when Advance is called. Unlike Unity, smoothDeltaTime, fixedTime and
    /// timeSinceLevelLoad simply mirror deltaTime or time here, and maximumDeltaTime never clamps a
    /// step.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static double timeAsDouble => time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static double unscaledTimeAsDouble => unscaledTime;
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float fixedTime => time;
        public static float fixedUnscaledTime => unscaledTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeSinceLevelLoad => time;
        public static double timeSinceLevelLoadAsDouble => time;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;
        public static float realtimeSinceStartup => (float)HeadlessPlayer.Clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => HeadlessPlayer.Clock.Elapsed.TotalSeconds;
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep => false;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }
}
