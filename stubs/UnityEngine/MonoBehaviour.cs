// Stand-in for Unity's UnityEngine.MonoBehaviour: a script component, with coroutines (stepped by EngineHost).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> _routines = new List<Coroutine>();

        // Runs to its first yield now; the rest is stepped once a frame after Update.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (_gameObject == null || !Active)
            {
                EngineHost.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            _routines.Add(c);
            EngineHost.Routines.Add(c);
            c.Advance();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in _routines) c._done = true;
            _routines.Clear();
        }
    }
}
