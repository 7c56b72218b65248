/*
 * Unit tests for the mod's core rules, each building its object directly with no shared state
 * between tests. The bomb chest timeline is driven by BombAdded, AddDamage, ThrowFinished, Reset
 * and Tick, and the tests read the events that Tick appends. The classes after it check the damage
 * tally, the flame curve, the boss-health target, the bomb physics, the chest shape, the fire grid
 * and the chest debris. They do this by feeding chosen numbers and checking the values that come
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeglinBalatroScore.Core;
using Xunit;

namespace PeglinBalatroScore.Tests
{
    public class BombChestTimelineTests
    {
        /// <summary>
        /// Each call returns only the events that Tick appends for this span of time, because it
        /// passes Tick a fresh list.
        /// </summary>
        private static List<ChestEvent> Tick(BombChestTimeline t, float seconds)
        {
            var events = new List<ChestEvent>();
            t.Tick(seconds, events);
            return events;
        }

        /// <summary>
        /// Each argument adds one bomb, and true marks it rigged. FirstBombStartsANewChest shows
        /// that the first bomb opens chest 1 in the Filling phase.
        /// </summary>
        private static BombChestTimeline Chest(params bool[] bombs)
        {
            var t = new BombChestTimeline();
            foreach (bool rigged in bombs) t.BombAdded(rigged);
            return t;
        }

        /// <summary>
        /// One plain bomb and then ThrowFinished leave the chest Exploded. Its drop, burst,
        /// detonate and total events stay queued until the next Tick.
        /// </summary>
        private static BombChestTimeline Exploded()
        {
            var t = Chest(false);
            t.ThrowFinished();
            return t;
        }

        [Fact]
        public void FirstBombStartsANewChest()
        {
            var t = Chest(false, false);
            Assert.Equal((ChestPhase.Filling, 1), (t.Phase, t.ChestId));
            t.AddDamage(50);
            t.ThrowFinished();
            // A new bomb that comes while the exploded chest's events are still queued starts
            // chest 2 at once. Dropped and Damage go back to zero, so the 50 is lost. The next
            // Tick gives only this rigged bomb's drop, so the old chest's queued events are never
            // emitted.
            t.BombAdded(true); // before the queued events were ticked out
            Assert.Equal((ChestPhase.Filling, 2, 0, 0L), (t.Phase, t.ChestId, t.Dropped, t.Damage));
            var events = Tick(t, 0f);
            Assert.Equal(ChestEventKind.Drop, Assert.Single(events).Kind);
            Assert.True(events[0].Rigged);
        }

        [Fact]
        public void DropsAre012SecondsApartKeepingTheOvershoot()
        {
            var t = Chest(false, false, false, false, false);
            // Drops come at 0, 0.12 and 0.24 s, which makes three in 0.3 s. The fourth is due at
            // 0.36 s. After 0.05 s more the clock is at 0.35 and nothing drops; after 0.02 s more
            // it is at 0.37 and one drops, so the leftover time carries forward.
            Assert.Equal(3, Tick(t, 0.3f).Count(e => e.Kind == ChestEventKind.Drop && !e.Instant));
            Assert.Empty(Tick(t, 0.05f)); // 0.06 s were left
            Assert.Single(Tick(t, 0.02f));
        }

        [Fact]
        public void EmptyQueueBanksNoCatchUpDrops()
        {
            var t = Chest(false);
            Assert.Single(Tick(t, 1f));
            for (int i = 0; i < 3; i++) t.BombAdded(false);
            // The idle 0.88 s after the only drop is not banked. Three new bombs give one drop in
            // 0.01 s, not three.
            Assert.Single(Tick(t, 0.01f));
        }

        [Fact]
        public void ThrowFinishedQueuesInstantDropsThenTheExplosion()
        {
            var t = Chest(false, true, false);
            Assert.Single(Tick(t, 0.05f));
            // One bomb has dropped and two are still waiting. ThrowFinished makes the chest
            // Exploded at once and queues those two as Instant drops, the rigged one first,
            // followed by Burst, DetonateAll and ShowTotal. All five come out on a zero-length
            // Tick, and Dropped counts all three bombs.
            t.ThrowFinished();
            Assert.Equal(ChestPhase.Exploded, t.Phase);
            var events = Tick(t, 0f);
            Assert.Equal(new[] { ChestEventKind.Drop, ChestEventKind.Drop, ChestEventKind.Burst,
                ChestEventKind.DetonateAll, ChestEventKind.ShowTotal }, events.Select(e => e.Kind));
            Assert.Equal(new[] { (true, true), (false, true) }, events.Take(2).Select(e => (e.Rigged, e.Instant)));
            Assert.Equal(3, t.Dropped);
            t.ThrowFinished(); // only a filling chest explodes
            Assert.Empty(Tick(t, 0f));
            // A timeline with no bombs never reaches Filling, so ThrowFinished on it queues
            // nothing either.
            t = new BombChestTimeline();
            t.ThrowFinished();
            Assert.Empty(Tick(t, 0f));
        }

        [Fact]
        public void AddDamageSkipsHiddenAndNonPositiveAndSaturates()
        {
            var t = new BombChestTimeline();
            // Damage sent before any chest exists, while the timeline is Hidden, is not counted.
            t.AddDamage(10);
            Assert.Equal(0L, t.Damage);
            t = Exploded();
            t.AddDamage(10);
            t.AddDamage(0);
            // Zero and negative amounts are skipped, so the damage stays at 10.
            t.AddDamage(-5);
            Assert.Equal(10L, t.Damage);
            // 10 plus (long.MaxValue − 5) would overflow, and the test expects the damage to stop
            // at long.MaxValue rather than wrap.
            t.AddDamage(long.MaxValue - 5);
            Assert.Equal(long.MaxValue, t.Damage);
        }

        [Fact]
        public void HideComesAfterTheDelayNeverWithQueuedEvents()
        {
            var t = Exploded();
            // The 10 s Tick that emits the queued events does not count toward the hide delay. The
            // delay starts only after that Tick: just under AfterExplosionSeconds later there is
            // still nothing, and 0.1 s past it the Hide event comes.
            Assert.DoesNotContain(Tick(t, 10f), e => e.Kind == ChestEventKind.Hide);
            Assert.Empty(Tick(t, BombChestTimeline.AfterExplosionSeconds - 0.1f));
            Assert.Equal(ChestEventKind.Hide, Assert.Single(Tick(t, 0.2f)).Kind);
            Assert.Equal(ChestPhase.Hidden, t.Phase);
        }

        [Fact]
        public void ResetHidesAndClearsButKeepsTheChestId()
        {
            var t = Exploded();
            t.AddDamage(7);
            // Reset also throws away whatever is queued, so even 10 s of ticking gives no events.
            // The next bomb still opens chest 2, because ChestId keeps counting.
            t.Reset();
            Assert.Equal((ChestPhase.Hidden, 0, 0L), (t.Phase, t.Dropped, t.Damage));
            Assert.Empty(Tick(t, 10f));
            t.BombAdded(false);
            Assert.Equal(2, t.ChestId);
        }
    }

    public class BombTallyTests
    {
        [Fact]
        public void EachBombCountsOncePerTallyAndTheTotalSaturates()
        {
            // Add takes a bomb id and an amount. Add(1, 99) is ignored because id 1 was already
            // counted. Add(2, 0) does not use up id 2, because the later Add(2, 5) still counts,
            // which gives 10 + 5 = 15.
            var tally = new BombTally();
            tally.Add(1, 10);
            tally.Add(1, 99);
            tally.Add(2, 0);
            tally.Add(2, 5);
            Assert.True(tally.TakeTotal(out long total));
            Assert.Equal(15L, total);
            // (long.MaxValue − 1) + 5 would overflow, and the test expects the total to stop at
            // long.MaxValue.
            tally.Add(1, long.MaxValue - 1); // ids are free again after TakeTotal
            tally.Add(2, 5);
            tally.TakeTotal(out total);
            Assert.Equal(long.MaxValue, total);
        }

        [Fact]
        public void TakeTotalIsFalseWhenNothingCountedAndClears()
        {
            var tally = new BombTally();
            Assert.False(tally.TakeTotal(out _));
            tally.Add(1, 10);
            // TakeTotal empties the tally, so a second call returns false and sets the total to 0.
            tally.TakeTotal(out _);
            Assert.False(tally.TakeTotal(out long total));
            Assert.Equal(0L, total);
        }
    }

    public class FlameCurveTests
    {
        /// <summary>
        /// Floor 1 and every floor below it give 0.05, and floor 9 gives 0.1.
        /// </summary>
        [Theory]
        [InlineData(-3, 0.05)]
        [InlineData(1, 0.05)]
        [InlineData(9, 0.1)]
        public void StartRatioIsHalfOnFloorOneAndCappedAfter(int floor, double expected) =>
            Assert.Equal(expected, FlameCurve.StartRatioForFloor(floor), 9);

        /// <summary>
        /// A score of a tenth of the target or less gives 0. A score at 55% of the target gives
        /// 0.5, at the target 1, and at ten times the target 3. A target of 0 or a negative score
        /// gives 0.
        /// </summary>
        [Theory]
        [InlineData(5, 100, 0.0)]
        [InlineData(10, 100, 0.0)]
        [InlineData(55, 100, 0.5)]
        [InlineData(100, 100, 1.0)]
        [InlineData(1000, 100, 3.0)]
        [InlineData(50, 0, 0.0)]
        [InlineData(-50, 100, 0.0)]
        public void Intensity(long score, long target, double expected) =>
            Assert.Equal(expected, FlameCurve.Intensity(score, target), 9);

        /// <summary>
        /// The result is true only when the previous score was below the target and the new score
        /// reaches it: 99 to 100 crosses a target of 100. A score already at the target, a score
        /// that never gets there, or a target of 0 gives false.
        /// </summary>
        [Theory]
        [InlineData(99, 100, 100, true)]
        [InlineData(100, 150, 100, false)]
        [InlineData(50, 99, 100, false)]
        [InlineData(-1, 0, 0, false)]
        public void CrossedTargetOnlyWhenFirstReached(long previous, long score, long target, bool expected) =>
            Assert.Equal(expected, FlameCurve.CrossedTarget(previous, score, target));
    }

    public class BossHealthRulesTests
    {
        /// <summary>
        /// The spawn carries a normal health of 100 and a cruciball health of 150. A boss takes the
        /// cruciball health from level 10 and other enemies from level 6; below those levels the
        /// normal health is used.
        /// </summary>
        [Theory]
        [InlineData(true, 9, 100f)]
        [InlineData(true, 10, 150f)]
        [InlineData(false, 5, 100f)]
        [InlineData(false, 6, 150f)]
        public void FirstCruciballHealthAppliesFromTheThreshold(bool boss, int level, float expected) =>
            Assert.Equal(expected, BossHealthRules.MaxHealth(new BossFightSpawn(0, boss, 100f, 150f), level));

        [Fact]
        public void TargetIsTheHighestBossHealthRoundedUp()
        {
            var spawns = new[] {
                new BossFightSpawn(0, false, 900f, 900f),
                new BossFightSpawn(1, true, 120.2f, 120.2f),
                new BossFightSpawn(2, true, 80f, 80f),
            };
            // The non-boss spawn with 900 is ignored because bosses are present. The higher boss
            // health, 120.2, is rounded up to 121.
            Assert.Equal(121L, BossHealthRules.TargetHealth(spawns, 0));
        }

        [Fact]
        public void WithoutABossTheHighestSpawnAtTheLevelCounts()
        {
            var spawns = new[] { new BossFightSpawn(0, false, 40f, 300f), new BossFightSpawn(1, false, 70f, 70f) };
            // At level 6 the first spawn uses its cruciball health of 300, which beats the second
            // spawn's 70.
            Assert.Equal(300L, BossHealthRules.TargetHealth(spawns, 6));
        }

        [Fact]
        public void EmptyZeroOrNaNGivesZero()
        {
            // An empty list, a health of 0 and a NaN health all give 0.
            Assert.Equal(0L, BossHealthRules.TargetHealth(new BossFightSpawn[0], 0));
            foreach (float h in new[] { 0f, float.NaN })
                Assert.Equal(0L, BossHealthRules.TargetHealth(new[] { new BossFightSpawn(0, true, h, h) }, 0));
        }
    }

    public class BombPhysicsTests
    {
        private const float Step = BombPhysics.StepSeconds, Sub = Step / 4f;

        /// <summary>
        /// The ball starts at (x, y) with the given radius and vertical speed. Gravity defaults to
        /// 0, so the ball does not fall unless a test asks for it.
        /// </summary>
        private static (BombPhysics, PhysicsBall) OneBall(float x, float y, float radius = 1f, float gravity = 0f, float vy = 0f)
        {
            var physics = new BombPhysics { Gravity = gravity };
            return (physics, physics.AddBall(x, y, radius, 0f, vy));
        }

        [Theory]
        [InlineData(0f, 0f, 24.38f)]
        [InlineData(100f, 5f, 5f)]
        public void ClearDropHeightClearsEveryBallByOne(float x, float minY, float expected) =>
            Assert.Equal(expected, OneBall(0f, 10f, 6.69f).Item1.ClearDropHeight(x, 6.69f, minY), 2);

        [Fact]
        public void AdvanceRunsAtMostEightStepsAndDropsTheRest()
        {
            var (advanced, a) = OneBall(0f, 100f, 1f, -1400f);
            var (stepped, s) = OneBall(0f, 100f, 1f, -1400f);
            // A whole second of Advance matches exactly eight Steps, so the rest of the second is
            // thrown away. The next Advance(Step) matches one more Step, which shows nothing was
            // carried over.
            advanced.Advance(1f);
            for (int i = 0; i < 8; i++) stepped.Step(Step);
            Assert.Equal(s.Y, a.Y, 4);
            advanced.Advance(Step);
            stepped.Step(Step);
            Assert.Equal(s.Y, a.Y, 4);
        }

        [Fact]
        public void AStartingVelocityIsKeptOverTheFirstStep()
        {
            var (physics, ball) = OneBall(0f, 0f, vy: 120f);
            physics.Step(Step);
            // With no gravity the ball moves 120 × StepSeconds in one step, so its starting
            // velocity is used in full.
            Assert.Equal(120f * Step, ball.Y, 3);
        }

        [Fact]
        public void SpeedIsCappedAtMaxSpeed()
        {
            var (physics, ball) = OneBall(0f, 0f);
            // With X at 0, a PreviousX of −100 stands for a speed far above MaxSpeed. After one
            // step the measured speed is between 0.99 and 1.0001 times MaxSpeed.
            ball.PreviousX = -100f;
            physics.Step(Step);
            Assert.InRange(ball.VelocityX(Sub), physics.MaxSpeed * 0.99f, physics.MaxSpeed * 1.0001f);
        }

        [Theory]
        [InlineData(0.00005f, true)] // as good as coincident: pushed apart sideways
        [InlineData(1.5f, false)]
        public void OverlappingBallsSeparateAndTheHigherOneLands(float y, bool sideways)
        {
            var (physics, first) = OneBall(0f, 0f);
            var second = physics.AddBall(0f, y, 1f);
            physics.Step(Step);
            // The two balls together need 2 units of separation, since each has radius 1. Balls
            // that are nearly on top of each other are pushed apart along x; balls 1.5 apart are
            // pushed apart along y. Only the upper ball is marked Landed.
            Assert.True(Math.Abs(sideways ? second.X - first.X : second.Y - first.Y) >= 2f - 1e-3f);
            Assert.Equal((false, true), (first.Landed, second.Landed));
        }

        [Theory]
        [InlineData(-10f, 10f, 1)]
        [InlineData(10f, -10f, -1)]
        public void CentreOnASegmentGoesAlongItsLeftHandNormal(float x1, float x2, int side)
        {
            var (physics, ball) = OneBall(0f, 0f);
            // Going from left to right, the segment's left-hand normal points up, so a ball
            // centred on it moves up; the reversed segment sends it down. Either way the ball
            // counts as Landed.
            physics.Segments.Add(new PhysicsSegment(x1, 0f, x2, 0f));
            physics.Step(Step);
            Assert.Equal(side, Math.Sign(ball.Y));
            Assert.True(ball.Landed);
        }

        [Fact]
        public void GroundFrictionSlowsAndRollsTheBallClockwiseToTheRight()
        {
            var (physics, ball) = OneBall(0f, 5f, 5f, -1400f);
            BombChestShape.BuildGroundOnly(physics.Segments);
            // The ball rests on the ground and moves right at 100. After one step its speed must
            // be between 1 and 100 × (0.9 × 0.999)^4 + 0.01, which is about 65.36.
            ball.PreviousX = -100f * Sub;
            physics.Step(Step);
            Assert.InRange(ball.VelocityX(Sub), 1f, 100f * (float)Math.Pow(0.9 * 0.999, 4) + 0.01f);
            // Rolling rightward turns clockwise, a negative angle with y up.
            Assert.True(ball.Angle < 0f);
        }

        [Theory]
        [InlineData(3f, 0, true, 5f, 0f, 1)]
        [InlineData(-3f, 0, true, 5f, 0f, -1)]
        [InlineData(0f, 0, true, 5f, 0f, -1)]  // centre: by index
        [InlineData(0f, 1, true, 5f, 0f, 1)]
        [InlineData(3f, 0, false, 5f, 0f, 0)]  // not landed
        [InlineData(3f, 0, true, float.MaxValue, 0f, 0)]  // the default
        [InlineData(3f, 0, true, 5f, 120f, 0)] // moving vertically
        public void SpillPushesRestingLandedBallsOutward(float x, int index, bool landed, float spillHeight, float vy, int side)
        {
            // Setting PreviousY gives the ball a vertical speed of vy. Only a ball that is landed,
            // at rest and above SpillHeight is pushed away from x = 0. A ball exactly at 0 goes
            // left when it is at index 0 and right when it is at index 1.
            var physics = new BombPhysics { Gravity = 0f, SpillHeight = spillHeight };
            if (index == 1) physics.AddBall(1000f, 1000f, 1f);
            var ball = physics.AddBall(x, 10f, 1f);
            (ball.Landed, ball.PreviousY) = (landed, 10f - vy * Sub);
            physics.Step(Step);
            Assert.Equal(side, Math.Sign(ball.X - x));
        }

        [Fact]
        public void AFullChestSettlesInsideItsWalls()
        {
            var physics = new BombPhysics();
            BombChestShape.BuildWalls(physics.Segments);
            float r = BombChestShape.BombRadius;
            var random = new Random(3);
            // A seeded Random makes the fill repeatable. Each bomb is dropped at a random DropX
            // from a height clear of the bombs already there, and then runs 20 frames before the
            // next one.
            for (int i = 0; i < BombChestShape.FillsAt; i++)
            {
                float x = BombChestShape.DropX((float)(random.NextDouble() * 2.0 - 1.0));
                physics.AddBall(x, physics.ClearDropHeight(x, r, BombChestShape.OuterHeight + 20f), r);
                for (int f = 0; f < 20; f++) physics.Advance(1f / 60f);
            }
            // After 300 more frames every ball must be at rest, within 32 − r of the centre, and
            // above Wall + r, with 0.05 allowed either way.
            for (int f = 0; f < 300; f++) physics.Advance(1f / 60f);
            Assert.True(physics.IsSettled());
            Assert.All(physics.Balls, b => Assert.True(Math.Abs(b.X) <= 32f - r + 0.05f && b.Y >= BombChestShape.Wall + r - 0.05f));
        }
    }

    public class BombChestShapeTests
    {
        /// <summary>
        /// DropX scales the spread by half the inner width less one bomb radius. The spread is
        /// limited to ±1, so 5 gives the full 1 and 0.5 gives half.
        /// </summary>
        [Theory]
        [InlineData(5f, 1f)]
        [InlineData(-5f, -1f)]
        [InlineData(0.5f, 0.5f)]
        public void DropXKeepsTheBombInsideTheInnerWalls(float spread, float fraction) =>
            Assert.Equal(fraction * (BombChestShape.InnerWidth / 2f - BombChestShape.BombRadius), BombChestShape.DropX(spread), 4);
    }

    public class FireSimulationTests
    {
        /// <summary>
        /// A width or height of zero throws, and the exception names the parameter that was zero.
        /// </summary>
        [Theory]
        [InlineData(0, 5, "width")]
        [InlineData(5, 0, "height")]
        public void NonPositiveSizeThrows(int width, int height, string param) =>
            Assert.Equal(param, Assert.Throws<ArgumentOutOfRangeException>(() => new FireSimulation(width, height, 1)).ParamName);

        [Fact]
        public void BottomRowIsReseededAndZeroIntensityPutsTheFireOut()
        {
            var fire = new FireSimulation(16, 12, 7);
            // After 20 steps at full intensity, every cell in row 0 is between 0.85 and 1. Twelve
            // steps at zero intensity, one for each row, then leave every row cold.
            for (int i = 0; i < 20; i++) fire.Step(1.0);
            for (int x = 0; x < 16; x++) Assert.InRange(fire[x, 0], 0.85f, 1f);
            for (int i = 0; i < 12; i++) fire.Step(0.0);
            for (int y = 0; y < 12; y++) Assert.Equal(0f, fire.RowHeat(y));
        }

        [Fact]
        public void IntensitySetsTheReachAgainstTheReferenceHeight()
        {
            var strong = new FireSimulation(16, 60, 7, 40);
            var faint = new FireSimulation(16, 60, 7, 40);
            // Both grids run 80 steps with the same arguments apart from intensity, so only the
            // intensity changes how far the heat reaches.
            for (int i = 0; i < 80; i++) { strong.Step(1.0); faint.Step(0.001); }
            Assert.True(strong.RowHeat(20) > 0.2f); // about 40 rows
            Assert.Equal(0f, strong.RowHeat(52));
            Assert.Equal(0f, faint.RowHeat(8)); // about 4.8 rows
        }

        [Fact]
        public void CopyFromCopiesSharedRowsAndNeedsEqualWidths()
        {
            var source = new FireSimulation(8, 10, 7);
            for (int i = 0; i < 20; i++) source.Step(1.0);
            // A copy with 5 rows takes the first 5 of the source's 10, and a copy with 20 rows
            // takes all 10. A width that differs from the source's throws.
            foreach (int height in new[] { 5, 20 })
            {
                var copy = new FireSimulation(8, height, 1);
                copy.CopyFrom(source);
                for (int y = 0; y < Math.Min(height, 10); y++) Assert.Equal(source.RowHeat(y), copy.RowHeat(y));
            }
            Assert.Throws<ArgumentException>(() => new FireSimulation(9, 10, 1).CopyFrom(source));
        }
    }

    public class ChestDebrisTests
    {
        [Fact]
        public void BurstIsSeededPlanksFirstAndFliesUpAndOut()
        {
            ChestDebris debris = new ChestDebris(), again = new ChestDebris();
            debris.Shatter(0f, 0f, 0f, 0f, new Random(1)); // replaced by the burst
            // Burst puts 4 planks first and then 6 splinters in the piece list. The same seed, 42,
            // gives exactly the same positions, velocities and spins, and every piece starts
            // upward.
            debris.Burst(4, 6, 42);
            again.Burst(4, 6, 42);
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i >= 4), debris.Pieces.Select(p => p.Splinter));
            Assert.Equal(debris.Pieces.Select(p => (p.X, p.Y, p.VelocityX, p.VelocityY, p.Spin)),
                again.Pieces.Select(p => (p.X, p.Y, p.VelocityX, p.VelocityY, p.Spin)));
            Assert.All(debris.Pieces, p => Assert.True(p.VelocityY > 0f));
            // Past half the half-width, the ±0.5 jitter cannot turn a piece inward.
            Assert.All(debris.Pieces.Where(p => Math.Abs(p.X) > BombChestShape.OuterWidth / 4f),
                p => Assert.Equal(Math.Sign(p.X), Math.Sign(p.VelocityX)));
        }

        [Theory]
        [InlineData(0f, -10f, 0f, 0f)] // straight below the centre
        [InlineData(5f, 5f, 5f, 5f)]   // on the centre
        public void ShatteredPiecesAlwaysStartUpward(float x, float y, float centreX, float centreY)
        {
            var debris = new ChestDebris();
            // Shatter returns the one piece it adds. Even straight below the centre, or exactly on
            // it, the piece starts upward at 200 to 400 and its VelocityX is a number, not NaN.
            var piece = debris.Shatter(x, y, centreX, centreY, new Random(5));
            Assert.Same(piece, debris.Pieces.Single());
            Assert.InRange(piece.VelocityY, 200f, 400f);
            Assert.False(float.IsNaN(piece.VelocityX));
        }

        [Theory]
        [InlineData(-1000f, 354.9f)]
        [InlineData(-50f, 0f)]
        public void GroundBounceKeeps35PercentAndStopsSlowRebounds(float velocityY, float rebound)
        {
            var debris = new ChestDebris();
            var piece = debris.Shatter(0f, 0f, 0f, 0f, new Random(1));
            (piece.Y, piece.VelocityX, piece.Spin, piece.VelocityY) = (0.1f, 100f, 8f, velocityY);
            // After landing, Y is clamped to 0 and VelocityX and Spin keep 75%, so 100 becomes 75
            // and 8 becomes 6. The expected rebound of 354.9 is 35% of 1014. A fall at −50 is
            // expected to give no rebound at all.
            debris.Step(0.01f);
            Assert.Equal((0f, 75f, 6f), (piece.Y, piece.VelocityX, piece.Spin));
            Assert.Equal(rebound, piece.VelocityY, 2);
        }
    }
}
