/*
 * Shows one skill as an icon slot on a character details panel, greys it out when the skill can't
 * be used right now, and lets the player forget the skill by clicking it while removal mode is on.
 * UpdateSlot reads the skill and the panel's current character to pick the look, and hovering
 * opens the skill tooltip through TooltipManager. A click in removal mode makes the character
 * forget the skill, then refreshes the panel's skills and closes this slot's tooltip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;


public class CharDetailsUI_Skill : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ITooltipOpener
{
    public CharDetailsUI ParentDetails;
    bool MouseIsOverThis = false;

    Skill CurrentSkill;
    public Image SkillImage;
    public Image RemovalSymbol;
    public bool RemovalModeOn = false;
    public TextMeshProUGUI CooldownText;
    public bool ThisIsTooltip;
    public List<TooltipSpecialInstructions> TooltipSpecialRules;


    /// <summary>
    /// For a non-null skill this reads ParentDetails.CurrentCharacter for the mana check, so the
    /// parent panel must already hold a character.
    /// </summary>
    public void UpdateSlot(Skill skill)
    {
        CurrentSkill = skill;
        if (CurrentSkill != null)
        {
            SkillImage.sprite = skill.Icon;

            // Cooldown is checked first, so a skill on cooldown shows its cooldown number even if
            // it also lacks charges or mana. Every later grey case clears the text instead.
            if (skill.CurrentCooldown > 0)
            {
                CooldownText.SetText(skill.CurrentCooldown.ToString());
                SkillImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            }
            else
            {
                if (skill.ChargesPerBattleLeft == 0)
                {
                    CooldownText.SetText("");
                    SkillImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                }
                else if (!skill.DoesThisSkillHaveUsesLeft())
                {
                    CooldownText.SetText("");
                    SkillImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                }
                else if (skill.UsableAtXCharges > 1 && skill.ChargesPerBattleLeft < skill.UsableAtXCharges)
                {
                    CooldownText.SetText("");
                    SkillImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                }
                else if (ParentDetails.CurrentCharacter.CurrentMP < skill.GetManaCost())
                {
                    CooldownText.SetText("");
                    SkillImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                }
                else
                {
                    CooldownText.SetText("");
                    SkillImage.color = Color.white;
                }

            }

            // Every refresh of a non-null skill switches removal mode off for this slot.
            ToggleRemovalMode(false);

            gameObject.SetActive(true);
            return;
        }

        gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;
        if (CurrentSkill != null)
        {
            TooltipManager.instance.ShowTooltip(this, CurrentSkill, transform.position, false, 1, 1, ThisIsTooltip, true, false, false, false, TooltipSpecialRules);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject()
    {
        return this.gameObject;
    }

    /// <summary>
    /// Does nothing unless removal mode is on and the panel has a character.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (RemovalModeOn && ParentDetails.CurrentCharacter != null)
        {
            AudioManager.instance.PlayEffect("ForgetSkill");
            ParentDetails.CurrentCharacter.ForgetSkill(CurrentSkill);
            ParentDetails.UpdateSkills();
            ParentDetails.CloseGearMenu();
            TooltipManager.instance.CloseTooltipsFromThisOpener(this);
            // When the global forget-skill mode is active, a single removal toggles it for all
            // slots through PlayerProgressUI.
            if (PlayerProgressUI.instance.ForgetSkillModeActive)
            {
                PlayerProgressUI.instance.ToggleSkillRemovalModeForAll();
            }
        }

    }

    /// <summary>
    /// Without a RemovalSymbol assigned, the call changes nothing, including RemovalModeOn, so such
    /// a slot never enters removal mode through this method.
    /// </summary>
    public void ToggleRemovalMode(bool Toggle)
    {
        if (RemovalSymbol)
        {
            if (Toggle)
            {
                RemovalModeOn = true;
                RemovalSymbol.gameObject.SetActive(true);
            }
            else
            {
                RemovalModeOn = false;
                RemovalSymbol.gameObject.SetActive(false);
            }
        }
    }

    private void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
