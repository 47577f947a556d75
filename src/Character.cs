/*
 * Defines a character asset that holds a unit's main and derived stats, skills, perks, gear, XP
 * and per-battle tallies, together with the rules that generate, price, level and equip it.
 * InitializeCharacter builds a fresh copy. It clones the shared skill and item assets, settles
 * level and rarity, spreads stat points by the race weights, adds perks, derives the secondary
 * stats, rolls skills and sets a price. UpdateSecondaryStats derives the eight secondary stats
 * from STR, AGI, WIS and VIT. Current HP and MP are carried across max changes as fractions stored
 * in LatestHPPercentage and LatestMPPercentage. ThisUnit links the character to its battle unit
 * between ActivitiesOnEnteringBattle and ActivitiesOnLeavingBattles, while the charge and knockout
 * hooks run during the fight. ProcessBattleStatsAndXP turns the battle tallies into XP, which
 * GainXP then spends on levels.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

[CreateAssetMenu(fileName = "New Character", menuName = "Character")]
public class Character : ScriptableObject, ITooltippable
{
    //Visuals
    public Sprite Portrait;
    public Sprite FullBodySprite;

    /// <summary>
    /// Race is the key for name generation and for the boss-specific tweaks in InitializeCharacter.
    /// Race minus one is also the index into the beast portrait list, so it must be at least 1 when
    /// a Beast perk is gained.
    /// </summary>
    public int Race;
    public string CharName;

    /// <summary>
    /// Team 0 is the only team value checked in this class, for the knockout achievement.
    /// </summary>
    public int Team;

    //Main Stats
    public Stat STR;
    public Stat AGI;
    public Stat WIS;
    public Stat VIT;

    //Secondary Stats
    public Stat PhysicalDamage;
    /// <summary>
    /// UpdateSecondaryStats overwrites the base values of these eight stats from the main stats, so
    /// a SetStat on them elsewhere lasts only until the next update. InitializeCharacter caps
    /// Protection at 70 and knockback and critical chance at 100, and sets minimums of 1 for MaxAP
    /// and MaxHP.
    /// </summary>
    public Stat KnockbackChance;
    public Stat MaxAP;
    public Stat CriticalChance;
    public Stat MaxMP;
    public Stat MagicDamage;
    public Stat MaxHP;
    public Stat Protection;

    /// <summary>
    /// These are race weights for spreading main stat points. Each point goes to a stat with a
    /// chance equal to that stat's weight over the summed weights, in InitializeCharacter and in
    /// the Increase and Decrease methods. With STR 40, AGI 30, WIS 10 and VIT 20, a point lands on
    /// STR 40% of the time. When ReduceCharacterVITVariance is set, InitVITWeight instead sets the
    /// up-front share of points given to VIT.
    /// </summary>
    [SerializeField] private float InitSTRWeight;
    [SerializeField] private float InitAGIWeight;
    [SerializeField] private float InitWISWeight;
    [SerializeField] private float InitVITWeight;


    //Current Stat numbers
    public int CurrentHP;
    /// <summary>
    /// CurrentHP and CurrentMP are rescaled from the stored percentages whenever a max may change,
    /// so a character at half HP stays at half after MaxHP changes.
    /// </summary>
    public int CurrentMP;

    //Latest HP/MP percentage numbers (calculated before changes which might change max HP/MP, ex. using a MaxHP reducing or increasing skill on a target)
    public float LatestHPPercentage;
    public float LatestMPPercentage;

    //Skills
    public List<Skill> Skills = new List<Skill>();

    //Racial Skill
    public Skill RacialSkill;

    //Perks
    public List<Perk> Perks = new List<Perk>();

    //CharacterCalculatedValue and Price

    //Calculated Character Value (is used to determine the price of the character)
    [ReadOnly] public int CharacterValue;
    /// <summary>
    /// CharacterPrice is rebuilt by UpdateCharacterValueAndPrice from CharacterValue, rarity, the
    /// stored randomization factor and CharacterPrice_Discount. The discount is a percent, so 25
    /// removes a quarter of the price.
    /// </summary>
    [ReadOnly] public int CharacterPrice;
    [ReadOnly] public float CharacterPrice_RandomizationValue;
    [ReadOnly] public int CharacterPrice_Discount;
    /// <summary>
    /// UpdateCharacterRarity recomputes CharacterRarity from CharacterLevel, so any rarity set
    /// directly only lasts until the next level change or initialization.
    /// </summary>
    [ReadOnly] public Rarity CharacterRarity;
    public int CharacterLevel;

    //CharacterXPDelta
    [ReadOnly] public int CurrentXP;
    /// <summary>
    /// Counts level-up rewards already taken. IsCharacterReadyToLevelUp compares it with
    /// CharacterLevel - 1, and InitializeCharacter sets it to exactly that value, so a newly built
    /// character has no reward pending.
    /// </summary>
    [ReadOnly] public int LevelUpBonusesPicked;

    [ReadOnly] public List<List<int>> RewardOptionsForNextLevelup = new List<List<int>>();

    //Visuals
    public Color ThisCharacterOriginalColor;
    public Color ThisCharacterNewColor;
    /// <summary>
    /// Cleared when the character gains a Beast perk.
    /// </summary>
    public List<float> ThisCharacterColorSettings;

    //Statistics
    [ReadOnly] public int TotalDamageDealtToEnemies;
    [ReadOnly] public int TotalKnockouts;
    [ReadOnly] public int TotalDeaths;
    [ReadOnly] public int TotalWins;
    [ReadOnly] public int TotalTies;
    [ReadOnly] public int TotalLosses;

    //Reference to this character's unit script
    [ReadOnly] public Unit ThisUnit;

    
    //Battle Stats (used to give out XP based on performance)
    [ReadOnly] public int DamageDealtToEnemiesInThisBattle;
    /// <summary>
    /// These tallies are zeroed by ActivitiesOnEnteringBattle and again by ProcessBattleStatsAndXP
    /// after they are converted to XP.
    /// </summary>
    [ReadOnly] public int HealingDoneToFriendliesInThisBattle;
    [ReadOnly] public int KnockoutsInThisBattle;
    [ReadOnly] public int DamageDealtToEnemiesBySummonsInThisBattle;
    [ReadOnly] public int KnockoutsDealtBySummonsInThisBattle;
    public int NeutralUnitKnockoutsInThisBattle;
    public int NeutralUnitKnockoutsBySummonsInThisBattle;
    public int SecondaryUnitKnockoutsThisBattle;
    /// <summary>
    /// Unlike the tallies above, this value is zeroed only on entering a battle, so after
    /// ProcessBattleStatsAndXP it still holds the damped XP for the battle just fought.
    /// </summary>
    [ReadOnly] public int XPCollectedFromThisBattle;
    /// <summary>
    /// Filled by CalculateCharacterTotalRarityForTargetingPurposes when a battle starts.
    /// </summary>
    [ReadOnly] public float CharacterTotalRarityValue;

    //Role in battles
    [ReadOnly] public RoughUnitRoleClassification UnitRole;

    //Character Edit Mode Settings
    private bool ChargeGainedVisualizationOnCooldown = false;
    /// <summary>
    /// Added to the default pool of main stat points handed out in InitializeCharacter.
    /// </summary>
    public int ExtraStatPointsOnInit;
    /// <summary>
    /// InitializeCharacter sets this for enemies. It is passed on to item initialization and to the
    /// random skill pool in ReplaceSkillWithNewRandomSkill and GainCompletelyRandomSkill.
    /// </summary>
    public bool AICharacter;
    public bool Boss;
    public int UnlockedAtPlayerLevel;
    public bool PlayableInDemo;
    /// <summary>
    /// When set, RecalculateEquipmenBonuses and UpdateSecondaryStats return at once, so gear and
    /// main stats never feed the secondary stats.
    /// </summary>
    public bool Object;
    public bool Clone;
    /// <summary>
    /// Zero marks a value that is not yet set; InitializeCharacter only fills it from the run's
    /// difficulty for enemies while it is still zero.
    /// </summary>
    public float AIDifficulty;
    /// <summary>
    /// Rebuilt from the equipped items by RecalculateEquipmenBonuses.
    /// DoesCharacterHaveThisSpeciality reads it alongside the perks.
    /// </summary>
    [ReadOnly] public List<CharacterSpeciality> SpecialitiesFromGear = new List<CharacterSpeciality>();
    public int SpecialID;
    public bool FoughtInLastBattle;
    public bool DontGenerateName;
    public bool RemoveFromDemo;

    //Equipment
    public Item[] EquippedItems = new Item[4];

    //Summons
    public Character SummonedBy;


    //Functions

    public void SetRarity(Rarity rarity)
    {
        CharacterRarity = rarity;
        // The level is rolled from the new rarity. InitializeCharacter later recomputes the rarity
        // from the level, and both can shift when the roll lands near a band edge.
        SetLevelBasedOnRarity();
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so Common gives level 1 or 2,
    /// Uncommon 3 or 4, Rare 5 or 6, Epic 7 or 8 and Legendary 9 or 10. Any other rarity leaves
    /// CharacterLevel unchanged.
    /// </summary>
    public void SetLevelBasedOnRarity()
    {
        if (CharacterRarity == Rarity.Common)
        {
            CharacterLevel = Random.Range(1, 3);
        }
        else if (CharacterRarity == Rarity.Uncommon)
        {
            CharacterLevel = Random.Range(3, 5);
        }
        else if (CharacterRarity == Rarity.Rare)
        {
            CharacterLevel = Random.Range(5, 7);
        }
        else if (CharacterRarity == Rarity.Epic)
        {
            CharacterLevel = Random.Range(7, 9);
        }
        else if (CharacterRarity == Rarity.Legendary)
        {
            CharacterLevel = Random.Range(9, 11);
        }
    }

    /// <summary>
    /// Maps the level to a rarity band by its share of the maximum level, in steps of 20 percent.
    /// </summary>
    public void UpdateCharacterRarity()
    {
        int HowMuchXPNeeded = GlobalVariables.CharacterMaxLevel;
        // This is integer division. With a maximum level of 10, level 3 gives 30, which is
        // Uncommon, and level 5 gives 50, which is Rare.
        int PercentOfHowMuchNeeded = 100 * CharacterLevel / HowMuchXPNeeded;

        if (PercentOfHowMuchNeeded <= 20)
        {
            CharacterRarity = Rarity.Common;
        }
        else if (PercentOfHowMuchNeeded <= 40)
        {
            CharacterRarity = Rarity.Uncommon;
        }
        else if (PercentOfHowMuchNeeded <= 60)
        {
            CharacterRarity = Rarity.Rare;
        }
        else if (PercentOfHowMuchNeeded <= 80)
        {
            CharacterRarity = Rarity.Epic;
        }
        else
        {
            CharacterRarity = Rarity.Legendary;
        }
    }

    /// <summary>
    /// Builds a playable copy from a template asset. The steps run in a fixed order: clone shared
    /// assets, settle level and rarity, count stat points, add perks, apply boss scaling, name the
    /// character, spread and set stats, derive secondary stats and fill HP and MP, then set the
    /// role, roll skills, add rare perks, price the character and apply gear. Later steps read
    /// values that earlier ones produce.
    /// </summary>
    public void InitializeCharacter(bool Enemy = false, bool GiveSkills = false, bool CreateName = true)
    {
        if (Enemy)
        {
            // AIDifficulty is filled only while it is zero, so a value preset on the template wins
            // over the run's difficulty.
            if (AIDifficulty == 0)
            {
                AIDifficulty = ProgressManager.instance.GetAIDifficultyValue();
            }
            AICharacter = true;
        }

        // Main stats are floored at 1 here, and the secondary caps are set before any modifier is
        // added.
        STR.SetMinValue(1);
        AGI.SetMinValue(1);
        WIS.SetMinValue(1);
        VIT.SetMinValue(1);

        Protection.SetMaxValue(70);

        KnockbackChance.SetMaxValue(100);
        CriticalChance.SetMaxValue(100);

        MaxAP.SetMinValue(1);

        MaxHP.SetMinValue(1);

        // The racial skill is cloned before it is flagged, so the flag and the later boss tweaks
        // land on this character's copy rather than on the template asset.
        if (RacialSkill != null)
        {
            RacialSkill = Instantiate(RacialSkill);
            RacialSkill.RacialSkill = true;
        }

        // For enemies under the HighKBEnemies run modifier, 100 is added to knockback chance,
        // which InitializeCharacter has just capped at 100.
        if (Enemy)
        {
            if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.HighKBEnemies))
            {
                KnockbackChance.AddSpecialModifier(100);
            }
        }

        //Instantiate these so multiple characters made from the same template and any changes for one, are not reflected in all characters

        for (int i = 0; i < Skills.Count; i++)
        {
            Skills[i] = Instantiate(Skills[i]);
        }

        // Each item is cloned so it can be changed per character. Equippable items take the rarity
        // held at this point, which is the rarity before UpdateCharacterRarity recomputes it from
        // the level below.
        for (int i = 0; i < EquippedItems.Length; i++)
        {
            if (EquippedItems[i])
            {
                EquippedItems[i] = Instantiate(EquippedItems[i]);
                if (EquippedItems[i].Type == ItemType.Equippable)
                {
                    EquippedItems[i].ItemRarity = CharacterRarity;
                }
                EquippedItems[i].InitializeItem(0, AICharacter);
            }
        }

        // Levels below 2 become 1. A level above 2 on a Common or Uncommon character is re-rolled
        // from its rarity, so level 6 on a Common template becomes 1 or 2.
        if (CharacterLevel < 2)
        {
            CharacterLevel = 1;
        }
        else if (CharacterLevel > 2 && CharacterRarity <= Rarity.Uncommon)
        {
            SetLevelBasedOnRarity();
        }

        // From here on the rarity follows the final level rather than any preset value.
        UpdateCharacterRarity();

        // Marks every level reward up to the current level as already taken, so
        // IsCharacterReadyToLevelUp starts out false.
        LevelUpBonusesPicked = CharacterLevel - 1;

        //Calculate main stat boosts earned from leveling up
        int MainStatCountLeftToGenerate = GlobalVariables.CharacterDefaultMainStatCountOnInitialization + ExtraStatPointsOnInit;

        // The bonuses add up across thresholds. Level 2 adds 3, levels 3 and 4 add 7, level 5 adds
        // 13, levels 6 and 7 add 21, level 8 adds 30, and level 9 or higher adds 42 on top of the
        // default pool plus ExtraStatPointsOnInit.
        if (CharacterLevel >= 2)
        {
            MainStatCountLeftToGenerate += 3;
        }
        if (CharacterLevel >= 3)
        {
            MainStatCountLeftToGenerate += 4;
        }
        if (CharacterLevel >= 5)
        {
            MainStatCountLeftToGenerate += 6;
        }
        if (CharacterLevel >= 6)
        {
            MainStatCountLeftToGenerate += 8;
        }
        if (CharacterLevel >= 8)
        {
            MainStatCountLeftToGenerate += 9;
        }
        if (CharacterLevel >= 9)
        {
            MainStatCountLeftToGenerate += 12;
        }

        // The three run and glory perk grants below share one pattern. Non-bosses always proceed,
        // and when their perk list is full a random non-special perk is removed to make room.
        // Bosses only receive the perk when they have a free slot. A perk the character already
        // holds is skipped.
        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.SpawnWithVisionaryPerk))
        {
            Perk SpawnPerk = GlobalPerkDatabase.instance.GetSpecificPerk(CharacterSpeciality.RandomizeSkillsAfterUse);
            if (!Boss || Perks.Count < GlobalVariables.MaxPerks)
            {
                if (!DoesCharacterHaveThisPerk(SpawnPerk))
                {
                    if (Perks.Count >= GlobalVariables.MaxPerks)
                    {
                        RemoveRandomPerk();
                    }
                    GainPerk(SpawnPerk, false);
                }
            }
        }

        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.SpawnWithRandomPerk))
        {
            Perk SpawnPerk = GlobalPerkDatabase.instance.GetCompletelyRandomPerk(false);
            if (!Boss || Perks.Count < GlobalVariables.MaxPerks)
            {
                if (!DoesCharacterHaveThisPerk(SpawnPerk))
                {
                    if (Perks.Count >= GlobalVariables.MaxPerks)
                    {
                        RemoveRandomPerk();
                    }
                    GainPerk(SpawnPerk, false);
                }
            }
        }

        if (Enemy)
        {
            if (ProgressManager.instance.ActiveGloryLevelEffects.Contains(AdditionalGloryEffect.EnemiesGetPerk))
            {
                Perk SpawnPerk = GlobalPerkDatabase.instance.GetCompletelyRandomPerk(false);
                if (!Boss || Perks.Count < GlobalVariables.MaxPerks)
                {
                    if (!DoesCharacterHaveThisPerk(SpawnPerk))
                    {
                        if (Perks.Count >= GlobalVariables.MaxPerks)
                        {
                            RemoveRandomPerk();
                        }
                        GainPerk(SpawnPerk, false);
                    }
                }
            }
        }

        //Characters automatically gain extra perks after a certain level is reached
        if (CharacterLevel >= 7)
        {
            // Non-boss characters at level 7 or higher with a free slot get one extra perk, with
            // its rarity rolled by RandomizePerkRarityForLevelUp.
            if (!Boss)
            {
                if (Perks.Count < GlobalVariables.MaxPerks)
                {
                    Rarity RarityPicked = RandomizePerkRarityForLevelUp();
                    Perk RandomPerk = GlobalPerkDatabase.instance.GetPerk(RarityPicked, Perks, Enemy, false);
                    GainPerk(RandomPerk, false);
                }
            }
        }

        // Boss stat points scale with difficulty. If BossStatMultiplier were 1.5, the extra per
        // difficulty step 0.1 and the difficulty 2, the factor would be 1.7, and 40 points would
        // become 68.
        if (Boss)
        {
            float BossPerkLevelModifier = GlobalVariables.BossStatMultiplier + ((int)ProgressManager.instance.GameDifficulty * GlobalVariables.BossExtraStatMultiplierBasedOnDifficulty);
            MainStatCountLeftToGenerate = Mathf.RoundToInt(MainStatCountLeftToGenerate * BossPerkLevelModifier);

            //Generate boss perks

            Perks.Insert(0, GlobalPerkDatabase.instance.GetSpecificPerk(CharacterSpeciality.Boss));
            // The Boss perk is inserted first. If that pushes the list past MaxPerks, the last
            // perk is removed through RemovePerkAtIndex, which also takes back that perk's stat
            // modifiers.
            if (Perks.Count > GlobalVariables.MaxPerks)
            {
                RemovePerkAtIndex(Perks.Count - 1);
            }

            //Reduce boss skill cooldowns and in one case, increase a boss equipment max charges
            try
            {
                // These are per-race boss adjustments to particular skill and item slots. Any
                // exception inside the try block, such as an index past the end of Skills, is
                // caught and dropped, and the rest of the block, including the mana halving, is
                // then skipped.
                if (Race == 100)
                {
                    EquippedItems[2].GivesSkill.ChargesPerBattle += 4; //Nyctus Spikes secondary skill
                }
                else if (Race == 106)
                {
                    Skills[1].MaxCooldown = 1;
                    RacialSkill.ManaCost = 6; //Praetorian Racial
                }
                else if (Race == 111)
                {
                    Skills[1].MaxCooldown = 1;
                    RacialSkill.ManaCost = 0; //Grim Surefang
                }
                else if (Race == 112)
                {
                    RacialSkill.MaxCooldown = 1; //Shiebulnre Racial
                    Skills[2].MaxCooldown = 1;
                }
                else if (Race == 113)
                {
                    Skills[0].MaxCooldown = 2; //Flambria Iron Pierce
                    Skills[2].MaxCooldown = 1; //Flambria Wicked Mace
                    Skills[3].ConsumesTurns = 0; //Ginger Assault
                    Skills[3].ManaCost = 6;
                    EquippedItems[0].SecondarySpecialEffect = CharacterSpeciality.FinalBossPerk;
                }

                //Reduce skill mana costs a bit
                foreach (Skill s in Skills)
                {
                    // Unity rounds halves to even, so a cost of 5 becomes 2, 7 becomes 4 and 1
                    // becomes 0.
                    if (s.ManaCost > 0)
                    {
                        s.ManaCost = Mathf.RoundToInt(0.5f * s.ManaCost);
                    }
                }
                if (RacialSkill && RacialSkill.ManaCost > 0)
                {
                    RacialSkill.ManaCost = Mathf.RoundToInt(0.5f * RacialSkill.ManaCost);
                }
            }
            catch
            {

            }


        }

        // DontGenerateName keeps a preset name even when the caller asks for a generated one.
        if (CreateName && !DontGenerateName)
        {
            CharName = GlobalNameDatabase.instance.GetName(Race);
        }

        //Calculate stats
        int InitSTR = 1;
        // Each main stat starts at 1, and the generated points are added on top.
        int InitAGI = 1;
        int InitWIS = 1;
        int InitVIT = 1;

        if (GlobalVariables.ReduceCharacterVITVariance)
        {
            //Portion of the stat points generated go straight to VIT, rest of them are randomized
            //VIT dependent on race weight (if general, 30%, if extreme, 70% and 12%)

            float VITZeroBonusMultiplier = 0.01f * InitVITWeight;
            // The VIT share is the weight as a fraction, jittered by up to 0.075 and clamped to
            // 0.12 to 0.7, then applied to the point pool. A weight of 30 with no jitter and 40
            // points gives VIT 12 points, and the other 28 are then spread over STR, AGI and WIS.
            int VITZeroBonus = Mathf.RoundToInt(Mathf.Clamp(VITZeroBonusMultiplier + Random.Range(-0.075f, 0.075f), 0.12f, 0.7f) * MainStatCountLeftToGenerate);

            InitVIT += VITZeroBonus;
            MainStatCountLeftToGenerate -= VITZeroBonus;

            float InitTotalWeight = InitSTRWeight + InitAGIWeight + InitWISWeight;

            // Each pass hands one point to STR, AGI or WIS by cumulative weight. A roll equal to
            // the total falls through to WIS.
            while (MainStatCountLeftToGenerate > 0)
            {
                float RandomVariable = Random.Range(0f, InitTotalWeight);

                if (RandomVariable < InitSTRWeight)
                {
                    InitSTR += 1;
                }
                else if (RandomVariable < InitSTRWeight + InitAGIWeight)
                {
                    InitAGI += 1;
                }
                else
                {
                    InitWIS += 1;
                }
                MainStatCountLeftToGenerate -= 1;
            }
        }
        else
        {
            // Without the VIT reduction, all four weights share the whole pool, and a roll at the
            // top of the range goes to VIT.
            float InitTotalWeight = InitSTRWeight + InitAGIWeight + InitWISWeight + InitVITWeight;

            while (MainStatCountLeftToGenerate > 0)
            {
                float RandomVariable = Random.Range(0f, InitTotalWeight);

                if (RandomVariable < InitSTRWeight)
                {
                    InitSTR += 1;
                }
                else if (RandomVariable < InitSTRWeight + InitAGIWeight)
                {
                    InitAGI += 1;
                }
                else if (RandomVariable < InitSTRWeight + InitAGIWeight + InitWISWeight)
                {
                    InitWIS += 1;
                }
                else
                {
                    InitVIT += 1;
                }
                MainStatCountLeftToGenerate -= 1;
            }
        }

        // The main stats must be set before UpdateSecondaryStats, since every secondary stat is
        // derived from them.
        STR.SetStat(InitSTR);
        AGI.SetStat(InitAGI);
        WIS.SetStat(InitWIS);
        VIT.SetStat(InitVIT);

        UpdateSecondaryStats();

        // A new character starts with full HP and MP. The following call then stores both
        // percentages as 1, and later rescales keep it full.
        CurrentHP = MaxHP.GetValue();
        CurrentMP = MaxMP.GetValue();

        UpdateLatestHPMPPercentages();

        // The role must be known before CreateInitialSkills, which uses it to prefer magic or
        // physical skills.
        SetUnitRoleForFight();


        if (GiveSkills)
        {
            CreateInitialSkills();
        }

        // Only non-bosses with a free slot get a chance at the Abnormal perk, which GainPerk
        // answers by reshuffling the stats just set. Only non-enemies that miss that roll get a
        // chance at Chromatic.
        if (!Boss)
        {
            if (Perks.Count < GlobalVariables.MaxPerks)
            {
                if (Random.value < GlobalVariables.PerkAbnormalSpawnRate)
                {
                    GainPerk(GlobalPerkDatabase.instance.GetSpecificPerk(CharacterSpeciality.Abnormal));
                }
                else if (!Enemy)
                {
                    if (Random.value < GlobalVariables.PerkChromaticSpawnRate)
                    {
                        GainPerk(GlobalPerkDatabase.instance.GetSpecificPerk(CharacterSpeciality.Chromatic));
                    }
                }
            }
        }

        // The price is computed after skills and perks are in place, because both add to the
        // character value.
        GenerateValueAndPrice();

        // Gear bonuses are applied last. Current HP and MP are rescaled from the stored
        // percentages, so a full character stays full as gear raises its maxima.
        RecalculateEquipmenBonuses();
    }

    /// <summary>
    /// Shifts all four main stats through ChangeValue and then rederives the secondary stats. The
    /// percentage variants use the same scheme with an amount taken from each base value.
    /// </summary>
    public void AdjustMainStatsByAmount_Main(int amount)
    {
        STR.ChangeValue(amount);
        AGI.ChangeValue(amount);
        WIS.ChangeValue(amount);
        VIT.ChangeValue(amount);

        UpdateSecondaryStats();
    }

    /// <summary>
    /// Same as the method above, but through the special modifier, which GetStatModifierStrings
    /// lists as its own line.
    /// </summary>
    public void AdjustMainStatsByAmount_Special(int amount)
    {
        STR.AddSpecialModifier(amount);
        AGI.AddSpecialModifier(amount);
        WIS.AddSpecialModifier(amount);
        VIT.AddSpecialModifier(amount);

        UpdateSecondaryStats();
    }

    /// <summary>
    /// Each stat gets its base value times the percentage, rounded half to even. A base of 20 at
    /// 0.1 gains 2, and a base of 10 at 0.25 gains 2 rather than 3.
    /// </summary>
    public void AdjustMainStatsByPercentage_Main(float percentage)
    {
        STR.ChangeValue(Mathf.RoundToInt(STR.GetBaseValue() * percentage));
        AGI.ChangeValue(Mathf.RoundToInt(AGI.GetBaseValue() * percentage));
        WIS.ChangeValue(Mathf.RoundToInt(WIS.GetBaseValue() * percentage));
        VIT.ChangeValue(Mathf.RoundToInt(VIT.GetBaseValue() * percentage));

        UpdateSecondaryStats();
    }

    public void AdjustMainStatsByPercentage_Special(float percentage)
    {
        STR.AddSpecialModifier(Mathf.RoundToInt(STR.GetBaseValue() * percentage));
        AGI.AddSpecialModifier(Mathf.RoundToInt(AGI.GetBaseValue() * percentage));
        WIS.AddSpecialModifier(Mathf.RoundToInt(WIS.GetBaseValue() * percentage));
        VIT.AddSpecialModifier(Mathf.RoundToInt(VIT.GetBaseValue() * percentage));

        UpdateSecondaryStats();
    }

    public void RandomizeMainStats()
    {
        // The sum of the four base values is passed to HelperMethods.SplitNumberRandomlyIntoGroups
        // with 4 groups and 1, and the first four entries become the new bases.
        List<int> NewStats = HelperMethods.SplitNumberRandomlyIntoGroups(STR.GetBaseValue() + AGI.GetBaseValue() + WIS.GetBaseValue() + VIT.GetBaseValue(), 4, 1);
        STR.SetStat(NewStats[0]);
        AGI.SetStat(NewStats[1]);
        WIS.SetStat(NewStats[2]);
        VIT.SetStat(NewStats[3]);
        UpdateSecondaryStats();
    }

    /// <summary>
    /// Random.value above 0.75 gives Epic (about 25%), above 0.30 gives Rare (about 45%), and
    /// otherwise Uncommon (about 30%).
    /// </summary>
    public Rarity RandomizePerkRarityForLevelUp()
    {
        float RandomVariable = Random.value;

        if (RandomVariable > 0.75f)
        {
            return Rarity.Epic;
        }
        else if (RandomVariable > 0.30f)
        {
            return Rarity.Rare;
        }
        else
        {
            return Rarity.Uncommon;
        }
    }

    /// <summary>
    /// Each slot is replaced in turn. ReplaceSkillWithNewRandomSkill excludes every ID held at that
    /// moment, so later picks also avoid the skills drawn earlier in this loop.
    /// </summary>
    public void RandomizeSkills()
    {
        for (int i = 0; i < Skills.Count; i++)
        {
            ReplaceSkillWithNewRandomSkill(i);
        }
    }

    /// <summary>
    /// Rolls how many starting skills to add and of what rarity, based on level and rarity, then
    /// draws each one from the global skill list.
    /// </summary>
    public void CreateInitialSkills()
    {
        // One skill is the base, and level 4 or higher adds one.
        int MaxSkills = 1;

        if (CharacterLevel >= 4)
        {
            MaxSkills += 1;
        }
        else if (CharacterLevel >= 10)
        {
            MaxSkills += 1;
        }

        float EpicSkillChance = 0f;
        float RareSkillChance = 0f;

        // This one roll sets the skill count; each skill then re-rolls RandomVariable for its own
        // rarity inside the loop.
        float RandomVariable = Random.value;

        switch (CharacterRarity)
        {
            case Rarity.Common:
                if (RandomVariable > 0.9f) //10% extra skill on common characters
                {
                    MaxSkills += 1;
                }

                EpicSkillChance = 0f;
                RareSkillChance = 0.05f; //5% chance on common characters to spawn with a rare skill
                break;
            case Rarity.Uncommon:
                if (RandomVariable > 0.9f) //10% extra skill on uncommon characters
                {
                    MaxSkills += 2;
                }
                else if (RandomVariable > 0.4) //50% extra skill on uncommon characters
                {
                    MaxSkills += 1;
                }

                EpicSkillChance = 0f;
                RareSkillChance = 0.15f; //15% chance on uncommon characters to spawn with a rare skill
                break;
            case Rarity.Rare:
                if (RandomVariable > 0.5f) //50% extra skill on rare characters
                {
                    MaxSkills += 1;
                }

                EpicSkillChance = 0f;
                RareSkillChance = 0.35f; //35% chance on rare characters to spawn with a rare skill
                break;
            case Rarity.Epic:
                if (RandomVariable > 0.6f) //40% extra skill on epic characters
                {
                    MaxSkills += 2;
                }
                else if (RandomVariable > 0.25) //35% extra skill on epic characters
                {
                    MaxSkills += 1;
                }

                EpicSkillChance = 0.15f; //15% chance on epic characters to spawn with a epic skill
                RareSkillChance = 0.6f; //60% chance on epic characters to spawn with a rare skill
                break;
            case Rarity.Legendary:
                if (RandomVariable > 0.5f) //50% for 4 on legendary characters
                {
                    MaxSkills = 4;
                }
                else //50% for 3 on legendary characters
                {
                    MaxSkills = 3;
                }

                EpicSkillChance = 0.3f; //30% chance on legendary characters to spawn with a epic skill
                RareSkillChance = 0.8f; //80% chance on legendary characters to spawn with a rare skill
                break;
        }

        // The added count is clamped so the list ends at most 4 long. Example: 3 existing and 2
        // rolled gives a loop of 1.
        MaxSkills = Mathf.Clamp(MaxSkills, 0, Mathf.Max(0, 4 - Skills.Count));
        // Example: an Epic character at level 5 that rolls 0.7 wants 2 + 2 = 4 skills. With an
        // empty list it gets 4, and with 3 existing skills it gets 1.
        for (int i = 0; i < MaxSkills; i++)
        {
            RandomVariable = Random.value;
            Skill SkillToGive;

            SkillCategory PreferredCategory = SkillCategory.Unspecified;
            float PerkCategoryVariable = Random.value;
            // 70% of picks (or the first pick on an empty list) follow the unit role. Ranged
            // prefers Magic, melee prefers Physical. 20% prefer Support and 10% stay Unspecified.
            if (PerkCategoryVariable > 0.3f || Skills.Count == 0)
            {
                PreferredCategory = (UnitRole == RoughUnitRoleClassification.Ranged) ? SkillCategory.Magic : SkillCategory.Physical;
            }
            else if (PerkCategoryVariable > 0.1f)
            {
                PreferredCategory = SkillCategory.Support;
            }

            // The chances are cumulative thresholds on one roll. For Legendary, a roll below 0.3
            // gives Epic, 0.3 to 0.8 gives Rare, and above 0.8 gives Uncommon. The roll stays
            // fixed while the loop redraws, so a duplicate is replaced by another skill of the
            // same rarity and category.
            do
            {
                if (RandomVariable < EpicSkillChance)
                {
                    SkillToGive = GlobalSkillList.instance.GetSkill(Rarity.Epic, false, false, PreferredCategory);
                }
                else if (RandomVariable < RareSkillChance)
                {
                    SkillToGive = GlobalSkillList.instance.GetSkill(Rarity.Rare, false, false, PreferredCategory);
                }
                else
                {
                    SkillToGive = GlobalSkillList.instance.GetSkill(Rarity.Uncommon, false, false, PreferredCategory);
                }
            }
            while (DoesCharacterHaveThisSkill(SkillToGive.ID)); //Do not add duplicates

            // The drawn asset is cloned so cooldowns and charges set later belong to this
            // character alone.
            Skills.Add(Instantiate(SkillToGive));
        }
    }

    /// <summary>
    /// Adds one skill unless the list already holds 4. It uses the same cumulative rarity
    /// thresholds as CreateInitialSkills, with Common and Uncommon both at 10% Rare, and no
    /// category preference.
    /// </summary>
    public void GainRandomSkill(bool AIFriendly)
    {
        if(Skills.Count == 4)
        {
            return;
        }

        float EpicSkillChance = 0f;
        float RareSkillChance = 0f;

        switch (CharacterRarity)
        {
            case Rarity.Common:
                EpicSkillChance = 0f;
                RareSkillChance = 0.1f;
                break;
            case Rarity.Uncommon:
                EpicSkillChance = 0f;
                RareSkillChance = 0.1f;
                break;
            case Rarity.Rare:
                EpicSkillChance = 0f;
                RareSkillChance = 0.35f;
                break;
            case Rarity.Epic:
                EpicSkillChance = 0.15f;
                RareSkillChance = 0.6f;
                break;
            case Rarity.Legendary:
                EpicSkillChance = 0.3f;
                RareSkillChance = 0.8f;
                break;
        }

        Skill SkillToGive;

        // Rolled once, outside the loop, so duplicates are replaced by a skill of the same rarity.
        float RandomVariable = Random.value;

        do
        {
            if (RandomVariable < EpicSkillChance)
            {
                SkillToGive = GlobalSkillList.instance.GetSkill(Rarity.Epic, false, AIFriendly);
            }
            else if (RandomVariable < RareSkillChance)
            {
                SkillToGive = GlobalSkillList.instance.GetSkill(Rarity.Rare, false, AIFriendly);
            }
            else
            {
                SkillToGive = GlobalSkillList.instance.GetSkill(Rarity.Uncommon, false, AIFriendly);
            }
        }
        while (DoesCharacterHaveThisSkill(SkillToGive.ID)); //Do not add duplicates

        Skills.Add(Instantiate(SkillToGive));
    }

    /// <summary>
    /// Draws a fresh price factor in the range 1 ± DefaultPriceRandomization, halved under the
    /// PermanentDeath modifier, and stores it. Later recalculations such as SetDiscount reuse the
    /// stored factor, so the price does not jump each time.
    /// </summary>
    public void GenerateValueAndPrice()
    {
        CharacterPrice_RandomizationValue = Random.Range(1f - GlobalVariables.DefaultPriceRandomization, 1f + GlobalVariables.DefaultPriceRandomization);

        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.PermanentDeath))
        {
            CharacterPrice_RandomizationValue *= 0.5f;
        }

        UpdateCharacterValueAndPrice();
    }

    /// <summary>
    /// Stores the discount percent and recomputes the price with the stored factor.
    /// </summary>
    public void SetDiscount(int discount)
    {
        CharacterPrice_Discount = discount;
        UpdateCharacterValueAndPrice();
    }

    /// <summary>
    /// The value is five points per base main stat point, plus flat amounts for skill and perk
    /// rarities. Base stats summing to 40 give 200; one Uncommon skill and one Rare perk raise this
    /// to 320. Null skill entries are skipped, while the perk list is read without a null check.
    /// </summary>
    public void UpdateCharacterValueAndPrice()
    {
        float Value = 0;

        Value += STR.GetBaseValue();
        Value += AGI.GetBaseValue();
        Value += WIS.GetBaseValue();
        Value += VIT.GetBaseValue();

        Value *= 5f;

        //New skill cost counter: 20 per uncommon skill, 80 per rare skill, 200 per epic skill

        foreach (Skill s in Skills)
        {
            if(s != null)
            {
                if (s.SkillRarity == Rarity.Uncommon)
                {
                    Value += 20;
                }
                else if (s.SkillRarity == Rarity.Rare)
                {
                    Value += 80;
                }
                else if (s.SkillRarity == Rarity.Epic)
                {
                    Value += 200;
                }
            }
        }

        //New perk cost counter: 50 per uncommon perk, 100 per rare perk, 200 per epic perk

        foreach (Perk p in Perks)
        {
            if (p.PerkRarity == Rarity.Uncommon)
            {
                Value += 50;
            }
            else if (p.PerkRarity == Rarity.Rare)
            {
                Value += 100;
            }
            else if (p.PerkRarity == Rarity.Epic)
            {
                Value += 200;
            }
        }

        CharacterValue = Mathf.RoundToInt(Value);

        // If the global price multiplier were 1, a Rare character worth 320 would come to 320 ×
        // 1.2 = 384 before the random factor and the discount. Common and any unlisted rarity keep
        // a multiplier of 1.
        float Price = CharacterValue * GlobalVariables.GlobalItemPriceMultiplier;

        float RarityPriceMultiplier = 1;

        switch (CharacterRarity)
        {
            case Rarity.Cursed:
                RarityPriceMultiplier *= 0.66f;
                break;
            case Rarity.Uncommon:
                RarityPriceMultiplier *= 1.1f;
                break;
            case Rarity.Rare:
                RarityPriceMultiplier *= 1.2f;
                break;
            case Rarity.Epic:
                RarityPriceMultiplier *= 1.3f;
                break;
            case Rarity.Legendary:
                RarityPriceMultiplier *= 1.4f;
                break;
        }

        Price = Price * RarityPriceMultiplier;

        // With a factor of 1.0 and a discount of 25, the 384 above becomes 384 × 75 / 100 = 288.
        CharacterPrice = Mathf.RoundToInt(Price * CharacterPrice_RandomizationValue * (100 - CharacterPrice_Discount) / 100.0f);
    }

    /// <summary>
    /// The sell price scales the current price, so a discount set earlier also lowers it.
    /// </summary>
    public int GetSellPrice()
    {
        return Mathf.RoundToInt(CharacterPrice * GlobalVariables.SellPriceMultiplier);
    }

    /// <summary>
    /// Draws each of amount points by race weight, then applies the four totals once each through
    /// ChangeValue. The secondary stats are not recomputed here.
    /// </summary>
    public void IncreaseStatsRandomlyBasedOnRaceCharacteristics(int amount)
    {
        float InitTotalWeight = InitSTRWeight + InitAGIWeight + InitWISWeight + InitVITWeight;

        int[] Gains = new int[4];

        while (amount > 0)
        {
            float RandomVariable = Random.Range(0f, InitTotalWeight);

            if (RandomVariable < InitSTRWeight)
            {
                Gains[0] += 1;
            }
            else if (RandomVariable < InitSTRWeight + InitAGIWeight)
            {
                Gains[1] += 1;
            }
            else if (RandomVariable < InitSTRWeight + InitAGIWeight + InitWISWeight)
            {
                Gains[2] += 1;
            }
            else
            {
                Gains[3] += 1;
            }
            amount -= 1;
        }

        STR.ChangeValue(Gains[0]);
        AGI.ChangeValue(Gains[1]);
        WIS.ChangeValue(Gains[2]);
        VIT.ChangeValue(Gains[3]);
    }

    /// <summary>
    /// Removes amount points by race weight without taking any stat below its minimum. If the stat
    /// rolled is already at its minimum, the next else-if condition is tried instead. With weights
    /// 40, 30, 10 and 20, a roll of 25 while STR is at its minimum lowers AGI, because 25 is also
    /// below 70.
    /// </summary>
    public void DecreaseStatsRandomlyBasedOnRaceCharacteristics(int amount)
    {
        float InitTotalWeight = InitSTRWeight + InitAGIWeight + InitWISWeight + InitVITWeight;

        int Safeguard = 0;
        int InitialAmount = amount;

        while (amount > 0)
        {
            float RandomVariable = Random.Range(0f, InitTotalWeight);

            if (RandomVariable < InitSTRWeight && STR.GetBaseValue() > STR.MinValue)
            {
                STR.ChangeValue(-1);
                amount -= 1;
            }
            else if (RandomVariable < InitSTRWeight + InitAGIWeight && AGI.GetBaseValue() > AGI.MinValue)
            {
                AGI.ChangeValue(-1);
                amount -= 1;
            }
            else if (RandomVariable < InitSTRWeight + InitAGIWeight + InitWISWeight && WIS.GetBaseValue() > WIS.MinValue)
            {
                WIS.ChangeValue(-1);
                amount -= 1;
            }
            else if (VIT.GetBaseValue() > VIT.MinValue)
            {
                VIT.ChangeValue(-1);
                amount -= 1;
            }
            // This bounds the loop when every stat is at its minimum. amount then stops shrinking,
            // so Safeguard passes the requested amount + 10 and ends the loop.
            Safeguard += 1;
            if (Safeguard > InitialAmount + 10)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds every gear-derived modifier and speciality from the equipped items, so repeated
    /// calls never stack bonuses.
    /// </summary>
    public void RecalculateEquipmenBonuses() //Checks bonuses provided by all equipments and items this character has on and recalculates all stats
    {
        if (Object) { return; }

        // The old gear modifiers are cleared first. Without this, each call would add the gear
        // bonuses again.
        STR.ClearGearModifiers();
        AGI.ClearGearModifiers();
        WIS.ClearGearModifiers();
        VIT.ClearGearModifiers();

        PhysicalDamage.ClearGearModifiers();
        KnockbackChance.ClearGearModifiers();
        MaxAP.ClearGearModifiers();
        CriticalChance.ClearGearModifiers();
        MaxMP.ClearGearModifiers();
        MagicDamage.ClearGearModifiers();
        MaxHP.ClearGearModifiers();
        Protection.ClearGearModifiers();

        SpecialitiesFromGear.Clear();

        foreach (Item i in EquippedItems)
        {
            if (i != null)
            {
                STR.AddGearModifier(i.STRBonus);
                AGI.AddGearModifier(i.AGIBonus);
                WIS.AddGearModifier(i.WISBonus);
                VIT.AddGearModifier(i.VITBonus);

                PhysicalDamage.AddGearModifier(i.PhysicalDamageBonus);
                KnockbackChance.AddGearModifier(i.KnockbackChanceBonus);
                MaxAP.AddGearModifier(i.MaxAPBonus);
                CriticalChance.AddGearModifier(i.CriticalChanceBonus);
                MaxMP.AddGearModifier(i.MaxMPBonus);
                MagicDamage.AddGearModifier(i.MagicDamageBonus);
                MaxHP.AddGearModifier(i.MaxHPBonus);
                Protection.AddGearModifier(i.ProtectionBonus);

                if (i.GivesSpecialEffect != CharacterSpeciality.None)
                {
                    SpecialitiesFromGear.Add(i.GivesSpecialEffect);
                }
                if (i.SecondarySpecialEffect != CharacterSpeciality.None)
                {
                    SpecialitiesFromGear.Add(i.SecondarySpecialEffect);
                }
            }
        }

        // HP and MP are rescaled to the new maxima using the percentages stored before this call.
        // UpdateSecondaryStats then rederives the secondary stats from the gear-boosted main stats
        // and rescales again.
        CurrentHP = Mathf.RoundToInt(LatestHPPercentage * MaxHP.GetValue());
        CurrentMP = Mathf.RoundToInt(LatestMPPercentage * MaxMP.GetValue());

        UpdateSecondaryStats();
    }


    /// <summary>
    /// Returns true as soon as a special effect repeats, counting perks first and then gear. A perk
    /// effect matching a gear effect also counts.
    /// </summary>
    public bool DoesCharacterHaveDuplicateSpecialEffects()
    {
        //Checks if character has perks from any source (perks, or gear) that duplicates a special effect
        List<CharacterSpeciality> SpecialEffectsPlayersWillSee = new List<CharacterSpeciality>();
        foreach(Perk p in Perks)
        {
            if (p.PerkEffect != CharacterSpeciality.None)
            {
                if (SpecialEffectsPlayersWillSee.Contains(p.PerkEffect))
                {
                    return true;
                }
                else
                {
                    SpecialEffectsPlayersWillSee.Add(p.PerkEffect);
                }
            }
        }
        foreach (CharacterSpeciality c in SpecialitiesFromGear)
        {
            if (SpecialEffectsPlayersWillSee.Contains(c))
            {
                return true;
            }
            else
            {
                SpecialEffectsPlayersWillSee.Add(c);
            }
        }
        return false;
    }

    public void UpdateLatestHPMPPercentages()
    {
        LatestHPPercentage = GetCurrentHPPercentage();
        LatestMPPercentage = GetCurrentMPPercentage();
    }

    public StatTypes GetRandomMainStat()
    {
        // Unity's integer Random.Range excludes its upper bound, hence VIT + 1. Any enum member
        // whose value lies between STR and VIT inclusive can be returned.
        return (StatTypes)Random.Range((int)StatTypes.STR, (int)StatTypes.VIT + 1);
    }

    /// <summary>
    /// Stores the HP and MP percentages, adds a level-up modifier to the stat, then rescales HP and
    /// MP against the MaxHP and MaxMP values reported at that point.
    /// </summary>
    public void LevelUpIncreaseStat(StatTypes type, int Amount)
    {
        UpdateLatestHPMPPercentages();

        Stat StatToAdd = GetStatVariable(type);

        StatToAdd.AddLevelUpModifier(Amount);

        CurrentHP = Mathf.RoundToInt(LatestHPPercentage * MaxHP.GetValue());
        CurrentMP = Mathf.RoundToInt(LatestMPPercentage * MaxMP.GetValue());
    }

    /// <summary>
    /// Works like LevelUpIncreaseStat, but through the special modifier, so the gain appears under
    /// a separate line in the stat breakdown.
    /// </summary>
    public void MapEventIncreaseStat(StatTypes type, int Amount)
    {
        UpdateLatestHPMPPercentages();

        Stat StatToAdd = GetStatVariable(type);
        StatToAdd.AddSpecialModifier(Amount);

        CurrentHP = Mathf.RoundToInt(LatestHPPercentage * MaxHP.GetValue());
        CurrentMP = Mathf.RoundToInt(LatestMPPercentage * MaxMP.GetValue());
    }

    /// <summary>
    /// Derives every secondary stat from the main stats. Example: STR 10, AGI 10, WIS 8 and VIT 12
    /// give physical damage 10, knockback 10, AP 1 + floor(10/4) = 3, critical chance 15, MP 24,
    /// magic damage 8, HP 36 and protection 12. Each doubling speciality doubles only its own
    /// product, so with DoubleAPFromAgility the AP becomes 1 + floor(20/4) = 6.
    /// </summary>
    public void UpdateSecondaryStats()
    {
        if (Object) { return; }

        // The percentages must be taken before the maxima change, or the rescale at the end would
        // use the new maxima twice.
        UpdateLatestHPMPPercentages();

        float CriticalChanceMultiplier = 1;
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.DoubleCritFromAgility))
        {
            CriticalChanceMultiplier *= 2;
        }

        float KnockbackMultiplier = 1;
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.DoubleKBFromStrength))
        {
            KnockbackMultiplier *= 2;
        }

        float ManaMultiplier = 1;
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.DoubleManaFromWisdom))
        {
            ManaMultiplier *= 2;
        }

        float APMultiplier = 1;
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.DoubleAPFromAgility))
        {
            APMultiplier *= 2;
        }

        PhysicalDamage.SetStat(STR.GetValue());
        KnockbackChance.SetStat(Mathf.FloorToInt(STR.GetValue() * KnockbackMultiplier));

        MaxAP.SetStat(1 + Mathf.FloorToInt(APMultiplier * AGI.GetValue() / 4f));
        CriticalChance.SetStat(Mathf.FloorToInt(CriticalChanceMultiplier * 1.5f * AGI.GetValue()));

        MaxMP.SetStat(Mathf.FloorToInt(3 * WIS.GetValue() * ManaMultiplier));
        MagicDamage.SetStat(WIS.GetValue());

        MaxHP.SetStat(3 * VIT.GetValue());
        Protection.SetStat(VIT.GetValue());

        // A character at 18 of 36 HP stores 0.5; if VIT rises to 14, MaxHP becomes 42 and HP
        // becomes 21.
        CurrentHP = Mathf.RoundToInt(LatestHPPercentage * MaxHP.GetValue());
        CurrentMP = Mathf.RoundToInt(LatestMPPercentage * MaxMP.GetValue());
    }

    /// <summary>
    /// Removes by position, with no range check.
    /// </summary>
    public void ForgetSkill(int index)
    {
        Skills.RemoveAt(index);
    }

    /// <summary>
    /// Matches by reference, so only this exact instance is removed, and only its first occurrence.
    /// Nothing happens if it is absent.
    /// </summary>
    public void ForgetSkill(Skill skill)
    {
        int i = 0;
        bool SkillFound = false;
        foreach(Skill ReferenceSkill in Skills)
        {
            if(skill == ReferenceSkill)
            {
                SkillFound = true;
                break;
            }
            i++;
        }
        if (SkillFound)
        {
            Skills.RemoveAt(i);
        }
    }

    /// <summary>
    /// A full list shows a localized error at the screen centre. A skill already owned, judged by
    /// ID, is dropped silently unless CanLearnSameSpellMultipleTimes is present. By default a clone
    /// is stored, so the source asset stays unchanged.
    /// </summary>
    public void TryToLearnThisSkill(Skill skill, bool InstantiateSkill = true)
    {
        if (Skills.Count >= GlobalVariables.MaxNumberOfSkillsPerCharacter)
        {
            ErrorMessaging.instance.ShowErrorMessage(Camera.main.ViewportToScreenPoint(new Vector2(0.5f, 0.5f)), I2.Loc.LocalizationManager.GetTranslation("UI.ERROR/TooManySkills"));
            return;
        }
        if (DoesCharacterHaveThisSkill(skill))
        {
            return;
        }
        if (InstantiateSkill)
        {
            Skills.Add(Instantiate(skill));
        }
        else
        {
            Skills.Add(skill);
        }
        return;
    }

    public void ReplaceSkillWithNewRandomSkill(int index, int AddCooldown = 0)
    {
        // The IDs include the skill being replaced, so the new skill always differs from the old
        // one and from every other skill held.
        List<int> CharacterSkillIDs = new List<int>();

        foreach (Skill Skill in Skills)
        {
            CharacterSkillIDs.Add(Skill.ID);
        }

        Skill s;
        do
        {
            s = GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill(AICharacter);
        }
        while (CharacterSkillIDs.Contains(s.ID));

        Skills[index] = s;

        // Mid-battle replacements are readied at once. The cooldown is set after
        // PrepareSkillForBattle because that call resets the cooldown to 0.
        if(ThisUnit != null)
        {
            PrepareSkillForBattle(s);
            s.CurrentCooldown = AddCooldown;
        }
    }

    /// <summary>
    /// Finds the skill by reference and replaces the first match; if no match is found, nothing
    /// changes.
    /// </summary>
    public void ReplaceSkillWithNewRandomSkill(Skill skill, int AddCooldown = 0)
    {
        int i = 0;
        foreach (Skill ReferenceSkill in Skills)
        {
            if (skill == ReferenceSkill)
            {
                ReplaceSkillWithNewRandomSkill(i, AddCooldown);
                return;
            }
            i++;
        }
        return;
    }

    /// <summary>
    /// At 4 skills nothing is added unless ForcedAddition is set, in which case a random skill is
    /// removed first. The new skill avoids every ID already held and is readied for battle if a
    /// unit is linked.
    /// </summary>
    public void GainCompletelyRandomSkill(bool ForcedAddition = false)
    {
        if(Skills.Count == 4)
        {
            if (ForcedAddition)
            {
                RemoveRandomSkill();
            }
            else return;
        }

        List<int> CharacterSkillIDs = new List<int>();

        foreach (Skill Skill in Skills)
        {
            CharacterSkillIDs.Add(Skill.ID);
        }

        Skill s;
        do
        {
            s = GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill(AICharacter);
        }
        while (CharacterSkillIDs.Contains(s.ID));

        Skills.Add(s);

        if (ThisUnit != null)
        {
            PrepareSkillForBattle(s);
        }
    }

    /// <summary>
    /// Picks any index with equal chance; an empty list is left as is.
    /// </summary>
    public void RemoveRandomSkill()
    {
        if (Skills.Count == 0) { return; }

        int RandomVariable = Random.Range(0, Skills.Count);

        Skills.RemoveAt(RandomVariable);
    }

    /// <summary>
    /// Removes a random perk but avoids Beast and Boss perks where it can.
    /// </summary>
    public void RemoveRandomPerk()
    {
        if (Perks.Count == 0) { return; }

        int RandomVariable = Random.Range(0, Perks.Count);

        if (!IsThisPerkSpecial(RandomVariable))
        {
            RemovePerkAtIndex(RandomVariable);
        }
        else
        {
            // After a special pick, the list is scanned from the start for the first non-special
            // perk. For [Boss, A, B], index 1 is removed. If every perk is special, the scan stops
            // at the last index and removes that perk.
            RandomVariable = 0;
            for (int i = 0; i < Perks.Count; i++)
            {
                if (RandomVariable + 1 == Perks.Count || !IsThisPerkSpecial(RandomVariable))
                {
                    break;
                }
                RandomVariable += 1;

            }
            RemovePerkAtIndex(RandomVariable);
        }                              
    }

    /// <summary>
    /// Beast and Boss count as special, and RemoveRandomPerk avoids removing them where it can.
    /// </summary>
    bool IsThisPerkSpecial(int index)
    {
        if (Perks[index].PerkEffect == CharacterSpeciality.Beast || Perks[index].PerkEffect == CharacterSpeciality.Boss)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes back the perk's stat modifiers before removing it, mirroring what GainPerk added. The
    /// extra stat changes that GainPerk makes for Beast and Abnormal perks are not undone here.
    /// </summary>
    public void RemovePerkAtIndex(int index)
    {
        if (Perks[index].StatEffects != null)
        foreach (Perk.StatEffect s in Perks[index].StatEffects)
        {
            Stat PerkStat = GetStatVariable(s.stat);
            PerkStat.RemovePerkModifier(s.value);
        }
        Perks.RemoveAt(index);
    }

    public void RemovePerk(Perk perk)
    {
        if (perk.StatEffects != null)
        foreach (Perk.StatEffect s in perk.StatEffects)
        {
            Stat PerkStat = GetStatVariable(s.stat);
            PerkStat.RemovePerkModifier(s.value);
        }
        Perks.Remove(perk);
    }

    /// <summary>
    /// Redraws until the perk is not already in the list by reference, then adds it through
    /// GainPerk, which applies its stat effects.
    /// </summary>
    public void GainCompletelyRandomPerk(bool ForcedAddition = false)
    {
        if (Perks.Count >= GlobalVariables.MaxPerks)
        {
            if (ForcedAddition)
            {
                RemoveRandomPerk();
            }
            else return;
        }
        Perk p;
        do
        {
            p = GlobalPerkDatabase.instance.GetCompletelyRandomPerk(true);
        }
        while (Perks.Contains(p));

        GainPerk(p, false);
    }

    public bool DoesCharacterHaveRoomForNewSkill()
    {
        if (Skills.Count >= 4)
        {
            return false;
        }
        return true;
    }

    public bool DoesCharacterHaveThisSkill(Skill skill)
    {
        // With CanLearnSameSpellMultipleTimes this overload returns false for every skill, so
        // TryToLearnThisSkill accepts duplicates. The int overload below ignores this speciality,
        // so the random skill generators still avoid repeats.
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.CanLearnSameSpellMultipleTimes))
        {
            return false;
        }

        foreach(Skill ReferenceSkill in Skills)
        {
            if(skill.ID == ReferenceSkill.ID)
            {
                return true;
            }
        }
        return false;
    }

    public bool DoesCharacterHaveThisSkill(int skillID)
    {
        foreach (Skill ReferenceSkill in Skills)
        {
            if (skillID == ReferenceSkill.ID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares by perk ID. The overload below compares by reference instead.
    /// </summary>
    public bool DoesCharacterHaveThisPerk(int perk)
    {
        foreach (Perk ReferencePerk in Perks)
        {
            if (ReferencePerk.ID == perk)
            {
                return true;
            }
        }
        return false;
    }

    public bool DoesCharacterHaveThisPerk(Perk perk)
    {
        if (Perks.Contains(perk))
        {
            return true;
        }
        return false;
    }

    public bool DoesCharacterHaveRoomForNewPerk()
    {
        if(Perks.Count >= GlobalVariables.MaxPerks)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ignores a perk already held by reference. A full list drops the new perk unless ForceAdd is
    /// set, in which case a random non-special perk is removed first.
    /// </summary>
    public void GainPerk(Perk perk, bool ForceAdd = false)
    {
        if (Perks.Contains(perk)) { return; }
        if (Perks.Count >= GlobalVariables.MaxPerks)
        {
            if (ForceAdd)
            {
                RemoveRandomPerk();
            }
            else return;
        }
        
        // The percentages are stored before the perk's modifiers apply, so HP and MP keep their
        // ratios when the perk changes the maxima.
        UpdateLatestHPMPPercentages();

        Perks.Add(perk);

        // StatEffects may be null on some perks. RemovePerk and RemovePerkAtIndex check for this
        // too.
        if(perk.StatEffects != null)
        {
            foreach (Perk.StatEffect s in perk.StatEffects)
            {
                Stat PerkStat = GetStatVariable(s.stat);
                PerkStat.AddPerkModifier(s.value);
            }
        }

        CurrentHP = Mathf.RoundToInt(LatestHPPercentage * MaxHP.GetValue());
        CurrentMP = Mathf.RoundToInt(LatestMPPercentage * MaxMP.GetValue());

        // A Beast perk adds (BeastStatMultiplier − 1) of each base main stat. A multiplier of 1.5
        // turns a base STR of 10 into 15. The character is then fully healed, switched to the
        // beast portrait for its race and repriced.
        if (perk.PerkEffect == CharacterSpeciality.Beast)
        {
            //Bonus stats
            float Multiplier = GlobalVariables.BeastStatMultiplier - 1;
            STR.ChangeValue(Mathf.RoundToInt(STR.GetBaseValue() * Multiplier));
            AGI.ChangeValue(Mathf.RoundToInt(AGI.GetBaseValue() * Multiplier));
            WIS.ChangeValue(Mathf.RoundToInt(WIS.GetBaseValue() * Multiplier));
            VIT.ChangeValue(Mathf.RoundToInt(VIT.GetBaseValue() * Multiplier));

            //Main update point
            UpdateSecondaryStats();
            CurrentHP = MaxHP.GetValue();
            CurrentMP = MaxMP.GetValue();

            //Visuals
            Portrait = GlobalCharacterData.instance.BeastPortraits[Race - 1];
            ThisCharacterColorSettings.Clear();
            UpdateCharacterValueAndPrice();
        }
        else if (perk.PerkEffect == CharacterSpeciality.Abnormal)
        {
            // An Abnormal perk keeps the total of the base points but redeals each point to a
            // random stat with a 25% chance each. Forty points end up near 10 per stat, but the
            // spread varies.
            int PerkPointsLeft = STR.GetBaseValue() + AGI.GetBaseValue() + WIS.GetBaseValue() + VIT.GetBaseValue();
            int NewSTR = 0;
            int NewAGI = 0;
            int NewWIS = 0;
            int NewVIT = 0;

            for(int i = 0; i < PerkPointsLeft; i++)
            {
                int RandomVariable = Random.Range(0, 4);

                if (RandomVariable == 0)
                {
                    NewSTR += 1;
                }
                else if (RandomVariable == 1)
                {
                    NewAGI += 1;
                }
                else if (RandomVariable == 2)
                {
                    NewWIS += 1;
                }
                else if (RandomVariable == 3)
                {
                    NewVIT += 1;
                }
            }

            // Each new value is clamped to 1 through 100, so an empty stat still gets 1 and the
            // total can differ from before.
            STR.SetStat(Mathf.Clamp(NewSTR, 1, 100));
            AGI.SetStat(Mathf.Clamp(NewAGI, 1, 100));
            WIS.SetStat(Mathf.Clamp(NewWIS, 1, 100));
            VIT.SetStat(Mathf.Clamp(NewVIT, 1, 100));

            UpdateSecondaryStats();
            CurrentHP = MaxHP.GetValue();
            CurrentMP = MaxMP.GetValue();

            UpdateCharacterValueAndPrice();
        }
    }

    //CharacterInBattle

    public void AddChargeToAllSkills(int Amount)
    {
        // Skills whose ChargesPerBattleLeft is -1 are skipped. ActivitiesOnLeavingBattles writes
        // -1, and PrepareSkillForBattle leaves it in place for skills with a negative
        // ChargesPerBattle. Item skills, learned skills and the racial skill are all covered.
        foreach (Item i in EquippedItems)
        {
            if (i != null)
            {
                if (i.GivesSkill != null)
                {
                    if (i.GivesSkill.ChargesPerBattleLeft > -1)
                    {
                        AddChargesToSkill(i.GivesSkill, Amount);
                    }
                }
            }
        }

        foreach (Skill s in Skills)
        {
            if (s.ChargesPerBattleLeft > -1)
            {
                AddChargesToSkill(s, Amount);
            }
        }

        if (RacialSkill != null)
        {
            if (RacialSkill.ChargesPerBattleLeft > -1)
            {
                AddChargesToSkill(RacialSkill, Amount);
            }
        }
    }

    public void AddChargeToSkillsThatGetChargeAtTurnStart()
    {
        // Only skills set to gain charges at every turn start are affected, and each gains one
        // charge, doubled by GainExtraCharges.
        int NoSkillSpecificChargeGains = 1;

        foreach (Item i in EquippedItems)
        {
            if (i != null)
            {
                if (i.GivesSkill != null)
                {
                    if (i.GivesSkill.ChargesPerBattleLeft > -1 && i.GivesSkill.GainChargeFromAction == GainsChargesFrom.EveryTurnStart)
                    {
                        AddChargesToSkill(i.GivesSkill, NoSkillSpecificChargeGains);
                    }
                }
            }
        }

        foreach (Skill s in Skills)
        {
            if (s.ChargesPerBattleLeft > -1 && s.GainChargeFromAction == GainsChargesFrom.EveryTurnStart)
            {
                AddChargesToSkill(s, NoSkillSpecificChargeGains);
            }
        }

        if (RacialSkill != null)
        {
            if (RacialSkill.ChargesPerBattleLeft > -1 && RacialSkill.GainChargeFromAction == GainsChargesFrom.EveryTurnStart)
            {
                AddChargesToSkill(RacialSkill, NoSkillSpecificChargeGains);
            }
        }
    }

    /// <summary>
    /// Zeroes the per-turn use counters on every item, learned and racial skill.
    /// </summary>
    public void ResetSkillUseLimits()
    {
        foreach (Item i in EquippedItems)
        {
            if (i != null)
            {
                if (i.GivesSkill != null)
                {
                    i.GivesSkill.CurrentUsesPerTurn = 0;
                }
            }
        }

        foreach (Skill s in Skills)
        {
            s.CurrentUsesPerTurn = 0;
        }

        if (RacialSkill)
        {
            RacialSkill.CurrentUsesPerTurn = 0;
        }
    }

    public void ThisCharacterPerformedMeleeAttack()
    {
        // GainChargeOnMeleeAttack gives every charge skill one charge, and a skill that charges on
        // melee attacks gets one more. The total can be 0, 1 or 2 before any doubling, and
        // AddChargesToSkill ignores 0.
        int PlusOneIfCharacterGains = (DoesCharacterHaveThisSpeciality(CharacterSpeciality.GainChargeOnMeleeAttack)) ? 1 : 0;

        foreach (Item i in EquippedItems)
        {
            if (i != null)
            {
                if (i.GivesSkill != null)
                {
                    if (i.GivesSkill.ChargesPerBattleLeft > -1)
                    {
                        int ChargeGains = PlusOneIfCharacterGains + ((i.GivesSkill.GainChargeFromAction == GainsChargesFrom.MeleeAttack) ? 1 : 0);
                        AddChargesToSkill(i.GivesSkill, ChargeGains);
                    }
                }
            }
        }

        foreach (Skill s in Skills)
        {
            if (s.ChargesPerBattleLeft > -1)
            {
                int ChargeGains = PlusOneIfCharacterGains + ((s.GainChargeFromAction == GainsChargesFrom.MeleeAttack) ? 1 : 0);
                AddChargesToSkill(s, ChargeGains);
            }
        }

        if (RacialSkill != null)
        {
            if (RacialSkill.ChargesPerBattleLeft > -1)
            {
                int ChargeGains = PlusOneIfCharacterGains + ((RacialSkill.GainChargeFromAction == GainsChargesFrom.MeleeAttack) ? 1 : 0);
                AddChargesToSkill(RacialSkill, ChargeGains);
            }
        }
    }

    public void ThisCharacterKnockedOutAnotherUnit(bool NeutralUnit = false, bool FriendlyFire = false, bool SummonedUnit = false, bool TargetWasKnockedOutPreviously = false)
    {
        // Knockouts are sorted in order. A target knocked out before or a summoned unit counts as
        // secondary. Otherwise a neutral unit counts as neutral. Otherwise a hit that is not
        // friendly fire counts as a real knockout. A friendly-fire knockout of a normal unit adds
        // to none of these tallies.
        if(TargetWasKnockedOutPreviously || SummonedUnit)
        {
            SecondaryUnitKnockoutsThisBattle += 1;
        }
        else if (NeutralUnit)
        {
            NeutralUnitKnockoutsInThisBattle += 1;
            if (SummonedBy != null)
            {
                SummonedBy.KnockoutsDealtBySummonsInThisBattle += 1;
            }
        }
        else if (!FriendlyFire)
        {
            KnockoutsInThisBattle += 1;
            if (SummonedBy != null)
            {
                SummonedBy.KnockoutsDealtBySummonsInThisBattle += 1;
            }
            if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.RandomStatFromKnockout))
            {
                StatTypes Stat = GetRandomMainStat();
                LevelUpIncreaseStat(Stat, 1);
                ThisUnit.ShowBuffAnimation(105);
                AudioManager.instance.PlayEffect("ChargeGained");
                CombatLog.instance.CustomMessageForCharacter(ThisUnit, I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatIncreaseSimple").Replace("<+NUMBER>", 1.ToString()).Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/" + Stat.ToString())));
            }
        }

        // Every knockout that is not friendly fire, including secondary and neutral ones, raises
        // TotalKnockouts. The achievement check uses equality, so it fires only on the step that
        // reaches exactly 50.
        if (!FriendlyFire)
        {
            TotalKnockouts += 1;

            if (Team == 0 && TotalKnockouts == 50)
            {
                SteamIntegration.instance.UnlockAchievement("ACH_MANY_KNOCKOUTS");
            }

            // The on-knockout rewards apply only while this character's unit is alive, and they
            // read ThisUnit, so a unit must be linked.
            if (!ThisUnit.Dead)
            {
                if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.HealOnKO))
                {
                    int Healing = ThisUnit.ClampHealingAmount(20);
                    ThisUnit.AdjustHP(Healing, ThisUnit.CharacterDetails);
                    if (Healing > 0)
                    {
                        ThisUnit.ShowHitAnimation(102);
                    }
                }
                if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.GainManaOnKO))
                {
                    int Mana = ThisUnit.ClampManaAdjustmentAmount(40);
                    ThisUnit.AdjustMP(Mana);
                    if (Mana > 0)
                    {
                        ThisUnit.ShowHitAnimation(104);
                    }
                }
                if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.RandomBuffOnKO))
                {
                    Buff BuffGain = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                    ThisUnit.ApplyBuff(BuffGain, this);
                    CombatLog.instance.CreateLogEntryForApplyBuff(null, null, ThisUnit, BuffGain);
                }
            }
        }

        // The charge gains below also apply after friendly-fire knockouts. Gain3ChargesOnKill
        // gives every charge skill 3 charges, a skill that charges on kills gets 1 more, and
        // GainExtraCharges then doubles the total, so 4 becomes 8.
        if (!ThisUnit.Dead)
        {
            int PlusGainsIfHasTrait = (DoesCharacterHaveThisSpeciality(CharacterSpeciality.Gain3ChargesOnKill)) ? 3 : 0;

            foreach (Item i in EquippedItems)
            {
                if (i != null)
                {
                    if (i.GivesSkill != null)
                    {
                        if (i.GivesSkill.ChargesPerBattleLeft > -1)
                        {
                            int ChargeGains = PlusGainsIfHasTrait + ((i.GivesSkill.GainChargeFromAction == GainsChargesFrom.Kill) ? 1 : 0);
                            AddChargesToSkill(i.GivesSkill, ChargeGains);
                        }
                    }
                }
            }

            foreach (Skill s in Skills)
            {
                if (s.ChargesPerBattleLeft > -1)
                {
                    int ChargeGains = PlusGainsIfHasTrait + ((s.GainChargeFromAction == GainsChargesFrom.Kill) ? 1 : 0);
                    AddChargesToSkill(s, ChargeGains);
                }
            }

            if (RacialSkill != null)
            {
                if (RacialSkill.ChargesPerBattleLeft > -1)
                {
                    int ChargeGains = PlusGainsIfHasTrait + ((RacialSkill.GainChargeFromAction == GainsChargesFrom.Kill) ? 1 : 0);
                    AddChargesToSkill(RacialSkill, ChargeGains);
                }
            }
        }
    }

    /// <summary>
    /// A zero gain returns early, so no log entry, animation or sound is produced.
    /// </summary>
    void AddChargesToSkill(Skill skill, int charges)
    {
        if(charges == 0)
        {
            return;
        }

        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.GainExtraCharges))
        {
            charges *= 2;
        }

        CombatLog.instance.SkillGainedCharges(ThisUnit, skill, charges);
        skill.ChargesPerBattleLeft += charges;
        // The animation and sound play at most once per second. The sequence holds only a
        // one-second interval, and its completion clears the flag, so several skills gaining
        // charges together show one effect.
        if (!ChargeGainedVisualizationOnCooldown)
        {
            ThisUnit.ShowBuffAnimation(105);
            AudioManager.instance.PlayEffect("ChargeGained");
            ChargeGainedVisualizationOnCooldown = true;
            DG.Tweening.DOTween.Sequence().AppendInterval(1).OnComplete(() => { ChargeGainedVisualizationOnCooldown = false; });
        }
    }

    /// <summary>
    /// Checks perks first, then the specialities collected from gear.
    /// </summary>
    public bool DoesCharacterHaveThisSpeciality(CharacterSpeciality type)
    {
        foreach (Perk p in Perks)
        {
            if (type == p.PerkEffect)
            {
                return true;
            }
        }

        foreach (CharacterSpeciality c in SpecialitiesFromGear)
        {
            if (type == c)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clones the racial skill, learned skills, items and item-granted skills, so later edits to
    /// them do not reach the assets they were copied from.
    /// </summary>
    public void ReInstantiateCharacterEquipmentAndSkills()
    {
        if (RacialSkill != null)
        {
            RacialSkill = Instantiate(RacialSkill);
        }

        for (int i = 0; i < Skills.Count; i++)
        {
            Skills[i] = Instantiate(Skills[i]);
        }

        for (int i = 0; i < EquippedItems.Length; i++)
        {
            if (EquippedItems[i] != null)
            {
                EquippedItems[i] = Instantiate(EquippedItems[i]);
                if (EquippedItems[i].GivesSkill != null)
                {
                    EquippedItems[i].GivesSkill = Instantiate(EquippedItems[i].GivesSkill);
                }
            }
        }
    }

    /// <summary>
    /// Returns the longest range among damaging skills that are affordable now and not on cooldown,
    /// and never less than 1. A skill aimed at the user counts its AOE range. With ranges 3 (ready)
    /// and 5 (on cooldown), the result is 3.
    /// </summary>
    public int HowFarCanThisCharacterCurrentlyReachWithAttack()
    {
        // A skill counts as damaging if it has positive base damage or any stat scaling.
        int HowFarCanThisSkillReach(Skill s)
        {
            if (s.BaseDamage <= 0 && s.DamageScalesFromStats.Count == 0) { return 0; }
            if (CurrentMP < s.GetManaCost()) { return 0; }
            if (s.CurrentCooldown > 0) { return 0; }
            if (s.highlightingtype == HighlightUnits.Self) { return s.AOERange; }
            else return s.Range;
        }

        int FarthestRange = 1;

        foreach (Skill s in Skills)
        {
            FarthestRange = Mathf.Max(FarthestRange, HowFarCanThisSkillReach(s));
        }
        if (RacialSkill)
        {
            FarthestRange = Mathf.Max(FarthestRange, HowFarCanThisSkillReach(RacialSkill));
        }
        foreach(Item i in EquippedItems)
        {
            if(i && i.GivesSkill)
            {
                FarthestRange = Mathf.Max(FarthestRange, HowFarCanThisSkillReach(i.GivesSkill));
            }
        }

        return FarthestRange;
    }

    public void DEBUGGet4Skills()
    {
        for(int i = 0; i < 4; i++)
        {
            TryToLearnThisSkill(GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill(false), false);
        }
    }

    public List<string> GetDescription()
    {
        string description = "";
        // The first line uses the asset object's name, not CharName.
        description = this.name;
        description += "\n" + CurrentHP.ToString() + " / " + MaxHP.GetValue().ToString();
        description += "\n" + CurrentMP.ToString() + " / " + MaxMP.GetValue().ToString();

        List<string> Description = new List<string>();
        Description.Add(description);

        return Description;
    }

    /// <summary>
    /// A max of zero or less gives 0 rather than dividing by zero, and the result is clamped to 0
    /// through 1.
    /// </summary>
    public float GetCurrentHPPercentage()
    {
        int DividerInt = MaxHP.GetValue();

        if ( DividerInt <= 0) { return 0; }

        return Mathf.Clamp((float)CurrentHP / DividerInt, 0, 1);
    }

    public float GetCurrentMPPercentage()
    {
        int DividerInt = MaxMP.GetValue();

        if (DividerInt <= 0) { return 0; }

        return Mathf.Clamp((float)CurrentMP / DividerInt, 0, 1);
    }

    public void IncreaseCurrentHPOutsideOfCombat(float PercentageOfMaxHP)
    {
        // The result is clamped to 1 through MaxHP, so this can never knock a character out. At
        // 0.25 of 40 MaxHP, a character at 20 goes to 30.
        CurrentHP = Mathf.Clamp(CurrentHP + Mathf.RoundToInt(PercentageOfMaxHP * MaxHP.GetValue()), 1, MaxHP.GetValue());
    }

    /// <summary>
    /// The tooltip members from here to GetRelatedSkill supply a name and portrait and otherwise
    /// return empty or default answers.
    /// </summary>
    public string GetName()
    {
        return CharName;
    }

    public Sprite GetImage()
    {
        return Portrait;
    }

    public bool ShouldImageBeForced()
    {
        return false;
    }

    public ITooltippable LinkToAnotherTooltip()
    {
        return null;
    }

    public List<ITooltippable> GetChildTooltips()
    {
        return new List<ITooltippable>();
    }

    public List<TooltipMiniIconType> GetIconLinksToShow()
    {
        return null;
    }

    public int GetSpecialIntValue(int type = 0)
    {
        return 0;
    }

    public Skill GetRelatedSkill()
    {
        return null;
    }

    //Character XP
    public float GetCurrentXPPercentage()
    {
        // A character at or above the maximum level always shows a full bar.
        if (CharacterLevel >= GlobalVariables.CharacterMaxLevel) { return 1; }
        return (float)CurrentXP / GetCurrentXPLimit();
    }

    public void DEBUG_GainXP(int amount)
    {
        XPCollectedFromThisBattle += amount;
    }

    /// <summary>
    /// Sums XP from participation, knockouts, damage and healing. It adds the knockouts and damage
    /// to the lifetime and run totals, zeroes the tallies, then caps and damps the XP.
    /// </summary>
    public void ProcessBattleStatsAndXP(GameEndResult result)
    {
        XPCollectedFromThisBattle += (int)GlobalVariables.XPFromParticipation;
        XPCollectedFromThisBattle += Mathf.RoundToInt(GlobalVariables.XPFromKnockout * KnockoutsInThisBattle);
        XPCollectedFromThisBattle += Mathf.RoundToInt(GlobalVariables.XPFromKnockout * KnockoutsDealtBySummonsInThisBattle);
        XPCollectedFromThisBattle += Mathf.RoundToInt(GlobalVariables.XPFromKnockout_NeutralUnit * NeutralUnitKnockoutsInThisBattle);
        XPCollectedFromThisBattle += Mathf.RoundToInt(GlobalVariables.XPFromKnockout_NeutralUnit * NeutralUnitKnockoutsBySummonsInThisBattle);
        XPCollectedFromThisBattle += Mathf.RoundToInt(GlobalVariables.XPPerDamageDealt * DamageDealtToEnemiesInThisBattle);
        XPCollectedFromThisBattle += Mathf.RoundToInt(GlobalVariables.XPPerDamageDealt * DamageDealtToEnemiesBySummonsInThisBattle);
        XPCollectedFromThisBattle += Mathf.RoundToInt(GlobalVariables.XPPerHealingDealt * HealingDoneToFriendliesInThisBattle);

        // Knockouts by summons and damage by summons earn XP above but are not added to these
        // totals.
        PlayerLifetimeStats.instance.LifetimeKnockouts += (KnockoutsInThisBattle + NeutralUnitKnockoutsInThisBattle + SecondaryUnitKnockoutsThisBattle);
        PlayerLifetimeStats.instance.LifetimeDamageDealt += DamageDealtToEnemiesInThisBattle;
        ProgressManager.instance.TotalKnockouts += (KnockoutsInThisBattle + NeutralUnitKnockoutsInThisBattle + SecondaryUnitKnockoutsThisBattle);
        ProgressManager.instance.TotalDamageDealt += DamageDealtToEnemiesInThisBattle;

        KnockoutsInThisBattle = 0;
        NeutralUnitKnockoutsInThisBattle = 0;
        SecondaryUnitKnockoutsThisBattle = 0;
        DamageDealtToEnemiesInThisBattle = 0;
        HealingDoneToFriendliesInThisBattle = 0;
        DamageDealtToEnemiesBySummonsInThisBattle = 0;
        KnockoutsDealtBySummonsInThisBattle = 0;
        NeutralUnitKnockoutsBySummonsInThisBattle = 0;

        //Cut down excessively large XP amounts (as a final cap)
        XPCollectedFromThisBattle = Mathf.Clamp(XPCollectedFromThisBattle, 0, 500);
        // Large amounts are damped by dividing by (1.1·xp) raised to 0.12·xp/700. An XP of 100
        // becomes 92 and 500 becomes 291. Zero stays zero, since Unity's power of 0 to the 0 gives
        // 1.
        XPCollectedFromThisBattle = Mathf.RoundToInt(XPCollectedFromThisBattle * (1 / Mathf.Pow(XPCollectedFromThisBattle * 1.1f, 0.12f * XPCollectedFromThisBattle / 700.0f)));

        // XP is zeroed at the maximum level, for a dead unit when NoXPForDeadUnits is set, and on
        // defeat when NoXPFromDefeat is set. The dead check reads ThisUnit, so in that case this
        // must run before ActivitiesOnLeavingBattles clears it.
        if (CharacterLevel >= GlobalVariables.CharacterMaxLevel)
        {
            XPCollectedFromThisBattle = 0;
        }
        else if(GlobalVariables.NoXPForDeadUnits && ThisUnit.Dead)
        {
            XPCollectedFromThisBattle = 0;
        }
        else if(GlobalVariables.NoXPFromDefeat && result == GameEndResult.Defeat)
        {
            XPCollectedFromThisBattle = 0;
        }
    }

    /// <summary>
    /// Spends XP one level at a time, since the requirement grows with level. If the base limit
    /// were 50 and the per-level step 25, a level 2 character given 230 XP would pay 100, then 125,
    /// and end at level 4 with 5 XP. At the maximum level any leftover XP is dropped.
    /// </summary>
    public void GainXP(int number)
    {
        CurrentXP += number;
        while (true)
        {
            if (CharacterLevel >= GlobalVariables.CharacterMaxLevel)
            {
                CurrentXP = 0;
                break;
            }
            else
            {
                int HowMuchXPNeeded = GetCurrentXPLimit();
                if (CurrentXP >= HowMuchXPNeeded)
                {
                    CurrentXP -= HowMuchXPNeeded;
                    GainLevel();
                }
                else
                {
                    return;
                }
            }
        }
    }

    void GainLevel()
    {
        CharacterLevel += 1;
        // The rarity follows the new level before the rewards are generated from it.
        UpdateCharacterRarity();
        CharacterLevelUpRewardScript.instance.GenerateRewards(this); //We generate all level up options for all possible 1-8 level ups now, based on character level
        if (CharacterLevel >= GlobalVariables.CharacterMaxLevel)
        {
            CurrentXP = 0;
        }
        // The team display is refreshed when the progress panel is open; otherwise the level-up
        // glow is checked instead.
        if (PlayerProgressUI.instance.PlayerProgressMainObject.activeSelf)
        {
            PlayerProgressUI.instance.UpdateTeamVisuals();
        }
        else
        {
            PlayerProgressUI.instance.CheckIfLevelUpGlowShouldBeShown();
        }
    }

    /// <summary>
    /// The requirement grows linearly: the base plus the multiplier times the current level.
    /// </summary>
    public int GetCurrentXPLimit()
    {
        return GlobalVariables.CharacterBaseXPLimit + GlobalVariables.CharacterProgressiveXPIncreaseMultiplier * CharacterLevel;
    }

    /// <summary>
    /// Sums the rarity enum values of skills, items and perks plus twice the level, then scales by
    /// a fixed divisor and halves the result. With 3 perk slots and a maximum level of 10, the
    /// divisor is 62, so a total of 31 gives 0.25.
    /// </summary>
    private void CalculateCharacterTotalRarityForTargetingPurposes()
    {
        int CharacterTotalRarity = 0;

        foreach (Skill s in Skills)
        {
            CharacterTotalRarity += (int)s.SkillRarity;
        }
        foreach (Item i in EquippedItems)
        {
            if (i != null)
            {
                CharacterTotalRarity += (int)i.ItemRarity;
            }
        }
        foreach (Perk p in Perks)
        {
            CharacterTotalRarity += (int)p.PerkRarity;
        }

        CharacterTotalRarity += CharacterLevel * 2;

        //(30 skill rarity for all skills) (4 * perk rarity for all perks) (2 * 10 level (10 levels are max))

        float DividerFloat = 30 + (4 * GlobalVariables.MaxPerks) + (GlobalVariables.CharacterMaxLevel * 2);

        CharacterTotalRarityValue = 0.5f * (CharacterTotalRarity / DividerFloat);
    }

    /// <summary>
    /// This is integer division clamped to 1 through 50. STR 25 with a divider of 10 gives 2, and
    /// STR 5 gives 1.
    /// </summary>
    public int GetKnockbackDistance()
    {
        return Mathf.Clamp(STR.GetValue() / GlobalVariables.KnockbackDivider, 1, 50);
    }

    /// <summary>
    /// True if any listed on-death speciality is present, from perks or gear, or if the linked unit
    /// has on-death interactions of its own.
    /// </summary>
    public bool DoesCharacterHaveOnDeathAbilities()
    {
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathKB5))
        {
            return true;
        }
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathSpawnNeutralUnit))
        {
            return true;
        }
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathSpawnSpecter))
        {
            return true;
        }
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathSpawnTornadoes))
        {
            return true;
        }
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathBuffsAndDebuffs))
        {
            return true;
        }
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathExplode))
        {
            return true;
        }
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathSpawnSkeleton))
        {
            return true;
        }
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathHealAllies))
        {
            return true;
        }
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.FinalBossPerk))
        {
            return true;
        }
        if (ThisUnit != null && ThisUnit.OnDeathInteractions.Count > 0)
        {
            return true;
        }
        return false;
    }

    public void ActivitiesOnEnteringBattle()
    {
        // MP is refilled at the start of every battle, while HP carries over from earlier fights.
        CurrentMP = MaxMP.GetValue();
        UpdateSecondaryStats();

        //Set XP collection stats to 0 again, for next battle
        XPCollectedFromThisBattle = 0;
        // Every tally starts from zero, including the XP already handed out from the last battle.
        KnockoutsInThisBattle = 0;
        NeutralUnitKnockoutsInThisBattle = 0;
        SecondaryUnitKnockoutsThisBattle = 0;
        DamageDealtToEnemiesInThisBattle = 0;
        HealingDoneToFriendliesInThisBattle = 0;
        DamageDealtToEnemiesBySummonsInThisBattle = 0;
        KnockoutsDealtBySummonsInThisBattle = 0;
        NeutralUnitKnockoutsBySummonsInThisBattle = 0;

        foreach (Skill s in Skills)
        {
            PrepareSkillForBattle(s);
        }
        if (RacialSkill)
        {
            PrepareSkillForBattle(RacialSkill);
        }
        foreach (Item i in EquippedItems)
        {
            if (i != null && i.GivesSkill != null)
            {
                PrepareSkillForBattle(i.GivesSkill);
            }
        }

        CalculateCharacterTotalRarityForTargetingPurposes();
        SetUnitRoleForFight();

        // These start-of-battle effects need a linked unit. The buff lasts 10 and the curse debuff
        // 99, and each DefyDeathOnce adds one more use rather than setting the count.
        if (ThisUnit != null)
        {
            if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.SpawnWithRandomLongBuff))
            {
                Buff ChosenBuff = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                ThisUnit.ApplyBuff(ChosenBuff, null, 10);
            }

            if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.Cursed_SpawnWithLongDebuff))
            {
                Buff ChosenBuff = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff(false);
                ThisUnit.ApplyBuff(ChosenBuff, null, 99, true);
            }

            if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.DefyDeathOnce))
            {
                ThisUnit.DeathDefyUsesLeft += 1;
            }
        }
    }

    /// <summary>
    /// Clears the cooldown and per-turn uses and refills charges for skills that have a charge
    /// limit. ChargesPlusOne adds one, so a skill with 2 charges per battle starts with 3. A
    /// negative ChargesPerBattle leaves ChargesPerBattleLeft untouched.
    /// </summary>
    public void PrepareSkillForBattle(Skill skill)
    {
        int PlusOneCharge = (DoesCharacterHaveThisSpeciality(CharacterSpeciality.ChargesPlusOne)) ? 1 : 0;

        skill.CurrentCooldown = 0;
        skill.CurrentUsesPerTurn = 0;

        if (skill.ChargesPerBattle >= 0)
        {
            skill.ChargesPerBattleLeft = skill.ChargesPerBattle + PlusOneCharge;
        }
    }

    /// <summary>
    /// Resets cooldowns, marks charge counters as -1 so the charge-gain methods skip them, drops
    /// buff modifiers on all twelve stats and rederives the secondary stats.
    /// </summary>
    public void ActivitiesOnLeavingBattles()
    {
        foreach (Skill s in Skills)
        {
            s.CurrentCooldown = 0;
            if (s.ChargesPerBattle >= 0)
            {
                s.ChargesPerBattleLeft = -1;
            }
        }
        if (RacialSkill != null)
        {
            RacialSkill.CurrentCooldown = 0;
        }
        if (RacialSkill?.ChargesPerBattle >= 0)
        {
            RacialSkill.ChargesPerBattleLeft = -1;
        }
        foreach (Item i in EquippedItems)
        {
            if (i != null && i.GivesSkill != null)
            {
                i.GivesSkill.CurrentCooldown = 0;
                if (i.GivesSkill.ChargesPerBattle >= 0)
                {
                    i.GivesSkill.ChargesPerBattleLeft = -1;
                }
            }
        }

        STR.ClearBuffModifiers();
        AGI.ClearBuffModifiers();
        WIS.ClearBuffModifiers();
        VIT.ClearBuffModifiers();

        PhysicalDamage.ClearBuffModifiers();
        KnockbackChance.ClearBuffModifiers();
        CriticalChance.ClearBuffModifiers();
        MaxAP.ClearBuffModifiers();
        MaxMP.ClearBuffModifiers();
        MagicDamage.ClearBuffModifiers();
        MaxHP.ClearBuffModifiers();
        Protection.ClearBuffModifiers();

        UpdateSecondaryStats();

        // ThisUnit is cleared last. Skill replacements and gains then skip battle preparation, and
        // methods that read ThisUnit directly, such as the knockout handler, need it linked again.
        ThisUnit = null;
    }

    public void IncreaseAllSkillCooldowns(int amount = 1)
    {
        // Characters with the Boss speciality are immune to forced cooldown increases. The check
        // uses the perk effect, not the Boss field.
        if (DoesCharacterHaveThisSpeciality(CharacterSpeciality.Boss))
        {
            return;
        }

        foreach (Skill s in Skills)
        {
            s.CurrentCooldown += amount;
        }

        if (RacialSkill)
        {
            RacialSkill.CurrentCooldown += amount;
        }

        foreach (Item i in EquippedItems)
        {
            if (i && i.GivesSkill)
            {
                i.GivesSkill.CurrentCooldown += amount;
            }
        }
    }

    public void SetUnitRoleForFight(bool TakeManaIntoAccount = false)
    {
        // Melee is chosen when physical damage exceeds magic damage, or when mana is counted and
        // MP is 8 or less. A tie at 12 and 12 gives Ranged, but the same tie with 6 MP and mana
        // counted gives Melee.
        if(PhysicalDamage.GetValue() > MagicDamage.GetValue() || (TakeManaIntoAccount && CurrentMP <= 8))
        {
            UnitRole = RoughUnitRoleClassification.Melee;
        }
        else
        {
            UnitRole = RoughUnitRoleClassification.Ranged;
        }
    }

    /// <summary>
    /// Maps a stat type to its Stat field. None logs an error and returns null, and any other
    /// unmatched value also returns null.
    /// </summary>
    public Stat GetStatVariable(StatTypes stat)
    {
        switch (stat)
        {
            case StatTypes.None:
                Debug.LogError("!!! GetStatDetails was called with None");
                return null;
            case StatTypes.STR:
                return STR;
            case StatTypes.AGI:
                return AGI;
            case StatTypes.WIS:
                return WIS;
            case StatTypes.VIT:
                return VIT;
            case StatTypes.PhysicalDamage:
                return PhysicalDamage;
            case StatTypes.KnockbackChance:
                return KnockbackChance;
            case StatTypes.AP:
                return MaxAP;
            case StatTypes.CriticalChance:
                return CriticalChance;
            case StatTypes.MP:
                return MaxMP;
            case StatTypes.MagicDamage:
                return MagicDamage;
            case StatTypes.HP:
                return MaxHP;
            case StatTypes.Protection:
                return Protection;
            default:
                return null;
        }
    }

    public string GetStatDescription(StatTypes stat, bool IncludeName, bool IncludeNumbers)
    {
        string Description = "";
        string AdditionalInfo = "";
        if (IncludeName)
        {
            Description += "<color=#FFE292>";
            // AP, HP and MP use their "_full" name keys; the other stats use the short key.
            if (stat == StatTypes.AP || stat == StatTypes.HP || stat == StatTypes.MP)
            {
                Description += I2.Loc.LocalizationManager.GetTranslation("STAT/" + stat.ToString() + "_full");
            }
            else
            {
                Description += I2.Loc.LocalizationManager.GetTranslation("STAT/" + stat.ToString());
            }
            Description += "</color>\n";
        }
        Description += I2.Loc.LocalizationManager.GetTranslation("STAT/" + stat.ToString() + "_desc");

        //Inform player about stat soft cap
        Stat ThisStat = GetStatVariable(stat);
        // The cap note appears only when MaxValue is below 500. This shows it for the caps set in
        // InitializeCharacter, such as Protection at 70.
        if (ThisStat.MaxValue < 500)
        {
            Description += "\n<color=#FFEBB1><size=90%>" + (I2.Loc.LocalizationManager.GetTranslation("STAT/desc_maxvalue").Replace("<NUMBER>", "</color>" + ThisStat.MaxValue.ToString() + "</size>"));
        }

        string GameLanguage = I2.Loc.LocalizationManager.CurrentLanguage;

        //Fun extra descriptions for knockback and crit
        if (stat == StatTypes.KnockbackChance)
        {
            AdditionalInfo += "\n\n<color=#FFEBB1><size=90%>" + (I2.Loc.LocalizationManager.GetTranslation("STAT/KnockbackDistance").Replace("<NUMBER>", "</color>" + GetKnockbackDistance().ToString() + "</size>"));
            AdditionalInfo += "\n<size=80%><i><color=#CCCCCC>" + (I2.Loc.LocalizationManager.GetTranslation("STAT/" + stat.ToString() + "_desc2").Replace("<NUMBER>", "33").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/STR")));
            // No joining space is added before the next sentence for zh-CN and ja text. The STR,
            // AGI, WIS and VIT branches below follow the same rule.
            if (GameLanguage != "zh-CN" && GameLanguage != "ja")
            {
                AdditionalInfo += " ";
            }
            AdditionalInfo += I2.Loc.LocalizationManager.GetTranslation("STAT/" + stat.ToString() + "_desc3").Replace("<NUMBER>", GlobalVariables.DefaultKnockbackDamagePerTile.ToString()) + "</size></i></color>";
        }
        else if (stat == StatTypes.CriticalChance)
        {
            AdditionalInfo += "\n\n<size=85%><i><color=#CCCCCC>" + (I2.Loc.LocalizationManager.GetTranslation("STAT/" + stat.ToString() + "_desc2").Replace("<NUMBER>", "200")) + "</size></i></color>";
        }
        else if (stat == StatTypes.STR)
        {
            if (GameLanguage != "zh-CN" && GameLanguage != "ja")
            {
                Description += " ";
            }
            Description += I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling2").Replace("<STAT1>", "<color=#FFECC0>" + I2.Loc.LocalizationManager.GetTranslation("STAT/PhysicalDamage") + "</color>").Replace("<STAT2>", "<color=#FFECC0>" + I2.Loc.LocalizationManager.GetTranslation("STAT/KnockbackChance") + "</color>");
        }
        else if (stat == StatTypes.AGI)
        {
            if (GameLanguage != "zh-CN" && GameLanguage != "ja")
            {
                Description += " ";
            }
            Description += I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling2").Replace("<STAT1>", "<color=#FFECC0>" + I2.Loc.LocalizationManager.GetTranslation("STAT/CriticalChance") + "</color>").Replace("<STAT2>", "<color=#FFECC0>" + I2.Loc.LocalizationManager.GetTranslation("STAT/AP_full") + "</color>");

        }
        else if (stat == StatTypes.WIS)
        {
            if (GameLanguage != "zh-CN" && GameLanguage != "ja")
            {
                Description += " ";
            }
            Description += I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling2").Replace("<STAT1>", "<color=#FFECC0>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MagicDamage") + "</color>").Replace("<STAT2>", "<color=#FFECC0>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MP_full") + "</color>");
        }
        else if (stat == StatTypes.VIT)
        {
            if (GameLanguage != "zh-CN" && GameLanguage != "ja")
            {
                Description += " ";
            }
            Description += I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling2").Replace("<STAT1>", "<color=#FFECC0>" + I2.Loc.LocalizationManager.GetTranslation("STAT/Protection") + "</color>").Replace("<STAT2>", "<color=#FFECC0>" + I2.Loc.LocalizationManager.GetTranslation("STAT/HP_full") + "</color>");
        }

        if (IncludeNumbers)
        {
            Description += "\n\n<color=#FFE292>";
            Description += GetStatModifierStrings(stat);
            Description += "</color>";
        }

        // The extra knockback and critical text is appended after the modifier breakdown, so it
        // appears at the very end.
        Description += AdditionalInfo;

        return Description;
    }

    /// <summary>
    /// The scaling percentages match the formulas in UpdateSecondaryStats: 100% of STR, 25% of AGI
    /// plus 1 for AP, 150% of AGI, 300% of WIS, 100% of WIS, 300% of VIT and 100% of VIT.
    /// </summary>
    public string GetScalingInfo(StatTypes stat)
    {
        switch (stat)
        {
            case StatTypes.PhysicalDamage:
                return "  <size=80%><color=#D1FF92>" + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling").Replace("<NUMBER>", "100").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/STR")) + "</color></size>";
            case StatTypes.KnockbackChance:
                return "  <size=80%><color=#D1FF92>" + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling").Replace("<NUMBER>", "100").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/STR")) + "</color></size>";
            case StatTypes.AP:
                // The closing parenthesis is stripped from the translated text and " + 1)"
                // appended, so the text reads as AGI at 25% plus 1. Any other ")" in that
                // translation is removed as well.
                return "  <size=80%><color=#D1FF92>" + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling").Replace("<NUMBER>", "25").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/AGI")).Replace(")", "") + " + 1)</color></size>";
            case StatTypes.CriticalChance:
                return "  <size=80%><color=#D1FF92>" + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling").Replace("<NUMBER>", "150").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/AGI")) + "</color></size>";
            case StatTypes.MP:
                return "  <size=80%><color=#D1FF92>" + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling").Replace("<NUMBER>", "300").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/WIS")) + "</color></size>";
            case StatTypes.MagicDamage:
                return "  <size=80%><color=#D1FF92>" + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling").Replace("<NUMBER>", "100").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/WIS")) + "</color></size>";
            case StatTypes.HP:
                return "  <size=80%><color=#D1FF92>" + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling").Replace("<NUMBER>", "300").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/VIT")) + "</color></size>";
            case StatTypes.Protection:
                return "  <size=80%><color=#D1FF92>" + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatScaling").Replace("<NUMBER>", "100").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/VIT")) + "</color></size>";
        }
        return "";
    }

    /// <summary>
    /// Lists the base value with its scaling note, then one line for each modifier category that is
    /// not zero: gear, perks, buffs, challenges, level-ups and special.
    /// </summary>
    private string GetStatModifierStrings(StatTypes stattype)
    {
        Stat StatToCheck = GetStatVariable(stattype);
        string ResultString = "";

        int value;
        value = StatToCheck.GetBaseValue();
        // Zero and positive values are green, with a plus sign on positives. Negatives are red and
        // keep the minus sign from ToString. The function formats the captured value, which equals
        // number at each call.
        string AddProperColorAndPrefix(int number)
        {
            if (number == 0)
            {
                return "<color=#3FFF24>" + value.ToString() + "</color>";
            }
            else if (number < 0)
            {
                return "<color=#FF2424>" + value.ToString() + "</color>";
            }
            else
            {
                return "<color=#3FFF24>+" + value.ToString() + "</color>";
            }
        }

        string ColorNumber = "<color=#3FFF24><NUMBER></color>";

        if (stattype == StatTypes.CriticalChance || stattype == StatTypes.KnockbackChance || stattype == StatTypes.Protection)
        {
            ColorNumber = "<color=#3FFF24>" + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatPercentualNumber") + "</color>";
        }

        // The first Replace inserts ColorNumber, which itself contains "<NUMBER>", and the second
        // Replace fills that placeholder with the base value inside the coloured span.
        ResultString += I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatModifiers_Base").Replace("<NUMBER>", ColorNumber).Replace("<NUMBER>", value.ToString()) + GetScalingInfo(stattype);

        //Gear
        value = StatToCheck.GetGearModifiers();
        if (value != 0)
        {
            ResultString += "\n<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatModifiers_Gear").Replace("<NUMBER>", AddProperColorAndPrefix(value)) + "</size>";
        }

        //Perks
        value = StatToCheck.GetPerkModifiers();
        if (value != 0)
        {
            ResultString += "\n<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatModifiers_Perk").Replace("<NUMBER>", AddProperColorAndPrefix(value)) + "</size>";
        }

        //Buffs
        value = StatToCheck.GetBuffModifiers();
        if (value != 0)
        {
            ResultString += "\n<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatModifiers_Buff").Replace("<NUMBER>", AddProperColorAndPrefix(value)) + "</size>";
        }

        //Challenges
        value = StatToCheck.GetChallengeModifiers();
        if (value != 0)
        {
            ResultString += "\n<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatModifiers_Challenge").Replace("<NUMBER>", AddProperColorAndPrefix(value)) + "</size>";
        }

        //LevelUp
        value = StatToCheck.GetLevelUpModifiers();
        if (value != 0)
        {
            ResultString += "\n<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatModifiers_Level").Replace("<NUMBER>", AddProperColorAndPrefix(value)) + "</size>";
        }

        //Special
        value = StatToCheck.GetSpecialModifiers();
        if (value != 0)
        {
            ResultString += "\n<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("GENERAL/StatModifiers_Special").Replace("<NUMBER>", AddProperColorAndPrefix(value)) + "</size>";
        }

        return ResultString;
    }

    public bool IsCharacterReadyToLevelUp()
    {
        // A reward is pending once the level is two or more above the picked count plus one. Level
        // 5 with 3 picks gives 4 < 5, so the result is true.
        if(LevelUpBonusesPicked + 1 < CharacterLevel)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The index counts only items that grant a skill, while the returned position is the raw slot.
    /// With slots [empty, sword with a skill, ring without one, amulet with a skill], index 1
    /// returns the amulet's skill and slot 3. An index past the last skill returns null.
    /// </summary>
    public (Skill skill, int equippedIndex)? GetEquippedItemSkill(int index)
    {
        int CountSkillsPicked = 0;
        int PositionInEquipmentList = 0;

        foreach (Item i in EquippedItems)
        {
            if (i && i.GivesSkill)
            {
                if (CountSkillsPicked == index)
                {
                    return (i.GivesSkill, PositionInEquipmentList);
                }
                CountSkillsPicked += 1;
            }
            PositionInEquipmentList += 1;
        }

        return null;
    }

    public void DEBUG_GiveUnitSpecialty(CharacterSpeciality specialty)
    {
        // The speciality goes into the gear list, so the next RecalculateEquipmenBonuses removes
        // it.
        SpecialitiesFromGear.Add(specialty);
    }
}
