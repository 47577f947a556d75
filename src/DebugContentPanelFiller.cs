/*
 * Populates a debug panel with one entry per item, skill, perk or character from the global
 * databases. Each entry is an instance of ContentPrefab showing an icon and a label. Every Fill
 * method walks its lists in a fixed order and calls SpawnNewItem, which parents the new entry
 * under ContentParent and records it in SpawnedContent. The Fill methods only append, so calling
 * two of them, or one twice, stacks their entries; ClearItems empties the panel and the list
 * between fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class DebugContentPanelFiller : MonoBehaviour
{
    public GameObject ContentPrefab;
    public Transform ContentParent;
    /// <summary>
    /// Holds every entry that SpawnNewItem creates, so ClearItems can destroy them all.
    /// </summary>
    public List<GameObject> SpawnedContent = new List<GameObject>();


    /// <summary>
    /// Covers twelve item lists from GlobalItemDatabase and labels each entry with the item's
    /// translated name. Entries appear in the order of the loops below, since each instantiated
    /// child goes after those already under ContentParent.
    /// </summary>
    public void FillItems()
    {
        foreach (Item item in GlobalItemDatabase.instance.ListOfAllWeapons)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfAllArmor)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfSpecialWeapons)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfSpecialArmor)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfSpecialAccessories)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfSpecialConsumables)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfAllSpellbooks)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfAllJewellery)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfAllRelics)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfAllBattleUsables)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfAllStatBoostItems)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }
        foreach (Item item in GlobalItemDatabase.instance.SpecialStoryItems)
        {
            SpawnNewItem(item.Icon, item.GetTranslatedName());
        }

    }

    /// <summary>
    /// Adds every entry of AllSkills, then only those unlisted special skills whose translated name
    /// is not empty. Skills in AllSkills are added even when their name is empty.
    /// </summary>
    public void FillSkills()
    {
        foreach (Skill skill in GlobalSkillList.instance.AllSkills)
        {
            SpawnNewItem(skill.Icon, skill.GetTranslatedName(false));
        }

        foreach (Skill skill in GlobalSkillList.instance.UnlistedSpecialSkills)
        {
            if (skill.GetTranslatedName(false) != "")
            {
                SpawnNewItem(skill.Icon, skill.GetTranslatedName(false));
            }
        }
    }

    /// <summary>
    /// Uses the component SpawnNewItem returns to tint each icon, choosing between the same two
    /// colors as the character details perk slot according to OverrideColorToRed.
    /// </summary>
    public void FillPerks()
    {
        foreach (Perk perk in GlobalPerkDatabase.instance.AllPerks)
        {
            DebugContentItem Item = SpawnNewItem(perk.Icon, perk.GetTranslatedName());
            if (perk.OverrideColorToRed)
            {
                Item.image.color = new Color(1, 0.31f, 0.31f, 1);
            }
            else
            {
                Item.image.color = new Color(0.76f, 1, 0, 1);
            }
        }
    }

    /// <summary>
    /// Walks ten character lists (templates, bosses, special characters, five neutral tiers,
    /// skeletons and misc) and shows each full-body sprite. The label is the race name from
    /// GetRaceName, not a character name, so characters of one race share the same label.
    /// </summary>
    public void FillCharacters()
    {
        foreach (Character character in GlobalCharacterData.instance.CharacterTemplates)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.BossTemplates)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.SpecialCharacters)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier1)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier2)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier3)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier4)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier5)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Skeletons)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Misc)
        {
            SpawnNewItem(character.FullBodySprite, GlobalCharacterData.instance.GetRaceName(character.Race));
        }
    }

    /// <summary>
    /// Uses the same ten lists, order and race labels as FillCharacters, but shows each character's
    /// portrait instead of the full-body sprite.
    /// </summary>
    public void FillCharacterPortraits()
    {
        foreach (Character character in GlobalCharacterData.instance.CharacterTemplates)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.BossTemplates)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.SpecialCharacters)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier1)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier2)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier3)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier4)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Tier5)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Skeletons)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }

        foreach (Character character in GlobalCharacterData.instance.NeutralUnits_Misc)
        {
            SpawnNewItem(character.Portrait, GlobalCharacterData.instance.GetRaceName(character.Race));
        }
    }

    /// <summary>
    /// Destroys every recorded entry and empties the list. Unity's Destroy takes effect at the end
    /// of the frame, so the old entries remain under ContentParent until then.
    /// </summary>
    public void ClearItems()
    {
        foreach (GameObject Item in SpawnedContent)
        {
            Destroy(Item);
        }

        // Clearing the list keeps a later ClearItems call from reaching objects that are already
        // destroyed.
        SpawnedContent.Clear();
    }


    /// <summary>
    /// ContentPrefab must carry a DebugContentItem component, because its image and text are set
    /// right away. The method returns that component so callers such as FillPerks can adjust the
    /// entry further.
    /// </summary>
    private DebugContentItem SpawnNewItem(Sprite img, string text)
    {
        GameObject SpawnedItem = Instantiate(ContentPrefab, ContentParent);
        DebugContentItem Content = SpawnedItem.GetComponent<DebugContentItem>();
        Content.image.sprite = img;
        Content.text.SetText(text);
        // Recording the entry here is what lets ClearItems remove it later.
        SpawnedContent.Add(SpawnedItem);

        return Content;
    }

}
