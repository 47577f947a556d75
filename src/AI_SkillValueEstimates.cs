/*
 * Scores how much a candidate skill use is worth to the AI-controlled unit, as floats built from
 * damage, kills, healing, mana, buffs, tiles, knockback and summons.
 * EstimateDamageValueAgainstTarget scores one unit, and the location, situational and general
 * estimators call back into it for splash and global damage. Each estimator walks the skill's
 * immediate interactions, then its regular interactions, through a local switch, so an interaction
 * listed in both lists is counted twice. Per-unit results are usually passed through
 * AdjustValueBasedOnTeam and weighted by EstimateUnitValue(Current_Team). Caster state such as
 * Current_ControlledAIUnit, Current_Team, Current_AIRole, Current_HPPercentage and
 * Current_BonusToKB is only read here, never written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public partial class AI : MonoBehaviour
{
	/// <summary>
	/// Positive results mean damage dealt, negative results mean healing given. ThisIsFromAOEEffect
	/// stops KillUnit from forcing a kill, so splash hits are scored on their computed damage only.
	/// </summary>
	private float EstimateDamageValueAgainstTarget(Skill skill, Unit Target, bool ThisIsFromAOEEffect = false)
	{
		if (Target.Dead)
		{
			// A resurrection counts like healing, so it returns a negative value: with strength 50
			// and MaxHP 40 it is -20 minus ResurrectionBonus_Value. Any other skill on a corpse
			// scores 0.
			if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.ResurrectTarget))
			{
				return 0f - (float)skill.SpecialEffectStrength / 100f * (float)Target.CharacterDetails.MaxHP.GetValue() - AIValues.ResurrectionBonus_Value;
			}
			return 0f;
		}
		// When the caster hits itself with zero or positive base damage, the result is 0. Negative
		// base damage on itself still goes on and is scored as healing.
		if (Target == Current_ControlledAIUnit && skill.BaseDamage >= 0)
		{
			return 0f;
		}
		float value = 0f;
		bool targetKilled = false;
		int overkill = 0;
		// This is the base damage before any interaction. The local function below changes this
		// captured variable and value, so everything after it sees the adjusted damage.
		int damage = SkillController.instance.HowMuchDamageWillAttackDo(Current_ControlledAIUnit, Target, skill);
		// This must run after currentHP is read and before the object and kill checks. Those
		// checks depend on the damage it raises or, for KillUnit, replaces.
		void EstimateEffectsValueOnDamage()
		{
			int AddedDamage = 0;
			// The cases run in list order on the running damage. An increase listed earlier
			// therefore also enlarges the healing, mana drain or crit bonus worked out later from
			// that damage.
			void AddSpecialInteractionBenefitToValue(SkillSpecialInteraction interaction)
			{
				switch (interaction)
				{
				case SkillSpecialInteraction.IncreaseDamageByNearbyBlood:
					// The strength is added as a flat number. DamageDoubled doubles only this
					// added part, not the base damage.
					AddedDamage = skill.SpecialEffectStrength;
					if (DamageDoubled)
					{
						AddedDamage *= 2;
					}
					damage += AddedDamage;
					break;
				case SkillSpecialInteraction.IncreaseDamageForEachDTileUnder11:
					AddedDamage = skill.SpecialEffectStrength;
					if (DamageDoubled)
					{
						AddedDamage *= 2;
					}
					damage += AddedDamage;
					break;
				case SkillSpecialInteraction.IncreaseDamagePercentuallyByDistanceMinusOne:
					// No distance is measured here; a fixed factor of 2 is used. With damage 12
					// and strength 25: 12*0.25=3, times 2 gives 6, so damage becomes 18, or 24
					// when DamageDoubled.
					AddedDamage = 2 * Mathf.RoundToInt((float)damage * 0.01f * (float)skill.SpecialEffectStrength);
					if (DamageDoubled)
					{
						AddedDamage *= 2;
					}
					damage += AddedDamage;
					break;
				case SkillSpecialInteraction.IncreaseDamagePercentuallyByDistance:
					AddedDamage = 2 * Mathf.RoundToInt((float)damage * 0.01f * (float)skill.SpecialEffectStrength);
					if (DamageDoubled)
					{
						AddedDamage *= 2;
					}
					damage += AddedDamage;
					break;
				case SkillSpecialInteraction.DoubledCritChance:
					if (!Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CritImmunity))
					{
						// The expected crit gain is the crit chance clamped to 0..0.5, times
						// damage, times 0.7. With 30% crit and damage 20: 0.3*20*0.7=4.2, rounded
						// to 4, so damage becomes 24. An 80% chance is clamped to 0.5.
						damage += Mathf.RoundToInt(Mathf.Clamp((float)Current_ControlledAIUnit.CharacterDetails.CriticalChance.GetValue() * 0.01f, 0f, 0.5f) * (float)damage * 0.7f);
					}
					break;
				case SkillSpecialInteraction.HealingBasedOnDamage:
					// The healing goes back to the caster and is scored with the damage as it
					// stands at this point in the interaction order.
					value += EstimateValueFromHealingEffect(Current_ControlledAIUnit, Mathf.RoundToInt((float)damage * 0.01f * (float)skill.SpecialEffectStrength));
					break;
				case SkillSpecialInteraction.ManaDrainBasedOnDamage:
				{
					int drainAmount = Mathf.RoundToInt((float)damage * 0.01f * (float)skill.SpecialEffectStrength);
					int gainedMana = Current_ControlledAIUnit.ClampManaAdjustmentAmount(drainAmount);
					int lostMana = Target.ClampManaAdjustmentAmount(-drainAmount);
					// Both clamped amounts are counted: the caster's gain is positive and the
					// target's loss comes back as a negative count, so it is subtracted, with both
					// clamps going through the units' own rules.
					value += AIValues.Mana_BonusPerPoint_Value * (float)(gainedMana - lostMana);
					break;
				}
				case SkillSpecialInteraction.KillUnit:
					if (!ThisIsFromAOEEffect)
					{
						// On a direct hit, KillUnit sets damage to exactly the current HP. The
						// kill check later passes with an overkill of 0.
						damage = Target.CharacterDetails.CurrentHP;
					}
					break;
				}
			}
			foreach (SkillSpecialInteraction immediateSpecialInteraction in skill.ImmediateSpecialInteractions)
			{
				AddSpecialInteractionBenefitToValue(immediateSpecialInteraction);
			}
			foreach (SkillSpecialInteraction specialInteraction in skill.SpecialInteractions)
			{
				AddSpecialInteractionBenefitToValue(specialInteraction);
			}
		}
		// This HP snapshot is compared with the final damage in both the object branch and the
		// unit branch.
		int currentHP = Target.CharacterDetails.CurrentHP;
		EstimateEffectsValueOnDamage();
		// For objects, any value already added by healing or mana drain is dropped. The result is
		// 0 or the breaking value, never a KO bonus.
		if ((bool)Target.Object)
		{
			if ((Target.ObjectType == ObjectUnit.Barrel && skill.CanPushBarrels) || skill.GuaranteedMeleeKnockback > 0 || DoesSkillHaveTheseInteractions(skill, new List<SkillSpecialInteraction>
			{
				SkillSpecialInteraction.KnockbackTarget,
				SkillSpecialInteraction.RandomDirectionKnockback,
				SkillSpecialInteraction.KnockbackBasedOnCharges,
				SkillSpecialInteraction.KnockbackBasedOnTargetHP,
				SkillSpecialInteraction.KnockbackPlusRandomKBIfCollission,
				SkillSpecialInteraction.KnockbackBasedOnCurrentAP,
				SkillSpecialInteraction.KnockbackAllEnemiesInSameDirection
			}))
			{
				// Skills that push barrels or knock back score nothing against an object here.
				return 0f;
			}
			if (currentHP <= damage)
			{
				// This needs damage at least equal to the object's HP. For example, HP 5 and
				// damage 5 breaks it.
				return EstimateValueForBreakingObject(Target.CurrentLocation);
			}
			return 0f;
		}
		if (damage > 0)
		{
			// A unit with buff 499 is never counted as killed, however large the damage.
			if (damage >= currentHP && !Target.DoesUnitHaveThisBuff(499))
			{
				targetKilled = true;
				// With HP 10 and damage 16, overkill is 6. The score below is then 16 minus 6
				// times OverkillPerPoint_Penalty_Value.
				overkill = damage - currentHP;
			}
			else if (Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusCritIfTargetHasMoreHP) && currentHP > Current_ControlledAIUnit.CharacterDetails.CurrentHP)
			{
				// This extra 20% of the damage applies only when the target survives and has more
				// HP than the caster.
				value += (float)damage * 0.2f;
			}
			// Per-unit damage value is clamped to 0..1000, so a large overkill penalty cannot turn
			// a kill negative.
			value += Mathf.Clamp((float)damage - (float)overkill * AIValues.OverkillPerPoint_Penalty_Value, 0f, 1000f);
		}
		else if (damage < 0)
		{
			// Negative damage heals the target, so its healing value is subtracted.
			value -= EstimateValueFromHealingEffect(Target, -damage);
		}
		if (value == 1000f)
		{
			Debug.LogWarning("!!! SOMETHING WRONG WITH AI TARGET VALUE (Maybe...), VALUE OVER 1000");
		}
		if (targetKilled)
		{
			// The specter bonus is added only on a predicted kill.
			if (DoesSkillHaveThisInteraction(skill, SkillSpecialInteraction.IfTargetDiesSpawn1HPSpecter))
			{
				value += 10f;
			}
			// The KO bonus is split by target type: team 2 or higher gets 10%, summoned units 20%,
			// and all others the full KO_Bonus_Value. The team test comes first.
			if (Target.Team >= 2)
			{
				value += KO_Bonus_Value * 0.1f;
			}
			else if (Target.Summoned)
			{
				value += KO_Bonus_Value * 0.2f;
			}
			else
			{
				value += KO_Bonus_Value;
			}
		}
		return value;
	}
	/// <summary>
	/// The requested amount is clamped by the unit. When more than half of it would be wasted and
	/// the unit has over 12 HP, it scores 0. Request 20, clamped to 8: 20 &gt; 16 and HP 30 gives
	/// 0. Clamped to 12: 20 &lt; 24, so it gives 12 per-point bonuses.
	/// </summary>
	private float EstimateValueFromHealingEffect(Unit Target, int HealingAmount)
	{
		int healingAmount = HealingAmount;
		HealingAmount = Target.ClampHealingAmount(HealingAmount);
		if (healingAmount > HealingAmount * 2 && Target.CharacterDetails.CurrentHP > 12)
		{
			return 0f;
		}
		return (float)HealingAmount * AIValues.Healing_BonusPerPoint_Value;
	}
	/// <summary>
	/// Sums the worth of the effects that trigger at EffectActivationLocation. IncludeAOEDamage
	/// false skips the three area-damage cases. Target is used only for liquid spreading and for
	/// debuff spreading.
	/// </summary>
	private float EstimateValueFromSkillLocationEffects(Skill skill, Vector2Int EffectActivationLocation, bool IncludeAOEDamage = true, Unit Target = null)
	{
		float effectsvalue = 0f;
		void AddSpecialInteractionBenefitToValue(SkillSpecialInteraction interaction)
		{
			List<Unit> affectedUnits = null;
			float unitValue = 0f;
			float tileChance = 0f;
			switch (interaction)
			{
			case SkillSpecialInteraction.SpawnDynamicTilesAroundTarget:
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: true, ExcludeObjects: true);
				// ChanceToSpawnTile is used as a multiplier unchanged. Each unit's tile value is
				// team-adjusted and then weighted by unit value.
				tileChance = (float)skill.ChanceToSpawnTile;
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateValueFromCausingDynamicTileEnterActivation(skill.SpawnThisTile, unit) * tileChance;
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue) * unit.EstimateUnitValue(Current_Team);
				}
				break;
			case SkillSpecialInteraction.SpawnDynamicTilesAroundTarget_AndOnCenter:
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: false, ExcludeObjects: true);
				tileChance = (float)skill.ChanceToSpawnTile;
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateValueFromCausingDynamicTileEnterActivation(skill.SpawnThisTile, unit) * tileChance;
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue) * unit.EstimateUnitValue(Current_Team);
				}
				break;
			case SkillSpecialInteraction.SpawnDynamicTilesNextToTarget:
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: true, ExcludeObjects: true);
				// The chance is scaled by strength/8. For example, strength 2 multiplies it by
				// 0.25.
				tileChance = (float)skill.ChanceToSpawnTile * ((float)skill.SpecialEffectStrength / 8f);
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateValueFromCausingDynamicTileEnterActivation(skill.SpawnThisTile, unit) * tileChance;
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue) * unit.EstimateUnitValue(Current_Team);
				}
				break;
			case SkillSpecialInteraction.KnockbackUnitsAroundTarget:
				// Objects are included here, and each knockback value is added as it comes, with
				// no team adjustment or unit weighting in this method.
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: true, ExcludeObjects: false);
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateValueFromKnockback(EffectActivationLocation, unit, skill.SpecialEffectStrength);
					effectsvalue += unitValue;
				}
				break;
			case SkillSpecialInteraction.AoEDamage:
			{
				if (!IncludeAOEDamage)
				{
					break;
				}
				// AoEDamage hits the centre too; AoEDamage_IgnoreCenter leaves it out.
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: false, ExcludeObjects: false);
				foreach (Unit unit in affectedUnits)
				{
					// Splash hits pass ThisIsFromAOEEffect, so KillUnit does not force a kill on
					// every unit in the area.
					unitValue = EstimateDamageValueAgainstTarget(skill, unit, ThisIsFromAOEEffect: true);
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue) * unit.EstimateUnitValue(Current_Team);
				}
				break;
			}
			case SkillSpecialInteraction.AoEDamage_IgnoreCenter:
			{
				if (!IncludeAOEDamage)
				{
					break;
				}
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: true, ExcludeObjects: false);
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateDamageValueAgainstTarget(skill, unit, ThisIsFromAOEEffect: true);
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue) * unit.EstimateUnitValue(Current_Team);
				}
				break;
			}
			case SkillSpecialInteraction.SpreadThroughLiquid:
				// Each unit reached through the liquid is scored for both damage and the skill's
				// on-target effects, including knockback.
				affectedUnits = GetAdditionalUnitsSkillWillSpreadTo(skill, EffectActivationLocation, Target);
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateDamageValueAgainstTarget(skill, unit, ThisIsFromAOEEffect: true);
					unitValue += EstimateValueFromSkillEffectsOnTarget(skill, unit, EstimateKBValue: true);
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue) * unit.EstimateUnitValue(Current_Team);
				}
				break;
			case SkillSpecialInteraction.DealDamageToXRandomUnitsWithinRange:
			{
				if (!IncludeAOEDamage)
				{
					break;
				}
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: false, ExcludeObjects: false);
				// The caster never counts as a possible random target. If no one else is in range,
				// the case adds nothing and no division by zero happens.
				affectedUnits.Remove(Current_ControlledAIUnit);
				if (affectedUnits.Count == 0)
				{
					break;
				}
				// Each unit is hit with chance strength/count, capped at 1. Strength 2 with 5
				// units gives 0.4 each; with 1 unit it gives 1.
				float hitChance = Mathf.Clamp((float)skill.SpecialEffectStrength / (float)affectedUnits.Count, 0f, 1f);
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateDamageValueAgainstTarget(skill, unit, ThisIsFromAOEEffect: true) * hitChance;
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue) * unit.EstimateUnitValue(Current_Team);
				}
				break;
			}
			case SkillSpecialInteraction.SpreadDebuffsToSurroundingUnits:
			{
				// Without a target there are no debuffs to copy, so nothing is added.
				if (!Target)
				{
					break;
				}
				float debuffValue = 0f;
				foreach (Buff activeBuff in Target.ActiveBuffs)
				{
					if (activeBuff.Debuff)
					{
						debuffValue += EstimateValueFromDebuffOrFlippedValueFromBuff(activeBuff, Target);
					}
				}
				// Spreads only when the target's debuffs add up to a positive value; that value is
				// split evenly across the non-object units within one tile around the target.
				if (!(debuffValue <= 0f))
				{
					affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, 1, ExcludeCenter: true, ExcludeObjects: true);
					// If no units surround the target, the division gives infinity. It is harmless
					// only because the loop that follows is empty.
					float valuePerUnit = debuffValue / (float)affectedUnits.Count;
					foreach (Unit unit in affectedUnits)
					{
						unitValue = AdjustValueBasedOnTeam(unit, valuePerUnit);
						effectsvalue += unitValue * unit.EstimateUnitValue(Current_Team);
					}
				}
				break;
			}
			case SkillSpecialInteraction.RandomDebuffToAllSurrounding:
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: true, ExcludeObjects: false);
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateValueFromDebuffOrFlippedValueFromBuff(RandomDebuff, unit);
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue);
				}
				break;
			case SkillSpecialInteraction.DebuffToSurroundingUnits:
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: true, ExcludeObjects: false);
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateValueFromDebuffOrFlippedValueFromBuff(skill.CausesBuffOnTarget, unit);
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue);
				}
				break;
			case SkillSpecialInteraction.AoEBuff:
				// Unlike the surrounding cases, AoEBuff includes the centre tile and excludes
				// objects.
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: false, ExcludeObjects: true);
				foreach (Unit unit in affectedUnits)
				{
					unitValue = EstimateValueFromDebuffOrFlippedValueFromBuff(skill.CausesBuffOnTarget, unit);
					effectsvalue += AdjustValueBasedOnTeam(unit, unitValue);
				}
				break;
			case SkillSpecialInteraction.DebuffToSurroundingEnemies:
				affectedUnits = GetUnitsWithinAOE(EffectActivationLocation, skill.AOERange, ExcludeCenter: true, ExcludeObjects: false);
				foreach (Unit unit in affectedUnits)
				{
					// Only units outside the caster's team are scored, so allies in the area add
					// nothing.
					if (unit.Team != Current_Team)
					{
						unitValue = EstimateValueFromDebuffOrFlippedValueFromBuff(skill.CausesBuffOnTarget, unit);
						effectsvalue += AdjustValueBasedOnTeam(unit, unitValue);
					}
				}
				break;
			// These interactions are listed with no value here.
			case SkillSpecialInteraction.SpawnDynamicTilesFromCasterToTarget:
			case SkillSpecialInteraction.DamageUnitsBehindTarget:
			case SkillSpecialInteraction.DamageUnitsBehindTargetUntilNoMore:
			case SkillSpecialInteraction.MakeBloodDisappearFromTile:
			case SkillSpecialInteraction.LiquidSpread_AddRandomKB:
				break;
			}
		}
		foreach (SkillSpecialInteraction immediateSpecialInteraction in skill.ImmediateSpecialInteractions)
		{
			AddSpecialInteractionBenefitToValue(immediateSpecialInteraction);
		}
		foreach (SkillSpecialInteraction specialInteraction in skill.SpecialInteractions)
		{
			AddSpecialInteractionBenefitToValue(specialInteraction);
		}
		if (skill.AINotes.Contains(AIOperationalNotes.Special_HeroicLeap))
		{
			// Every unit within one tile of the landing spot is scored as a knockback of strength
			// 3, using the default AOE flags.
			List<Unit> unitsWithinAOE = GetUnitsWithinAOE(EffectActivationLocation, 1);
			foreach (Unit item in unitsWithinAOE)
			{
				effectsvalue += EstimateValueFromKnockback(EffectActivationLocation, item, 3);
			}
		}
		return effectsvalue;
	}
	/// <summary>
	/// Scores a unit standing directly behind the target, as seen from UserLocation, for the
	/// damage-behind interactions. Only that single tile is checked, including for the UntilNoMore
	/// variant.
	/// </summary>
	private float EstimateValueFromCurrentSituationalPosition(Skill skill, Unit Target, Vector2Int UserLocation)
	{
		float effectsvalue = 0f;
		void AddSpecialInteractionBenefitToValue(SkillSpecialInteraction interaction)
		{
			if (interaction == SkillSpecialInteraction.DamageUnitsBehindTarget || interaction == SkillSpecialInteraction.DamageUnitsBehindTargetUntilNoMore)
			{
				// Each axis is reduced to its sign. With the user at (2,2) and the target at
				// (5,3), the direction is (1,1) and the tile checked is (6,4).
				Vector2Int direction = new Vector2Int(Mathf.Clamp(Target.CurrentLocation.x - UserLocation.x, -1, 1), Mathf.Clamp(Target.CurrentLocation.y - UserLocation.y, -1, 1));
				Unit unitBehind = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(Target.CurrentLocation + direction);
				if ((bool)unitBehind)
				{
					float value = EstimateDamageValueAgainstTarget(skill, unitBehind, ThisIsFromAOEEffect: true);
					value = AdjustValueBasedOnTeam(unitBehind, value);
					effectsvalue += value * unitBehind.EstimateUnitValue(Current_Team);
				}
			}
		}
		foreach (SkillSpecialInteraction immediateSpecialInteraction in skill.ImmediateSpecialInteractions)
		{
			AddSpecialInteractionBenefitToValue(immediateSpecialInteraction);
		}
		foreach (SkillSpecialInteraction specialInteraction in skill.SpecialInteractions)
		{
			AddSpecialInteractionBenefitToValue(specialInteraction);
		}
		return effectsvalue;
	}
	/// <summary>
	/// Scores effects that do not depend on a chosen target tile: global damage, buffs and
	/// knockback, summons, cooldown and charge gains, map-wide tile changes, and whether the skill
	/// moves the caster into melee.
	/// </summary>
	private float EstimateGeneralValueFromSkillEffects(Skill skill)
	{
		float effectsvalue = 0f;
		bool SkillPlacesCasterNextToEnemy = false;
		void AddSpecialInteractionBenefitToValue(SkillSpecialInteraction interaction)
		{
			switch (interaction)
			{
			case SkillSpecialInteraction.TeleportCaster:
				// Teleports, jumps and Charge only set the flag here. The role-based value is
				// applied once, after all interactions have been walked.
				SkillPlacesCasterNextToEnemy = true;
				break;
			case SkillSpecialInteraction.SpawnDynamicTilesEverywhere:
				effectsvalue += 8f;
				break;
			case SkillSpecialInteraction.ResetCooldowns:
			{
				// Cooldowns are summed over the caster's skills, the skills given by its items,
				// and its racial skill.
				int totalCooldown = 0;
				foreach (Skill ownedSkill in Current_ControlledAIUnit.CharacterDetails.Skills)
				{
					totalCooldown += ownedSkill.CurrentCooldown;
				}
				foreach (Item equippedItem in Current_ControlledAIUnit.CharacterDetails.EquippedItems)
				{
					if (equippedItem != null && (bool)equippedItem.GivesSkill)
					{
						totalCooldown += equippedItem.GivesSkill.CurrentCooldown;
					}
				}
				if ((bool)Current_ControlledAIUnit.CharacterDetails.RacialSkill)
				{
					totalCooldown += Current_ControlledAIUnit.CharacterDetails.RacialSkill.CurrentCooldown;
				}
				// The reset is worth the total cooldown only below 50% HP or above 3 total turns.
				// For example, a total of 3 at full HP gives 0, while 4 gives 4.
				if (Current_HPPercentage < 0.5f || totalCooldown > 3)
				{
					effectsvalue += (float)totalCooldown;
				}
				break;
			}
			case SkillSpecialInteraction.TurnBloodIntoXTile:
			{
				List<DynamicTile> bloodTiles = BattleMapManager.instance.GetAllTilesOfType(DynamicTileType.Blood);
				// Blood tiles are scored only when AOERange is 10 or more; otherwise this case
				// adds nothing.
				if (skill.AOERange >= 10)
				{
					foreach (DynamicTile tile in bloodTiles)
					{
						Unit unitOnTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(tile.Location);
						if ((bool)unitOnTile)
						{
							float tileValue = EstimateValueFromCausingDynamicTileEnterActivation(skill.SpawnThisTile, unitOnTile);
							tileValue = AdjustValueBasedOnTeam(unitOnTile, tileValue);
							tileValue *= unitOnTile.EstimateUnitValue(Current_Team);
							effectsvalue += tileValue;
						}
					}
				}
				break;
			}
			case SkillSpecialInteraction.DamageToAllUnitsOnTileType:
			{
				List<DynamicTile> matchingTiles = BattleMapManager.instance.GetAllTilesOfType(skill.SpawnThisTile);
				foreach (DynamicTile tile in matchingTiles)
				{
					Unit unitOnTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(tile.Location);
					if ((bool)unitOnTile)
					{
						float damageValue = EstimateDamageValueAgainstTarget(skill, unitOnTile, ThisIsFromAOEEffect: true);
						damageValue = AdjustValueBasedOnTeam(unitOnTile, damageValue);
						damageValue *= unitOnTile.EstimateUnitValue(Current_Team);
						effectsvalue += damageValue;
					}
				}
				break;
			}
			case SkillSpecialInteraction.SummonNeutralUnitOnTile:
			case SkillSpecialInteraction.TurnBloodTileIntoNeutralUnit:
				effectsvalue += GetValueForSummonType(skill.SpecialEffectStrength);
				break;
			case SkillSpecialInteraction.SummonNeutralUnitOnAllCorpses:
				foreach (Unit deadUnit in UnitBattleManager.instance.DeadUnitsInGame)
				{
					// Each corpse that can still be targeted adds one summon value.
					if (deadUnit.Dead && !deadUnit.CannotBeTargetedAsDead)
					{
						effectsvalue += GetValueForSummonType(skill.SpecialEffectStrength);
					}
				}
				break;
			case SkillSpecialInteraction.RandomDirectionKnockbackAllEnemies:
				foreach (Unit aliveUnit in UnitBattleManager.instance.AliveUnitsInGame)
				{
					// Knockback-immune units, objects and units on the caster's team are skipped.
					// Each remaining enemy is worth strength plus Current_BonusToKB, team-adjusted
					// and unit-weighted.
					if (!aliveUnit.Dead && !aliveUnit.Object && aliveUnit.Team != Current_Team && !aliveUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBImmunity))
					{
						float knockbackValue = (float)skill.SpecialEffectStrength + (float)Current_BonusToKB;
						knockbackValue = AdjustValueBasedOnTeam(aliveUnit, knockbackValue);
						knockbackValue *= aliveUnit.EstimateUnitValue(Current_Team);
						effectsvalue += knockbackValue;
					}
				}
				break;
			case SkillSpecialInteraction.SummonUnitsBasedOnCharges:
				// The summon value is multiplied by the charges left in this battle, so 0 charges
				// gives 0.
				effectsvalue += (float)skill.ChargesPerBattleLeft * GetValueForSummonType(skill.SpecialEffectStrength);
				break;
			case SkillSpecialInteraction.CreateSpecter:
				effectsvalue += 10f;
				// A specter is worth 10, or 22 when the skill lacks AlternativeInteraction.
				if (!DoesSkillHaveThisInteraction(skill, SkillSpecialInteraction.AlternativeInteraction))
				{
					effectsvalue += 12f;
				}
				break;
			case SkillSpecialInteraction.CreateClone:
				effectsvalue += 30f;
				break;
			case SkillSpecialInteraction.AddOneChargeToAllSkills:
			{
				// Every skill with ChargesPerBattle of 0 or more adds 4, whether it comes from the
				// skill list, an item or the racial skill.
				int chargeValue = 0;
				foreach (Skill ownedSkill in Current_ControlledAIUnit.CharacterDetails.Skills)
				{
					if (ownedSkill.ChargesPerBattle >= 0)
					{
						chargeValue += 4;
					}
				}
				foreach (Item equippedItem in Current_ControlledAIUnit.CharacterDetails.EquippedItems)
				{
					if (equippedItem != null && (bool)equippedItem.GivesSkill && equippedItem.GivesSkill.ChargesPerBattle >= 0)
					{
						chargeValue += 4;
					}
				}
				if ((bool)Current_ControlledAIUnit.CharacterDetails.RacialSkill && Current_ControlledAIUnit.CharacterDetails.RacialSkill.ChargesPerBattle >= 0)
				{
					chargeValue += 4;
				}
				effectsvalue += (float)chargeValue;
				break;
			}
			case SkillSpecialInteraction.HealSelf:
				effectsvalue += EstimateValueFromHealingEffect(Current_ControlledAIUnit, skill.SpecialEffectStrength);
				break;
			case SkillSpecialInteraction.TurnWaterIntoXTile:
			{
				List<DynamicTile> waterTiles = BattleMapManager.instance.GetAllTilesOfType(DynamicTileType.Water);
				// Like the blood case, water tiles are scored only when AOERange is at least 10.
				if (skill.AOERange >= 10)
				{
					foreach (DynamicTile tile in waterTiles)
					{
						Unit unitOnTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(tile.Location);
						if ((bool)unitOnTile)
						{
							float tileValue = EstimateValueFromCausingDynamicTileEnterActivation(skill.SpawnThisTile, unitOnTile);
							tileValue = AdjustValueBasedOnTeam(unitOnTile, tileValue);
							tileValue *= unitOnTile.EstimateUnitValue(Current_Team);
							effectsvalue += tileValue;
						}
					}
				}
				break;
			}
			case SkillSpecialInteraction.DamageAllEnemies:
				foreach (Unit aliveUnit in UnitBattleManager.instance.AliveUnitsInGame)
				{
					if (!aliveUnit.Dead && !aliveUnit.Object && aliveUnit.Team != Current_Team)
					{
						float damageValue = EstimateDamageValueAgainstTarget(skill, aliveUnit, ThisIsFromAOEEffect: true);
						damageValue = AdjustValueBasedOnTeam(aliveUnit, damageValue);
						damageValue *= aliveUnit.EstimateUnitValue(Current_Team);
						effectsvalue += damageValue;
					}
				}
				break;
			case SkillSpecialInteraction.ApplyBuffToAllEnemies:
				foreach (Unit aliveUnit in UnitBattleManager.instance.AliveUnitsInGame)
				{
					if (!aliveUnit.Dead && !aliveUnit.Object && aliveUnit.Team != Current_Team)
					{
						// Both buff-to-all cases pass skill.BuffDuration and skip unit-value
						// weighting, matching the surrounding-debuff cases.
						float buffValue = EstimateValueFromDebuffOrFlippedValueFromBuff(skill.CausesBuffOnTarget, aliveUnit, skill.BuffDuration);
						buffValue = AdjustValueBasedOnTeam(aliveUnit, buffValue);
						effectsvalue += buffValue;
					}
				}
				break;
			case SkillSpecialInteraction.ApplyBuffToAllFriendly:
				foreach (Unit aliveUnit in UnitBattleManager.instance.AliveUnitsInGame)
				{
					if (!aliveUnit.Dead && !aliveUnit.Object && aliveUnit.Team == Current_Team)
					{
						float buffValue = EstimateValueFromDebuffOrFlippedValueFromBuff(skill.CausesBuffOnTarget, aliveUnit, skill.BuffDuration);
						buffValue = AdjustValueBasedOnTeam(aliveUnit, buffValue);
						effectsvalue += buffValue;
					}
				}
				break;
			case SkillSpecialInteraction.KnockbackAllEnemiesInSameDirection:
				// The value is (enemies remaining - 1) times (strength + KB bonus). With 4
				// enemies, strength 2 and bonus 1, it is 9; with a single enemy, it is 0.
				effectsvalue += (float)((TotalEnemiesRemaining - 1) * (skill.SpecialEffectStrength + Current_BonusToKB));
				break;
			case SkillSpecialInteraction.TurnAllBloodTilesIntoNeutralUnits:
			{
				List<DynamicTile> bloodTiles = BattleMapManager.instance.GetAllTilesOfType(DynamicTileType.Blood);
				// At most 6 blood tiles are counted; the seventh one ends the loop.
				int maxSummons = 6;
				int summonCount = 0;
				foreach (DynamicTile tile in bloodTiles)
				{
					summonCount++;
					if (summonCount > maxSummons)
					{
						break;
					}
					effectsvalue += GetValueForSummonType(skill.SpecialEffectStrength);
				}
				break;
			}
			case SkillSpecialInteraction.JumpToTile:
			case SkillSpecialInteraction.JumpToTile_PerformNoTargetSkillAfter:
			case SkillSpecialInteraction.JumpToTile_PerformSkillOnNextInDiretionAfter:
				SkillPlacesCasterNextToEnemy = true;
				break;
			case SkillSpecialInteraction.DestroyAllObjects:
				foreach (Unit aliveUnit in UnitBattleManager.instance.AliveUnitsInGame)
				{
					// Every object among the alive units adds its breaking value at its own
					// location.
					if ((bool)aliveUnit.Object)
					{
						effectsvalue += EstimateValueForBreakingObject(aliveUnit.CurrentLocation);
					}
				}
				break;
			// These interactions add no general value here.
			case SkillSpecialInteraction.IncreaseDamagePercentuallyByDistanceMinusOne:
			case SkillSpecialInteraction.DoubledCritChance:
			case SkillSpecialInteraction.SpawnSmokeAroundTargetAndOnCenter:
			case SkillSpecialInteraction.DoubleRandomBuffDuration:
			case SkillSpecialInteraction.DoubleRandomDebuffDuration:
			case SkillSpecialInteraction.TurnTargetIntoSummoned:
			case SkillSpecialInteraction.RemoveUnitFromBattle:
			case SkillSpecialInteraction.IncreaseDamageBasedOnCharges:
			case SkillSpecialInteraction.KnockbackBasedOnCharges:
			case SkillSpecialInteraction.AOEDamageOnAllDTilesOfType:
			case SkillSpecialInteraction.DoubleDamageOnSummons:
			case SkillSpecialInteraction.KnockbackBasedOnTargetHP:
				break;
			}
		}
		if ((bool)skill.CausesBuffOnSelf)
		{
			// The self-buff value is scaled by its chance out of 100 and subtracted; at 50% only
			// half is taken off. This runs before the interaction loops, but the order does not
			// affect the sum.
			effectsvalue -= EstimateValueFromDebuffOrFlippedValueFromBuff(skill.CausesBuffOnSelf, Current_ControlledAIUnit, skill.BuffDuration) * ((float)skill.ChanceToCauseBuffOnSelf / 100f);
		}
		if (skill.Charge)
		{
			// Set before the loops so that the role check after them sees a Charge skill too.
			SkillPlacesCasterNextToEnemy = true;
		}
		foreach (SkillSpecialInteraction immediateSpecialInteraction in skill.ImmediateSpecialInteractions)
		{
			AddSpecialInteractionBenefitToValue(immediateSpecialInteraction);
		}
		foreach (SkillSpecialInteraction specialInteraction in skill.SpecialInteractions)
		{
			AddSpecialInteractionBenefitToValue(specialInteraction);
		}
		if (SkillPlacesCasterNextToEnemy)
		{
			// Getting next to an enemy adds value for melee roles and subtracts the same amount
			// for ranged roles. Any other role is left unchanged.
			if (Current_AIRole == RoughUnitRoleClassification.Melee)
			{
				effectsvalue += AIValues.GeneralValueFromGettingNextToValueTarget;
			}
			else if (Current_AIRole == RoughUnitRoleClassification.Ranged)
			{
				effectsvalue -= AIValues.GeneralValueFromGettingNextToValueTarget;
			}
		}
		return effectsvalue;
	}
}
