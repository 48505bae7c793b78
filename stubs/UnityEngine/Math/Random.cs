// Stand-in for UnityEngine.Random (Unity engine): a seedable xorshift128 generator.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Random also has a state property for saving and restoring the sequence; here a
    /// sequence can only be restarted through InitState.
    /// </summary>
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static void InitState(int seed)
        {
            // Spread the seed over the four words with a linear congruential step.
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        private static uint Next()
        {
            var t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        public static float value => (Next() & 0x7FFFFFu) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + Next() % ((long)maxExclusive - minInclusive));
            }
            return (int)(minInclusive - Next() % ((long)minInclusive - maxExclusive));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = value * 2.0 * Math.PI;
                var radius = Math.Sqrt(value);
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                var z = 2.0 * value - 1.0;
                var angle = value * 2.0 * Math.PI;
                var radius = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

        public static Quaternion rotation
        {
            get
            {
                // Uniform over rotations: two circles with radii sqrt(1 - u) and sqrt(u).
                var u = value;
                var a = value * 2.0 * Math.PI;
                var b = value * 2.0 * Math.PI;
                var r1 = Math.Sqrt(1.0 - u);
                var r2 = Math.Sqrt(u);
                return new Quaternion((float)(r1 * Math.Sin(a)), (float)(r1 * Math.Cos(a)), (float)(r2 * Math.Sin(b)), (float)(r2 * Math.Cos(b)));
            }
        }
    }
}
