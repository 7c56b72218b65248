namespace PeglinBalatroScore.Core
{
    /// <summary>Ready is first, so a new tracker starts idle.</summary>
    public enum ScorePhase { Ready, Counting, Result }

    /// <summary>
    /// One shot's life: Ready, then Counting from BeginShot while the game's numbers come in,
    /// then Result from CompleteShot, held ResultHoldSeconds of real time before Ready again.
    /// A completed shot leaves one report waiting for TakeReport.
    /// </summary>
    public class ScoreTracker
    {
        private float _hold;

        public float ResultHoldSeconds { get; set; } = 3f;
        public ScorePhase Phase { get; private set; }
        public bool IsHeal { get; private set; }
        public long Pegs { get; private set; }
        public long PerPeg { get; private set; }
        public long Total { get; private set; }
        public bool ReportPending { get; private set; }
        public long LastShotTotal { get; private set; }
        public bool LastShotWasHeal { get; private set; }

        public void BeginShot(bool heal)
        {
            Phase = ScorePhase.Counting;
            IsHeal = heal;
            Pegs = PerPeg = Total = 0;
        }

        public void Update(int pegTally, long perPeg, long total)
        {
            if (Phase != ScorePhase.Counting) return;
            Pegs = pegTally;
            PerPeg = perPeg;
            Total = total;
        }

        public void CompleteShot(long total)
        {
            if (Phase != ScorePhase.Counting) return;
            Total = total;
            Phase = ScorePhase.Result;
            _hold = ResultHoldSeconds;
            ReportPending = true;
            LastShotTotal = total;
            LastShotWasHeal = IsHeal;
        }

        /// <summary>The game's own number replaces the estimate, shown and waiting alike.</summary>
        public void RefineResult(long damage)
        {
            if (Phase != ScorePhase.Result && !ReportPending) return;
            if (Phase == ScorePhase.Result) Total = damage;
            LastShotTotal = damage;
        }

        public void Tick(float seconds)
        {
            if (Phase != ScorePhase.Result) return;
            _hold -= seconds;
            if (_hold <= 0f) Idle();
        }

        /// <summary>Drops a count without a report.</summary>
        public void Clear()
        {
            if (Phase == ScorePhase.Counting) Idle();
        }

        /// <summary>The idle score starts from nothing.</summary>
        private void Idle()
        {
            Phase = ScorePhase.Ready;
            Pegs = PerPeg = Total = 0;
        }

        /// <summary>The waiting report, the last shot's, given once.</summary>
        public bool TakeReport(out long total, out bool heal)
        {
            total = LastShotTotal;
            heal = LastShotWasHeal;
            if (!ReportPending) return false;
            ReportPending = false;
            return true;
        }
    }
}
