// Stand-in for Unity's UnityEngine.UI.RawImage: a Graphic that draws a whole Texture.
namespace UnityEngine.UI
{
    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
