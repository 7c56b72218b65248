// The example host: loads the plug-in through the BepInEx stand-in's loader and plays a script of
// battle commands through the game stand-in (GameHost), stepping frames at 60 fps. See battle.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PeglinBalatroScore;
using UnityEngine;

/// <summary>
/// Every API hook this script registers goes under this one id, which is what lets forget drop them
/// all with a single RemoveAll call.
/// </summary>
static class Program
{
    const string Guid = "Example.OtherMod";
    /// <summary>
    /// Parts named by suppress lines so far; the suppressor registered by suppress reads this set
    /// on each call, so it answers for parts added after it was registered, and forget empties it.
    /// </summary>
    static readonly HashSet<string> Suppressed = new HashSet<string>();

    // Each command's arguments: WORDS in capitals, key= values, plain flags; actN= is act1= to act4=.
    static readonly Dictionary<string, string> Commands = new Dictionary<string, string> {
        ["version"] = "V", ["load"] = "", ["map"] = "act= floor= cruciball=", ["bossfight"] = "NAME",
        ["spawn"] = "turn= hp= cruciballhp= boss barricade actN=", ["battle"] = "boss playerhp=",
        ["enemy"] = "hp= boss barricade", ["orb"] = "damage= crit= heal", ["shot"] = "", ["peg"] = "n= crit",
        ["multiply"] = "x=", ["bonus"] = "n=", ["land"] = "", ["bombs"] = "n= rigged= damage=", ["wait"] = "S",
        ["pause"] = "", ["resume"] = "", ["mouse"] = "X Y", ["win"] = "", ["lose"] = "", ["provider"] = "N",
        ["suppress"] = "PART", ["listen"] = "", ["forget"] = "", ["show"] = "",
    };

    /// <summary>
    /// Runs the script top to bottom, one command per line; a line that fails to parse or check, or
    /// whose command throws InvalidOperationException, is reported and skipped, and the run goes
    /// on. Any other exception ends the run. Returns 1 only for a bad argument, else 0.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length != 1 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- SCRIPT   (e.g. example/battle.txt)");
            return 1;
        }
        // Console output such as the show report formats numbers with the current culture, so it
        // is pinned to invariant to print decimals with a point everywhere; the parsers pass the
        // invariant culture themselves.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        BepInEx.Paths.GameRootPath = Directory.GetCurrentDirectory();
        // Set before any script line runs, so a load sees Plugin.SupportedGameVersion unless an
        // earlier version line replaced it.
        Application.version = Plugin.SupportedGameVersion;
        var lines = File.ReadAllLines(args[0]);
        for (int i = 0; i < lines.Length; i++)
        {
            // Everything from the first # on is a comment: "peg n=3 # combo" runs as "peg n=3",
            // and a blank or comment-only line is skipped here, so Command never gets an empty
            // line.
            string line = lines[i].Split('#')[0].Trim();
            if (line.Length == 0) continue;
            Console.WriteLine("> " + line);
            try
            {
                var c = new Command(line);
                if (!Commands.TryGetValue(c.Name, out var spec)) throw new FormatException("unknown command");
                // Check runs before Run, so the Word and positional Int/Float calls in Run always
                // have the words they index: "mouse 10" fails here with "wants X Y" instead of
                // reaching Word(1).
                c.Check(spec);
                Run(c);
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException)
            {
                // i is zero-based, so the message counts lines from 1 as an editor does, blank and
                // comment lines included.
                Console.WriteLine($"  line {i + 1} skipped: {e.Message}");
            }
        }
        return 0;
    }

    /// <summary>
    /// Maps a checked command to its host call; a required key with no fallback throws
    /// FormatException from Command when absent, which Main reports as a skipped line.
    /// </summary>
    static void Run(Command c)
    {
        switch (c.Name)
        {
            case "version": Application.version = c.Word(0); break;
            case "load":
                BepInEx.Bootstrap.Chainloader.Start(typeof(Plugin).Assembly);
                // After the chainloader has started the plug-in, lists every method Harmony
                // reports as patched, with whether it carries prefixes, postfixes or both.
                foreach (var m in HarmonyLib.Harmony.GetAllPatchedMethods())
                {
                    var p = HarmonyLib.Harmony.GetPatchInfo(m);
                    Console.WriteLine($"  patched {m.DeclaringType.Name}.{m.Name}:{(p.Prefixes.Count > 0 ? " prefix" : "")}{(p.Postfixes.Count > 0 ? " postfix" : "")}");
                }
                break;
            case "map": GameHost.SetUpMap(c.Int("act"), c.Int("floor"), c.Int("cruciball", 0)); break;
            case "bossfight": GameHost.SetBossFight(c.Word(0)); break;
            case "spawn":
                // Each actN= key becomes (act, health, cruciball health): act2=30/45 gives (2, 30,
                // 45), the act digit taken from the key's fourth character; a value without
                // exactly one slash, such as act2=30, throws FormatException.
                var acts = c.Keys.Where(Command.IsActKey).Select(k =>
                {
                    var hp = c.Text(k).Split('/');
                    if (hp.Length != 2) throw new FormatException(k + "= wants HEALTH/CRUCIBALLHEALTH");
                    return (k[3] - '0', Command.ParseFloat(hp[0]), Command.ParseFloat(hp[1]));
                }).ToArray();
                // cruciballhp falls back to hp; hp has no fallback, so it is required, and
                // Float("hp") is evaluated as the fallback argument even when cruciballhp is
                // given.
                GameHost.AddSpawn(c.Int("turn", 0), c.Float("hp"), c.Float("cruciballhp", c.Float("hp")), c.Flag("boss"), c.Flag("barricade"), acts);
                break;
            case "battle": GameHost.StartBattle(c.Flag("boss"), c.Float("playerhp", 100)); break;
            case "enemy": GameHost.AddEnemy(c.Float("hp"), c.Flag("boss"), c.Flag("barricade")); break;
            // crit falls back to damage, so a line with only damage= gives equal normal and
            // critical damage.
            case "orb": GameHost.SetOrb(c.Float("damage"), c.Float("crit", c.Float("damage")), c.Flag("heal")); break;
            // The shot is always aimed straight down.
            case "shot": GameHost.FireShot(new Vector2(0, -1)); break;
            case "peg": GameHost.HitPegs(c.Int("n", 1), c.Flag("crit")); break;
            case "multiply": GameHost.Multiply(c.Float("x")); break;
            case "bonus": GameHost.AddBonus(c.Int("n")); break;
            case "land": GameHost.Land(); break;
            case "bombs":
                // n is the total and rigged is how many of them are rigged: n=5 rigged=2 throws 3
                // plain and 2 rigged bombs.
                int rigged = c.Int("rigged", 0);
                GameHost.ThrowBombs(c.Int("n") - rigged, rigged, c.Int("damage"));
                break;
            case "wait":
                // Seconds become whole 60 fps frames, rounded: wait 0.5 steps 30 frames of 1/60 s
                // each, wait 0.01 rounds 0.6 up to 1 frame, and zero or a negative time steps
                // none.
                int frames = (int)Math.Round(c.Float(0) * 60);
                for (int f = 0; f < frames; f++) EngineHost.Step(1f / 60f);
                break;
            case "pause": Time.timeScale = 0f; break;
            case "resume": Time.timeScale = 1f; break;
            case "mouse": Input.mousePosition = new Vector3(c.Float(0), c.Float(1), 0); break;
            case "win": GameHost.Win(); break;
            case "lose": GameHost.Lose(); break;
            // The provider returns the number given on this line, captured in n when the lambda is
            // made.
            case "provider": long n = c.Int(0); BalatroScoreApi.SetTargetProvider(Guid, () => n); break;
            case "suppress":
                Suppressed.Add(c.Word(0));
                // The lambda reads Suppressed at each call rather than a copy, so it reports every
                // part named so far.
                BalatroScoreApi.SetHudSuppressor(Guid, part => Suppressed.Contains(part));
                break;
            case "listen":
                BalatroScoreApi.SetScoreListener(Guid, (kind, total, target) =>
                    Console.WriteLine($"  listener: {kind} {total} (target {target})"));
                break;
            // Clears the local set as well, so a later suppress line starts from only its own
            // part.
            case "forget": Suppressed.Clear(); BalatroScoreApi.RemoveAll(Guid); break;
            case "show": ScreenReport.Show(); break;
        }
    }
}

// One script line: a name, then words, key=value pairs and flags.
class Command
{
    /// <summary>
    /// Lower-cased, as are keys; words and values keep their case, so flags must be written in
    /// lower case to match the spec.
    /// </summary>
    public readonly string Name;
    readonly List<string> _words = new List<string>();
    readonly Dictionary<string, string> _values = new Dictionary<string, string>();

    public Command(string line)
    {
        // A null separator splits on any whitespace, and runs of it give no empty parts.
        var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        Name = parts[0].ToLowerInvariant();
        foreach (var p in parts.Skip(1))
        {
            int eq = p.IndexOf('=');
            // Only a token with text before its first = is a key=value pair; "=5" or a token
            // without = is a word. A repeated key keeps its last value: x=2 x=3 gives 3. A value
            // may itself contain further = signs.
            if (eq > 0) _values[p.Substring(0, eq).ToLowerInvariant()] = p.Substring(eq + 1);
            else _words.Add(p);
        }
    }

    public IEnumerable<string> Keys => _values.Keys;
    public string Text(string key) => _values.TryGetValue(key, out var v) ? v : throw new FormatException(key + "= is missing");
    public string Word(int i) => _words[i];
    public bool Flag(string flag) => _words.Contains(flag);
    /// <summary>
    /// The fallback is used only when the key is absent; a key that is present but does not parse
    /// throws even when a fallback is given, and with no fallback a missing key throws from Text.
    /// </summary>
    public int Int(string key, int? fallback = null) => !_values.ContainsKey(key) && fallback.HasValue ? fallback.Value : ParseInt(Text(key));
    public float Float(string key, float? fallback = null) => !_values.ContainsKey(key) && fallback.HasValue ? fallback.Value : ParseFloat(Text(key));
    public int Int(int i) => ParseInt(Word(i));
    public float Float(int i) => ParseFloat(Word(i));

    public static int ParseInt(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : throw new FormatException($"\"{s}\" is not a whole number");
    public static float ParseFloat(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new FormatException($"\"{s}\" is not a number");
    /// <summary>
    /// Only act1 to act4 qualify: act0, act5 and act12 do not.
    /// </summary>
    public static bool IsActKey(string key) => key.Length == 4 && key.StartsWith("act") && key[3] >= '1' && key[3] <= '4';

    // The line must fit the command's spec: its words, then known flags and keys only.
    public void Check(string spec)
    {
        var allowed = spec.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Spec tokens that are all capitals are positional words, counted but not named: "X Y"
        // wants two, "act= floor= cruciball=" none, since lower-case letters keep keys and flags
        // from equalling their upper-case form.
        int words = allowed.Count(a => a.ToUpperInvariant() == a);
        // Words past the positional ones must be flags the spec names exactly, and keys must be
        // listed as key= or be an act key where the spec has actN=; a third number after mouse X Y
        // is reported as not understood.
        var extra = _words.Skip(words).Where(w => !allowed.Contains(w))
            .Concat(_values.Keys.Where(k => !allowed.Contains(k + "=") && !(allowed.Contains("actN=") && IsActKey(k)))).ToList();
        // Too few words is reported before unknown extras.
        if (_words.Count < words) throw new FormatException($"wants {spec}");
        if (extra.Count > 0) throw new FormatException("didn't understand " + string.Join(", ", extra));
    }
}
