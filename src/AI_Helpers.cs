/*
 * Helper routines for the AI-controlled unit. They pick a destination tile around a target, rank
 * candidate tiles, count units and dynamic tiles in square areas, score the breaking of an object,
 * and collect the skills it can currently use. Several methods read state shared across the class:
 * Current_ControlledAIUnit, Current_Mana, Current_DamagePerStep, MiddleOfEnemyCoords and
 * MiddleOfAlliedCoords. These must be set for the unit being processed before the methods are
 * called. The tile picker hands its candidates to OrderLocationsBasedOnCriteria when a non-random
 * criterion is given.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class AI : MonoBehaviour
{
    #region Helper Value Calculations
    // Finds a free tile as far from the enemy as possible, but still regain use of skill
    Vector2Int GetFreeTileAsFarFromEnemyAsPossibleAndMaintainUseRange(Vector2Int TargetLocation, Vector2Int OwnLocation, int MaxRangeFromSelf, int preferredrange, int rangeend, LocationOrderCriteria DistanceSortCriteria = LocationOrderCriteria.Random)
    {
        List<Vector2Int> locations = new List<Vector2Int>();
        int directionfactor;

        // check direction of preffered range compared to range end
        if (rangeend < preferredrange)
        {
            directionfactor = -1;
        }
        else
        {
            directionfactor = 1;
        }

        // Walks rings from preferredrange toward rangeend, stepping by directionfactor; rangeend
        // itself is never scanned. If the two are equal the loop body never runs and the target
        // tile is returned.
        for (int i = preferredrange; i != rangeend; i += directionfactor)
        {
            // Stops at the first ring that yielded any candidate, so closer rings are never mixed
            // with farther ones.
            if (locations.Count > 0)
            {
                break;
            }
            else
            {
                for (int x = -i; x <= i; x++)
                {
                    for (int y = -i; y <= i; y++)
                    {
                        // Keeps only the border of the (2i+1)-square around the target. For i = 2
                        // that is the 25 cells of the 5x5 square minus the 9 inner ones, so 16
                        // cells. For i = 0 it is only the target cell.
                        if (Mathf.Abs(x) == i || Mathf.Abs(y) == i)
                        {
                            Vector2Int location = TargetLocation + new Vector2Int(x, y);
                            if(BattleMapManager.instance.IsThisCellWithinTheArena(location) == false)
                            {
                                continue;
                            }

                            if (BattleMapManager.instance.DoesThisTileHaveWalls(location) == false && BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(location, DynamicTileType.Wall) == false)
                            {
                                Unit unit = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(location);
                                // A tile the controlled unit already stands on counts as free, so
                                // staying put is a valid answer.
                                if (unit == null || unit == Current_ControlledAIUnit)
                                {
                                    // Distance from the unit's own tile uses the simple tile
                                    // distance and must not exceed MaxRangeFromSelf.
                                    if (BattleMapManager.instance.DoesThisTileHaveHarmfulDynamicTiles(location) == false && HelperMethods.CalculateSimpleDistanceBetweenTiles(OwnLocation, location) <= MaxRangeFromSelf)
                                    {
                                        locations.Add(location);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // With no candidate the target's own location is returned, so callers get a position even
        // when nothing fits.
        if (locations.Count == 0)
        {
            return TargetLocation;
        }
        else if (locations.Count == 1)
        {
            return locations[0];
        }
        else
        {
            if (DistanceSortCriteria == LocationOrderCriteria.Random)
            {
                return locations[Random.Range(0, locations.Count)];
            }
            else
            {
                // Only the best entry is used; the location list is ranked with no overriding
                // criteria.
                return OrderLocationsBasedOnCriteria(locations, null, DistanceSortCriteria)[0].Item1;
            }
        }
    }

    /// <summary>
    /// Scores each location with a distance value and an optional overriding value, then sorts
    /// them. It returns (location, distance value) pairs with the best first; the overriding score
    /// used for sorting is not returned.
    /// </summary>
    private List<(Vector2Int, float)> OrderLocationsBasedOnCriteria(List<Vector2Int> Locations, List<LocationOrderCriteria> OverridingCriteria, LocationOrderCriteria DistanceCriteria, Unit Target = null, int PotentialKnockback = 0)
    {
        List<(Vector2Int, float, float)> OriginalLocationValues = new List<(Vector2Int, float, float)>();
        List<(Vector2Int, float)> OrderedLocationValues = new List<(Vector2Int, float)>();
        float distEnemies = 0f;

        if (OverridingCriteria == null)
        {
            OverridingCriteria = new List<LocationOrderCriteria>();
        }

        if (OverridingCriteria.Contains(LocationOrderCriteria.MaximizeKnockbackPotential))
        {
            if(Target == null || PotentialKnockback <= 0)
            {
                // Knockback scoring needs both a target and a positive knockback, otherwise that
                // criterion is dropped. The removal changes the list object the caller passed in.
                OverridingCriteria.Remove(LocationOrderCriteria.MaximizeKnockbackPotential);
            }
        }

        // With no overriding criteria and the enum's default value as distance criterion, ordering
        // falls back to random.
        if(OverridingCriteria.Count == 0 && DistanceCriteria == default(LocationOrderCriteria))
        {
            DistanceCriteria = LocationOrderCriteria.Random;
        }

        foreach (Vector2Int l in Locations)
        {
            float DistanceValue = 0f;

            if (DistanceCriteria == LocationOrderCriteria.Random)
            {
                // Sorting ascending by a random number in 0–10 effectively shuffles the locations.
                DistanceValue = Random.Range(0f, 10f);
            }
            else if (DistanceCriteria == LocationOrderCriteria.MinimizeMoves)
            {
                // Twice the simple distance, scaled by damage per step when positive: distance 3
                // and damage per step 2 give 2*3*2 = 12.
                DistanceValue = 2 * HelperMethods.CalculateSimpleDistanceBetweenTiles(l, Current_ControlledAIUnit.CurrentLocation);

                if (Current_DamagePerStep > 0)
                {
                    DistanceValue *= Current_DamagePerStep;
                }
            }
            else if(DistanceCriteria == LocationOrderCriteria.FarFromTarget && Target != null)
            {
                DistanceValue = 2f * Vector2.Distance(l, Target.CurrentLocation);
            }
            else
            {
                // Any other criterion, including FarFromTarget without a target, uses twice the
                // Euclidean distance to the enemy midpoint plus the distance to the allied
                // midpoint; distEnemies holds the allied part.
                float disttoEnemies = Vector2.Distance(l, MiddleOfEnemyCoords);
                distEnemies = Vector2.Distance(l, MiddleOfAlliedCoords);

                DistanceValue = (disttoEnemies * 2f) + distEnemies;
            }

            float OverridingValue = 0f;
            // The overriding value is only built when at least one overriding criterion survives,
            // so the two distance bonuses below are skipped otherwise.
            if(OverridingCriteria.Count > 0)
            {
                if (OverridingCriteria.Contains(LocationOrderCriteria.MaximizeKnockbackPotential))
                {
                    OverridingValue += EstimateValueFromKnockback(l, Target, PotentialKnockback, 1f, 0);
                }

                if (OverridingCriteria.Contains(LocationOrderCriteria.MaximizeBloodWithinRange1))
                {
                    OverridingValue += 3 * GetNumberOfSpecificDynamicTilesWithinAOE(l, 1, DynamicTileType.Blood);
                }

                if (OverridingCriteria.Contains(LocationOrderCriteria.MaximizeLowDurationDynamicTiles))
                {
                    // Counts every dynamic tile within range 1 whose TurnsLeft is 10 or less,
                    // three points each.
                    OverridingValue += 3 * GetNumberOfDynamicTilesWithinAOEWithDurationAtOrBelow(l, 1, 10);
                }

                if (OverridingCriteria.Contains(LocationOrderCriteria.MaximizeBloodUnderUser))
                {
                    OverridingValue += BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(l, DynamicTileType.Blood) ? 6 : 0;
                }

                if(DistanceCriteria == LocationOrderCriteria.FarFromEnemyCenterFarFromOwn)
                {
                    OverridingValue += 0.5f * DistanceValue;
                }
                else if (DistanceCriteria == LocationOrderCriteria.CloseToEnemyCenterFarFromOwn)
                {
                    // Rewards small distance values; a distance value of zero gives positive
                    // infinity as a float, ranking that tile first.
                    OverridingValue += 5f / DistanceValue;
                }
            }

            OriginalLocationValues.Add((l, OverridingValue, DistanceValue));
        }

        IOrderedEnumerable<(Vector2Int, float, float)> orderedList = null;
        if (OverridingCriteria.Count == 0)
        {
            // These two criteria prefer large distance values, so they sort descending; all others
            // sort ascending.
            if (DistanceCriteria == LocationOrderCriteria.FarFromEnemyCenterFarFromOwn || DistanceCriteria == LocationOrderCriteria.FarFromTarget)
            {
                orderedList = OriginalLocationValues.OrderByDescending(x => x.Item3);
            }
            else
            {
                orderedList = OriginalLocationValues.OrderBy(x => x.Item3);
            }
        }
        else
        {
            if (DistanceCriteria == LocationOrderCriteria.FarFromEnemyCenterFarFromOwn || DistanceCriteria == LocationOrderCriteria.FarFromTarget)
            {
                // Overriding score decides first and the distance value only breaks ties, in the
                // same direction as above.
                orderedList = OriginalLocationValues.OrderByDescending(x => x.Item2).ThenByDescending(x => x.Item3);
            }
            else
            {
                orderedList = OriginalLocationValues.OrderByDescending(x => x.Item2).ThenBy(x => x.Item3);
            }
        }

        OrderedLocationValues = orderedList.Select(original => (original.Item1, original.Item3)).ToList();

        if (AIDebugLogging)
        {
            Debug.Log("Ordered skill use locations - " + OverridingCriteria.Count + " - " + DistanceCriteria);
            foreach (var UnitInfo in orderedList)
            {
                Debug.Log(UnitInfo.Item1 + " => " + UnitInfo.Item2 + " & " + UnitInfo.Item3);
            }
        }

        return OrderedLocationValues;
    }
    #endregion

    #region Misc Helpers
    /// <summary>
    /// Collects living units standing in the (2*Range+1)-square around Location: Range 1 covers 9
    /// cells, or 8 with ExcludeCenter. A negative range yields no cells and so no units.
    /// </summary>
    private List<Unit> GetUnitsWithinAOE(Vector2Int Location, int Range, bool ExcludeCenter = false, bool ExcludeObjects = false, bool IgnoreCurrentUnit = false)
    {
        List<Vector2Int> locations = new List<Vector2Int>();
        List<Unit> units = new List<Unit>();

        for (int x = -Range; x <= Range; x++)
        {
            for (int y = -Range; y <= Range; y++)
            {
                if (ExcludeCenter && x == 0 && y == 0)
                {
                    continue;
                }
                else
                {
                    locations.Add(Location + new Vector2Int(x, y));
                }
            }
        }

        // Every unit of every team is checked against the cell list, so the cost grows with unit
        // count times area size.
        foreach (List<Unit> UnitDetails in UnitBattleManager.instance.ListOfTeams)
        {
            foreach (Unit unit in UnitDetails)
            {
                if (!unit.Dead)
                {
                    if (!(ExcludeObjects && unit.Object))
                    {
                        if (!(IgnoreCurrentUnit && unit == Current_ControlledAIUnit))
                        {
                            if (locations.Contains(unit.CurrentLocation))
                            {
                                units.Add(unit);
                            }
                        }
                    }
                }
            }
        }

        return units;
    }

    /// <summary>
    /// Counts cells in the square that hold at least one dynamic tile of the given type. Each cell
    /// adds at most one, so Range 1 gives at most 9.
    /// </summary>
    private int GetNumberOfSpecificDynamicTilesWithinAOE(Vector2Int Location, int Range, DynamicTileType Type, bool ExcludeCenter = false)
    {
        int counter = 0;
        for (int x = 0 - Range; x <= Range; x++)
        {
            for (int y = 0 - Range; y <= Range; y++)
            {
                if (ExcludeCenter && x == 0 && y == 0)
                {
                    continue;
                }
                else
                {
                    if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(Location + new Vector2Int(x, y), Type))
                    {
                        counter++;
                    }
                }
            }
        }

        return counter;
    }

    private int GetNumberOfDynamicTilesWithinAOEWithDurationAtOrBelow(Vector2Int Location, int Range, int DurationCheck, bool ExcludeCenter = false)
    {
        int counter = 0;
        for (int x = 0 - Range; x <= Range; x++)
        {
            for (int y = 0 - Range; y <= Range; y++)
            {
                if (ExcludeCenter && x == 0 && y == 0)
                {
                    continue;
                }
                else
                {
                    // Unlike the type count above, every qualifying dynamic tile on a cell is
                    // counted, so one cell can add more than one.
                    List<DynamicTile> tiles = BattleMapManager.instance.GetDynamicTilesOnTile(Location + new Vector2Int(x, y));

                    foreach(DynamicTile tile in tiles)
                    {
                        if(tile.TurnsLeft <= DurationCheck)
                        {
                            counter++;
                        }
                    }
                }
            }
        }

        return counter;
    }

    /// <summary>
    /// The multiplier is set by the object's kind and applied to each neighbouring unit's value.
    /// Barrels use their type, other objects 0.35, and a missing object 1.
    /// </summary>
    private float EstimateValueForBreakingObject(Vector2Int DestructionLocation, Unit Object = null)
    {
        float GetValueMultiplierForObjectType(BarrelType type)
        {
            switch (type)
            {
                case BarrelType.Explosive:
                    return 2.5f;
                case BarrelType.Fire:
                    return 1.5f;
                case BarrelType.Knockback:
                    return 1.5f;
                case BarrelType.RandomDynamicTile:
                    return 0.5f;
                case BarrelType.Disease:
                    return 0.75f;
                default:
                    return 1f;
            }
        }

        float value;
        if (Object)
        {
            if(Object.ObjectType == ObjectUnit.Barrel)
            {
                value = GetValueMultiplierForObjectType(Object.BarrelType);
            }
            else
            {
                value = 0.35f;
            }
        }
        else
        {
            value = 1f;
        }

        // Neighbours are the 8 cells around the destruction point, with objects excluded; the
        // controlled unit itself is not excluded.
        List<Unit> units = GetUnitsWithinAOE(DestructionLocation, 1, true, true);
        if (units.Count > 0)
        {
            float result = 0;
            foreach (Unit unit in units)
            {
                float EstimatedValueForUnit = AIValues.GeneralValueFromObjectDestructionAOE * value;
                // Units under 5 HP count triple. An explosive barrel gives 2.5 ×
                // GeneralValueFromObjectDestructionAOE × 3 for such a unit, before the team
                // adjustment.
                if (unit.CharacterDetails.CurrentHP < 5)
                {
                    EstimatedValueForUnit *= 3;
                }

                result += AdjustValueBasedOnTeam(unit, EstimatedValueForUnit);
            }
            return result;
        }

        // No neighbouring units means the break is worth nothing, whatever the object type.
        return 0;
    }
    #endregion

    #region Skill Helpers
    /// <summary>
    /// Gathers situational skills from three sources: the character's own skills, its racial skill
    /// and the skills given by equipped items. Each must pass IsSkillUsable. A skill reachable from
    /// more than one source is added once per source.
    /// </summary>
    private List<Skill> GetListOfAvailableSituationalSkills()
    {
        List<Skill> result = new List<Skill>();
        foreach(Skill skill in Current_ControlledAIUnit.CharacterDetails.Skills)
        {
            if (skill.SituationalAISkill && IsSkillUsable(skill))
            {
                result.Add(skill);
            }
        }

        if (Current_ControlledAIUnit.CharacterDetails.RacialSkill && Current_ControlledAIUnit.CharacterDetails.RacialSkill.SituationalAISkill && IsSkillUsable(Current_ControlledAIUnit.CharacterDetails.RacialSkill))
        {
            result.Add(Current_ControlledAIUnit.CharacterDetails.RacialSkill);
        }

        foreach (Item item in Current_ControlledAIUnit.CharacterDetails.EquippedItems)
        {
            // Empty item slots and items without a skill are skipped through Unity's implicit
            // object checks.
            if (item && item.GivesSkill && item.GivesSkill.SituationalAISkill && IsSkillUsable(item.GivesSkill))
            {
                result.Add(item.GivesSkill);
            }
        }

        return result;
    }

    private bool IsSkillUsable(Skill skill)
    {
        // A skill is rejected when disallowed for the AI, on cooldown, or at exactly zero charges.
        // It is also rejected when too costly for Current_Mana, below its multi-charge threshold,
        // or out of uses. With UsableAtXCharges 3 and 2 charges left it is rejected.
        if (skill.UsableByAI == false || skill.CurrentCooldown > 0 || skill.ChargesPerBattleLeft == 0 || skill.GetManaCost() > Current_Mana
            || (skill.UsableAtXCharges > 1 && skill.UsableAtXCharges > skill.ChargesPerBattleLeft) || skill.DoesThisSkillHaveUsesLeft() == false)
        {
            return false;
        }
        return true;
    }
    #endregion
}
