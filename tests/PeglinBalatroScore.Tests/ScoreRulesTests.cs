/*
 * Unit tests for the score tracker's phases, the order in which a shot's target is chosen, the
 * short number format, the tooltip text, and the GUID-keyed registries. In the tracker, BeginShot
 * moves from Ready to Counting, CompleteShot moves to Result, and Tick goes back to Ready once the
 * hold time has passed. The result's report can be taken only once. The registries keep one entry
 * per GUID, and a callback that throws is skipped.
 */
using System;
using System.Collections.Generic;
using PeglinBalatroScore.Core;
using Xunit;

namespace PeglinBalatroScore.Tests
{
    public class ScoreTrackerTests
    {
        [Fact]
        public void AShotCountsLandsHoldsThenReturnsToReady()
        {
            var tracker = new ScoreTracker { ResultHoldSeconds = 1f };
            // Before BeginShot, Update is ignored and the total stays 0.
            tracker.Update(5, 2, 10);
            Assert.Equal(0, tracker.Total);

            tracker.BeginShot(heal: true);
            Assert.Equal(ScorePhase.Counting, tracker.Phase);
            tracker.Update(4, 3, 12);
            Assert.Equal((4L, 3L, 12L), (tracker.Pegs, tracker.PerPeg, tracker.Total));
            // Even 5 s of ticking does not end the Counting phase; only CompleteShot does.
            tracker.Tick(5f);
            Assert.Equal(ScorePhase.Counting, tracker.Phase);

            tracker.CompleteShot(12);
            Assert.Equal(ScorePhase.Result, tracker.Phase);
            Assert.True(tracker.ReportPending);
            Assert.Equal((12L, true), (tracker.LastShotTotal, tracker.LastShotWasHeal));
            // During Result, Update is ignored, so the total stays at the completed 12.
            tracker.Update(9, 9, 81);
            Assert.Equal(12, tracker.Total);

            // The hold is 1 s. A total of 0.6 s keeps the result; 1.2 s returns to Ready.
            tracker.Tick(0.6f);
            Assert.Equal(ScorePhase.Result, tracker.Phase);
            tracker.Tick(0.6f);
            Assert.Equal(ScorePhase.Ready, tracker.Phase);
        }

        [Fact]
        public void TheReportIsTakenOnceAndRefinedToTheGamesNumber()
        {
            var tracker = new ScoreTracker();
            Assert.False(tracker.TakeReport(out _, out _));
            // When no result is showing, RefineResult changes nothing.
            tracker.RefineResult(99);
            Assert.Equal(0, tracker.LastShotTotal);

            tracker.BeginShot(false);
            tracker.CompleteShot(40);
            // The game's own 45 replaces the counted 40, both on screen and in the report.
            tracker.RefineResult(45);
            Assert.Equal(45, tracker.Total);
            Assert.True(tracker.TakeReport(out long total, out bool heal));
            Assert.Equal((45L, false), (total, heal));
            Assert.False(tracker.TakeReport(out _, out _));

            // Refined after the report went out: the shown result still takes it.
            tracker.RefineResult(50);
            Assert.Equal(50, tracker.Total);
            Assert.False(tracker.ReportPending);
        }

        [Fact]
        public void ClearDropsACountWithoutAReport()
        {
            var tracker = new ScoreTracker();
            tracker.BeginShot(false);
            tracker.Update(3, 5, 15);
            // Clear drops the count and the report that has not yet been made.
            tracker.Clear();
            Assert.Equal(ScorePhase.Ready, tracker.Phase);
            Assert.Equal(0, tracker.Total);
            Assert.False(tracker.TakeReport(out _, out _));
        }
    }

    public class ShotTargetRulesTests
    {
        /// <summary>
        /// Each fallback records its name when it is called, so the tests can check that the
        /// lookups are lazy.
        /// </summary>
        static long Choose(bool healing, long heal, long provided, long boss, bool bossBattle,
            long toughestBoss, long toughestAny, List<string> calls) =>
            ShotTargetRules.Choose(healing, heal, provided, boss, bossBattle,
                () => { calls.Add("boss"); return toughestBoss; },
                () => { calls.Add("any"); return toughestAny; });

        /// <summary>
        /// The first rule that gives a value wins. Healing uses the heal amount. Otherwise a
        /// provided value above 0 wins, then the boss value, and then, in a boss battle, the
        /// toughest-boss lookup. Outside a boss battle the toughest-enemy lookup is used. Only the
        /// fallback that is actually reached gets called.
        /// </summary>
        [Theory]
        [InlineData(true, 80, 500, 300, true, 80, "")]
        [InlineData(false, 80, 500, 300, true, 500, "")]
        [InlineData(false, 80, 0, 300, true, 300, "")]
        [InlineData(false, 80, 0, 0, true, 200, "boss")]
        [InlineData(false, 80, 0, 0, false, 70, "any")]
        public void TheTargetFollowsTheFirstRuleThatGivesOne(
            bool healing, long heal, long provided, long boss, bool bossBattle, long expected, string calls)
        {
            var made = new List<string>();
            Assert.Equal(expected, Choose(healing, heal, provided, boss, bossBattle, 200, 70, made));
            Assert.Equal(calls, string.Join(",", made));
        }

        [Fact]
        public void ABossBattleWithNoBossOnScreenFallsBackToTheToughestEnemy()
        {
            var made = new List<string>();
            // When the boss lookup gives 0, the toughest-enemy lookup runs next.
            Assert.Equal(70, Choose(false, 0, 0, 0, true, 0, 70, made));
            Assert.Equal("boss,any", string.Join(",", made));
        }
    }

    public class ScoreFormatTests
    {
        /// <summary>
        /// Values below 1000 are shown in full. Larger ones keep three figures with K or M and are
        /// cut, not rounded: 999999 gives 999K, not 1.00M.
        /// </summary>
        [Theory]
        [InlineData(999, "999")]
        [InlineData(1000, "1.00K")]
        [InlineData(1234, "1.23K")]
        [InlineData(12345, "12.3K")]
        [InlineData(123456, "123K")]
        [InlineData(999999, "999K")]
        [InlineData(1234567, "1.23M")]
        public void ShortFormCutsToThreeFigures(long value, string expected)
        {
            Assert.Equal(expected, ScoreFormat.Format(value));
        }
    }

    public class ScoreExplanationTests
    {
        [Fact]
        public void TheTooltipNamesTheLastShotAsDamageOrHealing()
        {
            // A total of 0 leaves out the last-shot line. Otherwise the total is shown in short
            // form in bold, followed by damage or healing.
            Assert.DoesNotContain("Last shot", ScoreExplanation.Build(0, false));
            Assert.Contains("1.23K</b> damage", ScoreExplanation.Build(1234, false));
            Assert.Contains("healing", ScoreExplanation.Build(30, true));
        }
    }

    public class RegistryTests
    {
        [Fact]
        public void OneRegistrationPerGuidInOrderAndANullRemoves()
        {
            var warnings = new List<string>();
            var registry = new GuidRegistry<Action<List<string>>>("listener", warnings.Add);
            // Setting a GUID again replaces its entry in its old place, so a2 still runs before b.
            // A null value removes the entry, and an empty GUID is refused with one warning.
            registry.Set("a", seen => seen.Add("a1"));
            registry.Set("b", seen => seen.Add("b"));
            registry.Set("c", seen => seen.Add("c"));
            registry.Set("a", seen => seen.Add("a2"));
            registry.Set("c", null);
            registry.Set("", seen => seen.Add("nobody"));
            var calls = new List<string>();
            registry.Each(listener => listener(calls));
            Assert.Equal(new[] { "a2", "b" }, calls);
            Assert.Single(warnings);

            registry.RemoveAll("a");
            calls.Clear();
            registry.Each(listener => listener(calls));
            Assert.Equal(new[] { "b" }, calls);
        }

        [Fact]
        public void AThrowingCallbackIsSkippedAndWarnedOnce()
        {
            var warnings = new List<string>();
            var registry = new GuidRegistry<Func<string, bool>>("suppressor", warnings.Add);
            // The broken callback throws on every call, yet only one warning is made, naming the
            // registry, the GUID and the exception's message. The hider's answer still decides the
            // result of Any.
            registry.Set("broken", part => throw new InvalidOperationException("boom"));
            registry.Set("hider", part => part == "score");
            Assert.True(registry.Any(suppress => suppress("score")));
            Assert.False(registry.Any(suppress => suppress("overkill")));
            var warning = Assert.Single(warnings);
            Assert.Contains("suppressor", warning);
            Assert.Contains("broken", warning);
            Assert.Contains("boom", warning);
        }

        [Fact]
        public void TargetProvidersAddUpTheirPartsAboveZero()
        {
            // Resolve adds up only the results above zero, so 100 + 25 = 125. The −50 and the
            // provider that throws add nothing, and with no providers the result is 0.
            var providers = new TargetProviderRegistry(_ => { });
            Assert.Equal(0, providers.Resolve());
            providers.Set("a", () => 100);
            providers.Set("b", () => -50);
            providers.Set("c", () => 25);
            providers.Set("d", () => throw new Exception());
            Assert.Equal(125, providers.Resolve());
        }
    }
}
