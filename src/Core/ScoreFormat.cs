using System.Globalization;

namespace PeglinBalatroScore.Core
{
    public static class ScoreFormat
    {
        private static readonly string[] Suffixes = { "K", "M", "B", "T", "Qa", "Qi" };

        /// <summary>
        /// Plain digits below 1,000; above, three significant figures and a suffix (1234 → 1.23K,
        /// 12345 → 12.3K), cut rather than rounded up so a score never reads more than it is.
        /// </summary>
        public static string Format(long value)
        {
            if (value < 1000) return value.ToString(CultureInfo.InvariantCulture);
            int step = 0;
            long unit = 1000;
            while (step < Suffixes.Length - 1 && value / unit >= 1000)
            {
                unit *= 1000;
                step++;
            }
            long whole = value / unit;
            int decimals = whole >= 100 ? 0 : whole >= 10 ? 1 : 2;
            long scale = decimals == 2 ? 100 : decimals == 1 ? 10 : 1;
            // Only the digits kept are taken, so the figure is cut, never rounded up.
            long kept = value / (unit / scale);
            string digits = (kept / scale).ToString(CultureInfo.InvariantCulture);
            if (decimals > 0)
                digits += "." + (kept % scale).ToString(CultureInfo.InvariantCulture).PadLeft(decimals, '0');
            return digits + Suffixes[step];
        }
    }
}
