/*
 * Shows a localized tooltip with this element's AI level while the pointer hovers over it, and
 * closes it on exit or when the object is disabled. The element passes itself as the tooltip
 * opener, which lets the manager read its hover flag and close its tooltips as a group.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

public class AI_INT_Tooltip : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, ITooltipOpener
{
    private bool MouseIsOverThis;

    public bool ThisBelongsToCharacterTooltip;

    public int CurrentAI_Level;

    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject()
    {
        return base.gameObject;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;
        // The translated text's <NUMBER> placeholder is replaced with CurrentAI_Level, so a level
        // of 3 puts "3" in its place.
        string translation = LocalizationManager.GetTranslation("GENERAL/AI_INT").Replace("<NUMBER>", CurrentAI_Level.ToString());
        TooltipManager.instance.Extras.InitializeSpecialTooltip("", 0, null, translation);
        TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, base.transform.position, false, 1f, 1f, ThisBelongsToCharacterTooltip, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    private void OnDisable()
    {
        // Closes any tooltip opened by this element so none stay open after it is hidden.
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
