// `show`: what is on screen now, read from the objects themselves: the mod's texts, lit flame pixels,
// the bomb chest, the tooltip, the score's and chest's screen rectangles, the game's scroll, the target.
using System;
using System.Collections.Generic;
using System.Linq;
using Battle.Enemies;
using PeglinBalatroScore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class ScreenReport
{
    /// <summary>
    /// Prints one snapshot in a fixed order: the battle, then the mod's visible texts, lit flame
    /// pixels, chest, tooltip, score rectangle, scroll offset and API target; without the mod's HUD
    /// root it stops after the battle line.
    /// </summary>
    public static void Show()
    {
        Console.WriteLine($"  -- screen at {Time.unscaledTime:0.00} s --");
        var battle = BattleScene.Controller;
        // The battle line is printed only when there is a controller and BattleController reports
        // an active battle; it names each enemy with its current and max health.
        if (battle != null && Battle.BattleController.BattleActive)
            Console.WriteLine($"  game: {Battle.BattleController.CurrentBattleState}{(Battle.BattleController.IsBossBattle ? ", boss battle" : "")}, Peglin "
                + $"{battle.PlayerHealthController.CurrentHealth:0}/{battle.PlayerHealthController.MaxHealth:0}, enemies "
                + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Enemy>().Select(e => $"{e.name} {e.CurrentHealth:0}/{e.maxHealth:0}")));
        else Console.WriteLine($"  game: no battle ({Battle.BattleController.CurrentBattleState})");

        // FindObjectsOfTypeAll also finds inactive objects, so an inactive HUD root is still
        // found; it must be a top-level object named PeglinBalatroScore.
        var root = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == "PeglinBalatroScore" && g.transform.parent == null);
        if (root == null) { Console.WriteLine("  (the mod's HUD is not there)"); return; }
        var canvas = root.GetComponentInChildren<Canvas>(true);
        // An overlay canvas has no camera, and RectTransformUtility.WorldToScreenPoint with a null
        // camera takes world points as screen points, which is how overlay UI is placed.
        var camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

        string lastLine = null;
        int repeats = 0;
        foreach (var text in root.GetComponentsInChildren<TextMeshProUGUI>(false))
        {
            float alpha = Alpha(text);
            // Inactive objects are already left out by the false argument; this also drops
            // disabled texts, ones whose combined alpha is at most 0.005, and the tooltip's text,
            // which the tooltip line reports.
            if (!text.isActiveAndEnabled || alpha <= 0.005f || text.transform.parent.name == "ScoreTooltip") continue;
            string line = $"  text {Path(text.transform, canvas.transform)} \"{text.text}\" alpha {alpha:0.00}";
            // Adjacent identical lines are collapsed into one with a count: three equal lines in a
            // row print once with x3; equal lines apart from each other print separately.
            if (line == lastLine) { repeats++; continue; }
            Flush(lastLine, repeats);
            lastLine = line;
            repeats = 1;
        }
        // Prints the run still held after the loop.
        Flush(lastLine, repeats);

        var flames = new List<string>();
        int lit = 0;
        foreach (var image in root.GetComponentsInChildren<RawImage>(false))
        {
            var tex = image.texture as Texture2D;
            if (!image.isActiveAndEnabled || tex == null || tex.name != "PeglinBalatroScoreFlame" || Alpha(image) <= 0.005f) continue;
            // Counts the texture's pixels with any alpha, which measures what the flame texture
            // holds, not how transparent the image is drawn; images with none add nothing to the
            // list.
            int n = tex.GetPixels32().Count(p => p.a > 0);
            if (n == 0) continue;
            lit += n;
            flames.Add($"{image.name} {n}");
        }
        Console.WriteLine($"  flames: {lit} pixels lit" + (flames.Count > 0 ? $" ({string.Join(", ", flames)})" : ""));

        var chest = Find(root.transform, "BombChest");
        // The chest must be active and visible past the same 0.005 alpha threshold as the texts.
        if (chest != null && chest.gameObject.activeInHierarchy && Alpha(chest) > 0.005f)
            Console.WriteLine($"  chest: alpha {Alpha(chest):0.00}, {Count(chest, "Bombs")} bombs, {Count(chest, "Debris")} debris pieces, at {Rectangle(chest, camera)}");
        else Console.WriteLine("  chest: hidden");

        var tip = Find(root.transform, "ScoreTooltip");
        if (tip != null && tip.gameObject.activeInHierarchy)
            Console.WriteLine($"  tooltip: \"{tip.GetComponentInChildren<TextMeshProUGUI>(false).text.Replace("\n", "\\n")}\"");

        var score = Find(root.transform, "Score");
        if (score != null && score.gameObject.activeInHierarchy)
            Console.WriteLine($"  score at {Rectangle(score, camera)}");

        var scroll = BattleScene.Scroll;
        if (scroll != null)
        {
            var rect = (RectTransform)scroll.transform;
            var scrollCamera = scroll.GetComponentInParent<Canvas>().rootCanvas.worldCamera;
            // home is where the scroll would be in world space if its anchored position were
            // ScrollHome: the local position shifted by the difference from the current anchored
            // position. moved is home's screen y minus the current one, so home at y 500 and the
            // scroll at 460 prints 40.0, and a scroll moved up prints a negative number.
            var home = rect.parent.TransformPoint(rect.localPosition + (Vector3)(BattleScene.ScrollHome - rect.anchoredPosition));
            float moved = RectTransformUtility.WorldToScreenPoint(scrollCamera, home).y
                - RectTransformUtility.WorldToScreenPoint(scrollCamera, rect.position).y;
            Console.WriteLine($"  scroll moved down {moved:0.0} px");
        }
        Console.WriteLine($"  target: {BalatroScoreApi.CurrentTarget}");
    }

    static void Flush(string line, int repeats)
    {
        if (line != null) Console.WriteLine(repeats > 1 ? $"{line} x{repeats}" : line);
    }

    // A graphic's alpha with the CanvasGroups above it.
    static float Alpha(Component c)
    {
        // A Graphic starts from its colour's alpha, anything else from 1; each CanvasGroup on it
        // and on every ancestor multiplies in, so alpha 0.8 under a group at 0.5 gives 0.4.
        float a = c is Graphic g ? g.color.a : 1f;
        for (var t = c.transform; t != null; t = t.parent)
            foreach (var group in t.GetComponents<CanvasGroup>()) a *= group.alpha;
        return a;
    }

    static string Path(Transform t, Transform top)
    {
        var names = new List<string>();
        // Names from just below top down to t; if top is not an ancestor, the path runs from the
        // scene root.
        for (; t != null && t != top; t = t.parent) names.Insert(0, t.name);
        return string.Join("/", names);
    }

    static RectTransform Find(Transform t, string name)
    {
        // Depth-first, parent before children, returning the first match; a plain Transform with
        // the name is not returned but its children are still searched.
        if (t.name == name && t is RectTransform r) return r;
        for (int i = 0; i < t.childCount; i++)
        {
            var found = Find(t.GetChild(i), name);
            if (found != null) return found;
        }
        return null;
    }

    // The pieces on one of the chest's layers: its active children with something drawn.
    static int Count(RectTransform chest, string layer)
    {
        var t = Find(chest, layer);
        int n = 0;
        // A missing layer counts 0.
        for (int i = 0; t != null && i < t.childCount; i++)
            if (t.GetChild(i).GetComponentsInChildren<Graphic>(false).Any(g => g.isActiveAndEnabled)) n++;
        return n;
    }

    static string Rectangle(RectTransform rect, Camera camera)
    {
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        // Corners 0 and 2 are bottom-left and top-right; min and max order them in case the
        // mapping flips an axis.
        Vector2 a = RectTransformUtility.WorldToScreenPoint(camera, corners[0]), c = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
        return $"x {Mathf.Min(a.x, c.x):0}..{Mathf.Max(a.x, c.x):0}, y {Mathf.Min(a.y, c.y):0}..{Mathf.Max(a.y, c.y):0}";
    }
}
