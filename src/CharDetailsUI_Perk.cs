/*
 * Shows one perk as an icon slot on a character details panel and opens that perk's tooltip on
 * hover. UpdateSlot fills or hides the slot. Pointer enter and exit open and close the tooltip
 * through the TooltipManager singleton, and OnDisable closes any tooltip this slot opened.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class CharDetailsUI_Perk : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    public CharDetailsUI ParentDetails;
    bool MouseIsOverThis = false;

    Perk CurrentPerk;
    public Image PerkImage;
    public bool ThisIsTooltip;
    public List<TooltipSpecialInstructions> TooltipSpecialRules;


    /// <summary>
    /// A null perk deactivates the slot, which makes Unity call OnDisable and close its tooltips. A
    /// non-null perk sets the icon and tint and activates the slot.
    /// </summary>
    public void UpdateSlot(Perk perk)
    {
        CurrentPerk = perk;
        if (CurrentPerk != null)
        {
            PerkImage.sprite = perk.Icon;
            // One tint is used when OverrideColorToRed is set and another otherwise;
            // DebugContentPanelFiller.FillPerks uses the same pair.
            if (perk.OverrideColorToRed)
            {
                PerkImage.color = new Color(1, 0.31f, 0.31f, 1);
            }
            else
            {
                PerkImage.color = new Color(0.76f, 1, 0, 1);
            }


            gameObject.SetActive(true);
            return;
        }

        gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;
        if (CurrentPerk != null)
        {
            TooltipManager.instance.ShowTooltip(this, CurrentPerk, transform.position, false, 1, 1, ThisIsTooltip, true, false, false, false, TooltipSpecialRules);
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

    private void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }

}
