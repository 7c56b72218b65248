// Stand-in for Unity's UnityEngine.RectTransformUtility: screen <-> rect conversions; a null camera means
// an overlay canvas, whose world units are screen pixels.
namespace UnityEngine
{
    public partial class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        // The screen point's ray (along +z) meets the rect's plane; false when it runs parallel to it.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var origin = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f)
                : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            var n = rect.rotation * new Vector3(0f, 0f, 1f);
            if (Mathf.Abs(n.z) < 1e-6f) return false;
            var d = rect.position - origin;
            float t = (d.x * n.x + d.y * n.y + d.z * n.z) / n.z;
            localPoint = rect.InverseTransformPoint(new Vector3(origin.x, origin.y, origin.z + t));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
        }
    }
}
