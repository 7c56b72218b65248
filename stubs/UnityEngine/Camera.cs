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

        // The view is 2 x orthographicSize high and fills the screen.
        internal float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (var o in All)
                    if (o is Camera c && c.isActiveAndEnabled && c._gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // The camera's position is the screen's centre; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            float u = UnitsPerPixel;
            return new Vector3((p.x - c.x) / u + Screen.width / 2f, (p.y - c.y) / u + Screen.height / 2f, p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var c = transform.position;
            float u = UnitsPerPixel;
            return new Vector3(c.x + (s.x - Screen.width / 2f) * u, c.y + (s.y - Screen.height / 2f) * u, c.z + s.z);
        }
    }
}
