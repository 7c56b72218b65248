/*
 * Flying pieces for the chest explosion, moved by simple Euler steps: gravity, position, spin, and
 * a bounce on the ground at y = 0. Burst replaces all pieces with a seeded set of planks and
 * splinters spread over the chest's outline. Shatter adds one piece at a given point, flung away
 * from a centre, using a generator the caller passes in. Pieces are removed only by Burst or
 * Clear.
 */
using System;
using System.Collections.Generic;

namespace PeglinBalatroScore.Core
{
    public class DebrisPiece
    {
        public float X;
        public float Y;
        public float VelocityX;
        public float VelocityY;
        public float Angle;
        public float Spin;
        public bool Splinter;
    }

    public class ChestDebris
    {
        private readonly List<DebrisPiece> _pieces = new List<DebrisPiece>();

        public float Gravity { get; set; } = -1400f;
        public float Bounce { get; set; } = 0.35f;
        public float GroundFriction { get; set; } = 0.75f;

        public IReadOnlyList<DebrisPiece> Pieces => _pieces;

        /// <summary>
        /// The same seed reproduces the same burst. The first planks pieces are planks and the rest
        /// are splinters; splinters fly faster (350–800 against 250–550) and spin faster (up to ±25
        /// against ±12 per second).
        /// </summary>
        public void Burst(int planks, int splinters, int seed)
        {
            _pieces.Clear();
            var random = new Random(seed);
            float halfWidth = BombChestShape.OuterWidth / 2f;
            for (int i = 0; i < planks + splinters; i++)
            {
                bool splinter = i >= planks;
                float x = (float)(random.NextDouble() * 2.0 - 1.0) * halfWidth;
                float y = (float)random.NextDouble() * BombChestShape.OuterHeight;
                // Outward runs from −1 at the left edge to +1 at the right, with ±0.5 jitter, so
                // most pieces fly away from the middle. The vertical speed is 0.8–1.4 times the
                // speed, always upward.
                float outward = x / halfWidth;
                float speed = (float)(splinter
                    ? 350.0 + random.NextDouble() * 450.0
                    : 250.0 + random.NextDouble() * 300.0);
                _pieces.Add(new DebrisPiece {
                    X = x,
                    Y = y,
                    VelocityX = (outward + (float)(random.NextDouble() - 0.5)) * speed,
                    VelocityY = speed * (0.8f + (float)random.NextDouble() * 0.6f),
                    Angle = (float)(random.NextDouble() * Math.PI * 2.0),
                    Spin = (float)((random.NextDouble() * 2.0 - 1.0) * (splinter ? 25 : 12)),
                    Splinter = splinter,
                });
            }
        }

        public DebrisPiece Shatter(float x, float y, float centreX, float centreY, Random random)
        {
            float dx = x - centreX;
            float dy = y - centreY;
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            // A point at the centre gets a random horizontal direction. The vertical velocity
            // never takes the downward part of the direction, and it adds 200–400 of lift.
            float dirX = distance > 0.01f ? dx / distance : (float)(random.NextDouble() * 2.0 - 1.0);
            float dirY = distance > 0.01f ? dy / distance : 0f;
            float speed = 220f + (float)random.NextDouble() * 260f;
            var piece = new DebrisPiece {
                X = x,
                Y = y,
                VelocityX = dirX * speed,
                VelocityY = Math.Max(dirY, 0f) * speed + 200f + (float)random.NextDouble() * 200f,
                Spin = (float)((random.NextDouble() * 2.0 - 1.0) * 14.0),
            };
            _pieces.Add(piece);
            return piece;
        }

        public void Clear()
        {
            _pieces.Clear();
        }

        public void Step(float seconds)
        {
            foreach (var piece in _pieces)
            {
                piece.VelocityY += Gravity * seconds;
                piece.X += piece.VelocityX * seconds;
                piece.Y += piece.VelocityY * seconds;
                piece.Angle += piece.Spin * seconds;
                // On hitting the ground, the piece's vertical speed is reversed and scaled by
                // Bounce, and its horizontal speed and spin by GroundFriction. Landing at −300
                // gives 105 upward. Any rebound under 40 is zeroed so the piece comes to rest.
                if (piece.Y < 0f)
                {
                    piece.Y = 0f;
                    piece.VelocityY = -piece.VelocityY * Bounce;
                    piece.VelocityX *= GroundFriction;
                    piece.Spin *= GroundFriction;
                    if (Math.Abs(piece.VelocityY) < 40f) piece.VelocityY = 0f;
                }
            }
        }
    }
}
