// Stand-in for Unity's UnityEngine.UI.Shadow and Outline: a Graphic's drop shadow / outline colour and offset.
namespace UnityEngine.UI
{
    public partial class Shadow : Behaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    // The same effect drawn on all four diagonals.
    public partial class Outline : Shadow
    {
    }
}
