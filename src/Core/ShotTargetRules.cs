using System;

namespace PeglinBalatroScore.Core
{
    public static class ShotTargetRules
    {
        /// <summary>
        /// A heal is measured against the heal target; a hit against a provided target, else the
        /// act boss, else on a boss battle the toughest boss on screen, else the toughest enemy on
        /// screen. The two functions are called only when their answer is needed.
        /// </summary>
        public static long Choose(bool healing, long heal, long provided, long boss, bool isBossBattle,
            Func<long> toughestBoss, Func<long> toughestAny)
        {
            if (healing) return heal;
            if (provided > 0) return provided;
            if (boss > 0) return boss;
            long onScreen = isBossBattle ? toughestBoss() : 0;
            return onScreen > 0 ? onScreen : toughestAny();
        }
    }
}
