/*
 * Shows the icon of one perk, skill or item on the promo panel and opens its tooltip on hover.
 * Only the first assigned field is used, checked in the order perk, skill, item. It answers the
 * tooltip manager's hover and owner queries through ITooltipOpener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PromoContentButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    bool MouseIsOverThis;

    public Perk ContainsPerk;
    public Skill ContainsSkill;
    public Item ContainsItem;

    public Image ContentImage;

    public List<TooltipSpecialInstructions> TooltipSpecialRules;

    public void InitializeImage()
    {
        if (ContainsPerk)
        {
            ContentImage.sprite = ContainsPerk.Icon;
            // Perk icons are tinted; skill icons are instead enlarged by 1.35.
            ContentImage.color = new Color(.76f, 1f, 0f, 1f);
        }
        else if (ContainsSkill)
        {
            ContentImage.sprite = ContainsSkill.Icon;
            ContentImage.transform.localScale = new Vector3(1.35f, 1.35f, 1.35f);
        }
        else if (ContainsItem)
        {
            ContentImage.sprite = ContainsItem.Icon;

            // Tooltips get an initialized copy of the item rather than the assigned asset. The
            // copy replaces ContainsItem, so this step must run only once per button.
            Item NewItem = Instantiate(ContainsItem);
            NewItem.InitializeItem(0, false);
            ContainsItem = NewItem;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        if (ContainsPerk)
        {
            TooltipManager.instance.ShowTooltip(this, ContainsPerk, transform.position, 
                false, 1, 1, false, true, false, false, false, TooltipSpecialRules);
        }
        else if (ContainsSkill)
        {
            TooltipManager.instance.ShowTooltip(this, ContainsSkill, transform.position,
                false, 1, 1, false, true, false, false, false, TooltipSpecialRules);
        }
        else if (ContainsItem)
        {
            TooltipManager.instance.ShowTooltip(this, ContainsItem, transform.position,
                false, 1, 1, false, true, false, false, false, TooltipSpecialRules);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        // Leaving the button closes only the tooltips that are not focused.
        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject()
    {
        return gameObject;
    }
}
