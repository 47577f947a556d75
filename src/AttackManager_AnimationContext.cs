/*
 * Plays the visual side of an attack (a flying missile, a stretching beam or a melee charge) and
 * connects each one to the moment attack results are applied. Each Show method builds a small
 * helper object (MissileFlight, BeamShot or ChargeRun) that points back to this context, reads its
 * tuning from attack.ShowMissileAnimationType, and starts a DOTween tween or a coroutine on the
 * manager. While an animation runs, an entry is kept in AnimationController's important animation
 * list. FinishMissileAnimation and FinishIndirectMove remove that entry only after results or
 * post-move activities have run. ApplyKnockbackToAnotherEnemy pushes a random other enemy when the
 * attacker has the matching speciality.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;
using Vector2Int = UnityEngine.Vector2Int;

public partial class AttackManager : MonoBehaviour
{
    private sealed partial class AttackAnimationContext
    {
        /// <summary>
        /// Launches one pooled missile toward TargetLocation. The flight time grows with distance;
        /// for example, 4 tiles at type 4 gives 4 × DefaultMissileTravelDurationPerTile × 0.25 ×
        /// 1.3. Arrival is handed to flight.OnMissileArrived.
        /// </summary>
        internal void ShowMissile(Vector2 StartLocation, Vector2 TargetLocation)
        {
            MissileFlight flight = new MissileFlight();
            flight.Context = this;
            flight.Missile = manager.MissilePool.Dequeue();
            float travelDurationMultiplier = 0.25f;
            flight.Missile.color = attack.MissileColor;
            flight.Missile.GetComponent<TrailRenderer>().material.SetColor(manager.MissileMaterialAddColorProperty, attack.MissileColor);
            // The distance is measured before the type 10/11 swap, but the swap doesn't change it
            // because distance is symmetric.
            float travelDistance = Vector2.Distance(StartLocation, TargetLocation);
            flight.MissileTrail = flight.Missile.GetComponent<TrailRenderer>();
            float trailTime = 0.2f;
            float trailWidth = 0.5f;

            // The animation type picks the sprite, trail width and time, and speed factor.
            // Unlisted types fall back to Missile1 with width 0.5, trail time 0.2 and a multiplier
            // of 0.25.
            switch (attack.ShowMissileAnimationType)
            {
                case 1:
                    flight.Missile.sprite = manager.Missile1;
                    break;
                case 2:
                    flight.Missile.sprite = manager.Missile1;
                    trailWidth = 1f;
                    break;
                case 3:
                    flight.Missile.sprite = manager.Missile1;
                    trailWidth = 2f;
                    break;
                case 4:
                    flight.Missile.sprite = manager.Missile1;
                    travelDurationMultiplier *= 1.3f;
                    trailWidth = 3f;
                    break;
                case 10:
                {
                    //The missile flies back from the target to the start
                    flight.Missile.sprite = manager.Missile1;
                    // Swapping the ends makes the missile fly from the target back to the start
                    // over the same distance.
                    Vector2 swap = StartLocation;
                    StartLocation = TargetLocation;
                    TargetLocation = swap;
                    break;
                }
                case 11:
                {
                    flight.Missile.sprite = manager.Missile1;
                    Vector2 swap = StartLocation;
                    StartLocation = TargetLocation;
                    TargetLocation = swap;
                    travelDurationMultiplier *= 1.5f;
                    break;
                }
                case 20:
                    flight.Missile.sprite = manager.Missile2;
                    trailTime = 0.1f;
                    travelDurationMultiplier *= 1.3f;
                    trailWidth = 2f;
                    break;
                case 21:
                    flight.Missile.sprite = manager.Missile2;
                    trailTime = 0.1f;
                    travelDurationMultiplier *= 1.3f;
                    trailWidth = 1f;
                    break;
                default:
                    flight.Missile.sprite = manager.Missile1;
                    break;
            }

            flight.MissileTrail.widthMultiplier = trailWidth;
            flight.MissileTrail.time = trailTime;
            // Emission is turned off, the missile is moved, the trail is cleared and emission is
            // turned back on. Without this, the trail would draw a streak from wherever the pooled
            // missile last stood to the new start.
            flight.MissileTrail.emitting = false;
            flight.Missile.transform.position = StartLocation;
            flight.MissileTrail.Clear();
            flight.MissileTrail.emitting = true;

            Vector3 vectorToTarget = (Vector3)TargetLocation - flight.Missile.transform.position;
            // Atan2 gives the angle in degrees about the z axis, so the sprite's +x axis faces the
            // target. For example, a target straight above gives 90°.
            Quaternion rotation = Quaternion.AngleAxis(Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg, Vector3.forward);
            flight.Missile.transform.rotation = rotation;

            // The linear ease keeps the speed constant. The Missile entry is added to the
            // important list when the tween starts, not right away.
            flight.Missile.transform.DOMove(TargetLocation, travelDistance * GlobalVariables.DefaultMissileTravelDurationPerTile * travelDurationMultiplier)
                .SetEase(Ease.Linear)
                .OnStart(() => AnimationController.instance.AddToImportantAnimationList(AnimationType.Missile))
                .OnComplete(flight.OnMissileArrived);
        }

        /// <summary>
        /// Shows a pooled beam sprite from Attacker to Defender. Its growth is driven by
        /// shot.AnimateBeam with a speed and duration chosen by animation type.
        /// </summary>
        internal void ShowBeam(Unit Attacker, Unit Defender)
        {
            BeamShot shot = new BeamShot();
            shot.Context = this;
            shot.Attacker = Attacker;
            shot.Defender = Defender;
            // These defaults apply to types 150, 151 and unlisted types: no delayed result
            // coroutine is started here for them, and the angle and distance are not updated.
            float beamSpeed = 0f;
            float beamDuration = 0f;
            shot.UpdateAngleAndDistance = false;
            shot.ProcessActionsAfterAnimationIsFinished = true;
            float processActionsDelay = 0f;
            shot.WaitUntilAnimationIsGone = null;
            shot.Beam = manager.BeamPool.Dequeue();
            shot.BeamMaterial = shot.Beam.material;

            switch (attack.ShowMissileAnimationType)
            {
                case 100:
                    beamSpeed = 5f;
                    beamDuration = 0.8f;
                    shot.UpdateAngleAndDistance = true;
                    shot.ProcessActionsAfterAnimationIsFinished = false;
                    processActionsDelay = 0.5f;
                    break;
                case 110:
                    beamSpeed = 4.5f;
                    beamDuration = 0.5f;
                    shot.UpdateAngleAndDistance = true;
                    shot.ProcessActionsAfterAnimationIsFinished = false;
                    processActionsDelay = 0.5f;
                    shot.WaitUntilAnimationIsGone = AnimationType.Knockback;
                    break;
                case 115:
                    beamSpeed = 4.5f;
                    beamDuration = 0.5f;
                    shot.UpdateAngleAndDistance = true;
                    shot.ProcessActionsAfterAnimationIsFinished = false;
                    processActionsDelay = 0.5f;
                    shot.WaitUntilAnimationIsGone = AnimationType.Knockback;
                    // Type 115 also scrolls the beam material's UVs vertically at 1.5.
                    shot.BeamMaterial.SetVector(manager.UVScrollSpeedInt, new Vector2(0f, 1.5f));
                    break;
                case 150:
                    beamSpeed = 18f;
                    beamDuration = 0.18f;
                    break;
                case 151:
                    beamSpeed = 18f;
                    beamDuration = 0.35f;
                    break;
                default:
                    beamSpeed = 18f;
                    beamDuration = 0.18f;
                    break;
            }

            shot.Beam.color = attack.MissileColor;
            shot.distance = Vector2.Distance(shot.Attacker.transform.position, shot.Defender.transform.position);
            // The sprite size is in local units, so the world distance is divided by the y scale.
            // For example, a distance of 3 with a y scale of 0.5 gives a target length of 6.
            shot.beamTargetDistance = shot.distance / shot.Beam.transform.localScale.y;
            // The beam starts 0.1 wide and 0 long at the attacker, collapsed until AnimateBeam
            // grows it.
            shot.Beam.size = new Vector2(0.1f, 0f);
            shot.Beam.transform.position = shot.Attacker.transform.position;
            shot.vectorToTarget = shot.Defender.transform.position - shot.Beam.transform.position;
            // The +270° offset (equal to -90°) turns the sprite's local +y axis onto the Atan2
            // direction. For a target to the right, 0 + 270 points local +y along world +x.
            shot.angle = Mathf.Atan2(shot.vectorToTarget.y, shot.vectorToTarget.x) * Mathf.Rad2Deg + 270f;
            shot.q = Quaternion.AngleAxis(shot.angle, Vector3.forward);
            shot.Beam.transform.rotation = shot.q;
            shot.BeamAnimator = shot.Beam.GetComponent<Animator>();
            // The animator gets the raw type id as AnimationID.
            shot.BeamAnimator.SetInteger("AnimationID", attack.ShowMissileAnimationType);
            // Unlike the missile, the beam adds its Missile entry immediately, not on tween start.
            AnimationController.instance.AddToImportantAnimationList(AnimationType.Missile);

            // For types 100, 110 and 115, results are applied after processActionsDelay seconds
            // while the beam is still animating.
            if (!shot.ProcessActionsAfterAnimationIsFinished)
                manager.StartCoroutine(ProcessActionsAfterDelay(processActionsDelay));

            manager.StartCoroutine(shot.AnimateBeam(beamSpeed, beamDuration));
        }

        /// <summary>
        /// Waits the given number of seconds, then passes FinishMissileAnimation to RunWhenReady.
        /// </summary>
        internal IEnumerator ProcessActionsAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            RunWhenReady(new UnityAction(FinishMissileAnimation));
        }

        /// <summary>
        /// Results are applied before the Missile entry is removed, so the important list stays
        /// non-empty while they run.
        /// </summary>
        internal void FinishMissileAnimation()
        {
            ApplyAttackResults();
            AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Missile);
        }

        /// <summary>
        /// Moves the attacker toward the defender and stops just short of it. The duration depends
        /// on how many tiles lie between them.
        /// </summary>
        internal void ShowCharge(Unit Attacker, Unit Defender)
        {
            ChargeRun charge = new ChargeRun();
            charge.Context = this;
            charge.Attacker = Attacker;
            Vector2Int attackerTile = Vector2Int.RoundToInt(charge.Attacker.transform.position);
            Vector2Int defenderTile = Vector2Int.RoundToInt(Defender.transform.position);
            Vector2 chargeDirection = ((Vector2)defenderTile - (Vector2)attackerTile).normalized;
            // The attacker stops 0.51 tiles before the defender's centre. For example, with the
            // attacker at (0,0) and the defender at (3,0), the direction is (1,0), the target is
            // (2.49,0) and ChargeEndPosition is (2,0).
            Vector2 chargeTargetPosition = (Vector2)defenderTile + -0.51f * chargeDirection;
            charge.ChargeEndPosition = Vector2Int.RoundToInt((Vector2)defenderTile - chargeDirection);

            List<Vector2Int> passedTiles = new List<Vector2Int>();
            int tileDistBetweenBothUnits = Mathf.RoundToInt(Vector2.Distance(charge.Attacker.transform.position, Defender.transform.position));

            bool isDiagonal = false;
            // Any direction with both components non-zero counts as diagonal. The 1.41 factor
            // approximates √2 for the longer path.
            if (chargeDirection.x != 0f && chargeDirection.y != 0f)
                isDiagonal = true;

            float diagonalMultiplier = 1f;
            if (isDiagonal)
                diagonalMultiplier = 1.41f;

            if (tileDistBetweenBothUnits > 1)
            {
                // The loop adds one tile per step, so the count is the rounded distance minus one,
                // and zero for adjacent units.
                for (int i = 1; i < tileDistBetweenBothUnits; i++)
                {
                    Vector2Int passedTile = defenderTile + Vector2Int.RoundToInt(chargeDirection * i);
                    passedTiles.Add(passedTile);
                }
            }

            charge.TilesPassedCount = passedTiles.Count;
            float tileMoveDuration = GlobalVariables.MovementAnimationDuration * 1.2f;
            float speedupPerTile = tileMoveDuration * 0.11f;
            float totalSpeedup = 0f;
            // The i-th passed tile saves i × speedupPerTile, capped at one tile's time. With M =
            // MovementAnimationDuration and 2 tiles, the saving is 0.132M + 0.264M = 0.396M,
            // leaving 2.4M − 0.396M = 2.004M before the diagonal factor.
            for (int i = 1; i <= charge.TilesPassedCount; i++)
                totalSpeedup += Mathf.Clamp(speedupPerTile + (i - 1) * speedupPerTile, 0f, tileMoveDuration);

            // The result is clamped to 0.15–1 seconds, so adjacent units (0 tiles) still get a
            // 0.15 s charge.
            charge.ChargeDuration = Mathf.Clamp((tileMoveDuration * charge.TilesPassedCount - totalSpeedup) * diagonalMultiplier, 0.15f, 1f);
            // The coroutine handle is kept on the ChargeRun.
            charge.ActiveChargeSounds = manager.StartCoroutine(charge.PlayChargeSounds());

            // The Attack entry is added when the tween starts. OnChargeFinished takes over on
            // completion.
            charge.Attacker.transform.DOMove(chargeTargetPosition, charge.ChargeDuration)
                .OnStart(() => AnimationController.instance.AddToImportantAnimationList(AnimationType.Attack))
                .OnComplete(charge.OnChargeFinished);
        }

        internal void ResolveChargeHit()
        {
            ApplyAttackResults();
        }

        internal void FinishChargeMove()
        {
            FinishIndirectMove();
        }

        /// <summary>
        /// Runs the attacker's post-move activities, then removes the Attack entry added when the
        /// charge tween started.
        /// </summary>
        internal void FinishIndirectMove()
        {
            UnitBattleManager.instance.AfterIndirectMoveActivities(attack.AttackingUnit);
            AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Attack);
        }

        /// <summary>
        /// Applies only when the attacker has NormalKBAppliedToAnotherEnemy, the target exists, is
        /// not an object, and the attack is a melee skill.
        /// </summary>
        internal void ApplyKnockbackToAnotherEnemy(int KnockbackAmountWithAdditions)
        {
            if (attack.AttackingUnit && attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.NormalKBAppliedToAnotherEnemy)
                && attack.TargetUnit && !attack.TargetUnit.Object && attack.MeleeSkill)
            {
                List<Unit> otherEnemies = new List<Unit>();
                foreach (Unit unit in UnitBattleManager.instance.AliveUnitsInGame)
                {
                    // Candidates are living non-object units on a team other than the attacker's,
                    // excluding the current target.
                    if (!unit.Dead && !unit.Object && unit.Team != attack.AttackingUnit.Team && unit != attack.TargetUnit)
                        otherEnemies.Add(unit);
                }

                if (otherEnemies.Count > 0)
                {
                    // The integer overload of Random.Range excludes its maximum, so any list index
                    // can be picked.
                    Unit knockedUnit = otherEnemies[Random.Range(0, otherEnemies.Count)];
                    // The direction points from the target toward the attacker's start, clamped to
                    // −1..1 on each axis. For example, a start of (5,2) and a target of (2,2) give
                    // (3,0), which becomes (1,0), and the chosen unit is pushed toward its rounded
                    // tile plus (1,0).
                    Vector2Int knockbackDirection = attack.AttackerStartLocation - Vector2Int.RoundToInt(attack.TargetUnit.transform.position);
                    knockbackDirection = new Vector2Int(Mathf.Clamp(knockbackDirection.x, -1, 1), Mathf.Clamp(knockbackDirection.y, -1, 1));
                    knockedUnit.ShowHitAnimation(8);
                    UnitBattleManager.instance.ShowKnockbackAnimation(attack.AttackingUnit, knockedUnit, KnockbackAmountWithAdditions,
                        (Vector2)(Vector2Int.RoundToInt(knockedUnit.transform.position) + knockbackDirection), false, false);
                }
            }
        }
    }
}
