/*
 * Shows a description of one stat of the character currently displayed by the parent CharDetailsUI
 * when the pointer enters. The text passes through the manager's shared Extras tooltip. Pointer
 * exit and disable close the tooltip in the same way as the other openers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

public class TooltippableStat : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    private bool MouseIsOverThis;

    public bool ThisBelongsToCharacterTooltip;
    public CharDetailsUI ParentCharDetailsUI;
    public StatTypes stat;

	
    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject()
    {
        return this.gameObject;
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;
        
        // The hover flag is already set before this early return, so IsMouseOverThis reports true
        // even when no tooltip opens.
        if(ParentCharDetailsUI == null || ParentCharDetailsUI.CurrentCharacter == null) return;
        
        TooltipManager.instance.Extras.InitializeSpecialTooltip("", 0, null, ParentCharDetailsUI.CurrentCharacter.GetStatDescription(stat, true, true));
        
        TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position,
                                            UsingScreenPosition: ThisBelongsToCharacterTooltip, BlockRaycast: true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
    }
    
    void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }

}
