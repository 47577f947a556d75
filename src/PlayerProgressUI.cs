/*
 * Drives the party management screen. Start builds the inventory and roster slot widgets once, and
 * UpdateProgressVisuals later repaints them, the four team cards and their equipment from
 * ProgressManager's arrays. Three interaction modes are tracked as flags: selling, consumable use
 * and skill forgetting. Sell and consumable modes switch each other off, and closing the screen
 * clears consumable and forget modes. Slot IDs encode location: inventory slots use their index,
 * team equipment uses 100-499 by member, team portraits use 1000 plus index and roster slots use
 * 2000 plus index, and the particle methods decode these back into widget positions. The class
 * also builds the localized statistics tab and fades the inventory button and gold counter in and
 * out.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class PlayerProgressUI : MonoBehaviour
{

    /// <summary>
    /// Single shared instance set in Awake; a later duplicate destroys its own GameObject instead
    /// of replacing this reference.
    /// </summary>
    public static PlayerProgressUI instance;

    [SerializeField]
    public Canvas PlayerProgressCanvas;
    [SerializeField]
    public GameObject PlayerProgressMainObject;

    public GameObject MainTabContents;
    public GameObject StatsTabContents;

    /// <summary>
    /// Four cards, matched by index to ProgressManager.PlayerTeam and to TeamMember1Equipment
    /// through TeamMember4Equipment.
    /// </summary>
    public CharDetailsUI[] TeamVisualization = new CharDetailsUI[4];

    public TextMeshProUGUI GoldCounter;

    /// <summary>
    /// Filled in Start; the update methods index these arrays and ProgressManager's inventory and
    /// roster arrays with the same i, so their lengths must line up.
    /// </summary>
    public DragDropSlot[] InventoryVisualization = new DragDropSlot[GlobalVariables.PlayerInventorymMaxSize];
    public DragDropSlot[] RosterVisualization = new DragDropSlot[GlobalVariables.PlayerRosterMaxSize];
    public Transform InventoryParent;
    public Transform RosterParent;
    public GameObject InventorySlotPrefab;

    public GameObject InventyOpenButton;
    public GameObject GoldCounterObject;
    public GameObject GoldCounterTextField;
    public GameObject OpenButtonLevelUpIndicator;
    public CanvasGroup InventoryOpenButton_Canvas;
    public CanvasGroup GoldCounterObject_Canvas;
    public CanvasGroup GoldCounterTextField_Canvas;

    /// <summary>
    /// The sell and consumable activate methods keep these two modes apart; skill-forget mode is
    /// flipped only through ToggleSkillRemovalModeForAll.
    /// </summary>
    public bool SellModeActive;
    public bool ForgetSkillModeActive;
    public GameObject SellModeHighlight;
    public GameObject ForgetSkillHighlight;

    public bool ConsumableItemModeActive = false;
    /// <summary>
    /// Inventory index of the consumable being applied, or -1 when none is selected.
    /// </summary>
    public int CurrentlyActiveSlot;

    public ParticleSystem ProgressManagerParticles;
    /// <summary>
    /// These module structs are cached in Start; Unity modules forward property writes to their
    /// particle system, so setting them later changes the live emitter.
    /// </summary>
    public ParticleSystem.MainModule ProgressManagerParticles_Main;
    public ParticleSystem.EmissionModule ProgressManagerParticles_Emission;
    public ParticleSystem.TextureSheetAnimationModule ProgressManagerParticles_TextureSheet;
    public ParticleSystem ProgressManagerParticles_Selling;
    public ParticleSystem.EmissionModule ProgressManagerParticles_Selling_Emission;

    public TextMeshProUGUI Stats_MainDetails;
    public TextMeshProUGUI Stats_DifficultyDetails;

    public Slider DebugSlider;

    void Awake()
    {
        if (instance != null)
        {
            // If an instance already exists, destroy this one to ensure there is only one instance of PlayerProgressUI
            GameObject.Destroy(gameObject);
        }
        else
        {
            // If there is no existing instance, assign this instance
            instance = this;
        }
    }
    void Start()
    {
        // Instantiate item visualization for main inventory
        for (int i = 0; i < InventoryVisualization.Length; i++)
        {
            // Each inventory slot ID equals its array index, which is what PlayerInventory[i] and
            // PlaySellingParticlesOnSlot rely on.
            DragDropSlot newSlot = Instantiate(InventorySlotPrefab, InventoryParent).GetComponent<DragDropSlot>();
            newSlot.SlotID = i;
            newSlot.SlotType = (int)SlotType.PlayerInventory;
            InventoryVisualization[i] = newSlot;
        }

        // Instantiate item visualization for character roster
        for (int i = 0; i < RosterVisualization.Length; i++)
        {
            DragDropSlot newSlot = Instantiate(InventorySlotPrefab, RosterParent).GetComponent<DragDropSlot>();
            // Roster entries show their contents at double scale on X and Y.
            newSlot.Contains.transform.localScale = new Vector3(2, 2, 1);
            // Roster IDs start at 2000 so slot code can tell them apart by range from inventory
            // and team IDs; for example, the fourth roster slot gets 2003.
            newSlot.SlotID = 2000 + i;
            newSlot.SlotType = (int)SlotType.Roster;
            RosterVisualization[i] = newSlot;
        }

        // This must run before any particle method, because those methods write through these
        // cached modules.
        ProgressManagerParticles_Main = ProgressManagerParticles.main;
        ProgressManagerParticles_Emission = ProgressManagerParticles.emission;
        ProgressManagerParticles_TextureSheet = ProgressManagerParticles.textureSheetAnimation;

        ProgressManagerParticles_Selling_Emission = ProgressManagerParticles_Selling.emission;
    }

    public void UpdateTeamVisuals()
    {

        // i walks PlayerTeam in step with the cards. Null members are still passed to
        // UpdateDetails, but stat recalculation and portrait coloring are skipped for them.
        int i = 0;
        foreach (CharDetailsUI c in TeamVisualization)
        {
            if (ProgressManager.instance.PlayerTeam[i] != null)
            {
                // Secondary stats are recomputed before the card reads them, so the card shows
                // freshly computed values.
                ProgressManager.instance.PlayerTeam[i].UpdateSecondaryStats();
            }
            c.UpdateDetails(ProgressManager.instance.PlayerTeam[i], 0, true);

            if (ProgressManager.instance.PlayerTeam[i] != null)
            {
                CharacterColorCustomizer.instance.AdjustColor(c.Portrait.material, ProgressManager.instance.PlayerTeam[i]);
            }

            i += 1;
        }

        CheckIfLevelUpGlowShouldBeShown();

        // Because the toggle flips the flag, this call turns skill-forget mode off whenever the
        // team is redrawn while that mode is on.
        if(ForgetSkillModeActive)
        {
            ToggleSkillRemovalModeForAll();
        }
    }

    public void CheckIfLevelUpGlowShouldBeShown()
    {
        // The glow on the open button mirrors whether any team member can level up.
        if (ProgressManager.instance.DoesSomeoneInTeamHaveLevelUpAvailable())
        {
            OpenButtonLevelUpIndicator.SetActive(true);
        }
        else
        {
            OpenButtonLevelUpIndicator.SetActive(false);
        }
    }

    public void OpenPlayerProgressUI()
    {
        // The repaint runs before activation so the first visible frame shows current data; it
        // also cancels sell mode through UpdateProgressVisuals.
        UpdateProgressVisuals();
        PlayerProgressMainObject.SetActive(true);
        CharacterLevelUpRewardScript.instance.HideLevelUpWindow();

        AudioManager.instance.PlayEffect("InventoryOpen");

        // Show tutorial tip about relation of HP, Stats, Equipment etc. etc. (for the associated character slots)
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.42f, 0.97f), TutorialCategory.Characters, (int)CharacterTutorialTip.BaseStatsExplanation);
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.16f, 0.52f), TutorialCategory.Characters, (int)CharacterTutorialTip.Skills);
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.435f, 0.93f), TutorialCategory.Characters, (int)CharacterTutorialTip.Equipment);
        // Inventory tips are only requested once at least one item is held.
        if (ProgressManager.instance.HowManyItemsInInventory() > 0)
        {
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.45f, 0.7f), TutorialCategory.Characters, (int)CharacterTutorialTip.Inventory);
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.16f, 0.53f), TutorialCategory.Characters, (int)CharacterTutorialTip.InventoryConsumableItems);
        }
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.78f, 0.93f), TutorialCategory.General, (int)GameplayTutorialTip.CharactersTab);
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.83f, 0.35f), TutorialCategory.General, (int)GameplayTutorialTip.CrimeWave);
        if(ProgressManager.instance.DoesSomeoneInTeamHavePerk())
        {
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.42f, 0.5f), TutorialCategory.Characters, (int)CharacterTutorialTip.Perk);
        }
        // The level-up tip is requested at most once, for the first card whose level-up button is
        // active.
        foreach (CharDetailsUI c in TeamVisualization)
        {
            if(c.LevelUpButton.gameObject.activeSelf)
            {
                TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.42f, 0.96f), TutorialCategory.Characters, (int)CharacterTutorialTip.LevelUp);
                break;
            }
        }

        // Opening always leaves skill-forget mode off.
        if (ForgetSkillModeActive)
        {
            ToggleSkillRemovalModeForAll();
        }
    }

    public void ClosePlayerProgressUI()
    {
        // Deactivate potential usable item mode
        if (ConsumableItemModeActive)
        {
            DeactivateConsumableItemUseMode();
        }

        // If in forget mode - deactivate it before closing
        if (ForgetSkillModeActive)
        {
            ToggleSkillRemovalModeForAll();
        }

        // If closed while on map screen, update some stuff (as the inventory can be opened in battle preview or shop as well)
        if (SceneManager.GetActiveScene().name == "Map")
        {
            // Only the battle preview and shop views that are currently open get refreshed, since
            // inventory changes may affect what they show; the traveling team on the map is
            // refreshed every time.
            if(BattlePreviewManager.instance.MainBattlePreview.activeSelf)
            {
                BattlePreviewManager.instance.UpdateUnitPreviewSection();
            }

            if (ShopManager.instance.ShopMainObject.activeSelf)
            {
                ShopManager.instance.UpdatePriceTextColorOnAllSlots();
            }
            
            MapSceneManager.instance.UpdateTravelingTeamVisualization();
            
        }

        PlayerProgressMainObject.SetActive(false);

        AudioManager.instance.PlayEffect("InventoryClose");
    }

    public void UpdateGoldCounter()
    {
        // Shows the gold total as a plain integer string.
        GoldCounter.SetText(ProgressManager.instance.PlayerTotalGold.ToString());
    }

    public void UpdateProgressVisuals()
    {
        // Sell mode is switched off first, which restores the slots and the drag threshold before
        // the repaint.
        if (SellModeActive)
        {
            DeactivateInventorySellMode();
        }

        // Each part reads directly from ProgressManager, so this is the full refresh after any
        // change to the team, inventory or roster.
        UpdateTeamVisuals();
        UpdateInventoryVisuals();
        UpdateTeamEquipmentVisuals();
        UpdateRosterVisuals();     
    }

    public void ToggleInventorySellMode()
    {
        // A click sound plays when enabling and a back sound when disabling.
        if(!SellModeActive)
        {
            ActivateInventorySellMode();
            AudioManager.instance.PlayEffect("UI_Click");
        }
        else
        {
            DeactivateInventorySellMode();
            AudioManager.instance.PlayEffect("UI_Back");
        }

    }

    public void ActivateInventorySellMode()
    {
        // If in consumable item mode - deactivate it first
        if (ConsumableItemModeActive)
        {
            DeactivateConsumableItemUseMode();
        }

        SellModeHighlight.SetActive(true);
        FindObjectOfType<EventSystem>().pixelDragThreshold = int.MaxValue; // Don't allow drag & drop when inventory is in sell mode
        SellModeActive = true;

        // Every inventory slot and every equipment slot on all four cards switches to sell
        // behaviour; roster and portrait slots are left unchanged.
        foreach (DragDropSlot d in InventoryVisualization)
        {

            d.ActivateSellMode();

        }

        foreach (CharDetailsUI c in TeamVisualization)
        {
            foreach (DragDropSlot d in c.Items)
            {

                d.ActivateSellMode();

            }
        }

    }
    public void DeactivateInventorySellMode()
    {
        SellModeHighlight.SetActive(false);
        // The drag threshold goes back to a fixed 10 pixels, not to any previously stored value.
        FindObjectOfType<EventSystem>().pixelDragThreshold = 10;
        SellModeActive = false;

        foreach (DragDropSlot d in InventoryVisualization)
        {

            d.DeactivateSellMode();

        }

        foreach (CharDetailsUI c in TeamVisualization)
        {
            foreach (DragDropSlot d in c.Items)
            {

                d.DeactivateSellMode();

            }
        }

    }

    

    public void UpdateInventoryVisuals()
    {
        for (int i = 0; i < InventoryVisualization.Length; i++)
        {
            // Slot i shows PlayerInventory[i]; an empty entry is passed through as is.
            InventoryVisualization[i].UpdateSlotWithItem(ProgressManager.instance.PlayerInventory[i]);
        }
    }

    public void CloseAllGearMenusForTeam()
    {
        foreach (CharDetailsUI c in TeamVisualization)
        {
            // Closes the gear menu on all four cards, whichever one is open.
            c.CloseGearMenu();
        }
    }

    public void UpdateTeamEquipmentVisuals()
    {
        for (int i = 0; i < TeamVisualization.Length; i++)
        {
            Item[] itemListForMember;

            // Card index 0-3 selects TeamMember1Equipment through TeamMember4Equipment; any index
            // from 3 up falls to the fourth list.
            if (i == 0)
            {
                itemListForMember = ProgressManager.instance.TeamMember1Equipment;
            }
            else if (i == 1)
            {
                itemListForMember = ProgressManager.instance.TeamMember2Equipment;
            }
            else if (i == 2)
            {
                itemListForMember = ProgressManager.instance.TeamMember3Equipment;
            }
            else
            {
                itemListForMember = ProgressManager.instance.TeamMember4Equipment;
            }

            // The loop runs for the equipment list's length, so each card's Items array needs at
            // least that many slots.
            for (int j = 0; j < itemListForMember.Length; j++)
            {
                TeamVisualization[i].Items[j].UpdateSlotWithItem(itemListForMember[j]);
            }
        }

        // Check if all equipment slots are empty - the if required one needs to be highlighted
        foreach (CharDetailsUI c in TeamVisualization)
        {
            c.CheckIfEquipmentSlotsHaveValidTypes(true);
            c.CheckIfCharacterHasDuplicateUniqueEffects();
        }
    }

    public void UpdateRosterVisuals()
    {
        for (int i = 0; i < RosterVisualization.Length; i++)
        {
            // Roster slot i shows PlayerRoster[i] as a character rather than an item.
            RosterVisualization[i].UpdateSlotWithCharacter(ProgressManager.instance.PlayerRoster[i]);
        }
    }

    /// <summary>
    /// UsableitemSlot is the inventory index of the consumable. It stays stored until
    /// UseConsumableItemOnThisSlot or DeactivateConsumableItemUseMode uses it and clears it.
    /// </summary>
    public void ActivateConsumableItemUseMode(int UsableitemSlot)
    {
        // If in sell mode - deactivate it first
        if (SellModeActive)
        {
            DeactivateInventorySellMode();
        }

        AudioManager.instance.PlayEffect("ActivateConsumableUseMode");
        // Tooltips are force-closed and the cursor switches to the select shape while a target is
        // chosen.
        TooltipManager.instance.ForceCloseAllTooltips();

        ConsumableItemModeActive = true;
        CurrentlyActiveSlot = UsableitemSlot;

        CursorManager.instance.ChangeCursor(CursorType.Select);
    }
    public void DeactivateConsumableItemUseMode()
    {
        // The range check skips the glow reset when no slot is active (-1) or the stored value
        // lies outside 0-29.
        if ((CurrentlyActiveSlot > -1) && (CurrentlyActiveSlot < 30))
            InventoryVisualization[CurrentlyActiveSlot].Contains.ToggleGlow(0);

        ConsumableItemModeActive = false;
        // -1 marks that no consumable is selected.
        CurrentlyActiveSlot = -1;

        CursorManager.instance.CancelSelector();
    }

    public void UseConsumableItemOnThisSlot(int SlotToUseItemOn)
    {
        // Result codes -1 to -4 are failures, each shown as a localized message one world unit
        // above this object; any other value shows no message here.
        int UseResult = ProgressManager.instance.UseItemInSlotOnCharacterInSlot(CurrentlyActiveSlot, SlotToUseItemOn);

        if(UseResult == -1) // Failure because character has too many skills to learn another one (from spellbook)
        {          
            ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(transform.position + (Vector3.up * 1)), LocalizationManager.GetTranslation("UI.ERROR/TooManySkills"));
        }
        else if (UseResult == -2) // Failure because character already knows that skill (from spellbook)
        {
            ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(transform.position + (Vector3.up * 1)), LocalizationManager.GetTranslation("UI.ERROR/SkillAlreadyKnown"));
        }
        else if (UseResult == -3) // Failure because character has too many perks to gain another one
        {
            ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(transform.position + (Vector3.up * 1)), LocalizationManager.GetTranslation("UI.ERROR/TooManyPerks"));
        }
        else if (UseResult == -4) // Failure because character already has that perk
        {
            ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(transform.position + (Vector3.up * 1)), LocalizationManager.GetTranslation("UI.ERROR/PerkAlreadyKnown"));
        }

        // The UI is repainted and the mode ended whatever the result, so a failed use also leaves
        // consumable mode.
        UpdateProgressVisuals();

        DeactivateConsumableItemUseMode();
    }

    public void ConsumableItemWasUsedOnThisSlot(int Slot, Item UsedItem)
    {
        Vector2 PartLocationToUseFrom;
        DragDropSlot ItemSlotParentToFlash;

        // If slot ID is below 2000 it's the character in the party, else it's from the roster
        if (Slot < 2000)
        {
            // IDs from 1000 to 1999 mean team member Slot-1000, so 1002 uses the third card's
            // portrait; IDs from 2000 up index the roster, so 2005 is roster slot 5.
            PartLocationToUseFrom = TeamVisualization[Slot - 1000].Portrait.transform.position;
            ItemSlotParentToFlash = TeamVisualization[Slot - 1000].PortraitSlot;
        }
        else
        {
            PartLocationToUseFrom = RosterVisualization[Slot - 2000].transform.position;
            ItemSlotParentToFlash = RosterVisualization[Slot - 2000];
        }

        // White with no icon is the fallback for item types not matched below and for a stat boost
        // with no positive bonus.
        Color particleColor = Color.white;
        Sprite typeIcon = null;

        // For stat boosts, only the first positive bonus in STR, AGI, WIS, VIT order picks the
        // color and icon.
        if (UsedItem.Type == ItemType.StatBoost)
        {
            if (UsedItem.STRBonus > 0)
            {
                particleColor = GlobalMiscSprites.instance.GetStatColor_ForGlowingMaterial(StatTypes.STR);
                typeIcon = GlobalMiscSprites.instance.GetStatIcon(StatTypes.STR);
            }
            else if (UsedItem.AGIBonus > 0)
            {
                particleColor = GlobalMiscSprites.instance.GetStatColor_ForGlowingMaterial(StatTypes.AGI);
                typeIcon = GlobalMiscSprites.instance.GetStatIcon(StatTypes.AGI);
            }
            else if (UsedItem.WISBonus > 0)
            {
                particleColor = GlobalMiscSprites.instance.GetStatColor_ForGlowingMaterial(StatTypes.WIS);
                typeIcon = GlobalMiscSprites.instance.GetStatIcon(StatTypes.WIS);
            }
            else if (UsedItem.VITBonus > 0)
            {
                particleColor = GlobalMiscSprites.instance.GetStatColor_ForGlowingMaterial(StatTypes.VIT);
                typeIcon = GlobalMiscSprites.instance.GetStatIcon(StatTypes.VIT);
            }
        }
        else if (UsedItem.Type == ItemType.HealingPotion)
        {
            particleColor = GlobalMiscSprites.instance.GetStatColor_ForGlowingMaterial(StatTypes.VIT);
            typeIcon = GlobalMiscSprites.instance.GetStatIcon(StatTypes.HP);
        }
        else if (UsedItem.Type == ItemType.Spellbook)
        {
            particleColor = new Color(0.2f, 1f, 0.8f, 1);
            typeIcon = GlobalMiscSprites.instance.GetStatIcon(StatTypes.CriticalChance);
        }
        else if (UsedItem.Type == ItemType.GainRandomPerk || UsedItem.Type == ItemType.GainSpecificPerk)
        {
            particleColor = new Color(0.76f, 1f, 0f, 1);
            typeIcon = GlobalMiscSprites.instance.GetStatIcon(StatTypes.CriticalChance);
        }

        // The frame flashes at 1.8 times the color. The particle rate is 50 + 50 × the rarity's
        // integer value, so rarity 0 gives 50 and rarity 2 gives 150.
        ItemSlotParentToFlash.FlashFrame(particleColor * 1.8f);
        PlayParticlesOnLocation(PartLocationToUseFrom, 50 + 50 * (int)UsedItem.ItemRarity, particleColor, typeIcon); // Getting more particles for rarer items
    }

    public void PlayParticlesOnLocation(Vector2 Location, int amount, Color color, Sprite sprite)
    {
        // One emitter is reused for every effect; each call overwrites its position, emission
        // rate, first texture-sheet sprite and start color before Play.
        ProgressManagerParticles.transform.position = Location;

        ProgressManagerParticles_Emission.rateOverTime = amount;
        ProgressManagerParticles_TextureSheet.SetSprite(0, sprite);
        ProgressManagerParticles_Main.startColor = color;

        ProgressManagerParticles.Play();
    }

    public void PlaySellingParticlesOnCharacterSlot(Character character)
    {
        // The team is searched first with IDs 1000+index, then the roster with 2000+index. The
        // sell price becomes the emission rate, and a character found in neither list plays
        // nothing.
        int SlotID = 0;
        foreach(Character c in ProgressManager.instance.PlayerTeam)
        {
            if(c == character)
            {
                PlaySellingParticlesOnSlot(SlotID + 1000, character.GetSellPrice());
                return;
            }
            SlotID += 1;
        }

        SlotID = 0;
        foreach (Character c in ProgressManager.instance.PlayerRoster)
        {
            if (c == character)
            {
                PlaySellingParticlesOnSlot(SlotID + 2000, character.GetSellPrice());
                return;
            }
            SlotID += 1;
        }
    }

    /// <summary>
    /// SlotID follows the ranges below; for example, 205 is the second member's equipment slot 5
    /// and 1003 is the fourth team portrait.
    /// </summary>
    public void PlaySellingParticlesOnSlot(int SlotID, int amount)
    {
        Vector2 LocationToPlayAt = Vector2.zero;
        if (SlotID < 30) // Inventory slot
        {
            LocationToPlayAt = InventoryVisualization[SlotID].transform.position;
        }
        else if (SlotID < 200) // First team member's equipment
        {
            LocationToPlayAt = TeamVisualization[0].Items[SlotID - 100].transform.position;
        }
        else if (SlotID < 300) // Second team member's equipment
        {
            LocationToPlayAt = TeamVisualization[1].Items[SlotID - 200].transform.position;
        }
        else if (SlotID < 400) // Third team member's equipment
        {
            LocationToPlayAt = TeamVisualization[2].Items[SlotID - 300].transform.position;
        }
        else if (SlotID < 500) // Fourth team member's equipment
        {
            LocationToPlayAt = TeamVisualization[3].Items[SlotID - 400].transform.position;
        }
        else if (SlotID < 2000) // Character
        {
            LocationToPlayAt = TeamVisualization[SlotID - 1000].Portrait.transform.position;
        }
        else // Roster
        {
            LocationToPlayAt = RosterVisualization[SlotID - 2000].transform.position;
        }

        ProgressManagerParticles_Selling.transform.position = LocationToPlayAt;

        ProgressManagerParticles_Selling_Emission.rateOverTime = amount;
        ProgressManagerParticles_Selling.Play();
    }

    public void SwitchToMainProgressTab()
    {
        // Only the stats panel is hidden; MainTabContents is not touched.
        StatsTabContents.SetActive(false);

        AudioManager.instance.PlayEffect("InventoryExtraDetailsClose");
    }
    public void SwitchToStatsProgressTab()
    {
        // The text is rebuilt on every open so the figures are current.
        UpdateStatsSection();

        StatsTabContents.SetActive(true);

        // The accountant NPC also says a random fact whenever the tab opens.
        GoblinNPC.instance.Accountant_Say(Accountant_Occasions.RandomFact, 1, 0);

        AudioManager.instance.PlayEffect("InventoryExtraDetailsOpen");
    }

    private void UpdateStatsSection()
    {
        // Each localized line has its <NUMBER> or <NAME> token replaced by the value wrapped in a
        // highlight color tag.
        string DetailsText = "";

        // First, the gameplay details
        DetailsText += LocalizationManager.GetTranslation("DETAILS/TournamentLevel").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.CurrentTournamentLevel.ToString() + "</color>") + "\n";
        // The progression value is scaled by 100 and rounded; for example, 0.456 becomes 46.
        DetailsText += LocalizationManager.GetTranslation("UI/ProgressionPercentage").Replace("<NUMBER>", "<color=#FFECA8>" + Mathf.RoundToInt(ProgressManager.instance.CurrentTotalProgressionValue *  100).ToString()) + "</color>\n";
        DetailsText += LocalizationManager.GetTranslation("DETAILS/FightsWon").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.FightsWon.ToString() + "</color>") + "\n";
        // Tied and lost lines appear only when their counts are nonzero.
        if (ProgressManager.instance.FightsTied > 0)
        {
            DetailsText += LocalizationManager.GetTranslation("DETAILS/FightsTied").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.FightsTied.ToString() + "</color>") + "\n";
        }
        if(ProgressManager.instance.FightsLost > 0)
        {
            DetailsText += LocalizationManager.GetTranslation("DETAILS/FightsLost").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.FightsLost.ToString() + "</color>") + "\n";
        }

        // Second, the ruleset details
        string DifficultyText = "";
        DifficultyText += LocalizationManager.GetTranslation("DETAILS/Gamemode").Replace("<NUMBER>", "<color=#FFECA8>" + LocalizationManager.GetTranslation("GAMEMODE/" + ProgressManager.instance.GameMode.ToString() + "_name") + "</color>") + "\n";
        if (GlobalVariables.PlayerCanAdjustGameDuration) // To avoid displaying duration in a demo
        {
            string DurationName = LocalizationManager.GetTranslation("UI.MAINMENU/GameDuration_" + ProgressManager.instance.GameDuration.ToString()); // Not sure why, but I can't get the enum to display in the right language if I don't split this into two steps
            DifficultyText += LocalizationManager.GetTranslation("DETAILS/Duration").Replace("<NUMBER>", "<color=#FFECA8>" + DurationName + "</color>\n");
        }
        DifficultyText += LocalizationManager.GetTranslation("DETAILS/Difficulty").Replace("<NUMBER>", "<color=#FFECA8>" + LocalizationManager.GetTranslation("DIFFICULTY/" + ProgressManager.instance.GameDifficulty.ToString()) + "</color>") + "\n";

        // Third, the Glory Level if over 1 and Active Challenges if any are active
        DifficultyText += "\n";
        // Glory details appear only from level 2 up. Each level from 2 to the current one adds its
        // description lines, and the two colors alternate per line across all levels rather than
        // per level.
        if (ProgressManager.instance.GloryLevel > 1)
        {
            DifficultyText += "<size=120%>" + LocalizationManager.GetTranslation("DETAILS/GloryLevel").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.GloryLevel.ToString() + "</color>") + "</size>\n";
            bool toggleBool = false;
            for (int i = 2; i <= ProgressManager.instance.GloryLevel; i++)
            {
                var TextToDisplay = ProgressManager.instance.GetTextForGloryLevelDescription(i);
                foreach (string s in TextToDisplay)
                {
                    string ColorText = toggleBool ? "<color=#F1CD8E>" : "<color=#FFECA8>";
                    DifficultyText += "<size=70%>" + ColorText + s + "</size></color>\n";
                    toggleBool = !toggleBool;
                }
            }
            DifficultyText += "\n";
        }
        if (ProgressManager.instance.ActiveRunModifiers.Count > 0)
        {
            DifficultyText += "<size=120%>" + LocalizationManager.GetTranslation("DETAILS/ActiveChallenges").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.ActiveRunModifiers.Count.ToString() + "</color>") + "</size>\n";
            for (int i = 0; i < ProgressManager.instance.ActiveRunModifiers.Count; i++)
            {
                string ColorText = "<color=#FFECA8>";
                // Challenge lines alternate colors by index, with even indices using the first
                // color.
                if (i % 2 != 0)
                { ColorText = "<color=#F1CD8E>"; }
                DifficultyText += "<size=70%>" + ColorText + LocalizationManager.GetTranslation("RUNCHALLENGE/" + ProgressManager.instance.ActiveRunModifiers[i].ToString() + "_desc") + "</size></color>\n";
            }
        }

        // The extra stats are joined by newlines and appended to the main panel at 65% size.
        string ExtraDetailsText = "";
        ExtraDetailsText += LocalizationManager.GetTranslation("DETAILS/DamageDealt").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.TotalDamageDealt.ToString() + "</color>");
        ExtraDetailsText += "\n" + LocalizationManager.GetTranslation("DETAILS/Knockouts").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.TotalKnockouts.ToString() + "</color>");
        ExtraDetailsText += "\n" + LocalizationManager.GetTranslation("DETAILS/MapNodesVisited").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.MapNodesVisited.ToString() + "</color>");
        ExtraDetailsText += "\n" + LocalizationManager.GetTranslation("DETAILS/GoldCollected").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.GoldCollected.ToString() + "</color>");
        ExtraDetailsText += "\n" + LocalizationManager.GetTranslation("DETAILS/GoldSpent").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.GoldSpent.ToString() + "</color>");
        ExtraDetailsText += "\n" + LocalizationManager.GetTranslation("DETAILS/ItemsBought").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.ItemsBought.ToString() + "</color>");
        ExtraDetailsText += "\n" + LocalizationManager.GetTranslation("DETAILS/CharactersRecruited").Replace("<NUMBER>", "<color=#FFECA8>" + ProgressManager.instance.CharactersRecruited.ToString() + "</color>");

        Character MVP = ProgressManager.instance.GetMostValuableCharacterInTeamOrRoster();
        // The MVP line is left out when no character is returned.
        if (MVP != null)
        {
            ExtraDetailsText += "\n" + LocalizationManager.GetTranslation("DETAILS/CharacterMVP").Replace("<NAME>", "<color=#FFECA8>" + MVP.CharName + "</color>");
        }

        Stats_MainDetails.SetText(DetailsText + "\n<size=65%>" + ExtraDetailsText);
        Stats_DifficultyDetails.SetText(DifficultyText);

    }

    public void HandleLevelUpForCharacter(Character c)
    {
        // Tooltips are closed before the level-up window opens, and a tip about level-up points is
        // requested afterwards.
        TooltipManager.instance.ForceCloseAllTooltips();

        CharacterLevelUpRewardScript.instance.StartLevelUpForCharacter(c);

        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.85f, 0.46f), TutorialCategory.Characters, (int)CharacterTutorialTip.GainLevelUpPoint);
    }

    public void FadeInInventoryOpenButton()
    {
        // Running fades on the three groups are killed first, so a pending fade-out cannot
        // complete and deactivate the objects after this fade-in starts.
        InventoryOpenButton_Canvas.DOKill();
        GoldCounterObject_Canvas.DOKill();
        GoldCounterTextField_Canvas.DOKill();

        // Nothing to do when the button is already active and fully opaque.
        if (InventyOpenButton.activeSelf && InventoryOpenButton_Canvas.alpha == 1)
            return;

        // Alpha is reset to 0 before activation so the objects appear transparent and fade to 1
        // over 0.5 seconds.
        InventoryOpenButton_Canvas.alpha = 0;
        GoldCounterObject_Canvas.alpha = 0;
        GoldCounterTextField_Canvas.alpha = 0;
        InventyOpenButton.SetActive(true);
        GoldCounterObject.SetActive(true);
        GoldCounterTextField.SetActive(true);

        InventoryOpenButton_Canvas.DOFade(1, 0.5f);
        GoldCounterObject_Canvas.DOFade(1, 0.5f);
        GoldCounterTextField_Canvas.DOFade(1, 0.5f);
    }

    public void FadeOutInventoryOpenButton(bool Instant = false)
    {
        // Already hidden, so there is nothing to fade.
        if (InventyOpenButton.activeSelf == false) 
            return;

        if (Instant == true)
        {
            // The instant path hides everything at once without tweens.
            InventoryOpenButton_Canvas.alpha = 0;
            GoldCounterObject_Canvas.alpha = 0;
            GoldCounterTextField_Canvas.alpha = 0;
            InventyOpenButton.SetActive(false);
            GoldCounterObject.SetActive(false);
            GoldCounterTextField.SetActive(false);

            return;
        }
        else
        {
            // Alpha is forced to 1 before the 0.25-second fade out, and each object is deactivated
            // only when its own tween completes.
            InventoryOpenButton_Canvas.alpha = 1;
            GoldCounterObject_Canvas.alpha = 1;
            GoldCounterTextField_Canvas.alpha = 1;

            InventoryOpenButton_Canvas.DOFade(0, 0.25f).OnComplete(() =>
            {
                InventyOpenButton.SetActive(false);
            });
            GoldCounterObject_Canvas.DOFade(0, 0.25f).OnComplete(() =>
            {
                GoldCounterObject.SetActive(false);
            });
            GoldCounterTextField_Canvas.DOFade(0, 0.25f).OnComplete(() =>
            {
                GoldCounterTextField.SetActive(false);
            });
        }

    }

    public void ToggleSkillRemovalModeForAll()
    {
        // i tracks PlayerTeam in step with the cards.
        int i = 0;

        // The click sound plays only when the mode is turned on.
        if(ForgetSkillModeActive == false)
        {
            AudioManager.instance.PlayEffect("UI_Click");
        }

        ForgetSkillModeActive = !ForgetSkillModeActive;
        ForgetSkillHighlight.SetActive(ForgetSkillModeActive);

        foreach (CharDetailsUI c in TeamVisualization)
        {
            // Empty team positions are skipped, so their cards are not toggled.
            if(ProgressManager.instance.PlayerTeam[i] != null)
                c.ToggleSkillRemovalMode(ForgetSkillModeActive);

            i += 1;
        }
    }
}
