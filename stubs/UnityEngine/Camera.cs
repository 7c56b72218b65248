// Stand-in for Unity's UnityEngine.Camera: always orthographic, looking down +z from its position
// (rotation ignored) over the whole screen; Camera.main is the enabled one tagged MainCamera.
namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (var o in All)
                    if (o is Camera c && c.isActiveAndEnabled && c._gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            float size = orthographicSize;
            return new Vector3(
                ((p.x - c.x) / (2f * size * aspect) + 0.5f) * Screen.width,
                ((p.y - c.y) / (2f * size) + 0.5f) * Screen.height,
                p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var c = transform.position;
            float size = orthographicSize;
            return new Vector3(
                c.x + (s.x / Screen.width - 0.5f) * 2f * size * aspect,
                c.y + (s.y / Screen.height - 0.5f) * 2f * size,
                c.z + s.z);
        }
    }
}
