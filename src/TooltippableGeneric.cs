/*
 * Opens a tooltip described by a type string, an ID and optional override text when the pointer
 * enters this object, and closes it on exit or disable. The three values are written into the
 * tooltip manager's shared Extras tooltip, which is then shown at this object's position with
 * TooltipInstructions passed along.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;
using I2.Loc;

public class TooltippableGeneric : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    private bool MouseIsOverThis;

    public string type;
    public int ID;
    public List<TooltipSpecialInstructions> TooltipInstructions = new List<TooltipSpecialInstructions>();
    
    public string overridetext;

    public bool UseScreenPosition;
	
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
        
        // Extras is shared by every opener, so each hover rewrites its content before showing it.
        TooltipManager.instance.Extras.InitializeSpecialTooltip(type, ID, null, overridetext);
                
        TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position,
                                            UsingScreenPosition: UseScreenPosition, BlockRaycast: true,
                                            SpecialInstructions: TooltipInstructions);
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
