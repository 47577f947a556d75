// The battle: a new run's first fight played as a player does it (keys, clicks), the enemy's turns, its end and the way back to the map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Play;
using Object = UnityEngine.Object;

public class BattleTests
{
    static TurnHandler Turns => TurnHandler.instance;
    static ProgressManager Run => ProgressManager.instance;
    static Unit Foe => UnitBattleManager.instance.AliveUnitsInGame.First(u => u.Team == 1);

    // A new run (debug mode switched on in the options first, if asked), the starting chest taken, the lines on the map
    // (a tester's tools), then the first fight dot's preview and its Fight button: the intro has played and the
    // player's unit has the first turn. The lines in the new-game menu, if given, come before its start button.
    static Play FirstFight(bool debugmode, params string[] onMap) => FirstFight(new Play(), debugmode, onMap);

    static Play FirstFight(Play play, bool debugmode, string[] onMap, params string[] inNewGameMenu)
    {
        if (debugmode)
            play.Do("MainMenu.OptionsButtonPressed", "OptionsMenu.ToggleAdvancedGameplayOptions", "OptionsMenu.DebugToggle.OnPointerClick", "OptionsMenu.ToggleOptionsMenu");
        play.Do("MainMenu.NewGameButtonPressed");
        play.Do(inNewGameMenu);
        play.Do("NewGameMenu.StartGame", "TreasureChest.OpenChest");
        play.TakeAll();
        play.Do(onMap);
        var fight = MapSceneManager.instance.DotsPlayerCanTravelTo.First(d => d.DotType == MapDotType.Fight);
        Assert.Contains("[Scene] Battle", play.Do(At(fight) + ".OnPointerClick", "BattlePreviewManager.StartFight"));
        Assert.Equal(TurnState.HumanPlayerCanAct, Turns.CurrentTurnState);
        Assert.Equal(1, Turns.TurnNumber);
        Assert.Equal(0, Turns.UnitWithTurn.Team);
        return play;
    }

    static Vector2Int Tile(Unit u) => Vector2Int.RoundToInt(u.transform.position);

    static int Apart(Unit a, Unit b) { var d = Tile(a) - Tile(b); return Math.Max(Math.Abs(d.x), Math.Abs(d.y)); }

    // The key a player presses to step toward the enemy (diagonals included); next to it, the step is an attack.
    static string StepToward(Unit foe)
    {
        var d = Tile(foe) - Tile(Turns.UnitWithTurn);
        string[] keys = { "MoveLeftDown", "MoveDown", "MoveRightDown", "MoveLeft", "MovePass", "MoveRight", "MoveLeftUp", "MoveUp", "MoveRightUp" };
        return "PlayerInputReceiver." + keys[(Math.Sign(d.y) + 1) * 3 + Math.Sign(d.x) + 1] + " started";
    }

    // The enemy's HP and what the screen shows at the last frame of the player's turn (the enemy acts after it).
    class PlayersTurn : MonoBehaviour
    {
        public GameHost Host;
        public Unit Me, Foe;
        public int Turn, Hp;
        public List<string> Texts;
        void Update() { if (TurnHandler.instance.UnitWithTurn == Me && TurnHandler.instance.TurnNumber == Turn) { Hp = Foe.CharacterDetails.CurrentHP; Texts = Host.Texts(); } }
    }

    static JObject Saved(Play play) => JObject.Parse(File.ReadAllText(Path.Combine(play.SaveDir, "Data.es3")));

    [Fact]
    public void BumpingIntoTheEnemyHitsItForTheDamageTheCombatLogShows()
    {
        // Debug mode (no computer opponent, 12 moves a turn): the enemy waits across the arena.
        using var play = FirstFight(true);
        var me = Turns.UnitWithTurn;
        var foe = Foe;
        for (int i = 0; i < 12 && Apart(me, foe) > 1; i++) play.Do(StepToward(foe));
        Assert.Equal(1, Apart(me, foe));
        Assert.Same(me, Turns.UnitWithTurn);

        int turn = Turns.TurnNumber, hp = foe.CharacterDetails.CurrentHP, entries = play.Host.Texts().Count(t => t.StartsWith("TextEntryPrefab"));
        var seen = new GameObject("Watch").AddComponent<PlayersTurn>();
        seen.Host = play.Host; seen.Me = me; seen.Foe = foe; seen.Turn = turn;
        play.Do(StepToward(foe));
        Assert.True(seen.Hp < hp);
        // The log entries the attack added name the enemy with what it lost (the hit, and a knockback's collision if
        // any); a unit knocked out is put at 0.
        var logged = seen.Texts.Where(t => t.StartsWith("TextEntryPrefab")).Skip(entries).ToList();
        Assert.Contains(logged, t => t.Contains(me.CharacterDetails.CharName) && t.Contains(foe.CharacterDetails.CharName));
        int shown = logged.Sum(t => Regex.Matches(t, @">-(\d+)<").Sum(m => int.Parse(m.Groups[1].Value)));
        if (foe.Dead) Assert.True(shown >= hp);
        else Assert.Equal(hp - shown, seen.Hp);
        // The attack spent the turn: the enemy has it now, or the battle is won.
        Assert.True(Turns.UnitWithTurn == foe || foe.Dead);
    }

    [Fact]
    public void TheEnemyTakesItsTurnByItselfAndHandsTheNextTurnBack()
    {
        using var play = FirstFight(false);
        var me = Turns.UnitWithTurn;
        var foe = Foe;
        var at = Tile(foe);
        int hp = me.CharacterDetails.CurrentHP;

        play.Do("PlayerInputReceiver.MovePass started");
        Assert.Equal(2, Turns.TurnNumber);
        Assert.Equal(TurnState.HumanPlayerCanAct, Turns.CurrentTurnState);
        Assert.Same(me, Turns.UnitWithTurn);
        // It walked, used one of its skills (now cooling down) or hit the player.
        var skills = foe.CharacterDetails.Skills.Append(foe.CharacterDetails.RacialSkill).Where(s => s);
        Assert.True(Tile(foe) != at || skills.Any(s => s.CurrentCooldown > 0) || me.CharacterDetails.CurrentHP < hp);
    }

    [Fact]
    public void WinningShowsTheVictoryAndLeavingTakesTheOutcomeBackToTheMap()
    {
        // Debug mode: the enemy's turns are the player's to pass.
        using var play = FirstFight(true);
        int fightDot = Run.VisitedMapDots.Last();
        var me = Turns.UnitWithTurn.CharacterDetails;
        var foe = Foe;
        string log = "";
        for (int i = 0; i < 40 && !foe.Dead && Turns.CurrentTurnState == TurnState.HumanPlayerCanAct; i++)
            log += play.Do(Turns.UnitWithTurn == foe ? "PlayerInputReceiver.MovePass started" : StepToward(foe));
        Assert.Contains("Player won", log);
        Assert.Contains("[Screen] VictoryBadge opened", log);
        Assert.Equal(1, Run.FightsWon);
        Assert.Equal((int)GameEndResult.Victory, Run.LastFightOutcome);
        Assert.Equal(1, PlayerLifetimeStats.instance.LifetimeBattleVictories);
        Assert.Equal(1, me.TotalWins);
        Assert.Equal(1, me.TotalKnockouts);
        Assert.True(me.CurrentXP > 0 || me.CharacterLevel > 1);

        // The reward chest first; the leave button comes after it.
        var screen = UIBattleSceneManager.instance.GetComponent<UIBattleEndScreen>();
        Assert.False(screen.EndLeaveButton.gameObject.activeSelf);
        play.Do("TreasureChest.OpenChest", "TreasureChest.SkipButtonPressed");
        Assert.True(screen.EndLeaveButton.gameObject.activeSelf);

        Assert.Contains("[Scene] Map", play.Do("UIBattleEndScreen.LeaveButtonClicked"));
        Assert.Equal(fightDot, MapSceneManager.instance.CurrentDot.DotID);
        Assert.Equal(1, (int)Saved(play)["FightsWon"]);
        Assert.Equal(0, Run.FightsLostThisMap);
    }

    [Fact]
    public void AtGloryLevel13TheEnemyStartsTheFightBuffedAndTheTeamDebuffed()
    {
        // A profile that has won glory level 12; the new run raised to level 13, which holds every lower level's effects.
        using var play = new Play();
        File.WriteAllText(Path.Combine(play.SaveDir, "Profile.es3"), "{\"PlayerProgressLevel\": 10, \"HighestGloryLevelWon\": 12}");
        play.Host.Start(play.SaveDir);
        FirstFight(play, false, new string[0], Enumerable.Repeat("NewGameMenu.AdditionalGlory.ScrollUp", 12).ToArray());
        Assert.Equal(13, Run.GloryLevel);
        Assert.Contains(Foe.ActiveBuffs, b => !b.Debuff);
        Assert.Contains(Turns.UnitWithTurn.ActiveBuffs, b => b.Debuff);
    }

    [Fact]
    public void TheTurnLimitEndsTheBattleInATieThatCountsNoLoss()
    {
        // Debug mode: no computer opponent, so both sides pass every turn.
        using var play = FirstFight(true);
        string log = "";
        for (int i = 0; i < 60 && Turns.CurrentTurnState == TurnState.HumanPlayerCanAct; i++) log += play.Do("PlayerInputReceiver.MovePass started");
        Assert.Contains("Player tied", log);
        Assert.Contains("[Screen] TieBadge opened", log);
        Assert.Equal(21, Turns.TurnNumber);
        Assert.Equal(1, Run.FightsTied);
        Assert.Equal(0, Run.FightsLost);
        Assert.Equal(1, PlayerLifetimeStats.instance.LifetimeBattleTies);

        string map = play.Do("UIBattleEndScreen.LeaveButtonClicked");
        Assert.Contains("[Scene] Map", map);
        Assert.DoesNotContain("LossIndicator opened", map);
        Assert.Equal(0, Run.FightsLostThisMap);
    }

    [Fact]
    public void WallsAndSkillsOnCooldownRefuseTheCommand()
    {
        // Debug mode: the enemy's turn is the player's to pass.
        using var play = FirstFight(true, "DEBUGTOOLS1.GiveUnitSkill 0 Guard");
        var me = Turns.UnitWithTurn;
        var guard = me.CharacterDetails.Skills[0];

        // From the spawn one step down is the last row; the next is the wall: nothing moves, no move is spent.
        play.Do("PlayerInputReceiver.MoveDown started");
        var at = Tile(me);
        int moves = me.MovesLeft;
        play.Do("PlayerInputReceiver.MoveDown started");
        Assert.Equal(at, Tile(me));
        Assert.Equal(moves, me.MovesLeft);
        Assert.Same(me, Turns.UnitWithTurn);

        // Guard aimed at itself and confirmed: its cooldown starts and the turn goes round.
        play.Do("PlayerInputReceiver.Skill1 started", "PlayerInputReceiver.MoveUp started", "PlayerInputReceiver.Confirm started");
        Assert.True(guard.CurrentCooldown > 0);
        Assert.Same(Foe, Turns.UnitWithTurn);
        play.Do("PlayerInputReceiver.MovePass started");
        Assert.Equal(2, Turns.TurnNumber);
        Assert.Same(me, Turns.UnitWithTurn);
        // While it cools down its key arms nothing.
        play.Do("PlayerInputReceiver.Skill1 started");
        Assert.Null(SkillController.instance.CurrentlyActiveSkill);
        Assert.False(UnitTargetingVisualizer.instance.TargetingActive);
    }
}
