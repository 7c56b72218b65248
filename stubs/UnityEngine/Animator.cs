// Stand-in for Unity's UnityEngine.Animator: a set of states on layer 0, the current one, and set triggers.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        // Replaced, never changed in place, so a copy made by Instantiate keeps its own.
        HashSet<int> _states = new HashSet<int>();
        HashSet<int> _triggers = new HashSet<int>();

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

        // Stand-in only: the state that Play last entered (0 before any).
        public int CurrentStateHash { get; private set; }

        // Stand-in only: registers a state on layer 0 (the controller's part in Unity).
        public void AddState(string name) { _states = new HashSet<int>(_states) { StringToHash(name) }; }

        public bool HasState(int layerIndex, int stateID) { return layerIndex == 0 && _states.Contains(stateID); }

        // An unknown state leaves the current one (Unity warns).
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (layer > 0 || !_states.Contains(stateNameHash)) return;
            CurrentStateHash = stateNameHash;
        }

        public void SetTrigger(string name) { _triggers = new HashSet<int>(_triggers) { StringToHash(name) }; }
    }
}
