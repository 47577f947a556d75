/*
 * Shows the shared special-rule tooltip while the pointer is over this rule. Entering fills the
 * Extras tooltip with the description key and the rule's enum value as an int, leaving closes
 * unfocused tooltips, and disabling closes this opener's tooltips so none outlives it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class SpecialRuleUIVisual : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    public SpecialRule RuleType;
    public TextMeshProUGUI RuleText;
    public bool MouseIsOverThis;
    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;
        TooltipManager.instance.Extras.InitializeSpecialTooltip("SpecialRule_desc", (int)RuleType);
        TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position);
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
