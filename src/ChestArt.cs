using PeglinBalatroScore.Core;
using UnityEngine;

namespace PeglinBalatroScore
{
    /// <summary>
    /// The bomb chest, written one pixel at a time: a translucent back panel,
    /// a wooden front with iron rivets, and loose planks and splinters.
    /// </summary>
    internal static class ChestArt
    {
        private static readonly Color32 Clear = new Color32(0, 0, 0, 0);
        private static readonly Color32 Outline = new Color32(40, 24, 16, 255);
        private static readonly Color32 Wood = new Color32(138, 88, 48, 255);
        private static readonly Color32 WoodLight = new Color32(176, 120, 66, 255);
        private static readonly Color32 WoodDark = new Color32(98, 60, 32, 255);
        private static readonly Color32 Iron = new Color32(70, 72, 82, 255);
        private static readonly Color32 IronLight = new Color32(130, 134, 148, 255);

        /// <summary>Block units per texture pixel.</summary>
        public const float PixelUnits = 2.5f;

        /// <summary>The wall thickness, in pixels either way.</summary>
        private const int WallPixels = 2;

        /// <summary>
        /// If the outer width is 50 block units, the texture is 50 / 2.5 = 20 pixels wide.
        /// </summary>
        public static int Width => Mathf.RoundToInt(BombChestShape.OuterWidth / PixelUnits);
        public static int Height => Mathf.RoundToInt(BombChestShape.OuterHeight / PixelUnits);

        /// <summary>
        /// The back panel: faint wood grain between the two walls.
        /// </summary>
        public static Texture2D Back()
        {
            var t = New(Width, Height);
            int w = WallPixels;
            // The bottom w rows and both side walls stay transparent, so the front's walls and rim
            // cover them.
            for (int y = w; y < Height; y++)
                for (int x = w; x < Width - w; x++)
                {
                    // Rows w+3, w+7 and so on are darker grain.
                    bool grain = (y - w) % 4 == 3;
                    var c = grain ? WoodDark : Wood;
                    c.a = (byte)(grain ? 120 : 70);
                    t.SetPixel(x, y, c);
                }
            // Apply is required before the texture shows any SetPixel change. False skips mipmaps.
            t.Apply(false);
            return t;
        }

        /// <summary>
        /// The front, drawn across the whole width: solid walls and rim with an
        /// outline, a plank along the top and faint grain in between.
        /// </summary>
        public static Texture2D Front()
        {
            var t = New(Width, Height);
            int w = WallPixels;
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    // Texture row 0 is the bottom, so the outline runs along the bottom and the
                    // sides, and row Height-1 is the top.
                    bool border = x == 0 || x == Width - 1 || y == 0;
                    bool strip = x < w || x >= Width - w;
                    bool rim = y < w;
                    bool plank = y == Height - 1 && !strip;
                    Color32 c;
                    if (border) c = Outline;
                    else if (strip || rim)
                    {
                        // highlights along the inner edge of the walls and the top row
                        c = y == Height - 1 || strip && (x == 1 || x == Width - 2)
                            ? WoodLight : (y + x) % 5 == 0 ? WoodDark : Wood;
                    }
                    else if (plank)
                    {
                        c = WoodLight;
                        c.a = 150;
                    }
                    else
                    {
                        c = (y - w) % 4 == 3 ? WoodDark : WoodLight;
                        c.a = (byte)((y - w) % 4 == 3 ? 60 : 22);
                    }
                    t.SetPixel(x, y, c);
                }

            // iron rivets in the corners
            var corners = new[,] { { 0, 0 }, { Width - 4, 0 }, { 0, Height - 4 }, { Width - 4, Height - 4 } };
            // Rivets are drawn last, so they overwrite the outline and walls in each 4×4 corner.
            for (int n = 0; n < 4; n++)
                for (int x = 0; x < 4; x++)
                    for (int y = 0; y < 4; y++)
                    {
                        // One lighter pixel marks the rivet's hole.
                        bool hole = x == 1 && y == 2;
                        t.SetPixel(corners[n, 0] + x, corners[n, 1] + y,
                                   hole ? IronLight : Iron);
                    }
            t.Apply(false);
            return t;
        }

        /// <summary>A single plank, two pixels tall, with its ends shaded.</summary>
        public static Texture2D Plank()
        {
            // Row 1 is the top of the plank. Both end columns are darker.
            var t = New(7, 2);
            for (int i = 0; i < 7; i++)
            {
                t.SetPixel(i, 1, (i == 0 || i == 6) ? WoodDark : WoodLight);
                t.SetPixel(i, 0, (i == 0 || i == 6) ? Outline : Wood);
            }
            t.Apply(false);
            return t;
        }

        /// <summary>A splinter: a 1px highlight and a 1px shadow.</summary>
        public static Texture2D Splinter()
        {
            var t = New(2, 1);
            t.SetPixel(0, 0, WoodLight);
            t.SetPixel(1, 0, WoodDark);
            t.Apply(false);
            return t;
        }

        private static Texture2D New(int width, int height)
        {
            // Point filtering keeps the pixels hard-edged, and clamping stops the edges from
            // wrapping into each other.
            var t = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                name = "PeglinBalatroScoreChest"
            };
            // Every pixel is first set to transparent, so anything left undrawn shows through.
            var pixels = new Color32[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Clear;
            t.SetPixels32(pixels);
            return t;
        }
    }
}
