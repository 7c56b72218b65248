// Stand-in for TextMeshPro's TMPro.TMP_TextInfo, TMP_CharacterInfo and VertexGradient: laid-out glyphs and gradient colours.
using UnityEngine;

namespace TMPro
{
    public partial class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    // One laid-out character; its box is in the text's local space.
    public partial struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public Vector3 bottomLeft, topRight;
    }

    public partial struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;

        public VertexGradient(Color color) { topLeft = topRight = bottomLeft = bottomRight = color; }
        public VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
        {
            this.topLeft = topLeft; this.topRight = topRight; this.bottomLeft = bottomLeft; this.bottomRight = bottomRight;
        }
    }
}
