/*
 * Holds the state of a single attack and splits its handling among three step objects that all
 * read and write that one state. AttackRun fills in defaults and links each step back to itself.
 * AttackStep gives every step the same view of the run, plus shortcuts into the other steps, so a
 * step hands control on by calling its own members. MissileFlight, BeamShot and ChargeRun carry
 * the values of one animation and pass the animation step's methods on as the callbacks that
 * continue the attack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// ReSharper disable once CheckNamespace

public partial class AttackManager : MonoBehaviour
{
    /// <summary>
    /// One attack's state, made by HandleAttack. Its three steps reach the attack and the shared
    /// values (damage, knockback bonus, log flag) through it.
    /// </summary>
    private sealed class AttackRun
    {
        internal readonly AttackManager manager;
        internal readonly AttackDetails attack;
        internal bool PreActionPhase;
        /// <summary>
        /// Writable through any step, so damage changed by one step is what the later steps apply.
        /// </summary>
        internal int DamageToBeDone;
        internal int BonusDistanceToKB;
        /// <summary>
        /// Buffs collected during the attack; steps add to this list rather than replace it.
        /// </summary>
        internal List<Buff> AttachTheseToTarget;
        internal UnityAction CallThisAfterDamage;
        internal bool CombatLogCreated;
        internal readonly Func<int, int> CalculateCrit;
        internal readonly AttackProcess Process = new AttackProcess();
        internal readonly AttackResolution Resolution = new AttackResolution();
        internal readonly AttackAnimationContext Animation = new AttackAnimationContext();

        internal AttackRun(AttackManager manager, AttackDetails attack, bool PreActionPhase = false, int DamageToBeDone = 0, int BonusDistanceToKB = 0,
            List<Buff> AttachTheseToTarget = null, UnityAction CallThisAfterDamage = null, bool CombatLogCreated = false, Func<int, int> CalculateCrit = null)
        {
            this.manager = manager;
            this.attack = attack;
            this.PreActionPhase = PreActionPhase;
            this.DamageToBeDone = DamageToBeDone;
            this.BonusDistanceToKB = BonusDistanceToKB;
            // A null list becomes a fresh empty one, so steps can add buffs without a null check.
            this.AttachTheseToTarget = AttachTheseToTarget ?? new List<Buff>();
            this.CallThisAfterDamage = CallThisAfterDamage;
            this.CombatLogCreated = CombatLogCreated;
            // Without a crit function, damage passes through unchanged: 12 stays 12.
            this.CalculateCrit = CalculateCrit ?? (damage => damage);
            // Every step reaches the run's values and the other steps through its run field, so
            // this must be set before any step method runs.
            Process.run = Resolution.run = Animation.run = this;
        }
    }

    /// <summary>
    /// What AttackProcess, AttackResolution and AttackAnimationContext share: the run's values and
    /// the steps they call each other by.
    /// </summary>
    private abstract class AttackStep
    {
        /// <summary>
        /// Set only by the AttackRun constructor; every member below reads through it.
        /// </summary>
        internal AttackRun run;

        internal AttackManager manager => run.manager;
        internal AttackDetails attack => run.attack;
        internal bool PreActionPhase => run.PreActionPhase;
        /// <summary>
        /// A setter here writes into the shared run, so the other two steps see the new value.
        /// </summary>
        internal int DamageToBeDone { get => run.DamageToBeDone; set => run.DamageToBeDone = value; }
        internal int BonusDistanceToKB => run.BonusDistanceToKB;
        internal List<Buff> AttachTheseToTarget => run.AttachTheseToTarget;
        internal UnityAction CallThisAfterDamage => run.CallThisAfterDamage;
        /// <summary>
        /// Shared so that a log entry made by one step is not made again by another.
        /// </summary>
        internal bool CombatLogCreated { get => run.CombatLogCreated; set => run.CombatLogCreated = value; }

        // Applies the crit multiplier when the attack crits.
        internal int CalculateCrit(int damage) => run.CalculateCrit(damage);
        /// <summary>
        /// Always goes to the run's animation step, whichever step calls it.
        /// </summary>
        internal void KnockbackForCollision(int KnockbackAmountWithAdditions) => run.Animation.ApplyKnockbackToAnotherEnemy(KnockbackAmountWithAdditions);
        // The skill's interactions after the hit; they go on to AfterSpecialInteractionStep.
        internal void SpecialInteractionStep() => run.Process.HandleSpecialSkillInteraction();
        internal void AfterSpecialInteractionStep() => run.Resolution.ProcessResultOfAttack();
        /// <summary>
        /// Uses this run's resolution step, so the copy is built from this run's attack.
        /// </summary>
        internal AttackDetails CreateAttack() => run.Resolution.MakeTornadoCopyAttack();
        // Hit sounds and effects, then the interactions and the result.
        internal void ApplyAttackResults() => run.Resolution.ProcessHitRelatedThings(run.Resolution.ContinueAfterHit);
        /// <summary>
        /// Runs the action at once on the caller's stack, with no waiting.
        /// </summary>
        internal void RunWhenReady(UnityAction action) => action();
    }

    private sealed partial class AttackProcess : AttackStep { }
    private sealed partial class AttackResolution : AttackStep { }
    private sealed partial class AttackAnimationContext : AttackStep { }

    // A sub-attack copy of the given attack, with its own after-action list.
    private AttackDetails CloneAttackDetails(AttackDetails source) => new AttackRun(this, source).Resolution.MakeTornadoCopyAttack();

    /// <summary>
    /// Bundles one missile's sprite, trail and animation step; on arrival all three go to the
    /// manager, with ApplyAttackResults as the follow-up.
    /// </summary>
    private sealed class MissileFlight
    {
        internal AttackAnimationContext Context;
        internal SpriteRenderer Missile;
        internal TrailRenderer MissileTrail;

        internal void OnMissileArrived()
        {
            Context.manager.OnMissileArrived(MissileTrail, Missile, Context.ApplyAttackResults);
        }
    }

    /// <summary>
    /// Values of one beam shot; AnimateBeam passes the object itself to GrowAndShrinkBeam, so its
    /// distance, angle and rotation fields are on hand there.
    /// </summary>
    private sealed class BeamShot
    {
        internal AttackAnimationContext Context;
        internal Unit Attacker;
        internal Unit Defender;
        internal bool UpdateAngleAndDistance;
        internal bool ProcessActionsAfterAnimationIsFinished;
        internal AnimationType? WaitUntilAnimationIsGone;
        internal SpriteRenderer Beam;
        internal Material BeamMaterial;
        internal Animator BeamAnimator;
        internal float distance;
        internal float beamTargetDistance;
        internal float angle;
        internal Vector3 vectorToTarget;
        internal Quaternion q;

        /// <summary>
        /// Hands FinishMissileAnimation of this shot's animation step to GrowAndShrinkBeam as its
        /// last argument.
        /// </summary>
        internal IEnumerator AnimateBeam(float speed, float duration)
        {
            return Context.manager.GrowAndShrinkBeam(Attacker, Defender, speed, duration, Beam, this, UpdateAngleAndDistance, Context.FinishMissileAnimation);
        }
    }

    /// <summary>
    /// Values of one charge dash, read when its sounds play and when it ends.
    /// </summary>
    private sealed class ChargeRun
    {
        internal AttackAnimationContext Context;
        internal Unit Attacker;
        internal Vector2Int ChargeEndPosition;
        internal int TilesPassedCount;
        internal float ChargeDuration;
        internal Coroutine ActiveChargeSounds;

        // One step sound for each passed tile, spread over the dash.
        internal IEnumerator PlayChargeSounds()
        {
            // With TilesPassedCount 0 the loop body never runs, so the division is never reached;
            // 4 tiles over a 1 s dash play a step every 0.25 s.
            for (int i = 0; i < TilesPassedCount; i++)
            {
                AudioManager.instance.PlayEffect("Movement_Normal");
                yield return new WaitForSeconds(ChargeDuration / TilesPassedCount);
            }
        }

        // The hit lands as the attacker steps back onto the tile before the defender.
        internal void OnChargeFinished()
        {
            // Cuts the step sounds short if the dash ends before they do; the handle itself is
            // left set.
            if (ActiveChargeSounds != null)
                Context.manager.StopCoroutine(ActiveChargeSounds);
            // ResolveChargeHit and FinishChargeMove go to StepAttackerBack as its two callbacks.
            Context.manager.StepAttackerBack(Attacker, ChargeEndPosition, Context.ResolveChargeHit, Context.FinishChargeMove);
        }
    }
}
