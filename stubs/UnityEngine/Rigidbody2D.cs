// Stand-in for Unity's UnityEngine.Rigidbody2D: a 2-D physics body's state flags (no simulation runs).
namespace UnityEngine
{
    public partial class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
    }
}
