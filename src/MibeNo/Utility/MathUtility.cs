using System.Collections.Generic;
using UnityEngine;

namespace MibeNo.Utility
{
    public static class MathUtility
    {
        /// <summary>
        /// Modulo whose result takes the sign of the divisor, so -1 mod 4 is 3 rather than -1.
        /// </summary>
        public static int Mod(this int value, int divisor)
        {
            int remainder = value % divisor;
            return remainder < 0 != divisor < 0 && remainder != 0 ? remainder + divisor : remainder;
        }

        /// <summary>
        /// Float modulo with the sign of the divisor: Mod(-0.25, 1) is 0.75.
        /// </summary>
        public static float Mod(float value, float divisor)
        {
            float remainder = value % divisor;
            return remainder < 0 != divisor < 0 && remainder != 0 ? remainder + divisor : remainder;
        }

        /// <summary>
        /// Maps value from the range fromMin..fromMax onto toMin..toMax without clamping, e.g.
        /// Remap(0, 1, 10, 20, 0.25) is 12.5. A zero-width source range gives toMin.
        /// </summary>
        public static float Remap(float fromMin, float fromMax, float toMin, float toMax, float value)
        {
            float fromRange = fromMax - fromMin;
            if (fromRange == 0f)
            {
                return toMin;
            }

            return toMin + (value - fromMin) / fromRange * (toMax - toMin);
        }

        /// <summary>
        /// True when the two values differ by no more than tolerance.
        /// </summary>
        public static bool AreValuesSimilar(float a, float b, float tolerance)
        {
            return Mathf.Abs(a - b) <= tolerance;
        }

        /// <summary>
        /// Rounds to the given number of decimal digits; a negative count rounds to tens, hundreds,
        /// ..., e.g. Round(47, -1) is 50.
        /// </summary>
        public static float Round(float value, int digits)
        {
            float factor = Mathf.Pow(10f, digits);
            return Mathf.Round(value * factor) / factor;
        }

        /// <summary>
        /// The point of the segment lineStart..lineEnd nearest to point; a degenerate segment gives
        /// its start.
        /// </summary>
        public static Vector3 GetClosestPointOnFiniteLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
        {
            Vector3 line = lineEnd - lineStart;
            float lengthSquared = line.sqrMagnitude;
            if (lengthSquared == 0f)
            {
                return lineStart;
            }

            float t = Mathf.Clamp01(Vector3.Dot(point - lineStart, line) / lengthSquared);
            return lineStart + line * t;
        }

        /// <summary>
        /// Rotates the vector counter-clockwise by the given angle in degrees.
        /// </summary>
        public static Vector2 Rotated(this Vector2 vector, float degrees)
        {
            float radians = degrees * Mathf.Deg2Rad;
            float sin = Mathf.Sin(radians);
            float cos = Mathf.Cos(radians);
            return new Vector2(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
        }

        /// <summary>
        /// Sum of value × weight divided by the sum of weights; zero when the weights sum to zero.
        /// </summary>
        public static float GetWeightedAverage(IReadOnlyList<(float value, float weight)> values)
        {
            float weightedSum = 0f;
            float weightSum = 0f;
            foreach (var (value, weight) in values)
            {
                weightedSum += value * weight;
                weightSum += weight;
            }

            return weightSum == 0f ? 0f : weightedSum / weightSum;
        }
    }
}
