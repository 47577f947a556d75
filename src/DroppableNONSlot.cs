/*
 * Accepts drops of DragDrop objects onto a slot that is not an item slot and passes the dragged
 * object's slot ID together with this SlotID to ProgressManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Steamworks;


public class DroppableNONSlot : MonoBehaviour, IDropHandler
{
    public int SlotID;
    public bool PreventDroppingOnSlot;

    //This function is called when the mouse cursor stops dragging
    public void OnDrop(PointerEventData eventData)
    {
        if (PreventDroppingOnSlot)
        {
            return;
        }

        DragDrop DroppedItem = eventData.pointerDrag.GetComponent<DragDrop>();
        int SlotType = DroppedItem.CurrentObjectType;

        // Types 0 to 2 go to equipping, type 10 swaps the characters in the two slots, and any
        // other type is ignored.
        if (SlotType <= 2)
        {
            ProgressManager.instance.TryToEquipThisTypeOfItemForOwnerOfSlot(DroppedItem.ParentSlot.SlotID, SlotID, SlotType);
            return;
        }

        if (SlotType == 10)
        {
            ProgressManager.instance.SwitchCharactersInSlots(DroppedItem.ParentSlot.SlotID, SlotID);
        }

    }

}
