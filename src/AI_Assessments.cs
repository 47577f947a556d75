/*
 * Scores possible actions for the AI-controlled unit as floats: what a skill's side effects are
 * worth on a target, which extra units a liquid-spreading skill reaches, which enemies to prefer,
 * which barrel pushes pay off, and what a knockback achieves. Knockback scoring is the core that
 * barrel pushing relies on, and it pulls in dynamic-tile entry values, object breaking and KO
 * bonuses. Buff scoring is shared by skills, tiles, purges and steals. AdjustValueBasedOnTeam
 * turns raw outcomes into the AI's point of view by negating results on its own team and scaling
 * teams above index 1. All methods read per-turn fields of the partial class, such as
 * Current_ControlledAIUnit, Current_Team, Current_BonusToKB, Current_MovesRemaining and
 * DamageDoubled, so those need to hold the current unit's values before any call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public partial class AI : MonoBehaviour
{
    #region Assessment of Skills vs Target (Prioritizing in dictionary, not estimating value)
    /// <summary>
    /// Sums the value of a skill's non-damage effects on one target: the chance-weighted buff, the
    /// expected knockback and a score for each special interaction. Apart from mana changes, no
    /// team sign is applied here, so callers handle allies themselves.
    /// </summary>
    private float EstimateValueFromSkillEffectsOnTarget(Skill skill, Unit target, bool EstimateKBValue = true)
    {
        float effectsvalue = 0;

        //Don't bother with Dead or objects
        if (target.Dead || target.Object)
            return effectsvalue;

        // A buff is only scored when the skill both has one and a chance above zero to apply it.
        if (skill.CausesBuffOnTarget && skill.ChanceToCauseBuffOnTarget > 0)
        {
            // The buff score is weighted by its chance; a 50 percent chance halves it.
            effectsvalue += EstimateValueFromDebuffOrFlippedValueFromBuff(skill.CausesBuffOnTarget, target, skill.BuffDuration) *
                            ((float)skill.ChanceToCauseBuffOnTarget /100);
        }

        // Only the first matching knockback kind in this chain is counted, and knockback-immune
        // targets get none of it.
        if (EstimateKBValue && !target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBImmunity))
        {
            if (skill.GuaranteedMeleeKnockback > 0)
            {
                effectsvalue += (skill.GuaranteedMeleeKnockback + Current_BonusToKB);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackTarget))
            {
                effectsvalue += (skill.SpecialEffectStrength + Current_BonusToKB);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackBasedOnCurrentAP))
            {
                // Scales with the AI unit's moves left; a strength of 1 with 3 moves and no bonus
                // gives 3.
                effectsvalue += (skill.SpecialEffectStrength * Current_ControlledAIUnit.MovesLeft + Current_BonusToKB);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackBasedOnTargetHP))
            {
                // Knockback grows with the target's current HP divided by the effect strength.
                effectsvalue += (target.CharacterDetails.CurrentHP / skill.SpecialEffectStrength + Current_BonusToKB);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.RandomDirectionKnockback))
            {
                effectsvalue += (skill.SpecialEffectStrength + Current_BonusToKB);
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackPlusRandomKBIfCollission))
            {
                // Collision-triggered extra knockback is estimated as half again the base
                // distance, rounded; strength 2 with bonus 1 gives RoundToInt(4.5).
                effectsvalue += Mathf.RoundToInt(1.5f * (skill.SpecialEffectStrength + Current_BonusToKB));

            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackAllEnemiesInSameDirection))
            {
                effectsvalue += (skill.SpecialEffectStrength + Current_BonusToKB);
            }
            else if (skill.MeleeSkill) //Melee attack KB
            {
                float chance = Current_ControlledAIUnit.CharacterDetails.KnockbackChance.GetValue();

                // Tripling is clamped to 100 percent; 20 becomes 60, 40 becomes 100. With distance
                // 2 and bonus 1, a 60 percent chance adds 1.8.
                if (KBChanceTripled)
                    chance = Mathf.Clamp(chance * 3, 0, 100);

                effectsvalue += (Current_MeleeKBDistance + Current_BonusToKB) * (chance / 100f);
            }
        }


        // Entries of both interaction lists are scored one by one through the same local function,
        // which adds straight into effectsvalue.
        foreach (var AddSpecialInfo in skill.ImmediateSpecialInteractions)
        {
            AddSpecialInteractionBenefitToValue(AddSpecialInfo);
        }

        foreach (var SpecialInteraction in skill.SpecialInteractions)
        {
            AddSpecialInteractionBenefitToValue(SpecialInteraction);
        }

        // Local function that captures skill, target and effectsvalue, so each case adds to or
        // subtracts from the running total.
        void AddSpecialInteractionBenefitToValue(SkillSpecialInteraction interaction)
        {
            float TempValue = 0;

            switch (interaction)
            {
                case SkillSpecialInteraction.SpawnDynamicTilesFromCasterToTarget:
                {
                    // When the skill also has AlternativeInteraction, the tile spawn is not
                    // scored.
                    if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.AlternativeInteraction))
                        break;

                    TempValue =
                        EstimateValueFromCausingDynamicTileEnterActivation(skill.SpawnThisTile, target);

                    effectsvalue += TempValue;
                }
                    break;
                // Mana change from the AI's point of view: the strength is negated for targets not
                // on the AI's team, clamped by the target, and negated again.
                case SkillSpecialInteraction.TargetSensitiveAffectMana:
                {
                    int ManaChange = skill.SpecialEffectStrength;

                    //Reverse the number if useful / harmful to the unit
                    if (target.Team != Current_Team)
                    { ManaChange = -ManaChange; }

                    ManaChange = -target.ClampManaAdjustmentAmount(ManaChange);

                    // Only a negative result is made heavier, by 1.2, then halved if the target's
                    // WIS has positive buff modifiers; -10 becomes -12, then -6.
                    if (ManaChange < 0)
                    {
                        ManaChange = Mathf.RoundToInt(ManaChange * 1.2f);

                        if (target.CharacterDetails.WIS.GetBuffModifiers() > 0)
                            ManaChange = Mathf.RoundToInt(ManaChange * 0.5f);

                    }

                    effectsvalue += ManaChange * AIValues.Mana_BonusPerPoint_Value;
                }

                    break;
                // Each skill of the target that is ready now (cooldown 0) adds 1: its own skills,
                // skills from equipped items and its racial skill. Two ready skills and one ready
                // item skill add 3.
                case SkillSpecialInteraction.IncreaseEnemyCooldowns:
                case SkillSpecialInteraction.IncreaseEnemyCooldownsByOne:
                {
                    foreach (var skillIndex in target.CharacterDetails.Skills)
                    {
                        if (skillIndex.CurrentCooldown == 0)
                            TempValue++;
                    }

                    foreach (var item in target.CharacterDetails.EquippedItems)
                    {
                        // Empty equipment slots are skipped.
                        if (item != null)
                        {
                            if (item.GivesSkill && item.GivesSkill.CurrentCooldown == 0)
                                TempValue++;
                        }
                    }

                    if (target.CharacterDetails.RacialSkill &&
                        target.CharacterDetails.RacialSkill.CurrentCooldown == 0)
                        TempValue++;

                    effectsvalue += TempValue;
                }

                    break;
                case SkillSpecialInteraction.PullTarget:
                {
                    // Pulling an ally is worth nothing; ranged enemies are worth the full value of
                    // getting next to them, others 30 percent.
                    if (target.Team == Current_Team)
                        break;

                    if (target.CharacterDetails.UnitRole == RoughUnitRoleClassification.Ranged)
                        effectsvalue += AIValues.GeneralValueFromGettingNextToValueTarget;
                    else
                        effectsvalue += AIValues.GeneralValueFromGettingNextToValueTarget * 0.3f;
                }
                    break;
                // Buff scores are positive for debuffs and negative for beneficial buffs, so
                // subtracting each one rewards removing the target's buffs and penalises removing
                // its debuffs.
                case SkillSpecialInteraction.PurgeAllEffects:
                {
                    foreach (var buff in target.ActiveBuffs)
                    {
                        effectsvalue -= EstimateValueFromDebuffOrFlippedValueFromBuff(buff, target);
                    }
                }
                    break;
                case SkillSpecialInteraction.PurgeAllBuffs:
                {
                    foreach (var buff in target.ActiveBuffs)
                    {
                        if (buff.Debuff)
                            continue;

                        effectsvalue -= EstimateValueFromDebuffOrFlippedValueFromBuff(buff, target);
                    }
                }
                    break;
                case SkillSpecialInteraction.PurgeAllDebuffs:
                {
                    foreach (var buff in target.ActiveBuffs)
                    {
                        if (!buff.Debuff)
                            continue;

                        effectsvalue -= EstimateValueFromDebuffOrFlippedValueFromBuff(buff, target);
                    }
                }
                    break;
                // Only the first beneficial buff in ActiveBuffs order is counted, not a random
                // one.
                case SkillSpecialInteraction.PurgeOneBuff:
                {
                    foreach (var buff in target.ActiveBuffs)
                    {
                        if (buff.Debuff)
                            continue;

                        effectsvalue -= EstimateValueFromDebuffOrFlippedValueFromBuff(buff, target);
                        break;
                    }
                }
                    break;
                // Same as above for the first debuff in list order.
                case SkillSpecialInteraction.PurgeOneDebuff:
                {
                    foreach (var buff in target.ActiveBuffs)
                    {
                        if (!buff.Debuff)
                            continue;

                        effectsvalue -= EstimateValueFromDebuffOrFlippedValueFromBuff(buff, target);
                        break;
                    }
                }
                    break;
                case SkillSpecialInteraction.ApplyRandomDebuffImmediately:
                    effectsvalue += AIValues.GeneralValueFromBuff;
                    break;
                // A flat buff value is added if the target has at least one debuff; its duration
                // is not considered.
                case SkillSpecialInteraction.DoubleRandomDebuffDuration:
                {
                    foreach (var buff in target.ActiveBuffs)
                    {
                        if (!buff.Debuff)
                            continue;

                        effectsvalue += AIValues.GeneralValueFromBuff;
                        break;
                    }
                }
                    break;
                // A flat buff value is subtracted if the target has at least one beneficial buff.
                case SkillSpecialInteraction.DoubleRandomBuffDuration:
                {
                    foreach (var buff in target.ActiveBuffs)
                    {
                        if (buff.Debuff)
                            continue;

                        effectsvalue -= AIValues.GeneralValueFromBuff;
                        break;
                    }
                }
                    break;
                // Uses the first beneficial buff, valued as if applied to the AI's own unit, taken
                // as a magnitude and weighted by 1.4.
                case SkillSpecialInteraction.StealRandomBuff:
                    foreach (var buff in target.ActiveBuffs)
                    {
                        if (!buff.Debuff)
                        {
                            effectsvalue += 1.4f * Mathf.Abs(
                                EstimateValueFromDebuffOrFlippedValueFromBuff(buff, Current_ControlledAIUnit));
                            break;
                        }
                    }

                    break;
                // Barrel spawns get fixed values; SpawnRandomBarrel adds nothing.
                case SkillSpecialInteraction.SpawnRandomBarrelsAroundTarget:
                    effectsvalue += 8;

                    break;
                case SkillSpecialInteraction.SpawnBarrelsRandomly:
                    effectsvalue += 4f;
                    break;
                case SkillSpecialInteraction.SpawnRandomBarrel:
                    break;
            }
        }

        return effectsvalue;
    }

    /// <summary>
    /// Returns the units a skill reaches beyond the one on InitialLocation, by flooding outward
    /// through connected liquid tiles. The list is empty unless the skill has SpreadThroughLiquid.
    /// </summary>
    List<Unit> GetAdditionalUnitsSkillWillSpreadTo(Skill skill, Vector2Int InitialLocation, Unit OriginalTarget = null)
    {
        List<Unit> OutputUnits = new List<Unit>();
        // On a dry start tile, an object target or a skill without positive damage (negative base
        // damage, or zero with no stat scaling) returns nothing unless the skill has
        // AlternativeInteraction.
        if (BattleMapManager.instance.IsThereLiquidOnTile(InitialLocation) == null)
        {
            if ((OriginalTarget && OriginalTarget.Object) || skill.BaseDamage < 0 || skill.BaseDamage == 0 && skill.DamageScalesFromStats.Count == 0)
            {
                if (!DoesSkillHaveThisInteraction(skill, SkillSpecialInteraction.AlternativeInteraction))
                    return OutputUnits;
            }
        }

        Unit InitialUnitAtLocation = null;

        if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.SpreadThroughLiquid))
        {
            List<Vector2Int> VectorsOfOneSpread = new List<Vector2Int>();
            VectorsOfOneSpread.Add(InitialLocation);
            // checkedTiles is the same list as VectorsOfOneSpread, and CheckTheseTiles is the same
            // list as FirstWaveResults; each pair is one list under two names.
            List<Vector2Int> checkedTiles = VectorsOfOneSpread;

            List<Vector2Int> FirstWaveResults = new List<Vector2Int>();
            FirstWaveResults.Add(InitialLocation);
            List<Vector2Int> CheckTheseTiles = FirstWaveResults;
            

            // The unit on the start tile is added first and removed again before returning, so it
            // never appears in the result.
            InitialUnitAtLocation = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(InitialLocation);

            if (InitialUnitAtLocation)
                OutputUnits.Add(InitialUnitAtLocation);

            List<Vector2Int> Directions = new List<Vector2Int>();
            Directions.Add(new Vector2Int(0,1));
            Directions.Add(new Vector2Int(1,0));
            Directions.Add(new Vector2Int(0,-1));
            Directions.Add(new Vector2Int(-1,0));

            // Four orthogonal directions, plus the four diagonals when dynamic tiles spread
            // diagonally.
            if (GlobalVariables.DynamicTilesMoveAndSpreadDiagonally)
            {
                Directions.Add(Vector2Int.left + Vector2Int.up);
                Directions.Add(Vector2Int.left + Vector2Int.down);
                Directions.Add(Vector2Int.right + Vector2Int.up);
                Directions.Add(Vector2Int.right + Vector2Int.down);
            }


            // Breadth-first flood: each pass expands the current frontier by one step, and the
            // loop ends once a pass finds no new liquid tiles.
            while (true)
            {
                if (CheckTheseTiles.Count == 0)
                    break;

                List<Vector2Int> NewCheckTheseTiles = new List<Vector2Int>();

                foreach (var newlyAddedVector in CheckTheseTiles)
                {
                    foreach (var Direction in Directions)
                    {
                        var vectorToCheck = newlyAddedVector + Direction;

                        // A neighbour already visited or already queued in this pass is skipped,
                        // so each tile is expanded at most once.
                        if (!checkedTiles.Contains(vectorToCheck) && !NewCheckTheseTiles.Contains(vectorToCheck))
                        {
                            // Only liquid tiles join the frontier; the start tile itself needs no
                            // liquid, but every tile reached from it does.
                            if (BattleMapManager.instance.IsThereLiquidOnTile(vectorToCheck) != null)
                            {
                                NewCheckTheseTiles.Add(vectorToCheck);

                                var UnitAtLocation = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(vectorToCheck);

                                // Only alive non-object units are collected, each once.
                                if (UnitAtLocation != null && !UnitAtLocation.Object && !OutputUnits.Contains(UnitAtLocation))
                                        OutputUnits.Add(UnitAtLocation);

                            }
                        }
                    }
                }

                checkedTiles.AddRange(NewCheckTheseTiles);

                // CheckTheseTiles is cleared and refilled with the new frontier instead of being
                // replaced; NewCheckTheseTiles is a separate list, so the copy is unaffected.
                CheckTheseTiles.Clear();

                CheckTheseTiles.AddRange(NewCheckTheseTiles);
            }
        }

        OutputUnits.Remove(InitialUnitAtLocation);

        return OutputUnits;
    }

    #endregion


    /// <summary>
    /// True if any non-dead unit of any team, objects included, stands on Location; the search
    /// stops at the first match.
    /// </summary>
    private bool IsThereAliveUnitInLocation(Vector2Int Location)
    {
        foreach (var list in UnitBattleManager.instance.ListOfTeams)
        {
            foreach (var unit in list)
            {
                if(unit.Dead)
                    continue;

                if(unit.CurrentLocation == Location)
                    return true;
            }
        }

        return false;

    }

    #region Assessment of Targets (ordering target dictionary)

    /// <summary>
    /// Converts a raw outcome into the AI's view. The order matters: own-team units are negated
    /// before the object check, so even an own-team object is negated. Objects of other teams are
    /// left as is, and teams above index 1 are scaled by NeutralUnitValue_Modifier (10 with a
    /// modifier of 0.5 gives 5).
    /// </summary>
    private float AdjustValueBasedOnTeam(Unit unit, float value)
    {
        if (unit.Team == Current_Team)
            return -value;

        if (unit.Object)
            return value;

        if (unit.Team > 1)
            return value * NeutralUnitValue_Modifier;

        return value;
    }

    /// <summary>
    /// Lists every living non-object unit outside the AI's team with a score, sorted from most to
    /// least valuable.
    /// </summary>
    public List<(Unit TargetUnit, float ActionValue)> GetOrderedListOfPreferableTargets()
    {
        List<(Unit, float)> OrderedListOfPreferableTargets = new List<(Unit, float)>();

        // The team index is the list's position in ListOfTeams, so starting at -1 makes the first
        // list team 0.
        int teamCount = -1;
        foreach (var list in UnitBattleManager.instance.ListOfTeams)
        {
            teamCount++;

            if (Current_Team == teamCount)
                continue;

            float ValueModifier = 1;

            if (teamCount > 1) //Not our team and not player
                ValueModifier = NeutralUnitValue_Modifier;

            foreach (var unit in list)
            {
                if (unit.Object || unit.Dead)
                    continue;

                float TargetMultiplier = unit.EstimateUnitValue(Current_Team);

                // Lower intelligence pulls the estimate toward 1 by a random amount. With
                // Current_Intelligence 0.6 and an estimate of 3, the result lands between
                // Lerp(1,3,0.6)=2.2 and 3; at intelligence 1 it is always the full estimate.
                TargetMultiplier = Mathf.Lerp(1, TargetMultiplier, UnityEngine.Random.Range(Current_Intelligence, 1f));

                float FinalValue = TargetMultiplier * ValueModifier;
                
                OrderedListOfPreferableTargets.Add((unit, FinalValue));

            }
        }

        // Sorted with the highest value first.
        OrderedListOfPreferableTargets.Sort((a,b) => b.Item2.CompareTo(a.Item2));

        if (AIDebugLogging)
        {
            Debug.Log("AI target listing:");

            foreach (var tuple in OrderedListOfPreferableTargets)
            {
                Debug.Log("Target value: " + tuple.Item1.CharacterDetails.CharName + " : " +
                          tuple.Item2);
            }
        }

        return OrderedListOfPreferableTargets;
    }

    #region Assessment of Barrels

    /// <summary>
    /// Collects barrel pushes worth doing as (skill, tile to push from, value, barrel). Entries are
    /// added in scan order and not sorted here.
    /// </summary>
    public List<(Skill, Vector2Int, float, Unit)> MapOutAllBarrelPushingOpportunities()
    {
        List<(Skill, Vector2Int, float, Unit)> OrderedListOfPreferableBarrelTargets = new();

        // Pushes under 2 tiles in total are not considered at all.
        if (Current_MeleeKBDistance + Current_BonusToKB + Current_BarrelBonusKB < 2)
            return OrderedListOfPreferableBarrelTargets;

        // Barrels are taken from the last team list.
        var BarrelTeam = UnitBattleManager.instance.ListOfTeams[UnitBattleManager.instance.ListOfTeams.Count - 1];

        foreach (var barrel in BarrelTeam)
        {
            if (barrel.BarrelType == BarrelType.None || barrel.Dead)
                continue;

            // Moves left after reaching the barrel by simple tile distance; barrels out of reach
            // are skipped.
            var movementAvailable = Current_MovesRemaining - HelperMethods.CalculateSimpleDistanceBetweenTiles(barrel.CurrentLocation, Current_ControlledAIUnit.CurrentLocation);
            
            if(movementAvailable < 0)
                continue;

            // Each of the 8 tiles around the barrel is a possible position to push it from.
            for (var i = -1; i <= 1; i++)
            {
                for (var j = -1; j <= 1; j++)
                {
                    if (i == 0 && j == 0)
                        continue;

                    Vector2Int TileToCheck = barrel.CurrentLocation + new Vector2Int(i, j);

                    if(!BattleMapManager.instance.IsThisCellWithinTheArena(TileToCheck))
                        continue;

                    // With fewer than 2 spare moves, the push tile must be closer than the
                    // remaining moves and not blocked. With more spare moves these checks are
                    // skipped.
                    if (movementAvailable < 2)
                    {
                        if(HelperMethods.CalculateSimpleDistanceBetweenTiles(TileToCheck, Current_ControlledAIUnit.CurrentLocation) >= Current_MovesRemaining)
                            continue;

                        if (!IsTileFree(TileToCheck))
                            continue;
                    }

                    // Current_BonusToKB is not passed here because EstimateValueFromKnockback adds
                    // it itself; only the melee and barrel bonuses are passed.
                    var TileValue =
                        EstimateValueFromKnockback(TileToCheck, barrel, Current_MeleeKBDistance + Current_BarrelBonusKB, 1,
                            0) * BarrelPushingValueMultiplier;
                    
                    // Pushes that do not pay off, or would hurt the AI's side, are dropped.
                    if(TileValue <= 0)
                        continue;

                    OrderedListOfPreferableBarrelTargets.Add((MeleeForBarrelPushing, TileToCheck, TileValue, barrel));

                }
            }
        }

        if (AIDebugLogging)
        {
            foreach (var tuple in OrderedListOfPreferableBarrelTargets)
            {
                Debug.Log("Chance to push barrel: " + tuple.ToString());
            }
        }

        return OrderedListOfPreferableBarrelTargets;

        // A tile counts as blocked by another non-dead unit, a permanent wall, or a dynamic Wall
        // or DeathHole. The AI's own unit is ignored so its current tile counts as free.
        bool IsTileFree(Vector2Int tile)
        {
            foreach (var unit in UnitBattleManager.instance.AliveUnitsInGame)
            {
                if (unit == Current_ControlledAIUnit || unit.Dead)
                    continue;

                if (unit.CurrentLocation == tile)
                    return false;
            }

            foreach (var wall in BattleMapManager.instance.PermanentWallCoordinates)
            {
                if (wall == tile)
                    return false;
            }

            foreach (var dynamicTile in BattleMapManager.instance.ActiveDynamicTiles)
            {
                if (dynamicTile.type == DynamicTileType.Wall || dynamicTile.type == DynamicTileType.DeathHole)
                {
                    if (dynamicTile.Location == tile)
                        return false;
                }
            }

            return true;
        }
    }

    #endregion


    #region Assessment of Tiles (Units, Spreads, Targets, etc)

    //Can be used either to determine the value of simple movement (zero kb) or
    //Movement Spins, where movement ends with an increased number of movements remaining
    public float EstimateValueFromKnockback(Vector2Int KnockbackOrigin, Unit UnitToKnockback, int KnockbackAmount, float multiplydamageforknockbackedunit = 1f, int ExtraBonusValueFromCollision = 0)
    {
        // The push direction comes from origin to unit, so no direction exists when they share a
        // tile.
        if (KnockbackOrigin == UnitToKnockback.CurrentLocation)
            return 0;
        
        // Current_BonusToKB is always added here, so callers pass only the base distance.
        KnockbackAmount += Current_BonusToKB;

        float value = 0;

        // The unit's tile is taken from its rounded transform position, not from CurrentLocation.
        Vector2Int CurrentUnitLocation = Vector2Int.RoundToInt(UnitToKnockback.transform.position);

        // The direction is rounded to a grid step: an offset of (1,1) gives (1,1), and (2,1)
        // normalises to about (0.89,0.45) and rounds to (1,0).
        var kbVector = Vector2Int.RoundToInt(((Vector2)(CurrentUnitLocation - KnockbackOrigin)).normalized);

        Unit hitUnit = null;
        int knockedAmount = 0;

        // Steps one tile at a time and stops before a wall or before another unit; the AI's own
        // unit is passed through. knockedAmount ends as the number of tiles actually moved.
        for (int i = 1; i <= KnockbackAmount; i++)
        {
            var NewTile = CurrentUnitLocation + Vector2Int.RoundToInt(kbVector*i);

            if (BattleMapManager.instance.DoesThisTileHaveWalls(NewTile))
                break;
            
            var hitUnitCandidate = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(NewTile);

            if (hitUnitCandidate != null && (!hitUnitCandidate.Dead || hitUnitCandidate.Dead && hitUnitCandidate.Object) && hitUnitCandidate != Current_ControlledAIUnit)
            {
                hitUnit = hitUnitCandidate; 
                break;
            }

            knockedAmount++;
        }

        //Collisions

        var DistanceLeftUndone = KnockbackAmount - knockedAmount;

        var DynamicTileValue = 0;
        float RemainingDistanceValue = 0;
        var HPLeft = UnitToKnockback.CharacterDetails.CurrentHP;

        // Only a unit that actually moves triggers the dynamic tiles where it lands and earns the
        // per-tile disturbance bonus.
        if (knockedAmount > 0)
        {
            var NewTile = CurrentUnitLocation + Vector2Int.RoundToInt(kbVector * knockedAmount);

            foreach (var tile in BattleMapManager.instance.GetDynamicTilesOnTile(NewTile))
            {
                DynamicTileValue += EstimateValueFromCausingDynamicTileEnterActivation(tile, UnitToKnockback);
            }

            RemainingDistanceValue += knockedAmount * AIValues.Knockback_SpecificDisturbBonusPerTile_Value;
        }


        // Undone distance turns into collision damage, whether a wall or a unit stopped the push.
        // For example, 3 tiles stopped after 1 leaves 2, giving twice the per-tile damage times
        // CollisionDamageMultiplier.
        var CollisionDamage = DistanceLeftUndone * GlobalVariables.DefaultKnockbackDamagePerTile *
                              CollisionDamageMultiplier;

        // The static collision bonus is added before DamageDoubled, so only the damage itself is
        // doubled.
        if (CollisionDamage > 0)
        {
            value += CollisionStaticBonusValue + ExtraBonusValueFromCollision;

            if (DamageDoubled)
                CollisionDamage *= 2;
        }


        DynamicTileValue += CollisionDamage;

        // This speciality counts the collision damage a second time.
        if (UnitToKnockback.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality
                .Cursed_KnockbackOnSelfDamageDoubled))
            DynamicTileValue += CollisionDamage;



        // The percentage bonus is 7 percent of max HP, rounded; 50 max HP gives 4.
        if(Current_AIHasPercentualCollisionBonus && CollisionDamage > 0)
            DynamicTileValue += Mathf.RoundToInt(UnitToKnockback.CharacterDetails.MaxHP.GetValue() * 0.07f);


        value += DynamicTileValue * multiplydamageforknockbackedunit;


        // A KO is assumed when tile plus collision damage reaches current HP. The bonus is 10
        // percent for teams 2 and up, 20 percent for summons, and full otherwise.
        if (DynamicTileValue >= HPLeft)
        {
            if (UnitToKnockback.Team >= 2)
            {
                value += KO_Bonus_Value * 0.1f;
            }
            else if (UnitToKnockback.Summoned)
            {
                value += KO_Bonus_Value * 0.2f;
            }
            else
                value += KO_Bonus_Value;
        }
        

        value += RemainingDistanceValue;

        // The team adjustment is applied before the object and collided-unit parts, which make
        // their own adjustments.
        value = AdjustValueBasedOnTeam(UnitToKnockback, value);

        
        // For an object pushed as the target, only the worth of breaking it where it lands counts,
        // and only when the damage reaches its HP.
        if (UnitToKnockback.Object)
        {
            //breakable object - override all prior calculations
            value = 0;

            if (DynamicTileValue >= HPLeft)
            {
                value += EstimateValueForBreakingObject(
                    CurrentUnitLocation + Vector2Int.RoundToInt(kbVector * knockedAmount));
            }

        }


        //Another unit is hit on the way
        if (hitUnit != null)
        {
            // A collided object counts only if the collision damage breaks it. The extra AOE value
            // needs the pushed unit to have moved and not be an object, and it takes the pushed
            // unit's team sign.
            if (hitUnit.Object)
            {
                //Obstacles
                if (CollisionDamage >= hitUnit.CharacterDetails.CurrentHP)
                {
                    value += EstimateValueForBreakingObject(hitUnit.CurrentLocation);

                    //If AOE and target unit is not an object, add value
                    if (knockedAmount > 0 && !UnitToKnockback.Object)
                    {
                        float AOEValue = AIValues.GeneralValueFromObjectDestructionAOE;

                        if (DamageDoubled)
                            AOEValue *= 2;

                        value += AdjustValueBasedOnTeam(UnitToKnockback, AOEValue);
                    }
                }
            }
            else
            {
                float collisionBonusFromTarget = 0;

                if (Current_AIHasPercentualCollisionBonus)
                    collisionBonusFromTarget += Mathf.RoundToInt(hitUnit.CharacterDetails.MaxHP.GetValue()  * 0.07f);
                                
                // A collided non-object unit takes the collision damage plus the optional 7
                // percent bonus, valued by its own team.
                value += AdjustValueBasedOnTeam(hitUnit, CollisionDamage + collisionBonusFromTarget);
            }
        }


        return value;
    }

    /// <summary>
    /// Estimated damage or harm to a unit entering an existing dynamic tile, plus the tile's buff.
    /// Objects and dead units score 0.
    /// </summary>
    private int EstimateValueFromCausingDynamicTileEnterActivation(DynamicTile tile, Unit unit)
    {
        if (unit.Object || unit.Dead)
            return 0;

        int value = 0;
        
        switch (tile.type)
        {
            case DynamicTileType.AcidMist:
                // EffectVariable is read as a percentage of max HP before protection: 20 on a unit
                // with 50 max HP gives 10.
                value = unit.ApplyProtectionToDamageValue(PierceType.None,
                    tile.details.EffectVariable / 100f * unit.CharacterDetails.MaxHP.GetValue());
                break;
            case DynamicTileType.Fire:
                // Fire-immune units return 0 at once, so the tile's buff is skipped too;
                // knockback-immune units do the same for Tornado.
                if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedFireAndImmuneToFire))
                    return 0;
                
                value = unit.ApplyProtectionToDamageValue(PierceType.None, tile.details.EffectVariable);
                break;
            case DynamicTileType.Tornado:
                if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBImmunity))
                    return 0;

                // Tornado damage is 1.5 times its effect, rounded, and ignores protection.
                value = Mathf.RoundToInt(tile.details.EffectVariable * 1.5f);

                break;
            case DynamicTileType.SpikeTrap:
                value = unit.ApplyProtectionToDamageValue(PierceType.None, tile.details.EffectVariable);
                break;
            case DynamicTileType.DeathHole:
                // A death hole is valued at the unit's whole current HP.
                value = unit.CharacterDetails.CurrentHP;
                break;
            case DynamicTileType.ThickSmoke:
                break;
            case DynamicTileType.Ice:
                break;
            default:
                break;
        }

        // Smoke and Ice deal nothing here, but their buff is still added.
        if (tile.details.CausesBuff != null)
        {
            value += Mathf.RoundToInt(EstimateValueFromDebuffOrFlippedValueFromBuff(tile.details.CausesBuff, unit, tile.details.BuffDuration));
        }

        // DamageDoubled doubles the whole value, the buff part included.
        if (DamageDoubled)
            value *= 2;

        return value;
    }

    //Variant that supports passing on type (for past estimations with initial location in estimation)
    private int EstimateValueFromCausingDynamicTileEnterActivation(DynamicTileType tile, Unit unit)
    {
        if (unit.Object || unit.Dead)
            return 0;

        var TileDetails = GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(tile);
        int value = 0;

        switch (tile)
        {
            case DynamicTileType.AcidMist:
                value = unit.ApplyProtectionToDamageValue(PierceType.None,
                    TileDetails.EffectVariable / 100f * unit.CharacterDetails.MaxHP.GetValue());
                break;
            case DynamicTileType.Fire:
                if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedFireAndImmuneToFire))
                    return 0;

                value = unit.ApplyProtectionToDamageValue(PierceType.None, TileDetails.EffectVariable);
                value += Mathf.RoundToInt(EstimateValueFromDebuffOrFlippedValueFromBuff(FireTile.CausesBuff, unit));

                break;
            case DynamicTileType.Tornado:
                if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBImmunity))
                    return 0;

                value = 5;

                break;
            case DynamicTileType.SpikeTrap:
                value = unit.ApplyProtectionToDamageValue(PierceType.None, TileDetails.EffectVariable);
                break;
            case DynamicTileType.DeathHole:
                value = unit.CharacterDetails.CurrentHP;
                break;
            case DynamicTileType.ThickSmoke:
                break;
            case DynamicTileType.Ice:
                break;
            default:
                break;
        }

        if (DamageDoubled)
            value *= 2;

        return value;
    }

    #endregion

    #region Ratings of skills and stuff

    /// <summary>
    /// Positive for debuffs, negative for beneficial buffs, from the target's point of view. It
    /// returns 0 for objects, dead or buff-immune targets, a null buff or a zero duration; the
    /// default -99 means use the buff's own default duration.
    /// </summary>
    private float EstimateValueFromDebuffOrFlippedValueFromBuff(Buff buff, Unit Target, int duration = -99)
    {
        if (Target.Object || Target.Dead)
            return 0;

        if (buff == null)
            return 0;

        if (duration == 0)
            return 0;

        if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BuffImmunity))
            return 0;

        float BuffValue = AIValues.GeneralValueFromBuff * buff.BuffValueForAI;

        // value is the target's missing HP fraction: 0.75 at 25 percent HP.
        float value = (1 - Target.GetCurrentHPPercentage());

        // Heals are worth more the more HP is missing.
        if (buff.BuffType == BuffEffect.HealOnMove || buff.BuffType == BuffEffect.HoT)
            BuffValue *= value;

        // (2m)^2/4 equals m squared, so at 25 percent HP the factor is 0.5625 and at full HP it is
        // 0.
        if (buff.BuffType == BuffEffect.DefyDeath || buff.BuffType == BuffEffect.Undying)
            BuffValue *= Mathf.Pow(value * 2, 2) / 4;

        // Stats that fit the target's role double the value: STR, knockback chance or physical
        // damage for melee; WIS or magic damage for ranged.
        if ((Target.CharacterDetails.UnitRole == RoughUnitRoleClassification.Melee && (buff.AffectsStats.Contains(StatTypes.STR) ||
              buff.AffectsStats.Contains(StatTypes.KnockbackChance) ||
              buff.AffectsStats.Contains(StatTypes.PhysicalDamage))) ||
            (Target.CharacterDetails.UnitRole == RoughUnitRoleClassification.Ranged && (buff.AffectsStats.Contains(StatTypes.WIS) ||
             buff.AffectsStats.Contains(StatTypes.MagicDamage))))
        {
            BuffValue *= 2f;
        }


        if (duration < 0)
            duration = buff.DefaultDuration;

        // Beneficial buffs flip sign here, after their duration may be doubled.
        if (!buff.Debuff)
        {
            if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BuffsLastTwiceAsLong))
                duration *= 2;

            BuffValue *= -1;
        }
        else
        {
            // Halved duration never drops below 1: 5 becomes 2, and 1 stays 1.
            if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DebuffsLastHalfAsLong))
                duration = Mathf.Clamp(duration / 2, 1, int.MaxValue);

            if (buff.BuffType == BuffEffect.DoT || buff.BuffType == BuffEffect.DoTPercentualOfMaxHP)
            {
                // DoTs that heal the target count double against the AI. Immunity is checked
                // afterwards and returns 0 anyway.
                if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DotsHeal))
                    BuffValue *= -2;

                if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ImmuneToDots))
                    return 0;
            }
        }

        //Prolonged Buffs are MUCH better than short bad buffs
        int UsualDuration = buff.Duration;

        // A Duration of 0 falls back to DefaultDuration, clamped to 1 to 10, which keeps the
        // division below from dividing by zero.
        if (UsualDuration == 0)
            UsualDuration = Mathf.Clamp(buff.DefaultDuration, 1, 10);

        // Scales by how long the buff lasts compared with usual: 6 turns against a usual 3 doubles
        // the value.
        float DurationMultiplier = (float)duration / UsualDuration;

        return BuffValue * DurationMultiplier;
    }

    #endregion

    #endregion

}
