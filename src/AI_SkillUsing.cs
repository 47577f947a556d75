/*
 * Scores every skill the controlled AI unit could use and returns candidate (skill, location,
 * value, target) entries sorted from highest to lowest value. The public method gathers the unit's
 * own skills, its racial skill, item-granted skills and the default attack, and feeds each one to
 * a local evaluator. When enabled, it also appends barrel-pushing options before sorting. The
 * evaluator sets two per-skill values that all the local functions share, a stats multiplier and a
 * general effects extra, then routes the skill either to per-unit scoring or to free square
 * targeting, based on its highlighting type and AI notes. Both routes apply the same acceptance
 * threshold and pass accepted candidates to one adder, which folds in the shared per-skill values.
 * Those shared values are overwritten for each skill, so every candidate is added while its own
 * skill is still the one being evaluated.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public partial class AI : MonoBehaviour
{
    /// <summary>
    /// Returns one entry per accepted skill, location and target combination, so a skill can appear
    /// many times. The float is the final ranking value, and the unit is null for entries produced
    /// by free square targeting.
    /// </summary>
    public List<(Skill ActualSkill, Vector2Int UseLocation, float PerceivedFinalValue, Unit target)> GetOrderedListOfPreferableSkills()
    {
        // Captured by the local functions below, which append to it. It is also read to decide
        // whether the default attack gets its bonus.
        List<(Skill, Vector2Int, float, Unit)> returnable = new List<(Skill, Vector2Int, float, Unit)>();

        // Per-skill state shared with the local functions. EvaluateThisSkill resets it for each
        // skill, and it is read whenever a candidate is added, so it must belong to the skill
        // currently being scored.
        float CurrentSkill_BasicStatsValue_Modifier = 1f;
        // General value of the skill's effects. It is added on top of each candidate's own value,
        // both in the threshold test and in the final score. For ForceTargetSelf skills it also
        // absorbs the self-targeting value.
        float CurrentSkill_GeneralEffectsExtra_Value = 0f;

        // Own, racial and item skills are all scored before the default attack, so the empty-list
        // check below sees their results.
        foreach (Skill skill in Current_ControlledAIUnit.CharacterDetails.Skills)
        {
            EvaluateThisSkill(skill, 0f);
        }
        // Tested through its implicit bool conversion, so a character without a racial skill skips
        // this step.
        if (Current_ControlledAIUnit.CharacterDetails.RacialSkill)
        {
            EvaluateThisSkill(Current_ControlledAIUnit.CharacterDetails.RacialSkill, 0f);
        }
        // Empty item slots and items that grant no skill are skipped.
        foreach (Item item in Current_ControlledAIUnit.CharacterDetails.EquippedItems)
        {
            if (item && item.GivesSkill)
            {
                EvaluateThisSkill(item.GivesSkill, 0f);
            }
        }
        // A low-damage unit with no accepted candidate so far gets 1.1 added to the default
        // attack's value on each non-object unit target. This raises the basic attack's chance of
        // clearing the threshold.
        float CalculatedBasicAttackSquareBonusValue = 0f;

        if (CurrentAIIsLowDMG && returnable.Count == 0)
        {
            CalculatedBasicAttackSquareBonusValue += 1.1f;
        }

        EvaluateThisSkill(SkillController.instance.DefaultAttackSkill, CalculatedBasicAttackSquareBonusValue);

        // Barrel-pushing entries are appended as returned and never pass through
        // AddToUsableSkillsList. The per-skill multiplier and general extra are therefore not
        // applied to them.
        if (ExtraFeature_PlanBarrelPushing)
        {
            returnable.AddRange(MapOutAllBarrelPushingOpportunities());
        }

        // Sorts in descending order by value, so index 0 is the most preferred option; for
        // example, values 2.5, 4 and 1.2 end up as 4, 2.5, 1.2. The local functions declared below
        // are still callable above, because C# local functions are in scope across the whole
        // method body.
        returnable.Sort((a, b) =>
        b.Item3.CompareTo(a.Item3)
        );

        // Scores one skill and adds every acceptable use of it to returnable. The bonus parameter
        // only reaches direct unit scoring and the self-targeting value; free square targeting
        // ignores it.
        void EvaluateThisSkill(Skill skill, float bonusvaluefordirectskillsNonObjects)
        {
            if (IsSkillUsable(skill) == false)
            {
                return;
            }
            // Situational skills are left out unless they are also flagged for normal evaluation.
            if (skill.SituationalAISkill && !skill.SituationalAISkill_IncludeInNormalEvaluationAlso)
            {
                return;
            }

            // Both values must be set before any scoring call below, because
            // ScoreDirectTargetSkill, FindLocationsForFreeTargetingSkill and AddToUsableSkillsList
            // read them.
            CurrentSkill_BasicStatsValue_Modifier = GetBasicUsageValueMultiplierForSkill(skill);
            CurrentSkill_GeneralEffectsExtra_Value = EstimateGeneralValueFromSkillEffects(skill);

            // Skills forced onto the caster score the caster once here and fold that into the
            // general extra value. The self value is then counted with whatever location or target
            // the rest of the evaluation picks.
            if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.ForceTargetSelf))
            {
                float ValueWhenTargetingSelf = 0f;
                float TargetMultiplierValue = Current_ControlledAIUnit.EstimateUnitValue(Current_Team);
                // Mathf.Lerp clamps its factor to 0..1. At intelligence 0 the unit's estimated
                // worth is ignored (multiplier 1), and at 1 it is used in full. For example, an
                // estimate of 3 at intelligence 0.5 gives 2.
                TargetMultiplierValue = Mathf.Lerp(1f, TargetMultiplierValue, Current_Intelligence);

                ValueWhenTargetingSelf += EstimateDamageValueAgainstTarget(skill, Current_ControlledAIUnit);
                ValueWhenTargetingSelf += EstimateValueFromSkillEffectsOnTarget(skill, Current_ControlledAIUnit, true);
                ValueWhenTargetingSelf *= TargetMultiplierValue;
                ValueWhenTargetingSelf = AdjustValueBasedOnTeam(Current_ControlledAIUnit, ValueWhenTargetingSelf);
                // Location effects and the flat bonus are added after scaling, so the target worth
                // multiplier and team adjustment do not touch them.
                ValueWhenTargetingSelf += EstimateValueFromSkillLocationEffects(skill, Current_ControlledAIUnit.CurrentLocation, true, Current_ControlledAIUnit);
                ValueWhenTargetingSelf += bonusvaluefordirectskillsNonObjects;

                CurrentSkill_GeneralEffectsExtra_Value = CurrentSkill_GeneralEffectsExtra_Value + ValueWhenTargetingSelf;
            }


            // Square-targeting highlight types leave here and never reach the unit loops. The two
            // flags are AvoidUnitSquares and AvoidCasterSquare.
            if (skill.highlightingtype == HighlightUnits.AllSquares)
            {
                FindLocationsForFreeTargetingSkill(skill, false, false);
                return;
            }
            else if (skill.highlightingtype == HighlightUnits.AllNonUnitSquares)
            {
                FindLocationsForFreeTargetingSkill(skill, true, false);
                return;
            }
            else if (skill.highlightingtype == HighlightUnits.AllSquaresNotCaster)
            {
                FindLocationsForFreeTargetingSkill(skill, false, true);
                return;
            }
            else if (skill.AINotes.Contains(AIOperationalNotes.UseFreeformTargeting))
            {
                // With the UseFreeformTargeting note, a Self skill avoids squares held by other
                // living units. The caster's own square stays usable because
                // FindLocationsForFreeTargetingSkill exempts it for Self skills. Any other
                // highlight type may use any square.
                if (skill.highlightingtype == HighlightUnits.Self)
                {
                    FindLocationsForFreeTargetingSkill(skill, true, false);
                }
                else
                {
                    FindLocationsForFreeTargetingSkill(skill, false, false);
                }
                return;
            }

            // Targeting-rule flags are read once per skill and reused as per-unit filters in the
            // cases below. Most cases apply all five; the Objects case applies only the HP and
            // blood filters.
            bool CantTargetBoss = skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CantTargetBoss) ? true : false;
            bool CantTargetObjects = skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CantTargetObject) ? true : false;
            // Units at 20% HP or more are excluded; for example, 0.19 passes and 0.2 does not.
            bool OnlyTargetLowHPTargets = skill.ExtraTargetingRules.Contains(SpecialTargetingRules.TargetOnlyUnder20PercentHP) ? true : false;
            bool OnlyTargetSummoned = skill.ExtraTargetingRules.Contains(SpecialTargetingRules.SummonedOnly) ? true : false;
            // A unit passes the blood filter only when a blood dynamic tile lies on its current
            // square.
            bool OnlyTargetTilesWithBlood = skill.ExtraTargetingRules.Contains(SpecialTargetingRules.BloodOnly) ? true : false;

            switch (skill.highlightingtype)
            {
                case HighlightUnits.All:
                    foreach (List<Unit> unitList in UnitBattleManager.instance.ListOfTeams)
                    {
                        foreach (Unit unit in unitList)
                        {
                            if (CantTargetBoss && unit.CharacterDetails.Boss)
                            {
                                continue;
                            }
                            if (CantTargetObjects && unit.Object)
                            {
                                continue;
                            }
                            if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                            {
                                continue;
                            }
                            if (OnlyTargetSummoned && unit.Summoned == false)
                            {
                                continue;
                            }
                            if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                            {
                                continue;
                            }

                            // The caster is scored without the dead or targetable checks. Every
                            // other unit must be alive and targetable.
                            if (unit == Current_ControlledAIUnit)
                            {
                                ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                            }
                            else if (!unit.Dead && unit.IsThisUnitTargetable() == true)
                            {
                                ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                            }
                        }
                    }
                    break;
                // Covers any unit in any team list whose team differs from the AI's and that is
                // alive and targetable.
                case HighlightUnits.Enemies:
                    foreach (List<Unit> unitList in UnitBattleManager.instance.ListOfTeams)
                    {
                        foreach (Unit unit in unitList)
                        {
                            if (CantTargetBoss && unit.CharacterDetails.Boss)
                            {
                                continue;
                            }
                            if (CantTargetObjects && unit.Object)
                            {
                                continue;
                            }
                            if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                            {
                                continue;
                            }
                            if (OnlyTargetSummoned && unit.Summoned == false)
                            {
                                continue;
                            }
                            if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                            {
                                continue;
                            }

                            if (unit.Team != Current_Team && unit.Dead == false && unit.IsThisUnitTargetable() == true)
                            {
                                ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                            }
                        }
                    }
                    break;
                case HighlightUnits.Friendly:
                    // Team lists are indexed by team number, so Current_Team must be a valid index
                    // into ListOfTeams. Allies other than the caster use the
                    // IsThisUnitTargetable(true) variant.
                    foreach (Unit unit in UnitBattleManager.instance.ListOfTeams[Current_Team])
                    {
                        if (CantTargetBoss && unit.CharacterDetails.Boss)
                        {
                            continue;
                        }
                        if (CantTargetObjects && unit.Object)
                        {
                            continue;
                        }
                        if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                        {
                            continue;
                        }
                        if (OnlyTargetSummoned && unit.Summoned == false)
                        {
                            continue;
                        }
                        if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                        {
                            continue;
                        }

                        if (unit == Current_ControlledAIUnit)
                        {
                            ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                        }
                        else if (unit.Dead == false && unit.IsThisUnitTargetable(true) == true)
                        {
                            ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                        }
                    }
                    break;
                // Only units flagged as objects qualify, and the boss, object and summoned rules
                // are not checked here.
                case HighlightUnits.Objects:
                    foreach (List<Unit> unitList in UnitBattleManager.instance.ListOfTeams)
                    {
                        foreach (Unit unit in unitList)
                        {
                            if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                            {
                                continue;
                            }
                            if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                            {
                                continue;
                            }

                            if (unit.Object && unit.Dead == false && unit.IsThisUnitTargetable() == true)
                            {
                                ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                            }
                        }
                    }
                    break;
                // Same as Friendly, except the caster is never scored.
                case HighlightUnits.FriendlyNotSelf:
                    foreach (Unit unit in UnitBattleManager.instance.ListOfTeams[Current_Team])
                    {
                        if (CantTargetBoss && unit.CharacterDetails.Boss)
                        {
                            continue;
                        }
                        if (CantTargetObjects && unit.Object)
                        {
                            continue;
                        }
                        if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                        {
                            continue;
                        }
                        if (OnlyTargetSummoned && unit.Summoned == false)
                        {
                            continue;
                        }
                        if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                        {
                            continue;
                        }

                        if (unit.Dead == false && unit != Current_ControlledAIUnit && unit.IsThisUnitTargetable(true) == true)
                        {
                            ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                        }
                    }
                    break;
                // Scored directly, so the targeting-rule filters are not applied to the caster in
                // this case.
                case HighlightUnits.Self:
                    ScoreDirectTargetSkill(skill, Current_ControlledAIUnit, bonusvaluefordirectskillsNonObjects);
                    break;
                // Covers every living, targetable unit on any team except the caster.
                case HighlightUnits.AllButSelf:
                    foreach (List<Unit> unitList in UnitBattleManager.instance.ListOfTeams)
                    {
                        foreach (Unit unit in unitList)
                        {
                            if (CantTargetBoss && unit.CharacterDetails.Boss)
                            {
                                continue;
                            }
                            if (CantTargetObjects && unit.Object)
                            {
                                continue;
                            }
                            if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                            {
                                continue;
                            }
                            if (OnlyTargetSummoned && unit.Summoned == false)
                            {
                                continue;
                            }
                            if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                            {
                                continue;
                            }

                            if (unit.Dead == false && unit != Current_ControlledAIUnit && unit.IsThisUnitTargetable() == true)
                            {
                                ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                            }
                        }
                    }
                    break;
                case HighlightUnits.EnemiesOnlyDead:
                    // Scores corpses of non-object enemy units that may still be targeted as dead.
                    bool CanTargetUnderObstacles = skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CanTargetUnderObstacles) ? true : false;
                    foreach (List<Unit> unitList in UnitBattleManager.instance.ListOfTeams)
                    {
                        foreach (Unit unit in unitList)
                        {
                            if (CantTargetBoss && unit.CharacterDetails.Boss)
                            {
                                continue;
                            }
                            if (CantTargetObjects && unit.Object)
                            {
                                continue;
                            }
                            if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                            {
                                continue;
                            }
                            if (OnlyTargetSummoned && unit.Summoned == false)
                            {
                                continue;
                            }
                            if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                            {
                                continue;
                            }

                            if (unit.Team != Current_Team && unit.Dead == true && unit.CannotBeTargetedAsDead == false && unit.Object == false && unit.IsThisUnitTargetable(false, false, true) == true)
                            {
                                // A living unit standing on the corpse's square blocks that
                                // corpse, unless the skill has CanTargetUnderObstacles.
                                if (!CanTargetUnderObstacles && IsThereAliveUnitInLocation(unit.CurrentLocation) == true)
                                {
                                    continue;
                                }

                                ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                            }
                        }
                    }
                    break;
                case HighlightUnits.FriendlyOnlyDead:
                    bool CanTargetUnderObstacles2 = skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CanTargetUnderObstacles) ? true : false;
                    // Resurrection skills use a stricter filter; each branch ends with its own
                    // break.
                    if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.ResurrectTarget))
                    {
                        foreach (Unit unit in UnitBattleManager.instance.ListOfTeams[Current_Team])
                        {
                            if (CantTargetBoss && unit.CharacterDetails.Boss)
                            {
                                continue;
                            }
                            if (CantTargetObjects && unit.Object)
                            {
                                continue;
                            }
                            if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                            {
                                continue;
                            }
                            if (OnlyTargetSummoned && unit.Summoned == false)
                            {
                                continue;
                            }
                            if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                            {
                                continue;
                            }

                            // Also requires CannotBeResurrected to be false, so only revivable
                            // ally corpses are scored.
                            if (unit.Dead == true && unit.CannotBeTargetedAsDead == false && unit.CannotBeResurrected == false && unit.Object == false && unit.IsThisUnitTargetable(true, false, true) == true)
                            {
                                if (!CanTargetUnderObstacles2 && IsThereAliveUnitInLocation(unit.CurrentLocation) == true)
                                {
                                    continue;
                                }

                                ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                            }
                        }
                        break;
                    }
                    else
                    {
                        foreach (Unit unit in UnitBattleManager.instance.ListOfTeams[Current_Team])
                        {
                            if (CantTargetBoss && unit.CharacterDetails.Boss)
                            {
                                continue;
                            }
                            if (CantTargetObjects && unit.Object)
                            {
                                continue;
                            }
                            if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                            {
                                continue;
                            }
                            if (OnlyTargetSummoned && unit.Summoned == false)
                            {
                                continue;
                            }
                            if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                            {
                                continue;
                            }

                            // Without the resurrection interaction, any targetable non-object ally
                            // corpse qualifies.
                            if (unit.Dead == true && unit.CannotBeTargetedAsDead == false && unit.Object == false && unit.IsThisUnitTargetable(true, false, true) == true)
                            {
                                if (!CanTargetUnderObstacles2 && IsThereAliveUnitInLocation(unit.CurrentLocation) == true)
                                {
                                    continue;
                                }

                                ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                            }
                        }
                        break;
                    }
                // Covers dead non-object units of any team, with the same corpse and obstacle
                // checks as the enemy case.
                case HighlightUnits.AllOnlyDead:
                    bool CanTargetUnderObstacles3 = skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CanTargetUnderObstacles) ? true : false;
                    foreach (List<Unit> unitList in UnitBattleManager.instance.ListOfTeams)
                    {
                        foreach (Unit unit in unitList)
                        {
                            if (CantTargetBoss && unit.CharacterDetails.Boss)
                            {
                                continue;
                            }
                            if (CantTargetObjects && unit.Object)
                            {
                                continue;
                            }
                            if (OnlyTargetLowHPTargets && unit.GetCurrentHPPercentage() >= 0.2f)
                            {
                                continue;
                            }
                            if (OnlyTargetSummoned && unit.Summoned == false)
                            {
                                continue;
                            }
                            if (OnlyTargetTilesWithBlood && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(unit.CurrentLocation, DynamicTileType.Blood) == null)
                            {
                                continue;
                            }

                            if (unit.Dead == true && unit.CannotBeTargetedAsDead == false && unit.Object == false && unit.IsThisUnitTargetable(false, false, true) == true)
                            {
                                if (!CanTargetUnderObstacles3 && IsThereAliveUnitInLocation(unit.CurrentLocation) == true)
                                {
                                    continue;
                                }

                                ScoreDirectTargetSkill(skill, unit, bonusvaluefordirectskillsNonObjects);
                            }
                        }
                    }
                    break;
                // These types produce no direct targets here; the square-based types have already
                // returned above.
                case HighlightUnits.EnemiesIncludingStealthed:
                case HighlightUnits.AllNonUnitSquares:
                case HighlightUnits.AllSquares:
                case HighlightUnits.AllSquaresNotCaster:
                default:
                    break;
            }
        }

        // Computes a candidate's value against one unit and adds it when that value plus the
        // skill's general extra reaches the minimum acceptable value. Damage and on-target effects
        // are scaled by target worth and the team adjustment. Location effects, the non-object
        // bonus and the sneaking penalty are added afterwards.
        void ScoreDirectTargetSkill(Skill skill, Unit Target, float bonusvaluetononobjects)
        {
            float ValueWhenTargetingUnit = 0f;
            // Target worth is blended toward 1 by intelligence, as in the self-targeting case.
            float TargetMultiplierValue = Target.EstimateUnitValue(Current_Team);
            TargetMultiplierValue = Mathf.Lerp(1f, TargetMultiplierValue, Current_Intelligence);

            ValueWhenTargetingUnit += EstimateDamageValueAgainstTarget(skill, Target);
            // Measured after damage alone. A sneaking unit using a skill with no estimated damage
            // is penalised below, whatever its effects are worth.
            bool IsHidden = Current_HasSneaking && ValueWhenTargetingUnit <= 0f ? true: false;
            ValueWhenTargetingUnit += EstimateValueFromSkillEffectsOnTarget(skill, Target, true);
            ValueWhenTargetingUnit *= TargetMultiplierValue;
            ValueWhenTargetingUnit = AdjustValueBasedOnTeam(Target, ValueWhenTargetingUnit);
            ValueWhenTargetingUnit += EstimateValueFromSkillLocationEffects(skill, Target.CurrentLocation, true, Target);
            // The flat bonus applies only to unit targets that are not objects.
            if (!Target.Object)
            {
                ValueWhenTargetingUnit += bonusvaluetononobjects;
            }
            if (IsHidden)
            {
                ValueWhenTargetingUnit -= AIValues.ValuePenaltyForSneakingMisuse;
            }

            // Lifts small positive values to just above 1.01 while keeping their order: 0.5
            // becomes 1.06 and 1.0 becomes 1.11. Zero and negative values are left unchanged.
            if (ValueWhenTargetingUnit > 0f && ValueWhenTargetingUnit < 1.01f)
            {
                ValueWhenTargetingUnit = (ValueWhenTargetingUnit * 0.1f) + 1.01f;
            }

            // The threshold counts the general extra in full, but AddToUsableSkillsList reduces it
            // for object targets. An object candidate can therefore pass here yet rank lower in
            // the list.
            if (ValueWhenTargetingUnit+ CurrentSkill_GeneralEffectsExtra_Value >= AIValues.MinimumAcceptableSkill_Value)
            {
                AddToUsableSkillsList(skill, Target.CurrentLocation, ValueWhenTargetingUnit, Target);
            }
        }
        // Scores a skill aimed at squares rather than units. It builds weighted points from living
        // units and collects both rule-required squares and blocked squares. These become scored
        // candidate squares through either a closest-to-enemy ordering or
        // HelperMethods.GetOverlappingTilesWithCount. It then adds location effects and keeps the
        // squares that pass the threshold. It returns early with no candidates when a required
        // dynamic tile type is missing from the map.
        void FindLocationsForFreeTargetingSkill(Skill skill, bool AvoidUnitSquares, bool AvoidCasterSquare)
        {
            // Holds each living unit's square with a weight, plus 0.02 entries for rule-required
            // squares. The list is passed to the overlap helper.
            List<(Vector2Int, float)> AreaAttackLocationsWithValueToConsiderList = new List<(Vector2Int, float)>();
            // Filled with the squares of the dynamic tiles that a targeting rule requires. It
            // serves as the candidate set in the closest-square branch and is passed to the
            // overlap helper otherwise.
            List<Vector2Int> SquaresToAvoidDueToSkillRestrictions = new List<Vector2Int>();
            // Starts with the wall squares. Depending on the flags, it then gains occupied
            // squares, the caster's square and pits. It is passed to the helper and, in the
            // closest-square branch, removed from the candidates.
            List<Vector2Int> SquaresUnusableDueToWalls = BattleMapManager.instance.GetAllWallLocationsOnArena();

            // Flat bonus added to each unit's weight when the skill's AI notes ask for it.
            float EstimatedExtraValueFromAoEUnits = 0f;
            if (skill.AINotes.Contains(AIOperationalNotes.AoETargeting_ExtraValueForUnits_1))
            {
                EstimatedExtraValueFromAoEUnits += 1f;
            }
            // AoE radius passed to the overlap helper. The note can force it to 1 regardless of
            // the skill's own AOERange.
            int AoERangeUsed = skill.AOERange;
            if (skill.AINotes.Contains(AIOperationalNotes.AoETargeting_ForceRange_1))
            {
                AoERangeUsed = 1;
            }
            // AoE-style skills count damage per unit. IgnoreCenter skills with a positive range,
            // and random multi-target damage skills, instead set the jump flag, which is passed to
            // the location-effect estimate.
            bool EstimateAoEDamageLocation = false;
            bool EstimateJumpDamageLocation = false;
            bool EstimateTileExitLocation = true;
            bool EstimateTargetSelfLogic = false;
            if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.AoEDamage) || skill.SpecialInteractions.Contains(SkillSpecialInteraction.DamageUnitInFreelySelectedTile))
            {
                EstimateAoEDamageLocation = true;
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.AoEDamage_IgnoreCenter))
            {
                EstimateAoEDamageLocation = true;
                if (skill.Range > 0)
                {
                    EstimateAoEDamageLocation = false;
                    EstimateJumpDamageLocation = true;
                }
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.DealDamageToXRandomUnitsWithinRange))
            {
                EstimateAoEDamageLocation = false;
                EstimateJumpDamageLocation = true;
            }
            if (skill.Range == 0)
            {
                EstimateTileExitLocation = true;
            }
            // Skills forced onto the caster already carry their self value in the general extra,
            // so no unit weights are built for them. The blocked-square additions inside the loop
            // are skipped as well.
            if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.ForceTargetSelf))
            {
                EstimateTargetSelfLogic = true;
            }

            foreach (List<Unit> unitList in UnitBattleManager.instance.ListOfTeams)
            {
                if(EstimateTargetSelfLogic)
                {
                    break;
                }
                foreach (Unit unit in unitList)
                {
                    if (unit.Dead == false)
                    {
                        // When unit squares must be avoided, each living unit blocks its square,
                        // except the caster's own square for a Self skill. Otherwise only the
                        // caster's square is blocked, and only when asked.
                        if(AvoidUnitSquares)
                        {
                            if (!(unit == Current_ControlledAIUnit && skill.highlightingtype == HighlightUnits.Self))
                            {
                                SquaresUnusableDueToWalls.Add(unit.CurrentLocation);
                            }
                        }
                        else if (AvoidCasterSquare && unit == Current_ControlledAIUnit)
                        {
                            SquaresUnusableDueToWalls.Add(unit.CurrentLocation);
                        }
                        
                        // The caster gets no weight entry while EstimateTileExitLocation is set,
                        // and this method sets it to true at the start.
                        if(EstimateTileExitLocation && unit == Current_ControlledAIUnit)
                        {
                            continue;
                        }

                        float ValueWhenTargetingTile = 0f;
                        float TargetMultiplierValue = unit.EstimateUnitValue(Current_Team);
                        TargetMultiplierValue = Mathf.Lerp(1f, TargetMultiplierValue, Current_Intelligence);

                        if (EstimateAoEDamageLocation)
                        {
                            ValueWhenTargetingTile += EstimateDamageValueAgainstTarget(skill, unit, true);
                        }

                        ValueWhenTargetingTile += EstimateValueFromSkillEffectsOnTarget(skill, unit, true);
                        ValueWhenTargetingTile += EstimatedExtraValueFromAoEUnits;

                        // Non-negative weights are raised to at least 0.1, so a unit with zero
                        // estimated value still contributes; 0 and 0.05 both become 0.1. Negative
                        // weights stay negative.
                        if(ValueWhenTargetingTile >= 0)
                        {
                            ValueWhenTargetingTile = Mathf.Clamp(ValueWhenTargetingTile, 0.1f, float.MaxValue);
                        }
                        // Scaling comes after the floor, so a 0.1 floor becomes 0.2 with a worth
                        // multiplier of 2, before the team adjustment.
                        ValueWhenTargetingTile *= TargetMultiplierValue;
                        ValueWhenTargetingTile = AdjustValueBasedOnTeam(unit, ValueWhenTargetingTile);
                        if (AIDebugLogging)
                        {
                            Debug.Log("Marking AoE Location: " + unit.CurrentLocation + " " + ValueWhenTargetingTile);
                        }
                        // Each entry pairs the unit's current square with its final weight.
                        AreaAttackLocationsWithValueToConsiderList.Add((unit.CurrentLocation, ValueWhenTargetingTile));
                    }
                }
            }
            // Rule-driven square lists are built only when the skill has targeting rules. Each
            // required dynamic tile type that is absent from the map ends the method with no
            // candidates.
            if (skill.ExtraTargetingRules.Count > 0)
            {
                float EasyStaticValueModifier = 0.02f;
                bool TempNeedToValidateDTileTypes = false;
                if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.BloodOnly))
                {
                    List<DynamicTile> dTilesOnTheMap = BattleMapManager.instance.GetAllTilesOfType(DynamicTileType.Blood);
                    if (dTilesOnTheMap.Count == 0)
                    {
                        // No blood on the map leaves nowhere to aim, so this skill adds nothing.
                        return;
                    }
                    foreach (DynamicTile dTile in dTilesOnTheMap)
                    {
                        SquaresToAvoidDueToSkillRestrictions.Add(dTile.Location);
                    }
                    TempNeedToValidateDTileTypes = true;

                }
                if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.DTilesOnlyNotPit))
                {
                    foreach (DynamicTile dTile in BattleMapManager.instance.ActiveDynamicTiles)
                    {
                        if (dTile.type != DynamicTileType.DeathHole)
                            SquaresToAvoidDueToSkillRestrictions.Add(dTile.Location);
                    }
                    // Counts every required square gathered so far, including blood squares from
                    // the rule above.
                    if (SquaresToAvoidDueToSkillRestrictions.Count == 0)
                    {
                        return;
                    }
                    TempNeedToValidateDTileTypes = true;
                }
                // Pits go into the blocked squares rather than the required ones.
                if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CantTargetPits))
                {
                    foreach (DynamicTile dTile in BattleMapManager.instance.ActiveDynamicTiles)
                    {
                        if (dTile.type == DynamicTileType.DeathHole)
                            SquaresUnusableDueToWalls.Add(dTile.Location);
                    }
                }
                // The required tile type comes from the skill's SpawnThisTile.
                if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.SpecificDTileOnly))
                {
                    List<DynamicTile> dTilesOnTheMap = BattleMapManager.instance.GetAllTilesOfType(skill.SpawnThisTile);
                    if (dTilesOnTheMap.Count == 0)
                    {
                        return;
                    }
                    foreach (DynamicTile dTile in dTilesOnTheMap)
                    {
                        SquaresToAvoidDueToSkillRestrictions.Add(dTile.Location);
                    }
                    TempNeedToValidateDTileTypes = true;
                }
                // When unit squares must be avoided, squares held by living units are dropped from
                // the required list. If that empties the list, the check below ends the method.
                if (AvoidUnitSquares)
                {
                    foreach (List<Unit> unitList in UnitBattleManager.instance.ListOfTeams)
                    {
                        foreach (Unit unit in unitList)
                        {
                            if (unit.Dead == false)
                            {
                                SquaresToAvoidDueToSkillRestrictions.Remove(unit.CurrentLocation);
                            }
                        }
                    }
                }
                // Exits only when a tile rule had to be satisfied. Other rules, such as
                // CantTargetPits alone, leave the empty list in place and continue.
                if (TempNeedToValidateDTileTypes && SquaresToAvoidDueToSkillRestrictions.Count == 0)
                {
                    return;
                }
                // Each required square is also entered as a 0.02 weight point in the list handed
                // to the overlap helper. The guard holds with the fixed 0.02 set above.
                if (EasyStaticValueModifier > 0f)
                {
                    foreach (Vector2Int location in SquaresToAvoidDueToSkillRestrictions)
                    {
                        AreaAttackLocationsWithValueToConsiderList.Add((location, EasyStaticValueModifier));
                    }
                }

            }

            // Passed to the overlap helper as its minimum bonus value.
            float MinimumBonusValueFromRangeEstimation = 0.01f;

            List<(Vector2Int, float)> OverlappedLocationsWithHelpingSquaresAfterExtraModifier;
            // With this AI note, the candidates are the required squares minus the blocked ones.
            // They are ranked by the CloseToEnemyCenterFarFromOwn criterion and given descending
            // values starting at 5.
            if (skill.AINotes.Contains(AIOperationalNotes.FreeformTargeting_ClosestSquareToEnemy_FROMLIMITEDLIST))
            {
                if (SquaresToAvoidDueToSkillRestrictions.Count == 0)
                {
                    return;
                }
                foreach (Vector2Int location in SquaresUnusableDueToWalls)
                {
                    SquaresToAvoidDueToSkillRestrictions.Remove(location);
                }

                OverlappedLocationsWithHelpingSquaresAfterExtraModifier = OrderLocationsBasedOnCriteria(SquaresToAvoidDueToSkillRestrictions, null, LocationOrderCriteria.CloseToEnemyCenterFarFromOwn, null, 0);
                float TotalAmount = 5f;
                // Values drop evenly by 5 divided by the count. With 4 squares they are 5, 3.75,
                // 2.5 and 1.25, so the first-ranked square scores highest.
                float priorotyStep = TotalAmount / OverlappedLocationsWithHelpingSquaresAfterExtraModifier.Count;
                for (int i = 0; i < OverlappedLocationsWithHelpingSquaresAfterExtraModifier.Count; i++)
                {
                    OverlappedLocationsWithHelpingSquaresAfterExtraModifier[i] = (OverlappedLocationsWithHelpingSquaresAfterExtraModifier[i].Item1, TotalAmount - (i * priorotyStep));
                }
            }
            else
            {
                // The last four arguments are the arena's inner bounds, one square inside the wall
                // corners on each axis. For example, corners at x 0 and 10 give x from 1 to 9.
                OverlappedLocationsWithHelpingSquaresAfterExtraModifier = HelperMethods.GetOverlappingTilesWithCount(AreaAttackLocationsWithValueToConsiderList, SquaresToAvoidDueToSkillRestrictions, SquaresUnusableDueToWalls, MinimumBonusValueFromRangeEstimation, AoERangeUsed, BattleMapManager.instance.BottomLeftWallCorner.x + 1,
                    BattleMapManager.instance.TopRightWallCorner.x - 1,
                    BattleMapManager.instance.BottomLeftWallCorner.y + 1,
                    BattleMapManager.instance.TopRightWallCorner.y - 1);

            }

            // Adds location effects to every candidate square. For Self skills it also subtracts,
            // for each dynamic tile on the square, the estimated value of the caster setting that
            // tile off.
            for (int i = 0; i < OverlappedLocationsWithHelpingSquaresAfterExtraModifier.Count; i++)
            {
                float ExtraValueAddon = EstimateValueFromSkillLocationEffects(skill, OverlappedLocationsWithHelpingSquaresAfterExtraModifier[i].Item1, EstimateJumpDamageLocation);
                if (skill.highlightingtype == HighlightUnits.Self)
                {
                    foreach(DynamicTile dTile in BattleMapManager.instance.GetDynamicTilesOnTile(OverlappedLocationsWithHelpingSquaresAfterExtraModifier[i].Item1))
                    {
                        ExtraValueAddon -= EstimateValueFromCausingDynamicTileEnterActivation(dTile, Current_ControlledAIUnit);
                    }
                }
                // The list holds value tuples, so a changed value must be written back as a new
                // tuple at the same index.
                if (ExtraValueAddon != 0)
                {
                    OverlappedLocationsWithHelpingSquaresAfterExtraModifier[i] = (OverlappedLocationsWithHelpingSquaresAfterExtraModifier[i].Item1, OverlappedLocationsWithHelpingSquaresAfterExtraModifier[i].Item2 + ExtraValueAddon);
                    if (AIDebugLogging)
                    {
                        Debug.Log(OverlappedLocationsWithHelpingSquaresAfterExtraModifier[i].Item1 + " / extra value: "+ ExtraValueAddon);
                    }
                }
            }

            if (AIDebugLogging)
            {
                Debug.Log("AoE skill targeting: " + skill);
                foreach ((Vector2Int, float) pair in OverlappedLocationsWithHelpingSquaresAfterExtraModifier)
                {
                    Debug.Log("Location: " + pair + " " + CurrentSkill_GeneralEffectsExtra_Value.ToString());
                }
            }
            foreach ((Vector2Int, float) pair in OverlappedLocationsWithHelpingSquaresAfterExtraModifier)
            {
                // Uses the same threshold as direct targeting. Square candidates are added with no
                // target, so AddToUsableSkillsList applies the full general extra.
                if (pair.Item2 + CurrentSkill_GeneralEffectsExtra_Value >= AIValues.MinimumAcceptableSkill_Value)
                {
                    AddToUsableSkillsList(skill, pair.Item1, pair.Item2 ,null);
                }
            }

        }
        // Applies the current skill's shared values to a candidate: value plus general extra,
        // times the stats multiplier. For example, value 2, extra 1 and multiplier 1.2 give 3.6.
        void AddToUsableSkillsList(Skill skill, Vector2Int Location, float value, Unit Target)
        {
            // Object targets only receive the part of the general extra above 6, clamped to
            // 0..999: an extra of 8 adds 2, and an extra of 4 adds nothing. A null target, as from
            // square targeting, takes the else branch.
            if (Target && Target.Object)
            {
                returnable.Add((skill, Location, (value + Mathf.Clamp(CurrentSkill_GeneralEffectsExtra_Value -6f, 0f, 999f) ) * CurrentSkill_BasicStatsValue_Modifier, Target));
            }
            else
            {
                returnable.Add((skill, Location, (value + CurrentSkill_GeneralEffectsExtra_Value) * CurrentSkill_BasicStatsValue_Modifier, Target));
            }
        }

        // The sort has already run by this point, so the log shows the final order.
        if (AIDebugLogging)
        {
            Debug.Log("AI skill listing:");
            foreach ((Skill, Vector2Int, float, Unit) pair in returnable)
            {
                Debug.Log("skill value: " + pair);
            }
        }
        // The list may be empty when nothing passed the threshold and no barrel options were
        // added.
        return returnable;
    }

    /// <summary>
    /// Builds a per-skill multiplier starting at 1. Free actions and higher rarity raise it; mana
    /// cost relative to current mana and using the last charge lower it. Nothing here clamps the
    /// result, so every candidate value for the skill scales by whatever it reaches.
    /// </summary>
    private float GetBasicUsageValueMultiplierForSkill(Skill skill)
    {
        float ReturnedModValue = 1f;

        // A skill that consumes no turns earns the instant bonus, unless the character has the
        // ZeroCooldowns speciality.
        if (skill.ConsumesTurns == 0 && !Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ZeroCooldowns))
        {
            ReturnedModValue += AIValues.InstantSkill_Bonus_Multiplier;
        }

        int ManaCost = skill.GetManaCost();
        if (ManaCost > 0)
        {
            // The penalty scales with the share of current mana spent, with mana floored at 1 to
            // avoid dividing by zero. A cost of 10 at mana 20 costs 0.5 times the penalty; at mana
            // 0 it costs 10 times.
            ReturnedModValue -= ((float)ManaCost / 
                (Mathf.Clamp(Current_Mana, 1, int.MaxValue))) * AIValues.SkillManaCost_Penalty_Value;
        }

        // Only a skill with exactly one remaining charge is penalised.
        if(skill.ChargesPerBattleLeft == 1)
        {
            ReturnedModValue -= AIValues.SkillLastChargeCost_Penalty_Value;
        }

        // Epic skills get the rarity bonus twice, Rare skills once, and other rarities none.
        if (skill.SkillRarity == Rarity.Epic)
        {
            ReturnedModValue += AIValues.SkillRarity_Bonus_Value + AIValues.SkillRarity_Bonus_Value;
        }
        else if (skill.SkillRarity == Rarity.Rare)
        {
            ReturnedModValue += AIValues.SkillRarity_Bonus_Value;
        }

        return ReturnedModValue;
    }
}
