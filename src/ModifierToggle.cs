/*
 * Shows a run modifier's description as a tooltip while the pointer hovers this toggle. On pointer
 * enter it fills TooltipManager's Extras tooltip and shows it at this transform; on exit it closes
 * unfocused tooltips. The tooltip system can query the hover state and the owner object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SocialPlatforms;
using UnityEngine.EventSystems;

public class ModifierToggle : MonoBehaviour, ITooltipOpener, IPointerEnterHandler, IPointerExitHandler
{
    public RunModifier ThisModifier;
    public Toggle UIToggle;
    public Image CompletionTrophy; 
    [Space]
    public TextMeshProUGUI Text;


    /// <summary>
    /// Set true on pointer enter and false on exit; exposed through IsMouseOverThis.
    /// </summary>
    bool MouseIsOverThis;

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        TooltipManager.instance.Extras.InitializeSpecialTooltip("", 0, null, ProgressManager.instance.GetDescriptionForRunModifier(ThisModifier, true));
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
        return this.gameObject;
    }
}
