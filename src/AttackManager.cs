/*
 * Resolves one attack between battle units and keeps pools of missile, beam and free-form effect
 * objects. HandleAttack works out crit, knockback and on-melee debuffs in local variables, then,
 * after an optional crit pause, picks one presentation path: melee lunge, beam, missile, charge or
 * immediate damage. Each step wraps the current locals in a new AttackRun and hands off to its
 * Process, Resolution or Animation part. Awake must run before other code uses
 * AttackManager.instance, and Start must fill the pools before PlayAnimationAtLocation can draw
 * from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public partial class AttackManager : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; only the first manager to wake keeps it.
    /// </summary>
    public static AttackManager instance;

    public GameObject MissilePrefab;
    public GameObject BeamPrefab;
    public GameObject FreeformVFXPrefab;
    
    public Transform MissileParent;
    public Transform BeamParent;
    public Transform FreeformVFXParent;
    
    /// <summary>
    /// Filled in Start with 10 missiles, 10 beams and 50 effect objects, each parked at (-99,-99)
    /// under its parent transform.
    /// </summary>
    public Queue<SpriteRenderer> MissilePool = new Queue<SpriteRenderer>();
    public Queue<SpriteRenderer> BeamPool = new Queue<SpriteRenderer>();
    public Queue<Animator> FreeformVFXPool = new Queue<Animator>();
    
    /// <summary>
    /// Shader property ID for _AddColorColor, resolved once in Start.
    /// </summary>
    private int MissileMaterialAddColorProperty;
    
    /// <summary>
    /// Property IDs resolved in Start so PlayAnimationAtLocation can set material values without a
    /// string lookup each time.
    /// </summary>
    private int AddColorInt;
    private int AddColorColorInt;
    private int UVScrollSpeedInt;
    
    public Sprite Missile1;
    public Sprite Missile2;
    
    void Awake()
    {
        // A second manager destroys its whole GameObject and returns early, so instance keeps
        // pointing at the first one.
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of AttackManager");
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }

    void Start()
    {
        MissileMaterialAddColorProperty = Shader.PropertyToID("_AddColorColor");

        for (int i = 0; i < 10; i++)
        {
            GameObject NewMissile = Instantiate(MissilePrefab, new Vector2(-99, -99), Quaternion.identity);
            NewMissile.transform.SetParent(MissileParent);
            // Each pooled missile gets its own instantiated copy of the trail material, so
            // changing one trail does not change the prefab's shared material.
            Material NewMaterial = Instantiate(NewMissile.GetComponent<TrailRenderer>().material);
            NewMissile.GetComponent<TrailRenderer>().material = NewMaterial;
            MissilePool.Enqueue(NewMissile.GetComponent<SpriteRenderer>());
        }

        for (int i = 0; i < 10; i++)
        {
            GameObject NewBeam = Instantiate(BeamPrefab, new Vector2(-99, -99), Quaternion.identity);
            NewBeam.transform.SetParent(BeamParent);
            BeamPool.Enqueue(NewBeam.GetComponent<SpriteRenderer>());
        }

        // Once all 50 effect objects are in use, PlayAnimationAtLocation drops further requests.
        for (int i = 0; i < 50; i++)
        {
            GameObject NewVFX = Instantiate(FreeformVFXPrefab, new Vector2(-99, -99), Quaternion.identity);
            NewVFX.transform.SetParent(FreeformVFXParent);
            FreeformVFXPool.Enqueue(NewVFX.GetComponent<Animator>());
        }

        AddColorInt = Shader.PropertyToID("_AddColorFade");
        AddColorColorInt = Shader.PropertyToID("_AddColorColor");
        UVScrollSpeedInt = Shader.PropertyToID("_UVScrollSpeed");
    }

    public void HandleAttack(AttackDetails attack)
    {
        // Marks an attack animation as in progress; RemoveAttackFromImportantAnimations at the
        // bottom of the class removes that mark.
        AnimationController.instance.AddToImportantAnimationList(AnimationType.Attack);
        // Stays true only during the first CheckForStatusIncreasesBasedOnTiles call below, so that
        // step's AttackRun sees the pre-action phase and every later run sees false.
        bool PreActionPhase = true;
        int DamageToBeDone = 0;
        float DelayNeededBeforeDamage = 0;
        // Multipliers stack. For example, if the global multiplier were 2, BiggerCrits and
        // CritDamagePlus33 would give 2 × 1.5 × 1.33 = 3.99, so CalculateCrit would turn 10 damage
        // into 40.
        float CriticalHitMultiplier = GlobalVariables.CritMultiplier;
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.BiggerCrits))
        {
            CriticalHitMultiplier *= 1.5f;
        }
        int BonusDistanceToKB = 0;
        // Filled by the on-melee debuff specialities below and passed into every AttackRun.
        List<Buff> AttachTheseToTarget = new List<Buff>();
        UnityAction CallThisAfterDamage = null;

        bool CombatLogCreated = false;

        // Runs before everything else, so all later checks treat the attacker as the target.
        if (attack.BasedOnSkill && attack.BasedOnSkill.ExtraTargetingRules.Contains(SpecialTargetingRules.ForceTargetSelf))
        {
            attack.TargetUnit = attack.AttackingUnit;
        }
        
        //Set a random number for later use - to connect combat log entries.
        attack.RandomNumberForLog = UnityEngine.Random.Range(1, 1000000);
        // The random number keys this attack's log entries; no entry is reserved when logging is
        // fully omitted.
        if (attack.LoggingType != CombatLogType.OmitEverything)
        {
            CombatLog.instance.TryToReserveMainLogEntry(attack.RandomNumberForLog);
        }
        // Runs before damage, crit and knockback are worked out, so this run sees DamageToBeDone 0
        // and PreActionPhase true.
        CheckForStatusIncreasesBasedOnTiles();
        PreActionPhase = false;

        if (attack.AttackingUnit != null)
        {
            // Rounded grid position taken before any lunge or charge moves the attacker.
            attack.AttackerStartLocation = Vector2Int.RoundToInt(attack.AttackingUnit.transform.position);
            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CritDamagePlus33))
            {
                CriticalHitMultiplier *= 1.33f;
            }
            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KnockbackDistancePlus3))
            {
                BonusDistanceToKB += 3;
            }
            if (attack.MeleeSkill)
            {
                attack.AttackingUnit.CharacterDetails.ThisCharacterPerformedMeleeAttack();
            }
        }

        if (attack.TargetUnit != null)
        {
            // Pushing a barrel uses the attacker's knockback distance as the push, deals no
            // damage, hides the impact animation and logs only the knockback. The +5 bonus stays
            // in BonusDistanceToKB rather than being added to KnockbackAmount.
            if (attack.TargetUnit.ObjectType == ObjectUnit.Barrel && attack.CanPushBarrel)
            {
                //Only push and no damage, because it's a barrel.
                //This is actually pushing a barrel.
                if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Pushing0Turn))
                {
                    attack.ConsumesTurns = 0;
                }
                if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusToPushingKB))
                {
                    BonusDistanceToKB += 5;
                }
                attack.KnockbackAmount = attack.AttackingUnit.CharacterDetails.GetKnockbackDistance();
                DamageToBeDone = 0;
                attack.PreventImpactAnimation = true;
                attack.LoggingType = CombatLogType.OnlyKnockback;
            }
            else
            {
                // Computes the damage up front, so the crit check and the half-knockback
                // conversion below can use it.
                DamageToBeDone = SkillController.instance.HowMuchDamageWillAttackDo(attack.AttackingUnit, attack.TargetUnit, attack.BasedOnSkill, attack, false);

                if (attack.MeleeSkill)
                {
                    if (attack.BasedOnSkill && attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.KnockbackBasedOnDistanceMinus1))
                    {
                        // For example, if the helper returns 4 tiles between the units, the
                        // knockback becomes 3; adjacent units get 0.
                        int DistanceBetweenBoth = HelperMethods.CalculateSimpleDistanceBetweenTiles(
                            Vector2Int.RoundToInt(attack.AttackingUnit.transform.position),
                            Vector2Int.RoundToInt(attack.TargetUnit.transform.position));

                        attack.KnockbackAmount = DistanceBetweenBoth - 1;

                    }

                    // Integer half of the damage replaces it as knockback, and only raises a
                    // larger existing value. For example, 7 damage gives knockback 3 and 0 damage.
                    // Because of the else-if, the random knockback roll is then skipped.
                    if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.NormalMeleeReplaceDamageWithHalfKB) &&
                        SkillController.instance.IsThisSkillDefaultMeleeSkill(attack.BasedOnSkill))
                    {
                        int KBReplacementAmount = DamageToBeDone / 2;
                        if (KBReplacementAmount > attack.KnockbackAmount)
                        {
                            attack.KnockbackAmount = KBReplacementAmount;
                        }

                        DamageToBeDone = 0;
                    }
                    else if (!attack.DontCheckForKnockback)
                    {
                        // Rolls only when no fixed knockback is set, or when the global flag lets
                        // a fixed amount be overridden. The roll can only raise KnockbackAmount,
                        // never lower it.
                        if (attack.KnockbackAmount <= 0 || GlobalVariables.GuaranteedKnockbackAmountCanBeOverriden)
                        {
                            bool HasStatusIncreasesBasedOnTile = false;
                            // Standing in thick smoke guarantees the knockback; the ||
                            // short-circuit means CheckForKnockback is not rolled at all then.
                            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.AlwaysKBWhenInSmoke) &&
                                BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(attack.AttackingUnit.CurrentLocation, DynamicTileType.ThickSmoke))
                            {
                                HasStatusIncreasesBasedOnTile = true;
                            }

                            if (HasStatusIncreasesBasedOnTile || CheckForKnockback(attack))
                            {
                                int NewKBDistance = attack.AttackingUnit.CharacterDetails.GetKnockbackDistance();
                                if (NewKBDistance > attack.KnockbackAmount)
                                {
                                    attack.KnockbackAmount = NewKBDistance;
                                }
                            }
                        }
                    }
                }
            }
        }

        //Only check for crits if the attack actually is attacking with damage.
        //If target has crit immunity, can't crit.
        if (attack.TargetUnit != null && attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CritImmunity))
        {
            // Crit immunity also clears a crit that was set on the attack beforehand.
            attack.Crit = false;
        }
        else if (DamageToBeDone > 0 || attack.damage > 0 || (attack.BasedOnSkill != null && attack.BasedOnSkill.BaseDamage > 0))
        {
            if (!attack.PreventCrit && !attack.Crit && !attack.SubAttack && CheckForCrit(attack))
            {
                attack.AttackingUnit.ShowBuffAnimation(1000);
                AudioManager.instance.PlayEffect("Critical");
                // Gives the crit buff animation and sound 0.3 seconds before the hit path starts.
                DelayNeededBeforeDamage = 0.3f;
                attack.Crit = true;
            }
        }

        // Applies to crits set beforehand as well as rolled ones, and only fills in knockback when
        // none was set.
        if (attack.Crit && attack.AttackingUnit)
        {
            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CritsApplyKB))
            {
                if (attack.KnockbackAmount == 0 && attack.MeleeSkill && !attack.DontCheckForKnockback)
                {
                    int NewKBDistance = attack.AttackingUnit.CharacterDetails.GetKnockbackDistance();
                    if (NewKBDistance > attack.KnockbackAmount)
                    {
                        attack.KnockbackAmount = NewKBDistance;
                    }
                }
            }
        }

        // Each matching speciality adds one debuff and forces the chance to 100, so several
        // debuffs can stack on one melee hit.
        if (attack.MeleeSkill)
        {
            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ApplyPoisonOnMelee))
            {
                attack.ChanceToCauseBuffOnTarget = 100f;
                AttachTheseToTarget.Add(GlobalBuffDatabase.instance.GetDebuff(502));
            }
            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ApplyBleedOnMelee))
            {
                attack.ChanceToCauseBuffOnTarget = 100f;
                Buff BleedDebuff = GlobalBuffDatabase.instance.GetDebuff(505);
                AttachTheseToTarget.Add(BleedDebuff);
            }
            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ApplyRootedOnMelee))
            {
                attack.ChanceToCauseBuffOnTarget = 100f;
                AttachTheseToTarget.Add(GlobalBuffDatabase.instance.GetDebuff(503));
            }
            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ApplyVulnerableOnMelee))
            {
                attack.ChanceToCauseBuffOnTarget = 100f;
                AttachTheseToTarget.Add(GlobalBuffDatabase.instance.GetDebuff(509));
            }

            // This run modifier adds one random debuff from the database on every melee attack.
            if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.MeleeDebuffs))
            {
                attack.ChanceToCauseBuffOnTarget = 100f;
                AttachTheseToTarget.Add(GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff());
            }
        }

        // On the delayed path HandleAttack returns before any animation or damage starts; the
        // locals are read later, when the coroutine fires.
        if (DelayNeededBeforeDamage > 0)
        {
            StartCoroutine(DelayDamage(DelayNeededBeforeDamage, CheckForAttackerDefenderStatuses));
        }
        else
        {
            CheckForAttackerDefenderStatuses();
        }

        // Chooses exactly one presentation in this order: melee lunge, beam (type 100 and up),
        // missile (type 1 to 99), charge, or damage at once.
        void CheckForAttackerDefenderStatuses()
        {
            // Stays 0 when either unit is missing, so the charge path is never taken then.
            float Distance = 0;
            if (attack.AttackingUnit != null && attack.TargetUnit != null)
            {
                Distance = Vector2.Distance(attack.AttackingUnit.transform.position, attack.TargetUnit.transform.position);
            }


            Color AttackColorValue = Color.white;
            float AddLevelValue = 0f;
            Color AddColorValue = Color.white;
            if (attack.BasedOnSkill)
            {
                AttackColorValue = attack.BasedOnSkill.VFXBasicColor;
                AddLevelValue = attack.BasedOnSkill.VFXAddColorLevel;
                AddColorValue = attack.BasedOnSkill.VFXAddColor;
            }

            // Plays the cast sound only for a non-null, non-empty name.
            if (attack.CastSFX != null && attack.CastSFX != "")
            {
                AudioManager.instance.PlayEffect(attack.CastSFX);
            }

            if (attack.CastAnimationType > 0)
            {
                attack.AttackingUnit.ShowHitAnimation(attack.CastAnimationType, AttackColorValue, AddLevelValue, AddColorValue);
            }

            if (attack.ShowMeleeMovementAnimation)
            {
                PlayCoolMeleeAnimation(attack.AttackingUnit, attack.TargetUnit);
                return;
            }

            else if (attack.ShowMissileAnimationType >= 100)
            {
                // The beam starts at FakeAttacker when one is set, otherwise at the real attacker.
                PlayBeamAnimation(attack.FakeAttacker ?? attack.AttackingUnit,attack.TargetUnit);
                return;
            }
            else if (attack.ShowMissileAnimationType > 0)
            {
                if (attack.TargetUnit)
                {
                    PlayMissileAnimation(attack.AttackingUnit.transform.position, attack.TargetUnit.transform.position);
                    return;
                }
                else if(attack.SpecialLocation != new Vector2Int(-99,-99))
                {
                    PlayMissileAnimation(attack.AttackingUnit.transform.position, attack.SpecialLocation);
                    return;
                }
                else
                {
                    // With no target and no special location, damage is applied at once and the
                    // post-hit skill interactions run as the follow-up.
                    DealRawDamageToCharacters(CheckForStatusIncreasesBasedOnTiles);
                }
            }
            else if (attack.ChargeAttack && Distance > 1.9f)
            {
                ChargeAttack(attack.AttackingUnit, attack.TargetUnit);
                return;
            }
            else
            {
                DealRawDamageToCharacters(CheckForStatusIncreasesBasedOnTiles);
            }
        }

        //If Critical Hits are calculated, apply them here.
        int CalculateCrit(int damage)
        {
            // Reads attack.Crit when the AttackRun calls it, not when the delegate is created, and
            // rounds to the nearest integer.
            if (attack.Crit)
            {
                return Mathf.RoundToInt(CriticalHitMultiplier * damage);
            }

            return damage;
        }

        // The rest of the attack runs in AttackProcess, AttackResolution and AttackAnimationContext,
        // which share one AttackRun holding this call's values as they are when the step starts.
        AttackRun NewRun()
        {
            // Each call builds a fresh AttackRun, so runs made at different steps share no state
            // of their own.
            return new AttackRun(this, attack, PreActionPhase, DamageToBeDone, BonusDistanceToKB, AttachTheseToTarget, CallThisAfterDamage, CombatLogCreated, CalculateCrit);
        }

        // Runs the skill's immediate interactions before the damage roll, or the other interactions
        // after the hit, which then resolve the attack.
        void CheckForStatusIncreasesBasedOnTiles()
        {
            NewRun().Process.HandleSpecialSkillInteraction();
        }

        // The hit lands when the lunge reaches its peak.
        void PlayCoolMeleeAnimation(Unit Attacker, Unit Defender)
        {
            // One run serves both the lunge and the ApplyAttackResults call made after
            // MeleeAttackDuration, so both use the same values.
            AttackRun run = NewRun();
            run.Resolution.PerformMeleeAttackAnimation(Attacker, Defender);
            StartCoroutine(DelayDamage(GlobalVariables.MeleeAttackDuration, run.Animation.ApplyAttackResults));
        }

        void PlayBeamAnimation(Unit Attacker, Unit Defender)
        {
            NewRun().Animation.ShowBeam(Attacker, Defender);
        }

        void PlayMissileAnimation(Vector2 StartLocation, Vector2 TargetLocation)
        {
            NewRun().Animation.ShowMissile(StartLocation, TargetLocation);
        }

        void ChargeAttack(Unit Attacker, Unit Defender)
        {
            NewRun().Animation.ShowCharge(Attacker, Defender);
        }

        void DealRawDamageToCharacters(UnityAction NextAction)
        {
            NewRun().Resolution.ProcessHitRelatedThings(NextAction);
        }
    }

    //Play animation at the exact place. For example, used when damage effect is already handled, but just for the animation.
    public void PlayAnimationAtLocation(int animation, Vector2 Location, Color BasicColor, float AddColorLevel, Color? AddColor)
    {
        // With the pool empty the effect is simply not shown.
        if (FreeformVFXPool.Count == 0)
        {
            return;
        }
        Animator PlayingAnimation = FreeformVFXPool.Dequeue();
        PlayingAnimation.transform.position = Location;
        SpriteRenderer Renderer = PlayingAnimation.GetComponent<SpriteRenderer>();
        // Renderer.material gives this object its own material instance, so the values below
        // affect only this effect.
        Material PlayingMaterial = Renderer.material;
        Renderer.color = BasicColor;
        // A positive level sets both fade and colour, using white when none is given. Otherwise
        // only the fade is written, and the colour left by the previous use stays on the material.
        if (AddColorLevel > 0f)
        {
            PlayingMaterial.SetFloat(AddColorInt, AddColorLevel);
            if (AddColor != null)
            {
                PlayingMaterial.SetColor(AddColorColorInt, (Color)AddColor);
            }
            else
            {
                PlayingMaterial.SetColor(AddColorColorInt, Color.white);
            }
        }
        else
        {
            PlayingMaterial.SetFloat(AddColorInt, AddColorLevel);
        }
        // A nonzero HitEffect selects the animation; ReturnVFXObject resets it to 0.
        PlayingAnimation.SetInteger("HitEffect", animation);
        StartCoroutine(ReturnVFXObject(PlayingAnimation));
    }
    
    /// <summary>
    /// Waits two frames so the Animator picks up the nonzero HitEffect before it is reset. The
    /// object returns to the pool where it last played, not to (-99,-99).
    /// </summary>
    IEnumerator ReturnVFXObject(Animator FreeformVFX)
    {
        yield return null;
        yield return null;
        FreeformVFX.SetInteger("HitEffect", 0);
        FreeformVFXPool.Enqueue(FreeformVFX);
    }

    bool CheckForCrit(AttackDetails attack)
    {
        if (attack.TargetUnit != null && attack.TargetUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CritImmunity))
        {
            return false;
        }
        
        // Rolls 0 to 99 and succeeds when the chance is strictly greater, so a chance of 30 hits
        // on 30 of the 100 rolls.
        int RolledCritChance = UnityEngine.Random.Range(0, 100);
        int ResultingCritChance = attack.AttackingUnit.CharacterDetails.CriticalChance.GetValue();
        
        // Flat bonuses come before the doublings. For example, base 10, plus 35 for a target with
        // more HP, doubled by the skill and again in fire, gives 180, which always hits.
        if (attack.TargetUnit != null)
        {
            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusCritIfTargetHasMoreHP))
            {
                if (attack.TargetUnit.CharacterDetails.CurrentHP > attack.AttackingUnit.CharacterDetails.CurrentHP)
                {
                    ResultingCritChance += 35;
                }
            }
            if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusCritIfTargetTeamHasMoreUnits))
            {
                if (UnitBattleManager.instance.HowManyAliveUnitsInTeam(attack.TargetUnit.Team) > UnitBattleManager.instance.HowManyAliveUnitsInTeam(attack.AttackingUnit.Team))
                {
                    ResultingCritChance += 20;
                }
            }
        }

        if (attack.BasedOnSkill && attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.DoubledCritChance))
        {
            ResultingCritChance *= 2;
        }

        if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DoubleCritInFire) &&
            BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(attack.AttackingUnit.CurrentLocation, DynamicTileType.Fire))
        {
            ResultingCritChance *= 2;
        }

        // Player units gain round(timer × 0.1 × chance): chance 20 with timer 3 becomes 26. AI
        // chances from 6 to 94 lose 10% rounded: 50 becomes 45. Chances of 5 or less, or 95 and
        // up, are left unchanged.
        int Pity = 0;

        if (!attack.AttackingUnit.AIControlled)
        {
            Pity = Mathf.RoundToInt(attack.AttackingUnit.CritPityTimer * 0.1f * ResultingCritChance);
            ResultingCritChance += Pity; // Here is where pity is applied
        }
        //Less crit chance for AI
        else if (ResultingCritChance > 5 && ResultingCritChance < 95)
        {
            ResultingCritChance -= Mathf.RoundToInt(ResultingCritChance * 0.1f);
        }

        if (ResultingCritChance > RolledCritChance)
        {
            // Resets on any crit, AI included; only player units build up the timer on a miss.
            attack.AttackingUnit.CritPityTimer = 0; // 0 pity timer resets
            return true;
        }
        
        if (!attack.AttackingUnit.AIControlled)
        {
            attack.AttackingUnit.CritPityTimer++;
        }
        
        return false;
    }

    /// <summary>
    /// Looks in both the regular and the immediate interaction lists; skill must not be null.
    /// </summary>
    private bool DoesSkillHaveThisInteraction(Skill skill, SkillSpecialInteraction Interaction)
    {
        if (skill.SpecialInteractions.Contains(Interaction) || skill.ImmediateSpecialInteractions.Contains(Interaction))
        {
            return true;
        }
        return false;
    }
    
    bool CheckForKnockback(AttackDetails attack)
    {
        // Same roll rule as crits. The order matters: tripling, then the wall bonus, then the
        // fight rule tripling the total. For example, base 10 gives 30, then 65, then 195.
        int RolledKBChance = UnityEngine.Random.Range(0, 100);
        int ResultingKBChance = attack.AttackingUnit.CharacterDetails.KnockbackChance.GetValue();
        
        if (attack.BasedOnSkill && attack.BasedOnSkill.SpecialInteractions.Contains(SkillSpecialInteraction.TripledKBChance))
        {
            ResultingKBChance *= 3;
        }

        if (attack.AttackingUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusKBChanceIfNextToWall))
        {
            if (UnitBattleManager.instance.IsUnitNextToWall(attack.AttackingUnit))
            {
                ResultingKBChance += 35;
            }
        }
        
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.MoreKnockbacks))
        {
            ResultingKBChance *= 3;
        }

        if (ResultingKBChance > RolledKBChance)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Static, so it can be started on any MonoBehaviour; it waits in scaled game time before
    /// invoking the callback.
    /// </summary>
    internal static IEnumerator DelayDamage(float delay, UnityAction NextMethod)
    {
        yield return new WaitForSeconds(delay);
        NextMethod.Invoke();
    }

    /// <summary>
    /// Counterpart to the AddToImportantAnimationList call at the start of HandleAttack.
    /// </summary>
    internal static void RemoveAttackFromImportantAnimations()
    {
        AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Attack);
    }
}
