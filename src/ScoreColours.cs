/*
 * Holds the fixed colours for the score tiles. There is a face, shade and flame palette for each
 * of the pegs, damage and heal tiles, plus result, bomb, text and outline colours. Each
 * FlamePalette lists its colours from ember to core, matching the order PixelFlame blends them
 * into its shades.
 */
using UnityEngine;

namespace PeglinBalatroScore
{
    internal static class ScoreColours
    {
        // Peglin's up-peg green (#708E2E) and its shade (#465C1A).
        public static readonly Color32 PegsFace = new Color32(112, 142, 46, 255);
        public static readonly Color32 PegsShade = new Color32(70, 92, 26, 255);
        /// <summary>
        /// The four colours run from darkest to lightest, so hotter pixels in the flame show
        /// lighter shades.
        /// </summary>
        public static readonly FlamePalette PegsFlame = new FlamePalette(new Color32(66, 92, 24, 255), new Color32(124, 168, 44, 255), new Color32(190, 226, 84, 255), new Color32(246, 252, 190, 255));

        public static readonly Color32 DamageFace = new Color32(222, 170, 30, 255);
        public static readonly Color32 DamageShade = new Color32(150, 104, 14, 255);
        public static readonly FlamePalette DamageFlame = new FlamePalette(new Color32(150, 54, 16, 255), new Color32(226, 120, 24, 255), new Color32(250, 196, 50, 255), new Color32(255, 246, 180, 255));

        public static readonly Color32 HealFace = new Color32(70, 186, 120, 255);
        public static readonly Color32 HealShade = new Color32(36, 120, 76, 255);
        public static readonly FlamePalette HealFlame = new FlamePalette(new Color32(24, 104, 84, 255), new Color32(56, 178, 120, 255), new Color32(130, 232, 160, 255), new Color32(226, 255, 226, 255));

        /// <summary>
        /// The result tile uses a dark face and shade, and its border reuses the damage face
        /// colour.
        /// </summary>
        public static readonly Color32 ResultFace = new Color32(44, 36, 32, 255);
        public static readonly Color32 ResultShade = new Color32(24, 18, 16, 255);
        public static readonly Color32 ResultBorder = DamageFace;
        public static readonly Color32 BombRed = new Color32(190, 50, 40, 255);


        /// <summary>
        /// TextShadow's alpha of 200 makes the drop shadow slightly see-through.
        /// </summary>
        public static readonly Color32 Text = new Color32(255, 255, 255, 255);
        public static readonly Color32 TextShadow = new Color32(28, 22, 20, 200);
        public static readonly Color32 Outline = new Color32(24, 18, 16, 255);
        /// <summary>
        /// Times reuses the damage face colour, so it changes whenever DamageFace does.
        /// </summary>
        public static readonly Color32 Times = DamageFace;
    }
}
