/*
 * Text option for a map event. A click hands the option to MapEventManager. On hover, the manager
 * is asked for tooltip text by ChoiceID, and the text is shown in the shared Extras tooltip.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapEventTextChoice : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    bool MouseIsOverThis;
    public int ChoiceID;
    
    public TextMeshProUGUI text;
    public Button ThisButton;

    public void ThisWasChosen()
    {
        MapEventManager.instance.ChooseThisTextOption(this);
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        // An empty string from the manager means this option has no tooltip, so nothing opens.
        string tooltipize = MapEventManager.instance.GetTooltipForOption(ChoiceID);

        if (tooltipize != "")
        {
            TooltipManager.instance.Extras.InitializeSpecialTooltip("", 0, null, tooltipize);
            // The tooltip is anchored 5.3 world units to the right of the button and docked left.
            TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position + new Vector3(5.3f,0,0), false, 1, 1, false, true, false, false, false, new List<TooltipSpecialInstructions>() { TooltipSpecialInstructions.DockLeft});
            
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
        return gameObject;
    }
}
