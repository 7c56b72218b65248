// Stand-in for Unity's UnityEngine.Canvas: sorting, render mode and scale factor; a root canvas keeps
// its RectTransform filling the screen (overlay: in pixels; ScreenSpaceCamera: planeDistance in front of
// its camera, filling the view).
using UnityEngine.UI;

namespace UnityEngine
{
    public partial class Canvas : Behaviour
    {
        float _scaleFactor = 1f;

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }

        // The top-most canvas above (or at) this one.
        public Canvas rootCanvas
        {
            get
            {
                Canvas top = this;
                for (var t = transform == null ? null : transform._parent; t != null; t = t._parent)
                    foreach (var c in t._gameObject._components)
                        if (c is Canvas canvas && !canvas._destroyed) { top = canvas; break; }
                return top;
            }
        }
        public bool isRootCanvas { get { return ReferenceEquals(rootCanvas, this); } }

        // From the root canvas's CanvasScaler when it has one.
        public float scaleFactor
        {
            get
            {
                var root = rootCanvas;
                var scaler = root.GetComponent<CanvasScaler>();
                return scaler != null ? scaler.Factor() : root._scaleFactor;
            }
            set { _scaleFactor = value; }
        }

        internal void Drive(RectTransform rt)
        {
            if (renderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            float s = scaleFactor, w = Screen.width, h = Screen.height;
            var size = new Vector2(w / s, h / s);
            var cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            if (cam == null) { rt.SetDriven(size, new Vector3(w / 2f, h / 2f, 0f), s); return; }
            var c = cam.transform.position;
            rt.SetDriven(size, new Vector3(c.x, c.y, c.z + planeDistance), 2f * cam.orthographicSize / h * s);
        }
    }
}
