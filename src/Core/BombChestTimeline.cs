/*
 * A state machine for one chest's life. A bomb added while the chest is hidden or exploded starts
 * a new chest with a higher ChestId and reset counters, and every bomb is queued. While the chest
 * is filling, Tick releases one drop per DropInterval. ThrowFinished turns anything still waiting
 * into instant drops, queues the burst, detonation and total events, and switches to Exploded.
 * Tick then counts down AfterExplosionSeconds and emits Hide, appending all its events to the list
 * the caller passes in.
 */
using System;
using System.Collections.Generic;

namespace PeglinBalatroScore.Core
{
    /// <summary>Hidden is first, so a new timeline starts hidden.</summary>
    public enum ChestPhase { Hidden, Filling, Exploded }

    public enum ChestEventKind { Drop, Burst, DetonateAll, ShowTotal, Hide }

    /// <summary>
    /// Rigged carries the flag given to BombAdded; Instant is true only for drops flushed by
    /// ThrowFinished, not for drops released on the timer.
    /// </summary>
    public struct ChestEvent
    {
        public ChestEventKind Kind;
        public bool Rigged;
        public bool Instant;

        public ChestEvent(ChestEventKind kind, bool rigged = false, bool instant = false)
        {
            Kind = kind;
            Rigged = rigged;
            Instant = instant;
        }
    }

    public class BombChestTimeline
    {
        public const float DropInterval = 0.12f;
        public const float NumberShatterSeconds = 1.5f;
        public const float AfterExplosionSeconds = 3.2f;

        private readonly Queue<bool> _pending = new Queue<bool>();
        private readonly List<ChestEvent> _queued = new List<ChestEvent>();
        private float _dropTimer;
        private float _timer;

        public ChestPhase Phase { get; private set; }
        public int ChestId { get; private set; }
        public int Dropped { get; private set; }
        public long Damage { get; private set; }

        public void BombAdded(bool rigged)
        {
            // ChestId goes up by one each time a new chest starts. Pending and queued work from
            // the previous chest is discarded, and the drop timer is zeroed so the first bomb
            // falls on the next tick.
            if (Phase == ChestPhase.Hidden || Phase == ChestPhase.Exploded)
            {
                Phase = ChestPhase.Filling;
                ChestId++;
                Dropped = 0;
                Damage = 0L;
                _pending.Clear();
                _queued.Clear();
                _dropTimer = 0f;
            }
            _pending.Enqueue(rigged);
        }

        public void ThrowFinished()
        {
            // Only a filling chest can explode, so a repeat call, or a call before any bomb was
            // added, does nothing.
            if (Phase != ChestPhase.Filling) return;
            DropEverythingNow();
            _queued.Add(new ChestEvent(ChestEventKind.Burst));
            _queued.Add(new ChestEvent(ChestEventKind.DetonateAll));
            _queued.Add(new ChestEvent(ChestEventKind.ShowTotal));
            Phase = ChestPhase.Exploded;
            _timer = AfterExplosionSeconds;
        }

        /// <summary>
        /// Non-positive amounts are ignored, and the sum saturates at long.MaxValue instead of
        /// wrapping; damage counts in both the Filling and Exploded phases.
        /// </summary>
        public void AddDamage(long amount)
        {
            if (Phase == ChestPhase.Hidden || amount <= 0L) return;
            Damage = Damage > long.MaxValue - amount ? long.MaxValue : Damage + amount;
        }

        public void Tick(float seconds, List<ChestEvent> events)
        {
            if (Phase == ChestPhase.Filling)
            {
                _dropTimer -= seconds;
                // The timer keeps its remainder, so a long frame can release several drops. From 0
                // with 0.3 s elapsed, the timer goes −0.3, −0.18, −0.06, then 0.06, which releases
                // three drops.
                while (_pending.Count > 0 && _dropTimer <= 0f)
                {
                    events.Add(new ChestEvent(ChestEventKind.Drop, _pending.Dequeue()));
                    Dropped++;
                    _dropTimer += DropInterval;
                }
                // Once the queue is empty, a negative remainder is clamped to zero, so a later
                // bomb falls on the next tick instead of catching up with a burst of drops.
                if (_pending.Count == 0) _dropTimer = Math.Max(_dropTimer, 0f);
            }

            bool hadQueued = _queued.Count > 0;
            events.AddRange(_queued);
            _queued.Clear();

            // The hide countdown is skipped on any tick that delivered queued events, so the
            // explosion events go out before any time is counted.
            if (Phase == ChestPhase.Exploded && !hadQueued)
            {
                _timer -= seconds;
                if (_timer <= 0f)
                {
                    events.Add(new ChestEvent(ChestEventKind.Hide));
                    Phase = ChestPhase.Hidden;
                }
            }
        }

        /// <summary>
        /// ChestId and the timers are left as they are; the next bomb still starts a new chest with
        /// a higher id.
        /// </summary>
        public void Reset()
        {
            Phase = ChestPhase.Hidden;
            Dropped = 0;
            Damage = 0L;
            _pending.Clear();
            _queued.Clear();
        }

        private void DropEverythingNow()
        {
            while (_pending.Count > 0)
            {
                _queued.Add(new ChestEvent(ChestEventKind.Drop, _pending.Dequeue(), true));
                Dropped++;
            }
        }
    }
}
