/*
 * Fixed geometry for the bomb chest: an open-topped box with a 64 by 44 inside and 5-unit walls,
 * sitting on a wide ground line at y = 0. The bomb radius is derived so that FillsAt bombs cover
 * about half of the inner area. The walls and drop positions built from these numbers become the
 * segment list that the physics collides against.
 */
using System;
using System.Collections.Generic;

namespace PeglinBalatroScore.Core
{
    public static class BombChestShape
    {
        public const float InnerWidth = 64f;
        public const float InnerHeight = 44f;
        public const float Wall = 5f;
        public const int FillsAt = 10;
        public const float SpillPush = 2000f;
        private const float PackingDensity = 0.5f;

        public static float OuterWidth => InnerWidth + Wall * 2f;
        public static float OuterHeight => InnerHeight + Wall;

        /// <summary>
        /// Solves FillsAt·π·r² = 64·44·0.5 for r, giving r = sqrt(1408 / (10π)) ≈ 6.69.
        /// </summary>
        public static float BombRadius =>
            (float)Math.Sqrt(InnerWidth * InnerHeight * PackingDensity / (FillsAt * Math.PI));

        /// <summary>
        /// With an outer height of 44 + 5 = 49, the spill height is 49 + 0.4·6.69 ≈ 51.7, a little
        /// above the rim.
        /// </summary>
        public static float SpillHeight => OuterHeight + BombRadius * 0.4f;

        private static PhysicsSegment Ground => new PhysicsSegment(-2000f, 0f, 2000f, 0f);

        /// <summary>
        /// The list is cleared first. It then holds the ground, the floor raised to y = Wall, and
        /// for each side an inner wall, a rim cap across the wall's top, and an outer wall reaching
        /// down to the ground.
        /// </summary>
        public static void BuildWalls(IList<PhysicsSegment> segments)
        {
            segments.Clear();
            float half = InnerWidth / 2f;
            float top = OuterHeight;
            segments.Add(Ground);
            segments.Add(new PhysicsSegment(-half, Wall, half, Wall));
            segments.Add(new PhysicsSegment(-half, Wall, -half, top));
            segments.Add(new PhysicsSegment(-half - Wall, top, -half, top));
            segments.Add(new PhysicsSegment(-half - Wall, 0f, -half - Wall, top));
            segments.Add(new PhysicsSegment(half, Wall, half, top));
            segments.Add(new PhysicsSegment(half, top, half + Wall, top));
            segments.Add(new PhysicsSegment(half + Wall, 0f, half + Wall, top));
        }

        public static void BuildGroundOnly(IList<PhysicsSegment> segments)
        {
            segments.Clear();
            segments.Add(Ground);
        }

        /// <summary>
        /// The spread is clamped to [-1, 1] and scaled so that a bomb of BombRadius stays inside
        /// the inner width; a spread of 1 gives 32 − 6.69 ≈ 25.3.
        /// </summary>
        public static float DropX(float spread)
        {
            return Math.Max(-1f, Math.Min(1f, spread)) * (InnerWidth / 2f - BombRadius);
        }
    }
}
