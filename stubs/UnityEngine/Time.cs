// Stand-in for the Unity engine: Time, advanced by the host once a frame.
namespace UnityEngine
{
    public static class Time
    {
        static float s_deltaTime;
        static float s_time;
        static int s_frameCount;

        public static float deltaTime { get { return s_deltaTime; } }
        public static float time { get { return s_time; } }
        public static float realtimeSinceStartup { get { return s_time; } }
        /// <summary>
        /// Ignored here; in Unity deltaTime and time scale by it.
        /// </summary>
        public static float timeScale = 1;
        public static int frameCount { get { return s_frameCount; } }

        internal static void advance(float deltaTime)
        {
            s_deltaTime = deltaTime;
            s_time += deltaTime;
            s_frameCount++;
        }
    }
}
