// Stand-in for TextMeshPro's TMPro.TMP_Text (with TextAlignmentOptions, TextOverflowModes): plain fixed-width glyph layout.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // Low byte: horizontal (1 left, 2 centre, 4 right, 0x20 geometry centre); next: vertical (0x100 top, 0x200 middle, 0x400 bottom).
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101,
        Left = 0x201, Center = 0x202, Right = 0x204,
        CenterGeoAligned = 0x220,
    }

    public enum TextOverflowModes { Overflow }

    // Every glyph advances 0.6 x font size; a line is 1.2 x font size high.
    public abstract partial class TMP_Text : MaskableGraphic
    {
        const float Advance = 0.6f, LineHeight = 1.2f, NoLimit = float.PositiveInfinity;

        string _text = "";
        TMP_FontAsset _font;
        Material _sharedMaterial;
        float _fontSize = 36f;

        public string text { get { return _text; } set { _text = value ?? ""; } }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public bool enableVertexGradient { get; set; }
        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white);
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public TMP_TextInfo textInfo { get; private set; } = new TMP_TextInfo();

        // None set means TMP's default font.
        public TMP_FontAsset font
        {
            get { return (object)_font != null ? _font : (_font = TMP_Settings.defaultFontAsset); }
            set { _font = value; _sharedMaterial = null; }
        }

        // The font's own material until another is given; a new font drops it.
        public Material fontSharedMaterial
        {
            get { return _sharedMaterial != null ? _sharedMaterial : font != null ? font.material : null; }
            set { _sharedMaterial = value; }
        }

        // While auto-sizing, the size that fits the rect.
        public float fontSize
        {
            get { return enableAutoSizing ? FittedSize() : _fontSize; }
            set { _fontSize = value; }
        }

        float PreferredSize { get { return enableAutoSizing ? fontSizeMax : _fontSize; } }
        float WrapWidth(float width) { return enableWordWrapping && width > 0f ? width : NoLimit; }

        // (widest line, lines x line height), wrapping at width; height is not a limit.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            return Measure(text, PreferredSize, WrapWidth(width));
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (!ignoreActiveState && !gameObject.activeInHierarchy) return;
            float size = fontSize, adv = Advance * size, lh = LineHeight * size;
            Rect r = rectTransform.rect;
            List<List<char>> lines = Layout(_text, adv, WrapWidth(r.width));
            int h = (int)alignment & 0xFF, v = (int)alignment & 0xFF00;
            float height = lines.Count * lh;
            float top = (v & 0x100) != 0 ? r.yMax : (v & 0x400) != 0 ? r.yMin + height : r.center.y + height / 2f;
            var chars = new List<TMP_CharacterInfo>();
            for (int l = 0; l < lines.Count; l++)
            {
                float w = Width(lines[l], adv);
                float x = (h & 1) != 0 ? r.xMin : (h & 4) != 0 ? r.xMax - w : r.center.x - w / 2f;
                float y = top - l * lh;
                for (int c = 0; c < lines[l].Count; c++)
                {
                    chars.Add(new TMP_CharacterInfo
                    {
                        character = lines[l][c],
                        isVisible = !char.IsWhiteSpace(lines[l][c]),
                        bottomLeft = new Vector3(x + c * adv, y - lh, 0f),
                        topRight = new Vector3(x + (c + 1) * adv, y, 0f),
                    });
                }
            }
            textInfo = new TMP_TextInfo { characterCount = chars.Count, characterInfo = chars.ToArray() };
        }

        // The largest size in [fontSizeMin, fontSizeMax] whose text fits the rect (fontSizeMin if none does).
        float FittedSize()
        {
            Rect r = rectTransform.rect;
            float lo = fontSizeMin, hi = fontSizeMax;
            if (Fits(hi, r)) return hi;
            if (lo >= hi || !Fits(lo, r)) return lo;
            for (int i = 0; i < 24; i++)
            {
                float mid = (lo + hi) / 2f;
                if (Fits(mid, r)) lo = mid; else hi = mid;
            }
            return lo;
        }

        bool Fits(float size, Rect r)
        {
            Vector2 m = Measure(_text, size, WrapWidth(r.width));
            return m.x <= r.width + 1e-3f && m.y <= r.height + 1e-3f;
        }

        Vector2 Measure(string s, float size, float wrapWidth)
        {
            float adv = Advance * size, widest = 0f;
            List<List<char>> lines = Layout(s, adv, wrapWidth);
            foreach (var line in lines) widest = Mathf.Max(widest, Width(line, adv));
            return new Vector2(widest, lines.Count * LineHeight * size);
        }

        // Trailing spaces and line breaks take no width.
        static float Width(List<char> line, float adv)
        {
            int n = line.Count;
            while (n > 0 && char.IsWhiteSpace(line[n - 1])) n--;
            return n * adv;
        }

        // The characters by line: rich-text tags dropped (<br> breaks), '\n' ends a line, words wrap at wrapWidth
        // (a word wider than a line is broken between characters).
        List<List<char>> Layout(string s, float adv, float wrapWidth)
        {
            var lines = new List<List<char>>();
            if (string.IsNullOrEmpty(s)) return lines;
            var line = new List<char>();
            lines.Add(line);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '<' && richText)
                {
                    int end = s.IndexOf('>', i + 1), next = s.IndexOf('<', i + 1);
                    if (end > i && (next < 0 || next > end))
                    {
                        bool br = string.Equals(s.Substring(i + 1, end - i - 1).Trim(), "br", System.StringComparison.OrdinalIgnoreCase);
                        i = end;
                        if (!br) continue;
                        c = '\n';
                    }
                }
                if (c == '\r') continue;
                line.Add(c);
                if (c == '\n')
                {
                    lines.Add(line = new List<char>());
                    continue;
                }
                // Too wide (and more than one glyph): break after the last space that has a word before it,
                // else after as many characters as fit.
                while (!char.IsWhiteSpace(c) && Width(line, adv) > Mathf.Max(wrapWidth + 1e-3f, adv))
                {
                    int cut = -1;
                    for (int k = line.Count - 2; k > 0 && cut < 0; k--)
                        if (char.IsWhiteSpace(line[k]) && !char.IsWhiteSpace(line[k - 1])) cut = k + 1;
                    if (cut < 0) cut = Mathf.Clamp((int)((wrapWidth + 1e-3f) / adv), 1, line.Count - 1);
                    var rest = line.GetRange(cut, line.Count - cut);
                    line.RemoveRange(cut, line.Count - cut);
                    lines.Add(line = rest);
                }
            }
            return lines;
        }
    }
}
