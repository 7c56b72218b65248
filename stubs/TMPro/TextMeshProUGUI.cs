// Stand-in for TextMeshPro's TMPro.TextMeshProUGUI: TMP text drawn on a UI canvas.
namespace TMPro
{
    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
