/*
 * A single unseeded System.Random for cosmetic randomness, with helpers shaped like Unity's Random
 * members.
 */
using UnityEngine;
using Random = System.Random;

namespace PeglinBalatroScore
{
    internal static class VisualRandom
    {
        private static readonly Random Rng = new Random();

        public static float Value => (float)Rng.NextDouble();

        public static float Range(float min, float max)
        {
            return min + (max - min) * Value;
        }

        public static Vector2 InsideUnitCircle
        {
            get
            {
                float angle = Range(0f, Mathf.PI * 2f);
                // Taking the square root of a uniform value spreads points evenly over the disc's
                // area instead of bunching them at the centre.
                float radius = Mathf.Sqrt(Value);
                return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            }
        }
    }
}
