using UnityEngine;

namespace PeglinBalatroScore
{
    /// <summary>A short run of colours, from burnt out to white hot.</summary>
    internal struct FlamePalette
    {
        /// <summary>
        /// Ordered from dimmest to hottest: Ember, Body, Bright, Core.
        /// </summary>
        public Color32 Ember;
        public Color32 Body;
        public Color32 Bright;
        public Color32 Core;

        public FlamePalette(Color32 ember, Color32 body, Color32 bright, Color32 core)
        {
            Ember = ember;
            Body = body;
            Bright = bright;
            Core = core;
        }
    }
}
