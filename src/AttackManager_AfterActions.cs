/*
 * Applies an attack's follow-up effects after the hit, and returns pooled missiles and beams once
 * their visuals end. ProcessAfterActions walks the attack's list of after actions in order and
 * runs the matching effect for each: knockback, liquid spread, healing or mana drain scaled by
 * damage, bleeding tiles, longer cooldowns, clones and specters, and buffs. When the list is done
 * it removes the Attack entry from the important animation list. OnMissileArrived and
 * GrowAndShrinkBeam park their sprites at (-99,-99) and enqueue them in MissilePool or BeamPool
 * for reuse. The beam can also trigger the after actions through a callback once its animation is
 * over.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public partial class AttackManager : MonoBehaviour
{
    //processes all of the attack's after actions, one after another. The liquid spread waits between each spreading step.
    public IEnumerator ProcessAfterActions(AttackDetails attack, float DamageToBeDone, int BonusDistanceToKB)
    {
        // Every entry is tested against each branch in turn, so the list order decides the effect
        // order. A liquid spread yields between steps, so any later entries wait until the spread
        // has finished.
        foreach (SkillSpecialInteraction afterAction in attack.AfterActionsToProcess)
        {
            if (afterAction == SkillSpecialInteraction.RandomDirectionKnockback)
            {
                // Picks a random grid direction. The debug flag overrides it with (1,-1) so the
                // knockback path can be reproduced.
                Vector2Int randomDirection = UnitBattleManager.instance.GetRandomDirection();
                if (GlobalVariables.DebugTornadoAlwaysTravelsTopLeft)
                {
                    Debug.Log("Note! Tornado debug direction is ON");
                    randomDirection = new Vector2Int(1, -1);
                }
                // The knockback destination is the target's position plus the direction, and the
                // distance is the skill strength plus the bonus. For example, strength 2 and bonus
                // 1 push 3 tiles.
                UnitBattleManager.instance.ShowKnockbackAnimation(attack.TargetUnit, attack.TargetUnit, attack.BasedOnSkill.SpecialEffectStrength + BonusDistanceToKB,
                    (Vector2)attack.TargetUnit.transform.position + randomDirection, false, false);
            }

            //do spread through liquid effect here:
            if (afterAction == SkillSpecialInteraction.SpreadThroughLiquid)
            {
                // By default the spread charges liquid and needs liquid on the start tile.
                // AlternativeInteraction switches it to freezing and lets it start even when the
                // start tile is dry.
                bool shouldInteract = true;
                bool FreezeInsteadOfChargeLiquid = false;
                if (attack.AfterActionsToProcess.Contains(SkillSpecialInteraction.AlternativeInteraction))
                {
                    FreezeInsteadOfChargeLiquid = true;
                    shouldInteract = false;
                }
                // In charge mode, nothing happens unless liquid is on SpecialLocation. In freeze
                // mode this check is skipped.
                if (!shouldInteract || BattleMapManager.instance.IsThereLiquidOnTile(attack.SpecialLocation) != null)
                {
                    // Holds every tile already handled, seeded with the start tile, so the search
                    // never expands a tile twice.
                    List<Vector2Int> NotExactlyAddedLocations = new List<Vector2Int>();
                    NotExactlyAddedLocations.Add(attack.SpecialLocation);
                    // The current frontier of the breadth-first spread, one ring of liquid per
                    // pass.
                    List<Vector2Int> locations = new List<Vector2Int>();
                    locations.Add(attack.SpecialLocation);
                    List<Unit> UnitsThatHaveBeenHit = new List<Unit>();
                    // The original target is pre-listed, so the spread never hits it a second
                    // time.
                    UnitsThatHaveBeenHit.Add(attack.TargetUnit);
                    // Four orthogonal neighbour offsets, widened to eight with the diagonal
                    // setting.
                    List<Vector2Int> PossibleSpreadIndexes = new List<Vector2Int>();
                    PossibleSpreadIndexes.Add(new Vector2Int(0, 1));
                    PossibleSpreadIndexes.Add(new Vector2Int(1, 0));
                    PossibleSpreadIndexes.Add(new Vector2Int(0, -1));
                    PossibleSpreadIndexes.Add(new Vector2Int(-1, 0));
                    if (GlobalVariables.DynamicTilesMoveAndSpreadDiagonally)
                    {
                        PossibleSpreadIndexes.Add(Vector2Int.left + Vector2Int.up);
                        PossibleSpreadIndexes.Add(Vector2Int.left + Vector2Int.down);
                        PossibleSpreadIndexes.Add(Vector2Int.right + Vector2Int.up);
                        PossibleSpreadIndexes.Add(Vector2Int.right + Vector2Int.down);
                    }

                    // A short pause before the first ring, so the spread starts visibly after the
                    // hit.
                    yield return new WaitForSeconds(0.05f);

                    int DebugCounter = 0;
                    // Each pass expands the frontier by one ring of adjacent liquid. The loop ends
                    // when a pass finds no new liquid tile.
                    while (locations.Count != 0)
                    {
                        // Caps the spread at 50 passes as a guard against an endless loop.
                        DebugCounter++; if (DebugCounter > 50) { Debug.Log("DEBUG COUNTER REACHED, Lightning effect"); break; }
                        List<Vector2Int> NewlyAddedLocations = new List<Vector2Int>();

                        foreach (Vector2Int location in locations)
                        {
                            foreach (Vector2Int SpreadIndex in PossibleSpreadIndexes)
                            {
                                Vector2Int TileSpreadLocation = location + SpreadIndex;

                                // Skips tiles handled in earlier passes or already found in this
                                // pass. Without this, two frontier tiles that share a neighbour
                                // would activate it twice.
                                if (!NotExactlyAddedLocations.Contains(TileSpreadLocation) && !NewlyAddedLocations.Contains(TileSpreadLocation))
                                {
                                    // Only tiles that hold liquid join the spread. Dry tiles stop
                                    // it in that direction.
                                    DynamicTile AdjacentLiquid = BattleMapManager.instance.IsThereLiquidOnTile(TileSpreadLocation);
                                    if (AdjacentLiquid != null)
                                    {
                                        // Plays shader effect 2 on each reached liquid tile. The
                                        // start tile is already in the handled list, so it never
                                        // gets this effect.
                                        AdjacentLiquid.ActivateShaderEffect(2);
                                        NewlyAddedLocations.Add(TileSpreadLocation);

                                        //if we should freeze the liquid instead of causing damage, do that here:
                                        if (FreezeInsteadOfChargeLiquid)
                                        {
                                            // In freeze mode, spawns ice on the reached liquid
                                            // tile, credited to the attacker.
                                            BattleMapManager.instance.TryToSpawnDynamicTile(DynamicTileType.Ice, AdjacentLiquid.Location,
                                                    attack.AttackingUnit.CharacterDetails, -1, 0, false, false, 0f, true, true);
                                        }

                                        // Only living units that are not objects and not yet hit
                                        // are struck, so each unit is hit at most once per spread.
                                        Unit UnitOnTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(TileSpreadLocation);
                                        if (UnitOnTile != null && UnitOnTile.Object == false && UnitsThatHaveBeenHit.Contains(UnitOnTile) == false)
                                        {
                                            // Works on a copy, so the target and log type of the
                                            // attack still being processed stay unchanged.
                                            AttackDetails attack2 = CloneAttackDetails(attack);
                                            // LiquidSpread_AddRandomKB gives each unit struck by
                                            // the spread a random-direction knockback of its own.
                                            if (attack.AfterActionsToProcess.Contains(SkillSpecialInteraction.LiquidSpread_AddRandomKB))
                                            {
                                                attack2.AfterActionsToProcess.Add(SkillSpecialInteraction.RandomDirectionKnockback);
                                            }
                                            attack2.TargetUnit = UnitOnTile;

                                            // Units hit by the spread are logged without the skill
                                            // name.
                                            attack2.LoggingType = CombatLogType.OmitSkillName;

                                            // Each spread victim goes through the normal attack
                                            // handling with the copied details.
                                            HandleAttack(attack2);

                                            // Recorded here so a later ring cannot hit the same
                                            // unit again.
                                            UnitsThatHaveBeenHit.Add(UnitOnTile);
                                        }
                                    }
                                }
                            }
                        }

                        // The newly found ring becomes both handled and the next frontier. When it
                        // is empty, the loop stops.
                        NotExactlyAddedLocations.AddRange(NewlyAddedLocations);
                        locations.Clear();
                        locations.AddRange(NewlyAddedLocations);

                        // Rings appear 0.1 seconds apart. With the first 0.05 second pause, liquid
                        // three tiles out is reached after about 0.25 seconds.
                        yield return new WaitForSeconds(0.1f); //wait for a split second (but still enough to see the animation) then continue.
                    }

                    NotExactlyAddedLocations = null;
                    locations = null;
                    UnitsThatHaveBeenHit = null;
                    PossibleSpreadIndexes = null;
                }
            }

            if (afterAction == SkillSpecialInteraction.HealingBasedOnDamage)
            {
                // Heals the attacker by strength percent of the damage, then clamps. For example,
                // strength 25 and damage 40 give round(0.25 × 40) = 10.
                int healAmount = attack.AttackingUnit.ClampHealingAmount(Mathf.RoundToInt(attack.BasedOnSkill.SpecialEffectStrength * 0.01f * DamageToBeDone));
                // AdjustHP is called even when the clamped amount is 0. Only the heal animation
                // depends on a positive amount.
                attack.AttackingUnit.AdjustHP(healAmount, attack.AttackingUnit.CharacterDetails, -1, false);
                if (healAmount > 0)
                {
                    attack.AttackingUnit.ShowHitAnimation(102, null, 0f, null);
                }
            }

            if (afterAction == SkillSpecialInteraction.ManaDrainBasedOnDamage)
            {
                // Drain is strength percent of the damage, limited to 0 and the target's current
                // MP. Damage 30 at strength 50 gives 15, cut to 8 if the target has only 8 MP.
                int manaDrained = Mathf.Clamp(Mathf.RoundToInt(DamageToBeDone * attack.BasedOnSkill.SpecialEffectStrength * 0.01f), 0, attack.TargetUnit.CharacterDetails.CurrentMP);
                if (manaDrained > 0)
                {
                    // Passes the drain as a negative adjustment and keeps the clamped result. That
                    // result is then given to the log, AdjustMP and the floating text for the
                    // target.
                    manaDrained = attack.TargetUnit.ClampManaAdjustmentAmount(-manaDrained);
                    CombatLog.instance.CreateLogEntryForManaEffect(attack.AttackingUnit, attack.TargetUnit, manaDrained, -1);
                    attack.TargetUnit.AdjustMP(manaDrained, false);
                    StartCoroutine(FloatingCombatText.instance.NewFloatingText(manaDrained.ToString(), "mana", attack.TargetUnit.transform.position, attack.TargetUnit.gameObject));

                    //the attacker gains what the target lost
                    int manaGained = attack.AttackingUnit.ClampManaAdjustmentAmount(-manaDrained);
                    // Gain, log and animation happen only for a positive amount.
                    if (manaGained > 0)
                    {
                        attack.AttackingUnit.AdjustMP(manaGained, false);
                        attack.AttackingUnit.ShowHitAnimation(104, null, 0f, null);
                        CombatLog.instance.CreateLogEntryForManaEffect(attack.AttackingUnit, attack.AttackingUnit, manaGained, -1);
                        StartCoroutine(FloatingCombatText.instance.NewFloatingText(manaGained.ToString(), "mana", attack.AttackingUnit.transform.position, attack.AttackingUnit.gameObject));
                    }
                }
            }

            if (afterAction == SkillSpecialInteraction.MakeTargetBleedToSurroundingTiles)
            {
                // The target's tile comes from its rounded world position.
                Vector2Int targetLocation = Vector2Int.RoundToInt(attack.TargetUnit.transform.position);
                // With range 1 the loops cover a 3×3 square. The centre is excluded by the check
                // below, so blood spawns on the eight surrounding tiles only.
                int bleedRange = 1;
                DynamicTileType bloodType = attack.TargetUnit.GetBloodType();
                for (int x = -bleedRange; x <= bleedRange; x++)
                {
                    for (int y = -bleedRange; y <= bleedRange; y++)
                    {
                        if (x != 0 || y != 0)
                        {
                            // Without an attacking unit, the tiles are spawned with no creator.
                            Character creator = null;
                            if (attack.AttackingUnit != null)
                            {
                                creator = attack.AttackingUnit.CharacterDetails;
                            }
                            //tiles further away spawn a little later
                            BattleMapManager.instance.TryToSpawnDynamicTile(bloodType, targetLocation + new Vector2Int(x, y), creator, -1, 0, false, false,
                                Mathf.Max(Mathf.Abs(x), Mathf.Abs(y)) * GlobalVariables.DynamicTileSpawnDelayPerDistance, true, true);
                        }
                    }
                }
            }

            if (afterAction == SkillSpecialInteraction.IncreaseEnemyCooldownsByOne)
            {
                // Raises every cooldown of the target's skills by one.
                attack.TargetUnit.CharacterDetails.IncreaseAllSkillCooldowns(1);
            }

            if (afterAction == SkillSpecialInteraction.CreateClone)
            {
                // Clones join the attacker's team. They appear at SpecialLocation for
                // location-based attacks, otherwise at the target's rounded tile.
                int team = attack.AttackingUnit.Team;
                Vector2Int summonLocation = attack.LocationBasedTargeting ? attack.SpecialLocation : Vector2Int.RoundToInt(attack.TargetUnit.transform.position);
                // Summons as many clones as the skill strength. For example, strength 2 gives two
                // clones, both requested at the same location.
                for (int i = 0; i < attack.BasedOnSkill.SpecialEffectStrength; i++)
                {
                    Unit clone = UnitBattleManager.instance.SummonCloneOfUnit(attack.TargetUnit, team, summonLocation, attack.AttackingUnit.CharacterDetails);
                    // A failed summon returns null and that clone is skipped.
                    if (clone != null)
                    {
                        CombatLog.instance.CreateLogEntryForResurrection(clone, -1);
                        // The summon shows the attack's hit animation and colours only when its
                        // type is positive.
                        if (attack.HitAnimationType > 0)
                        {
                            clone.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                        }
                        // Uses the character's own AI difficulty when it is positive, otherwise
                        // falls back to 0.5.
                        if (clone.CharacterDetails.AIDifficulty > 0f)
                        {
                            clone.AIDifficulty = clone.CharacterDetails.AIDifficulty;
                        }
                        else
                        {
                            clone.AIDifficulty = 0.5f;
                        }
                    }
                }
            }

            if (afterAction == SkillSpecialInteraction.CreateSpecter)
            {
                int team = attack.AttackingUnit.Team;
                Vector2Int summonLocation = attack.LocationBasedTargeting ? attack.SpecialLocation : Vector2Int.RoundToInt(attack.TargetUnit.transform.position);
                for (int i = 0; i < attack.BasedOnSkill.SpecialEffectStrength; i++)
                {
                    float hpFraction;
                    // This checks the skill's SpecialInteractions, not the attack's after-action
                    // list. With AlternativeInteraction, specters get a near-zero HP fraction.
                    if (attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.AlternativeInteraction))
                    {
                        hpFraction = 0.0001f;
                    }
                    else
                    {
                        // Otherwise the HP fraction is TempValueForSpecialEffects as a percentage.
                        // For example, 40 gives 0.4.
                        hpFraction = attack.TempValueForSpecialEffects / 100f;
                    }
                    Unit specter = UnitBattleManager.instance.SummonSpecterOfUnit(attack.TargetUnit, team, summonLocation, attack.AttackingUnit.CharacterDetails, hpFraction);
                    if (specter != null)
                    {
                        // Refreshes the HP bar and, if present, the turn-order portrait so they
                        // show the reduced HP.
                        specter.UpdateHPBarAboveUnit();
                        if (specter.TurnOrderPortrait != null)
                        {
                            specter.TurnOrderPortrait.UpdateHPMPDetails();
                        }
                        CombatLog.instance.CreateLogEntryForResurrection(specter, -1);
                        if (attack.HitAnimationType > 0)
                        {
                            specter.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                        }
                        if (specter.CharacterDetails.AIDifficulty > 0f)
                        {
                            specter.AIDifficulty = specter.CharacterDetails.AIDifficulty;
                        }
                        else
                        {
                            specter.AIDifficulty = 0.5f;
                        }
                    }
                }
            }

            if (afterAction == SkillSpecialInteraction.Create1HPFriendlySpecterOfTarget)
            {
                int team = attack.AttackingUnit.Team;
                Vector2Int summonLocation = attack.LocationBasedTargeting ? attack.SpecialLocation : Vector2Int.RoundToInt(attack.TargetUnit.transform.position);
                // Summons a single specter with the same near-zero HP fraction used by the
                // alternative specter case, ignoring the skill strength.
                Unit specter = UnitBattleManager.instance.SummonSpecterOfUnit(attack.TargetUnit, team, summonLocation, attack.AttackingUnit.CharacterDetails, 0.0001f);
                if (specter != null)
                {
                    specter.UpdateHPBarAboveUnit();
                    if (specter.TurnOrderPortrait != null)
                    {
                        specter.TurnOrderPortrait.UpdateHPMPDetails();
                    }
                    CombatLog.instance.CreateLogEntryForResurrection(specter, -1);
                    if (attack.HitAnimationType > 0)
                    {
                        specter.ShowHitAnimation(attack.HitAnimationType, attack.BasedOnSkill.VFXBasicColor, attack.BasedOnSkill.VFXAddColorLevel, attack.BasedOnSkill.VFXAddColor);
                    }
                    if (specter.CharacterDetails.AIDifficulty > 0f)
                    {
                        specter.AIDifficulty = specter.CharacterDetails.AIDifficulty;
                    }
                    else
                    {
                        specter.AIDifficulty = 0.5f;
                    }
                }
            }

            if (afterAction == SkillSpecialInteraction.AfterEffect_Buff)
            {
                // Uses the skill's own buff unless its ID marks a random pick.
                Buff buffToApply = attack.BasedOnSkill.CausesBuffOnTarget;
                //-1 and -2 stand for a random buff or a random debuff
                if (buffToApply.ID == -1)
                {
                    buffToApply = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                }
                else if (buffToApply.ID == -2)
                {
                    buffToApply = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff(false);
                }
                // Applies with the buff's default duration. The log entry is written only when
                // ApplyBuff returns true.
                if (attack.TargetUnit.ApplyBuff(buffToApply, attack.AttackingUnit.CharacterDetails, buffToApply.DefaultDuration, false, false, null))
                {
                    CombatLog.instance.CreateLogEntryForApplyBuff(null, null, attack.TargetUnit, buffToApply, -1);
                }
            }

            if (afterAction == SkillSpecialInteraction.AfterEffect_AttackerHealsFor10)
            {
                // A flat heal of 10 before clamping. Zero after clamping still calls AdjustHP but
                // shows no animation.
                int healAmount = attack.AttackingUnit.ClampHealingAmount(10);
                attack.AttackingUnit.AdjustHP(healAmount, attack.AttackingUnit.CharacterDetails, -1, false);
                if (healAmount > 0)
                {
                    attack.AttackingUnit.ShowHitAnimation(102, null, 0f, null);
                }
            }

            if (afterAction == SkillSpecialInteraction.AfterEffect_AttackerGainsBuff)
            {
                // Gives the attacker a random non-dramatic buff with duration -1. Unlike the
                // target buff branch, it is logged whatever ApplyBuff returns.
                Buff randomBuff = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                attack.AttackingUnit.ApplyBuff(randomBuff, attack.AttackingUnit.CharacterDetails, -1, false, false, null);
                CombatLog.instance.CreateLogEntryForApplyBuff(attack.AttackingUnit, null, attack.AttackingUnit, randomBuff, -1);
            }
        }

        // Runs only after every entry, including any spread waits, so the attack counts as an
        // important animation until all effects have played.
        AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Attack);
    }

    /// <summary>
    /// Waits the given seconds of scaled game time, then invokes the callback. It must be run with
    /// StartCoroutine.
    /// </summary>
    public IEnumerator DelayedStart(float delay, UnityAction onDelayFinished)
    {
        yield return new WaitForSeconds(delay);
        onDelayFinished();
    }

    //the attacker steps forward, then returns to where it started
    public void StepAttackerBack(Unit Attacker, Vector2 AttackerStartLocation, TweenCallback onStepStart, TweenCallback onStepComplete)
    {
        // onStepStart fires when the sequence starts. After a 0.05 second pause, the attacker
        // tweens to its start location over the melee duration, then onStepComplete fires.
        DOTween.Sequence().OnStart(onStepStart).AppendInterval(0.05f).Append(Attacker.transform.DOMove(AttackerStartLocation, GlobalVariables.MeleeAttackDuration)).OnComplete(onStepComplete);
    }

    public void OnMissileArrived(TrailRenderer MissileTrail, SpriteRenderer Missile, UnityAction onMissileHit)
    {
        // The hit callback runs first, then the Missile animation entry is cleared. The sprite
        // goes back to the pool later.
        onMissileHit();
        AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Missile);
        StartCoroutine(ReturnMissileToPool(MissileTrail, Missile));
    }

    private IEnumerator ReturnMissileToPool(TrailRenderer MissileTrail, SpriteRenderer Missile)
    {
        //let the trail finish before the missile is put away
        yield return new WaitForSeconds(MissileTrail.time);
        // After waiting out the trail's lifetime so it can fade, the sprite stops emitting and
        // moves off screen before it is enqueued for reuse.
        MissileTrail.emitting = false;
        Missile.transform.position = new Vector2(-99f, -99f);
        MissilePool.Enqueue(Missile);
    }

    /// <summary>
    /// Aims a pooled beam sprite from attacker to defender and grows it to full length at
    /// scaleSpeed. It then holds the beam for duration seconds, optionally re-aiming each frame. If
    /// WaitUntilAnimationIsGone is set, it keeps the beam up to 10 seconds more while that
    /// animation is ongoing. Finally it resets and pools the beam and may invoke the completion
    /// callback.
    /// </summary>
    private IEnumerator GrowAndShrinkBeam(Unit Attacker, Unit Defender, float scaleSpeed, float duration, SpriteRenderer Beam, BeamShot attack, bool UpdateAngleAndDistance, UnityAction callbackOnCompletion = null)
    {
        float distance = Vector2.Distance(Attacker.transform.position, Defender.transform.position);
        // Converts world distance into sprite length by dividing by the y scale. For example,
        // distance 3 at scale 0.5 needs a size of 6.
        float beamTargetDistance = distance / Beam.transform.localScale.y;

        Beam.transform.position = Attacker.transform.position;

        var vectorToTarget = Defender.transform.position - Beam.transform.position;
        // Adding 270 degrees to the Atan2 angle turns the sprite's local up axis, along which its
        // height grows, toward the defender.
        var angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg + 270;
        Quaternion q = Quaternion.AngleAxis(angle, Vector3.forward);
        Beam.transform.rotation = q;

        Animator BeamAnimator = Beam.gameObject.GetComponentInChildren<Animator>();
        Material BeamMaterial = Beam.GetComponentInChildren<SpriteRenderer>().material;

        // The grow phase advances t by scaleSpeed per second. For example, scaleSpeed 4 reaches
        // full length in about 0.25 seconds.
        float t = 0;
        while (t<1)
        {
            //if the unit moved, we need to adjust the angle + the start + end locations of the beam and which it points in
            if (UpdateAngleAndDistance)
            { 
                // Recomputes length, origin and rotation each frame so the beam follows units that
                // move.
                distance = Vector2.Distance(Attacker.transform.position, Defender.transform.position);
                beamTargetDistance = distance / Beam.transform.localScale.y;

                Beam.transform.position = Attacker.transform.position;

                vectorToTarget = Defender.transform.position - Beam.transform.position;
                angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg + 270;
                q = Quaternion.AngleAxis(angle, Vector3.forward);
                Beam.transform.rotation = q;
            }
           
            // Width stays 0.1 while the length interpolates from 0 to the target length.
            Beam.size = Vector2.Lerp(new Vector2(0.1f, 0f), new Vector2(0.1f, beamTargetDistance), t);
            yield return null;
            t += Time.deltaTime * scaleSpeed;
        }

        //if updating the angle + distance, at this point, wait the duration. 
        if (UpdateAngleAndDistance)
        {
            // In tracking mode the hold is timed frame by frame, so the beam can keep re-aiming
            // for the whole duration.
            t = 0;
            while (t < duration)
            {
                distance = Vector2.Distance(Attacker.transform.position, Defender.transform.position);
                beamTargetDistance = distance / Beam.transform.localScale.y;

                Beam.transform.position = Attacker.transform.position;

                vectorToTarget = Defender.transform.position - Beam.transform.position;
                angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg + 270;
                q = Quaternion.AngleAxis(angle, Vector3.forward);
                Beam.transform.rotation = q;

                Beam.size = new Vector2(0.1f, beamTargetDistance);
                yield return null;
                t += Time.deltaTime;
            }
        }
        else
        {
            // In static mode the beam is fixed at its last computed length and held with a plain
            // wait.
            Beam.size = new Vector2(0.1f, beamTargetDistance);
            yield return new WaitForSeconds(duration);
        }

        //if a certain animation should play out first, keep the beam until that animation is gone
        if(attack.WaitUntilAnimationIsGone != null)
        {

            //duration counter in case something should stay here indefinitely
            if (UpdateAngleAndDistance)
            {
                t = 0;
                // Waits at most 10 seconds and leaves early once the named animation is no longer
                // ongoing.
                while (t < 10)
                {
                    if (AnimationController.instance.OngoingAnimations.Contains(attack.WaitUntilAnimationIsGone.Value) == false)
                    {
                        t = 10;
                        break;
                    }
                    distance = Vector2.Distance(Attacker.transform.position, Defender.transform.position);
                    beamTargetDistance = distance / Beam.transform.localScale.y;

                    Beam.transform.position = Attacker.transform.position;

                    vectorToTarget = Defender.transform.position - Beam.transform.position;
                    angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg + 270;
                    q = Quaternion.AngleAxis(angle, Vector3.forward);
                    Beam.transform.rotation = q;

                    Beam.size = new Vector2(0.1f, beamTargetDistance);
                    yield return null;
                    t += Time.deltaTime;
                }
            }
            else
            {
                Beam.size = new Vector2(0.1f, beamTargetDistance);

                t = 0;
                while (t < 10)
                {
                    if (AnimationController.instance.OngoingAnimations.Contains(attack.WaitUntilAnimationIsGone.Value) == false)
                    {
                        t = 10;
                        break;
                    }
                    yield return null;
                    t += Time.deltaTime;
                }
            }
        }

        // Resets the animator state and stops the UV scroll so a reused beam starts idle.
        BeamAnimator.SetInteger("AnimationID", 0);
        BeamMaterial.SetVector(this.UVScrollSpeedInt, new Vector2(0f, 0f));

        // Parked off screen with zero length before being queued for the next beam.
        Beam.transform.position = new Vector2(-99f, -99f);
        Beam.size = new Vector2(0.1f, 0f);
        BeamPool.Enqueue(Beam);

        //if we want to process the attack's after actions only after the animation is finished, do that at the end
        if (attack.ProcessActionsAfterAnimationIsFinished)
        {
            // The callback is invoked without a null check, so one must be given whenever this
            // flag is set.
            callbackOnCompletion();
        }
    }
}
