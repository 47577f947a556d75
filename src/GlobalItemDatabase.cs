/*
 * Holds the game's item asset lists and hands out fresh clones of them, found either at random or
 * by ID. One static instance is kept. Start splits the relic and battle-usable lists into three
 * rarity tiers, and the relic and battle-usable getters read those tiers, so those getters depend
 * on Start having run. Most getters pick entries at random and retry until one is unlocked at the
 * profile's progress level. They then clone the entry, apply a rarity where the category allows
 * it, and call InitializeItem. Spellbooks, jewellery, relics and battle usables map a requested
 * Common up to Uncommon and a Legendary down to Epic.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GlobalItemDatabase : MonoBehaviour
{
    /// <summary>
    /// Points at the first instance that ran Awake; later copies destroy themselves instead of
    /// replacing it.
    /// </summary>
    public static GlobalItemDatabase instance;

    public List<Item> ListOfAllWeapons = new List<Item>();
    public List<Item> ListOfAllArmor = new List<Item>();
    public List<Item> ListOfSpecialWeapons = new List<Item>();
    public List<Item> ListOfSpecialArmor = new List<Item>();
    public List<Item> ListOfSpecialAccessories = new List<Item>(); //Not randomly selected, so put these in order of how they will be represented to the player on guide
    public List<Item> ListOfSpecialConsumables = new List<Item>();
    public List<Item> ListOfAllSpellbooks = new List<Item>();
    public List<Item> ListOfAllJewellery = new List<Item>();
    public List<Item> ListOfAllRelics = new List<Item>();
    /// <summary>
    /// Relic tiers are filled by Start from ListOfAllRelics. Uncommon assets go to level 1, Rare to
    /// level 2 and Epic to level 3, and relics of any other rarity join no tier.
    /// </summary>
    public List<Item> ListOfLevel1Relics = new List<Item>();
    public List<Item> ListOfLevel2Relics = new List<Item>();
    public List<Item> ListOfLevel3Relics = new List<Item>();
    public List<Item> ListOfAllBattleUsables = new List<Item>();
    /// <summary>
    /// Battle-usable tiers are split by Start from ListOfAllBattleUsables, using the same
    /// Uncommon/Rare/Epic rule as the relic tiers.
    /// </summary>
    public List<Item> ListOfLevel1BattleUsables = new List<Item>();
    public List<Item> ListOfLevel2BattleUsables = new List<Item>();
    public List<Item> ListOfLevel3BattleUsables = new List<Item>();
    public List<Item> ListOfAllStatBoostItems = new List<Item>();

    /// <summary>
    /// Only GetSpecialStoryItem searches this list, and it returns the list entry itself rather
    /// than a clone.
    /// </summary>
    public List<Item> SpecialStoryItems = new List<Item>();

    /// <summary>
    /// Template that GetInstantiatedHealingPotion clones; no other method here reads it.
    /// </summary>
    public Item HealingPotion;

    void Awake()
    {
        // A second copy destroys its whole GameObject and returns before it can overwrite
        // instance, so the first database loaded stays in use.
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }

    

    void Start()
    {
        // Records whether either source list holds an empty slot. Nulls are skipped during the
        // split and removed only afterwards, because removing from a list inside its own foreach
        // would throw.
        bool FoundNullItem = false;
        foreach (Item item in ListOfAllRelics)
        {
            if (item == null)
            {
                FoundNullItem = true;
            }
            else
            {
                // Sorts by the asset's own rarity. Common, Legendary or any other rarity falls
                // through every branch and joins no tier, so such a relic can only come from the
                // untiered fallback in GetRandomInstantiatedRelic.
                if (item.ItemRarity == Rarity.Uncommon)
                {
                    ListOfLevel1Relics.Add(item);
                }
                else if (item.ItemRarity == Rarity.Rare)
                {
                    ListOfLevel2Relics.Add(item);
                }
                else if (item.ItemRarity == Rarity.Epic)
                {
                    ListOfLevel3Relics.Add(item);
                }
            }
        }

        foreach (Item item in ListOfAllBattleUsables)
        {
            if (item == null)
            {
                FoundNullItem = true;
            }
            else
            {
                // Same tier rule as the relic split, applied to battle usables.
                if (item.ItemRarity == Rarity.Uncommon)
                {
                    ListOfLevel1BattleUsables.Add(item);
                }
                else if (item.ItemRarity == Rarity.Rare)
                {
                    ListOfLevel2BattleUsables.Add(item);
                }
                else if (item.ItemRarity == Rarity.Epic)
                {
                    ListOfLevel3BattleUsables.Add(item);
                }
            }
        }

        // Cleanup runs only when a null was seen, after both splits are done.
        if (FoundNullItem)
        {
            Debug.LogWarning("!!! FOUND NULL ITEM IN RELIC/BU LIST");
            // Walks backwards so RemoveAt does not shift the indices still to be checked. For
            // example, with nulls at 1 and 2, removing 2 first leaves index 1 where it was.
            for (int i = ListOfAllRelics.Count - 1; i >= 0; i--)
            {
                if (ListOfAllRelics[i] == null)
                {
                    ListOfAllRelics.RemoveAt(i);
                }
            }

            for (int i = ListOfAllBattleUsables.Count - 1; i >= 0; i--)
            {
                if (ListOfAllBattleUsables[i] == null)
                {
                    ListOfAllBattleUsables.RemoveAt(i);
                }
            }
        }


        // Logs D for demo mode or F otherwise, then the current version and the cleaned counts of
        // battle usables and relics.
        Debug.Log("Start check: " + (GlobalVariables.DemoMode ? "D" : "F") + " " + GlobalVariables.CurrentVersion.ToString() + " " + ListOfAllBattleUsables.Count.ToString() + " " + ListOfAllRelics.Count.ToString());
    }

    /// <summary>
    /// Maps a 0 to 100 quality to a rarity in bands of 20, and each upper bound belongs to the
    /// lower band: 80 gives Epic, 80.5 gives Legendary and 20 gives Common. Passing exactly -1
    /// rolls a random quality. Any other negative value matches no band and leaves the item's
    /// rarity untouched.
    /// </summary>
    public void SetItemRarityBasedOnQuality(Item item, float quality)
    {
        if (quality == -1f)
        {
            quality = Random.Range(0f, 100f);
        }

        if (quality > 80)
        {
            item.SetRarity(Rarity.Legendary);
        }
        else if (quality > 60)
        {
            item.SetRarity(Rarity.Epic);
        }
        else if (quality > 40)
        {
            item.SetRarity(Rarity.Rare);
        }
        else if (quality > 20)
        {
            item.SetRarity(Rarity.Uncommon);
        }
        else if (quality >= 0)
        {
            item.SetRarity(Rarity.Common);
        }
    }

    /// <summary>
    /// Chooses a category once, then keeps calling that category's getter until the result is
    /// unlocked for the profile.
    /// </summary>
    public Item GetRandomInstantiatedItem(Rarity rarity, bool ExcludePotions = false)
    {
        Item itemToReturn;
        // The integer overload excludes its maximum, so there are 13 slots: 0-2 armor, 3-5 weapon,
        // 6-8 spellbook, 9 relic, 10 jewellery, 11 battle usable and 12 stat boost. Armor, weapons
        // and spellbooks therefore each get 3/13. ExcludePotions narrows the roll to 0-11, which
        // removes only the stat-boost slot.
        int rng = Random.Range(0, 13);
        if (ExcludePotions)
        {
            rng = Random.Range(0, 12);
        }
        // rng is not redrawn inside the loop, so every retry stays in the same category, and each
        // retry calls the getter again for a new clone.
        do
        {
            if (rng < 3)
            {
                itemToReturn = GetRandomInstantiatedArmor(rarity);
            }
            else if (rng < 6)
            {
                itemToReturn = GetRandomInstantiatedWeapon(rarity);
            }
            else if (rng < 9)
            {
                itemToReturn = GetRandomInstantiatedSpellbook(rarity);
            }
            else if (rng < 10)
            {
                itemToReturn = GetRandomInstantiatedRelic(rarity);
            }
            else if (rng < 11)
            {
                itemToReturn = GetRandomInstantiatedJewellery(rarity);
            }
            else if (rng < 12)
            {
                itemToReturn = GetRandomInstantiatedBattleUsable(rarity);
            }
            else
            {
                itemToReturn = GetRandomInstantiatedStatBoostItem(rarity);
            }



        } while (itemToReturn.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel);

         

        return itemToReturn;
    }

    /// <summary>
    /// Returns a clone for a fixed category code: 0 weapon, 1 armor, 2 spellbook, 3 accessory slot,
    /// 4 jewellery, 5 battle usable, 6 relic, 7 stat boost, 10 special weapon and 11 special armor.
    /// Any other code, such as 8 or 12, falls back to stat boost.
    /// </summary>
    public Item GetInstantiatedItemBasedOnCategory(Rarity rarity, int category, List<int> AvoidThese = null)
    {
        Item itemToReturn = null;


        // When AvoidThese is given, the draw repeats within the same category until the item's ID
        // is not in it; with null it runs once.
        do
        {


            if (category == 0)
            {
                itemToReturn = GetRandomInstantiatedWeapon(rarity);
            }
            else if (category == 1)
            {
                itemToReturn = GetRandomInstantiatedArmor(rarity);
            }
            else if (category == 2)
            {
                itemToReturn = GetRandomInstantiatedSpellbook(rarity);
            }
            else if (category == 3)
            {
                itemToReturn = GetRandomInstantiatedAccessorySlotItem(rarity);
            }
            else if (category == 4)
            {
                itemToReturn = GetRandomInstantiatedJewellery(rarity);
            }
            else if (category == 5)
            {
                itemToReturn = GetRandomInstantiatedBattleUsable(rarity);
            }
            else if (category == 6)
            {
                itemToReturn = GetRandomInstantiatedRelic(rarity);
            }
            else if (category == 7)
            {
                itemToReturn = GetRandomInstantiatedStatBoostItem(rarity);
            }
            else if (category == 10)
            {
                // The special getters can return null when nothing matches within their attempt
                // limit. A null result ends the loop and is returned as is.
                itemToReturn = GetRandomSpecialWeapon(rarity);
            }
            else if (category == 11)
            {
                itemToReturn = GetRandomSpecialArmor(rarity);
            }
            else
            {
                itemToReturn = GetRandomInstantiatedStatBoostItem(rarity);
            }

        } while (AvoidThese != null && itemToReturn != null && AvoidThese.Contains(itemToReturn.ItemID));


        return itemToReturn;
    }

    /// <summary>
    /// Finds the first asset with this ID, searching in a fixed order: weapons, armor, special
    /// weapons, armor, accessories and consumables, spellbooks, jewellery, relics, battle usables,
    /// then stat boosts. An ID present in two lists therefore resolves to the earlier one, and
    /// story items and the healing potion are never searched.
    /// </summary>
    public Item GetSpecificItemBasedOnID(Rarity rarity, int ID) //if the rarity doesnt fall on the range of the item it will change it
    {
        // Local helper for three-tier categories: it clamps the captured rarity into Uncommon to
        // Epic before applying it, so Common becomes Uncommon and Legendary becomes Epic.
        Item PrepareThisThreeTieredItem_ChangingRarity (Item item)
        {
            Item itemToReturn = Instantiate(item);
            if (rarity < Rarity.Uncommon) //3-tiered item if common gets to uncommon
            {
                rarity = Rarity.Uncommon;
            }
            else if (rarity > Rarity.Epic)
            {
                rarity = Rarity.Epic;
            }

            itemToReturn.SetRarity(rarity);
            itemToReturn.InitializeItem();
            return itemToReturn;
        }

        // Applies the requested rarity unchanged; used for weapons, armor and stat boosts.
        Item PrepareThisFiveTieredItem_ChangingRarity(Item item)
        {
            Item itemToReturn = Instantiate(item);
            itemToReturn.SetRarity(rarity);
            itemToReturn.InitializeItem();
            return itemToReturn;
        }

        // Keeps the rarity set on the asset and ignores the requested one; used for special
        // weapons, armor and accessories, relics and battle usables.
        Item PrepareThisItem_StaticRarity(Item item)
        {
            Item itemToReturn = Instantiate(item);
            itemToReturn.InitializeItem();
            return itemToReturn;
        }




        foreach (Item item in ListOfAllWeapons)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisFiveTieredItem_ChangingRarity(item);
            }
        }


        foreach (Item item in ListOfAllArmor)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisFiveTieredItem_ChangingRarity(item);
            }
        }

        foreach (Item item in ListOfSpecialWeapons)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisItem_StaticRarity(item);
            }
        }

        foreach (Item item in ListOfSpecialArmor)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisItem_StaticRarity(item);
            }
        }

        foreach (Item item in ListOfSpecialAccessories)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisItem_StaticRarity(item);
            }
        }


        foreach (Item item in ListOfSpecialConsumables)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisThreeTieredItem_ChangingRarity(item);
            }
        }

        foreach (Item item in ListOfAllSpellbooks)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisThreeTieredItem_ChangingRarity(item);
            }
        }

        foreach (Item item in ListOfAllJewellery)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisThreeTieredItem_ChangingRarity(item);
            }
        }

        foreach (Item item in ListOfAllRelics)
        {
            if (item.ItemID == ID)
            {

                return PrepareThisItem_StaticRarity(item);
            }
        }



        foreach (Item item in ListOfAllBattleUsables)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisItem_StaticRarity(item);
            }
        }

        foreach (Item item in ListOfAllStatBoostItems)
        {
            if (item.ItemID == ID)
            {
                return PrepareThisFiveTieredItem_ChangingRarity(item);
            }
        }

        return null; //if this happens then smth is wrong!
    }

    /// <summary>
    /// Draws weapons at random until one has a MinimumRarity at or below the request and is
    /// unlocked for the profile. It then clones that weapon, so SetRarity and InitializeItem change
    /// the copy rather than the list asset. ForceSkillRarity and ForAI are passed straight on to
    /// InitializeItem.
    /// </summary>
    public Item GetRandomInstantiatedWeapon(Rarity rarity, int ForceSkillRarity = 0, bool ForAI = false)
    {

        Item ItemToInstantiate = null;

        do
        {
            ItemToInstantiate = ListOfAllWeapons[Random.Range(0, ListOfAllWeapons.Count)];
        } while (ItemToInstantiate.MinimumRarity > rarity || ItemToInstantiate.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel);

        ItemToInstantiate = Instantiate(ItemToInstantiate);
        ItemToInstantiate.SetRarity(rarity);
        ItemToInstantiate.InitializeItem(ForceSkillRarity, ForAI);

        return ItemToInstantiate;
    }

    /// <summary>
    /// Same rejection sampling as GetRandomInstantiatedWeapon, over ListOfAllArmor.
    /// </summary>
    public Item GetRandomInstantiatedArmor(Rarity rarity, int ForceSkillRarity = 0, bool ForAI = false)
    {
        Item ItemToInstantiate = null;

        do
        {
            ItemToInstantiate = ListOfAllArmor[Random.Range(0, ListOfAllArmor.Count)];
        } while (ItemToInstantiate.MinimumRarity > rarity || ItemToInstantiate.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel);

        ItemToInstantiate = Instantiate(ItemToInstantiate);
        ItemToInstantiate.SetRarity(rarity);
        ItemToInstantiate.InitializeItem(ForceSkillRarity, ForAI);

        return ItemToInstantiate;
    }

    /// <summary>
    /// Only Legendary and Common are remapped, to Epic and Uncommon; other rarities pass through
    /// unchanged.
    /// </summary>
    public Item GetRandomInstantiatedSpellbook(Rarity rarity, SkillCategory skillCategory = SkillCategory.Unspecified)
    {
        if (rarity == Rarity.Legendary)
        {
            rarity = Rarity.Epic;
        }
        else if (rarity == Rarity.Common)
        {
            rarity = Rarity.Uncommon;
        }



        // Unlike most random getters here, this makes a single draw with no unlock check.
        Item spellbook = Instantiate(ListOfAllSpellbooks[Random.Range(0, ListOfAllSpellbooks.Count)]);
        // Assigned on the clone before SetRarity and InitializeItem run.
        spellbook.SkillCategory = skillCategory;
        spellbook.SetRarity(rarity);
        spellbook.InitializeItem();
        return spellbook;
    }

    public Item GetRandomInstantiatedJewellery(Rarity rarity)
    {
        if (rarity == Rarity.Legendary)
        {
            rarity = Rarity.Epic;
        }
        else if (rarity == Rarity.Common)
        {
            rarity = Rarity.Uncommon;
        }

        Item instantiateItem = null;

        // Redraws until the item is unlocked. Rarity plays no part in the choice and is only
        // applied to the clone.
        do
        {
            instantiateItem = ListOfAllJewellery[Random.Range(0, ListOfAllJewellery.Count)];
        } while (instantiateItem.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel);







        instantiateItem = Instantiate(instantiateItem);
        instantiateItem.SetRarity(rarity);
        instantiateItem.InitializeItem();
        return instantiateItem;
    }

    public Item GetRandomInstantiatedRelic(Rarity rarity)
    {
        if (rarity == Rarity.Legendary)
        {
            rarity = Rarity.Epic;
        }
        else if (rarity == Rarity.Common)
        {
            rarity = Rarity.Uncommon;
        }

        Item instantiateItem = null;

        do
        {
            // Picks the tier list that Start built for the clamped rarity. Any rarity outside
            // Uncommon to Epic, such as Cursed, draws from the untiered list instead. The tier
            // lists are empty until Start has run.
            if (rarity == Rarity.Epic)
            {
                instantiateItem = ListOfLevel3Relics[Random.Range(0, ListOfLevel3Relics.Count)];
            }
            else if (rarity == Rarity.Rare)
            {
                instantiateItem = ListOfLevel2Relics[Random.Range(0, ListOfLevel2Relics.Count)];
            }
            else if (rarity == Rarity.Uncommon)
            {
                instantiateItem = ListOfLevel1Relics[Random.Range(0, ListOfLevel1Relics.Count)];
            }
            else
            {
                instantiateItem = ListOfAllRelics[Random.Range(0, ListOfAllRelics.Count)];
            }
        } while (instantiateItem.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel);

        // There is no SetRarity here, so the clone keeps its asset's rarity, which for a tier draw
        // equals the clamped request.
        instantiateItem = Instantiate(instantiateItem);
        instantiateItem.InitializeItem();
        return instantiateItem;
    }

    /// <summary>
    /// Same tier lookup and unlock redraw as GetRandomInstantiatedRelic, over the battle-usable
    /// tiers, and it likewise keeps the asset's rarity.
    /// </summary>
    public Item GetRandomInstantiatedBattleUsable(Rarity rarity)
    {
        if (rarity == Rarity.Legendary)
        {
            rarity = Rarity.Epic;
        }
        else if (rarity == Rarity.Common)
        {
            rarity = Rarity.Uncommon;
        }

        Item instantiateItem = null;

        do
        {
            if (rarity == Rarity.Epic)
            {
                instantiateItem = ListOfLevel3BattleUsables[Random.Range(0, ListOfLevel3BattleUsables.Count)];
            }
            else if (rarity == Rarity.Rare)
            {
                instantiateItem = ListOfLevel2BattleUsables[Random.Range(0, ListOfLevel2BattleUsables.Count)];
            }
            else if (rarity == Rarity.Uncommon)
            {
                instantiateItem = ListOfLevel1BattleUsables[Random.Range(0, ListOfLevel1BattleUsables.Count)];
            }
            else
            {
                instantiateItem = ListOfAllBattleUsables[Random.Range(0, ListOfAllBattleUsables.Count)];
            }


        } while (instantiateItem.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel);

        instantiateItem = Instantiate(instantiateItem);
        instantiateItem.InitializeItem();
        return instantiateItem;
    }

    public Item GetRandomInstantiatedAccessorySlotItem(Rarity rarity)
    {
        if (rarity == Rarity.Legendary)
        {
            rarity = Rarity.Epic;
        }
        else if (rarity == Rarity.Common)
        {
            rarity = Rarity.Uncommon;
        }

        // Random.value lies in 0 to 1, which gives about 43% relic, 43% battle usable and 14%
        // jewellery.
        float rng = Random.value;

        if (rng <= 0.43f)
        {
            return GetRandomInstantiatedRelic(rarity);
        }
        else if (rng <= 0.86f)
        {
            return GetRandomInstantiatedBattleUsable(rarity);
        }
        else
        {
            return GetRandomInstantiatedJewellery(rarity);
        }
    }

    /// <summary>
    /// No clamp and no unlock check: any rarity, including Legendary, is applied to a single random
    /// draw.
    /// </summary>
    public Item GetRandomInstantiatedStatBoostItem(Rarity rarity)
    {
        Item instantiateItem = Instantiate(ListOfAllStatBoostItems[Random.Range(0, ListOfAllStatBoostItems.Count)]);
        instantiateItem.SetRarity(rarity);
        instantiateItem.InitializeItem();
        return instantiateItem;
    }

    /// <summary>
    /// Samples with replacement for an unlocked entry whose own rarity equals the raised request
    /// exactly. The counter runs from 0 to 50, so there are at most 51 draws. If none fits, null is
    /// returned, and a match can be missed by chance even when one exists.
    /// </summary>
    public Item GetRandomSpecialWeapon(Rarity rarity) //if rarity lower than min it will set it to the minimum possible value
    {
        if (rarity < GlobalVariables.MinimumRarityForRareWeaponSpawns)
        {
            rarity = GlobalVariables.MinimumRarityForRareWeaponSpawns;
        }

        Item instantiateItem;

        int AttemptCounter = 0;
        bool Found = false;
        do
        {
            instantiateItem = ListOfSpecialWeapons[Random.Range(0, ListOfSpecialWeapons.Count)];
            if (instantiateItem.UnlockedAtPlayerLevel <= PlayerProfile.instance.PlayerProgressLevel && instantiateItem.ItemRarity == rarity)
            {
                Found = true;
                break;
            }
            
            AttemptCounter++;

        } while (AttemptCounter <= 50);

        if (!Found || instantiateItem == null)
        {
            instantiateItem = null;
        }
        else
        {
            // The clone keeps its asset's rarity, which the match test has already made equal to
            // the request.
            instantiateItem = Instantiate(instantiateItem);
            instantiateItem.InitializeItem();
        }

        return instantiateItem;
    }

    /// <summary>
    /// Same bounded search as GetRandomSpecialWeapon, but with the armor minimum rarity and
    /// ListOfSpecialArmor.
    /// </summary>
    public Item GetRandomSpecialArmor(Rarity rarity)
    {
        if (rarity < GlobalVariables.MinimumRarityForRareArmorSpawns)
        {
            rarity = GlobalVariables.MinimumRarityForRareArmorSpawns;
        }

        Item instantiateItem;
        int AttemptCounter = 0;
        bool Found = false;
        do
        {
            instantiateItem = ListOfSpecialArmor[Random.Range(0, ListOfSpecialArmor.Count)];
            if (instantiateItem.UnlockedAtPlayerLevel <= PlayerProfile.instance.PlayerProgressLevel && instantiateItem.ItemRarity == rarity)
            {
                Found = true;
                break;
            }
            
            AttemptCounter++;

        } while (AttemptCounter <= 50);

        if (!Found || instantiateItem == null)
        {
            instantiateItem = null;
        }
        else
        {
            instantiateItem = Instantiate(instantiateItem);
            instantiateItem.InitializeItem();
        }

        return instantiateItem;
    }

    /// <summary>
    /// Only the unlock level is checked, so an entry of any rarity in ListOfSpecialAccessories can
    /// come back; the result is null after 51 misses.
    /// </summary>
    public Item GetRandomSpecialLegendaryAccessory()
    {
        Item instantiateItem;
        int AttemptCounter = 0;
        bool Found = false;
        do
        {
            instantiateItem = ListOfSpecialAccessories[Random.Range(0, ListOfSpecialAccessories.Count)];
            if (instantiateItem.UnlockedAtPlayerLevel <= PlayerProfile.instance.PlayerProgressLevel)
            {
                Found = true;
                break;
            }
            
            AttemptCounter++;

        } while (AttemptCounter <= 50);

        if (!Found || instantiateItem == null)
        {
            instantiateItem = null;
        }
        else
        {
            instantiateItem = Instantiate(instantiateItem);
            instantiateItem.InitializeItem();
        }

        return instantiateItem;
    }

    /// <summary>
    /// Searches on unlock level alone, then clamps the request to Uncommon through Epic and applies
    /// it to the clone, so Legendary becomes Epic. After 51 misses the result is null and the
    /// rarity is never used.
    /// </summary>
    public Item GetRandomSpecialConsumable(Rarity rarity)
    {
        Item instantiateItem;
        int AttemptCounter = 0;
        bool Found = false;
        do
        {
            instantiateItem = ListOfSpecialConsumables[Random.Range(0, ListOfSpecialConsumables.Count)];

            if (instantiateItem.UnlockedAtPlayerLevel <= PlayerProfile.instance.PlayerProgressLevel)
            {
                Found = true;
                break;
            }
            
            AttemptCounter++;

        } while (AttemptCounter <= 50);

        if (!Found || instantiateItem == null)
        {
            instantiateItem = null;
        }
        else
        {
            instantiateItem = Instantiate(instantiateItem);
            if (rarity < Rarity.Uncommon) //3-tiered item if common gets to uncommon
            {
                rarity = Rarity.Uncommon;
            }
            else if (rarity > Rarity.Epic)
            {
                rarity = Rarity.Epic;
            }

            instantiateItem.SetRarity(rarity);

            instantiateItem.InitializeItem();
        }

        return instantiateItem;
    }

    public Item GetAccessorySlotItemForAI(Rarity rarity, int AvoidThisItemID = -9999)
    {
        float rng = Random.value;

        Item itemToReturn;

        // Repeats the whole accessory-slot draw, category included, until the item is unlocked,
        // has an ID other than AvoidThisItemID and is marked AIFriendly.
        do
        {
            itemToReturn = GetRandomInstantiatedAccessorySlotItem(rarity);
        } while (itemToReturn.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel || itemToReturn.ItemID == AvoidThisItemID || itemToReturn.AIFriendly == false); //incase of error

        return itemToReturn;
    }

    /// <summary>
    /// Collects list assets, not clones, whose unlock level equals level exactly. Spellbooks, stat
    /// boosts and story items are not scanned.
    /// </summary>
    public List<ITooltippable> GetAllUnlockablesForLevel(int level)
    {
        List<ITooltippable> unlockables = new List<ITooltippable>();

        foreach (Item item in ListOfAllWeapons)
        {
            if (item.UnlockedAtPlayerLevel == level)
            {
                unlockables.Add(item);
            }
        }

        foreach (Item item in ListOfAllArmor)
        {
            if (item.UnlockedAtPlayerLevel == level)
            {
                unlockables.Add(item);
            }
        }

        foreach (Item item in ListOfSpecialWeapons)
        {
            if (item.UnlockedAtPlayerLevel == level)
            {
                unlockables.Add(item);
            }
        }

        foreach (Item item in ListOfSpecialArmor)
        {
            if (item.UnlockedAtPlayerLevel == level)
            {
                unlockables.Add(item);
            }
        }

        foreach (Item item in ListOfSpecialAccessories)
        {
            if (item.UnlockedAtPlayerLevel == level)
            {
                unlockables.Add(item);
            }
        }

        foreach (Item item in ListOfSpecialConsumables)
        {
            if (item.UnlockedAtPlayerLevel == level)
            {
                unlockables.Add(item);
            }
        }

        foreach (Item item in ListOfAllJewellery)
        {
            if (item.UnlockedAtPlayerLevel == level)
            {
                unlockables.Add(item);
            }
        }

        foreach (Item item in ListOfAllRelics)
        {
            if (item.UnlockedAtPlayerLevel == level)
            {
                unlockables.Add(item);
            }
        }

        foreach (Item item in ListOfAllBattleUsables)
        {
            if (item.UnlockedAtPlayerLevel == level)
            {
                unlockables.Add(item);
            }
        }

        return unlockables;
    }

    /// <summary>
    /// Clones HealingPotion and applies the requested rarity with no clamp.
    /// </summary>
    public Item GetInstantiatedHealingPotion(Rarity rarity)
    {
        Item instantiateItem = Instantiate(HealingPotion);
        instantiateItem.SetRarity(rarity);
        instantiateItem.InitializeItem();
        return instantiateItem;
    }

    /// <summary>
    /// Returns the stored asset itself, not a clone, so a caller that changes it changes the list's
    /// entry; the result is null when no ID matches.
    /// </summary>
    public Item GetSpecialStoryItem(int id)
    {
        foreach (Item item in SpecialStoryItems)
        {
            if (id == item.ItemID)
            {
                return item;
            }
        }

        return null;
    }


    //DEBUGGGGGGGGGGGGGGGGGGGGG

        public void DoesRelicHaveThisSpeciality(CharacterSpeciality type)
    {
        // Logs the name of each relic whose primary or secondary special effect is type.
        foreach (Item item in ListOfAllRelics)
        {
            if (item.GivesSpecialEffect == type || item.SecondarySpecialEffect == type)
            {
                Debug.Log(item.name);
            }
        }
    }

    /// <summary>
    /// Logs the names of relics and battle usables whose asset rarity equals rarity.
    /// </summary>
    public void DoesPrintAccessoriesOfRarity(Rarity rarity)
    {
        foreach (Item item in ListOfAllRelics)
        {
            if (item.ItemRarity == rarity)
            {
                Debug.Log(item.name);
            }
        }

        foreach (Item item in ListOfAllBattleUsables)
        {
            if (item.ItemRarity == rarity)
            {
                Debug.Log(item.name);
            }
        }
    }
}
