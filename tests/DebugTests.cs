// The testers' tools: the map's and the battle's debug panels (PauseMenu.DebugLogEntry shows them) and DEBUGTOOLS1.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;
using Object = UnityEngine.Object;

public class DebugTests
{
    static ProgressManager Run => ProgressManager.instance;

    // A new run from the main menu, on its map.
    static Play NewRun()
    {
        var play = new Play();
        play.Do("MainMenu.NewGameButtonPressed", "NewGameMenu.StartGame");
        return play;
    }

    [Fact]
    public void MapPanelGivesGoldAndTeachesTheTeamTheChosenSkill()
    {
        using var play = NewRun();
        Assert.Contains("[Screen] DebugContainer opened", play.Do("PauseMenu.DebugLogEntry"));

        play.Do("MapSceneManager.DebugGetGold");
        Assert.Equal(10000, Run.PlayerTotalGold);
        Assert.Contains("GoldCounter: 10000", play.Do("texts"));

        // The dropdown lists every skill; picking the fourth teaches it to each team member.
        play.Do("MapSceneManager.DebugActivateSkillDropdown");
        var dropdown = MapSceneManager.instance.DebugSkillSelection;
        Assert.True(dropdown.gameObject.activeSelf);
        Assert.Equal(GlobalSkillList.instance.AllSkills.Count, dropdown.options.Count);
        var skill = GlobalSkillList.instance.AllSkills[3];
        play.Do("MapSceneManager.DebugLearnSkill 3");
        Assert.Contains(Run.PlayerTeam[0].Skills, s => s.ID == skill.ID);
        Assert.False(dropdown.gameObject.activeSelf);
    }

    // The map panel's travel mode takes the party to a fight; the battle starts and its panel is shown.
    static Play InBattle()
    {
        var play = NewRun();
        var fight = Object.FindObjectsOfType<MapDot>().OrderBy(d => d.GetInstanceID()).First(d => d.DotType == MapDotType.Fight && d.RowIndex > 0);
        play.Do("MapSceneManager.ToggleDebugTravelingMode", At(fight) + ".OnPointerClick", "BattlePreviewManager.StartFight");
        Assert.Contains("[Screen] DebugContainer opened", play.Do("PauseMenu.DebugLogEntry"));
        return play;
    }

    [Fact]
    public void BattlePanelWinEndsTheBattle()
    {
        using var play = InBattle();

        string end = play.Do("BattleSceneManager.DebugWin");
        Assert.Contains("Battle end called", end);
        Assert.Contains("[Screen] VictoryBadge opened", end);
        Assert.Equal(1, Run.FightsWon);
        Assert.Equal(1, PlayerLifetimeStats.instance.LifetimeBattleVictories);
        Assert.Contains("[Scene] Map", play.Do("UIBattleEndScreen.LeaveButtonClicked"));
        Assert.Equal(0, Run.FightsLostThisMap);
    }

    [Fact]
    public void BattlePanelSkillsHitWhereAimed()
    {
        using var play = InBattle();
        var me = UnitBattleManager.instance.ListOfTeams[0][0];
        var enemy = Assert.Single(UnitBattleManager.instance.ListOfTeams[1]);

        // Water on the tile right of the unit: the skill's selector starts on the unit and moves with the arrows.
        play.Do("BattleSceneManager.DebugSpawnWater", "PlayerInputReceiver.MoveRight started", "PlayerInputReceiver.Confirm started");
        var water = Object.FindObjectsOfType<DynamicTile>().Single();
        Assert.Equal(DynamicTileType.Water, water.type);
        Assert.Equal(me.transform.position + Vector3.right, water.transform.position);

        // A knockout on the enemy clicked (the only one): the battle is won.
        string log = play.Do("BattleSceneManager.DebugKill", At(enemy) + ".OnPointerClick");
        Assert.True(enemy.Dead);
        Assert.Contains("[Screen] VictoryBadge opened", log);
    }
}
