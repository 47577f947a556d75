/*
 * Decides how an AI-controlled unit moves on the battle grid and where it can stand to use a
 * skill. MoveTowardsUnit takes a single scored step toward a unit; when no step qualifies, it
 * pushes a barrel or passes instead. UpdatePathfindingGridForCurrentState writes the shared
 * Pathfinding grid from units and dynamic tiles. GetMovementRouteForLocation asks
 * Pathfinding.GetPath for routes in the same arena-relative coordinates, retries with other
 * penalty modifiers and checks ice slides. The two skill methods list the units a skill reaches
 * from a tile and the tiles from which it reaches a target, sharing class state such as
 * Current_ControlledAIUnit, Current_UnitIsRooted, ArenaBottomLeft and BonusRangeToSkills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using static UnityEngine.GraphicsBuffer;
using Febucci.UI.Core;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;

public partial class AI : MonoBehaviour
{
    /// <summary>
    /// When true, GetListOfPotentiaLocationsForUsingSkill drops stand-points that lie within the
    /// skill's own area effect around the target, so the caster does not catch itself; when false
    /// that whole filtering step is skipped.
    /// </summary>
    public bool PreventAOEEffectsOnSelf = true;

    /// <summary>
    /// Scales each estimated barrel push value in the no-move fallback of MoveTowardsUnit. Only
    /// pushes whose scaled value is zero or more qualify, so a multiplier of 0 turns every estimate
    /// into 0 and the first barrel found wins.
    /// </summary>
    float BarrelPushingValueMultiplier = 1;

    /// <summary>
    /// Takes one step of at most one tile, diagonals included, toward unit. Returns 0 when the turn
    /// was passed, 1 after an ordinary step, 2 when the step lands on ice or a tornado, and 5 when
    /// a barrel push was started instead of moving.
    /// </summary>
    int MoveTowardsUnit(Unit unit)
    {
        // Candidate destination tiles with their scores, filled by GetValueForDirection and then
        // sorted so the highest score comes first.
        List<(Vector2Int, float)> potentialdirections = new List<(Vector2Int, float)>();
        Vector2Int UnitLocation = Current_ControlledAIUnit.CurrentLocation;
        Vector2Int map = unit.CurrentLocation;
        // Read once before any candidate is scored; the lethal-hazard check below compares
        // estimated tile damage against this value.
        int AIUnitHP = Current_ControlledAIUnit.CharacterDetails.CurrentHP;

        // Base scores by how closely a step follows the direction to the target: the direct step
        // gets 1, its two neighbouring directions 0.66, and the two side steps 0.33. Steps leading
        // away from the target are never offered.
        float BestOption = 1;
        float GoodOption = 0.66f;
        float MediocreOption = 0.33f;

        // A strictly larger horizontal distance picks the horizontal-leading branch; a tie,
        // including exact diagonal alignment, falls to the vertical-leading branch. Example: from
        // (2,2) to (6,3) dx is 4 and dy is 1, so (1,1) scores 1, (1,0) and (0,1) score 0.66, and
        // (-1,1) and (1,-1) score 0.33.
        if (Mathf.Abs(map.x - UnitLocation.x) > Mathf.Abs(map.y - UnitLocation.y))
        {
            if (map.x > UnitLocation.x)
            {
                if (map.y > UnitLocation.y)
                {
                    GetValueForDirection(new Vector2Int(1, 1), BestOption);
                    GetValueForDirection(new Vector2Int(1, 0), GoodOption);
                    GetValueForDirection(new Vector2Int(0, 1), GoodOption);
                    GetValueForDirection(new Vector2Int(-1, 1), MediocreOption);
                    GetValueForDirection(new Vector2Int(1, -1), MediocreOption);
                }
                else if (map.y < UnitLocation.y)
                {
                    GetValueForDirection(new Vector2Int(1, -1), BestOption);
                    GetValueForDirection(new Vector2Int(1, 0), GoodOption);
                    GetValueForDirection(new Vector2Int(0, -1), GoodOption);
                    GetValueForDirection(new Vector2Int(-1, -1), MediocreOption);
                    GetValueForDirection(new Vector2Int(1, 1), MediocreOption);
                }
                else
                {
                    // Target straight right on the same row: the pure step right is best and the
                    // two forward diagonals come next.
                    GetValueForDirection(new Vector2Int(1, 0), BestOption);
                    GetValueForDirection(new Vector2Int(1, 1), GoodOption);
                    GetValueForDirection(new Vector2Int(1, -1), GoodOption);
                    GetValueForDirection(new Vector2Int(0, 1), MediocreOption);
                    GetValueForDirection(new Vector2Int(0, -1), MediocreOption);
                }
            }
            else if (map.y > UnitLocation.y)
            {
                GetValueForDirection(new Vector2Int(-1, 1), BestOption);
                GetValueForDirection(new Vector2Int(-1, 0), GoodOption);
                GetValueForDirection(new Vector2Int(0, 1), GoodOption);
                GetValueForDirection(new Vector2Int(1, 1), MediocreOption);
                GetValueForDirection(new Vector2Int(-1, -1), MediocreOption);
            }
            else if (map.y < UnitLocation.y)
            {
                GetValueForDirection(new Vector2Int(-1, -1), BestOption);
                GetValueForDirection(new Vector2Int(-1, 0), GoodOption);
                GetValueForDirection(new Vector2Int(0, -1), GoodOption);
                GetValueForDirection(new Vector2Int(1, -1), MediocreOption);
                GetValueForDirection(new Vector2Int(-1, 1), MediocreOption);
            }
            else
            {
                GetValueForDirection(new Vector2Int(-1, 0), BestOption);
                GetValueForDirection(new Vector2Int(-1, 1), GoodOption);
                GetValueForDirection(new Vector2Int(-1, -1), GoodOption);
                GetValueForDirection(new Vector2Int(0, 1), MediocreOption);
                GetValueForDirection(new Vector2Int(0, -1), MediocreOption);
            }
        }
        else
        {
            if (map.x > UnitLocation.x)
            {
                if (map.y > UnitLocation.y)
                {
                    GetValueForDirection(new Vector2Int(1, 1), BestOption);
                    GetValueForDirection(new Vector2Int(0, 1), GoodOption);
                    GetValueForDirection(new Vector2Int(1, 0), GoodOption);
                    GetValueForDirection(new Vector2Int(1, -1), MediocreOption);
                    GetValueForDirection(new Vector2Int(-1, 1), MediocreOption);
                }
                else if (map.y < UnitLocation.y)
                {
                    GetValueForDirection(new Vector2Int(1, -1), BestOption);
                    GetValueForDirection(new Vector2Int(0, -1), GoodOption);
                    GetValueForDirection(new Vector2Int(1, 0), GoodOption);
                    GetValueForDirection(new Vector2Int(1, 1), MediocreOption);
                    GetValueForDirection(new Vector2Int(-1, -1), MediocreOption);
                }
                else
                {
                    GetValueForDirection(new Vector2Int(1, 0), BestOption);
                    GetValueForDirection(new Vector2Int(1, 1), GoodOption);
                    GetValueForDirection(new Vector2Int(1, -1), GoodOption);
                    GetValueForDirection(new Vector2Int(0, 1), MediocreOption);
                    GetValueForDirection(new Vector2Int(0, -1), MediocreOption);
                }
            }
            else if (map.x == UnitLocation.x)
            {
                // Same column; the else below also catches a target standing on this very tile,
                // which is then treated as lying below.
                if (map.y > UnitLocation.y)
                {
                    GetValueForDirection(new Vector2Int(0, 1), BestOption);
                    GetValueForDirection(new Vector2Int(1, 1), GoodOption);
                    GetValueForDirection(new Vector2Int(-1, 1), GoodOption);
                    GetValueForDirection(new Vector2Int(1, 0), MediocreOption);
                    GetValueForDirection(new Vector2Int(-1, 0), MediocreOption);
                }
                else
                {
                    GetValueForDirection(new Vector2Int(0, -1), BestOption);
                    GetValueForDirection(new Vector2Int(-1, -1), GoodOption);
                    GetValueForDirection(new Vector2Int(1, -1), GoodOption);
                    GetValueForDirection(new Vector2Int(-1, 0), MediocreOption);
                    GetValueForDirection(new Vector2Int(1, 0), MediocreOption);
                }
            }
            else if (map.y > UnitLocation.y)
            {
                GetValueForDirection(new Vector2Int(-1, 1), BestOption);
                GetValueForDirection(new Vector2Int(0, 1), GoodOption);
                GetValueForDirection(new Vector2Int(-1, 0), GoodOption);
                GetValueForDirection(new Vector2Int(-1, -1), MediocreOption);
                GetValueForDirection(new Vector2Int(1, 1), MediocreOption);
            }
            else if (map.y < UnitLocation.y)
            {
                GetValueForDirection(new Vector2Int(-1, -1), BestOption);
                GetValueForDirection(new Vector2Int(0, -1), GoodOption);
                GetValueForDirection(new Vector2Int(-1, 0), GoodOption);
                GetValueForDirection(new Vector2Int(-1, 1), MediocreOption);
                GetValueForDirection(new Vector2Int(1, -1), MediocreOption);
            }
            else
            {
                GetValueForDirection(new Vector2Int(-1, 0), BestOption);
                GetValueForDirection(new Vector2Int(-1, 1), GoodOption);
                GetValueForDirection(new Vector2Int(-1, -1), GoodOption);
                GetValueForDirection(new Vector2Int(0, 1), MediocreOption);
                GetValueForDirection(new Vector2Int(0, -1), MediocreOption);
            }
        }
        // Descending by score. List.Sort is not stable, so among equal scores, such as the two
        // 0.66 entries, the winner is not fixed by the order of the calls above.
        potentialdirections.Sort(delegate ((Vector2Int, float) a, (Vector2Int, float) b)
        {
            return b.Item2.CompareTo(a.Item2);
        });

        // Local function, called by the branches above before the sort although it is declared
        // here. It shifts the relative step onto the unit's tile and rejects tiles outside the
        // arena, with walls, holding a living unit or holding a death hole; each survivor is added
        // with its possibly reduced score.
        void GetValueForDirection(Vector2Int Location, float startvalue)
        {

            // From here on Location is an absolute map tile rather than an offset.
            Location += UnitLocation;

            if (BattleMapManager.instance.IsThisCellWithinTheArena(Location) == false)
            {
                return;
            }

            if (BattleMapManager.instance.DoesThisTileHaveWalls(Location, false) == true)
            {
                return;
            }
            
            if (UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(Location))
            {
                return;
            }

            // Stepping back onto the tile just left replaces the score with 0.1 rather than
            // scaling it, so a return is kept only as a last resort; hazard multipliers below can
            // still lower it further.
            if (Location == Current_LastPosition)
            {
                startvalue = 0.1f;
            }

            var ListOfTileExclusions = BattleMapManager.instance.GetDynamicTilesOnTile(Location);
            // A tile can hold several dynamic tiles and each one's multiplier applies in turn, so
            // two damaging tiles multiply the score by the modifier twice.
            foreach (var item in ListOfTileExclusions)
            {
                if (item.type == DynamicTileType.DeathHole)
                {
                    return;
                }

                // A tornado only costs score; it is never rejected for damage.
                if (item.type == DynamicTileType.Tornado)
                {
                    startvalue *= AIValues.MoveTowards_DamageTile_PenaltyModifier;
                } else if (item.type == DynamicTileType.AcidMist || item.type == DynamicTileType.Fire || item.type == DynamicTileType.SpikeTrap)
                {
                    startvalue *= AIValues.MoveTowards_DamageTile_PenaltyModifier;

                    // Below 9 HP, a damaging tile whose estimated entry damage would leave the
                    // unit at 1 HP or less is dropped. Example: at 5 HP an estimate of 4 or more
                    // rejects the tile.
                    if (AIUnitHP < 9)
                    {
                        if (EstimateValueFromCausingDynamicTileEnterActivation(item, Current_ControlledAIUnit) >= (AIUnitHP - 1))
                        {
                            return;
                        }
                    }
                }

            }

            potentialdirections.Add((Location, startvalue));
        }

        // No tile passed the filters. The unit then pushes an adjacent barrel if one gives a
        // non-negative value, and otherwise passes.
        if (potentialdirections.Count == 0)
        {
            // Resyncs the stored tile to the rounded transform position, so the neighbour search
            // below starts from where the unit visibly stands.
            Current_ControlledAIUnit.CurrentLocation = Vector2Int.RoundToInt(Current_ControlledAIUnit.transform.position);
            List<Unit> UnitsNearMe = GetUnitsWithinAOE(Current_ControlledAIUnit.CurrentLocation, 1, true, false, true);
            if (UnitsNearMe.Count > 0)
            {
                Unit targetbarrel = null;
                // Starts below any valid value, so the first barrel with a push value of 0 or more
                // is taken; later barrels replace it only with a strictly larger value.
                float valueofbarrelpush = -1;

                foreach (var item in UnitsNearMe)
                {
                    if (item.Object && item.ObjectType == ObjectUnit.Barrel)
                    {
                        // Knockback distance is the unit's melee knockback plus the barrel bonus.
                        float PushValue = EstimateValueFromKnockback(Current_ControlledAIUnit.CurrentLocation, item, Current_MeleeKBDistance + Current_BarrelBonusKB, 1, 0) * BarrelPushingValueMultiplier;
                        if (PushValue >= 0 && PushValue > valueofbarrelpush)
                        {
                            targetbarrel = item;
                            valueofbarrelpush = PushValue;
                        }

                    }
                }

                if (targetbarrel)
                {
                    if (AIDebugLogging)
                    {
                        Debug.Log("No good options. Going to push a nearby barrel.");
                    }
                    
                    // The push runs as a coroutine; this method returns 5 before it finishes.
                    StartCoroutine(UseSkill(MeleeForBarrelPushing, targetbarrel.CurrentLocation, targetbarrel));
                    return 5;
                }
            }

            StartCoroutine(PassWithDelay());
            return 0;
        }

        // Recorded before moving, so the next call can penalise stepping straight back.
        Current_LastPosition = UnitLocation;
        // After the sort, potentialdirections[0] is the highest-scored tile.
        UnitBattleManager.instance.MoveUnit(Current_ControlledAIUnit, potentialdirections[0].Item1);

        // The separate return value tells the caller that the unit landed on a tile that can move
        // it further.
        if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(potentialdirections[0].Item1, DynamicTileType.Ice) || BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(potentialdirections[0].Item1, DynamicTileType.Tornado))
        {
            return 2;
        }

        return 1;
    }
    /// <summary>
    /// Rebuilds the shared Pathfinding grid from the current board, as seen by the controlled unit.
    /// Cells are indexed relative to ArenaBottomLeft, so world tile (x, y) becomes cell (x -
    /// ArenaBottomLeft.x, y - ArenaBottomLeft.y).
    /// </summary>
    void UpdatePathfindingGridForCurrentState()
    {
        // Cleared first so that blockers, bonuses and penalties from an earlier call do not carry
        // over.
        Pathfinding.ClearGrid();
        
        foreach (var team in UnitBattleManager.instance.ListOfTeams)
        {
            foreach (var unit in team)
            {
                // The controlled unit is skipped so its own starting tile stays walkable; dead
                // units do not block either.
                if (unit == Current_ControlledAIUnit)
                {
                    continue;
                }
                if(unit.Dead)
                {
                    continue;
                }

                // Blocks the cell at the unit's rounded transform position rather than at
                // CurrentLocation.
                Pathfinding.grid[Mathf.RoundToInt(unit.transform.position.x) - ArenaBottomLeft.x, Mathf.RoundToInt(unit.transform.position.y) - ArenaBottomLeft.y].isWalkable = false;
            }
        }

        // Blood counts as a bonus tile for any of these three specialities; water counts only for
        // RejuvenatingMove.
        bool BonusFromThisTile = false;
        if (Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusDamageOnBlood) || Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.RejuvenatingMove) || Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.VampiricMove))
        {
            BonusFromThisTile = true;
        }

        bool RejuvenatedOnWetFloor = Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.RejuvenatingMove);

        bool RejuTileFire = Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedFireAndImmuneToFire);
        bool RejuTileAcid = Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedAcidAndImmuneToAcid);
        // With DestroyDTilesOnMove, no fire, acid, spike, ice or tornado tile is marked at all, so
        // the route search treats them as plain floor.
        bool RejuTilesReward = Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DestroyDTilesOnMove);

        // Each dynamic tile takes at most one branch of this chain, tested in order. A blood tile
        // for a unit with RejuvenatingMove is a bonus, and a blood or water tile without the
        // matching speciality marks nothing.
        foreach (var DynamicTile in BattleMapManager.instance.ActiveDynamicTiles)
        {
            if(DynamicTile.type == DynamicTileType.Wall || DynamicTile.type == DynamicTileType.DeathHole)
            {
                Pathfinding.AddWallToGrid(DynamicTile.Location.x - ArenaBottomLeft.x, DynamicTile.Location.y - ArenaBottomLeft.y);
            }
            else if(BonusFromThisTile && DynamicTile.type == DynamicTileType.Blood)
            {
                Pathfinding.AddBonusCounterToNode(DynamicTile.Location.x - ArenaBottomLeft.x, DynamicTile.Location.y - ArenaBottomLeft.y);
            }
            else if(RejuvenatedOnWetFloor && DynamicTile.type == DynamicTileType.Water)
            {
                Pathfinding.AddBonusCounterToNode(DynamicTile.Location.x - ArenaBottomLeft.x, DynamicTile.Location.y - ArenaBottomLeft.y);
            }
            else if (!RejuTilesReward)
            {
                if(DynamicTile.type == DynamicTileType.Fire)
                {
                    // Fire costs a penalty unless the unit has BleedFireAndImmuneToFire; acid
                    // likewise with BleedAcidAndImmuneToAcid. Spike traps always cost one.
                    if(!RejuTileFire)
                    {
                        Pathfinding.AddPenaltyCounterToNode(DynamicTile.Location.x - ArenaBottomLeft.x, DynamicTile.Location.y - ArenaBottomLeft.y);
                    }
                }
                else if(DynamicTile.type == DynamicTileType.AcidMist)
                {
                    if(!RejuTileAcid)
                    {
                        Pathfinding.AddPenaltyCounterToNode(DynamicTile.Location.x - ArenaBottomLeft.x, DynamicTile.Location.y - ArenaBottomLeft.y);
                    }
                }
                else if(DynamicTile.type == DynamicTileType.SpikeTrap)
                {
                    Pathfinding.AddPenaltyCounterToNode(DynamicTile.Location.x - ArenaBottomLeft.x, DynamicTile.Location.y - ArenaBottomLeft.y);
                }
                else if(DynamicTile.type == DynamicTileType.Ice)
                {
                    // Ice and tornado tiles get their own markings instead of a penalty count.
                    Pathfinding.AddIceTile(DynamicTile.Location.x - ArenaBottomLeft.x, DynamicTile.Location.y - ArenaBottomLeft.y);
                }
                else if (DynamicTile.type == DynamicTileType.Tornado)
                {
                    Pathfinding.AddTornadoTile(DynamicTile.Location.x - ArenaBottomLeft.x, DynamicTile.Location.y - ArenaBottomLeft.y);
                }
            }
        }
    }
    #region Damage Calculations
    /// <summary>
    /// Returns every living unit, of any team, that the skill could hit from UserLocation without
    /// moving. A unit qualifies when its distance is above ExclusionRange and within range, fits
    /// the targeting shape, and, if the skill requires it, is in line of sight.
    /// </summary>
    public List<Unit> GetListOfUnitsThisSkillCanCurrentlyReach(Vector2Int UserLocation, Skill skill)
    {
        List<Unit> outputlist = new List<Unit>();
        int DistanceToCheck = skill.Range;
        if (DistanceToCheck == 0)
        {
            Debug.LogWarning("!!! GetListOfUnitsThisSkillCanCurrentlyReach does not support 0 range skills currently");
        }
        // Bonus range applies only to skills with range above 1, so melee range 1 never grows.
        if (DistanceToCheck > 1)
        {
            DistanceToCheck += BonusRangeToSkills;
        }
        int MinimumRange = skill.ExclusionRange;
        bool RequiresLineOfSight = skill.RequiresLineOfSight;
        foreach (var Unit in UnitBattleManager.instance.AliveUnitsInGame)
        {
            Vector2Int UnitLocation = Unit.CurrentLocation;
            int distance = HelperMethods.CalculateSimpleDistanceBetweenTiles(UserLocation, UnitLocation);
            // Distance must be strictly greater than the exclusion range; with an exclusion range
            // of 0 or more, a unit standing on UserLocation, such as the user, is never returned.
            if (distance <= DistanceToCheck && distance > MinimumRange)
            {
                Vector2Int RelativeLocation = Unit.CurrentLocation - UserLocation;
                // DirectLine needs a shared row or column. Star also accepts exact diagonals:
                // relative (2,-2) passes, (2,1) is skipped.
                if (skill.targetingtype == TargetingType.DirectLine)
                {
                    if (RelativeLocation.x == 0 || RelativeLocation.y == 0)
                    {
                        //good
                    }
                    else
                    {
                        //bad
                        continue;
                    }
                }
                else if (skill.targetingtype == TargetingType.Star)
                {
                    if (RelativeLocation.x != 0 && RelativeLocation.y != 0 && Mathf.Abs(RelativeLocation.x) != Mathf.Abs(RelativeLocation.y))
                    {
                        //bad
                        continue;
                    }
                }

                if (RequiresLineOfSight == true)
                {
                    // Line of sight is checked with Current_ControlledAIUnit passed in, whatever
                    // tile UserLocation is.
                    if (UnitBattleManager.instance.IsThereLineOfSight(UserLocation, UnitLocation, Current_ControlledAIUnit))
                    {
                        outputlist.Add(Unit);
                    }
                }
                else
                {
                    outputlist.Add(Unit);
                }
            }
        }

        return outputlist;
    }
    /// <summary>
    /// Lists tiles from which skill can reach TargetLocation that lie within MovementSteps_MinusOne
    /// of UserCurrentLocation. Candidates come from the targeting shape. Occupied, walled, holed
    /// and optionally liquid tiles are then removed, and finally tiles that would put the caster
    /// inside its own area effect.
    /// </summary>
    public List<Vector2Int> GetListOfPotentiaLocationsForUsingSkill(Vector2Int UserCurrentLocation, Vector2Int TargetLocation, Skill skill, int MovementSteps_MinusOne, bool IgnoreRooted = false)
    {
        // A rooted unit keeps only stand-points at distance 0, unless the caller asks to ignore
        // rooting.
        if(Current_UnitIsRooted == true && IgnoreRooted == false)
        {
            MovementSteps_MinusOne = 0; 
        }
        
        List<Vector2Int> Route = new List<Vector2Int>();
        int distance = HelperMethods.CalculateSimpleDistanceBetweenTiles(UserCurrentLocation, TargetLocation);
        int Range = skill.Range;
        // For range 0 the only stand-point is TargetLocation itself, returned when it is within
        // the step budget; none of the filters below apply to it.
        if (Range == 0)
        {
            if (distance <= MovementSteps_MinusOne)
            {
                Route.Add(TargetLocation);
            }

            return Route;
        }
        if (Range > 1)
        {
            Range += BonusRangeToSkills;
        }
        int RangeExclusion = skill.ExclusionRange;
        bool RequiresLineOfSight = skill.RequiresLineOfSight;

        // Early exits. Example: range 3 with 2 steps cannot reach a target 6 away (6 > 5). With
        // exclusion range 2, a target 1 away and 1 step, the caster can never get beyond the
        // exclusion (1 + 1 <= 2).
        if (distance > (Range + MovementSteps_MinusOne))
        {
            return Route;
        }

        if ((distance + MovementSteps_MinusOne) <= RangeExclusion)
        {
            return Route;
        }

        // Skills with teleport or jump interactions get no stand-points when the target tile holds
        // a death hole.
        if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(TargetLocation, DynamicTileType.DeathHole))
        {
            if(DoesSkillHaveTheseInteractions(skill, new List<SkillSpecialInteraction>() { SkillSpecialInteraction.TeleportCaster, SkillSpecialInteraction.JumpToTile, SkillSpecialInteraction.JumpToTile_PerformNoTargetSkillAfter, SkillSpecialInteraction.JumpToTile_PerformSkillOnNextInDiretionAfter})){
                return Route;
            }
        }

        List<Vector2Int> potentialtilestoexclude = new List<Vector2Int>();

        // For charge skills, each neighbour of the target with a death hole at TargetLocation + R
        // excludes direction -R. That direction's stand-points, TargetLocation + R*i, lie on the
        // hole's side of the target. Example: a hole at TargetLocation + (1,0) removes the ray
        // that starts on the hole. Only DirectLine and Star use this exclusion.
        if (skill.Charge == true)
        {
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if(x == 0 && y == 0)
                    {
                        continue;
                    }
                    Vector2Int Relative = new Vector2Int(x, y);
                    if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(TargetLocation + Relative, DynamicTileType.DeathHole))
                    {
                        potentialtilestoexclude.Add(-Relative);
                    }
                }
            }
        }

        List<Vector2Int> AlwaysAvailableDirectLineTiles = new()
        {
            Vector2Int.left,
            Vector2Int.up,
            Vector2Int.right,
            Vector2Int.down
        };

        // Both names refer to the same list, which is created on each call, so the diagonals Star
        // adds below last only for this call.
        List<Vector2Int> AvailableDirectLineTiles = AlwaysAvailableDirectLineTiles;

        switch (skill.targetingtype)
        {
            case TargetingType.Square:

                // The helper supplies the candidates. The target is then removed, or with an
                // exclusion range the whole square of side 2*ExclusionRange+1 around it. Example:
                // exclusion 1 removes the 3 by 3 block centred on the target.
                List<Vector2Int> SquareOverlapTiles = HelperMethods.GetCoordinatesOfOverlapWithSquares(UserCurrentLocation, MovementSteps_MinusOne, TargetLocation, Range);
                if (RangeExclusion > 0)
                {
                    for (int x = -RangeExclusion; x <= RangeExclusion; x++)
                    {
                        for (int y = -RangeExclusion; y <= RangeExclusion; y++)
                        {
                            SquareOverlapTiles.Remove(TargetLocation + new Vector2Int(x, y));
                        }
                    }
                }
                else
                {
                    SquareOverlapTiles.Remove(TargetLocation);
                }


                if (RequiresLineOfSight == true)
                {
                    foreach (var item in SquareOverlapTiles)
                    {
                        // Arena bounds are inclusive at both corners.
                        if ((item.x >= ArenaBottomLeft.x && item.y >= ArenaBottomLeft.y && item.x <= ArenaTopRight.x && item.y <= ArenaTopRight.y) && UnitBattleManager.instance.IsThereLineOfSight(item, TargetLocation, Current_ControlledAIUnit))
                        {
                            Route.Add(item);
                        }
                    }

                }
                else
                {
                    foreach (var item in SquareOverlapTiles)
                    {
                        if (item.x >= ArenaBottomLeft.x && item.y >= ArenaBottomLeft.y && item.x <= ArenaTopRight.x && item.y <= ArenaTopRight.y)
                        {
                            Route.Add(item);
                        }
                    }
                }
                break;
            case TargetingType.DirectLine:

                foreach (var item in AvailableDirectLineTiles)
                {
                    if (potentialtilestoexclude.Contains(item))
                    {
                        continue;
                    }

                    // Walks outward from the target, opposite to each direction, starting just
                    // past the exclusion range. Example: target (5,5), range 3, exclusion 0,
                    // direction right gives (4,5), (3,5), (2,5).
                    for (int i = (1 + RangeExclusion); i <= Range; i++)
                    {
                        Vector2Int RouteLocation = TargetLocation - (item * i);
                        if (RouteLocation.x < ArenaBottomLeft.x || RouteLocation.y < ArenaBottomLeft.y || RouteLocation.x > ArenaTopRight.x || RouteLocation.y > ArenaTopRight.y)
                        {
                            // Leaving the arena ends this ray, since every farther tile on it is
                            // also outside.
                            break;
                        }

                        // A tile too far to walk to is skipped, but the ray continues, because a
                        // farther tile on it may be closer to the caster.
                        if (HelperMethods.CalculateSimpleDistanceBetweenTiles(UserCurrentLocation, RouteLocation) <= MovementSteps_MinusOne)
                        {
                            if (RequiresLineOfSight == true)
                            {
                                // The first tile without line of sight ends the ray; no farther
                                // tile on it is tried.
                                if (!UnitBattleManager.instance.IsThereLineOfSight(RouteLocation, TargetLocation, Current_ControlledAIUnit))
                                {
                                    break;
                                }
                                else
                                {
                                    Route.Add(RouteLocation);
                                }
                            }
                            else
                            {
                                Route.Add(RouteLocation);
                            }

                        }
                    }
                }

                break;

            // Star walks the four straight rays and the four diagonal rays with the same rules as
            // DirectLine.
            case TargetingType.Star:
                AvailableDirectLineTiles.Add(new(-1, 1));
                AvailableDirectLineTiles.Add(new(1, 1));
                AvailableDirectLineTiles.Add(new(1, -1));
                AvailableDirectLineTiles.Add(new(-1, -1));

                foreach (var item in AvailableDirectLineTiles)
                {
                    if (potentialtilestoexclude.Contains(item))
                    {
                        continue;
                    }

                    for (int i = (1 + RangeExclusion); i <= Range; i++)
                    {
                        Vector2Int RouteLocation = TargetLocation - (item * i);
                        if (RouteLocation.x < ArenaBottomLeft.x || RouteLocation.y < ArenaBottomLeft.y || RouteLocation.x > ArenaTopRight.x || RouteLocation.y > ArenaTopRight.y)
                        {
                            break;
                        }
                        if (HelperMethods.CalculateSimpleDistanceBetweenTiles(UserCurrentLocation, RouteLocation) <= MovementSteps_MinusOne)
                        {
                            if (RequiresLineOfSight == true)
                            {
                                if (!UnitBattleManager.instance.IsThereLineOfSight(RouteLocation, TargetLocation, Current_ControlledAIUnit))
                                {
                                    break;
                                }
                                else
                                {
                                    Route.Add(RouteLocation);
                                }
                            }
                            else
                            {
                                Route.Add(RouteLocation);
                            }
                        }
                    }
                }

                break;

        }

        // Tiles held by other living units are removed; the caster's own tile stays, so staying
        // put remains an option.
        foreach (var item in UnitBattleManager.instance.AliveUnitsInGame)
        {
            
            if (item == Current_ControlledAIUnit)
            {
                continue;
            }
            if(item.Dead)
            {
                continue;
            }
            
            // List.Remove drops only the first matching entry.
            Route.Remove(item.CurrentLocation);
        }

        foreach (var item in BattleMapManager.instance.PermanentWallCoordinates)
        {
            Route.Remove(item);
        }

        // Liquid tiles are removed only for skills noted as never used on liquid.
        bool NeverOnLiquid = skill.AINotes.Contains(AIOperationalNotes.NeverUseOnTopOfLiquid);
        foreach (var item in BattleMapManager.instance.ActiveDynamicTiles)
        {
            if(item.type == DynamicTileType.Wall || item.type == DynamicTileType.DeathHole)
            {
                Route.Remove(item.Location);
            }

            if(NeverOnLiquid == true && item.details.Liquid)
            {
                Route.Remove(item.Location);
            }
        }


        // PreventionRange comes from the first matching category: damaging area skills, harmful
        // tile spawns and area debuffs use AOERange; surrounding knockback and debuff spreads use
        // 1; barrel spawns use 2. A range of 0 leaves the list untouched.
        if(PreventAOEEffectsOnSelf)
        {
            int PreventionRange = 0;
            if (DoesSkillHaveTheseInteractions(skill, new List<SkillSpecialInteraction>() { SkillSpecialInteraction.AoEDamage, SkillSpecialInteraction.AoEDamage_IgnoreCenter }) == true && skill.BaseDamage >= 0)
            {
                PreventionRange = skill.AOERange;
            }
            else if (DoesSkillHaveTheseInteractions(skill, new List<SkillSpecialInteraction>() { SkillSpecialInteraction.SpawnDynamicTilesAroundTarget, SkillSpecialInteraction.SpawnDynamicTilesAroundTarget_AndOnCenter, SkillSpecialInteraction.SpawnDynamicTilesNextToTarget}) == true && BattleMapManager.instance.IsThisTileTypeHarmful(skill.SpawnThisTile))
            {
                PreventionRange = skill.AOERange;
            }
            else if (DoesSkillHaveTheseInteractions(skill, new List<SkillSpecialInteraction>() { SkillSpecialInteraction.AoEBuff }) == true && skill.CausesBuffOnTarget.Debuff)
            {
                PreventionRange = skill.AOERange;
            }
            else if (DoesSkillHaveTheseInteractions(skill, new List<SkillSpecialInteraction>() { SkillSpecialInteraction.KnockbackUnitsAroundTarget, SkillSpecialInteraction.SpreadDebuffsToSurroundingUnits, SkillSpecialInteraction.DebuffToSurroundingEnemies, SkillSpecialInteraction.DebuffToSurroundingUnits, SkillSpecialInteraction.RandomDebuffToAllSurrounding}) == true)
            {
                PreventionRange = 1;
            }
            else if (DoesSkillHaveTheseInteractions(skill, new List<SkillSpecialInteraction>() { SkillSpecialInteraction.SpawnRandomBarrelsAroundTarget }) == true)
            {
                PreventionRange = 2;
            }

            if (PreventionRange > 0)
            {
                // Iterates from the end so RemoveAt does not shift entries still to be checked.
                // Example: AoEDamage with AOERange 1 drops every stand-point within distance 1 of
                // the target.
                for (int i = (Route.Count - 1); i >= 0; i--)
                {
                    if (HelperMethods.CalculateSimpleDistanceBetweenTiles(Route[i], TargetLocation) <= PreventionRange)
                    {
                        Route.RemoveAt(i);
                    }
                }
            }
        }

        if(AIDebugLogging)
        {
            Debug.Log("Potential locations for skill: " + skill + " targeting " + TargetLocation);
            foreach (var item in Route)
            {
                Debug.Log(item);
            }
        }


        return Route;
    }
    /// <summary>
    /// Finds a walking route to TargetLocation within MovesRemaining, or returns null. Path nodes
    /// are in arena-relative grid coordinates; penaltycount receives the penalty count of the
    /// chosen path, and IssueWithPath is set only when ice lies on it.
    /// </summary>
    List<Node> GetMovementRouteForLocation(Vector2Int StartingLocation, Vector2Int TargetLocation, int MovesRemaining, int InitialPenaltyModifier, ref int penaltycount, ref PathFindingIssue IssueWithPath)
    {
        // A rooted unit gets no route at all.
        if(Current_UnitIsRooted == true)
        {
            return null;
        }
        

        int distance = HelperMethods.CalculateSimpleDistanceBetweenTiles(StartingLocation, TargetLocation);

        // Rejects targets farther than MovesRemaining by simple distance before any path search.
        if (distance > MovesRemaining)
        {
            return null;
        }

        if (ArenaBottomLeft != Vector2Int.zero)
        {
            // Converts both ends to grid coordinates; with a zero offset the subtraction would
            // change nothing.
            StartingLocation -= ArenaBottomLeft;
            TargetLocation -= ArenaBottomLeft;
        }

        int OriginalPenaltyModifier = 999;
        bool AbleToGetWithinRange = false;

        
        // The returned tuple holds the path nodes, their penalty count and a list of path issues.
        var PathAndPenalty = Pathfinding.GetPath(StartingLocation, TargetLocation, InitialPenaltyModifier);
        penaltycount = PathAndPenalty.Item2;
        if (PathAndPenalty.Item1 == null || PathAndPenalty.Item1.Count == 0)
        {
            return null;
        }
        // The number of path nodes is taken as the number of moves the route needs.
        int TrueDistance = PathAndPenalty.Item1.Count;

        if (TrueDistance <= MovesRemaining)
        {
            AbleToGetWithinRange = true;
        }

        //Actively favors non-ice path and obvious "hazard" hazard avoidance
        if (PathAndPenalty.Item2 > 0 && ((MovesRemaining - PathAndPenalty.Item1.Count) > 1 || AbleToGetWithinRange == false))
        {
            // Retries happen only when the first path crossed penalty tiles and either leaves at
            // least two moves spare or does not fit in MovesRemaining. Example: with 6 moves, a
            // 3-node path with penalty 2 leaves 3 spare, so it is retried.
            OriginalPenaltyModifier = PathAndPenalty.Item2;

            // Penalty modifiers are tried from strongest to weakest.
            List<int> PenaltiesToTest = new()
            {
                500,
                10,
                3,
            };

            for (int i = 0; i < 3; i++)
            {
                //Don't actually apply full penalty if we can reach target, try with smaller penalty to see if we can still avoid
                var AlternativePath = Pathfinding.GetPath(StartingLocation, TargetLocation, PenaltiesToTest[i]);
                TrueDistance = AlternativePath.Item1.Count;


                // When the first path fit, alternatives that do not fit are skipped. The first one
                // that fits replaces the original only if its penalty count is lower, and the
                // search stops either way. Example: with 6 moves left, a 500-modifier path of 5
                // nodes with penalty 0 replaces a 3-node path with penalty 2.
                if (AbleToGetWithinRange == true)
                {
                    if (TrueDistance > MovesRemaining)
                    {
                        continue;
                    }
                    
                    if (OriginalPenaltyModifier <= AlternativePath.Item2)
                    {
                        break;
                    } else
                    {
                        penaltycount = AlternativePath.Item2;
                        PathAndPenalty = AlternativePath;
                        break;
                    }
                }
                else
                {
                    // When the first path did not fit, only the 500 retry is ever examined, since
                    // both outcomes here break; it is kept if it crosses fewer penalty tiles.
                    if (OriginalPenaltyModifier <= AlternativePath.Item2)
                    {
                        break;
                    } else
                    {
                        penaltycount = AlternativePath.Item2;
                        PathAndPenalty = AlternativePath;
                        break;
                    }
                }
            }
        }

        // Finds the first ice tile on the route and follows its slide direction to see where a
        // slide would stop.
        if (PathAndPenalty.Item3.Contains(PathFindingIssue.IceOnPath))
        {
            IssueWithPath = PathFindingIssue.IceOnPath;

            bool IceTrap = false;
            // Path nodes are grid coordinates, so ArenaBottomLeft is added back for map queries.
            // PreviousNode starts at the starting tile, so the direction of the first step is
            // measured from there.
            Vector2Int PreviousNode = StartingLocation + ArenaBottomLeft;

            foreach (var item in PathAndPenalty.Item1)
            {
                Vector2Int ThisNode = new Vector2Int(item.x, item.y) + ArenaBottomLeft;
                if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(ThisNode, DynamicTileType.Ice) != null)
                {
                   
                    //is ice, check if it continues
                    Vector2Int RelativeDirectionVector = ThisNode - PreviousNode;
                    // Scans up to 12 tiles, starting with the ice tile itself at i = 0. Example:
                    // previous (3,4), ice at (4,4): direction (1,0), checks (4,4), (5,4) and
                    // onward; if the first non-ice tile holds a death hole, the route is
                    // discarded.
                    for (int i = 0; i < 12; i++)
                    {
                        Vector2Int ThisCheck = ThisNode + RelativeDirectionVector * i;
                        if(BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(ThisCheck, DynamicTileType.Ice) != null)
                        {
                            continue;
                        } else
                        {
                            if(BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(ThisCheck, DynamicTileType.DeathHole) != null)
                            {
                                return null;
                            }

                            // Any other stopping tile ends both the scan and the walk and keeps
                            // the route. If all 12 tiles are ice, the walk goes on to later nodes.
                            IceTrap = true;
                            break;
                        }

                    }
                }
                PreviousNode = ThisNode;

                if(IceTrap == true)
                {
                    break;
                }

            }

        }

        return PathAndPenalty.Item1;
    }
    #endregion
}
