/*
 * Shows one character's portrait in a preview slot and opens a character tooltip on hover.
 * InitializeSlot gives the slot its own material, tints it for the character, and colors the
 * background by the character's team. The pointer handlers and the ITooltipOpener members let the
 * tooltip manager track and close tooltips tied to this slot.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PreviewUnitSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    public Character ContainedCharacter;

    public Image CharSprite;
    public Image CharBackground;
    public Image Frame;

    private bool MouseIsOverThis;

    public List<TooltipSpecialInstructions> TooltipSpecialRules;
    public void InitializeSlot(Character c, int team)
    {
        // Copying the material keeps this slot's color adjustment from changing other images that
        // share the original.
        CharSprite.material = Instantiate(CharSprite.material);
        ContainedCharacter = c;
        if(c != null)
        {
            CharacterColorCustomizer.instance.AdjustColor(CharSprite.material, c);
        }
        CharSprite.sprite = c.Portrait;
        Frame.color = Color.white;
        CharBackground.color = GlobalCharacterData.instance.GetCharacterPortraitTeamColor(c.Team);
    }
    public void AdjustFrameColor(Color color)
    {
        Frame.color = color;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        TooltipManager.instance.ShowCharacterTooltip(this, ContainedCharacter, transform.position, 1, null, false, false, false, TooltipSpecialRules);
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
    /// <summary>
    /// Closes any tooltip opened from this slot once the slot is hidden.
    /// </summary>
    void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }

}
