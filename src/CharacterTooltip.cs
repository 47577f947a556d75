/*
 * Makes a character details panel act as a tooltip that holds tooltip openers of its own. Start
 * collects several openers from the CharDetailsUI on the same object: each skill, perk and item
 * slot, the racial skill, the TooltippableStat on the parent of each of the twelve stat texts, and
 * the XPTooltip on the name text. Pointer events keep MouseIsOverThis up to date for the
 * ITooltipOpener interface, and leaving the panel asks TooltipManager to close unfocused tooltips.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CharacterTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener {

    public bool MouseIsOverThis = false;

    /// <summary>
    /// Filled once in Start and never cleared here. Calling Start again would add duplicates.
    /// </summary>
    public List<ITooltipOpener> TooltipOpenersInThisTooltip = new List<ITooltipOpener>();
    private void Start() {
        CharDetailsUI charDetailsUI = GetComponent<CharDetailsUI>();
        foreach (CharDetailsUI_Skill skillslot in charDetailsUI.Skills) {
            TooltipOpenersInThisTooltip.Add(skillslot);
        }
        TooltipOpenersInThisTooltip.Add(charDetailsUI.RacialSkill);
        foreach (CharDetailsUI_Perk perkslot in charDetailsUI.Perks) {
            TooltipOpenersInThisTooltip.Add(perkslot);
        }
        foreach (DragDropSlot itemslot in charDetailsUI.Items) {
            TooltipOpenersInThisTooltip.Add(itemslot);
        }
        // Each stat's tooltip component lives on the parent of its text, not on the text itself.
        // The current/max HP and MP texts are not collected.
        TooltipOpenersInThisTooltip.Add(charDetailsUI.STR.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.AGI.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.WIS.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.VIT.transform.parent.GetComponent<TooltippableStat>());

        TooltipOpenersInThisTooltip.Add(charDetailsUI.PDMG.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.KB.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.AP.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.CRIT.transform.parent.GetComponent<TooltippableStat>());

        TooltipOpenersInThisTooltip.Add(charDetailsUI.MP_2nd.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.MDMG.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.HP_2nd.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.PROT.transform.parent.GetComponent<TooltippableStat>());
        TooltipOpenersInThisTooltip.Add(charDetailsUI.NameRace.GetComponent<XPTooltip>());


    }

    public bool IsMouseOverThis() {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject() {
        return gameObject;
    }
    public void OnPointerEnter(PointerEventData eventData) {
        MouseIsOverThis = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    /// <summary>
    /// Disabling the panel closes any tooltips it opened.
    /// </summary>
    private void OnDisable() {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
