// Stand-in only (no game counterpart): the host's handle on the game stand-in, for the example and the
// tests. It plays the player's and the board's part (set up the map, load a battle, aim and fire, the
// ball's hits, throwing bombs); the game's own classes raise every event and call every patched method.
// Frames are stepped with UnityEngine.EngineHost.Step.
using System;
using Battle;
using Battle.Enemies;
using Battle.Enemies.Behaviours;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Worldmap;

public static class GameHost
{
    // The map: act, floor within the act, Cruciball level.
    public static MapController SetUpMap(int act, int floor, int cruciball)
        => MapController.instance = new MapController(act, floor, cruciball);

    // Adds an act boss fight to the map's boss node and selects it.
    public static Data.MapDataBattle SetBossFight(string name)
    {
        var map = TheMap();
        var node = map.bossNode;
        var fight = ScriptableObject.CreateInstance<Data.MapDataBattle>();
        fight.name = name;
        fight.bossType = "act " + map.Act + " boss";
        Array.Resize(ref node.potentialMapData, node.potentialMapData.Length + 1);
        node.potentialMapData[node.selectedBossIndex = node.potentialMapData.Length - 1] = fight;
        return fight;
    }

    // An enemy prefab in the selected boss fight, spawned on `turn` (0: a starter spawn), registered
    // with Addressables; byAct gives per-act health (act, health, Cruciball health).
    public static GameObject AddSpawn(int turn, float hp, float cruciballHp, bool boss = false, bool barricade = false,
        params (int act, float hp, float cruciballHp)[] byAct)
    {
        var node = TheMap().bossNode;
        if (node.selectedBossIndex < 0) throw new InvalidOperationException("no boss fight selected");
        var fight = (Data.MapDataBattle)node.potentialMapData[node.selectedBossIndex];
        int index = fight.starterSpawns.Count + fight.waveGroups.Count;
        var prefab = EngineHost.NewPrefab(fight.name + (boss ? " Boss " : barricade ? " Barricade " : " Minion ") + index);
        BattleScene.NewEnemy(prefab, hp, cruciballHp, boss, barricade);
        if (byAct.Length > 0)
        {
            var scale = prefab.AddComponent<ScaleHealthAndDamageByAct>();
            foreach (var a in byAct) scale.Set(a.act, a.hp, a.cruciballHp);
        }
        string key = fight.name + "/" + index;
        Addressables.Register(key, prefab);
        var spawn = new Map.SpawnData { enemyAssetReference = new AssetReferenceGameObject(key) };
        if (turn <= 0) fight.starterSpawns.Add(new Data.StarterSpawn { spawnData = spawn });
        else
        {
            var group = new Data.WaveGroup();
            group.waveData.Add(new Data.Wave { turnNumber = turn, spawnData = spawn });
            fight.waveGroups.Add(group);
        }
        return prefab;
    }

    // Loads a battle scene (unloading any previous one); its controller is enabled as the scene is.
    public static BattleController StartBattle(bool boss, float playerMaxHealth) => BattleScene.Load(boss, playerMaxHealth);

    public static Enemy AddEnemy(float hp, bool boss = false, bool barricade = false)
    {
        Need();
        return BattleScene.AddEnemy(hp, boss, barricade);
    }

    // The orb the next shot uses.
    public static void SetOrb(float damage, float critDamage, bool heal = false)
        => Need().attackManager.SetOrb(new Battle.Attacks.Attack(damage, critDamage), heal);

    // The player fires, when the battle is waiting for a shot.
    public static void FireShot(Vector2 aim = default)
    {
        if (Need().Shoot(aim) == null) throw new InvalidOperationException("the battle isn't waiting for a shot");
    }

    public static void HitPegs(int n, bool crit)
    {
        var ball = Ball();
        for (int i = 0; i < n; i++) ball.HitPeg(crit);
    }

    public static void Multiply(float x) => Ball().HitMultiplier(x);

    // A bonus peg while the ball is out, or a landing bonus (a relic's) before the attack.
    public static void AddBonus(int n)
    {
        var battle = Need();
        if (battle.Ball != null) battle.Ball.HitBonus(n); else battle.AddDamageBonus(n);
    }

    public static void Land() => Ball().Land();

    public static void ThrowBombs(int regular, int rigged, long damage) => Need().QueueBombs(regular, rigged, damage);

    // Every enemy is killed (the battle is won) / Peglin takes a fatal blow (GameOver).
    public static void Win()
    {
        foreach (var e in UnityEngine.Object.FindObjectsOfType<Enemy>()) e.TakeDamage(e.CurrentHealth);
        if (BattleController.BattleActive && BattleScene.Controller != null) BattleScene.Controller.EnemyDied();
    }

    public static void Lose() => Need().PlayerHealthController.TakeDamage(float.MaxValue);

    static MapController TheMap() => MapController.instance ?? throw new InvalidOperationException("no map: use SetUpMap first");

    static BattleController Need()
        => BattleScene.Controller != null && BattleController.BattleActive ? BattleScene.Controller : throw new InvalidOperationException("no battle running");

    static PachinkoBall Ball() => Need().Ball ?? throw new InvalidOperationException("no ball in play: fire a shot first");
}
