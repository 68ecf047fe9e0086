// Stand-in for UnityEngine (core): Time, advanced by the host loop at 60 frames per second.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledTimeD, fixedTimeD, timeSinceLevelLoadD;
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// This is fixed at one sixtieth of a second per frame, where Unity measures the real time
        /// between frames.
        /// </summary>
        public static float unscaledDeltaTime => 1f / 60;
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : unscaledDeltaTime * timeScale;
        public static float time => (float)(Engine.inFixedStep ? fixedTimeD : timeD);
        public static float timeSinceLevelLoad => (float)timeSinceLevelLoadD;

        internal static void BeginFrame()
        {
            frameCount++;
            unscaledTimeD += 1.0 / 60;
            timeD += timeScale / 60.0;
            timeSinceLevelLoadD += timeScale / 60.0;
        }
        internal static void Reset()
        {
            timeD = unscaledTimeD = fixedTimeD = timeSinceLevelLoadD = 0;
            frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f;
        }
    }
}
