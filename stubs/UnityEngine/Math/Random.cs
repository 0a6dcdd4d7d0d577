// Stand-in for UnityEngine's Random (the random helpers the game calls), backed by System.Random.
using System;

namespace UnityEngine
{
    /// <summary>Process-wide random numbers.</summary>
    public static class Random
    {
        private static readonly System.Random Source = new System.Random();

        /// <summary>Random float in 0..1, both ends included.</summary>
        public static float value => Source.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        /// <summary>Random float between min and max, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>Random int from min up to but not including max; min when max is not above min.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive > minInclusive ? Source.Next(minInclusive, maxExclusive) : minInclusive;

        /// <summary>Random point on the surface of the unit sphere.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = (float)(Source.NextDouble() * 2.0 - 1.0);
                float angle = (float)(Source.NextDouble() * 2.0 * Math.PI);
                float r = MathF.Sqrt(1f - z * z);
                return new Vector3(r * MathF.Cos(angle), r * MathF.Sin(angle), z);
            }
        }
    }
}
