// The end of a run: won after the last map's final dot, lost after too many lost fights, or abandoned; the score, the
// profile (Profile.es3), the lifetime stats and the achievements it leaves, and the way back to the main menu.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Play;
using Object = UnityEngine.Object;

public class RunEndTests
{
    // A new run from the main menu, on its first map, with the run saved (the map panel's save).
    static Play NewRun()
    {
        var play = new Play();
        play.Do("MainMenu.NewGameButtonPressed", "NewGameMenu.StartGame", "MapSceneManager.DebugSave");
        Assert.True(File.Exists(RunSave(play)));
        return play;
    }

    static string RunSave(Play play) => Path.Combine(play.SaveDir, "Data.es3");
    static JObject Profile(Play play) => JObject.Parse(File.ReadAllText(Path.Combine(play.SaveDir, "Profile.es3")));
    static bool Unlocked(string achievement) => new Steamworks.Data.Achievement(achievement).State;

    // The map panel's travel mode: the party jumps to the first unvisited dot of this kind.
    static void TravelTo(Play play, MapDotType kind)
    {
        var dot = Object.FindObjectsOfType<MapDot>().OrderBy(d => d.GetInstanceID()).First(d => d.DotType == kind && !d.Visited && d != MapSceneManager.instance.CurrentDot);
        play.Do("MapSceneManager.ToggleDebugTravelingMode", At(dot) + ".OnPointerClick");
    }

    // The run won: the tester's shortcut past the first two maps (each time the party stands past the final dot), two
    // shops visited on the last map (the run's score: 88), and past its final dot. Returns what that showed.
    static string WinTheRun(Play play)
    {
        play.Do("DEBUGTOOLS1.SimulateEnteringNextTournamentLevel", "DEBUGTOOLS1.SimulateEnteringNextTournamentLevel");
        Assert.Equal(3, ProgressManager.instance.CurrentTournamentLevel);
        TravelTo(play, MapDotType.Shop);
        play.Do("ShopManager.CloseShop");
        TravelTo(play, MapDotType.Shop);
        play.Do("ShopManager.CloseShop");
        return play.Do("DEBUGTOOLS1.SimulateEnteringNextTournamentLevel", "texts");
    }

    [Fact]
    public void WinningTheLastMapScoresTheRunIntoTheProfile()
    {
        using var play = NewRun();
        string log = WinTheRun(play);
        Assert.Contains("Game was won", log);
        Assert.Contains("[Screen] VictoryTrophy opened", log);
        Assert.Contains("ScoreText: Score: <size=130%><color=#61FF60>88", log);
        Assert.False(File.Exists(RunSave(play)));
        Assert.True(Unlocked("ACH_WIN_0"));
        Assert.True(Unlocked("ACH_WIN_1"));   // Normal difficulty unlocks the easier one too
        Assert.False(Unlocked("ACH_WIN_2"));

        var profile = Profile(play);
        Assert.Equal(1, (int)profile["PlayerProgressLevel"]);
        Assert.Equal(268, (int)profile["PlayerCurrentXP"]);   // 88 × 1.4, boosted for a new player
        Assert.Equal(1, (int)profile["LifetimeRunsWon"]);
        Assert.Equal(new[] { 1, 1, 0 }, profile["GameStats_Normal"].ToObject<int[]>());
        Assert.Equal(88, (int)profile["HighScores_Traditional"][1]);
        Assert.Equal(1, (int)profile["HighestGloryLevelWon"]);
        Assert.Equal(new[] { ProgressManager.instance.StartingRace }, profile["VictoryWithCharacters_Normal"].ToObject<int[]>());

        // Back in the main menu, the high score stands on the Normal trophy.
        string menu = play.Do("RunEndCelebrations.MainMenuButtonClicked", "texts");
        Assert.Contains("[Scene] MainMenu", menu);
        Assert.Contains("[Screen] HighScoreTitle opened", menu);
        Assert.Contains("HighscoreTrophies1 0: 88", menu);
        Assert.Equal(1, Steamworks.SteamUserStats.GetStatInt("GameWon_1"));
    }

    [Fact]
    public void AWinPastTheLevelLimitRaisesTheProfileLevelAndShowsItsUnlocks()
    {
        using var play = new Play();
        // A returning player, 100 XP short of level 3 (7500 at level 2).
        File.WriteAllText(Path.Combine(play.SaveDir, "Profile.es3"), "{ \"PlayerProgressLevel\": 2, \"PlayerCurrentXP\": 7400 }");
        play.Host.Start(play.SaveDir);
        play.Do("MainMenu.NewGameButtonPressed", "NewGameMenu.StartGame");

        string log = WinTheRun(play);
        var profile = Profile(play);
        Assert.Equal(3, (int)profile["PlayerProgressLevel"]);
        Assert.Equal(23, (int)profile["PlayerCurrentXP"]);   // 7400 + 88 × 1.4 − 7500
        Assert.Contains("LevelNumber: 3", log);
        // Level 3's unlocks: endless mode, rare equipment and the items unlocked at level 3 (beside the next glory level).
        Assert.Contains("Endless mode", log);
        Assert.Contains("Rare equipment", log);
        Assert.Contains("New items", log);
        var items = GlobalItemDatabase.instance.GetAllUnlockablesForLevel(3);
        Assert.NotEmpty(items);
        Assert.Equal(items.Count, Object.FindObjectsOfType<UnlockableVisual>().Length);
    }

    // A fight reached in travel mode, lost through the battle panel, and the way back to the map.
    static string LoseAFight(Play play)
    {
        TravelTo(play, MapDotType.Fight);
        return play.Do("BattlePreviewManager.StartFight", "BattleSceneManager.DebugLose", "UIBattleEndScreen.LeaveButtonClicked", "texts");
    }

    [Fact]
    public void LosingASecondFightOnAMapLosesTheRun()
    {
        using var play = NewRun();
        string first = LoseAFight(play);
        Assert.Contains("[Screen] LossIndicator opened", first);   // one loss per map is allowed
        Assert.DoesNotContain("Game was lost", first);
        Assert.True(File.Exists(RunSave(play)));

        string second = LoseAFight(play);
        Assert.Contains("Game was lost", second);
        Assert.Contains("[Screen] LossSymbol opened", second);
        Assert.Contains("ScoreText: Score: <size=130%><color=#61FF60>66", second);   // the two dots visited
        Assert.False(File.Exists(RunSave(play)));
        Assert.False(Unlocked("ACH_WIN_0"));

        var profile = Profile(play);
        Assert.Equal(1, (int)profile["PlayerProgressLevel"]);
        Assert.Equal(201, (int)profile["PlayerCurrentXP"]);   // 66 × 1.4, boosted for a new player
        Assert.Equal(66, (int)profile["HighScores_Traditional"][1]);
        Assert.Equal(1, (int)profile["LifetimeRunsLost"]);
        Assert.Equal(2, (int)profile["LifetimeBattleLosses"]);
        Assert.Equal(new[] { 1, 0, 1 }, profile["GameStats_Normal"].ToObject<int[]>());
        Assert.Equal(0, (int)profile["HighestGloryLevelWon"]);
    }

    [Fact]
    public void AbandoningOnTheMapEndsTheRunAsLost()
    {
        using var play = NewRun();
        play.Do("PauseMenu.TogglePauseMenu", "PauseMenu.ToggleAbandonConfirmationWindow");
        string log = play.Do("PauseMenu.QuitToMainMenu");
        Assert.Contains("Game was lost", log);
        Assert.DoesNotContain("[Scene] MainMenu", log);   // the defeat screen first
        Assert.False(File.Exists(RunSave(play)));
        Assert.Equal(1, (int)Profile(play)["LifetimeRunsLost"]);
    }
}
