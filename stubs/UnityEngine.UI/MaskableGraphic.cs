// Stand-in for Unity's UnityEngine.UI.MaskableGraphic: a Graphic that a mask may clip.
namespace UnityEngine.UI
{
    public partial class MaskableGraphic : Graphic
    {
    }
}
