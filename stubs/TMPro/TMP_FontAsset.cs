// Stand-in for TextMeshPro's TMPro.TMP_FontAsset and TMP_Settings: a font asset with its material, and the default font.
using UnityEngine;

namespace TMPro
{
    public partial class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public static partial class TMP_Settings
    {
        static TMP_FontAsset _default;

        // Built on first use, as TMP loads it from its settings.
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (_default == null)
                {
                    var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
                    font.name = "LiberationSans SDF";
                    font.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "LiberationSans SDF Material" };
                    _default = font;
                }
                return _default;
            }
        }
    }
}
