/*
 * Defines an item asset that rolls its own stats, skill and price, applies its effect to a
 * Character when used, and builds its tooltip text. InitializeItem runs the type-specific setup
 * first. For stat-bearing gear it spends a point budget through DistributeStats and FillStat, may
 * then attach a skill, and finally calls GenerateValueAndPrice. DiscountedStats is the state
 * shared between these steps: distribution fills it, and it lowers both the point cost of the
 * listed stats and their weight in the price. GetDescription and the ITooltippable members only
 * read the fields that initialization leaves behind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

/// <summary>
/// Adds an "Item" entry to the Unity Create menu so designers can make new item assets in the
/// editor.
/// </summary>
[CreateAssetMenu(fileName = "New Item", menuName = "Item")]
public class Item : ScriptableObject, ITooltippable
{
    /// <summary>
    /// Player level needed to unlock the item; nothing in this class reads it.
    /// </summary>
    public int UnlockedAtPlayerLevel;

    public int ItemID;
    /// <summary>
    /// Base point budget that DistributeStats spends on bonuses. Rarity adds to it, and
    /// SpecialEquippable items only get stats when it is above zero.
    /// </summary>
    public int ItemStatPoints = 0;
    public Sprite Icon;
    /// <summary>
    /// Not read in this class, whereas ItemRarity drives the stat budget, skill chance, pricing and
    /// text colour.
    /// </summary>
    public Rarity MinimumRarity;
    public Rarity ItemRarity;
    public ItemType Type;
    /// <summary>
    /// Flat amount added to the item value before the global price multiplier is applied.
    /// </summary>
    public int PresetPricePremium;
    /// <summary>
    /// Rounded value from GenerateValueAndPrice, before PriceMultiplier, Discount and the random
    /// spread.
    /// </summary>
    public int InternalValue;
    /// <summary>
    /// InternalValue scaled by PriceMultiplier with no randomness; GetSellPrice can use it for a
    /// stable sell price.
    /// </summary>
    public int InternalValueWithPriceMultiplier;
    /// <summary>
    /// Randomised price after discount and multiplier, set by GenerateValueAndPrice and lowered
    /// again by SetDiscount.
    /// </summary>
    public int ItemPrice;
    /// <summary>
    /// Percentage from 0 to 100 that is taken off the rolled price; 25 keeps 75% of it.
    /// </summary>
    public int Discount;

    /// <summary>
    /// Equipment slot; -1 means none. Slots 0, 1 and 2 each add a slot sprite to the description,
    /// and slot 1 also lists Protection before the damage lines.
    /// </summary>
    public int EquippableSlot = -1;

    /// <summary>
    /// The twelve bonus fields below are rolled by DistributeStats, scaled for stat boosts, added
    /// to a character by UseItem, priced by GenerateValueAndPrice and changed by IncreaseStat.
    /// </summary>
    public int STRBonus;
    public int AGIBonus;
    public int WISBonus;
    public int VITBonus;

    public int PhysicalDamageBonus;
    public int KnockbackChanceBonus;
    public int MaxAPBonus;
    public int CriticalChanceBonus;
    
    public int MaxMPBonus;
    public int MagicDamageBonus;

    public int MaxHPBonus;
    public int ProtectionBonus;

    /// <summary>
    /// Scales both the stored multiplied value and the final price; 1 leaves them unchanged.
    /// </summary>
    public float PriceMultiplier = 1;
    /// <summary>
    /// Uses left; UseItem takes one away after every successful use.
    /// </summary>
    public int ConsumableCharges = 99;
    /// <summary>
    /// For gear this may be preset on the asset or rolled in InitializeItem. A non-spellbook skill
    /// is replaced by an instantiated copy, so the copy's changes never touch the shared asset.
    /// </summary>
    public Skill GivesSkill;
    /// <summary>
    /// Category that spellbooks pass when drawing their skill in InitializeItem.
    /// </summary>
    public SkillCategory SkillCategory;
    /// <summary>
    /// Perk taught by GainSpecificPerk items; InitializeItem draws it at the item's rarity.
    /// </summary>
    public Perk GivesPerk;
    public CharacterSpeciality GivesSpecialEffect;
    public CharacterSpeciality SecondarySpecialEffect;
    /// <summary>
    /// Buff whose name fills the &lt;RELATEDBUFF&gt; token in the description and which is added as
    /// a child tooltip.
    /// </summary>
    public Buff RelatedBuff;
    /// <summary>
    /// Tile type named in the description and shown as a child tooltip; None turns both off.
    /// </summary>
    public DynamicTileType RelatedDynamicTile;

    /// <summary>
    /// Holds the final point budget from the last DistributeStats run so it can be inspected.
    /// </summary>
    public float Debug_StatPointsTotal = 0;

    public bool RemoveFromDemo = false;

    /// <summary>
    /// Not read in this class; the AI variant of item generation is chosen by the ForAI argument of
    /// InitializeItem.
    /// </summary>
    public bool AIFriendly = true;

    /// <summary>
    /// Stats that always receive a share of the budget first, before any secondary stats.
    /// </summary>
    [SerializeField]
    private List<StatTypes> MainStats = new List<StatTypes>();

    /// <summary>
    /// One weighted entry in the secondary-stat pool. Value is a relative weight used both to pick
    /// the stat and, later, to decide how often it is filled.
    /// </summary>
    [Serializable]
    private class StatInitValue
    {
        public StatTypes StatType;
        public float Value;
    }

    /// <summary>
    /// Pool from which up to five secondary stats are drawn by weight, each at most once per roll.
    /// </summary>
    [SerializeField]
    private List<StatInitValue> PotentialSecondaryStats = new List<StatInitValue>();

    /// <summary>
    /// Physical or magic stats that appeared after a stat of the other kind while being rolled.
    /// FillStat charges them less and GenerateValueAndPrice values them less. Entries stay on the
    /// object after InitializeItem returns.
    /// </summary>
    public List<StatTypes> DiscountedStats = new List<StatTypes>();

    /// <summary>
    /// Base percent chance for gear to roll a skill; rarity adds to it or takes from it.
    /// </summary>
    public float InnateSkillChance;

    public void SetRarity(Rarity newValue)
    {
        ItemRarity = newValue;
    }

    /// <summary>
    /// Rolls the item's content. ForceSkillRarity above zero is cast to a Rarity and always gives a
    /// skill of that rarity, skipping the chance roll. ForAI is passed to the skill lookup and
    /// makes HP cost more points in FillStat. Fields are changed in place, so calling it again
    /// stacks on the current values.
    /// </summary>
    public void InitializeItem(int ForceSkillRarity = 0, bool ForAI = false)
    {
        bool DistributePoints = false;
        bool SpawnSkill = true;
        // Equippable always gets stats and may roll a skill. SpecialEquippable gets stats only
        // with a positive base budget and never rolls a skill here. StatBoost and GainSpecificPerk
        // get no stat roll at all.
        if (Type == ItemType.Equippable)
        {
            DistributePoints = true;
        }
        else if (Type == ItemType.SpecialEquippable)
        {
            if (ItemStatPoints > 0)
            {
                DistributePoints = true;
            }
            SpawnSkill = false;
        }
        else if (Type == ItemType.StatBoost)
        {
            MultiplyStatBoostEffectsBasedOnRarity();
        }
        else if(Type == ItemType.GainSpecificPerk)
        {
            GivesPerk = GlobalPerkDatabase.instance.GetPerk(ItemRarity);
        }

        // DistributeStats runs before any skill is rolled, so its 0.9 budget cut applies only to a
        // skill already set on the asset, not to one generated below.
        if (DistributePoints)
        {
            DistributeStats();

            if (SpawnSkill)
            {
                // The category leans toward whichever side has more bonus points. A tie, including
                // zero against zero, stays Unspecified.
                SkillCategory skillCategory = SkillCategory.Unspecified;

                int physicalness = HowManyPhysicalStatsThisItemHas();
                int magicness = HowManyMagicStatsThisItemHas();

                if (physicalness > magicness)
                {
                    skillCategory = SkillCategory.Physical;
                }
                else if (magicness > physicalness)
                {
                    skillCategory = SkillCategory.Magic;
                }

                // Random.value lies in [0,1]. Above 0.6 (about 40%) the category from the stats is
                // kept, from above 0.2 up to 0.6 (about 40%) it becomes Support, and at 0.2 or
                // below (about 20%) it becomes Unspecified.
                float categoryRoll = UnityEngine.Random.value;
                if (!(categoryRoll > 0.6f))
                {
                    if (categoryRoll > 0.2f)
                    {
                        skillCategory = SkillCategory.Support;
                    }
                    else
                    {
                        skillCategory = SkillCategory.Unspecified;
                    }
                }
                
                if (ForceSkillRarity > 0)
                {
                    GivesSkill = GlobalSkillList.instance.GetSkill((Rarity)ForceSkillRarity, true, ForAI, skillCategory);
                }
                else
                {
                    // Items below the global minimum rarity never roll a skill unless one is
                    // forced.
                    if (ItemRarity >= GlobalVariables.MinimumRarityToGenerateSkillsOnItems)
                    {
                        float ChanceToSpawnSkill = InnateSkillChance;

                        float RarityDifference = 0;

                        // Rarity moves the chance up or down; Cursed leaves it unchanged. For
                        // example, InnateSkillChance 20 on a Rare item gives 26.
                        switch (ItemRarity)
                        {
                            case Rarity.Common:
                                RarityDifference -= 40;
                                break;
                            case Rarity.Uncommon:
                                RarityDifference -= 20;
                                break;
                            case Rarity.Rare:
                                RarityDifference += 6;
                                break;
                            case Rarity.Epic:
                                RarityDifference += 15;
                                break;
                            case Rarity.Legendary:
                                RarityDifference += 25;
                                break;
                            case Rarity.Cursed:
                                break;
                        }

                        // Random.Range(0, 100) on ints returns 0 to 99, so a chance of 26 succeeds
                        // on 26 of the 100 possible results, and a chance at or below 0 never
                        // does.
                        ChanceToSpawnSkill += RarityDifference;

                        if (UnityEngine.Random.Range(0, 100) < ChanceToSpawnSkill)
                        {
                            // Passes the float rarity adjustment, not the Rarity value, to
                            // GetSkill.
                            GivesSkill = GlobalSkillList.instance.GetSkill(RarityDifference, true, ForAI, skillCategory);
                        }
                    }
                }
            }


            
        }
        // Spellbooks always draw a new skill at the item's rarity, using the asset's SkillCategory
        // and not the stat-based one, and then take the book icon for that skill's category.
        if (Type == ItemType.Spellbook)
        {
            GivesSkill = GlobalSkillList.instance.GetSkill(ItemRarity, true, false, SkillCategory);
            Icon = GlobalMiscSprites.instance.GetSpriteForSkillbook(GivesSkill.SkillCategory);
        }
        else
        {
            if (GivesSkill != null)
            {
                // Instantiate clones the skill object, so the item-skill flag, mana change and
                // cooldown change below touch only this item's copy.
                GivesSkill = Instantiate(GivesSkill);
                GivesSkill.ItemSkill = true;
                if (!GlobalVariables.ItemSkillsCostMana)
                {
                    GivesSkill.ManaCost = 0;
                }

                // Extra cooldown is added for gear-type items; battle-usable items and relics keep
                // the skill's own cooldown.
                if (Type != ItemType.BattleUsable && Type != ItemType.Relic && Type != ItemType.Spellbook)
                {
                    GivesSkill.MaxCooldown += GlobalVariables.NormalItemSkillsExtraCooldown;
                }
            }
        }

        // Pricing comes last because it reads the final bonuses, DiscountedStats and GivesSkill.
        GenerateValueAndPrice(GlobalVariables.DefaultPriceRandomization);

        // Scales the preset stat-boost values by rarity: Common and Cursed x1, Uncommon x2, Rare
        // x3, Epic x4, Legendary x5. For example, STRBonus 2 on an Epic item becomes 8.
        void MultiplyStatBoostEffectsBasedOnRarity()
        {
            float multiplier = 1;
            switch (ItemRarity)
            {
                case Rarity.Uncommon:
                    multiplier = 2;
                    break;
                case Rarity.Rare:
                    multiplier = 3;
                    break;
                case Rarity.Epic:
                    multiplier = 4;
                    break;
                case Rarity.Legendary:
                    multiplier = 5;
                    break;
                case Rarity.Cursed:
                    break;
                case Rarity.Common:
                    break;
            }

            STRBonus = Mathf.RoundToInt(STRBonus * multiplier);
            AGIBonus = Mathf.RoundToInt(AGIBonus * multiplier);
            WISBonus = Mathf.RoundToInt(WISBonus * multiplier);
            VITBonus = Mathf.RoundToInt(VITBonus * multiplier);
            PhysicalDamageBonus = Mathf.RoundToInt(PhysicalDamageBonus * multiplier);
            KnockbackChanceBonus = Mathf.RoundToInt(KnockbackChanceBonus * multiplier);
            CriticalChanceBonus = Mathf.RoundToInt(CriticalChanceBonus * multiplier);
            MaxAPBonus = Mathf.RoundToInt(MaxAPBonus * multiplier);
            MaxMPBonus = Mathf.RoundToInt(MaxMPBonus * multiplier);
            MagicDamageBonus = Mathf.RoundToInt(MagicDamageBonus * multiplier);
            MaxHPBonus = Mathf.RoundToInt(MaxHPBonus * multiplier);
            ProtectionBonus = Mathf.RoundToInt(ProtectionBonus * multiplier);
        }

        // Spends a rarity-scaled point budget. The main stats get random shares first, AP
        // secondaries get two fills each, and weighted random draws among the chosen secondaries
        // take the rest. Each fill subtracts that stat's cost, so the budget buys fewer of the
        // costly stats.
        void DistributeStats()
        {
            float TotalStatPoints = (float)ItemStatPoints;

            // upTo and add are the inclusive bounds on how many stats the item will have. add2 is
            // the per-rarity bump to the budget; for example, Rare with 20 base points gives 20 +
            // 8 * 2.4 = 39.2.
            int upTo = 2;
            int add = 5;
            float add2 = 8;
            if (ItemRarity == Rarity.Common)
            {
                upTo = 2;
                add = 2;
            }
            else if (ItemRarity == Rarity.Uncommon)
            {
                upTo = 2;
                add = 2;
                TotalStatPoints += add2;
            }
            else if (ItemRarity == Rarity.Rare)
            {
                upTo = 2;
                add = 3;
                TotalStatPoints += add2 * 2.4f;
            }
            else if (ItemRarity == Rarity.Epic)
            {
                upTo = 3;
                add = 4;
                TotalStatPoints += add2 * 3.8f;
            }
            else if (ItemRarity == Rarity.Legendary)
            {
                upTo = 3;
                add = 5;
                TotalStatPoints += add2 * 5.3f;
            }
            
            if(GivesSkill != null)
            {
                TotalStatPoints *= 0.9f;
            }

            Debug_StatPointsTotal = TotalStatPoints;

            // The int Random.Range excludes its upper bound, so add + 1 makes add reachable. Main
            // stats count toward the total. For example, Rare rolls 2 or 3, and with one main stat
            // that leaves 1 or 2 secondaries, clamped to 0..5.
            int AmountOfPotentialStatsToUse = Mathf.Clamp(UnityEngine.Random.Range(upTo, add + 1) - MainStats.Count, 0, 5);

            List<StatInitValue> FinalPotentialStats = new List<StatInitValue>();

            float PhysicalStats = 0;
            float MagicalStats = 0;

            // More secondaries leave less for the main stats: with 2 secondaries each main-stat
            // share is drawn from 0.56 to 0.86, split across the main stats.
            float randomMax = 0.7f - AmountOfPotentialStatsToUse * 0.07f;

            //MainStats
            foreach (StatTypes StatType in MainStats)
            {
                // A physical stat counts as discounted only if a magic stat was counted before it,
                // and the reverse, so the first side to appear keeps full cost.
                if (GlobalVariables.ItemHybridDamageDiscount)
                {
                    if (StatType == StatTypes.STR || StatType == StatTypes.PhysicalDamage)
                    {
                        PhysicalStats++;
                        if (MagicalStats > 0)
                        {
                            DiscountedStats.Add(StatType);
                        }
                    }
                    else if (StatType == StatTypes.WIS || StatType == StatTypes.MagicDamage)
                    {
                        MagicalStats++;
                        if (PhysicalStats > 0)
                        {
                            DiscountedStats.Add(StatType);
                        }
                    }
                }

                // The loop divides the points spent on this stat by the points still left, not by
                // the starting budget. For example, with 39.2 points, STR at cost 2.25 and a share
                // of 0.6, it stops after 7 fills: 15.75 against 23.45 left.
                float ToPoints = UnityEngine.Random.Range(randomMax, randomMax + 0.3f) / MainStats.Count;
                float utp = 0;
                while(utp / TotalStatPoints < ToPoints)
                {
                    float ptp = TotalStatPoints;
                    FillStat(StatType);
                    utp += (ptp - TotalStatPoints);

                }
            }

            //PotentialStats

            if (PotentialSecondaryStats.Count <= AmountOfPotentialStatsToUse)
            {
                FinalPotentialStats.AddRange(PotentialSecondaryStats);
            }
            else
            {
                int upToAdd = AmountOfPotentialStatsToUse;
                List<StatInitValue> AvailableStats = new List<StatInitValue>();
                foreach (StatInitValue PotentialStat in PotentialSecondaryStats)
                {
                    AvailableStats.Add(PotentialStat);
                }
                // Each pass makes a roulette pick over the remaining weights and then removes the
                // pick, so no secondary stat is chosen twice.
                for (int u = 0; u < upToAdd; u++)
                {
                    float sum = 0;
                    float sum2 = 0;
                    foreach (StatInitValue PotentialStat in AvailableStats)
                    {
                        sum += PotentialStat.Value;
                    }
                    // The float Random.Range can return its maximum, so a roll equal to the sum
                    // matches no entry in the loop below.
                    float rand = UnityEngine.Random.Range(0, sum);

                    foreach (StatInitValue PotentialStat in AvailableStats)
                    {
                        sum2 += PotentialStat.Value;
                        if (rand < sum2)
                        {
                            FinalPotentialStats.Add(PotentialStat);

                            if (GlobalVariables.ItemHybridDamageDiscount)
                            {
                                if (PotentialStat.StatType == StatTypes.STR || PotentialStat.StatType == StatTypes.PhysicalDamage)
                                {
                                    PhysicalStats++;
                                    if (MagicalStats > 0)
                                    {
                                        DiscountedStats.Add(PotentialStat.StatType);
                                    }
                                }
                                else if (PotentialStat.StatType == StatTypes.WIS || PotentialStat.StatType == StatTypes.MagicDamage)
                                {
                                    MagicalStats++;
                                    if (PhysicalStats > 0)
                                    {
                                        DiscountedStats.Add(PotentialStat.StatType);
                                    }
                                }
                            }
                            break;
                        }
                    }

                    // Removes the most recently added stat from the pool so the next pass draws
                    // among the rest.
                    AvailableStats.Remove(FinalPotentialStats[FinalPotentialStats.Count - 1]);
                }
            }

            //Fallback when no secondary stats were chosen
            if (FinalPotentialStats.Count == 0)
            {
                // With no secondaries, the main stats take turns until the budget reaches zero or
                // below, so the last round can overspend by up to one stat cost per main stat.
                while (TotalStatPoints > 0)
                {
                    foreach (StatTypes StatType in MainStats)
                    {
                        FillStat(StatType);
                    }
                }

                return;
            }
            //everything else
            float weight = 0;
            foreach (StatInitValue PotentialStat in FinalPotentialStats)
            {
                weight += PotentialStat.Value;
            }


            // AP costs 4.5, so it is filled twice up front, while the budget is still large,
            // rather than left to the weighted loop.
            foreach (StatInitValue PotentialStat in FinalPotentialStats)
            {
                if (PotentialStat.StatType == StatTypes.AP)
                {
                    FillStat(PotentialStat.StatType);
                    FillStat(PotentialStat.StatType);
                }
            }
            // Draws by weight until the budget is spent; the last fill can take it below zero. For
            // example, weights 3 and 1 give the first stat about 75% of the draws.
            while (TotalStatPoints > 0)
            {
                float val = UnityEngine.Random.Range(0, weight);
                
                float w = 0;
                foreach (StatInitValue PotentialStat in FinalPotentialStats)
                {
                    w += PotentialStat.Value;
                    if (val < w)
                    {
                        FillStat(PotentialStat.StatType);
                        break;
                    }
                }
            }

            // Adds one unit of a stat and charges its cost to the budget. Knockback and crit add 2
            // per fill and MP and HP add 4, with costs that differ per stat. An unlisted stat adds
            // nothing but still costs 1.
            void FillStat(StatTypes stat)
            {
                float statCost = 1;
                switch (stat)
                {
                    case StatTypes.STR:
                        STRBonus += 1;
                        statCost = 2.25f;
                        break;
                    case StatTypes.AGI:
                        AGIBonus += 1;
                        statCost = 2.2f;
                        break;
                    case StatTypes.WIS:
                        WISBonus += 1;
                        statCost = 2.25f;
                        break;
                    case StatTypes.VIT:
                        VITBonus += 1;
                        statCost = 2.15f;
                        break;
                    case StatTypes.PhysicalDamage:
                        PhysicalDamageBonus += 1;
                        statCost = 1.5f;
                        break;
                    case StatTypes.KnockbackChance:
                        KnockbackChanceBonus += 2;
                        statCost = 1.0f;
                        break;
                    case StatTypes.AP:
                        // AP is always charged 4.5, but the point is only granted when at least
                        // 4.5 remained before the charge.
                        if (TotalStatPoints >= 4.5f)
                        {
                            MaxAPBonus += 1;
                        }
                        statCost = 4.5f;
                        break;
                    case StatTypes.CriticalChance:
                        CriticalChanceBonus += 2;
                        statCost = 1.55f;
                        break;
                    case StatTypes.MP:
                        MaxMPBonus += 4;
                        statCost = 0.80f;
                        break;
                    case StatTypes.MagicDamage:
                        MagicDamageBonus += 1;
                        statCost = 1.5f;
                        break;
                    case StatTypes.HP:
                        MaxHPBonus += 4;
                        statCost = 1.8f;
                        if (ForAI)
                        {
                            // AI-bound items pay 1.8 * 1.3 = 2.34 per HP fill, so they end up with
                            // less HP from the same budget.
                            statCost *= 1.3f;
                        }
                        break;
                    case StatTypes.Protection:
                        ProtectionBonus += 1;
                        statCost = 1.0f;
                        break;
                    default:
                        break;
                }
                if (DiscountedStats.Contains(stat))
                {
                    // For example, a discount amount of 0.25 lowers STR from 2.25 to 1.6875 per
                    // point.
                    statCost *= 1 - GlobalVariables.HybridStatDiscounAmount;
                }
                TotalStatPoints -= statCost;
            }
        }
    }

    /// <summary>
    /// Sums bonus points rather than counting stats, and InitializeItem compares this sum with the
    /// magic sum to pick the skill category.
    /// </summary>
    public int HowManyPhysicalStatsThisItemHas()
    {
        return STRBonus + PhysicalDamageBonus;
    }

    public int HowManyMagicStatsThisItemHas()
    {
        return WISBonus + MagicDamageBonus;
    }

    /// <summary>
    /// Applies a consumable to the target. It returns 0 for a null target, -1 if there is no room
    /// for a skill, -2 if the skill is already known, -3 if there is no room for a perk, -4 if the
    /// perk is already owned, and 1 on success. A charge is used only on success, including for
    /// types with no branch here.
    /// </summary>
    public int UseItem(Character Target)
    {
        if (Target == null)
        {
            return 0;
        }

        if (Type == ItemType.StatBoost)
        {
            // Not read afterwards in this method.
            var PercentBeforeIncrease = Target.GetCurrentHPPercentage();

            // The speciality adds one to each bonus that is above zero, so a potion giving +2 STR
            // and +1 VIT gives +3 and +2.
            int bonus = 0;
            if (Target.DoesCharacterHaveThisSpeciality(CharacterSpeciality.PlusOneFromPotions))
            {
                bonus += 1;
            }

            if (STRBonus > 0){Target.STR.IncreaseBaseValue(STRBonus + bonus);}
            if(AGIBonus > 0){Target.AGI.IncreaseBaseValue(AGIBonus + bonus);}
            if(WISBonus > 0){Target.WIS.IncreaseBaseValue(WISBonus + bonus);}
            if(VITBonus > 0){Target.VIT.IncreaseBaseValue(VITBonus + bonus);}
            
            if(PhysicalDamageBonus > 0){Target.PhysicalDamage.IncreaseBaseValue(PhysicalDamageBonus + bonus);}
            if(KnockbackChanceBonus > 0){Target.KnockbackChance.IncreaseBaseValue(KnockbackChanceBonus + bonus);}
            if(MaxAPBonus > 0){Target.MaxAP.IncreaseBaseValue(MaxAPBonus + bonus);}
            if(CriticalChanceBonus > 0){Target.CriticalChance.IncreaseBaseValue(CriticalChanceBonus + bonus);}
            
            if(MaxMPBonus > 0){Target.MaxMP.IncreaseBaseValue(MaxMPBonus + bonus);}
            if(MagicDamageBonus> 0){Target.MagicDamage.IncreaseBaseValue(MagicDamageBonus + bonus);}
            
            if(MaxHPBonus > 0){Target.MaxHP.IncreaseBaseValue(MaxHPBonus + bonus);}
            if(ProtectionBonus > 0){Target.Protection.IncreaseBaseValue(ProtectionBonus + bonus);}

            // Runs after all base stats are raised so derived stats see the new values.
            Target.UpdateSecondaryStats();

            AudioManager.instance.PlayEffect("UseItem_Potion");
        }
        else if (Type == ItemType.Spellbook)
        {
            // The room check comes before the duplicate check, so a full character gets -1 even if
            // they also know the skill.
            if (!Target.DoesCharacterHaveRoomForNewSkill())
            {
                return -1;
            }

            if (Target.DoesCharacterHaveThisSkill(GivesSkill))
            {
                return -2;
            }

            Target.TryToLearnThisSkill(GivesSkill, true);
            AudioManager.instance.PlayEffect("UseItem_Book");
            AudioManager.instance.PlayEffect("UseItem_BookLearnSkill");
        }
        else if (Type == ItemType.GainSpecificPerk)
        {
            if (!Target.DoesCharacterHaveRoomForNewPerk())
            {
                return -3;
            }

            if (Target.DoesCharacterHaveThisPerk(GivesPerk))
            {
                return -4;
            }

            Target.GainPerk(GivesPerk, false);
            AudioManager.instance.PlayEffect("UseItem_Potion");
            AudioManager.instance.PlayEffect("UseItem_BookLearnSkill");
        }
        else if (Type == ItemType.GainRandomPerk)
        {
            if (!Target.DoesCharacterHaveRoomForNewPerk())
            {
                return -3;
            }

            Perk randomPerk;

            // Draws again until the perk is one the target lacks; the current perk list is also
            // passed to the database lookup.
            do
            {
                randomPerk = GlobalPerkDatabase.instance.GetPerk(this.ItemRarity, Target.Perks, false, true);
            }
            while (Target.DoesCharacterHaveThisPerk(randomPerk));

            Target.GainPerk(randomPerk, false);

            AudioManager.instance.PlayEffect("UseItem_Potion");
            AudioManager.instance.PlayEffect("UseItem_BookLearnSkill");
        }
        else if (Type == ItemType.HealingPotion)
        {
            // Heals by the integer rarity value times the per-rarity amount.
            Target.IncreaseCurrentHPOutsideOfCombat((int)ItemRarity * GlobalVariables.HealingPotionHealingPerRarity);
            AudioManager.instance.PlayEffect("UseItem_Potion");
        }

        this.ConsumableCharges--;
        return 1;
    }

    /// <summary>
    /// Builds the tooltip text. The first string is the item's own text. When a skill is shown for
    /// spellbooks or battle items, or when a perk is given, the list comes from that skill or
    /// perk's GetDescription with its first entry merged with or replaced by the item text.
    /// </summary>
    public List<string> GetDescription()
    {
        string desc = "";

        // The name is wrapped in the rarity colour tag so rich text shows it in that colour.
        desc += "<color=" + GlobalMiscInfo.instance.GetTextRarityColor(ItemRarity) + ">" + GetTranslatedName() + "</color>";
        
        int SpecialAdditions = 0;
        bool hasDescription = false;

        if (this.EquippableSlot == 0)
        {
            desc += "  <sprite index=25 color=#FBCFAE>";
        }
        else if (this.EquippableSlot == 1)
        {
            desc += "  <sprite index=26 color=#FBCFAE>";
        }
        else if (this.EquippableSlot == 2)
        {
            desc += "  <sprite index=27 color=#FBCFAE>";
        }

        string Stats = "";
        // Appends a small highlighted line. Only the first line added during this call is shifted
        // up slightly, because the SpecialAdditions counter is shared by every call in this
        // method.
        void AddSpecialTextLine(ref string desc, string addition)
        {
            addition = "<size=80%>" + "<sprite=17 color=#FFF76C>" + "<color=#FFC875>" + addition + "</color></size>";
            if (SpecialAdditions == 0)
            {
                addition = "<voffset=-0.2em>" + addition + "</voffset>";
            }
            desc += "\n" + addition;
            SpecialAdditions++;
        }

        // Stat boosts list only the four attribute bonuses as permanent increases, while other
        // bonuses scaled by rarity are applied by UseItem but not shown here.
        if (Type == ItemType.StatBoost)
        {
            Stats += "\n<size=75%><color=#FFDB9C>" + LocalizationManager.GetTranslation("GENERAL/Consumable") + "</color></size>";

            if (STRBonus > 0){Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.STR, STRBonus, StatEffectType.permanent_increase);}
            if (AGIBonus > 0){Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.AGI, AGIBonus, StatEffectType.permanent_increase);}
            if (WISBonus > 0){Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.WIS, WISBonus, StatEffectType.permanent_increase);}
            if (VITBonus > 0){Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.VIT, VITBonus, StatEffectType.permanent_increase);}
        }
        else if (Type == ItemType.Spellbook)
        {
             Stats += "\n<size=75%><color=#FFDB9C>" + LocalizationManager.GetTranslation("GENERAL/Consumable") + "</color></size>";
        } 
        else if (Type == ItemType.GainSpecificPerk)
        {
            Stats += "\n<size=75%><color=#FFDB9C>" + LocalizationManager.GetTranslation("GENERAL/Consumable") + "</color></size>";
        }
        else if (Type == ItemType.GainRandomPerk)
        {
            Stats += "\n<size=75%><color=#FFDB9C>" + LocalizationManager.GetTranslation("GENERAL/Consumable") + "</color></size>";

            Stats += "\n" + LocalizationManager.GetTranslation("ITEM/GainRandomPerk");

            AddSpecialTextLine(ref Stats, LocalizationManager.GetTranslation("GENERAL/PerkWarning2"));
            AddSpecialTextLine(ref Stats, LocalizationManager.GetTranslation("GENERAL/PerkWarning1"));
        }
        else if (Type == ItemType.Equippable || Type == ItemType.Relic || Type == ItemType.SpecialEquippable || Type == ItemType.BattleUsable)
        {

            // Slot 1 lists Protection first; other slots list it after the damage lines, below.
            if (this.EquippableSlot == 1 && ProtectionBonus != 0){Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.Protection, ProtectionBonus, StatEffectType.adjust, false);}
            #region AttackDamageOrder
            // The larger damage bonus is listed first; on a tie, physical comes first.
            if (PhysicalDamageBonus >= MagicDamageBonus)
            {
                if (PhysicalDamageBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.PhysicalDamage, PhysicalDamageBonus, StatEffectType.adjust, false); }
                if (MagicDamageBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.MagicDamage, MagicDamageBonus, StatEffectType.adjust, false); }
            }
            else
            {
                if (MagicDamageBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.MagicDamage, MagicDamageBonus, StatEffectType.adjust, false); }
                if (PhysicalDamageBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.PhysicalDamage, PhysicalDamageBonus, StatEffectType.adjust, false); }
            }
            #endregion

            if (this.EquippableSlot != 1 && ProtectionBonus != 0){Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.Protection, ProtectionBonus, StatEffectType.adjust, false);}

            if (STRBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.STR, STRBonus, StatEffectType.adjust, false); }
            if (AGIBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.AGI, AGIBonus, StatEffectType.adjust, false); }
            if (WISBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.WIS, WISBonus, StatEffectType.adjust, false); }
            if (VITBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.VIT, VITBonus, StatEffectType.adjust, false); }

            if (KnockbackChanceBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.KnockbackChance, KnockbackChanceBonus, StatEffectType.adjust, false); }
            if (MaxAPBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.AP, MaxAPBonus, StatEffectType.adjust, false); }
            if (CriticalChanceBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.CriticalChance, CriticalChanceBonus, StatEffectType.adjust, false); }

            if (MaxMPBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.MP, MaxMPBonus, StatEffectType.adjust, false); }

            if (MaxHPBonus != 0) { Stats += "\n" + GlobalMiscInfo.instance.GetStatEffectString(StatTypes.HP, MaxHPBonus, StatEffectType.adjust, false); }
        }

        desc += Stats;

        // The passive-effect section appears only when a localization term "ITEM/<id>_desc" exists
        // for this item.
        string termsToCheck = "ITEM/" + ItemID.ToString() + "_desc";
        if (LocalizationManager.GetTermData(termsToCheck) != null)
        {
            if (Stats != "")
            {
                desc += "<voffset=-5>";
            }

            desc += "\n" + "<color=#FFC475>" + "<size=75%>" + LocalizationManager.GetTranslation("GENERAL/GrantsPassiveEffect") + "</color></size>";

            if (Stats != "")
            {
                desc += "</voffset>";
            }

            string description = "<size=90%>" + LocalizationManager.GetTranslation(termsToCheck) + "</size>";
            if(Type == ItemType.HealingPotion)
            {
                // The shown number is 100 times the heal amount that UseItem applies.
                description = description.Replace("<NUMBER>", ((100 * GlobalVariables.HealingPotionHealingPerRarity) * (int)ItemRarity).ToString());
            }

            if (RelatedBuff != null)
            {
                string s = "";
                description = description.Replace("<RELATEDBUFF>", RelatedBuff.GetName() + s);
            }
            if(RelatedDynamicTile != DynamicTileType.None)
            {
                DynamicTileDetails dt = GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(RelatedDynamicTile);
                description = description.Replace("<RELATEDTILE>", dt.GetName());
            }

            // Each token is swapped for a coloured, translated stat or tile name. Contains is
            // checked first so Replace only runs when the token is there.
            if (description.Contains("<MAXHP>")) { description = description.Replace("<MAXHP>", "<color=#ABFAA2>" + LocalizationManager.GetTranslation("STAT/MaxHP") + "</color>"); }
            if (description.Contains("<MAXMP>")) { description = description.Replace("<MAXMP>", "<color=#A2F1FA>" + LocalizationManager.GetTranslation("STAT/MaxMP") + "</color>"); }
            if (description.Contains("<CURRENTHP>")) { description = description.Replace("<CURRENTHP>", "<color=#ABFAA2>" + LocalizationManager.GetTranslation("STAT/CurrentHP") + "</color>"); }
            if (description.Contains("<HP>")) { description = description.Replace("<HP>", "<color=#ABFAA2>" + LocalizationManager.GetTranslation("STAT/HP") + "</color>"); }
            if (description.Contains("<MP>")) { description = description.Replace("<MP>", "<color=#A2F1FA>" + LocalizationManager.GetTranslation("STAT/MP") + "</color>"); }
            if (description.Contains("<PHYSICALDAMAGE>")) { description = description.Replace("<PHYSICALDAMAGE>", "<color=#FAA2A4>" + LocalizationManager.GetTranslation("STAT/PhysicalDamage") + "</color>"); }

            if (description.Contains("<SPREADING>")) { description = description.Replace("<SPREADING>", "<color=#FF888D>" + LocalizationManager.GetTranslation("TILE_EFFECT/Spreading") + "</color>"); }
            if (description.Contains("<BLOOD>")) { description = description.Replace("<BLOOD>", GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(DynamicTileType.Blood).GetName()); }
            if (description.Contains("<FIRE>")) { description = description.Replace("<FIRE>", GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(DynamicTileType.Fire).GetName()); }
            if (description.Contains("<SMOKE>")) { description = description.Replace("<SMOKE>", GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(DynamicTileType.ThickSmoke).GetName()); }

            desc += "\n" + description;

            hasDescription = true;
        }

        if (GivesSkill != null)
        {
            // For spellbooks the item header is added before the skill's full first description
            // entry.
            if (Type == ItemType.Spellbook)
            {
                desc += "<color=#FFC475>" + "<size=75%>" + "\n" + LocalizationManager.GetTranslation("GENERAL/TeachesSkill") + "</size></color>";
                desc += "\n<voffset=-5>";
                List<string> sss = GivesSkill.GetDescription();
                sss[0] = desc + sss[0] + "</voffset>";
                return sss;
            }
            else if (Type == ItemType.BattleUsable)
            {
                desc += "<color=#FFC475>" + "<size=75%>" + "\n" + LocalizationManager.GetTranslation("GENERAL/GrantsSkill") + "</size></color>";

                desc += "\n<voffset=-5>";
                List<string> sss = GivesSkill.GetDescription();
                string ss = desc + GivesSkill.GetName() + "</voffset>";
                sss[0] = ss;

                return sss;
            }
            else
            {
                // The blank line before "grants skill" is left out only when there is neither a
                // passive description nor any bonus, so the text has nothing to separate from.
                if (hasDescription == false && HowManyStatsInTotal() == 0)
                {
                    desc += "<color=#FFC475>" + "<size=75%>" + "\n" + LocalizationManager.GetTranslation("GENERAL/GrantsSkill") + "</size></color>";
                }
                else
                {
                    desc += "<color=#FFC475>" + "<size=75%>" + "\n\n" + LocalizationManager.GetTranslation("GENERAL/GrantsSkill") + "</size></color>";
                }
            }

            
        }

        if (GivesPerk != null)
        {
            desc += "<color=#FFC475>" + "<size=75%>" + "\n" + LocalizationManager.GetTranslation("GENERAL/GivesPerk") + "</size></color>";
            desc += "\n<voffset=-5>";
            List<string> li = GivesPerk.GetDescription();
            // Closes the vertical offset right after the perk's name by editing the perk text, so
            // only the name is shifted.
            string finalstring = desc + li[0].Replace(GivesPerk.GetTranslatedName(), GivesPerk.GetTranslatedName() + "</voffset>");
            AddSpecialTextLine(ref finalstring, LocalizationManager.GetTranslation("GENERAL/PerkWarning2"));
            AddSpecialTextLine(ref finalstring, LocalizationManager.GetTranslation("GENERAL/PerkWarning1"));
            li[0] = finalstring;
            return li;
        }

        List<string> toreturn = new List<string>();
        toreturn.Add(desc);

        return toreturn;
    }

    /// <summary>
    /// Sum of all twelve bonuses; GetDescription uses it to tell whether any stat lines were shown.
    /// </summary>
    int HowManyStatsInTotal() 
    {
        return STRBonus + AGIBonus + WISBonus + VITBonus +
        PhysicalDamageBonus + KnockbackChanceBonus + CriticalChanceBonus + MaxAPBonus +
        MagicDamageBonus + MaxMPBonus + ProtectionBonus + MaxHPBonus;
    }

    public string GetName()
    {
        return this.name;
    }

    /// <summary>
    /// Spellbooks and battle items show their skill's icon instead of their own, and
    /// ShouldImageBeForced marks the same two types.
    /// </summary>
    public Sprite GetImage()
    {
        if(Type == ItemType.Spellbook || Type == ItemType.BattleUsable)
        {
            return GivesSkill.Icon;
        }
        return Icon;
    }

    public bool ShouldImageBeForced()
    {
        if (Type == ItemType.Spellbook || Type == ItemType.BattleUsable)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Other item types that carry a skill show it as a separate linked tooltip instead of inlining
    /// it.
    /// </summary>
    public ITooltippable LinkToAnotherTooltip()
    {
        if (GivesSkill != null && Type != ItemType.Spellbook && Type != ItemType.BattleUsable)
        {
            return GivesSkill;
        }
        return null;
    }

    /// <summary>
    /// Collects extra tooltips: the skill's children for spellbooks and battle items, the related
    /// buff, and the related tile's details with their children. Blood and Water tiles are left
    /// out, and tile children already in the list are skipped.
    /// </summary>
    public List<ITooltippable> GetChildTooltips()
    {
        List<ITooltippable> toReturn = new List<ITooltippable>();

        if(Type == ItemType.Spellbook || Type == ItemType.BattleUsable)
        {
            toReturn.AddRange(GivesSkill.GetChildTooltips());
        }

        if (RelatedBuff)
        {
            toReturn.Add(RelatedBuff);
        }

        if(RelatedDynamicTile != DynamicTileType.None)
        {
            if(RelatedDynamicTile != DynamicTileType.Blood && RelatedDynamicTile != DynamicTileType.Water)
            {
                DynamicTileDetails d = GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(RelatedDynamicTile);
                toReturn.Add(d);
                List<ITooltippable> sub = d.GetChildTooltips();

                foreach (ITooltippable tt in sub)
                {
                    if (!toReturn.Contains(tt))
                    {
                        toReturn.Add(tt);
                    }
                }
            }
        }

        return toReturn; 
    }

    public List<TooltipMiniIconType> GetIconLinksToShow()
    {
        if (Type == ItemType.Spellbook || Type == ItemType.BattleUsable)
        {
            return GivesSkill.GetIconLinksToShow();
        }
        return null;
    }

    public int GetSpecialIntValue(int type = 0)
    {
        return 0;
    }

    public Skill GetRelatedSkill()
    {
        if (Type == ItemType.Spellbook || Type == ItemType.BattleUsable)
        {
            return GivesSkill;
        }
        return null;
    }

    /// <summary>
    /// Computes the value and rolls the price. RandomizationFactor sets the spread; 0.1 rolls
    /// between 90% and 110% of InternalValue before the discount and multiplier.
    /// </summary>
    public void GenerateValueAndPrice(float RandomizationFactor)
    {
        float StatValue = 0;
        float ItemValue = 0;

        // Gear and spellbooks are valued from their bonuses. For example, Rare with STR 4 and
        // PhysicalDamage 3 gives (10 + 4.5) * 1.2 * 6 = 104.4 before any skill price is added.
        if (Type == ItemType.Equippable || Type == ItemType.Spellbook)
        {
            StatValue += (float)this.STRBonus * 2.5f;
            StatValue += (float)this.AGIBonus * 2.5f;
            StatValue += (float)this.WISBonus * 2.5f;
            StatValue += (float)this.VITBonus * 2.5f;

            StatValue += (float)this.PhysicalDamageBonus * 1.5f;
            StatValue += (float)this.KnockbackChanceBonus * 0.5f;
            StatValue += (float)this.CriticalChanceBonus * 0.5f;
            StatValue += (float)this.MaxAPBonus * 6.0f;

            StatValue += (float)this.MagicDamageBonus * 1.5f;
            StatValue += (float)this.MaxMPBonus * 0.25f;

            StatValue += (float)this.MaxHPBonus * 0.25f;
            StatValue += (float)this.ProtectionBonus * 0.8f;


            // Discounted stats lose the same share of their value that FillStat took off their
            // cost. The check is a Contains, so a stat listed twice is discounted once.
            if (DiscountedStats.Contains(StatTypes.STR))
            {
                StatValue -= (float)this.STRBonus * 2.5f * GlobalVariables.HybridStatDiscounAmount;
            }
            if(DiscountedStats.Contains(StatTypes.WIS))
            {
                StatValue -= (float)this.WISBonus * 2.5f * GlobalVariables.HybridStatDiscounAmount;
            }
            if (DiscountedStats.Contains(StatTypes.PhysicalDamage))
            {
                StatValue -= (float)this.PhysicalDamageBonus * 1.5f * GlobalVariables.HybridStatDiscounAmount;
            }
            if (DiscountedStats.Contains(StatTypes.MagicDamage))
            {
                StatValue -= (float)this.MagicDamageBonus * 1.5f * GlobalVariables.HybridStatDiscounAmount;
            }

            // Common has no case, so its multiplier stays 1.
            switch (this.ItemRarity)
            {
                case Rarity.Cursed:
                    StatValue *= 0.66f;
                    break;
                case Rarity.Uncommon:
                    StatValue *= 1.1f;
                    break;
                case Rarity.Rare:
                    StatValue *= 1.2f;
                    break;
                case Rarity.Epic:
                    StatValue *= 1.3f;
                    break;
                case Rarity.Legendary:
                    StatValue *= 1.4f;
                    break;
            }

            StatValue *= 6;
            
            // Only Uncommon, Rare and Epic skills add a price here; a skill of any other rarity
            // adds nothing.
            if(GivesSkill != null)
            {
                if(GivesSkill.SkillRarity == Rarity.Uncommon)
                {
                    StatValue += GlobalVariables.DefaultPriceForUncommonSkill * GlobalVariables.DiscountMultiplierForSkillInGear;
                }
                if (GivesSkill.SkillRarity == Rarity.Rare)
                {
                    StatValue += GlobalVariables.DefaultPriceForRareSkill * GlobalVariables.DiscountMultiplierForSkillInGear;
                }
                if (GivesSkill.SkillRarity == Rarity.Epic)
                {
                    StatValue += GlobalVariables.DefaultPriceForEpicSkill * GlobalVariables.DiscountMultiplierForSkillInGear;
                }
            }
        }
        else if (Type == ItemType.StatBoost)
        {
            ItemValue = (int)this.ItemRarity * GlobalVariables.StatBoostPricePerRarityTier;
        }
        else if (Type == ItemType.HealingPotion)
        {
            ItemValue = (int)this.ItemRarity * GlobalVariables.HealingPotionPricePerRarityTier;
        }
        else if(Type == ItemType.SpecialEquippable)
        {
            if(this.ItemRarity == Rarity.Legendary)
            {
                ItemValue = GlobalVariables.PresetLegendarySpecialEquipmentPrice;
            } 
            else if(this.ItemRarity == Rarity.Epic)
            {
                ItemValue = GlobalVariables.PresetEpicSpecialEquipmentPrice;
            }
            else if (this.ItemRarity == Rarity.Rare)
            {
                ItemValue = GlobalVariables.PresetRareSpecialEquipmentPrice;
            }
            else
            {
                ItemValue = GlobalVariables.PresetUncommonSpecialEquipmentPrice;
            }
        }
        else if (Type == ItemType.GainSpecificPerk)
        {
            // Rarity is compared as an integer: above 3 uses the epic price, above 2 the rare
            // price, and anything else the uncommon price.
            if((int)this.ItemRarity > 3)
            {
                ItemValue = GlobalVariables.DefaultPriceForEpicPerk;
            }
            else if ((int)this.ItemRarity > 2)
            {
                ItemValue = GlobalVariables.DefaultPriceForRarePerk;
            }
            else
            {
                ItemValue = GlobalVariables.DefaultPriceForUncommonPerk;
            }
        }
        else if (Type == ItemType.GainRandomPerk)
        {
            if ((int)this.ItemRarity > 3)
            {
                ItemValue = GlobalVariables.DefaultPriceForEpicPerk;
            }
            else if ((int)this.ItemRarity > 2)
            {
                ItemValue = GlobalVariables.DefaultPriceForRarePerk;
            }
            else
            {
                ItemValue = GlobalVariables.DefaultPriceForUncommonPerk;
            }
            // A random perk is valued at 60% of a chosen perk of the same tier.
            ItemValue = Mathf.RoundToInt(ItemValue * 0.6f);
        }
        else
        {
            if ((int)this.ItemRarity > 4)
            {
                ItemValue = GlobalVariables.PresetLegendaryRelicPrice;
            }
            else if ((int)this.ItemRarity > 3)
            {
                ItemValue = GlobalVariables.PresetEpicRelicPrice;
            }
            else if ((int)this.ItemRarity > 2)
            {
                ItemValue = GlobalVariables.PresetRareRelicPrice;
            }
            else
            {
                ItemValue = GlobalVariables.PresetUncommonRelicPrice;
            }
        }

        // For example, with a global multiplier of 1, no preset price and a premium of 0, the
        // 104.4 above rounds to an InternalValue of 104.
        this.InternalValue = Mathf.RoundToInt(GlobalVariables.GlobalItemPriceMultiplier * (ItemValue + this.PresetPricePremium + StatValue));
        this.InternalValueWithPriceMultiplier = Mathf.RoundToInt(this.InternalValue * this.PriceMultiplier);
        // For example, InternalValue 100, spread 0.1, Discount 20 and multiplier 1 give a price
        // from 72 to 88.
        this.ItemPrice = Mathf.RoundToInt(((100 - Discount) / 100f) * PriceMultiplier * UnityEngine.Random.Range(this.InternalValue * (1.0f - RandomizationFactor), this.InternalValue * (1.0f + RandomizationFactor)));
    }

    /// <summary>
    /// Adds amount to one bonus, clamped to 0..999, so a negative amount can lower a bonus but
    /// never below zero. An unlisted stat type changes nothing.
    /// </summary>
    public void IncreaseStat(StatTypes type, int amount)
    {
        void PointThing(ref int actualstat)
        {
            actualstat = Mathf.Clamp(actualstat + amount, 0, 999);
        }

        switch (type)
        {
            case StatTypes.STR:
                PointThing(ref STRBonus);
                break;
            case StatTypes.AGI:
                PointThing(ref AGIBonus);
                break;
            case StatTypes.WIS:
                PointThing(ref WISBonus);
                break;
            case StatTypes.VIT:
                PointThing(ref VITBonus);
                break;
            case StatTypes.PhysicalDamage:
                PointThing(ref PhysicalDamageBonus);
                break;
            case StatTypes.KnockbackChance:
                PointThing(ref KnockbackChanceBonus);
                break;
            case StatTypes.AP:
                PointThing(ref MaxAPBonus);
                break;
            case StatTypes.CriticalChance:
                PointThing(ref CriticalChanceBonus);
                break;
            case StatTypes.MP:
                PointThing(ref MaxMPBonus);
                break;
            case StatTypes.MagicDamage:
                PointThing(ref MagicDamageBonus);
                break;
            case StatTypes.HP:
                PointThing(ref MaxHPBonus);
                break;
            case StatTypes.Protection:
                PointThing(ref ProtectionBonus);
                break;
        }

    }

    public string GetTranslatedName()
    {
        // Looks up the localization term "ITEM/<id>_name"; GetName returns the asset name instead.
        return LocalizationManager.GetTranslation("ITEM/" + ItemID.ToString() + "_name");
    }

    /// <summary>
    /// The internal option uses the unrandomised multiplied value, so the same item always sells
    /// for the same amount. The default uses the rolled shop price.
    /// </summary>
    public int GetSellPrice(bool UseInternalValue = false)
    {
        if (UseInternalValue)
        {
            return Mathf.RoundToInt(InternalValueWithPriceMultiplier * GlobalVariables.SellPriceMultiplier);
        }
        else
        {
            return Mathf.RoundToInt(ItemPrice * GlobalVariables.SellPriceMultiplier);
        }
    }

    /// <summary>
    /// Scales the stored ItemPrice rather than rerolling from InternalValue; for example, a price
    /// of 80 with discount 25 becomes 60. Discount is also stored so a later GenerateValueAndPrice
    /// call applies it.
    /// </summary>
    public void SetDiscount(int discount)
    {
        this.Discount = discount;
        ItemPrice = Mathf.RoundToInt(((100 - discount) / 100f) * ItemPrice);
    }
}
