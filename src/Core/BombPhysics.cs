/*
 * A small 2D Verlet simulation for the bombs, in which each ball stores its current and previous
 * position so that its velocity is their difference over a substep. Advance turns real time into
 * fixed 1/120 s steps, and each step is split into four substeps. Each substep integrates gravity,
 * runs four rounds of ball-ball and ball-segment solving, then caps speed. Segments are supplied
 * from outside through the Segments list. IsSettled and ClearDropHeight report whether the pile is
 * still and where a new ball can start without overlapping. Balls resting above SpillHeight are
 * pushed sideways so an overfull chest overflows.
 */
using System;
using System.Collections.Generic;

namespace PeglinBalatroScore.Core
{
    /// <summary>
    /// Landed becomes true once the ball touches a segment or rests on another ball, and nothing
    /// here clears it; it gates the spill push.
    /// </summary>
    public class PhysicsBall
    {
        public float X;
        public float Y;
        public float PreviousX;
        public float PreviousY;
        public float Radius;
        public float Angle;
        public bool Landed;

        /// <summary>
        /// Gives units per second for a move measured over dt; callers here pass the substep,
        /// StepSeconds / 4.
        /// </summary>
        public float VelocityX(float dt)
        {
            return (X - PreviousX) / dt;
        }

        public float VelocityY(float dt)
        {
            return (Y - PreviousY) / dt;
        }
    }

    public struct PhysicsSegment
    {
        public float X1;
        public float Y1;
        public float X2;
        public float Y2;

        public PhysicsSegment(float x1, float y1, float x2, float y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }
    }

    public class BombPhysics
    {
        public const float StepSeconds = 1f / 120f;
        private const int SubSteps = 4;
        private const int SolverIterations = 4;
        /// <summary>
        /// The spill push applies only while vertical motion is slower than this, in units per
        /// second.
        /// </summary>
        private const float SpillRestingSpeed = 60f;

        private readonly List<PhysicsBall> _balls = new List<PhysicsBall>();
        private readonly List<PhysicsSegment> _segments = new List<PhysicsSegment>();
        private float _accumulator;

        /// <summary>
        /// Y points up, so gravity is negative.
        /// </summary>
        public float Gravity { get; set; } = -1400f;
        public float MaxSpeed { get; set; } = 900f;
        /// <summary>
        /// The default of float.MaxValue means no ball is ever pushed to spill until a caller
        /// lowers it.
        /// </summary>
        public float SpillHeight { get; set; } = float.MaxValue;
        public float SpillPush { get; set; } = 700f;
        public float Friction { get; set; } = 0.9f;

        public IReadOnlyList<PhysicsBall> Balls => _balls;
        public IList<PhysicsSegment> Segments => _segments;

        public PhysicsBall AddBall(float x, float y, float radius, float velocityX = 0f, float velocityY = 0f)
        {
            // The starting velocity is encoded as the offset from the previous position, over the
            // substep that each move is measured against.
            var ball = new PhysicsBall {
                X = x,
                Y = y,
                PreviousX = x - velocityX * StepSeconds / SubSteps,
                PreviousY = y - velocityY * StepSeconds / SubSteps,
                Radius = radius,
            };
            _balls.Add(ball);
            return ball;
        }

        public void Clear()
        {
            _balls.Clear();
            _accumulator = 0f;
        }

        public void Remove(PhysicsBall ball)
        {
            _balls.Remove(ball);
        }

        /// <summary>
        /// Returns the lowest y, at least minY, at which a ball of this radius at x clears every
        /// existing ball by a 1-unit gap. For each ball within horizontal reach, it takes the
        /// height at which the circles would just touch. An existing ball of radius 6 at (0, 10)
        /// and a new radius-6 ball at x = 5 give reach 13 and 10 + sqrt(169 − 25) = 22.
        /// </summary>
        public float ClearDropHeight(float x, float radius, float minY)
        {
            float height = minY;
            foreach (var ball in _balls)
            {
                float reach = ball.Radius + radius + 1f;
                float dx = Math.Abs(ball.X - x);
                if (dx < reach)
                {
                    float above = ball.Y + (float)Math.Sqrt(reach * reach - dx * dx);
                    height = Math.Max(height, above);
                }
            }
            return height;
        }

        public void Advance(float seconds)
        {
            // Banked time is capped at 8 steps' worth (0.0667 s), so one long frame runs at most
            // eight steps and the simulation slows down instead of running an unbounded number of
            // steps.
            _accumulator = Math.Min(_accumulator + seconds, 0.06666667f);
            while (_accumulator >= StepSeconds)
            {
                _accumulator -= StepSeconds;
                Step(StepSeconds);
            }
        }

        /// <summary>
        /// Speeds are measured per substep, matching how moves are stored; with no balls this
        /// returns true.
        /// </summary>
        public bool IsSettled(float speedThreshold = 25f)
        {
            foreach (var ball in _balls)
            {
                float vx = ball.VelocityX(StepSeconds / SubSteps);
                float vy = ball.VelocityY(StepSeconds / SubSteps);
                if (vx * vx + vy * vy > speedThreshold * speedThreshold) return false;
            }
            return true;
        }

        /// <summary>
        /// Step can be called directly with any dt; Advance always passes StepSeconds.
        /// </summary>
        public void Step(float dt)
        {
            float sub = dt / SubSteps;
            for (int step = 0; step < SubSteps; step++)
            {
                for (int i = 0; i < _balls.Count; i++)
                {
                    var ball = _balls[i];
                    // Horizontal motion loses 0.1% per substep as drag, while vertical motion is
                    // left undamped.
                    float moveX = (ball.X - ball.PreviousX) * 0.999f;
                    float moveY = ball.Y - ball.PreviousY;
                    ball.PreviousX = ball.X;
                    ball.PreviousY = ball.Y;
                    float push = 0f;
                    // A landed ball above the spill height that is barely moving vertically is
                    // pushed away from the centre. A ball within 0.5 of the centre alternates
                    // direction by index. The push is added as a displacement a·dt², the same form
                    // as gravity.
                    if (ball.Landed && ball.Y > SpillHeight && Math.Abs(moveY) < SpillRestingSpeed * sub)
                    {
                        float side = Math.Abs(ball.X) > 0.5f ? Math.Sign(ball.X) : (i % 2 == 0 ? -1f : 1f);
                        push = side * SpillPush * sub * sub;
                    }
                    ball.X += moveX + push;
                    ball.Y += moveY + Gravity * sub * sub;
                }
                // Several rounds let an overlap created while fixing one contact be resolved in
                // the next round.
                for (int iteration = 0; iteration < SolverIterations; iteration++)
                {
                    SolveBallPairs();
                    SolveSegments();
                }
                // Runs after solving because position corrections also raise the implied velocity
                // (position minus previous), and this clamps it before the next substep.
                LimitSpeed(sub);
            }
        }

        /// <summary>
        /// Clamps by moving the previous position closer while keeping the current one. A MaxSpeed
        /// of 900 with a 1/480 s substep allows 1.875 units per substep.
        /// </summary>
        private void LimitSpeed(float dt)
        {
            float max = MaxSpeed * dt;
            foreach (var ball in _balls)
            {
                float moveX = ball.X - ball.PreviousX;
                float moveY = ball.Y - ball.PreviousY;
                float lengthSq = moveX * moveX + moveY * moveY;
                if (lengthSq > max * max)
                {
                    float scale = max / (float)Math.Sqrt(lengthSq);
                    ball.PreviousX = ball.X - moveX * scale;
                    ball.PreviousY = ball.Y - moveY * scale;
                }
            }
        }

        /// <summary>
        /// Each overlapping pair is pushed apart along the line between centres, half the overlap
        /// each, whatever their radii.
        /// </summary>
        private void SolveBallPairs()
        {
            for (int i = 0; i < _balls.Count; i++)
            {
                var first = _balls[i];
                for (int j = i + 1; j < _balls.Count; j++)
                {
                    var second = _balls[j];
                    float dx = second.X - first.X;
                    float dy = second.Y - first.Y;
                    float minDistance = first.Radius + second.Radius;
                    float distanceSq = dx * dx + dy * dy;
                    if (distanceSq >= minDistance * minDistance) continue;

                    float distance = (float)Math.Sqrt(distanceSq);
                    // Coincident centres give no direction, so a tiny horizontal offset is used,
                    // with its sign set by the parity of j.
                    if (distance < 0.0001f)
                    {
                        dx = 0.01f * (j % 2 == 0 ? 1 : -1);
                        dy = 0f;
                        distance = 0.01f;
                    }
                    float correction = (minDistance - distance) / distance * 0.5f;
                    first.X -= dx * correction;
                    first.Y -= dy * correction;
                    second.X += dx * correction;
                    second.Y += dy * correction;
                    // Whichever ball ends up higher is marked as resting on the other.
                    if (second.Y > first.Y) second.Landed = true;
                    else first.Landed = true;
                }
            }
        }

        /// <summary>
        /// Each ball is tested against each segment. A ball is pushed out along the normal from the
        /// closest point and marked landed. Friction then removes part of its sliding motion and
        /// turns the rest into rotation.
        /// </summary>
        private void SolveSegments()
        {
            foreach (var ball in _balls)
            {
                foreach (var segment in _segments)
                {
                    ClosestPoint(segment, ball.X, ball.Y, out float closestX, out float closestY);
                    float dx = ball.X - closestX;
                    float dy = ball.Y - closestY;
                    float distanceSq = dx * dx + dy * dy;
                    if (distanceSq >= ball.Radius * ball.Radius) continue;

                    float distance = (float)Math.Sqrt(distanceSq);
                    float normalX, normalY;
                    // A centre lying exactly on the segment uses the segment's left-hand normal
                    // (−dy, dx); for the ground, from (−2000, 0) to (2000, 0), this gives (0, 1),
                    // pointing up.
                    if (distance < 0.0001f)
                    {
                        float segX = segment.X2 - segment.X1;
                        float segY = segment.Y2 - segment.Y1;
                        float length = (float)Math.Sqrt(segX * segX + segY * segY);
                        normalX = -segY / length;
                        normalY = segX / length;
                        distance = 0f;
                    }
                    else
                    {
                        normalX = dx / distance;
                        normalY = dy / distance;
                    }
                    float depth = ball.Radius - distance;
                    ball.X += normalX * depth;
                    ball.Y += normalY * depth;
                    ball.Landed = true;

                    // Tangent is the motion along the segment. Friction 0.9 keeps 90% of it and
                    // removes the other 10% by shifting the previous position, and Angle advances
                    // by kept / Radius as rolling.
                    float moveX = ball.X - ball.PreviousX;
                    float moveY = ball.Y - ball.PreviousY;
                    float tangent = moveX * -normalY + moveY * normalX;
                    float kept = tangent * Friction;
                    ball.PreviousX += -normalY * (tangent - kept);
                    ball.PreviousY += normalX * (tangent - kept);
                    ball.Angle += kept / ball.Radius;
                }
            }
        }

        /// <summary>
        /// The projection t is clamped to [0, 1], so points beyond either end map to that endpoint;
        /// a zero-length segment returns its first point.
        /// </summary>
        private static void ClosestPoint(PhysicsSegment s, float px, float py, out float cx, out float cy)
        {
            float dx = s.X2 - s.X1;
            float dy = s.Y2 - s.Y1;
            float lengthSq = dx * dx + dy * dy;
            float t = lengthSq > 0f ? ((px - s.X1) * dx + (py - s.Y1) * dy) / lengthSq : 0f;
            t = Math.Max(0f, Math.Min(1f, t));
            cx = s.X1 + dx * t;
            cy = s.Y1 + dy * t;
        }
    }
}
