/*
 * Maps a score against a target to a flame intensity. The intensity is zero below a start ratio
 * and follows a smoothstep from 0 to 1 up to the target. Beyond the target it rises by 2 for each
 * tenfold overshoot.
 */
using System;

namespace PeglinBalatroScore.Core
{
    public static class FlameCurve
    {
        public const double StartRatio = 0.1;
        public const double StartRatioPerFloor = 0.05;
        public const double OverflowPerTenfold = 2.0;

        public static double StartRatioForFloor(int floor)
        {
            // Floor 1 gives 0.05, and floor 2 and above gives the cap of 0.1; floors below 1 count
            // as 1.
            return Math.Min(StartRatio, Math.Max(1, floor) * StartRatioPerFloor);
        }

        public static double Ratio(long score, long target)
        {
            if (target <= 0L || score <= 0L) return 0.0;
            return (double)score / target;
        }

        public static double Intensity(long score, long target, double startRatio = StartRatio)
        {
            double ratio = Ratio(score, target);
            if (ratio < startRatio) return 0.0;
            if (ratio < 1.0)
            {
                double t = (ratio - startRatio) / (1.0 - startRatio);
                // With a start of 0.1 and a ratio of 0.55, t is 0.5 and the result is 0.5; a ratio
                // of 10 gives 1 + 1·2 = 3.
                return t * t * (3.0 - 2.0 * t);
            }
            return 1.0 + Math.Log10(ratio) * OverflowPerTenfold;
        }

        public static bool CrossedTarget(long previousScore, long score, long target)
        {
            // True only when the previous score was below the target and the new one has reached
            // it.
            return target > 0L && previousScore < target && score >= target;
        }
    }
}
