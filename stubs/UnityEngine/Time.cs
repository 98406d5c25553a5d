// Stand-in for Unity's Time, Random and Debug (plain stand-in: no engine, nothing is drawn; the host steps the clock).
using System;

namespace UnityEngine
{
    /// <summary>The clock: StandIn.Step advances it by whole frames of 0.02 s.</summary>
    public static class Time
    {
        internal static double s_time;

        public static float time => (float)s_time;

        public static float deltaTime => StandIn.FrameSeconds;

        public static float fixedDeltaTime => StandIn.FrameSeconds;

        internal static void Advance(float seconds)
        {
            s_time += seconds;
        }
    }

    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();

        /// <summary>0 to 1, both included.</summary>
        public static float value => (float)(s_random.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>The maximum is excluded (unless the two are equal).</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive > minInclusive ? s_random.Next(minInclusive, maxExclusive) : minInclusive;

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * Mathf.PI);
                float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * Mathf.PI);
                float r = Mathf.Sqrt(value);
                return new Vector2(r * Mathf.Cos(angle), r * Mathf.Sin(angle));
            }
        }
    }

    /// <summary>Unity's log, as BepInEx shows it: on the standard output, under "Unity Log".</summary>
    internal static class Debug
    {
        internal static void LogException(Exception exception) => Console.Out.WriteLine("[Error  : Unity Log] " + exception);
    }
}
