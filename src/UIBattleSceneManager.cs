/*
 * Runs the battle screen's UI through one scene-wide instance. It plays the pre-battle intro, then
 * redraws the left-side panel (portrait, HP/MP bars, skills, item and relic slots, buffs, perks)
 * each time a unit's turn starts. The intro chains DOTween sequences through nested local
 * functions: a short delay, an optional team reveal that the skip button can cut short, then a
 * "fight" flash that finally switches the turn handler to the global turn and starts the music.
 * Each sequence it creates is recorded in ActiveSequences so OnDisable can kill whatever is still
 * playing. A coroutine shrinks the turn tracker grid over several frames until the panel's top
 * fits on screen, and the grid and tooltip toggles write player preferences and dim or brighten
 * their indicator icons.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
 
public class UIBattleSceneManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; any later copy destroys itself, so other scripts always
    /// reach this one through the static field.
    /// </summary>
    public static UIBattleSceneManager instance;

    public List<UISkillButton> SkillButtons = new List<UISkillButton>();
    public List<UIItemSlot> ItemSlots = new List<UIItemSlot>();
    public List<UIItemSlot> RelicSlots = new List<UIItemSlot>();

    public Image UnitPortrait, PortraitBackground, PortraitHPBar, PortraitMPBar;
    public TextMeshProUGUI HPText, MPText;

    public GameObject VisualGrid;

    public TextMeshProUGUI TurnTracker, MoveCounter;

    public UICharacterOpener UnitPortrait_tooltipopener;

    public UISkillButton RacialSkillButton;

    public GameObject SpecialRuleParent; 
    public List<SpecialRuleUIVisual> SpecialRuleVisuals = new List<SpecialRuleUIVisual>();
    public GameObject BuffSlotPrefab, BuffSlotsParent;

    public List<UIBuff> UnitBuffVisuals = new List<UIBuff>();

    public List<CharDetailsUI_Perk> PerkVisuals = new List<CharDetailsUI_Perk>();

    public Transform ItemSection;
    public RectTransform LeftSideUIPanel;
    public GridLayoutGroup TurnTrackerGrid;
    public float CurrentTurnTrackerScale = 1f;

    /// <summary>
    /// Handle of the running shrink coroutine; non-null means a pass is in progress, so
    /// AdjustTurnTrackerPanelScaleAsNeeded won't start a second one. The coroutine sets it back to
    /// null on every exit path.
    /// </summary>
    public Coroutine ActiveTurnTrackerScaling;

    public TextMeshProUGUI PlayerTeamText, VSText, EnemyTeamText, StartingTeamText, FightText;
    public Button IntroSkipButton;
    public CanvasGroup IntroSkipButton_Canvas;

    [Header("Disable/Enable Indicators")]
    public Image GridIndicator;
    public Image TooltipIndicator;
    public TextMeshProUGUI TooltipHelperText;

    /// <summary>
    /// Intro sequences are added here when created and removed in their completion callbacks (the
    /// team reveal also on kill), so CancelAnyActiveSequences can reach the ones still playing.
    /// </summary>
    private List<Sequence> ActiveSequences = new List<Sequence>();

    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of UIBattleSceneManager");
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    private void Start()
    {
        //Instantiate so that it creates an unique version of the material to apply color changes to. They are reverted after implementing but this is an extra safety
        UnitPortrait.material = Instantiate(UnitPortrait.material);
        UpdateSpecialRuleVisuals();

        // The saved preference is copied into the tooltip manager first, because
        // UpdateTooltipIndicator reads the manager's flag rather than the preference.
        TooltipManager.instance.BattlefieldTooltipsDisabled = PlayerPreferences.instance.DisableTooltipsOnBattlefield;
        UpdateTooltipIndicator();

        // ToggleVisualGrid flips the grid's current state, so this shows it only if the grid
        // object starts inactive; had it started active, this would hide it and store false as the
        // preference.
        if (PlayerPreferences.instance.ShowGridInBattle)
        {
            ToggleVisualGrid();
        }

        if (GlobalVariables.ShowItemsInBattleAsSkills)
        {
            foreach (UIItemSlot itemslot in ItemSlots)
            {
                // With items drawn as skills, each slot's icon is forced to a fixed 34.7 by 34.7
                // size.
                itemslot.ItemImage.rectTransform.sizeDelta = new Vector2(34.7f, 34.7f);
            }
        }
    }

    private void OnDisable()
    {
        // Kill(false) does not run OnComplete callbacks, so a disabled scene won't trigger the
        // transition into battle or start music afterwards.
        CancelAnyActiveSequences(); 
    }

    /// <summary>
    /// Returns at once; all work happens in tween callbacks, and the turn handler is only switched
    /// to StartGlobalTurn when TransitionToBattle finally runs.
    /// </summary>
    public void ShowBattleIntro()
    {
        CanvasGroup FightText_Canvas = FightText.GetComponent<CanvasGroup>();

        Sequence startSequence = DOTween.Sequence();
        ActiveSequences.Add(startSequence);

        // The choice between the full intro and going straight to the fight text is made when this
        // 0.5 s delay ends, reading the preference at that moment.
        startSequence.AppendInterval(0.5f).OnComplete(() =>
        {
            ActiveSequences.Remove(startSequence);

            if (PlayerPreferences.instance.ShowBattleIntro) //Fight Intro
            {
                // The button is shown but stays non-interactable until the skip listener below is
                // attached.
                IntroSkipButton.interactable = false;
                IntroSkipButton.gameObject.SetActive(true);

                //Enable widgets
                PlayerTeamText.gameObject.SetActive(true);
                VSText.gameObject.SetActive(true);
                EnemyTeamText.gameObject.SetActive(true);
                StartingTeamText.gameObject.SetActive(true);

                //Set Text
                PlayerTeamText.SetText(ProgressManager.instance.PlayerTeamName);
                EnemyTeamText.SetText(ProgressManager.instance.EnemyTeamName);

                //Init Canvas
                CanvasGroup PlayerTeamText_Canvas = PlayerTeamText.GetComponent<CanvasGroup>();
                CanvasGroup EnemyTeamText_Canvas = EnemyTeamText.GetComponent<CanvasGroup>();
                CanvasGroup VSText_Canvas = VSText.GetComponent<CanvasGroup>();
                CanvasGroup StartingTeamText_Canvas = StartingTeamText.GetComponent<CanvasGroup>();

                IntroSkipButton_Canvas.alpha = 0f;

                //Play Full Animation
                float timemultiplier = 0.8f;

                string startingteamstring = I2.Loc.LocalizationManager.GetTranslation("UI.BATTLE/TeamStarts");

                //Set the text, but by replacing Team Stat with a colored string
                if (TurnHandler.instance.TurnOrder[0].Team == 0)
                {
                    StartingTeamText.SetText(startingteamstring.Replace("<TEAM>", "<color=#7CFF7E>" + I2.Loc.LocalizationManager.GetTranslation("UI.BATTLE/Player") + "</color>"));
                }
                else
                {
                    StartingTeamText.SetText(startingteamstring.Replace("<TEAM>", "<color=#FF8E7C>" + I2.Loc.LocalizationManager.GetTranslation("UI.BATTLE/Enemy") + "</color>"));
                }

                //Play Music, audience and camera stuff
                AudioManager.instance.PlayEffect("BattleIntroGate");
                // The cheer's second argument and the drum delay use the same multiplier: 7.5 *
                // 0.8 = 6 and 0.75 * 0.8 = 0.6.
                AudienceManager.instance.StartCheer(0.5f, 7.5f * timemultiplier);
                AudioManager.instance.PlayEffectWithDelay("BattleIntroDrums", 0.75f * timemultiplier, 1f);

                Sequence introSequence = DOTween.Sequence();
                ActiveSequences.Add(introSequence);

                //Create skip functionality
                IntroSkipButton.onClick.AddListener(() =>
                {
                    PlayerTeamText_Canvas.alpha = 0f;
                    VSText_Canvas.alpha = 0f;
                    EnemyTeamText_Canvas.alpha = 0f;
                    StartingTeamText.alpha = 0f;
                    introSequence.Kill(false);

                    ShakeFightText();
                });

                // Made clickable only after the listener exists, so an early click can't be lost.
                IntroSkipButton.interactable = true;

                // Timeline at multiplier 0.8: wait 0.6, player name fades in 0.8 (skip button
                // fades in 0.4 alongside), VS 0.8, enemy name 0.8, pause 0.68, starting team 0.24,
                // hold 1.2, then all four vanish together in 0.05, about 5.17 s in total.
                introSequence.AppendInterval(0.75f * timemultiplier)
                .Append(PlayerTeamText_Canvas.DOFade(1f, 1f * timemultiplier)).Join(IntroSkipButton_Canvas.DOFade(1f, 0.5f * timemultiplier)).Append(VSText_Canvas.DOFade(1f, 1f * timemultiplier)).Append(EnemyTeamText_Canvas.DOFade(1f, 1f * timemultiplier))
                .AppendInterval(0.85f * timemultiplier)
                .Append(StartingTeamText_Canvas.DOFade(1f, 0.3f * timemultiplier))
                .AppendInterval(1.5f * timemultiplier)
                .Append(PlayerTeamText_Canvas.DOFade(0f, 0.05f)).Join(VSText_Canvas.DOFade(0f, 0.05f)).Join(EnemyTeamText_Canvas.DOFade(0f, 0.05f)).Join(StartingTeamText_Canvas.DOFade(0f, 0.05f))
                .OnComplete(() =>
                {
                    // Reached only when the sequence plays to the end; a skip kills it instead.
                    ActiveSequences.Remove(introSequence);
                    ShakeFightText();
                })
                .OnKill(() =>
                {
                    ActiveSequences.Remove(introSequence);
                });
            }
            else
            {
                ShakeFightText();
            }
        });

        // Shared last step of all three paths: no intro, intro finished, intro skipped. Disabling
        // the skip button first stops a second click from running the ending twice.
        void ShakeFightText()
        {
            IntroSkipButton.interactable = false;
            AudioManager.instance.PlayEffect("BattleIntroFight");

            FightText.gameObject.SetActive(true);

            Sequence endSequence = DOTween.Sequence();
            ActiveSequences.Add(endSequence);

            // The screen shake fires when the sequence starts; the fight text appears in 0.05 s
            // while the skip button fades out, holds 0.5 s, fades over 0.6 s, then
            // TransitionToBattle runs.
            endSequence.OnStart(() => CameraController.instance.ShakeScreen(1.5f, 0.5f)).Append(FightText_Canvas.DOFade(1f, 0.05f)).Join(IntroSkipButton_Canvas.DOFade(0f, 0.05f)) //Show
            .AppendInterval(0.5f)
            .Append(FightText_Canvas.DOFade(0f, 0.6f)).OnComplete(TransitionToBattle);

            // Hides every intro widget and hands control to the turn handler, then picks the
            // battle music.
            void TransitionToBattle()
            {
                ActiveSequences.Remove(endSequence);

                PlayerTeamText.gameObject.SetActive(false);
                VSText.gameObject.SetActive(false);
                EnemyTeamText.gameObject.SetActive(false);
                StartingTeamText.gameObject.SetActive(false);
                FightText.gameObject.SetActive(false);
                IntroSkipButton.gameObject.SetActive(false);

                TurnHandler.instance.ChangeStateImmediately(TurnState.StartGlobalTurn);

                // Final-boss music plays only when the current tournament level equals the number
                // of maps in this run; other boss fights get the regular boss track.
                if (ProgressManager.instance.CurrentMapNodeType == MapDotType.BossFight)
                {
                    if (ProgressManager.instance.CurrentTournamentLevel == ProgressManager.instance.NumberOfMapsThisRun)
                    {
                        AudioManager.instance.PlayMusic("Battle_FinalBoss");
                    }
                    else
                    {
                        AudioManager.instance.PlayMusic("Battle_Boss");
                    }
                }
                else
                {
                    AudioManager.instance.PlayMusic("Battle");
                }
            }
        }
       
    }
    /// <summary>
    /// Kill(false) stops each tween without firing its completion callback, so none of the intro
    /// steps that follow it run.
    /// </summary>
    public void CancelAnyActiveSequences()
    {
        for (int i = 0; i < ActiveSequences.Count; i++)
        {
            ActiveSequences[i].Kill(false);
        }
    }

    /// <summary>
    /// Fills one visual per active rule, in rule order, up to the number of prepared visuals; rules
    /// past that count get none. With 2 rules and 4 visuals, the first two are filled and the last
    /// two hidden. With no rules the whole parent is hidden and the visuals are left untouched.
    /// </summary>
    public void UpdateSpecialRuleVisuals()
    {
        int SpecialRules = ProgressManager.instance.CurrentFightSpecialRules.Count;

        if (SpecialRules == 0)
        {
            SpecialRuleParent.SetActive(false);
            return;
        }

        for(int i = 0; i < SpecialRuleVisuals.Count; i++)
        {
            if(i < SpecialRules)
            {
                //Enable SpecialRules, set it to the number of rules in questions and show title text for it
                SpecialRuleVisuals[i].RuleText.SetText(GlobalSpecialRulesDatabase.instance.GetSpecialRuleName(ProgressManager.instance.CurrentFightSpecialRules[i]));
                // The rule type is stored on the visual alongside its displayed name.
                SpecialRuleVisuals[i].RuleType = ProgressManager.instance.CurrentFightSpecialRules[i];

                SpecialRuleVisuals[i].gameObject.SetActive(true);
            }
            else
            {
                //Turn off if not in use
                SpecialRuleVisuals[i].gameObject.SetActive(false);

            }
        }
    }

    /// <summary>
    /// Logs the viewport height of the panel's top-left corner (index 1 of GetWorldCorners); a
    /// value of 1 or more is what the scaling coroutine treats as off screen.
    /// </summary>
    public void TestDebug()
    {
        Vector3[] corners = new Vector3[4];

        LeftSideUIPanel.GetWorldCorners(corners);

        Debug.Log(Camera.main.WorldToViewportPoint(corners[1]).y);
    }

    public void Testscale(float scale)
    {
        AdjustTurnTrackerScale(scale);
    }

    /// <summary>
    /// Color by turns remaining: 10 of 12 leaves 2, shown red; 7 of 12 leaves 5, shown yellow; 3 of
    /// 12 leaves 9, shown plain. The opened color tag tints everything after it.
    /// </summary>
    public void UpdateGlobalTurnVisuals(int currentturn, int maxturn)
    {
        string textstring = "";

        if(maxturn - currentturn <= 3)
        {
            textstring += "<color=#FF796E>"; //Less than 3 turns left -> Red
        }
        else if (maxturn - currentturn <= 6)
        {
            textstring += "<color=#FFF586>"; //Less than 6 turns left -> Yellow
        }

        textstring += currentturn.ToString() + " / " + maxturn.ToString();

        TurnTracker.SetText(textstring);
    }

    public void UpdateMoveCounter(int newvalue)
    {
        // Negative counts are shown as 0.
        if(newvalue < 0)
        {
            newvalue = 0;
        }

        MoveCounter.SetText(newvalue.ToString());
    }

    /// <summary>
    /// Only one scaling pass runs at a time; calls made while one is active are ignored.
    /// </summary>
    public void AdjustTurnTrackerPanelScaleAsNeeded()
    {
        if(ActiveTurnTrackerScaling == null)
        {
            ActiveTurnTrackerScaling = StartCoroutine(StartTurnTrackerScaling());
        }
    }

    private IEnumerator StartTurnTrackerScaling()
    {
        // Two frames are waited so the layout has been rebuilt before the panel is measured.
        yield return null;

        yield return null; //Wait for render update

        Vector3[] corners = new Vector3[4];

        LeftSideUIPanel.GetWorldCorners(corners);

        // corners[1] is the top-left corner; a viewport y below 1 means the panel's top is already
        // on screen, so nothing is shrunk.
        if(Camera.main.WorldToViewportPoint(corners[1]).y < 1f)
        {
            ActiveTurnTrackerScaling = null;
            yield break;
        }

        // Up to five steps of 0.1 each, re-measuring one frame after each: from 1.0 the scale goes
        // 0.9, 0.8, 0.7, 0.6, 0.5 and stops once the panel fits. It never grows back here, so a
        // later call continues from CurrentTurnTrackerScale. Starting at 0.45, the next value 0.35
        // is below 0.39 and the loop exits without change.
        for(int i = 1; i < 6; i++)
        {
            //6 Loops of checks, the first one is the default value, so start from the second one
            float newscale = CurrentTurnTrackerScale - 0.10f;
            if(newscale < 0.39f)
            {
                ActiveTurnTrackerScaling = null;
                yield break;
            }

            AdjustTurnTrackerScale(newscale);

            yield return null; //wait for next render update

            corners = new Vector3[4];

            LeftSideUIPanel.GetWorldCorners(corners);

            if (Camera.main.WorldToViewportPoint(corners[1]).y < 1f)
            {
                ActiveTurnTrackerScaling = null;
                yield break;
            }
        }

        ActiveTurnTrackerScaling = null;
    }

    /// <summary>
    /// Cells are 100 * scale square and horizontal spacing is 40 * scale; vertical spacing is 50 *
    /// scale clamped to 42..50. At scale 0.7: cells 70 by 70, spacing 28 by 42, since 35 is raised
    /// to 42.
    /// </summary>
    private void AdjustTurnTrackerScale(float scale = 1f)
    {
        Vector2 baseCellSize = new Vector2(scale * 100f, scale * 100f);
        Vector2 basespacing = new Vector2(scale * 40f, Mathf.Clamp(scale * 50f, 42f, 50f));

        //Adjust CellSize and Spacing values as needed
        TurnTrackerGrid.cellSize = baseCellSize;
        TurnTrackerGrid.spacing = basespacing;

        CurrentTurnTrackerScale = scale;
    }

    /// <summary>
    /// Refreshes the portrait, team color and tooltip target, then the stats, skills and items,
    /// buffs and perks. The color adjustment works on the material copy made in Start.
    /// </summary>
    public void UpdateUnitTurnStartUI(Unit unit)
    {
        PortraitBackground.gameObject.SetActive(true);

        UnitPortrait.sprite = unit.CharacterDetails.Portrait;

        CharacterColorCustomizer.instance.AdjustColor(UnitPortrait.material, unit.CharacterDetails);

        PortraitBackground.color = GlobalCharacterData.instance.GetCharacterPortraitTeamColor(unit.Team);
        UnitPortrait_tooltipopener.CurrentCharacter = unit.CharacterDetails;

        UpdateStatDetails(unit);
        UpdateSkillAndItemDetails(unit);
        UpdateBuffDetails(unit);
        UpdatePerkVisuals(unit);
    }

    /// <summary>
    /// Perk i goes to visual i; visuals without a perk get null, and perks beyond the number of
    /// visuals are not shown.
    /// </summary>
    public void UpdatePerkVisuals(Unit unit)
    {
        int ActivePerks = unit.CharacterDetails.Perks.Count;

        int i = 0;
        foreach(CharDetailsUI_Perk perkvisual in PerkVisuals)
        {
            if(ActivePerks > i)
            {
                perkvisual.UpdateSlot(unit.CharacterDetails.Perks[i]);
            }
            else
            {
                perkvisual.UpdateSlot(null);
            }
            i++;
        }
    }

    /// <summary>
    /// The slot pool only grows: 5 buffs with 3 slots creates 2 more and shows all 5; a later unit
    /// with 1 buff leaves 4 slots hidden.
    /// </summary>
    public void UpdateBuffDetails(Unit unit)
    {
        int ActiveBuffs = unit.ActiveBuffs.Count;

        int i = 0;

        if(ActiveBuffs > UnitBuffVisuals.Count)
        {
            AddBuffSlots(ActiveBuffs - UnitBuffVisuals.Count);
        }

        foreach(UIBuff uiBuff in UnitBuffVisuals)
        {
            if(i < ActiveBuffs)
            {
                uiBuff.UpdateBuffSlot(unit.ActiveBuffs[i]);
                uiBuff.gameObject.SetActive(true);
            }
            else
            {
                uiBuff.gameObject.SetActive(false);
            }
            i++;
        }
    }

    private void AddBuffSlots(int number)
    {
        for (int i = 0; i < number; i++)
        {
            GameObject newbuff = Instantiate(BuffSlotPrefab, BuffSlotsParent.transform);
            UnitBuffVisuals.Add(newbuff.GetComponent<UIBuff>());
        }
    }

    /// <summary>
    /// Thresholds: above 0.5 green, above 0.25 yellow, otherwise red, so exactly 0.5 is yellow and
    /// exactly 0.25 is red. Both bars scale on x by the unit's HP and MP fractions.
    /// </summary>
    public void UpdateStatDetails(Unit unit)
    {
        float HPBarScale = unit.GetCurrentHPPercentage();

        //Change color of HP bar based on current percentage
        if(HPBarScale > 0.5f)
        {
            PortraitHPBar.color = Color.green;
        }
        else if(HPBarScale > 0.25f)
        {
            PortraitHPBar.color = Color.yellow;
        }
        else
        {
            PortraitHPBar.color = Color.red;
        }

        PortraitHPBar.transform.localScale = new Vector3(HPBarScale, 1f, 1f);
        PortraitMPBar.transform.localScale = new Vector3(unit.GetCurrentMPPercentage(), 1f, 1f);

        HPText.SetText(unit.CharacterDetails.CurrentHP.ToString() + " / " + unit.CharacterDetails.MaxHP.GetValue().ToString());
        MPText.SetText(unit.CharacterDetails.CurrentMP.ToString() + " / " + unit.CharacterDetails.MaxMP.GetValue().ToString());
    }

    public void DisableAllUnitControlButtons()
    {
      foreach(UISkillButton skillbutton in SkillButtons)
        {
            skillbutton.ThisButton.interactable = false;
        }

        RacialSkillButton.ThisButton.interactable = false;

        foreach(UIItemSlot itemslot in ItemSlots)
        {
            itemslot.UsableItemButton.interactable = false;
        }

        ArrowHub.instance.DisableAllArrows();
    }

    public void UpdateSkillAndItemDetails(Unit unit)
    {
        // For AI-controlled units, buttons that end up interactable get their Button component
        // turned off; non-interactable ones always keep it on.
        bool showButtonEmphasis = true;
        if (unit.AIControlled)
        {
            showButtonEmphasis = false;
        }

        int i = 0;

        foreach(UISkillButton skillbutton in SkillButtons)
        {
            if (unit.CharacterDetails.Skills.Count <= i)
            {
                skillbutton.UpdateButtonForSkill(null, false);
            }
            else
            {
                bool disablebutton = false;

                // A skill is disabled on the first failing check: too little MP, no charges left,
                // a multi-charge skill short of its charge threshold, or no uses left.
                // UsableAtXCharges 3 with 2 left is disabled; a threshold of 1 skips that test and
                // is covered by the zero-charge check.
                if(unit.CharacterDetails.CurrentMP < unit.CharacterDetails.Skills[i].GetManaCost())
                {
                    disablebutton = true;
                }
                else if (unit.CharacterDetails.Skills[i].ChargesPerBattleLeft == 0)
                {
                    disablebutton = true;
                }
                else if (unit.CharacterDetails.Skills[i].UsableAtXCharges > 1 && unit.CharacterDetails.Skills[i].ChargesPerBattleLeft < unit.CharacterDetails.Skills[i].UsableAtXCharges)
                {
                    disablebutton = true;
                }
                else if (!unit.CharacterDetails.Skills[i].DoesThisSkillHaveUsesLeft())
                {
                    disablebutton = true;
                }

                skillbutton.UpdateButtonForSkill(unit.CharacterDetails.Skills[i], disablebutton);
            }

            i++;

            // Reads interactable only after UpdateButtonForSkill has run for this slot.
            if (skillbutton.ThisButton.interactable)
            {
                skillbutton.ThisButton.enabled = showButtonEmphasis;
            }
            else
            {
                skillbutton.ThisButton.enabled = true;
            }
        }

        bool disableracialbutton = false;

        // Unlike regular skills, the racial skill has no charge-threshold check; a null racial
        // skill is passed on with disable set to false.
        if (unit.CharacterDetails.RacialSkill != null)
        {
            //Disable IF 1) No charges left 2) Required mana = too high OR 3) No uses left
            if (unit.CharacterDetails.RacialSkill.ChargesPerBattleLeft == 0 || unit.CharacterDetails.CurrentMP < unit.CharacterDetails.RacialSkill.GetManaCost() || !unit.CharacterDetails.RacialSkill.DoesThisSkillHaveUsesLeft())
            {
                disableracialbutton = true;
            }
        }

        RacialSkillButton.UpdateButtonForSkill(unit.CharacterDetails.RacialSkill, disableracialbutton);

        if (RacialSkillButton.ThisButton.interactable)
        {
            RacialSkillButton.ThisButton.enabled = showButtonEmphasis;
        }
        else
        {
            RacialSkillButton.ThisButton.enabled = true;
        }

        i = 0;
        int X_Items = 0;

        // Slot i reads EquippedItems[i], so EquippedItems needs at least as many entries as
        // ItemSlots, and likewise for RelicSlots below. Only items granting a skill are shown, and
        // X_Items counts them.
        foreach (UIItemSlot itemslot in ItemSlots)
        {
            Item item = unit.CharacterDetails.EquippedItems[i];

            if (item && item.GivesSkill)
            {
                itemslot.UpdateItemSlot(unit.CharacterDetails.EquippedItems[i], true);
                X_Items++;
            }
            else
            {
                itemslot.UpdateItemSlot(null, true);
            }

            i++;

            if (itemslot.UsableItemButton.interactable)
            {
                itemslot.UsableItemButton.enabled = showButtonEmphasis;
            }
            else
            {
                itemslot.UsableItemButton.enabled = true;
            }
        }

        //If all slots are used (or item visuals enabled) downsize the size of the "Skill" item slots
        if(X_Items == 4 || GlobalVariables.ShowItemsInBattleAsSkills)
        {
            ItemSection.localScale = new Vector3(1.62f, 1.62f, 1f);
        }
        else
        {
            ItemSection.localScale = new Vector3(2f, 2f, 1f);
        }

        i = 0;

        // Uses the same EquippedItems indices as the skill slots; an item shows here only if it
        // grants a special effect, so one item can appear in both rows.
        foreach (UIItemSlot itemslot in RelicSlots)
        {
            Item item = unit.CharacterDetails.EquippedItems[i];

            if (item && item.GivesSpecialEffect != CharacterSpeciality.None)
            {
                itemslot.UpdateItemSlot(unit.CharacterDetails.EquippedItems[i], false);
            }
            else
            {
                itemslot.UpdateItemSlot(null, false);
            }

            i++;
        }
            
    }

    /// <summary>
    /// Flips the grid, stores the new state as the preference and refreshes the indicator.
    /// </summary>
    public void ToggleVisualGrid()
    {
        VisualGrid.SetActive(!VisualGrid.activeSelf);

        PlayerPreferences.instance.ShowGridInBattle = VisualGrid.activeSelf;

        UpdateGridIndicator();
    }

    private void UpdateGridIndicator()
    {
        if (VisualGrid.activeSelf)
        {
            //Show indicator as completely opaque if it is active
            GridIndicator.color = new Color(GridIndicator.color.r, GridIndicator.color.g, GridIndicator.color.b, 1f);
        }
        else
        {
            //Show indicator as transparent if it is not active
            GridIndicator.color = new Color(GridIndicator.color.r, GridIndicator.color.g, GridIndicator.color.b, 0.3f);
        }
    }

    public void ToggleTooltips()
    {
        // The preference is flipped first and then copied to the manager, whose flag the indicator
        // reads.
        PlayerPreferences.instance.DisableTooltipsOnBattlefield = !PlayerPreferences.instance.DisableTooltipsOnBattlefield;
        TooltipManager.instance.BattlefieldTooltipsDisabled = PlayerPreferences.instance.DisableTooltipsOnBattlefield;
        UpdateTooltipIndicator();
    }

    public void UpdateTooltipIndicator()
    {
        if (TooltipManager.instance.BattlefieldTooltipsDisabled)
        {
            //Show indicator as transparent if they are disabled
            TooltipIndicator.color = new Color(TooltipIndicator.color.r, TooltipIndicator.color.g, TooltipIndicator.color.b, 0.3f);
        }
        else
        {
            //Show indicator as completely opaque if they are enabled
            TooltipIndicator.color = new Color(TooltipIndicator.color.r, TooltipIndicator.color.g, TooltipIndicator.color.b, 1f);
        }
    }

    /// <summary>
    /// Category 1 builds three tooltip binding notes separated by blank lines, category 2 builds
    /// the grid note, and any other value clears the text. Each &lt;BUTTON&gt; token becomes the
    /// current key binding name, enlarged and tinted.
    /// </summary>
    public void ShowToggleButtonHelperText(int category)
    {
        string shinetext = "";
        if(category == 1)
        {
            shinetext += I2.Loc.LocalizationManager.GetTranslation("UI.BATTLE/BindingNote1").Replace("<BUTTON>", "<size=125%><color=#00D5FF>" + PlayerInputReceiver.instance.GetKeyBindingNameForAction("ToggleTooltips") + "</color></size>");
            shinetext += "\n\n" ;
            shinetext += I2.Loc.LocalizationManager.GetTranslation("UI.BATTLE/BindingNote2").Replace("<BUTTON>", "<size=125%><color=#00D5FF>" + PlayerInputReceiver.instance.GetKeyBindingNameForAction("ToggleTooltips_Hold") + "</color></size>");
            shinetext += "\n\n" ;
            shinetext += I2.Loc.LocalizationManager.GetTranslation("UI.BATTLE/BindingNote3").Replace("<BUTTON>", "<size=125%><color=#00D5FF>" + PlayerInputReceiver.instance.GetKeyBindingNameForAction("RightMouse") + "</color></size>");

        }
        else if(category == 2)
        {
            shinetext += I2.Loc.LocalizationManager.GetTranslation("UI.BATTLE/BindingNote4").Replace("<BUTTON>", "<size=125%><color=#00D5FF>" + PlayerInputReceiver.instance.GetKeyBindingNameForAction("ToggleGrid") + "</color></size>");
        }

        TooltipHelperText.SetText(shinetext);
    }

    public void HideToggleButtonHelperText()
    {
        TooltipHelperText.SetText("");
    }

    public void PauseButtonClicked()
    {
        PauseMenu.instance.TogglePauseMenu();
    }

    public void DebugListActiveSequences()
    {
        foreach(Sequence sequence in ActiveSequences)
        {
            Debug.Log(sequence);
        }
    }
}
