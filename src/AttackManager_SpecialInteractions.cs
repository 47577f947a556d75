/*
 * Runs the extra effects a skill defines beyond plain damage: moving units, knockbacks, buff and
 * cooldown changes, spawning and removing dynamic tiles, objects, summons and specters,
 * resurrection, and area or line damage. HandleSpecialSkillInteraction is called for one attack
 * process and reads the skill's list of SkillSpecialInteraction values: the immediate list when
 * PreActionPhase is set, the normal list otherwise. Area damage is done by building new attacks
 * with CreateAttack and handing each to manager.HandleAttack. Some of those cases zero the primary
 * hit's DamageToBeDone and ApplyBuffOnTarget. Other effects are only queued on
 * AfterActionsToProcess. Only the non-pre-action pass goes on to AfterSpecialInteractionStep,
 * after SpecialInteractionDelay if one is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using LeTai.TrueShadow;
using I2.Loc;
using DG.Tweening;
using Febucci.UI;


public partial class AttackManager : MonoBehaviour
{
    private sealed partial class AttackProcess
    {
        //handle interactions for that skill here (no KBS, global effects, caster interactions, spawning stuff, etc.)
        internal void HandleSpecialSkillInteraction()
        {

            //PreActionPhase - things that should effect dealing the damage (prevent death, duplicate units, etc).

            if (attack.BasedOnSkill != null && attack.SubAttack == false)
            {
                // Interactions run only for skill-based attacks that are not sub-attacks. Attacks
                // spawned here with SubAttack set to true, such as the mana restores, skip the
                // whole switch. The pulled attacks from PullFromAllDirections_Caster set SubAttack
                // to false, so they still run the interactions of their own skill.
                List<SkillSpecialInteraction> allInteractions;

                // The same method serves both passes, and this flag picks the list. The pre-action
                // pass uses ImmediateSpecialInteractions, so those effects land before damage is
                // dealt. The later pass uses SpecialInteractions.
                if (PreActionPhase == true)
                    allInteractions = attack.BasedOnSkill.ImmediateSpecialInteractions;
                else
                    allInteractions = attack.BasedOnSkill.SpecialInteractions;

                // Interactions run in list order. Many cases read or overwrite shared fields of
                // the primary attack: DamageToBeDone, ApplyBuffOnTarget, AfterActionsToProcess,
                // SpecialLocation, KnockbackAmount and ManaBurn. A later entry in the list
                // therefore sees what an earlier entry changed.
                foreach (SkillSpecialInteraction individualInteraction in allInteractions)
                {

                    // These scratch values are declared inside the loop, so each interaction
                    // starts from zero or empty and nothing carries over to the next one. testInt
                    // is reused by most cases as the range, distance or team number of the moment.
                    Vector2Int castPosition = Vector2Int.zero;
                    Vector2Int specialPosition = Vector2Int.zero;
                    List<Unit> allTargets = new List<Unit>();

                    int testInt = 0;
                    int attackBackdropRange = 0;

                    // The bonus applies only to skills whose Range is above 1 and only with the
                    // PlusRangeTwo speciality. Only the two pull cases add it. For example, a
                    // Range 3 pull by such a unit uses 3 + 2 = 5.
                    if (attack.BasedOnSkill.Range > 1)
                    {
                        if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.PlusRangeTwo) == true)
                        {
                            attackBackdropRange += 2;
                        }
                    }

                    int loopInt = 0;
                    DynamicTileType testType = DynamicTileType.None;

                    Vector2Int pos;
                    Vector2 pos2;
                    Unit unit;
                    Vector2 pos3;


                    // There is no default branch, so a value without a case here does nothing in
                    // this pass. AlternativeInteraction and LiquidSpread_AddRandomKB have no case
                    // of their own. Other cases only test whether they are present in the skill's
                    // list, as modifiers.
                    switch (individualInteraction)
                    {
                        case SkillSpecialInteraction.TeleportCaster:

                            // With location targeting, the caster goes to the chosen tile.
                            // Otherwise it goes onto the target's rounded tile position.
                            if (attack.LocationBasedTargeting == true)
                                specialPosition = attack.SpecialLocation;
                            else
                                specialPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // The position is set directly, with no movement path, so
                            // AfterIndirectMoveActivities is called right after for the moved
                            // unit. Every teleport, telekinesis and swap case follows the same
                            // pattern.
                            attack.AttackingUnit.transform.position = (Vector3Int)specialPosition;

                            UnitBattleManager.instance.AfterIndirectMoveActivities(attack.AttackingUnit);

                            break;

                        case SkillSpecialInteraction.TeleportRandomly:

                            // A random free tile is requested for the target unit, not for the
                            // caster.
                            pos = BattleMapManager.instance.GetRandomFreeTileOnBattlefield(true);
                            // If the lookup returns (-99, -99), the target is put back on its own
                            // rounded tile, so it never moves to that coordinate.
                            if (pos == new Vector2Int(-99, -99))
                                pos = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            attack.TargetUnit.transform.position = (Vector3Int)pos;

                            UnitBattleManager.instance.AfterIndirectMoveActivities(attack.TargetUnit);

                            break;
                        case SkillSpecialInteraction.Telekinesis:

                            // The target is placed straight on the tile stored in SpecialLocation,
                            // with no check in this code that the tile is free.
                            attack.TargetUnit.transform.position = (Vector3Int)attack.SpecialLocation;

                            UnitBattleManager.instance.AfterIndirectMoveActivities(attack.TargetUnit);

                            break;
                        case SkillSpecialInteraction.SwitchPositionWithTarget:

                            // The target's old position is kept first, because the next line
                            // overwrites it. After that the caster takes that saved position. Both
                            // units then get AfterIndirectMoveActivities, target first.
                            pos2 = attack.TargetUnit.transform.position;

                            attack.TargetUnit.transform.position = attack.AttackingUnit.transform.position;
                            attack.AttackingUnit.transform.position = pos2;

                            UnitBattleManager.instance.AfterIndirectMoveActivities(attack.TargetUnit);
                            UnitBattleManager.instance.AfterIndirectMoveActivities(attack.AttackingUnit);

                            break;
                        case SkillSpecialInteraction.PullTarget:

                            // A FakeAttacker, when set, takes the caster's place as the unit the
                            // pull is measured from. This lets a sub-attack pull toward a unit
                            // other than the real caster.
                            if (attack.FakeAttacker != null)
                                unit = attack.FakeAttacker;
                            else
                                unit = attack.AttackingUnit;

                            // The knockback distance is the skill's Range plus any PlusRangeTwo
                            // bonus.
                            testInt = attack.BasedOnSkill.Range + attackBackdropRange;
                            // pos3 is one unit past the target, on the side away from the pulling
                            // unit. For example, with the puller at (0,0) and the target at (3,0),
                            // pos3 is (4,0). It is passed as the reference point of the knockback
                            // animation.
                            pos3 = attack.TargetUnit.transform.position + (attack.TargetUnit.transform.position - unit.transform.position).normalized;

                            UnitBattleManager.instance.ShowKnockbackAnimation(unit, attack.TargetUnit, testInt, pos3, true, true);

                            break;
                        case SkillSpecialInteraction.PullFromAllDirections_Caster:

                            // The centre of the pull is the chosen tile, or else the target's
                            // rounded tile.
                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // Each ray is as long as the skill's Range plus the PlusRangeTwo
                            // bonus. For example, Range 4 with the bonus scans 6 tiles in each
                            // direction.
                            testInt = attack.BasedOnSkill.Range + attackBackdropRange;

                            // The eight compass steps, orthogonal and diagonal, are listed in
                            // order going round the centre. Each one is walked as a separate ray.
                            List<Vector2Int> allDirections = new List<Vector2Int>();

                            allDirections.Add(new Vector2Int(-1, 0));
                            allDirections.Add(new Vector2Int(-1, 1));
                            allDirections.Add(new Vector2Int(0, 1));
                            allDirections.Add(new Vector2Int(1, 1));
                            allDirections.Add(new Vector2Int(1, 0));
                            allDirections.Add(new Vector2Int(1, -1));
                            allDirections.Add(new Vector2Int(0, -1));
                            allDirections.Add(new Vector2Int(-1, -1));

                            foreach (Vector2Int pullDirection in allDirections)
                            {

                                // Each ray walks outward one tile at a time, from distance 1 to
                                // testInt.
                                for (int i = 1; i <= testInt; i++)
                                {
                                    Vector2Int targetTile = castPosition + (i * pullDirection);

                                    // A wall ends the ray, so units behind walls are never pulled.
                                    if (BattleMapManager.instance.DoesThisTileHaveWalls(targetTile) == true)
                                    {
                                        break;
                                    }

                                    Unit value = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    // Only the first living unit along each ray is handled. Every
                                    // path through this block breaks out, so a ray affects at most
                                    // one unit.
                                    if (value != null)
                                    {
                                        // A unit closer than or at ExclusionRange also stops the
                                        // ray, but gets no attack. For example, with
                                        // ExclusionRange 1 an adjacent unit shields everything
                                        // behind it.
                                        if (i <= attack.BasedOnSkill.ExclusionRange)
                                        {
                                            break;
                                        }

                                        // A separate attack is sent for each pulled unit. It uses
                                        // special skill -500 with the parent skill's missile look.
                                        // Crits are blocked and damage is left out of the log.
                                        AttackDetails newAttack = CreateAttack();

                                        newAttack.ShowMissileAnimationType = attack.BasedOnSkill.ShowMissileAnimationType;
                                        newAttack.MissileColor = attack.BasedOnSkill.MissileColor;

                                        newAttack.TargetUnit = value;
                                        newAttack.LoggingType = CombatLogType.OmitDamage;
                                        newAttack.BasedOnSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-500);
                                        // SubAttack is set to false on purpose, so the new attack
                                        // passes the guard at the top of this method. The special
                                        // skill's own interactions then run for it.
                                        newAttack.SubAttack = false;
                                        newAttack.PreventCrit = true;

                                        // With AlternativeInteraction, the primary target is set
                                        // as the FakeAttacker of each pulled unit, and the missile
                                        // type is changed to 115. Together with the FakeAttacker
                                        // rule in PullTarget, this makes the primary target the
                                        // pull reference.
                                        if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.AlternativeInteraction))
                                        {
                                            newAttack.FakeAttacker = attack.TargetUnit;
                                            newAttack.ShowMissileAnimationType = 115;
                                        }

                                        manager.HandleAttack(newAttack);

                                        break;
                                    }

                                }

                            }

                            break;
                        case SkillSpecialInteraction.IncreaseEnemyCooldowns:

                            // Every skill cooldown of the target is raised by the skill's
                            // SpecialEffectStrength. The ByOne variant below always uses 1.
                            attack.TargetUnit.CharacterDetails.IncreaseAllSkillCooldowns(attack.BasedOnSkill.SpecialEffectStrength);

                            break;

                        case SkillSpecialInteraction.IncreaseEnemyCooldownsByOne:

                            attack.TargetUnit.CharacterDetails.IncreaseAllSkillCooldowns(1);

                            break;

                        case SkillSpecialInteraction.PurgeOneBuff:

                            // The two flags pick which kind of effect may be removed. The purge
                            // cases pair them as buffs only (true, false), debuffs only (false,
                            // true), or both (true, true). The One variants remove one random
                            // effect, and the All variants call TryToCleanseEffects.
                            attack.TargetUnit.TryToCleanseOneRandomEffect(true, false);

                            break;
                        case SkillSpecialInteraction.PurgeOneDebuff:

                            attack.TargetUnit.TryToCleanseOneRandomEffect(false, true);

                            break;
                        case SkillSpecialInteraction.PurgeAllBuffs:

                            attack.TargetUnit.TryToCleanseEffects(true, false);

                            break;
                        case SkillSpecialInteraction.PurgeAllDebuffs:

                            attack.TargetUnit.TryToCleanseEffects(false, true);

                            break;
                        case SkillSpecialInteraction.PurgeAllEffects:

                            attack.TargetUnit.TryToCleanseEffects(true, true);

                            break;
                        case SkillSpecialInteraction.StealRandomBuff:

                            // Only non-debuff entries can be stolen. If the target has none,
                            // nothing happens.
                            List<Buff> possibleBuffs = new List<Buff>();

                            foreach (Buff buff in attack.TargetUnit.ActiveBuffs)
                            {
                                if (buff.Debuff == false)
                                {
                                    possibleBuffs.Add(buff);
                                }
                            }

                            if (possibleBuffs.Count > 0)
                            {
                                // Random.Range with int bounds excludes the upper bound. For
                                // example, with 3 buffs the index is 0, 1 or 2.
                                Buff buffToSteal = possibleBuffs[UnityEngine.Random.Range(0, possibleBuffs.Count)];

                                // The caster gets the buff with its remaining Duration on the
                                // target, not its default duration. The log entry is written only
                                // when ApplyBuff reports success.
                                if (attack.AttackingUnit.ApplyBuff(buffToSteal, attack.AttackingUnit.CharacterDetails, buffToSteal.Duration))
                                {
                                    CombatLog.instance.CreateLogEntryForApplyBuff(null, null, attack.AttackingUnit, buffToSteal);
                                }

                                // The buff is removed from the target even if applying it to the
                                // caster failed.
                                attack.TargetUnit.CleanseOneSpecificBuff(buffToSteal);
                            }

                            break;

                        case SkillSpecialInteraction.PurgeSpecificBuff:
                            Buff buffInstance = null;

                            // The whole list is scanned without a break, so with several buffs of
                            // the skill's CausesBuffOnTarget ID, the last match is the one
                            // removed.
                            foreach (Buff buff in attack.TargetUnit.ActiveBuffs)
                            {
                                if (buff.ID == attack.BasedOnSkill.CausesBuffOnTarget.ID)
                                {
                                    buffInstance = buff;
                                }
                            }

                            // Only one instance is cleansed. If the target lacks the buff, the
                            // case does nothing.
                            if (buffInstance)
                            {
                                attack.TargetUnit.CleanseOneSpecificBuff(buffInstance);
                            }


                            break;
                        case SkillSpecialInteraction.ApplyRandomDebuffImmediately:
                            //ApplyRandomDebuffImmediately

                            Buff newDebuff = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();

                            // A random debuff from GlobalBuffDatabase is applied with its
                            // DefaultDuration, and logged only on success.
                            if(attack.TargetUnit.ApplyBuff(newDebuff, attack.AttackingUnit.CharacterDetails, newDebuff.DefaultDuration))
                            {
                                CombatLog.instance.CreateLogEntryForApplyBuff(null, null, attack.TargetUnit, newDebuff);
                            }


                            break;
                        case SkillSpecialInteraction.DebuffToSurroundingEnemies:
                            //DebuffToSurroundingEnemies

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // The area is a square of side 2 × AOERange + 1 around the centre. For
                            // example, AOERange 1 gives 9 tiles, and 8 once the centre is skipped.
                            testInt = attack.BasedOnSkill.AOERange;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    // The centre tile is skipped. The unit standing there is the
                                    // primary target, which gets the skill's buff through the main
                                    // attack path rather than here.
                                    if (aX == 0 && aY == 0)
                                        continue;

                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    // Allies of the caster are left out, so only units of other
                                    // teams receive the skill's CausesBuffOnTarget.
                                    if (newUnitInTile != null && newUnitInTile.Dead == false && newUnitInTile.Team != attack.AttackingUnit.Team)
                                    {
                                        if(newUnitInTile.ApplyBuff(attack.BasedOnSkill.CausesBuffOnTarget, attack.AttackingUnit.CharacterDetails, attack.BasedOnSkill.CausesBuffOnTarget.DefaultDuration))
                                        {
                                            CombatLog.instance.CreateLogEntryForApplyBuff(null, null, newUnitInTile, attack.BasedOnSkill.CausesBuffOnTarget);
                                        }
                                    }
                                }
                            }


                            break;
                        case SkillSpecialInteraction.DebuffToSurroundingUnits:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // This works like DebuffToSurroundingEnemies but has no team filter.
                            // Allies around the centre get the same buff, while the centre is
                            // still skipped.
                            testInt = attack.BasedOnSkill.AOERange;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    if (aX == 0 && aY == 0)
                                        continue;

                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    if (newUnitInTile != null && newUnitInTile.Dead == false)
                                    {
                                        if (newUnitInTile.ApplyBuff(attack.BasedOnSkill.CausesBuffOnTarget, attack.AttackingUnit.CharacterDetails, attack.BasedOnSkill.CausesBuffOnTarget.DefaultDuration))
                                        {
                                            CombatLog.instance.CreateLogEntryForApplyBuff(null, null, newUnitInTile, attack.BasedOnSkill.CausesBuffOnTarget);
                                        }
                                    }
                                }
                            }

                            break;
                        case SkillSpecialInteraction.AoEBuff:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // Unlike the two debuff cases, this one has no centre skip. A unit on
                            // the centre tile gets the buff here too.
                            testInt = attack.BasedOnSkill.AOERange;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    if (newUnitInTile != null && newUnitInTile.Dead == false)
                                    {
                                        if (newUnitInTile.ApplyBuff(attack.BasedOnSkill.CausesBuffOnTarget, attack.AttackingUnit.CharacterDetails, attack.BasedOnSkill.CausesBuffOnTarget.DefaultDuration))
                                        {
                                            CombatLog.instance.CreateLogEntryForApplyBuff(null, null, newUnitInTile, attack.BasedOnSkill.CausesBuffOnTarget);
                                        }
                                    }
                                }
                            }

                            break;
                        case SkillSpecialInteraction.RandomDebuffToAllSurrounding:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // Every living neighbour in the square, friend or foe, gets its own
                            // random debuff. Each unit rolls GetRandomNonDramaticDebuff
                            // separately, so neighbours can get different debuffs.
                            testInt = attack.BasedOnSkill.AOERange;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    if (aX == 0 && aY == 0)
                                        continue;

                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    if (newUnitInTile != null && newUnitInTile.Dead == false)
                                    {
                                        Buff buffie = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();

                                        if (newUnitInTile.ApplyBuff(buffie, attack.AttackingUnit.CharacterDetails, buffie.DefaultDuration))
                                        {
                                            CombatLog.instance.CreateLogEntryForApplyBuff(null, null, newUnitInTile, buffie);
                                        }
                                    }
                                }
                            }


                            break;
                        case SkillSpecialInteraction.AoEDamage:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // Every living unit in the square, the centre included, gets its own
                            // attack built by CreateAttack. Crit comes from the parent attack and
                            // the skill name is left out of the log.
                            testInt = attack.BasedOnSkill.AOERange;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    if (newUnitInTile != null && newUnitInTile.Dead == false)
                                    {
                                        AttackDetails newAttack = CreateAttack();

                                        newAttack.Crit = attack.Crit;
                                        newAttack.TargetUnit = newUnitInTile;
                                        newAttack.LoggingType = CombatLogType.OmitSkillName;

                                        manager.HandleAttack(newAttack);
                                    }
                                }
                            }

                            // The primary attack's own damage and buff are cleared. Damage then
                            // lands only through the spawned attacks, and the unit on the centre
                            // tile, already covered by the loop, is not hit twice.
                            DamageToBeDone = 0;
                            attack.ApplyBuffOnTarget = null;

                            break;
                        case SkillSpecialInteraction.AttackAllEnemiesWithinLineOfSightFromCaster:

                            // The centre here is the caster's own tile, not the target's, unless a
                            // location was chosen.
                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.AttackingUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    // Only living units of other teams in the square count. The
                                    // checks below narrow them further.
                                    if (newUnitInTile != null && newUnitInTile.Dead == false && newUnitInTile.Team != attack.AttackingUnit.Team)
                                    {

                                        // Units that IsThisUnitTargetable rejects are skipped.
                                        if(newUnitInTile.IsThisUnitTargetable(false, false, false) == false)
                                            continue;

                                        if (newUnitInTile == attack.AttackingUnit)
                                            continue;

                                        // The primary target is skipped. This case does not clear
                                        // DamageToBeDone, so the primary target already takes the
                                        // main hit.
                                        if (newUnitInTile == attack.TargetUnit)
                                            continue;

                                        // Line of sight is checked from the centre tile, so
                                        // enemies behind obstacles within the square are not hit.
                                        if (UnitBattleManager.instance.IsThereLineOfSight(castPosition, newUnitInTile.CurrentLocation) == false)
                                            continue;

                                        AttackDetails newAttack = CreateAttack();

                                        newAttack.Crit = attack.Crit;
                                        newAttack.TargetUnit = newUnitInTile;
                                        // The hit animation, missile type and colour of the parent
                                        // attack are copied onto each new attack, so every extra
                                        // hit looks like the primary one.
                                        newAttack.HitAnimationType = attack.HitAnimationType;
                                        newAttack.ShowMissileAnimationType = attack.ShowMissileAnimationType;
                                        newAttack.MissileColor = attack.MissileColor;
                                        newAttack.LoggingType = CombatLogType.OmitSkillName;

                                        manager.HandleAttack(newAttack);
                                    }
                                }
                            }

                            break;

                        case SkillSpecialInteraction.AOEDamageOnAllDTilesOfType:

                            // All dynamic tiles of the skill's SpawnThisTile type on the map each
                            // become a blast centre.
                            List<DynamicTile> dTilesOfType = BattleMapManager.instance.GetAllTilesOfType(attack.BasedOnSkill.SpawnThisTile);

                            foreach (DynamicTile tile in dTilesOfType)
                            {
                                castPosition = tile.Location;

                                testInt = attack.BasedOnSkill.AOERange;

                                // A location VFX plays at each tile only when SpecialCaseVFX is
                                // above zero. The colours default to white unless the skill gives
                                // its own.
                                if(attack.BasedOnSkill.SpecialCaseVFX > 0)
                                {
                                    Color basic = Color.white;
                                    float addLevel = 0;
                                    Color add = Color.white;

                                    if (attack.BasedOnSkill)
                                    {
                                        basic = attack.BasedOnSkill.VFXBasicColor;
                                        addLevel = attack.BasedOnSkill.VFXAddColorLevel;
                                        add = attack.BasedOnSkill.VFXAddColor;
                                    }
                                    manager.PlayAnimationAtLocation(attack.BasedOnSkill.SpecialCaseVFX, castPosition, basic, addLevel, add);
                                }

                                // The squares around different tiles can overlap. A unit inside
                                // several of them gets one attack per square. For example, with
                                // AOERange 1, a unit between two such tiles 2 apart is hit twice.
                                for (int aX = 0 - testInt; aX <= testInt; aX++)
                                {
                                    for (int aY = 0 - testInt; aY <= testInt; aY++)
                                    {
                                        Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                        Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                        if (newUnitInTile != null && newUnitInTile.Dead == false)
                                        {
                                            AttackDetails newAttack = CreateAttack();

                                            newAttack.Crit = attack.Crit;
                                            newAttack.TargetUnit = newUnitInTile;
                                            newAttack.LoggingType = CombatLogType.OmitSkillName;

                                            manager.HandleAttack(newAttack);
                                        }
                                    }
                                }
                            }

                            // With AlternativeInteraction, the tiles are destroyed after every
                            // blast has run, so removing them cannot change which squares were
                            // checked.
                            if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.AlternativeInteraction))
                            {
                                for (int i = 0; i < dTilesOfType.Count; i++)
                                {
                                    dTilesOfType[i].DestroyThisDynamicTile();
                                }
                            }

                            // As in the other spawned-damage cases, the primary hit deals no
                            // damage and applies no buff, because all damage goes through the
                            // per-tile attacks.
                            DamageToBeDone = 0;
                            attack.ApplyBuffOnTarget = null;

                            break;

                        case SkillSpecialInteraction.DamageAllEnemies:

                            // When the skill also has HealingBasedOnDamage, the flag is passed on
                            // to every attack spawned below, so healing follows each sub-attack's
                            // damage.
                            bool queueHealingBasedOnDamage = false;

                            if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.HealingBasedOnDamage))
                            {
                                queueHealingBasedOnDamage = true;
                            }

                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                // Targets are living non-object units of other teams, in the order
                                // of AliveUnitsInGame. The list is built first, so the attack loop
                                // does not walk AliveUnitsInGame while attacks run.
                                if (unitie.Dead == false && unitie.Object == false && unitie.Team != attack.AttackingUnit.Team)
                                {
                                    allTargets.Add(unitie);
                                }
                            }

                            foreach (Unit aTarget in allTargets)
                            {
                                AttackDetails newAttack = CreateAttack();

                                newAttack.Crit = attack.Crit;
                                newAttack.TargetUnit = aTarget;
                                newAttack.LoggingType = CombatLogType.OmitSkillName;

                                if(queueHealingBasedOnDamage == true)
                                {
                                    newAttack.AfterActionsToProcess.Add(SkillSpecialInteraction.HealingBasedOnDamage);
                                }

                                manager.HandleAttack(newAttack);
                            }

                            DamageToBeDone = 0;
                            attack.ApplyBuffOnTarget = null;

                            if (queueHealingBasedOnDamage == true)
                            {
                                // Remove drops the first HealingBasedOnDamage queued on the
                                // primary attack. The primary attack now deals no damage, so
                                // healing is left to the sub-attacks.
                                attack.AfterActionsToProcess.Remove(SkillSpecialInteraction.HealingBasedOnDamage);
                            }

                            break;

                        case SkillSpecialInteraction.AoEDamage_IgnoreCenter:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    // Same as AoEDamage, but the centre tile is skipped. The
                                    // primary hit is still zeroed below, so the unit on the centre
                                    // tile takes no damage from this skill.
                                    if (aX == 0 && aY == 0)
                                        continue;

                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    if (newUnitInTile != null && newUnitInTile.Dead == false)
                                    {
                                        AttackDetails newAttack = CreateAttack();

                                        newAttack.Crit = attack.Crit;
                                        newAttack.TargetUnit = newUnitInTile;
                                        newAttack.LoggingType = CombatLogType.OmitSkillName;

                                        manager.HandleAttack(newAttack);
                                    }

                                }
                            }

                            DamageToBeDone = 0;
                            attack.ApplyBuffOnTarget = null;

                            break;

                        case SkillSpecialInteraction.DealDamageToXRandomUnitsWithinRange:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            // Candidates are whatever GetAllTargetsWithinSquare returns for the
                            // centre and AOERange.
                            allTargets = UnitBattleManager.instance.GetAllTargetsWithinSquare(castPosition, testInt);

                            // The caster is removed from the candidates only when the square is
                            // centred on the caster's own tile.
                            if (attack.AttackingUnit.CurrentLocation == castPosition)
                            {
                                allTargets.Remove(attack.AttackingUnit);
                            }

                            // HelperMethods.Shuffle reorders the list, so taking the first entries
                            // picks a random subset.
                            HelperMethods.Shuffle(allTargets);

                            // At most SpecialEffectStrength units are hit. For example, 5
                            // candidates with strength 3 give 3 attacks, and 2 candidates give 2.
                            // The copied missile settings make each hit fly like the primary one.
                            for (int i = 0; i < Mathf.Min(allTargets.Count, attack.BasedOnSkill.SpecialEffectStrength); i++)
                            {
                                AttackDetails newAttack = CreateAttack();

                                newAttack.Crit = attack.Crit;
                                newAttack.TargetUnit = allTargets[i];
                                newAttack.LoggingType = CombatLogType.OmitSkillName;
                                newAttack.ShowMissileAnimationType = attack.ShowMissileAnimationType;
                                newAttack.MissileColor = attack.MissileColor;

                                manager.HandleAttack(newAttack);
                            }

                            // Damage again comes only from the chosen random hits.
                            DamageToBeDone = 0;
                            attack.ApplyBuffOnTarget = null;

                            break;

                        case SkillSpecialInteraction.DamageAllFromCasterToTarget:

                            // The walk starts at the caster's rounded tile and heads for the
                            // target tile or chosen location.
                            castPosition = Vector2Int.RoundToInt(attack.AttackingUnit.transform.position);

                            if (attack.LocationBasedTargeting == true)
                                specialPosition = attack.SpecialLocation;
                            else
                                specialPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            int x_direction = specialPosition.x - castPosition.x;
                            int y_direction = specialPosition.y - castPosition.y;

                            // Each axis is clamped to -1, 0 or 1, giving one of eight straight or
                            // diagonal steps. For example, a caster at (2,2) and a target at (5,2)
                            // give the step (1,0).
                            Vector2Int direction = new Vector2Int(Mathf.Clamp(x_direction, -1, 1), Mathf.Clamp(y_direction, -1, 1));

                            Vector2Int lastTile = specialPosition;

                            // With AlternativeInteraction, the walk ends one step short of the
                            // target tile, so the last tile is not hit.
                            if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.AlternativeInteraction))
                            {
                                lastTile -= direction;
                            }

                            // Each tile along the step direction is visited, up to 19 tiles. If
                            // the target is not on a straight or diagonal line, for example a step
                            // (1,1) from (2,2) toward (5,3), the walk never meets lastTile and
                            // runs the full 19 tiles.
                            for (int i = 1; i < 20; i++)
                            {
                                Vector2Int targetTile = castPosition + (direction * i);

                                Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                if (newUnitInTile != null && newUnitInTile.Dead == false)
                                {
                                    AttackDetails newAttack = CreateAttack();

                                    newAttack.Crit = attack.Crit;
                                    newAttack.TargetUnit = newUnitInTile;
                                    newAttack.LoggingType = CombatLogType.OmitSkillName;

                                    manager.HandleAttack(newAttack);
                                }

                                // The end check comes after the hit, so the unit on lastTile is
                                // still attacked.
                                if (targetTile == lastTile)
                                    break;
                            }

                            break;

                        case SkillSpecialInteraction.DamageUnitInFreelySelectedTile:

                            // Only the unit standing on the chosen tile is hit. An empty tile
                            // leaves the case without effect.
                            specialPosition = attack.SpecialLocation;

                            Unit unitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(specialPosition);

                            if(unitInTile != null && unitInTile.Dead == false)
                            {
                                AttackDetails newAttack = CreateAttack();

                                newAttack.Crit = attack.Crit;
                                newAttack.TargetUnit = unitInTile;
                                newAttack.LoggingType = CombatLogType.OmitSkillName;

                                manager.HandleAttack(newAttack);
                            }

                            break;

                        case SkillSpecialInteraction.DamageUnitsBehindTarget:

                            specialPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // The direction is the rounded unit vector from the attacker's start
                            // tile to the target. For example, a difference of (3,1) normalises to
                            // about (0.95,0.32) and rounds to (1,0), and (2,2) rounds to (1,1).
                            Vector2Int direction2 = Vector2Int.RoundToInt(((Vector2)(specialPosition - attack.AttackerStartLocation)).normalized);

                            // Up to SpecialEffectStrength tiles behind the target are visited.
                            for (int i = 1; i <= attack.BasedOnSkill.SpecialEffectStrength; i++)
                            {
                                Vector2Int targetTile = specialPosition + (direction2 * i);

                                Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                if (newUnitInTile != null && newUnitInTile.Dead == false)
                                {
                                    AttackDetails newAttack = CreateAttack();

                                    newAttack.Crit = attack.Crit;
                                    newAttack.TargetUnit = newUnitInTile;
                                    newAttack.LoggingType = CombatLogType.OmitSkillName;

                                    manager.HandleAttack(newAttack);
                                }
                                else
                                {
                                    // An empty tile does not stop the line, but a wall does. Units
                                    // beyond a gap are still hit, while units behind a wall are
                                    // not.
                                    if(BattleMapManager.instance.DoesThisTileHaveWalls(targetTile))
                                    {
                                        break;
                                    }
                                }
                            }

                            break;

                        case SkillSpecialInteraction.DamageUnitsBehindTargetUntilNoMore:

                            specialPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            Vector2Int direction3 = Vector2Int.RoundToInt(((Vector2)(specialPosition - attack.AttackerStartLocation)).normalized);

                            // Tiles behind the target are hit one after another, for at most 15
                            // tiles. The first tile without a living unit ends the chain, so the
                            // line must be unbroken.
                            for (int i = 1; i <= 15; i++)
                            {
                                Vector2Int targetTile = specialPosition + (direction3 * i);

                                Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                if (newUnitInTile != null && newUnitInTile.Dead == false)
                                {
                                    AttackDetails newAttack = CreateAttack();

                                    newAttack.Crit = attack.Crit;
                                    newAttack.TargetUnit = newUnitInTile;
                                    newAttack.LoggingType = CombatLogType.OmitSkillName;

                                    manager.HandleAttack(newAttack);
                                }
                                else
                                {
                                    break;
                                }
                                
                            }

                            break;

                        case SkillSpecialInteraction.AdjustBuffDurationBasedOnSurroundingBloodPiles:

                            // Blood tiles are counted in the square around the target, the centre
                            // included. For example, AOERange 1 with 3 blood tiles gives 3.
                            castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);
                            testInt = attack.BasedOnSkill.AOERange;

                            loopInt = 0;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    DynamicTile foundBlood = BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(castPosition + new Vector2Int(aX, aY), DynamicTileType.Blood);

                                    if(foundBlood)
                                    {
                                        loopInt++;
                                    }
                                }
                            }

                            // The count replaces the attack's BuffDuration outright. With no blood
                            // around, the duration becomes 0.
                            attack.BuffDuration = loopInt;

                            break;

                        case SkillSpecialInteraction.AdjustCurrentMoves:

                            // The target's moves this turn change by SpecialEffectStrength, so the
                            // sign of the strength decides gain or loss.
                            attack.TargetUnit.AdjustCurrentMovesInThisTurn(attack.BasedOnSkill.SpecialEffectStrength);

                            break;

                        case SkillSpecialInteraction.MakeBloodDisappearAroundUnit:

                            // The square is centred on where the attacker started the attack, not
                            // on its current tile.
                            castPosition = attack.AttackerStartLocation;
                            testInt = attack.BasedOnSkill.AOERange;

                            List<DynamicTile> allBloodAround = new List<DynamicTile>();

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    DynamicTile foundBlood = BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(castPosition + new Vector2Int(aX, aY), DynamicTileType.Blood);

                                    if (foundBlood)
                                    {
                                        allBloodAround.Add(foundBlood);
                                    }
                                }
                            }

                            // Blood is collected first and destroyed after the scan, so removing
                            // tiles does not affect the lookups still running.
                            foreach (DynamicTile blood in allBloodAround)
                            {
                                blood.DestroyThisDynamicTile();
                            }

                            break;

                        case SkillSpecialInteraction.MakeBloodDisappearFromTile:

                            // At most one blood tile, on the chosen tile, is removed.
                            DynamicTile tileToRemove = BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(attack.SpecialLocation, DynamicTileType.Blood);

                            if(tileToRemove)
                            {
                                tileToRemove.DestroyThisDynamicTile();
                            }

                            break;

                        case SkillSpecialInteraction.ResetCooldowns:


                            // Cooldowns are cleared on the caster's skills, racial skill and
                            // item-granted skills. The skill being used is skipped each time, so
                            // its own cooldown stays.
                            Character cInfo = attack.AttackingUnit.CharacterDetails;

                            foreach (Skill aSkill in cInfo.Skills)
                            {
                                if (aSkill == attack.BasedOnSkill)
                                    continue;

                                aSkill.CurrentCooldown = 0;
                            }

                            if (cInfo.RacialSkill != null)
                            {
                                if(cInfo.RacialSkill != attack.BasedOnSkill)
                                    cInfo.RacialSkill.CurrentCooldown = 0;
                            }

                            foreach (var item in cInfo.EquippedItems)
                            {
                                // Empty equipment slots and items without a skill are skipped
                                // before the cooldown is touched.
                                if (item == null)
                                    continue;

                                if (item.GivesSkill == null)
                                    continue;

                                if (item.GivesSkill == attack.BasedOnSkill)
                                    continue;

                                item.GivesSkill.CurrentCooldown = 0;
                            }

                            // The skill and item UI is refreshed for TurnHandler's UnitWithTurn,
                            // which is the unit shown as acting, not necessarily the caster.
                            UIBattleSceneManager.instance.UpdateSkillAndItemDetails(TurnHandler.instance.UnitWithTurn);

                            break;

                        case SkillSpecialInteraction.SpawnDynamicTilesAroundTarget:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            testType = attack.BasedOnSkill.SpawnThisTile;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    if(aX == 0 && aY == 0)
                                        continue;

                                    // Each surrounding tile rolls on its own. Random.value
                                    // includes 1.0, so a ChanceToSpawnTile of 1 always passes. The
                                    // last argument delays each tile by its ring distance,
                                    // max(|aX|,|aY|), times DynamicTileSpawnDelayPerDistance. For
                                    // example, the tile at (2,-1) waits two steps.
                                    if(UnityEngine.Random.value <= attack.BasedOnSkill.ChanceToSpawnTile)
                                        BattleMapManager.instance.TryToSpawnDynamicTile(testType, castPosition + new Vector2Int(aX, aY), attack.AttackingUnit.CharacterDetails, -1, 0, attack.BasedOnSkill.DynamicTileSpawnsWithSpreading, attack.BasedOnSkill.DynamicTileSpawnsWithMoving, Mathf.Max(Mathf.Abs(aX), Mathf.Abs(aY)) * GlobalVariables.DynamicTileSpawnDelayPerDistance);

                                }
                            }

                            break;

                        case SkillSpecialInteraction.SpawnDynamicTileOnAllEnemies:

                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                // Tiles are spawned on the tile of every living, non-object enemy.
                                // There is no chance roll and no delay.
                                if (unitie.Dead == false && unitie.Object == false && unitie.Team != attack.AttackingUnit.Team)
                                {
                                    allTargets.Add(unitie);
                                }
                            }

                            testType = attack.BasedOnSkill.SpawnThisTile;

                            foreach (Unit unitie in allTargets)
                            {
                                BattleMapManager.instance.TryToSpawnDynamicTile(testType, unitie.CurrentLocation, attack.AttackingUnit.CharacterDetails, -1, 0, attack.BasedOnSkill.DynamicTileSpawnsWithSpreading, attack.BasedOnSkill.DynamicTileSpawnsWithMoving);
                            }

                            break;

                        case SkillSpecialInteraction.MakeTargetBleedToSurroundingTiles:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            // The tile type comes from the target's own blood type, not from the
                            // skill.
                            testType = attack.TargetUnit.GetBloodType();

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    if(aX == 0 && aY == 0)
                                        continue;

                                    // Every surrounding tile gets a spawn attempt with no chance
                                    // roll, and the same ring-distance delay as the other area
                                    // spawns.
                                    BattleMapManager.instance.TryToSpawnDynamicTile(testType, castPosition + new Vector2Int(aX, aY), attack.AttackingUnit.CharacterDetails, -1, 0, attack.BasedOnSkill.DynamicTileSpawnsWithSpreading, attack.BasedOnSkill.DynamicTileSpawnsWithMoving, Mathf.Max(Mathf.Abs(aX), Mathf.Abs(aY)) * GlobalVariables.DynamicTileSpawnDelayPerDistance);

                                }
                            }

                            break;

                        case SkillSpecialInteraction.CopyTileToSurroundingTiles:
                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // The tiles already on the centre are taken as the pattern to copy.
                            List<DynamicTile> allTilesInTheAreaOfCast = BattleMapManager.instance.GetDynamicTilesOnTile(castPosition);
                            List<DynamicTile> notIncluded = new List<DynamicTile>();

                            // DeathHole tiles are collected into a separate list and removed
                            // afterwards. Removing them inside the foreach would change the list
                            // during its own enumeration and throw.
                            foreach (DynamicTile dTile in allTilesInTheAreaOfCast)
                            {
                                if (dTile.type == DynamicTileType.DeathHole)
                                {
                                    notIncluded.Add(dTile);
                                }
                            }

                            foreach (DynamicTile dTile in notIncluded)
                            {
                                allTilesInTheAreaOfCast.Remove(dTile);
                            }

                            // With nothing left to copy, the case does nothing.
                            if (allTilesInTheAreaOfCast.Count != 0)
                            {

                                testInt = attack.BasedOnSkill.AOERange;

                                for (int aX = 0 - testInt; aX <= testInt; aX++)
                                {
                                    for (int aY = 0 - testInt; aY <= testInt; aY++)
                                    {
                                        if (aX == 0 && aY == 0)
                                        continue;

                                        foreach (DynamicTile dTile in allTilesInTheAreaOfCast)
                                        {
                                            // Every remaining centre tile is copied to every
                                            // surrounding tile, with its type, TurnsLeft,
                                            // ExtraVariable and permanent spreading and moving
                                            // flags, and with the usual ring delay.
                                            BattleMapManager.instance.TryToSpawnDynamicTile(dTile.type, castPosition + new Vector2Int(aX, aY), attack.AttackingUnit.CharacterDetails, dTile.TurnsLeft, dTile.ExtraVariable, dTile.PermanentSpreading, dTile.PermanentMoving, Mathf.Max(Mathf.Abs(aX), Mathf.Abs(aY)) * GlobalVariables.DynamicTileSpawnDelayPerDistance);
                                        }

                                    }
                                }
                            }

                            break;

                        case SkillSpecialInteraction.SpawnDynamicTilesAroundTarget_AndOnCenter:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            testType = attack.BasedOnSkill.SpawnThisTile;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    // Same as SpawnDynamicTilesAroundTarget, but with no centre
                                    // skip. The centre tile rolls too and has zero delay, since
                                    // its ring distance is 0.
                                    if (UnityEngine.Random.value <= attack.BasedOnSkill.ChanceToSpawnTile)
                                        BattleMapManager.instance.TryToSpawnDynamicTile(testType, castPosition + new Vector2Int(aX, aY), attack.AttackingUnit.CharacterDetails, -1, 0, attack.BasedOnSkill.DynamicTileSpawnsWithSpreading, attack.BasedOnSkill.DynamicTileSpawnsWithMoving, Mathf.Max(Mathf.Abs(aX), Mathf.Abs(aY)) * GlobalVariables.DynamicTileSpawnDelayPerDistance);

                                }
                            }

                            break;

                        case SkillSpecialInteraction.SpawnSmokeAroundTargetAndOnCenter:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    // The tile type is always ThickSmoke, whatever the skill's
                                    // SpawnThisTile says. Chance, spread, move and delay still
                                    // come from the skill.
                                    if (UnityEngine.Random.value <= attack.BasedOnSkill.ChanceToSpawnTile)
                                        BattleMapManager.instance.TryToSpawnDynamicTile(DynamicTileType.ThickSmoke, castPosition + new Vector2Int(aX, aY), attack.AttackingUnit.CharacterDetails, -1, 0, attack.BasedOnSkill.DynamicTileSpawnsWithSpreading, attack.BasedOnSkill.DynamicTileSpawnsWithMoving, Mathf.Max(Mathf.Abs(aX), Mathf.Abs(aY)) * GlobalVariables.DynamicTileSpawnDelayPerDistance);

                                }
                            }

                            break;

                        case SkillSpecialInteraction.SpawnDynamicTilesFromCasterToTarget:

                            castPosition = Vector2Int.RoundToInt(attack.AttackingUnit.transform.position);

                            if (attack.LocationBasedTargeting == true)
                                specialPosition = attack.SpecialLocation;
                            else
                                specialPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testType = attack.BasedOnSkill.SpawnThisTile;

                            int x_direction_ = specialPosition.x - castPosition.x;
                            int y_direction_ = specialPosition.y - castPosition.y;

                            // The walk uses the same clamped step as DamageAllFromCasterToTarget.
                            // AlternativeInteraction again stops it one tile short.
                            Vector2Int direction_ = new Vector2Int(Mathf.Clamp(x_direction_, -1, 1), Mathf.Clamp(y_direction_, -1, 1));

                            Vector2Int lastTile_ = specialPosition;

                            if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.AlternativeInteraction))
                            {
                                lastTile_ -= direction_;
                            }

                            for (int i = 1; i < 20; i++)
                            {
                                Vector2Int targetTile = castPosition + (direction_ * i);

                                // Each tile along the line rolls separately. The delay grows by
                                // half a step per tile, so the first tile spawns at once and the
                                // third after one full DynamicTileSpawnDelayPerDistance.
                                if(UnityEngine.Random.value <= attack.BasedOnSkill.ChanceToSpawnTile)
                                    BattleMapManager.instance.TryToSpawnDynamicTile(testType, targetTile, attack.AttackingUnit.CharacterDetails, -1, 0, attack.BasedOnSkill.DynamicTileSpawnsWithSpreading, attack.BasedOnSkill.DynamicTileSpawnsWithMoving, GlobalVariables.DynamicTileSpawnDelayPerDistance * (i - 1) * 0.5f);

                                if (targetTile == lastTile_)
                                    break;
                            }

                            break;

                        case SkillSpecialInteraction.SpawnBarrelsFromCasterToTarget:

                            castPosition = Vector2Int.RoundToInt(attack.AttackingUnit.transform.position);

                            if (attack.LocationBasedTargeting == true)
                                specialPosition = attack.SpecialLocation;
                            else
                                specialPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            int x_direction__ = specialPosition.x - castPosition.x;
                            int y_direction__ = specialPosition.y - castPosition.y;

                            Vector2Int direction__ = new Vector2Int(Mathf.Clamp(x_direction__, -1, 1), Mathf.Clamp(y_direction__, -1, 1));

                            Vector2Int lastTile__ = specialPosition;

                            if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.AlternativeInteraction))
                            {
                                lastTile__ -= direction__;
                            }

                            for (int i = 1; i < 20; i++)
                            {
                                Vector2Int targetTile = castPosition + (direction__ * i);

                                // A barrel of object type 0 goes only on tiles that
                                // IsThisLocationSafeToSpawnIn accepts. Unsafe tiles are passed
                                // over, but the walk continues.
                                if(BattleMapManager.instance.IsThisLocationSafeToSpawnIn(targetTile))
                                {
                                    Unit newBarrel = UnitBattleManager.instance.SpawnObjectUnit(0, targetTile);

                                    // The skill's hit animation plays on each new barrel only when
                                    // HitAnimationType is above zero.
                                    if (attack.HitAnimationType > 0)
                                    {
                                        newBarrel.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                    }

                                }

                                if (targetTile == lastTile__)
                                    break;
                            }

                            break;

                        case SkillSpecialInteraction.SpawnDynamicTilesNextToTarget:

                            castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            List<Vector2> possiblePositions = new List<Vector2>();

                            // The four orthogonal neighbours are always candidates.
                            possiblePositions.Add(castPosition + Vector2Int.left);
                            possiblePositions.Add(castPosition + Vector2Int.up);
                            possiblePositions.Add(castPosition + Vector2Int.right);
                            possiblePositions.Add(castPosition + Vector2Int.down);

                            // Diagonal neighbours are added only when the global
                            // DynamicTilesMoveAndSpreadDiagonally setting allows diagonals.
                            if(GlobalVariables.DynamicTilesMoveAndSpreadDiagonally == true)
                            {
                                possiblePositions.Add(castPosition + Vector2Int.left + Vector2Int.up);
                                possiblePositions.Add(castPosition + Vector2Int.left + Vector2Int.down);
                                possiblePositions.Add(castPosition + Vector2Int.right + Vector2Int.up);
                                possiblePositions.Add(castPosition + Vector2Int.right + Vector2Int.down);
                            }


                            // SpecialEffectStrength caps how many neighbour tiles are tried.
                            int amountToSpawn = attack.BasedOnSkill.SpecialEffectStrength;

                            int amountSpawned = 0;

                            testType = attack.BasedOnSkill.SpawnThisTile;

                            // The shuffle decides which neighbours are tried first when the cap is
                            // below the number of candidates.
                            HelperMethods.Shuffle(possiblePositions);

                            foreach (Vector2 position in possiblePositions)
                            {
                                bool isBlocked = false;

                                // A tile holding any dynamic tile whose details block non-gas
                                // tiles is passed over and does not count toward the cap.
                                foreach (DynamicTile dTile in BattleMapManager.instance.GetDynamicTilesOnTile(Vector2Int.RoundToInt(position)))
                                {
                                    if(dTile.details.BlocksNonGasTiles == true)
                                    {
                                        isBlocked = true;
                                        break;
                                    }
                                }

                                if (isBlocked == true)
                                    continue;

                                // Only wall-free tiles count. The counter rises for each such tile
                                // whether or not the chance roll or the spawn succeeded. For
                                // example, strength 2 with chance 0.5 tries two tiles and may
                                // spawn zero, one or two.
                                if (BattleMapManager.instance.DoesThisTileHaveWalls(position) == false)
                                {
                                    if (UnityEngine.Random.value <= attack.BasedOnSkill.ChanceToSpawnTile)
                                        BattleMapManager.instance.TryToSpawnDynamicTile(testType, Vector2Int.RoundToInt(position), attack.AttackingUnit.CharacterDetails, -1, 0, attack.BasedOnSkill.DynamicTileSpawnsWithSpreading, attack.BasedOnSkill.DynamicTileSpawnsWithMoving);

                                    amountSpawned += 1;
                                    if (amountSpawned >= amountToSpawn)
                                        break;
                                }

                            }

                            break;

                        case SkillSpecialInteraction.SpawnDynamicTilesEverywhere:

                            testType = attack.BasedOnSkill.SpawnThisTile;

                            // Map-wide spawning is left to TryToSpawnDynamicTileInEveryFreeTile,
                            // with the skill's tile type, chance and spread and move flags.
                            BattleMapManager.instance.TryToSpawnDynamicTileInEveryFreeTile(testType, attack.BasedOnSkill.ChanceToSpawnTile, false, false, attack.AttackingUnit.CharacterDetails, -1, 0, attack.BasedOnSkill.DynamicTileSpawnsWithSpreading, attack.BasedOnSkill.DynamicTileSpawnsWithMoving);

                            break;

                        case SkillSpecialInteraction.TurnBloodIntoXTile:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            testType = attack.BasedOnSkill.SpawnThisTile;

                            // Blood tiles in the square are gathered and then turned into
                            // SpawnThisTile in one call, with the caster as owner.
                            List<DynamicTile> tempList = new List<DynamicTile>();

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    DynamicTile bloodTile = BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(new Vector2Int(castPosition.x + aX, castPosition.y + aY), DynamicTileType.Blood);

                                    if (bloodTile != null)
                                    {
                                        tempList.Add(bloodTile);
                                    }
                                }
                            }

                            BattleMapManager.instance.TurnDynamicTilesIntoAnotherType(tempList, testType, attack.AttackingUnit.CharacterDetails);

                            break;
                        case SkillSpecialInteraction.TurnWaterIntoXTile:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            testType = attack.BasedOnSkill.SpawnThisTile;

                            // Same as the blood conversion above, but it gathers Water tiles.
                            List<DynamicTile> tempList2 = new List<DynamicTile>();

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    DynamicTile waterTile = BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(new Vector2Int(castPosition.x + aX, castPosition.y + aY), DynamicTileType.Water);

                                    if (waterTile != null)
                                    {
                                        tempList2.Add(waterTile);
                                    }
                                }
                            }

                            BattleMapManager.instance.TurnDynamicTilesIntoAnotherType(tempList2, testType, attack.AttackingUnit.CharacterDetails);

                            break;

                        case SkillSpecialInteraction.DamageToAllUnitsOnTileType:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // Every tile of the skill's SpawnThisTile type on the map is checked,
                            // whatever the chosen centre. A living unit standing on one gets its
                            // own attack.
                            foreach (DynamicTile dTile in BattleMapManager.instance.GetAllTilesOfType(attack.BasedOnSkill.SpawnThisTile))
                            {
                                Unit unitieInBlood = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(dTile.Location);

                                if (unitieInBlood)
                                {
                                    AttackDetails newAttack = CreateAttack();

                                    newAttack.Crit = attack.Crit;
                                    newAttack.TargetUnit = unitieInBlood;
                                    newAttack.LoggingType = CombatLogType.OmitSkillName;

                                    manager.HandleAttack(newAttack);
                                }
                            }

                            // The primary hit is zeroed, so only units standing on those tiles
                            // take damage.
                            DamageToBeDone = 0;
                            attack.ApplyBuffOnTarget = null;

                            break;

                            case SkillSpecialInteraction.RemoveDynamicTilesAOE:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;


                            // Every dynamic tile of every type in the square is gathered before
                            // any are destroyed.
                            List<DynamicTile> tilesToRemove = new List<DynamicTile>();

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    tilesToRemove.AddRange(BattleMapManager.instance.GetDynamicTilesOnTile(castPosition + new Vector2Int(aX, aY)));
                                }
                            }

                            foreach (DynamicTile aTile in tilesToRemove)
                            {
                                aTile.DestroyThisDynamicTile();
                            }

                            break;
                        case SkillSpecialInteraction.RestoreMPBasedOnDynamicTilesAOE:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            loopInt = 0;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    // All dynamic tiles in the square are counted, several per
                                    // tile if stacked.
                                    loopInt += BattleMapManager.instance.GetDynamicTilesOnTile(castPosition + new Vector2Int(aX, aY)).Count;
                                }
                            }

                            // The mana change goes back to the caster as a separate sub-attack.
                            // Its ManaBurn is the tile count times SpecialEffectStrength, made
                            // negative. For example, 4 tiles with strength 2 give -8. The negative
                            // value follows the same-team branch of TargetSensitiveAffectMana,
                            // where ManaBurn is lowered. SubAttack is set to true, so this attack
                            // runs no interactions of its own.
                            AttackDetails othersHealManaAttack = new AttackDetails();

                            othersHealManaAttack.SubAttack = true;
                            othersHealManaAttack.AttackingUnit = attack.AttackingUnit;
                            othersHealManaAttack.TargetUnit = attack.AttackingUnit;
                            othersHealManaAttack.HitAnimationType = 104;
                            othersHealManaAttack.ManaBurn = -loopInt * attack.BasedOnSkill.SpecialEffectStrength;
                            othersHealManaAttack.LoggingType = CombatLogType.OmitSkillName;

                            manager.HandleAttack(othersHealManaAttack);

                            break;

                            case SkillSpecialInteraction.KnockbackBasedOnCharges:
                            // Knockback scales with the charges the skill had when the attack
                            // began. For example, 3 charges with strength 2 give 6 tiles.
                            attack.KnockbackAmount = attack.SkillChargesAtStartOfAttack * attack.BasedOnSkill.SpecialEffectStrength;

                            break;

                        case SkillSpecialInteraction.KnockbackBasedOnCurrentAP:
                            // Knockback is the caster's moves left times strength. For example, 2
                            // moves with strength 3 give 6.
                            attack.KnockbackAmount = attack.AttackingUnit.MovesLeft * attack.BasedOnSkill.SpecialEffectStrength;

                            break;

                            case SkillSpecialInteraction.KnockbackBasedOnTargetHP:

                            // Target HP is divided by SpecialEffectStrength. For example, 30 HP
                            // with strength 10 gives 3.
                            attack.KnockbackAmount = attack.TargetUnit.CharacterDetails.CurrentHP / attack.BasedOnSkill.SpecialEffectStrength;

                            break;

                            case SkillSpecialInteraction.RemoveTargetedDTileOfType:

                            // The list is reused, and only the tiles on the chosen tile are looked
                            // at.
                            allTilesInTheAreaOfCast = BattleMapManager.instance.GetDynamicTilesOnTile(attack.SpecialLocation);

                            for (int i = 0; i < allTilesInTheAreaOfCast.Count; i++)
                            {
                                // The first tile of the skill's SpawnThisTile type is destroyed.
                                // The loop stops right away, so at most one tile goes.
                                if (allTilesInTheAreaOfCast[i].type == attack.BasedOnSkill.SpawnThisTile)
                                {
                                    allTilesInTheAreaOfCast[i].DestroyThisDynamicTile();
                                    break;
                                }
                            }

                            break;

                            case SkillSpecialInteraction.ReduceDTileDurationBy10_Caster:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.AttackingUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            List<DynamicTile> tilesToDestroy = new List<DynamicTile>();

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    foreach (DynamicTile aTile in BattleMapManager.instance.GetDynamicTilesOnTile(castPosition + new Vector2Int(aX, aY)))
                                    {
                                        // Every tile in the square loses 10 turns. Tiles at 0 or
                                        // below are marked. For example, a tile with 7 turns goes
                                        // to -3 and is destroyed, while one with 15 keeps 5.
                                        aTile.AffectDuration(-10);

                                        if(aTile.TurnsLeft <= 0)
                                        {
                                            tilesToDestroy.Add(aTile);
                                        }
                                    }
                                }
                            }

                            // Destruction waits until the scan is over, so tiles do not disappear
                            // from the lists being walked.
                            foreach (DynamicTile aTile in tilesToDestroy)
                            {
                                aTile.DestroyThisDynamicTile();
                            }

                            break;

                            case SkillSpecialInteraction.IncreaseMPForEachDTileUnder11_Caster:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.AttackingUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            int amountOfElements = 0;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    foreach (DynamicTile aTile in BattleMapManager.instance.GetDynamicTilesOnTile(castPosition + new Vector2Int(aX, aY)))
                                    {
                                        // Only tiles with 10 or fewer turns left count. For
                                        // example, 3 such tiles with strength 5 give the caster a
                                        // ManaBurn of -15.
                                        if (aTile.TurnsLeft <= 10)
                                        {
                                            amountOfElements++;
                                        }
                                    }
                                }
                            }

                            AttackDetails healManaAttack = new AttackDetails();

                            healManaAttack.SubAttack = true;
                            healManaAttack.AttackingUnit = attack.AttackingUnit;
                            healManaAttack.TargetUnit = attack.AttackingUnit;
                            healManaAttack.HitAnimationType = 104;
                            healManaAttack.ManaBurn = -amountOfElements * attack.BasedOnSkill.SpecialEffectStrength;
                            healManaAttack.LoggingType = CombatLogType.OmitSkillName;

                            manager.HandleAttack(healManaAttack);

                            break;

                            case SkillSpecialInteraction.ResurrectTarget:

                            // SpecialEffectStrength is a percentage turned into a fraction before
                            // being passed to ResurrectUnit. For example, 50 becomes 0.5.
                            UnitBattleManager.instance.ResurrectUnit(attack.TargetUnit, attack.BasedOnSkill.SpecialEffectStrength / 100f);
                            
                            
                            break;

                            case SkillSpecialInteraction.AoEResurrect:

                            if (attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            testInt = attack.BasedOnSkill.AOERange;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);

                                    // A corpse on the tile is the candidate for resurrection.
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveCorpseInIt(targetTile);

                                    if (newUnitInTile)
                                    {
                                        // Resurrection is skipped when a living unit already
                                        // stands on the tile or the tile has walls.
                                        if (!UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile) && BattleMapManager.instance.DoesThisTileHaveWalls(targetTile) == false)
                                        {
                                            // With AlternativeInteraction, the caster's CurrentHP
                                            // is passed to ResurrectUnit instead of the skill's
                                            // percentage fraction.
                                            if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.AlternativeInteraction))
                                            {
                                                UnitBattleManager.instance.ResurrectUnit(newUnitInTile, attack.AttackingUnit.CharacterDetails.CurrentHP);
                                            }
                                            else //Normal
                                            {
                                                UnitBattleManager.instance.ResurrectUnit(newUnitInTile, attack.BasedOnSkill.SpecialEffectStrength / 100f);
                                            }

                                            newUnitInTile.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                        }
                                    }
                                }
                            }

                            break;

                        case SkillSpecialInteraction.ReduceDamageToZero:

                            // The primary hit's damage is set to 0. In the pre-action pass this
                            // clears damage before it is dealt.
                            DamageToBeDone = 0;

                            break;

                        case SkillSpecialInteraction.ChangeTeam:

                            // The target moves to the caster's team.
                            UnitBattleManager.instance.ChangeUnitsTeam(attack.TargetUnit, attack.AttackingUnit.Team);

                            break;
                        case SkillSpecialInteraction.TurnTargetIntoSummoned:

                            attack.TargetUnit.Summoned = true;

                            break;

                        case SkillSpecialInteraction.TargetSensitiveAffectMana:

                            // Allies have the skill strength taken off this attack's ManaBurn and
                            // get animation 104. Others have it added and get animation 110. For
                            // example, strength 5 turns a ManaBurn of 0 into -5 for an ally and +5
                            // for an enemy.
                            if (attack.TargetUnit.Team == attack.AttackingUnit.Team)
                            {
                                attack.ManaBurn -= attack.BasedOnSkill.SpecialEffectStrength;
                                attack.HitAnimationType = 104;
                            }
                            else
                            {
                                attack.ManaBurn += attack.BasedOnSkill.SpecialEffectStrength;
                                attack.HitAnimationType = 110;
                            }

                            break;

                        case SkillSpecialInteraction.SpreadThroughLiquid:

                            // The spread is only queued here. SpecialLocation is pinned to the
                            // target's tile, and the two modifier interactions are copied into the
                            // queue when the skill has them, so the later step finds them without
                            // reading the skill.
                            attack.AfterActionsToProcess.Add(individualInteraction);

                            attack.SpecialLocation = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.AlternativeInteraction))
                            {
                                attack.AfterActionsToProcess.Add(SkillSpecialInteraction.AlternativeInteraction);
                            }

                            if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.LiquidSpread_AddRandomKB))
                            {
                                attack.AfterActionsToProcess.Add(SkillSpecialInteraction.LiquidSpread_AddRandomKB);
                            }

                            break;

                        case SkillSpecialInteraction.HealingBasedOnDamage:

                            // Healing and mana drain based on damage can only be worked out once
                            // damage is known, so they are queued.
                            attack.AfterActionsToProcess.Add(individualInteraction);

                            break;

                        case SkillSpecialInteraction.ManaDrainBasedOnDamage:

                            attack.AfterActionsToProcess.Add(individualInteraction);

                            break;

                        case SkillSpecialInteraction.CreateClone:

                            // A missing or destroyed target ends the case through Unity's
                            // object-to-bool conversion. Object units are never queued for
                            // cloning.
                            if (attack.TargetUnit == false)
                                break;

                            if (attack.TargetUnit.Object == false)
                                attack.AfterActionsToProcess.Add(individualInteraction);

                            break;

                        case SkillSpecialInteraction.CreateSpecter:

                            if (attack.TargetUnit == false)
                                break;

                            if (attack.TargetUnit.Object == false)
                            {
                                // The target's HP share is kept as a whole percentage in
                                // TempValueForSpecialEffects for the queued step. For example, if
                                // GetCurrentHPPercentage returns 0.374, the stored value is 37.
                                attack.TempValueForSpecialEffects = Mathf.RoundToInt(attack.TargetUnit.GetCurrentHPPercentage() * 100);

                                attack.AfterActionsToProcess.Add(individualInteraction);
                            }
                                

                            break;

                        case SkillSpecialInteraction.Create1HPFriendlySpecterOfTarget:

                            //Amount of specters to spawn
                            for (int amm = 0; amm < attack.BasedOnSkill.SpecialEffectStrength; amm++)
                            {
                                // The specter is summoned on the target's own tile for the
                                // caster's team, with the HP bonus value given here, once per
                                // point of SpecialEffectStrength.
                                float customWitchCraftHPBonus = 0.0001f;

                                Unit dupUnit = UnitBattleManager.instance.SummonSpecterOfUnit(attack.TargetUnit, attack.AttackingUnit.Team, Vector2Int.RoundToInt(attack.TargetUnit.transform.position), attack.AttackingUnit.CharacterDetails, customWitchCraftHPBonus);

                                // A failed summon returns null and is skipped, but the loop still
                                // goes on with its remaining tries.
                                if (dupUnit != null)
                                {
                                    // After a summon, the HP bar and the turn-order portrait, when
                                    // present, are refreshed so the UI shows the new unit's
                                    // values.
                                    dupUnit.UpdateHPBarAboveUnit();

                                    //Upper UI element

                                    if (dupUnit.TurnOrderPortrait != null)
                                    {
                                        dupUnit.TurnOrderPortrait.UpdateHPMPDetails();
                                    }

                                    CombatLog.instance.CreateLogEntryForResurrection(dupUnit);

                                    if (attack.HitAnimationType > 0)
                                    {
                                        dupUnit.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                    }

                                    // The unit's AI difficulty comes from its character data when
                                    // above zero. Otherwise it falls back to 0.5.
                                    if (dupUnit.CharacterDetails.AIDifficulty > 0)
                                    {
                                        dupUnit.AIDifficulty = dupUnit.CharacterDetails.AIDifficulty;
                                    }
                                    else
                                    {
                                        dupUnit.AIDifficulty = 0.5f;
                                    }

                                }

                            }

                            break;

                        case SkillSpecialInteraction.Create1HPSpecterOfAllEnemies:

                            int idx = 0;

                            // SpecialEffectStrength caps how many specters are made across all
                            // enemies.
                            int desired_MaxAmount = attack.BasedOnSkill.SpecialEffectStrength;

                            //Prepare taegets
                            List<Unit> allEnemies2 = new List<Unit>();
                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                //Objectz do not count.
                                if (unitie.Dead == false && unitie.Object == false && unitie.Team != attack.AttackingUnit.Team)
                                {
                                    allEnemies2.Add(unitie);
                                }
                            }

                            // Enemies are taken in AliveUnitsInGame order, and each gets a specter
                            // on its own tile.
                            foreach (Unit tarkko in allEnemies2)
                            {
                                //Cutoff
                                if (idx >= desired_MaxAmount)
                                    break;

                                float customWitchCraftHPBonus = 0.0001f;

                                Unit dupUnit = UnitBattleManager.instance.SummonSpecterOfUnit(tarkko, attack.AttackingUnit.Team, Vector2Int.RoundToInt(tarkko.transform.position), attack.AttackingUnit.CharacterDetails, customWitchCraftHPBonus);

                                if (dupUnit != null)
                                {
                                    // Only successful summons count toward the cap. A failed one
                                    // lets the next enemy take its place. For example, with cap 2
                                    // and the first summon failing, the second and third enemies
                                    // get specters.
                                    idx += 1;
                                    
                                    dupUnit.UpdateHPBarAboveUnit();

                                    //Upper UI element

                                    if (dupUnit.TurnOrderPortrait != null)
                                    {
                                        dupUnit.TurnOrderPortrait.UpdateHPMPDetails();
                                    }

                                    CombatLog.instance.CreateLogEntryForResurrection(dupUnit);

                                    if (attack.HitAnimationType > 0)
                                    {
                                        dupUnit.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                    }

                                    if (dupUnit.CharacterDetails.AIDifficulty > 0)
                                    {
                                        dupUnit.AIDifficulty = dupUnit.CharacterDetails.AIDifficulty;
                                    }
                                    else
                                    {
                                        dupUnit.AIDifficulty = 0.5f;
                                    }

                                }
                            }

                            break;

                        case SkillSpecialInteraction.AfterEffect_Buff:

                            attack.AfterActionsToProcess.Add(individualInteraction);

                            break;

                        case SkillSpecialInteraction.ApplyDebuffIfKBDMG:

                            // The collision check uses the knockback distance the skill would
                            // apply, strength plus BonusDistanceToKB. When a collision is
                            // predicted, ChanceToCauseBuffOnTarget becomes 100.
                            if (UnitBattleManager.instance.WillKnockbackCauseCollisionDamage(attack.AttackingUnit, attack.TargetUnit, attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB))
                            {
                                attack.ChanceToCauseBuffOnTarget = 100;
                            }

                            break;

                        case SkillSpecialInteraction.SpreadDebuffsToSurroundingUnits:

                            // Only the target's debuffs are spread, and they stay on the target.
                            List<Buff> buffsOnTarget = new List<Buff>();

                            foreach (var aBuff in attack.TargetUnit.ActiveBuffs)
                            {
                                if (aBuff.Debuff)
                                {
                                    buffsOnTarget.Add(aBuff);
                                }
                            }

                            List<Unit> surroundingUnits = new List<Unit>();

                            castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // The radius is fixed at 1 here, so only the eight touching tiles are
                            // looked at, not the skill's AOERange.
                            testInt = 1;

                            for (int aX = 0 - testInt; aX <= testInt; aX++)
                            {
                                for (int aY = 0 - testInt; aY <= testInt; aY++)
                                {
                                    if (aX == 0 && aY == 0)
                                        continue;

                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    if (newUnitInTile != null && newUnitInTile.Dead == false)
                                    {
                                        surroundingUnits.Add(newUnitInTile);
                                    }
                                }
                            }

                            // Each debuff goes to one random neighbour with its current remaining
                            // Duration. The same neighbour can receive several. Without neighbours
                            // nothing spreads.
                            foreach (var buffo in buffsOnTarget)
                            {
                                if (surroundingUnits.Count > 0)
                                {
                                    int chosenUnitID = UnityEngine.Random.Range(0, surroundingUnits.Count);

                                    if(surroundingUnits[chosenUnitID].ApplyBuff(buffo, attack.AttackingUnit.CharacterDetails, buffo.Duration))
                                    {
                                        CombatLog.instance.CreateLogEntryForApplyBuff(null, null, surroundingUnits[chosenUnitID], buffo);
                                    }
                                }
                            }

                            break;

                        case SkillSpecialInteraction.DoubleRandomBuffDuration:

                            List<Buff> buffsOnTarget2 = new List<Buff>();

                            foreach (var aBuff in attack.TargetUnit.ActiveBuffs)
                            {
                                if (aBuff.Debuff == false)
                                {
                                    buffsOnTarget2.Add(aBuff);
                                }
                            }

                            if(buffsOnTarget2.Count > 0)
                            {
                                // One random buff's remaining duration is doubled in place. For
                                // example, 3 turns become 6. With no buffs, nothing changes.
                                buffsOnTarget2[UnityEngine.Random.Range(0, buffsOnTarget2.Count)].Duration *= 2;
                            }

                            break;

                        case SkillSpecialInteraction.DoubleRandomDebuffDuration:

                            List<Buff> buffsOnTarget3 = new List<Buff>();

                            foreach (var aBuff in attack.TargetUnit.ActiveBuffs)
                            {
                                if (aBuff.Debuff == true)
                                {
                                    buffsOnTarget3.Add(aBuff);
                                }
                            }

                            if (buffsOnTarget3.Count > 0)
                            {
                                // The same as above, but for one random debuff.
                                buffsOnTarget3[UnityEngine.Random.Range(0, buffsOnTarget3.Count)].Duration *= 2;
                            }

                            break;

                        case SkillSpecialInteraction.SummonNeutralUnitOnTile:

                            specialPosition = attack.SpecialLocation;

                            // The summoned unit joins the caster's team unless
                            // TempValueForSpecialEffects holds a value other than -1. In that case
                            // that value picks the team.
                            testInt = attack.AttackingUnit.Team;

                            if (attack.TempValueForSpecialEffects != -1)
                                testInt = attack.TempValueForSpecialEffects;

                            // SpecialEffectStrength is passed as the id of the unit to spawn.
                            Unit newUnit2 = UnitBattleManager.instance.SpawnNeutralUnit(attack.BasedOnSkill.SpecialEffectStrength, specialPosition, testInt, attack.AttackingUnit.CharacterDetails);

                            if (newUnit2 != null)
                            {
                                CombatLog.instance.CreateLogEntryForResurrection(newUnit2);

                                if (attack.HitAnimationType > 0)
                                {
                                    newUnit2.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                }

                                // Summoned units fall back to an AI difficulty of 0.4 when their
                                // character data has none.
                                if (newUnit2.CharacterDetails.AIDifficulty > 0)
                                {
                                    newUnit2.AIDifficulty = newUnit2.CharacterDetails.AIDifficulty;
                                }
                                else
                                {
                                    newUnit2.AIDifficulty = 0.4f;
                                }


                            }


                            break;

                        case SkillSpecialInteraction.SummonFriendlyCritters:


                            // Critters appear on the chosen tile, or else on the caster's own
                            // tile.
                            if (attack.LocationBasedTargeting == true)
                                specialPosition = attack.SpecialLocation;
                            else
                                specialPosition = Vector2Int.RoundToInt(attack.AttackingUnit.transform.position);

                            // SpecialEffectStrength critters of unit id 1100 are spawned on the
                            // same position. The loop stops at the first failed spawn.
                            for (int i = 0; i < attack.BasedOnSkill.SpecialEffectStrength; i++)
                            {
     
                                Unit newUnit2b = UnitBattleManager.instance.SpawnNeutralUnit(1100, specialPosition, attack.AttackingUnit.Team, attack.AttackingUnit.CharacterDetails);

                                if (newUnit2b == null)
                                    break;

                                CombatLog.instance.CreateLogEntryForResurrection(newUnit2b);

                                if (attack.HitAnimationType > 0)
                                {
                                    newUnit2b.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                }

                                if (newUnit2b.CharacterDetails.AIDifficulty > 0)
                                {
                                    newUnit2b.AIDifficulty = newUnit2b.CharacterDetails.AIDifficulty;
                                }
                                else
                                {
                                    newUnit2b.AIDifficulty = 0.4f;
                                }

                            }


                            break;

                        case SkillSpecialInteraction.SummonEnemyCritters:


                            if (attack.LocationBasedTargeting == true)
                                specialPosition = attack.SpecialLocation;
                            else
                                specialPosition = Vector2Int.RoundToInt(attack.AttackingUnit.transform.position);

                            for (int i = 0; i < attack.BasedOnSkill.SpecialEffectStrength; i++)
                            {

                                // The team is flipped between 0 and 1: a caster on team 0 gives
                                // team 1 critters, and any other team gives team 0.
                                Unit newUnit2c = UnitBattleManager.instance.SpawnNeutralUnit(1100, specialPosition, attack.AttackingUnit.Team == 0 ? 1 : 0, attack.AttackingUnit.CharacterDetails);

                                if (newUnit2c == null)
                                    break;

                                CombatLog.instance.CreateLogEntryForResurrection(newUnit2c);

                                if (attack.HitAnimationType > 0)
                                {
                                    newUnit2c.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                }

                                if (newUnit2c.CharacterDetails.AIDifficulty > 0)
                                {
                                    newUnit2c.AIDifficulty = newUnit2c.CharacterDetails.AIDifficulty;
                                }
                                else
                                {
                                    newUnit2c.AIDifficulty = 0.4f;
                                }

                            }


                            break;

                        case SkillSpecialInteraction.SummonUnitsBasedOnCharges:

                            specialPosition = attack.SpecialLocation;

                            testInt = attack.AttackingUnit.Team;

                            if (attack.TempValueForSpecialEffects != -1)
                                testInt = attack.TempValueForSpecialEffects;

                            // The number of summons is the skill's charge count at the start of
                            // the attack, and the unit id is SpecialEffectStrength. The loop stops
                            // at the first failure.
                            for (int i = 0; i < attack.SkillChargesAtStartOfAttack; i++)
                            {
                                Unit newUnit2b = UnitBattleManager.instance.SpawnNeutralUnit(attack.BasedOnSkill.SpecialEffectStrength, specialPosition, testInt, attack.AttackingUnit.CharacterDetails);

                                if (newUnit2b == null)
                                    break;

                                CombatLog.instance.CreateLogEntryForResurrection(newUnit2b);

                                if (attack.HitAnimationType > 0)
                                {
                                    newUnit2b.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                }

                                if (newUnit2b.CharacterDetails.AIDifficulty > 0)
                                {
                                    newUnit2b.AIDifficulty = newUnit2b.CharacterDetails.AIDifficulty;
                                }
                                else
                                {
                                    newUnit2b.AIDifficulty = 0.4f;
                                }

                            }


                            break;

                        case SkillSpecialInteraction.SummonNeutralUnitOnAllCorpses:

                            testInt = attack.AttackingUnit.Team;

                            if (attack.TempValueForSpecialEffects != -1)
                                testInt = attack.TempValueForSpecialEffects;

                            List<Vector2Int> allCorpsePositions = new List<Vector2Int>();

                            // Positions are gathered from dead units that are still targetable as
                            // corpses, before anything is spawned.
                            foreach (Unit corpsy in UnitBattleManager.instance.DeadUnitsInGame)
                            {
                                if(corpsy.Dead == true && corpsy.CannotBeTargetedAsDead == false)
                                {
                                    allCorpsePositions.Add(Vector2Int.RoundToInt(corpsy.transform.position));
                                }
                            }

                            foreach (Vector2Int position in allCorpsePositions)
                            {
                                // One unit is spawned per corpse position. A failed spawn is
                                // skipped without ending the loop.
                                Unit newUnit2b = UnitBattleManager.instance.SpawnNeutralUnit(attack.BasedOnSkill.SpecialEffectStrength, position, testInt, attack.AttackingUnit.CharacterDetails, false, true);

                                if(newUnit2b)
                                {
                                    CombatLog.instance.CreateLogEntryForResurrection(newUnit2b);

                                    if (attack.HitAnimationType > 0)
                                    {
                                        newUnit2b.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                    }

                                    if (newUnit2b.CharacterDetails.AIDifficulty > 0)
                                    {
                                        newUnit2b.AIDifficulty = newUnit2b.CharacterDetails.AIDifficulty;
                                    }
                                    else
                                    {
                                        newUnit2b.AIDifficulty = 0.4f;
                                    }
                                }
                            }

                            break;

                        case SkillSpecialInteraction.SpawnScalingNeutralTeamUnit:

                            if (attack.LocationBasedTargeting == true)
                                specialPosition = attack.SpecialLocation;
                            else
                                specialPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // GetNeutralUnitCategoryBasedOnProgression supplies the unit id, and
                            // the team is fixed to 2.
                            int properEnemyID = GlobalCharacterData.instance.GetNeutralUnitCategoryBasedOnProgression();

                            Unit newUnit2d = UnitBattleManager.instance.SpawnNeutralUnit(properEnemyID, specialPosition, 2, attack.AttackingUnit.CharacterDetails);

                            if (newUnit2d != null)
                            {
                                CombatLog.instance.CreateLogEntryForResurrection(newUnit2d);

                                if (attack.HitAnimationType > 0)
                                {
                                    newUnit2d.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                }

                                if (newUnit2d.CharacterDetails.AIDifficulty > 0)
                                {
                                    newUnit2d.AIDifficulty = newUnit2d.CharacterDetails.AIDifficulty;
                                }
                                else
                                {
                                    newUnit2d.AIDifficulty = 0.4f;
                                }


                            }


                            break;

                        case SkillSpecialInteraction.SpawnScalingNeutralTeamUnitsRandomly:

                            int properEnemyID2 = GlobalCharacterData.instance.GetNeutralUnitCategoryBasedOnProgression();

                            for (int i = 0; i < attack.BasedOnSkill.SpecialEffectStrength; i++)
                            {
                                // Each spawn asks for its own random free tile. The loop ends at
                                // the first failed spawn, so fewer than SpecialEffectStrength
                                // units may appear.
                                Vector2Int candidatePosition = BattleMapManager.instance.GetRandomFreeTileOnBattlefield(true);

                                Unit newUnit2e = UnitBattleManager.instance.SpawnNeutralUnit(properEnemyID2, candidatePosition, 2, attack.AttackingUnit.CharacterDetails);

                                if (newUnit2e == null)
                                    break;

                                CombatLog.instance.CreateLogEntryForResurrection(newUnit2e);

                                if (attack.HitAnimationType > 0)
                                {
                                    newUnit2e.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                }

                                if (newUnit2e.CharacterDetails.AIDifficulty > 0)
                                {
                                    newUnit2e.AIDifficulty = newUnit2e.CharacterDetails.AIDifficulty;
                                }
                                else
                                {
                                    newUnit2e.AIDifficulty = 0.4f;
                                }

                            }
                            break;

                            

                            case SkillSpecialInteraction.TurnBloodTileIntoNeutralUnit:

                            specialPosition = attack.SpecialLocation;

                            testInt = attack.AttackingUnit.Team;

                            if (attack.TempValueForSpecialEffects != -1)
                                testInt = attack.TempValueForSpecialEffects;

                            DynamicTile dbloodTile = BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(specialPosition, DynamicTileType.Blood);

                            // Without blood on the chosen tile, an error text floats over the tile
                            // and break leaves the case, so nothing is spawned.
                            if (!dbloodTile == true)
                            {

                                string v_message = LocalizationManager.GetTranslation("BATTLE.ERROR/NoBlood");
                                string v_effect = "lighterror";
                                manager.StartCoroutine(FloatingCombatText.instance.NewFloatingText(v_message, v_effect, (Vector3Int)specialPosition, manager.gameObject));

                                break;
                            }
                            else
                            {
                                // The blood tile is destroyed before the unit is spawned on that
                                // spot.
                                dbloodTile.DestroyThisDynamicTile();
                            }

                            Unit newUnit3 = UnitBattleManager.instance.SpawnNeutralUnit(attack.BasedOnSkill.SpecialEffectStrength, specialPosition, testInt, attack.AttackingUnit.CharacterDetails);

                            if (newUnit3 != null)
                            {
                                CombatLog.instance.CreateLogEntryForResurrection(newUnit3);

                                if (attack.HitAnimationType > 0)
                                {
                                    newUnit3.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                }

                                if (newUnit3.CharacterDetails.AIDifficulty > 0)
                                {
                                    newUnit3.AIDifficulty = newUnit3.CharacterDetails.AIDifficulty;
                                }
                                else
                                {
                                    newUnit3.AIDifficulty = 0.4f;
                                }

                            }


                            break;

                           case SkillSpecialInteraction.TurnAllBloodTilesIntoNeutralUnits:

                            testInt = attack.AttackingUnit.Team;

                            if (attack.TempValueForSpecialEffects != -1)
                                testInt = attack.TempValueForSpecialEffects;


                            // At most 6 units are made, however many blood tiles exist.
                            int maxInstances = 6;
                            int amountOfInstances = 0;

                            List<DynamicTile> allBloodLocations = BattleMapManager.instance.GetAllTilesOfType(DynamicTileType.Blood);

                            List<DynamicTile> unSafetyLocations = new List<DynamicTile>();

                            // After HelperMethods.Shuffle the order is random, so when the cap is
                            // hit, the chosen blood tiles vary.
                            HelperMethods.Shuffle(allBloodLocations);

                            for (int i = allBloodLocations.Count - 1; i >= 0; i--)
                            {

                                // Blood under a living unit is held back for a second pass, so
                                // free blood tiles are used first.
                                if (UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(allBloodLocations[i].Location))
                                {
                                    unSafetyLocations.Add(allBloodLocations[i]);
                                    continue;
                                }

                                // The blood is destroyed before the spawn. A failed spawn still
                                // uses up that blood tile, but does not count toward the cap.
                                allBloodLocations[i].DestroyThisDynamicTile();

                                Unit newUnitZlote = UnitBattleManager.instance.SpawnNeutralUnit(attack.BasedOnSkill.SpecialEffectStrength, allBloodLocations[i].Location, testInt, attack.AttackingUnit.CharacterDetails);

                                if (newUnitZlote != null)
                                {
                                    CombatLog.instance.CreateLogEntryForResurrection(newUnitZlote);

                                    if (attack.HitAnimationType > 0)
                                    {
                                        newUnitZlote.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                    }

                                    if (newUnitZlote.CharacterDetails.AIDifficulty > 0)
                                    {
                                        newUnitZlote.AIDifficulty = newUnitZlote.CharacterDetails.AIDifficulty;
                                    }
                                    else
                                    {
                                        newUnitZlote.AIDifficulty = 0.4f;
                                    }

                                    amountOfInstances += 1;

                                    if (amountOfInstances >= maxInstances)
                                    {
                                        break;
                                    }
                                }

                            }

                            // Occupied blood tiles are tried only if the free ones did not reach
                            // the cap. For example, 4 free successes leave room for 2 from the
                            // occupied tiles.
                            if (amountOfInstances < maxInstances)
                            {
                                for (int i = unSafetyLocations.Count - 1; i >= 0; i--)
                                {
                                    unSafetyLocations[i].DestroyThisDynamicTile();

                                    Unit newUnitCrimson = UnitBattleManager.instance.SpawnNeutralUnit(attack.BasedOnSkill.SpecialEffectStrength, unSafetyLocations[i].Location, testInt, attack.AttackingUnit.CharacterDetails);

                                    if (newUnitCrimson != null)
                                    {
                                        CombatLog.instance.CreateLogEntryForResurrection(newUnitCrimson);

                                        if (attack.HitAnimationType > 0)
                                        {
                                            newUnitCrimson.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                        }

                                        if (newUnitCrimson.CharacterDetails.AIDifficulty > 0)
                                        {
                                            newUnitCrimson.AIDifficulty = newUnitCrimson.CharacterDetails.AIDifficulty;
                                        }
                                        else
                                        {
                                            newUnitCrimson.AIDifficulty = 0.4f;
                                        }

                                        amountOfInstances += 1;

                                        if (amountOfInstances >= maxInstances)
                                        {
                                            break;
                                        }
                                    }

                                }
                            }

                            break;

                            case SkillSpecialInteraction.RemoveCorpse:

                            // The target unit is used if set, or else the corpse on the chosen
                            // tile.
                            Unit corpseUnit = attack.TargetUnit ?? UnitBattleManager.instance.DoesThisTileHaveCorpseInIt(attack.SpecialLocation);

                            if (corpseUnit)
                            {
                                // SpecialLocation is updated to the corpse's rounded tile before
                                // the corpse is removed, so later steps of the attack refer to
                                // where it lay.
                                attack.SpecialLocation = Vector2Int.RoundToInt(corpseUnit.transform.position);
                            }

                            corpseUnit?.RemoveCorpse();

                            break;

                            case SkillSpecialInteraction.RemoveAllCorpses:

                            // Every corpse still targetable as dead is removed.
                            foreach (Unit corpsy in UnitBattleManager.instance.DeadUnitsInGame)
                            {
                                if (corpsy.Dead == true && corpsy.CannotBeTargetedAsDead == false)
                                {
                                    corpsy.RemoveCorpse();
                                }
                            }

                            break;

                            case SkillSpecialInteraction.KnockbackUnitsAroundTarget:

                            // The centre is the target's tile when there is a target, and
                            // otherwise the chosen location.
                            if (attack.TargetUnit)
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);
                            else
                                castPosition = attack.SpecialLocation;

                            testInt = attack.BasedOnSkill.SpecialEffectStrength;

                            // Only the eight touching tiles are pushed, each by
                            // SpecialEffectStrength plus BonusDistanceToKB. The centre tile is
                            // passed as the reference point of each knockback.
                            for (int aX = -1; aX <= 1; aX++)
                            {
                                for (int aY = -1; aY <= 1; aY++)
                                {
                                    if (aX == 0 && aY == 0)
                                        continue;

                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    Unit newUnitInTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(targetTile);

                                    if (newUnitInTile != null && newUnitInTile.Dead == false)
                                    {
                                        UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, newUnitInTile, testInt + BonusDistanceToKB, (Vector2)castPosition);

                                        if (attack.HitAnimationType > 0)
                                        {
                                            newUnitInTile.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                        }
                                    }
                                }
                            }

                            break;

                            case SkillSpecialInteraction.ArcaneKnockback:

                            pos = attack.SpecialLocation;

                            // pos4 is one unit past the target, on the side away from the chosen
                            // tile. The distance is the tile distance between the chosen tile and
                            // the target, plus the bonus.
                            Vector2 pos4 = Vector2Int.RoundToInt(attack.TargetUnit.transform.position) + ((Vector2)Vector2Int.RoundToInt(attack.TargetUnit.transform.position) - pos).normalized;

                            int distance = HelperMethods.CalculateSimpleDistanceBetweenTiles(attack.SpecialLocation, Vector2Int.RoundToInt(attack.TargetUnit.transform.position));

                            UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, attack.TargetUnit, distance + BonusDistanceToKB, pos4);

                            break;

                            case SkillSpecialInteraction.KnockbackTarget:

                            // The animation and the collision handling get the same distance,
                            // strength plus BonusDistanceToKB, so the two agree.
                            UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, attack.TargetUnit, attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB);
                            KnockbackForCollision(attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB);
                            break;

                        case SkillSpecialInteraction.RangedKnockbackBasedOnDistance:

                            // The knockback length equals the tile distance from caster to target,
                            // so farther targets are pushed farther.
                            int targetDistance = HelperMethods.CalculateSimpleDistanceBetweenTiles(Vector2Int.RoundToInt(attack.AttackingUnit.transform.position), Vector2Int.RoundToInt(attack.TargetUnit.transform.position));

                            UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, attack.TargetUnit, targetDistance + BonusDistanceToKB);
                            KnockbackForCollision(targetDistance + BonusDistanceToKB);
                            break;

                        case SkillSpecialInteraction.KnockbackAllEnemiesInSameDirection:

                            // The step from the target toward the attacker's start tile is clamped
                            // to one tile per axis. Every enemy is then given its own tile plus
                            // that step as reference point, so all of them share one direction.
                            Vector2Int hitDirection = attack.AttackerStartLocation - Vector2Int.RoundToInt(attack.TargetUnit.transform.position);
                            hitDirection = new Vector2Int(Mathf.Clamp(hitDirection.x, -1, 1), Mathf.Clamp(hitDirection.y, -1, 1));

                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                if (unitie.Dead == false && unitie.Object == false && unitie.Team != attack.AttackingUnit.Team)
                                {
                                    allTargets.Add(unitie);
                                }
                            }

                            foreach (Unit aTarget in allTargets)
                            {
                                // Each enemy shows the skill's ImpactVFX before its knockback
                                // starts.
                                aTarget.ShowHitAnimation(attack.BasedOnSkill.ImpactVFX, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);

                                UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, aTarget, attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB, (Vector2)(Vector2Int.RoundToInt(aTarget.transform.position) + hitDirection));
                            }

                            break;
                        
                            case SkillSpecialInteraction.RandomDirectionKnockback:

                            Vector2Int randomHitDirection = UnitBattleManager.instance.GetRandomDirection();

                            // A global debug flag replaces the random direction with (1,-1) and
                            // logs a note.
                            if (GlobalVariables.DebugTornadoAlwaysTravelsTopLeft)
                            {
                                Debug.Log("Note! Tornado debug direction is ON");
                                randomHitDirection = new Vector2Int(1, -1);
                            }

                                UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, attack.TargetUnit, attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB, (Vector2)attack.TargetUnit.transform.position + (Vector2)randomHitDirection);
                            
                            
                            break;

                        case SkillSpecialInteraction.RandomDirectionKnockbackAllEnemies:

                            // Each living non-object enemy gets its own random direction, drawn
                            // per unit inside the loop.
                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                if (unitie.Dead == false && unitie.Object == false && unitie.Team != attack.AttackingUnit.Team)
                                {
                                    allTargets.Add(unitie);
                                }
                            }

                            foreach (Unit aTarget in allTargets)
                            {
                                Vector2Int hitDirection2 = UnitBattleManager.instance.GetRandomDirection();

                                aTarget.ShowHitAnimation(attack.BasedOnSkill.ImpactVFX, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);

                                UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, aTarget, attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB, (Vector2)(aTarget.CurrentLocation + hitDirection2));
                            }


                            break;

                        case SkillSpecialInteraction.KnockbackPlusRandomKBIfCollission:

                            // The collision check has to run before the knockback below, which
                            // moves the target. When a collision is predicted, a second knockback
                            // in a random direction is started 0.03 seconds later, with the target
                            // as both pusher and pushed.
                            if (UnitBattleManager.instance.WillKnockbackCauseCollisionDamage(attack.AttackingUnit, attack.TargetUnit, attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB))
                            {
                                manager.StartCoroutine(UnitBattleManager.instance.KnockbackAnimationWithDelay(0.03f, attack.TargetUnit, attack.TargetUnit, attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB, (Vector2)attack.TargetUnit.transform.position + (Vector2)UnitBattleManager.instance.GetRandomDirection()));
                            }

                            UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, attack.TargetUnit, attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB);
                            KnockbackForCollision(attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB);
                            break;

                        case SkillSpecialInteraction.SpawnRandomBarrel:

                            // A single object of type 0 is spawned on the chosen tile, with no
                            // safety check here.
                            UnitBattleManager.instance.SpawnObjectUnit(0, attack.SpecialLocation);

                            break;

                        case SkillSpecialInteraction.SpawnRandomBarrelsAroundTarget:
                            if(attack.LocationBasedTargeting == true)
                                castPosition = attack.SpecialLocation;
                            else
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);

                            // Barrels of object type 0 go on the eight touching tiles that
                            // IsThisLocationSafeToSpawnIn accepts.
                            for (int aX = -1; aX <= 1; aX++)
                            {

                                for (int aY = -1; aY <= 1; aY++)
                                {
                                    if (aX == 0 && aY == 0)
                                        continue;

                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    if(BattleMapManager.instance.IsThisLocationSafeToSpawnIn(targetTile))
                                    {
                                        Unit barrel2 = UnitBattleManager.instance.SpawnObjectUnit(0, targetTile);

                                        if (attack.HitAnimationType > 0)
                                        {
                                            barrel2.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                        }

                                    }

                                }

                            }
                                break;

                        case SkillSpecialInteraction.SpawnRandomBarrelOnAllEnemies:

                            List<Unit> allEnemies = new List<Unit>();

                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                if (unitie.Dead == false && unitie.Object == false && unitie.Team != attack.AttackingUnit.Team)
                                {
                                    allEnemies.Add(unitie);
                                }
                            }

                            foreach (Unit aTarget in allEnemies)
                            {
                                // An object of type 0 is spawned on each enemy's own tile. The
                                // animation plays only when a barrel was actually returned.
                                Unit barrel = UnitBattleManager.instance.SpawnObjectUnit(0, aTarget.CurrentLocation);

                                if(barrel && attack.HitAnimationType > 0)
                                {
                                    barrel.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                }
                            }

                            break;

                        case SkillSpecialInteraction.SpawnCopyObjectsAroundObject:

                            int lastInt = 0;

                            Unit unitTarget = null;

                            // With location targeting, the source object is whatever living unit
                            // stands on the chosen tile. With none, the case ends.
                            if (attack.LocationBasedTargeting == true)
                            {
                                castPosition = attack.SpecialLocation;
                                unitTarget = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(castPosition);
                            }
                            else
                            {
                                castPosition = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);
                                unitTarget = attack.TargetUnit;

                            }

                            if (unitTarget == null)
                                break;

                            // GetIntTypeOfObject gives the source's object type, and that type is
                            // then spawned on the safe surrounding tiles.
                            lastInt = UnitBattleManager.instance.GetIntTypeOfObject(unitTarget);

                            for (int aX = -1; aX <= 1; aX++)
                            {

                                for (int aY = -1; aY <= 1; aY++)
                                {
                                    if (aX == 0 && aY == 0)
                                        continue;

                                    Vector2Int targetTile = castPosition + new Vector2Int(aX, aY);
                                    if (BattleMapManager.instance.IsThisLocationSafeToSpawnIn(targetTile))
                                    {
                                        Unit barrel2 = UnitBattleManager.instance.SpawnObjectUnit(lastInt, targetTile);

                                        if (attack.HitAnimationType > 0)
                                        {
                                            barrel2.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                                        }

                                    }

                                }

                            }


                            break;

                            case SkillSpecialInteraction.SpawnBarrelsRandomly:

                            // SpawnBarrelsRandomlyOnSafeTiles places SpecialEffectStrength
                            // barrels, and each returned barrel gets the hit animation.
                            List<Unit> barrels = BattleMapManager.instance.SpawnBarrelsRandomlyOnSafeTiles(attack.BasedOnSkill.SpecialEffectStrength);

                            foreach (Unit barrelUnit in barrels)
                            {
                                barrelUnit.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                            }

                            break;

                            case SkillSpecialInteraction.KillUnit:

                            // The target unit is used if set, or else the living unit on the
                            // chosen tile. The caster's character is passed as the killer when
                            // there is a caster.
                            Unit zombieMaster = attack.TargetUnit ?? UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(attack.SpecialLocation);

                            if (zombieMaster)
                            {
                                    UnitBattleManager.instance.KillUnit(zombieMaster, attack.AttackingUnit?.CharacterDetails);
                            }

                            break;

                        case SkillSpecialInteraction.RemoveUnitFromBattle:

                            Unit disapperarusUnit = attack.TargetUnit ?? UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(attack.SpecialLocation);

                            if (disapperarusUnit)
                            {
                                // Both flags are set before KillUnit, so the unit is already
                                // marked as removed and untargetable as a corpse when its death is
                                // handled. The fade then runs as a coroutine on the manager.
                                disapperarusUnit.CannotBeTargetedAsDead = true;
                                disapperarusUnit.UnitHasBeenRemovedFromGame = true;
                                UnitBattleManager.instance.KillUnit(disapperarusUnit, attack.AttackingUnit?.CharacterDetails);

                                manager.StartCoroutine(disapperarusUnit.FadeAwayUnit(1, false));
                            }

                            break;

                            case SkillSpecialInteraction.DestroyAllObjects:

                            List<Unit> unitsToRemove = new List<Unit>();

                            // Every object unit shows the hit animation and is collected first.
                            // Kills wait until after the scan, so AliveUnitsInGame is not touched
                            // while it is enumerated.
                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                if(unitie.Object == true)
                                {
                                    unitie.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);

                                    unitsToRemove.Add(unitie);
                                }
                            }

                           foreach (Unit unitie in unitsToRemove)
                            {
                                UnitBattleManager.instance.KillUnit(unitie, attack.AttackingUnit?.CharacterDetails);
                            }
                            
                            

                            break;
                        case SkillSpecialInteraction.HealCasterEqualToTargetHP:

                            // The heal equals the target's current HP, limited by
                            // ClampHealingAmount for the caster. The heal animation plays only
                            // when something was actually healed.
                            int healAmount = attack.AttackingUnit.ClampHealingAmount(attack.TargetUnit.CharacterDetails.CurrentHP);
                            attack.AttackingUnit.AdjustHP(healAmount, attack.AttackingUnit.CharacterDetails);

                            if (healAmount > 0)
                            {
                                attack.AttackingUnit.ShowHitAnimation(102);
                            }

                            break;

                        case SkillSpecialInteraction.HealSelf:

                            // A flat heal of SpecialEffectStrength, clamped the same way.
                            int healSelfAmount = attack.AttackingUnit.ClampHealingAmount(attack.BasedOnSkill.SpecialEffectStrength);
                            attack.AttackingUnit.AdjustHP(healSelfAmount, attack.AttackingUnit.CharacterDetails);

                            if (healSelfAmount > 0)
                            {
                                attack.AttackingUnit.ShowHitAnimation(102);
                            }
                            break;

                        case SkillSpecialInteraction.JumpToTile:

                            specialPosition = attack.SpecialLocation;

                            // The caster jumps to the chosen tile with no follow-up attack.
                            UnitBattleManager.instance.JumpUnit(attack.AttackingUnit, specialPosition);

                            break;

                        case SkillSpecialInteraction.JumpToTile_PerformNoTargetSkillAfter:

                            specialPosition = attack.SpecialLocation;

                            // The follow-up attack is built from the special skill whose id is
                            // SpecialEffectStrength. It crits only if this attack did, and crits
                            // are blocked otherwise. It is aimed at the landing tile and passed to
                            // JumpUnit to run after the jump.
                            AttackDetails newAttackieJump = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(attack.BasedOnSkill.SpecialEffectStrength), attack.AttackingUnit);

                            if(attack.Crit)
                            {
                                newAttackieJump.Crit = true;
                            }
                            else
                            {
                                newAttackieJump.PreventCrit = true;
                            }

                            newAttackieJump.LocationBasedTargeting = true;
                            newAttackieJump.SpecialLocation = specialPosition;

                            UnitBattleManager.instance.JumpUnit(attack.AttackingUnit, specialPosition, 1, 1, newAttackieJump);

                            break;

                        case SkillSpecialInteraction.JumpToTile_PerformSkillOnNextInDiretionAfter:

                            specialPosition = attack.SpecialLocation;

                            // The jump direction is clamped to one tile per axis. The unit one
                            // tile past the landing spot in that direction becomes the follow-up's
                            // target. For example, a jump from (0,0) to (3,0) looks at (4,0).
                            Vector2Int diffToCast = attack.SpecialLocation - attack.AttackingUnit.CurrentLocation;

                            diffToCast = new Vector2Int(Mathf.Clamp(diffToCast.x, -1, 1), Mathf.Clamp(diffToCast.y, -1, 1));

                            Unit thisUnitNextTo = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(attack.SpecialLocation + diffToCast);

                            AttackDetails afterAttack = null;

                            // With no unit there, afterAttack stays null and JumpUnit gets no
                            // follow-up.
                            if (thisUnitNextTo)
                            {
                                afterAttack = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(attack.BasedOnSkill.SpecialEffectStrength), attack.AttackingUnit);

                                if (attack.Crit)
                                {
                                    afterAttack.Crit = true;
                                }
                                else
                                {
                                    afterAttack.PreventCrit = true;
                                }
                                afterAttack.TargetUnit = thisUnitNextTo;
                            }

                            UnitBattleManager.instance.JumpUnit(attack.AttackingUnit, specialPosition, 1, 1, afterAttack);

                            break;

                        case SkillSpecialInteraction.JumpToTile_PerformSkillOnNextTileInDirectionAfter:

                            specialPosition = attack.SpecialLocation;

                            Vector2Int diffToCast2 = specialPosition - attack.AttackingUnit.CurrentLocation;

                            diffToCast2 = new Vector2Int(Mathf.Clamp(diffToCast2.x, -1, 1), Mathf.Clamp(diffToCast2.y, -1, 1));

                            AttackDetails afterAttack2 = null;

                            // Unlike the variant above, the follow-up is always made. It is aimed
                            // at the tile one step past the landing spot, whether or not anyone
                            // stands there.
                            afterAttack2 = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(attack.BasedOnSkill.SpecialEffectStrength), attack.AttackingUnit);

                            if (attack.Crit)
                            {
                                afterAttack2.Crit = true;
                            }
                            else
                            {
                                afterAttack2.PreventCrit = true;
                            }

                            afterAttack2.LocationBasedTargeting = true;
                            afterAttack2.SpecialLocation = specialPosition + diffToCast2;

                            UnitBattleManager.instance.JumpUnit(attack.AttackingUnit, specialPosition, 1, 1, afterAttack2);

                            break;

                        case SkillSpecialInteraction.HealAllAllies:

                            int amountOfHealings = 0;

                            // Every living non-object ally of the caster, the caster included, is
                            // healed by SpecialEffectStrength after clamping.
                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                if (unitie.Dead == false && unitie.Object == false && unitie.Team == attack.AttackingUnit.Team)
                                {
                                    allTargets.Add(unitie);
                                }
                            }

                            foreach (Unit aTarget in allTargets)
                            {
                                int healthAmount = aTarget.ClampHealingAmount(Mathf.RoundToInt(attack.BasedOnSkill.SpecialEffectStrength));
                                aTarget.AdjustHP(healthAmount, attack.AttackingUnit.CharacterDetails);

                                if (healthAmount > 0)
                                {
                                    amountOfHealings++;
                                    aTarget.ShowHitAnimation(attack.BasedOnSkill.ImpactVFX);
                                }
                            }

                            // The cast sound plays once, and only if at least one ally actually
                            // gained HP.
                            if (amountOfHealings > 0)
                            {
                                AudioManager.instance.PlayEffect(attack.BasedOnSkill.CastSFX);
                            }


                            break;

                        case SkillSpecialInteraction.ApplyBuffToAllFriendly:

                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                if (unitie.Dead == false && unitie.Object == false && unitie.Team == attack.AttackingUnit.Team)
                                {
                                    allTargets.Add(unitie);
                                }
                            }

                            foreach (Unit aTarget in allTargets)
                            {
                                Buff specificBuff = attack.BasedOnSkill.CausesBuffOnTarget;

                                // A CausesBuffOnTarget ID of -1 means a random non-dramatic buff,
                                // and -2 a random debuff. Both are drawn again for each ally, so
                                // allies can get different effects.
                                if(specificBuff.ID == -1)
                                {
                                    specificBuff = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                                }
                                else if (specificBuff.ID == -2)
                                {
                                    specificBuff = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                                }

                                if(aTarget.ApplyBuff(specificBuff, attack.AttackingUnit.CharacterDetails, specificBuff.DefaultDuration))
                                {
                                    CombatLog.instance.CreateLogEntryForApplyBuff(null, null, aTarget, specificBuff);
                                }
                            }

                            // The primary attack's buff is cleared, so the primary target does not
                            // get the buff a second time through the normal path.
                            attack.ApplyBuffOnTarget = null;

                            break;

                        case SkillSpecialInteraction.ApplyBuffToAllEnemies:

                            foreach (Unit unitie in UnitBattleManager.instance.AliveUnitsInGame)
                            {
                                if (unitie.Dead == false && unitie.Object == false && unitie.Team != attack.AttackingUnit.Team)
                                {
                                    allTargets.Add(unitie);
                                }
                            }

                            foreach (Unit aTarget in allTargets)
                            {
                                Buff specificBuff = attack.BasedOnSkill.CausesBuffOnTarget;

                                // The same ID rule as for allies applies here, rolled again for
                                // each enemy.
                                if (specificBuff.ID == -1)
                                {
                                    specificBuff = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                                }
                                else if (specificBuff.ID == -2)
                                {
                                    specificBuff = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                                }

                                if(aTarget.ApplyBuff(specificBuff, attack.AttackingUnit.CharacterDetails, specificBuff.DefaultDuration))
                                {
                                    CombatLog.instance.CreateLogEntryForApplyBuff(null, null, aTarget, specificBuff);

                                }
                            }

                            // As with the friendly version, the primary target relies on the loop
                            // above for its buff.
                            attack.ApplyBuffOnTarget = null;

                            break;

                        case SkillSpecialInteraction.AddOneChargeToAllSkills:

                            // Each of the target's skills gets one charge through
                            // AddChargeToAllSkills.
                            attack.TargetUnit.CharacterDetails.AddChargeToAllSkills(1);

                            break;

                    }
                }

            }

            // Only the non-pre-action pass moves the attack on. The pre-action pass ends here,
            // with its changes left on the attack.
            if (PreActionPhase == false)
            {
                // A positive SpecialInteractionDelay runs AfterSpecialInteractionStep after that
                // delay through DelayDamage on the manager. Otherwise it runs at once.
                if (attack.SpecialInteractionDelay > 0)
                {
                    manager.StartCoroutine(DelayDamage(attack.SpecialInteractionDelay, () => AfterSpecialInteractionStep()));
                }
                else
                {
                    AfterSpecialInteractionStep();
                }
            }

        }
    }
}
