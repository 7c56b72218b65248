// Stand-in for Unity's UnityEngine.RectTransform: a Transform laid out in its parent's rect by anchors,
// pivot, sizeDelta and anchoredPosition (the pivot's offset from the anchors' reference point).
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        internal Vector2 _anchorMin = Half, _anchorMax = Half, _pivot = Half, _sizeDelta = new Vector2(100f, 100f), _anchored;
        internal float _z;
        bool _syncing;

        static Vector2 Half { get { return new Vector2(0.5f, 0.5f); } }

        public Vector2 anchorMin { get { Sync(); return _anchorMin; } set { _anchorMin = value; } }
        public Vector2 anchorMax { get { Sync(); return _anchorMax; } set { _anchorMax = value; } }
        public Vector2 pivot { get { Sync(); return _pivot; } set { _pivot = value; } }
        public Vector2 sizeDelta { get { Sync(); return _sizeDelta; } set { _sizeDelta = value; } }
        public Vector2 anchoredPosition { get { Sync(); return _anchored; } set { _anchored = value; } }

        // The lower-left corner relative to the lower-left anchor; setting it keeps the upper-right corner.
        public Vector2 offsetMin
        {
            get { Sync(); return new Vector2(_anchored.x - _sizeDelta.x * _pivot.x, _anchored.y - _sizeDelta.y * _pivot.y); }
            set
            {
                var o = value - offsetMin;
                _sizeDelta -= o;
                _anchored += new Vector2(o.x * (1f - _pivot.x), o.y * (1f - _pivot.y));
            }
        }
        // The upper-right corner relative to the upper-right anchor; setting it keeps the lower-left corner.
        public Vector2 offsetMax
        {
            get { Sync(); return new Vector2(_anchored.x + _sizeDelta.x * (1f - _pivot.x), _anchored.y + _sizeDelta.y * (1f - _pivot.y)); }
            set
            {
                var o = value - offsetMax;
                _sizeDelta += o;
                _anchored += new Vector2(o.x * _pivot.x, o.y * _pivot.y);
            }
        }

        // In local space: the pivot is the origin.
        public Rect rect
        {
            get
            {
                Sync();
                var pr = ParentRect;
                float w = pr.width * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x;
                float h = pr.height * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
            }
        }

        // A parent that is not a RectTransform counts as an empty rect at its origin.
        Rect ParentRect { get { var p = _parent as RectTransform; return p != null ? p.rect : default(Rect); } }

        // Where anchoredPosition is measured from, in the parent's space.
        Vector2 AnchorPoint()
        {
            var r = ParentRect;
            return new Vector2(
                r.x + r.width * (_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x),
                r.y + r.height * (_anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y));
        }

        public override Vector3 localPosition
        {
            get { Sync(); var a = AnchorPoint(); return new Vector3(a.x + _anchored.x, a.y + _anchored.y, _z); }
            set { Sync(); var a = AnchorPoint(); _anchored = new Vector2(value.x - a.x, value.y - a.y); _z = value.z; }
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        // A root Canvas on this object keeps it filling the screen.
        internal override void Sync()
        {
            var canvas = _syncing ? null : Canvas.On(_gameObject);
            if (canvas == null) return;
            _syncing = true;
            try { canvas.Drive(this); } finally { _syncing = false; }
        }

        // Sets the canvas-driven values: size in canvas units, world centre and world scale, unrotated.
        internal void SetDriven(Vector2 size, Vector3 world, float scale)
        {
            _anchorMin = _anchorMax = Vector2.zero;
            _pivot = Half;
            _sizeDelta = size;
            rotation = Quaternion.identity;
            SetLossyScale(Vector3.one * scale);
            position = world;
        }
    }
}
