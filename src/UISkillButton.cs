/*
 * Shows one skill as a button with its icon, translated name, cooldown text and whether it can be
 * pressed. UpdateButtonForSkill first closes this button's tooltips, then either hides the button
 * for a null skill or fills it in. A skill on cooldown is always disabled. Hovering shows the
 * skill tooltip and range preview, and ToggleThisSkillActivation passes the skill to
 * SkillController. The border highlight uses a per-button material copy that is created on first
 * need.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SkillController;

public class UISkillButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener, IHighlightable
{
    public Skill CurrentSkill;
    public Button ThisButton;
    public TextMeshProUGUI Cooldown;
    public TextMeshProUGUI DebugName;
    public Image SkillIcon;

    public Image Border;
    private Material BorderMaterial;
    private int AddColorFade;
    private bool MouseIsOverThis;

    public List<TooltipSpecialInstructions> TooltipSpecialRules = new List<TooltipSpecialInstructions>();

    

    void Start()
    {
        // UpdateButtonForSkill calls ToggleHightlight, which may have built the material already.
        if(!BorderMaterial)
        {
            InitializeMaterial();
        }
    }

    private void InitializeMaterial()
    {
        BorderMaterial = Instantiate(Border.material);
        Border.material = BorderMaterial;
        AddColorFade = Shader.PropertyToID("_AddColorFade");
        BorderMaterial.SetFloat(AddColorFade, 0f);
    }

    public void ToggleThisSkillActivation()
    {
        if (CurrentSkill == null)
        {
            return;
        }

        SkillController.instance.ToggleActivationForSkill(CurrentSkill, this);
    }

    public void UpdateButtonForSkill(Skill skill, bool DisableSkill = false)
    {
        // Tooltips for the previous skill are closed before the button is reused or hidden.
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);

        if (skill == null)
        {
            this.gameObject.SetActive(false);
            return;
        }
        else
        {
            this.gameObject.SetActive(true);
        }

        CurrentSkill = skill;
        SkillIcon.sprite = skill.Icon;

        DebugName.SetText(skill.GetTranslatedName());

        // A cooldown overrides the caller's DisableSkill. For example, CurrentCooldown 2 shows "2"
        // and disables the button even when DisableSkill was false.
        if(skill.CurrentCooldown > 0)
        {
            Cooldown.SetText(skill.CurrentCooldown.ToString());
            DisableSkill = true;
        }
        else
        {
            Cooldown.SetText("");
        }

        if(DisableSkill)
        {
            ThisButton.interactable = false;
        }
        else
        {
            ThisButton.interactable = true;
        }
        // Each refresh clears any highlight left over from the previous skill.
        ToggleHightlight(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        TooltipManager.instance.ShowTooltip(this, CurrentSkill, this.transform.position, false, 1f, 1f, false, true, false, false, false, TooltipSpecialRules);
        SkillController.instance.ShowPreviewRangeForSkill(CurrentSkill);
     
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
        // Undoes both the tooltip and the range preview opened on enter.
        SkillController.instance.CancelSkillRangePreview();
    }

    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject()
    {
        return this.gameObject;
    }

    public void ToggleHightlight(bool toggle)
    {
        if (!BorderMaterial)
        {
            InitializeMaterial();
        }

        if (toggle)
        {
            // The toggled highlight is partial at 0.35, while FlashHighlight still peaks at 1.
            BorderMaterial.SetFloat(AddColorFade, 0.35f);
        }
        else
        {
            BorderMaterial.SetFloat(AddColorFade, 0f);
        }
    }

    public void FlashHighlight()
    {
        // Same flash as the item slot, about 1.15s in total. It needs the material to exist
        // already, because it is not created here.
        DOTween.Sequence().Append(BorderMaterial.DOFloat(1f, AddColorFade, 0.1f)).AppendInterval(0.55f).Append(BorderMaterial.DOFloat(0, AddColorFade, 0.5f));
    }

    private void OnDisable()
    {
        // Disabling clears this button's tooltips so none outlive it.
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
