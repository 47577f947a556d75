/*
 * Shows an item's icon and, while the pointer is over it, opens that item's tooltip through
 * TooltipManager. The mouse-over flag and the owner object are given to the manager through
 * ITooltipOpener, and disabling the component closes any tooltips it opened.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CharDetailsUI_Item : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener {

    private bool MouseIsOverThis = false;
    private Item CurrentItem;
    public Image ItemImage;

    public void UpdateSlot(Item item) {
        CurrentItem = item;
        if (CurrentItem != null) {
            ItemImage.sprite = item.Icon;
            ItemImage.enabled = true;
        } else {
            ItemImage.enabled = false;
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        MouseIsOverThis = true;
        // An empty slot opens no tooltip, but leaving it still closes unfocused ones.
        if (CurrentItem != null) {
            TooltipManager.instance.ShowTooltip(this, CurrentItem, transform.position);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    public bool IsMouseOverThis() {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject() {
        return gameObject;
    }

    private void OnDisable() {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
