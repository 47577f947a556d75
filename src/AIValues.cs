/*
 * Holds numeric weights as public static fields with default values. None is const or readonly, so
 * any code can change them at runtime and every reader sees the change. The partial AI class
 * declared before them adds no members in this part.
 */
using UnityEngine;

public partial class AI : MonoBehaviour
{
}
public static class AIValues
{
    public static float NeutralUnitTargeting_Penalty_Modifier = 0.33f;
    public static float MoveTowards_DamageTile_PenaltyModifier = 0.5f;
    public static float MovementHazardAvoidance_Value = 0.1f;

    /// <summary>
    /// Declared as an int, unlike every other weight in this class, which are all floats.
    /// </summary>
    public static int ValueLimitForSituationalOpportunity = 1;
    public static float OverkillPerPoint_Penalty_Value = 1f;
    public static float Knockout_Bonus_Value = 20f;
    public static float MinimumAcceptableSkill_Value = 1f;
    public static float Healing_BonusPerPoint_Value = 0.75f;
    public static float Mana_BonusPerPoint_Value = 0.2f;

    public static float Knockback_SpecificDisturbBonusPerTile_Value = 0.5f;

    public static float InstantSkill_Bonus_Multiplier = 1.5f;

    public static float SkillManaCost_Penalty_Value = 0.25f;
    public static float SkillLastChargeCost_Penalty_Value = 0.1f;
    public static float SkillRarity_Bonus_Value = 0.1f;

    public static float GeneralValueFromBuff = 5f;
    public static float GeneralValueFromObjectDestructionAOE = 4f;
    public static float ResurrectionBonus_Value = 10f;
    public static float GeneralValueFromGettingNextToValueTarget = 6f;

    public static float ValuePenaltyForSneakingMisuse = 15f;
}
