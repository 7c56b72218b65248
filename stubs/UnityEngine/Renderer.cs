// Stand-in for Unity's UnityEngine.Renderer: enabled flag, world bounds and sorting of a rendered component.
namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        // World-space box; a renderer with nothing to draw is a point at its position.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }
}
