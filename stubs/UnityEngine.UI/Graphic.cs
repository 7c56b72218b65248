// Stand-in for Unity's UnityEngine.UI.Graphic: a UI element's colour, raycast target, rect and canvas.
namespace UnityEngine.UI
{
    public partial class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }
}
