using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Left out of the build (src/Game.csproj; see the README): code moved unchanged from AI_MainFlow.cs. It repeats the
// AI turn that is built (HandleAI in AI_TurnStart.cs, HandleAIActionProcessingCoroutine in AI_ActionProcessing.cs)
// with names that exist nowhere in the project (BattleUIManager, InventoryHandler, Audio_Manager, UI_Manager, Sound,
// UIState, WeaponCategory, SkillType, UsefulValues, EvaluateAIMove, AIActions, SkillTargetingInformation,
// Skill.SkillRange, Character.Allowed_Turns, ...).
public partial class AI : MonoBehaviour
{
    IEnumerator StartAITurnNextFrame(Unit AIUnit)
    {
        BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);

        // Make sure inventory UI is closed
        InventoryHandler.instance.CloseGearMenu();

        yield return null;

        if (PlayerPreferences.instance.FastAI)
        {
            BattleMapManager.instance.CameraController.CenterCameraOnSpecificPosition(new Vector2(AIUnit.transform.position.x, AIUnit.transform.position.y));
        }
        else
        {
            // Not doing the move here, so smooth out the transition with a longer time
            BattleMapManager.instance.CameraController.CenterCameraOnSpecificPosition(new Vector2(AIUnit.transform.position.x, AIUnit.transform.position.y), 0.8f);
        }

        CurrentAIIsLowDMG = false;

        // Called before the AI evaluates anything, so movement state is set from the last used
        // location first.
        AIUnit.ActivateLastUsedLocation();

        HandleAIAction(AIUnit);
    }

    IEnumerator AITurnProcessing()
    {
        AITurnStartActions(Current_ControlledAIUnit);

        // Store this to be able to check if the AI has a melee frontline unit
        bool Current_UnitIsMelee = Current_ControlledAIUnit.CharacterDetails.IsSpecificWeaponActive(WeaponCategory.Melee);

        // This is used to differentiate behavior within certain algorithms, as we want to differentiate ALL from all possible
        bool IsTrueFirstAction = true;

        // All these have two phases: A very fast on on the current turn that has a valid move, then checking all consecutive options.
        bool IgnoreExpensiveChecks = false;

        SkillTargetingInformation FastTargetingInformation;
        bool FoundMeleeAttackMove = false;
        bool FoundRangedAttackMove = false;
        bool FoundSupportMove = false;

        SkillTargetingInformation TargetingInformation;

        // First pass: Perform a brute force assessment...

        BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);

        // Second pass: Consider some heuristics and plan ahead
        Audio_Manager.instance.PlayClipOnGlobalSource(Sound.GUI_ForwardTurn);
        UI_Manager.instance.SwitchUIStateAndSprites(UIState.PC_EnemyUI);

        // One outer pass per action round: melee, attacks, support, instants, then positioning,
        // repeated while turns and moves remain.
        while (Current_ControlledAIUnit.TurnsLeft > 0 && Current_ControlledAIUnit.MovesLeft > 0)
        {
            if (IsTrueFirstAction == false)
            {
                // If this is a consecutive move, add a bit of wait-time for "thinking"
                if (Current_ControlledAIUnit.TurnsLeft < Current_ControlledAIUnit.CharacterDetails.Allowed_Turns)
                {
                    yield return new WaitForSeconds(UsefulValues.AI_LongThinkingDelayDuration * 0.5f * WaitMultiplier);
                }
                else
                {
                    yield return new WaitForSeconds(UsefulValues.AI_ShortThinkingDelayDuration * WaitMultiplier);
                }
            }

            #region MELEE ATTACK CHECKS AND PREPARATION

            FoundMeleeAttackMove = false;
            BestSimpleSkillUse Skill_UseToEndUpWith = null;
            Skill SkillCopy = null;
            // Only index 2 is treated as the melee slot, and only when it costs a turn; units with
            // fewer skills skip this phase.
            if (Current_ControlledAIUnit.CharacterDetails.Skills.Count > 2 && Current_ControlledAIUnit.CharacterDetails.Skills[2].ConsumesTurns > 0)
            {
                Skill SkillToUse_Melee = Current_ControlledAIUnit.CharacterDetails.Skills[2];
                SkillCopy = new Skill(SkillToUse_Melee);
                // The knockback distance cached at turn start is replaced by this skill's own
                // special effect strength.
                Current_MeleeKBDistance = SkillCopy.SpecialEffectStrength;

                // Make sure the skill range is adjusted to possible increases
                SkillCopy.SkillRange += BonusRangeToSkills;

                // Fast analysis of targetable enemies
                if (Current_ControlledAIUnit.MovesLeft > 0)
                {
                    FastTargetingInformation = Current_ControlledAIUnit.GetAttackCoordinates(SkillCopy, false);
                    if (FastTargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates.Count > 0)
                    {
                        // A move cost of 0 is passed here, unlike the instant-escape loop, which
                        // passes the step count j.
                        EvaluateAIMove(FastTargetingInformation, false, 0, out Skill_UseToEndUpWith);
                        if (Skill_UseToEndUpWith != null)
                        {
                            FoundMeleeAttackMove = true;
                            AIActions.AIPerformAction(Current_ControlledAIUnit, Skill_UseToEndUpWith, AIDebugLogging);
                            yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                            if (PlayerPreferences.instance.FastAI == false)
                            {
                                // Not doing the move here, so smooth out the transition with a longer time
                                BattleMapManager.instance.CameraController.CenterCameraOnSpecificPosition(new Vector2(Current_ControlledAIUnit.transform.position.x, Current_ControlledAIUnit.transform.position.y), 0.8F);
                            }
                            yield return new WaitForSeconds(0.5f * WaitMultiplier);

                            // If no more moves, we are done
                            if (CheckIfTurnShouldBeContinue() == false)
                            {
                                BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);
                                yield return StartCoroutine(PassWithDelay());
                                BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);
                                yield break;
                            }

                            IsTrueFirstAction = false;

                            // Recalculate movemap (Might have been affected by target being knocked away and such)
                            UpdatePathfindingGridForCurrentState();

                            // Continue to analyze moves until we are stuck
                            while (Current_ControlledAIUnit.MovesLeft > 0)
                            {
                                yield return new WaitForSeconds(UsefulValues.AI_ShortThinkingDelayDuration * WaitMultiplier);

                                TargetingInformation = Current_ControlledAIUnit.GetAttackCoordinates(SkillCopy, IgnoreExpensiveChecks);

                                if (TargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates.Count == 0)
                                {
                                    // No more targets
                                    break;
                                }

                                EvaluateAIMove(TargetingInformation, false, 0, out Skill_UseToEndUpWith, true);
                                if (Skill_UseToEndUpWith != null)
                                {
                                    AIActions.AIPerformAction(Current_ControlledAIUnit, Skill_UseToEndUpWith, AIDebugLogging);
                                    yield return new WaitForSeconds(UsefulValues.AI_ShortThinkingDelayDuration * WaitMultiplier);

                                    if (PlayerPreferences.instance.FastAI == false)
                                    {
                                        // Not doing the move here, so smooth out the transition with a longer time
                                        BattleMapManager.instance.CameraController.CenterCameraOnSpecificPosition(new Vector2(Current_ControlledAIUnit.transform.position.x, Current_ControlledAIUnit.transform.position.y), 0.8F);
                                    }
                                    yield return new WaitForSeconds(0.3f * WaitMultiplier);

                                    // If no more moves or knockback of any kind, we are done
                                    if (CheckIfTurnShouldBeContinue() == false)
                                    {
                                        CleanUpActionsInAssetWaitLine();
                                        BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);
                                        yield return StartCoroutine(PassWithDelay());
                                        BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);
                                        yield break;
                                    }

                                    // Recalculate movemap (Might have been affected by target being knocked away)
                                    UpdatePathfindingGridForCurrentState();
                                }
                                else
                                {
                                    // No more useful targets
                                    break;
                                }
                            }

                        }
                    }
                }
            }

            #endregion

            #region ATTACK CHECKS

            // Fast analysis of targetable enemies
            Skill_UseToEndUpWith  = null;
            FoundRangedAttackMove = false;
            // Skills are scanned from the last index down, so later skills in the list get the
            // first chance to act.
            for (int i = Current_ControlledAIUnit.CharacterDetails.Skills.Count - 1; i >= 0; i--)
            {
                SkillCopy = new Skill(Current_ControlledAIUnit.CharacterDetails.Skills[i]);
                // The second check is implied by the first; only turn-consuming attack skills
                // pass.
                if (SkillCopy.SkillCategory == SkillType.Attack && SkillCopy.SkillCategory != SkillType.Status && SkillCopy.ConsumesTurns > 0)
                {
                    // Make sure the skill range is adjusted to possible increases
                    SkillCopy.SkillRange = Current_ControlledAIUnit.CharacterDetails.Skills[i].SkillRange + BonusRangeToSkills;

                    // Conduct the fast check for the current turn first

                    IgnoreExpensiveChecks = false;
                    // Melee skills skip the expensive targeting checks.
                    if (SkillCopy.MeleeSkill)
                    {
                        IgnoreExpensiveChecks = true;
                    }

                    if (Current_ControlledAIUnit.MovesLeft > 0)
                    {
                        FastTargetingInformation = Current_ControlledAIUnit.GetAttackCoordinates(SkillCopy, IgnoreExpensiveChecks);

                        if (FastTargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates.Count == 0)
                        {
                            // No targets for this skill
                            continue;
                        }

                        EvaluateAIMove(FastTargetingInformation, false, 0, out Skill_UseToEndUpWith);
                        if (Skill_UseToEndUpWith != null)
                        {
                            FoundRangedAttackMove = true;

                            if (Skill_UseToEndUpWith.SkillToUse.BonusSpeciality == CharacterSpeciality.BasicAttacksKnockTargetAway)
                            {
                                Skill CopyToImproveKnockback = new Skill(Skill_UseToEndUpWith.SkillToUse);
                                // The bonus is applied to a copy, so the unit's stored skill keeps
                                // its base knockback.
                                CopyToImproveKnockback.GuaranteedMeleeKnockback += UsefulValues.BonusKnockBack;
                                Skill_UseToEndUpWith.SkillToUse = CopyToImproveKnockback;
                            }
                            else if (Skill_UseToEndUpWith.SkillToUse.BonusSpeciality == CharacterSpeciality.BasicAttacksPTargetSlow)
                            {
                                Skill CopyToImproveSlow = new Skill(Skill_UseToEndUpWith.SkillToUse);
                                // The slow bonus is added into GuaranteedMeleeKnockback on the
                                // copy, the same field the knockback bonus uses.
                                CopyToImproveSlow.GuaranteedMeleeKnockback += UsefulValues.BonusSlow;
                                Skill_UseToEndUpWith.SkillToUse = CopyToImproveSlow;
                            }

                            yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                            AIActions.AIPerformAction(Current_ControlledAIUnit, Skill_UseToEndUpWith, AIDebugLogging);
                            yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                            if (PlayerPreferences.instance.FastAI == false)
                            {
                                // Not doing the move here, so smooth out the transition with a longer time
                                BattleMapManager.instance.CameraController.CenterCameraOnSpecificPosition(new Vector2(Current_ControlledAIUnit.transform.position.x, Current_ControlledAIUnit.transform.position.y), 0.8F);
                            }
                            yield return new WaitForSeconds(0.5f * WaitMultiplier);

                            // If no more moves, we are done
                            if (CheckIfTurnShouldBeContinue() == false)
                            {
                                BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);
                                yield return StartCoroutine(PassWithDelay());
                                BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);
                                yield break;
                            }

                            // Recalculate movemap (Might have been affected by target being knocked away and such)
                            UpdatePathfindingGridForCurrentState();

                            // Follow-up chaining with the same skill only happens in the first
                            // round; later rounds perform one action per skill phase.
                            if (IsTrueFirstAction)
                            {
                                // If this was the first action, continue to check for more actions in case of knockback etc.

                                // Continue to analyze moves until we are stuck
                                while (Current_ControlledAIUnit.TurnsLeft > 0 && Current_ControlledAIUnit.MovesLeft > 0)
                                {
                                    yield return new WaitForSeconds(UsefulValues.AI_ShortThinkingDelayDuration * WaitMultiplier);

                                    TargetingInformation = Current_ControlledAIUnit.GetAttackCoordinates(SkillCopy, IgnoreExpensiveChecks);

                                    if (TargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates.Count == 0)
                                    {
                                        // No more targets
                                        break; // not "continue", because the division of true first and consecutive presupposes that there are no valid targets for this skill
                                    }

                                    EvaluateAIMove(TargetingInformation, false, 0, out Skill_UseToEndUpWith, true);
                                    if (Skill_UseToEndUpWith != null)
                                    {
                                        if (Skill_UseToEndUpWith.SkillToUse.BonusSpeciality == CharacterSpeciality.BasicAttacksKnockTargetAway)
                                        {
                                            Skill CopyToImproveKnockback = new Skill(Skill_UseToEndUpWith.SkillToUse);
                                            CopyToImproveKnockback.GuaranteedMeleeKnockback += UsefulValues.BonusKnockBack;
                                            Skill_UseToEndUpWith.SkillToUse = CopyToImproveKnockback;
                                        }
                                        else if (Skill_UseToEndUpWith.SkillToUse.BonusSpeciality == CharacterSpeciality.BasicAttacksPTargetSlow)
                                        {
                                            Skill CopyToImproveSlow = new Skill(Skill_UseToEndUpWith.SkillToUse);
                                            CopyToImproveSlow.GuaranteedMeleeKnockback += UsefulValues.BonusSlow;
                                            Skill_UseToEndUpWith.SkillToUse = CopyToImproveSlow;
                                        }

                                        yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                                        AIActions.AIPerformAction(Current_ControlledAIUnit, Skill_UseToEndUpWith, AIDebugLogging);
                                        yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                                        if (PlayerPreferences.instance.FastAI == false)
                                        {
                                            // Not doing the move here, so smooth out the transition with a longer time
                                            BattleMapManager.instance.CameraController.CenterCameraOnSpecificPosition(new Vector2(Current_ControlledAIUnit.transform.position.x, Current_ControlledAIUnit.transform.position.y), 0.8F);
                                        }
                                        yield return new WaitForSeconds(0.3f * WaitMultiplier);

                                        // If no more moves or knockback of any kind, we are done
                                        if (CheckIfTurnShouldBeContinue() == false)
                                        {
                                            CleanUpActionsInAssetWaitLine();
                                            BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);
                                            yield return StartCoroutine(PassWithDelay());
                                            BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);
                                            yield break;
                                        }

                                        // Recalculate movemap (Might have been affected by target being knocked away)
                                        UpdatePathfindingGridForCurrentState();
                                    }
                                    else
                                    {
                                        // No more useful targets
                                        break;
                                    }
                                }
                            }

                            // Now leave the refreshed pathfinding grid as is, and let the code below take care of potential moves within this one
                            break; // The division of true first and consecutive presupposes that there are no valid targets for this skill, so break out without continuing
                        }
                    }
                }
            }

            #endregion

            #region SUPPORT CHECKS

            // Fast analysis of targetable allies
            Skill_UseToEndUpWith = null;
            FoundSupportMove = false;
            for (int i = Current_ControlledAIUnit.CharacterDetails.Skills.Count - 1; i >= 0; i--)
            {
                SkillCopy = new Skill(Current_ControlledAIUnit.CharacterDetails.Skills[i]);
                // Support covers every turn-consuming skill that is neither Attack nor Status.
                if (SkillCopy.SkillCategory != SkillType.Attack && SkillCopy.SkillCategory != SkillType.Status && SkillCopy.ConsumesTurns > 0)
                {
                    // Make sure the skill range is adjusted to possible increases
                    SkillCopy.SkillRange = Current_ControlledAIUnit.CharacterDetails.Skills[i].SkillRange + BonusRangeToSkills;

                    // Conduct the fast check for the current turn first

                    IgnoreExpensiveChecks = false;
                    if (SkillCopy.MeleeSkill)
                    {
                        IgnoreExpensiveChecks = true;
                    }

                    if (Current_ControlledAIUnit.MovesLeft > 0)
                    {
                        FastTargetingInformation = Current_ControlledAIUnit.GetAttackCoordinates(SkillCopy, IgnoreExpensiveChecks);

                        if (FastTargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates.Count == 0)
                        {
                            // No targets for this skill
                            continue;
                        }

                        EvaluateAIMove(FastTargetingInformation, false, 0, out Skill_UseToEndUpWith);
                        if (Skill_UseToEndUpWith != null)
                        {
                            FoundSupportMove = true;

                            yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                            AIActions.AIPerformAction(Current_ControlledAIUnit, Skill_UseToEndUpWith, AIDebugLogging);
                            yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                            if (PlayerPreferences.instance.FastAI == false)
                            {
                                // Not doing the move here, so smooth out the transition with a longer time
                                BattleMapManager.instance.CameraController.CenterCameraOnSpecificPosition(new Vector2(Current_ControlledAIUnit.transform.position.x, Current_ControlledAIUnit.transform.position.y), 0.8F);
                            }
                            yield return new WaitForSeconds(0.5f * WaitMultiplier);

                            // If no more moves, we are done
                            if (CheckIfTurnShouldBeContinue() == false)
                            {
                                BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);
                                yield return StartCoroutine(PassWithDelay());
                                BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);
                                yield break;
                            }

                            // Recalculate movemap (Might have been affected by target being knocked away and such)
                            UpdatePathfindingGridForCurrentState();

                            if (IsTrueFirstAction)
                            {
                                // If this was the first action, continue to check for more actions in case of knockback etc.

                                // Continue to analyze moves until we are stuck
                                while (Current_ControlledAIUnit.TurnsLeft > 0 && Current_ControlledAIUnit.MovesLeft > 0)
                                {
                                    yield return new WaitForSeconds(UsefulValues.AI_ShortThinkingDelayDuration * WaitMultiplier);

                                    TargetingInformation = Current_ControlledAIUnit.GetAttackCoordinates(SkillCopy, IgnoreExpensiveChecks);

                                    if (TargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates.Count == 0)
                                    {
                                        // No more targets
                                        break; // not "continue", because the division of true first and consecutive presupposes that there are no valid targets for this skill
                                    }

                                    EvaluateAIMove(TargetingInformation, false, 0, out Skill_UseToEndUpWith, true);
                                    if (Skill_UseToEndUpWith != null)
                                    {
                                        yield return new WaitForSeconds(UsefulValues.AI_ShortThinkingDelayDuration * WaitMultiplier);

                                        AIActions.AIPerformAction(Current_ControlledAIUnit, Skill_UseToEndUpWith, AIDebugLogging);
                                        yield return new WaitForSeconds(UsefulValues.AI_ShortThinkingDelayDuration * WaitMultiplier);

                                        if (PlayerPreferences.instance.FastAI == false)
                                        {
                                            // Not doing the move here, so smooth out the transition with a longer time
                                            BattleMapManager.instance.CameraController.CenterCameraOnSpecificPosition(new Vector2(Current_ControlledAIUnit.transform.position.x, Current_ControlledAIUnit.transform.position.y), 0.8F);
                                        }
                                        yield return new WaitForSeconds(0.3f * WaitMultiplier);

                                        // If no more moves or knockback of any kind, we are done
                                        if (CheckIfTurnShouldBeContinue() == false)
                                        {
                                            CleanUpActionsInAssetWaitLine();
                                            BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);
                                            yield return StartCoroutine(PassWithDelay());
                                            BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);
                                            yield break;
                                        }

                                        // Recalculate movemap (Might have been affected by target being knocked away)
                                        UpdatePathfindingGridForCurrentState();
                                    }
                                    else
                                    {
                                        // No more useful targets
                                        break;
                                    }
                                }
                            }

                            // Now leave the refreshed pathfinding grid as is, and let the code below take care of potential moves within this one
                            break; // The division of true first and consecutive presupposes that there are no valid targets for this skill, so break out without continuing
                        }
                    }
                }
            }

            #endregion

            #region INSTANT SKILLS

            // Now also check for INSTANT SKILLS with the chance of causing knockback or lethal tile damage
            Skill_UseToEndUpWith = null;
            for (int i = Current_ControlledAIUnit.CharacterDetails.Skills.Count - 1; i >= 0; i--)
            {
                SkillCopy = new Skill(Current_ControlledAIUnit.CharacterDetails.Skills[i]);
                // Instant skills cost no turn, so they are checked separately and may run between
                // turn-consuming actions.
                if (SkillCopy.ConsumesTurns == 0)
                {
                    if (DoesSkillHaveThisInteraction(SkillCopy, SkillSpecialInteraction.KnockbackAllEnemiesInSameDirection))
                    {
                        // Make sure the skill range is adjusted to possible increases
                        SkillCopy.SkillRange += BonusRangeToSkills;

                        // Fast analysis
                        if (Current_ControlledAIUnit.MovesLeft > 0)
                        {
                            FastTargetingInformation = Current_ControlledAIUnit.GetAttackCoordinates(SkillCopy, false);

                            if (FastTargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates.Count == 0)
                            {
                                // No targets for this skill
                                continue;
                            }

                            // Linear skills need their attack and target coordinates expanded
                            // along the line before evaluation.
                            UnitBattleManager.instance.CreateAttackCoordinatesAndTargetCoordinatesForLinearSkills(Current_ControlledAIUnit, SkillCopy, FastTargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates);
                            EvaluateAIMove(FastTargetingInformation, false, 0, out Skill_UseToEndUpWith, true);
                            if (Skill_UseToEndUpWith != null)
                            {
                                yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                                AIActions.AIPerformAction(Current_ControlledAIUnit, Skill_UseToEndUpWith, AIDebugLogging);
                                yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                                if (PlayerPreferences.instance.FastAI == false)
                                {
                                    // Not doing the move here, so smooth out the transition with a longer time
                                    BattleMapManager.instance.CameraController.CenterCameraOnSpecificPosition(new Vector2(Current_ControlledAIUnit.transform.position.x, Current_ControlledAIUnit.transform.position.y), 0.8F);
                                }
                                yield return new WaitForSeconds(0.5f * WaitMultiplier);

                                // If no more moves, we are done
                                if (CheckIfTurnShouldBeContinue() == false)
                                {
                                    CleanUpActionsInAssetWaitLine();
                                    BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);
                                    yield return StartCoroutine(PassWithDelay());
                                    BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);
                                    yield break;
                                }

                                // Recalculate movemap (Might have been affected by target being knocked away and such)
                                UpdatePathfindingGridForCurrentState();
                            }
                        }

                    }
                    else if ((SkillCopy.HitsRandomEnemy || DoesSkillHaveThisInteraction(SkillCopy, SkillSpecialInteraction.InteractWithDynamicTilesOnSelf)) && ExtraFeature_AvoidDeathFromTiles)
                    {
                        // Check for lethal tiles using any instant that might activate knockback
                        if (Current_ControlledAIUnit.StandingOnDynTile.IsTileDmgActive())
                        {
                            if (AIDebugLogging)
                            {
                                Debug.LogWarning("AI STANDING ON ACTIVE DYNAMIC TILE");
                            }
                            // First, try to evade based on AP
                            if (Current_ControlledAIUnit.MovesLeft > 0 && DoesSkillHaveTheseInteractions(SkillCopy, new List<SkillSpecialInteraction>() {SkillSpecialInteraction.InteractWithDynamicTilesOnSelf, SkillSpecialInteraction.InteractWithDynamicTilesInArea}))
                            {
                                // Tries the cheapest escape first: step budget j grows from 1 up
                                // to the moves left, and the first usable plan is taken.
                                for (int j = 1; j <= Current_ControlledAIUnit.MovesLeft; j++)
                                {
                                    TargetingInformation = Current_ControlledAIUnit.GetAttackCoordinates(SkillCopy, false);

                                    if (TargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates.Count == 0)
                                    {
                                        // No enemies to use this skill on
                                        break;
                                    }

                                    // Make sure we use no more AP than we need to get off the tile
                                    // This allows the intelligence for one unit to show, but since the teamfight does not change
                                    // We need to occasionally try more expensive moves that do help the team
                                    // With higher level the AI tries to better to work in proper tile usage as teamplay
                                    EvaluateAIMove(TargetingInformation, false, j, out var bSkillUse, true);
                                    if (bSkillUse != null)
                                    {
                                        yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);

                                        AIActions.AIPerformAction(Current_ControlledAIUnit, bSkillUse, AIDebugLogging);
                                        // Unit is now off the tile that caused danger, break the attempt to evade using AP
                                        break;
                                    }
                                }
                            }
                            // If there are no actions left, we are done
                            if (CheckIfTurnShouldBeContinue() == false)
                            {
                                yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);
                                CleanUpActionsInAssetWaitLine();
                                BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);
                                yield return StartCoroutine(PassWithDelay());
                                BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);
                                yield break;
                            }

                            // Because we now know that there are moves left and we no longer stand on a lethal tile
                            // To escape this loop once and for all
                            break;
                        }
                    }
                }
            }

            // Check again to make sure the AI did not just escape a dangerous tile
            if (CheckIfTurnShouldBeContinue() == false)
            {
                yield return new WaitForSeconds(UsefulValues.AI_ThinkingDelayDuration * WaitMultiplier);
                CleanUpActionsInAssetWaitLine();
                BattleUIManager.instance.AI_ThinkingBanner.SetActive(true);
                yield return StartCoroutine(PassWithDelay());
                BattleUIManager.instance.AI_ThinkingBanner.SetActive(false);
                yield break;
            }

            #endregion

            #region WAIT OPTIONS

            // Positioning only runs if moves remain and a wait option is chosen.
            if (Current_ControlledAIUnit.MovesLeft > 0 && SelectWaitOption())
            {
                // Refresh pathfinding map so that only a useful range is calculated
                TargetingInformation = Current_ControlledAIUnit.LocationsPossibleToMoveTo;
                if (FoundMeleeAttackMove)
                {
                    // After melee the move search is limited by the chosen skill's range.
                    TargetingInformation = Current_ControlledAIUnit.GetMoveCoordinates(Skill_UseToEndUpWith.SkillToUse.SkillRange);
                }
                else if (FoundRangedAttackMove || FoundSupportMove)
                {
                    TargetingInformation = Current_ControlledAIUnit.GetMoveCoordinates();
                }
                else
                {
                    if (Current_Intelligence >= UsefulValues.AIDifficultyLines[1])
                    {
                        // Complete move analysis as opportunity is based on impactful moves
                        TargetingInformation = Current_ControlledAIUnit.GetMoveCoordinates();
                    }
                    else
                    {
                        // Lower difficulty searches with a movement penalty instead of the full
                        // move map.
                        TargetingInformation = Current_ControlledAIUnit.GetMoveCoordinates(AIValues.AI_AntiForwardJuke_MovementPenalty);
                    }
                }

                HandleOpportunisticPositioning(TargetingInformation.ListOfAttackCoordinatesAndTargetCoordinates);
            }

            #endregion
        }

        // Now plan actions for next turn. Only run this for the first unit to do its turn in a round. Others rely on the preliminary planned coordinates
        if (IsTrueFirstAction)
        {
            if (GlobalVariables.DebugLogAIThoughtProcesses)
            {
                Debug.LogAssertion("-- Starting planning sequence...");
            }
            UpdatePlannedCoordinatesOnUnitList();

            if (AIDebugLogging)
            {
                Debug.Log("AI Planning done");
            }

            Audio_Manager.instance.PlayClipOnGlobalSource(Sound.GUI_EndTurn);
            UI_Manager.instance.SwitchUIStateAndSprites(UIState.PC_NoUI);
        }

        HandleAssetWaitActions();
    
        // Passes only if the turn handler still points at this AI's turn and waits for input, so a
        // turn that already ended is not passed twice.
        if (TurnHandler.instance.RollingUnitTurnID == CurrentAITurnID && TurnHandler.instance.CurrentTurnState == TurnState.Wait)
        {
            if (AIDebugLogging)
            {
                Debug.Log("AI Passes its turn");
            }
            StartCoroutine(PassWithDelay());
        }
        else
        {
            if (AIDebugLogging)
            {
                Debug.Log("AI does not pass turn as turnstate is " + TurnHandler.instance.CurrentTurnState.ToString() + " or rolling unit turn id" + TurnHandler.instance.RollingUnitTurnID.ToString() + " is not equal to " + CurrentAITurnID.ToString());
            }
        }
    }
}
