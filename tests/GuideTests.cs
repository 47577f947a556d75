// The guides that run alongside the other jobs: tutorial tips, tooltips and the combat log, as a player meets them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Play;
using Object = UnityEngine.Object;

/// <summary>
/// Each test builds its own Play, which the using declaration disposes at the end, and drives the
/// game by passing "Type.Method" lines to Play.Do. The "texts" line returns the screen's text
/// fields, one per line, as "ObjectName: text".
/// </summary>
public class GuideTests
{
    /// <summary>
    /// The expected tip line is the box prefab's clone name followed by the term's translation in
    /// the current language, so the check matches whatever language is active.
    /// </summary>
    static string Tip(string term) => "TutorialBoxPrefab(Clone): " + LocalizationManager.GetTranslation(term);

    /// <summary>
    /// Searches the scene again on each call, so it also sees boxes that appeared after an earlier
    /// call.
    /// </summary>
    static bool TipOnScreen() => Object.FindObjectsOfType<TutorialBox>().Any(b => b.BoxIsActive);

    // OK on each tip shown, and on the queued ones that follow, until none is left.
    static void CloseTips(Play play)
    {
        // Each pass looks up the first active box again, because closing one tip can bring up the
        // next queued tip. The cap of 20 clicks ends the loop even if a tip never closes.
        for (int n = 0; n < 20 && TipOnScreen(); n++) play.Do(At(Object.FindObjectsOfType<TutorialBox>().First(b => b.BoxIsActive)) + ".OKButtonClicked");
    }

    // A new run from the main menu (settings: new game menu lines before the start) with the starting chest opened and
    // each reward in it taken.
    static Play NewRun(params string[] settings)
    {
        var play = new Play();
        // The settings go between the menu's opening and StartGame. For example,
        // NewRun("NewGameMenu.ToggleTutorialVisibility false") sends NewGameButtonPressed, the
        // toggle, StartGame and OpenChest, in that order.
        play.Do(new[] { "MainMenu.NewGameButtonPressed" }.Concat(settings).Concat(new[] { "NewGameMenu.StartGame", "TreasureChest.OpenChest" }).ToArray());
        play.TakeAll();
        return play;
    }

    // From the map into the first fight its lines offer.
    static void EnterFirstFight(Play play)
    {
        // Index 0 of the offered dots is taken to be a fight. The assertion requires the battle to
        // have reached the player's turn before a test acts.
        play.Do(At(MapSceneManager.instance.DotsPlayerCanTravelTo[0]) + ".OnPointerClick", "BattlePreviewManager.StartFight");
        Assert.Equal(TurnState.HumanPlayerCanAct, TurnHandler.instance.CurrentTurnState);
    }

    /// <summary>
    /// Both lookups skip units whose Object flag is set, and take the first match in
    /// FindObjectsOfType order. Only Foe also skips dead units.
    /// </summary>
    static Unit Foe => Object.FindObjectsOfType<Unit>().First(u => u.CharacterDetails.Team == 1 && !u.Object && !u.Dead);
    static Unit Mine => Object.FindObjectsOfType<Unit>().First(u => u.CharacterDetails.Team == 0 && !u.Object);

    [Fact]
    public void ATipShowsOnceInTurnAndIsSavedWithTheRun()
    {
        using var play = new Play();
        string shown = play.Do("MainMenu.NewGameButtonPressed", "NewGameMenu.StartGame", "texts");
        Assert.Contains(Tip("TUTORIAL/General_0"), shown);
        Assert.DoesNotContain(Tip("TUTORIAL/General_1"), shown);   // waits until the first is closed
        shown = play.Do(At(Object.FindObjectsOfType<TutorialBox>().Single(b => b.BoxIsActive)) + ".OKButtonClicked", "texts");
        Assert.DoesNotContain(Tip("TUTORIAL/General_0"), shown);
        Assert.Contains(Tip("TUTORIAL/General_1"), shown);
        // Ids are category * 1000 + tip, so General_0 and General_1 give 0 and 1.
        Assert.Equal(new List<int> { 0, 1 }, TutorialManager.instance.SeenTutorials);

        // The archive lists the tips by category, and closes with them.
        shown = play.Do("TutorialManager.ToggleTutorialArchive", "texts");
        Assert.Contains("Archive_CategoryTitlePrefab(Clone): " + LocalizationManager.GetTranslation("TUTORIAL/Category_Map"), shown);
        Assert.Contains("text: " + LocalizationManager.GetTranslation("TUTORIAL/Map_6"), shown);
        Assert.DoesNotContain("Archive_CategoryTitlePrefab", play.Do("TutorialManager.ToggleTutorialArchive", "texts"));

        play.Do("TreasureChest.OpenChest", "TreasureChest.SkipButtonPressed");
        // Tips that appear while the chest opens are closed first, so the Characters tip is the
        // one shown when the progress screen opens.
        CloseTips(play);
        Assert.Contains(Tip("TUTORIAL/Characters_0"), play.Do("PlayerProgressUI.OpenPlayerProgressUI", "texts"));
        CloseTips(play);
        var seen = TutorialManager.instance.SeenTutorials.ToList();
        Assert.Contains(3000, seen);   // category Characters (3) * 1000 + tip 0

        // A tip already seen is not shown again: neither now nor in the run saved and continued.
        play.Do("PlayerProgressUI.ClosePlayerProgressUI", "PlayerProgressUI.OpenPlayerProgressUI");
        Assert.False(TipOnScreen());
        play.Do("PlayerProgressUI.ClosePlayerProgressUI", "PauseMenu.TogglePauseMenu", "PauseMenu.QuitToMainMenu");
        // The save file is read as JSON: the seen ids must already be written out once the run has
        // been quit to the main menu.
        Assert.Equal(seen, JObject.Parse(File.ReadAllText(Path.Combine(play.SaveDir, "Data.es3")))["SeenTutorials"].ToObject<List<int>>());
        play.Do("MainMenu.ContinueGameButtonPressed", "PlayerProgressUI.OpenPlayerProgressUI");
        Assert.Equal(seen, TutorialManager.instance.SeenTutorials);
        Assert.False(TipOnScreen());
    }

    [Fact]
    public void NoTipShowsWithTutorialsOff()
    {
        using var play = NewRun("NewGameMenu.ToggleTutorialVisibility false");
        play.Do("PlayerProgressUI.OpenPlayerProgressUI");
        Assert.False(TipOnScreen());
        Assert.Empty(TutorialManager.instance.SeenTutorials);
        // The tutorial switch is stored in Preferences.es3, a separate file from the run's
        // Data.es3.
        Assert.False((bool)JObject.Parse(File.ReadAllText(Path.Combine(play.SaveDir, "Preferences.es3")))["LatestTutorialEnabled"]);
    }

    [Fact]
    public void AnItemTooltipComparesWithTheEquippedItem()
    {
        using var play = NewRun();
        var equipped = ProgressManager.instance.PlayerTeam[0].EquippedItems[0];
        Assert.NotNull(equipped);

        // The peddler's weapon, against the sword from the starting chest.
        play.Do("MapSceneManager.DebugShowEvent 1");
        // The offer is the first item with EquippableSlot 0, the same slot as EquippedItems[0], so
        // that the tooltip has an equipped item to compare against.
        var offer = Object.FindObjectsOfType<MapEventObjectChoice>().First(c => c.ContainsItem && c.ContainsItem.EquippableSlot == 0);
        // Trailing carriage returns are trimmed so that whole lines can be compared exactly.
        var shown = play.Do(At(offer) + ".OnPointerEnter", "texts").Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        // Line breaks inside a description are replaced with the two characters \n, the form in
        // which each text appears on a single output line.
        Assert.Contains("TextFields0: " + offer.ContainsItem.GetDescription()[0].Replace("\n", "\\n"), shown);
        Assert.Contains("TextFields0: " + equipped.GetDescription()[0].Replace("\n", "\\n"), shown);
        // Exactly two description fields: the offered item's and the equipped item's, with nothing
        // duplicated.
        Assert.Equal(2, shown.Count(l => l.StartsWith("TextFields0: ")));
        Assert.Contains(shown, l => l.StartsWith("Header: <color=#FFC475>" + LocalizationManager.GetTranslation("UI.TOOLTIP/CurrentlyEquipped") + "</color>"));

        var closed = play.Do(At(offer) + ".OnPointerExit", "texts");
        Assert.DoesNotContain("TextFields0: ", closed);
        Assert.DoesNotContain("Header: ", closed);
    }

    [Fact]
    public void TheStartingGearTooltipInTheNewGameMenuClosesWhenThePointerLeaves()
    {
        using var play = new Play();
        play.Do("MainMenu.NewGameButtonPressed");
        Assert.Contains("TextFields0: ", play.Do("RewardSlot[0].OnPointerEnter", "texts"));
        var left = play.Do("RewardSlot[0].OnPointerExit", "texts");
        // Leaving the slot must not log an exception, and must close the tooltip.
        Assert.DoesNotContain("[Exception]", left);
        Assert.DoesNotContain("TextFields0: ", left);
    }

    [Fact]
    public void TheCombatLogRecordsTheAttack()
    {
        using var play = NewRun();
        // The tester's debug mode: no AI, each side's unit takes the player's orders (the foe's turns are passed).
        play.Do("PauseMenu.TogglePauseMenu", "PauseMenu.OpenOptions", "OptionsMenu.DebugToggle.OnPointerClick", "PauseMenu.OpenOptions", "PauseMenu.TogglePauseMenu");
        EnterFirstFight(play);
        Unit me = Mine, foe = Foe;
        // The pattern is the attacker's coloured name, the damage in group 1, any text, then the
        // foe's coloured name. Regex.Escape keeps the names and tags literal.
        string attack = Regex.Escape(GlobalCharacterData.instance.GetUnitHTMLColor(me) + me.CharacterDetails.CharName + "</color>") + @"<size=150%> <color=#FFD4AA>-(\d+)</color>.*"
            + Regex.Escape(GlobalCharacterData.instance.GetUnitHTMLColor(foe) + foe.CharacterDetails.CharName + "</color>");
        Match entry = Match.Empty;
        int hp = foe.CharacterDetails.CurrentHP;
        // At most 30 inputs. The loop stops once the entry appears or the turn state is no longer
        // HumanPlayerCanAct, for example after the battle has ended.
        for (int n = 0; n < 30 && !entry.Success && TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct; n++)
        {
            var d = foe.transform.position - me.transform.position;
            // When another unit has the turn, that turn is passed. Otherwise the unit steps toward
            // the foe. For example, d = (2, -1) sends "MoveRightDown", and d = (0, 3) sends
            // "MoveUp".
            string move = TurnHandler.instance.UnitWithTurn != me ? "Pass" : (d.x > 0 ? "Right" : d.x < 0 ? "Left" : "") + (d.y > 0 ? "Up" : d.y < 0 ? "Down" : "");
            // Only combat-log lines count, because the match must start at a TextEntryPrefab line.
            entry = Regex.Match(play.Do("PlayerInputReceiver.Move" + move + " started", "texts"), "TextEntryPrefab\\(Clone\\): .*" + attack);
        }
        Assert.True(entry.Success);
        // Example: if the foe went from 20 HP to 12, the logged damage must lie between 1 and 8.
        Assert.InRange(int.Parse(entry.Groups[1].Value), 1, hp - foe.CharacterDetails.CurrentHP);   // knocking the foe into something adds its own

        var log = play.Do("texts").Split('\n').Where(l => l.StartsWith("TextEntryPrefab(Clone): ")).ToList();
        // The first log line is the start of turn 1, with the <NUMBER> placeholder replaced by
        // "1".
        Assert.StartsWith("TextEntryPrefab(Clone): <color=grey>" + LocalizationManager.GetTranslation("EXTRAS/TurnStart").Replace("<NUMBER>", "1"), log[0]);
        Assert.Equal(100, CombatLog.instance.textpool.Count);   // the entries come from the pool, which keeps its size
    }

    [Fact]
    public void BattlefieldTooltipsFollowTheClickPreference()
    {
        using var play = NewRun();
        play.Do("MapSceneManager.DebugLearnSkill 7");   // Rending Strike, which makes its target bleed
        EnterFirstFight(play);
        var button = UIBattleSceneManager.instance.SkillButtons.First(b => b.CurrentSkill && b.CurrentSkill.CausesBuffOnTarget);
        var bleeding = button.CurrentSkill.CausesBuffOnTarget.GetDescription()[0].Replace("\n", "\\n");
        Assert.Contains(": " + bleeding, play.Do(At(button) + ".OnPointerEnter", "texts"));   // the buff as the skill tooltip's child
        // The icon is the first active icon link in the skill tooltip, which is ActiveTooltips[0].
        var icon = TooltipManager.instance.ActiveTooltips[0].IconLinksInThisTooltip.First(l => l.gameObject.activeSelf);   // e.g. its targeting
        play.Do(At(icon) + ".OnPointerEnter");
        Assert.Equal(2, TooltipManager.instance.ActiveTooltips.Count);   // the icon's tooltip stacked on the skill's
        play.Do(At(icon) + ".OnPointerExit");
        Assert.Single(TooltipManager.instance.ActiveTooltips);
        Assert.DoesNotContain(bleeding, play.Do(At(button) + ".OnPointerExit", "texts"));

        var foe = Foe;
        // The foe counts as shown when a NameRace line carries its name.
        bool Shown(string texts) => texts.Split('\n').Any(l => l.StartsWith("NameRace: ") && l.Contains(foe.CharacterDetails.CharName));
        Assert.True(Shown(play.Do(At(foe) + ".OnPointerEnter", "texts")));
        Assert.False(Shown(play.Do(At(foe) + ".OnPointerExit", "texts")));

        // The same menu steps as for debug mode, this time clicking the click-to-show tooltip
        // option.
        play.Do("PauseMenu.TogglePauseMenu", "PauseMenu.OpenOptions", "OptionsMenu.TooltipsNeedClickToggle.OnPointerClick", "PauseMenu.OpenOptions", "PauseMenu.TogglePauseMenu");
        Assert.True(PlayerPreferences.instance.BattlefieldTooltipsNeedClick);
        // With the preference on, hovering shows nothing. Each click then toggles the foe's
        // tooltip, first on and then off.
        Assert.False(Shown(play.Do(At(foe) + ".OnPointerEnter", "texts")));
        Assert.True(Shown(play.Do(At(foe) + ".OnPointerClick", "texts")));
        Assert.False(Shown(play.Do(At(foe) + ".OnPointerClick", "texts")));
    }
}
