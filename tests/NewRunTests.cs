// A new run set up in the new-game menu and started; a run saved on the map and continued from the main menu.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Play;
using Object = UnityEngine.Object;

/// <summary>
/// Covers two flows. A new run is configured and started from the new-game menu, and a run saved on
/// the map is reloaded through Continue and compared with snapshots taken before quitting.
/// </summary>
public class NewRunTests
{
    /// <summary>
    /// Both properties read the singletons on each access, so after a scene reload they return the
    /// new instances.
    /// </summary>
    static ProgressManager Run => ProgressManager.instance;
    static MapDot Here => MapSceneManager.instance.CurrentDot;

    // The game started again in the same save folder, as a player starts it the next time.
    static void Restart(Play play) => play.Host.Start(play.SaveDir);

    static string SaveFile(Play play, string file) => Path.Combine(play.SaveDir, file);
    static JObject Saved(Play play, string file) => JObject.Parse(File.ReadAllText(SaveFile(play, file)));

    [Fact]
    public void ALockedCharacterBlocksTheStartAndAnUnlockedOneStartsTheRunWithTheChosenSettings()
    {
        using var play = new Play();
        File.WriteAllText(SaveFile(play, "Data.es3"), "{\"Demo\": false}");   // an earlier run's save
        Restart(play);
        // Captured so the file can be compared byte for byte after the blocked start.
        string prefs = File.ReadAllText(SaveFile(play, "Preferences.es3"));

        Assert.Contains("[Screen] ExistingGameWarning opened", play.Do("MainMenu.NewGameButtonPressed"));
        // The Whisperer (last in the order) unlocks on profile level 2: shown locked, the start does nothing.
        string screen = play.Do("NewGameMenu.Difficulty.ScrollUp", "CharacterSelection.ScrollCharacterDown", "texts");
        Assert.Contains("[Screen] StartButton disabled", screen);
        Assert.Contains("CharacterLockedText: UNLOCKED ON LEVEL 2", screen);
        // "wait 2" lets time pass, so a scene load started by the click would have shown up by
        // now.
        play.Do("NewGameMenu.StartGame", "wait 2");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Nothing of a run began. The old save stays, no profile is written, preferences are
        // unchanged, no game is counted and the team slot is empty.
        Assert.True(File.Exists(SaveFile(play, "Data.es3")));
        Assert.False(File.Exists(SaveFile(play, "Profile.es3")));
        Assert.Equal(prefs, File.ReadAllText(SaveFile(play, "Preferences.es3")));
        Assert.Equal(0, PlayerLifetimeStats.instance.TotalGamesStarted);
        Assert.Null(Run.PlayerTeam[0]);

        // The Wizard; cautious start is still locked on level 1, so its click does nothing; tutorials off.
        screen = play.Do("CharacterSelection.ScrollCharacterDown", "CharacterSelection.RandomizeName_Team_WasClicked",
            "CharacterSelection.RandomizeName_Char_WasClicked", "NewGameMenu.CautiousStartToggle.OnPointerClick", "NewGameMenu.TutorialToggle.OnPointerClick");
        Assert.Contains("[Screen] StartButton enabled", screen);
        string name = CharacterSelection.instance.CharacterName.text, team = CharacterSelection.instance.TeamName.text;
        Assert.NotEqual("", name);
        // The start button was enabled for this character, so this start loads the map.
        Assert.Contains("[Scene] Map", play.Do("NewGameMenu.StartGame"));

        Assert.Equal(GameMode.Traditional, Run.GameMode);
        // Hard comes from the single Difficulty ScrollUp before the locked character was tried.
        Assert.Equal(GameDifficulty.Hard, Run.GameDifficulty);
        Assert.Equal(1, Run.GloryLevel);
        Assert.Equal(3, Run.NumberOfMapsThisRun);
        Assert.Empty(Run.ActiveRunModifiers);
        Assert.False(Run.CautiousStart);
        Assert.Equal(team, Run.PlayerTeamName);
        // Race 7 here, while the saved starter preference below is 6. The test pins both values.
        Assert.Equal(7, Run.StartingRace);
        Assert.Equal(7, Run.PlayerTeam[0].Race);
        Assert.Equal(name, Run.PlayerTeam[0].CharName);
        Assert.Equal(1, Run.PlayerTeam.Count(c => c != null));
        // The starting chest: the Wizard's gear (a staff, a magic spellbook to discover, 80 + 20 gold).
        Assert.True(Run.StarterChestAvailable);
        Assert.True(TreasureChest.instance.TreasureSection.activeSelf);
        // The 80 and 20 gold arrive as one reward of 100.
        Assert.Equal(new List<int> { 100 }, TreasureChest.instance.GoldRewards);
        // Unity names instantiated copies with a "(Clone)" suffix, which is stripped before
        // comparing.
        Assert.Equal(new[] { "Staff" }, TreasureChest.instance.ItemRewards.Select(i => i.name.Replace("(Clone)", "")));
        Assert.Single(Run.CurrentSpecialRewards);

        // Starting the new run removed the earlier run's Data.es3.
        Assert.False(File.Exists(SaveFile(play, "Data.es3")));
        var profile = Saved(play, "Profile.es3");
        Assert.Equal(1, (int)profile["TotalGamesStarted"]);
        // The first entry of the Hard stats counts this started game.
        Assert.Equal(1, (int)profile["GameStats_Hard"][0]);
        var p = Saved(play, "Preferences.es3");
        // Difficulty index 2 is the Hard set above.
        Assert.Equal(2, (int)p["LatestDifficultySetting"]);
        Assert.Equal(6, (int)p["LatestStarterCharacter"]);
        Assert.Equal(team, (string)p["LatestTeamName"]);
        Assert.False((bool)p["LatestTutorialEnabled"]);
        Assert.False((bool)p["LatestCautiousStart"]);
    }

    // Walks to the nearest shop along fight dots (each fight skipped: its end brings the party back through EnterMapScene).
    static void TravelToShop(Play play)
    {
        // A breadth-first search from the current dot. This dictionary maps each reached dot to
        // the dot before it, and the start maps to null.
        var from = new Dictionary<MapDot, MapDot> { [Here] = null };
        var queue = new Queue<MapDot>(new[] { Here });
        MapDot goal = null;
        // The loop runs until a shop is found. If none is reachable through fight dots, the queue
        // empties and Dequeue throws.
        while (goal == null)
            foreach (var (next, _) in queue.Dequeue().ThisDotLeadsTo)
            {
                if (from.ContainsKey(next)) continue;
                // The predecessor is an already-recorded dot that has a link to next.
                from[next] = from.Keys.First(k => k.ThisDotLeadsTo.Any(l => l.Item1 == next));
                // The break leaves the foreach, and the non-null goal then ends the while.
                if (next.DotType == MapDotType.Shop) { goal = next; break; }
                // Only fight dots are expanded, so the path passes through fights alone.
                if (next.DotType == MapDotType.Fight) queue.Enqueue(next);
            }
        var path = new List<int>();
        // Walks back from the shop, inserting at the front, so the path is in travel order and
        // excludes the current dot. For example, Here→A→Shop gives [A, Shop].
        for (var d = goal; d != Here; d = from[d]) path.Insert(0, d.DotID);
        foreach (int id in path)
        {
            play.Do(At(Object.FindObjectsOfType<MapDot>().Single(d => d.DotID == id)) + ".OnPointerClick");
            // Each fight on the way is skipped, and this call returns the party to the map before
            // the next click.
            if (id != goal.DotID) play.Do("ProgressManager.EnterMapScene");
        }
    }

    /// <summary>
    /// The shop's slots flattened in a fixed category order, with "-" for empty ones. Comparing two
    /// results checks both contents and positions, and a recruit is listed by object name plus
    /// character name.
    /// </summary>
    static List<string> Wares() => ShopManager.instance.ShopSlots_Weapons.Concat(ShopManager.instance.ShopSlots_Armor)
        .Concat(ShopManager.instance.ShopSlots_Accessories).Concat(ShopManager.instance.ShopSlots_Spells).Concat(ShopManager.instance.ShopSlots_StatBoosts)
        .Select(s => s.ContainsItem ? s.ContainsItem.name : "-")
        .Concat(ShopManager.instance.ShopSlots_Recruitment.Select(s => s.ContainsCharacter ? s.ContainsCharacter.name + " " + s.ContainsCharacter.CharName : "-")).ToList();

    /// <summary>
    /// A one-line snapshot of a character's level, race, stats, skills and perks, compared before
    /// and after loading.
    /// </summary>
    static string Team(Character c) => c.name + " " + c.CharName + " L" + c.CharacterLevel + " " + c.Race + " STR" + c.STR.GetValue() + " AGI" + c.AGI.GetValue()
        + " WIS" + c.WIS.GetValue() + " VIT" + c.VIT.GetValue() + " HP" + c.MaxHP.GetValue() + " | " + c.RacialSkill.name + " " + string.Join(",", c.Skills.Select(s => s.name))
        + " | " + string.Join(",", c.Perks.Select(p => p.name));

    [Fact]
    public void ARunSavedOnTheMapContinuesWithItsTeamMapAndOpenShop()
    {
        using var play = new Play();
        // A returning player: profile level 3 (endless mode, challenges and cautious start unlocked), glory level 2 won.
        File.WriteAllText(SaveFile(play, "Profile.es3"), "{\"PlayerProgressLevel\": 3, \"HighestGloryLevelWon\": 2}");
        Restart(play);
        // Endless mode, Easy, glory 2 and modifier 12 are chosen here, then checked in the
        // assertions below.
        play.Do("MainMenu.NewGameButtonPressed", "NewGameMenu.Gamemode.ScrollUp", "NewGameMenu.Difficulty.ScrollDown", "NewGameMenu.AdditionalGlory.ScrollUp",
            "NewGameMenu.ToggleModifiersSection", "ModifierToggle[12].UIToggle.OnPointerClick", "NewGameMenu.ToggleModifiersSection",
            "NewGameMenu.CautiousStartToggle.OnPointerClick", "CharacterSelection.ScrollCharacterDown", "NewGameMenu.StartGame", "TreasureChest.OpenChest");
        Assert.Equal(GameMode.Endless, Run.GameMode);
        Assert.Equal(GameDifficulty.Easy, Run.GameDifficulty);
        Assert.Equal(2, Run.GloryLevel);
        // Endless mode sets the run's map count to 999.
        Assert.Equal(999, Run.NumberOfMapsThisRun);
        Assert.Equal(new List<RunModifier> { RunModifier.StartWithBeast }, Run.ActiveRunModifiers);
        Assert.True(Run.CautiousStart);
        Assert.Equal(8, Run.StartingRace);
        // The StartWithBeast modifier shows up as a Beast perk on the first character.
        Assert.Contains(Run.PlayerTeam[0].Perks, p => p.PerkEffect == CharacterSpeciality.Beast);
        // Everything in the starting chest taken (a discover reward: its first option).
        var chest = TreasureChest.instance;
        // The active, clickable slots are searched again after each click, because taking a reward
        // changes which slots remain. The loop ends when none is left.
        for (var r = chest.RewardSlots.FirstOrDefault(s => s.gameObject.activeSelf && s.ThisButton.interactable); r != null;
             r = chest.RewardSlots.FirstOrDefault(s => s.gameObject.activeSelf && s.ThisButton.interactable))
        {
            play.Do(At(r) + ".ThisWasClicked");
            // A discover reward opens its choice panel, and the first option is taken to close it.
            if (chest.DiscoverBackground.activeSelf) play.Do(At(chest.DiscoverSlots[0]) + ".ThisWasClicked");
        }
        Assert.False(File.Exists(SaveFile(play, "Data.es3")));   // nothing saved until the first node

        TravelToShop(play);
        Assert.True(ShopManager.instance.ShopMainObject.activeSelf);
        // Layout snapshot of id, type and position for every dot. The Vector2 cast drops z.
        var layout = Object.FindObjectsOfType<MapDot>().OrderBy(d => d.DotID).Select(d => (d.DotID, d.DotType, (Vector2)d.transform.position)).ToList();
        var team = Run.PlayerTeam.Where(c => c != null).Select(Team).ToList();
        var gear = Run.TeamMember1Equipment.Concat(Run.PlayerInventory).Select(i => i ? i.name : "-").ToList();
        var (visited, gold, seed, wares, here) = (Run.VisitedMapDots.ToList(), Run.PlayerTotalGold, Run.MapSeed, Wares(), Here.DotID);
        // Arriving at the shop wrote the run save, with the shop as the current node.
        Assert.Equal("Shop", (string)Saved(play, "Data.es3")["CurrentMapNodeType"]);
        Assert.Equal(visited, Saved(play, "Data.es3")["VisitedMapDots"].ToObject<List<int>>());

        play.Do("PauseMenu.TogglePauseMenu", "PauseMenu.ToggleQuitConfirmationWindow", "PauseMenu.QuitToMainMenu");
        Assert.True(MainMenu.instance.ContinueGameButton.interactable);
        string log = play.Do("MainMenu.ContinueGameButtonPressed");
        // One Map load: the node the load restores is not replaced by a second one.
        Assert.Single(log.Split('\n'), l => l == "[Scene] Map");
        Assert.Contains("[Log] Loaded game: 1 0 2 1 True 8", log);
        // The load has finished by the time Continue's command returns.
        Assert.False(SaveManager.instance.LoadingOngoing);

        Assert.Equal((GameMode.Endless, GameDifficulty.Easy, 2, 999, true), (Run.GameMode, Run.GameDifficulty, Run.GloryLevel, Run.NumberOfMapsThisRun, Run.CautiousStart));
        Assert.Equal(new List<RunModifier> { RunModifier.StartWithBeast }, Run.ActiveRunModifiers);
        Assert.Equal(team, Run.PlayerTeam.Where(c => c != null).Select(Team).ToList());
        Assert.Equal(gear, Run.TeamMember1Equipment.Concat(Run.PlayerInventory).Select(i => i ? i.name : "-").ToList());
        // After loading, the first equipment entry is the same object the character has equipped,
        // not an equal copy.
        Assert.Same(Run.TeamMember1Equipment[0], Run.PlayerTeam[0].EquippedItems[0]);
        Assert.Equal(visited, Run.VisitedMapDots);
        Assert.Equal((gold, seed, here), (Run.PlayerTotalGold, Run.MapSeed, Here.DotID));
        // The map is rebuilt with the same dots, types and positions.
        Assert.Equal(layout, Object.FindObjectsOfType<MapDot>().OrderBy(d => d.DotID).Select(d => (d.DotID, d.DotType, (Vector2)d.transform.position)).ToList());
        Assert.Equal(wares, Wares());
        // Clicking the dot the party stands on reopens its shop.
        Assert.Contains("[Screen] ShopMainObject opened", play.Do(At(Here) + ".OnPointerClick"));
        Assert.Equal("Shop", (string)Saved(play, "Data.es3")["CurrentMapNodeType"]);
        // Every non-empty shop slot is saved, either as an item or as a character.
        Assert.Equal(wares.Count(w => w != "-"), Saved(play, "Data.es3")["ShopItems"].Count() + Saved(play, "Data.es3")["ShopCharacters"].Count());
    }
}
