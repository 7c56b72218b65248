// Stand-in for Unity's coroutine types: YieldInstruction, Coroutine (a started routine, stepped by
// EngineHost: null waits a frame, WaitForSecondsRealtime waits unscaled time, an IEnumerator runs nested,
// a Coroutine waits for it to end) and WaitForSecondsRealtime.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public partial class WaitForSecondsRealtime : YieldInstruction
    {
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public float waitTime { get; set; }
    }

    public partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal float _wakeAt;
        internal int _frame;
        internal Coroutine _waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
            _frame = Time.frameCount;
        }

        internal void Finish() { _done = true; _stack.Clear(); }

        // Runs until the next yield that has to wait.
        internal void Advance()
        {
            while (!_done && _stack.Count > 0)
            {
                var top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { EngineHost.LogException(e, _owner); Finish(); break; }
                if (_done) break;
                if (!more) { _stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                if (y is WaitForSecondsRealtime w) _wakeAt = Time.unscaledTime + w.waitTime;
                else if (y is Coroutine c) _waitFor = c;
                _frame = Time.frameCount;
                return;
            }
            Finish();
            _owner._routines.Remove(this);
        }

        // One frame's step: resumes it when what it waits for is over.
        internal void Step()
        {
            if (_done || _frame == Time.frameCount || Time.unscaledTime < _wakeAt) return;
            if (_waitFor != null && !_waitFor._done) return;
            _waitFor = null;
            Advance();
        }
    }
}
