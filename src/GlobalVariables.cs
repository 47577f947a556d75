using UnityEngine;

/// <summary>
/// Global tuning values. These are mutable statics, so any change made at runtime stays for the
/// rest of the session.
/// </summary>
public static class GlobalVariables
{
    // START / MISC VARIABLES
    public static int CurrentVersion = 110;
    /// <summary>
    /// While set, the special rule roller never picks SpecialMap.
    /// </summary>
    public static bool DemoMode = false;
    public static bool PrologueMode = false;
    public static bool TestingDemoOnMainApp = false;
    public static int DemoEndsAtRow = 11;

    // ANIMATION SPEED/RELATED DATA
    public static float DefaultStateTransitionWaitingTime = 0.1f; // Minimum delay if any automatic state evaluation occurs
    public static float MovementAnimationDuration = 0.1f;
    public static float MeleeAttackDuration = 0.2f;
    public static float DelayBeforeAITurnStart = 0.35f;
    public static float DelayBeforeAIMove = 0.5f;
    public static float DelayBeforeAISkillUse = 0.6f;
    public static float DelayBetweenHumanMoves = 0.0f;
    public static float MinimumDelayForStateChange = 0.03f;
    public static float DelayAfterTurnEnd = 0.3f;

    // Misc data

    // Knockback damage amount if skills don't specify anything
    public static int DefaultKnockbackDamagePerTile = 3;

    // How long it takes for missile to travel a single unit of distance
    public static float DefaultMissileTravelDurationPerTile = 0.1f;
    public static float DefaultHitDelayAfterAttack = 0.1f;

    // Blood spillage quality
    public static int MediumBloodSpillageHPLimit = 7;
    public static int BigBloodSpillageHPLimit = 15;

    // Inputs
    public static float TargetingConfirmCooldown = 0.3f; // To avoid accidentally confirming actions

    // Harm / Heal tile generation

    public static float DefaultRandomChanceToSpawnObjects = 0.5f;

    // TOURNAMENT DATA
    public static int MaxNumberOfSkillsPerCharacter = 4;

    public static int StartingGold = 80;

    public static int DefaultNumberOfMaps = 3;

    /// <summary>
    /// If false, the top-right start is always the player's.
    /// </summary>
    public static bool RandomizeTeamStartOrder = true; // If false, top right is always player

    public static int BossesInBossFight = 1; // Tourist tour boss battles feature this

    public static int BeastsInEliteFight = 1; // Tourist tour elite fights feature this

    public static float MinProgressLimitToSpawnObjects = 0.05f; // Only spawn objects after a certain turn

    public static float ChanceToSpawnObjectsInBattle = 0.4f; // Visual objects, this is guaranteed in every battle in certain scenarios

    // Adjusted severity modifiers for object spawns during battle
    public static float ObjectStartupScenario_MinimumSeverity = 0.04f;
    public static float ObjectStartupScenario_MaximumSeverity = 0.12f;

    // Special Rules DATA
    public static float SpecialRuleMinProgressLimit = 0.1f;
    public static float SpecialRuleChanceMin = 0.1f;
    public static float SpecialRuleChanceMax = 0.5f; 
    public static bool PreventPitsInBossFights = true;
    public static bool FlipTreasureChest = true; // Always flip the table/barrels/box furniture

    public static bool IncludeCharactersInRewards = false;

    // REBALANCED
    public static bool UseEnemyQualityCurveForRewardsAlso = true;
    /// <summary>
    /// Reward quality runs from the first value with no progression to the second at full
    /// progression. The curve between them is defined where these are read.
    /// </summary>
    public static float RewardQuality_NoProgression = 70f;
    public static float RewardQuality_FullProgression = 620f;
    public static float BattleExtraChallengeMultiplier = 2.25f;
    public static float BossFightRewardMultiplier = 2f;
    public static float EliteFightRewardMultiplier = 1.33f; // was 2.33
    public static int NumberOfDiscoverRewardsToShow = 3;

    // Enemy Intelligence/AI Difficulty Variance per match difficulty/enemy legacy - TFT: Intelligence value is 0 to 1 rather than 0 to 10, x10 to old value

    // REBALANCED
    // Easy Defaults 0 and 0.25
    // Normal Defaults 0.15 and 0.5
    // Hard Defaults 0.4 and 0.75

    public static float GeneralDifficultyMultiplier = 1f;

    /// <summary>
    /// AI intelligence is on a 0 to 1 scale. Each difficulty range below stays inside it, and the
    /// ranges next to each other overlap at their ends or inside.
    /// </summary>
    public static float AIIntelligenceVariance = 0.1f;

    public static float AIIntelligence_Easy_Min = 0.1f;
    public static float AIIntelligence_Easy_Max = 0.3f;

    public static float AIIntelligence_Normal_Min = 0.3f;
    public static float AIIntelligence_Normal_Max = 0.6f;

    public static float AIIntelligence_Hard_Min = 0.5f;
    public static float AIIntelligence_Hard_Max = 0.8f;

    public static float AIIntelligence_Master_Min = 0.8f;
    public static float AIIntelligence_Master_Max = 1f;

    // Measures in % how much of a character's HP is recovered before each of the two match adjustments

    public static int FirstReducedFightHPRecoveryPercent = 50;
    public static int SecondReducedFightHPRecoveryPercent = 25;

    // CHALLENGE VALUES
    // TFT: Changed to work as a decimal rather than as a whole 1-10 number
    public static float TougherEnemies_Value = 0.1f;
    public static float BetterAI_Value = 0.25f;
    public static float BetterBosses_Value = 0.15f;
    public static float BetterElites_Value = 0.15f;

    /// <summary>
    /// A beast spawns every 13 enemy units. The challenge value of 26 halves that rate, and values
    /// below 13 would raise it.
    /// </summary>
    public static int MoreBeasts_Value = 13; // Spawn a beast every X enemy units
    public static int ExtraBeastCounter_TargetValue = 100; // Increase 1 stat per 100 enemy beasts * <spawn every level>
    public static int MoreBeasts_Challenge_Value = 26; // Can be used < 13 to reduce beasts!

    public static float TournamentLengthMultiplierValue = 0.33f;
    /// <summary>
    /// Each length table holds five entries with the middle one at 1, so each table is read by the
    /// same five-step length index and index 2 is the neutral length.
    /// </summary>
    public static float[] TournamentLengthMultipliers = { 0.5f, 0.75f, 1f, 1.25f, 1.5f };
    public static float[] TournamentLengthMultipliers_treasure = { 0.5f, 0.75f, 1f, 1.15f, 1.3f };
    public static float[] TournamentLengthMultipliers_unitXP = { 0.27f, 0.62f, 1f, 1.30f, 1.6f };
    public static float[] TournamentLengthMultipliers_score = { 0.35f, 0.70f, 1f, 1.13f, 1.26f };
    public static float[] TournamentLengthMultipliers_playerXP = { 0.6f, 0.75f, 1f, 1.25f, 1.4f };
    public static float[] TournamentLengthMultipliers_enemydifficulty = { 0.84f, 0.92f, 1f, 1.06f, 1.12f };

    // ENEMY TEAM QUALITY DATA - REBALANCED

    // 73 is the default curve
    // 4 is apparently a good minimum for a LOT of stuff, though it needed bosses for final scoring
    public static float EnemyTeamQualityPoints_NoProgression = 4f;
    public static float EnemyTeamQualityPoints_FullProgression = 145f;

    // 10 is the default curve
    public static float EnemyTeamExtraQualityPoints_PerDifficultyLevel_NoProgression = 1f;
    public static float EnemyTeamExtraQualityPoints_PerDifficultyLevel_FullProgression = 16f; // was 26

    // BATTLE DATA
    public static int ExtraGoldInFirstTwoFights = 0;
    public static float EliteFightDifficultyMultiplier = 1f;
    public static float BeastStatMultiplier = 1.3f;
    public static float BossFightDifficultyMultiplier = 0.85f;
    public static float BossFightExtraDifficultyMultiplierIncreaseBasedOnDifficulty = 0.08f;
    public static float BossStatMultiplier = 0.9f;
    public static float BossExtraStatMultiplierBasedOnDifficulty = 0.065f;

    // BATTLE MODIFIERS
    public static int HighestGloryLevel = 15;
    public static int KnockbackDivider = 3;
    public static float CritMultiplier = 2f;
    public static float FORGOTTEN_CREATOR_DAMAGE_BUFF = 5f; // % of the target's current HP added to its skills' damage

    // TOOLTIP DATA
    public static float TooltipDefaultSize = 1.5f;
    public static float CharacterTooltipDefaultSize = 0.9f;
    public static float TooltipFadeInSpeed = 0f;
    public static float TooltipFadeOutSpeed = 0f;
    public static bool UnstickyTooltipsIfNoLinks = true;
    public static bool ShowItemsInBattleAsSkills = true;
    public static float DelayBetweenSameObjectCombatTexts = 0.25f;

    // Map + Map Dot Data
    public static int MapRows = 16;
    public static int MapColumns = 8;
    public static int MapLines = 4;

    public static float MapDotRandomizationMinimum = 0.5f;
    public static float MapDotRandomizationMaximum = 1.75f;
    public static float MapDotRandomizationXMultiplier = 1f;
    public static float MapDotRandomizationYMultiplier = 1f;
    public static int MaxConnectionsPerMapDot = 5;
    public static float MinimumDistanceBetweenMapDotsMultiplier = 1f;
    public static float DefaultChanceToCreateConnectors = 0.8f;
    public static float MapDotShopChance = 0.13f; // Lowered for playability

    // REBALANCED
    public static float MapDotEventChance = 0.18f;
    public static float MapDotEliteFightChance = 0.14f;
    public static int MinimumDotRowForElites = 10;
    /// <summary>
    /// Set far above MapRows, so the treasure frequency never triggers on a 16-row map.
    /// </summary>
    public static int MapDotTreasureFrequency = 999;
    public static bool AlwaysHaveTreasureInMiddleOfMap = true;
    public static bool AlwaysHaveShopBeforeBoss = true;
    public static bool AlwaysHaveEventBeforeFinalBoss = true;
    public static int StartFinalBossMapMusicWithinDistanceOfBoss = 1;
    public static int ForceFightsOnFirstMapUpToRow = 1;
    public static int ForceShopWithRecruitmentOnFirstMapOnRow = 2;
    public static int FirstShopRecruitmentDiscount = 35;

    // Emperor/Audience stuff

    public static float TauntChanceInLobby = 0.33f;
    public static float TauntChanceFromEmperorAsViewerMultipliedByTurnNumber = 0.015f; // Until maximum turn
    public static float MapMovementSpeed = 7f;
    public static float EventFadeInSpeed = 2f;
    public static int UnlockedEventActivationChance = 50; // Random chance to unlock in the same tournament

    // Equipment Special Properties - Rebalanced for more options

    public static int MaxNumberOfUniqueStatsOnItem = 5;
    public static bool ItemSkillsCostMana = true;
    public static bool ItemHybridDamageDiscount = true;
    /// <summary>
    /// Subtracted from each base stat in the hybrid stat percentage. For example, two base stats of
    /// 0.6 each become 0.4 each.
    /// </summary>
    public static float HybridStatDiscounAmount = 0.20f; // This is subtracted from each base stat in a hybrid stat % calculation
    public static Rarity MinimumRarityToGenerateSkillsOnItems = Rarity.Uncommon;
    public static int NormalItemSkillsExtraCooldown = 1;

    /// <summary>
    /// Relic and special equipment prices below rise with rarity, from Uncommon through Legendary.
    /// </summary>
    public static int PresetUncommonRelicPrice = 110;
    public static int PresetRareRelicPrice = 220;
    public static int PresetEpicRelicPrice = 440;
    public static int PresetLegendaryRelicPrice = 720;

    public static int PresetUncommonSpecialEquipmentPrice = 125;
    public static int PresetRareSpecialEquipmentPrice = 200;
    public static int PresetEpicSpecialEquipmentPrice = 320;
    public static int PresetLegendarySpecialEquipmentPrice = 450;

    public static int StatBoostPricePerRarityTier = 65;

    // Healing potion prices are based exclusively on their healing, using the others for roughly informing it
    public static float HealingPotionShopChance = 0.25f; // 25% chance to appear before fights, no conditions
    public static float HealingPotionHealingPerRarity = 0.15f;
    public static int HealingPotionPricePerRarityTier = 25;

    // Some skills have extra value visually or in power, this is relevant for generic defined prices (mostly for skills in shops and caches)
    public static int DefaultPriceForUncommonSkill = 50;
    public static int DefaultPriceForRareSkill = 150;
    public static int DefaultPriceForEpicSkill = 450;

    public static int DefaultPriceForUncommonPerk = 80;
    public static int DefaultPriceForRarePerk = 190;
    public static int DefaultPriceForEpicPerk = 450;


    // Prices for equipment found as an shop option are estimated - the actual prices may vary overall since it's based on the parts of the item
    public static int EstimatedItemPriceForCommon = 30;
    public static int EstimatedItemPriceForUncommon = 90;
    public static int EstimatedItemPriceForRare = 160;
    public static int EstimatedItemPriceForEpic = 250;
    public static int EstimatedItemPriceForLegendary = 370;

    // Prices for buffs, healing potions and item-consumable skills are summed up and deducted by the cost of the skill on the weapon that gives it, plus some discount
    public static float DiscountMultiplierForSkillInGear = 0.7f;

    // All prices in shops are generated as an equal deduction on the item price, this can be used to globally define this discount globally (0 - 1)
    public static float GlobalItemPriceMultiplier = 1f;

    // Exceptions are healing potions and forced items like the crown
    public static float DefaultPriceRandomization = 0.2f; // Reinforced slightly from before

    // Shop stock is rolled randomly within probability exposed in this table (run 6 on new curve)
    public static float[,] ShopRarityDistributionTable = {
        { 0.5f, 0.3f, 0.2f, 0, 0 }, // row 1
        { 0.2f, 0.5f, 0.3f, 0, 0}, // row 2
        { 0, 0.3f, 0.5f, 0.2f, 0}, // row 3
        { 0, 0, 0.35f, 0.5f, 0.15f}, // row 4
        { 0, 0, 0.25f, 0.4f, 0.35f}, // row 5
        { 0, 0, 0.15f, 0.35f, 0.5f} // row 6
    };

    // Alternate distribution table, can be used when there are 3 forced rarities in the game
    public static float[,] ShopRarityDistributionTable_ThreeRarities = {
        { 1f, 0, 0 }, // row 1
        { 0.75f, 0.25f, 0 }, // row 2
        { 0.4f, 0.6f, 0}, // row 3
        { 0.4f, 0.4f, 0.2f}, // row 4
        { 0.2f, 0.4f, 0.4f}, // row 5
        { 0, 0.4f, 0.6f} // row 6
    };

    public static int DefaultShopRerollPrice = 25;
    public static bool RecruitmentOnlyUniqueRaces = true;


    // Chance the all other values below are rolled
    public static float ChanceToSpawnRareEquipment = 0.05f;
    public static Rarity MinimumRarityForRareWeaponSpawns = Rarity.Uncommon;
    public static Rarity MinimumRarityForRareArmorSpawns = Rarity.Rare;
    public static Rarity MinimumRarityForRareAccessorySpawns = Rarity.Epic;
    public static Rarity MinimumRarityForRareConsumableSpawns = Rarity.Uncommon;


    // Shop Specifics
    public static bool PreventDuplicateItemTypesInShop = true;


    // Player Team and Size Data // Updated from 30
    public static int PlayerTeamMaxSize = 4;
    public static int PlayerRosterMaxSize = 12;
    public static int PlayerInventorymMaxSize = 24;
    public static float SellPriceMultiplier = 0.6f;

    // Character Stats and Rarity

    public static int BonusVitForStartingCharacter = 2;


    // Character Progression Data - (Changed these a bit)
    public static int CharacterMaxLevel = 10; // TFT: Changed from 100
    public static int CharacterBaseXPLimit = 80;
    public static int CharacterProgressiveXPIncreaseMultiplier = 40; // Examples: Level 2 at 120 with the current formula

    // XP gain for brand-new units
    public static float XPBarDefaultSpeed = 1f;

    // Character Level Up Masteries
    public static int NumberOfLevelUpRewardOptionsToShow = 3;

    // Stats
    public static int LevelUpStatGainRepeats = 3;
    public static bool LevelUpLastStatGainDoubled = true;
    public static bool LevelUpPerkRarityCategoryRandomized = true;
    public static int DefaultStatGainValueOnLevelup = 1;

    public static int CharacterDefaultMainStatCountOnInitialization = 20;


    // Battle

    public static bool EnableLerpingWithAltColors = false;
    public static bool SummonsAreAIControlled = true;

    // Sometimes getting only one can be really bad, though it can be controlled by AI in some templates so it's kinda off
    public static bool GuaranteedKnockbackAmountCanBeOverriden = false; // Ignored for some?
    public static bool ReduceCharacterVITVariance = true; // Reduce player VIT variance for both AP and character spawns
    public static bool ReduceEnemyStatsInFirstTwoFights = true;
    public static bool ReduceEnemyStatsIfLostOneMatchInFirstTournament = true;

    public static int ExplosiveBarrelDamage = 15;
    public static int KnockbackBarrelKBAmount = 5;

    // Perks

    // Starting perks for player, AI, summons (-1 to all)
    public static int MaxPerks = 3; // 5
    public static float PerkAbnormalSpawnRate = 0.01f; // Abnormals are a special race that spawns very rarely but always give these perks
    public static float PerkChromaticSpawnRate = 0.001f; // Same as above but final perks
    public static int AmphibiousPerkActivationsPerTurn = 6;

    // Scoring Matrix for Tournaments

    public static float XPFromKnockout = 30f;
    public static float XPFromKnockout_NeutralUnit = 10f;
    public static float XPPerDamageDealt = 0.15f; // The lower, the better
    public static float XPPerHealingDealt = 0.05f; // The lower, the better
    public static float XPFromParticipation = 20f;

    /// <summary>
    /// Player XP follows the same pattern: the base limit plus the step for each level.
    /// </summary>
    public static int PlayerMaxLevel = 10;
    public static int PlayerBaseXPLimit = 5000;
    public static int PlayerProgressiveXPIncreaseMultiplier = 1250;
    public static float PlayerXPGainMultiplier = 1.4f;

    public static float ScorePerKnockout = 1;
    public static float ScorePerKnockout_Neutral = 0.25f;
    public static float ScorePerDamage = 0.01f; // The lower (that is, low damage), the better
    public static int ScorePerBattle = 10;
    public static int ScorePerNode = 3;
    public static int Endless_ScorePerLevel = 1000;

    // Dynamic Tiles
    public static bool DynamicTilesMoveAndSpreadDiagonally = true;
    public static float DynamicTileSpawnDelayPerDistance = 0.25f;
    public static bool DynamicTilesShrinkWithDuration = false; // True at Max duration
    public static bool DynamicTilesCycleAlphaWithDuration = true; // ^^^

    // Audience
    public static float ChanceForEmperorToReplaceRoyalty = 0.1f;
    public static float ChanceToSpawnRareAudienceMember = 0.04f;
    public static float DefaultAudienceAnimationSpeed = 0.07f; // Smaller, faster - I set it down from 0.088f which comes from BattleModel
    public static float CheeringDurationMultiplier = 1.2f;
    public static bool CelebrateBigHits = true;

    // Characters

    public static bool NoDuplicateRacesInTeam = true;

    public static bool NoXPForDeadUnits = false;
    public static bool NoXPFromDefeat = false;
    public static bool HealHPAfterFights = true;
    public static bool HealMPAfterFights = true;
    public static int LossesAllowedPerMap = 1;
    public static bool BossLossEndsRun = true;
    public static int CautiousStartAPLimit = 5;
    public static bool KeepDiscountAfterRerolling = true;

    /// <summary>
    /// Player levels at which each of these modes becomes available.
    /// </summary>
    public static int GloryLevels_UnlockLevel = 2;
    public static int Challenges_UnlockLevel = 2;
    public static int CautiousStart_UnlockLevel = 2;
    public static int RareEquipment_UnlockLevel = 3;
    public static int EndlessMode_UnlockLevel = 3;
    public static int RoyaltyBosses_UnlockLevel = 4;

    // TESTING

    public static bool AutomaticallyEquipAndLearnStartingGear = true;

    public static bool EnableZoomOnMap = false;
    public static int MapSceneCameraZoomStep = 8;
    public static int MapSceneCameraZoomMinLimit = 14;
    public static int MapSceneCameraZoomMaxLimit = 42;

    // TESTING VARIABLES

    // Tournament skips fights after second map, giving out victories
    public static bool DebugSkipFights = false;

    // Dynamic tiles will always move the same direction (normally passed as -1) and one place from the one above
    public static bool DebugDynamicTilesSpreadNotRandom = false;

    // Tornado will always travel in a way that ends up in the top left corner of the map
    public static bool DebugTornadoAlwaysTravelsTopLeft = false;

    // AI will always be the spookiest boi
    public static bool DebugAIAlwaysSmartest = false;

    public static bool Debug_PlayerIsAI = false;
    public static bool Debug_UseDebugCurveForEnemyTeam = false;
    public static bool Debug_ReloadBattleAfterEnd = false;
    public static bool PlayerCanAdjustGameDuration = false;
}
