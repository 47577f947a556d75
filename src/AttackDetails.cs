using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One attack and its effects, filled in before the attack resolves and read by the hit, log and
/// animation steps.
/// </summary>
public class AttackDetails
{
    public int damage;

    public int ConsumesTurns;
    public int KnockbackAmount;
    public int ManaCost;

    public bool Crit;
    public PierceType piercing;

    public Unit AttackingUnit;
    public Unit TargetUnit;
    public Character IndirectAttacker; // if a character caused an attack but it should be communicated as if a tile car object caused it

    public SpecialDamageType specialdamagetype;
    public Skill BasedOnSkill;

    public bool CanPushBarrel;
    public bool MeleeSkill;
    public bool DontCheckForKnockback;
    public bool ShowMeleeMovementAnimation;
    public bool ChargeAttack;

    public bool PreventCrit;
    public bool PreventKnockback;
    public bool UnitInitiated;
    public bool ShowImpactBlood;
    public bool PlayMeleeImpactSound;

    public string CastSFX;
    public string HitSFX;
    public string HitSFX_Capped;

    public int ShowMissileAnimationType; // 0 = melee/aoe, 1 = flying, 2 = interpreter
    public int HitAnimationType; // 0 = hurt shake, 1 = impact, 2 = hit shader, -1 not important (when using interpreter)
    public int CastAnimationType; // -1 no cast animation, 0 is crosshair, 1 is on caster depictions
    public int HitShaderAnimationType; // 0 = Shake in wrong directions, 1 = Shake in the correct direction
    public int LocationAnimationType; // 0 location exploision depending on direction arrived from, 1 the targeting location, -1 caster center
    public bool PreventImpactAnimationOnCaster;

    public Color MissileColor;
    public bool PreventImpactAnimation;
    public float HitDelay;
    public float SpecialInteractionDelay;

    public bool IsAttackCausedByUnit()
    {
        // A tile or buff set as attacker overrides the attacking unit, so the attack counts as
        // unit-caused only when neither is set and AttackingUnit exists.
        if (UseTileAsAttacker == null && UseBuffAsAttacker == null && AttackingUnit) return true;
        return false;
    }

    public Buff ApplyBuffOnTarget;
    public Buff ApplyBuffOnSelf;

    /// <summary>
    /// -1 when no duration is given.
    /// </summary>
    public int BuffDuration = -1;
    public float ChanceToCauseBuffOnTarget;
    public float ChanceToCauseBuffOnSelf;

    public int ManaBurn;

    public bool LocationBasedTargeting;

    public Vector2Int SpecialLocation;
    public Vector2Int AttackerStartLocation;

    public bool SubAttack;

    public CombatLogType LoggingType;

    public DynamicTile UseTileAsAttacker;
    public Buff UseBuffAsAttacker;
    public Unit FakeAttacker;

    public List<SkillSpecialInteraction> AfterActionsToProcess = new List<SkillSpecialInteraction>();

    /// <summary>
    /// -1 when no value is set.
    /// </summary>
    public int TempValueForSpecialEffects = -1;

    /// <summary>
    /// Charge count taken before the attack, so later steps can compare against it after charges
    /// are spent.
    /// </summary>
    public int SkillChargesAtStartOfAttack;

    public int RandomNumberForLog;
}
