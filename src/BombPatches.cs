using Battle.Attacks;
using HarmonyLib;

namespace PeglinBalatroScore
{
    // Wraps BattleController.DamageEnemyWithBomb, which is private.
    [HarmonyPatch(typeof(Battle.BattleController), "DamageEnemyWithBomb")]
    internal static class BombDamagePatch
    {
        /// <summary>
        /// Runs before the game's method. A hit with no enemy is not counted.
        /// </summary>
        private static void Prefix(BombLob bomb, Battle.Enemies.Enemy enemy, long damage)
        {
            if (enemy == null) return;
            // Caught and logged, so a fault here does not throw out of the battle's damage call.
            try { BombChestHud.BombDamage(bomb, damage); }
            catch (System.Exception e) { Plugin.Log.LogWarning($"Bomb chest couldn't count a bomb's damage: {e.Message}"); }
        }
    }

    // BattleController.OnBombDeath: a bomb has gone off, which can be the end of the throw once
    // no bombs are left to land.
    [HarmonyPatch(typeof(Battle.BattleController), "OnBombDeath")]
    internal static class BombDetonatedPatch
    {
        /// <summary>
        /// A postfix, so the bomb counts are read after OnBombDeath has run.
        /// </summary>
        private static void Postfix(Battle.BattleController __instance)
        {
            try { BombChestHud.BombDetonated(__instance); }
            catch (System.Exception e) { Plugin.Log.LogWarning($"Bomb chest couldn't sync its explosion: {e.Message}"); }
        }
    }
}
