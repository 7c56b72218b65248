// Stand-in for Unity's UnityEngine.Canvas: sorting, render mode, root canvas; a root canvas keeps its
// RectTransform filling the screen (overlay: in pixels; ScreenSpaceCamera: planeDistance in front of its
// camera, filling the view), scaled by its CanvasScaler.
using UnityEngine.UI;

namespace UnityEngine
{
    public partial class Canvas : Behaviour
    {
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
                for (var t = transform?._parent; t != null; t = t._parent)
                {
                    var c = On(t._gameObject);
                    if (c != null) top = c;
                }
                return top;
            }
        }

        // The canvas on that object, if it has one that is not destroyed.
        internal static Canvas On(GameObject go)
        {
            if (go != null)
                foreach (var c in go._components)
                    if (c is Canvas canvas && !canvas._destroyed) return canvas;
            return null;
        }

        // A root screen-space canvas fills the screen, in units scaled by its CanvasScaler when it has one.
        internal void Drive(RectTransform rt)
        {
            if (renderMode == RenderMode.WorldSpace || !ReferenceEquals(rootCanvas, this)) return;
            var scaler = GetComponent<CanvasScaler>();
            float s = scaler != null ? scaler.Factor() : 1f, w = Screen.width, h = Screen.height;
            var size = new Vector2(w / s, h / s);
            var cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            if (cam == null) rt.SetDriven(size, new Vector3(w / 2f, h / 2f, 0f), s);
            else rt.SetDriven(size, cam.ScreenToWorldPoint(new Vector3(w / 2f, h / 2f, planeDistance)), cam.UnitsPerPixel * s);
        }
    }
}
