// The team screen: equipment by drag and drop, selling, firing, level-up rewards and the run's statistics, as a player does them.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Play;

public class TeamTests
{
    static ProgressManager Run => ProgressManager.instance;
    static PlayerProgressUI Screen => PlayerProgressUI.instance;
    static CharacterLevelUpRewardScript LevelUp => CharacterLevelUpRewardScript.instance;

    // A new run from the main menu, the starting chest taken: its weapon and armour go on the first character.
    // team: a tester's button adds three characters to the team and one to the roster.
    static Play NewRun(bool team = false)
    {
        var play = new Play();
        play.Do("MainMenu.NewGameButtonPressed", "NewGameMenu.StartGame", "TreasureChest.OpenChest");
        play.TakeAll();
        Assert.NotNull(Run.TeamMember1Equipment[0]);
        Assert.NotNull(Run.TeamMember1Equipment[1]);
        if (team) play.Do("ProgressManager.DebugResetTeam");
        return play;
    }

    // A drag with the pointer: what a slot holds, dropped on a slot or a character's panel.
    static string Drag(Play play, DragDropSlot from, Component onto)
    {
        string dragged = At(from.Contains);
        return play.Do(dragged + ".OnBeginDrag", At(onto) + ".OnDrop " + dragged, dragged + ".OnEndDrag");
    }

    static string DoubleClick(Play play, DragDropSlot slot) => play.Do(At(slot) + ".OnPointerClick", At(slot) + ".OnPointerClick double");

    static int Shown(TMP_Text text) => int.Parse(text.text);

    [Fact]
    public void DragAndDropEquipsTheCharacterDroppedOn()
    {
        using var play = NewRun(team: true);
        Assert.Contains("[Screen] PlayerProgressMainObject opened", play.Do("PlayerProgressUI.OpenPlayerProgressUI"));
        var first = Screen.TeamVisualization[0];
        var second = Screen.TeamVisualization[1];
        var weapon = Run.TeamMember1Equipment[0];
        int bonus = weapon.STRBonus + weapon.PhysicalDamageBonus, damage1 = Shown(first.PDMG), damage2 = Shown(second.PDMG);

        // Onto the second character's panel: the weapon is his now, and the damage shown follows it.
        Drag(play, first.Items[0], second.GetComponent<DroppableNONSlot>());
        Assert.Same(weapon, Run.TeamMember2Equipment[0]);
        Assert.Null(Run.TeamMember1Equipment[0]);
        Assert.Equal(damage1 - bonus, Shown(first.PDMG));
        Assert.Equal(damage2 + bonus, Shown(second.PDMG));
        Assert.True(second.Items[0].Contains.gameObject.activeSelf);
        Assert.False(first.Items[0].Contains.gameObject.activeSelf);

        // A double click takes it off into the inventory.
        DoubleClick(play, second.Items[0]);
        Assert.Same(weapon, Run.PlayerInventory[0]);
        Assert.Equal(damage2, Shown(second.PDMG));

        // Dropped on a roster slot it stays; on the armour slot (the wrong kind) it goes to the weapon slot.
        Drag(play, Screen.InventoryVisualization[0], Screen.RosterVisualization[1]);
        Assert.Same(weapon, Run.PlayerInventory[0]);
        Drag(play, Screen.InventoryVisualization[0], second.Items[1]);
        Assert.Same(weapon, Run.TeamMember2Equipment[0]);
        Assert.Null(Run.TeamMember2Equipment[1]);
        Assert.Null(Run.PlayerInventory[0]);
        Assert.Equal(damage2 + bonus, Shown(second.PDMG));
    }

    [Fact]
    public void CharactersMoveBetweenTeamAndRosterAndTheTeamsGearFollows()
    {
        using var play = NewRun(team: true);
        play.Do("PlayerProgressUI.OpenPlayerProgressUI");
        var armed = Run.PlayerTeam[0];
        var gear = Run.TeamMember1Equipment.ToArray();
        var reserve = Run.PlayerRoster[0];

        // Swapped with the second in the team: the first character keeps his gear in his new place.
        Drag(play, Screen.TeamVisualization[0].PortraitSlot, Screen.TeamVisualization[1].GetComponent<DroppableNONSlot>());
        Assert.Same(armed, Run.PlayerTeam[1]);
        Assert.Equal(gear, Run.TeamMember2Equipment);
        Assert.Same(armed.EquippedItems, Run.TeamMember2Equipment);

        // A double click sends a team member to the roster; the roster character dragged onto the empty panel joins the team.
        var leaving = Run.PlayerTeam[3];
        DoubleClick(play, Screen.TeamVisualization[3].PortraitSlot);
        Assert.Null(Run.PlayerTeam[3]);
        Assert.Same(leaving, Run.PlayerRoster[1]);
        Assert.False(Screen.TeamVisualization[3].NameRace.gameObject.activeInHierarchy);
        Drag(play, Screen.RosterVisualization[0], Screen.TeamVisualization[3].GetComponent<DroppableNONSlot>());
        Assert.Same(reserve, Run.PlayerTeam[3]);
        Assert.Null(Run.PlayerRoster[0]);
        Assert.Contains(reserve.CharName, Screen.TeamVisualization[3].NameRace.text);

        // A character dropped on the inventory goes nowhere.
        Drag(play, Screen.TeamVisualization[3].PortraitSlot, Screen.InventoryVisualization[5]);
        Assert.Same(reserve, Run.PlayerTeam[3]);
    }

    [Fact]
    public void SellModeSellsTheClickedItem()
    {
        using var play = NewRun();
        play.Do("PlayerProgressUI.OpenPlayerProgressUI");
        var panel = Screen.TeamVisualization[0];
        var slot = panel.Items[1];
        var armour = Run.TeamMember1Equipment[1];
        int gold = Run.PlayerTotalGold, price = armour.GetSellPrice();

        Assert.Contains("[Screen] SellModeHighlight opened", play.Do("PlayerProgressUI.ToggleInventorySellMode"));
        Assert.Contains("GoldCostText: " + price, play.Do("texts"));
        Assert.False(Screen.InventoryVisualization[0].GoldCostSection.activeSelf);   // nothing there to sell

        play.Do(At(slot) + ".OnPointerClick");
        Assert.Null(Run.TeamMember1Equipment[1]);
        Assert.Equal(gold + price, Run.PlayerTotalGold);
        Assert.Equal((gold + price).ToString(), Screen.GoldCounter.text);
        Assert.False(slot.GoldCostSection.activeSelf);

        // Out of sell mode a click sells nothing.
        Assert.Contains("[Screen] SellModeHighlight closed", play.Do("PlayerProgressUI.ToggleInventorySellMode"));
        play.Do(At(panel.Items[0]) + ".OnPointerClick");
        Assert.NotNull(Run.TeamMember1Equipment[0]);
        Assert.Equal(gold + price, Run.PlayerTotalGold);
    }

    [Fact]
    public void FiringACharacterFromTheGearMenuPaysHisPrice()
    {
        using var play = NewRun(team: true);
        play.Do("PlayerProgressUI.OpenPlayerProgressUI");
        var panel = Screen.TeamVisualization[2];
        var fired = Run.PlayerTeam[2];
        int gold = Run.PlayerTotalGold, price = fired.GetSellPrice();

        Assert.Contains("[Screen] GearMenu opened", play.Do(At(panel) + ".ToggleGearMenu"));
        Assert.Contains(price.ToString(), panel.RetireText.text);
        play.Do(At(panel) + ".ToggleRenamingField", At(panel) + ".RenamingField.set_text Grim", At(panel) + ".RenameCharacter");
        Assert.Equal("Grim", fired.CharName);
        Assert.Contains("Grim", panel.NameRace.text);

        play.Do(At(panel) + ".ToggleGearMenu");
        Assert.Contains("[Screen] ConfirmDialog opened", play.Do(At(panel) + ".ToggleRetireConfirmationDialog"));
        Assert.Contains("[Screen] GearMenu closed", play.Do(At(panel) + ".FireCharacter"));
        Assert.DoesNotContain(fired, Run.PlayerTeam);
        Assert.DoesNotContain(fired, Run.PlayerRoster);
        Assert.Equal(gold + price, Run.PlayerTotalGold);
        Assert.False(panel.NameRace.gameObject.activeInHierarchy);
        Assert.False(panel.PortraitSlot.Contains.gameObject.activeSelf);   // nothing left to drag
        Assert.DoesNotContain("Grim", play.Do("texts"));
    }

    [Fact]
    public void ALevelUpRewardRaisesThePickedStat()
    {
        using var play = NewRun();
        var hero = Run.PlayerTeam[0];
        Assert.Contains("[Screen] OpenButtonLevelUpIndicator opened", play.Do("ProgressManager.GiveXPToTeamUnit 0 200"));
        Assert.Equal(2, hero.CharacterLevel);
        Assert.Contains("[Screen] LevelUpOutline opened", play.Do("PlayerProgressUI.OpenPlayerProgressUI"));
        Assert.Contains("[Screen] LevelUpRewardWindow opened", play.Do(At(Screen.TeamVisualization[0]) + ".HandleLevelUp"));

        // Level 2 offers three sets of three stats; the second option of the first set is picked.
        var offered = (StatTypes)hero.RewardOptionsForNextLevelup[0][1];
        var stat = hero.GetStatVariable(offered);
        int before = stat.GetValue(), gain = int.Parse(LevelUp.RewardOptions[1].RewardText.text.Split('+').Last());
        Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("STAT/" + offered), LevelUp.RewardOptions[1].RewardText.text);
        play.Do(At(LevelUp.RewardOptions[1]) + ".ThisWasClicked");
        Assert.Equal(before + gain, stat.GetValue());
        Assert.Equal(6, hero.RewardOptionsForNextLevelup[0].Count);

        string log = play.Do(At(LevelUp.RewardOptions[0]) + ".ThisWasClicked", At(LevelUp.RewardOptions[2]) + ".ThisWasClicked");
        Assert.Contains("[Screen] OpenButtonLevelUpIndicator closed", log);
        Assert.Contains("[Screen] LevelUpOutline closed", log);
        Assert.Equal(1, hero.LevelUpBonusesPicked);
        Assert.Empty(hero.RewardOptionsForNextLevelup);
        Assert.False(hero.IsCharacterReadyToLevelUp());
    }

    [Fact]
    public void ASkillRewardNeedsRoomUntilASkillIsForgotten()
    {
        using var play = NewRun();
        var hero = Run.PlayerTeam[0];
        for (int i = 0; i < 4; i++) play.Do("MapSceneManager.DebugLearnSkill " + i);   // a tester's button
        play.Do("ProgressManager.GiveXPToTeamUnit 0 480", "PlayerProgressUI.OpenPlayerProgressUI");
        play.Do(At(Screen.TeamVisualization[0]) + ".HandleLevelUp");
        Assert.Equal(4, hero.CharacterLevel);
        for (int i = 0; i < 6; i++) play.Do(At(LevelUp.RewardOptions[0]) + ".ThisWasClicked");   // levels 2 and 3: stats

        // Level 4 offers skills; with four known the pick is refused.
        Assert.Equal(2, hero.LevelUpBonusesPicked);
        var offered = hero.RewardOptionsForNextLevelup[0][1];
        Assert.True(LevelUp.SkipButton.activeSelf);
        var shown = play.Do(At(LevelUp.RewardOptions[1]) + ".ThisWasClicked");
        Assert.Contains("[Shown] ErrorMessagePrefab(Clone): " + I2.Loc.LocalizationManager.GetTranslation("UI.ERROR/TooManySkills"), shown);
        Assert.Equal(4, hero.Skills.Count);

        // Forgotten from the gear menu, the first skill makes room; the picked skill is learned.
        var panel = Screen.TeamVisualization[0];
        var forgotten = hero.Skills[0];
        play.Do(At(panel) + ".ToggleGearMenu", At(panel) + ".EnableSkillRemovalMode", At(panel.Skills[0]) + ".OnPointerClick");
        Assert.DoesNotContain(forgotten, hero.Skills);
        play.Do(At(LevelUp.RewardOptions[1]) + ".ThisWasClicked");
        Assert.Equal(offered, hero.Skills.Last().ID);
        Assert.Equal(3, hero.LevelUpBonusesPicked);
    }

    [Fact]
    public void ASkillRewardTheCharacterAlreadyKnowsIsRefusedAndTheRewardKept()
    {
        using var play = NewRun();
        var hero = Run.PlayerTeam[0];
        play.Do("ProgressManager.GiveXPToTeamUnit 0 480", "PlayerProgressUI.OpenPlayerProgressUI");
        play.Do(At(Screen.TeamVisualization[0]) + ".HandleLevelUp");
        for (int i = 0; i < 6; i++) play.Do(At(LevelUp.RewardOptions[0]) + ".ThisWasClicked");   // levels 2 and 3: stats

        // Level 4 offers skills; the second one is learned meanwhile (a tester's button), then picked.
        var offered = hero.RewardOptionsForNextLevelup[0][1];
        play.Do("MapSceneManager.DebugLearnSkill " + GlobalSkillList.instance.AllSkills.FindIndex(s => s.ID == offered));
        int known = hero.Skills.Count;
        var shown = play.Do(At(LevelUp.RewardOptions[1]) + ".ThisWasClicked");
        Assert.Contains("[Shown] ErrorMessagePrefab(Clone): " + I2.Loc.LocalizationManager.GetTranslation("UI.ERROR/SkillAlreadyKnown"), shown);
        Assert.Equal((known, 2), (hero.Skills.Count, hero.LevelUpBonusesPicked));
    }

    [Fact]
    public void AConsumableIsUsedOnTheCharacterItIsGivenTo()
    {
        using var play = NewRun();
        var hero = Run.PlayerTeam[0];
        var panel = Screen.TeamVisualization[0];
        play.Do("DEBUGTOOLS1.GivePlayerThisItem \"Potion of Strength\"", "DEBUGTOOLS1.GivePlayerThisItem Spellbook", "PlayerProgressUI.OpenPlayerProgressUI");
        int strength = Shown(panel.STR), potion = Run.PlayerInventory[0].STRBonus;

        // A potion dropped on the portrait: drunk, one more strength.
        Drag(play, Screen.InventoryVisualization[0], panel.PortraitSlot);
        Assert.Null(Run.PlayerInventory[0]);
        Assert.Equal(strength + potion, Shown(panel.STR));

        // A spellbook, double clicked and then given to a character who knows four skills: refused, kept.
        for (int i = 0; i < 4; i++) play.Do("MapSceneManager.DebugLearnSkill " + i);   // a tester's button
        DoubleClick(play, Screen.InventoryVisualization[1]);
        Assert.True(Screen.ConsumableItemModeActive);
        var shown = play.Do(At(panel.PortraitSlot) + ".OnPointerClick");
        Assert.Contains("[Shown] ErrorMessagePrefab(Clone): " + I2.Loc.LocalizationManager.GetTranslation("UI.ERROR/TooManySkills"), shown);
        Assert.NotNull(Run.PlayerInventory[1]);
        Assert.Equal(4, hero.Skills.Count);
        Assert.False(Screen.ConsumableItemModeActive);
    }

    [Fact]
    public void TheStatsTabShowsTheRunAndTheAccountantSpeaks()
    {
        using var play = NewRun(team: true);
        play.Do("PlayerProgressUI.OpenPlayerProgressUI");
        var mvp = Run.GetMostValuableCharacterInTeamOrRoster();

        var shown = play.Do("PlayerProgressUI.SwitchToStatsProgressTab");
        Assert.True(Screen.StatsTabContents.activeInHierarchy);
        string stats = Screen.Stats_MainDetails.text;
        Assert.Contains("Tournament level <color=#FFECA8>1</color>", stats);
        Assert.Contains("Fights won: <color=#FFECA8>0</color>", stats);
        Assert.Contains("Gold collected: <color=#FFECA8>" + Run.GoldCollected + "</color>", stats);
        Assert.Contains("Most valuable: <color=#FFECA8>" + mvp.CharName + "</color>", stats);
        Assert.Contains("Difficulty: <color=#FFECA8>Normal</color>", Screen.Stats_DifficultyDetails.text);
        Assert.Contains("[Shown] AccountantText: <wave>", shown);

        Assert.Contains("[Screen] StatsTabContents closed", play.Do("PlayerProgressUI.SwitchToMainProgressTab"));
        Assert.DoesNotContain("Stats_MainDetails", play.Do("texts"));
    }
}
