/*
 * Opens the shared Extras tooltip for a small icon while the pointer is over it, keyed by the icon
 * type's enum name and the stored value. Leaving closes unfocused tooltips, and disabling closes
 * tooltips opened by this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TooltipIconLink : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    /// <summary>
    /// The tooltip manager reads this through IsMouseOverThis.
    /// </summary>
    private bool MouseIsOverThis;

    public TooltipMiniIconType icontype;
    public int value;
    public Image Icon;
    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject()
    {
        return gameObject;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;
        TooltipManager.instance.Extras.InitializeSpecialTooltip(icontype.ToString(), value);
        TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position, false, 1f, 1f, true);

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    private void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
