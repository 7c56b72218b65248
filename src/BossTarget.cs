/*
 * Works out a score target for the current act's boss fight from the enemy prefabs that fight
 * spawns. Get finds the map's boss node and its selected battle, and reads the Cruciball level
 * through a private field. It returns a cached value while act, fight name and level stay the
 * same. Otherwise ReadSpawns walks the starter spawns and every wave, and each AddSpawn loads a
 * prefab synchronously and records its health, with act scaling taking over where present. The
 * list then goes to BossHealthRules.TargetHealth, and any exception returns 0 and clears the
 * cache.
 */
using System;
using System.Collections.Generic;
using Battle.Enemies;
using Battle.Enemies.Behaviours;
using Cruciball;
using HarmonyLib;
using Map;
using PeglinBalatroScore.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Worldmap;

namespace PeglinBalatroScore
{
    /// <summary>
    /// The act's final fight, worked out from what the boss actually spawns.
    /// Zero means no boss could be read.
    /// </summary>
    internal static class BossTarget
    {
        /// <summary>
        /// Reads MapController's private _cruciballManager field through Harmony, since Get needs
        /// the current Cruciball level.
        /// </summary>
        private static readonly AccessTools.FieldRef<MapController, CruciballManager> CruciballRef =
            AccessTools.FieldRefAccess<MapController, CruciballManager>("_cruciballManager");
        /// <summary>
        /// Reads the private floorCount field for FloorInAct.
        /// </summary>
        private static readonly AccessTools.FieldRef<MapController, int> FloorRef =
            AccessTools.FieldRefAccess<MapController, int>("floorCount");

        /// <summary>Which floor of this act is being fought.</summary>
        public static int FloorInAct()
        {
            var map = MapController.instance;
            // With no map loaded the floor counts as 1.
            return map != null ? FloorRef(map) : 1;
        }
        /// <summary>
        /// Cache of the last result, keyed by act, fight name and Cruciball level; both fields are
        /// static and shared by every call.
        /// </summary>
        private static string _cachedKey;
        private static long _cachedTarget;

        public static long Get()
        {
            try
            {
                var map = MapController.instance;
                var node = map != null ? map.bossNode : null;
                // Returns 0 when there's no boss node, no candidate fights, or the selected index
                // falls outside the array, e.g. index 2 with only two fights.
                if (node == null || node.potentialMapData == null ||
                    node.selectedBossIndex < 0 ||
                    node.selectedBossIndex >= node.potentialMapData.Length)
                    return 0;
                // Only battle map data carries spawns; any other kind of node data gives 0.
                var fight = node.potentialMapData[node.selectedBossIndex] as Data.MapDataBattle;
                if (fight == null) return 0;

                var cruciball = CruciballRef(map);
                // A missing manager counts as level 0 and a negative level is clamped to 0, so
                // both share one cache entry.
                var level = cruciball != null ? Math.Max(0, cruciball.currentCruciballLevel) : 0;
                // For act 2, a fight named X and level 3 the key is "2|X|3"; a match skips
                // reloading every prefab.
                var key = $"{map.Act}|{fight.name}|{level}";
                if (key == _cachedKey) return _cachedTarget;

                var described = new List<string>();
                // described gathers one line per spawn, skipped barricades included, for the log
                // line below.
                var spawns = ReadSpawns(fight, described);
                _cachedTarget = BossHealthRules.TargetHealth(spawns, level);
                // The key is set last; if anything above throws, the catch nulls it so the next
                // call rebuilds.
                _cachedKey = key;
                ModLog.Info($"Act {map.Act} boss is {fight.name} ({fight.bossType}): score target {_cachedTarget} HP at Cruciball {level}. " +
                            "Spawns: " + (described.Count > 0 ? string.Join("; ", described) : "none found"));
                return _cachedTarget;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Couldn't read the act boss's HP, flames will use the enemies on screen instead: " + ex.Message);
                // Clearing the key makes the next call try again rather than return a stale
                // target.
                _cachedKey = null;
                return 0;
            }
        }

        /// <summary>
        /// Starter spawns count as turn 0 and wave spawns use their wave's turn number; null
        /// groups, waves and spawn data are skipped.
        /// </summary>
        private static List<BossFightSpawn> ReadSpawns(Data.MapDataBattle fight, List<string> described)
        {
            var spawns = new List<BossFightSpawn>();
            if (fight.starterSpawns != null)
                foreach (var starter in fight.starterSpawns)
                    AddSpawn(spawns, described, 0, starter?.spawnData);
            if (fight.waveGroups != null)
                foreach (var group in fight.waveGroups)
                    if (group?.waveData != null)
                        foreach (var wave in group.waveData)
                            if (wave != null)
                                AddSpawn(spawns, described, wave.turnNumber, wave.spawnData);
            return spawns;
        }

        private static void AddSpawn(List<BossFightSpawn> spawns, List<string> described,
                                     int turn, SpawnData spawnData)
        {
            if (spawnData == null) return;
            // The main enemy and each randomized alternative are all added at the same turn, so a
            // slot with three random options adds up to four spawns.
            AddSpawn(spawns, described, turn, spawnData.enemyAssetReference);
            if (spawnData.randomizedAssets != null)
                foreach (var reference in spawnData.randomizedAssets)
                    AddSpawn(spawns, described, turn, reference);
        }

        private static void AddSpawn(List<BossFightSpawn> spawns, List<string> described,
                                     int turn, AssetReferenceGameObject reference)
        {
            // Empty or invalid references are skipped without a log line.
            if (reference == null || !reference.RuntimeKeyIsValid()) return;
            var handle = Addressables.LoadAssetAsync<GameObject>(reference.RuntimeKey);
            try
            {
                // Blocks until the prefab has loaded, which keeps Get synchronous.
                var prefab = handle.WaitForCompletion();
                Enemy enemy = null;
                // The first non-barricade Enemy anywhere in the prefab, inactive children
                // included, is the one measured.
                if (prefab != null)
                    foreach (var candidate in prefab.GetComponentsInChildren<Enemy>(true))
                        if (!(candidate is BarricadeEnemy))
                        {
                            enemy = candidate;
                            break;
                        }
                // A prefab holding only barricades is logged as skipped; one with no Enemy at all
                // adds nothing and logs nothing.
                if (prefab != null && enemy == null &&
                    prefab.GetComponentInChildren<BarricadeEnemy>(true) != null)
                {
                    described.Add($"{prefab.name} turn {turn} barricade, skipped");
                    return;
                }

                if (enemy != null)
                {
                    // enemyTypes is a flag set, and the Boss bit marks the spawn as a boss.
                    var isBoss = (enemy.enemyTypes & Enemy.EnemyType.Boss) != 0;
                    var health = enemy.StartingHealth;
                    var cruciballHealth = enemy.StartingHealthFirstCruciball;
                    var byAct = enemy.GetComponent<ScaleHealthAndDamageByAct>();
                    // Act scaling replaces both base values with the ones for the current act.
                    if (byAct != null) ActHealth(byAct, MapController.instance.Act, ref health, ref cruciballHealth);
                    spawns.Add(new BossFightSpawn(turn, isBoss, health, cruciballHealth));
                    described.Add($"{prefab.name} turn {turn}{(isBoss ? " boss" : "")} {health}/{cruciballHealth} HP{(byAct != null ? " (scaled by act)" : "")}");
                }
            }
            finally
            {
                // Released in finally, so the handle is freed on the barricade early return and on
                // exceptions; the health values were already copied into locals.
                Addressables.Release(handle);
            }
        }

        private static void ActHealth(ScaleHealthAndDamageByAct byAct, int act,
                                      ref float health, ref float cruciballHealth)
        {
            // Acts other than 1 to 4 keep the enemy's own starting values.
            switch (act)
            {
                case 1: health = byAct.act1Health; cruciballHealth = byAct.act1CruciballHealth; break;
                case 2: health = byAct.act2Health; cruciballHealth = byAct.act2CruciballHealth; break;
                case 3: health = byAct.act3Health; cruciballHealth = byAct.act3CruciballHealth; break;
                case 4: health = byAct.act4Health; cruciballHealth = byAct.act4CruciballHealth; break;
            }
        }
    }
}
