/*
 * Shows one unlockable as an icon and opens a tooltip while the pointer is over it. A slot holds
 * either an ITooltippable, set through InitializeWithTooltip or DEBUG_GiveSkill, or a plain
 * special text string. When the text is non-empty it takes precedence on hover. Leaving the slot
 * closes unfocused tooltips, and disabling it closes every tooltip it opened through
 * TooltipManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using UnityEngine.EventSystems;

public class UnlockableVisual : MonoBehaviour, IPointerEnterHandler, ITooltipOpener, IPointerExitHandler
{
    public Image UnlockableImage;

    bool MouseIsOverThis;
    ITooltippable CurrentTooltip;
    /// <summary>
    /// Non-empty means hovering shows this text through the TooltipManager's shared Extras tooltip
    /// instead of CurrentTooltip.
    /// </summary>
    string SpecialTooltip;

    /// <summary>
    /// This is called from the DEBUG only, to add a reward to a slot
    /// </summary>
    public void DEBUG_GiveSkill(Skill skill)
    {
        UnlockableImage.sprite = skill.Icon;
        CurrentTooltip = skill;
        SpecialTooltip = "";
    }

    /// <summary>
    /// This is called from the DEBUG only, to add a reward to a slot
    /// </summary>
    public void DEBUG_GiveSpecial(string testing)
    {
        UnlockableImage.sprite = null;
        // CurrentTooltip is not cleared here; it is simply ignored on hover while this string is
        // non-empty.
        SpecialTooltip = testing;
    }

    public void InitializeWithTooltip(ITooltippable tooltip, bool Perk=false)
    {
        // Items supply their sprite through their Icon property; every other tooltippable supplies
        // it through GetImage.
        if(tooltip is Item)
        {
            UnlockableImage.sprite = (tooltip as Item).Icon;
        }   
        else
        {
            UnlockableImage.sprite = tooltip.GetImage();
        }
        
        CurrentTooltip = tooltip;
        SpecialTooltip = "";

        // Perks are drawn at 0.78 scale with a yellow-green tint.
        if(Perk)
        {
            AdjustImageColorAndScale(0.78f, new Color(0.76f,1f,0f,1f));
        }
    }

    public void AdjustImageColorAndScale(float newsize, Color newcolor)
    {
        // The z scale is kept, so only the visible 2D size changes.
        UnlockableImage.transform.localScale = new Vector3(newsize,newsize,UnlockableImage.transform.localScale.z);
        UnlockableImage.color = newcolor;
    }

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

        // The special text is loaded into the shared Extras tooltip first, then that tooltip is
        // shown at this slot's position.
        if(SpecialTooltip != "")
        {
            TooltipManager.instance.Extras.InitializeSpecialTooltip("",0,null,SpecialTooltip);
            TooltipManager.instance.ShowTooltip(this,TooltipManager.instance.Extras,transform.position,false);
        }
        else
        {
            if(CurrentTooltip != null)
            {
                TooltipManager.instance.ShowTooltip(this,CurrentTooltip,transform.position,false);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;

        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    private void OnDisable()
    {
        // Closes anything this slot opened, so a tooltip does not stay on screen after its slot is
        // hidden.
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }

}
