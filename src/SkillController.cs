/*
 * Handles the acting unit's skills in battle: choosing a skill, showing its range, estimating
 * damage and firing it. A skill is either hover-previewed or activated; both store it in
 * CurrentlyActiveSkill, and PreviewModeOn tells them apart so that clearing a preview does not
 * drop a real activation. HowMuchDamageWillAttackDo builds damage from a Skill or an AttackDetails
 * in stages: base plus stat scaling, percent-of-HP conversion, attacker and target multipliers,
 * rounding, special interactions, then doubling and protection. The Use methods turn the active
 * skill into an AttackDetails, pass it to AttackManager, then spend charges, set cooldowns and
 * clear targeting. CurrentlyActiveSkill must still be set when the attack is built and the
 * bookkeeping runs.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SkillController : MonoBehaviour
{
    /// <summary>
    /// Single shared instance, set in Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static SkillController instance;
    /// <summary>
    /// Fallback skill for damage estimates when nothing is active. UseActivatedSkillOnTarget sends
    /// it to PerformMeleeAttack instead of building a skill attack, so it never spends charges or
    /// gets cooldowns there.
    /// </summary>
    public Skill DefaultAttackSkill;
    /// <summary>
    /// Holds the skill being previewed or the one activated for targeting; null means none.
    /// GetDamageEstimationForCurrentSituation reads it too, so a hovered skill also changes the
    /// estimate.
    /// </summary>
    public Skill CurrentlyActiveSkill;
    /// <summary>
    /// The button lit up by the last activation, or null. ClearTargetingForSkill turns its
    /// highlight off and drops it.
    /// </summary>
    public IHighlightable ActiveSkillButton;

    /// <summary>
    /// True only while CurrentlyActiveSkill was set by ShowPreviewRangeForSkill.
    /// CancelSkillRangePreview does nothing while it is false, so an activated skill survives a
    /// preview cancel.
    /// </summary>
    public bool PreviewModeOn;

    private void Awake()
    {
        // A duplicate logs a warning and removes its whole GameObject. The return keeps the first
        // instance in place.
        if(instance != null)
        {
            Debug.LogWarning("More than one instance of SkillController");
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// A call with the skill already active turns it off; any other skill is checked and then
    /// activated. Cancelling the preview first matters: hovering sets CurrentlyActiveSkill to the
    /// hovered skill, so without the cancel, clicking a hovered skill would look like a second
    /// click and turn it off instead of on.
    /// </summary>
    public void ToggleActivationForSkill(Skill ThisSkill, IHighlightable Button = null, bool AutomaticallyTargetNearest = false)
    {
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.17f, 0.91f), TutorialCategory.Battle, 5);
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.17f, 0.65f), TutorialCategory.Battle, 6, 1f);
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.17f, 0.55f), TutorialCategory.Battle, 7, 2f);

        CancelSkillRangePreview(false);

        // Should this skill be deactivated
        if (CurrentlyActiveSkill == ThisSkill)
        {
            // Turning a skill off skips the animation and turn-state check below, so the player
            // can always cancel, even when activation would be refused.
            ClearTargetingForSkill(true);
            AudioManager.instance.PlayEffect("SkillButton_Clear");
            return;
        }

        // Activation is refused while important animations run or when it is not the human
        // player's turn to act.
        if(AnimationController.instance.AreThereImportantAnimationsRunning() || TurnHandler.instance.CurrentTurnState != TurnState.HumanPlayerCanAct)
        {
            return;
        }

        // Some Checks
        if (ThisSkill.CurrentCooldown > 0)
        {
            return;
        }

        // Mana is checked against the acting unit, not the skill's owner.
        if(TurnHandler.instance.UnitWithTurn.CharacterDetails.CurrentMP < ThisSkill.GetManaCost())
        {
            return;
        }

        // Only exactly zero charges blocks here; any other value passes this check.
        if(ThisSkill.ChargesPerBattleLeft == 0)
        {
            return;
        }

        // Skills that need several charges are refused until enough are left. For example, with
        // UsableAtXCharges 3 and 2 charges left, the call returns; values of 1 or less skip the
        // check.
        if(ThisSkill.UsableAtXCharges > 1)
        {
            if (ThisSkill.UsableAtXCharges > ThisSkill.ChargesPerBattleLeft)
            {
                return;
            }
        }

        if (ThisSkill.DoesThisSkillHaveUsesLeft() == false)
        {
            return;
        }

        // Movement arrows are turned off before the targeting tiles are drawn.
        UnitBattleManager.instance.DisableArrows();
        AudioManager.instance.PlayEffect("SkillButton_Activate");

        // If Skill is fulfilling all the criterias, highlight its Targeting tiles and make it the current skill
        ActivateTargetingForSkill(ThisSkill);

        // The button is stored after ActivateTargetingForSkill on purpose. That method calls
        // ClearTargetingForSkill, which turns off and nulls ActiveSkillButton, and would wipe a
        // button set earlier.
        ActiveSkillButton = Button;
        ActiveSkillButton?.ToggleHightlight(true);

        // Auto-targeting runs after the targeting tiles exist, so it picks from the freshly
        // highlighted options.
        if (AutomaticallyTargetNearest)
        {
            UnitTargetingVisualizer.instance.TargetNearestViableTarget();
        }
        return;
    }

    /// <summary>
    /// Hover preview: shows a skill's range without activating it. It does nothing outside the
    /// human player's turn or while real targeting is shown, so hovering never replaces an
    /// activated skill.
    /// </summary>
    public void ShowPreviewRangeForSkill(Skill ThisSkill)
    {
        if (TurnHandler.instance.CurrentTurnState != TurnState.HumanPlayerCanAct)
        {
            return;
        }

        if (UnitTargetingVisualizer.instance.TargetingActive)
        {
            return;
        }

        // The old highlights are cleared before CurrentlyActiveSkill is set, and PreviewModeOn
        // marks the value as a preview only.
        UnitTargetingVisualizer.instance.ClearTargeting();
        CurrentlyActiveSkill = ThisSkill;

        AudioManager.instance.PlayEffect("SkillButton_Hover");
        PreviewModeOn = true;
        // This call passes two extra flags that ActivateTargetingForSkill leaves at their
        // defaults; that is the only difference in how the two draw the area.
        UnitBattleManager.instance.HighlightTargetingAroundUnit(TurnHandler.instance.UnitWithTurn, ThisSkill, false, true);
        return;
    }

    /// <summary>
    /// Undoes only a hover preview: it clears the stored skill and the highlights and resets the
    /// flag. By default it then rechecks unit directions; the calls inside this class pass false
    /// and skip that.
    /// </summary>
    public void CancelSkillRangePreview(bool CheckForMelee = true)
    {
        if (PreviewModeOn)
        {
            CurrentlyActiveSkill = null;
            UnitTargetingVisualizer.instance.ClearTargeting();
            PreviewModeOn = false;

            if (CheckForMelee)
            {
                UnitBattleManager.instance.CheckUnitDirections();
            }
        }
    }

    /// <summary>
    /// Clearing comes first, so an earlier skill's highlights and button are reset before the new
    /// skill takes CurrentlyActiveSkill. Open tooltips are then closed.
    /// </summary>
    public void ActivateTargetingForSkill(Skill ThisSkill)
    {
        // Deactivate any skill that is currently active
        ClearTargetingForSkill();

        CurrentlyActiveSkill = ThisSkill;
        UnitBattleManager.instance.HighlightTargetingAroundUnit(TurnHandler.instance.UnitWithTurn, ThisSkill);
        TooltipManager.instance.ForceCloseAllTooltips();
    }

    /// <summary>
    /// Resets all targeting state, preview or real. It is safe to call with nothing active, since
    /// each step handles null. Passing true also reruns CheckUnitDirections afterwards.
    /// </summary>
    public void ClearTargetingForSkill(bool CheckForMeleeTargets = false)
    {
        // Cancelling the preview first also resets PreviewModeOn; otherwise the flag could stay
        // true after the skill is cleared.
        CancelSkillRangePreview(false);

        // Deactivate any skill that is currently active
        UnitTargetingVisualizer.instance.ClearTargeting();
        CurrentlyActiveSkill = null;
        ActiveSkillButton?.ToggleHightlight(false);
        ActiveSkillButton = null;

        if (CheckForMeleeTargets)
        {
            UnitBattleManager.instance.CheckUnitDirections();
        }
    }

    /// <summary>
    /// True for the default attack and for the AI's barrel-pushing melee skill. The
    /// ZeroTurnSkillsLongerCooldowns damage cut uses this to spare those two.
    /// </summary>
    public bool IsThisSkillDefaultMeleeSkill(Skill skill)
    {
        if(skill == DefaultAttackSkill || skill == AI.instance.MeleeForBarrelPushing)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Estimate for the unit whose turn it is against Target. It uses the active or previewed
    /// skill, or the default attack when none is set.
    /// </summary>
    public int GetDamageEstimationForCurrentSituation(Unit Target)
    {
        Unit DamageDealer = TurnHandler.instance.UnitWithTurn;

        Skill SkillToUse;
        if (CurrentlyActiveSkill == null)
        {
            SkillToUse = DefaultAttackSkill;
        }
        else
        {
            SkillToUse = CurrentlyActiveSkill;
        }

        // A skill that can push barrels shows 0 damage on a barrel.
        if (Target.ObjectType == ObjectUnit.Barrel && SkillToUse.CanPushBarrels)
        { 
            return 0; 
        }

        return HowMuchDamageWillAttackDo(DamageDealer, Target, SkillToUse);
    }

    /// <summary>
    /// Either Skill or attack must be given: with Skill null, the base values come from attack. A
    /// positive result is damage and a negative one is healing. The knockback flag, read only from
    /// attack, skips most attacker and target bonuses. AttackerLocationUnknown skips every bonus
    /// that reads the attacker's transform position.
    /// </summary>
    public int HowMuchDamageWillAttackDo(Unit Attacker, Unit Target, Skill Skill, AttackDetails attack = null, bool AttackerLocationUnknown = false)
    {
        float DamageToAdd = 0;
        SpecialDamageType specialdamagetype = SpecialDamageType.None;
        PierceType Piercing = PierceType.None;

        // If this is a knockback attack, some damage bonuses and reductions are ignored
        bool KnockbackAttack = false;
        if (attack != null && attack.specialdamagetype == SpecialDamageType.Knockback)
        {
            KnockbackAttack = true;
        }

        // Get base damage of the attack
        if (Skill != null)
        {
            specialdamagetype = Skill.specialdamagetype;
            Piercing = Skill.Piercing;

            DamageToAdd = Skill.BaseDamage;

            // i walks ScalingAmount in step with DamageScalesFromStats, so each scaled stat uses
            // the multiplier at the same position.
            int i = 0;
            // Get the damage based from StatTypes
            if (Skill.DamageScalesFromStats != null)
            {
                foreach (StatTypes statType in Skill.DamageScalesFromStats)
                {
                    // Get the default Stat Multiplier
                    float StatValue = 0;

                    // A stat with no matching ScalingAmount entry, or a missing list, counts at 1.
                    // For example, BaseDamage 5 and STR 10 at Half gives 5 + 5 = 10.
                    float statMultiplier = 1;

                    // Get the multiplier from the scaling cap
                    switch (Skill.ScalingAmount != null && Skill.ScalingAmount.Count > i ? Skill.ScalingAmount[i] : ScalingAmount.One)
                    {
                        case ScalingAmount.One:
                            statMultiplier = 1f;
                            break;
                        case ScalingAmount.Half:
                            statMultiplier = 0.5f;
                            break;
                        case ScalingAmount.OneAndHalf:
                            statMultiplier = 1.5f;
                            break;
                        case ScalingAmount.Two:
                            statMultiplier = 2f;
                            break;
                        case ScalingAmount.TwoAndHalf:
                            statMultiplier = 2.5f;
                            break;
                        case ScalingAmount.Three:
                            statMultiplier = 3f;
                            break;
                        case ScalingAmount.Four:
                            statMultiplier = 4f;
                            break;
                    }

                    // AP, MP and HP scale from their maximums; CurrentMP, CurrentHP and MovesLeft
                    // use live values. Any stat not listed here adds 0.
                    switch (statType)
                    {
                        case StatTypes.STR:
                            StatValue = Attacker.CharacterDetails.STR.GetValue();
                            break;
                        case StatTypes.AGI:
                            StatValue = Attacker.CharacterDetails.AGI.GetValue();
                            break;
                        case StatTypes.WIS:
                            StatValue = Attacker.CharacterDetails.WIS.GetValue();
                            break;
                        case StatTypes.VIT:
                            StatValue = Attacker.CharacterDetails.VIT.GetValue();
                            break;
                        case StatTypes.PhysicalDamage:
                            StatValue = Attacker.CharacterDetails.PhysicalDamage.GetValue();
                            break;
                        case StatTypes.KnockbackChance:
                            StatValue = Attacker.CharacterDetails.KnockbackChance.GetValue();
                            break;
                        case StatTypes.AP:
                            StatValue = Attacker.CharacterDetails.MaxAP.GetValue();
                            break;
                        case StatTypes.CriticalChance:
                            StatValue = Attacker.CharacterDetails.CriticalChance.GetValue();
                            break;
                        case StatTypes.MP:
                            StatValue = Attacker.CharacterDetails.MaxMP.GetValue();
                            break;
                        case StatTypes.MagicDamage:
                            StatValue = Attacker.CharacterDetails.MagicDamage.GetValue();
                            break;
                        case StatTypes.HP:
                            StatValue = Attacker.CharacterDetails.MaxHP.GetValue();
                            break;
                        case StatTypes.Protection:
                            StatValue = Attacker.CharacterDetails.Protection.GetValue();
                            break;
                        case StatTypes.CurrentMP:
                            StatValue = Attacker.CharacterDetails.CurrentMP;
                            break;
                        case StatTypes.CurrentHP:
                            StatValue = Attacker.CharacterDetails.CurrentHP;
                            break;
                        case StatTypes.MovesLeft:
                            StatValue = Attacker.MovesLeft;
                            break;
                    }

                    // Add the calculations to damage
                    StatValue *= statMultiplier;
                    // A negative running value is a heal, so scaling pushes it further below zero.
                    // BaseDamage -4 with WIS 6 at One gives -10. The sign is read again on each
                    // pass, so a base of 0 adds.
                    if (DamageToAdd < 0)
                    {
                        DamageToAdd -= StatValue;
                    }
                    else
                    {
                        DamageToAdd += StatValue;
                    }
                    i++;
                }
            }

            // Add 10% Damage on Melee attack
            if(Attacker?.CharacterDetails && !KnockbackAttack && Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.AlwaysDealPercentual10OnMelee) && Skill == DefaultAttackSkill)
            {
                // This replaces everything computed so far, scaling included, with 10 percent of
                // the target's max HP and full piercing. It applies only to the default attack and
                // not to knockbacks.
                specialdamagetype = SpecialDamageType.PercentualOfMaxHP;
                Piercing = PierceType.Full;
                DamageToAdd = 10f;
            }
        }
        else // Else use the Attack to determine Base Damage
        {
            // Attack-based damage, such as knockbacks or secondary hits, brings its own type,
            // piercing and amount.
            specialdamagetype = attack.specialdamagetype;
            Piercing = attack.piercing;
            DamageToAdd = attack.damage;
        }

        // Potentially modifies damage type
        if (specialdamagetype == SpecialDamageType.PercentualOfCurrentHP)
        {
            // For percentual types the amount so far is a percent of the target's HP. For example,
            // 25 against a target with 80 current HP gives 20.
            DamageToAdd = Mathf.RoundToInt((DamageToAdd * 0.01f) * Target.CharacterDetails.CurrentHP);
        }
        else if (specialdamagetype == SpecialDamageType.PercentualOfMaxHP)
        {
            DamageToAdd = Mathf.RoundToInt((DamageToAdd * 0.01f) * Target.CharacterDetails.MaxHP.GetValue());
        }
        else if (specialdamagetype == SpecialDamageType.PercentualOfMissingHP)
        {
            DamageToAdd = Mathf.RoundToInt((DamageToAdd * 0.01f) * (Target.CharacterDetails.MaxHP.GetValue() - Target.CharacterDetails.CurrentHP));
        }

        // Attacker and target modifiers only touch positive damage; heals skip the whole block.
        if(DamageToAdd > 0)
        {
            if (Attacker?.CharacterDetails && !KnockbackAttack)
            {
                // Add flat 5% of target's HP to the attack (Currently just for forgotten creator)
                if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.AddPercentualDamageOfCurrentHPToSkills))
                {
                    // Only when attack is primary by being based on a skill or begin initiated by player
                    if (attack == null || attack.UnitInitiated)
                    {
                        // Adds a fixed percent of the target's current HP from GlobalVariables. It
                        // applies only when no attack was given or the attack was started by a
                        // unit.
                        DamageToAdd += Mathf.RoundToInt((GlobalVariables.FORGOTTEN_CREATOR_DAMAGE_BUFF * 0.01f) * Target.CharacterDetails.CurrentHP);
                    }
                }

                // Add Piercing to the attack if Attacker has Buff PiercingAttack
                if (Attacker.DoesUnitHaveThisBuff(BuffEffect.PiercingAttack))
                {
                    Piercing = PierceType.Full;
                }

                // If unit has Pierce Protection, set pierce to full
                if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.PierceProtection))
                {
                    Piercing = PierceType.Full;
                }
                else if (Attacker.DoesUnitHaveThisBuff(BuffEffect.PiercingAttack_Half) && Piercing != PierceType.Full)
                {
                    Piercing = PierceType.Half;
                }
                else if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.AlwaysPierce33) && Piercing == PierceType.None)
                {
                    Piercing = PierceType.Third;
                }

                // If unit has SuperDamageOnBelow20 and the target is on 20% or below, 4x Damage
                if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SuperDamageOnBelow20) && Target.GetCurrentHPPercentage() <= 0.2f)
                {
                    // The multipliers below stack by multiplying. For example, 20 damage with both
                    // this ×4 and a ×1.15 flanking bonus becomes 92.
                    DamageToAdd *= 4f;
                }

                // If the unit has HighDamageAtLowHP and is on below 20% HP, 1.5x damage
                if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.HighDamageAtLowHP) && Attacker.GetCurrentHPPercentage() <= 0.2f)
                {
                    DamageToAdd *= 1.5f;
                }

                // Flanking Bonus
                if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.FlankingBonus) && UnitBattleManager.instance.HowManyUnitsFromTeamAreAroundUnit(Target, Attacker.Team, Attacker) > 0)
                {
                    DamageToAdd *= 1.15f;
                }

                // Flanking Tightly Packed Bonus
                if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.FlankingTightlyPackedBonus) && UnitBattleManager.instance.HowManyUnitsFromTeamAreAroundUnit(Target, Target.Team, Attacker) > 0)
                {
                    DamageToAdd *= 1.15f;
                }

                // Solitary Target Bonus
                if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SolitaryTargetBonus) && UnitBattleManager.instance.HowManyUnitsFromTeamAreAroundUnit(Target, -1, Attacker) == 0)
                {
                    // Solitary uses team argument -1 and needs a count of zero.
                    DamageToAdd *= 1.3f;
                }

                // Bonus Damage When debuffed
                if(Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusDamageDuringDebuffed) && Attacker.DoesUnitHaveAnyDebuffs())
                {
                    DamageToAdd *= 1.2f;
                }
                if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusDamageAfterKO))
                {
                    // Any knockout this battle counts, whether normal, neutral or secondary.
                    if (Attacker.CharacterDetails.KnockoutsInThisBattle > 0 || Attacker.CharacterDetails.NeutralUnitKnockoutsInThisBattle > 0 || Attacker.CharacterDetails.SecondaryUnitKnockoutsThisBattle > 0)
                    {
                        DamageToAdd *= 1.15f;
                    }
                }

                // Damage Buff
                Buff HigherDamageBuff = Attacker.DoesUnitHaveThisBuff(BuffEffect.HigherDamage_1Turn);
                // The buff reference is turned into a bool to check that it exists. EffectStrength
                // is a percent, so 30 gives ×1.3.
                if ((bool)HigherDamageBuff)
                {
                    DamageToAdd *= (1 + HigherDamageBuff.EffectStrength / 100f);
                }

                // Blood Damage boost
                if (!AttackerLocationUnknown && Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusDamageOnBlood) && 
                    BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(Vector2Int.RoundToInt(Attacker.transform.position), DynamicTileType.Blood))
                {
                    DamageToAdd *= 1.15f;
                }

                // Normal skills only
                if (Skill)
                {
                    if (Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.LiquidSpreadingEffectsPlus50) && Skill.SpecialInteractions.Contains(SkillSpecialInteraction.SpreadThroughLiquid))
                    {
                        DamageToAdd *= 1.5f;
                    }

                    // Short Cooldowns, Low Damage
                    if(Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ZeroTurnSkillsLongerCooldowns) && Attacker.SkillsUsedThisTurn <= 1 && !IsThisSkillDefaultMeleeSkill(Skill))
                    {
                        DamageToAdd *= 0.5f;
                    }
                }
            }

            //Target only Calculations
            if (Target != null && !KnockbackAttack)
            {
                // Flankable
                if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusProtectionIfNextToFriend) && UnitBattleManager.instance.HowManyUnitsFromTeamAreAroundUnit(Target, Target.Team) > 0)
                {
                    // Target side: staying next to a teammate or an object cuts damage by ×0.8 or
                    // ×0.7, and the curse raises it by ×1.3 under the teammate condition.
                    DamageToAdd *= 0.8f;
                }

                //Protector
                if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusProtectionIfNextToObject) && UnitBattleManager.instance.IsUnitNextToObject(Target))
                {
                    DamageToAdd *= 0.7f;
                }

                //Curse
                if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Cursed_LoseProtectionNearAllies) && UnitBattleManager.instance.HowManyUnitsFromTeamAreAroundUnit(Target, Target.Team) > 0)
                {
                    DamageToAdd *= 1.3f;
                }

                // Ganryuu
                if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.LessDamageOnBloodTiles) && 
                    BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(Target.CurrentLocation, DynamicTileType.Blood))
                {
                    DamageToAdd *= 0.8f;
                }
            }
        }

        // Rounding happens once, here, before the special interactions, which work on whole
        // numbers.
        int DamageValue = Mathf.RoundToInt(DamageToAdd);
        // Special Interactions Damage, don't add them on Melee attacks or Knockbacks
        if (Skill != null)
        {
            // Immediate interactions run before normal ones, and each changes the running value,
            // so order matters. For 10 damage, +2 per debuff with 3 debuffs and then a double, the
            // result is 32; doubling first gives 26.
            foreach (SkillSpecialInteraction type in Skill.ImmediateSpecialInteractions)
            {
                AddPotentialBonusDamageFromSpecialInteraction(ref DamageValue, Attacker, Target, type, Skill, AttackerLocationUnknown);
            }
            foreach (SkillSpecialInteraction type in Skill.SpecialInteractions)
            {
                AddPotentialBonusDamageFromSpecialInteraction(ref DamageValue, Attacker, Target, type, Skill, AttackerLocationUnknown);
            }
        }

        // Apply Damage Calculations if Damage is more than 0
        if (DamageValue > 0)
        {
            // If Fight has special rule double damage, double damage again!
            if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.DoubleDamage))
            {
                DamageValue *= 2;
            }

            if(Target != null)
            {
                if (Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ReceiveDoubleDamage))
                {
                    DamageValue *= 2;
                }
                // Cautious Start halves damage taken
                if (Target.DoesUnitHaveThisBuff(BuffEffect.CautiousStart))
                {
                    // Integer halving rounds down: 7 becomes 3.
                    DamageValue /= 2;
                }
            }

            // Apply Protection and Piercing
            DamageValue = Target.ApplyProtectionToDamageValue(Piercing, DamageValue);
        }
        else if(DamageValue < 0)
        {
            // Attack is a heal, and Target has "CannotBeHealed" -> Damage value becomes 0
            if(Target != null && Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CannotBeHealed))
            {
                DamageValue = 0;
            }
        }

        return DamageValue;
    }

    /// <summary>
    /// Changes damage in place for one interaction type. Types with no case, and cases that return
    /// early, leave it unchanged. Damage doubles or triples only when a counted amount reaches
    /// SpecialEffectStrength; a strength of 0 always qualifies.
    /// </summary>
    public void AddPotentialBonusDamageFromSpecialInteraction(ref int damage, Unit User, Unit Target, SkillSpecialInteraction type, Skill skill, bool AttackerLocationUnknown = false)
    {
        int intCount = 0;
        int intTempValue = 0;
        switch (type)
        {
            case SkillSpecialInteraction.Consume_10percent:
                // The target's current HP is compared with 10 percent of the user's max HP, not
                // the target's. If it is at or below that, damage becomes exactly its current HP:
                // with user max 200 and target at 18 HP, damage is 18.
                if (Target.CharacterDetails.CurrentHP <= User.CharacterDetails.MaxHP.GetValue() * 0.1f)
                {
                    damage = Target.CharacterDetails.CurrentHP;
                }
                break;
            case SkillSpecialInteraction.IncreaseDamageByNearbyBlood:
                if (AttackerLocationUnknown)
                {
                    return;
                }
                // Scans a square of side 2 × AOERange + 1 around the user's rounded position,
                // including its own tile. AOERange 1 covers 9 tiles; 3 blood tiles at strength 4
                // add 12.
                Vector3Int centerOfUserPosition = Vector3Int.RoundToInt(User.transform.position);
                intTempValue = skill.AOERange;
                intCount = 0;
                for(int i = 0-intTempValue; i <= intTempValue; i++)
                {
                    for(int u = 0-intTempValue; u <= intTempValue; u++)
                    {
                        if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(new Vector2Int(centerOfUserPosition.x + i, centerOfUserPosition.y + u), DynamicTileType.Blood))
                        {
                            intCount++;
                        }
                    }
                }

                damage += intCount * skill.SpecialEffectStrength;
                break;
            case SkillSpecialInteraction.IncreaseDamageForEachDTileUnder11:
                if (AttackerLocationUnknown)
                {
                    return;
                }
                centerOfUserPosition = Vector3Int.RoundToInt(User.transform.position);
                intTempValue = skill.AOERange;
                intCount = 0;
                for (int i = 0-intTempValue; i <= intTempValue; i++)
                {
                    for (int u = 0-intTempValue; u <= intTempValue; u++)
                    {
                        // Every dynamic tile with 10 or fewer turns left counts, several on one
                        // tile included. The bonus is a percent of the current damage: 20 damage,
                        // 3 tiles and strength 10 add 6, giving 26.
                        List<DynamicTile> ListOfDTiles = BattleMapManager.instance.GetDynamicTilesOnTile(new Vector2Int(centerOfUserPosition.x + i, centerOfUserPosition.y + u));
                        foreach (DynamicTile tile in ListOfDTiles)
                        {
                            if(tile.TurnsLeft <= 10)
                            {
                                intCount++;
                            }
                        }
                    }
                }

                damage += Mathf.RoundToInt(damage * intCount * (skill.SpecialEffectStrength * 0.01f));
                break;
            case SkillSpecialInteraction.IncreaseHealingByNearbyBlood:
                if (AttackerLocationUnknown)
                {
                    return;
                }
                centerOfUserPosition = Vector3Int.RoundToInt(User.transform.position);
                intTempValue = skill.AOERange;
                intCount = 0;
                for (int i = 0 - intTempValue; i <= intTempValue; i++)
                {
                    for (int u = 0 - intTempValue; u <= intTempValue; u++)
                    {
                        if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile((Vector2Int)(centerOfUserPosition + new Vector3Int(i, u, 0)), DynamicTileType.Blood))
                        {
                            intCount++;
                        }
                    }
                }

                // Subtracts, making a negative heal value larger; for positive damage it lowers
                // the damage.
                damage -= intCount * skill.SpecialEffectStrength;
                break;
            case SkillSpecialInteraction.DoubleDamageIfXDebuffs:
                intCount = 0;
                foreach (Buff b in Target.ActiveBuffs)
                {
                    if (b.Debuff)
                    {
                        intCount++;
                    }
                }
                if (intCount < skill.SpecialEffectStrength)
                {
                    return;
                }
                damage *= 2;
                break;
            case SkillSpecialInteraction.DoubleDamageIfXBuffs:
                intCount = 0;
                foreach (Buff b in Target.ActiveBuffs)
                {
                    if (!b.Debuff)
                    {
                        intCount++;
                    }
                }
                if (intCount < skill.SpecialEffectStrength)
                {
                    return;
                }
                damage *= 2;
                break;
            case SkillSpecialInteraction.DoubleDamageIfSpecificDebuffOnTargetOverLimit:
                intCount = 0;
                foreach (Buff b in Target.ActiveBuffs)
                {
                    // Counts stacks as the summed Duration of buffs sharing the ID of the skill's
                    // CausesBuffOnTarget, so the skill must name that buff. Two matching buffs of
                    // duration 3 give 6.
                    if (b.ID == skill.CausesBuffOnTarget.ID)
                    {
                        intCount += b.Duration;
                    }
                }
                if (intCount < skill.SpecialEffectStrength)
                {
                    return;
                }
                damage *= 2;
                break;
            case SkillSpecialInteraction.TripleDamageIfXDebuffs:
                intCount = 0;
                foreach (Buff b in Target.ActiveBuffs)
                {
                    if (b.Debuff)
                    {
                        intCount++;
                    }
                }
                if (intCount < skill.SpecialEffectStrength)
                {
                    return;
                }
                damage *= 3;
                break;
            case SkillSpecialInteraction.DoubleDamageIfSelfXEffects:
                intCount = 0;
                // Every effect on the user counts here, buffs and debuffs alike.
                foreach (Buff b in User.ActiveBuffs)
                {
                    intCount++;
                }
                if (intCount < skill.SpecialEffectStrength)
                {
                    return;
                }
                damage *= 2;
                break;
            case SkillSpecialInteraction.ExtraDamageForEachRemovableBuffOrDebuff:
                intCount = 0;
                foreach (Buff b in Target.ActiveBuffs)
                {
                    // Only effects that can be cleansed count.
                    if (!b.CannotBeCleansed)
                    {
                        intCount++;
                    }
                }
                damage += intCount * skill.SpecialEffectStrength;
                break;
            case SkillSpecialInteraction.ExtraDamageForEachBuff:
                intCount = 0;
                foreach (Buff b in Target.ActiveBuffs)
                {
                    if (!b.Debuff)
                    {
                        intCount++;
                    }
                }
                damage += intCount * skill.SpecialEffectStrength;
                break;
            case SkillSpecialInteraction.ExtraDamageForEachDebuff:
                intCount = 0;
                foreach (Buff b in Target.ActiveBuffs)
                {
                    if (b.Debuff)
                    {
                        intCount++;
                    }
                }
                damage += intCount * skill.SpecialEffectStrength;
                break;
            case SkillSpecialInteraction.ExtraDamageForSpecificDebuffStacksOnTarget:
                intCount = 0;
                foreach (Buff b in Target.ActiveBuffs)
                {
                    if (b.ID == skill.CausesBuffOnTarget.ID)
                    {
                        intCount += b.Duration;
                    }
                }
                damage += intCount * skill.SpecialEffectStrength;
                break;
            case SkillSpecialInteraction.ExtraDamageForAllBuffsOnSelf:
                intCount = 0;
                foreach (Buff b in User.ActiveBuffs)
                {
                    if (!b.Debuff)
                    {
                        intCount++;
                    }
                }
                damage += intCount * skill.SpecialEffectStrength;
                break;
            case SkillSpecialInteraction.ExtraDamageForAllDebuffsOnSelf:
                intCount = 0;
                foreach (Buff b in User.ActiveBuffs)
                {
                    if (b.Debuff)
                    {
                        intCount++;
                    }
                }
                damage += intCount * skill.SpecialEffectStrength;
                break;
            case SkillSpecialInteraction.IncreaseDamagePercentuallyByDistanceMinusOne:
                if (AttackerLocationUnknown)
                {
                    return;
                }
                // Adjacent targets get no bonus. For example, 10 damage, strength 20 and distance
                // 4 add 10 × 0.2 × 3 = 6.
                intCount = HelperMethods.CalculateSimpleDistanceBetweenTiles(Vector2Int.RoundToInt(User.transform.position), Vector2Int.RoundToInt(Target.transform.position));
                damage += Mathf.RoundToInt((damage * (skill.SpecialEffectStrength / 100f)) * (intCount - 1));
                break;
            case SkillSpecialInteraction.IncreaseDamagePercentuallyByDistance:
                if (AttackerLocationUnknown)
                {
                    return;
                }
                intCount = HelperMethods.CalculateSimpleDistanceBetweenTiles(Vector2Int.RoundToInt(User.transform.position), Vector2Int.RoundToInt(Target.transform.position));
                damage += Mathf.RoundToInt((damage * (skill.SpecialEffectStrength / 100f)) * (intCount));
                break;

            case SkillSpecialInteraction.IncreaseDamageBasedOnCharges:
                // Uses the charge count at the moment of calculation, so the same skill's result
                // changes as charges are spent.
                damage += skill.ChargesPerBattleLeft * skill.SpecialEffectStrength;
                break;

            case SkillSpecialInteraction.DoubleDamageOnSummons:
                // Non-summoned targets leave damage unchanged.
                if(Target.Summoned == false)
                {
                    return;
                }

                damage *= 2;
                break;
        }
    }

    /// <summary>
    /// Fires the active skill, or a plain melee attack when none or only the default attack is
    /// active. The location is refreshed first so the attack sees where the unit stands now.
    /// </summary>
    public void UseActivatedSkillOnTarget(Unit Target)
    {
        TurnHandler.instance.UnitWithTurn.UpdateCurrentLocation();

        // Use Attack to Attack
        if (CurrentlyActiveSkill != null && CurrentlyActiveSkill != DefaultAttackSkill)
        {
            // The counter goes up before cooldowns are worked out, so SkillsUsedThisTurn == 1
            // below means this is the first skill of the turn.
            TurnHandler.instance.UnitWithTurn.SkillsUsedThisTurn++;
            // Reads CurrentlyActiveSkill, so it has to run before ClearTargetingForSkill further
            // down.
            AttackDetails attack = CreateAttackOutOfSkill(Target);

            AttackManager.instance.HandleAttack(attack);

            // Using a skill removes the Sneaking buff from the acting unit.
            TurnHandler.instance.UnitWithTurn.CleanseOneSpecificBuff(BuffEffect.Sneaking);

            // Charge calculation
            if (CurrentlyActiveSkill.ChargesPerBattleLeft > 0)
            {
                if (CurrentlyActiveSkill.UsesAllCharges)
                {
                    CurrentlyActiveSkill.ChargesPerBattleLeft = 0;
                }
                else
                {
                    CurrentlyActiveSkill.ChargesPerBattleLeft--;
                }
            }

            // Apply Cooldowns with applicable speciality bonuses
            int Cooldown = CurrentlyActiveSkill.MaxCooldown;
            // ZeroCooldowns wins over the +3 first-skill penalty. LowerCooldowns only cuts values
            // above 1. Cursed_LongerCooldowns adds 1 afterwards, even to a zeroed cooldown.
            // Example: MaxCooldown 2, first skill with ZeroTurnSkillsLongerCooldowns gives 5,
            // LowerCooldowns makes it 4, and 5 is stored.
            if(TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ZeroCooldowns))
            {
                Cooldown = 0;
            }
            else if(TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ZeroTurnSkillsLongerCooldowns) && TurnHandler.instance.UnitWithTurn.SkillsUsedThisTurn == 1)
            {
                Cooldown += 3;
            }

            if(TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.LowerCooldowns) && Cooldown > 1)
            {
                Cooldown -= 1;
            }

            if (TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Cursed_LongerCooldowns))
            {
                Cooldown += 1;
            }

            if(TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.RacialCanBeUsedTwice) && CurrentlyActiveSkill.RacialSkill)
            {
                // The first racial use this turn gives no cooldown now and saves Cooldown+1 for
                // the end of the turn. A second use sets that saved value to 0.
                if (TurnHandler.instance.UnitWithTurn.RacialSkillActivationsThisTurn == 0)
                {
                    TurnHandler.instance.UnitWithTurn.CooldownToAddToRacialSkillAtTurnEnd = Cooldown+1;
                    Cooldown = 0;
                }
                else
                {
                    TurnHandler.instance.UnitWithTurn.CooldownToAddToRacialSkillAtTurnEnd = 0;
                }
                TurnHandler.instance.UnitWithTurn.RacialSkillActivationsThisTurn++;
            }
            if (Cooldown > 0)
            {
                // The stored cooldown is one above the computed value. A computed 0 leaves
                // CurrentCooldown as it was instead of resetting it.
                CurrentlyActiveSkill.CurrentCooldown = Cooldown + 1;
            }
            CurrentlyActiveSkill.CurrentUsesPerTurn++;

            // The skill is saved because ClearTargetingForSkill sets CurrentlyActiveSkill to null.
            Skill DeactivatedSkill = CurrentlyActiveSkill;
            ClearTargetingForSkill();
            
            // Only a skill actually in the character's skill list is swapped for a random one.
            if(TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.RandomizeSkillsAfterUse) && TurnHandler.instance.UnitWithTurn.CharacterDetails.Skills.Contains(DeactivatedSkill))
            {
                TurnHandler.instance.UnitWithTurn.CharacterDetails.ReplaceSkillWithNewRandomSkill(DeactivatedSkill);
            }
        }
        else // Use Melee Attack To Attack
        {
            // The melee path does no charge, cooldown or SkillsUsedThisTurn bookkeeping here.
            UnitBattleManager.instance.PerformMeleeAttack(TurnHandler.instance.UnitWithTurn, Target);
        }
    }

    /// <summary>
    /// Fires the active skill at a tile instead of a unit. It has no null or default-attack check,
    /// so a non-default skill must be active. Unlike the unit path, it skips the
    /// Cursed_LongerCooldowns step and saves the racial cooldown without the +1.
    /// </summary>
    public void UseActivatedSkillOnLocation(Unit Target, Vector2Int Location)
    {
        TurnHandler.instance.UnitWithTurn.UpdateCurrentLocation();
        // Use Attack to Attack
        TurnHandler.instance.UnitWithTurn.SkillsUsedThisTurn++;
        AttackDetails attack = CreateAttackOutOfSkill(Target);
        // These flags, set after creation, replace the default SpecialLocation set by
        // CreateAttackOutOfSkill.
        attack.LocationBasedTargeting = true;
        attack.SpecialLocation = Location;

        AttackManager.instance.HandleAttack(attack);

        TurnHandler.instance.UnitWithTurn.CleanseOneSpecificBuff(BuffEffect.Sneaking);


        if (CurrentlyActiveSkill.ChargesPerBattleLeft > 0)
        {
            if (CurrentlyActiveSkill.UsesAllCharges)
            {
                CurrentlyActiveSkill.ChargesPerBattleLeft = 0;
            }
            else
            {
                CurrentlyActiveSkill.ChargesPerBattleLeft--;
            }
        }

        // Apply Cooldowns with applicable speciality bonuses
        int Cooldown = CurrentlyActiveSkill.MaxCooldown;
        if (TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ZeroCooldowns))
        {
            Cooldown = 0;
        }
        else if (TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ZeroTurnSkillsLongerCooldowns) && TurnHandler.instance.UnitWithTurn.SkillsUsedThisTurn == 1)
        {
            Cooldown += 3;
        }

        if (TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.LowerCooldowns) && Cooldown > 1)
        {
            Cooldown -= 1;
        }

        if (TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.RacialCanBeUsedTwice) && CurrentlyActiveSkill.RacialSkill)
        {
            if (TurnHandler.instance.UnitWithTurn.RacialSkillActivationsThisTurn == 0)
            {
                TurnHandler.instance.UnitWithTurn.CooldownToAddToRacialSkillAtTurnEnd = Cooldown;
                Cooldown = 0;
            }
            else
            {
                TurnHandler.instance.UnitWithTurn.CooldownToAddToRacialSkillAtTurnEnd = 0;
            }
            TurnHandler.instance.UnitWithTurn.RacialSkillActivationsThisTurn++;
        }

        if (Cooldown > 0)
        {
            CurrentlyActiveSkill.CurrentCooldown = Cooldown + 1;
        }
        CurrentlyActiveSkill.CurrentUsesPerTurn++;

        Skill DeactivatedSkill = CurrentlyActiveSkill;
        ClearTargetingForSkill();

        if (TurnHandler.instance.UnitWithTurn.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.RandomizeSkillsAfterUse) && TurnHandler.instance.UnitWithTurn.CharacterDetails.Skills.Contains(DeactivatedSkill))
        {
            TurnHandler.instance.UnitWithTurn.CharacterDetails.ReplaceSkillWithNewRandomSkill(DeactivatedSkill);
        }
    }

    // Creates an attack, which can then be fed to the combatlogic
    private AttackDetails CreateAttackOutOfSkill(Unit Target)
    {
        // The combat log's child status is switched off before every player skill attack is built.
        CombatLog.instance.ToggleChildStatus(false);

        AttackDetails attack = new AttackDetails();

        Unit DamageDealer = TurnHandler.instance.UnitWithTurn;

        attack.AttackingUnit = DamageDealer;
        attack.TargetUnit = Target;
        // Marked as unit-started, which makes it eligible for the percent-of-HP damage speciality
        // in HowMuchDamageWillAttackDo.
        attack.UnitInitiated = true;

        attack.BasedOnSkill = CurrentlyActiveSkill;
        attack.piercing = CurrentlyActiveSkill.Piercing;

        attack.specialdamagetype = CurrentlyActiveSkill.specialdamagetype;
        attack.CanPushBarrel = CurrentlyActiveSkill.CanPushBarrels;
        attack.MeleeSkill = CurrentlyActiveSkill.MeleeSkill;
        attack.DontCheckForKnockback = CurrentlyActiveSkill.DontCheckForKnockback;
        attack.ConsumesTurns = CurrentlyActiveSkill.ConsumesTurns;
        attack.KnockbackAmount = CurrentlyActiveSkill.GuaranteedMeleeKnockback;
        attack.ChargeAttack = CurrentlyActiveSkill.Charge;
        attack.ApplyBuffOnTarget = CurrentlyActiveSkill.CausesBuffOnTarget;
        attack.ChanceToCauseBuffOnTarget = CurrentlyActiveSkill.ChanceToCauseBuffOnTarget;
        attack.ApplyBuffOnSelf = CurrentlyActiveSkill.CausesBuffOnSelf;
        attack.ChanceToCauseBuffOnSelf = CurrentlyActiveSkill.ChanceToCauseBuffOnSelf;
        attack.BuffDuration = CurrentlyActiveSkill.BuffDuration;
        // A skill duration of 0 falls back to the buff's DefaultDuration, preferring the target
        // buff when the skill applies both.
        if(attack.BuffDuration == 0)
        {
            if (attack.ApplyBuffOnTarget)
            {
                attack.BuffDuration = attack.ApplyBuffOnTarget.DefaultDuration;
            }
            else if(attack.ApplyBuffOnSelf)
            {
                attack.BuffDuration = attack.ApplyBuffOnSelf.DefaultDuration;
            }
        }
        attack.ManaCost = CurrentlyActiveSkill.GetManaCost();
        attack.LoggingType = CurrentlyActiveSkill.loggingtype;
        attack.PreventCrit = CurrentlyActiveSkill.PreventCrit;
        // Taken before the caller spends a charge, so it keeps the count from before this use.
        attack.SkillChargesAtStartOfAttack = CurrentlyActiveSkill.ChargesPerBattleLeft;

        attack.CastSFX = CurrentlyActiveSkill.CastSFX;
        attack.HitSFX = CurrentlyActiveSkill.ImpactSFX;
        attack.HitSFX_Capped = CurrentlyActiveSkill.ImpactSFX_Capped;
        attack.PlayMeleeImpactSound = CurrentlyActiveSkill.PlayMeleeImpactSound;
        attack.ShowImpactBlood = CurrentlyActiveSkill.ShowImpactBlood;
        attack.ShowMeleeMovementAnimation = CurrentlyActiveSkill.ShowMeleeAnimation;
        attack.ShowMissileAnimationType = CurrentlyActiveSkill.ShowMissileAnimationType;
        attack.MissileColor = CurrentlyActiveSkill.MissileColor;
        // The global hit delay plus this skill's extra animation time.
        attack.HitDelay = GlobalVariables.DefaultHitDelayAfterAttack + CurrentlyActiveSkill.ExtraHitDelayForAnimation;
        attack.HitAnimationType = CurrentlyActiveSkill.ImpactVFX;
        attack.CastAnimationType = CurrentlyActiveSkill.CastVFX;
        attack.LocationAnimationType = CurrentlyActiveSkill.LocationVFX;
        attack.HitShaderAnimationType = CurrentlyActiveSkill.ImpactShaderEffect;
        attack.SpecialInteractionDelay = CurrentlyActiveSkill.ExtraSpecialInteractionDelay;
        attack.PreventImpactAnimationOnCaster = CurrentlyActiveSkill.PreventImpactAnimationOnCaster;

        // UseActivatedSkillOnLocation overwrites this afterwards with the chosen tile.
        attack.SpecialLocation = new Vector2Int(-99, -99);

        return attack;
    }

    /// <summary>
    /// Builds an attack from any skill and user without reading CurrentlyActiveSkill or touching
    /// the combat log. Unlike CreateAttackOutOfSkill, it leaves TargetUnit, UnitInitiated, ManaCost
    /// and ConsumesTurns to the caller.
    /// </summary>
    public AttackDetails CreateNonTraditionalAttackOutOfSkill(Skill skill, Unit user)
    {
        AttackDetails attack = new AttackDetails();

        attack.AttackingUnit = user;

        attack.BasedOnSkill = skill;
        attack.piercing = skill.Piercing;

        attack.specialdamagetype = skill.specialdamagetype;
        attack.CanPushBarrel = skill.CanPushBarrels;
        attack.MeleeSkill = skill.MeleeSkill;
        attack.DontCheckForKnockback = skill.DontCheckForKnockback;
        attack.KnockbackAmount = skill.GuaranteedMeleeKnockback;
        attack.ChargeAttack = skill.Charge;
        attack.ApplyBuffOnTarget = skill.CausesBuffOnTarget;
        attack.ChanceToCauseBuffOnTarget = skill.ChanceToCauseBuffOnTarget;
        attack.ApplyBuffOnSelf = skill.CausesBuffOnSelf;
        attack.ChanceToCauseBuffOnSelf = skill.ChanceToCauseBuffOnSelf;
        attack.BuffDuration = skill.BuffDuration;
        if (attack.BuffDuration == 0)
        {
            if (attack.ApplyBuffOnTarget)
            {
                attack.BuffDuration = attack.ApplyBuffOnTarget.DefaultDuration;
            }
            else if (attack.ApplyBuffOnSelf)
            {
                attack.BuffDuration = attack.ApplyBuffOnSelf.DefaultDuration;
            }
        }
        attack.LoggingType = skill.loggingtype;
        attack.PreventCrit = skill.PreventCrit;
        attack.SkillChargesAtStartOfAttack = skill.ChargesPerBattleLeft;
        attack.CastSFX = skill.CastSFX;
        attack.HitSFX = skill.ImpactSFX;
        attack.HitSFX_Capped = skill.ImpactSFX_Capped;
        attack.PlayMeleeImpactSound = skill.PlayMeleeImpactSound;
        attack.ShowImpactBlood = skill.ShowImpactBlood;
        attack.ShowMeleeMovementAnimation = skill.ShowMeleeAnimation;
        attack.ShowMissileAnimationType = skill.ShowMissileAnimationType;
        attack.MissileColor = skill.MissileColor;
        attack.HitDelay = GlobalVariables.DefaultHitDelayAfterAttack + skill.ExtraHitDelayForAnimation;
        attack.HitAnimationType = skill.ImpactVFX;
        attack.CastAnimationType = skill.CastVFX;
        attack.LocationAnimationType = skill.LocationVFX;
        attack.HitShaderAnimationType = skill.ImpactShaderEffect;
        attack.SpecialInteractionDelay = skill.ExtraSpecialInteractionDelay;
        attack.PreventImpactAnimationOnCaster = skill.PreventImpactAnimationOnCaster;

        attack.SpecialLocation = new Vector2Int(-99, -99);

        return attack;
    }

    public void DebugSkillAnimationTest(Skill skill, Unit Caster, Unit Target)
    {
        // Instantiate works on a copy, so clearing stat scaling and zeroing damage, turns and mana
        // leave the original Skill asset unchanged while its animations play.
        skill = Object.Instantiate(skill);
        skill.DamageScalesFromStats.Clear();
        AttackDetails attack = CreateNonTraditionalAttackOutOfSkill(skill, Caster);
        attack.TargetUnit = Target;
        attack.damage = 0;
        attack.ConsumesTurns = 0;
        attack.ManaCost = 0;

        AttackManager.instance.HandleAttack(attack);
    }
}
