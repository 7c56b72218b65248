/*
 * End-to-end tests that run the example host as a separate process and read what it prints.
 * Game.Play writes a script into a fresh folder, starts Example.dll with dotnet in that folder,
 * and fails the test on any stderr output or a non-zero exit code. The tests then cut the output
 * into show screens and search them for HUD text, log lines or config entries. Passing the same
 * folder to a second Play keeps the written config between runs. HudRebuildTests instead starts
 * the plugin inside the test process through the Chainloader and EngineHost.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PeglinBalatroScore.Tests
{
    /// <summary>Starts the game: the example host in a game folder of its own, playing a script.</summary>
    static class Game
    {
        /// <summary>
        /// The GUID's N form has no dashes. Each test gets its own folder, so its config never
        /// clashes with another test's; the folder is not deleted afterwards.
        /// </summary>
        public static string NewFolder() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pbs-" + Guid.NewGuid().ToString("N"))).FullName;

        public static string Config(string folder) =>
            Path.Combine(folder, "BepInEx", "config", "PeglinBalatroScore.cfg");

        public static string Play(string script, string folder = null)
        {
            folder = folder ?? NewFolder();
            // The host is started with script.txt as its only argument, and it finds the file
            // because the working directory is this folder.
            File.WriteAllText(Path.Combine(folder, "script.txt"), script);
            var start = new ProcessStartInfo("dotnet") {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            start.ArgumentList.Add("script.txt");
            using (var host = Process.Start(start))
            {
                // Stderr is read asynchronously while stdout is read to the end, so neither pipe
                // can fill up and stall the host. WaitForExit comes after both reads.
                var errors = host.StandardError.ReadToEndAsync();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Equal("", errors.Result);
                Assert.Equal(0, host.ExitCode);
                return output;
            }
        }

        /// <summary>The output of the script's n-th show (from 1).</summary>
        public static string Screen(string output, int n) =>
            output.Split(new[] { "> show" }, StringSplitOptions.None)[n].Split(new[] { "\n> " }, StringSplitOptions.None)[0];

        /// <summary>
        /// The shared battle setup. Later assertions rely on the enemy's 500 health and the
        /// player's 40 health.
        /// </summary>
        public const string Battle = "load\nmap act=1 floor=2\nbattle playerhp=40\nenemy hp=500\n";
    }

    public class PluginStartTests
    {
        [Fact]
        public void TheFirstStartWritesEverySettingWithItsDefault()
        {
            string folder = Game.NewFolder();
            string output = Game.Play("load\n", folder);
            Assert.Contains("[Info   :PeglinBalatroScore] PeglinBalatroScore 1.1.0 loaded.", output);
            Assert.DoesNotContain("[Warning", output);
            string config = File.ReadAllText(Game.Config(folder));
            // The sections must appear in exactly this order.
            var sections = Regex.Matches(config, @"^\[(.+)\]", RegexOptions.Multiline).Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "General", "Effects", "Position", "Bomb Chest" }, sections);
            // Every "key = value" line is collected in order, and the test expects exactly eleven
            // settings, each with its default value.
            var settings = Regex.Matches(config, @"^(\w+) = (.+)$", RegexOptions.Multiline)
                .Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value.Trim());
            Assert.Equal(new[] {
                "ShowScore=true", "ResultSeconds=3", "EnableLogging=true", "ShowFlames=true", "ShakeNumbers=true",
                "ShowOverkill=true", "Scale=1", "OffsetX=0", "OffsetY=0", "ShowBombChest=true", "ChestScale=1",
            }, settings);
        }

        [Fact]
        public void AnotherGameVersionWarnsButStillPatchesAndShowsTheScore()
        {
            // The game reports a different version from the one the plugin was built for. The test
            // expects a warning, still exactly four patches, and the score on screen.
            string output = Game.Play("version 2.1.0\n" + Game.Battle + "wait 0.5\nshow\n");
            Assert.Contains("[Warning:PeglinBalatroScore] PeglinBalatroScore 1.1.0 was built for", output);
            Assert.Contains("this is Peglin v2.1.0", output);
            Assert.Equal(4, Regex.Matches(output, "  patched ").Count);
            Assert.Contains("Score/Times \"x\"", Game.Screen(output, 1));
        }

        [Fact]
        public void AnEditedSettingIsObeyedOnTheNextStartAndARangeIsClamped()
        {
            string folder = Game.NewFolder();
            Game.Play("load\n", folder);
            // The first run writes the config. The edits then turn the score off and set a result
            // time above its range.
            string config = File.ReadAllText(Game.Config(folder))
                .Replace("ShowScore = true", "ShowScore = false")
                .Replace("ResultSeconds = 3", "ResultSeconds = 50");
            File.WriteAllText(Game.Config(folder), config);

            // The same folder is reused, so this run reads the edited config. Afterwards the file
            // has ResultSeconds clamped to 10.
            string output = Game.Play(Game.Battle + "wait 0.5\nshot\npeg n=3\nwait 0.5\nshow\n", folder);
            Assert.DoesNotContain("Score/", Game.Screen(output, 1));
            config = File.ReadAllText(Game.Config(folder));
            Assert.Contains("ShowScore = false", config);
            Assert.Contains("ResultSeconds = 10", config);
        }
    }

    public class BattleTests
    {
        [Fact]
        public void AShotCountsPegsTimesDamageThenShowsTheGamesOwnTotal()
        {
            // The orb does 4 damage, or 10 on a crit. Five pegs show Pegs 5 and Damage 4. The crit
            // peg raises the damage to 10, and landing shows 6 pegs × 10 = 60. A landing bonus of
            // 5 makes the game's total 65, so the enemy drops from 500 to 435. After the default 3
            // s hold the result is gone and the peg count is back at 0.
            string output = Game.Play(Game.Battle + "orb damage=4 crit=10\nwait 0.5\nshot\npeg n=5\nwait 0.2\nshow\n"
                + "peg crit\nwait 0.2\nshow\nland\nwait 0.1\nshow\nbonus n=5\nwait 0.6\nshow\nwait 3\nshow\n");
            string counting = Game.Screen(output, 1);
            Assert.Contains("Pegs/Body/Face/Number/Text \"5\"", counting);
            Assert.Contains("Damage/Body/Face/Number/Text \"4\"", counting);
            Assert.Contains("flames: 0 pixels lit", counting);
            Assert.Contains("Damage/Body/Face/Number/Text \"10\"", Game.Screen(output, 2));
            Assert.Contains("Result/Body/Face/Number/Text \"60\"", Game.Screen(output, 3));
            // A landing bonus counts in Peglin's attack: the result follows the game's own number.
            string attacked = Game.Screen(output, 4);
            Assert.Contains("Result/Body/Face/Number/Text \"65\"", attacked);
            Assert.Contains("Enemy 1 435/500", attacked);
            string ready = Game.Screen(output, 5);
            Assert.DoesNotContain("Result/", ready);
            Assert.Contains("Pegs/Body/Face/Number/Text \"0\"", ready);
        }

        [Fact]
        public void PassingTheTargetLightsTheFlamesAndStampsOverkillOrOverheal()
        {
            // Floor 1 is below the cruciball threshold, so the boss target is the spawn's 100. Six
            // pegs at 20 make 120, which beats 100 and stamps OVERKILL. The healing shot targets
            // the player's 30 health, and 7 × 5 = 35 passes it.
            string output = Game.Play("load\nmap act=1 floor=1\nbossfight Titan\nspawn turn=0 hp=100 cruciballhp=150 boss\n"
                + "battle playerhp=30\nenemy hp=500\norb damage=20 crit=20\nwait 0.5\nshot\npeg n=6\nland\nwait 0.3\nshow\n"
                + "wait 4\norb damage=5 crit=5 heal\nshot\npeg n=7\nland\nwait 0.3\nshow\n");
            string overkill = Game.Screen(output, 1);
            Assert.Contains("target: 100", overkill);
            Assert.Contains("Overkill/Text \"OVERKILL!\"", overkill);
            Assert.DoesNotContain("flames: 0 pixels", overkill);
            string overheal = Game.Screen(output, 2);
            Assert.Contains("target: 30", overheal);
            Assert.Contains("Overkill/Text \"OVERHEAL!\"", overheal);
        }

        [Fact]
        public void BombsFillTheChestWhichBurstsWithTheLastAndShowsTheirTotal()
        {
            // Three bombs at 40 each make 120, which takes the enemy from 500 to 380. The first
            // screen shows all three bombs in the chest; the second, after the burst, shows the
            // chest empty with debris flying.
            string output = Game.Play(Game.Battle + "wait 0.5\nbombs n=3 rigged=1 damage=40\nwait 0.4\nshow\nwait 1.3\nshow\n");
            Assert.Matches(@"chest: alpha [\d.]+, 3 bombs, 0 debris pieces", Game.Screen(output, 1));
            string burst = Game.Screen(output, 2);
            Assert.Matches(@"chest: alpha [\d.]+, 0 bombs, [1-9]\d* debris pieces", burst);
            Assert.Contains("DamagePop/Text \"120\"", burst);
            Assert.Contains("Enemy 1 380/500", burst);
        }

        [Fact]
        public void TheTooltipOpensOverTheScoreAndTheBossBarPushesTheScrollDown()
        {
            // In a boss battle, moving the mouse to 1735, 688 opens the score tooltip, and the
            // boss bar pushes the scroll down by more than 0. Moving the mouse to 0, 0 closes the
            // tooltip.
            string output = Game.Play("load\nmap act=1 floor=1\nbattle boss playerhp=40\nenemy hp=300 boss\nwait 1.5\n"
                + "mouse 1735 688\nwait 0.1\nshow\nmouse 0 0\nwait 0.1\nshow\n");
            string hovered = Game.Screen(output, 1);
            Assert.Contains("tooltip: \"<b>Shot score</b>", hovered);
            Assert.Matches(@"scroll moved down [1-9][\d.]* px", hovered);
            Assert.DoesNotContain("tooltip:", Game.Screen(output, 2));
        }

        [Fact]
        public void TheExampleScriptPlaysEveryStep()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "PeglinBalatroScore.sln"))) root = Path.GetDirectoryName(root);
            // The unknown command added at the end must be reported and skipped, not stop the run.
            string output = Game.Play(File.ReadAllText(Path.Combine(root, "example", "battle.txt")) + "\nnonsense 1\n");
            foreach (string seen in new[] { "OVERKILL!", "OVERHEAL!", "3 bombs", "tooltip:", "no battle (Won)" })
                Assert.Contains(seen, output);
            Assert.Matches(@"line \d+ skipped: unknown command", output);
        }
    }

    public class HudRebuildTests
    {
        [Fact]
        public void ABattleBeingEnabledPutsAGoneHudBack()
        {
            // The plugin is started inside the test process with a fresh game root, so it writes
            // its own config. Stepping the engine once lets the Destroy call take effect before
            // the check.
            BepInEx.Paths.GameRootPath = Game.NewFolder();
            BepInEx.Bootstrap.Chainloader.Start(typeof(Plugin).Assembly);
            Assert.NotNull(ScoreHud.Instance);
            UnityEngine.Object.Destroy(ScoreHud.Instance.gameObject);
            UnityEngine.EngineHost.Step(0.02f);
            Assert.True(ScoreHud.Instance == null);

            // Setting up a map and starting a battle must create the HUD again.
            GameHost.SetUpMap(1, 1, 0);
            GameHost.StartBattle(false, 40);
            Assert.False(ScoreHud.Instance == null);
        }
    }

    public class ApiTests
    {
        [Fact]
        public void AnotherModSetsTheTargetHidesPartsHearsReportsAndIsForgotten()
        {
            // A provider makes the target 100, and the overkill stamp is suppressed, so 12 × 10 =
            // 120 shows no OVERKILL but is reported. The heal of 3 × 2 = 6 still targets the
            // player's 40. With the chest hidden, two bombs at 30 still report 60. Suppressing the
            // score mid-shot clears the screen. Forget comes before the third shot lands, so that
            // shot and the last one are not reported, which leaves three listener lines.
            string output = Game.Play(Game.Battle + "provider 100\nlisten\nsuppress overkill\norb damage=10 crit=10\n"
                + "wait 0.5\nshot\npeg n=12\nland\nwait 1\nshow\nwait 3\norb damage=2 crit=2 heal\nshot\npeg n=3\nland\nwait 1\n"
                + "wait 3\nsuppress bomb_chest\nbombs n=2 damage=30\nwait 2\nshow\norb damage=10 crit=10\nshot\n"
                + "suppress score\npeg n=2\nwait 0.5\nshow\nforget\nland\nwait 4\nshot\npeg n=1\nland\nwait 1\n");
            string first = Game.Screen(output, 1);
            Assert.Contains("target: 100", first);
            Assert.Contains("Result/Body/Face/Number/Text \"120\"", first);
            Assert.DoesNotContain("OVERKILL", first);
            Assert.Contains("listener: shot 120 (target 100)", output);
            Assert.Contains("listener: heal 6 (target 40)", output);
            Assert.Contains("chest: hidden", Game.Screen(output, 2));
            Assert.Contains("listener: bombs 60 (target 100)", output);
            Assert.DoesNotContain("Score/", Game.Screen(output, 3));
            Assert.Equal(3, Regex.Matches(output, "listener: ").Count);
        }
    }
}
