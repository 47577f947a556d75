/*
 * Drives one shop slot that offers either an Item or a Character. InitializeThisSlot fills it with
 * icon, price, an optional free treasure state and any carried-over discount. Pointer events open
 * tooltips through TooltipManager. A buy request passes affordability and room checks before gold
 * is taken and ProgressManager receives the purchase. SlotImage.enabled doubles as the "slot still
 * holds something" flag: tooltip and discount code read it, and SetAsBought and the fade clear it.
 */
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    //Status
    public bool Initialized = false;
    /// <summary>
    /// Updated on enter and exit even when the slot is empty, and reported through IsMouseOverThis.
    /// </summary>
    public bool MouseIsOverThis = false;
    public bool SlotBought = false;

    //Containing Shop Object
    public Item ContainsItem;
    public Character ContainsCharacter;

    //Links
    public Button ThisButton;
    public Image SlotImage;
    public Image GlowBorders;
    public Image Frame;
    public Image GoldCoinImage;
    /// <summary>
    /// Current asking price after any discount; zero for treasure slots.
    /// </summary>
    public int Price;
    public TextMeshProUGUI PriceText;
    public TextMeshProUGUI ExtraDetails;
    public GameObject DiscountTag;
    public TextMeshProUGUI DiscountText;
    /// <summary>
    /// Captured once and restored before each discount visual, so the character offset does not
    /// accumulate.
    /// </summary>
    private Vector3 DiscountTagDefaultLocation;
    /// <summary>
    /// Percent last applied; kept across rerolls only when
    /// GlobalVariables.KeepDiscountAfterRerolling is set.
    /// </summary>
    public int ActiveDiscount = 0;

    //Initializing a slot consists of putting an item/character, as well as price, enabling their icons/buttons, and making sure the text and button are active
    public void InitializeThisSlot(Item item, Character character, bool Treasure = false)
    {
        // One-time setup, so rerolls that call this again do not clone the material again or
        // re-read the tag position.
        if (Initialized == false)
        {
            Initialized = true;

            //Creates a unique material for anything that comes from this slot
            SlotImage.material = Instantiate(SlotImage.material);

            //Tracks the default placement of the Discount Tag, as Characters will need to move it a bit
            DiscountTagDefaultLocation = DiscountTag.transform.localPosition;

            ActiveDiscount = 0;
        }

        ContainsItem = item;
        ContainsCharacter = character;
        // Restores full alpha, which FadeAwayItem may have dropped to zero.
        SlotImage.color = new Color(SlotImage.color.r, SlotImage.color.g, SlotImage.color.b, 1);

        // An item wins if both are passed; if neither is passed, the previous sprite and Price
        // stay.
        if (item != null)
        {
            SlotImage.sprite = item.Icon;
            Price = item.ItemPrice;
        }
        else if (character != null)
        {
            CharacterColorCustomizer.instance.AdjustColor(SlotImage.material, character);
            SlotImage.sprite = character.Portrait;
            Price = character.CharacterPrice;
        }
        // Treasure makes the slot free and hides the price text; the gold coin image is left as it
        // was.
        if (Treasure == true)
        {
            Price = 0;
            PriceText.gameObject.SetActive(false);
        }
        else
        {
            PriceText.SetText(Price.ToString());
            GoldCoinImage.enabled = true;
            PriceText.gameObject.SetActive(true);
        }
        SlotImage.enabled = true;
        ThisButton.enabled = true;

        //Clears any remains of the previous slot
        SlotBought = false;
        ExtraDetails.SetText("");

        //Ensures no Discount remains on this, and if there's a Discount to add once more, it applies that one of the this reroll
        DiscountTag.SetActive(false);
        // SlotImage was enabled above, so DiscountThis does not bail out. It reapplies the
        // discount to the fresh base price; for example, 50 with 20 gives 40.
        if (GlobalVariables.KeepDiscountAfterRerolling == true && ActiveDiscount > 0)
        {
            DiscountThis(ActiveDiscount);
        }
        else
        {
            ActiveDiscount = 0; //Reset Discount if there's no Discount to check/add after a Reroll
        }
        
        // Runs last so the color reflects the discounted price.
        UpdatePriceTextColor();
    }

    public void AdjustExtraDetailText(string text)
    {
        ExtraDetails.SetText(text);
    }

    public void UpdatePriceTextColor()
    {
        // The comparison is strict, so a price equal to the player's gold shows as affordable.
        if (Price > ProgressManager.instance.PlayerTotalGold)
        {
            PriceText.color = new Color(1, 0.56f, 0.56f, 1);
            GoldCoinImage.color = new Color(0.95f, 0.54f, 1f, 0.85f);
            Frame.color = new Color(1, 0.4f, 0.4f, 1);
        }
        else
        {
            PriceText.color = new Color(1, 0.96f, 0.5f, 1);
            GoldCoinImage.color = Color.white;
            Frame.color = Color.white;
        }
    }

    public void DisableThisSlot()
    {
        ThisButton.enabled = false;
        StartCoroutine(FadeAwayItem());
    }

    private IEnumerator FadeAwayItem()
    {
        Color StartColor = SlotImage.color;
        Color EndColor = new Color(SlotImage.color.r, SlotImage.color.g, SlotImage.color.b, 0);
        // Takes about half a second at deltaTime * 2 per frame. The image is disabled afterward,
        // even if the last lerp stopped just short of full transparency.
        for (float i = 0; i <= 1f; i += Time.deltaTime * 2)
        {
            SlotImage.color = Color.Lerp(StartColor, EndColor, i);
            yield return null;
        }
        SlotImage.enabled = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;
        // Empty or bought slots still record the hover but open no tooltip.
        if (SlotImage.enabled == false) 
        { 
            return; 
        }

        //Shows Item's Tooltip
        if (ContainsItem != null)
        {
            TooltipManager.instance.ShowTooltip(this, ContainsItem, transform.position, false, 1f, 1f, false, true, false, false, false, null, ContainsItem);
        }
        //Shows Character's Tooltip
        else if (ContainsCharacter != null)
        {
            TooltipManager.instance.ShowCharacterTooltip(this, ContainsCharacter, transform.position);
        }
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

    public void TryToBuyThis()
    {
        TooltipManager.instance.ForceCloseAllTooltips();
        // Checks run in this order: gold, item room, then unit room. The first failure shows a
        // localized error and stops the purchase.
        if (ProgressManager.instance.CanPlayerAfford(Price) == false)
        {
            // Positions the message one world unit above the slot, converted to screen space
            // through the main camera.
            Vector2 CanvasCoords = Camera.main.WorldToScreenPoint(transform.position + Vector3.up);
            ErrorMessaging.instance.ShowErrorMessage(CanvasCoords, LocalizationManager.GetTranslation("UI.ERROR/NotEnoughGold"));
            return;
        }
        if (ContainsItem != null && ProgressManager.instance.DoesPlayerHaveRoomForItem() == false)
        {
            Vector2 CanvasCoords = Camera.main.WorldToScreenPoint(transform.position + Vector3.up);
            ErrorMessaging.instance.ShowErrorMessage(CanvasCoords, LocalizationManager.GetTranslation("UI.ERROR/NoRoomItem"));
            return;
        }
        if (ContainsCharacter != null && ProgressManager.instance.DoesPlayerHaveRoomForUnit() == false)
        {
            Vector2 CanvasCoords = Camera.main.WorldToScreenPoint(transform.position + Vector3.up);
            ErrorMessaging.instance.ShowErrorMessage(CanvasCoords, LocalizationManager.GetTranslation("UI.ERROR/NoRoomCharacter"));
            return;
        }
        ActuallyBuyThis();
    }

    //Handles the actual process of buying, after confirming the player has enough gold and can receive the Item/Character
    private void ActuallyBuyThis()
    {
        // Gold is deducted only after every check in TryToBuyThis has passed.
        ProgressManager.instance.AdjustPlayerGold(-Price);
        if (ContainsItem != null)
        {
            ProgressManager.instance.AddToInventory(ContainsItem);
            ++ProgressManager.instance.ItemsBought;
        }
        else if (ContainsCharacter != null)
        {
            ProgressManager.instance.AddToTeamOrRoster(ContainsCharacter);
            ++ProgressManager.instance.CharactersRecruited;
        }
        ShopManager.instance.SomethingWasBought();
        ShopManager.instance.ShowBuyingParticlesAtLocation(transform.position, Price);

        // Disabling the button and the image blocks further clicks and makes DiscountThis ignore
        // this slot.
        SetAsBought();
        AudioManager.instance.PlayEffect("Buy");
    }

    public void SetAsBought()
    {
        PriceText.SetText("");
        ExtraDetails.SetText("");
        SlotBought = true;
        SlotImage.enabled = false;
        GoldCoinImage.enabled = false;
        ThisButton.enabled = false;
        DiscountTag.SetActive(false);
        // Resets the frame, which UpdatePriceTextColor may have tinted red.
        Frame.color = Color.white;
    }

    public void DiscountThis(int discount)
    {
        // Bought or faded slots keep their Price and ActiveDiscount unchanged.
        if (SlotImage.enabled == false) 
        { 
            return; 
        }

        //Recalculate Price and save it
        Price = Mathf.RoundToInt(Price * (100 - discount) / 100f);

        //Adjust the actual Price of the Item/Character
        ContainsItem?.SetDiscount(discount);
        ContainsCharacter?.SetDiscount(discount);

        // Stored so InitializeThisSlot can reapply it after a reroll.
        ActiveDiscount = discount;

        VisualizeDiscount(discount);
    }

    public void VisualizeDiscount(int discount)
    {
        PriceText.SetText(Price.ToString());
        // Shows the discount as negative through a localized template whose <NUMBER> placeholder
        // is replaced, so 20 appears as -20.
        DiscountText.SetText(LocalizationManager.GetTranslation("GENERAL/StatPercentualNumber").Replace("<NUMBER>", (-discount).ToString()));

        // Resets to the default first, so the character offset below is applied once rather than
        // stacking.
        DiscountTag.transform.localPosition = DiscountTagDefaultLocation;
        if (ContainsCharacter)
        {
            DiscountTag.transform.localScale = Vector3.one * 0.75f;
            DiscountTag.transform.localPosition += new Vector3(-1, -3);
        }
        DiscountTag.SetActive(true);
        UpdatePriceTextColor();
    }

    private void OnDisable()
    {
        // Closes tooltips this slot opened whenever the slot is deactivated.
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
