/*
 * Shows one floating damage number on a canvas of its own, drawn as five dark offset copies of the
 * text with a red fill on top. The constructor builds it hidden. Show sets the text and font and
 * restarts the animation from scale zero, and each Tick call then advances the age and drives the
 * pop, rise and sway. An _age of -1 means hidden, and nothing here hides it once shown: the caller
 * reads Age and calls Hide. Characters reports each visible letter's centre from the fill text,
 * and SetSorting puts the canvas above a given HUD canvas.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PeglinBalatroScore
{
    /// <summary>
    /// "-24", the bomb's number coming off what it hit: a red fill with a dark
    /// outline, popping in and floating upwards.
    /// </summary>
    internal class DamagePop
    {
        public const float FontSize = 30f;
        private static readonly Color32 Fill = ScoreColours.BombRed;
        private static readonly Color32 Edge = ScoreColours.Outline;
        // dark copies behind the fill, making the outline
        private static readonly Vector2[] OutlineOffsets =
        {
            new Vector2(-2f, 0f), new Vector2(2f, 0f), new Vector2(0f, -2f),
            new Vector2(0f, 2f), new Vector2(2f, -3f)
        };

        /// <summary>
        /// The pop-in lasts 0.25 s; after that Tick holds the scale at 1.
        /// </summary>
        private const float PopSeconds = 0.25f;
        private const float RiseDistance = 14f;
        // above the HUD's numbers
        private const int SortingOffsetAboveHud = 6;

        private readonly RectTransform _rect;
        private readonly Canvas _canvas;
        private readonly TextMeshProUGUI _main;
        private readonly List<TextMeshProUGUI> _texts = new List<TextMeshProUGUI>();
        /// <summary>
        /// Where Show placed it; Tick adds the rise to this each frame.
        /// </summary>
        private Vector2 _start;
        private float _age = -1f;

        public DamagePop(Transform parent)
        {
            _canvas = NewCanvas(parent);
            _rect = Outlined(_canvas.transform, "DamagePop", string.Empty, ScoreHud.GameFont, _texts);
            // Outlined adds the fill last, so the last copy is the fill text used for measuring
            // letters.
            _main = _texts[_texts.Count - 1];
            Hide();
        }

        /// <summary>Matches the hud's sorting layer and sorts above it.</summary>
        public void SetSorting(Canvas hud)
        {
            if (_canvas == null || hud == null) return;
            _canvas.sortingLayerID = hud.sortingLayerID;
            // Six orders above the HUD, e.g. HUD order 10 puts the pop at 16.
            _canvas.sortingOrder = hud.sortingOrder + SortingOffsetAboveHud;
        }

        private static Canvas NewCanvas(Transform parent)
        {
            var rect = ScoreBox.NewRect("DamagePopCanvas", parent);
            ScoreBox.Stretch(rect);
            // its own canvas, so it can sort separately from the HUD
            var canvas = rect.gameObject.AddComponent<Canvas>();
            // Without overrideSorting the nested canvas takes its order from the parent canvas,
            // and SetSorting would have no effect.
            canvas.overrideSorting = true;
            return canvas;
        }

        public bool Showing
        {
            get { return _age >= 0f; }
        }

        public float Age
        {
            get { return _age; }
        }

        /// <summary>At the given point, starting from nothing.</summary>
        public void Show(string text, Vector2 at)
        {
            SetText(text);
            SetFont(ScoreHud.GameFont);
            _start = at;
            _age = 0f;
            _rect.anchoredPosition = at;
            // Scale starts at zero so the first Tick grows it from nothing.
            _rect.localScale = Vector3.zero;
            _rect.gameObject.SetActive(true);
        }

        public void SetText(string text)
        {
            // Only copies whose text differs are assigned.
            foreach (var copy in _texts)
                if (copy.text != text) copy.text = text;
        }

        public void Hide()
        {
            _age = -1f;
            _rect.gameObject.SetActive(false);
        }

        /// <summary>Pops in bulging past full size and easing back, floats up and sways.</summary>
        public void Tick(float deltaTime)
        {
            if (!Showing) return;
            _age += deltaTime;

            float pop = Mathf.Clamp01(_age / PopSeconds);
            // A sine over the first three quarters of a half turn, divided so it ends at 1, times
            // a bulge fading from 1.35 to 1. At age 0 the scale is 0, at 0.15 s (pop 0.6) it is
            // about 1.40 × 1.14 ≈ 1.59, and from 0.25 s on it is exactly 1.
            float scale = pop < 1f ? Mathf.Sin(pop * Mathf.PI * 0.75f) /
                                     Mathf.Sin(Mathf.PI * 0.75f) * (1f + 0.35f * (1f - pop)) : 1f;
            _rect.localScale = Vector3.one * Mathf.Max(0f, scale);

            // Rises 14 units over 1.5 s with eased ends, e.g. at 0.75 s it sits 7 units up, then
            // holds there.
            float rise = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_age / 1.5f));
            _rect.anchoredPosition = _start + new Vector2(0f, RiseDistance * rise);
            // Sways ±3 degrees, a full swing about every 0.9 s (2π/7), for as long as it shows.
            _rect.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(_age * 7f) * 3f);
        }

        /// <summary>
        /// Every visible letter with its centre in the given space.
        /// </summary>
        public List<KeyValuePair<string, Vector2>> Characters(Transform space)
        {
            var all = new List<KeyValuePair<string, Vector2>>();
            // the fill is the text everything else copies from
            _main.ForceMeshUpdate();
            // textInfo is read straight after the forced mesh update, so it reflects text set this
            // frame.
            var info = _main.textInfo;
            for (int i = 0; i < info.characterCount; i++)
            {
                var character = info.characterInfo[i];
                // Spaces and other invisible characters are skipped, so "-24" yields three
                // entries.
                if (!character.isVisible) continue;
                // The glyph's centre is the midpoint of its corners in the fill's local space,
                // moved to world space and then into the caller's space.
                var local = (character.bottomLeft + character.topRight) / 2f;
                var world = _main.rectTransform.TransformPoint(local);
                all.Add(new KeyValuePair<string, Vector2>(character.character.ToString(), space.InverseTransformPoint(world)));
            }
            return all;
        }

        public void SetFont(TMP_FontAsset font)
        {
            if (font == null) return;
            foreach (var copy in _texts) copy.font = font;
        }

        /// <summary>Outlined text under any parent: dark copies with the fill on top.</summary>
        public static RectTransform Outlined(Transform parent, string name, string text,
                                             TMP_FontAsset font, List<TextMeshProUGUI> copies = null)
        {
            var root = ScoreBox.NewRect(name, parent);
            // Anchored at the parent's bottom centre and sized 200×42 around its own centre.
            root.anchorMin = root.anchorMax = new Vector2(0.5f, 0f);
            root.pivot = new Vector2(0.5f, 0.5f);
            root.sizeDelta = new Vector2(200f, 42f);
            // Each dark copy sits two or three units off the fill: left, right, down, up, and a
            // heavier lower-right shadow.
            foreach (var offset in OutlineOffsets)
            {
                var copy = NewText(root, text, font, Edge);
                copy.rectTransform.anchoredPosition = offset;
                copies?.Add(copy);
            }
            // Created last, the fill is the final sibling and draws over the dark copies.
            var fill = NewText(root, text, font, Fill);
            copies?.Add(fill);
            return root;
        }

        private static TextMeshProUGUI NewText(RectTransform parent, string text,
                                               TMP_FontAsset font, Color32 colour)
        {
            var rect = ScoreBox.NewRect("Text", parent);
            ScoreBox.Stretch(rect);
            var tmp = rect.gameObject.AddComponent<TextMeshProUGUI>();
            // A null font leaves the component's default font in place.
            if (font != null) tmp.font = font;
            tmp.text = text;
            tmp.fontSize = FontSize;
            tmp.color = colour;
            tmp.alignment = TextAlignmentOptions.Center;
            // No wrapping and overflow allowed, so long text spills past the 200-unit box instead
            // of breaking onto new lines.
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.raycastTarget = false;
            return tmp;
        }
    }
}
