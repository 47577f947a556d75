/*
 * Plays out the after-actions queued on an attack and then releases the attack's entry in the
 * important-animation list. For each queued action it builds a sub-attack copy of the attack. It
 * then grants the attacker a random buff, spreads bleeding from the target through touching units,
 * or raises a specter of the target on the attacker's side. The bleed branch yields between blood
 * splashes, so the release at the end waits for every splash. The trailing lines draw blood under
 * the target after a damaging hit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Left out of the build (src/Game.csproj; see the README): code moved unchanged from AttackManager_Resolution.cs. It
// repeats what the built code does (ProcessAfterActions in AttackManager_AfterActions.cs; MakeUnitBleed in
// ProcessResultOfAttack) with names that exist nowhere in the project (BattleMapManager.GetUnitAtLocation,
// CombatLog.CreateLogEntryForMisc, UnitBattleManager.CreateBlood, CharacterDatabase, Character.RatingPower/RatingResil/
// RatingAgility/UpdateCharacterStats/Ally/IsAlly, Unit.CreateSummon).
public partial class AttackManager : MonoBehaviour
{
    private sealed partial class AttackResolution
    {
        /// <summary>
        /// Must run as a coroutine, because the bleed branch yields WaitForSeconds. Actions are
        /// handled in list order.
        /// </summary>
        internal IEnumerator DelayResetImportantAnimationToAllowForMoreThings()
        {
            for (int i = 0; i < attack.AfterActionsToProcess.Count; i++)
            {
                // The copy carries over the damage, units, visuals and buff settings and is
                // flagged SubAttack. In this method it supplies the summoner and the knockback
                // check.
                var NewAttack = new AttackDetails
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

                if (attack.AfterActionsToProcess[i] == SkillSpecialInteraction.AfterEffect_AttackerGainsBuff)
                {
                    // The buff is applied with the attacker as both target and source character,
                    // lasts the buff's own default duration, and is then logged.
                    Buff BuffToReceive = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                    attack.AttackingUnit.ApplyBuff(BuffToReceive, attack.AttackingUnit.CharacterDetails, BuffToReceive.DefaultDuration);
                    CombatLog.instance.CreateLogEntryForApplyBuff(attack.AttackingUnit, null, attack.AttackingUnit, BuffToReceive, -1);
                }
                else if (attack.AfterActionsToProcess[i] == SkillSpecialInteraction.MakeTargetBleedToSurroundingTiles)
                {
                    // Collects the target and every living unit joined to it by a chain of
                    // orthogonal neighbours at most four steps long. The target itself is kept
                    // even if dead.
                    List<Unit> BleedUnits = new List<Unit>();
                    BleedUnits.Add(attack.TargetUnit);

                    for (int j = 0; j < 4; j++)
                    {
                        // Each round walks a snapshot of the list, so units found this round are
                        // expanded only in the next. With the target at (0,0) and units at (0,1)
                        // and (0,2), round one adds (0,1) and round two adds (0,2). An empty or
                        // dead tile breaks the chain, and Contains keeps each unit listed once.
                        foreach (Unit BleedTarget in BleedUnits.ToList())
                        {
                            Vector2Int CheckLoc = new Vector2Int();
                            CheckLoc = BleedTarget.CurrentLocation + new Vector2Int(0, 1);
                            var NewUnit = BattleMapManager.instance.GetUnitAtLocation(CheckLoc);
                            if (NewUnit != null && !NewUnit.Dead && !BleedUnits.Contains(NewUnit))
                                BleedUnits.Add(NewUnit);

                            CheckLoc = BleedTarget.CurrentLocation + new Vector2Int(1, 0);
                            NewUnit = BattleMapManager.instance.GetUnitAtLocation(CheckLoc);
                            if (NewUnit != null && !NewUnit.Dead && !BleedUnits.Contains(NewUnit))
                                BleedUnits.Add(NewUnit);

                            CheckLoc = BleedTarget.CurrentLocation + new Vector2Int(0, -1);
                            NewUnit = BattleMapManager.instance.GetUnitAtLocation(CheckLoc);
                            if (NewUnit != null && !NewUnit.Dead && !BleedUnits.Contains(NewUnit))
                                BleedUnits.Add(NewUnit);

                            CheckLoc = BleedTarget.CurrentLocation + new Vector2Int(-1, 0);
                            NewUnit = BattleMapManager.instance.GetUnitAtLocation(CheckLoc);
                            if (NewUnit != null && !NewUnit.Dead && !BleedUnits.Contains(NewUnit))
                                BleedUnits.Add(NewUnit);
                        }
                    }

                    // Each unit gets three blood splashes 0.05 seconds apart, one unit after
                    // another. Three bleeding units therefore take about 0.45 seconds before the
                    // next after-action runs.
                    foreach (Unit BleedTarget in BleedUnits)
                    {
                        CombatLog.instance.CreateLogEntryForMisc(BleedTarget, "Start Bleed");
                        for (int j = 0; j < 3; j++)
                        {
                            CombatLog.instance.CreateLogEntryForMisc(BleedTarget, "Create Blood");
                            UnitBattleManager.instance.CreateBlood(BleedTarget.CurrentLocation);
                            yield return new WaitForSeconds(0.05f);
                        }
                    }
                }
                else if (attack.AfterActionsToProcess[i] == SkillSpecialInteraction.Create1HPFriendlySpecterOfTarget)
                {
                    // The specter takes 90% of each of the target's three ratings, rounded to the
                    // nearest integer: a power of 17 gives 15.3 and so 15. UpdateCharacterStats
                    // runs once all three are set.
                    Character Specter = new Character(CharacterDatabase.instance.specterCharacter);
                    Specter.RatingPower = Mathf.RoundToInt(this.attack.TargetUnit.CharacterDetails.RatingPower * 0.9f);
                    Specter.RatingResil = Mathf.RoundToInt(this.attack.TargetUnit.CharacterDetails.RatingResil * 0.9f);
                    Specter.RatingAgility = Mathf.RoundToInt(this.attack.TargetUnit.CharacterDetails.RatingAgility * 0.9f);
                    Specter.UpdateCharacterStats();
                    // Together with the check below, this always puts the specter on the
                    // attacker's side. When both sides match, the target's side is the attacker's,
                    // and when they differ, the attacker's side overrides it.
                    Specter.Ally = this.attack.TargetUnit.CharacterDetails.IsAlly;
                    if (this.attack.AttackingUnit.CharacterDetails.IsAlly != this.attack.TargetUnit.CharacterDetails.IsAlly)
                    {
                        Specter.Ally = this.attack.AttackingUnit.CharacterDetails.IsAlly;
                    }
                    NewAttack.AttackingUnit.CreateSummon(0, false, Specter, this.attack.TargetUnit.CurrentLocation, 1, true, false, true);
                    Debug.Log("SKELETON CREATED!" + " " + attack.AttackingUnit + " " + attack.TargetUnit + " " + 0);
                }
                if (NewAttack.KnockbackAmount > 0 && !NewAttack.PreventKnockback)
                {
                    UnitBattleManager.instance.ShowKnockbackAnimation(NewAttack.AttackingUnit, NewAttack.TargetUnit, NewAttack.KnockbackAmount);
                }
            }

            // Runs once after the whole loop, so the Attack entry stays listed while every bleed
            // splash plays.
            AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Attack);
        }

        // From ProcessResultOfAttack, the end of the damage branch:
                // Blood is drawn on every damaging hit, including ones that kill.
                UnitBattleManager.instance.CreateBlood(attack.TargetUnit.CurrentLocation);
    }
}
