/*
 * Registers the mod with BepInEx and sets it up once in Awake. Awake binds every user setting to a
 * static ConfigEntry that other classes read through Plugin, compares the running game version
 * with the one the mod targets, applies all Harmony patches and then makes sure the score HUD
 * exists. Settings are bound before patching and before the HUD is created, so the static entries
 * are already assigned when patched code or the HUD first reads them. A version mismatch only logs
 * a warning, and loading carries on.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace PeglinBalatroScore
{
    /// <summary>
    /// BepInEx identifies the plugin by Guid, and the same string names the Harmony instance in
    /// Awake.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "PeglinBalatroScore";
        public const string Name = "PeglinBalatroScore";
        public const string Version = "1.1.0";

        // The game version this was built against, checked at startup against Application.version.
        public const string SupportedGameVersion = "2.0.12";

        /// <summary>
        /// Assigned from the plugin's own logger in Awake, so it is null until this plugin has
        /// woken.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Each entry is assigned exactly once in Awake and stays null before that, so no other
        /// code should read these fields earlier.
        /// </summary>
        internal static ConfigEntry<bool> ShowScore;
        internal static ConfigEntry<float> ResultSeconds;
        internal static ConfigEntry<bool> ShowFlames;
        internal static ConfigEntry<bool> ShakeNumbers;
        internal static ConfigEntry<bool> ShowOverkill;
        internal static ConfigEntry<float> Scale;
        internal static ConfigEntry<float> OffsetX;
        internal static ConfigEntry<float> OffsetY;
        internal static ConfigEntry<bool> EnableLogging;
        internal static ConfigEntry<bool> ShowBombChest;
        internal static ConfigEntry<float> ChestScale;

        internal static bool DevModeActive => false;

        private void Awake()
        {
            Log = Logger;

            ShowScore = Config.Bind("General", "ShowScore", true,
                "Show the pegs x damage score above the enemy scroll during battles.");
            // The AcceptableValueRange keeps the setting between 0.5 and 10 seconds, with a
            // default of 3.
            ResultSeconds = Config.Bind("General", "ResultSeconds", 3f, new ConfigDescription(
                "How long the final total stays on screen after a shot, in real seconds (game speed doesn't shorten it).",
                new AcceptableValueRange<float>(0.5f, 10f)));
            ShowFlames = Config.Bind("Effects", "ShowFlames", true,
                "Flames grow behind the score as it closes in on the act boss's max HP, and burst when it passes it.");
            ShakeNumbers = Config.Bind("Effects", "ShakeNumbers", true,
                "The numbers shake harder the closer the score gets to the act boss's max HP.");
            ShowOverkill = Config.Bind("Effects", "ShowOverkill", true,
                "Stamp a flaming OVERKILL above the result when a shot's damage beats the act boss's max HP (a green OVERHEAL when healing past your max HP).");
            // Limited to 0.5 to 2 times the scroll width; the two offsets below have no range, so
            // any pixel shift is accepted.
            Scale = Config.Bind("Position", "Scale", 1f, new ConfigDescription(
                "Size of the score, relative to the width of the enemy scroll.", new AcceptableValueRange<float>(0.5f, 2f)));
            OffsetX = Config.Bind("Position", "OffsetX", 0f,
                "Move the score left (negative) or right (positive), in pixels at 1920x1080.");
            OffsetY = Config.Bind("Position", "OffsetY", 0f,
                "Move the score down (negative) or up (positive), in pixels at 1920x1080.");
            EnableLogging = Config.Bind("General", "EnableLogging", true,
                "Write informational messages (the boss HP target for each act) to the BepInEx log.");
            ShowBombChest = Config.Bind("Bomb Chest", "ShowBombChest", true,
                "A see-through chest behind Peglin catches a bomb as each one is lit, blows apart with Peglin's last bomb, and shows the bombs' total damage.");
            ChestScale = Config.Bind("Bomb Chest", "ChestScale", 1f, new ConfigDescription(
                "Size of the chest, relative to Peglin.", new AcceptableValueRange<float>(0.5f, 2f)));

            // Must run after Log is assigned, because it writes its warning through Log.
            CheckGameVersion();

            // PatchAll applies every Harmony patch class in this assembly, under the Guid as the
            // Harmony id.
            new HarmonyLib.Harmony(Guid).PatchAll();

            ScoreHud.Ensure();
            Log.LogInfo($"{Name} {Version} loaded.");
        }

        private void CheckGameVersion()
        {
            string game = Application.version;
            // This is an exact string comparison, so any other version, older or newer, gets the
            // warning.
            if (game == SupportedGameVersion) return;

            Log.LogWarning($"{Name} {Version} was built for Peglin v{SupportedGameVersion}, " +
                $"but this is Peglin v{game}. The score may not work correctly until the mod is updated for this game version.");
        }
    }
}
