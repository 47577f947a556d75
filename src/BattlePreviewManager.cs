/*
 * Builds and shows the pre-battle preview panel on the map, and hands the chosen fight setup to
 * ProgressManager. InitializeNewFightDetails rolls the setup for the next fight: chest level,
 * reward multiplier, an optional extra challenge with its rewards, special rules and an object
 * startup scenario. It writes these to ProgressManager and then calls VisualizeCurrentFightDetails
 * to draw them. ToggleMainBattlePreview opens or closes the panel and refreshes the unit slots.
 * ToggleExtraChallenge lets the player accept or decline the rolled challenge. StartFight checks
 * the team, copies rewards and challenge effects into ProgressManager, and starts the battle, so
 * InitializeNewFightDetails must run before both.
 */
using DG.Tweening;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattlePreviewManager : MonoBehaviour
{
    #region Main

    /// <summary>
    /// The one live preview manager; Awake assigns it, and any later copy destroys its own
    /// GameObject.
    /// </summary>
    public static BattlePreviewManager instance;

    public GameObject MainBattlePreview;
    public Button FightButton;

    public CanvasGroup MainPreviewAlpha;
    public TextMeshProUGUI PlayerName;
    public TextMeshProUGUI EnemyName;

    /// <summary>
    /// Set to true on the first opening and never reset in this class, so the lobby taunt can only
    /// be rolled the first time this component opens the panel.
    /// </summary>
    private bool HasBeenOpened = false;
    /// <summary>
    /// How many enemy slots the last UpdateUnitPreviewSection filled from EnemyTeam. Taunts pick
    /// their speaker from this range, so challenge-added units never taunt.
    /// </summary>
    private int NumberOfCoreEnemyUnits = 0;

    private void Awake()
    {
        // A second manager removes its whole GameObject and returns before touching instance, so
        // the first one stays registered.
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of BattlePreviewManager");
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }

    /// <summary>
    /// Slot lists are indexed in parallel with the team data. The player slots need one entry per
    /// PlayerTeam element, and the enemy slots need room for core plus extra challenge units, or
    /// the fill loops index past the end.
    /// </summary>
    public List<PreviewUnitSlot> PreviewOwnTeamUnitSlots = new List<PreviewUnitSlot>();
    public List<PreviewUnitSlot> PreviewEnemyUnitSlots = new List<PreviewUnitSlot>();
    public List<RewardSlot> RewardSlots = new List<RewardSlot>();

    public BattlePreviewRewardChest RewardChestVisual;
    /// <summary>
    /// Base-fight rewards that StartFight copies into ProgressManager's current-battle lists.
    /// </summary>
    public List<Item> PresetItemRewards = new List<Item>();
    public List<Character> PresetCharacterRewards = new List<Character>();

    /// <summary>
    /// Added to the battle's gold rewards and shown only when greater than zero.
    /// </summary>
    public int GoldRewardAmount = 0;
    public TextMeshProUGUI GoldRewardText;
    public GameObject GoldRewardParent;

    /// <summary>
    /// Filled in order with discovery rewards and then preset challenge items; unused slots are
    /// hidden.
    /// </summary>
    public List<RewardSlot> ExtraChallengeRewardSlots = new List<RewardSlot>();
    public TextMeshProUGUI ExtraChallengeDescription;
    public CanvasGroup ExtraChallengeDetailsAlpha;
    public Image ExtraChallengeToggle;
    public Sprite ToggleOff;
    public Sprite ToggleOn;
    public List<Item> ExtraChallenge_PresetItemRewards = new List<Item>();
    public List<Character> ExtraChallenge_PresetCharacterRewards = new List<Character>();

    /// <summary>
    /// None hides the challenge section. Any other value is the challenge rolled by
    /// InitializeNewFightDetails.
    /// </summary>
    public BattleChallengeType CurrentChallenge = BattleChallengeType.None;
    /// <summary>
    /// Only applied if the player turned the challenge on; StartFight reads this flag.
    /// </summary>
    public bool ExtraChallengeActivated = false;
    /// <summary>
    /// The meaning depends on the challenge: the count of extra units, the stat bonus for
    /// TougherEnemies, or the number put into the description's &lt;NUMBER&gt; placeholder.
    /// </summary>
    public int ExtraChallengeValue = 0;
    public GameObject ExtraChallengeTooltipBlocker;
    public int ExtraChallengeGoldRewardAmount = 0;
    public TextMeshProUGUI ExtraChallengeGoldRewardText;

    public List<SpecialRuleUIVisual> SpecialRuleVisuals = new List<SpecialRuleUIVisual>();
    public GameObject SpecialRulesSection;
    public GameObject DisadvantageIndicator;

    #endregion

    /// <summary>
    /// Mirrors the chest sprite when the global flip flag is set. Otherwise it keeps the sprite
    /// unflipped and shifts it 20 units right, but only if it sits at x = 0.
    /// </summary>
    private void Start()
    {
        if (GlobalVariables.FlipTreasureChest)
        {
            RewardChestVisual.ChestImage.transform.localScale = new Vector2(-1f, 1f);
        }
        else
        {
            RewardChestVisual.ChestImage.transform.localScale = new Vector2(1f, 1f);
            if (RewardChestVisual.ChestImage.transform.localPosition.x == 0)
            {
                RewardChestVisual.ChestImage.transform.localPosition += new Vector3(20f, 0f, 0f);
            }
        }
    }

    /// <summary>
    /// Acts as a toggle. Closing clears any taunt, removes the background dimming and plays the
    /// close sound. Opening refreshes the unit slots before showing the panel, then fades it in
    /// from alpha 0 with interaction off, so clicks are blocked until the fade completes.
    /// </summary>
    public void ToggleMainBattlePreview()
    {
        if (MainBattlePreview.activeSelf)
        {
            TextTaunts.instance.ClearActiveTaunt();
            MainBattlePreview.SetActive(false);
            DimmingCanvas.instance.AdjustBackgroundDimness(0f, false);
            AudioManager.instance.PlayEffect("MapNode_Close", 1f);
        }
        else
        {
            AudioManager.instance.PlayEffect("MapNode_OpenBattlePreview", 1f);
            UpdateUnitPreviewSection();
            MainPreviewAlpha.alpha = 0f;
            MainPreviewAlpha.interactable = false;
            MainBattlePreview.SetActive(true);
            StartCoroutine(FadeInMainPreview());

            DimmingCanvas.instance.AdjustBackgroundDimness(0.5f, false);

            // Opening Taunt
            float TauntChance = GlobalVariables.TauntChanceInLobby;
            if (ProgressManager.instance.CurrentMapNodeType == MapDotType.BossFight)
            {
                TauntChance = 1f;
            }
            else if (ProgressManager.instance.CurrentMapNodeType == MapDotType.EliteFight)
            {
                TauntChance *= 2f;
            }
            // A taunt needs a non-empty player team, progress above 0.05 and a first-ever opening,
            // on top of winning the roll.
            if (ProgressManager.instance.HowManyCharactersAreInPlayerTeam() > 0 && ProgressManager.instance.CurrentTotalProgressionValue > 0.05f && HasBeenOpened == false && Random.value <= TauntChance)
            {
                StartCoroutine(DelayTauntAppearance());
            }
            HasBeenOpened = true;


            // Tutorial
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.25f, 0.58f), TutorialCategory.Map, 2, 0.5f);
            if (ProgressManager.instance.FightsWon == 1)
            {
                TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.76f, 0.52f), TutorialCategory.Map, 3, 0.5f);
            }
        }
    }

    /// <summary>
    /// Waits 0.65 s, then checks the panel again, because it may have been closed meanwhile; a
    /// closed panel gets no taunt. The final boss always uses the fixed emperor line placed over
    /// the boss slot. Other fights pick a weak or strong lobby taunt with even odds.
    /// </summary>
    private IEnumerator DelayTauntAppearance()
    {
        yield return new WaitForSeconds(0.65f);

        if (MainBattlePreview.activeSelf)
        {
            if (ProgressManager.instance.IsThisFinalBossFight() == true)
            {
                TextTaunts.instance.ShowTaunt(
                    Camera.main.WorldToScreenPoint(PreviewEnemyUnitSlots[GetIndexOfBossUnit()].transform.position),
                    new Vector2(-10f, -65f),
                    LocalizationManager.GetTranslation("TAUNTS/Emperor_FinalLobby_0"),
                    TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor),
                    0.9f, 10f, 2);
            }
            else
            {
                TauntType tauntToUse = Random.value < 0.5f ? TauntType.Lobby_Weak : TauntType.Lobby_Strong;

                // Passed as the last argument of ShowTaunt: 0 for a weak taunt and 2 for a strong
                // one.
                int TauntTranslationNameAdjustment = 0;
                if (tauntToUse == TauntType.Lobby_Insult)
                {
                    TauntTranslationNameAdjustment = 1;
                }
                else if (tauntToUse == TauntType.Lobby_Strong)
                {
                    TauntTranslationNameAdjustment = 2;
                }

                // The integer Random.Range excludes its upper bound, so the speaker is one of the
                // core enemy slots 0..N-1. Boss fights override this with the boss's index.
                int TargetIndex = Random.Range(0, this.NumberOfCoreEnemyUnits);
                if (ProgressManager.instance.CurrentMapNodeType == MapDotType.BossFight)
                {
                    TargetIndex = GetIndexOfBossUnit();
                }

                TextTaunts.instance.ShowTaunt(
                    Camera.main.WorldToScreenPoint(PreviewEnemyUnitSlots[TargetIndex].transform.position),
                    new Vector2(-10f, -65f),
                    TextTaunts.instance.GetRandomLobbyTaunt(tauntToUse),
                    TextTaunts.instance.GetDefaultColorForTauntType(tauntToUse),
                    0.85f,
                    5f,
                    TauntTranslationNameAdjustment);
            }
        }
    }

    /// <summary>
    /// Checks in order: at least one character, at most three under SmallTeam, and no duplicate
    /// races unless NoRaceRestrictions is active or the global rule is off. Only the first failing
    /// check shows its message over the fight button.
    /// </summary>
    public void StartFight()
    {
        int HowManyUnitsOnPlayerTeam = ProgressManager.instance.HowManyCharactersAreInPlayerTeam();
        if (HowManyUnitsOnPlayerTeam == 0)
        {
            ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(FightButton.transform.position), LocalizationManager.GetTranslation("UI.ERROR/AtleastOneCharacter"));
        }
        else if(ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.SmallTeam) && HowManyUnitsOnPlayerTeam > 3)
        {
            ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(FightButton.transform.position), LocalizationManager.GetTranslation("UI.ERROR/OnlyThreeCharacters"));
        }
        else if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.NoRaceRestrictions) == false && GlobalVariables.NoDuplicateRacesInTeam && ProgressManager.instance.AreThereDuplicateRacesInPlayerTeam())
        {
            ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(FightButton.transform.position), LocalizationManager.GetTranslation("UI.ERROR/DuplicateRaces"));
        }
        else
        {
            bool InvalidItemSlot = false;

            // Every team entry is checked without stopping early, and any single invalid equipment
            // slot blocks the fight.
            foreach (CharDetailsUI cdui in PlayerProgressUI.instance.TeamVisualization)
            {
                if(cdui.CheckIfEquipmentSlotsHaveValidTypes(true) == false)
                {
                    InvalidItemSlot = true;
                }
            }

            if(InvalidItemSlot == true)
            {
                ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(FightButton.transform.position), LocalizationManager.GetTranslation("UI.ERROR/InvalidItems"));
            }
            else
            {
                // Remember taunts!
                TextTaunts.instance.ClearActiveTaunt();
                
                // The save runs before the reward lists and challenge data below are written for
                // this fight.
                SaveManager.instance.SaveGame();

                // Cleared first so rewards from the previous battle don't carry over. Base rewards
                // go in before challenge rewards, so the gold list ends with 0, 1 or 2 entries.
                ProgressManager.instance.CurrentBattle_GoldRewards.Clear();
                ProgressManager.instance.CurrentBattle_PresetItemRewards.Clear();
                ProgressManager.instance.CurrentBattle_PresetCharacterRewards.Clear();

                if (GoldRewardAmount > 0)
                {
                    ProgressManager.instance.CurrentBattle_GoldRewards.Add(GoldRewardAmount);
                }
                ProgressManager.instance.CurrentBattle_PresetItemRewards.AddRange(this.PresetItemRewards);
                ProgressManager.instance.CurrentBattle_PresetCharacterRewards.AddRange(this.PresetCharacterRewards);

                // Only an accepted challenge is recorded and applied. TougherEnemies needs nothing
                // here because ToggleExtraChallenge already changed the enemy stats.
                if (this.ExtraChallengeActivated == true)
                {
                    ProgressManager.instance.ActiveBattleChallenge = this.CurrentChallenge;
                    ProgressManager.instance.ExtraChallengeValue = this.ExtraChallengeValue;
                    
                    switch (this.CurrentChallenge)
                    {
                        case BattleChallengeType.ExtraUnits:
                            // Merges the units built during InitializeNewFightDetails into the
                            // real enemy team; AddBeast does the same.
                            ProgressManager.instance.EnemyTeam.AddRange(ProgressManager.instance.ExtraEnemyUnitsFromChallenge);
                            break;
                        case BattleChallengeType.TougherEnemies:
                            break;
                        case BattleChallengeType.AddBeast:
                            ProgressManager.instance.EnemyTeam.AddRange(ProgressManager.instance.ExtraEnemyUnitsFromChallenge);
                            break;
                        case BattleChallengeType.EnemyStartsWithUnremovableBuff:
                            break;
                        case BattleChallengeType.PlayerStartsWithUnremovableDebuff:
                            break;
                        case BattleChallengeType.PlayerStartsWithLessHP:
                            break;
                        case BattleChallengeType.StunOneFriendly:
                            break;
                        case BattleChallengeType.SmarterAI:
                            // Sets every enemy's AI difficulty to 1; this includes any units
                            // merged above.
                            foreach (Character enemy in ProgressManager.instance.EnemyTeam)
                            {
                                enemy.AIDifficulty = 1f;
                            }
                            break;
                        case BattleChallengeType.CloneAlly:
                            // Queued as a negative fight-start effect with value 1 rather than
                            // added to EnemyTeam.
                            ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.HostileCloneFromPlayerTeam, 1, InteractionPolarity.Negative));
                            break;
                        default:
                            break;
                    }
                    
                    if (this.ExtraChallengeGoldRewardAmount > 0)
                    {
                        ProgressManager.instance.CurrentBattle_GoldRewards.Add(this.ExtraChallengeGoldRewardAmount);
                    }
                    ProgressManager.instance.CurrentBattle_PresetItemRewards.AddRange(this.ExtraChallenge_PresetItemRewards);
                    ProgressManager.instance.CurrentBattle_PresetCharacterRewards.AddRange(this.ExtraChallenge_PresetCharacterRewards);
                }
                else
                {
                    // A declined challenge leaves no active challenge behind and drops its
                    // discovery rewards.
                    ProgressManager.instance.ActiveBattleChallenge = BattleChallengeType.None;
                    ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Clear();
                }
                // Emptied on both paths so extra units can't be merged a second time by a later
                // fight.
                ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Clear();

                // Null team slots are skipped. If any character has PreventObjectSpawns, object
                // spawns at battle start are turned off for this battle.
                bool NoItemStartupDueToChar = false;
                foreach (Character pm in ProgressManager.instance.PlayerTeam)
                {
                    if (pm == null)
                        continue;

                    if (pm.DoesCharacterHaveThisSpeciality(CharacterSpeciality.PreventObjectSpawns))
                    {
                        NoItemStartupDueToChar = true;
                    }
                }

                ProgressManager.instance.DontSpawnObjectsAtBattleStart = NoItemStartupDueToChar;
                ProgressManager.instance.StartFight();
            }
        }
    }

    /// <summary>
    /// Alpha rises at four units per second, so the fade takes about 0.25 s. The loop exits just
    /// short of 1, so alpha is set to exactly 1 afterwards, and only then does the panel accept
    /// input.
    /// </summary>
    private IEnumerator FadeInMainPreview()
    {
        for (float t = 0; t < 1f; t += Time.deltaTime*4)
        {
            MainPreviewAlpha.alpha = t;
            yield return null;
        }
        MainPreviewAlpha.alpha = 1f;
        MainPreviewAlpha.interactable = true;
    }

    /// <summary>
    /// Flips the flag, switches the toggle sprite and sets the details alpha to 1 or to the dimmed
    /// 0.25. It then applies or reverses stat changes and refreshes the unit slots, so
    /// challenge-added units appear or disappear in the preview.
    /// </summary>
    public void ToggleExtraChallenge()
    {
        this.ExtraChallengeActivated = !this.ExtraChallengeActivated;

        if (this.ExtraChallengeActivated == true)
        {
            AudioManager.instance.PlayEffect("ExtraChallenge_On", 1f);
            this.ExtraChallengeToggle.sprite = ToggleOn;
            this.ExtraChallengeDetailsAlpha.alpha = 1f;

            // Do certain adjustments to enemies right away, since they are visualized later.
            SpecialExtraChallengeVisualsAdjustmentsOnToggle(true);
        }
        else
        {
            AudioManager.instance.PlayEffect("ExtraChallenge_Off", 1f);
            this.ExtraChallengeToggle.sprite = ToggleOff;
            this.ExtraChallengeDetailsAlpha.alpha = 0.25f;

            // Reverse certain adjustments to enemies. Stats are recalculated later so we don't need to worry about hp here.
            SpecialExtraChallengeVisualsAdjustmentsOnToggle(false);
        }

        UpdateUnitPreviewSection();
    }

    /// <summary>
    /// Only TougherEnemies acts here. Turning it on adds ExtraChallengeValue to STR, AGI, WIS and
    /// VIT of each unit in EnemyTeam and recomputes secondary stats. Turning it off clears all
    /// challenge modifiers on those four stats. Units held in ExtraEnemyUnitsFromChallenge are not
    /// in EnemyTeam at this point and are untouched.
    /// </summary>
    private void SpecialExtraChallengeVisualsAdjustmentsOnToggle(bool toggle)
    {
        switch (this.CurrentChallenge)
        {
            case BattleChallengeType.ExtraUnits:
                break;
            case BattleChallengeType.TougherEnemies:
                if (toggle)
                {
                    foreach (Character enemy in ProgressManager.instance.EnemyTeam)
                    {
                        enemy.STR.AddChallengeModifier(this.ExtraChallengeValue);
                        enemy.AGI.AddChallengeModifier(this.ExtraChallengeValue);
                        enemy.WIS.AddChallengeModifier(this.ExtraChallengeValue);
                        enemy.VIT.AddChallengeModifier(this.ExtraChallengeValue);
                        enemy.UpdateSecondaryStats();
                    }
                }
                else
                {
                    foreach (Character enemy in ProgressManager.instance.EnemyTeam)
                    {
                        enemy.STR.ClearChallengeModifiers();
                        enemy.AGI.ClearChallengeModifiers();
                        enemy.WIS.ClearChallengeModifiers();
                        enemy.VIT.ClearChallengeModifiers();
                        enemy.UpdateSecondaryStats();
                    }
                }
                break;
            case BattleChallengeType.AddBeast:
                break;
            case BattleChallengeType.EnemyStartsWithUnremovableBuff:
                break;
            case BattleChallengeType.PlayerStartsWithUnremovableDebuff:
                break;
            case BattleChallengeType.PlayerStartsWithLessHP:
                break;
            case BattleChallengeType.StunOneFriendly:
                break;
            case BattleChallengeType.SmarterAI:
                break;
            case BattleChallengeType.CloneAlly:
                break;
            case BattleChallengeType.None:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Resets the challenge toggle to off, then rolls the whole fight setup and finishes by drawing
    /// it. Each call reclears the discovery rewards, extra units and preset item lists, so a new
    /// fight starts without leftovers.
    /// </summary>
    public void InitializeNewFightDetails(FightType fighttype)
    {
        float BaseChallenge = ProgressManager.instance.CurrentTotalProgressionValue;        

        this.ExtraChallengeActivated = false;
        this.ExtraChallengeToggle.sprite = this.ToggleOff;
        this.ExtraChallengeDetailsAlpha.alpha = 0.25f;

        // One chest level per 0.2 of progress, starting at 1 and capped at 5. For example, 0.45
        // gives 1 + floor(2.25) = 3, and anything from 0.8 up gives 5.
        int TreasureChestLevel = Mathf.Clamp(1 + Mathf.FloorToInt(BaseChallenge / 0.2f), 1, 5);
        ProgressManager.instance.CurrentFightChestLevel = TreasureChestLevel;

        ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Clear();
        ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Clear();
        this.PresetItemRewards.Clear();
        this.ExtraChallenge_PresetItemRewards.Clear();
        this.ExtraChallenge_PresetCharacterRewards.Clear();

        float BattleTypeRewardMultiplier = 1f;
        if(fighttype == FightType.Elite)
        {
            BattleTypeRewardMultiplier = GlobalVariables.EliteFightRewardMultiplier;
        }
        else if(fighttype == FightType.Boss)
        {
            BattleTypeRewardMultiplier = GlobalVariables.BossFightRewardMultiplier;
        }

        // Challenges and special rules are off for bosses and below the minimum progress. Demo
        // mode turns them back on for non-boss fights above 0.13 progress.
        bool ChallengeAndSpecialRuleOn = true;
        bool ForceSpecialRuleCheck = true;
        if (fighttype == FightType.Boss || BaseChallenge < GlobalVariables.SpecialRuleMinProgressLimit)
        {
            ChallengeAndSpecialRuleOn = false;
            ForceSpecialRuleCheck = false;
        }

        if (GlobalVariables.DemoMode == true && BaseChallenge > 0.13f && fighttype != FightType.Boss)
        {
            ChallengeAndSpecialRuleOn = true;
            ForceSpecialRuleCheck = true;
        }

        if (ChallengeAndSpecialRuleOn == true)
        {
            // Average AI difficulty of the enemy team. With an empty team this is 0/0 = NaN, and
            // the comparison with 0.5 below is then false.
            float AIExecutionTurnEfficiencyMultiplier = 0f;
            foreach (Character c in ProgressManager.instance.EnemyTeam)
            {
                AIExecutionTurnEfficiencyMultiplier += c.AIDifficulty;
            }
            AIExecutionTurnEfficiencyMultiplier = AIExecutionTurnEfficiencyMultiplier / ProgressManager.instance.EnemyTeam.Count;

            // Rerolls until the drawn challenge passes its rules. TougherEnemies, the buff, debuff
            // and less-HP challenges have no rejection rules, so the loop always ends.
            while (true)
            {
                this.CurrentChallenge = GetRandomExtraChallenge();

                if(this.CurrentChallenge == BattleChallengeType.SmarterAI)
                {
                    // SmarterAI is rejected when enemies already average above 0.5 difficulty or
                    // there are two or fewer of them.
                    if (AIExecutionTurnEfficiencyMultiplier > 0.5f)
                    {
                        continue;
                    }

                    if(ProgressManager.instance.EnemyTeam.Count <= 2)
                    {
                        continue;
                    }
                }

                if (this.CurrentChallenge == BattleChallengeType.AddBeast)
                {
                    if (BaseChallenge < 0.3f)
                    {
                        continue;
                    }
                }

                if (this.CurrentChallenge == BattleChallengeType.CloneAlly)
                {
                    if (BaseChallenge < 0.3f)
                    {
                        continue;
                    }

                    if (ProgressManager.instance.HowManyCharactersAreInPlayerTeam() <= 1)
                    {
                        continue;
                    }
                }

                if (this.CurrentChallenge == BattleChallengeType.StunOneFriendly)
                {
                    if (ProgressManager.instance.HowManyCharactersAreInPlayerTeam() < 3)
                    {
                        continue;
                    }
                }


                // Challenges that add units are rejected when bonus units plus fight-specific
                // extra units already exceed 3.
                if (this.CurrentChallenge == BattleChallengeType.ExtraUnits || this.CurrentChallenge == BattleChallengeType.AddBeast || this.CurrentChallenge == BattleChallengeType.CloneAlly)
                {
                    if (ProgressManager.instance.CurrentFightEnemyBonusUnits + ProgressManager.instance.CurrentFightSpecificExtraUnits.Count > 3)
                    {
                        continue;
                    }
                }

                break;
            }

            ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Clear();
            ExtraChallengeDetails challengedetails = new ExtraChallengeDetails();
            challengedetails.ChallengeDifficultyMultiplier = 1f;

            // Determine Challenge detail (like how many enemies for extra units challenge)
            float ChallengeDifficultyMultiplier = 0f;
            switch (this.CurrentChallenge)
            {
                case BattleChallengeType.ExtraUnits:
                    // Random.Range(1, 5) gives 1 to 4. The result is capped at 4 minus the
                    // existing extras, and then at ceil(0.01 + progress × 4.7). For example,
                    // progress 0.3 with one existing extra and a roll of 4: the first cap gives 3,
                    // and ceil(1.42) = 2 gives 2.
                    this.ExtraChallengeValue = Mathf.Clamp(Random.Range(1, 5), 1, 4 - (ProgressManager.instance.CurrentFightEnemyBonusUnits + ProgressManager.instance.CurrentFightSpecificExtraUnits.Count));
                    this.ExtraChallengeValue = Mathf.Clamp(this.ExtraChallengeValue, 1, Mathf.CeilToInt(0.01f + ProgressManager.instance.CurrentTotalProgressionValue * 4.7f));
                    challengedetails.NumberOfUnits = this.ExtraChallengeValue;
                    ProgressManager.instance.CreateEnemyTeam(FightType.Normal, challengedetails, false, false);
                    // Re-read from the units CreateEnemyTeam actually put in
                    // ExtraEnemyUnitsFromChallenge, so the displayed number and the reward scaling
                    // match the real count. Two units give a multiplier of 0.1 + 0.2 = 0.3.
                    this.ExtraChallengeValue = ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Count;
                    challengedetails.NumberOfUnits = this.ExtraChallengeValue;
                    ChallengeDifficultyMultiplier = 0.1f + (0.1f * this.ExtraChallengeValue);
                    break;
                case BattleChallengeType.TougherEnemies:
                    // The bonus scales from 3 to 12 with progress; for example, 0.4 gives 6.6,
                    // which rounds to 7. The difficulty multiplier grows with team size: four
                    // enemies give 0.5.
                    this.ExtraChallengeValue = Mathf.RoundToInt(Mathf.Lerp(3, 12, ProgressManager.instance.CurrentTotalProgressionValue));
                    ChallengeDifficultyMultiplier = 0.1f + (0.1f * ProgressManager.instance.EnemyTeam.Count);
                    break;
                case BattleChallengeType.AddBeast:
                    this.ExtraChallengeValue = 1;
                    challengedetails.NumberOfUnits = this.ExtraChallengeValue;
                    // Builds a single elite-type unit into the extra units list.
                    ProgressManager.instance.CreateEnemyTeam(FightType.Elite, challengedetails, false, true);
                    ChallengeDifficultyMultiplier = 0.4f;
                    break;
                case BattleChallengeType.EnemyStartsWithUnremovableBuff:
                    ChallengeDifficultyMultiplier = 0.25f;
                    break;
                case BattleChallengeType.PlayerStartsWithUnremovableDebuff:
                    ChallengeDifficultyMultiplier = 0.25f;
                    break;
                case BattleChallengeType.PlayerStartsWithLessHP:
                    // 20 and 25 appear twice, so each has a 2/9 chance and the other values 1/9.
                    // The multiplier is the value / 100; for example, 25 gives 0.25.
                    List<int> PossibleValues = new List<int>();
                    PossibleValues.Add(10);
                    PossibleValues.Add(15);
                    PossibleValues.Add(20);
                    PossibleValues.Add(20);
                    PossibleValues.Add(25);
                    PossibleValues.Add(25);
                    PossibleValues.Add(30);
                    PossibleValues.Add(35);
                    PossibleValues.Add(40);

                    this.ExtraChallengeValue = PossibleValues[Random.Range(0, PossibleValues.Count)];
                    ChallengeDifficultyMultiplier = 0.01f * this.ExtraChallengeValue;
                    break;
                case BattleChallengeType.StunOneFriendly:
                    ChallengeDifficultyMultiplier = 0.3f;
                    break;
                case BattleChallengeType.SmarterAI:
                    ChallengeDifficultyMultiplier = 0.25f;
                    break;
                case BattleChallengeType.CloneAlly:
                    this.ExtraChallengeValue = 1;
                    ChallengeDifficultyMultiplier = 0.325f;
                    break;
                case BattleChallengeType.None:
                    break;
                default:
                    break;
            }

            // Create rewards
            TreasureChest.instance.DecideExtraChallengeRewards(BattleTypeRewardMultiplier * ChallengeDifficultyMultiplier * GlobalVariables.BattleExtraChallengeMultiplier);               
        }

        // Update preview section

        int SpecialRuleCount = 0;
        // The success chance interpolates between the global min and max by how far progress
        // exceeds the rule threshold; Lerp clamps that to 0..1. MoreSpecialRules doubles the
        // chance and adds one check, capped at 3. Checks stop at the first failure, so the count
        // is the run of consecutive successes.
        if(ForceSpecialRuleCheck == true)
        {
            int NumberOfRuleChecks = 1;
            float SuccessChanceMultiplier = 1f;
            if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.MoreSpecialRules))
            {
                SuccessChanceMultiplier = 2f;
            }

            float SpecialRuleSuccess = SuccessChanceMultiplier * Mathf.Lerp(GlobalVariables.SpecialRuleChanceMin, GlobalVariables.SpecialRuleChanceMax,
                BaseChallenge - GlobalVariables.SpecialRuleMinProgressLimit);

            if (BaseChallenge > 0.50f)
            {
                NumberOfRuleChecks = 3;
            }
            else if(BaseChallenge > 0.25f)
            {
                NumberOfRuleChecks = 2;
            }

            if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.MoreSpecialRules))
            {
                NumberOfRuleChecks = Mathf.Clamp(NumberOfRuleChecks + 1, 1, 3);
            }

            for (int i = 0; i < NumberOfRuleChecks; i++)
            {
                if (Random.value < SpecialRuleSuccess)
                {
                    SpecialRuleCount++;
                }
                else
                {
                    break;
                }
            }

            // Demo mode always produces exactly one rule.
            if (GlobalVariables.DemoMode == true)
            {
                SpecialRuleCount = 1;
            }
        }

        // Hidden here when no rules were rolled; UpdateSpecialRuleSection later shows or hides it
        // based on the stored rule list.
        if (SpecialRuleCount == 0 || ForceSpecialRuleCheck == false)
        {
            ToggleSpecialRulesSectionVisibility(false);
        }

        float ObjectChanceMultiplier = 1f;
        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.MoreObjects))
        {
            ObjectChanceMultiplier = 2f;
        }

        // Objects appear when progress meets the minimum and the roll, scaled by the multiplier,
        // exceeds the global threshold. MoreObjects doubles the roll, which makes this more
        // likely.
        if (BaseChallenge >= GlobalVariables.MinProgressLimitToSpawnObjects && ObjectChanceMultiplier * Random.value > GlobalVariables.ChanceToSpawnObjectsInBattle)
        {
            // The integer Random.Range excludes the length, so the pick runs from the second enum
            // value to the last and never picks the first.
            ProgressManager.instance.CurrentFightObjectScenario = (ObjectStartupScenario)Random.Range(1, System.Enum.GetValues(typeof(ObjectStartupScenario)).Length);
            // The severity factor is 1, or 1.5 under MoreObjects, times a random value between the
            // global min and max severity.
            ProgressManager.instance.ObjectStartupSeverityMultiplier = Mathf.Clamp(ObjectChanceMultiplier, 1f, 1.5f) *
                Random.Range(GlobalVariables.ObjectStartupScenario_MinimumSeverity, GlobalVariables.ObjectStartupScenario_MaximumSeverity);
        }
        else
        {
            ProgressManager.instance.CurrentFightObjectScenario = ObjectStartupScenario.None;
        }

        // Each special rule adds 0.035 to the fight-type multiplier; for example, two rules in a
        // normal fight give 1.07.
        ProgressManager.instance.CurrentFightRewardMultiplier = BattleTypeRewardMultiplier + (SpecialRuleCount * 0.035f);
        ProgressManager.instance.CurrentFightSpecialRules = GlobalSpecialRulesDatabase.instance.GetRandomSpecialRules(SpecialRuleCount);

        VisualizeCurrentFightDetails();
    }

    /// <summary>
    /// Draws everything from the stored fight state without rolling anything: team names, special
    /// rules, gold, chest level, preset item slots, the challenge section and the disadvantage
    /// marker. RewardSlots must have at least as many entries as PresetItemRewards.
    /// </summary>
    public void VisualizeCurrentFightDetails()
    {
        this.PlayerName.SetText(ProgressManager.instance.PlayerTeamName);
        this.EnemyName.SetText(ProgressManager.instance.EnemyTeamName);

        UpdateSpecialRuleSection();

        // Visualize rewards
        if (GoldRewardAmount > 0)
        {
            this.GoldRewardText.SetText(GoldRewardAmount.ToString());
            GoldRewardParent.SetActive(true);
        }
        else
        {
            this.GoldRewardParent.SetActive(false);
        }
        RewardChestVisual.ChestImage.sprite = TreasureChest.instance.GetChestSprite(ProgressManager.instance.CurrentFightChestLevel, 0);
        RewardChestVisual.ChestType = ProgressManager.instance.CurrentFightChestLevel;

        for (int i = 0; i < this.PresetItemRewards.Count; i++)
        {
            RewardSlots[i].InitializeSlot(this.PresetItemRewards[i], null, null);
        }
        for (int i = this.PresetItemRewards.Count; i < RewardSlots.Count; i++)
        {
            RewardSlots[i].gameObject.SetActive(false);
        }

        if (this.CurrentChallenge == BattleChallengeType.None)
        {
            // No challenge
            ToggleExtraChallengeSectionVisibility(false);
        }
        else
        {
            // Challenge found, visualize. First, challenge text.
            string ChallengeDescriptionTranslationKey = "";

            // The translation key is built from the enum name, so each challenge type needs a
            // matching BATTLECHALLENGE entry.
            ChallengeDescriptionTranslationKey = "BATTLECHALLENGE/" + this.CurrentChallenge.ToString();
            string ChallengeDescription = LocalizationManager.GetTranslation(ChallengeDescriptionTranslationKey);

            if (this.CurrentChallenge == BattleChallengeType.ExtraUnits)
            {
                // ExtraUnits text is pluralized for the unit count before <NUMBER> is replaced.
                // Less-HP text only gets the replacement.
                ChallengeDescription = LocalizationManager.GetCorrectPluralizationOfThisString(ChallengeDescription, ExtraChallengeValue);
                ChallengeDescription = ChallengeDescription.Replace("<NUMBER>", this.ExtraChallengeValue.ToString());
            }
            else if (this.CurrentChallenge == BattleChallengeType.PlayerStartsWithLessHP)
            {
                ChallengeDescription = ChallengeDescription.Replace("<NUMBER>", this.ExtraChallengeValue.ToString());
            }

            this.ExtraChallengeDescription.SetText(ChallengeDescription);

            // Challenge Gold Reward
            this.ExtraChallengeGoldRewardText.SetText(this.ExtraChallengeGoldRewardAmount.ToString());

            // Challenge Item Rewards
            int counter = 0;
            // One shared counter puts discovery rewards first and preset challenge items after
            // them in the same slot list.
            for (int i = 0; i < ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Count; i++)
            {
                ExtraChallengeRewardSlots[counter].InitializeSlot(null, null, ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards[i]);
                counter++;
            }
            for (int i = 0; i < this.ExtraChallenge_PresetItemRewards.Count; i++)
            {
                ExtraChallengeRewardSlots[counter].InitializeSlot(this.ExtraChallenge_PresetItemRewards[i], null, null);
                counter++;
            }

            for (int i = counter; i < ExtraChallengeRewardSlots.Count; i++)
            {
                ExtraChallengeRewardSlots[i].gameObject.SetActive(false);
            }

            ToggleExtraChallengeSectionVisibility(true);

            if (counter != ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Count + this.ExtraChallenge_PresetItemRewards.Count + this.PresetItemRewards.Count)
            {
                Debug.LogWarning("WRONG NUMBER OF REWARD SLOTS!! " + counter + " " + ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Count + " " +
                    this.ExtraChallenge_PresetItemRewards.Count + " " + this.PresetItemRewards.Count);
            }
        }

        // The marker shows whenever any next-fight effect is already queued. CloneAlly's effect is
        // only queued in StartFight, so it doesn't affect this preview.
        if(ProgressManager.instance.NextFightEffects.Count > 0)
        {
            this.DisadvantageIndicator.SetActive(true);
        }
        else
        {
            this.DisadvantageIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the index of the first enemy flagged Boss, or 0 when none is.
    /// </summary>
    public int GetIndexOfBossUnit()
    {
        int i = 0;
        foreach (Character c in ProgressManager.instance.EnemyTeam)
        {
            if (c.Boss)
            {
                return i;
            }
            i++;
        }

        return 0;
    }

    public void ToggleExtraChallengeSectionVisibility(bool toggle)
    {
        // The challenge section is the parent object of the details canvas group.
        this.ExtraChallengeDetailsAlpha.transform.parent.gameObject.SetActive(toggle);
    }
    public void ToggleSpecialRulesSectionVisibility(bool toggle)
    {
        this.SpecialRulesSection.SetActive(toggle);
    }



    /// <summary>
    /// Shows one visual per stored rule, with its name and rule type, and hides the unused visuals.
    /// Rules beyond the number of visuals are not shown, and an empty list hides the whole section.
    /// </summary>
    public void UpdateSpecialRuleSection()
    {
        int RuleCount = ProgressManager.instance.CurrentFightSpecialRules.Count;
        
        if (RuleCount == 0)
        {
            ToggleSpecialRulesSectionVisibility(false);
            return;
        }

        ToggleSpecialRulesSectionVisibility(true);
        for (int i = 0; i < this.SpecialRuleVisuals.Count; i++)
        {
            if (i < RuleCount)
            {
                this.SpecialRuleVisuals[i].RuleText.SetText(GlobalSpecialRulesDatabase.instance.GetSpecialRuleName(ProgressManager.instance.CurrentFightSpecialRules[i]));
                this.SpecialRuleVisuals[i].RuleType = ProgressManager.instance.CurrentFightSpecialRules[i];
                this.SpecialRuleVisuals[i].gameObject.SetActive(true);
            }
            else
            {
                this.SpecialRuleVisuals[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Player slots mirror PlayerTeam by index, and null members hide their slot. Enemy slots fill
    /// from index 0 with EnemyTeam. Challenge units follow with an orange frame, but only when an
    /// ExtraUnits or AddBeast challenge is switched on. All remaining slots are hidden.
    /// </summary>
    public void UpdateUnitPreviewSection()
    {
        // Player units
        for (int i = 0; i < ProgressManager.instance.PlayerTeam.Length; i++)
        {
            if (ProgressManager.instance.PlayerTeam[i] == null)
            {
                PreviewOwnTeamUnitSlots[i].gameObject.SetActive(false);
            }
            else
            {
                PreviewOwnTeamUnitSlots[i].gameObject.SetActive(true);
                PreviewOwnTeamUnitSlots[i].InitializeSlot(ProgressManager.instance.PlayerTeam[i], 0);
            }
        }


        int EnemySlotsAvailable = this.PreviewEnemyUnitSlots.Count;
        // This local shadows the field of the same name. The field is set only from the core
        // loop's count, before any extra units are added.
        int NumberOfCoreEnemyUnits = ProgressManager.instance.EnemyTeam.Count;
        int NumberOfExtraEnemyUnits = ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Count;
        int TotalEnemyUnits = 0;


        // Core enemy units
        for (int i = 0; i < NumberOfCoreEnemyUnits; i++)
        {
            this.PreviewEnemyUnitSlots[i].gameObject.SetActive(true);
            PreviewEnemyUnitSlots[i].InitializeSlot(ProgressManager.instance.EnemyTeam[i], 1);
            TotalEnemyUnits++;
        }

        this.NumberOfCoreEnemyUnits = TotalEnemyUnits;

        // Extra challenge units, if active
        if (this.ExtraChallengeActivated == true)
        {
            if(this.CurrentChallenge == BattleChallengeType.ExtraUnits || this.CurrentChallenge == BattleChallengeType.AddBeast)
            {
                for (int i = 0; i < NumberOfExtraEnemyUnits; i++)
                {
                    PreviewEnemyUnitSlots[i + NumberOfCoreEnemyUnits].gameObject.SetActive(true);
                    PreviewEnemyUnitSlots[i + NumberOfCoreEnemyUnits].InitializeSlot(ProgressManager.instance.ExtraEnemyUnitsFromChallenge[i], 1);
                    PreviewEnemyUnitSlots[i + NumberOfCoreEnemyUnits].AdjustFrameColor(new Color(1f, 0.6f, 0f, 1f));
                    TotalEnemyUnits++;
                }
            }
        }

        // Close other slots
        if (TotalEnemyUnits < EnemySlotsAvailable)
        {
            for (int i = TotalEnemyUnits; i < EnemySlotsAvailable; i++)
            {
                PreviewEnemyUnitSlots[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Changes only the challenge type. Value, rewards and extra units keep whatever the last roll
    /// produced.
    /// </summary>
    public void Debug_SetExtraChallenge(BattleChallengeType newc)
    {
        this.CurrentChallenge = newc;
    }

    /// <summary>
    /// Weighted random pick. The weights total 6.85, so ExtraUnits, for example, wins about 1.2 /
    /// 6.85 ≈ 17.5% of rolls. None has weight 0 and can't be picked in the loop, because a roll is
    /// never below a cumulative total that hasn't grown.
    /// </summary>
    public BattleChallengeType GetRandomExtraChallenge()
    {
        // Challenges and their relative chance to occur
        Dictionary<BattleChallengeType, float> AvailableChallengeTypes = new Dictionary<BattleChallengeType, float>()
        {
            {BattleChallengeType.None, 0},
            {BattleChallengeType.ExtraUnits, 1.2f},
            {BattleChallengeType.TougherEnemies, 1f},
            {BattleChallengeType.AddBeast, 0.65f },
            {BattleChallengeType.EnemyStartsWithUnremovableBuff, 0.6f },
            {BattleChallengeType.PlayerStartsWithUnremovableDebuff, 0.6f },
            {BattleChallengeType.PlayerStartsWithLessHP, 0.7f },
            {BattleChallengeType.StunOneFriendly, 0.6f },
            {BattleChallengeType.SmarterAI, 0.8f },
            {BattleChallengeType.CloneAlly, 0.7f }
        };
    
        float TotalChance = 0f;
        foreach (var pair in AvailableChallengeTypes)
        {
            TotalChance += pair.Value;
        }

        // The float Random.Range can return its maximum, and such a roll matches no entry and
        // falls through to None.
        float roll = Random.Range(0, TotalChance);
        float cumulative = 0f;

        foreach (var pair in AvailableChallengeTypes)
        {
            cumulative += pair.Value;
            if (roll < cumulative)
            {
                return pair.Key;
            }
        }

        // Fallback
        return BattleChallengeType.None;
    }
}
