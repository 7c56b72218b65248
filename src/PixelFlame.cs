using PeglinBalatroScore.Core;
using UnityEngine;

namespace PeglinBalatroScore
{
    // A heat field turned into something to look at: one colour per heat level (see Draw). A growable
    // flame gets taller as its intensity rises, and once it has gone unfed for longer than it takes
    // heat to climb its full height it builds back down to its original size.
    internal class PixelFlame
    {
        // The flame's step rate, counted against the delta time handed to Tick.
        private const float StepsPerSecond = 30f;

        // How far ahead of the intensity the flame's height multiple is kept.
        private const double GrowHeadroom = 1.15;
        /// <summary>
        /// Seven shades are blended across the palette's four colours; see SetPalette for how they
        /// are spread.
        /// </summary>
        private const int Shades = 7;
        /// <summary>
        /// Heat below this is drawn as nothing, or as the darkest shade when the flame is opaque.
        /// Heat from here up to 1 is spread over the shades.
        /// </summary>
        private const float VisibleHeat = 0.1f;
        private readonly bool _opaque;
        private readonly bool _growable;
        private readonly int _baseRows;
        // Remembered so a grown flame can be rebuilt from the same seed.
        private readonly int _seed;
        private FireSimulation _fire;
        private Texture2D _texture;
        private Color32[] _pixels;
        private readonly Color32[] _shades = new Color32[Shades];
        private float _stepTimer;
        private int _coldSteps;

        public Texture Texture => _texture;

        // How many times its original height the flame has grown to: 1 at the size it was built for.
        public int HeightScale => _fire.Height / _baseRows;

        public PixelFlame(int width, int height, int seed, FlamePalette palette, bool opaque = false, bool growable = false)
        {
            _baseRows = height;
            _seed = seed;
            _opaque = opaque;
            _growable = growable;
            Build(width, 1, null);
            SetPalette(palette);
            Draw();
        }

        private void Build(int width, int scale, FireSimulation carryOver)
        {
            // Every rebuild makes a new Texture2D, so the old one is destroyed first or it would
            // be left behind.
            if (_texture != null) Object.Destroy(_texture);
            int rows = _baseRows * scale;
            // The seed depends on the scale, so a flame rebuilt at a given size always starts from
            // the same seed.
            _fire = new FireSimulation(width, rows, _seed + scale, _baseRows);
            // Only growth passes the old simulation in. Shrinking back to size 1 starts from an
            // empty grid.
            if (carryOver != null) _fire.CopyFrom(carryOver);
            _texture = new Texture2D(width, rows, TextureFormat.RGBA32, false);
            _texture.filterMode = FilterMode.Point;
            _texture.wrapMode = TextureWrapMode.Clamp;
            _texture.name = "PeglinBalatroScoreFlame";
            _pixels = new Color32[width * rows];
        }

        public void SetPalette(FlamePalette palette)
        {
            Color32[] colours = { palette.Ember, palette.Body, palette.Bright, palette.Core };
            for (int shade = 0; shade < Shades; shade++)
            {
                // Shades 0 to 6 map onto positions 0 to 3. For example, shade 3 lands at 1.5,
                // halfway between Body and Bright. Shade 6 lands at 3, where lower is clamped to 2
                // and the blend factor of 1 gives exactly Core.
                float position = shade / (float)(Shades - 1) * (colours.Length - 1);
                int lower = Mathf.Min((int)position, colours.Length - 2);
                _shades[shade] = Color32.Lerp(colours[lower], colours[lower + 1], position - lower);
            }
            // A new palette counts as being fed, so changing colours never sets off the
            // shrink-back straight away.
            _coldSteps = 0;
        }

        public void Tick(float unscaledDeltaTime, double intensity)
        {
            _stepTimer += unscaledDeltaTime;
            if (_stepTimer < 1f / StepsPerSecond) return;
            // Any leftover time carries into the next step, but it is capped at one step. A long
            // hitch therefore queues at most one more step instead of a burst.
            _stepTimer = Mathf.Min(_stepTimer - 1f / StepsPerSecond, 1f / StepsPerSecond);

            // Counts the steps the flame has gone without being fed.
            _coldSteps = intensity > 0 ? 0 : _coldSteps + 1;

            // Once the flame has gone cold for longer than its height, it stops stepping and the
            // last frame stays drawn. At 46 rows, this takes 48 steps, or 1.6 s at 30 steps per
            // second.
            if (_coldSteps > _fire.Height + 1)
            {
                // Done with this flame — back down to its original size ready for the next one.
                if (_growable && HeightScale > 1)
                {
                    Build(_fire.Width, 1, null);
                    Draw();
                }
                return;
            }

            if (_growable)
            {
                // For example, intensity 1.0 times 1.15 gives 1.15, which rounds up to a scale of
                // 2. So the flame doubles once intensity passes about 0.87. The flame only grows
                // here; it shrinks only in the cold branch above.
                int wantScale = Mathf.Max(1, Mathf.CeilToInt((float)(intensity * GrowHeadroom)));
                if (wantScale > HeightScale) Build(_fire.Width, wantScale, _fire);
            }

            _fire.Step(intensity);
            Draw();
        }

        public void Clear()
        {
            _fire.Clear();
            _coldSteps = 0;
            Draw();
        }

        public void Destroy()
        {
            Object.Destroy(_texture);
        }

        private void Draw()
        {
            for (int row = 0; row < _fire.Height; row++)
            {
                for (int column = 0; column < _fire.Width; column++)
                {
                    float heat = _fire[column, row];
                    Color32 colour;
                    if (heat < VisibleHeat)
                        colour = _opaque ? _shades[0] : new Color32(0, 0, 0, 0);
                    else
                    {
                        // For example, heat 0.55 gives 3.5 and so shade 3. Heat 1 gives 7, which
                        // is clamped to shade 6.
                        int shade = Mathf.Clamp((int)((heat - VisibleHeat) / (1f - VisibleHeat) * Shades), 0, Shades - 1);
                        colour = _shades[shade];
                    }
                    // Rows are stored one after another. Unity reads SetPixels32 from the
                    // bottom-left, so row 0 is the bottom of the texture.
                    _pixels[row * _fire.Width + column] = colour;
                }
            }
            _texture.SetPixels32(_pixels);
            // The texture has no mipmaps, so only the base level is uploaded.
            _texture.Apply(false);
        }
    }
}
