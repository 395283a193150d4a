// Stand-in for the Unity engine: Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static int s_Seed = Environment.TickCount;
        /// <summary>
        /// Built on System.Random, so one seed gives other numbers than in Unity.
        /// </summary>
        private static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_Rng = new System.Random(seed);
        }

        // Inclusive of both 0 and 1, like Unity.
        public static float value
        {
            get { return (float)(s_Rng.Next() / (double)(int.MaxValue - 1)); }
        }

        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return s_Rng.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            float r = (float)(min + (max - (double)min) * value);
            return min <= max ? Mathf.Clamp(r, min, max) : Mathf.Clamp(r, max, min);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Rng.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(value);
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }
    }
}
