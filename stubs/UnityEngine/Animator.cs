// Stand-in for Unity's UnityEngine.Animator: a set of states on layer 0. Nothing is drawn or animated here,
// so Play and SetTrigger change nothing that can be seen.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        // Replaced, never changed in place, so a copy made by Instantiate keeps its own.
        HashSet<int> _states = new HashSet<int>();

        // FNV-1a of the name: the same hash for the same name on every run.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        // Stand-in only: registers a state on layer 0 (the controller's part in Unity).
        public void AddState(string name) { _states = new HashSet<int>(_states) { StringToHash(name) }; }

        public bool HasState(int layerIndex, int stateID) { return layerIndex == 0 && _states.Contains(stateID); }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { }

        public void SetTrigger(string name) { }
    }
}
