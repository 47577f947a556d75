using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using I2.Loc;
using DG.Tweening;

/// <summary>
/// A slot holds one DragDrop child whose CurrentObjectType drives all behaviour: -1 empty, 0-2
/// equipment, 5 key or other non-consumable, 6 consumable, 10 character. SlotID ranges pick the
/// area: below 30 inventory, below 1000 team equipment, 1000-1999 team characters, 2000-2999
/// roster.
/// </summary>
public class DragDropSlot : MonoBehaviour, IDropHandler, ITooltipOpener, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	public int SlotID;
	public int SlotType;

	public DragDrop Contains;
	public bool SellModeActivated;

	public GameObject GoldCostSection;
	public TextMeshProUGUI GoldCostText;
	public TextMeshProUGUI CooldownText;
	public Image Frame;
	public Image TypeIcon;

	public Item SpecialTooltipItem;

	bool MouseIsOverThis;
	bool FrameInitialized;
	int AddColorInt;
	int AddColorColorInt;

	public bool PreventDroppingOnSlot;
	public bool PreventDragging;
	public bool WorldPosition;

	public List<TooltipSpecialInstructions> TooltipSpecialRules;



	/// <summary>
	/// Copies the shared material so a flash on this frame doesn't tint every slot using the same
	/// material; runs once, on first flash.
	/// </summary>
	private void InitializeFrameMaterial()
    {
		Frame.material = Instantiate(Frame.material);
		FrameInitialized = true;
		AddColorInt = Shader.PropertyToID("_AddColorFade");
		AddColorColorInt = Shader.PropertyToID("_AddColorColor");
    }

	/// <summary>
	/// The consumable-use mode is closed even when this slot refuses drops, so a drag always ends
	/// that mode.
	/// </summary>
	public void OnDrop(PointerEventData eventData)
	{
		//closes item use mode if that's open
		if (PlayerProgressUI.instance.ConsumableItemModeActive)
        {
			PlayerProgressUI.instance.DeactivateConsumableItemUseMode();
        }

		if (PreventDroppingOnSlot)
        {
			return;
        }

		//gets the object that comes in on drop and adds it to this slot
		if (eventData.pointerDrag != null)
		{
			DragDrop incomingItem = eventData.pointerDrag.GetComponent<DragDrop>();

			// A null pointerDrag skips the whole handler, but a dragged object without a DragDrop
			// component would throw here.
			int incomingType = incomingItem.CurrentObjectType;

			//check for the "equip anything" character specialty, bypasses normal equippable requirements
			if (ProgressManager.instance.DoesThisEquipmentSlotCharHaveSpeciality(SlotID, CharacterSpeciality.EquipAnything) &&
				SlotType <= 2 &&
				(incomingType >= 0 && incomingType <= 2))
            {
				//do nothing
            }
			else if (ProgressManager.instance.DoesThisEquipmentSlotCharHaveSpeciality(SlotID, CharacterSpeciality.EquipAccessoryEverywhere) &&
				SlotType <= 2 && incomingType == 2)
            {
				//do nothing
            }
			else if (ProgressManager.instance.DoesThisEquipmentSlotCharHaveSpeciality(SlotID, CharacterSpeciality.EquipWeaponOnArmorSlot) &&
				SlotType == 1 && incomingType == 0)
            {
				//do nothing
            }
			else
			if (SlotType < 5 && incomingType != SlotType) //if im an equipment slot AND if what i recieve isn't the right thing
			{
				// A wrong equipment type dropped on an equipment slot isn't just refused: the
				// owner of this slot is asked to equip the item in whatever slot fits its type.
				if (SlotType <= 2 && incomingType <= 2)
                {
					ProgressManager.instance.TryToEquipThisTypeOfItemForOwnerOfSlot(incomingItem.ParentSlot.SlotID, SlotID, incomingType);
				}

				return; //then do nothing
			}
			else
			{
				//don't allow non consumables to be put in consumable slots
				if (SlotType == 5 && incomingType > 9)
                {
					return;
                }

				//don't allow consumables to be switched with equipped items
				if (SlotType == 5 &&
					incomingItem.ParentSlot.SlotType != 5 &&
					Contains.gameObject.activeSelf &&
					Contains.CurrentObjectType != incomingType)
				{
					return;
				}
			}
			


			//if the above conditions are met, itemid is switched to indicate the proper inventory slot, and the previously held itemid is returned to the inventory
			//this also has to call an update ovre in progress manager
			if (SlotType == 10 && incomingType != 10)
            {
				//if a consumable is incoming, try to use it on the character
				if (incomingType == 6)
                {
					// Negative results are failures shown as errors; any other value shows nothing
					// here.
					int consumableUseResult = ProgressManager.instance.UseItemInSlotOnCharacterInSlot(incomingItem.ParentSlot.SlotID, SlotID);

					//unable to learn new skill, too many skills
					if (consumableUseResult == -1)
                    {
						ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(transform.position + Vector3.up), LocalizationManager.GetTranslation("UI.ERROR/TooManySkills"));
					}
					//already know skill
					else if (consumableUseResult == -2)
                    {
						ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(transform.position + Vector3.up), LocalizationManager.GetTranslation("UI.ERROR/SkillAlreadyKnown"));
					}
					//unable to learn new perk, too many perks
					else if (consumableUseResult == -3)
                    {
						ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(transform.position + Vector3.up), LocalizationManager.GetTranslation("UI.ERROR/TooManyPerks"));
					}
					//already know perk
					else if (consumableUseResult == -4)
                    {
						ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(transform.position + Vector3.up), LocalizationManager.GetTranslation("UI.ERROR/PerkAlreadyKnown"));
					}
				}
				//if equipment is incoming, try to equip it on that character
				else if (incomingType <= 2)
                {
					ProgressManager.instance.TryToEquipThisTypeOfItemForOwnerOfSlot(incomingItem.ParentSlot.SlotID, SlotID, incomingType);
				}

				return;
			}
			else if (SlotType < 10)
            {
				ProgressManager.instance.SwitchItemsInSlots(incomingItem.ParentSlot.SlotID, SlotID);
			}
            else
            {
				// Only character-on-character drops reach this branch.
				ProgressManager.instance.SwitchCharactersInSlots(incomingItem.ParentSlot.SlotID, SlotID);
            }
			
		}
	}

	public void UpdateSlotWithItem(Item item)
    {
		// Lazy setup, so an update can come before the DragDrop has started.
		if (!Contains.Initialized)
        {
			Contains.InitializeThis();
        }
        // The consumable-use glow is cleared on every refresh, filled or empty.
        Contains.ToggleGlow(0);

        //if the item is null, we do the reset stuff
        if (item == null)
        {
			Contains.CurrentObjectType = -1;
			SellModeActivated = false;
			GoldCostSection.SetActive(false);
			Contains.gameObject.SetActive(false);

			//if this slot belongs to ANY character (0-300)
			if (SlotID == 100 || SlotID == 200 || SlotID == 300 || SlotID == 400)
            {
				AdjustTypeIcon(0);
			}
			else if (SlotID == 101 || SlotID == 201 || SlotID == 301 || SlotID == 401)
            {
				AdjustTypeIcon(1);
            }
			else if (SlotID == 102 || SlotID == 202 || SlotID == 302 || SlotID == 402 ||
					SlotID == 103 || SlotID == 203 || SlotID == 303 || SlotID == 403)
            {
				AdjustTypeIcon(2);
            }
			CooldownText.SetText("");
			return;
        }

		//at the end of all of this, switch the contains object and image to match the item
		AdjustTypeIcon(-1);
		//if the item has an ability with a cooldown, show the current time
		if (item.GivesSkill && item.GivesSkill.CurrentCooldown > 0)
        {
			CooldownText.SetText(item.GivesSkill.CurrentCooldown.ToString());
			Contains.ThisImage.color = new Color(0.5f, 0.5f, 0.5f, 1);
		}
		else
        {
			CooldownText.SetText("");
			Contains.ThisImage.color = Color.white;
		}
		

		Contains.ThisImage.sprite = item.Icon;
		//if the item is stackable (and not key) it counts as consumable
		if (item.ConsumableCharges > 0 && item.ConsumableCharges < 99)
        {
			Contains.CurrentObjectType = 6;
		}
		else if (item.EquippableSlot < 0) //not equipment, key item gets here
        {
			Contains.CurrentObjectType = 5;
		}
		//otherwise, if the item is for a normal equippable slot
		else if (item.EquippableSlot < 5)
        {
			Contains.CurrentObjectType = item.EquippableSlot;
        }
		else if (item.EquippableSlot == 9)
        {
			Contains.CurrentObjectType = 5;
		}
		else //any other slot type is not allowed here
        {
			Debug.LogWarning("TRYING TO UPDATE SLOT WITH WRONG ITEM ID!");
			return;
		}

		Contains.gameObject.SetActive(true);
	}

	/// <summary>
	/// -1 hides the icon; other values index EquipmentTypeIcons, so they must be within that array.
	/// </summary>
	public void AdjustTypeIcon(int type)
    {
		if (type == -1)
        {
			TypeIcon.gameObject.SetActive(false);
			return;
        }

		TypeIcon.sprite = GlobalMiscSprites.instance.EquipmentTypeIcons[type];
		TypeIcon.gameObject.SetActive(true);
	}

	public void UpdateSlotWithCharacter(Character character)
    {
		if (!Contains.Initialized)
		{
			Contains.InitializeThis();
		}

		//if the character is null, we do the reset stuff
		if (character == null)
		{
			Contains.CurrentObjectType = -1;
			Contains.gameObject.SetActive(false);
			return;
		}

		//at the end of all of this, switch the contains object and image to match the char
		Contains.ThisImage.sprite = character.Portrait;
		// The character's colours are written into the portrait's material.
		CharacterColorCustomizer.instance.AdjustColor(Contains.ThisImage.material, character);
		Contains.CurrentObjectType = 10;

		Contains.gameObject.SetActive(true);
	}

	public void ActivateSellMode() //turn on sell mode, also activate sell price
	{
		//we do nothing if the slot is empty, which I think is what -1 would mean
		int goldValue = ProgressManager.instance.GetSellValueForItemSlot(SlotID);
		// Sell mode stays off if the value is -1 or less.
		if (goldValue > -1)
		{
			SellModeActivated = true;
			GoldCostText.SetText(goldValue.ToString());
			GoldCostSection.SetActive(true);
		}
    }

	public void DeactivateSellMode()
	{
		SellModeActivated = false;
		GoldCostSection.SetActive(false);
	}

	public void TryToEquipOrUnequip()
	{
		//-1 is for empty slots
		if (SlotID >= 0)
		{
			//if this item is in an inventory slot...
			if (SlotID < 30)
			{
				//get first open or viable team equipment slot
				int result = ProgressManager.instance.GetFirstOpenOrViableTeamEquipmentSlot(Contains.CurrentObjectType);

				//if slot is open, move this item there
				if (result != -1)
				{
					ProgressManager.instance.SwitchItemsInSlots(SlotID, result);
					PlayerProgressUI.instance.UpdateProgressVisuals();
				}
			}
			//if this item is in a team equipment slot
			else if (SlotID < 1000)
			{
				//move it to an open inventory slot
				if (ProgressManager.instance.DoesPlayerHaveRoomForItem())
				{
					int result = ProgressManager.instance.GetFirstOpenInventorySlot();
					ProgressManager.instance.SwitchItemsInSlots(SlotID, result);
					PlayerProgressUI.instance.UpdateProgressVisuals();
				}
			}
			//if this item is a team char, move it to the roster
			else if (SlotID < 2000)
			{
				int result = ProgressManager.instance.GetFirstOpenRosterSlot();
				if (result != -1)
				{
					ProgressManager.instance.SwitchCharactersInSlots(SlotID, result);
					PlayerProgressUI.instance.UpdateProgressVisuals();
				}
			}
			//if this item is a roster char, move it to the team
			else if (SlotID < 3000)
			{
				int result = ProgressManager.instance.GetFirstOpenTeamSlot();
				if (result != -1)
				{
					ProgressManager.instance.SwitchCharactersInSlots(SlotID, result);
					PlayerProgressUI.instance.UpdateProgressVisuals();
				}
			}
		}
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

		//this is so you can't open tooltips on empty slots
		if (Contains.CurrentObjectType == -1)
		{
			return;
		}

		// Only character slots count as valid targets for a consumable being used.
		if (PlayerProgressUI.instance.ConsumableItemModeActive && SlotID > 999)
        {
			CursorManager.instance.MouseIsOverValidTarget();
        }

		//chars can't get tooltips
		if (SlotID > 999 && SlotID < 2000)
        {
			return;
        }


		//this is for when another item is the tooltip display, ex when this slot is a status effect that needs to show an item
		if (SpecialTooltipItem != null)
        {
			TooltipManager.instance.ShowTooltip(this, SpecialTooltipItem, transform.position, false, 1f, 1, !WorldPosition, true, false, false, false, TooltipSpecialRules);
			return;
		}


		//if item is in a character slot, give us the char tooltip afterwards (contains all the equipped items too)
		if (SlotID > 999)
        {
            //character
            Character tooltippable = ProgressManager.instance.GetCharacterInSlot(SlotID);

			TooltipManager.instance.ShowCharacterTooltip(this, tooltippable, transform.position, 1, null, false, false, false, TooltipSpecialRules);
			return;
        }

		//otherwise do a normal item tooltip
		ITooltippable tooltippableItem = ProgressManager.instance.GetTooltipForSlotContents(SlotID);

		if (tooltippableItem != null)
		{
			//gets the item, sends it to tooltip building, focuses that particular tooltip
			Item equippedItemForCompare = null;
			//if this isn't a char, we can get the equipped item,
			//otherwises its only going to go based on the other items
			if (SlotID < 30)
			{
				equippedItemForCompare = ProgressManager.instance.GetItemInSlot(SlotID);
			}
			TooltipManager.instance.ShowTooltip(this, tooltippableItem, transform.position, false, 1f, 1f, false, true, false, false, false, TooltipSpecialRules, equippedItemForCompare);
		}
    }

	public void AdjustFrameColor(int color)
    {
		// Values other than 0 and 1 leave the colour unchanged.
		if (color == 0)
        {
			Frame.color = Color.white;
        }
		else if (color == 1) //this is the warning color
        {
			Frame.color = new Color(1, 0.25f, 0.25f, 1);
		}
    }

	public void FlashFrame(Color color)
	{
		if (!FrameInitialized)
        {
			InitializeFrameMaterial();
        }

		Frame.material.SetColor(AddColorColorInt, color);

		// A 0.2s fade to full tint, a 0.1s hold, then a 1s fade back: about 1.3s. A new flash
		// before that ends runs a second tween on the same property.
		var whiteFlashSequence = DOTween.Sequence();
		whiteFlashSequence
			.Append(Frame.material.DOFloat(1, AddColorInt, 0.2f))
			.AppendInterval(0.1f)
			.Append(Frame.material.DOFloat(0, AddColorInt, 1f));

	}

	public void OnPointerExit(PointerEventData eventData)
	{
		//end hover mode
		if (Contains.CurrentObjectType > -1 && PlayerProgressUI.instance.ConsumableItemModeActive && SlotID > 999)
        {
			CursorManager.instance.MouseIsNotOverValidTarget();
        }

		MouseIsOverThis = false;
		TooltipManager.instance.CloseUnfocusedTooltips();
    }

	public void OnPointerClick(PointerEventData eventData)
    {
		//we do nothing if the slot is empty
		if (Contains.CurrentObjectType == -1)
        {
			return;
        }

		if (PreventDragging)
        {
			return;
        }

		//first we clear out sellmode if it were active
		if (SellModeActivated)
        {
			//BUT it also sells the item first regardless
			ProgressManager.instance.SellItemInSlot(SlotID);
		}
		else if (PlayerProgressUI.instance.ConsumableItemModeActive)
        {
			//if slot is a character, use the consumable on them and deactivate
			if (SlotID > 999)
            {
				PlayerProgressUI.instance.UseConsumableItemOnThisSlot(SlotID);
			}
			//if not, just deactivate and do nothing
			else
            {
				PlayerProgressUI.instance.DeactivateConsumableItemUseMode();
			}
		}

		//then we do stuff
		if (eventData.clickCount == 2)
		{
			//if the item is a consumable
			if (Contains.CurrentObjectType == 6)
			{
				PlayerProgressUI.instance.ActivateConsumableItemUseMode(SlotID);
				Contains.ToggleGlow(1f);
			}
			//otherwise: we do nothing if the slot is empty
			else if (Contains.CurrentObjectType != -1)
            {
				//else, bring it into the inventory, or move it to team if it has a home
				TryToEquipOrUnequip();
			}
		}
    }

	private void OnDisable()
    {
		TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }

}
