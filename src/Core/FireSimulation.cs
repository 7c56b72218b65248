/*
 * A grid fire effect with row 0 at the bottom. Each Step reseeds the bottom row with random heat
 * between 0.85 and 1, or zero when intensity is not positive. It then rebuilds each row above from
 * a random neighbouring column of the row below, minus random cooling, so heat stays within [0,
 * 1]. Cooling shrinks as flame reach grows, giving taller flames at higher intensity. Reach is
 * measured against ReferenceHeight when one is given, otherwise against Height.
 */
using System;

namespace PeglinBalatroScore.Core
{
    public class FireSimulation
    {
        public const double MinReach = 0.12;

        private readonly float[] _heat;
        private readonly Random _random;

        public int Width { get; }
        public int Height { get; }
        public int ReferenceHeight { get; }

        public FireSimulation(int width, int height, int seed, int referenceHeight = 0)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? nameof(width) : nameof(height));
            Width = width;
            Height = height;
            ReferenceHeight = referenceHeight > 0 ? referenceHeight : height;
            _heat = new float[width * height];
            _random = new Random(seed);
        }

        public float this[int x, int y] => _heat[y * Width + x];

        public void Step(double intensity)
        {
            bool burning = intensity > 0.0;
            for (int x = 0; x < Width; x++)
                _heat[x] = burning ? (float)(0.85 + _random.NextDouble() * 0.15) : 0f;

            // Reach in cells: 12% of the reference height at intensity 0, 100% at intensity 1, and
            // more beyond that. With a reference of 100 and intensity 0.5, reach is 56 and cooling
            // averages 1/56 per row, so heat near 0.9 fades after about 50 rows.
            double reach = ReferenceHeight * (MinReach + 0.88 * Math.Max(0.0, intensity));
            // When not burning, cooling of 1 removes an average of 1 per row per step, so the fire
            // dies out within a few steps.
            double cooling = burning ? 1.0 / reach : 1.0;
            // Rows are rebuilt from the top down, so each row reads the row below as it stood
            // before this step and flames rise one row per step.
            for (int y = Height - 1; y >= 1; y--)
            {
                for (int x = 0; x < Width; x++)
                {
                    int from = x + _random.Next(-1, 2);
                    // Cells whose random source column falls outside the grid go cold, which
                    // darkens the side edges.
                    if (from < 0 || from >= Width)
                    {
                        _heat[y * Width + x] = 0f;
                    }
                    else
                    {
                        float heat = _heat[(y - 1) * Width + from] - (float)(_random.NextDouble() * 2.0 * cooling);
                        _heat[y * Width + x] = heat > 0f ? heat : 0f;
                    }
                }
            }
        }

        /// <summary>
        /// The widths must match; if the heights differ, only the rows both grids share are copied,
        /// counting from the bottom.
        /// </summary>
        public void CopyFrom(FireSimulation other)
        {
            if (other.Width != Width)
                throw new ArgumentException("Fire can only be copied between simulations of the same width.", nameof(other));
            Array.Copy(other._heat, _heat, Math.Min(other._heat.Length, _heat.Length));
        }

        public float RowHeat(int y)
        {
            float sum = 0f;
            for (int x = 0; x < Width; x++)
                sum += _heat[y * Width + x];
            return sum / Width;
        }

        public void Clear()
        {
            Array.Clear(_heat, 0, _heat.Length);
        }
    }
}
