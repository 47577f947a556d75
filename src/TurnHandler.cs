/*
 * Runs a turn-based battle as a state machine that Update advances one step per frame according to
 * CurrentTurnState. CreateTurnOrder builds the TurnOrder list and its portraits. Each global turn
 * then deals turns to the listed units by UnitTurnIndex, ends each unit's turn in two steps, and
 * loops back through EndGlobalTurn until a team is wiped out or the turn limit passes. Delayed
 * transitions go through ChangeStateWithDelay, which waits for important animations to finish, and
 * PhaseChangeOnGoing allows only one pending change at a time. GameShouldEnd holds the outcome,
 * and states whose integer value is 100 or more are treated as final, so later changes to lower
 * states are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using Febucci.UI;
using Steamworks;
using I2.Loc;
using TMPro;
using DG.Tweening;

/// <summary>
/// Holds the battle's turn state. Public methods such as AfterMoveActions,
/// AfterUnitActionActivities and PassTurn change CurrentTurnState directly, and Update reacts to
/// the new state on the next frame.
/// </summary>
public class TurnHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; any later duplicate destroys its own GameObject.
    /// </summary>
    public static TurnHandler instance;

    /// <summary>
    /// Global turn counter, incremented at the start of each global turn; it is 0 before the first
    /// one, so the first global turn is 1.
    /// </summary>
    public int TurnNumber;
    /// <summary>
    /// Incremented for every dealt unit turn and raised by 100 at each global turn end, so each
    /// dealt turn gets a different value; it is passed to AI.StartAITurn together with the unit.
    /// </summary>
    public int RollingUnitTurnID = 0;
    /// <summary>
    /// Index into TurnOrder of the unit to deal next; reset to 0 at each global turn end and forced
    /// back to 0 in DealPlayerTurn if it falls out of range.
    /// </summary>
    public int UnitTurnIndex;
    /// <summary>
    /// Last playable global turn, set to 20 in Start. Both the warning at MaxTurnLimit - 4 and the
    /// tie after MaxTurnLimit derive from it.
    /// </summary>
    public int MaxTurnLimit;
    /// <summary>
    /// Outcome code: 0 while the battle runs, 1 victory, 2 defeat, 3 tie, as mapped in the GameEnd
    /// state.
    /// </summary>
    public int GameShouldEnd;
    /// <summary>
    /// Units in the order they act within a global turn; the portrait children of TurnOrderTracker
    /// are kept in the same order.
    /// </summary>
    public List<Unit> TurnOrder = new List<Unit>();
    /// <summary>
    /// Unit currently holding the turn; null between global turns.
    /// </summary>
    public Unit UnitWithTurn;
    public TurnState CurrentTurnState;
    /// <summary>
    /// True while a ChangeStateWithDelay coroutine is pending; a second call made during that time
    /// is dropped.
    /// </summary>
    public bool PhaseChangeOnGoing;

    /// <summary>
    /// Read from ProgressManager in Start. When set, team 1 acts first and taunts appear on fixed
    /// global turns.
    /// </summary>
    bool FinalBoss;

    

    //When spawning units always add method here to create visual list
    public GameObject TurnOrderPortraitPrefab;
    /// <summary>
    /// Parent for the turn order portraits; the sibling order of its children shows the turn order.
    /// </summary>
    public Transform TurnOrderTracker;

    private void Awake()
    {
        //If instance variable is empty, put script instance there. Otherwise delete the script and log a warning
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of TurnHandler");
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// Resets the counters and caches the final-boss flag. CreateTurnOrder reads FinalBoss, so it
    /// has to run after Start for team 1 to be moved to the front.
    /// </summary>
    void Start()
    {
        UnitTurnIndex = 0;
        TurnNumber = 0;
        RollingUnitTurnID = 0;
        MaxTurnLimit = 20;

        if (ProgressManager.instance.IsThisFinalBossFight())
        {
            FinalBoss = true;
        }
        else
        {
            FinalBoss = false;
        }
    }

    /// <summary>
    /// Interleaves the teams round-robin: for each slot index i, every team in
    /// ghostStyleTeamNumberList order contributes its i-th unit. For teams of sizes 3 and 2 in
    /// order [0, 1], the result is T0[0], T1[0], T0[1], T1[1], T0[2]. Null units and units flagged
    /// Object are skipped, and each added unit gets a freshly instantiated portrait. TurnOrder is
    /// appended to, not cleared.
    /// </summary>
    public void CreateTurnOrder()
    {
        // The longest team's length decides how many slot rounds the loop below runs.
        int MaxUnitsInTeams = 0;
 
        List<int> ghostStyleTeamNumberList = new List<int>();
        int TeamCounter = 0;
        foreach (List<Unit> team in UnitBattleManager.instance.ListOfTeams)//there needs to be team numbers defined
        {
            ghostStyleTeamNumberList.Add(TeamCounter);
            TeamCounter++;

            if (team.Count > MaxUnitsInTeams)
            {
                MaxUnitsInTeams = team.Count;
            }
        }

        // The team start order is shuffled only when the setting is on and more than one map node
        // has been visited; otherwise team 0 always starts.
        if (GlobalVariables.RandomizeTeamStartOrder && ProgressManager.instance.MapNodesVisited > 1)
        {
            HelperMethods.Shuffle(ghostStyleTeamNumberList);
        }

        // Rebuilds the order with team 1 in front and the other teams in their current, possibly
        // shuffled, order; for example [2, 0, 1] becomes [1, 2, 0].
        if (FinalBoss)
        {
            List<int> NewGhostStyleTeamNumberList = new List<int>();
            NewGhostStyleTeamNumberList.Add(1);
            foreach (int number in ghostStyleTeamNumberList)
            {
                if (number != 1)
                {
                    NewGhostStyleTeamNumberList.Add(number);
                }
            }
            ghostStyleTeamNumberList = NewGhostStyleTeamNumberList;
        }

        for (int i = 0; i < MaxUnitsInTeams; i++)
        {
            foreach(int number in ghostStyleTeamNumberList)
            {
                // Shorter teams have no unit at this slot; Count >= i + 1 is the bounds check for
                // index i.
                if (UnitBattleManager.instance.ListOfTeams[number].Count >= (i+1))
                {
                    Unit SpecificUnit = UnitBattleManager.instance.ListOfTeams[number][i];
                    if (SpecificUnit != null && !SpecificUnit.Object)
                    {
                        TurnOrder.Add(SpecificUnit);
                        TurnOrderPortrait portrait = Instantiate(TurnOrderPortraitPrefab, TurnOrderTracker).GetComponent<TurnOrderPortrait>();
                        SpecificUnit.TurnOrderPortrait = portrait;
                        portrait.unit = SpecificUnit;
                        portrait.InitializePortrait();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends a unit joining mid-battle to the end of TurnOrder with a new portrait, so it acts
    /// after every unit already listed; the tracker panel is then rescaled for the extra portrait.
    /// </summary>
    public void AddUnitToTurnOrder(Unit unit)
    {
        TurnOrder.Add(unit);

        TurnOrderPortrait portrait = Instantiate(TurnOrderPortraitPrefab, TurnOrderTracker, false).GetComponent<TurnOrderPortrait>();
        unit.TurnOrderPortrait = portrait;
        portrait.unit = unit;
        portrait.InitializePortrait();
        UIBattleSceneManager.instance.AdjustTurnTrackerPanelScaleAsNeeded();
    }

    /// <summary>
    /// Puts a unit back at the end of TurnOrder, reusing its existing portrait, which is moved to
    /// the last sibling slot so the tracker keeps matching the list order.
    /// </summary>
    public void RestoreUnitTurnOrderPortrait(Unit unit)
    {
        TurnOrder.Add(unit);
        unit.TurnOrderPortrait.transform.SetAsLastSibling();
        unit.TurnOrderPortrait.PlayAnimation(4);
    }

    /// <summary>
    /// Units not in TurnOrder are ignored. The portrait animation plays for any listed unit, but
    /// the unit holding the turn stays in the list: EndPlayerTurnStep2 looks up its index to find
    /// the next unit and removes it there if it is dead.
    /// </summary>
    public void RemoveUnitFromTurnOrder(Unit unit)
    {
        if (!TurnOrder.Contains(unit))
        {
            return;
        }

        unit.TurnOrderPortrait.PlayAnimation(3);

        if (unit == UnitWithTurn)
            return;

        TurnOrder.Remove(unit);
    }

    /// <summary>
    /// One state step per frame. Cases that return early leave the state unchanged, so the same
    /// case runs again on the next frame. States without a case, such as Wait, HumanPlayerCanAct
    /// and GameEndAftermath, do nothing here and are left only through coroutines or outside calls.
    /// </summary>
    void Update()
    {
        switch (CurrentTurnState)
        {
            case TurnState.GameStart:
                // Debug mode skips the intro and starts the first global turn at once; otherwise
                // the machine parks in Wait while the intro shows. The AI start tasks run in both
                // cases.
                if (PlayerPreferences.instance.Debugmode)
                {
                    AudioManager.instance.PlayMusic("Battle");
                    ChangeStateImmediately(TurnState.StartGlobalTurn);
                }
                else
                {
                    UIBattleSceneManager.instance.ShowBattleIntro();
                    ChangeStateImmediately(TurnState.Wait);
                }
                AI.instance.AIBattleStartTasks();
                break;
            case TurnState.StartGlobalTurn:
                // Each of these return checks works as a guard, retrying the whole case on the
                // next frame until dynamic tile processing and important animations are done.
                if (BattleMapManager.instance.DynamicTileEndProcessingOnGoing)
                    return;
                while (AnimationController.instance.AreThereImportantAnimationsRunning())
                    return;

                //Process Unit Death effects if any left
                if (UnitBattleManager.instance.UnitDeathEffectsToActivate.Count > 0)
                {
                    StartCoroutine(UnitBattleManager.instance.ActivateUnitDeathEffects());
                }

                //wait a bit for the unit death effects to register
                while (AnimationController.instance.AreThereImportantAnimationsRunning())
                    return;

                // Units queued for removal are destroyed before the new global turn begins, so
                // they are gone from the team lists first.
                RemoveRemovableUnits();

                // With MaxTurnLimit 20, turns 1 to 20 are logged and played. Turn 16 shows the
                // warning, leaving turns 16 through 20. Turn 20 shows the final-turn notice, and
                // turn 21 ends the battle as a tie without dealing any unit turn.
                TurnNumber++;
                if(TurnNumber <= MaxTurnLimit)
                { 
                    CombatLog.instance.ToggleChildStatus(false);
                    CombatLog.instance.CreateLogForCustomEntry("<color=grey>" + LocalizationManager.GetTranslation("EXTRAS/TurnStart", true, 0, true, false, null, null, true).Replace("<NUMBER>", TurnNumber.ToString()) + "</color>");
                }
                UIBattleSceneManager.instance.UpdateGlobalTurnVisuals(TurnNumber, MaxTurnLimit);

                // Seconds to hold in Wait before the first unit of this global turn is dealt, so
                // notifications and taunts can be read. A taunt adds 4.7 to whatever the
                // notification set, so a turn with both would wait 6.7 seconds.
                float delay = 0;
                if (TurnNumber == MaxTurnLimit-4)
                {
                    delay = 2;
                    Notifications.instance.ShowNotification(Camera.main.ViewportToScreenPoint(new Vector3(0.5f, 0.6f, 0)), LocalizationManager.GetTranslation("BATTLE.NOTIFICATION/FiveTurns", true, 0, true, false, null, null, true));
                }
                else if(TurnNumber == MaxTurnLimit)
                {
                    delay = 2;
                    Notifications.instance.ShowNotification(Camera.main.ViewportToScreenPoint(new Vector3(0.5f, 0.6f, 0)), LocalizationManager.GetTranslation("BATTLE.NOTIFICATION/FinalTurn", true, 0, true, false, null, null, true));
                }
                else if (TurnNumber > MaxTurnLimit)
                {
                    Notifications.instance.ShowNotification(Camera.main.ViewportToScreenPoint(new Vector3(0.5f, 0.6f, 0)), LocalizationManager.GetTranslation("BATTLE.NOTIFICATION/OutOfTurns", true, 0, true, false, null, null, true));
                    // Running out of turns records a tie. The GameEnd state can still replace it
                    // if CheckForGameEnd finds a wiped-out team.
                    GameShouldEnd = 3;
                    ChangeStateImmediately(TurnState.GameEnd);
                    break;
                }

                // Tutorial tips are tied only to global turns 1, 2 and 6.
                if(PlayerPreferences.instance.LatestTutorialEnabled)
                {
                    if(TurnNumber == 1)
                    {
                        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.16f, 0.79f), TutorialCategory.Battle, 0, 1);
                        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.63f, 0.6f), TutorialCategory.Battle, 1, 2);
                    }
                    else if(TurnNumber == 2)
                    {
                        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.18f, 0.78f), TutorialCategory.Battle, 2, 0.5f);
                    }
                    else if (TurnNumber == 6)
                    {
                        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.62f, 0.41f), TutorialCategory.Battle, 9, 0.5f);
                    }
                }

                // On the final boss fight, taunts on turns 1, 2, 5, 9, 12, 15 and 19 each use a
                // different localization key, placed at the chosen unit's screen position.
                if (FinalBoss)
                {
                    // Counter becomes the index of the first unit in team 1 with Race 113, and the
                    // taunts are anchored to that unit. If no such unit exists, Counter equals the
                    // team size and no taunt is shown.
                    int Counter = 0;
                    foreach (Unit emperor in UnitBattleManager.instance.ListOfTeams[1])
                    {
                        if (emperor.Race == 113)
                            break;

                        Counter++;
                    }

                    if (Counter >= UnitBattleManager.instance.ListOfTeams[1].Count)
                    {
                        // No unit remains to anchor the taunts.
                    }
                    else if (TurnNumber == 1)
                    {
                        TextTaunts.instance.ShowTaunt(Camera.main.WorldToScreenPoint(UnitBattleManager.instance.ListOfTeams[1][Counter].transform.position), Vector2.zero, LocalizationManager.GetTranslation("TAUNTS/Emperor_FinalFight_0", true, 0, true, false, null, null, true), TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor), 0.7f, 5, 1);
                        delay += 4.7f;
                    }
                    else if (TurnNumber == 2)
                    {
                        TextTaunts.instance.ShowTaunt(Camera.main.WorldToScreenPoint(UnitBattleManager.instance.ListOfTeams[1][Counter].transform.position), Vector2.zero, LocalizationManager.GetTranslation("TAUNTS/Emperor_FinalFight_1", true, 0, true, false, null, null, true), TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor), 0.7f, 5, 1);
                        delay += 4.7f;
                    }
                    else if (TurnNumber == 5)
                    {
                        TextTaunts.instance.ShowTaunt(Camera.main.WorldToScreenPoint(UnitBattleManager.instance.ListOfTeams[1][Counter].transform.position), Vector2.zero, LocalizationManager.GetTranslation("TAUNTS/Emperor_FinalFight_2", true, 0, true, false, null, null, true), TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor), 0.7f, 5, 1);
                        delay += 4.7f;
                    }
                    else if (TurnNumber == 9)
                    {
                        TextTaunts.instance.ShowTaunt(Camera.main.WorldToScreenPoint(UnitBattleManager.instance.ListOfTeams[1][Counter].transform.position), Vector2.zero, LocalizationManager.GetTranslation("TAUNTS/Emperor_FinalFight_3", true, 0, true, false, null, null, true), TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor), 0.7f, 5, 1);
                        delay += 4.7f;
                    }
                    else if (TurnNumber == 12)
                    {
                        TextTaunts.instance.ShowTaunt(Camera.main.WorldToScreenPoint(UnitBattleManager.instance.ListOfTeams[1][Counter].transform.position), Vector2.zero, LocalizationManager.GetTranslation("TAUNTS/Emperor_FinalFight_4", true, 0, true, false, null, null, true), TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor), 0.7f, 5, 1);
                        delay += 4.7f;
                    }
                    else if (TurnNumber == 15)
                    {
                        TextTaunts.instance.ShowTaunt(Camera.main.WorldToScreenPoint(UnitBattleManager.instance.ListOfTeams[1][Counter].transform.position), Vector2.zero, LocalizationManager.GetTranslation("TAUNTS/Emperor_FinalFight_5", true, 0, true, false, null, null, true), TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor), 0.7f, 5, 1);
                        delay += 4.7f;
                    }
                    else if (TurnNumber == 19)
                    {
                        TextTaunts.instance.ShowTaunt(Camera.main.WorldToScreenPoint(UnitBattleManager.instance.ListOfTeams[1][Counter].transform.position), Vector2.zero, LocalizationManager.GetTranslation("TAUNTS/Emperor_FinalFight_6", true, 0, true, false, null, null, true), TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor), 0.7f, 5, 1);
                        delay += 4.7f;
                    }
                }

                // A positive delay goes through ChangeStateWithDelay, which also waits for
                // important animations; with no delay, the first unit is dealt on the next frame.
                if (delay > 0)
                {
                    ChangeStateImmediately(TurnState.Wait);
                    StartCoroutine(ChangeStateWithDelay(delay, TurnState.DealPlayerTurn));
                }
                else
                    ChangeStateImmediately(TurnState.DealPlayerTurn);
                break;
            // Deals the turn to TurnOrder[UnitTurnIndex]. An out-of-range index is logged and
            // reset to 0, and the clamp then keeps the lookup inside the list.
            case TurnState.DealPlayerTurn:

                MakeSureAllUnitsAreWithinArena();
                CombatLog.instance.ToggleChildStatus(false);

                //Checks
                if (UnitTurnIndex >= TurnOrder.Count)
                {
                    Debug.LogWarning("!!! TRIED TO GIVE TURN TO TOO HIGH INDEX");
                    UnitTurnIndex = 0;
                }
                else if (UnitTurnIndex < 0)
                {
                    Debug.LogWarning("!!! TRIED TO GIVE TURN TO BELOW ZERO INDEX");
                    UnitTurnIndex = 0;
                }

                UnitWithTurn = TurnOrder[Mathf.Clamp(UnitTurnIndex, 0, TurnOrder.Count - 1)];
                // Bumped before the dead check, so even a skipped turn uses up an ID.
                RollingUnitTurnID++;

                // A dead unit does not act. It goes straight to EndPlayerTurnStep1, whose dead
                // branch hands over to step 2, where the unit is removed from TurnOrder.
                if (UnitWithTurn.Dead)
                {
                    Debug.LogWarning("DEAD UNIT BEING DEALT A TURN!");
                    ChangeStateImmediately(TurnState.EndPlayerTurnStep1);
                    break;
                }

                //Handle turn initialization
                UnitWithTurn.PerformNewTurnActionsForUnit();
                UIBattleSceneManager.instance.UpdateUnitTurnStartUI(UnitWithTurn);
                // Dynamic tiles under the unit's rounded position fire their start-of-turn
                // effects. This and PerformNewTurnActionsForUnit run before the stun check, so a
                // stunned unit still receives them.
                foreach (DynamicTile tile in BattleMapManager.instance.GetDynamicTilesOnTile(Vector2Int.RoundToInt(UnitWithTurn.transform.position)))
                {
                    BattleMapManager.instance.ActivateDynamicTileOnUnit(UnitWithTurn, tile, ActivationOccasion.StartOfTurn, 1);
                }

                //Check if unit cannot move due to Stun.
                Buff StunBuff = UnitWithTurn.IsThisUnitStunned();
                // A stunned unit shows, plays and logs the stun, then ends its turn without acting
                // after one second plus any wait for animations.
                if (StunBuff)
                {
                    ChangeStateImmediately(TurnState.Wait);
                    StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BUFF/" + StunBuff.ID), "buffActivation", UnitWithTurn.transform.position, UnitWithTurn.gameObject));
                    UnitWithTurn.ActivateAnimationForSpecialOccasionBuff(StunBuff);
                    AudioManager.instance.PlayEffect(StunBuff.ActivationSFX, 1);
                    CombatLog.instance.SpecialBuffActivation(StunBuff, UnitWithTurn);

                    StartCoroutine(ChangeStateWithDelay(1, TurnState.EndPlayerTurnStep1));
                    break;
                }

                // AI turns park in Wait and hand control to AI.StartAITurn with the current
                // RollingUnitTurnID. A Berserk buff is only announced here, with text, a log entry
                // and a sound.
                if (UnitWithTurn.AIControlled)
                {
                    Buff BerserkBuff = UnitWithTurn.DoesUnitHaveThisBuff(BuffEffect.Berserk);
                    if(BerserkBuff)
                    {
                        StartCoroutine(FloatingCombatText.instance.NewFloatingText(BerserkBuff.GetName(), "buffActivation", UnitWithTurn.transform.position, UnitWithTurn.gameObject));
                        CombatLog.instance.SpecialBuffActivation(BerserkBuff, UnitWithTurn);
                        AudioManager.instance.PlayEffect(BerserkBuff.ActivationSFX, 1);
                    }

                    UIBattleSceneManager.instance.UpdateMoveCounter(UnitWithTurn.MovesLeft);

                    ChangeStateImmediately(TurnState.Wait);
                    ArrowHub.instance.DisableAllArrows();
                    AI.instance.StartAITurn(UnitWithTurn, RollingUnitTurnID);
                }
                else
                {
                    UIBattleSceneManager.instance.UpdateMoveCounter(UnitWithTurn.MovesLeft);
                    // Human turns pass through the pre-check state, so a unit that has died in the
                    // meantime ends its turn instead of acting.
                    ChangeStateImmediately(TurnState.HumanPlayerCanActPreCheck);
                }
                break;
            // Runs before each human action, including after every move through
            // AfterUnitActionActivities, then parks in HumanPlayerCanAct, which has no case here.
            case TurnState.HumanPlayerCanActPreCheck:
                if (UnitWithTurn.Dead)
                {
                    ChangeStateImmediately(TurnState.EndPlayerTurnStep1);
                    break;
                }
                UnitBeforeActionTasks(true);
                ChangeStateImmediately(TurnState.HumanPlayerCanAct);
                break;
            // Only parks the machine in Wait. A human-controlled unit here is logged as an error
            // but not stopped.
            case TurnState.ContinueAITurn:
                if(!UnitWithTurn.AIControlled)
                {
                    Debug.LogError("Trying to continue human player turn with AI");
                }
                ChangeStateImmediately(TurnState.Wait);
                break;
            // TurnsLeft drops by one for every ended turn, dead units included.
            case TurnState.EndPlayerTurnStep1:
                CombatLog.instance.ToggleChildStatus(false);
                UnitTargetingVisualizer.instance.ClearTargeting();
                UnitWithTurn.TurnsLeft--;
                if (!UnitWithTurn.Dead)
                {
                    foreach (DynamicTile tile in BattleMapManager.instance.GetDynamicTilesOnTile(Vector2Int.RoundToInt(UnitWithTurn.transform.position)))
                    {
                        BattleMapManager.instance.ActivateDynamicTileOnUnit(UnitWithTurn, tile, ActivationOccasion.EndOfPlayerTurn, 1);
                    }

                    // A living unit parks in Wait while its turn-end effects run. In this class,
                    // only the dead branch moves directly to EndPlayerTurnStep2.
                    ChangeStateImmediately(TurnState.Wait);
                    StartCoroutine(UnitWithTurn.ActivateTurnEndEffects());
                }
                else
                {
                    ChangeStateImmediately(TurnState.EndPlayerTurnStep2);
                    break;
                }
                break;
            // Waits for important animations, then leaves the turn loop for GameEnd if an outcome
            // has been recorded.
            case TurnState.EndPlayerTurnStep2:
                while (AnimationController.instance.AreThereImportantAnimationsRunning())
                    return;

                CombatLog.instance.ToggleChildStatus(false);
                if (GameShouldEnd > 0)
                {
                    ChangeStateImmediately(TurnState.GameEnd);
                    break;
                }



                // Queued removals are also processed here, after every unit turn, not only at the
                // start of a global turn.
                RemoveRemovableUnits();

                // A unit with extra turns left is dealt again at its current index in TurnOrder,
                // before end-of-turn actions and before the index advances.
                if (UnitWithTurn.TurnsLeft > 0 && !UnitWithTurn.Dead)
                {
                    UnitTurnIndex = TurnOrder.IndexOf(UnitWithTurn);
                    ChangeStateImmediately(TurnState.DealPlayerTurn);
                    break;
                }

                // End-of-turn actions run only after the unit has no extra turns left, or has
                // died.
                UnitWithTurn.PerformEndTurnActionsForUnit();

                // If the dead unit is removed, the unit after it slides into its slot, so
                // ThisIndex is lowered by one and ThisIndex + 1 points at that unit. With [A, B,
                // C] and B dead, the list becomes [A, C], ThisIndex goes from 1 to 0, and
                // UnitTurnIndex becomes 1, which is C.
                int ThisIndex = TurnOrder.IndexOf(UnitWithTurn);
                if (UnitWithTurn.Dead)
                {
                    TurnOrder.Remove(UnitWithTurn);
                    ThisIndex--;
                }

                // After the last unit, the global turn ends: with three units and C at index 2, 2
                // + 1 >= 3 leads to EndGlobalTurn.
                if (ThisIndex + 1 >= TurnOrder.Count)
                {
                    ChangeStateImmediately(TurnState.Wait);
                    StartCoroutine(ChangeStateWithDelay(GlobalVariables.DelayAfterTurnEnd, TurnState.EndGlobalTurn));
                }
                else
                {
                    UnitTurnIndex = ThisIndex + 1;
                    ChangeStateImmediately(TurnState.Wait);
                    StartCoroutine(ChangeStateWithDelay(GlobalVariables.DelayAfterTurnEnd, TurnState.DealPlayerTurn));
                }
                break;
            // Clears the turn holder, shifts RollingUnitTurnID by 100, applies the global
            // end-of-turn tile effects and starts the next global turn from index 0.
            // StartGlobalTurn then waits until that tile processing is finished.
            case TurnState.EndGlobalTurn:
                UnitWithTurn = null;
                RollingUnitTurnID += 100;

                //Dynamic tile effects
                BattleMapManager.instance.ProcessDynamicTileGlobalEndOfTurnEffects();

                UIBattleSceneManager.instance.DisableAllUnitControlButtons();

                UnitTurnIndex = 0;
                ChangeStateImmediately(TurnState.StartGlobalTurn);
                break;
            // Waits for animations and tile processing, then checks the teams again before
            // choosing the result state. If no team is wiped out, the code set earlier, such as 3
            // from running out of turns, stays in place.
            case TurnState.GameEnd:
                while (AnimationController.instance.AreThereImportantAnimationsRunning())
                    return;

                while (BattleMapManager.instance.DynamicTileEndProcessingOnGoing)
                    return;

                CheckForGameEnd();
                if (GameShouldEnd == 3)
                {
                    ChangeStateImmediately(TurnState.Tie);
                }
                else if (GameShouldEnd == 2)
                {
                    ChangeStateImmediately(TurnState.Defeat);

                }
                else if (GameShouldEnd == 1)
                {
                    ChangeStateImmediately(TurnState.Victory);
                }
                else
                {
                    Debug.LogError("!GameEnd reached without info who won!");
                }
                break;
            // The result states assign CurrentTurnState directly instead of through
            // ChangeStateImmediately, so EndGame is called once and the machine then rests in
            // GameEndAftermath.
            case TurnState.Victory:
                Debug.Log("Player won");
                BattleSceneManager.instance.EndGame(GameEndResult.Victory);

                CurrentTurnState = TurnState.GameEndAftermath;
                break;
            case TurnState.Defeat:
                Debug.Log("Player lost");
                BattleSceneManager.instance.EndGame(GameEndResult.Defeat);

                CurrentTurnState = TurnState.GameEndAftermath;
                break;
            case TurnState.Tie:
                Debug.Log("Player tied");

                BattleSceneManager.instance.EndGame(GameEndResult.Tie);
                CurrentTurnState = TurnState.GameEndAftermath;
                break;
                default: 
                break;
        }
    }

    /// <summary>
    /// Pre-action setup that runs only when Human is true; the only call in this class passes true.
    /// </summary>
    void UnitBeforeActionTasks(bool Human)
    {
        if (Human)
        {
            UnitBattleManager.instance.CheckUnitDirections();
            UIBattleSceneManager.instance.UpdateSkillAndItemDetails(UnitWithTurn);
        }
    }

    /// <summary>
    /// Walks the removal queue backwards. Each unit is dropped from DeadUnitsInGame and from the
    /// team list indexed by its Team, and its GameObject is destroyed. The queue is then cleared.
    /// TurnOrder is not changed here, and the method ends with the null sweep of AliveUnitsInGame.
    /// </summary>
    void RemoveRemovableUnits()
    {
        if (UnitBattleManager.instance.UnitsToRemoveFromGame.Count > 0)
        {
            for (int i = UnitBattleManager.instance.UnitsToRemoveFromGame.Count - 1; i >= 0; i--)
            {
                UnitBattleManager.instance.DeadUnitsInGame.Remove(UnitBattleManager.instance.UnitsToRemoveFromGame[i]);
                UnitBattleManager.instance.ListOfTeams[UnitBattleManager.instance.UnitsToRemoveFromGame[i].Team].Remove(UnitBattleManager.instance.UnitsToRemoveFromGame[i]);
                Destroy(UnitBattleManager.instance.UnitsToRemoveFromGame[i].gameObject);
            }
            UnitBattleManager.instance.UnitsToRemoveFromGame.Clear();
        }

        MakeSureThereAreNoNullUnits();
    }

    /// <summary>
    /// Destroyed units compare equal to null under Unity's overloaded ==, so this catches units
    /// that were destroyed but never removed from AliveUnitsInGame. The list is rewritten, with a
    /// warning, only when at least one is found.
    /// </summary>
    void MakeSureThereAreNoNullUnits()
    {
        bool NullUnitFound = false;
        foreach (Unit Unit in UnitBattleManager.instance.AliveUnitsInGame)
        {
            if (Unit == null)
            {
                NullUnitFound = true;
            }
        }

        if (NullUnitFound)
        {
            Debug.LogWarning("!!! FOUND NULL UNIT DURING REMOVE REMOVABLES");
            UnitBattleManager.instance.AliveUnitsInGame.RemoveAll(unit => unit == null);
        }
    }

    /// <summary>
    /// Runs after the unit holding the turn finishes a move step. Entry tile effects come first,
    /// then step damage, bleed and heal-on-move, each passed to AttackManager.HandleAttack, and
    /// finally the follow-up decision in AfterUnitActionActivities.
    /// </summary>
    public void AfterMoveActions()
    {
        UnitBattleManager.instance.ActivateDynamicTilesUnderUnitOnEnter(UnitWithTurn, UnitWithTurn.CurrentLocation);

        //Spider debuff damage
        if (UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OneDamageEveryStep))
        {
            // Fixed damage of 1 per step, fully piercing, never critical, with no attacking unit
            // set.
            AttackDetails AttackInfo = new AttackDetails();
            AttackInfo.damage = 1;
            AttackInfo.TargetUnit = UnitWithTurn;
            AttackInfo.PreventCrit = true;
            AttackInfo.piercing = PierceType.Full;
            AttackInfo.LoggingType = CombatLogType.OmitSkillName;
            AttackInfo.HitSFX = "Debuff_Bleeding_Activation";
            AttackManager.instance.HandleAttack(AttackInfo);
        }

        // Fires only when the radius-1 square around the unit holds more than one target. The
        // attack is built from the special skill below and aimed at the unit's own tile.
        if (UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DamageSurroundingUnitsOnMove) && UnitBattleManager.instance.GetAllTargetsWithinSquare(UnitWithTurn.CurrentLocation, 1).Count > 1)
        {
            Skill SelfDamage = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1004);
            AttackDetails AttackInfo = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(SelfDamage, UnitWithTurn);
            AttackInfo.LocationBasedTargeting = true;
            AttackInfo.PreventCrit = true;
            AttackInfo.SpecialLocation = UnitWithTurn.CurrentLocation;
            AttackManager.instance.HandleAttack(AttackInfo);
        }

        //bleeding
        Buff BleedingBuff = UnitWithTurn.DoesUnitHaveThisBuff(BuffEffect.Bleed);
        if (BleedingBuff)
        {
            AttackDetails AttackInfo = new AttackDetails();
            // EffectStrength is rounded with Mathf.RoundToInt, which rounds halves to even: 2.5
            // gives 2 and 3.5 gives 4. The buff itself is passed as the attack's source.
            AttackInfo.damage = Mathf.RoundToInt(BleedingBuff.EffectStrength);
            AttackInfo.TargetUnit = UnitWithTurn;
            AttackInfo.PreventCrit = true;
            AttackInfo.piercing = PierceType.Full;
            AttackInfo.LoggingType = CombatLogType.OmitSkillName;
            AttackInfo.HitSFX = BleedingBuff.ActivationSFX;
            AttackInfo.UseBuffAsAttacker = BleedingBuff;
            AttackManager.instance.HandleAttack(AttackInfo);
        }

        //healonmove
        Buff HealOnMove = UnitWithTurn.DoesUnitHaveThisBuff(BuffEffect.HealOnMove);
        if (HealOnMove)
        {
            // Built like an attack with the unit as both attacker and target. The amount is the
            // rounded EffectStrength, and the buff animation plays afterwards.
            AttackDetails AttackInfo = new AttackDetails();
            AttackInfo.damage = Mathf.RoundToInt(HealOnMove.EffectStrength);
            AttackInfo.AttackingUnit = UnitWithTurn;
            AttackInfo.TargetUnit = UnitWithTurn;
            AttackInfo.PreventCrit = true;
            AttackInfo.LoggingType = CombatLogType.OmitSkillName;
            AttackInfo.HitSFX = HealOnMove.ActivationSFX;
            AttackManager.instance.HandleAttack(AttackInfo);
            UnitWithTurn.ActivateAnimationForSpecialOccasionBuff(HealOnMove);
        }

        //Finish moving now that other actions are completed
        AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Movement);

        AfterUnitActionActivities();
    }

    /// <summary>
    /// Decides what follows an action. If an outcome is recorded, it enters GameEnd unless the
    /// state is already final. Otherwise it parks in Wait. A living unit with turns and moves left
    /// continues: a human unit returns to the pre-check after DelayBetweenHumanMoves, while an AI
    /// unit stays in Wait. In every other case the turn ends after the default delay.
    /// </summary>
    public void AfterUnitActionActivities()
    {
        if (GameShouldEnd > 0)
        {
            if ((int)CurrentTurnState < 100)
                ChangeStateImmediately(TurnState.GameEnd);
        }
        else
        {
            ChangeStateImmediately(TurnState.Wait);
            if (!UnitWithTurn.Dead && UnitWithTurn.TurnsLeft > 0 && UnitWithTurn.MovesLeft > 0)
            {
                if (!UnitWithTurn.AIControlled)
                {
                    //Check if unit cannot move due to Stun.
                    Buff StunBuff = UnitWithTurn.IsThisUnitStunned();
                    // A stun gained during the turn ends it after one second.
                    if (StunBuff)
                    {
                        ChangeStateImmediately(TurnState.Wait);
                        StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BUFF/" + StunBuff.ID), "buffActivation", UnitWithTurn.transform.position, UnitWithTurn.gameObject));
                        CombatLog.instance.SpecialBuffActivation(StunBuff, UnitWithTurn);
                        StartCoroutine(ChangeStateWithDelay(1, TurnState.EndPlayerTurnStep1));
                    }
                    else
                    {
                        StartCoroutine(ChangeStateWithDelay(GlobalVariables.DelayBetweenHumanMoves, TurnState.HumanPlayerCanActPreCheck));
                    }
                }
            }
            else
            {
                StartCoroutine(ChangeStateWithDelay(GlobalVariables.DefaultStateTransitionWaitingTime, TurnState.EndPlayerTurnStep1));
            }
        }
    }

    /// <summary>
    /// Clamps each living unit to the tiles inside the walls and snaps it to whole coordinates.
    /// With wall corners at (0, 0) and (10, 8), the range is x 1..9 and y 1..7, so a unit at (11.4,
    /// 3.6) moves to (9, 4). Assigning the Vector2 sets z to 0. Dead units keep their rounded x and
    /// y but are moved to z 10.
    /// </summary>
    public void MakeSureAllUnitsAreWithinArena()
    {
        MakeSureThereAreNoNullUnits();

        int xMin = BattleMapManager.instance.BottomLeftWallCorner.x + 1;
        int yMin = BattleMapManager.instance.BottomLeftWallCorner.y + 1;
        int xMax = BattleMapManager.instance.TopRightWallCorner.x - 1;
        int yMax = BattleMapManager.instance.TopRightWallCorner.y - 1;
        foreach (Unit Unit in UnitBattleManager.instance.AliveUnitsInGame)
        {
            //Make sure there are no null units
            if (Unit == null)
            {
                Debug.LogWarning("! UNIT WAS NULL DURING MakeSureAllUnitsAreWithinArena");
                continue;
            }

            Vector2 UnitPosition = Unit.transform.position;
            if (UnitPosition.x < xMin)
            {
                UnitPosition.x = xMin;
            }
            else if (UnitPosition.x > xMax)
            {
                UnitPosition.x = xMax;
            }

            if (UnitPosition.y < yMin)
            {
                UnitPosition.y = yMin;
            }
            else if (UnitPosition.y > yMax)
            {
                UnitPosition.y = yMax;
            }
            Unit.transform.position = (Vector2)Vector2Int.RoundToInt(UnitPosition);
        }

        foreach (Unit DeadUnit in UnitBattleManager.instance.DeadUnitsInGame)
        {
            if (DeadUnit != null && DeadUnit.transform.position.z != 10)
            {
                DeadUnit.transform.position = new Vector3Int(Mathf.RoundToInt(DeadUnit.transform.position.x), Mathf.RoundToInt(DeadUnit.transform.position.y), 10);
            }
        }

    }

    /// <summary>
    /// Once the state is final, with a value of 100 or more, any change to a lower state is
    /// ignored; changes between final states still go through.
    /// </summary>
    public void ChangeStateImmediately(TurnState NewState)
    {
        //prevent game status changing if game has ended
        if ((int)CurrentTurnState >= 100 && (int)NewState < 100)
            return;

        CurrentTurnState = NewState;
    }

    /// <summary>
    /// Applies NewState after delay seconds, once important animations have stopped. Only one runs
    /// at a time: a call made while another is pending is logged and dropped, so its NewState is
    /// never applied.
    /// </summary>
    public IEnumerator ChangeStateWithDelay(float delay, TurnState NewState)
    {
        if (PhaseChangeOnGoing)
        {
            //If previous phase change is underway then something has gone wrong
            Debug.LogWarning("!!!ISSUE!!! Trying to change to " + NewState.ToString() + " even though phase change is already ongoing. " + CurrentTurnState.ToString());
            yield break;
        }

        PhaseChangeOnGoing = true;

        yield return new WaitForSeconds(delay);

        // Polls every 0.1 seconds while animations run. Once they stop, it waits
        // MinimumDelayForStateChange and checks again, so an animation that starts during that gap
        // restarts the wait.
        while (true)
        {
            if(AnimationController.instance.AreThereImportantAnimationsRunning())
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                yield return new WaitForSeconds(GlobalVariables.MinimumDelayForStateChange);
                if (!AnimationController.instance.AreThereImportantAnimationsRunning())
                {
                    break;
                }
            }
        }

        PhaseChangeOnGoing = false;

        if ((int)CurrentTurnState >= 100 && (int)NewState < 100)//just in case the game ending overshadowed this state change
            yield break;

        CurrentTurnState = NewState;
    }

    /// <summary>
    /// Ends the current turn without acting: it plays a sound and shows floating text, parks in
    /// Wait, then moves to EndPlayerTurnStep1 after the default delay.
    /// </summary>
    public void PassTurn()
    {
        AudioManager.instance.PlayEffect("PassTurn", 1);
        StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Passed"), "lighterror", UnitWithTurn.transform.position, gameObject));
        ChangeStateImmediately(TurnState.Wait);
        StartCoroutine(ChangeStateWithDelay(GlobalVariables.DefaultStateTransitionWaitingTime, TurnState.EndPlayerTurnStep1));
    }

    /// <summary>
    /// A team counts as wiped out when it has no unit that is alive, not summoned and with Team
    /// below 2; an empty team also counts as wiped out. The checks run in order: every team wiped
    /// is a tie, team 0 wiped is a defeat, and all teams but one wiped, which must then be team 0,
    /// is a victory. If none of these holds, GameShouldEnd is left unchanged.
    /// </summary>
    public void CheckForGameEnd()
    {
        int TeamOne = 0;
        int TeamCount = UnitBattleManager.instance.ListOfTeams.Count;
        List<int> TeamsWithAllUnitsDead = new List<int>();

        for(int i = 0; i < TeamCount; i++)
        {
            bool AllUnitsOnTheTeamAreDead = true;
            foreach (Unit unit in UnitBattleManager.instance.ListOfTeams[i])
            {
                // A team whose units all have Team 2 or more always counts as wiped out. With
                // three teams where team 2's units have Team 2, losing team 1 alone gives 2 == 3 -
                // 1, a victory.
                if (!unit.Dead && !unit.Summoned && unit.Team < 2)
                {
                    AllUnitsOnTheTeamAreDead = false;
                    break;
                }    
            }

            if(AllUnitsOnTheTeamAreDead)
            {
                TeamsWithAllUnitsDead.Add(i);
            }
        }

        if (TeamsWithAllUnitsDead.Count == TeamCount)//No team survived the battle - Tie
        {
            AudienceManager.instance.StartCheer(1.4f, 3.5f);
            GameShouldEnd = 3;
            if ((int)CurrentTurnState < 100)
                ChangeStateImmediately(TurnState.GameEnd);
        }
        else if (TeamsWithAllUnitsDead.Contains(TeamOne))//Defeat
        {
            AudienceManager.instance.StartCheer(1.4f, 3.5f);
            GameShouldEnd = 2;
            if ((int)CurrentTurnState < 100)
                ChangeStateImmediately(TurnState.GameEnd);
        }
        else if (TeamsWithAllUnitsDead.Count == TeamCount - 1)//Victory
        {
            AudienceManager.instance.StartCheer(1.4f, 3.5f);
            GameShouldEnd = 1;
            if ((int)CurrentTurnState < 100)
                ChangeStateImmediately(TurnState.GameEnd);
        }
    }
 }
