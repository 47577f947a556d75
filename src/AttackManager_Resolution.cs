/*
 * Resolves a single attack through the nested AttackResolution. ProcessResultOfAttack takes the
 * crit-corrected DamageToBeDone and turns it into damage, healing or a plain log entry. It then
 * handles mana, buffs, melee tile effects, turn use and knockback. ProcessHitRelatedThings plays a
 * hit's sounds and effects, then calls a continuation, possibly after a delay through DelayDamage.
 * The methods share the attack record and the fields DamageToBeDone, CombatLogCreated,
 * AttachTheseToTarget, BonusDistanceToKB and CallThisAfterDamage. MakeTornadoCopyAttack builds a
 * reduced sub-attack, and PerformMeleeAttackAnimation moves the attacker toward the defender and
 * back.
 */
using DG.Tweening;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Vector2 = UnityEngine.Vector2;
using Random = UnityEngine.Random;
using Object = System.Object;

public partial class AttackManager : MonoBehaviour
{
    private sealed partial class AttackResolution
    {
        /// <summary>
        /// Writes to the attack record as it goes: ConsumesTurns, ManaBurn,
        /// ChanceToCauseBuffOnSelf, the buff fields and AfterActionsToProcess. Later steps read
        /// these writes, so the order of the blocks matters. The method ends one of two ways.
        /// Either it starts ProcessAfterActions as a coroutine, or it removes the Attack entry from
        /// the important animation list itself.
        /// </summary>
        internal void ProcessResultOfAttack()
        {
            // DamageToBeDone is passed through CalculateCrit before anything reads it. Every later branch
            // (damage, heal, no-change) depends on the sign of this value, not the raw one.
            DamageToBeDone = CalculateCrit(DamageToBeDone);
            // When set, the ZeroCooldowns and NextSkillDoesNotConsumeTurn adjustments near the end
            // are skipped. This keeps the turn-free buff from being used up on a skill that
            // already costs nothing.
            bool TurnsAlreadyConsumed = false;

            // Applies only to unit-initiated, non-default-melee skills when the attacker's
            // SkillsUsedThisTurn counter reads exactly 1. In that case the skill costs zero turns.
            if (attack.UnitInitiated && attack.AttackingUnit && attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ZeroTurnSkillsLongerCooldowns)
                && attack.AttackingUnit.SkillsUsedThisTurn == 1 && !SkillController.instance.IsThisSkillDefaultMeleeSkill(attack.BasedOnSkill))
            {
                TurnsAlreadyConsumed = true;
                attack.ConsumesTurns = 0;
            }

            // The target's MP soaks damage first, up to its current MP. For example, 30 damage
            // against 12 MP burns 12 and leaves 18 HP damage. A negative (healing) value clamps to
            // 0, so heals pass through unchanged. The MP is not removed here; it is added to
            // ManaBurn and taken in the mana burn block further down.
            if (attack.TargetUnit != null && attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ReduceMPInsteadOfHP))
            {
                int ManaBurned = Mathf.Clamp(DamageToBeDone, 0, attack.TargetUnit.CharacterDetails.CurrentMP);
                DamageToBeDone -= ManaBurned;
                attack.ManaBurn += ManaBurned;
            }

            // Assumes AttackingUnit is set whenever ManaCost is positive. The LowerManaCosts cost
            // is rounded to the nearest int: a cost of 10 becomes 6.7, which rounds to 7, and a
            // cost of 3 becomes 2.01, which rounds to 2.
            if (attack.ManaCost > 0)
            {
                int ManaCost = attack.ManaCost;
                if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.LowerManaCosts))
                {
                    ManaCost = Mathf.RoundToInt(ManaCost * 0.67f);
                }
                attack.AttackingUnit.AdjustMP(-ManaCost);
            }

            Character Attacker = null; //Decides who is behind Combat Log Additions if necessary for health adjustment purposes
            // For an object attacker, credit goes to IndirectAttacker when one is set, and
            // otherwise to the object's own details. Attacker stays null only when there is no
            // AttackingUnit at all.
            if (attack.AttackingUnit != null)
            {
                if (attack.AttackingUnit.Object)
                {
                    Attacker = attack.IndirectAttacker != null ? attack.IndirectAttacker : attack.AttackingUnit.CharacterDetails;
                }
                else
                {
                    Attacker = attack.AttackingUnit.CharacterDetails;
                }

                // The crit self-bonuses are skipped for sub-attacks, such as those built by
                // MakeTornadoCopyAttack. This means a copied hit does not grant them a second
                // time.
                if (attack.Crit && !attack.SubAttack)
                {
                    if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BuffSelfOnCrit))
                    {
                        Buff BuffToReceive = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                        // The random buff uses its own DefaultDuration, with the attacker as both
                        // the receiver and the source.
                        attack.AttackingUnit.ApplyBuff(BuffToReceive, attack.AttackingUnit.CharacterDetails, BuffToReceive.DefaultDuration, false, false, null);
                        CombatLog.instance.CreateLogEntryForApplyBuff(attack.AttackingUnit, null, attack.AttackingUnit, BuffToReceive, -1);
                    }
                    if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.HealAfterCrit))
                    {
                        // The flat 10 HP is passed through ClampHealingAmount first, so the
                        // attacker's HP can never rise above what that method allows.
                        int HealingAmount = attack.AttackingUnit.ClampHealingAmount(10);
                        attack.AttackingUnit.AdjustHP(HealingAmount);
                    }
                }
            }


            //DEAL DAMAGE
            if (DamageToBeDone > 0)
            {
                // Setting CombatLogCreated stops the fallback entry near the end of the method
                // from logging this attack a second time.
                CombatLogCreated = true;
                CombatLog.instance.CreateLogEntryForAttack(attack, DamageToBeDone, false, false);

                // HP loss is credited to Attacker. When there is no attacking unit, it falls back
                // to IndirectAttacker.
                attack.TargetUnit.AdjustHP(-DamageToBeDone, Attacker != null ? Attacker : attack.IndirectAttacker);
                // The bleed effect receives the same damage amount that was just subtracted from
                // HP.
                UnitBattleManager.instance.MakeUnitBleed(attack.TargetUnit, DamageToBeDone);

                if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CasterBleedsMore))
                {
                    // This is only queued here. The bleed spreads later, in ProcessAfterActions.
                    attack.AfterActionsToProcess.Add(SkillSpecialInteraction.MakeTargetBleedToSurroundingTiles);
                }

                // Only hits that are both critical and damaging trigger this. The buff with ID 5
                // is applied with duration -1, the same ID the
                // OnAttackedByUnitInMelee_ImperviousBuff branch uses.
                if (attack.Crit && attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ProtBuffAfterVictimOfCrit))
                {
                    Buff BuffToReceive = GlobalBuffDatabase.instance.GetBuff(5);
                    attack.TargetUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                    CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.TargetUnit, BuffToReceive, -1);
                }

                // Everything inside reads attack.AttackingUnit without a null check, so it relies
                // on IsAttackCausedByUnit returning true only when a unit exists.
                if (attack.IsAttackCausedByUnit())
                {
                    // These checks run after AdjustHP, so Dead reflects this hit. Objects never
                    // count as a kill here.
                    if (attack.BasedOnSkill && attack.TargetUnit.Dead && !attack.TargetUnit.Object)
                    {
                        // The skill interaction and the SpecterOnKO speciality each queue the same
                        // specter action. When both apply, it is in the list twice.
                        if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.IfTargetDiesSpawn1HPSpecter))
                        {
                            attack.AfterActionsToProcess.Add(SkillSpecialInteraction.Create1HPFriendlySpecterOfTarget);
                        }
                        if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SpecterOnKO))
                        {
                            attack.AfterActionsToProcess.Add(SkillSpecialInteraction.Create1HPFriendlySpecterOfTarget);
                        }
                        if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.GainBuffOnSelfIfTargetDies))
                        {
                            // Random.Range(0, 100) returns 0 to 99, so a chance of 100 makes the
                            // later self-buff roll always pass. This only matters if
                            // ApplyBuffOnSelf is set.
                            attack.ChanceToCauseBuffOnSelf = 100f;
                        }
                    }

                    // This queues the same bleed-spread action as CasterBleedsMore. With both
                    // specialities, the action appears twice.
                    if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EnemiesBleedMore))
                    {
                        attack.AfterActionsToProcess.Add(SkillSpecialInteraction.MakeTargetBleedToSurroundingTiles);
                    }

                    // Melee reactions come in two kinds. The first group gives the target a buff
                    // on itself. The later group puts a debuff on the attacker, with the target
                    // recorded as its source and shown as the log's first unit.
                    if (attack.MeleeSkill)
                    {
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_AgiBuff))
                        {
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetBuff(9);
                            attack.TargetUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.TargetUnit, BuffToReceive, -1);
                        }
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_FleetingPowerBuff))
                        {
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetBuff(8);
                            attack.TargetUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.TargetUnit, BuffToReceive, -1);
                        }
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_ImperviousBuff))
                        {
                            
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetBuff(5);
                            attack.TargetUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.TargetUnit, BuffToReceive, -1);
                        }
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_RandomBuff))
                        {
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                            attack.TargetUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.TargetUnit, BuffToReceive, -1);
                        }
                        // The bleeding debuff is triggered either by the target's speciality or by
                        // a buff it currently carries.
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_BleedingDebuff)
                            || attack.TargetUnit.DoesUnitHaveThisBuff(BuffEffect.MeleeAttackerGetsBleeding))
                        {
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetDebuff(505);
                            attack.AttackingUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.AttackingUnit, BuffToReceive, -1);
                        }
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_RootedDebuff))
                        {
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetDebuff(503);
                            // Unlike the other reactions, which pass -1, the rooted debuff gets an
                            // explicit duration of DefaultDuration + 1.
                            attack.AttackingUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, BuffToReceive.DefaultDuration + 1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.AttackingUnit, BuffToReceive, -1);
                        }
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_WindDebuff))
                        {
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetDebuff(508);
                            attack.AttackingUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.AttackingUnit, BuffToReceive, -1);
                        }
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_LethargicDebuff))
                        {
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetDebuff(513);
                            attack.AttackingUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.AttackingUnit, BuffToReceive, -1);
                        }
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_VulnerableDebuff))
                        {
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetDebuff(509);
                            attack.AttackingUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.AttackingUnit, BuffToReceive, -1);
                        }
                        if (attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnAttackedByUnitInMelee_RandomDebuff))
                        {
                            Buff BuffToReceive = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                            attack.AttackingUnit.ApplyBuff(BuffToReceive, attack.TargetUnit.CharacterDetails, -1, false, false, null);
                            CombatLog.instance.CreateLogEntryForApplyBuff(attack.TargetUnit, null, attack.AttackingUnit, BuffToReceive, -1);
                        }
                    }
                }
            }



            //HEAL TARGET
            else if (DamageToBeDone < 0)
            {
                // The negative value is flipped to positive and clamped before it is applied. The
                // log then records the negated clamped amount with the heal flag set. For example,
                // -25 clamped to 15 heals 15 and logs -15.
                int HealingAmount = attack.TargetUnit.ClampHealingAmount(-DamageToBeDone);
                attack.TargetUnit.AdjustHP(HealingAmount, Attacker);
                
                CombatLogCreated = true;
                CombatLog.instance.CreateLogEntryForAttack(attack, -HealingAmount, true, false);
            }


            else if (attack.damage > 0 || (attack.BasedOnSkill != null && attack.BasedOnSkill.BaseDamage > 0))
            {
                // Net damage of zero still gets a log entry if the attack was meant to hurt. An
                // example is 12 damage fully soaked by 20 MP through ReduceMPInsteadOfHP.
                CombatLogCreated = true;
                CombatLog.instance.CreateLogEntryForAttack(attack, DamageToBeDone, false, false);
            }



            //If removing additional MP from target
            if (attack.ManaBurn != 0 && attack.TargetUnit != null)
            {
                // ManaBurn is negated, so a positive burn lowers MP. A negative ManaBurn would
                // instead add MP. The clamped value is used for the log entry (mana flag set), the
                // MP change and the floating text.
                int StolenManaAmount = attack.TargetUnit.ClampManaAdjustmentAmount(-attack.ManaBurn);
                CombatLog.instance.CreateLogEntryForAttack(attack, StolenManaAmount, false, true);
                CombatLogCreated = true;
               
                attack.TargetUnit.AdjustMP(StolenManaAmount);
                manager.StartCoroutine(FloatingCombatText.instance.NewFloatingText(StolenManaAmount.ToString(), "mana",
                   attack.TargetUnit.transform.position, attack.TargetUnit.gameObject));
            }

            // This fallback makes sure every resolved attack writes at least one combat log entry.
            if (!CombatLogCreated)
            {
                CombatLog.instance.CreateLogEntryForAttack(attack, DamageToBeDone, false, false);
            }


            // This only writes a diagnostic. It fires if the log's current main entry ID still
            // equals this attack's RandomNumberForLog after logging.
            if (CombatLog.instance.CurrentMainLogEntryID == attack.RandomNumberForLog)
                Debug.LogWarning("!!! COMBAT LOG STILL HAS THIS ATTACK AS MAIN ID: " + attack.damage + " " + attack.RandomNumberForLog);


            //If applying buff to target
            if (attack.ApplyBuffOnTarget != null && attack.TargetUnit != null)
            {
                
                // IDs -1 and -2 are placeholder values that mean "a random non-dramatic buff" and
                // "a random non-dramatic debuff". The rolled buff is written back to the attack,
                // so anything that reads it later sees the real buff.
                if(attack.ApplyBuffOnTarget.ID == -1)
                {
                    attack.ApplyBuffOnTarget = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                }
                else if(attack.ApplyBuffOnTarget.ID == -2)
                {
                    attack.ApplyBuffOnTarget = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                }

                // A BuffDuration of -1 means the buff's own DefaultDuration is used.
                int Duration = attack.BuffDuration;
                if (Duration == -1)
                    Duration = attack.ApplyBuffOnTarget.DefaultDuration;

                // The short-circuit means ApplyBuff is only attempted when the roll passes. A
                // chance of 30 passes on rolls 0 to 29. A log entry is written only when ApplyBuff
                // returns true.
                if (UnityEngine.Random.Range(0, 100) < attack.ChanceToCauseBuffOnTarget && attack.TargetUnit.ApplyBuff(attack.ApplyBuffOnTarget, Attacker, Duration))
                {
                    // When a tile is set as the source, it is logged even if LoggingType is
                    // OmitEverything. Without a tile, OmitEverything suppresses the entry.
                    if (attack.UseTileAsAttacker != null)
                    {
                        CombatLog.instance.CreateLogEntryForApplyBuff(null, attack.UseTileAsAttacker, attack.TargetUnit, attack.ApplyBuffOnTarget, -1);
                    }
                    else if (attack.LoggingType != CombatLogType.OmitEverything)
                    {
                        CombatLog.instance.CreateLogEntryForApplyBuff(null, null, attack.TargetUnit, attack.ApplyBuffOnTarget, -1);
                    }
                }
            }
            //If applying multiple buffs to target
            if (AttachTheseToTarget.Count > 0 && attack.TargetUnit != null)
            {
                // These buffs skip the chance roll and use each buff's DefaultDuration. They read
                // attack.AttackingUnit without a null check, so an attacking unit is required
                // whenever the list is non-empty.
                foreach (Buff Bee in AttachTheseToTarget)
                {
                    if (attack.TargetUnit.ApplyBuff(Bee, attack.AttackingUnit.CharacterDetails, Bee.DefaultDuration))
                    {
                        CombatLog.instance.CreateLogEntryForApplyBuff(null, null, attack.TargetUnit, Bee, -1);
                    }
                }
            }

            // These on-melee effects are decided by Attacker, which can be IndirectAttacker for
            // object attackers. The buff checks go through Attacker.ThisUnit.
            if (attack.MeleeSkill && Attacker)
            {
                if (Attacker.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SpawnFireOnTargetOnMelee)
                    || Attacker.ThisUnit.DoesUnitHaveThisBuff(BuffEffect.MeleeSpawnsFire))
                {
                    BattleMapManager.instance.TryToSpawnDynamicTile(DynamicTileType.Fire, attack.TargetUnit.CurrentLocation
                       , Attacker, -1, 0, false, false, 0, true);
                }
                if (Attacker.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SpawnIceOnTargetAndSurroundingOnMelee))
                {
                    // A radius of 1 covers offsets -1 to 1 on both axes. That is a 3x3 block of 9
                    // tiles, centred on the target's tile.
                    int Radius = 1;

                    for (int x = 0 - Radius; x <= Radius; x++)
                    {
                        for (int y = 0 - Radius; y <= Radius; y++)
                        {
                            BattleMapManager.instance.TryToSpawnDynamicTile(DynamicTileType.Ice, attack.TargetUnit.CurrentLocation
                                + new Vector2Int(x, y), Attacker, -1, 0, false, false, 0, true);
                        }
                    }
                }
                if (Attacker.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SpawnTornadoOnTargetOnMelee))
                {
                    // TornadoKB is passed as the tornado's last argument. It stays true only when
                    // the attack has no active knockback of its own and the skill has none of the
                    // listed knockback interactions. In practice the tornado knocks back only when
                    // the attack does not.
                    bool TornadoKB = true;
                    if (!attack.PreventKnockback && attack.KnockbackAmount > 0)
                    {
                        TornadoKB = false;
                    }
                    if (attack.BasedOnSkill && attack.BasedOnSkill)
                    {
                        if (manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.KnockbackTarget)
                        || manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.KnockbackPlusRandomKBIfCollission)
                        || manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.KnockbackAllEnemiesInSameDirection)
                        || manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.KnockbackBasedOnCharges)
                        || manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.KnockbackBasedOnCurrentAP)
                        || manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.KnockbackBasedOnTargetHP)
                        || manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.RandomDirectionKnockback)
                        || manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.RandomDirectionKnockbackAllEnemies)
                        || manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.RangedKnockbackBasedOnDistance)
                        || manager.DoesSkillHaveThisInteraction(attack.BasedOnSkill, SkillSpecialInteraction.KnockbackBasedOnDistanceMinus1))
                        {
                            TornadoKB = false;
                        }
                    }
                    BattleMapManager.instance.TryToSpawnDynamicTile(DynamicTileType.Tornado, attack.TargetUnit.CurrentLocation
                        , Attacker, -1, 0, false, false, 0, true, TornadoKB);
                }
                if (Attacker.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SpawnAcidOnTargetOnMelee)
                    || Attacker.ThisUnit.DoesUnitHaveThisBuff(BuffEffect.MeleeSpawnsAcid))
                {
                    BattleMapManager.instance.TryToSpawnDynamicTile(DynamicTileType.AcidMist, attack.TargetUnit.CurrentLocation
                       , Attacker, -1, 0, false, false, 0, true);
                }
                if (Attacker.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SpawnSmokeOnTargetAndSurroundingOnMelee))
                {
                    // This uses the same 3x3 pattern as the ice branch, but spawns ThickSmoke.
                    int Radius = 1;

                    for (int x = 0 - Radius; x <= Radius; x++)
                    {
                        for (int y = 0 - Radius; y <= Radius; y++)
                        {
                            BattleMapManager.instance.TryToSpawnDynamicTile(DynamicTileType.ThickSmoke, attack.TargetUnit.CurrentLocation
                                + new Vector2Int(x, y), Attacker, -1, 0, false, false, 0, true);
                        }
                    }
                }

                // The flat 10 HP is clamped first. The hit animation plays only if some HP was
                // actually gained.
                if (Attacker.DoesCharacterHaveThisSpeciality(CharacterSpeciality.GainHPOnMelee))
                {
                    int HealingAmount = attack.AttackingUnit.ClampHealingAmount(10);
                    attack.AttackingUnit.AdjustHP(HealingAmount);
                    if (HealingAmount > 0)
                        attack.AttackingUnit.ShowHitAnimation(102);
                }
                if (Attacker.DoesCharacterHaveThisSpeciality(CharacterSpeciality.GainMPOnMelee))
                {
                    // The flat 20 MP is clamped first, and the animation plays only if MP actually
                    // rose. The extra true argument passed to AdjustMP is not used by the HP
                    // branch above.
                    int ManaChange = attack.AttackingUnit.ClampManaAdjustmentAmount(20);
                    attack.AttackingUnit.AdjustMP(ManaChange, true);
                    if (ManaChange > 0)
                        attack.AttackingUnit.ShowHitAnimation(104);
                }
            }


            // Unlike the target buff, there is no null check on the receiver here. AttackingUnit
            // is dereferenced directly. The -1 and -2 placeholder IDs and the -1 duration are
            // resolved the same way as for the target buff.
            if (attack.ApplyBuffOnSelf != null)
            {
                if (attack.ApplyBuffOnSelf.ID == -1)
                {
                    attack.ApplyBuffOnSelf = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                }
                else if (attack.ApplyBuffOnSelf.ID == -2)
                {
                    attack.ApplyBuffOnSelf = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                }

                int Duration = attack.BuffDuration;
                if (Duration == -1)
                    Duration = attack.ApplyBuffOnSelf.DefaultDuration;

                // Skills 44001 and 44002 get one extra turn of duration, except for characters
                // with BuffAndDebuffsTwiceAsLong.
                if (attack.BasedOnSkill && (attack.BasedOnSkill.ID == 44001 || attack.BasedOnSkill.ID == 44002))
                {
                    if (!attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BuffAndDebuffsTwiceAsLong))
                    {
                        Duration += 1;
                    }
                }

                // ChanceToCauseBuffOnSelf may already have been forced to 100 by
                // GainBuffOnSelfIfTargetDies above. If so, this roll always passes.
                if (UnityEngine.Random.Range(0, 100) < attack.ChanceToCauseBuffOnSelf && attack.AttackingUnit.ApplyBuff(attack.ApplyBuffOnSelf, Attacker, Duration))
                {
                    if (attack.UseTileAsAttacker != null)
                    {
                        CombatLog.instance.CreateLogEntryForApplyBuff(null, attack.UseTileAsAttacker, attack.AttackingUnit, attack.ApplyBuffOnSelf, -1);
                    }
                    else if (attack.LoggingType != CombatLogType.OmitEverything)
                    {
                        CombatLog.instance.CreateLogEntryForApplyBuff(null, null, attack.AttackingUnit, attack.ApplyBuffOnSelf, -1);
                    }
                }
            }

            // This callback runs after damage, buffs and melee effects, but before turn use,
            // knockback and after-actions.
            CallThisAfterDamage?.Invoke();

            if (!TurnsAlreadyConsumed)
            {
                if (attack.UnitInitiated && attack.AttackingUnit != null && !SkillController.instance.IsThisSkillDefaultMeleeSkill(attack.BasedOnSkill) &&
                    attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ZeroCooldowns))
                {
                    // ZeroCooldowns raises ConsumesTurns to 99, which is subtracted from the
                    // attacker's current turns below. The NextSkillDoesNotConsumeTurn check that
                    // follows can still reset it to 0.
                    attack.ConsumesTurns = 99;
                }

                // The turn-free buff is removed only when it actually saves a turn, that is, when
                // ConsumesTurns was positive.
                if (attack.UnitInitiated && attack.ConsumesTurns > 0 && attack.AttackingUnit.DoesUnitHaveThisBuff(BuffEffect.NextSkillDoesNotConsumeTurn))
                {
                    attack.ConsumesTurns = 0;
                    attack.AttackingUnit.CleanseOneSpecificBuff(BuffEffect.NextSkillDoesNotConsumeTurn);
                }
            }



            if (attack.ConsumesTurns > 0)
            {
                // Assumes AttackingUnit is set whenever the attack costs turns.
                attack.AttackingUnit.AdjustCurrentTurnsInThisTurn(-attack.ConsumesTurns);
            }

            // PreventKnockback overrides any positive KnockbackAmount, skipping both the animation
            // and the collision handling.
            if (attack.KnockbackAmount > 0 && !attack.PreventKnockback)
            {
                // BonusDistanceToKB is added both to the animation and to KnockbackForCollision, so the visual and
                // the real knockback distance stay the same.
                UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, attack.TargetUnit, attack.KnockbackAmount + BonusDistanceToKB);
                KnockbackForCollision(attack.KnockbackAmount + BonusDistanceToKB);
            }

            if (attack.UnitInitiated)
            {
                // Only unit-initiated attacks advance the turn handler's post-action steps and
                // refresh the skill and item panel for UnitWithTurn.
                TurnHandler.instance.AfterUnitActionActivities();

                UIBattleSceneManager.instance.UpdateSkillAndItemDetails(TurnHandler.instance.UnitWithTurn);
            }


            // Any queued unit death effects are started as a coroutine on the manager. They run
            // alongside the rest of the resolution instead of blocking it.
            if (UnitBattleManager.instance.UnitDeathEffectsToActivate.Count > 0)
            {
                manager.StartCoroutine(UnitBattleManager.instance.ActivateUnitDeathEffects());
            }

            if (attack.AfterActionsToProcess.Count > 0)
            {
                // The after-actions coroutine receives the final DamageToBeDone and
                // BonusDistanceToKB. In this case the Attack entry is not removed from the
                // important animation list here.
                manager.StartCoroutine(manager.ProcessAfterActions(attack, DamageToBeDone, BonusDistanceToKB));
            }
            else
            {
                AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Attack);
            }
        }

        /// <summary>
        /// Builds a sub-attack copy of this attack: the listed fields copied and SubAttack set.
        /// </summary>
        internal AttackDetails MakeTornadoCopyAttack()
        {
            // Only the listed fields are copied. Crit, ManaCost, ConsumesTurns, KnockbackAmount,
            // UnitInitiated and ApplyBuffOnSelf keep whatever AttackDetails sets by default.
            // SubAttack = true keeps the copy out of the crit self-bonuses.
            AttackDetails NewAttack = new AttackDetails
            {
                damage = attack.damage,
                AttackingUnit = attack.AttackingUnit,
                IndirectAttacker = attack.IndirectAttacker,
                TargetUnit = attack.TargetUnit,
                specialdamagetype = attack.specialdamagetype,
                BasedOnSkill = attack.BasedOnSkill,
                ShowImpactBlood = attack.ShowImpactBlood,
                PlayMeleeImpactSound = attack.PlayMeleeImpactSound,
                HitAnimationType = attack.HitAnimationType,
                HitShaderAnimationType = attack.HitShaderAnimationType,
                HitSFX = attack.HitSFX,
                ApplyBuffOnTarget = attack.ApplyBuffOnTarget,
                BuffDuration = attack.BuffDuration,
                ChanceToCauseBuffOnTarget = attack.ChanceToCauseBuffOnTarget,
                SubAttack = true
            };

            return NewAttack;
        }

        internal void PerformMeleeAttackAnimation(Unit Attacker, Unit Defender)
        {
            // The start position is captured before the tween, so the return move goes back to
            // exactly this point.
            Vector2 AttackerStartLocation = Attacker.transform.position;

            //First moving the attacker against the defender
            Vector2 EndMoveVector = Defender.transform.position;
            Vector2 MoveVectorDelta = EndMoveVector - AttackerStartLocation;
            // The attacker moves 49% of the way toward the defender, stopping just short of the
            // midpoint. An attacker at (0,0) facing a defender at (2,0) lunges to (0.98,0).
            Vector2 EndLocation = AttackerStartLocation + MoveVectorDelta*0.49f;
            // The return tween starts only in OnComplete, so the full lunge takes twice
            // MeleeAttackDuration.
            Attacker.transform.DOMove(EndLocation, GlobalVariables.MeleeAttackDuration, false).OnComplete(() => Attacker.transform.DOMove(AttackerStartLocation, GlobalVariables.MeleeAttackDuration));
        }

        internal void ContinueAfterHit()
        {
            // This passes control straight on to SpecialInteractionStep.
            SpecialInteractionStep();
        }

        /// <summary>
        /// Plays hit sounds, location and impact effects and shader effects, then calls NextAction.
        /// If HitDelay is set, the call goes through DelayDamage.
        /// </summary>
        internal void ProcessHitRelatedThings(UnityAction NextAction)
        {
            // The normal and the capped hit sound are checked separately, so both can play. A null
            // or empty name is skipped.
            if (attack.HitSFX != null && attack.HitSFX != "")
            {
               
                AudioManager.instance.PlayEffect(attack.HitSFX);
            }

            if (attack.HitSFX_Capped != null && attack.HitSFX_Capped != "")
            {

                AudioManager.instance.PlayEffect(attack.HitSFX_Capped);
            }

            // This is only a diagnostic. Processing continues with the (-1,-1) location.
            if (attack.SpecialLocation == Vector2Int.one * -1)
            {
                Debug.LogWarning("Special location is -1 -1");
            }

            if (attack.LocationAnimationType > 0)
            {
                Vector3 Location;

                // The VFX colours default to white with no add level. A skill overrides all three
                // values.
                Color SkillVFXColor = Color.white;
                float SkillVFXColorAdd = 0;
                Color SkillVFXColorAddColor = Color.white;
                if (attack.BasedOnSkill)
                {
                    SkillVFXColor = attack.BasedOnSkill.VFXBasicColor;
                    SkillVFXColorAdd = attack.BasedOnSkill.VFXAddColorLevel;
                    SkillVFXColorAddColor = attack.BasedOnSkill.VFXAddColor;
                }

                if (attack.LocationBasedTargeting)
                {
                    // SpecialLocation is converted to a Vector2 and then to a Vector3 with z = 0.
                    // The non-location path reads TargetUnit without a null check.
                    Location = (Vector2)attack.SpecialLocation;
                }
                else
                {
                    Location = attack.TargetUnit.transform.position;
                }

                
                manager.PlayAnimationAtLocation(attack.LocationAnimationType, Location, SkillVFXColor, SkillVFXColorAdd, SkillVFXColorAddColor);
            }

            if (attack.TargetUnit != null)
            {
                bool PreventImpact = false;
                // PreventImpact only suppresses the hit animation when the target is the caster.
                // The blood and impact tier below is controlled by its own flags.
                if (attack.PreventImpactAnimationOnCaster && attack.TargetUnit == attack.AttackingUnit)
                {
                    PreventImpact = true;
                }

                if (attack.HitAnimationType > 0 && PreventImpact == false)
                {
                    Color SkillVFXColor = Color.white;
                    float SkillVFXColorAdd = 0;
                    Color SkillVFXColorAddColor = Color.white;
                    if (attack.BasedOnSkill)
                    {
                        SkillVFXColor = attack.BasedOnSkill.VFXBasicColor;
                        SkillVFXColorAdd = attack.BasedOnSkill.VFXAddColorLevel;
                        SkillVFXColorAddColor = attack.BasedOnSkill.VFXAddColor;
                    }


                    attack.TargetUnit.ShowHitAnimation(attack.HitAnimationType, SkillVFXColor, SkillVFXColorAdd,
                        SkillVFXColorAddColor);
                }
                if (!attack.PreventImpactAnimation && attack.ShowImpactBlood)
                {
                    // The impact tier uses the same CalculateCrit-corrected damage. Objects that are damaged
                    // always use the object impact. Otherwise the damage is compared to the big
                    // and then medium limits, then to any positive amount, and zero or healing
                    // counts as a block.
                    int CorrectedDamageForBlood = CalculateCrit(DamageToBeDone);
                    // All comparisons are strictly greater-than. Damage exactly equal to
                    // BigBloodSpillageHPLimit falls into the medium tier, and damage equal to
                    // MediumBloodSpillageHPLimit falls into the minor tier.
                    if (CorrectedDamageForBlood > 0 && attack.TargetUnit.Object)
                    {
                        attack.TargetUnit.ShowSimpleHitAnimation(5);
                        if (attack.PlayMeleeImpactSound)
                            AudioManager.instance.PlayEffect("Impact_Object");
                    }
                    else if (CorrectedDamageForBlood > GlobalVariables.BigBloodSpillageHPLimit)
                    {
                       
                        attack.TargetUnit.ShowSimpleHitAnimation(3);
                        if (attack.PlayMeleeImpactSound)
                        {
                            // In every tier, knockback damage picks its own impact sound.
                            // Otherwise, skill 63018 plays VampiricBite in place of the standard
                            // impact.
                            if (attack.specialdamagetype == SpecialDamageType.Knockback)
                                AudioManager.instance.PlayEffect("Impact_Knockback_Major");
                            else
                            {
                                if (attack.BasedOnSkill && attack.BasedOnSkill.ID == 63018)
                                    AudioManager.instance.PlayEffect("VampiricBite");
                                else
                                    AudioManager.instance.PlayEffect("Impact_Major");
                            }
                        }
                    }
                    else if (CorrectedDamageForBlood > GlobalVariables.MediumBloodSpillageHPLimit)
                    {
                        attack.TargetUnit.ShowSimpleHitAnimation(2);
                        if (attack.PlayMeleeImpactSound)
                        {
                            if (attack.specialdamagetype == SpecialDamageType.Knockback)
                                AudioManager.instance.PlayEffect("Impact_Knockback_Moderate");
                            else
                            {
                                if (attack.BasedOnSkill && attack.BasedOnSkill.ID == 63018)
                                    AudioManager.instance.PlayEffect("VampiricBite");
                                else
                                    AudioManager.instance.PlayEffect("Impact_Moderate");
                            }
                        }
                    }
                    else if (CorrectedDamageForBlood > 0)
                    {
                        if (attack.PlayMeleeImpactSound)
                        {
                            // In the minor tier, the hit animation is inside the
                            // PlayMeleeImpactSound check. The other tiers show their animation
                            // regardless of that flag.
                            attack.TargetUnit.ShowSimpleHitAnimation(1);
                            if (attack.specialdamagetype == SpecialDamageType.Knockback)
                            {
                               
                                AudioManager.instance.PlayEffect("Impact_Knockback_Minor");
                                
                            }
                            else
                            {
                                if (attack.BasedOnSkill && attack.BasedOnSkill.ID == 63018)
                                    AudioManager.instance.PlayEffect("VampiricBite");
                                else
                                    AudioManager.instance.PlayEffect("Impact_Minor");
                            }
                        }
                    }
                    else
                    {
                        // Zero or negative corrected damage lands here, showing hit animation 4
                        // and the block sound.
                        attack.TargetUnit.ShowSimpleHitAnimation(4);
                        if (attack.PlayMeleeImpactSound)
                        {
                            AudioManager.instance.PlayEffect("Impact_Block");
                        }
                    }
                }
                if (attack.HitShaderAnimationType > 0)
                {
                    // The shader effect is independent of the impact tier. It runs whenever
                    // HitShaderAnimationType is positive and a target exists.
                    attack.TargetUnit.ActivateShaderEffect(attack.HitShaderAnimationType);
                }
            }

            if (attack.HitDelay > 0)
            {
                // With a delay, NextAction runs later from the DelayDamage coroutine. Without one,
                // it runs immediately in this call. NextAction must be non-null in that case,
                // since it is invoked directly.
                manager.StartCoroutine(DelayDamage(attack.HitDelay, NextAction));
            }
            else
            {
                NextAction.Invoke();
            }
        }
    }
}
