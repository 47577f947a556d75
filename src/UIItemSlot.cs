/*
 * Shows an item in a slot. When the item grants a skill, the slot shows that skill's icon and
 * cooldown instead, and sets whether the button can be pressed. UpdateItemSlot fills the slot and
 * hides it for a null item. Hovering opens a tooltip for the skill or the item, plus a skill range
 * preview, and leaving closes them. The border highlight uses a per-slot copy of the material,
 * created in Start or on the first highlight. Its _AddColorFade value is either set directly or
 * tweened with DOTween.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class UIItemSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener, IHighlightable
{
    public Image ItemImage;
    public Image Border;
    public Button UsableItemButton;
    public Item CurrentItem;
    public TextMeshProUGUI Cooldown;

    private bool MouseIsOverThis;

    /// <summary>
    /// Per-instance copy of the border material, so highlighting one slot doesn't change other
    /// slots that share the original.
    /// </summary>
    private Material BorderMaterial;
    /// <summary>
    /// Cached shader property ID for _AddColorFade, filled in InitializeMaterial.
    /// </summary>
    private int AddColorFade;
    public List<TooltipSpecialInstructions> TooltipSpecialRules = new List<TooltipSpecialInstructions>();

    void Start()
    {
        // ToggleHightlight may already have built the material before Start runs, so it is created
        // only once.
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

    public void UpdateItemSlot(Item item, bool IncludeSkillConsiderations = true)
    {
        // A null item hides the whole slot and leaves CurrentItem as it was.
        if (item == null)
        {
            this.gameObject.SetActive(false);
            return;
        }
        else
        {
            this.gameObject.SetActive(true);
        }
        CurrentItem = item;
        // When false, skill state is ignored and only the item icon is set; the cooldown text and
        // button state are left unchanged.
        if (IncludeSkillConsiderations)
        {
            if (item.GivesSkill != null)
            {
                //if we have a skill, we replace the images of the item with the skills

                ItemImage.sprite = item.GivesSkill.Icon;
                int cooldown = item.GivesSkill.CurrentCooldown;

                if (cooldown > 0)
                {
                    Cooldown.SetText(cooldown.ToString());
                }
                else
                {
                    Cooldown.SetText("");
                }

                // The checks run in order, and the first one that matches disables the button:
                // cooldown, no charges left this battle, no uses left, then too few charges for a
                // skill that needs several. For example, UsableAtXCharges 3 with
                // ChargesPerBattleLeft 2 disables it.
                if (cooldown > 0)
                {
                    UsableItemButton.interactable = false;
                }
                else if (item.GivesSkill.ChargesPerBattleLeft == 0)
                {
                    UsableItemButton.interactable = false;
                }
                else if (!item.GivesSkill.DoesThisSkillHaveUsesLeft())
                {
                    UsableItemButton.interactable = false;
                }
                else if (item.GivesSkill.UsableAtXCharges > 1 && item.GivesSkill.ChargesPerBattleLeft < item.GivesSkill.UsableAtXCharges)
                {
                    UsableItemButton.interactable = false;
                }
                else
                {
                    if (GlobalVariables.ItemSkillsCostMana)
                    {
                        int manaCost = item.GivesSkill.GetManaCost();
                        // The ?. operator makes the right side a nullable int. With no unit
                        // holding the turn, the comparison is false, so the button is enabled.
                        if (manaCost > TurnHandler.instance.UnitWithTurn?.CharacterDetails.CurrentMP)
                        {
                            UsableItemButton.interactable = false;
                        }
                        else
                        {
                            UsableItemButton.interactable = true;
                        }
                    }
                    else
                    {
                        UsableItemButton.interactable = true;
                    }
                }
            }
            else
            {
                // Items without a skill show no cooldown and their button can't be pressed.
                Cooldown.SetText("");
                UsableItemButton.interactable = false;
                ItemImage.sprite = item.Icon;
            }
        }
        else
        {
            ItemImage.sprite = item.Icon;
        }

    }

    public void ToggleThisItemSkillActivation()
    {
        //only used for items with skills. they can be targeted in combat if there is no cooldown
        if (CurrentItem.GivesSkill == null)
        {
            return;
        }

        SkillController.instance.ToggleActivationForSkill(CurrentItem.GivesSkill, this);
    }

    public void ToggleHightlight(bool toggle)
    {
        // Highlighting can arrive before Start, so the material is created here on demand.
        if(!BorderMaterial)
        {
            InitializeMaterial();
        }

        if(toggle)
        {
            // Item slots highlight at full strength 1, unlike the skill button's 0.35.
            BorderMaterial.SetFloat(AddColorFade, 1f);
        }
        else
        {
            BorderMaterial.SetFloat(AddColorFade, 0f);
        }
    }

    public void FlashHighlight()
    {
        // Ramps the fade to 1 over 0.1s, holds for 0.55s, then fades to 0 over 0.5s, about 1.15s
        // in total. It needs Start or ToggleHightlight to have run first, since it uses
        // BorderMaterial without creating it.
        DOTween.Sequence().Append(BorderMaterial.DOFloat(1f, AddColorFade, 0.1f)).AppendInterval(0.55f).Append(BorderMaterial.DOFloat(0, AddColorFade, 0.5f));
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        // A skill-granting item shows the skill's tooltip and range preview; other items show the
        // item tooltip with no preview.
        if(CurrentItem && CurrentItem.GivesSkill)
        {
            SkillController.instance.ShowPreviewRangeForSkill(CurrentItem.GivesSkill);
            TooltipManager.instance.ShowTooltip(this, CurrentItem.GivesSkill, this.transform.position, false, 1f, 1f, false, true, false, false, false, TooltipSpecialRules);
        }
        else
        {
            TooltipManager.instance.ShowTooltip(this, CurrentItem, this.transform.position, false, 1f, 1f, false, true, false, false, false, TooltipSpecialRules);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        // Closes the hover tooltip and cancels any range preview started on enter.
        TooltipManager.instance.CloseUnfocusedTooltips();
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

    private void OnDisable()
    {
        // Disabling clears this slot's tooltips so none outlive it.
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
