// Stand-in for the game's map: Worldmap.MapController (act, floor, the boss node), its BossNode,
// Cruciball.CruciballManager, the fight data Data.MapData/MapDataBattle with starter spawns and
// waves, and Map.SpawnData (enemy prefabs behind Addressables).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Cruciball
{
    public class CruciballManager
    {
        public int currentCruciballLevel;
    }
}

namespace Map
{
    public class SpawnData
    {
        public AssetReferenceGameObject enemyAssetReference;
        public AssetReferenceGameObject[] randomizedAssets = new AssetReferenceGameObject[0];
    }
}

namespace Data
{
    public class MapData : ScriptableObject { }

    public class StarterSpawn { public Map.SpawnData spawnData; }
    public class Wave { public int turnNumber; public Map.SpawnData spawnData; }
    public class WaveGroup { public List<Wave> waveData = new List<Wave>(); }

    public class MapDataBattle : MapData
    {
        public string bossType;
        public List<StarterSpawn> starterSpawns = new List<StarterSpawn>();
        public List<WaveGroup> waveGroups = new List<WaveGroup>();
    }
}

namespace Worldmap
{
    public class BossNode
    {
        public Data.MapData[] potentialMapData = new Data.MapData[0];
        public int selectedBossIndex = -1;
    }

    public class MapController
    {
        public static MapController instance;

        public int Act;
        public BossNode bossNode = new BossNode();
        private Cruciball.CruciballManager _cruciballManager;
        private int floorCount;

        public MapController(int act, int floor, int cruciballLevel)
        {
            Act = act;
            floorCount = floor;
            _cruciballManager = new Cruciball.CruciballManager { currentCruciballLevel = cruciballLevel };
        }
    }
}
