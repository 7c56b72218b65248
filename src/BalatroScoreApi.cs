using System;
using PeglinBalatroScore.Core;

namespace PeglinBalatroScore
{
    /// <summary>
    /// The score HUD's integration surface for compatibility mods.
    ///
    /// Several dependent mods may register at once; each registration is
    /// keyed by the registering plugin's GUID.
    /// </summary>
    public static class BalatroScoreApi
    {
        /// <summary>
        /// The score HUD's own API version.
        ///
        ///   v1 — the score hooks: per-dependent target providers, HUD
        ///        suppressors and score listeners.
        /// </summary>
        public static int ApiVersion => 1;

        /// <summary>The score components a suppressor is asked about.</summary>
        internal const string PartScore = "score";
        /// <summary>
        /// These strings are the values suppressors receive and compare against, so changing one
        /// breaks dependents.
        /// </summary>
        internal const string PartOverkill = "overkill";
        internal const string PartBombChest = "bomb_chest";

        /// <summary>
        /// The active combat's score target, or 0 when there is no score HUD.
        /// </summary>
        public static long CurrentTarget =>
            ScoreHud.Instance == null ? 0 : ScoreHud.Instance.CurrentTarget;

        /// <summary>
        /// Register a function computing the extra damage a dependent adds to
        /// each combat's score target.
        /// </summary>
        public static void SetTargetProvider(string guid, Func<long> provider) =>
            Providers.Set(guid, provider);

        /// <summary>
        /// Per-part opt-out of the HUD's own score renderer (score, overkill,
        /// bomb chest).
        /// <para>
        /// <c>suppress(part)</c> receives one of <see cref="PartScore"/>,
        /// <see cref="PartOverkill"/> or <see cref="PartBombChest"/> and returns
        /// true to hide that part. Any true suppresses.
        /// </para>
        /// </summary>
        public static void SetHudSuppressor(string guid, Func<string, bool> suppress) =>
            Suppressors.Set(guid, suppress);

        /// <summary>
        /// Observe reported HUD scores: <c>listener(kind, total, target)</c>,
        /// where kind is "shot", "heal" or "bombs".
        /// </summary>
        public static void SetScoreListener(string guid, Action<string, long, long> listener) =>
            Listeners.Set(guid, listener);

        /// <summary>Clear every registration a plugin made (target providers,
        /// suppressors and listeners).</summary>
        public static void RemoveAll(string guid)
        {
            // All three registries are cleared so none of this plugin's callbacks outlives the
            // call.
            Providers.RemoveAll(guid);
            Suppressors.RemoveAll(guid);
            Listeners.RemoveAll(guid);
        }

        /// <summary>
        /// The null-conditional drops warnings raised while Plugin.Log is still null instead of
        /// throwing.
        /// </summary>
        internal static readonly TargetProviderRegistry Providers =
            new TargetProviderRegistry(message => Plugin.Log?.LogWarning(message));

        private static readonly GuidRegistry<Func<string, bool>> Suppressors =
            new GuidRegistry<Func<string, bool>>("score HUD suppressor", message => Plugin.Log?.LogWarning(message));

        private static readonly GuidRegistry<Action<string, long, long>> Listeners =
            new GuidRegistry<Action<string, long, long>>("score listener", message => Plugin.Log?.LogWarning(message));

        /// <summary>
        /// A part is hidden as soon as one registered suppressor returns true for it, so one
        /// dependent cannot force a part back on that another hides.
        /// </summary>
        internal static bool IsSuppressed(string part) =>
            Suppressors.Any(suppress => suppress(part));

        /// <summary>
        /// The heal flag only picks the kind string; listeners receive "heal" or "shot" with the
        /// same total and target.
        /// </summary>
        internal static void ReportShot(bool heal, long total, long target) =>
            Report(heal ? "heal" : "shot", total, target);

        internal static void ReportBombs(long total, long target) =>
            Report("bombs", total, target);

        /// <summary>
        /// Every listener gets the same kind, total and target, unchanged.
        /// </summary>
        private static void Report(string kind, long total, long target) =>
            Listeners.Each(listener => listener(kind, total, target));
    }
}
