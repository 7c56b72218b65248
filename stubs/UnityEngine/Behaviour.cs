// Stand-in for Unity's UnityEngine.Behaviour: a component that can be enabled; it gets Unity's messages
// (Awake once its object is first active in the scene, OnEnable/OnDisable as it goes live and back).
namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        bool _enabled = true;
        internal bool _awoken, _started, _live, _dying;

        public bool enabled
        {
            get { return _enabled; }
            set { if (_enabled == value) return; _enabled = value; if (_gameObject != null && !_destroyed) Refresh(); }
        }
        public bool isActiveAndEnabled { get { return _enabled && Active; } }

        // Its object is active in a scene and not being destroyed (enabled or not).
        internal bool Active
        {
            get { return !_dying && !_destroyed && !_gameObject._dying && _gameObject.activeInHierarchy && _gameObject.InScene; }
        }

        // Brings the messages up to date with the object's state.
        internal void Refresh()
        {
            bool active = Active;
            if (active && !_awoken)
            {
                _awoken = true;
                EngineHost.Send(this, EngineHost.Msg.Awake);
                active = Active;
            }
            if (!active && this is MonoBehaviour m) m.StopAllCoroutines();
            bool want = active && _enabled;
            if (want && !_live) { _live = true; EngineHost.Send(this, EngineHost.Msg.OnEnable); }
            else if (!want && _live) { _live = false; EngineHost.Send(this, EngineHost.Msg.OnDisable); }
        }
    }
}
