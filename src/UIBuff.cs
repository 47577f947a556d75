/*
 * Shows one buff icon in the battle panel and opens its tooltip on hover. UpdateBuffSlot stores
 * the buff that OnPointerEnter hands to the tooltip manager; the hover flag and owner object are
 * reported through ITooltipOpener, and disabling the slot closes its tooltips, so a hidden slot
 * leaves none open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIBuff : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    public Image BuffVisual;

    private Buff CurrentBuff;
    private bool MouseIsOverThis;

    public void UpdateBuffSlot(Buff buff)
    {
        CurrentBuff = buff;

        BuffVisual.sprite = buff.Icon;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        if (!CurrentBuff)
        {
            return;
        }

        TooltipManager.instance.ShowTooltip(this, CurrentBuff, transform.position, false, 1f, 1f, false, true, false, false, false);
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
        return gameObject;
    }

    private void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
