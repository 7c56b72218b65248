/*
 * Builds and animates one score tile in Unity UI. Under the parent it creates a root with a
 * CanvasGroup for fading and a Body that swells. Inside the Body are a Shade with an outline, a
 * Face raised above it, a white Flash overlay and a Number holding a drop shadow and the text. An
 * optional growable PixelFlame is drawn in a RawImage on a separate flame layer. Callers place the
 * tile with Layout, change the number with SetValue, where a rise triggers Punch, and call Tick
 * every frame to decay the punch and flash, bob and shake the number and advance the flame.
 * Destroy frees only the flame's texture.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinBalatroScore
{
    internal class ScoreBox
    {
        private const float Raise = 6f;
        private const float PunchDecay = 7f;
        private const float FlashDecay = 6f;
        private const float BobSpeed = 2.4f;
        private const float BobHeight = 2.5f;
        // Resting vertical offset of the number inside the box.
        private const float TextDrop = -5f;
        private const float FlameRootInset = 6f;
        private const float FlameHeight = 3.4f;

        public readonly RectTransform Rect;
        private readonly RectTransform _body;
        private readonly Image _face;
        private readonly Image _shade;
        private readonly Image _flash;
        private readonly Outline _outline;
        private readonly TextMeshProUGUI _text;
        private readonly TextMeshProUGUI _shadow;
        private readonly RectTransform _textRect;
        private readonly CanvasGroup _group;
        private readonly float _bobPhase;
        private readonly PixelFlame _flame;
        private readonly RawImage _flameImage;
        private readonly RectTransform _flameRect;
        private float _flameBaseHeight;

        private float _punch;
        private float _tilt;
        private float _flashAlpha;
        /// <summary>
        /// A value of -1 means nothing has been shown yet. Any first value therefore differs from
        /// it, and because grew needs a value of at least 0, the first value never punches.
        /// </summary>
        private long _value = -1;

        public ScoreBox(Transform parent, Transform flameLayer, string name, TextAlignmentOptions alignment, int seed, FlamePalette? flamePalette = null)
        {
            Rect = NewRect(name, parent);
            _group = Rect.gameObject.AddComponent<CanvasGroup>();
            _group.blocksRaycasts = false;
            _group.interactable = false;

            _body = NewRect("Body", Rect);
            Stretch(_body);

            var shadeRect = NewRect("Shade", _body);
            Stretch(shadeRect);
            _shade = shadeRect.gameObject.AddComponent<Image>();
            _shade.raycastTarget = false;
            _outline = _shade.gameObject.AddComponent<Outline>();
            _outline.effectColor = ScoreColours.Outline;
            // The outline is drawn 3 pixels right and down of the shade, so the block casts a hard
            // dark edge.
            _outline.effectDistance = new Vector2(3f, -3f);

            var faceRect = NewRect("Face", _body);
            Stretch(faceRect);
            _face = faceRect.gameObject.AddComponent<Image>();
            // The face's bottom edge is lifted by Raise, which leaves a 6-pixel strip of the
            // full-size Shade showing beneath it as a lip.
            _face.rectTransform.offsetMin = new Vector2(0f, Raise);
            _face.raycastTarget = false;

            // Created after Face, so it draws over the face and the number inside it when its
            // alpha rises in Punch.
            var flashRect = NewRect("Flash", _body);
            Stretch(flashRect);
            _flash = flashRect.gameObject.AddComponent<Image>();
            _flash.color = new Color(1f, 1f, 1f, 0f);
            _flash.raycastTarget = false;

            _textRect = NewRect("Number", _face.rectTransform);
            Stretch(_textRect);
            _textRect.offsetMin = new Vector2(12f, 2f);
            _textRect.offsetMax = new Vector2(-12f, -2f);
            // The shadow is created before the text so it renders behind it, offset 3 pixels right
            // and down.
            _shadow = NewText("Shadow", _textRect, alignment, ScoreColours.TextShadow);
            _shadow.rectTransform.anchoredPosition = new Vector2(3f, -3f);
            _text = NewText("Text", _textRect, alignment, ScoreColours.Text);

            // Each seed gets its own bob phase, so boxes with different seeds don't bob in step.
            // For example, seed 2 gives 3.4 radians.
            _bobPhase = seed * 1.7f;

            if (flamePalette != null)
            {
                // A growable flame on its own layer, so it can climb above the box.
                _flame = new PixelFlame(26, 46, seed, flamePalette.Value, opaque: false, growable: true);
                _flameRect = NewRect(name + "Flame", flameLayer);
                // With a bottom-centre pivot, raising the height in FitFlame grows the flame
                // upward from its foot.
                _flameRect.pivot = new Vector2(0.5f, 0f);
                _flameImage = _flameRect.gameObject.AddComponent<RawImage>();
                _flameImage.texture = _flame.Texture;
                _flameImage.raycastTarget = false;
            }
        }

        public void Layout(Vector2 position, Vector2 size)
        {
            Rect.anchoredPosition = position;
            Rect.sizeDelta = size;
            if (_flameRect != null)
            {
                // The flame's foot sits just below the box's top edge.
                _flameRect.anchoredPosition = position + new Vector2(0f, size.y / 2f - FlameRootInset);
                _flameBaseHeight = size.y * FlameHeight;
                FitFlame();
            }
        }

        // A grown flame gets a new texture, so the image is pointed at it only when it has changed,
        // and its height follows the flame's scale.
        private void FitFlame()
        {
            if (_flameImage.texture != _flame.Texture) _flameImage.texture = _flame.Texture;
            // For example, with a HeightScale of 2 and a base of 204, the image becomes 408 tall,
            // while its width matches the box.
            _flameRect.sizeDelta = new Vector2(Rect.sizeDelta.x, _flameBaseHeight * _flame.HeightScale);
        }

        public long Value => _value;

        public void SetColours(Color32 face, Color32 shade, FlamePalette? flamePalette = null)
        {
            _face.color = face;
            _shade.color = shade;
            // A palette is ignored when the box was built without a flame. Re-palettising also
            // resets the flame's unfed-step count.
            if (flamePalette != null && _flame != null) _flame.SetPalette(flamePalette.Value);
        }

        public void AddBorder(Color32 colour)
        {
            // Each call adds another Outline, offset up and right, so repeated calls stack
            // borders.
            var outline = _face.gameObject.AddComponent<Outline>();
            outline.effectColor = colour;
            outline.effectDistance = new Vector2(3f, 3f);
        }

        public void SetFont(TMP_FontAsset font)
        {
            if (font == null) return;
            _text.font = font;
            _shadow.font = font;
        }

        public void SetTextColour(Color32 colour) => _text.color = colour;

        public void SetVisible(float alpha)
        {
            _group.alpha = alpha;
            // The flame sits on another layer outside this CanvasGroup, so it has to be hidden
            // separately when the box is fully faded.
            if (_flameImage != null) _flameImage.enabled = alpha > 0f;
        }

        // Showing the same number again does nothing.
        public void SetValue(long value, string text)
        {
            if (value == _value) return;

            // Only a rise punches, harder the bigger it is relative to the old value.
            bool grew = _value >= 0 && value > _value;
            // For example, going from 100 to 150 gives size 0.5 and a punch of 0.775. Rising from
            // 0 skips the division, giving size 1 and a full punch of 1.
            float size = _value > 0 ? Mathf.Clamp01((value - _value) / (float)_value) : 1f;
            _value = value;
            _text.text = text;
            _shadow.text = text;

            if (!grew) return;

            Punch(0.55f + 0.45f * size);
        }

        /// <summary>Flashes the box white, tilts and enlarges the number and swells the whole shape.</summary>
        public void Punch(float strength)
        {
            // A weaker punch never cuts short a stronger one that is still decaying. The tilt,
            // however, is re-rolled each time to between 6 and 12 degrees on a random side.
            _punch = Mathf.Max(_punch, strength);
            _tilt = (VisualRandom.Value < 0.5f ? -1f : 1f) * VisualRandom.Range(6f, 12f);
            _flashAlpha = Mathf.Max(_flashAlpha, 0.55f * strength);
        }

        public void Tick(float deltaTime, float time, float shake, double flameIntensity)
        {
            // The decay step is proportional to the punch plus a small constant, so it ends in
            // finite time. For example, a punch of 1 at a 0.016-second step drops to about 0.885.
            _punch = Mathf.MoveTowards(_punch, 0f, _punch * PunchDecay * deltaTime + 0.2f * deltaTime);
            _flashAlpha = Mathf.MoveTowards(_flashAlpha, 0f, FlashDecay * deltaTime * Mathf.Max(_flashAlpha, 0.1f));
            _flash.color = new Color(1f, 1f, 1f, _flashAlpha);

            var position = new Vector2(0f, TextDrop + Mathf.Sin(time * BobSpeed + _bobPhase) * BobHeight);
            // Scaling the tilt by the punch makes the lean fade as the punch decays.
            float tilt = _tilt * _punch;

            if (shake > 0f)
            {
                // The shake moves the number up to 5 × shake pixels and tilts it by up to ±4 ×
                // shake degrees. A shake of 0 or less adds nothing.
                position += VisualRandom.InsideUnitCircle * (shake * 5f);
                tilt += VisualRandom.Range(-1f, 1f) * shake * 4f;
            }

            _textRect.anchoredPosition = position;
            _textRect.localRotation = Quaternion.Euler(0f, 0f, tilt);
            // At a full punch of 1, the number grows to 1.5 times its size and the body to 1.1
            // times.
            _textRect.localScale = Vector3.one * (1f + 0.5f * _punch);
            _body.localScale = Vector3.one * (1f + 0.1f * _punch);

            if (_flame != null)
            {
                _flame.Tick(deltaTime, flameIntensity);
                // Runs after the flame's Tick, because that Tick may rebuild the flame with a new
                // texture and height.
                FitFlame();
            }
        }

        /// <summary>Empties the flame's heat grid.</summary>
        public void ClearFlame() => _flame?.Clear();

        /// <summary>
        /// Frees only the flame texture; the UI objects built in the constructor are left in place.
        /// </summary>
        public void Destroy() => _flame?.Destroy();

        internal static RectTransform NewRect(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the local layout values, so they apply in the parent's space.
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        internal static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        private static TextMeshProUGUI NewText(string name, Transform parent, TextAlignmentOptions alignment, Color32 colour)
        {
            var rect = NewRect(name, parent);
            Stretch(rect);
            var text = rect.gameObject.AddComponent<TextMeshProUGUI>();
            text.alignment = alignment;
            text.color = colour;
            // The text auto-sizes between 14 and 46 points without wrapping, so long numbers
            // shrink rather than break across lines.
            text.enableAutoSizing = true;
            text.fontSizeMax = 46f;
            text.fontSizeMin = 14f;
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            text.text = "0";
            return text;
        }
    }
}
