/*
 * Fills a character details panel from one Character. UpdateDetails stores the character in
 * CurrentCharacter, which every other method reads. Given null, it hides the sections. Otherwise
 * it writes the name, portrait, HP/MP bars, stats, AI level, skills, perks and level-up state,
 * handing the name, skill and perk parts to their own update methods. The gear menu holds the
 * rename, skill-removal and retire actions, and CloseGearMenu resets all of them at once. The
 * panel also has two checks: one marks equipped items whose type doesn't match their slot, given
 * the character's specialities, and one shows a warning for duplicate unique effects.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using I2.Loc;

public class CharDetailsUI : MonoBehaviour {
    public TextMeshProUGUI NameRace;
    public Image Portrait;
    public Image PortraitBackground;
    public DragDropSlot PortraitSlot;
    public GameObject StatSection;
    public GameObject SkillSection;
    public GameObject PerkSection;
    public GameObject HPMPBarSection;
    public TextMeshProUGUI HP;
    public TextMeshProUGUI MP;
    public TextMeshProUGUI STR;
    public TextMeshProUGUI AGI;
    public TextMeshProUGUI WIS;
    public TextMeshProUGUI VIT;
    public TextMeshProUGUI PDMG;
    public TextMeshProUGUI KB;
    public TextMeshProUGUI AP;
    public TextMeshProUGUI CRIT;
    public TextMeshProUGUI MP_2nd;
    public TextMeshProUGUI MDMG;
    public TextMeshProUGUI HP_2nd;
    public TextMeshProUGUI PROT;
    public Image HPBar;
    public Image MPBar;
    public List<CharDetailsUI_Skill> Skills = new List<CharDetailsUI_Skill>();
    public CharDetailsUI_Skill RacialSkill;
    public List<CharDetailsUI_Perk> Perks = new List<CharDetailsUI_Perk>();
    public GameObject MaxPerksText;
    /// <summary>
    /// Four fixed item slots, read by the same index as character.EquippedItems.
    /// </summary>
    public DragDropSlot[] Items = new DragDropSlot[4];
    /// <summary>
    /// Set by UpdateDetails and read by every other method here. It is null while the panel shows
    /// no character.
    /// </summary>
    public Character CurrentCharacter;


    public Button GearMenuButton;
    public Button LevelUpButton;
    public GameObject GearMenu;
    public GameObject ConfirmDialog;
    public GameObject LevelUpOutline;
    public TMP_InputField RenamingField;
    public TextMeshProUGUI RetireText;
    public GameObject DuplicateEffectWarning;

    public TextMeshProUGUI AI_INT;
    public AI_INT_Tooltip AI_INT_Tooltip;

    /// <summary>
    /// tooltipversion 0 always allows the level-up button. Version 1 allows it only for a character
    /// in the player roster. Any value above 0 also loads the equipped items into the item slots.
    /// ShowGearMenu changes only the gear button's visibility.
    /// </summary>
    public void UpdateDetails(Character character, int tooltipversion = 0, bool ShowGearMenu = true) {
        CurrentCharacter = character;
        // The empty path hides every section and returns early, so nothing else in the method
        // runs. The AI_INT text and the item slots are left as they were.
        if (character == null) {
            NameRace.gameObject.SetActive(false);
            StatSection.SetActive(false);
            SkillSection.SetActive(false);
            PerkSection.SetActive(false);
            RacialSkill.gameObject.SetActive(false);
            MaxPerksText.SetActive(false);
            HPMPBarSection.SetActive(false);
            Portrait.enabled = false;
            GearMenuButton.gameObject.SetActive(false);
            LevelUpButton.gameObject.SetActive(false);
            LevelUpOutline.SetActive(false);
            // There is no team to take a color from, so the background gets a fixed dark gray.
            PortraitBackground.color = new Color(0.175f, 0.175f, 0.175f);
            PortraitSlot.UpdateSlotWithCharacter(null);
            return;
        }
        NameRace.gameObject.SetActive(true);
        StatSection.SetActive(true);
        SkillSection.SetActive(true);
        PerkSection.SetActive(true);
        HPMPBarSection.SetActive(true);
        Portrait.enabled = true;

        if (ShowGearMenu) {
            GearMenuButton.gameObject.SetActive(true);
        } else {
            GearMenuButton.gameObject.SetActive(false);
        }
        
        // UpdateNameRaceDetails reads CurrentCharacter, so it has to run after the assignment at
        // the top of this method.
        UpdateNameRaceDetails();
        PortraitSlot.UpdateSlotWithCharacter(character);
        HP.SetText(character.CurrentHP.ToString() + " / " + character.MaxHP.GetValue());
        MP.SetText(character.CurrentMP.ToString() + " / " + character.MaxMP.GetValue());

        // The bar color follows the fraction of HP left. For example, 0.6 is green, 0.4 is yellow,
        // and 0.25 or less is red, because both comparisons are strict.
        float HPPercent = character.GetCurrentHPPercentage();
        if (HPPercent > 0.5f) {
            HPBar.color = Color.green;
        } else if (HPPercent > 0.25f) {
            HPBar.color = Color.yellow;
        } else {
            HPBar.color = Color.red;
        }
        // The bars show their fill by scaling only along x. A fraction of 0.4 draws the bar at 40%
        // of its width.
        HPBar.transform.localScale = new Vector3(HPPercent, 1f, 1f);
        MPBar.transform.localScale = new Vector3(character.GetCurrentMPPercentage(), 1f, 1f);
        PortraitBackground.color = GlobalCharacterData.instance.GetCharacterPortraitTeamColor(character.Team);

        STR.SetText(character.STR.GetValue().ToString());
        AGI.SetText(character.AGI.GetValue().ToString());
        WIS.SetText(character.WIS.GetValue().ToString());
        VIT.SetText(character.VIT.GetValue().ToString());
        PDMG.SetText(character.PhysicalDamage.GetValue().ToString());
        KB.SetText(character.KnockbackChance.GetValue().ToString());
        AP.SetText(character.MaxAP.GetValue().ToString());
        CRIT.SetText(character.CriticalChance.GetValue().ToString());
        // Max MP and max HP are shown again in the secondary stat block, next to the current/max
        // texts above.
        MP_2nd.SetText(character.MaxMP.GetValue().ToString());
        MDMG.SetText(character.MagicDamage.GetValue().ToString());
        HP_2nd.SetText(character.MaxHP.GetValue().ToString());
        PROT.SetText(character.Protection.GetValue().ToString());
        int i = 0;
        // Item slots are filled only for tooltip versions above 0. With version 0 they are left
        // untouched. EquippedItems must hold at least as many entries as Items has slots.
        if (tooltipversion > 0) {
            foreach (DragDropSlot itemslot in Items) {
                itemslot.UpdateSlotWithItem(character.EquippedItems[i]);
                itemslot.SpecialTooltipItem = character.EquippedItems[i];
                i++;
            }
        }

        if (CurrentCharacter.AICharacter) {
            // The 0–1 difficulty becomes a whole percentage. For example, 0.734 × 100 = 73.4,
            // which rounds to 73. That number replaces <NUMBER> in the translated label and is
            // also handed to the tooltip.
            int AIInt = Mathf.RoundToInt(CurrentCharacter.AIDifficulty * 100f);
            string color = GlobalCharacterData.instance.GetHTMLColorForAIIntValue(CurrentCharacter.AIDifficulty);
            AI_INT.SetText("<color=#" + color + ">" + LocalizationManager.GetTranslation("GENERAL/AI_INT_short").Replace("<NUMBER>",AIInt.ToString()) + "</color>");
            AI_INT_Tooltip.CurrentAI_Level = AIInt;
            AI_INT.gameObject.SetActive(true);
        } else {
            AI_INT.gameObject.SetActive(false);
        }

        UpdateSkills();
        UpdatePerks();
        // Closing the gear menu here means a newly shown character never inherits an open menu,
        // rename field or retire dialog from the previous one.
        CloseGearMenu();
        // Recolors the portrait's material for this character, either as a rainbow effect or as a
        // color replacement.
        CharacterColorCustomizer.instance.AdjustColor(Portrait.material, CurrentCharacter);
        if (CurrentCharacter.IsCharacterReadyToLevelUp()) {
            // Both the button and the outline appear only if the character can level up and the
            // tooltip version allows it. Every other case hides both.
            if (tooltipversion == 0 || (tooltipversion == 1 && ProgressManager.instance.IsCharacterInPlayerRoster(CurrentCharacter))) {
                LevelUpButton.gameObject.SetActive(true);
                LevelUpOutline.SetActive(true);
            } else {
                LevelUpButton.gameObject.SetActive(false);
                LevelUpOutline.SetActive(false);
            }
        } else {
            LevelUpButton.gameObject.SetActive(false);
            LevelUpOutline.SetActive(false);
        }
    }

    public void UpdateNameRaceDetails() {
        // Builds two lines: the name in its rarity color, then a line at 80% size with level and
        // race. The translated level text, with the level number in place of <NUMBER>, is itself
        // put in place of <LEVEL> inside the level/race template.
        string NameRaceText = "<color=" + GlobalMiscInfo.instance.GetTextRarityColor(CurrentCharacter.CharacterRarity) + ">" + CurrentCharacter.CharName + "</color>\n<size=80%>" + LocalizationManager.GetTranslation("UI.CHAR/LVL_RACE").Replace("<LEVEL>", LocalizationManager.GetTranslation("UI.CHAR/LVL").Replace("<NUMBER>", CurrentCharacter.CharacterLevel.ToString())).Replace("<RACE>", GlobalCharacterData.instance.GetRaceName(CurrentCharacter.Race));
        // When a unit exists, the summoned, clone and specter tags come from the unit, and clone
        // and specter are shown only on summoned units. Without a unit, only the character's own
        // Clone flag is shown.
        if (CurrentCharacter.ThisUnit != null) {
            if (CurrentCharacter.ThisUnit.Summoned) {
                NameRaceText += "\n<color=#FF888D>" + LocalizationManager.GetTranslation("GENERAL/Summoned") + "</color>";
                if (CurrentCharacter.ThisUnit.Clone) {
                    NameRaceText += " <color=#94FFD9>" + LocalizationManager.GetTranslation("GENERAL/Clone") + "</color>";
                }
                if (CurrentCharacter.ThisUnit.Specter) {
                    NameRaceText += " <color=#94EDFF>" + LocalizationManager.GetTranslation("GENERAL/Specter") + "</color>";
                }
            }
        } else if (CurrentCharacter.Clone) {
            NameRaceText += "\n<color=#94FFD9>" + LocalizationManager.GetTranslation("GENERAL/Clone") + "</color>";
        }
        NameRace.SetText(NameRaceText);
    }

    /// <summary>
    /// The racial skill has its own slot. List slots past the end of the character's skill list are
    /// cleared with null, and skills past the number of slots are not shown.
    /// </summary>
    public void UpdateSkills() {
        RacialSkill.UpdateSlot(CurrentCharacter.RacialSkill);
        int i = 0;
        foreach (CharDetailsUI_Skill slot in Skills) {
            if (CurrentCharacter.Skills.Count <= i) {
                slot.UpdateSlot(null);
            } else {
                slot.UpdateSlot(CurrentCharacter.Skills[i]);
            }
            i++;
        }
    }

    /// <summary>
    /// Perks fill the slots in order, and any slots left over are cleared. The Perks slot list must
    /// be at least as long as the character's perk list. The max-perks note appears once the count
    /// reaches GlobalVariables.MaxPerks.
    /// </summary>
    public void UpdatePerks() {
        int i = 0;
        foreach (Perk perk in CurrentCharacter.Perks) {
            Perks[i].UpdateSlot(perk);
            i++;
        }
        for (int x = i; x < Perks.Count; x++) {
            Perks[x].UpdateSlot(null);
        }
        if (CurrentCharacter.Perks.Count >= GlobalVariables.MaxPerks) {
            MaxPerksText.SetActive(true);
        } else {
            MaxPerksText.SetActive(false);
        }
    }

    /// <summary>
    /// Before opening, it closes the team's other gear menus, so only one is open at a time. The
    /// retire label shows the sell price in a highlight color followed by a sprite.
    /// </summary>
    public void ToggleGearMenu() {
        if (GearMenu.activeSelf) {
            AudioManager.instance.PlayEffect("UI_Back");
            CloseGearMenu();
        } else {
            AudioManager.instance.PlayEffect("UI_Click");
            PlayerProgressUI.instance.CloseAllGearMenusForTeam();
            RetireText.SetText(LocalizationManager.GetTranslation("UI.CHAR/RETIRE").Replace("<NUMBER>", "<color=#FFEF61>" + CurrentCharacter.GetSellPrice().ToString() + "<sprite index=0></color>"));
            CurrentCharacter?.UpdateCharacterValueAndPrice();
            GearMenu.SetActive(true);
        }
    }

    /// <summary>
    /// Resets every sub-mode of the gear menu: skill removal, the retire dialog and the rename
    /// field. This way the menu always reopens in its plain state.
    /// </summary>
    public void CloseGearMenu() {
        GearMenu.SetActive(false);
        ToggleSkillRemovalMode(false);
        ConfirmDialog.SetActive(false);
        RenamingField.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true when there is no character, or when no slot is flagged. A slot is flagged when
    /// it holds an object (type not -1) whose type differs from the slot's type. The exceptions are
    /// a character with EquipAnything, object type 0 in slot type 1 with EquipWeaponOnArmorSlot,
    /// and object type 2 anywhere with EquipAccessoryEverywhere.
    /// </summary>
    public bool CheckIfEquipmentSlotsHaveValidTypes(bool AdjustVisualsOnResult) {
        if (CurrentCharacter == null) {
            return true;
        }
        List<DragDropSlot> FoundIncompatibleSlots = new List<DragDropSlot>();

        foreach (DragDropSlot slot in Items) {
            if (slot.Contains.CurrentObjectType != -1 && slot.SlotType != slot.Contains.CurrentObjectType && !CurrentCharacter.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EquipAnything)) {
                if (!(CurrentCharacter.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EquipWeaponOnArmorSlot) && slot.SlotType == 1 && slot.Contains.CurrentObjectType == 0) && !(CurrentCharacter.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EquipAccessoryEverywhere) && slot.Contains.CurrentObjectType == 2)) { 
                    FoundIncompatibleSlots.Add(slot);
                }
            }
        }
        // When visuals are requested, flagged slots get frame color 1 and every other slot is
        // reset to 0. Without this reset, earlier markings would linger.
        if (AdjustVisualsOnResult == true) {
            foreach (DragDropSlot slot in FoundIncompatibleSlots) {
                slot.AdjustFrameColor(1);
            }
            foreach (DragDropSlot slot in Items) {
                if (!FoundIncompatibleSlots.Contains(slot)) {
                    slot.AdjustFrameColor(0);
                }
            }
        }
        if (FoundIncompatibleSlots.Count > 0) {
            return false;
        }
        return true;
    }

    public void CheckIfCharacterHasDuplicateUniqueEffects() {
        if (CurrentCharacter != null && CurrentCharacter.DoesCharacterHaveDuplicateSpecialEffects()) {
            DuplicateEffectWarning.SetActive(true);
        } else {
            DuplicateEffectWarning.SetActive(false);
        }
    }

    public void EnableSkillRemovalMode() {
        AudioManager.instance.PlayEffect("UI_Click");
        ToggleSkillRemovalMode(true);
    }

    /// <summary>
    /// Applies only to the regular skill slots. The racial skill slot is not affected.
    /// </summary>
    public void ToggleSkillRemovalMode(bool Toggle) {
        foreach (CharDetailsUI_Skill slot in Skills) {
            slot.ToggleRemovalMode(Toggle);
        }
    }

    public void ToggleRenamingField() {
        AudioManager.instance.PlayEffect("UI_Click");
        // The field is reloaded with the current name on every toggle, so text from an earlier
        // unfinished edit is thrown away.
        RenamingField.text = CurrentCharacter?.CharName;
        RenamingField.gameObject.SetActive(!RenamingField.gameObject.activeSelf);
    }

    public void RenameCharacter() {
        string newname = RenamingField.text;
        // An empty entry leaves the name unchanged. Afterwards the field is toggled, and
        // CloseGearMenu hides it whatever the toggle did.
        if (CurrentCharacter != null && newname != "") {
            CurrentCharacter.CharName = newname;
            UpdateNameRaceDetails();
            
        }
        ToggleRenamingField();
        CloseGearMenu();
    }

    public void ToggleRetireConfirmationDialog() {
        AudioManager.instance.PlayEffect("UI_Click");
        ConfirmDialog.SetActive(!ConfirmDialog.activeSelf);
    }

    public void FireCharacter() {
        AudioManager.instance.PlayEffect("RetireCharacter");
        AudioManager.instance.PlayEffect("Sell");
        // The selling particles are requested while the character is still in the team or roster,
        // before it is removed on the next line. After that come the visual refresh, hiding the
        // level-up window if it is open, and closing all tooltips.
        PlayerProgressUI.instance.PlaySellingParticlesOnCharacterSlot(CurrentCharacter);
        ProgressManager.instance.RemoveFromPlayerTeamOrRoster(CurrentCharacter, true);
        CloseGearMenu();
        PlayerProgressUI.instance.UpdateProgressVisuals();
        if (CharacterLevelUpRewardScript.instance.LevelUpRewardWindow.activeSelf) {
            CharacterLevelUpRewardScript.instance.HideLevelUpWindow();
        }
        TooltipManager.instance.ForceCloseAllTooltips();
    }

    public void HandleLevelUp() {
        AudioManager.instance.PlayEffect("UI_Click");
        PlayerProgressUI.instance.HandleLevelUpForCharacter(CurrentCharacter);
    }

    public void ShowEquipmentVisualization(int ItemSlot) {
        // An empty slot does nothing because of the null-conditional. ItemSlot must be 0 to 3.
        Items[ItemSlot].Contains?.ActivateOnEquipVisualization();
    }
}
