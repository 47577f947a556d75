/*
 * A map-event option slot shows an item, character, perk, gold amount or free-text outcome as an
 * icon, and opens the matching tooltip on hover. The initializer methods store what the slot
 * holds, set its sprite and tint, and reset the price label and the outcome text. OnPointerEnter
 * reads that state to pick one tooltip source in a fixed priority. A click reaches MapEventManager
 * through ThisWasChosen, and disabling the slot closes any tooltip it opened. Each slot clones its
 * image material once before the first colour change, so tinting one slot leaves the shared
 * material alone.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapEventObjectChoice : MonoBehaviour, ITooltipOpener, IPointerEnterHandler, IPointerExitHandler
{
    public List<TooltipSpecialInstructions> TooltipInstructions = new List<TooltipSpecialInstructions>();
   public bool MouseIsOverThis;
    /// <summary>
    /// Guards InitializeMaterial so the clone happens only on the first initialization of this
    /// slot.
    /// </summary>
    bool MaterialInitialized;
    public Item ContainsItem;
    public Character ContainsCharacter;
    public Perk ContainsPerk;
    public Button ThisButton;
    public Image ChoiceImage;
    public Image ChoosableBorders;
    public int ChoiceID;
    public int SpecialNumber;
    public EventInteractions CurrentType;

    public TextMeshProUGUI PriceText;
    int CurrentGoldCost;
    string TooltipForGeneralOutcome;

    void InitializeMaterial()
    {
        // Object.Instantiate copies the material, so later colour adjustments touch only this
        // slot's image.
        ChoiceImage.material = Instantiate(ChoiceImage.material);
        MaterialInitialized = true;
    }

    /// <summary>
    /// All three references are stored as passed, but only the first non-null one, in the order
    /// item, character, perk, supplies the sprite. The price label, gold cost and outcome text are
    /// always reset.
    /// </summary>
    public void InitializeThisChoice(Item item = null, Character character = null, Perk perk = null)
    {
        if (!MaterialInitialized)
        {
            InitializeMaterial();
        }

        ContainsItem = item;
        ContainsCharacter = character;
        ContainsPerk = perk;
        ChoiceImage.color = Color.white;
        if (item != null)
        {
            ChoiceImage.sprite = item.Icon;
        }
        else if (character != null)
        {
            ChoiceImage.sprite = character.Portrait;
        }
        else if (perk != null)
        {
            ChoiceImage.sprite = perk.Icon;

            // Perks get a light red tint when flagged, otherwise a yellow-green tint, in place of
            // the white set above.
            if (perk.OverrideColorToRed)
            {
                ChoiceImage.color = new Color(1f, 0.31f, 0.31f, 1f);
            }
            else
            {
                ChoiceImage.color = new Color(0.76f, 1f, 0f, 1f);
            }
        }
        
        // The material tint depends only on whether a character was passed, even if an item
        // supplied the sprite. Otherwise the material goes back to the default colours.
        if (character)
        {
            CharacterColorCustomizer.instance.AdjustColor(ChoiceImage.material, character);
        }
        else
        {
            CharacterColorCustomizer.instance.AdjustColorMaterialToDefault(ChoiceImage.material);
        }
        
        PriceText.gameObject.SetActive(false);
        CurrentGoldCost = 0;
        
        // An empty string means OnPointerEnter shows no general-outcome tooltip.
        TooltipForGeneralOutcome = "";
    }

    public void ResetMaterialColor()
    {
        CharacterColorCustomizer.instance.AdjustColorMaterialToDefault(ChoiceImage.material);
    }

    /// <summary>
    /// Clears the stored item, character and perk so OnPointerEnter falls through to the outcome
    /// text, unless CurrentType is GoldGain.
    /// </summary>
    public void InitializeThisSlotForGeneralOutcome(Sprite sprite, string text)
    {
        if (!MaterialInitialized)
        {
            InitializeMaterial();
        }
        
        CharacterColorCustomizer.instance.AdjustColorMaterialToDefault(ChoiceImage.material);
        
        ChoiceImage.color = Color.white;
        TooltipForGeneralOutcome = text;
        ChoiceImage.sprite = sprite;
        
        
        ContainsItem = null;
        ContainsCharacter = null;
        ContainsPerk = null;
    }

    /// <summary>
    /// A price of 30 sets CurrentGoldCost to 30 and shows "-30". Zero or a negative price only
    /// hides the label and leaves CurrentGoldCost as it was.
    /// </summary>
    public void SetPriceForOption(int Price)
    {
        if (Price > 0)
        {
            CurrentGoldCost = Price;
            PriceText.SetText("-" + Price, true);
            PriceText.gameObject.SetActive(true);
        }
        else
        {
            PriceText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// SpecialNumber becomes the amount in the gold tooltip, which OnPointerEnter shows only while
    /// CurrentType is GoldGain.
    /// </summary>
    public void InitializeWithGold(int Amount)
    {
        ChoiceImage.color = Color.white;
        ChoiceImage.sprite = GlobalMiscSprites.instance.GoldCoins;
        SpecialNumber = Amount;
        
        
    }

    /// <summary>
    /// Clicking and the border highlight are switched on or off together.
    /// </summary>
    public void ToggleChoosability(bool toggle)
    {
        ThisButton.interactable = toggle;
        ChoosableBorders.enabled = toggle;
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;
        List<TooltipSpecialInstructions> instructionsToUse = new List<TooltipSpecialInstructions>();
        
        // A slot asking for DockBottom that sits in the lower half of the screen gets only
        // DockTop, and any other instructions are dropped. At viewport y 0.3 the list becomes
        // [DockTop], while at 0.7 the original list is used.
        if (TooltipInstructions.Contains(TooltipSpecialInstructions.DockBottom))
        {
            if (Camera.main.WorldToViewportPoint(transform.position).y < .5f)
            {
                instructionsToUse.Add(TooltipSpecialInstructions.DockTop);
            }
            else
            {
                instructionsToUse = TooltipInstructions;
            }   
        }
        else
        {
            instructionsToUse = TooltipInstructions;
        }


        // Gold type wins over any stored item, character or perk, then the stored references are
        // checked in order, and the outcome text comes last. With none of these set, no tooltip
        // opens.
        if (CurrentType == EventInteractions.GoldGain)
        {
            TooltipManager.instance.Extras.InitializeSpecialTooltip("GOLD", SpecialNumber, ChoiceImage.sprite, "");
            TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position, false, 1, 1, false, true, false, false, false, instructionsToUse);
        }
        else if (ContainsItem != null)
        {
            TooltipManager.instance.ShowTooltip(this, ContainsItem, transform.position, false, 1, 1, false, true, false, false, false, instructionsToUse, ContainsItem);
        }
        else if (ContainsCharacter != null)
        {
            TooltipManager.instance.ShowCharacterTooltip(this, ContainsCharacter, transform.position, 1, null, false, false, false, instructionsToUse);
        }
        else if (ContainsPerk != null)
        {
            TooltipManager.instance.ShowTooltip(this, ContainsPerk, transform.position, false, 1, 1, false, true, false, false, false, instructionsToUse);
        }
        else if (TooltipForGeneralOutcome != "")
        {
            // The shared Extras tooltip is refilled with only the outcome text before it is shown.
            TooltipManager.instance.Extras.InitializeSpecialTooltip("", 0, null, TooltipForGeneralOutcome);
            TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position, false, 1, 1, false, true, false, false, false, instructionsToUse);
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

    public void ThisWasChosen()
    {
        MapEventManager.instance.ChooseThisObjectOption(this);
    }

    /// <summary>
    /// Closes tooltips this slot opened so they don't stay open after it is hidden.
    /// </summary>
    void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
