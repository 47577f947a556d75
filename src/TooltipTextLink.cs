/*
 * Shows a tooltip while the pointer is over a piece of text, and asks the tooltip manager to close
 * it when the pointer leaves or the object is disabled. When a skill is assigned, its special
 * description is written into the manager's shared Extras tooltip. Otherwise the assigned
 * tooltippable is shown directly, and nothing opens if neither is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;
using I2.Loc;

public class TooltipTextLink : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    private bool MouseIsOverThis;
    public ITooltippable LinkToTooltip;
    public TextMeshProUGUI text;
    RectTransform RectangleOfThisText;
    
    public Skill ShowSkillStats;
    

    void Start()
    {
        // Cached here and read on every pointer enter to place the tooltip.
        RectangleOfThisText = GetComponent<RectTransform>();
    }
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

        if(ShowSkillStats != null)
        {
            TooltipManager.instance.Extras.InitializeSpecialTooltip("SkillValues", 0, null, ShowSkillStats.GetSpecialDescription());
            
            // The anchor sits half the text's width to the right and one full height below its
            // position, so a 200 by 40 rect gives an offset of (100, -40, 0).
            TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position + new Vector3(RectangleOfThisText.rect.width*.5f,-RectangleOfThisText.rect.height,0),
                                                ShowImage: true, pivotMultiplier: .95f,
                                                UsingScreenPosition: true, BlockRaycast: true);
        }
        
        else
        {
            if(LinkToTooltip != null) TooltipManager.instance.ShowTooltip(this, LinkToTooltip, transform.position + new Vector3(RectangleOfThisText.rect.width*.5f,-RectangleOfThisText.rect.height,0),
                                                                          ShowImage: true,
                                                                          UsingScreenPosition: true, BlockRaycast: true);
        }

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
