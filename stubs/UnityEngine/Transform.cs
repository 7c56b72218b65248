// Stand-in for Unity's UnityEngine.Transform: the hierarchy (parent, ordered children) and local/world
// position, rotation and scale.
namespace UnityEngine
{
    public partial class Transform : Component
    {
        internal Transform _parent;
        internal System.Collections.Generic.List<Transform> _children = new System.Collections.Generic.List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
            return _children[index];
        }

        public void SetSiblingIndex(int index)
        {
            // A root keeps its place here; in Unity, SetSiblingIndex on a root object reorders it
            // among the scene's root objects.
            if (_parent == null) return;
            var list = _parent._children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public bool IsChildOf(Transform parent)
        {
            if (ReferenceEquals(parent, null)) return false;
            for (var t = this; t != null; t = t._parent) if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        // The children become roots at once, keeping where they are in the world.
        public void DetachChildren() { foreach (var c in _children.ToArray()) c.SetParent(null, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent)) return;
            if (parent != null && parent.IsChildOf(this))
            {
                EngineHost.LogError("Cannot make " + name + " a child of its own descendant " + parent.name + ".");
                return;
            }
            Vector3 pos = Vector3.zero, scale = Vector3.one;
            Quaternion rot = Quaternion.identity;
            if (worldPositionStays) { pos = position; rot = rotation; scale = lossyScale; }
            if (_parent != null) _parent._children.Remove(this);
            _parent = parent;
            if (parent != null) parent._children.Add(this);
            if (worldPositionStays)
            {
                rotation = rot;
                SetLossyScale(scale);
                position = pos;
            }
            EngineHost.RefreshTree(_gameObject);
        }

        // The local scale that gives this world scale under the parent (0 where the parent's is 0).
        internal void SetLossyScale(Vector3 scale)
        {
            var ps = _parent != null ? _parent.lossyScale : Vector3.one;
            _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public virtual Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        // A RectTransform driven by its Canvas brings its values up to date here.
        internal virtual void Sync() { }

        public Quaternion localRotation { get { Sync(); return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { Sync(); return _localScale; } set { _localScale = value; } }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 lossyScale
        {
            // The scales are multiplied axis by axis and rotation is ignored; Unity takes
            // lossyScale from the world matrix, so under a rotated child of a non-uniformly scaled
            // parent the two give different values.
            get { var s = localScale; return _parent == null ? s : Vector3.Scale(_parent.lossyScale, s); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return _parent == null ? p : _parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = _parent == null ? point : _parent.InverseTransformPoint(point);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            var s = localScale;
            return new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
        }
    }
}
