// Stand-in for Unity UI's UnityEngine.UI.CanvasScaler: the scale factor of the Canvas on its object
// (constant, or from the screen against a reference resolution, matching width or height).
using System;

namespace UnityEngine.UI
{
    public partial class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        // Width and height are weighed in log space, so a 0.5 match is their geometric mean.
        internal float Factor()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
            var r = referenceResolution;
            double w = Math.Log(Screen.width / r.x, 2), h = Math.Log(Screen.height / r.y, 2);
            return (float)Math.Pow(2, w + (h - w) * matchWidthOrHeight);
        }
    }
}
