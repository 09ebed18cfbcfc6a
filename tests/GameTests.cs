/*
 * Drives the game end to end through its text interface. Play starts the built Example.dll as a
 * child process, passes it the test's own preference file, writes the commands to standard input,
 * closes it and returns everything the game printed. Tests check the printed scenes, events, UI
 * dumps and sounds, mostly with InOrder. Some tests rewrite the preference file between runs to
 * plant or inspect saved medals. The last test instead runs the engine in-process, capturing
 * Console and calling the scene and sound APIs directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Each test starts the built host as a fresh game on its own PlayerPrefs file, types its commands
// and reads what the game writes.
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own empty temp file, and
    /// its first Play starts from a blank save.
    /// </summary>
    private readonly string prefs = Path.GetTempFileName();

    private string Play(params string[] commands)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // Every Play in one test points at the same file, so whatever one run saves is what the
        // next run loads.
        info.Environment["PLAYERPREFS_FILE"] = prefs;
        using (Process game = Process.Start(info))
        {
            // The trailing newline completes the last command. With no commands the game receives
            // a single empty line.
            game.StandardInput.Write(string.Join("\n", commands) + "\n");
            // Closing input tells the game no more commands are coming. ReadToEnd below returns
            // only once the child closes its output.
            game.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a child blocked on a full output
            // pipe cannot stall the wait.
            string output = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            return output;
        }
    }

    private static string[] Repeat(string command, int times)
    {
        return Enumerable.Repeat(command, times).ToArray();
    }

    private static void InOrder(string output, params string[] parts)
    {
        // Each search starts just past the previous match, so fragments must appear in order
        // without overlapping. In "xAyB", A is found at 1, at becomes 2, and B is found at 3.
        int at = 0;
        foreach (string part in parts)
        {
            int found = output.IndexOf(part, at, StringComparison.Ordinal);
            Assert.True(found >= 0, "not found in order: " + part + "\n" + output);
            at = found + part.Length;
        }
    }

    [Fact]
    public void FirstStartWritesTheSaveAndASecondKeepsIt()
    {
        Assert.Contains("event: Entered main menu {}", Play());
        // The exact lines and their order are checked, so the first launch must write exactly
        // these four entries.
        Assert.Equal(new[] { "int\tlaunched?\t1284", "int\tlevel1\t0", "int\tlevel2\t0", "int\tlevel3\t0" }, File.ReadAllLines(prefs));
        // Planting medal 2 for level1 and launching again shows that a second start leaves an
        // existing save alone.
        File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("level1\t0", "level1\t2"));
        Play();
        Assert.Contains("int\tlevel1\t2", File.ReadAllLines(prefs));
    }

    [Fact]
    public void MainMenuButtonsOpenTheirScenesAndExitEndsTheGame()
    {
        string output = Play("click Feedback", "click Tutorial", "tap", "click Play", "click MainMenu", "click Exit", "click Play");
        InOrder(output, "open url: https://forms.example/feedback", "scene: Tutorial", "scene: MainMenu", "scene: LevelSelect", "scene: MainMenu", "analytics session ended");
        // Exit ends the game, so the "click Play" after it must not reach LevelSelect a second
        // time.
        Assert.Single(Regex.Matches(output, "scene: LevelSelect"));
    }

    [Fact]
    public void LevelSelectUnlocksByMedalAndDeletesTheSave()
    {
        // Level1 holds medal 2, which the expected dump shows as bronze plus silver, with Level2
        // open and Level3 locked.
        File.WriteAllLines(prefs, new[] { "int\tlaunched?\t1284", "int\tlevel1\t2", "int\tlevel2\t0", "int\tlevel3\t0" });
        // "No" must leave the save as it was. Only "Yes" wipes it, after which Level2 shows as
        // locked again.
        string output = Play("click Play", "show", "click Level3", "click DeleteSave", "show", "click No", "show", "click DeleteSave", "click Yes", "show");
        InOrder(output, "Level1\n  BronzeMedal\n  SilverMedal\nLevel2\nLevel3 [locked]\n", "Level3 is locked",
            "LevelUnlocker\nDeleteSave\nPopUpText \"\"\n  Yes\n  No\n",
            "LevelUnlocker\nLevel1\n", "DeleteSave\nMainMenu\nMain launched",
            "scene: LevelSelect", "Level1\nLevel2 [locked]\n");
        Assert.DoesNotContain("Level 3 started", output);
    }

    [Fact]
    public void NumberedRaceEndsWithAMedalAndOpensTheNextLevel()
    {
        string output = Play("click Play", "click Level1", "show", "tap", "enter SlidingBox", "enter GroundCheck", "show",
            "wait 25", "enter EndCheck", "show", "click NextRace", "show");
        // A 25-second run ends with a RaceFinal time starting "00:25:", and medal 2 is stored for
        // level1. NextRace then loads MainRace with chunks 2 and 3.
        InOrder(output, "ChunkStart(Clone)", "Chunk0(Clone)", "Chunk1(Clone)", "BronzeTime \"Bronze 00:31:00\"", "ChunkEnd(Clone)",
            "event: End race info", "RaceFinal \"00:25:", "MedalEarned \"Congratulations!\"",
            "event: Level 2 started", "scene: MainRace", "Chunk2(Clone)", "Chunk3(Clone)");
        Assert.Contains("int\tlevel1\t2", File.ReadAllLines(prefs));
    }

    [Fact]
    public void SlowerFinishesNeitherEarnNorLowerAMedal()
    {
        string[] race = { "click Play", "click Level1", "tap", "enter SlidingBox", "enter GroundCheck", "wait 35", "enter EndCheck", "show" };
        string output = Play(race);
        // A 35-second finish is expected to give medal 0, keep NextRace locked and show an empty
        // MedalEarned text.
        InOrder(output, "previous medal: 0, new medal: 0}", "NextRace [locked]", "MedalEarned \"\"");
        File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("level1\t0", "level1\t4"));
        // Here the save holds 4. The faster 25-second run reports 4 as both previous and new
        // medal, and 4 stays in the file.
        output = Play(race.Select(c => c == "wait 35" ? "wait 25" : c).ToArray());
        InOrder(output, "previous medal: 4, new medal: 4}", "NextRace scale (0, 0, 0)\n", "MedalEarned \"Congratulations!\"");
        Assert.Contains("int\tlevel1\t4", File.ReadAllLines(prefs));
    }

    [Fact]
    public void RaceControlsSteerBoostSlowCountCoinsAndPause()
    {
        string output = Play("click Play", "click Level1", "tap", "enter SlidingBox", "touch 600 12", "show", "key left 20", "show",
            "enter Collectible", "enter Boost", "show", "hit SnowPile", "show",
            "click Pause", "show", "wait 1", "show", "click Resume", "show", "click Pause", "click Retry");
        InOrder(output, "velocity (3, 0,", "velocity (-", ", 80)\n", "Coins \"Coins: 1\"", ", 40)\n",
            "Pause\nResume\nRetry\nMainMenu\nLevelSelect\n", "UIController\nPause\nWorld", "scene: MainRace");
        // The last three RaceTime values come from the dump while paused, the dump after "wait 1",
        // and the dump after Resume. The clock must hold during the pause and move again after
        // Resume.
        string[] times = Regex.Matches(output, "RaceTime \"[^\"]*\"").Select(m => m.Value).ToArray();
        Assert.Equal(times[^3], times[^2]);
        Assert.NotEqual(times[^2], times[^1]);
    }

    [Fact]
    public void EndlessKeepsSpawningChunksAndRemovesPassedOnes()
    {
        // Eight GroundCheck entries in endless mode must never run out of spawned track ahead.
        string output = Play(new[] { "click Endless", "tap", "enter SlidingBox" }.Concat(Repeat("enter GroundCheck", 8)).Append("show").ToArray());
        Assert.DoesNotContain("no GroundCheck ahead", output);
        // Only the final dump is searched, and by then the start chunk must have been removed.
        Assert.DoesNotContain("ChunkStart(Clone)", output.Substring(output.LastIndexOf("World")));
        Assert.InRange(Regex.Matches(output, "\n  Chunk\\d+\\(Clone\\)").Count, 2, 4);
    }

    [Fact]
    public void RaceSoundsPlayByName()
    {
        string output = Play("click Play", "click Level1", "tap", "enter SlidingBox", "enter GroundCheck", "leave GroundCheck",
            "enter Collectible", "enter Boost", "hit SnowPile", "click Pause", "click MainMenu");
        InOrder(output, "stop: MenuTheme", "play: RaceTheme", "one shot: Footstep", "one shot: Launch", "play: SnowSlide",
            "pause: SnowSlide", "one shot: Coin", "one shot: Boost", "one shot: SnowPileImpact", "stop: RaceTheme", "play: MenuTheme");
    }

    [Fact]
    public void FreeSlideEndsOnTheResultScreenWithNextRaceLocked()
    {
        // Slots 1 to 8 hold random chunks and slot 9 the end chunk, so the tenth GroundCheck is missing.
        string output = Play(new[] { "click FreeSlide", "tap", "enter SlidingBox" }.Concat(Repeat("enter GroundCheck", 10)).Concat(new[] { "enter EndCheck", "show" }).ToArray());
        // Exactly one missing GroundCheck is tolerated, and the race still reaches the result
        // screen.
        Assert.Single(Regex.Matches(output, "no GroundCheck ahead"));
        InOrder(output, "no GroundCheck ahead", "event: End race info", "NextRace [locked]", "RaceFinal \"00:00:");
        Assert.DoesNotContain("exception", output);
    }

    [Fact]
    public void EndRaceButtonsGrowBackToTheirOwnScales()
    {
        // After 2.1 seconds the end buttons have grown from zero scale. NextRace reports (1.5,
        // 1.5, 1), and the other three lines carry no scale suffix.
        string output = Play("click Play", "click Level1", "tap", "enter SlidingBox", "enter GroundCheck", "enter EndCheck", "show", "wait 2.1", "show");
        InOrder(output, "NextRace scale (0, 0, 0)\nEndRetry scale (0, 0, 0)\nEndLevelSelect scale (0, 0, 0)\nEndMainMenu scale (0, 0, 0)\n",
            "NextRace scale (1.5, 1.5, 1)\nEndRetry\nEndLevelSelect\nEndMainMenu\n");
    }

    [Fact]
    public void MedalEarnedPlaysItsOwnClipAndUnknownNamesTheClick()
    {
        StringWriter output = new StringWriter();
        // The engine runs in this process, so its printing is captured by redirecting Console.
        Console.SetOut(output);
        // The variable is set before any scene loads, so the in-process preferences use this
        // test's file.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        Program.AddScenes();
        SceneManager.LoadScene("MainMenu");
        // One frame lets the pending MainMenu load run and print its scene line before the sounds
        // play.
        Engine.RunFrame();
        SoundManager.Instance.PlayOnce("MedalEarned");
        // "Whistle" is expected to come out as "one shot: Click", the fallback for a name with no
        // clip of its own.
        SoundManager.Instance.PlayOnce("Whistle");
        InOrder(output.ToString(), "scene: MainMenu\none shot: MedalEarned\none shot: Click\n");
    }
}
