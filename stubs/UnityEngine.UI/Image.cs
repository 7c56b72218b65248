// Stand-in for Unity's UnityEngine.UI.Image: a Graphic that draws a Sprite (or its colour alone).
namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }
}
