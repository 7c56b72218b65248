/*
 * Sums damage per bomb id, counting each id only once; TakeTotal returns the sum, resets the
 * tally, and reports whether anything positive was counted.
 */
using System.Collections.Generic;

namespace PeglinBalatroScore.Core
{
    public sealed class BombTally
    {
        private readonly HashSet<int> _counted = new HashSet<int>();
        private long _total;

        public void Add(int bombId, long amount)
        {
            // A non-positive amount returns before the id is recorded, so a later positive amount
            // for that id still counts; the sum saturates at long.MaxValue.
            if (amount <= 0L || !_counted.Add(bombId)) return;
            _total = _total > long.MaxValue - amount ? long.MaxValue : _total + amount;
        }

        public bool TakeTotal(out long total)
        {
            total = _total;
            bool any = _counted.Count > 0 && _total > 0L;
            Clear();
            return any;
        }

        public void Clear()
        {
            _total = 0L;
            _counted.Clear();
        }
    }
}
