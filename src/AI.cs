/*
 * Picks and carries out situational skill uses for the controlled AI unit.
 * CheckForSituationalOpportunities scores each given skill through the branch chosen by its
 * AINotes, mostly via EstimateValueForSituationalSkill. It collects (skill, unit, tile, value)
 * tuples and returns one of them, with randomness that shrinks as Current_Intelligence rises, or a
 * -99 tuple when none qualify. UseSkill is a coroutine that flashes the matching UI button, hands
 * the skill to SkillController, waits for animations and then calls HandleAIAction again while the
 * turn still belongs to this AI. The tile helpers search square rings of growing radius around a
 * tile for free cells, and return the start tile itself as their failure signal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
public partial class AI : MonoBehaviour
{
    //LEVEL 1 - CHECKERS
    private (Skill skill, Unit user, Vector2Int? skill_user_position_tile, float situationalvalue) CheckForSituationalOpportunities(List<Skill> SituationalSkills, Skill AboutToUseSkill = null, Unit CurrentTarget = null)
    {
        // Returns whether Target passes IsThisUnitTargetable. The first argument is true only for
        // skills that highlight Friendly, FriendlyNotSelf or Self, so support skills are checked
        // against allies and all other skills against hostiles.
        bool CanThisSituationalSkillTargetThisUnit(Unit Target, Skill skill)
        {
            bool CheckForFriendlies = false;
            if (skill.highlightingtype == HighlightUnits.Friendly || skill.highlightingtype == HighlightUnits.FriendlyNotSelf || skill.highlightingtype == HighlightUnits.Self)
            {
                CheckForFriendlies = true;
            }
            return (Target.IsThisUnitTargetable(CheckForFriendlies, false, false));            
        }

        // Difficulty roll: with a skip chance of 0.25, about one call in four returns the same -99
        // "nothing found" tuple as the empty case, before any skill is evaluated.
        if (ChanceToSkipSituationalOpportunities > 0 && Random.value < ChanceToSkipSituationalOpportunities)
        {
            return (null, null, null, -99);
        }

        if (AIDebugLogging) { Debug.Log("Checking for situational opportunities"); }          
        List<(Skill, Unit, Vector2Int?, float)> Opportunities = new List<(Skill, Unit, Vector2Int?, float)>();
        // Resyncs CurrentLocation from the rounded transform position, because every distance,
        // reach and area check below reads CurrentLocation rather than the transform.
        Current_ControlledAIUnit.CurrentLocation = Vector2Int.RoundToInt(Current_ControlledAIUnit.transform.position);
        // Units in the one-tile area around the AI unit; these are only read at the end, to look
        // for barrels to push with the default attack.
        List<Unit> UnitsAdjacentToAIUnit = GetUnitsWithinAOE(Current_ControlledAIUnit.CurrentLocation, 1, true, false, true);

        // These two values are state shared with CreateNewOpportunity. The loop sets them for each
        // skill, and they are set again for the default attack before the barrel pass, so every
        // recorded opportunity uses the values of the skill it belongs to.
        float CurrentGeneralSkillValue = 0;        
        float CurrentSkillUsageMultiplier = 1;
        // Opportunities are sorted best first, so this returns an index between 0 and HighestIndex
        // times a random fraction up to 1 minus intelligence. Example: intelligence 0.8 and five
        // opportunities give HighestIndex 4 and a fraction of at most 0.2, so 4 × 0.2 = 0.8 rounds
        // to index 1 at worst. Intelligence 1 always gives index 0.
        int PickRandomizedIndexForDifficultyValue(int HighestIndex)
        {
            //The opportunities are sorted by value, so a smarter AI picks an index closer to the best one.
            //Random range of the distance is: 0 to 1 - intelligence.
            float value = Random.Range(0, 1 - Current_Intelligence);
            return (Mathf.RoundToInt(HighestIndex * value));
        }

        // Final score = (value + CurrentGeneralSkillValue) × CurrentSkillUsageMultiplier, then ×10
        // and / nearest-enemy distance if the skill has those notes. Example: value 3, general 2,
        // multiplier 1.5 gives 7.5. MultiplyValueBy10 makes that 75, and an enemy 3 tiles away
        // then gives 25.
        void CreateNewOpportunity(Skill skill, Unit target, Vector2Int? Location, float value)
        {
            value += CurrentGeneralSkillValue;
            value *= CurrentSkillUsageMultiplier;

            if (skill.AINotes.Contains(AIOperationalNotes.MultiplyValueBy10))
            {
                value *= 10;
            }
            if (skill.AINotes.Contains(AIOperationalNotes.ValueIsDividedByDistanceFromNearestEnemy))
            {
                // Starts at 100, so with no living non-object enemy the value is divided by 100
                // and the skill is heavily discounted.
                int DistanceFromClosestEnemyToOwner = 100;
                foreach (Unit unit in UnitBattleManager.instance.AliveUnitsInGame)
                {
                    if (!unit.Object && !unit.Dead && unit.Team != Current_Team)
                    {
                        int CurrentDistance = HelperMethods.CalculateSimpleDistanceBetweenTiles(unit.CurrentLocation, Current_ControlledAIUnit.CurrentLocation);
                        if (CurrentDistance < DistanceFromClosestEnemyToOwner)
                        {
                            DistanceFromClosestEnemyToOwner = CurrentDistance;
                        }
                    }
                }
                value /= DistanceFromClosestEnemyToOwner;
            }
            Opportunities.Add((skill, target, Location, value));
        }

        // Linear scan by skill reference. It is used so that the forced racial summon below is
        // only added when no other branch has already queued the same skill.
        bool DoOpportunitiesIncludeThisSkill(Skill skill)
        {
            foreach ((Skill, Unit, Vector2Int?, float) TempOpportunity in Opportunities)
            {
                Skill s = TempOpportunity.Item1;
                if (skill == s)
                {
                    return true;
                }
            }
            return false;
        }

        // The threshold is tested against the raw estimate plus the general value, before the
        // usage multiplier and the ×10 or distance notes apply. Example: an estimate of 3 with a
        // general value of 2 gives 5 > 4.5 and passes. The blood, summon and fixed-value branches
        // skip this test.
        float MinimumValueToJustifyUsingMostSkills = 4.5f;

        foreach (Skill currentskill in SituationalSkills)
        {
            // Recomputed for every skill, so the sneaking penalty and the distance bonus below
            // never carry over to the next skill.
            CurrentGeneralSkillValue = EstimateGeneralValueFromSkillEffects(currentskill) + currentskill.SituationalAISkill_BonusValue;
            CurrentSkillUsageMultiplier = GetBasicUsageValueMultiplierForSkill(currentskill);

            // While sneaking, skills with no base damage and no stat scaling lose value. Any
            // damaging skill keeps its value.
            if (Current_HasSneaking && currentskill.BaseDamage <= 0 && currentskill.DamageScalesFromStats.Count == 0)
            {
                CurrentGeneralSkillValue -= AIValues.ValuePenaltyForSneakingMisuse;
            }

            // Same nearest-enemy scan as in CreateNewOpportunity. Within 5 tiles the skill gains
            // 10, otherwise it loses 10, and that includes the case with no enemies left, where
            // the distance stays 100.
            if (currentskill.AINotes.Contains(AIOperationalNotes.IncreaseValueBy10IfWithin5TilesOfEnemyOtherwiseNegative))
            {
                int DistanceFromClosestEnemyToOwner = 100;
                foreach (Unit unit in UnitBattleManager.instance.AliveUnitsInGame)
                {
                    if (!unit.Object && !unit.Dead && unit.Team != Current_Team)
                    {
                        int CurrentDistance = HelperMethods.CalculateSimpleDistanceBetweenTiles(unit.CurrentLocation, Current_ControlledAIUnit.CurrentLocation);
                        if (CurrentDistance < DistanceFromClosestEnemyToOwner)
                        {
                            DistanceFromClosestEnemyToOwner = CurrentDistance;
                        }
                    }
                }
                if (DistanceFromClosestEnemyToOwner <= 5)
                {
                    CurrentGeneralSkillValue += 10;
                }
                else
                {
                    CurrentGeneralSkillValue -= 10;
                }
            }

            // A skill with the PreventUse… note is only considered if the unit was damaged
            // recently or the pending skill deals damage (base damage above 0 or any scaling
            // stat). A null AboutToUseSkill counts as not attacking. Skills without the note
            // always pass.
            if (!currentskill.AINotes.Contains(AIOperationalNotes.PreventUseIfNotDamagedRecentlyAndNotAttackingThisTurn) || Current_ControlledAIUnit.ThisUnitWasDamagedRecently 
                || (AboutToUseSkill && (AboutToUseSkill.BaseDamage > 0 || AboutToUseSkill.DamageScalesFromStats.Count != 0)))
            {
                // Only the first matching note in this else-if chain is evaluated for a skill. The
                // pending-skill and racial checks further down run in addition to it.
                if (currentskill.AINotes.Contains(AIOperationalNotes.GeneralPositionalValueCheck))
                {
                    // Every reachable, targetable unit becomes its own opportunity, so one skill
                    // can queue several entries that compete in the sort.
                    List<Unit> ListOfUnitsAffectedByThisSkill = GetListOfUnitsThisSkillCanCurrentlyReach(Current_ControlledAIUnit.CurrentLocation, currentskill);
                    foreach (Unit Target in ListOfUnitsAffectedByThisSkill)
                    {
                        if (CanThisSituationalSkillTargetThisUnit(Target, currentskill))
                        {
                            float value = EstimateValueForSituationalSkill(currentskill, Target, Current_ControlledAIUnit.CurrentLocation);
                            if (value + CurrentGeneralSkillValue > MinimumValueToJustifyUsingMostSkills)
                            {
                                CreateNewOpportunity(currentskill, Target, null, value);
                            }
                        }                        
                    }
                }
                else if (currentskill.AINotes.Contains(AIOperationalNotes.GeneralValueCheckOnSelf))
                {                
                    // Self-targeted variant. The skill is scored against the AI unit on its own
                    // tile.
                    float value = EstimateValueForSituationalSkill(currentskill, Current_ControlledAIUnit, Current_ControlledAIUnit.CurrentLocation);
                    if (value + CurrentGeneralSkillValue > MinimumValueToJustifyUsingMostSkills)
                    {
                        CreateNewOpportunity(currentskill, Current_ControlledAIUnit, null, value);
                    }
                }
                else if (currentskill.AINotes.Contains(AIOperationalNotes.CheckForKnockbackValue))
                {
                    // The same per-target pass as the positional check. The knockback part of the
                    // score comes from the knockback section of EstimateValueForSituationalSkill.
                    List<Unit> ListOfUnitsAffectedByThisSkill = GetListOfUnitsThisSkillCanCurrentlyReach(Current_ControlledAIUnit.CurrentLocation, currentskill);
                    foreach (Unit Target in ListOfUnitsAffectedByThisSkill)
                    {
                        if (CanThisSituationalSkillTargetThisUnit(Target, currentskill))
                        {
                            float value = EstimateValueForSituationalSkill(currentskill, Target, Current_ControlledAIUnit.CurrentLocation);
                            if (value + CurrentGeneralSkillValue > MinimumValueToJustifyUsingMostSkills)
                            {
                                CreateNewOpportunity(currentskill, Target, null, value);
                            }
                        }                        
                    }
                }
                else if (currentskill.AINotes.Contains(AIOperationalNotes.ValueFromNearbyBlood_Self_BuffDuration))
                {
                    // Counts blood tiles in the one-tile area around the user. The count is passed
                    // in the duration slot of the buff estimator, so more blood scores as a longer
                    // buff. Abs makes the buff score count as a gain whatever its sign, and there
                    // is no threshold test here.
                    int numberofblood = GetNumberOfSpecificDynamicTilesWithinAOE(Current_ControlledAIUnit.CurrentLocation, 1, DynamicTileType.Blood);                    
                    if (numberofblood > 0)
                    {
                        float value = EstimateValueForSituationalSkill(currentskill, Current_ControlledAIUnit, Current_ControlledAIUnit.CurrentLocation);
                        float actualvalue = Mathf.Abs(EstimateValueFromDebuffOrFlippedValueFromBuff(currentskill.CausesBuffOnSelf, Current_ControlledAIUnit, numberofblood));                       
                        CreateNewOpportunity(currentskill, Current_ControlledAIUnit, null, value + actualvalue);
                    }
                }
                else if (currentskill.AINotes.Contains(AIOperationalNotes.ValueFromNearbyBlood_Self_SpecialNumberHealing))
                {
                    int numberofblood = GetNumberOfSpecificDynamicTilesWithinAOE(Current_ControlledAIUnit.CurrentLocation, 1, DynamicTileType.Blood);
                    if (numberofblood > 0)
                    {
                        float value = EstimateValueForSituationalSkill(currentskill, Current_ControlledAIUnit, Current_ControlledAIUnit.CurrentLocation);
                        // Healing is scored as blood count × SpecialEffectStrength. Example: 3
                        // blood tiles and strength 4 are valued as 12 points of healing.
                        float actualvalue = EstimateValueFromHealingEffect(Current_ControlledAIUnit, numberofblood * currentskill.SpecialEffectStrength);
                        CreateNewOpportunity(currentskill, Current_ControlledAIUnit, null, value + actualvalue);
                    }
                }
                else if (currentskill.AINotes.Contains(AIOperationalNotes.UseOnlyBelow30PercentHP))
                {
                    // GetCurrentHPPercentage is compared as a fraction, so 0.3 means 30% HP or
                    // less.
                    if (Current_ControlledAIUnit.GetCurrentHPPercentage() <= 0.3f)
                    {
                        float value = EstimateValueForSituationalSkill(currentskill, Current_ControlledAIUnit, Current_ControlledAIUnit.CurrentLocation);
                        if (value + CurrentGeneralSkillValue > MinimumValueToJustifyUsingMostSkills)
                        {
                            CreateNewOpportunity(currentskill, Current_ControlledAIUnit, null, value);
                        }
                    }
                }
                else if (currentskill.AINotes.Contains(AIOperationalNotes.Summons_OnlyBelow4Moves_UseOnSafeTileCloseToEnemy) && Current_ControlledAIUnit.MovesLeft < 4)
                {
                    // Only considered with fewer than 4 moves left. The helper returns the unit's
                    // own tile when it finds nothing, because its ring search never includes the
                    // centre, so equality means no tile was found and the summon is skipped.
                    Vector2Int TileToSummonOn = GetRandomFreeTileNextToTile(Current_ControlledAIUnit.CurrentLocation, LocationOrderCriteria.CloseToEnemyCenterFarFromOwn, currentskill.Range);
                    if (TileToSummonOn != Current_ControlledAIUnit.CurrentLocation)
                    {
                        CreateNewOpportunity(currentskill, null, TileToSummonOn, 0);                                    
                    }                        
                }
                else if (currentskill.AINotes.Contains(AIOperationalNotes.Summons_UseOnSafeTileFarFromEnemy))
                {                    
                    // This helper scans the whole range and never returns harmful tiles. It also
                    // returns the start tile on failure, hence the same equality guard.
                    Vector2Int TileToSummonOn = GetRandomFreeTileBasedOnCriteria(Current_ControlledAIUnit.CurrentLocation, LocationOrderCriteria.FarFromEnemyCenterFarFromOwn, currentskill.Range);
                    if (TileToSummonOn != Current_ControlledAIUnit.CurrentLocation)
                    {
                        CreateNewOpportunity(currentskill, null, TileToSummonOn, 0);
                    }                                                      
                }
                else if (currentskill.AINotes.Contains(AIOperationalNotes.Summons_UseOnSafeTileCloseToEnemy))
                {
                    Vector2Int TileToSummonOn = GetRandomFreeTileBasedOnCriteria(Current_ControlledAIUnit.CurrentLocation, LocationOrderCriteria.CloseToEnemyCenterFarFromOwn, currentskill.Range);
                    if (TileToSummonOn != Current_ControlledAIUnit.CurrentLocation)
                    {
                        CreateNewOpportunity(currentskill, null, TileToSummonOn, 0);
                    }                    
                }
                else if (currentskill.AINotes.Contains(AIOperationalNotes.CheckFoInstantBarrelCreationOpportunity))
                {
                    // Reach is measured with the LOSCheckForBarrelPushing skill, not with the
                    // current skill. Only living enemies between 2 tiles and the maximum melee
                    // knockback (base plus both bonuses) qualify.
                    List<Unit> ListOfUnitsAffectedByThisSkill = GetListOfUnitsThisSkillCanCurrentlyReach(Current_ControlledAIUnit.CurrentLocation, LOSCheckForBarrelPushing);
                    foreach (Unit Target in ListOfUnitsAffectedByThisSkill)
                    {
                        if (!Target.Dead && !Target.Object && Target.Team != Current_Team)
                        {
                            int distancebetweenTargetandUser = HelperMethods.CalculateSimpleDistanceBetweenTiles(Target.CurrentLocation, Current_ControlledAIUnit.CurrentLocation);
                            int MaxKBAllowedWithBonuses = Current_MeleeKBDistance + Current_BonusToKB + Current_BarrelBonusKB;
                            if (distancebetweenTargetandUser > 1 && distancebetweenTargetandUser <= MaxKBAllowedWithBonuses)
                            {
                                // diff is the one-step direction from user to target, with each
                                // axis clamped to -1..1. Example: user (0,0) and target (3,1) give
                                // diff (1,1), a barrel tile at (2,0) and a move tile at (1,1).
                                Vector2Int diff = new Vector2Int(Mathf.Clamp(Target.CurrentLocation.x - Current_ControlledAIUnit.CurrentLocation.x, -1, 1), Mathf.Clamp(Target.CurrentLocation.y - Current_ControlledAIUnit.CurrentLocation.y, -1, 1));
                                Vector2Int TileToBecomeBarrel = Target.CurrentLocation - diff;
                                Vector2Int TileToMoveTo = Current_ControlledAIUnit.CurrentLocation + diff;
                                // The opportunity is dropped if the tile the user would step onto
                                // has harmful dynamic tiles.
                                if (!BattleMapManager.instance.DoesThisTileHaveHarmfulDynamicTiles(TileToMoveTo, false))
                                {
                                    float barrelvalue = EstimateValueForBreakingObject(TileToBecomeBarrel);
                                    // Example: maximum knockback 4 and a distance of 3 give (2 + 4
                                    // − 3) × 3 = 9. A target at exactly the maximum distance gives
                                    // 6.
                                    float KBValue = (2 + MaxKBAllowedWithBonuses - distancebetweenTargetandUser) * 3; //an increment of 3 for every tile short of the max KB allowed.
                                    float Value = barrelvalue + KBValue;
                                    Value *= BarrelPushingValueMultiplier;
                                    // The stored value is scaled by the barrel multiplier and
                                    // divided by 1 + InstantSkill_Bonus_Multiplier, while the
                                    // threshold test below uses the unscaled sum.
                                    Value /= (1 + AIValues.InstantSkill_Bonus_Multiplier);
                                    if (barrelvalue + KBValue + CurrentGeneralSkillValue > MinimumValueToJustifyUsingMostSkills)
                                    {
                                        CreateNewOpportunity(currentskill, null, TileToMoveTo, Value);
                                    }
                                }
                            }
                        }
                    }
                }

                //We create these additional if's so that instant skills get picked in priority
                if (AboutToUseSkill == null)
                {
                    // With no pending attack, this note adds a flat base of 4 (before the general
                    // value and the multiplier) without the 4.5 threshold test.
                    if (currentskill.AINotes.Contains(AIOperationalNotes.InceaseValueIfNoViableSkills))
                    {
                        CreateNewOpportunity(currentskill, Current_ControlledAIUnit, null, 4); 
                    }
                }
                else
                {
                    // The pending-skill checks form an else-if chain, so a skill gets at most one
                    // of these fixed base values of 30. This one needs the pending skill to scale
                    // from STR or PhysicalDamage.
                    if (currentskill.AINotes.Contains(AIOperationalNotes.Instant_Self_UseBeforeAttackScalingFromSTRorPDMG)
                        && (AboutToUseSkill.DamageScalesFromStats.Contains(StatTypes.STR) || AboutToUseSkill.DamageScalesFromStats.Contains(StatTypes.PhysicalDamage)))
                    {
                        CreateNewOpportunity(currentskill, Current_ControlledAIUnit, null, 30);
                    }
                    else if (currentskill.AINotes.Contains(AIOperationalNotes.Instant_Self_UseBeforeAttackScalingFromAP)
                        && (AboutToUseSkill.DamageScalesFromStats.Contains(StatTypes.MovesLeft) || DoesSkillHaveThisInteraction(AboutToUseSkill, SkillSpecialInteraction.KnockbackBasedOnCurrentAP)))
                    {
                        // Matches pending skills that scale from MovesLeft or whose knockback
                        // depends on the current AP.
                        CreateNewOpportunity(currentskill, Current_ControlledAIUnit, null, 30);
                    }
                    else if (currentskill.AINotes.Contains(AIOperationalNotes.Instant_Self_UseBeforeDealingDamage)
                        && (AboutToUseSkill.BaseDamage > 0 || (AboutToUseSkill.BaseDamage == 0 && AboutToUseSkill.DamageScalesFromStats.Count > 0)))
                    {
                        // Matches any damaging pending skill: positive base damage, or zero base
                        // damage with at least one scaling stat.
                        CreateNewOpportunity(currentskill, Current_ControlledAIUnit, null, 30);
                    }
                    else if (CurrentTarget && currentskill.AINotes.Contains(AIOperationalNotes.Summons_OnlyWhenCanAttack_FarthestViableAttackLocation))
                    {
                        // The summon is only considered when the pending skill actually deals
                        // damage and a target was given.
                        if (AboutToUseSkill.BaseDamage > 0 || (AboutToUseSkill.BaseDamage == 0 && AboutToUseSkill.DamageScalesFromStats.Count > 0))
                        {
                            // Desired distance = max(2, attack reach) + AGI bonus, clamped to
                            // 2..6. The AGI bonus is −2 + AGI/4 with integer division, clamped to
                            // 0..10. Example: reach 1 and AGI 14 give 2 + (−2 + 3) = 3.
                            int DesiredDistanceFromTargetForAttack = Mathf.Max(2, Current_ControlledAIUnit.CharacterDetails.HowFarCanThisCharacterCurrentlyReachWithAttack());
                            int AGIBonus = Mathf.Clamp(-2 + (Current_ControlledAIUnit.CharacterDetails.AGI.GetBaseValue() / 4), 0, 10);
                            DesiredDistanceFromTargetForAttack += AGIBonus;
                            DesiredDistanceFromTargetForAttack = Mathf.Clamp(DesiredDistanceFromTargetForAttack, 2, 6);
                            int MinDesiredDistance = 0;
                            Vector2Int LocationToSummon = GetFreeTileAsFarFromEnemyAsPossibleAndMaintainUseRange(CurrentTarget.CurrentLocation, Current_ControlledAIUnit.CurrentLocation, currentskill.Range, DesiredDistanceFromTargetForAttack, MinDesiredDistance, LocationOrderCriteria.FarFromEnemyCenterFarFromOwn);
                            // Here the failure signal compared against is the target's location,
                            // which is the location passed first to the helper.
                            if (LocationToSummon != CurrentTarget.CurrentLocation)
                            {
                                CreateNewOpportunity(currentskill, null, LocationToSummon, 0);
                            }                            
                        }
                    }
                }

                if (currentskill.AINotes.Contains(AIOperationalNotes.ForceUseAboveTurn2KitsuneRacial))
                {
                    // From turn 3 on, this racial skill is queued near the enemy centre, but only
                    // if no earlier branch has already queued it.
                    if (TurnHandler.instance.TurnNumber > 2 && !DoOpportunitiesIncludeThisSkill(currentskill))
                    {
                        Vector2Int TileToSummonOn = GetRandomFreeTileBasedOnCriteria(Current_ControlledAIUnit.CurrentLocation, LocationOrderCriteria.CloseToEnemyCenterFarFromOwn, currentskill.Range);
                        if (TileToSummonOn != Current_ControlledAIUnit.CurrentLocation)
                        {
                            CreateNewOpportunity(currentskill, null, TileToSummonOn, 0);
                        }
                    }
                }
            }                
        }

        //Ending the checks with default attack for barrels
        CurrentGeneralSkillValue = EstimateGeneralValueFromSkillEffects(SkillController.instance.DefaultAttackSkill);
        // Swaps the shared scoring state to the default attack, so barrel opportunities are not
        // scored with the last skill's general value and multiplier.
        CurrentSkillUsageMultiplier = GetBasicUsageValueMultiplierForSkill(SkillController.instance.DefaultAttackSkill);
        foreach (Unit unit in UnitsAdjacentToAIUnit)
        {
            if (unit.Object && unit.ObjectType == ObjectUnit.Barrel)
            {
                // Knockback distance is the melee knockback plus the barrel bonus, with a unit
                // modifier of 1 and no debuff value. Only barrels with a positive result are
                // queued.
                float barrelvalue = EstimateValueFromKnockback(Current_ControlledAIUnit.CurrentLocation, unit, Current_MeleeKBDistance + Current_BarrelBonusKB, 1, 0);
                barrelvalue *= BarrelPushingValueMultiplier;
                if (barrelvalue > 0)
                {
                    CreateNewOpportunity(SkillController.instance.DefaultAttackSkill, unit, null, barrelvalue);
                }
            }
        }

        if (AIDebugLogging)
        {
            foreach ((Skill, Unit, Vector2Int?, float) TempOpportunity in Opportunities)
            {
                Debug.Log(TempOpportunity);
            }
        }        

        // Sorted by value, highest first, so index 0 is the best opportunity and larger indexes
        // are worse ones.
        if (Opportunities.Count > 1)
        {
            Opportunities.Sort((a, b) => b.Item4.CompareTo(a.Item4));
            int IndexOfOpportunityToReturn = PickRandomizedIndexForDifficultyValue(Opportunities.Count - 1);
            return Opportunities[IndexOfOpportunityToReturn];
        }
        else if (Opportunities.Count == 1)
        {
            return Opportunities[0];
        }
        else //No opportunities, abort
        {
            return (null, null, null, -99);
        }
    }

    /// <summary>
    /// Maps a summon type number to a value by bands. Example: 1250 gives 9, 2101 gives 5, and 2100
    /// or any of 2103–2299 gives 26. Anything 2300 and above falls through to 0.
    /// </summary>
    private int GetValueForSummonType(int SummonType)
    {
        int Value = 0;
        if (SummonType < 1200)
        {
            Value = 5; //mice
        }
        else if (SummonType < 1300) //skull
        {
            Value = 9;
        }
        else if (SummonType < 1400) //wood
        {
            Value = 14;
        }
        else if (SummonType < 1500) //ghosts and samurai
        {
            Value = 18;
        }
        else if (SummonType < 1600) //Pelican/Dark Samurai
        {
            Value = 22;
        }
        else if (SummonType < 2100) //enemies
        {
            Value = 17;
        }
        else if (SummonType == 2101) //trap
        {
            Value = 5;
        }
        else if (SummonType == 2102) //bomb
        {
            Value = 10;
        }
        else if (SummonType < 2300) //carapine
        {
            Value = 26;
        }
        return Value;
    }

    private float EstimateValueForSituationalSkill(Skill skill, Unit Target, Vector2Int UserLocation)
    {
        // Damage and effect values are multiplied by the target's unit value and then adjusted for
        // team. Location, position and knockback terms are added afterwards without that
        // multiplier.
        float TotalValue = 0;
        float UnitModifierValue = Target.EstimateUnitValue(Current_Team);
        // Lerp pulls the unit value toward 1 as intelligence drops. Example: a unit value of 2 at
        // intelligence 0.5 becomes 1.5, and at intelligence 0 it becomes 1.
        UnitModifierValue = Mathf.Lerp(1, UnitModifierValue, Current_Intelligence); //We ruin this value if the AI is dumb, since they won't know the value of the unit they are attacking
        TotalValue += EstimateDamageValueAgainstTarget(skill, Target, false);
        TotalValue += EstimateValueFromSkillEffectsOnTarget(skill, Target, false);
        TotalValue *= UnitModifierValue;
        TotalValue = AdjustValueBasedOnTeam(Target, TotalValue);
        TotalValue += EstimateValueFromSkillLocationEffects(skill, Target.CurrentLocation, true, Target); //Additional checks to see the value of the skill depending on the location where it's being used

        TotalValue += EstimateValueFromCurrentSituationalPosition(skill, Target, UserLocation);

        // Knockback-immune targets get no knockback term. Otherwise only the first knockback kind
        // in this chain counts.
        if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBImmunity) == false)
        {
            int DebuffValue = 0;
            if (DoesSkillHaveThisInteraction(skill, SkillSpecialInteraction.ApplyDebuffIfKBDMG))
            {
                // A debuff value is only added when the skill applies a debuff on knockback
                // damage. It is rounded to an int and then passed into the knockback estimate.
                DebuffValue = Mathf.RoundToInt(EstimateValueFromDebuffOrFlippedValueFromBuff(skill.CausesBuffOnTarget, Target, skill.BuffDuration));
            }
            if (skill.GuaranteedMeleeKnockback > 0)
            {
                TotalValue += EstimateValueFromKnockback(UserLocation, Target, skill.GuaranteedMeleeKnockback, UnitModifierValue, DebuffValue);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackTarget))
            {
                TotalValue += EstimateValueFromKnockback(UserLocation, Target, skill.SpecialEffectStrength, UnitModifierValue, DebuffValue);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackBasedOnTargetHP))
            {
                // Knockback distance is the target's current HP divided by SpecialEffectStrength.
                TotalValue += EstimateValueFromKnockback(UserLocation, Target, Target.CharacterDetails.CurrentHP / skill.SpecialEffectStrength, UnitModifierValue, DebuffValue);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackBasedOnCurrentAP))
            {
                // Knockback distance is SpecialEffectStrength times the AI unit's moves left.
                // Example: strength 1 with 3 moves left gives 3 tiles.
                TotalValue += EstimateValueFromKnockback(UserLocation, Target, skill.SpecialEffectStrength * Current_ControlledAIUnit.MovesLeft, UnitModifierValue, DebuffValue);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackBasedOnCharges))
            {
                // Knockback distance is SpecialEffectStrength times the charges this skill has
                // left in the battle.
                TotalValue += EstimateValueFromKnockback(UserLocation, Target, skill.SpecialEffectStrength * skill.ChargesPerBattleLeft, UnitModifierValue, DebuffValue);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackPlusRandomKBIfCollission))
            {
                // SpecialEffectStrength is added to the debuff slot as well, which scores the
                // random extra knockback on a collision.
                TotalValue += EstimateValueFromKnockback(UserLocation, Target, skill.SpecialEffectStrength, UnitModifierValue, skill.SpecialEffectStrength + DebuffValue);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackAllEnemiesInSameDirection))
            {
                TotalValue += EstimateValueFromKnockback(UserLocation, Target, skill.SpecialEffectStrength, UnitModifierValue, DebuffValue);
            }            
        }

        return (TotalValue);
    }
    //LEVEL 2 - EXECUTION 
    IEnumerator UseSkill(Skill skill, Vector2Int TargetLocation, Unit Target)
    {
        // Label passed to the floating combat text together with the skill's translated name.
        string SkillLog = "skill";
        // The default attack and the barrel-pushing melee show no skill-name popup.
        if (skill != SkillController.instance.DefaultAttackSkill && skill != MeleeForBarrelPushing)
        {
            StartCoroutine(FloatingCombatText.instance.NewFloatingText(skill.GetTranslatedName(), SkillLog, Current_ControlledAIUnit.transform.position, Current_ControlledAIUnit.gameObject));
        }
        // Tile-targeting highlight types go through UseActivatedSkillOnLocation with no unit. All
        // other types need a living unit on the target tile.
        if (skill.highlightingtype == HighlightUnits.AllSquares || skill.highlightingtype == HighlightUnits.AllNonUnitSquares || skill.highlightingtype == HighlightUnits.AllSquaresNotCaster)
        {
            if (AIDebugLogging) { Debug.Log("Using skill: " + skill); }

            FlashSkillButtonIfPossible(skill);

            yield return new WaitForSeconds(GlobalVariables.DelayBeforeAISkillUse * WaitMultiplier);
            // CurrentlyActiveSkill is set before the use call because UseActivatedSkillOnLocation
            // receives no skill argument.
            SkillController.instance.CurrentlyActiveSkill = skill;
            SkillController.instance.UseActivatedSkillOnLocation(null, TargetLocation);
        }
        else
        {
            if (Target == null)
            {
                // When only a location was supplied, the unit is looked up from that tile.
                Target = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(TargetLocation);
            }

            if (AIDebugLogging) { Debug.Log("Using skill: " + skill + " on target: " + Target); }

            // On an invalid target the coroutine still hands control back to HandleAIAction if the
            // turn is still this AI's, so the turn does not stall.
            if (Target == null)
            {
                Debug.LogWarning("!!! AI tried to target invalid unit/tile with skill: " + skill + " (" + TargetLocation + ")");
                yield return new WaitForSeconds(0.1f);
                if (CheckIfTurnShouldBeContinue() && TurnHandler.instance.RollingUnitTurnID == CurrentAITurnID)
                {
                    yield return new WaitForSeconds(0.5f);
                    HandleAIAction(Current_ControlledAIUnit);
                }
                yield break;
            }

            FlashSkillButtonIfPossible(skill);


            yield return new WaitForSeconds(GlobalVariables.DelayBeforeAISkillUse * WaitMultiplier);
            // The use call again takes its skill from CurrentlyActiveSkill, so this assignment
            // must come first.
            SkillController.instance.CurrentlyActiveSkill = skill;
            SkillController.instance.UseActivatedSkillOnTarget(Target);
        }        
        yield return new WaitForSeconds(0.1f);
        // Polls every 0.1 s until no important animations are running, so the next decision sees
        // the board after the skill has resolved.
        while (true)
        {
            if (AnimationController.instance.AreThereImportantAnimationsRunning() == false)
            {
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        // The waits above span several frames, so the turn ID is checked again to avoid acting on
        // a turn that has already moved on.
        if (CheckIfTurnShouldBeContinue() && TurnHandler.instance.RollingUnitTurnID == CurrentAITurnID)
        {
            yield return new WaitForSeconds(0.5f);
            HandleAIAction(Current_ControlledAIUnit);
        }
    }

    /// <summary>
    /// Visual cue only. A racial skill flashes the single racial button, an item skill flashes
    /// every slot whose item gives it, and any other skill flashes every skill button holding it.
    /// </summary>
    private void FlashSkillButtonIfPossible(Skill skill)
    {
        if (skill.RacialSkill)
        {
            UIBattleSceneManager.instance.RacialSkillButton.FlashHighlight();
        }
        else if (skill.ItemSkill)
        {
            foreach (UIItemSlot slot in UIBattleSceneManager.instance.ItemSlots)
            {
                if (slot.CurrentItem != null && slot.CurrentItem.GivesSkill == skill)
                {
                    slot.FlashHighlight();
                }
            }
        }
        else
        {
            foreach (UISkillButton button in UIBattleSceneManager.instance.SkillButtons)
            {
                if (button.CurrentSkill == skill)
                {
                    button.FlashHighlight();
                }
            }
        }
    }

    //HELPERS
    private Vector2Int GetRandomFreeTileNextToTile(Vector2Int TargetLocation, LocationOrderCriteria DistanceSortCriteria = LocationOrderCriteria.Random, int maxrange = 5)
    {
        // Safe tiles go into the first list. Tiles with harmful dynamic tiles go into the backup
        // list and are used only when no safe tile exists.
        List<Vector2Int> ListofPossibleLocations = new List<Vector2Int>();
        List<Vector2Int> ListOfBackupLocations = new List<Vector2Int>();
        for (int radius = 1; radius <= maxrange; radius++)
        {
            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    // Only the border cells of each square ring are checked. Example: radius 1
                    // gives 8 cells and radius 2 gives 16, so the centre tile is never a
                    // candidate.
                    if (Mathf.Abs(x) == radius || Mathf.Abs(y) == radius)
                    {
                        Vector2Int LocationToCheck = TargetLocation + new Vector2Int(x, y);
                        if (BattleMapManager.instance.IsThisCellWithinTheArena(LocationToCheck) && BattleMapManager.instance.DoesThisTileHaveWalls(LocationToCheck, false) == false
                             && !BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(LocationToCheck, DynamicTileType.Wall))
                        {
                            Unit UnitOnTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(LocationToCheck);
                            // A tile holding the controlled AI unit counts as free.
                            if (UnitOnTile == null || UnitOnTile == Current_ControlledAIUnit)
                            {
                                if (BattleMapManager.instance.DoesThisTileHaveHarmfulDynamicTiles(LocationToCheck, false))
                                {
                                    ListOfBackupLocations.Add(LocationToCheck);
                                }
                                else
                                {
                                    ListofPossibleLocations.Add(LocationToCheck);
                                }
                            }
                        }
                    }
                }
            }
            // The search stops at the first ring that holds a safe tile, so the nearest ring wins.
            // Backup tiles gathered from all the rings scanned so far stay in the backup list.
            if (ListofPossibleLocations.Count > 0)
            {
                break;
            }
        }

        if (ListofPossibleLocations.Count == 0)
        {
            if (ListOfBackupLocations.Count > 0)
            {
                return (ListOfBackupLocations[Random.Range(0, ListOfBackupLocations.Count)]);
            }
            else
            {
                Debug.Log(string.Format("AI - UNABLE TO FIND ANY FREE TILE OR BACKUP TILE WITH RANGE OF {0} FROM {1}", maxrange, TargetLocation));
                // Returning the input tile is the failure signal that callers compare against.
                return (TargetLocation);
            }           
        }
        else if (ListofPossibleLocations.Count == 1)
        {
            return (ListofPossibleLocations[0]);
        }
        else
        {
            if (DistanceSortCriteria == LocationOrderCriteria.Random) //No sorting necessary
            {
                return (ListofPossibleLocations[Random.Range(0, ListofPossibleLocations.Count)]);
            }
            else
            {
                // With a non-random criterion the free tiles are ordered, and the first entry of
                // the ordered list is returned.
                List<(Vector2Int, float)> ListToUse = OrderLocationsBasedOnCriteria(ListofPossibleLocations, null, DistanceSortCriteria);
                return (ListToUse[0].Item1);
            }
        }
    }

    private Vector2Int GetRandomFreeTileBasedOnCriteria(Vector2Int TargetLocation, LocationOrderCriteria DistanceSortCriteria = LocationOrderCriteria.Random, int maxrange = 5)
    {
        // Unlike the helper above, this scans every ring up to maxrange with no early exit.
        // Harmful tiles are excluded entirely, and there is no backup list.
        List<Vector2Int> ListofPossibleLocations = new List<Vector2Int>();        
        for (int radius = 1; radius <= maxrange; radius++)
        {
            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    if (Mathf.Abs(x) == radius || Mathf.Abs(y) == radius)
                    {
                        Vector2Int LocationToCheck = TargetLocation + new Vector2Int(x, y);
                        if (BattleMapManager.instance.IsThisCellWithinTheArena(LocationToCheck) && BattleMapManager.instance.DoesThisTileHaveWalls(LocationToCheck, false) == false 
                            && !BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(LocationToCheck, DynamicTileType.Wall))
                        {
                            Unit UnitOnTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(LocationToCheck);
                            if (UnitOnTile == null || UnitOnTile == Current_ControlledAIUnit)
                            {
                                if (BattleMapManager.instance.DoesThisTileHaveHarmfulDynamicTiles(LocationToCheck, false) == false)
                                {
                                    ListofPossibleLocations.Add(LocationToCheck);
                                }
                            }
                        }
                    }
                }
            }            
        }

        if (ListofPossibleLocations.Count == 0)
        {            
            // Returns the input tile silently when nothing is free, and callers compare against it
            // to skip the action.
            return (TargetLocation);
        }
        else if (ListofPossibleLocations.Count == 1)
        {
            return (ListofPossibleLocations[0]);
        }
        else
        {
            if (DistanceSortCriteria == LocationOrderCriteria.Random) //No sorting necessary
            {
                return (ListofPossibleLocations[Random.Range(0, ListofPossibleLocations.Count)]);
            }
            else
            {
                List<(Vector2Int, float)> ListToUse = OrderLocationsBasedOnCriteria(ListofPossibleLocations, null, DistanceSortCriteria);
                return (ListToUse[0].Item1);
            }
        }
    }
}
