using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinBalatroScore
{
    /// <summary>
    /// "OVERKILL!" or "OVERHEAL!", stamped over the numbers: letters filled with
    /// flame, a shadow behind them and fire licking up around the word.
    /// </summary>
    internal class OverkillStamp
    {
        private const string DamageWord = "OVERKILL!";
        private const string HealWord = "OVERHEAL!";

        private const float StampTime = 0.18f;     // thrown down, snapping to size
        private const float StampFromScale = 2.4f;
        private const float RestAngle = -4f;

        /// <summary>
        /// The property ID is looked up once instead of on every material call.
        /// </summary>
        private static readonly int FaceTexId = Shader.PropertyToID("_FaceTex");

        private readonly RectTransform _rect;
        private readonly CanvasGroup _group;
        private readonly TextMeshProUGUI _text;
        private readonly TextMeshProUGUI _shadow;

        private readonly PixelFlame _backFlame;   // fire licking up past and around the word
        private readonly PixelFlame _letterFill;  // and once more inside every letter
        private Material _material;

        public bool Showing { get { return _age >= 0f; } }

        private FlamePalette _palette = ScoreColours.DamageFlame;
        private float _age = -1f;

        public OverkillStamp(Transform parent)
        {
            _rect = ScoreBox.NewRect("Overkill", parent);
            _group = _rect.gameObject.AddComponent<CanvasGroup>();
            _group.blocksRaycasts = false;
            _group.interactable = false;

            // the back layer licks up around and past the word
            _backFlame = new PixelFlame(48, 22, 91, _palette, false, false);
            var flames = ScoreBox.NewRect("Flames", _rect);
            flames.pivot = new Vector2(0.5f, 0f);
            flames.anchorMin = new Vector2(0f, 0f);
            flames.anchorMax = new Vector2(1f, 0f);
            // The fire spans the full width and sits 6 units up from the bottom. With a bottom
            // pivot it grows 70 units upward.
            flames.anchoredPosition = new Vector2(0f, 6f);
            flames.sizeDelta = new Vector2(0f, 70f);
            var image = flames.gameObject.AddComponent<RawImage>();
            image.texture = _backFlame.Texture;
            image.raycastTarget = false;

            // the inner layer only ever shows through the letters' shapes
            _letterFill = new PixelFlame(12, 16, 57, _palette, true, false);

            // Created before the text, so it draws behind it, offset 4 right and 4 down.
            _shadow = NewText("Shadow", _rect, ScoreColours.Outline);
            _shadow.rectTransform.anchoredPosition = new Vector2(4f, -4f);
            _text = NewText("Text", _rect, Color.white);
            // The gradient colours are set every Tick.
            _text.enableVertexGradient = true;
            Hide();
        }

        /// <summary>Places and sizes the stamp.</summary>
        public void Layout(Vector2 position, Vector2 size)
        {
            _rect.anchoredPosition = position;
            _rect.sizeDelta = size;
        }

        public void SetFont(TMP_FontAsset font)
        {
            // The same font is ignored, so no new material is made.
            if (font == null || _text.font == font) return;
            _text.font = font;
            _shadow.font = font;
            // the letters' face shows the inner flame
            if (_material != null) UnityEngine.Object.Destroy(_material);
            // A copy, so the font's shared material used elsewhere is left untouched.
            _material = new Material(font.material);
            // Fonts whose material has no _FaceTex keep their default look, without the inner
            // flame.
            if (!_material.HasProperty(FaceTexId)) return;
            _material.SetTexture(FaceTexId, _letterFill.Texture);
            _text.fontSharedMaterial = _material;
        }

        public void Show(bool heal)
        {
            // Ignored while showing, so the word and palette can change only after Hide.
            if (Showing) return;
            var word = heal ? HealWord : DamageWord;
            _text.text = word;
            _shadow.text = word;
            _palette = heal ? ScoreColours.HealFlame : ScoreColours.DamageFlame;
            _backFlame.SetPalette(_palette);
            _letterFill.SetPalette(_palette);
            _age = 0f;
            _group.alpha = 1f;
            // each stamp starts its burst afresh
            _backFlame.Clear();
        }

        /// <summary>Fades the stamp while it shows.</summary>
        public void SetAlpha(float alpha)
        {
            // Ignored while hidden, so Hide's zero alpha stays.
            if (Showing) _group.alpha = alpha;
        }

        public void Hide()
        {
            _age = -1f;
            _group.alpha = 0f;
        }

        /// <summary>
        /// Thrown down and turned to rest, then wobbles while the letters' colours
        /// wander between the palette's shades and both flames burn.
        /// </summary>
        public void Tick(float deltaTime, float time)
        {
            if (!Showing) return;
            _age += deltaTime;

            float thrown = Mathf.Clamp01(_age / StampTime);
            // Ease-out: halfway through the throw, eased is 0.75, so the scale is 2.4 → 1.35.
            float eased = 1 - (1 - thrown) * (1 - thrown);
            float scale = Mathf.Lerp(StampFromScale, 1f, eased);
            // The wobble starts only after the stamp has landed.
            var bounce = thrown >= 1f ? Mathf.Sin(time * 5f) * 2f + VisualRandom.Range(-0.6f, 0.6f) : 0f;
            _rect.localScale = Vector3.one * scale;
            // Turns from -22° to the resting -4° during the throw.
            _rect.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(-22f, RestAngle, thrown) + bounce);

            float wander = Mathf.PerlinNoise(time * 9f, 0.3f);
            var top = Color32.Lerp(_palette.Bright, _palette.Core, wander);
            // Different speeds and noise rows let the top and bottom colours wander independently.
            var bottom = Color32.Lerp(_palette.Ember, _palette.Body, Mathf.PerlinNoise(time * 7f, 2.1f));
            _text.colorGradient = new VertexGradient(top, top, bottom, bottom);

            // Passes 1.4 while the stamp is being thrown, then 1.0.
            _backFlame.Tick(deltaTime, thrown >= 1f ? 1.0 : 1.4);
            _letterFill.Tick(deltaTime, 1.1);
        }

        public void Destroy()
        {
            _backFlame.Destroy();
            _letterFill.Destroy();
            // The material copy belongs to this stamp, so it is destroyed here.
            if (_material != null) UnityEngine.Object.Destroy(_material);
        }

        private static TextMeshProUGUI NewText(string name, Transform parent, Color colour)
        {
            var rect = ScoreBox.NewRect(name, parent);
            ScoreBox.Stretch(rect);
            var text = rect.gameObject.AddComponent<TextMeshProUGUI>();
            text.text = DamageWord;
            text.alignment = TextAlignmentOptions.Center;
            // Auto-sizing keeps the word between 16 and 46 points inside the stamp's box.
            text.enableAutoSizing = true;
            text.fontSizeMax = 46f;
            text.fontSizeMin = 16f;
            text.color = colour;
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            return text;
        }
    }
}
