/*
 * Builds and positions a paper-coloured text box on a canvas with Unity UI and TextMeshPro. The
 * box is a fixed 440 wide, with its height fitted to the text. It hangs by its top-right corner
 * below a given point and is kept above a given canvas bottom. Show lays out text again only when
 * the string changes, and SetFont forces the next Show to re-measure.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinBalatroScore
{
    internal class ScoreTooltip
    {
        private static readonly Color32 Paper = new Color32(238, 186, 120, 250);
        private static readonly Color32 Ink = new Color32(62, 39, 35, 255);

        private const float Width = 440f;
        private const float Padding = 16f;
        private const float Gap = 10f;

        private readonly RectTransform _rect;
        private readonly TextMeshProUGUI _text;
        private string _shown;

        public ScoreTooltip(Transform canvas)
        {
            _rect = ScoreBox.NewRect("ScoreTooltip", canvas);
            // Anchored at the canvas centre, so positions given to Show are offsets from that
            // centre; the top-right pivot makes the position the box's top-right corner.
            _rect.anchorMin = _rect.anchorMax = new Vector2(0.5f, 0.5f);
            _rect.pivot = new Vector2(1f, 1f);

            var background = _rect.gameObject.AddComponent<Image>();
            background.color = Paper;
            // The background and text are not raycast targets, so the tooltip never catches
            // pointer input meant for elements underneath.
            background.raycastTarget = false;

            // An outline offset down and to the right acts as a hard drop shadow in the ink
            // colour.
            var drop = _rect.gameObject.AddComponent<Outline>();
            drop.effectColor = Ink;
            drop.effectDistance = new Vector2(3f, -3f);

            var textRect = ScoreBox.NewRect("Text", _rect);
            ScoreBox.Stretch(textRect);
            textRect.offsetMin = new Vector2(Padding, Padding);
            textRect.offsetMax = new Vector2(-Padding, -Padding);

            _text = textRect.gameObject.AddComponent<TextMeshProUGUI>();
            _text.fontSize = 22f;
            _text.color = Ink;
            _text.enableWordWrapping = true;
            _text.alignment = TextAlignmentOptions.TopLeft;
            _text.richText = true;
            _text.raycastTarget = false;

            Hide();
        }

        public void SetFont(TMP_FontAsset font)
        {
            if (font == null) return;
            _text.font = font;
            // Clearing the cached string makes the next Show re-measure the height with the new
            // font's metrics.
            _shown = null;
        }

        public void Show(string text, Vector2 anchorBottomRight, float canvasBottom)
        {
            if (!_rect.gameObject.activeSelf) _rect.gameObject.SetActive(true);

            if (text != _shown)
            {
                _shown = text;
                _text.text = text;
                // Measured at the wrap width of 440 − 32 = 408, plus padding above and below.
                float height = _text.GetPreferredValues(text, Width - Padding * 2f, 0f).y + Padding * 2f;
                _rect.sizeDelta = new Vector2(Width, height);
            }

            var pos = anchorBottomRight + new Vector2(0f, -Gap);
            // With the top-right pivot, the bottom edge sits at pos.y − height, so this keeps that
            // edge at least Gap above canvasBottom. A height of 100 and a bottom of −540 force
            // pos.y to at least −430.
            pos.y = Mathf.Max(pos.y, canvasBottom + _rect.sizeDelta.y + Gap);
            _rect.anchoredPosition = pos;
            // Moving the box to the end of its siblings draws it above them.
            _rect.SetAsLastSibling();
        }

        public void Hide()
        {
            if (_rect.gameObject.activeSelf) _rect.gameObject.SetActive(false);
        }
    }
}
