// Stand-in for the game's battle scene as loaded from its asset: the main camera, the enemy UI canvas
// (scroll, upcoming-enemy view, boss bar), the tooltip canvas, Peglin, the enemies, the bomb prefabs
// and the BattleController, enabled once everything is in place; Unload destroys it all.
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class BattleScene
{
    static readonly List<GameObject> Roots = new List<GameObject>();
    static TMP_FontAsset _font;
    static GameObject _bomb, _riggedBomb;
    static Sprite _peglin, _enemy;
    static int _enemies;

    public static BattleController Controller { get; private set; }
    public static EnemyInfoManager Scroll { get; private set; }
    // Where the game put the scroll (its anchored position at load), to measure how far it was moved.
    public static Vector2 ScrollHome { get; private set; }

    // The game's assets, made once: the bomb prefabs, the sprites, its own font (the scroll's), and
    // the project's tags.
    static void LoadAssets()
    {
        if (_bomb != null) return;
        _bomb = BombPrefab("TossableBomb", new Color32(40, 40, 48, 255), false);
        _riggedBomb = BombPrefab("TossableRiggedBomb", new Color32(200, 40, 30, 255), true);
        _peglin = Disc(16, 8, new Color32(90, 170, 70, 255));
        _enemy = Disc(16, 8, new Color32(150, 90, 60, 255));
        _font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        _font.name = "GameFont SDF";
        _font.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "GameFont SDF Material" };
        EngineHost.DefineTag("BossHealthBar");
    }

    public static BattleController Load(bool boss, float playerMaxHealth)
    {
        Unload();
        LoadAssets();

        var camGo = Root(new GameObject("Main Camera"));
        camGo.tag = "MainCamera";
        camGo.transform.position = new Vector3(0, 0, -10);
        var camera = camGo.AddComponent<Camera>();
        camera.orthographicSize = 5;

        // The enemy UI in the right-hand panel: the scroll at the top, the boss bar under it.
        var ui = CameraCanvas("EnemyUICanvas", camera, 10, 5);
        var scrollRect = Panel("EnemyScroll", ui, 0.8175f, 0.70f, 0.99f, 0.98f);
        ScrollHome = scrollRect.anchoredPosition;
        Scroll = scrollRect.gameObject.AddComponent<EnemyInfoManager>();
        Scroll._scrollAnim = Panel("ScrollAnim", scrollRect, 0, 0, 1, 1).gameObject.AddComponent<Animator>();
        Scroll._mask = Panel("Mask", scrollRect, 0.05f, 0.05f, 0.95f, 0.95f).gameObject.AddComponent<Image>();
        var title = Panel("Title", scrollRect, 0.1f, 0.8f, 0.9f, 0.95f).gameObject.AddComponent<TextMeshProUGUI>();
        title.font = _font;
        title.text = "Enemies";
        Panel("UpcomingEnemies", ui, 0.62f, 0.90f, 0.80f, 0.98f).gameObject.AddComponent<PeglinUtils.Locators.UpcomingEnemyViewLocator>();
        if (boss)
        {
            var bar = Panel("BossHealthBar", ui, 0.8175f, 0.60f, 0.99f, 0.65f);
            bar.gameObject.tag = "BossHealthBar";
            bar.gameObject.AddComponent<CanvasGroup>().alpha = 1f;
            Panel("Fill", bar, 0, 0, 1, 1).gameObject.AddComponent<Image>().color = new Color(0.8f, 0.1f, 0.1f);
        }

        var tips = CameraCanvas("TooltipCanvas", camera, 5, 30);
        tips.gameObject.AddComponent<TooltipManager>();
        var relic = Panel("RelicTooltip", tips, 0.4f, 0.4f, 0.6f, 0.6f);
        relic.gameObject.AddComponent<Image>();
        relic.gameObject.AddComponent<RelicTooltip>();
        relic.gameObject.SetActive(false);

        var peglin = Root(new GameObject("Peglin"));
        peglin.transform.position = new Vector3(-4f, 2.5f, 0);
        peglin.AddComponent<SpriteRenderer>().sprite = _peglin;

        // Loaded inactive and enabled last, as a scene is: OnEnable sees it all wired up.
        var go = Root(new GameObject("BattleController"));
        go.SetActive(false);
        Controller = go.AddComponent<BattleController>();
        Controller.bossBattle = boss;
        Controller.Wire(peglin.transform, _bomb, _riggedBomb);
        Controller.PlayerHealthController = new PlayerHealthController { MaxHealth = playerMaxHealth, CurrentHealth = playerMaxHealth, Battle = Controller };
        Controller.attackManager = go.AddComponent<AttackManager>();
        Controller.attackManager.battle = Controller;
        Controller.attackManager.SetOrb(new Attack(2, 4), false);
        _enemies = 0;
        go.SetActive(true);
        return Controller;
    }

    public static Enemy AddEnemy(float hp, bool boss, bool barricade)
    {
        var go = Root(new GameObject(barricade ? "Barricade" : boss ? "Boss" : "Enemy " + (_enemies + 1)));
        go.transform.position = new Vector3(barricade ? -2f : 2f * _enemies++, 2.5f, 0);
        go.AddComponent<SpriteRenderer>().sprite = _enemy;
        var enemy = NewEnemy(go, hp, hp, boss, barricade);
        enemy.Spawn(hp);
        return enemy;
    }

    // An enemy as the game's prefabs carry it: its kind, types and starting health.
    internal static Enemy NewEnemy(GameObject go, float hp, float cruciballHp, bool boss, bool barricade)
    {
        var enemy = barricade ? go.AddComponent<BarricadeEnemy>() : go.AddComponent<Enemy>();
        enemy.enemyTypes = boss ? Enemy.EnemyType.Boss : Enemy.EnemyType.Melee;
        enemy.StartingHealth = hp;
        enemy.StartingHealthFirstCruciball = cruciballHp;
        return enemy;
    }

    public static void Unload()
    {
        foreach (var go in Roots) if (go != null) Object.Destroy(go);
        foreach (var b in Object.FindObjectsOfType<BombLob>()) Object.Destroy(b.gameObject);
        foreach (var b in Object.FindObjectsOfType<PachinkoBall>()) Object.Destroy(b.gameObject);
        Roots.Clear();
        Controller = null;
        Scroll = null;
    }

    static GameObject Root(GameObject go) { Roots.Add(go); return go; }

    static RectTransform CameraCanvas(string name, Camera camera, float distance, int order)
    {
        var go = Root(new GameObject(name, typeof(Canvas)));
        var canvas = go.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = camera;
        canvas.planeDistance = distance;
        canvas.sortingOrder = order;
        return (RectTransform)go.transform;
    }

    static RectTransform Panel(string name, Transform parent, float x0, float y0, float x1, float y1)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = new Vector2(x0, y0);
        rect.anchorMax = new Vector2(x1, y1);
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        return rect;
    }

    static Sprite Disc(int size, float pixelsPerUnit, Color32 colour)
    {
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        float r = size / 2f;
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                tex.SetPixel(x, y, (x + 0.5f - r) * (x + 0.5f - r) + (y + 0.5f - r) * (y + 0.5f - r) <= r * r ? (Color)colour : Color.clear);
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), pixelsPerUnit);
    }

    static GameObject BombPrefab(string name, Color32 colour, bool rigged)
    {
        var prefab = EngineHost.NewPrefab(name, typeof(SpriteRenderer), typeof(BombLob), typeof(Rigidbody2D),
            typeof(Collider2D), typeof(AudioSource), typeof(Animator));
        prefab.GetComponent<SpriteRenderer>().sprite = Disc(12, 24, colour);
        prefab.GetComponent<AudioSource>().clip = AudioClip.Create(name + "Boom", 22050, 1, 44100, false);
        prefab.GetComponent<Animator>().AddState("explode");
        prefab.GetComponent<BombLob>().rigged = rigged;
        return prefab;
    }
}
