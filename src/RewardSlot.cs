/*
 * Displays one reward in a slot: an item, a character, gold, or discovery details for a choose-one
 * reward. InitializeSlot stores the reward, resets shader values and color left by earlier fades,
 * and picks a sprite. The pointer handlers show a tooltip and drive a shader highlight.
 * FadeGlowAnimation and FadeDissolveAnimation, run as coroutines by a caller, play an exit effect
 * and then deactivate the object, which lets OnDisable close tooltips and clear the highlight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

public class RewardSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    public bool MouseIsOverThis;
    public Item ContainsItem;
    public Character ContainsCharacter;
    public int GoldRewardAmount;
    public Image SlotImage;
    public RewardDetails DiscoverDetails;

    private int ShaderBrightnessID;
    private int ShaderGlowDissolveID;
    private int ExtraSelectionVisualID;

    /// <summary>
    /// Set by either fade and cleared only by InitializeSlot; while it is set, hovering does
    /// nothing.
    /// </summary>
    private bool Disappearing;
    void Start()
    {
        // Each slot gets its own material copy, so the brightness, dissolve and glow values
        // written here do not leak to other images that share the original.
        Material m = GetComponent<Image>().material;
        GetComponent<Image>().material = Instantiate(m);
        ShaderBrightnessID = Shader.PropertyToID("_Brightness");
        ShaderGlowDissolveID = Shader.PropertyToID("_DirectionalGlowFadeFade");
        ExtraSelectionVisualID = Shader.PropertyToID("_SineGlowFade");
    }
    public void InitializeSlot(Item item, Character character = null, RewardDetails Discovery = null, int GoldReward = 0)
    {
        // Resets brightness and dissolve to 1 and alpha to full, undoing what a previous fade
        // left, so the slot can be shown again.
        SlotImage.material.SetFloat(ShaderBrightnessID, 1);
        SlotImage.material.SetFloat(ShaderGlowDissolveID, 1);
        SlotImage.color = new Color(1, 1, 1, 1);
        Disappearing = false;
        ContainsItem = item;
        ContainsCharacter = character;
        GoldRewardAmount = GoldReward;
        DiscoverDetails = Discovery;


        // Activated first so the final else branch can turn it off again when there is nothing to
        // show.
        gameObject.SetActive(true);

        // Sprite precedence is discovery, then item, then character, then gold above zero; with
        // none of these the slot hides. A discovery type not listed below keeps whatever sprite
        // the slot already had.
        if(DiscoverDetails != null)
        {
            switch (DiscoverDetails.type)
            {
                case (RewardType.DiscoverableWeapon):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableWeaponSprite;
                    break;
                case (RewardType.DiscoverableArmor):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableArmorSprite;
                    break;
                case (RewardType.DiscoverableRelic):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableRelicSprite;
                    break;
                case (RewardType.DiscoverableSpellbook):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableSpellbookSprite;
                    break;
                case (RewardType.DiscoverableSpellbook_Physical):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableBookSprite_Physical;
                    break;
                case (RewardType.DiscoverableSpellbook_Magic):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableBookSprite_Magic;
                    break;
                case (RewardType.DiscoverableSpellbook_Support):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableBookSprite_Support;
                    break;
                case (RewardType.DiscoverableJewellery):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableJewellerySprite;
                    break;
                case (RewardType.DiscoverableBattleUsable):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableBattleUsable;
                    break;
                case (RewardType.DiscoverableCharacter):
                    SlotImage.sprite = GlobalMiscSprites.instance.DiscoverableCharacterSprite;
                    break;
            }
        }
        else if (item != null)
        {
            SlotImage.sprite = item.Icon;
        }
        else if (character != null)
        {
            SlotImage.sprite = character.Portrait;
        }
        else if (GoldReward > 0)
        {
            SlotImage.sprite = GlobalMiscSprites.instance.GoldCoins;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Returns before MouseIsOverThis is set, so a fading slot never reports the mouse over it.
        if (Disappearing)
        {
            return;
        }
        MouseIsOverThis = true;
        // With the image disabled, the mouse is still recorded as over the slot, but no highlight
        // or tooltip appears.
        if (!SlotImage.enabled)
        {
            return;
        }
        ToggleExtraSelectionVisuals(0.35f);
        // Tooltip precedence is item, character, gold, then discovery, which is not the sprite
        // order in InitializeSlot. A slot holding both an item and discovery details shows the
        // discovery sprite but the item tooltip.
        if (ContainsItem != null)
        {
            TooltipManager.instance.ShowTooltip(this, ContainsItem, transform.position, false, 1, 1, false, true, false, false, false, null, ContainsItem);
        }
        else if (ContainsCharacter != null)
        {
            TooltipManager.instance.ShowCharacterTooltip(this, ContainsCharacter, transform.position, 1, null, false, false, false, null);
        }
        else if (GoldRewardAmount > 0) //gold
        {
            // Gold reuses the manager's shared Extras tooltip, filled with a label, the amount and
            // the coin sprite before it is shown.
            TooltipManager.instance.Extras.InitializeSpecialTooltip("GOLD", GoldRewardAmount, SlotImage.sprite, "");
            TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position);
        }
        else if (DiscoverDetails != null)
        {
            string TypeString = "";
            // Maps the discovery type to a localization key suffix; all four spellbook variants
            // share "Skill".
            switch (DiscoverDetails.type)
            {
                case (RewardType.DiscoverableWeapon):
                    TypeString = "Weapon";
                    break;
                case (RewardType.DiscoverableArmor):
                    TypeString = "Armor";
                    break;
                case (RewardType.DiscoverableRelic):
                    TypeString = "Relic";
                    break;
                case (RewardType.DiscoverableJewellery):
                    TypeString = "Jewelry";
                    break;
                case (RewardType.DiscoverableBattleUsable):
                    TypeString = "Gadget";
                    break;
                case (RewardType.DiscoverableSpellbook):
                    TypeString = "Skill";
                    break;
                case (RewardType.DiscoverableSpellbook_Physical):
                    TypeString = "Skill";
                    break;
                case (RewardType.DiscoverableSpellbook_Magic):
                    TypeString = "Skill";
                    break;
                case (RewardType.DiscoverableSpellbook_Support):
                    TypeString = "Skill";
                    break;
                case (RewardType.DiscoverableCharacter):
                    TypeString = "Character";
                    break;
            }


            // Replaces <TYPE> in the localized UI/ChooseOne text with a rarity color tag and the
            // localized type name. The closing tag is appended after the replacement, so it lands
            // at the end of the whole sentence.
            TooltipManager.instance.Extras.InitializeSpecialTooltip("", 0, null, LocalizationManager.GetTranslation("UI/ChooseOne").Replace("<TYPE>", "<color=" + GlobalMiscInfo.instance.GetTextRarityColor(DiscoverDetails.rarity) + ">" + LocalizationManager.GetTranslation("UI/ChooseOne_" + TypeString)) + "</color>");
            TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position);
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
        ToggleExtraSelectionVisuals(0);
    }

    /// <summary>
    /// Only clears the hover highlight on the chosen slot; the tooltip is closed by the exit
    /// handler or OnDisable.
    /// </summary>
    public void ThisWasPicked()
    {
        ToggleExtraSelectionVisuals(0);
    }
    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }
    public GameObject ReturnOwnerObject()
    {
        return gameObject;
    }
    public void ToggleExtraSelectionVisuals(float value)
    {
        SlotImage.material.SetFloat(ExtraSelectionVisualID, value);
    }
    /// <summary>
    /// Ramps brightness from 1 toward 5, then fades alpha to zero and deactivates the slot. At
    /// speed 1 the glow takes about a third of a second (rate 3) and the fade about two thirds
    /// (rate 1.5). The caller must start it with StartCoroutine.
    /// </summary>
    public IEnumerator FadeGlowAnimation(float speed)
    {
        Disappearing = true;
        for (float t = 0; t < 1; t += Time.deltaTime * speed * 3)
        {
            SlotImage.material.SetFloat(ShaderBrightnessID, 1 + (t * 4));
            yield return null;
        }

        Color from = SlotImage.color;
        Color to = new Color(from.r, from.g, from.b, 0);
        for (float t = 0; t < 1; t += Time.deltaTime * speed * 1.5f)
        {
            SlotImage.color = Color.Lerp(from, to, t);
            yield return null;
        }
        SlotImage.color = to;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Drives dissolve from 0.1 down past -1 at rate 2 times speed, so speed 1 takes about 0.55
    /// seconds. The last dissolve value stays on the material until InitializeSlot resets it to 1.
    /// </summary>
    public IEnumerator FadeDissolveAnimation(float speed)
    {
        Disappearing = true;
        for (float t = 0.1f; t > -1; t -= Time.deltaTime * speed * 2)
        {
            SlotImage.material.SetFloat(ShaderGlowDissolveID, t);
            yield return null;
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs on every deactivation, including the hide in InitializeSlot and the end of either fade,
    /// so no tooltip or highlight outlasts the visible slot.
    /// </summary>
    void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
        ToggleExtraSelectionVisuals(0);
    }
}
