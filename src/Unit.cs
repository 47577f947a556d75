/*
 * Runs one combatant on the battle grid. It binds a Character's data to its sprite, HP bar,
 * animators and team indicator, and applies the HP, MP, buff and action-point changes that the
 * battle managers request. InitializeUnit sets the unit up once. After that,
 * PerformNewTurnActionsForUnit resets resources at turn start, the ActivateTurnEndEffects
 * coroutine ticks buffs and turn-end traits and then advances the turn handler, and
 * PerformEndTurnActionsForUnit counts cooldowns down. HP changes pass through AdjustHP, which
 * applies death prevention, refreshes the bar, portrait and stat panel, and hands lethal results
 * to UnitBattleManager. Many effects here are built as AttackDetails for AttackManager rather than
 * changing HP directly. Buffs are stored as per-unit clones, and ActivateOnApplyBuff and
 * DeactivateOnApplyBuff keep stat modifiers and side effects in step as buffs come and go.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using I2.Loc;

public class Unit : MonoBehaviour, ITooltipOpener, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
  /// <summary>
  /// Stats, HP, MP, skills and specialities live on this Character. InitializeUnit links it back
  /// through ThisChar.ThisUnit, so the methods that read HP or specialities assume it is set before
  /// they run.
  /// </summary>
  public Character CharacterDetails;

  [Header("Basic")]
  public int UnitID = 0;

  [Header("State-based info")]
  public int Team = 0;
  public int Race = 0;
  /// <summary>
  /// Team restored by UnitBattleManager.ChangeUnitsTeam when a SwitchTeam buff is removed in
  /// DeactivateOnApplyBuff.
  /// </summary>
  public int OriginalTeam = 0;
  public SortingGroup sortingGroup;
  /// <summary>
  /// Set to 1 at each turn start. BerserkTurnCheck hands the turn to the AI only while both this
  /// and MovesLeft are above zero.
  /// </summary>
  public int TurnsLeft = 0;
  /// <summary>
  /// Action points for the current turn. They are recomputed from MaxAP and modifiers at turn start
  /// and changed without clamping by AdjustCurrentMovesInThisTurn.
  /// </summary>
  public int MovesLeft = 0;
  public bool Dead = false;
  public bool Selectable = false;
  public bool UnitHasBeenKnockedOutThisFight = false;
  public bool Sneaking = false;
  public bool CannotBeTargetedAsDead = false;
  public bool CannotBeResurrected = false;
  public bool UnitHasBeenRemovedFromGame = false;
  public int CritPityTimer = 0;
  /// <summary>
  /// Consulted by AdjustHP after the Undying and DefyDeath buffs: each lethal hit with uses left
  /// keeps the unit at 1 HP and spends one use. ShowDamageEstimation keeps the skull hidden while
  /// any uses remain.
  /// </summary>
  public int DeathDefyUsesLeft = 0;
  public int KnockedOutByTeam = -1;
  /// <summary>
  /// ApplyBuff and ApplyCautiousStartBuff add clones made with Instantiate, not the shared database
  /// assets, so per-unit Duration and EffectStrength can change freely. Order matters because
  /// UpdateBuffVisualizationBar shows icons in list order and the type lookups return the first
  /// match.
  /// </summary>
  public List<Buff> ActiveBuffs = new List<Buff>();
  public List<TemporaryOnDeathInteraction> OnDeathInteractions;
  public TurnOrderPortrait TurnOrderPortrait;

  [Header("AI")]
  public bool AIControlled = false;
  public bool AlwaysAI = false;
  /// <summary>
  /// Copied from the character in InitializeUnit, or forced to 1 in debug mode. A Berserk buff
  /// raises a value of 0 to 0.5 before the AI takes over.
  /// </summary>
  public float AIDifficulty = 0f;

  [Header("Special type info")]
  public bool Object = false;
  public bool Summoned = false;
  public bool Clone = false;
  public bool Specter = false;
  public ObjectUnit ObjectType;
  public BarrelType BarrelType;

  [Header("Visuals")]
  public int UnitDefaultSortingOrder = 100;
  public List<SpriteRenderer> BuffVisualizationSprites = new List<SpriteRenderer>();
  public SpriteRenderer UnitSprite;
  public SpriteRenderer UnitBeingTargetedSquare;
  public SpriteRenderer UnitSelectedSquare;
  public SpriteRenderer AboveUnitHPSlider;
  public SpriteRenderer UnitTeamIndicator;
  public Transform UnitHPBarParent;
  public Transform UnitHPBarDamageEstimator;
  public Transform UnitHPBarSkull;
  public TextMeshPro HPBarDamageEstimation;
  /// <summary>
  /// Rich-text prefix that UpdateDamageTextColor rebuilds and puts in front of the estimate number.
  /// It varies with selection and with whether the estimate is healing.
  /// </summary>
  private string DamageTextTags = "<color=#FFA3A3>";
  public Animator UnitAnimator;
  public Animator HitEffectAnimator;
  public Animator HitEffectAnimator_Simple;
  public Animator BuffEffectAnimator;
  public Animator TurnIndicatorAnimator;
  private SpriteRenderer HitEffectRenderer;
  private Material HitEffectMaterial;
  private SineExpansion UnitFlashingTeamIndicator;
  /// <summary>
  /// Shader property IDs cached by InitializeUnit through Shader.PropertyToID, so the material
  /// calls below pass integers instead of property names. They stay 0 until InitializeUnit runs.
  /// </summary>
  private int OutlineInt;
  private int OutlineColorInt;
  private int BrightnessInt;
  private int AddColorInt;
  private int AddColorColorInt;
  private int SineGlowFadeInt;
  /// <summary>
  /// Handle to the running fade-in of the estimate text. FadeInDMGEstimationText clears it when it
  /// finishes and HideDamageEstimation stops it, so a non-null value means a fade is still in
  /// progress.
  /// </summary>
  private Coroutine ActiveDamageTextFade;
  /// <summary>
  /// Last value shown by ShowDamageEstimation. It is negative for healing, so UpdateDamageTextColor
  /// prints its absolute value when it restyles the text.
  /// </summary>
  private int CurrentDamageEstimate;
  private bool DamageEstimateIsForHealing;
  /// <summary>
  /// Set by the pointer enter and exit handlers and read through IsMouseOverThis.
  /// </summary>
  private bool MouseIsOverThis;

  [Header("Targeting connected")]
  public Color TargetingColorInactive;
  public Color TargetingColorActive;
  public Sprite TargetingSpriteInactive;
  public Sprite TargetingSpriteActive;

  private void OnDestroy()
  {
    if (TurnOrderPortrait)
    {
      TurnOrderPortrait.unit = null; // prevent nullrefs when HP / death changes after the unit is destroyed
    }
  }

  /// <summary>
  /// Must run once before the unit is used, because it fills the component references, cached
  /// shader IDs and Character link that most other methods dereference. The Specter field is read
  /// here, so it has to be set beforehand for the reduced alpha to apply.
  /// </summary>
  public void InitializeUnit(Character ThisChar)
  {
    Race = ThisChar.Race;

    CharacterDetails = ThisChar;
    UnitSprite = GetComponent<SpriteRenderer>();
    sortingGroup = GetComponent<SortingGroup>();
    UnitFlashingTeamIndicator = UnitTeamIndicator.GetComponent<SineExpansion>();
    HitEffectRenderer = HitEffectAnimator.GetComponent<SpriteRenderer>();
    // Renderer.material returns this renderer's own material instance, so the tint and add-colour
    // changes made in ShowHitAnimation affect only this unit.
    HitEffectMaterial = HitEffectRenderer.material;
    OutlineInt = Shader.PropertyToID("_OuterOutlineFade");
    OutlineColorInt = Shader.PropertyToID("_OuterOutlineColor");
    BrightnessInt = Shader.PropertyToID("_Brightness");
    AddColorInt = Shader.PropertyToID("_AddColorFade");
    AddColorColorInt = Shader.PropertyToID("_AddColorColor");
    SineGlowFadeInt = Shader.PropertyToID("_SineGlowFade");

    CharacterColorCustomizer.instance.AdjustColor(UnitSprite.material, CharacterDetails);
    // Back-link used elsewhere in this class: AdjustHP reads AdjustingCharacter.ThisUnit.Team, and
    // turn-end DoTs read BuffCausedBy.ThisUnit to heal the caster.
    ThisChar.ThisUnit = this;

    // AI
    if (PlayerPreferences.instance.Debugmode)
    {
      AIDifficulty = 1f;
    }
    else
    {
      AIDifficulty = ThisChar.AIDifficulty;
    }

    // Adjustments for unusual animations
    if (ThisChar.Boss)
    {
      // Boss races raise the HP bar by a per-race offset. Any boss race not listed falls through
      // to the final else and is raised by 0.31.
      if (Race == 100) // Ouroboros
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.62f, 0);
      }
      else if (Race == 101) // Goblin Paladin
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.40f, 0);
      }
      else if (Race == 102) // Opened Up Trapper
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.45f, 0);
      }
      else if (Race == 103) // Necromancer
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.31f, 0);
      }
      else if (Race == 104) // Psychic Devourer
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.50f, 0);
      }
      else if (Race == 105) // Ancient Rot
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.35f, 0);
      }
      else if (Race == 106) // Cast Iron
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.31f, 0);
      }
      else if (Race == 107) // Deep Nox
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.35f, 0);
        // Besides its bar offset, this boss race gets the same CannotBeTargetedAsDead flag that
        // the non-boss branch below sets for three specific races.
        this.CannotBeTargetedAsDead = true;
      }
      else if (Race == 108) // Demon Centipede
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.31f, 0);
      }
      else if (Race == 109) // Flame Lord
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.50f, 0);
      }
      else if (Race == 110) // Spectral Butler
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.31f, 0);
      }
      else if (Race == 111) // Giant Scorpion
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.31f, 0);
      }
      else if (Race == 112) // Gorillamanjaro
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.76f, 0);
      }
      else if (Race == 113) // Devil
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 1f, 0);
      }
      else
      {
        UnitHPBarParent.transform.localPosition += new Vector3(0, 0.31f, 0);
      }
    }
    else if (ThisChar.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Beast))
    {
      // Beast characters get the sine-glow shader term and no HP bar offset. Because of the
      // else-if, a boss is never treated as a beast here.
      AdjustBeastUnitEffect(true);
    }
    else
    {
      if (Race == 1103 || Race == 2101 || Race == 2102) // Cultist, Algae Blob, Slime Blob
      {
        CannotBeTargetedAsDead = true;
      }

      /// Most players and enemies
      if (Race > 1100)
      {
        // Exact races are tested before the ranges that would otherwise catch them: 1103 comes
        // before Race < 1300, and 1301 and 1302 come before Race < 1600. For example, Race 1250
        // lowers the bar by 0.41 and Race 1450 by 0.21. Races of 1100 or below, and 2300 or above,
        // keep the prefab position.
        if (Race == 1103) // Cultist
        {
          UnitHPBarParent.transform.localPosition -= new Vector3(0, 0.21f, 0);
        }
        else if (Race < 1300) // Humans
        {
          UnitHPBarParent.transform.localPosition -= new Vector3(0, 0.41f, 0);
        }
        else if (Race == 1301) // Human fighter / Fire Elemental
        {
          UnitHPBarParent.transform.localPosition -= new Vector3(0, 0.31f, 0);
        }
        else if (Race == 1302) // Human fighder / Earth Elemental
        {
          UnitHPBarParent.transform.localPosition -= new Vector3(0, 0.15f, 0);
        }
        else if (Race < 1600) // Humans
        {
          UnitHPBarParent.transform.localPosition -= new Vector3(0, 0.21f, 0);
        }
        else if (Race < 2100) // Cultists
        {
          UnitHPBarParent.transform.localPosition -= new Vector3(0, 0.25f, 0);
        }
        else if (Race < 2200) // Beastmen
        {
          UnitHPBarParent.transform.localPosition -= new Vector3(0, 0.41f, 0);
        }
        else if (Race < 2300) // Elves
        {
          UnitHPBarParent.transform.localPosition -= new Vector3(0, 0.2f, 0);
        }
      }
    }


    // Alpha 0.6 is the same value DeactivateOnApplyBuff restores for specters when sneaking ends.
    // Sneaking itself drops a specter to 0.4.
    if (Specter)
    {
      UnitSprite.color = new Color(UnitSprite.color.r, UnitSprite.color.g, UnitSprite.color.b, 0.6f);
    }

    // Copies the character's clone flag. A false flag on the character leaves this field as it
    // was.
    if (ThisChar.Clone)
    {
      Clone = true;
    }

    // Order matters: AdjustUnitOutlineColor below copies UnitTeamIndicator.color, so the team
    // colour has to be assigned first.
    AdjustTeamIndicator();
    UnitBeingTargetedSquare.color = TargetingColorInactive;
    UnitBeingTargetedSquare.sprite = TargetingSpriteInactive;
    // Scale starts at zero, so the unit is invisible until the tween grows it over 0.3 seconds.
    // UpdateCurrentLocation then records the spawn cell in CurrentLocation.
    ActivateSpawnScalingAnimation(0.3f);
    UpdateCurrentLocation();

    if (PlayerPreferences.instance.PermanentUnitOutlines)
    {
      AdjustShaderOutline(0.6f);
      AdjustUnitOutlineColor();
    }
  }

  public void AdjustUnitOutlineColor()
  {
    // Copies the team indicator colour, alpha included, into the outline. It reflects the
    // indicator only as of this call, so it needs calling again after AdjustTeamIndicator changes
    // the colour.
    UnitSprite.material.SetColor(OutlineColorInt, UnitTeamIndicator.color);
  }

  public void SetUnitOutlineColorToDefault()
  {
    UnitSprite.material.SetColor(OutlineColorInt, new Color(0.75f, 0.10f, 0, 1) * 8); // dark red
  }

  /// <summary>
  /// Any negative value is a reset request: -1 restores UnitDefaultSortingOrder (100 unless changed
  /// in the inspector). Zero and positive values are applied as given.
  /// </summary>
  public void AdjustSortingOrder(int newOrder)
  {
    if (newOrder < 0)
    {
      newOrder = UnitDefaultSortingOrder; // reset
    }

    sortingGroup.sortingOrder = newOrder;
  }

  /// <summary>
  /// True writes 1 and false writes 0 to the sine-glow shader term. InitializeUnit turns it on for
  /// Beast characters.
  /// </summary>
  public void AdjustBeastUnitEffect(bool Toggle)
  {
    if (Toggle)
    {
      UnitSprite.material.SetFloat(SineGlowFadeInt, 1f);
    }
    else
    {
      UnitSprite.material.SetFloat(SineGlowFadeInt, 0f);
    }
  }




  // NEW TURN ACTIONS
  #region NEW TURN ACTIONS
  public void PerformNewTurnActionsForUnit()
  {
    // Turn-start setup. AP modifiers apply in a fixed order, each on the result of the one before.
    // Example: MaxAP 4 on turn 3 with ExtraAPBasedOnTurn gives 7, DoubleMoves makes 14 and
    // AlwaysDoubleAP makes 28. A OneAPPerTurn buff would then override this to 1, CautiousStart
    // would clamp it to the global limit, and debug mode replaces the result with 12.
    UpdateCurrentLocation();
    TurnsLeft = 1;
    // Clamped to 1..99, so a MaxAP of 0 or less still gives one action.
    MovesLeft = Mathf.Clamp(CharacterDetails.MaxAP.GetValue(), 1, 99);

    // Applies to every team above 0. The later steps still run, so an enemy with
    // ExtraAPBasedOnTurn on turn 1 ends with 1 + 1 = 2 before any doubling.
    if (Team > 0 && TurnHandler.instance.TurnNumber == 1 && BattleSceneManager.instance.EnemiesGet1APOnFirstTurn)
    {
      MovesLeft = 1;
    }

    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ExtraAPBasedOnTurn))
    {
      MovesLeft += TurnHandler.instance.TurnNumber;
    }

    if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.DoubleMoves))
    {
      MovesLeft *= 2;
    }

    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.AlwaysDoubleAP))
    {
      MovesLeft *= 2;
    }

    if (DoesUnitHaveThisBuff(BuffEffect.OneAPPerTurn))
    {
      // The slowed text shows on every turn the buff is present. Because of the else-if,
      // CautiousStart is ignored while OneAPPerTurn applies.
      StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Slowed"), "buffActivation", transform.position, this.gameObject));
      MovesLeft = 1;
    }
    else if (DoesUnitHaveThisBuff(BuffEffect.CautiousStart))
    {
      // The upper bound comes from GlobalVariables. The lower bound of 1 keeps at least one action
      // even if earlier steps produced less.
      MovesLeft = Mathf.Clamp(MovesLeft, 1, GlobalVariables.CautiousStartAPLimit);
    }

    if (PlayerPreferences.instance.Debugmode)
    {
      MovesLeft = 12;
    }

    // Enables the unit animator and the team indicator pulse for the active turn.
    // PerformEndTurnActionsForUnit turns them off again.
    UnitAnimator.enabled = true;
    UnitFlashingTeamIndicator.enabled = true;

    if (PlayerPreferences.instance.HighlightUnitWithTurn)
    {
      AdjustShaderOutline(1f);
    }

    TurnIndicatorAnimator.SetTrigger("Play");

    TurnOrderPortrait.PlayAnimation(1);


    // Berserk is applied with duration 1 and no caster when HP is under 25%: 24 of 100 HP triggers
    // it and exactly 25 does not. If Berserk is already active, ApplyBuff extends its duration by
    // 1 instead.
    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BerserkOnLowHP))
    {
      if (GetCurrentHPPercentage() < 0.25f)
      {
        Buff TempBuff = GlobalBuffDatabase.instance.GetBuff("Berserk");
        ApplyBuff(TempBuff, null, 1, false, false, null);
      }
    }

    // Only non-debuff entries count, so a unit carrying only debuffs still qualifies. The log
    // entry is written only when ApplyBuff reports success, since immunity or a debuff blocker can
    // reject the buff.
    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.GainRandomBuffIfNoBuffs))
    {
      if (DoesUnitHaveAnyBuffs() == false)
      {
        Buff TempBuff = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
        if (ApplyBuff(TempBuff, CharacterDetails, TempBuff.DefaultDuration))
        {
          CombatLog.instance.CreateLogEntryForApplyBuff(this, null, this, TempBuff, -1);
        }
      }
    }

    // The speciality and the special rule each add one barrel, so a unit with both spawns two.
    int BarrelsToSpawn = 0;
    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.NewBarrelEveryTurn))
    {
      BarrelsToSpawn++;
    }
    if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.SpawnBarrelEveryTurn))
    {
      BarrelsToSpawn++;
    }
    if (BarrelsToSpawn > 0)
    {
      BattleMapManager.instance.SpawnBarrelsRandomlyOnSafeTiles(BarrelsToSpawn);
    }

    // Turn-start heals go through AttackManager as self-targeted attacks with negative damage and
    // PreventCrit set. They use the normal attack pipeline instead of calling AdjustHP directly.
    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.HealAtTurnStart))
    {
      AttackDetails TempAtk = new AttackDetails();
      TempAtk.AttackingUnit = this;
      TempAtk.TargetUnit = this;
      TempAtk.PreventCrit = true;
      TempAtk.damage = -5;
      TempAtk.specialdamagetype = SpecialDamageType.PercentualOfMaxHP;
      TempAtk.HitAnimationType = 102;
      AttackManager.instance.HandleAttack(TempAtk);
      AudioManager.instance.PlayEffect("Holy0");
    }

    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.HealMPAtTurnStart))
    {
      AttackDetails TempAtk = new AttackDetails();
      TempAtk.AttackingUnit = this;
      TempAtk.TargetUnit = this;
      TempAtk.PreventCrit = true;
      TempAtk.damage = 0;
      // Mana restored is 5% of MaxMP, rounded: MaxMP 60 gives ManaBurn -3. Damage is left at 0.
      TempAtk.ManaBurn = TempAtk.ManaBurn - Mathf.RoundToInt(0.05f * CharacterDetails.MaxMP.GetValue()); // negative bc healing
      TempAtk.HitAnimationType = 104;
      AttackManager.instance.HandleAttack(TempAtk);
      AudioManager.instance.PlayEffect("Magic0");
    }

    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.StartOfTurnGainHPBasedOnMP))
    {
      AttackDetails TempAtk = new AttackDetails();
      TempAtk.AttackingUnit = this;
      TempAtk.TargetUnit = this;
      TempAtk.PreventCrit = true;
      // HP restored is 10% of MaxMP. MaxMP 45 gives 4.5, which Mathf.RoundToInt rounds to the even
      // neighbour 4, so damage is -4.
      TempAtk.damage = -Mathf.RoundToInt(CharacterDetails.MaxMP.GetValue() * 0.10f);
      TempAtk.HitAnimationType = 102;
      AttackManager.instance.HandleAttack(TempAtk);
      AudioManager.instance.PlayEffect("Holy0");
    }

    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.StartOfTurnGainMPBasedOnHP))
    {
      AttackDetails TempAtk = new AttackDetails();
      TempAtk.AttackingUnit = this;
      TempAtk.TargetUnit = this;
      TempAtk.PreventCrit = true;
      TempAtk.damage = 0;
      // Mana restored is 10% of MaxHP: MaxHP 120 gives ManaBurn -12.
      TempAtk.ManaBurn = TempAtk.ManaBurn - Mathf.RoundToInt(0.10f * CharacterDetails.MaxHP.GetValue()); // negative bc healing
      TempAtk.HitAnimationType = 104;
      AttackManager.instance.HandleAttack(TempAtk);
      AudioManager.instance.PlayEffect("Magic0");
    }

    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.StartOfTurnHealIfLowHP))
    {
      // Uses the character's HP percentage. The flat 10 HP heal fires below half HP, so 49 of 100
      // qualifies and 50 does not.
      if (CharacterDetails.GetCurrentHPPercentage() < 0.50f)
      {
        AttackDetails TempAtk = new AttackDetails();
        TempAtk.AttackingUnit = this;
        TempAtk.TargetUnit = this;
        TempAtk.PreventCrit = true;
        TempAtk.damage = -10;
        TempAtk.HitAnimationType = 102;
        AttackManager.instance.HandleAttack(TempAtk);
        AudioManager.instance.PlayEffect("Holy0");
      }
    }


    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.GainDeathDefiantAtTurnStart))
    {
      // Buff 7 is applied with duration -1, which ApplyBuff replaces with the buff's default
      // duration; if the unit already has it, the durations add up. The log entry is written even
      // when ApplyBuff rejects the buff.
      Buff deathDefiantBuff = GlobalBuffDatabase.instance.GetBuff(7);
      ApplyBuff(deathDefiantBuff, CharacterDetails, -1);
      CombatLog.instance.CreateLogEntryForApplyBuff(this, null, this, deathDefiantBuff, -1);
    }

    // Charges and per-turn skill limits reset after the heals above. The counters at the end are
    // zeroed here. CooldownToAddToRacialSkillAtTurnEnd in particular is read only by
    // PerformEndTurnActionsForUnit and is cleared here, not there.
    CharacterDetails.AddChargeToSkillsThatGetChargeAtTurnStart();
    CharacterDetails.ResetSkillUseLimits();

    AmphibiousActivationsThisTurn = 0;
    SkillsUsedThisTurn = 0;
    RacialSkillActivationsThisTurn = 0;
    CooldownToAddToRacialSkillAtTurnEnd = 0;
  }

  #endregion

  // END OF TURN ACTIONS
  #region END OF TURN ACTIONS
  public void PerformEndTurnActionsForUnit()
  {
    // Only living units stop animating and play portrait animation 2. Dead units keep their
    // animator and portrait state.
    if (!Dead)
    {
      UnitAnimator.enabled = false;
      TurnOrderPortrait.PlayAnimation(2);
    }

    // The outline returns to the permanent level 0.6, or to 0, undoing the 1.0 highlight that turn
    // start may have set.
    if (PlayerPreferences.instance.PermanentUnitOutlines)
    {
      AdjustShaderOutline(0.6f);
    }
    else
    {
      AdjustShaderOutline(0f);
    }
    UnitFlashingTeamIndicator.enabled = false;

    if (CharacterDetails.RacialSkill != null)
    {
      // Queued extra cooldown is added before the usual decrement: cooldown 0 with 2 queued
      // becomes 2 and then 1. The queue is not cleared here; PerformNewTurnActionsForUnit resets
      // it.
      if (CooldownToAddToRacialSkillAtTurnEnd > 0)
      {
        CharacterDetails.RacialSkill.CurrentCooldown += CooldownToAddToRacialSkillAtTurnEnd;
      }

      if (CharacterDetails.RacialSkill.CurrentCooldown > 0)
      {
        CharacterDetails.RacialSkill.CurrentCooldown -= 1;
      }
    }


    // Each skill cooldown drops by one per end of turn and stops at 0. Item-granted skills below
    // follow the same rule, and empty item slots or items without a skill are skipped.
    foreach (Skill ThisSkill in CharacterDetails.Skills)
    {
      if (ThisSkill.CurrentCooldown > 0)
      {
        ThisSkill.CurrentCooldown -= 1;
      }
    }

    // Skills gained from items
    foreach (Item AnItem in CharacterDetails.EquippedItems)
    {
      if (AnItem != null && AnItem.GivesSkill != null) // if there is an item and it gives a skill
      {
        if (AnItem.GivesSkill.CurrentCooldown > 0)
        {
          AnItem.GivesSkill.CurrentCooldown -= 1;
        }
      }
    }

    // Clears the flag that AdjustHP sets on every negative adjustment, so the flag covers damage
    // taken since this unit's last end of turn.
    ThisUnitWasDamagedRecently = false;
  }

  #endregion

  /// <summary>
  /// Picks the tile left when this unit bleeds. DontSpawnBlood wins over everything, then the fire,
  /// acid and smoke specialities in that order, and otherwise plain blood. A unit without character
  /// data bleeds nothing.
  /// </summary>
  public DynamicTileType GetBloodType()
  {
    if (CharacterDetails)
    {
      /// overarching priority - bleed nothing
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DontSpawnBlood))
      {
        return DynamicTileType.None;
      }

      /// priority - bleed certain elements (fire, poison, smoke)
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedFireAndImmuneToFire))
      {
        return DynamicTileType.Fire;
      }
      else if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedAcidAndImmuneToAcid))
      {
        return DynamicTileType.AcidMist;
      }
      else if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedSmoke))
      {
        return DynamicTileType.ThickSmoke;
      }

      /// default
      return DynamicTileType.Blood;
    }
    return DynamicTileType.None;
  }

  // HP AND MP
  #region HP AND MP
  public void InitializeHPForNewNeutralUnit(int value)
  {
    // Sets max and current HP to the same value, so the unit starts full: 50 gives 50 of 50.
    CharacterDetails.MaxHP.SetStat(value);
    CharacterDetails.CurrentHP = value;
    UpdateHPBarAboveUnit(); // we don't want to affect the HP bar on the side - the targeting panel one. it's only for battle-time purposes.
  }

  /// <summary>
  /// Positive values heal, negative values damage, and 0 returns at once. Statistics, floating text
  /// and triggered effects are handled first. Then HP changes, death prevention is checked, the UI
  /// refreshes and a lethal result goes to UnitBattleManager.KillUnit. Queued sub-attacks run last,
  /// after HP and death are settled.
  /// </summary>
  public void AdjustHP(int adjustment, Character AdjustingCharacter = null, int PrintLogEntryForHealingID = -2, // -2 for no healing log, any other number for a healing log with that id
                       bool PreventGoingToZero = false)
  {
    if (adjustment == 0)
    {
      return;
    }

    List<AttackDetails> TrailingSubAttacks = new List<AttackDetails>();
    if (adjustment > 0)
    {
      // CannotBeHealed returns before any HP or statistic change; only the immune text appears.
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CannotBeHealed))
      {
        StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", transform.position, this.gameObject));
        return;
      }

      // The healer's friendly-healing total grows by the full requested amount, not the amount
      // clamped to missing HP. It counts only when healer and target share a team.
      if (AdjustingCharacter != null && AdjustingCharacter.ThisUnit.Team == Team)
      {
        AdjustingCharacter.HealingDoneToFriendliesInThisBattle += adjustment;
      }

      StartCoroutine(FloatingCombatText.instance.NewFloatingText(adjustment.ToString(), "heal", transform.position, this.gameObject));

      if (PrintLogEntryForHealingID >= -1)
      {
        CombatLog.instance.CreateLogEntryForHealingEffect(null, this, adjustment, PrintLogEntryForHealingID);
      }

      if (CharacterDetails != null)
      {
        /// subattack skill - leech... This is designed so that you are encouraged to leech when you're not at full hp and it still does something when you are
        if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DamageSurroundingEnemyAfterHeal))
        {
          // Leech damage equals the heal clamped to missing HP. Healing 30 at 90 of 100 HP deals
          // 10, and at full HP the clamp gives 0.
          int clampedHealAmount = ClampHealingAmount(adjustment);
          // Units within one tile of CurrentLocation are shuffled, and the first enemy found
          // becomes the only target, so at most one sub-attack is queued per heal.
          List<Unit> TargetList = UnitBattleManager.instance.GetAllTargetsWithinSquare(Vector2Int.RoundToInt(CurrentLocation), 1);
          if (TargetList.Count > 0)
          {
            HelperMethods.Shuffle(TargetList);
            foreach (Unit AUnit in TargetList)
            {
              if (AUnit.Team != Team)
              {
                AttackDetails TempSubAtk = new AttackDetails();
                TempSubAtk.damage = clampedHealAmount;
                TempSubAtk.AttackingUnit = this;
                TempSubAtk.TargetUnit = AUnit;
                TempSubAtk.PreventCrit = true;
                TempSubAtk.SubAttack = true;
                TempSubAtk.LoggingType = CombatLogType.OmitSkillName;
                TempSubAtk.PlayMeleeImpactSound = true;
                TempSubAtk.ShowImpactBlood = true;

                // Queued, so it is handled at the end of this method, after this unit's HP change
                // and death check.
                TrailingSubAttacks.Add(TempSubAtk);
                break;
              }
            }
          }
        }
      }

    }
    else // adjustment negative
    {
      /// for block:
      this.ThisUnitWasDamagedRecently = true;


      StartCoroutine(FloatingCombatText.instance.NewFloatingText(adjustment.ToString(), "damage", transform.position, this.gameObject));

      if (AdjustingCharacter != null)
      {
        if (AdjustingCharacter.ThisUnit.Team != Team && Object == false)
        {
          // Damage counts toward the attacker's statistics only when the target is on another team
          // and is not an object, at absolute value. A summon's damage is also credited to its
          // summoner.
          AdjustingCharacter.DamageDealtToEnemiesInThisBattle += Mathf.Abs(adjustment);
          AdjustingCharacter.TotalDamageDealtToEnemies += Mathf.Abs(adjustment);
          if (AdjustingCharacter.SummonedBy != null)
          {
            AdjustingCharacter.SummonedBy.DamageDealtToEnemiesBySummonsInThisBattle += Mathf.Abs(adjustment);
          }
        }
      }

      // The damage-taken buff (ID 8) is granted only while this unit holds the turn and
      // ActivateTurnEndEffects is not running. That keeps ticks during turn-end processing from
      // triggering it.
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.IncreaseDamageIfTakenDamageThisTurn)
          && TurnHandler.instance.UnitWithTurn == this && !ProcessingTurnEndEffects)
      {
        Buff increaseTakenDamageBuff = GlobalBuffDatabase.instance.GetBuff(8);
        ApplyBuff(increaseTakenDamageBuff, CharacterDetails, 1);
        CombatLog.instance.CreateLogEntryForApplyBuff(null, null, this, increaseTakenDamageBuff);
      }
    }

    CharacterDetails.CurrentHP += adjustment;

    if (PreventGoingToZero) // for player units in battle
    {
      // Floors HP at 1, so even a 500-damage hit leaves the unit alive; 9999 is the ceiling.
      CharacterDetails.CurrentHP = Mathf.Clamp(CharacterDetails.CurrentHP, 1, 9999);
    }

    if (CharacterDetails.CurrentHP <= 0)
    {
      // Death prevention is tried in order. Undying keeps the unit at 1 HP and stays on. DefyDeath
      // does the same but is cleansed after one save. DeathDefyUsesLeft is spent only when neither
      // buff is present. A saved unit skips the kill below because CurrentHP is back at 1.
      if (DoesUnitHaveThisBuff(BuffEffect.Undying))
      {
        CharacterDetails.CurrentHP = Mathf.Clamp(CharacterDetails.CurrentHP, 1, 9999);
      }
      else if (DoesUnitHaveThisBuff(BuffEffect.DefyDeath))
      {
        CharacterDetails.CurrentHP = Mathf.Clamp(CharacterDetails.CurrentHP, 1, 9999);
        StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("COMBATLOG/DeathDefied"), "buffActivation", transform.position, this.gameObject));
        CombatLog.instance.CustomMessageForCharacter(this, LocalizationManager.GetTranslation("COMBATLOG/DeathDefied"));
        AudioManager.instance.PlayEffect("Holy1");
        ShowBuffAnimation(113);
        CleanseOneSpecificBuff(BuffEffect.DefyDeath);
      }
      else if (DeathDefyUsesLeft > 0)
      {
        CharacterDetails.CurrentHP = Mathf.Clamp(CharacterDetails.CurrentHP, 1, 9999);
        StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("COMBATLOG/DeathDefied"), "buffActivation", transform.position, this.gameObject));
        CombatLog.instance.CustomMessageForCharacter(this, LocalizationManager.GetTranslation("COMBATLOG/DeathDefied"));
        AudioManager.instance.PlayEffect("Holy1");
        ShowBuffAnimation(113);
        DeathDefyUsesLeft -= 1;
      }
    }

    UpdateHPBarAboveUnit();
    if (TurnOrderPortrait != null)
    {
      TurnOrderPortrait.UpdateHPMPDetails();
    }
    if (this == TurnHandler.instance.UnitWithTurn)
    {
      UIBattleSceneManager.instance.UpdateStatDetails(this);
    }

    // Checking Dead == false stops a second KillUnit call when a unit that is already dead takes
    // more damage.
    if (CharacterDetails.CurrentHP <= 0 && Dead == false)
    {
      UnitBattleManager.instance.KillUnit(this, AdjustingCharacter);

      if (AdjustingCharacter && AdjustingCharacter.Team == 0)
      {
        // Reads CurrentHP after KillUnit returns. A hit from a team 0 character that leaves -100
        // or lower unlocks the overkill achievement.
        if (CharacterDetails.CurrentHP <= -100) // overkill
        {
          SteamIntegration.instance.UnlockAchievement("ACH_OVERKILL");
        }
      }
    }
    else if (GlobalVariables.CelebrateBigHits)
    {
      if (adjustment < 0 && Object == false)
      {
        // Cheering sits in the else branch, so killing blows never trigger it. Example: -60
        // against MaxHP 100 gives 0.6, which passes both the over-half test and the
        // beyond-minus-20 test, so StartCheer receives 0.6×M and 1.8×M. Team 2 cuts M to about a
        // third. A -15 hit on a 20 HP unit fails the -20 test.
        float DamagePercent = Mathf.Clamp(-adjustment / (float)CharacterDetails.MaxHP.GetValue(), 0f, 1f);
        if (DamagePercent > 0.50f && adjustment < -20)
        {
          float Multiplier = GlobalVariables.CheeringDurationMultiplier;
          if (Team == 2)
          {
            Multiplier *= 0.33f;
          }

          AudienceManager.instance.StartCheer(DamagePercent * Multiplier, DamagePercent * 3f * Multiplier);
        }
      }
    }

    foreach (AttackDetails SubAtk in TrailingSubAttacks)
    {
      AttackManager.instance.HandleAttack(SubAtk);
    }
  }

  /// <summary>
  /// Sets HP directly, bypassing AdjustHP and its death checks, clamped to 1..MaxHP: 0 becomes 1
  /// and 500 becomes MaxHP. The floating text shows the requested amount, not the clamped one.
  /// </summary>
  public void ResetHPAfterDeath(int amount)
  {
    CharacterDetails.CurrentHP = Mathf.Clamp(amount, 1, CharacterDetails.MaxHP.GetValue());
    UpdateHPBarAboveUnit();
    if (TurnOrderPortrait != null)
    {
      TurnOrderPortrait.UpdateHPMPDetails();
    }
    StartCoroutine(FloatingCombatText.instance.NewFloatingText(amount.ToString(), "heal", transform.position, this.gameObject));
  }

  /// <summary>
  /// Percentage version: 0.5 of MaxHP 75 is 37.5, which rounds to the even neighbour 38. No clamp
  /// is applied here, so 0 sets HP to 0.
  /// </summary>
  public void ResetHPAfterDeath(float HPPercentage)
  {
    int NewHP = Mathf.RoundToInt(CharacterDetails.MaxHP.GetValue() * HPPercentage);
    CharacterDetails.CurrentHP = NewHP;
    UpdateHPBarAboveUnit();
    if (TurnOrderPortrait != null)
    {
      TurnOrderPortrait.UpdateHPMPDetails();
    }
    StartCoroutine(FloatingCombatText.instance.NewFloatingText(NewHP.ToString(), "heal", transform.position, this.gameObject));
  }

  /// <summary>
  /// Adds the value as given, with no bounds; ClampManaAdjustmentAmount computes an in-range
  /// amount. The log entry and floating text appear only when Visualize is true.
  /// </summary>
  public void AdjustMP(int adjustment, bool Visualize = false)
  {
    if (adjustment == 0)
    {
      return;
    }

    CharacterDetails.CurrentMP += adjustment;
    if (TurnOrderPortrait != null)
    {
      TurnOrderPortrait.UpdateHPMPDetails();
    }

    if (Visualize)
    {
      CombatLog.instance.CreateLogEntryForManaEffect(null, this, adjustment, -1);
      StartCoroutine(FloatingCombatText.instance.NewFloatingText(adjustment.ToString(), "mana", transform.position, this.gameObject));
    }

    if (this == TurnHandler.instance.UnitWithTurn)
    {
      UIBattleSceneManager.instance.UpdateStatDetails(this);
    }
  }

  /// <summary>
  /// Limits a change so HP stays within 0..MaxHP: at 40 of 100, +80 becomes +60 and -50 becomes
  /// -40. CannotBeHealed units get 0 for any input, negative ones included.
  /// </summary>
  public int ClampHealingAmount(int HealAmount)
  {
    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CannotBeHealed))
    {
      return 0;
    }
    return Mathf.Clamp(HealAmount, -CharacterDetails.CurrentHP, CharacterDetails.MaxHP.GetValue() - CharacterDetails.CurrentHP);
  }

  public int ClampManaAdjustmentAmount(int AdjustableAmount)
  {
    // Same clamp for mana: at 10 of 50 MP, -25 becomes -10 and +60 becomes +40.
    return Mathf.Clamp(AdjustableAmount, -CharacterDetails.CurrentMP, CharacterDetails.MaxMP.GetValue() - CharacterDetails.CurrentMP);
  }

  public void UpdateHPBarAboveUnit()
  {
    // The colour bands use strict comparisons, so exactly 50% is yellow and exactly 25% is red.
    // The slider's x scale equals the percentage, so 30 of 120 HP draws a quarter-width red bar.
    float CurrentHPPercentage = GetCurrentHPPercentage();
    if (CurrentHPPercentage > 0.50f)
    {
      AboveUnitHPSlider.color = Color.green;
    }
    else if (CurrentHPPercentage > 0.25f)
    {
      AboveUnitHPSlider.color = Color.yellow;
    }
    else
    {
      AboveUnitHPSlider.color = Color.red;
    }

    AboveUnitHPSlider.transform.localScale = new Vector3(CurrentHPPercentage, 1, 1);
  }

  public float GetCurrentHPPercentage()
  {
    // A MaxHP of 0 or less returns 0 instead of dividing by zero. HP above max or below zero is
    // clamped into 0..1.
    int MaxHP = CharacterDetails.MaxHP.GetValue();
    if (MaxHP <= 0)
    {
      return 0;
    }

    return (Mathf.Clamp((float)CharacterDetails.CurrentHP / (float)MaxHP, 0f, 1f));
  }

  public float GetCurrentMPPercentage()
  {
    int MaxMP = CharacterDetails.MaxMP.GetValue();
    if (MaxMP <= 0)
    {
      return 0;
    }

    return (Mathf.Clamp((float)CharacterDetails.CurrentMP / (float)MaxMP, 0f, 1f));
  }

  /// <summary>
  /// Protection is a percentage of the incoming value. With 30 Protection and 100 damage: no pierce
  /// gives 70, Half gives 85, Third keeps 0.66 of the reduction (19.8) for 80, and Full gives 100.
  /// A negative value produces a negative Mod, which Half and Third leave unscaled, so -10 becomes
  /// -7.
  /// </summary>
  public int ApplyProtectionToDamageValue(PierceType piercing, float value)
  {
    float Mod = value * (CharacterDetails.Protection.GetValue() / 100f);
    if (piercing == PierceType.Full)
    {
      Mod = 0;
    }
    else if (piercing == PierceType.Half)
    {
      if (Mod > 0)
      {
        Mod *= 0.5f;
      }
    }
    else if (piercing == PierceType.Third)
    {
      if (Mod > 0)
      {
        Mod *= 0.66f;
      }
    }

    return Mathf.RoundToInt(value - Mod);
  }

  /// <summary>
  /// Negative input is healing: it is clamped to missing HP and stored as a negative estimate, so
  /// at 90 of 100 HP a -30 preview becomes -10 and the bar predicts full. For 50 damage at 40 of
  /// 100 HP the final percentage clamps to 0, the estimator covers the whole bar, and the skull
  /// shows unless buff 499 or a death-defy use would save the unit.
  /// </summary>
  public void ShowDamageEstimation(int DamageToBeDealt, bool DifferentiateAoETargets = false)
  {
    DamageEstimateIsForHealing = false;
    // Zero leaves any earlier estimate on screen untouched, although DamageEstimateIsForHealing is
    // still reset first.
    if (DamageToBeDealt == 0)
    {
      return;
    }
    else if (DamageToBeDealt < 0)
    {
      DamageToBeDealt = -ClampHealingAmount(-DamageToBeDealt); // makes negatives positive and positives negative, so the estimate is now healing
      DamageEstimateIsForHealing = true;
    }

    UpdateDamageTextColor(DifferentiateAoETargets);
    HPBarDamageEstimation.SetText(DamageTextTags + Mathf.Abs(DamageToBeDealt).ToString());
    CurrentDamageEstimate = DamageToBeDealt;
    // The fade-in starts only when the text is fully transparent, so repeated calls while it is
    // visible just replace the number.
    if (HPBarDamageEstimation.color.a == 0)
    {
      ActiveDamageTextFade = StartCoroutine(FadeInDMGEstimationText(8f));
    }

    float FinalHPPercent = Mathf.Clamp((CharacterDetails.CurrentHP - DamageToBeDealt) / (float)CharacterDetails.MaxHP.GetValue(), 0f, 1f);

    /// Skull
    if (FinalHPPercent == 0 && DoesUnitHaveThisBuff(499) == false && DeathDefyUsesLeft <= 0)
    {
      UnitHPBarSkull.gameObject.SetActive(true);
    }

    UnitHPBarDamageEstimator.localScale = new Vector3(1f - FinalHPPercent, 1, 1);
    UnitHPBarDamageEstimator.gameObject.SetActive(true);
  }

  /// <summary>
  /// Resets alpha to 0 so the next ShowDamageEstimation starts a fresh fade. It also stops any fade
  /// in progress so that fade cannot bring the text back.
  /// </summary>
  public void HideDamageEstimation()
  {
    HPBarDamageEstimation.color = new Color(HPBarDamageEstimation.color.r, HPBarDamageEstimation.color.g,
                                            HPBarDamageEstimation.color.b, 0f);

    if (ActiveDamageTextFade != null)
    {
      StopCoroutine(ActiveDamageTextFade);
      ActiveDamageTextFade = null;
      HPBarDamageEstimation.color = new Color(HPBarDamageEstimation.color.r, HPBarDamageEstimation.color.g,
                                              HPBarDamageEstimation.color.b, 0f);
    }

    /// Skull
    UnitHPBarSkull.gameObject.SetActive(false);

    UnitHPBarDamageEstimator.gameObject.SetActive(false);
  }

  #endregion




  /// ANIMATIONS
  #region ANIMATIONS
  public void ShowHitAnimation(int i, Color? ImageColor = null, float AddColorLevel = 0f, Color? AddColor = null)
  {
    // Plays hit effect i on the overlay animator, tinted with ImageColor (white when none is
    // given). An AddColorLevel of 0 or less is written as is, which clears tint left by an earlier
    // call; above 0, the add colour defaults to white.
    if (ImageColor == null)
    {
      HitEffectRenderer.color = Color.white;
    }
    else
    {
      HitEffectRenderer.color = ImageColor.Value;
    }

    if (AddColorLevel > 0)
    {
      HitEffectMaterial.SetFloat(AddColorInt, AddColorLevel);

      if (AddColor != null)
      {
        HitEffectMaterial.SetColor(AddColorColorInt, AddColor.Value);
      }
      else
      {
        HitEffectMaterial.SetColor(AddColorColorInt, Color.white);
      }
    }
    else // if 0 then don't mess with adding more colors than necessary, zero means don't adjust color
    {
      HitEffectMaterial.SetFloat(AddColorInt, AddColorLevel);
    }
    HitEffectAnimator.SetInteger("HitEffect", i);
    StartCoroutine(DisableHitAnimationParameters());
  }

  IEnumerator DisableHitAnimationParameters()
  {
    yield return null;
    yield return null; // we need to wait a few frames to ensure the parameter is seen as true, thus triggering the animation
    HitEffectAnimator.SetInteger("HitEffect", 0);
  }

  public void ShowSimpleHitAnimation(int i)
  {
    HitEffectAnimator_Simple.SetInteger("HitEffect", i);
    StartCoroutine(DisableSimpleHitAnimationParameters());
  }

  IEnumerator DisableSimpleHitAnimationParameters()
  {
    yield return null;
    yield return null; // we need to wait a few frames to ensure the parameter is seen as true, thus triggering the animation
    HitEffectAnimator_Simple.SetInteger("HitEffect", 0);
  }

  /// <summary>
  /// Uses the same set-then-reset pattern on the buff animator. ActivateTurnEndEffects polls this
  /// animator for its idle state, so animations started here delay turn-end processing.
  /// </summary>
  public void ShowBuffAnimation(int i)
  {
    BuffEffectAnimator.SetInteger("HitEffect", i);
    StartCoroutine(DisableBuffAnimationParameters());
  }

  IEnumerator DisableBuffAnimationParameters()
  {
    yield return null;
    yield return null; // we need to wait a few frames to ensure the parameter is seen as true, thus triggering the animation
    BuffEffectAnimator.SetInteger("HitEffect", 0);
  }
  #endregion



  #region BUFFS

  public void ApplyCautiousStartBuff(Buff buff) // this is like ApplyBuff, but prioritized and ignoring limitations on normal buffs - becuase it's super important meta info
  {
    // Skips every ApplyBuff check and modifier: no dead, immunity or duplicate test, no duration
    // scaling and no ActivateOnApplyBuff. Calling it twice therefore adds two entries.
    Buff TempBuff = Instantiate(buff);
    TempBuff.Duration = buff.DefaultDuration;
    ActiveBuffs.Add(TempBuff);
    UpdateBuffVisualizationBar();
  }

  /// <summary>
  /// Returns true when the buff was added or refreshed, and false when a guard, a blocker or a
  /// non-refreshing duplicate stopped it. The guards run in order: dead, zero duration, object or
  /// immune, boss against stun, bloodless against bleed, then the debuff blocker. Any negative
  /// Duration means the buff's default.
  /// </summary>
  public bool ApplyBuff(Buff buff, Character CausedBy = null, int Duration = 1, bool MakeUnremovable = false, bool IgnoreReflections = false, Character IndirectlyCausedBy = null)
  {
    if (Dead)
    {
      return false; // don't try to assign buffs to dead people
    }

    if (Duration == 0) // 0 duration buffs should be neglected as a default
    {
      return false;
    }

    /// Cannot be targeted by buffs at all
    if (Object || CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BuffImmunity))
    {
      StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", transform.position, this.gameObject));
      return false;
    }

    /// Cannot be stunned
    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Boss) && buff.BuffType == BuffEffect.Stun)
    {
      StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", transform.position, this.gameObject));
      return false;
    }

    /// Cannot bleed
    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DontSpawnBlood) && buff.BuffType == BuffEffect.Bleed)
    {
      StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", transform.position, this.gameObject));
      return false;
    }

    // A blocker absorbs one debuff and is removed by it. Non-debuff buffs pass it untouched.
    Buff TempBlocker = DoesUnitHaveThisBuff(BuffEffect.BlockDebuff);
    if (TempBlocker && buff.Debuff)
    {
      StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/DebuffBlocked"), "lighterror", transform.position, this.gameObject));
      ActivateVisualsAndAudioForSpecialEffectBuff(TempBlocker);
      CleanseOneSpecificBuff(TempBlocker);
      return false;
    }

    if (Duration < 0)
    {
      Duration = buff.DefaultDuration;
    }

    int StrengthMultiplier = 1;
    // Strength is doubled only for a Bleed whose caster has BleedsTwiceAsEffective, so a strength
    // 4 bleed becomes 8.
    if (CausedBy != null && CausedBy.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedsTwiceAsEffective) && buff.BuffType == BuffEffect.Bleed)
    {
      StrengthMultiplier = 2;
    }

    // The floating name appears before the duplicate check, so it also shows for a non-refreshing
    // duplicate that is then rejected.
    StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BUFF/" + buff.ID.ToString()), "buff", transform.position, this.gameObject));

    // Spreading to units within one tile passes IgnoreReflections as true, so the neighbours do
    // not spread it further. Neighbours receive the duration before this unit's own duration
    // modifiers and then apply their own, and this unit's character becomes their CausedBy.
    if (!IgnoreReflections)
    {
      if (!buff.Debuff && CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BuffsAppliedToSurroundingFriends))
      {
        List<Unit> NearbyUnits = UnitBattleManager.instance.GetAllTargetsWithinSquare(Vector2Int.RoundToInt(transform.position), 1);
        foreach (Unit NearbyUnit in NearbyUnits)
        {
          if (!NearbyUnit.Dead)
          {
            if (NearbyUnit.Team == Team)
            {
              if (NearbyUnit == this)
              {
                continue; // don't buff self
              }
              NearbyUnit.ApplyBuff(buff, CharacterDetails, Duration, MakeUnremovable, true);
            }
          }
        }
      }
      else if (buff.Debuff && CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DebuffsAppliedToSurroundingEnemies))
      {
        List<Unit> NearbyUnits = UnitBattleManager.instance.GetAllTargetsWithinSquare(Vector2Int.RoundToInt(transform.position), 1);
        foreach (Unit NearbyUnit in NearbyUnits)
        {
          if (!NearbyUnit.Dead)
          {
            if (NearbyUnit.Team != Team)
            {
              NearbyUnit.ApplyBuff(buff, CharacterDetails, Duration, MakeUnremovable, true);
            }
          }
        }
      }
    }

    // Twice as long on top of normal adjustment
    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BuffAndDebuffsTwiceAsLong))
    {
      // The modifiers stack: with both BuffAndDebuffsTwiceAsLong and BuffsLastTwiceAsLong, a
      // 2-turn buff lasts 8.
      Duration *= 2;
    }

    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BuffsLastTwiceAsLong) && buff.Debuff == false)
    {
      Duration *= 2;
    }
    else if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DebuffsLastHalfAsLong) && buff.Debuff)
    {
      // Integer halving rounds down and is floored at 1: 5 becomes 2, and 1 stays 1 instead of 0.
      Duration = Mathf.Clamp(Duration / 2, 1, int.MaxValue);
    }

    if (buff.OnApplySFX != "")
    {
      AudioManager.instance.PlayEffect(buff.OnApplySFX);
    }

    // A refresh adds the new duration to what remains (2 left plus 3 gives 5) instead of resetting
    // it. ActivateOnApplyBuff is not called again, so stat modifiers are not added a second time.
    Buff CurrentBuff = DoesUnitHaveThisBuff(buff);
    if (CurrentBuff != null)
    {
      if (buff.DoesNotRefresh)
      {
        return false;
      }

      // Strength doubles only while the current value is below twice the incoming strength. A
      // strength 4 bleed hit by a doubled bleed of 4 becomes 8, and a further one leaves it at 8.
      if (StrengthMultiplier > 1 && CurrentBuff.EffectStrength < buff.EffectStrength * StrengthMultiplier)
      {
        CurrentBuff.EffectStrength *= StrengthMultiplier;
      }

      CurrentBuff.Duration += Duration;
      if (MakeUnremovable)
      {
        CurrentBuff.CannotBeCleansed = true;
      }

      if (buff.OnApplyAnimation > 0)
      {
        ShowBuffAnimation(buff.OnApplyAnimation);
      }

    }
    else
    {
      // Instantiate clones the database buff, so this unit's Duration, strength and caster fields
      // don't affect the shared asset or other units' copies.
      Buff newBuff = Instantiate(buff);
      newBuff.Duration = Duration;
      if (StrengthMultiplier > 1)
      {
        newBuff.EffectStrength *= StrengthMultiplier;
      }

      if (MakeUnremovable)
      {
        newBuff.CannotBeCleansed = true;
      }

      if (CausedBy != null)
      {
        newBuff.BuffCausedBy = CausedBy;
      }

      if (IndirectlyCausedBy != null)
      {
        newBuff.BuffIndirectlyCausedBy = IndirectlyCausedBy;
      }

      if (buff.OnApplyAnimation > 0)
      {
        ShowBuffAnimation(buff.OnApplyAnimation);
      }

      ActiveBuffs.Add(newBuff);

      ActivateOnApplyBuff(buff);
    }

    TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.82f, 0.97f), TutorialCategory.Battle, 15, 1f);

    UpdateBuffVisualizationBar();
    return true;
  }

  /// <summary>
  /// Returns true at the first entry that is not a debuff; debuffs alone return false.
  /// </summary>
  public bool DoesUnitHaveAnyBuffs()
  {
    foreach (Buff CurrentBuff in ActiveBuffs)
    {
      if (CurrentBuff.Debuff == false)
      {
        return true;
      }
    }

    return false;
  }

  public bool DoesUnitHaveAnyDebuffs()
  {
    foreach (Buff CurrentBuff in ActiveBuffs)
    {
      if (CurrentBuff.Debuff)
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Matching by ID finds the first active copy of the same buff, which ApplyBuff uses to refresh
  /// instead of adding a second copy. The int overload matches the same way. The BuffEffect
  /// overload matches by type, so different buffs sharing a type resolve to whichever was added
  /// first.
  /// </summary>
  public Buff DoesUnitHaveThisBuff(Buff buff)
  {
    Buff ReturnBuff = null;
    foreach (Buff CurrentBuff in ActiveBuffs)
    {
      if (CurrentBuff.ID == buff.ID)
      {
        ReturnBuff = CurrentBuff;
        break;
      }
    }

    return ReturnBuff;
  }

  public Buff DoesUnitHaveThisBuff(int ID)
  {
    Buff ReturnBuff = null;
    foreach (Buff CurrentBuff in ActiveBuffs)
      if (CurrentBuff.ID == ID)
      {
        ReturnBuff = CurrentBuff;
        break;
      }

    return ReturnBuff;
  }

  public Buff DoesUnitHaveThisBuff(BuffEffect buff)
  {
    Buff ReturnBuff = null;
    foreach (Buff CurrentBuff in ActiveBuffs)
    {
      if (CurrentBuff.BuffType == buff)
      {
        ReturnBuff = CurrentBuff;
        break;
      }
    }

    return ReturnBuff;
  }

  /// <summary>
  /// Runs side effects when a buff is first added: Berserk and Sneaking change unit state, and each
  /// listed stat gets a modifier of EffectStrength rounded (3.4 adds 3). DeactivateOnApplyBuff
  /// removes the same rounded amount, and secondary stats are recomputed after either change.
  /// </summary>
  public void ActivateOnApplyBuff(Buff buff)
  {
    switch (buff.BuffType)
    {
      case BuffEffect.Berserk:
        AIControlled = true;
        if (AIDifficulty == 0)
        {
          AIDifficulty = 0.5f;
        }

        // When Berserk lands on the unit that holds the turn and the state is not DealPlayerTurn,
        // BerserkTurnCheck hands the rest of the turn to the AI.
        if (TurnHandler.instance.UnitWithTurn == this && TurnHandler.instance.CurrentTurnState != TurnState.DealPlayerTurn)
        {
          StartCoroutine(BerserkTurnCheck());
        }
        break;
      case BuffEffect.Sneaking:
        Sneaking = true;
        if (Specter)
        {
          UnitSprite.color = new Color(UnitSprite.color.r, UnitSprite.color.g, UnitSprite.color.b, 0.4f);
        }
        else
        {
          UnitSprite.color = new Color(UnitSprite.color.r, UnitSprite.color.g, UnitSprite.color.b, 0.6f);
        }
        break;
      default:
        break;
    }

    if (buff.AffectsStats != null && buff.AffectsStats.Count > 0)
    {
      foreach (StatTypes AffectedStatType in buff.AffectsStats)
      {
        CharacterDetails.GetStatVariable(AffectedStatType).AddBuffModifier(Mathf.RoundToInt(buff.EffectStrength));
      }
      CharacterDetails.UpdateSecondaryStats();
    }
  }

  /// <summary>
  /// Waits one frame, then waits until important animations finish, giving up if turns or moves run
  /// out meanwhile. After two more frames, it takes the turn from the human only if this unit still
  /// holds it with turns and moves left.
  /// </summary>
  IEnumerator BerserkTurnCheck()
  {
    if (AlwaysAI)
    {
      yield break; // if this is the permanent AI, we don't want to take action at turn start - only when someone target it or hurts it
    }


    yield return null;
    while (AnimationController.instance.AreThereImportantAnimationsRunning())
    {
      yield return null;
      if (TurnsLeft == 0 || MovesLeft == 0)
      {
        yield break;
      }
    }

    yield return null; // batch action
    yield return null; // batch action

    if (TurnsLeft > 0 && MovesLeft > 0 && TurnHandler.instance.UnitWithTurn == this)
    {
      TurnHandler.instance.ChangeStateImmediately(TurnState.Wait);
      ArrowHub.instance.DisableAllArrows();

      AI.instance.StartAITurn(this, TurnHandler.instance.RollingUnitTurnID);
    }
  }

  /// <summary>
  /// Reverses ActivateOnApplyBuff and fires removal effects. It runs on expiry, cleanse and
  /// ClearBuffs alike, so Doomed damage and the team switch-back happen however the buff leaves.
  /// </summary>
  public void DeactivateOnApplyBuff(Buff buff)
  {
    switch (buff.BuffType)
    {
      case BuffEffect.Berserk:
        // AlwaysAI units stay AI-controlled after Berserk ends.
        if (AlwaysAI == false)
        {
          AIControlled = false;
        }
        break;
      case BuffEffect.Sneaking:
        Sneaking = false;

        if (Specter)
        {
          UnitSprite.color = new Color(UnitSprite.color.r, UnitSprite.color.g, UnitSprite.color.b, 0.6f);
        }
        else
        {
          UnitSprite.color = new Color(UnitSprite.color.r, UnitSprite.color.g, UnitSprite.color.b, 1f);
        }
        break;
      // Doomed deals its rounded strength with its own piercing, crediting the caster as indirect
      // attacker.
      case BuffEffect.Doomed:
        CombatLog.instance.ToggleChildStatus(false);
        AttackDetails TempAtkDet = new AttackDetails();
        TempAtkDet.IndirectAttacker = buff.BuffCausedBy;
        TempAtkDet.TargetUnit = this;
        TempAtkDet.PreventCrit = true;
        TempAtkDet.HitAnimationType = -1;
        TempAtkDet.UseBuffAsAttacker = buff;
        TempAtkDet.damage = Mathf.RoundToInt(buff.EffectStrength);
        TempAtkDet.piercing = buff.Piercing;
        ActivateAnimationForSpecialOccasionBuff(buff);
        ActivateSoundForSpecialOccasionBuff(buff);
        AttackManager.instance.HandleAttack(TempAtkDet);
        break;
      case BuffEffect.SwitchTeam:
        UnitBattleManager.instance.ChangeUnitsTeam(this, OriginalTeam);
        ActivateSoundForSpecialOccasionBuff(buff);
        ActivateAnimationForSpecialOccasionBuff(buff);
        break;
      case BuffEffect.ActivateSkillOnExpirationNotRemoval:
        // Fires only when Duration is exactly 0, the value ActivateTurnEndEffects produces when a
        // last turn ticks down; cleanses leave a positive Duration and skip this. Setting Duration
        // to -1 stops a second trigger if the same instance is deactivated again. The skill ID is
        // EffectStrength rounded, the attack targets this unit's tile, and credit goes to the
        // caster or, failing that, this unit.
        if (buff.Duration == 0)
        {
          buff.Duration -= 1;
          CombatLog.instance.ToggleChildStatus(false);
          Skill TempSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(Mathf.RoundToInt(buff.EffectStrength));
          AttackDetails TempAtk = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(TempSkill, null);
          TempAtk.IndirectAttacker = buff.BuffCausedBy ?? CharacterDetails;
          TempAtk.LocationBasedTargeting = true;
          TempAtk.PreventCrit = true;
          TempAtk.SpecialLocation = Vector2Int.RoundToInt(transform.position);
          AttackManager.instance.HandleAttack(TempAtk);
        }
        break;
      default:
        break;
    }

    if (buff.AffectsStats != null && buff.AffectsStats.Count > 0)
    {
      foreach (StatTypes AffectedStatType in buff.AffectsStats)
      {
        CharacterDetails.GetStatVariable(AffectedStatType).RemoveBuffModifier(Mathf.RoundToInt(buff.EffectStrength));
      }
      CharacterDetails.UpdateSecondaryStats();
    }
  }

  public void ActivateVisualsAndAudioForSpecialEffectBuff(Buff buff)
  {
    ActivateAnimationForSpecialOccasionBuff(buff);
    ActivateSoundForSpecialOccasionBuff(buff);
  }

  public void ActivateAnimationForSpecialOccasionBuff(Buff buff)
  {
    ShowBuffAnimation(buff.OnApplyAnimation);
  }

  public void ActivateSoundForSpecialOccasionBuff(Buff buff)
  {
    AudioManager.instance.PlayEffect(buff.ActivationSFX);
  }

  /// <summary>
  /// Template for buff-driven attacks. Credit goes to the direct caster, falling back to the
  /// indirect one, and the buff itself is set as attacker with HitAnimationType -1.
  /// </summary>
  private AttackDetails CreateAttackDetailsFromBuff(Buff buff)
  {
    AttackDetails TempAtk = new AttackDetails();
    TempAtk.IndirectAttacker = buff.BuffCausedBy ?? buff.BuffIndirectlyCausedBy;
    TempAtk.TargetUnit = this;
    TempAtk.PreventCrit = true;
    TempAtk.HitAnimationType = -1;
    TempAtk.UseBuffAsAttacker = buff;
    return TempAtk;
  }

  #endregion


  /// <summary>
  /// True while ActivateTurnEndEffects runs. AdjustHP checks it to withhold the damage-taken buff
  /// during turn-end ticks.
  /// </summary>
  bool ProcessingTurnEndEffects = false;

  /// <summary>
  /// Coroutine that ticks each buff, then fires end-of-turn specialities, then removes expired
  /// buffs and moves the turn handler to EndPlayerTurnStep2. Each step waits for the buff animator
  /// to idle, and the speciality steps also wait for important animations, so the effects play one
  /// after another.
  /// </summary>
  public IEnumerator ActivateTurnEndEffects()
  {
    ProcessingTurnEndEffects = true;
    AttackDetails TempAtkDet = null;
    List<Buff> BuffsBeingProcessed = new List<Buff>();
    List<Buff> BuffsToRemove = new List<Buff>();

    // Iterates a snapshot because the attacks below can add or cleanse buffs and change
    // ActiveBuffs mid-loop.
    for (int i = 0; i < ActiveBuffs.Count; i++)
    {
      BuffsBeingProcessed.Add(ActiveBuffs[i]);
    }

    foreach (Buff ThisBuff in BuffsBeingProcessed)
    {
      // Stops ticking once a tick kills the unit; the remaining buffs are cleared further down.
      if (Dead)
      {
        break;
      }
      if (!ActiveBuffs.Contains(ThisBuff))
      {
        continue; // This buff has been removed already. this could happen due to immolate/BleedTillHit doing damage
      }
      AnimatorStateInfo AnimatorInfo = BuffEffectAnimator.GetCurrentAnimatorStateInfo(0); // layer parameter
      while (!AnimatorInfo.IsName("HitEffectsIdle"))
      {
        yield return new WaitForSeconds(0.15f); // max animation length is this
        AnimatorInfo = BuffEffectAnimator.GetCurrentAnimatorStateInfo(0); // layer parameter
      }

      CombatLog.instance.ToggleChildStatus(false);
      if (ThisBuff.ActivateAtTurnEnd)
      {
        switch (ThisBuff.BuffType)
        {
          case BuffEffect.DoT:
            if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ImmuneToDots))
            {
              StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", transform.position, this.gameObject));
              // continue jumps to the next buff, skipping the sound, animation and duration
              // countdown for this one.
              continue;
            }
            else if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DotsHeal))
            {
              // goto turns the DoT into a heal of the same strength through the HoT case.
              goto case BuffEffect.HoT;
            }

            TempAtkDet = CreateAttackDetailsFromBuff(ThisBuff);
            TempAtkDet.damage = Mathf.RoundToInt(ThisBuff.EffectStrength);
            TempAtkDet.piercing = ThisBuff.Piercing;
            AttackManager.instance.HandleAttack(TempAtkDet);

            // The caster is healed by the buff's nominal strength, not the damage actually dealt,
            // and only while the caster's unit is alive.
            if (ThisBuff.HealsCausedBy && ThisBuff.BuffCausedBy != null)
            {
              if (ThisBuff.BuffCausedBy.ThisUnit.Dead == false)
              {
                AttackDetails TempAtkDet2 = CreateAttackDetailsFromBuff(ThisBuff);
                TempAtkDet2.damage = -Mathf.RoundToInt(ThisBuff.EffectStrength);
                TempAtkDet2.TargetUnit = ThisBuff.BuffCausedBy.ThisUnit;
                TempAtkDet2.AttackingUnit = this;
                AttackManager.instance.HandleAttack(TempAtkDet2);
              }
            }


            break;
          case BuffEffect.DoTPercentualOfMaxHP:
            if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ImmuneToDots))
            {
              StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", transform.position, this.gameObject));
              continue;
            }
            else if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DotsHeal))
            {
              goto case BuffEffect.HoTPercentual;
            }

            TempAtkDet = CreateAttackDetailsFromBuff(ThisBuff);
            TempAtkDet.damage = Mathf.RoundToInt(ThisBuff.EffectStrength);
            TempAtkDet.piercing = ThisBuff.Piercing;
            TempAtkDet.specialdamagetype = SpecialDamageType.PercentualOfMaxHP;
            AttackManager.instance.HandleAttack(TempAtkDet);

            if (ThisBuff.HealsCausedBy && ThisBuff.BuffCausedBy != null)
            {
              if (ThisBuff.BuffCausedBy.ThisUnit.Dead == false)
              {
                AttackDetails TempAtkDet2 = CreateAttackDetailsFromBuff(ThisBuff);
                TempAtkDet2.damage = -Mathf.RoundToInt(ThisBuff.EffectStrength);
                TempAtkDet2.TargetUnit = ThisBuff.BuffCausedBy.ThisUnit;
                TempAtkDet2.AttackingUnit = this;
                AttackManager.instance.HandleAttack(TempAtkDet2);
              }
            }
            break;
          case BuffEffect.HoT:
            TempAtkDet = CreateAttackDetailsFromBuff(ThisBuff);
            TempAtkDet.damage = -Mathf.RoundToInt(ThisBuff.EffectStrength);
            AttackManager.instance.HandleAttack(TempAtkDet);
            break;
          case BuffEffect.HoTPercentual:
            TempAtkDet = CreateAttackDetailsFromBuff(ThisBuff);
            TempAtkDet.damage = -Mathf.RoundToInt(ThisBuff.EffectStrength);
            TempAtkDet.specialdamagetype = SpecialDamageType.PercentualOfMaxHP;
            AttackManager.instance.HandleAttack(TempAtkDet);
            break;
          case BuffEffect.ActivateSkill:
            // EffectStrength holds the skill ID, and the (int) cast truncates it. With no caster,
            // ?. leaves AttackingUnit null.
            Skill ThisSkill = GlobalSkillList.instance.GetSkillDetails((int)ThisBuff.EffectStrength);
            TempAtkDet = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(ThisSkill, this);
            TempAtkDet.TargetUnit = this;
            TempAtkDet.AttackingUnit = ThisBuff.BuffCausedBy?.ThisUnit;
            TempAtkDet.UseBuffAsAttacker = ThisBuff;
            AttackManager.instance.HandleAttack(TempAtkDet);
            break;
          default:
            break;
        }

        if (ThisBuff.ActivationSFX != "")
        {
          AudioManager.instance.PlayEffect(ThisBuff.ActivationSFX);
        }

        if (ThisBuff.AnimationAtTurnEnd > 0)
        {
          ShowBuffAnimation(ThisBuff.AnimationAtTurnEnd);
        }

        // Waits at least 0.15 seconds after each activation, then until the buff animator is idle
        // again, before the countdown.
        yield return new WaitForSeconds(0.15f); // max animation length is this
        AnimatorInfo = BuffEffectAnimator.GetCurrentAnimatorStateInfo(0); // layer parameter
        while (!AnimatorInfo.IsName("HitEffectsIdle"))
        {
          yield return new WaitForSeconds(0.15f); // max animation length is this
          AnimatorInfo = BuffEffectAnimator.GetCurrentAnimatorStateInfo(0); // layer parameter
        }
      }

      // Buffs that reach this line count down by one whether or not they activate. One turn left
      // becomes 0 and the buff is removed after the loop, so a 3-turn buff leaves after its third
      // turn end.
      ThisBuff.Duration -= 1;
      if (ThisBuff.Duration <= 0)
      {
        BuffsToRemove.Add(ThisBuff);
      }
    }


    /// Unit trait procs at turn end
    if (CharacterDetails != null)
    {
      // Specialities are collected in this fixed order and fired in the same order.
      List<CharacterSpeciality> TempList = new List<CharacterSpeciality>();
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EndOfTurnElectricAttack))
      {
        TempList.Add(CharacterSpeciality.EndOfTurnElectricAttack);
      }
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EndOfturnDebuffAllSurroundingUnits))
      {
        TempList.Add(CharacterSpeciality.EndOfturnDebuffAllSurroundingUnits);
      }
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EndOfTurnDischarge))
      {
        TempList.Add(CharacterSpeciality.EndOfTurnDischarge);
      }
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EndOfTurnStealBlessing))
      {
        TempList.Add(CharacterSpeciality.EndOfTurnStealBlessing);
      }
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EndOfTurnKBSurrounding))
      {
        TempList.Add(CharacterSpeciality.EndOfTurnKBSurrounding);
      }
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EndOfTurnSummonSpecter))
      {
        TempList.Add(CharacterSpeciality.EndOfTurnSummonSpecter);
      }
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Cursed_EndOfTurnSpawnTornado))
      {
        TempList.Add(CharacterSpeciality.Cursed_EndOfTurnSpawnTornado);
      }
      if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.GainSneakingEndOfTurn))
      {
        TempList.Add(CharacterSpeciality.GainSneakingEndOfTurn);
      }

      // Counts units in the radius-1 square and subtracts one for this unit itself. The count is
      // taken once, before any knockback, and gates the knockback, debuff, discharge and steal
      // effects.
      int SurroundingUnits = UnitBattleManager.instance.GetAllTargetsWithinSquare(Vector2Int.RoundToInt(transform.position), 1).Count - 1;
      foreach (CharacterSpeciality Speciality in TempList)
      {
        if (!Dead)
        {
          // Polls every 0.15 seconds until no important animation runs and the buff animator is
          // idle.
          while (true)
          {
            if (!AnimationController.instance.AreThereImportantAnimationsRunning())
            {
              AnimatorStateInfo animatorstateinfo = BuffEffectAnimator.GetCurrentAnimatorStateInfo(0); // layer parameter
              if (animatorstateinfo.IsName("HitEffectsIdle")) // while animation is playing, wait for it to pass
              {
                break;
              }
            }
            yield return new WaitForSeconds(0.15f); // max animation length is this
          }

          CombatLog.instance.ToggleChildStatus(false);
          if (Speciality == CharacterSpeciality.EndOfTurnKBSurrounding && SurroundingUnits > 0)
          {
            Skill TempSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1005);
            TempAtkDet = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(TempSkill, this);
            TempAtkDet.LocationBasedTargeting = true;
            TempAtkDet.SpecialLocation = Vector2Int.RoundToInt(transform.position);
            AttackManager.instance.HandleAttack(TempAtkDet);
          }
          else if (Speciality == CharacterSpeciality.EndOfTurnElectricAttack)
          {
            Skill TempSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1006);
            TempAtkDet = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(TempSkill, this);
            TempAtkDet.LocationBasedTargeting = true;
            TempAtkDet.TargetUnit = this;
            TempAtkDet.SpecialLocation = Vector2Int.RoundToInt(transform.position);
            AttackManager.instance.HandleAttack(TempAtkDet);
          }
          else if (Speciality == CharacterSpeciality.EndOfturnDebuffAllSurroundingUnits && SurroundingUnits > 0)
          {
            Skill TempSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1008);
            TempAtkDet = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(TempSkill, this);
            TempAtkDet.LocationBasedTargeting = true;
            TempAtkDet.TargetUnit = this;
            TempAtkDet.SpecialLocation = Vector2Int.RoundToInt(transform.position);
            AttackManager.instance.HandleAttack(TempAtkDet);
          }
          else if (Speciality == CharacterSpeciality.Cursed_EndOfTurnSpawnTornado)
          {
            Skill TempSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-10007);
            TempAtkDet = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(TempSkill, this);
            TempAtkDet.LocationBasedTargeting = true;
            TempAtkDet.TargetUnit = this;
            TempAtkDet.SpecialLocation = Vector2Int.RoundToInt(transform.position);
            AttackManager.instance.HandleAttack(TempAtkDet);
          }
          else if (Speciality == CharacterSpeciality.EndOfTurnDischarge && SurroundingUnits > 0)
          {
            Skill TempSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1010);
            TempAtkDet = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(TempSkill, this);
            TempAtkDet.TargetUnit = this;
            AttackManager.instance.HandleAttack(TempAtkDet);
          }
          else if (Speciality == CharacterSpeciality.EndOfTurnSummonSpecter)
          {
            Skill TempSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1011);
            TempAtkDet = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(TempSkill, this);
            TempAtkDet.TargetUnit = this;
            AttackManager.instance.HandleAttack(TempAtkDet);
          }
          else if (Speciality == CharacterSpeciality.EndOfTurnStealBlessing && SurroundingUnits > 0)
          {
            List<Unit> PotentialTargetList = new List<Unit>();
            // Candidates are neighbours carrying at least one non-debuff entry, and one is chosen
            // at random. Nothing happens if none qualify, even when SurroundingUnits was above
            // zero.
            foreach (Unit CurrentUnit in UnitBattleManager.instance.GetAllTargetsWithinSquare(Vector2Int.RoundToInt(transform.position), 1))
            {
              if (CurrentUnit != this)
              {
                foreach (Buff ABuff in CurrentUnit.ActiveBuffs)
                {
                  if (!ABuff.Debuff)
                  {
                    PotentialTargetList.Add(CurrentUnit);
                    break;
                  }
                }
              }
            }
            if (PotentialTargetList.Count > 0)
            {
              Skill TempSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1012);
              TempAtkDet = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(TempSkill, this);
              TempAtkDet.TargetUnit = PotentialTargetList[UnityEngine.Random.Range(0, PotentialTargetList.Count)];
              AttackManager.instance.HandleAttack(TempAtkDet);
            }
          }
          else if (Speciality == CharacterSpeciality.GainSneakingEndOfTurn)
          {
            Buff TempBuff = GlobalBuffDatabase.instance.GetBuff(11);
            // Buff 11 with duration -1 takes its default duration. The log entry is written
            // whether or not ApplyBuff accepted it.
            ApplyBuff(TempBuff, CharacterDetails, -1);
            CombatLog.instance.CreateLogEntryForApplyBuff(null, null, this, TempBuff);
          }
        }
      }
      // Final wait so the last speciality's animations finish before buffs expire and the turn
      // moves on.
      while (true)
      {
        if (!AnimationController.instance.AreThereImportantAnimationsRunning())
        {
          break;
        }
        yield return new WaitForSeconds(0.15f); // max animation length is this
      }
    }

    // A unit killed during processing loses every buff through ClearBuffs, which still runs
    // removal effects such as Doomed, and the expiry list is dropped so no expiry log entries are
    // written.
    if (Dead)
    {
      ClearBuffs();
      BuffsToRemove.Clear();
    }

    foreach (Buff i in BuffsToRemove)
    {
      ActiveBuffs.Remove(i);
      DeactivateOnApplyBuff(i);
      CombatLog.instance.CreateLogEntryForyBuffExpiration(this, i);
    }

    UpdateBuffVisualizationBar();

    ProcessingTurnEndEffects = false;

    // Hands control back to the turn handler once everything above has resolved.
    TurnHandler.instance.ChangeStateImmediately(TurnState.EndPlayerTurnStep2);
  }

  /// <summary>
  /// Rounds the world position to a grid cell, logging a warning first when x or y is more than
  /// 0.05 past a whole number: x 3.4 warns and rounds to 3.
  /// </summary>
  public void UpdateCurrentLocation()
  {
    if (((transform.position.x % 1) > 0.05f) || ((transform.position.y % 1) > 0.05f))
    {
      Debug.LogWarning("!!! UNIT POSITION NOT EXACT WHEN SETTING CURRENT LOCATION !!! " + transform.position.ToString());
    }
    CurrentLocation = Vector2Int.RoundToInt(transform.position);
  }

  /// <summary>
  /// Collects the matches first and removes them afterwards, so ActiveBuffs isn't changed while it
  /// is being enumerated. CannotBeCleansed entries stay, and passing both flags removes every other
  /// entry.
  /// </summary>
  public void TryToCleanseEffects(bool AffectsBuffs, bool AffectsDebuffs) // typically after a turn, we cleanse minor debuffs
  {
    List<Buff> BuffsToRemove = new List<Buff>();
    foreach (Buff CurrentBuff in ActiveBuffs)
    {
      if (CurrentBuff.CannotBeCleansed == false)
      {
        if (CurrentBuff.Debuff == false && AffectsBuffs)
        {
          BuffsToRemove.Add(CurrentBuff);
        }
        else if (CurrentBuff.Debuff && AffectsDebuffs)
        {
          BuffsToRemove.Add(CurrentBuff);
        }
      }
    }

    foreach (Buff CurrentBuff in BuffsToRemove)
    {
      DeactivateOnApplyBuff(CurrentBuff);
      ActiveBuffs.Remove(CurrentBuff);
      CombatLog.instance.CreateLogEntryForyBuffExpiration(this, CurrentBuff);
    }
    UpdateBuffVisualizationBar();
  }

  /// <summary>
  /// Draws random candidates and discards ones that don't qualify until one is removed or none
  /// remain. AffectsBuffs decides the kind: when true, only a buff is removed; when false, only a
  /// debuff, whatever AffectsDebuffs says.
  /// </summary>
  public void TryToCleanseOneRandomEffect(bool AffectsBuffs, bool AffectsDebuffs)
  {
    if (ActiveBuffs.Count == 0)
    {
      return;
    }

    List<Buff> BuffsToCheck = new List<Buff>();
    BuffsToCheck.AddRange(ActiveBuffs);

    while (BuffsToCheck.Count > 0)
    {
      int BuffPick = UnityEngine.Random.Range(0, BuffsToCheck.Count);
      Buff ThisBuff = BuffsToCheck[BuffPick];
      if (ThisBuff.CannotBeCleansed)
      {
        BuffsToCheck.Remove(ThisBuff);
        continue;
      }

      if (AffectsBuffs)
      {
        if (!ThisBuff.Debuff)
        {
          DeactivateOnApplyBuff(ThisBuff);
          ActiveBuffs.Remove(ThisBuff);
          UpdateBuffVisualizationBar();
          CombatLog.instance.CreateLogEntryForyBuffExpiration(this, ThisBuff);
          break;
        }
        else // it is a debuff
        {
          BuffsToCheck.Remove(ThisBuff);
          continue;
        }
      }
      else // affect debuffs
      {
        if (ThisBuff.Debuff)
        {
          DeactivateOnApplyBuff(ThisBuff);
          ActiveBuffs.Remove(ThisBuff);
          UpdateBuffVisualizationBar();
          CombatLog.instance.CreateLogEntryForyBuffExpiration(this, ThisBuff);
          break;
        }
        else // it is a buff
        {
          BuffsToCheck.Remove(ThisBuff);
          continue;
        }
      }
    }
  }

  /// <summary>
  /// Removes everything, CannotBeCleansed entries included, and runs their removal effects, but
  /// writes no expiry log entries.
  /// </summary>
  public void ClearBuffs()
  {
    foreach (Buff buff in ActiveBuffs)
    {
      DeactivateOnApplyBuff(buff);
    }

    ActiveBuffs.Clear();
    UpdateBuffVisualizationBar();
  }

  /// <summary>
  /// Removes only the first active entry of this type.
  /// </summary>
  public void CleanseOneSpecificBuff(BuffEffect type)
  {
    Buff BuffToRemove = null;

    foreach (Buff CurrentBuff in ActiveBuffs)
    {
      if (CurrentBuff.BuffType == type)
      {
        BuffToRemove = CurrentBuff;
        break;
      }
    }

    if (BuffToRemove != null)
    {
      DeactivateOnApplyBuff(BuffToRemove);
      ActiveBuffs.Remove(BuffToRemove);
      UpdateBuffVisualizationBar();
      CombatLog.instance.CreateLogEntryForyBuffExpiration(this, BuffToRemove);
    }
  }

  /// <summary>
  /// Matches by reference, so the argument has to be the instance held in ActiveBuffs, such as
  /// DoesUnitHaveThisBuff returns, not the database template that ApplyBuff cloned.
  /// </summary>
  public void CleanseOneSpecificBuff(Buff type)
  {
    Buff BuffToRemove = null;

    foreach (Buff CurrentBuff in ActiveBuffs)
    {
      if (CurrentBuff == type)
      {
        BuffToRemove = CurrentBuff;
        break;
      }
    }

    if (BuffToRemove != null)
    {
      DeactivateOnApplyBuff(BuffToRemove);
      ActiveBuffs.Remove(BuffToRemove);
      UpdateBuffVisualizationBar();
      CombatLog.instance.CreateLogEntryForyBuffExpiration(this, BuffToRemove);
    }
  }

  /// <summary>
  /// Fills the icon slots in ActiveBuffs order and hides the spare slots. With 3 slots and 5 buffs,
  /// the last two get no icon here. The side panel refreshes only when this unit holds the turn.
  /// </summary>
  public void UpdateBuffVisualizationBar()
  {
    int count = 0;
    foreach (SpriteRenderer ASprite in BuffVisualizationSprites)
    {
      if (ActiveBuffs.Count > count)
      {
        ASprite.sprite = ActiveBuffs[count].Icon;
        ASprite.gameObject.SetActive(true);
      }
      else
      {
        ASprite.gameObject.SetActive(false);
      }

      count += 1;
    }

    TurnOrderPortrait?.UpdateBuffDetails();

    if (TurnHandler.instance.UnitWithTurn == this)
    {
      UIBattleSceneManager.instance.UpdateBuffDetails(this);
    }
  }

  /// <summary>
  /// Returns the first Stun entry or null, so callers can both test for a stun and read it.
  /// </summary>
  public Buff IsThisUnitStunned()
  {
    foreach (Buff ABuff in ActiveBuffs)
    {
      if (ABuff.BuffType == BuffEffect.Stun)
      {
        return ABuff;
      }
    }

    return null;
  }

  /// <summary>
  /// No clamp is applied: a -2 adjustment at 1 move leaves -1. The move counter UI updates whoever
  /// holds the turn.
  /// </summary>
  public void AdjustCurrentMovesInThisTurn(int adjustment)
  {
    MovesLeft = MovesLeft + adjustment;
    UIBattleSceneManager.instance.UpdateMoveCounter(MovesLeft);
  }

  public void AdjustCurrentTurnsInThisTurn(int adjustment)
  {
    TurnsLeft = TurnsLeft + adjustment;
  }

  /// <summary>
  /// Dead units need PierceDeath, and living sneaking units need PierceStealth; every other case is
  /// targetable.
  /// </summary>
  public bool IsThisUnitTargetable(bool FriendlyAbility = false, bool PierceStealth = false, bool PierceDeath = false)
  {
    if (Dead)
    {
      if (PierceDeath == false)
      {
        return false;
      }
    }
    else // Alive
    {
      if (Sneaking)
      {
        if (PierceStealth == false)
        {
          return false;
        }
      }
    }

    return true;
  }

  public void ActivateTargetingOnThisUnit(bool ShowTargeting, bool ShowDamageEstimate)
  {
    // Outside preview mode, a skill with AoEDamage_IgnoreCenter suppresses the estimate on this
    // unit while the targeting square still shows.
    if (!SkillController.instance.PreviewModeOn)
    {
      if (SkillController.instance.CurrentlyActiveSkill)
      {
        if (SkillController.instance.CurrentlyActiveSkill.SpecialInteractions.Contains(SkillSpecialInteraction.AoEDamage_IgnoreCenter))
        {
          ShowDamageEstimate = false;
        }
      }
    }

    if (ShowTargeting)
    {
      UnitBeingTargetedSquare.gameObject.SetActive(true);
      Selectable = true;
    }

    if (ShowDamageEstimate)
    {
      int DmgEstimate = SkillController.instance.GetDamageEstimationForCurrentSituation(this); // assess total true damage, since we are activating targeting on every unit in an aoe (includes shield)
      ShowDamageEstimation(DmgEstimate);
      TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.17f, 0.87f), TutorialCategory.Battle, 3, 0.30f);
    }
  }

  /// <summary>
  /// Full reset: visuals back to inactive, selection cleared, estimate hidden, and the unit no
  /// longer clickable as a target.
  /// </summary>
  public void ClearTargetingOnThisUnit()
  {
    UnitBeingTargetedSquare.gameObject.SetActive(false);
    UnitBeingTargetedSquare.color = TargetingColorInactive;
    UnitBeingTargetedSquare.sprite = TargetingSpriteInactive;
    ClearSelectionOnThisUnit();
    HideDamageEstimation();
    Selectable = false;
  }

  /// <summary>
  /// Swaps the targeting square to its active look, tells the targeting visualizer and enlarges the
  /// estimate text. ClearSelectionOnThisUnit undoes each of these steps.
  /// </summary>
  public void ActivateSelectionOnThisUnit()
  {
    UnitSelectedSquare.gameObject.SetActive(true);
    UnitBeingTargetedSquare.color = TargetingColorActive;
    UnitBeingTargetedSquare.sprite = TargetingSpriteActive;
    UnitTargetingVisualizer.instance.ThisUnitWasSelected(this);
    UpdateDamageTextColor(true);
  }

  public void ClearSelectionOnThisUnit()
  {
    UnitSelectedSquare.gameObject.SetActive(false);
    UnitBeingTargetedSquare.color = TargetingColorInactive;
    UnitBeingTargetedSquare.sprite = TargetingSpriteInactive;
    UnitTargetingVisualizer.instance.ThisUnitWasDeselected(this);
    UpdateDamageTextColor(false);
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    // A click confirms the unit as a target only while it is selectable and the human may act.
    // Otherwise, with click tooltips enabled, a left click toggles this unit's tooltip.
    if (Selectable && TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct)
    {
      UnitTargetingVisualizer.instance.ConfirmSelection(this);
      TooltipManager.instance.ForceCloseAllTooltips(); // normally we want to keep the character tooltip but this is so the selecting skill description tooltip doesnt get covered up by a leftover battlefield character tooltip
    }
    else if (PlayerPreferences.instance.BattlefieldTooltipsNeedClick && eventData.button == PointerEventData.InputButton.Left)
    {
      if (TooltipManager.instance.IsThisCharacterTooltipActive(this))
      {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
      }
      else
      {
        OpenTooltip();
      }
    }
  }

  /// <summary>
  /// Buffs and any dynamic tile under the unit become child entries; with neither, null is passed.
  /// Dead objects get no tooltip, while dead characters still do.
  /// </summary>
  void OpenTooltip()
  {
    DynamicTile TempDynamicTile = BattleMapManager.instance.AreThereAnyDynamicTileOnThisTile(Vector2Int.RoundToInt(transform.position));
    List<ITooltippable> TooltippablesToAdd = null;
    if (ActiveBuffs.Count > 0 || TempDynamicTile != null)
    {
      TooltippablesToAdd = new List<ITooltippable>();
      foreach (Buff CurrentBuff in ActiveBuffs)
      {
        TooltippablesToAdd.Add(CurrentBuff);
      }

      if (TempDynamicTile != null)
      {
        TooltippablesToAdd.Add(TempDynamicTile);
      }
    }

    if (Object)
    {
      if (Dead == false)
      {
        TooltipManager.instance.ShowObjectTooltip(this, this, transform.position, ChildDescriptions: TooltippablesToAdd);
      }
    }
    else
    {
      TooltipManager.instance.ShowCharacterTooltip(this, CharacterDetails, transform.position, ChildDescriptions: TooltippablesToAdd);
    }
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    // Snaps x and y to whole numbers as well as setting z to 10, so (3.02, 4.98, 0) becomes (3, 5,
    // 10).
    if (Dead)
    {
      if (transform.position.z != 10) // bump corpses forward in visual hierarchy so we can mouseover them even in crossfires
      {
        transform.position = new Vector3Int(Mathf.RoundToInt(transform.position.x),
                                            Mathf.RoundToInt(transform.position.y), 10);
      }
    }

    if (TurnOrderPortrait != null)
    {
      TurnOrderPortrait.ToggleHighlight(true);
    }

    MouseIsOverThis = true;
    // The sound and selection fire only while the selection square is off, so entering a unit that
    // is already selected stays silent.
    if (Selectable)
    {
      if (!UnitSelectedSquare.gameObject.activeSelf)
      {
        AudioManager.instance.PlayEffect("TargetSelector_Random");
        ActivateSelectionOnThisUnit();
      }
    }


    if (PlayerPreferences.instance.BattlefieldTooltipsNeedClick)
    {
      // want to keep any previously opened ones open since ones clicked on need to stay on
      return;
    }
    else
    {
      OpenTooltip();
    }
  }

  /// <summary>
  /// Mirrors OnPointerEnter: removes the portrait highlight and the selection, then closes
  /// unfocused tooltips.
  /// </summary>
  public void OnPointerExit(PointerEventData eventData)
  {
    if (TurnOrderPortrait != null)
    {
      TurnOrderPortrait.ToggleHighlight(false);
    }

    MouseIsOverThis = false;
    if (Selectable)
    {
      ClearSelectionOnThisUnit();
    }

    TooltipManager.instance.CloseUnfocusedTooltips();
  }

  /// <summary>
  /// Lerps alpha from 0 to 1, which takes about an eighth of a second at speed 8. Clearing
  /// ActiveDamageTextFade at the end tells HideDamageEstimation that nothing is running.
  /// </summary>
  IEnumerator FadeInDMGEstimationText(float speed)
  {
    HPBarDamageEstimation.color = new Color(HPBarDamageEstimation.color.r, HPBarDamageEstimation.color.g,
                                            HPBarDamageEstimation.color.b, 0f);
    Color StartColor = HPBarDamageEstimation.color;
    Color EndColor = new Color(StartColor.r, StartColor.g, StartColor.b, 1f);

    float t = 0f;
    while (t < 1f)
    {
      HPBarDamageEstimation.color = Color.Lerp(StartColor, EndColor, t);
      yield return null;
      t += Time.deltaTime * speed;
    }
    HPBarDamageEstimation.color = EndColor;
    ActiveDamageTextFade = null;
  }

  /// <summary>
  /// Builds the rich-text prefix: selected estimates are enlarged and unselected ones get the base
  /// colour. Healing adds a colour tag after any existing one, so the number takes the healing
  /// colour. The text is rebuilt from the absolute value of CurrentDamageEstimate.
  /// </summary>
  void UpdateDamageTextColor(bool Selected)
  {
    if (Selected)
    {
      DamageTextTags = "<size=135%>";
      if (DamageEstimateIsForHealing)
      {
        DamageTextTags += "<color=#49FF45>";
      }
    }
    else
    {
      DamageTextTags = "<color=#FFA3A3>";
      if (DamageEstimateIsForHealing)
      {
        DamageTextTags += "<color=#9EFF9C>";
      }
    }

    HPBarDamageEstimation.SetText(DamageTextTags + Mathf.Abs(CurrentDamageEstimate).ToString());
  }

  /// <summary>
  /// Teams 0, 1 and 2 each have a fixed colour, with team 2 objects at half alpha. Any other team
  /// value leaves the colour as it was.
  /// </summary>
  public void AdjustTeamIndicator()
  {
    if (Team == 0)
    {
      UnitTeamIndicator.color = new Color(0, 1f, 0.176f, 1f);
    }
    else if (Team == 1)
    {
      UnitTeamIndicator.color = Color.red;
    }
    else if (Team == 2)
    {
      if (Object)
      {
        UnitTeamIndicator.color = new Color(1f, 0.92f, 0.2f, 0.5f);
      }
      else
      {
        UnitTeamIndicator.color = new Color(1f, 0.92f, 0.2f, 1f);
      }
    }
  }

  /// <summary>
  /// Disabling the collider stops pointer events on the corpse, and CannotBeTargetedAsDead is set
  /// before a one-second fade. Calling this on a living unit logs a warning but still removes it.
  /// </summary>
  public void RemoveCorpse()
  {
    if (!Dead)
    {
      Debug.LogWarning("!!! REMOVE CORPSE CALLED WHILE ALIVE");
    }

    GetComponent<BoxCollider2D>().enabled = false;
    CannotBeTargetedAsDead = true;
    StartCoroutine(FadeAwayUnit(1f));
  }

  /// <summary>
  /// Registers a SpecialDeath important animation for its whole run, so BerserkTurnCheck and
  /// ActivateTurnEndEffects, which wait on AreThereImportantAnimationsRunning, hold until the fade
  /// ends. At speed 1 the fade takes about a second, and the optional sink moves 0.2 units per
  /// second.
  /// </summary>
  public IEnumerator FadeAwayUnit(float speed, bool MoveDownwardsAlso = false)
  {
    AnimationController.instance.AddToImportantAnimationList(AnimationType.SpecialDeath);
    Color OriginalUnitColor = UnitSprite.color;
    Color NewUnitColor = new Color(OriginalUnitColor.r, OriginalUnitColor.g, OriginalUnitColor.b, 0f);

    Color OriginalTeamColor = UnitTeamIndicator.color;
    Color NewTeamColor = new Color(OriginalTeamColor.r, OriginalTeamColor.g, OriginalTeamColor.b, 0f);

    float t = 0;
    while (t < 1)
    {
      UnitSprite.color = Color.Lerp(OriginalUnitColor, NewUnitColor, t);
      UnitTeamIndicator.color = Color.Lerp(OriginalTeamColor, NewTeamColor, t);

      if (MoveDownwardsAlso)
      {
        transform.position += Vector3.down * Time.deltaTime * 0.2f;
      }

      yield return null;
      t += Time.deltaTime * speed;
    }

    UnitSprite.color = NewUnitColor;
    UnitTeamIndicator.color = NewTeamColor;
    AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.SpecialDeath);
  }

  /// <summary>
  /// The levels used in this class are 0 for off, 0.6 for permanent outlines and 1 for the turn
  /// highlight.
  /// </summary>
  public void AdjustShaderOutline(float level)
  {
    UnitSprite.material.SetFloat(OutlineInt, level);
  }

  public void AdjustShaderBrightness(float level)
  {
    UnitSprite.material.SetFloat(BrightnessInt, level);
  }

  /// <summary>
  /// Only type 2 does anything; other values are ignored.
  /// </summary>
  public void ActivateShaderEffect(int type)
  {
    if (type == 2) // add color
    {
      StartCoroutine(AddColorGlow(7f));
    }
  }

  /// <summary>
  /// Snapshot taken in EstimateUnitValue before the situational multipliers, so it holds the base
  /// value rather than the returned one.
  /// </summary>
  public float Informational_UnitCurrentValue = 0f;

  public bool ThisUnitWasDamagedRecently;

  /// <summary>
  /// AI priority score; objects score 1. Example: 40% HP adds 0.6×0.25 to 0.65 for 0.8, rarity 0.5
  /// brings it to 1.3, Ranged to 1.55, one debuff with BuffValueForAI 2 adds 0.06 for 1.61, and
  /// being summoned leaves about 1.06. AILessLikelyToAttack and AIMoreLikelyToAttack together
  /// cancel out.
  /// </summary>
  public float EstimateUnitValue(int EvaluatingTeam)
  {
    if (Object)
    {
      return 1f;
    }

    float TheUnitValue = 0.65f; // flat value
    TheUnitValue += (1 - GetCurrentHPPercentage()) * 0.25f; // value raised with % lost hp

    TheUnitValue += CharacterDetails.CharacterTotalRarityValue;

    if (CharacterDetails.UnitRole == RoughUnitRoleClassification.Ranged)
      TheUnitValue += 0.25f; // ranged units want to be focused to prevent them running amok

    if (CharacterDetails.DoesCharacterHaveOnDeathAbilities())
      TheUnitValue -= 0.15f;

    foreach (Buff AddedBuff in ActiveBuffs)
    {
      if (AddedBuff.Debuff)
      {
        TheUnitValue += AddedBuff.BuffValueForAI * 0.03f;
      }
      else
      {
        TheUnitValue += AddedBuff.BuffValueForAI * 0.05f;
      }
    }

    Informational_UnitCurrentValue = TheUnitValue;


    // Adjustment for situational characters
    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.AILessLikelyToAttack))
    {
      TheUnitValue *= 0.5f;
    }

    if (CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.AIMoreLikelyToAttack))
    {
      TheUnitValue *= 2f;
    }

    // Applies only when team 2 is the evaluator, cutting the score to a tenth.
    if (EvaluatingTeam == 2 && CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.NeutralAIAvoidsAttacking))
    {
      TheUnitValue *= 0.1f;
    }

    if (Summoned)
    {
      TheUnitValue *= 0.66f;
    }
    return TheUnitValue;
  }

  /// <summary>
  /// Ramps the add-colour term up at twice the given speed, holds it at full for five frames, then
  /// ramps it down at the given speed. At speed 7 the rise takes about 1/14 second and the fall
  /// about 1/7.
  /// </summary>
  public IEnumerator AddColorGlow(float speed)
  {
    float t = 0f;

    while (t < 1f)
    {
      UnitSprite.material.SetFloat(AddColorInt, t);
      yield return null;
      t += Time.deltaTime * 2 * speed;
    }
    UnitSprite.material.SetFloat(AddColorInt, 1f);


    yield return null;
    yield return null;
    yield return null;
    yield return null;
    yield return null; // wait 5 frames

    t = 1f;
    while (t > 0f)
    {
      UnitSprite.material.SetFloat(AddColorInt, t);
      yield return null;
      t -= Time.deltaTime * speed;
    }

    UnitSprite.material.SetFloat(AddColorInt, 0f);
  }

  /// <summary>
  /// Grid cell set by UpdateCurrentLocation at spawn and at each turn start. AdjustHP uses it to
  /// find leech targets, while the other neighbour searches here use the live transform position.
  /// </summary>
  public Vector2Int CurrentLocation;
  public void ActivateSpawnScalingAnimation(float duration)
  {
    AudioManager.instance.PlayEffect("Unit_Appear");

    transform.localScale = Vector3.zero;

    // DOTween's OutBack ease overshoots slightly before settling, and the completion callback
    // forces the scale to exactly one.
    transform.DOScale(Vector3.one, duration).SetEase(Ease.OutBack).OnComplete(() =>
    {
      transform.localScale = Vector3.one; // failsafe
    });
  }

  public bool IsMouseOverThis()
  {
    return MouseIsOverThis;
  }

  public GameObject ReturnOwnerObject()
  {
    return this.gameObject;
  }

  // TRIGGERS
  public int AmphibiousActivationsThisTurn;
  /// <summary>
  /// Per-turn counters zeroed at turn start by PerformNewTurnActionsForUnit.
  /// </summary>
  public int RacialSkillActivationsThisTurn;
  /// <summary>
  /// Extra racial cooldown queued during a turn and added in PerformEndTurnActionsForUnit before
  /// that method's one-step decrement.
  /// </summary>
  public int CooldownToAddToRacialSkillAtTurnEnd;
  public int SkillsUsedThisTurn;

  public bool TemporarilyIgnoreTornadoes = false;
}
