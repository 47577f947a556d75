/*
 * Opens a character tooltip that lists the character's active buffs, either on hover or, when
 * ClickToOpen is set, on click. Pointer enter and exit keep MouseIsOverThis current, and
 * IsMouseOverThis exposes it. Leaving the object or disabling it asks TooltipManager to close
 * tooltips.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


public class UICharacterOpener : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener, IPointerClickHandler
{
    public Character CurrentCharacter;

    public bool ClickToOpen;

    public bool MouseIsOverThis;

    public List<TooltipSpecialInstructions> TooltipSpecialRules = new List<TooltipSpecialInstructions>();

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        // The hover flag is set before this return, so click-to-open characters still report hover
        // state.
        if (ClickToOpen)
        {
            return;
        }

        List<ITooltippable> thingToToolTip = new List<ITooltippable>();
        // Buffs are gathered only when both the character and its unit exist; otherwise an empty
        // list is passed.
        if (CurrentCharacter && CurrentCharacter.ThisUnit)
        {
            foreach (Buff b in CurrentCharacter.ThisUnit.ActiveBuffs)
            {
                thingToToolTip.Add(b);
            }
        }

        TooltipManager.instance.ShowCharacterTooltip(this, CurrentCharacter, this.transform.position, 1f, thingToToolTip, false, false, false, TooltipSpecialRules);
    }

    

    public void OnPointerClick(PointerEventData eventData)
    {
        // In hover mode clicks do nothing, so hover and click never both open the tooltip.
        if (!ClickToOpen)
            return;

        List<ITooltippable> thingToToolTip = new List<ITooltippable>();
        if (CurrentCharacter && CurrentCharacter.ThisUnit)
        {
            foreach (Buff b in CurrentCharacter.ThisUnit.ActiveBuffs)
            {
                thingToToolTip.Add(b);
            }
        }

        TooltipManager.instance.ShowCharacterTooltip(this, CurrentCharacter, this.transform.position, 1f, thingToToolTip, false, false, false, TooltipSpecialRules);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        // Exit goes through CloseUnfocusedTooltips, not the per-opener close used in OnDisable.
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
        // Disabling clears the tooltips tied to this opener, so none of them outlive the hidden
        // object.
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
