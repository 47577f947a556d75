/*
 * One choice button on a level-up reward screen. A click passes ChoiseID to
 * CharacterLevelUpRewardScript, and hovering opens the assigned tooltip through TooltipManager
 * with this component as its opener. Tooltips from this opener are closed on click and when the
 * object is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class LevelupReward : MonoBehaviour, ITooltipOpener, IPointerEnterHandler, IPointerExitHandler
{
    public int ChoiseID;

    public Button ThisButton;
    public Image SkillImage;
    public Image Symbol;
    public Image Border;
    public TextMeshProUGUI RewardText;
    public TextMeshProUGUI SkillText;

    public ITooltippable ThisTooltip;
    public bool MouseIsOverThis;

    public ButtonAnimation ButtonAnimation;

    public void ToggleButtonInteractable(bool toggle)
    {
        ThisButton.interactable = toggle;
    }





    public bool IsMouseOverThis() { return MouseIsOverThis; }
    public GameObject ReturnOwnerObject() { return gameObject; }



    //OBJET POINTERZZZ
    #region ObjetPointerTime
    public void ThisWasClicked()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
        CharacterLevelUpRewardScript.instance.PickThisReward(ChoiseID);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        // With no tooltip assigned, hovering still sets MouseIsOverThis but opens nothing.
        if (ThisTooltip != null)
            TooltipManager.instance.ShowTooltip(this, ThisTooltip, transform.position);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        // Leaving closes every unfocused tooltip, not only the ones this opener created.
        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    private void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
    #endregion
}
