/*
 * Harmony postfix patches connect the game's battle code to the score display. When a battle
 * controller is enabled, the HUD is made sure to exist. After each attack fires, the attack's
 * current data is read by reflection and its peg tally, multiplier, bonus and critical count are
 * passed to the HUD.
 */
using System;
using Battle;
using Battle.Attacks;
using HarmonyLib;

namespace PeglinBalatroScore
{
    [HarmonyPatch(typeof(BattleController), "OnEnable")]
    internal static class BattleEnablePatch
    {
        private static void Postfix()
        {
            ScoreHud.Ensure();
        }
    }

    [HarmonyPatch(typeof(AttackManager), "Attack")]
    internal static class AttackFiredPatch
    {
        private static void Postfix(AttackManager __instance)
        {
            try
            {
                // The attack data is a private field read by reflection; when it is unset there is
                // nothing to report, so the postfix returns early.
                var data = Traverse.Create(__instance).Field("_currentAttackData");
                if (data.GetValue() == null) return;
                ScoreHud.AttackFired(__instance,
                                     data.Field("PegMultipliersTally").GetValue<int>(),
                                     data.Field("DmgMult").GetValue<float>(),
                                     data.Field("DmgBonus").GetValue<long>(),
                                     data.Field("CriticalHitCount").GetValue<int>());
            }
            catch (Exception ex)
            {
                // Any failure to read or cast a field is logged as a warning here instead of
                // escaping from the game's Attack call.
                Plugin.Log.LogWarning("Couldn't read the attack's final damage: " + ex.Message);
            }
        }
    }
}
