// Stand-in for Unity's UnityEngine.Rect: an axis-aligned 2-D rectangle (x, y is its minimum corner).
namespace UnityEngine
{
    public partial struct Rect
    {
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }
        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }
        public Vector2 size { get { return new Vector2(width, height); } }

        // Min edges inclusive, max edges exclusive.
        public bool Contains(Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
    }
}
