// Stand-in for the engine's Time: a simulated clock the frame loop advances by one frame step (1/targetFrameRate, else 1/60 s) per frame.
namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime, s_SmoothDeltaTime;
        static bool s_InFixed;
        static int s_FrameCount;
        static float s_TimeScale = 1f;

        public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float smoothDeltaTime { get { return s_SmoothDeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        const float maximumDeltaTime = 1f / 3f;
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0f ? 0f : value; } }
        public static int frameCount { get { return s_FrameCount; } }
        /// <summary>
        /// This returns the simulated unscaled clock, which moves by one frame step per frame; in
        /// Unity it is the real time in seconds since the player started.
        /// </summary>
        public static float realtimeSinceStartup { get { return s_UnscaledTime; } }

        internal static float FrameStep { get { return Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f; } }

        internal static void ResetClock()
        {
            s_Time = s_UnscaledTime = s_FixedTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_InFixed = false;
            fixedDeltaTime = 0.02f;
            s_UnscaledDeltaTime = s_SmoothDeltaTime = s_DeltaTime = FrameStep;
        }

        internal static void BeginFrame()
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = FrameStep;
            s_UnscaledTime += s_UnscaledDeltaTime;
            s_DeltaTime = s_UnscaledDeltaTime * s_TimeScale;
            s_Time += s_DeltaTime;
            s_SmoothDeltaTime += (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
        }

        // Steps the fixed clock towards the frame clock: true while another FixedUpdate is due.
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || s_FixedTime + fixedDeltaTime > s_Time + 1e-5f) { s_InFixed = false; return false; }
            if (s_Time - s_FixedTime > maximumDeltaTime + fixedDeltaTime) s_FixedTime = s_Time - maximumDeltaTime;
            s_FixedTime += fixedDeltaTime;
            s_InFixed = true;
            return true;
        }

        internal static void EndFixed() { s_InFixed = false; }
    }
}
