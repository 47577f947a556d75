/*
 * Keeps the whole state of one run in a single MonoBehaviour that other code reaches through the
 * static instance field: the four-slot team, the twelve-slot roster, the inventory, one four-item
 * equipment array per team position, gold, counters and the setup of the next fight. UI code
 * addresses characters and items by numeric slot IDs. Inventory slots are plain indexes, team
 * members' equipment uses 100-103, 200-203, 300-303 and 400-403, team slots are 1000-1003 and
 * roster slots are 2000 and up. CreateEnemyTeam turns a progression value into a budget of quality
 * points, splits it into level, gear and skill pools, and spends them through
 * DividePointsIntoRandomGroups or its incremental-price variant. Leftover points become stat
 * changes. Run flow goes from ResetValues or StartDebugRun, through StartFight and EnterMapScene
 * for each fight, to WinRun or LoseRun.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;
using I2.Loc;
using Febucci.UI.Core;

/// <summary>
/// Equipment belongs to a team position, not to a character: a Character's EquippedItems is pointed
/// at the TeamMemberNEquipment array for its position, so these arrays must be re-bound through
/// RecheckPlayerTeamEquipmentEffects whenever a character changes position.
/// </summary>
public class ProgressManager : MonoBehaviour
{

    /// <summary>
    /// Awake sets this from the first instance; any later instance destroys its own GameObject, so
    /// every caller shares one object and one set of run fields.
    /// </summary>
    public static ProgressManager instance;

    /// <summary>
    /// Cleared by both reset methods and again by PlayerEnteredNewMap, so it only holds dots from
    /// the current map.
    /// </summary>
    public List<int> VisitedMapDots = new List<int>();

    /// <summary>
    /// Zeroed by ResetValues but left alone by the debug reset.
    /// </summary>
    public int MapSeed;
    /// <summary>
    /// PopulateActivateGloryLevelEffects expands every level from 1 up to this value into
    /// ActiveGloryLevelEffects, so effects from lower levels stay active at higher ones.
    /// </summary>
    public int GloryLevel = 1;
    public List<AdditionalGloryEffect> ActiveGloryLevelEffects = new List<AdditionalGloryEffect>();
    public List<RunModifier> ActiveRunModifiers = new List<RunModifier>();
    /// <summary>
    /// One-based. GetTotalProgressionValue treats (level - 1) as the number of finished maps, and
    /// IsThisFinalBossFight compares this level with NumberOfMapsThisRun.
    /// </summary>
    public int CurrentTournamentLevel = 1;
    public int NumberOfMapsThisRun = 3;
    /// <summary>
    /// Holds the Race values of bosses already created. Outside Endless mode CreateEnemyCharacter
    /// excludes them when it picks a new boss, so a run does not repeat a boss race.
    /// </summary>
    public List<int> BossesFought = new List<int>();

    /// <summary>
    /// Index i here is slot ID 1000 + i and pairs with TeamMember(i+1)Equipment. Entries may be
    /// null, and the add methods fill the first null entry.
    /// </summary>
    public Character[] PlayerTeam = new Character[4];
    /// <summary>
    /// Index i is slot ID 2000 + i. Roster characters always receive a fresh empty equipment array
    /// when their bonuses are rechecked.
    /// </summary>
    public Character[] PlayerRoster = new Character[12];
    public string PlayerTeamName;
    /// <summary>
    /// Allocated in Start with GlobalVariables.PlayerInventorymMaxSize entries. The reset methods
    /// loop over it, so it must exist before either runs.
    /// </summary>
    public Item[] PlayerInventory;
    /// <summary>
    /// Slot 0 holds the weapon, slot 1 the armor, and slots 2 and 3 hold accessories, as the equip
    /// and enemy-building code place them. The array is assigned to the character by reference, so
    /// writes here reach the character at once, but bonuses change only after
    /// RecalculateEquipmenBonuses.
    /// </summary>
    public Item[] TeamMember1Equipment = new Item[4];
    public Item[] TeamMember2Equipment = new Item[4];
    public Item[] TeamMember3Equipment = new Item[4];
    public Item[] TeamMember4Equipment = new Item[4];
    public GameMode GameMode;
    public GameDifficulty GameDifficulty;
    /// <summary>
    /// Used as an index into GlobalVariables.TournamentLengthMultipliers_enemydifficulty, and only
    /// when PlayerCanAdjustGameDuration is on.
    /// </summary>
    public int GameDuration;

    /// <summary>
    /// Must stay in the same order as the first entries of EnemyEquipmentArrays, because
    /// ConnectEnemyItemArraysToEnemyUnits pairs them by position.
    /// </summary>
    public List<Character> EnemyTeam = new List<Character>();
    /// <summary>
    /// Units built when CreateEnemyTeam receives challenge details. Their equipment arrays come
    /// after EnemyTeam's in EnemyEquipmentArrays.
    /// </summary>
    public List<Character> ExtraEnemyUnitsFromChallenge = new List<Character>();
    public List<Item[]> EnemyEquipmentArrays = new List<Item[]>();
    /// <summary>
    /// Grows once per normal fight from MoreBeasts glory effects and the StartWithBeast modifier.
    /// When it reaches ExtraBeastCounter_TargetValue, the next ordinary enemy gets the Beast perk
    /// and the counter goes back to 0.
    /// </summary>
    public int ExtraBeastCounter;
    /// <summary>
    /// Passed to the player profile when a run is won.
    /// </summary>
    public int StartingRace;

    public bool BonusEffectActiveForReachingFistBossInPreviousRun;
    public bool CautiousStart;

    public int PlayerCurrentScore;
    public int PlayerTotalGold;
    /// <summary>
    /// Zeroed by PlayerEnteredNewMap. CreateEnemyTeam weakens first-tournament enemies while it is
    /// above zero, and EnterMapScene shows tutorial tips only while it stays within
    /// LossesAllowedPerMap.
    /// </summary>
    public int FightsLostThisMap;
    public int FightsWon;
    public int FightsLost;
    public int FightsTied;

    public int TotalKnockouts;
    public int TotalDamageDealt;

    public int CharactersRecruited;
    public int ItemsBought;
    /// <summary>
    /// Incremented by OnMapMovementActions. The values 1 and 2 trigger the stat reductions for the
    /// first two fights in CreateEnemyTeam.
    /// </summary>
    public int MapNodesVisited;

    public int GoldCollected;
    public int GoldSpent;

    public List<int> CompletedEvents = new List<int>();
    public List<int> UnlockedEvents = new List<int>();

    /// <summary>
    /// Set to 1 by NewRunActions and on every return to the map.
    /// </summary>
    public int MapMovementStepsLeft;

    public string EnemyTeamName;

    public int CurrentEventNode_ActiveEvent;
    /// <summary>
    /// ClearCurrentFightDetails sets this to -1. StartFight overrides it with 10000 for the final
    /// boss and 9999 for the special-map rule, and DebugSetMap writes a parsed number.
    /// </summary>
    public int CurrentBattleMap;
    public MapDotType CurrentMapNodeType;

    public List<SpecialRule> CurrentFightSpecialRules = new List<SpecialRule>();

    public BattleChallengeType ActiveBattleChallenge;

    public ObjectStartupScenario CurrentFightObjectScenario;
    public float ObjectStartupSeverityMultiplier;
    public bool DontSpawnObjectsAtBattleStart;

    public int ExtraChallengeValue;

    /// <summary>
    /// StartFight sets this to 0 before each battle.
    /// </summary>
    public int LastFightOutcome;
    /// <summary>
    /// Described for the player by GetDescriptionsForNextBattleStartEffects. Only ResetValues
    /// clears it, not the debug reset and not the per-fight clear.
    /// </summary>
    public List<FightStartEffect> NextFightEffects = new List<FightStartEffect>();

    public List<int> CurrentBattle_GoldRewards = new List<int>();
    public List<Item> CurrentBattle_PresetItemRewards = new List<Item>();
    public List<Character> CurrentBattle_PresetCharacterRewards = new List<Character>();
    public List<RewardDetails> CurrentBattle_ExtraChallenge_DiscoveryRewards = new List<RewardDetails>();

    public List<RewardDetails> CurrentSpecialRewards = new List<RewardDetails>();

    public int NumberOfRewardDiscoverOptionsToShow;
    /// <summary>
    /// Set by SetupLootForStartingChest and cleared in the chest's after-action. While it is false,
    /// ShowGameStartChestIfViable does nothing.
    /// </summary>
    public bool StarterChestAvailable;

    public bool CurrentTreasureNode_NotYetLooted;
    /// <summary>
    /// ClearCurrentFightDetails resets this to 1, a neutral multiplier.
    /// </summary>
    public float CurrentFightRewardMultiplier;

    /// <summary>
    /// Applies only to non-challenge teams. CreateEnemyTeam adds these units on top of the computed
    /// count and scales every point pool by the same ratio.
    /// </summary>
    public int CurrentFightEnemyBonusUnits;
    /// <summary>
    /// Added to the main stats of every enemy, including bosses and specific extra units, once the
    /// team is complete.
    /// </summary>
    public int CurrentFightEnemyBonusToMainStats;
    /// <summary>
    /// Appended to EnemyTeam by the next non-challenge CreateEnemyTeam and then cleared, so each
    /// unit is used once.
    /// </summary>
    public List<Character> CurrentFightSpecificExtraUnits = new List<Character>();

    /// <summary>
    /// Reset to 1 for each new fight.
    /// </summary>
    public int CurrentFightChestLevel;

    /// <summary>
    /// Only the first ProgressManager registers itself; later copies remove their whole GameObject.
    /// </summary>
    private void Awake() {

        if (instance != null) {
            Destroy(gameObject);
        } else {
            instance = this;
        }
    }


    /// <summary>
    /// Maps the enemy difficulty progression to the fraction used to interpolate between the
    /// no-progression and full-progression quality point totals.
    /// </summary>
    public AnimationCurve EnemyQualityCurve;
    /// <summary>
    /// Replaces EnemyQualityCurve in CreateEnemyTeam only when Debug_UseDebugCurveForEnemyTeam is
    /// set.
    /// </summary>
    public AnimationCurve DebugCurve_NotInUse;
    /// <summary>
    /// Set by CommonRunEndActivities when a run is won or lost.
    /// </summary>
    public bool GameJustEnded;

    /// <summary>
    /// Reset to true for each run. EnterMapScene clears it when any team or roster member has
    /// TotalDeaths above zero, and WinRun unlocks the flawless-victory achievement while it is
    /// still true.
    /// </summary>
    public bool PlayerUnitsHaveNotBeenKnockedOut;
    public bool DebugMode;
    /// <summary>
    /// Any value above 0 replaces the real progression value. The resets store -1 and the debug
    /// team builders store 0, and both turn the override off.
    /// </summary>
    public float DEBUGSliderValue;
    public TMP_InputField DebugInput;

    /// <summary>
    /// Its Verify result becomes the new tournament level in PlayerEnteredNewMap.
    /// </summary>
    public ProgressCheckOneVisible ProgressCheckOne;
    /// <summary>
    /// WinRun stops unless Verify(true) returns true.
    /// </summary>
    public ProgressCheckThreeVisible ProgressCheckThree;
    


    /// <summary>
    /// Recomputed on each read, so it follows map progress without any caching.
    /// </summary>
    public float CurrentTotalProgressionValue {
        get {
            return GetTotalProgressionValue();
        }
    }
    
    
    /// <summary>
    /// The order matters: the inventory is allocated before StartDebugRun, whose reset loops over
    /// it.
    /// </summary>
    void Start() {

        // A fresh array replaces any earlier one, so items held before Start are dropped.
        PlayerInventory = new Item[GlobalVariables.PlayerInventorymMaxSize];

        // Opening the Map scene directly means no menu has set up a run, so a debug run with
        // random characters is built instead.
        if (SceneManager.GetActiveScene().name == "Map") {
            StartDebugRun();
        }

        // Sets up the text animation library's global database once, after the run state exists.
        TAnimBuilder.InitializeGlobalDatabase();
    }
    /// <summary>
    /// Builds a throwaway run: full reset, DebugMode on, 10000 gold, default mode and difficulty,
    /// and four random characters with four random skills each. AddToTeamOrRoster puts them into
    /// team slots 0-3 in order.
    /// </summary>
    void StartDebugRun() {       
        Debug.Log("Debug mode");

        Debug_ResetValuesForDebugMode();

        DebugMode = true;

        PlayerTotalGold = 10000;

        PlayerTeamName = GlobalNameDatabase.instance.GetTeamName();
        GameMode = GameMode.Traditional;
        GameDifficulty = GameDifficulty.Normal;

        // Random character for every input
        for (int i = 0; i<4; i++) {
            Character ch = GlobalCharacterData.instance.GetRandomInstantiatedCharacter();
            // Each character is initialized before it gets its team number and skills, so those
            // values are not overwritten by the initialization.
            ch.InitializeCharacter(false, false, true);
            ch.Team = 0;
            ch.Skills.Add(GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill());
            ch.Skills.Add(GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill());
            ch.Skills.Add(GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill());
            ch.Skills.Add(GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill());
            AddToTeamOrRoster(ch);
        }

        NewRunActions();
    }
    /// <summary>
    /// Refreshes the gold and level-up UI and grants the first map movement step. Call it after the
    /// team and gold are in place so the UI shows the final values.
    /// </summary>
    public void NewRunActions() {
        PlayerProgressUI.instance.UpdateGoldCounter();
        PlayerProgressUI.instance.CheckIfLevelUpGlowShouldBeShown();
        MapMovementStepsLeft = 1; // starting movement available
    }

    
    /// <summary>
    /// Turns DebugMode off so the chest can appear, clears the chest's reward lists, and adds gold
    /// only when it is positive. The Discoverables list is kept by reference, so the Clear in the
    /// chest's after-action also empties the caller's list.
    /// </summary>
    public void SetupLootForStartingChest(List<Item> Items, List<RewardDetails> Discoverables, int gold) {
        DebugMode = false;
        StarterChestAvailable = true;
        TreasureChest.instance.ClearRewardLists();

        if (gold > 0) { TreasureChest.instance.GoldRewards.Add(gold); }
        TreasureChest.instance.ItemRewards.AddRange(Items);
        CurrentSpecialRewards = Discoverables;
    }
    
    /// <summary>
    /// Does nothing when no starter chest is pending or in debug runs. Otherwise it dims the
    /// background, spawns a scaled chest near the screen center, picks the sponsor line for the
    /// chest opening, and registers the cleanup that runs after the chest.
    /// </summary>
    public void ShowGameStartChestIfViable() {
        if (!StarterChestAvailable || DebugMode) { return; }
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.23f, 0.85f), TutorialCategory.General, 0, 1f);
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.77f, 0.54f), TutorialCategory.General, 1, 2.5f);
        DimmingCanvas.instance.AdjustBackgroundDimness(0.5f, false);
        TreasureChest.instance.CreateExtraRewards(CurrentSpecialRewards);
        TreasureChest.instance.SpawnChestAtLocation(Camera.main.ViewportToWorldPoint(new Vector2(0.497f, 0.54f)), 1);
        TreasureChest.instance.AdjustChestSize(1.2f);
        // A count of exactly one lifetime game started marks the player's first game, which gets
        // the Newcomer line instead of the FirstChest line.
        if (PlayerLifetimeStats.instance.TotalGamesStarted == 1) {
            TreasureChest.instance.SetActionForChestOpening(() => { GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.Newcomer, 0, 1f, 0.5f); });
        } else {
            TreasureChest.instance.SetActionForChestOpening(() => { GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.FirstChest, -1, 1f, 0.5f); });
        }        
        // Runs after the chest closes. It removes the dim, drops the shown special rewards, and
        // clears the flag so the chest cannot show twice. It can also move the new gear onto the
        // first character and queue more tips.
        TreasureChest.instance.SetActionForAfterChest(() => {
            DimmingCanvas.instance.AdjustBackgroundDimness(0f, false);
            CurrentSpecialRewards.Clear();
            StarterChestAvailable = false;
            if (GlobalVariables.AutomaticallyEquipAndLearnStartingGear) {
                TryToEquipAllItemsAndLearnAllSkillsOnFirstCharacter();
            }
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.42f, 0.9f), TutorialCategory.Map, 0, 1f);
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.73f, 0.315f), TutorialCategory.General, 2, 3f);
        });
    }

    /// <summary>
    /// Same as ResetValues, except that MapSeed and NextFightEffects keep their values.
    /// StartDebugRun calls it before it builds its team.
    /// </summary>
    void Debug_ResetValuesForDebugMode() {
        VisitedMapDots.Clear();
        for (int i = 0; i < PlayerTeam.Length; i++) {
            PlayerTeam[i] = null;
        }
        for (int i = 0; i < PlayerRoster.Length; i++) {
            PlayerRoster[i] = null;
        }
        for (int i = 0; i < PlayerInventory.Length; i++) {
            PlayerInventory[i] = null;
        }
        for (int i = 0; i < TeamMember1Equipment.Length; i++) {
            TeamMember1Equipment[i] = null;
        }
        for (int i = 0; i < TeamMember2Equipment.Length; i++) {
            TeamMember2Equipment[i] = null;
        }
        for (int i = 0; i < TeamMember3Equipment.Length; i++) {
            TeamMember3Equipment[i] = null;
        }
        for (int i = 0; i < TeamMember4Equipment.Length; i++) {
            TeamMember4Equipment[i] = null;
        }
        GameMode = GameMode.Traditional;
        GameDifficulty = GameDifficulty.Normal;
        GloryLevel = 1;
        ActiveGloryLevelEffects.Clear();
        ActiveRunModifiers.Clear();
        PlayerCurrentScore = 0;
        PlayerTotalGold = 0;
        CurrentTournamentLevel = 1;
        FightsWon = 0;
        FightsLost = 0;
        FightsTied = 0;
        FightsLostThisMap = 0;
        BossesFought.Clear();
        MapMovementStepsLeft = 0;

        TotalKnockouts = 0;
        TotalDamageDealt = 0;

        CharactersRecruited = 0;
        ItemsBought = 0;
        MapNodesVisited = 0;
        GoldCollected = 0;
        GoldSpent = 0;
        ExtraBeastCounter = 0;

        PlayerUnitsHaveNotBeenKnockedOut = true;
        DEBUGSliderValue = -1;
        CompletedEvents.Clear();
        UnlockedEvents.Clear();
        NumberOfRewardDiscoverOptionsToShow = GlobalVariables.NumberOfDiscoverRewardsToShow;       
        StarterChestAvailable = false;

        ClearCurrentFightDetails();
    }

    /// <summary>
    /// Returns every run field to its new-run state. The team, roster, inventory and equipment
    /// arrays are emptied in place rather than replaced, so characters that still reference an
    /// equipment array see it empty. Requires PlayerInventory to be allocated by Start.
    /// </summary>
    public void ResetValues() {
        MapSeed = 0;
        VisitedMapDots.Clear();
        for (int i = 0; i < PlayerTeam.Length; i++) {
            PlayerTeam[i] = null;
        }
        for (int i = 0; i < PlayerRoster.Length; i++) {
            PlayerRoster[i] = null;
        }
        for (int i = 0; i < PlayerInventory.Length; i++) {
            PlayerInventory[i] = null;
        }
        for (int i = 0; i < TeamMember1Equipment.Length; i++) {
            TeamMember1Equipment[i] = null;
        }
        for (int i = 0; i < TeamMember2Equipment.Length; i++) {
            TeamMember2Equipment[i] = null;
        }
        for (int i = 0; i < TeamMember3Equipment.Length; i++) {
            TeamMember3Equipment[i] = null;
        }
        for (int i = 0; i < TeamMember4Equipment.Length; i++) {
            TeamMember4Equipment[i] = null;
        }
        GameMode = GameMode.Traditional;
        GameDifficulty = GameDifficulty.Normal;
        GloryLevel = 1;
        ActiveGloryLevelEffects.Clear();
        ActiveRunModifiers.Clear();
        PlayerCurrentScore = 0;
        PlayerTotalGold = 0;
        CurrentTournamentLevel = 1;
        FightsWon = 0;
        FightsLost = 0;
        FightsTied = 0;
        FightsLostThisMap = 0;
        BossesFought.Clear();
        MapMovementStepsLeft = 0;

        TotalKnockouts = 0;
        TotalDamageDealt = 0;

        CharactersRecruited = 0;
        ItemsBought = 0;
        MapNodesVisited = 0;
        GoldCollected = 0;
        GoldSpent = 0;
        ExtraBeastCounter = 0;

        PlayerUnitsHaveNotBeenKnockedOut = true;

        CompletedEvents.Clear();
        UnlockedEvents.Clear();
        NextFightEffects.Clear();
        NumberOfRewardDiscoverOptionsToShow = GlobalVariables.NumberOfDiscoverRewardsToShow;       
        StarterChestAvailable = false;
        DEBUGSliderValue = -1;

        // Ends with the per-fight reset, so a new run never carries an earlier fight's enemies or
        // rewards.
        ClearCurrentFightDetails();
    }
    /// <summary>
    /// Called on every reset and on each return to the map. It empties enemies and rewards, sets
    /// the multipliers to 1, the battle map to -1 and the chest level to 1, and turns off
    /// challenges and object scenarios.
    /// </summary>
    private void ClearCurrentFightDetails() {
        EnemyTeamName = "";
        EnemyTeam.Clear();
        ExtraEnemyUnitsFromChallenge.Clear();
        EnemyEquipmentArrays.Clear();

        CurrentBattleMap = -1;
        CurrentMapNodeType = MapDotType.None;

        CurrentBattle_GoldRewards.Clear();
        CurrentBattle_PresetItemRewards.Clear();
        CurrentBattle_PresetCharacterRewards.Clear();
        CurrentBattle_ExtraChallenge_DiscoveryRewards.Clear();

        CurrentSpecialRewards.Clear();

        CurrentFightRewardMultiplier = 1;
        CurrentFightEnemyBonusToMainStats = 0;
        CurrentFightEnemyBonusUnits = 0;
        CurrentFightSpecificExtraUnits.Clear();

        CurrentFightChestLevel = 1;

        CurrentFightSpecialRules.Clear();

        ActiveBattleChallenge = BattleChallengeType.None;
        CurrentFightObjectScenario = ObjectStartupScenario.None;
        ObjectStartupSeverityMultiplier = 1;
        DontSpawnObjectsAtBattleStart = false;
        ExtraChallengeValue = 0;
    }


    IEnumerator SecondFrameTasks() {
        yield return null;
    }
    /// <summary>
    /// Returns the enemy AI strength in the range 0..1, rounded to two decimals. SmartEnemies
    /// forces 1. Otherwise the difficulty's min/max pair is interpolated by progression, each
    /// BetterAI effect adds BetterAI_Value, and a random offset within the variance is added before
    /// clamping.
    /// </summary>
    public float GetAIDifficultyValue() {
        if (ActiveRunModifiers.Contains(RunModifier.SmartEnemies)) {
            return 1;
        }

        // These defaults apply to any difficulty the branches below do not list.
        float MinimumValue = 0;
        float MaximumValue = 1;
        if (GameDifficulty == GameDifficulty.Easy) {
            MinimumValue = GlobalVariables.AIIntelligence_Easy_Min;
            MaximumValue = GlobalVariables.AIIntelligence_Easy_Max;
        } else if (GameDifficulty == GameDifficulty.Normal) {
            MinimumValue = GlobalVariables.AIIntelligence_Normal_Min;
            MaximumValue = GlobalVariables.AIIntelligence_Normal_Max;
        } else if (GameDifficulty == GameDifficulty.Hard) {
            MinimumValue = GlobalVariables.AIIntelligence_Hard_Min;
            MaximumValue = GlobalVariables.AIIntelligence_Hard_Max;
        } else if (GameDifficulty == GameDifficulty.Master) {
            MinimumValue = GlobalVariables.AIIntelligence_Master_Min;
            MaximumValue = GlobalVariables.AIIntelligence_Master_Max;
        }

        float AdditionalValue = 0;
        // Counts every BetterAI entry, so a repeated effect adds its value again.
        foreach (AdditionalGloryEffect effect in  ActiveGloryLevelEffects) {
            if (effect == AdditionalGloryEffect.BetterAI) {
                AdditionalValue += GlobalVariables.BetterAI_Value;
            }
        }

        // Example with assumed settings: min 0.2, max 0.6 and progression 0.5 lerp to 0.4. One
        // BetterAI of 0.1 and a roll of +0.03 give 0.53, and the result is then clamped to 0..1.
        float NewValue = Mathf.Clamp(Mathf.Lerp(MinimumValue, MaximumValue, GetTotalProgressionValue()) + AdditionalValue + UnityEngine.Random.Range(-GlobalVariables.AIIntelligenceVariance, GlobalVariables.AIIntelligenceVariance), 0, 1);
        // Keeps two decimals: 0.537 becomes round(53.7) = 54, which gives 0.54.
        NewValue = Mathf.RoundToInt(100 * NewValue) / 100f;
        return NewValue;
    }
    /// <summary>
    /// Array.Initialize only affects value-type elements, so characters already in PlayerTeam stay.
    /// The four new characters fill any free team slots and then the roster before the map and
    /// progress visuals refresh.
    /// </summary>
    public void DebugResetTeam() {
        PlayerTeam.Initialize();

        for (int i = 0; i < 4; i++) {
            Character DebugCharacter = GlobalCharacterData.instance.GetRandomInstantiatedCharacter();
            DebugCharacter.Team = 0;
            DebugCharacter.InitializeCharacter(false, true, true);
            AddToTeamOrRoster(DebugCharacter);
        }

        MapSceneManager.instance.UpdateTravelingTeamVisualization();
        PlayerProgressUI.instance.UpdateProgressVisuals();
    }

    /// <summary>
    /// Places the item in the first null slot. When every slot is full it only logs a warning, and
    /// the item is not stored.
    /// </summary>
    public void AddToInventory(Item item) {
        int index = 0;
        foreach (Item invItem in PlayerInventory) {
            if (invItem == null) {
                break;
            }
            index++;
        }
        if (index < PlayerInventory.Length) {
            PlayerInventory[index] = item;   
        } else {               
            Debug.LogWarning("Tried to add to full inventory");
        } 
    }
    /// <summary>
    /// Slot IDs of 2000 and up are roster slots; lower IDs are team slots at 1000-1003. Swapping a
    /// slot with itself does nothing.
    /// </summary>
    public void SwitchCharactersInSlots(int SlotA, int SlotB) {
        
        if (SlotA == SlotB) { return; }

        Character char1 = GetCharacterInSlot(SlotA);
        Character char2 = GetCharacterInSlot(SlotB);

        SetCharacterInSlot(char1, SlotB);
        SetCharacterInSlot(char2, SlotA);

        // Equipment follows the unit only when both slots are in the team
        if (SlotA < 2000 || SlotB < 2000) {
            if (SlotA < 2000 && SlotB < 2000) {
                TeamMemberWasMoved(SlotA, SlotB);
            }
            // Needed whenever a team slot is involved, because a different character now sits at
            // that position. The recheck binds the position's equipment array to it and strips the
            // gear of anyone moved into the roster.
            RecheckPlayerTeamEquipmentEffects();
        }

        // The sound plays for every swap except the same-slot case.
        AudioManager.instance.PlayEffect("MoveCharPortrait");
    }

    /// <summary>
    /// Maps a slot ID to its array. IDs of 2000 and up index the roster at slot - 2000; anything
    /// lower is treated as a team slot at slot - 1000, so IDs below 1000 give a negative index.
    /// </summary>
    public Character GetCharacterInSlot(int slot) {
        if (slot >= 2000) {
            return PlayerRoster[slot - 2000];
        } else {
            return PlayerTeam[slot - 1000];
        }
    }
    /// <summary>
    /// The reverse of GetCharacterInSlot with the same split at 2000. A null character empties the
    /// slot.
    /// </summary>
    void SetCharacterInSlot(Character character, int slot) {
        if (slot < 2000) {
            PlayerTeam[slot - 1000] = character;
        } else {
            PlayerRoster[slot - 2000] = character;
        }
    }

    /// <summary>
    /// Points each occupied team position at its equipment array and recalculates bonuses. Roster
    /// characters get a new empty four-slot array. Empty team positions keep their arrays
    /// untouched, so items stay with the position.
    /// </summary>
    public void RecheckPlayerTeamEquipmentEffects() {
        if (PlayerTeam[0] != null) {
            PlayerTeam[0].EquippedItems = TeamMember1Equipment;
            PlayerTeam[0].RecalculateEquipmenBonuses();
        }
        if (PlayerTeam[1] != null) {
            PlayerTeam[1].EquippedItems = TeamMember2Equipment;
            PlayerTeam[1].RecalculateEquipmenBonuses();
        }
        if (PlayerTeam[2] != null) {
            PlayerTeam[2].EquippedItems = TeamMember3Equipment;
            PlayerTeam[2].RecalculateEquipmenBonuses();
        }
        if (PlayerTeam[3] != null) {
            PlayerTeam[3].EquippedItems = TeamMember4Equipment;
            PlayerTeam[3].RecalculateEquipmenBonuses();
        }

        // For roster, are ok with just resetting them (as they have about nothing anyway)
        foreach (Character character in PlayerRoster) {
            if (character != null) {
                character.EquippedItems = new Item[4];
                character.RecalculateEquipmenBonuses();
            }            
        }
        
    }

    /// <summary>
    /// Finds the character's team position by reference. If it is found at index 0-3, the matching
    /// equipment array is bound. Otherwise the loop ends with index 4 and the character gets an
    /// empty array, which is how roster members and outsiders are handled.
    /// </summary>
    public void CheckEquipmentEffectsForCharacter(Character character) {
        bool IsCharacterInTeam = false;

        int index = 0;
        foreach (Character chr in PlayerTeam) {
            if (chr == character) {
                IsCharacterInTeam = true;
                break;
            }
            index++;
        }

        if (IsCharacterInTeam) {
            if (index == 0) {
                character.EquippedItems = TeamMember1Equipment;
            } else if (index == 1) {
                character.EquippedItems = TeamMember2Equipment;
            } else if (index == 2) {
                character.EquippedItems = TeamMember3Equipment;
            } else if (index == 3) {
                character.EquippedItems = TeamMember4Equipment;
            }
        } else {
            character.EquippedItems = new Item[4];
        }
        
        character.RecalculateEquipmenBonuses();
    }

    /// <summary>
    /// Valid only for inventory slots up to 29 and character slots 1000-3000; anything else logs
    /// and returns 0. A positive result from UseItem is reported to the UI and returned as 1, and
    /// the item leaves the inventory once its charges reach 0. Zero or negative results are passed
    /// back unchanged.
    /// </summary>
    public int UseItemInSlotOnCharacterInSlot(int SlotA, int SlotB) {

        if (SlotA <= 29 && SlotB >= 1000 && SlotB <= 3000) {} else {           
            Debug.LogWarning("TRYING TO USE ITEM WITH INVALID SLOTS: " + SlotA.ToString() + " " + SlotB.ToString());
            return 0;
        }
        Item item = GetItemInSlot(SlotA);
        Character character = GetCharacterInSlot(SlotB);
        int valid = item.UseItem(character);
        if (valid > 0) {
            PlayerProgressUI.instance.ConsumableItemWasUsedOnThisSlot(SlotB, item); // Used to show soulstone visual for unit
            if (item.ConsumableCharges <= 0) {                
                PlayerInventory[SlotA] = null;
            }
            return 1;
        }
        return valid;
    }

    /// <summary>
    /// Swaps any two item slots, including empty ones. Equipment is rechecked when either ID is
    /// above 30, so swaps that stay inside the inventory skip the recalculation.
    /// </summary>
    public void SwitchItemsInSlots(int SlotA, int SlotB) {

        if (SlotA == SlotB) { return; }
        
        Item item1 = GetItemInSlot(SlotA);
        Item item2 = GetItemInSlot(SlotB);

        SetItemToSlot(item1, SlotB);
        SetItemToSlot(item2, SlotA);
        
        if (SlotA > 30 || SlotB > 30) {
            RecheckPlayerTeamEquipmentEffects();
        }
        AudioManager.instance.PlayEffect("MoveItem");
    }
    /// <summary>
    /// Called after the characters have been swapped, so GetCharacterInSlot(OriginalSlot) now
    /// returns whoever came from NewSlot. The local helper maps team slots 1000-1003 to their four
    /// equipment slot IDs. Any other slot gives null and ends the method.
    /// </summary>
    private void TeamMemberWasMoved(int OriginalSlot, int NewSlot) {
        List<int> GetEquipmentSlotIDsForTeamMemberSlot(int memberslot) {
            if (memberslot == 1000) { return new List<int> { 100, 101, 102, 103 };
            } else if (memberslot == 1001) { return new List<int> { 200, 201, 202, 203 };
            } else if (memberslot == 1002) { return new List<int> { 300, 301, 302, 303 };
            } else if (memberslot == 1003) { return new List<int> { 400, 401, 402, 403 }; }
            return null;
        }
        List<int> OriginalMatching = GetEquipmentSlotIDsForTeamMemberSlot(OriginalSlot);
        List<int> NewMatching = GetEquipmentSlotIDsForTeamMemberSlot(NewSlot);
        if (OriginalMatching == null || NewMatching == null) { return; }

        // If the unit moved into an empty team slot and its old equipment set holds no items,
        // there is nothing to carry over.
        if (GetCharacterInSlot(OriginalSlot) == null) {
            bool HasAnyItems = false;
            foreach (int slot in OriginalMatching) {
                if (GetItemInSlot(slot) != null) {
                    HasAnyItems = true;
                }
            }
            if (!HasAnyItems) { return; }
        }

        // Swaps the four pairs one at a time. Each call to SwitchItemsInSlots rechecks equipment
        // and plays the item sound again, so a full move does this four times.
        for (int i = 0; i < OriginalMatching.Count; i++) {
            SwitchItemsInSlots(OriginalMatching[i], NewMatching[i]);
        }
    }
    

    /// <summary>
    /// Finds the team position that owns WrongSlot, which may be an equipment ID such as 2xx or a
    /// team slot ID such as 1001, and moves the item from FromSlot into that member's slot for
    /// ItemType: 0 is the weapon, 1 the armor, 2 an accessory. Inventory IDs below 100 and IDs that
    /// match no member are ignored.
    /// </summary>
    public void TryToEquipThisTypeOfItemForOwnerOfSlot(int FromSlot, int WrongSlot, int ItemType) {

        // WrongSlot offsets also keyboard input (different by 1000) so do all calculations here

        if (WrongSlot < 100) { // Item Inventory
            return;
        }

        int ToSlot = 100;
        // The range checks run in ascending order, so a team ID like 1002 fails every "<" test
        // until it meets its own equality check. IDs from 500 to 999 and above 1003 end in the
        // final return.
        if (WrongSlot < 200 || WrongSlot == 1000) {
            ToSlot = 100;
        } else if (WrongSlot < 300 || WrongSlot == 1001) {
            ToSlot = 200;
        } else if (WrongSlot < 400 || WrongSlot == 1002) {
            ToSlot = 300;
        } else if (WrongSlot < 500 || WrongSlot == 1003) {
            ToSlot = 400;
        } else {
            return;
        }

        // Accessories go to base+2 unless that slot is taken, and then to base+3. Example:
        // WrongSlot 1002 and type 2 with slot 302 filled give ToSlot 303. If 303 is also full, the
        // swap sends its item back to FromSlot.
        if (ItemType == 2 && GetItemInSlot(ToSlot + 2) != null) {
            ToSlot = ToSlot + 3;
        } else {
            ToSlot += ItemType;
        }


        SwitchItemsInSlots(FromSlot, ToSlot);

    }

    /// <summary>
    /// Inventory IDs are plain indexes below 100. Each hundred from 100 to 499 selects a team
    /// position, and the remainder picks one of its four slots. IDs of 500 and up log an error and
    /// return null.
    /// </summary>
    public Item GetItemInSlot(int Slot) {
        if (Slot < 100) {
            return PlayerInventory[Slot];
        } else if (Slot < 200) {
            return TeamMember1Equipment[Slot - 100];
        } else if (Slot < 300) {
            return TeamMember2Equipment[Slot - 200];
        } else if (Slot < 400) {
            return TeamMember3Equipment[Slot - 300];
        } else if (Slot < 500) {
            return TeamMember4Equipment[Slot - 400];
        }

        Debug.LogError("INVALID ITEM SLOT");
        return null;
    }
    /// <summary>
    /// Same ranges as GetItemInSlot. Only a non-null item placed in equipment triggers that
    /// member's equipment visualization, so clearing a slot shows nothing.
    /// </summary>
    void SetItemToSlot(Item item, int Slot) {
        if (Slot < 100) {
            PlayerInventory[Slot] = item;
        } else if (Slot < 200) {
            TeamMember1Equipment[Slot - 100] = item;
            if (item != null) {
                PlayerProgressUI.instance.TeamVisualization[0].ShowEquipmentVisualization(Slot - 100);
            }
        } else if (Slot < 300) {
            TeamMember2Equipment[Slot - 200] = item;
            if (item != null) {
                PlayerProgressUI.instance.TeamVisualization[1].ShowEquipmentVisualization(Slot - 200);
            }
        } else if (Slot < 400) {
            TeamMember3Equipment[Slot - 300] = item;
            if (item != null) {
                PlayerProgressUI.instance.TeamVisualization[2].ShowEquipmentVisualization(Slot - 300);
            }
        } else if (Slot < 500) {
            TeamMember4Equipment[Slot - 400] = item;
            if (item != null) {
                PlayerProgressUI.instance.TeamVisualization[3].ShowEquipmentVisualization(Slot - 400);
            }
        } else {
            Debug.LogError("INVALID ITEM SLOT WHEN SETTING");
        }
    }

    /// <summary>
    /// Fills the first empty team slot, otherwise the first empty roster slot, and binds or clears
    /// equipment to match. When both are full it only logs. The equipment check still runs, and
    /// since the character is not in the team it gets an empty array.
    /// </summary>
    public void AddToTeamOrRoster(Character character) {

        int index = 0;
        foreach (Character chr in PlayerTeam) {
            if (chr == null) {
                break;
            }
            index++;
        }
        if (index < PlayerTeam.Length) {
            PlayerTeam[index] = character;
        } else {
            index = 0;
            foreach (Character chr in PlayerRoster) {
                if (chr == null) {
                    break;
                }
                index++;
            }
            if (index < PlayerRoster.Length) {
                PlayerRoster[index] = character;
            } else {               
                Debug.LogWarning("Tried to add to full Team + Roster");
            }
        }
        CheckEquipmentEffectsForCharacter(character);
    }
    /// <summary>
    /// Places the character in the first free team slot and binds that position's equipment. When
    /// all four are taken it logs an error, and the character is placed nowhere and keeps its
    /// equipment untouched.
    /// </summary>
    public void AddToTeam(Character character) {
        int index = 0;
        foreach (Character chr in PlayerTeam) {
            if (chr == null) {
                break;
            }
            index++;
        }
        if (index < PlayerTeam.Length) {
            PlayerTeam[index] = character;
            CheckEquipmentEffectsForCharacter(character);
        } else {
            Debug.LogError("Tried to add to full Roster");
        }
    }
    /// <summary>
    /// Like AddToTeam but for the roster, where the equipment check always gives an empty array.
    /// </summary>
    public void AddToRoster(Character character) {
        int index = 0;
        foreach (Character chr in PlayerRoster) {
            if (chr == null) {
                break;
            }
            index++;
        }
        if (index < PlayerRoster.Length) {
            PlayerRoster[index] = character;
            CheckEquipmentEffectsForCharacter(character);
        } else {
            Debug.LogError("Tried to add to full Roster");
        }
    }
    
    /// <summary>
    /// Removes only the first slot holding this exact reference, team first. When Fired is set, the
    /// sell price goes through AdjustPlayerGold and also counts as gold collected. A team
    /// position's equipment array is not cleared, so the next character placed there inherits those
    /// items.
    /// </summary>
    public void RemoveFromPlayerTeamOrRoster(Character character, bool Fired) {
        for (int i = 0;i < PlayerTeam.Length; i++) {
            if (PlayerTeam[i] == character) {
                PlayerTeam[i] = null;
                if (Fired) {
                    AdjustPlayerGold(character.GetSellPrice());
                }
                return;
            }
        }
        for (int i = 0;i < PlayerRoster.Length; i++) {
            if (PlayerRoster[i] == character) {
                PlayerRoster[i] = null;
                if (Fired) {
                    AdjustPlayerGold(character.GetSellPrice());
                }
                return;
            }
        }
    }
    /// <summary>
    /// Counts non-null team entries. Gaps are allowed, so the count does not point to the last
    /// filled index.
    /// </summary>
    public int HowManyCharactersAreInPlayerTeam() {

        int ReturnableValue = 0;

        foreach (Character character in PlayerTeam) {
            if (character != null) {
                ReturnableValue++;
            }
        }

        return ReturnableValue;
    }
    public int HowManyCharactersAreInPlayerRoster() {

        int ReturnableValue = 0;

        foreach (Character character in PlayerRoster) {
            if (character != null) {
                ReturnableValue++;
            }
        }

        return ReturnableValue;
    }
    /// <summary>
    /// Team plus roster. CreateEnemyTeam uses it so that a player with one character is not matched
    /// against two enemies in the early band.
    /// </summary>
    public int HowManyCharactersAreInPlayerTeamOrRoster() {

        int ReturnableValue = 0;

        foreach (Character character in PlayerTeam) {
            if (character != null) {
                ReturnableValue++;
            }
        }
        foreach (Character character in PlayerRoster) {
            if (character != null) {
                ReturnableValue++;
            }
        }

        return ReturnableValue;
    }
    
    /// <summary>
    /// Looks only at the four team slots. The first repeated Race value returns true, and roster
    /// members are ignored.
    /// </summary>
    public bool AreThereDuplicateRacesInPlayerTeam() {
        List<int> FoundRaces = new List<int>();
        foreach (Character character in PlayerTeam) {
            if (character != null) {
                if (FoundRaces.Contains(character.Race)) {
                    return true;
                }
                FoundRaces.Add(character.Race);
            }
        }
        return false;
    }
    /// <summary>
    /// Checks team slots only; roster characters do not count.
    /// </summary>
    public bool DoesPlayerHaveThisRace(int race) {
        foreach (Character character in PlayerTeam) {
            if (character != null) {
                if (race == character.Race) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Compares by reference, roster first and then team. A null argument matches any empty slot.
    /// </summary>
    public bool DoesCharacterBelongToPlayer(Character c) {
        bool ReturnableValue = false;

        foreach (Character character in PlayerRoster) {
            if (character == c) {
                ReturnableValue = true;
                break;
            }
        }
        if (!ReturnableValue) {
            foreach (Character character in PlayerTeam) {
                if (character == c) {
                    ReturnableValue = true;
                    break;
                }
            }
        }

        return ReturnableValue;
    }
    /// <summary>
    /// Reference search over the roster only. DoesCharacterBelongToPlayer covers both lists.
    /// </summary>
    public bool IsCharacterInPlayerRoster(Character c) {
        bool ReturnableValue = false;

        foreach (Character character in PlayerRoster) {
            if (character == c) {
                ReturnableValue = true;
                break;
            }
        }
        
        return ReturnableValue;
    }

    /// <summary>
    /// A positive adjustment adds to GoldCollected. Zero or a negative one adds its size to
    /// GoldSpent. The floor at 0 is applied after the counters, so spending 50 with 30 gold leaves
    /// 0 gold but still adds 50 to GoldSpent.
    /// </summary>
    public void AdjustPlayerGold(int adjustment) {
        PlayerTotalGold += adjustment;
        if (adjustment > 0) {
            GoldCollected += adjustment;
        } else {
            GoldSpent -= adjustment;
        }
        if (PlayerTotalGold < 0) {
            PlayerTotalGold = 0;
        }
        PlayerProgressUI.instance.UpdateGoldCounter();
    }
    /// <summary>
    /// Affordable when the price is at most the current gold, so an exact match passes.
    /// </summary>
    public bool CanPlayerAfford(int price) {
        if (PlayerTotalGold >= price) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// With CheckJustRoster set, free team slots are ignored, for callers that must place the unit
    /// in the roster.
    /// </summary>
    public bool DoesPlayerHaveRoomForUnit(bool CheckJustRoster = false) {

        if (!CheckJustRoster) {
            foreach (Character Character in PlayerTeam) {
                if (Character == null) {
                    return true;
                }
            }
        }

        foreach (Character Character in PlayerRoster) {
            if (Character == null) {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// True when at least one inventory slot is null.
    /// </summary>
    public bool DoesPlayerHaveRoomForItem() {
        foreach (Item item in PlayerInventory) {
            if (item == null) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the inventory index of the first empty slot, which is also its slot ID, or -1 when
    /// the inventory is full.
    /// </summary>
    public int GetFirstOpenInventorySlot() {
        int returnable = -1;

        int index = 0;
        foreach (Item item in PlayerInventory) {
            if (item == null) {
                returnable = index;
                break;
            }
            index++;
        }
        return returnable;
    }
    /// <summary>
    /// 0 = Weapon, 1 = Armor, 2 = Accessory
    /// </summary>
    public int GetFirstOpenOrViableTeamEquipmentSlot(int type) {

        // Searches members in order 0-3 and returns the first occupied member whose slot of this
        // type is empty. Example: member 0 has a weapon and member 1's weapon slot is empty, which
        // gives 200. If none is free, it falls back to the last occupied member's slot, which is
        // occupied. With no team, or a type other than 0-2, it returns -1.
        int returnable = -1;

        if (type == 0 || type == 1) {
            if ((TeamMember1Equipment[type] == null) && PlayerTeam[0]) {
                returnable = 100 + type;
            } else if ((TeamMember2Equipment[type] == null) && PlayerTeam[1]) {
                returnable = 200 + type;
            } else if ((TeamMember3Equipment[type] == null) && PlayerTeam[2]) {
                returnable = 300 + type;
            } else if ((TeamMember4Equipment[type] == null) && PlayerTeam[3]) {
                returnable = 400 + type;
            }
            if (returnable == -1) { // If originally empty slot wasn't found, then do reversed
                if (PlayerTeam[3]) {
                    return 400 + type;
                } else if (PlayerTeam[2]) {
                    return 300 + type;
                } else if (PlayerTeam[1]) {
                    return 200 + type;
                } else if (PlayerTeam[0]) {
                    return 100 + type;
                }
            }      
        } else if (type == 2) {
            // Accessories have two slots per member, so both base+2 and base+3 of a member are
            // tried before the next member. The fallback below always picks base+3 of the last
            // occupied member.
            if ((TeamMember1Equipment[type] == null) && PlayerTeam[0]) {
                returnable = 100 + type;
            } else if ((TeamMember1Equipment[type + 1] == null) && PlayerTeam[0]) {
                returnable = 100 + type + 1;
            } else if ((TeamMember2Equipment[type] == null) && PlayerTeam[1]) {
                returnable = 200 + type;
            } else if ((TeamMember2Equipment[type + 1] == null) && PlayerTeam[1]) {
                returnable = 200 + type + 1;
            } else if ((TeamMember3Equipment[type] == null) && PlayerTeam[2]) {
                returnable = 300 + type;
            } else if ((TeamMember3Equipment[type + 1] == null) && PlayerTeam[2]) {
                returnable = 300 + type + 1;
            } else if ((TeamMember4Equipment[type] == null) && PlayerTeam[3]) {
                returnable = 400 + type;
            } else if ((TeamMember4Equipment[type + 1] == null) && PlayerTeam[3]) {
                returnable = 400 + type + 1;
            }
            if (returnable == -1) { // If originally empty slot wasn't found, then do reversed
                if (PlayerTeam[3]) {
                    return 400 + type + 1;
                } else if (PlayerTeam[2]) {
                    return 300 + type + 1;
                } else if (PlayerTeam[1]) {
                    return 200 + type + 1;
                } else if (PlayerTeam[0]) {
                    return 100 + type + 1;
                }
            }      
        }
        
        return returnable;
    }
    /// <summary>
    /// IDs 100-499 map by hundreds to team positions 0-3. The speciality is checked on the
    /// character in that position. Empty positions and IDs outside the range give false.
    /// </summary>
    public bool DoesThisEquipmentSlotCharHaveSpeciality(int SlotID, CharacterSpeciality speciality) {

        bool returnable = false;

        if (SlotID >= 100 && SlotID < 500) {

            if (SlotID >= 400) {
                if (PlayerTeam[3] != null && PlayerTeam[3].DoesCharacterHaveThisSpeciality(speciality)) { return true; }
                return false;

            } else if (SlotID >= 300) {
                if (PlayerTeam[2] != null && PlayerTeam[2].DoesCharacterHaveThisSpeciality(speciality)) { return true; }
                return false;

            } else if (SlotID >= 200) {
                if (PlayerTeam[1] != null && PlayerTeam[1].DoesCharacterHaveThisSpeciality(speciality)) { return true; }
                return false;

            } else if (SlotID >= 100) {
                if (PlayerTeam[0] != null && PlayerTeam[0].DoesCharacterHaveThisSpeciality(speciality)) { return true; }
                return false;

            }
        }

        return returnable;
    }
    /// <summary>
    /// Returns a slot ID of 2000 plus the index of the first free roster entry, or -1 when the
    /// roster is full.
    /// </summary>
    public int GetFirstOpenRosterSlot() {
        int returnable = -1;

        int index = 0;
        foreach (Character Character in PlayerRoster) {
            if (Character == null) {
                returnable = index + 2000;
                break;
            }
            index++;
        }
        return returnable;
    }
    /// <summary>
    /// Same search as the roster version, returning 1000 plus the index, or -1 when all four team
    /// slots are filled.
    /// </summary>
    public int GetFirstOpenTeamSlot() {
        int returnable = -1;

        int index = 0;
        foreach (Character Character in PlayerTeam) {
            if (Character == null) {
                returnable = index + 1000;
                break;
            }
            index++;
        }
        return returnable;
    }
    /// <summary>
    /// Returns it as first viable ITooltippable
    /// </summary>
    public ITooltippable GetTooltipForSlotContents(int SlotID) {
        // Inventory is read for IDs below 30, equipment for IDs up to 499, the team for IDs below
        // 2000 and the roster for IDs below 3000. IDs of 3000 and up return null. Items and
        // characters are both returned as ITooltippable.
        ITooltippable returnable = null;

        if (SlotID < 30) {
            returnable = PlayerInventory[SlotID];
        } else if (SlotID < 200) {
            returnable = TeamMember1Equipment[SlotID - 100];
        } else if (SlotID < 300) {
            returnable = TeamMember2Equipment[SlotID - 200];
        } else if (SlotID < 400) {
            returnable = TeamMember3Equipment[SlotID - 300];
        } else if (SlotID < 500) {
            returnable = TeamMember4Equipment[SlotID - 400];
        } else if (SlotID < 2000) {
            returnable = PlayerTeam[SlotID - 1000];
        } else if (SlotID < 3000) {
            returnable = PlayerRoster[SlotID - 2000];
        }

        return returnable;
    }

    /// <summary>
    /// Returns the item's sell price, or -1 when the slot is empty or the ID lies outside the
    /// inventory and equipment ranges. It uses the same range split as GetTooltipForSlotContents.
    /// </summary>
    public int GetSellValueForItemSlot(int SlotID) {
        int returnable = -1;

        if (SlotID < 30) {
            if (PlayerInventory[SlotID] != null) {
                returnable = PlayerInventory[SlotID].GetSellPrice();
            }            
        } else if (SlotID < 200) {
            if (TeamMember1Equipment[SlotID - 100] != null) {
                returnable = TeamMember1Equipment[SlotID - 100].GetSellPrice();
            }            
        } else if (SlotID < 300) {
            if (TeamMember2Equipment[SlotID - 200] != null) {
                returnable = TeamMember2Equipment[SlotID - 200].GetSellPrice();
            }            
        } else if (SlotID < 400) {
            if (TeamMember3Equipment[SlotID - 300] != null) {
                returnable = TeamMember3Equipment[SlotID - 300].GetSellPrice();
            }            
        } else if (SlotID < 500) {
            if (TeamMember4Equipment[SlotID - 400] != null) {
                returnable = TeamMember4Equipment[SlotID - 400].GetSellPrice();
            }           
        }

        return returnable;
    }
    /// <summary>
    /// Tooltips close before the slot changes, so none stays open on a missing item. Character slot
    /// IDs of 1000 and up are rejected. Otherwise the price is read before the slot is cleared,
    /// gold is added, and the UI refreshes. The sell particles show the amount.
    /// </summary>
    public void SellItemInSlot(int SlotID) {

        TooltipManager.instance.ForceCloseAllTooltips();

        if (SlotID >= 1000) {
            Debug.LogWarning("INVALID SLOT TO SELL");
            return;
        }

        int adjustment = -1;

        if (SlotID < 30) {
            adjustment = PlayerInventory[SlotID].GetSellPrice();
            PlayerInventory[SlotID] = null;
        } else if (SlotID < 200) {
            adjustment = TeamMember1Equipment[SlotID - 100].GetSellPrice();
            TeamMember1Equipment[SlotID - 100] = null;
        } else if (SlotID < 300) {
            adjustment = TeamMember2Equipment[SlotID - 200].GetSellPrice();
            TeamMember2Equipment[SlotID - 200] = null;
        } else if (SlotID < 400) {
            adjustment = TeamMember3Equipment[SlotID - 300].GetSellPrice();
            TeamMember3Equipment[SlotID - 300] = null;
        } else if (SlotID < 500) {
            adjustment = TeamMember4Equipment[SlotID - 400].GetSellPrice();
            TeamMember4Equipment[SlotID - 400] = null;
        }       

        // Only equipment slots change a character's bonuses, so inventory sales skip the recheck.
        if (SlotID > 29) {
            RecheckPlayerTeamEquipmentEffects();
        }
        AdjustPlayerGold(adjustment);
        PlayerProgressUI.instance.UpdateInventoryVisuals();
        PlayerProgressUI.instance.UpdateTeamEquipmentVisuals();        
        PlayerProgressUI.instance.PlaySellingParticlesOnSlot(SlotID, adjustment);
        AudioManager.instance.PlayEffect("Sell");

    }

    public void CleanInventoryOfInvalidItems() {
        
        // Some items may have been added that are technically valid, but are of bad design as they have no purpose (charges = 0)

        List<int> SlotsToRemove = new List<int>();
        // Finds the slots first and clears them in a second pass, so the array is not changed
        // while foreach walks it. Only charges of exactly 0 are removed, and negative values stay.
        // StartFight calls this before each battle.
        int i = 0;
        foreach (Item item in PlayerInventory) {
            if (item != null) {
                if (item.ConsumableCharges == 0) {                    
                    SlotsToRemove.Add(i);
                }
            }
            i++;
        }

        foreach (int slot in SlotsToRemove) {
            PlayerInventory[slot] = null;
        }
    }

    /// <summary>
    /// Draws a random name from the global name database. CreateEnemyTeam replaces it for the final
    /// boss.
    /// </summary>
    public void SetNameForEnemyTeam() {
        EnemyTeamName = GlobalNameDatabase.instance.GetTeamName();
    }

    /// <summary>
    /// A value of 0 or more becomes the progression override for this one build. Afterwards the
    /// override is set to 0, which turns it off. With the default -1, any override already set is
    /// used.
    /// </summary>
    public void DEBUGCreateEnemyTeam(float progressionvalue = -1) {
        if (progressionvalue >= 0) {
            DEBUGSliderValue = progressionvalue;
        }
        EnemyTeam.Clear();
        EnemyEquipmentArrays.Clear();
        CreateEnemyTeam(FightType.Normal);
        DEBUGSliderValue = 0;
    }
    /// <summary>
    /// Also forgets every boss fought, so any boss race can be picked again.
    /// </summary>
    public void DebugCreateBossFightTeam(float progressionvalue = -1) {
        BossesFought.Clear();
        if (progressionvalue >= 0) {
            DEBUGSliderValue = progressionvalue;
        }
        EnemyTeam.Clear();
        EnemyEquipmentArrays.Clear();
        CreateEnemyTeam(FightType.Boss);
        DEBUGSliderValue = 0;
    }
    /// <summary>
    /// Builds an enemy team from a quality-point budget. Levels cost 2 points per level. Gear and
    /// skills cost 1 point per rarity tier, or 2 under the incremental model. Non-null ForChallenge
    /// builds challenge units into ExtraEnemyUnitsFromChallenge and leaves EnemyTeam as it is.
    /// PreventUnitCountAdjustments blocks the budget-driven adding or removing of one unit.
    /// </summary>
    public void CreateEnemyTeam(FightType type, ExtraChallengeDetails ForChallenge = null, bool UseNewAlternativeIncrementalPointModel = false, bool PreventUnitCountAdjustments = false) {

        // Returns retrievalsize distinct indexes from 0 to groupsize-1. If retrievalsize is at
        // least groupsize, every index is returned, and a retrievalsize of 0 gives an empty list.
        // Each pick leaves the pool at once, so every loop pass adds one new index.
        List<int> GetRandomIndexNumbers(int groupsize, int retrievalsize) {
            if (retrievalsize == 0) {
                return new List<int>();
            }
            List<int> IndexPool = new List<int>();
            for (int poolIndex = 0; poolIndex < groupsize; poolIndex++) {
                IndexPool.Add(poolIndex);
            }
            if (groupsize <= retrievalsize) {
                return IndexPool;
            }
            List<int> PickedIndexes = new List<int>();
            while (PickedIndexes.Count != retrievalsize) {
                int PickedIndex = IndexPool[UnityEngine.Random.Range(0, IndexPool.Count)];
                if (!PickedIndexes.Contains(PickedIndex)) {
                    PickedIndexes.Add(PickedIndex);
                    IndexPool.Remove(PickedIndex);
                }
            }
            return PickedIndexes;
        }

        // Points reserved for Count entries to reach MinimumRarity. The old model charges min ×
        // price per entry. The incremental model first shifts the minimum down when the category's
        // lowest rarity is above 1. Example: min 2, price 2, lowest 2 give (2-1)×2 + 2 - 1 = 3 per
        // entry, so 5 skills reserve 15.
        int GetReservedPoints(int Count, int MinimumRarity, int PricePerPoint, int LowestPossibleRarityValueForCategory) {
            int valueadjustment = 0;
            if (LowestPossibleRarityValueForCategory > 1) {
                valueadjustment = -LowestPossibleRarityValueForCategory + 1;
            }
            int PointsPerUnit;
            if (UseNewAlternativeIncrementalPointModel) {
                PointsPerUnit = Mathf.Clamp((MinimumRarity + valueadjustment) * PricePerPoint + MinimumRarity - 1, 0, 99);
            } else {
                PointsPerUnit = MinimumRarity * PricePerPoint;
            }
            return PointsPerUnit * Count;
        }

        // A challenge adds units next to an existing team, so only a normal build clears the enemy
        // lists and picks a new team name.
        bool isChallenge = false;
        if (ForChallenge != null) {
            isChallenge = true;
        } else {
            EnemyTeam.Clear();
            EnemyEquipmentArrays.Clear();
            SetNameForEnemyTeam();
        }

        bool IsFinalBossFight = false;
        if (IsThisFinalBossFight()) {
            IsFinalBossFight = true;
            EnemyTeamName = GlobalNameDatabase.instance.GetEmperorTeamName();
        }

        // GeneralDifficultyMultiplier can push this above 1, into the branches for values of 1 and
        // above.
        float EnemyTeamDifficultyProgressionValue = CurrentTotalProgressionValue * GlobalVariables.GeneralDifficultyMultiplier;
        float BasevaluePer = EnemyQualityCurve.Evaluate(EnemyTeamDifficultyProgressionValue);
        if (GlobalVariables.Debug_UseDebugCurveForEnemyTeam) {
            BasevaluePer = DebugCurve_NotInUse.Evaluate(EnemyTeamDifficultyProgressionValue);
        }
        // Extra points for higher difficulties
        if (EnemyTeamDifficultyProgressionValue > 1f) {
            // Example: a progression of 1.2 adds 0.2 on top of the curve value.
            BasevaluePer += (EnemyTeamDifficultyProgressionValue - 1f);
        }
        // LerpUnclamped lets a factor above 1 extend past the full-progression total instead of
        // stopping at it.
        int TotalQualityPointsAvailable = Mathf.RoundToInt(Mathf.LerpUnclamped(GlobalVariables.EnemyTeamQualityPoints_NoProgression, GlobalVariables.EnemyTeamQualityPoints_FullProgression, BasevaluePer));
        
        if (GlobalVariables.PlayerCanAdjustGameDuration) {
            TotalQualityPointsAvailable = Mathf.RoundToInt(TotalQualityPointsAvailable * GlobalVariables.TournamentLengthMultipliers_enemydifficulty[GameDuration]);
        }

        if (type == FightType.Elite) {
            TotalQualityPointsAvailable = Mathf.RoundToInt(TotalQualityPointsAvailable * GlobalVariables.EliteFightDifficultyMultiplier);
        } else if (type == FightType.Boss) {
            // Boss budgets grow with difficulty: the base boss multiplier plus the difficulty's
            // integer value times the per-difficulty increase.
            TotalQualityPointsAvailable = Mathf.RoundToInt(TotalQualityPointsAvailable * (GlobalVariables.BossFightDifficultyMultiplier + (int)GameDifficulty * GlobalVariables.BossFightExtraDifficultyMultiplierIncreaseBasedOnDifficulty));
        }

        // Extra points for enemies
        float ExtraPointsPercentage = 0;
        // Each matching effect adds its percentage. TougherEnemies comes from glory levels 8 and
        // 10, so at glory 10 it counts twice. Example: 100 points with two 0.1 entries add 20.
        foreach (AdditionalGloryEffect effect in ActiveGloryLevelEffects) {
            if (effect == AdditionalGloryEffect.TougherEnemies) {
                ExtraPointsPercentage += GlobalVariables.TougherEnemies_Value;
            } else if (effect == AdditionalGloryEffect.BetterElites && type == FightType.Elite) {
                ExtraPointsPercentage += GlobalVariables.BetterElites_Value;
            } else if ((effect == AdditionalGloryEffect.BetterBosses) && type == FightType.Boss) {
                ExtraPointsPercentage += GlobalVariables.BetterBosses_Value;
            }
        }
        TotalQualityPointsAvailable += Mathf.RoundToInt(TotalQualityPointsAvailable * ExtraPointsPercentage);

        // Extra points based on difficulty, which tries to give a player character a bit of a punch, that is helped by getting rarer gear etc while this is opposing it
        TotalQualityPointsAvailable += (int)GameDifficulty * Mathf.RoundToInt( Mathf.LerpUnclamped(GlobalVariables.EnemyTeamExtraQualityPoints_PerDifficultyLevel_NoProgression, GlobalVariables.EnemyTeamExtraQualityPoints_PerDifficultyLevel_FullProgression, BasevaluePer));

        // A challenge budget is scaled by difficulty multiplier × unit count, divided by 2, 2.5,
        // 3, 3.5 or 4 as progression rises. Example: multiplier 1 and 4 units at progression 0.1
        // give 4 / 2, doubling the budget.
        if (isChallenge) {
            if (EnemyTeamDifficultyProgressionValue < 0.2f) {
                TotalQualityPointsAvailable = Mathf.RoundToInt(TotalQualityPointsAvailable * ((ForChallenge.ChallengeDifficultyMultiplier * ForChallenge.NumberOfUnits) / 2));
            } else if (EnemyTeamDifficultyProgressionValue < 0.4f) {
                TotalQualityPointsAvailable = Mathf.RoundToInt(TotalQualityPointsAvailable * ((ForChallenge.ChallengeDifficultyMultiplier * ForChallenge.NumberOfUnits) / 2.5f));
            } else if (EnemyTeamDifficultyProgressionValue < 0.6f) {
                TotalQualityPointsAvailable = Mathf.RoundToInt(TotalQualityPointsAvailable * ((ForChallenge.ChallengeDifficultyMultiplier * ForChallenge.NumberOfUnits) / 3));
            } else if (EnemyTeamDifficultyProgressionValue < 0.8f) {
                TotalQualityPointsAvailable = Mathf.RoundToInt(TotalQualityPointsAvailable * ((ForChallenge.ChallengeDifficultyMultiplier * ForChallenge.NumberOfUnits) / 3.5f));
            } else {
                TotalQualityPointsAvailable = Mathf.RoundToInt(TotalQualityPointsAvailable * ((ForChallenge.ChallengeDifficultyMultiplier * ForChallenge.NumberOfUnits) / 4));
            }
        }

        // A copy taken before boss costs are subtracted. The closing log compares the points
        // actually spent with this value.
        int TotalTotalQualityPointsAvailable = TotalQualityPointsAvailable;

        int TotalNumberOfSkills = 0;

        int CharacterPointsPerLevel = 2;
        int GearPointsPerTier = 1;
        int SkillPointsPerTier = 1;

        // Bonus units come only from the fight setup, never for challenge units.
        int EnemyBonusUnitCount = 0;
        if (!isChallenge) {
            EnemyBonusUnitCount = CurrentFightEnemyBonusUnits;
        }

        List<Character> GuaranteedCharactersToAdd = new List<Character>();
        int MandatedBossesInFight = 0;
        int MandatedElitesInFight = 0;


        // Normal boss and elite fights take their counts from GlobalVariables. A challenge of type
        // Elite makes every one of its units a beast, and challenges never get mandated bosses.
        if (ForChallenge == null) {
            if (type == FightType.Boss) {
                MandatedBossesInFight = GlobalVariables.BossesInBossFight;
            } else if (type == FightType.Elite) {
                MandatedElitesInFight = GlobalVariables.BeastsInEliteFight;
            }
        } else {
            if (type == FightType.Elite) {
                MandatedElitesInFight = ForChallenge.NumberOfUnits;
            }
        }
        
        // Normal fights build up the beast counter that CreateEnemyCharacter spends.
        if (type == FightType.Normal) {
            foreach (AdditionalGloryEffect effect in ActiveGloryLevelEffects) {
                if (effect == AdditionalGloryEffect.MoreBeasts) {
                    ExtraBeastCounter += GlobalVariables.MoreBeasts_Value;
                }
            }
            if (ActiveRunModifiers.Contains(RunModifier.StartWithBeast)) {
                ExtraBeastCounter += GlobalVariables.MoreBeasts_Challenge_Value;
            }
        }


        // Each mandated boss is built in full first, and its level, item rarities and skill
        // rarities are subtracted from the budget at the prices in force now. The incremental
        // model raises gear and skill prices to 2 only after this point. The first boss of the
        // final fight is a fixed special character.
        if (type == FightType.Boss) {
            for (int i = 0; i < MandatedBossesInFight; i++) {
                Character boss;
                if (IsFinalBossFight && i == 0) {
                    boss = CreateEnemyCharacter(10, 2, 113);  // Kaiser
                } else {
                    boss = CreateEnemyCharacter(6, 2);
                }                
                GuaranteedCharactersToAdd.Add(boss);
                TotalQualityPointsAvailable -= boss.CharacterLevel * CharacterPointsPerLevel;
                foreach (Item item in boss.EquippedItems) {
                    if (item != null) {
                        TotalQualityPointsAvailable -= (int)item.ItemRarity * GearPointsPerTier;
                    }
                }
                foreach (Skill skill in boss.Skills) {
                    if (skill != null) {
                        TotalQualityPointsAvailable -= (int)skill.SkillRarity * SkillPointsPerTier;
                    }
                }
            }
        }

        

        // For picking which to use, this decreases the earlier the game is
        float DecreasingAddedValue = Mathf.Lerp(0.04f, 0, EnemyTeamDifficultyProgressionValue);
        // The counterpart of the decreasing value: from 0 at the start of a run up to 0.04 at full
        // progression.
        float IncreasingAddedValue = Mathf.Lerp(0, 0.04f, EnemyTeamDifficultyProgressionValue);

        // Main stats get 35-43% plus up to 4% early in a run, gear gets 21-32% plus up to 4% late
        // in a run, and skills get what is left. Example: 100 points at progression 0 with mid
        // rolls give about 43 main, 27 gear and 30 skills.
        int RandomPointValue_Main = Mathf.RoundToInt((UnityEngine.Random.Range(0.35f, 0.43f) + DecreasingAddedValue) * TotalQualityPointsAvailable);
        int RandomPointValue_Gear = Mathf.RoundToInt((UnityEngine.Random.Range(0.21f, 0.32f) + IncreasingAddedValue) * TotalQualityPointsAvailable);
        int RandomPointValue_Skills = TotalQualityPointsAvailable - RandomPointValue_Main - RandomPointValue_Gear;

        // The larger the price, the more point deviation there is
        float PriceAffectionMultiplier = Mathf.Lerp(1, 2.25f, EnemyTeamDifficultyProgressionValue);

        // Doubles gear and skill prices and scales those pools by 1 to 2.25, so the incremental
        // cost can still buy higher rarities.
        if (UseNewAlternativeIncrementalPointModel) {
            GearPointsPerTier = 2;
            SkillPointsPerTier = 2;
            RandomPointValue_Gear = Mathf.RoundToInt(RandomPointValue_Gear * PriceAffectionMultiplier);
            RandomPointValue_Skills = Mathf.RoundToInt(RandomPointValue_Skills * PriceAffectionMultiplier);
        }

        // Only used in the closing debug log.
        string ExtraString = "Team stats: " + RandomPointValue_Main.ToString() + " " + RandomPointValue_Gear.ToString() + " " + RandomPointValue_Skills.ToString();
        string ExtraString_lastchange = "";

        int MaxNumberOfUnits = 4;

        List<int> NumberOfSkillsPerCharacter = new List<int>();

        int MinSkillRarity = 2;
        int MaxSkillRarity = 4;
        int MinGearRarity = 1;
        int MaxGearRarity = 5;

        int CharacterLevelMinValue = 1;
        int CharacterLevelMaxValue = 10;

        // The fractional part of progression × 5 repeats from 0 to 1 within each 0.2 band.
        // Example: 0.3 × 5 = 1.5 gives 0.5, so rolls in that band gain 0.125.
        float Rand_SkillIncreaseOddsUnderSlopeProgression = (CurrentTotalProgressionValue * 5) % 1; // Changes every 0.2 progression value
        // One roll that decides the unit count of the band. Per-unit skill counts make their own
        // rolls.
        float Rand_SkillIncreaseOdds = UnityEngine.Random.value + (0.25f * Rand_SkillIncreaseOddsUnderSlopeProgression);
        int howmanycharactersareavailabe = HowManyCharactersAreInPlayerTeamOrRoster();

        // Each progression band sets the unit count, the level range, the rarity ranges and the
        // skill count of each unit. Boss fights subtract the mandated bosses from the unit count,
        // never going below 0.
        if (EnemyTeamDifficultyProgressionValue < 0.05f) {                // 0-0.05
            // Very early game
            if (isChallenge) {
                MaxNumberOfUnits = ForChallenge.NumberOfUnits;
            } else {
                MaxNumberOfUnits = 1;
            }
            if (type == FightType.Boss) {
                MaxNumberOfUnits = Mathf.Clamp(MaxNumberOfUnits - MandatedBossesInFight, 0, 99);
            }
            CharacterLevelMinValue = 1;
            CharacterLevelMaxValue = 3;
            MinSkillRarity = 2;
            MaxSkillRarity = 2;
            // A minimum gear rarity of 0 allows rarity 0, and the build step creates no item for
            // that slot.
            MinGearRarity = 0;
            MaxGearRarity = 2;

            for (int i = 0; i < MaxNumberOfUnits; i++) {
                if ((UnityEngine.Random.value + (0.25f * Rand_SkillIncreaseOddsUnderSlopeProgression)) > 0.5f) {
                    NumberOfSkillsPerCharacter.Add(2);
                } else {
                    NumberOfSkillsPerCharacter.Add(1);
                }
            }
        } else if (EnemyTeamDifficultyProgressionValue < 0.1f) {                 // 0.05-0.1
            // Early game
            if (isChallenge) {
                MaxNumberOfUnits = ForChallenge.NumberOfUnits;
            } else {
                if (Rand_SkillIncreaseOdds > 0.4f && howmanycharactersareavailabe > 1) {
                    MaxNumberOfUnits = 2;
                } else {
                    MaxNumberOfUnits = 1;
                }
            }
            if (type == FightType.Boss) {
                MaxNumberOfUnits = Mathf.Clamp(MaxNumberOfUnits - MandatedBossesInFight, 0, 99);
            }
            CharacterLevelMinValue = 1;
            CharacterLevelMaxValue = 3;
            MinSkillRarity = 2;
            MaxSkillRarity = 2;
            MinGearRarity = 0;
            MaxGearRarity = 2;

            for (int i = 0; i < MaxNumberOfUnits; i++) {
                if ((UnityEngine.Random.value + (0.25f * Rand_SkillIncreaseOddsUnderSlopeProgression)) > 0.35f) {
                    NumberOfSkillsPerCharacter.Add(2);
                } else {
                    NumberOfSkillsPerCharacter.Add(1);
                }
            }
        } else if (EnemyTeamDifficultyProgressionValue < 0.2f) {                    // 0.1-0.2
            // early game
            if (isChallenge) {
                MaxNumberOfUnits = ForChallenge.NumberOfUnits;
            } else {
                // A random value is at most 1 and the band bonus at most 0.25, so three units
                // appear only late in the band. Example at 0.19: the bonus is 0.2375, so the roll
                // must exceed 0.7725.
                if (Rand_SkillIncreaseOdds > 1.01f) {
                    MaxNumberOfUnits = 3;
                } else if (Rand_SkillIncreaseOdds > 0.35f) {
                    MaxNumberOfUnits = 2;
                } else {
                    MaxNumberOfUnits = 1;
                }
            }
            if (type == FightType.Boss) {
                MaxNumberOfUnits = Mathf.Clamp(MaxNumberOfUnits - MandatedBossesInFight, 0, 99);
            }
            CharacterLevelMinValue = 1;
            CharacterLevelMaxValue = 4;
            MinSkillRarity = 2;
            MaxSkillRarity = 2;
            MinGearRarity = 0;
            MaxGearRarity = 2;

            for (int i = 0; i < MaxNumberOfUnits; i++) {
                float value = (UnityEngine.Random.value + (0.25f * Rand_SkillIncreaseOddsUnderSlopeProgression));
                if (value > 0.9f) {
                    NumberOfSkillsPerCharacter.Add(3);
                } else if (value > 0.35f) {
                    NumberOfSkillsPerCharacter.Add(2);
                } else {
                    NumberOfSkillsPerCharacter.Add(1);
                }
            }
        } else if (EnemyTeamDifficultyProgressionValue < 0.4f) {                    // 0.2-0.4
            // Mid game
            if (Rand_SkillIncreaseOdds > 0.65f) {
                MaxNumberOfUnits = 3;
            } else {
                MaxNumberOfUnits = 2;
            }
            CharacterLevelMinValue = 3;
            CharacterLevelMaxValue = 6;
            MinSkillRarity = 2;
            MaxSkillRarity = 3;
            MinGearRarity = 0;
            MaxGearRarity = 3;

            if (type == FightType.Boss) {
                MaxNumberOfUnits = Mathf.Clamp(MaxNumberOfUnits - MandatedBossesInFight, 0, 99);
            }
            if (isChallenge) {
                MaxNumberOfUnits = ForChallenge.NumberOfUnits;
            }

            for (int i = 0; i < MaxNumberOfUnits; i++) {
                if ((UnityEngine.Random.value + (0.25f * Rand_SkillIncreaseOddsUnderSlopeProgression)) > 0.66f) {
                    NumberOfSkillsPerCharacter.Add(3);
                } else {
                    NumberOfSkillsPerCharacter.Add(2);
                }
            }
        } else if (EnemyTeamDifficultyProgressionValue < 0.6f) {                    // 0.4-0.6
            // Mid Late game
            if (isChallenge) {
                MaxNumberOfUnits = ForChallenge.NumberOfUnits;
            } else {
                if (Rand_SkillIncreaseOdds > 0.75f) {
                    MaxNumberOfUnits = 4;
                } else if (Rand_SkillIncreaseOdds > 0.3f) {
                    MaxNumberOfUnits = 3;
                } else {
                    MaxNumberOfUnits = 2;
                }
            }
            if (type == FightType.Boss) {
                MaxNumberOfUnits = Mathf.Clamp(MaxNumberOfUnits - MandatedBossesInFight, 0, 99);
            }
            CharacterLevelMinValue = 4;
            CharacterLevelMaxValue = 7;
            MinSkillRarity = 2;
            MaxSkillRarity = 4;
            MinGearRarity = 2;
            MaxGearRarity = 4;

            for (int i = 0; i < MaxNumberOfUnits; i++) {
                float value = (UnityEngine.Random.value + (0.25f * Rand_SkillIncreaseOddsUnderSlopeProgression));
                if (value > 0.9f) {
                    NumberOfSkillsPerCharacter.Add(4);
                } else if (value > 0.5f) {
                    NumberOfSkillsPerCharacter.Add(3);
                } else {
                    NumberOfSkillsPerCharacter.Add(2);
                }
            }
        } else if(EnemyTeamDifficultyProgressionValue < 0.8f) {                     // 0.6-0.8
            // Late game
            if (isChallenge) {
                MaxNumberOfUnits = ForChallenge.NumberOfUnits;
            } else {
                if (Rand_SkillIncreaseOdds > 0.2f) {
                    MaxNumberOfUnits = 4;
                } else {
                    MaxNumberOfUnits = 3;
                }
            }   
            if (type == FightType.Boss) {
                MaxNumberOfUnits = Mathf.Clamp(MaxNumberOfUnits - MandatedBossesInFight, 0, 99);
            }
            CharacterLevelMinValue = 4;
            CharacterLevelMaxValue = 9;
            MinSkillRarity = 2;
            MaxSkillRarity = 4;
            MinGearRarity = 2;
            MaxGearRarity = 5;

            for (int i = 0; i < MaxNumberOfUnits; i++) {
                float value = (UnityEngine.Random.value + (0.25f * Rand_SkillIncreaseOddsUnderSlopeProgression));
                if (value > 0.66f) {
                    NumberOfSkillsPerCharacter.Add(4);
                } else if (value> 0.25f) {
                    NumberOfSkillsPerCharacter.Add(3);
                } else {
                    NumberOfSkillsPerCharacter.Add(2);
                }
            }
        } else if (EnemyTeamDifficultyProgressionValue < 1) {                    // 0.8-1
            // Very late game
            MaxNumberOfUnits = 4;
            if (isChallenge) {
                MaxNumberOfUnits = ForChallenge.NumberOfUnits;
            }
            if (type == FightType.Boss) {
                MaxNumberOfUnits = Mathf.Clamp(MaxNumberOfUnits - MandatedBossesInFight, 0, 99);
            }
            CharacterLevelMinValue = 5;
            CharacterLevelMaxValue = 10;
            MinSkillRarity = 2;
            MaxSkillRarity = 4;
            MinGearRarity = 3;
            MaxGearRarity = 5;

            for (int i = 0; i < MaxNumberOfUnits; i++) {
                NumberOfSkillsPerCharacter.Add(4);
            }           
        } else {                         // 1+
            // extra hard (only when increasing tough enemies in glory)
            MaxNumberOfUnits = 4;
            if (isChallenge) {
                MaxNumberOfUnits = ForChallenge.NumberOfUnits;
            }
            if (type == FightType.Boss) {
                MaxNumberOfUnits = Mathf.Clamp(MaxNumberOfUnits - MandatedBossesInFight, 0, 99);
            }
            CharacterLevelMinValue = 6;
            CharacterLevelMaxValue = 10;
            MinSkillRarity = 2;
            MaxSkillRarity = 4;
            MinGearRarity = 3;
            MaxGearRarity = 5;

            // When the skill pool cannot pay four minimum-rarity skills for every unit, each unit
            // instead rolls 2 to 4 skills, since the integer Range excludes 5.
            bool DeductJustOneSkill = false;
            if (RandomPointValue_Skills < (MaxNumberOfUnits * MinSkillRarity * 4)) {
                DeductJustOneSkill = true;
            }

            for (int i = 0; i < MaxNumberOfUnits; i++) {        
                NumberOfSkillsPerCharacter.Add(DeductJustOneSkill ? UnityEngine.Random.Range(2, 5) : 4);
            }
            
        }        

        // Accessories share the skill rarity range, not the gear range.
        int MinAccessoryRarity = MinSkillRarity;
        int MaxAccessoryRarity = MaxSkillRarity;

        NumberOfSkillsPerCharacter.ForEach(x => TotalNumberOfSkills += x);

        // Points left over after the minimum rarities have been paid for
        int SkillPointsAboveMinimum = RandomPointValue_Skills - TotalNumberOfSkills * MinSkillRarity;
        // Each unit has two equipment slots and two accessory slots at their minimum rarities.
        int GearPointsAboveMinimum = RandomPointValue_Gear - (MinGearRarity * 2 * MaxNumberOfUnits + MaxNumberOfUnits * MinAccessoryRarity * 2);
        if (UseNewAlternativeIncrementalPointModel) {
            SkillPointsAboveMinimum = RandomPointValue_Skills - GetReservedPoints(TotalNumberOfSkills, MinSkillRarity, SkillPointsPerTier, 2);
            GearPointsAboveMinimum = RandomPointValue_Gear - GetReservedPoints(2 * MaxNumberOfUnits, MinGearRarity, GearPointsPerTier, 1) - GetReservedPoints(2 * MaxNumberOfUnits, MinAccessoryRarity, GearPointsPerTier, 2);
        }
        // A rough cost for one more unit: half the skill rarity span across all skills, plus the
        // gear span for each unit's two equipment slots.
        int PointsNeededForExtraUnit = (MaxSkillRarity - MinSkillRarity) * TotalNumberOfSkills / 2 + MaxNumberOfUnits * 2 * (MaxGearRarity - MinGearRarity);

        // If the pools fall more than 6 points short of the minimums, the last unit and its skills
        // are dropped. This happens once per call, only while more than two units including bosses
        // remain, and never for the final boss.
        if (SkillPointsAboveMinimum + GearPointsAboveMinimum < -6 && !IsFinalBossFight && !PreventUnitCountAdjustments) {
            if (MaxNumberOfUnits + MandatedBossesInFight > 2) {
                ExtraString_lastchange += "Unit Removed    ";
                MaxNumberOfUnits--;
                TotalNumberOfSkills = TotalNumberOfSkills - NumberOfSkillsPerCharacter[NumberOfSkillsPerCharacter.Count - 1];
                NumberOfSkillsPerCharacter.RemoveAt(NumberOfSkillsPerCharacter.Count - 1);
            }
        } else if (MaxNumberOfUnits + MandatedBossesInFight < 4 && MaxNumberOfUnits * CharacterPointsPerLevel * CharacterLevelMaxValue < RandomPointValue_Main && !PreventUnitCountAdjustments && SkillPointsAboveMinimum + GearPointsAboveMinimum > PointsNeededForExtraUnit) {
            ExtraString_lastchange += "Unit Added    ";
            MaxNumberOfUnits++;
            // round(progression × 0.2) is 0 below a progression of 2.5, so the added unit normally
            // gets the minimum of 1 skill.
            int SkillsForExtraUnit = Mathf.Clamp(Mathf.RoundToInt(EnemyTeamDifficultyProgressionValue * 0.2f), 1, 4);
            NumberOfSkillsPerCharacter.Add(SkillsForExtraUnit);
            TotalNumberOfSkills = TotalNumberOfSkills + SkillsForExtraUnit;
        }

        // Gear points beyond what the maximum rarities can use go to skills
        int MaximumPointsForGear = MaxNumberOfUnits * MaxAccessoryRarity * 2 + MaxNumberOfUnits * MaxGearRarity * 2;
        int spare = RandomPointValue_Gear - MaximumPointsForGear;
        if (spare > 0) {
            RandomPointValue_Skills += spare;
            RandomPointValue_Gear -= spare;
        }

        // Skill points beyond what the maximum rarities can use give extra skills
        int SpareSkillPoints = RandomPointValue_Skills - TotalNumberOfSkills * MaxSkillRarity;
        if (SpareSkillPoints > 0) {
            for (int i = 0; i < NumberOfSkillsPerCharacter.Count; i++) {
                if (NumberOfSkillsPerCharacter[i] < 4) {
                    NumberOfSkillsPerCharacter[i]++;
                    TotalNumberOfSkills++;
                    SpareSkillPoints -= 2;
                }
                if (SpareSkillPoints <= 0) {
                    break;
                }
            }
        }

        // Bonus units scale every pool by the ratio of bonus units to current units and copy the
        // first unit's skill count. Example: 2 units and 1 bonus give a ratio of 0.5, so each pool
        // grows by half.
        if (EnemyBonusUnitCount > 0) {
            float multiplier = (float)EnemyBonusUnitCount / (float)MaxNumberOfUnits;
            MaxNumberOfUnits = MaxNumberOfUnits + EnemyBonusUnitCount;
            RandomPointValue_Skills = RandomPointValue_Skills + Mathf.RoundToInt(RandomPointValue_Skills * multiplier);
            RandomPointValue_Main = RandomPointValue_Main + Mathf.RoundToInt(RandomPointValue_Main * multiplier);
            RandomPointValue_Gear = RandomPointValue_Gear + Mathf.RoundToInt(RandomPointValue_Gear * multiplier);
            for (int i = 0; i < EnemyBonusUnitCount; i++) {
                NumberOfSkillsPerCharacter.Add(NumberOfSkillsPerCharacter[0]);
                TotalNumberOfSkills = TotalNumberOfSkills + NumberOfSkillsPerCharacter[0];
            }
        }

        // Levels are drawn from the main pool. The ref argument leaves only the unspent remainder,
        // which can be negative, in RandomPointValue_Main.
        List<int> CharacterLevels = DividePointsIntoRandomGroups(MaxNumberOfUnits, CharacterLevelMinValue, CharacterLevelMaxValue, CharacterPointsPerLevel, ref RandomPointValue_Main);
        List<int> CharacterSkillRarityDivision;
        if (UseNewAlternativeIncrementalPointModel) {
            // The incremental split works one step below the real rarities, and every non-zero
            // result is raised by one. Example: a value of 1 becomes rarity 2. Entries left at 0
            // mean no affordable rarity.
            CharacterSkillRarityDivision = DividePointsIntoRandomGroups_IncrementalPrice(TotalNumberOfSkills, MinSkillRarity - 1, MaxSkillRarity - 1, SkillPointsPerTier, ref RandomPointValue_Skills);
            for (int i = 0; i < CharacterSkillRarityDivision.Count; i++) {
                if (CharacterSkillRarityDivision[i] > 0) {
                    CharacterSkillRarityDivision[i]++;
                }
            }
        } else {
            CharacterSkillRarityDivision = DividePointsIntoRandomGroups(TotalNumberOfSkills, MinSkillRarity, MaxSkillRarity, SkillPointsPerTier, ref RandomPointValue_Skills);
        }

        // Remainders from the level and skill splits, positive or negative, are added to the gear
        // pool, so every pool's unspent points end up in the final leftover.
        RandomPointValue_Gear = RandomPointValue_Gear + RandomPointValue_Main + RandomPointValue_Skills;

        // Share of the gear points that goes to accessories, growing later in the game
        int AccessoryPoints = Mathf.RoundToInt((UnityEngine.Random.Range(0f, 0.1f) + Mathf.Lerp(0f, 0.4f, EnemyTeamDifficultyProgressionValue)) * RandomPointValue_Gear);
        int EquipmentPoints = RandomPointValue_Gear - AccessoryPoints;

        // Equipment cannot use more than two slots at maximum rarity per unit, so the excess moves
        // to accessories.
        int FixForOverFilledGear = EquipmentPoints - (MaxNumberOfUnits * 2 * MaxGearRarity);
        if (FixForOverFilledGear > 0) {
            EquipmentPoints -= FixForOverFilledGear;
            AccessoryPoints += FixForOverFilledGear;
        }

        List<int> AccessoryRarityDivision = new List<int>();
        // A pool of 1 point or less cannot buy any accessory, so every accessory slot gets rarity
        // 0.
        if (AccessoryPoints > 1) {            
            if (UseNewAlternativeIncrementalPointModel) {
                AccessoryRarityDivision = DividePointsIntoRandomGroups_IncrementalPrice(MaxNumberOfUnits * 2, 0, MaxAccessoryRarity - 1, GearPointsPerTier, ref AccessoryPoints);
                for (int i = 0; i < AccessoryRarityDivision.Count; i++) {
                    if (AccessoryRarityDivision[i] > 0) {
                        AccessoryRarityDivision[i]++;
                    }
                }
            } else {
                // Rarity-1 accessories are turned into 2 and 0 in turn, first to 2, then to 0, so
                // each pair costs the same. About 60% of rarity-4 entries are lowered, to 2 about
                // a quarter of those times and otherwise to 3, and the difference is refunded to
                // the pool.
                AccessoryRarityDivision = DividePointsIntoRandomGroups(MaxNumberOfUnits * 2, 0, MaxAccessoryRarity, GearPointsPerTier, ref AccessoryPoints);
                int OddValueForWeirdness = 0;
                for (int i = 0; i < AccessoryRarityDivision.Count; i++) {
                    if (AccessoryRarityDivision[i] == 1) {
                        if (OddValueForWeirdness % 2 == 0) {
                            AccessoryRarityDivision[i] = 2;
                        } else {
                            AccessoryRarityDivision[i] = 0;
                        }
                        OddValueForWeirdness++;
                    } else if (AccessoryRarityDivision[i] == 4 && UnityEngine.Random.value > 0.4f) {
                        if (UnityEngine.Random.value > 0.75f) {
                            AccessoryRarityDivision[i] = 2;
                            AccessoryPoints += 2;
                        } else {
                            AccessoryRarityDivision[i] = 3;
                            AccessoryPoints += 1;
                        }
                    }
                }
                // An odd count means one more 1-to-2 change than 1-to-0 change, so one extra point
                // was spent.
                if (OddValueForWeirdness % 2 != 0) {
                    AccessoryPoints -= 1;
                }
            }                       
        } else {
            for (int i = 0; i < MaxNumberOfUnits * 2; i++) {
                AccessoryRarityDivision.Add(0);
            }
        }

        // Unspent accessory points go back into the equipment pool before equipment is divided.
        EquipmentPoints = EquipmentPoints + AccessoryPoints;

        List<int> EquipmentRarityDivision = new List<int>();
        if (UseNewAlternativeIncrementalPointModel) {
            // Points are scaled by 1.8 before the incremental division and back afterwards, so the
            // remainder stays in the pool's own scale.
            EquipmentPoints = Mathf.RoundToInt(EquipmentPoints * 1.8f);
            EquipmentRarityDivision = DividePointsIntoRandomGroups_IncrementalPrice(MaxNumberOfUnits * 2, MinGearRarity, MaxGearRarity, GearPointsPerTier, ref EquipmentPoints);
            EquipmentPoints = Mathf.RoundToInt(EquipmentPoints / 1.8f);
        } else {
            EquipmentRarityDivision = DividePointsIntoRandomGroups(MaxNumberOfUnits * 2, MinGearRarity, MaxGearRarity, GearPointsPerTier, ref EquipmentPoints);
        }

        // The mandated elite count picks which unit indexes become beasts.
        List<int> IndexesSelectedToBeBeasts = GetRandomIndexNumbers(MaxNumberOfUnits, MandatedElitesInFight);
        

        int SkillCounter = 0;
        // Each unit gets its level and beast status, then items only for non-zero rarities. The
        // second accessory avoids the first one's item ID, and -9999 means no accessory yet.
        for (int i = 0; i < MaxNumberOfUnits; i++) {

            Character EnemyCharacter;

            if (IndexesSelectedToBeBeasts.Contains(i)) {
                EnemyCharacter = CreateEnemyCharacter(CharacterLevels[i], 1);
            } else {
                EnemyCharacter = CreateEnemyCharacter(CharacterLevels[i], 0);
            }
            
                        
            Item[] SelectedItems = new Item[4];

            if (EquipmentRarityDivision[i * 2] > 0) {           // weapon                
                SelectedItems[0] = GlobalItemDatabase.instance.GetRandomInstantiatedWeapon((Rarity)EquipmentRarityDivision[i * 2]);
            }
            if (EquipmentRarityDivision[i * 2 + 1] > 0) {       // armor                
                SelectedItems[1] = GlobalItemDatabase.instance.GetRandomInstantiatedArmor((Rarity)EquipmentRarityDivision[i * 2 + 1]);
            }
            if (AccessoryRarityDivision[i * 2] > 0) {           // accessory 1
                SelectedItems[2] = GlobalItemDatabase.instance.GetAccessorySlotItemForAI((Rarity)AccessoryRarityDivision[i * 2], -9999);
            }
            if (AccessoryRarityDivision[i * 2 + 1] > 0) {       // accessory 2
                int AlreadyExistingAccessoryID = -9999;
                if (SelectedItems[2] != null) {
                    AlreadyExistingAccessoryID = SelectedItems[2].ItemID;
                }
                
                SelectedItems[3] = GlobalItemDatabase.instance.GetAccessorySlotItemForAI((Rarity)AccessoryRarityDivision[i * 2 + 1], AlreadyExistingAccessoryID);
            }

            // Withdraw unusable spells
            foreach (Item item in SelectedItems) {
                if (item != null) {
                    if (item.GivesSkill != null) {
                        if (!item.GivesSkill.UsableByAI) {
                            item.GivesSkill = null;
                        }
                    }
                }
            }

            // Arrays are added in build order, and challenge units' arrays are added here as well.
            // ConnectEnemyItemArraysToEnemyUnits depends on this order.
            EnemyEquipmentArrays.Add(SelectedItems);
            EnemyCharacter.EquippedItems = SelectedItems;
            EnemyCharacter.RecalculateEquipmenBonuses();
            EnemyCharacter.UpdateSecondaryStats();

            EnemyCharacter.SetUnitRoleForFight();

            // Skill rarities are taken one after another from the flat division, so SkillCounter
            // must advance by each unit's skill count.
            List<Rarity> RaritiesToGive = new List<Rarity>();
            for (int j = 0; j < NumberOfSkillsPerCharacter[i]; j++) {
                RaritiesToGive.Add((Rarity)CharacterSkillRarityDivision[SkillCounter + j]);
            }
            SkillCounter += NumberOfSkillsPerCharacter[i];

            GiveEnemyCharacterSkills(EnemyCharacter, RaritiesToGive);
            if (isChallenge) {
                ExtraEnemyUnitsFromChallenge.Add(EnemyCharacter);
            } else {
                EnemyTeam.Add(EnemyCharacter);
            }
        }

        // Bosses are added last, after the generated units, together with their own equipment
        // arrays.
        foreach (Character character in GuaranteedCharactersToAdd) {
            EnemyEquipmentArrays.Add(character.EquippedItems);
            EnemyTeam.Add(character);
        }
        
        // Any leftover gear pool, positive or negative, becomes stat changes. It is split randomly
        // across units and bosses at 3 stats per point. Example: 4 points over 2 units split as 1
        // and 3 give +3 and +9. The maximum of 999 per group lets the whole amount be placed.
        int unused = EquipmentPoints;
        if (unused > 0) {

            if (UseNewAlternativeIncrementalPointModel) {
                unused = Mathf.RoundToInt(unused / PriceAffectionMultiplier);
            }

            ExtraString_lastchange = ExtraString_lastchange + "Unused points in enemy creation. Increasing stats: " + unused.ToString() + "   | Challenge: " + isChallenge.ToString() + "    ";

            float Impact = 3;
            List<int> InCharactersAdd = DividePointsIntoRandomGroups(MaxNumberOfUnits + MandatedBossesInFight, 0, 999, 1, ref unused);
            
            if (!isChallenge) {
                for (int i = 0; i < InCharactersAdd.Count; i++) {
                    EnemyTeam[i].IncreaseStatsRandomlyBasedOnRaceCharacteristics(Mathf.RoundToInt(InCharactersAdd[i] * Impact));
                }
            } else {
                for (int i = 0; i < InCharactersAdd.Count; i++) {
                    ExtraEnemyUnitsFromChallenge[i].IncreaseStatsRandomlyBasedOnRaceCharacteristics(Mathf.RoundToInt(InCharactersAdd[i] * Impact));
                }
            }
        } else if (unused < 0) {
            ExtraString_lastchange = ExtraString_lastchange + "Overused points in enemy creation. Decreasing stats: " + unused.ToString() + "   | Challenge: " + isChallenge.ToString() + "    ";

            float Impact = 3;
            int unusedposint = -unused;
            List<int> InCharactersAdd = DividePointsIntoRandomGroups(MaxNumberOfUnits + MandatedBossesInFight, 0, 999, 1, ref unusedposint);

            if (!isChallenge) {
                for (int i = 0; i < InCharactersAdd.Count; i++) {
                    EnemyTeam[i].DecreaseStatsRandomlyBasedOnRaceCharacteristics(Mathf.RoundToInt(InCharactersAdd[i] * Impact));
                }
            } else {
                for (int i = 0; i < InCharactersAdd.Count; i++) {
                    ExtraEnemyUnitsFromChallenge[i].DecreaseStatsRandomlyBasedOnRaceCharacteristics(Mathf.RoundToInt(InCharactersAdd[i] * Impact));
                }
            }
        }

        try {
            // Decreasing stats here so the charts like xp/worth etc wouldn't be affected in overall
            if (MapNodesVisited < 3 && GlobalVariables.ReduceEnemyStatsInFirstTwoFights && !isChallenge) {
                // The first node lowers the first enemy's stats by 6 - 2 × the difficulty integer,
                // clamped to 0..6. Example: difficulty integer 1 gives 4. The second node uses 3 -
                // difficulty, clamped to 0..3.
                if (MapNodesVisited == 1) {
                    int statadjustment = Mathf.Clamp(6 - (int)GameDifficulty * 2, 0, 6);
                    if (statadjustment > 0) {
                        EnemyTeam[0].DecreaseStatsRandomlyBasedOnRaceCharacteristics(statadjustment);
                    }
                } else if (MapNodesVisited == 2) {
                    int statadjustment = Mathf.Clamp(3 - (int)GameDifficulty, 0, 3);
                    if (statadjustment > 0) {
                        EnemyTeam[0].DecreaseStatsRandomlyBasedOnRaceCharacteristics(statadjustment);
                    }
                }
            }
            // After a loss on a map during the first tournament, each non-boss enemy loses 15%
            // minus 5% per difficulty step of its summed base stats. Example: a sum of 40 at
            // difficulty integer 1 loses round(40 × 0.10) = 4.
            if (FightsLostThisMap > 0 && GlobalVariables.ReduceEnemyStatsIfLostOneMatchInFirstTournament && CurrentTournamentLevel == 1 && !isChallenge) {
                float statadjustment = Mathf.Clamp(0.15f - ((int)GameDifficulty * 0.05f), 0f, 0.15f);
                if (statadjustment > 0) {
                    foreach (Character EnemyCharacter in EnemyTeam) {
                        if (!EnemyCharacter.Boss) {
                            int statadjustmenthowmuch = Mathf.RoundToInt((EnemyCharacter.STR.GetBaseValue() + EnemyCharacter.AGI.GetBaseValue() + EnemyCharacter.WIS.GetBaseValue() + EnemyCharacter.VIT.GetBaseValue()) * statadjustment);
                            EnemyCharacter.DecreaseStatsRandomlyBasedOnRaceCharacteristics(statadjustmenthowmuch);
                        }
                    }
                }
            }
        } catch {
            Debug.LogWarning("!!! ERROR WITH DIFFICULTY ADJUSTMENTS");
        }

        // Fight-specific extra units join only normal builds and are then cleared so they do not
        // reappear in a later fight.
        if (ForChallenge == null) {
            foreach (Character character in CurrentFightSpecificExtraUnits) {
                EnemyTeam.Add(character);
                EnemyEquipmentArrays.Add(character.EquippedItems);
            }
            CurrentFightSpecificExtraUnits.Clear();
        }
        // Applied after every unit has been added, so extra units and bosses receive the bonus
        // too.
        if (CurrentFightEnemyBonusToMainStats > 0 && ForChallenge == null) {
            foreach (Character character in EnemyTeam) {
                character.AdjustMainStatsByAmount_Special(CurrentFightEnemyBonusToMainStats);
            }
        }


        // Binds each enemy to its array again by position and recalculates bonuses after all the
        // stat changes.
        ConnectEnemyItemArraysToEnemyUnits();

        // The log shows the original budget, the planned pools and the points actually spent on
        // levels, gear and skills. It flags spending more than 6 over budget.
        string LogInfo = "Enemy Team Creation: " + TotalTotalQualityPointsAvailable.ToString() + "\n " + ExtraString + "\n ";
        List<Character> EList;
        if (!isChallenge) {
            EList = EnemyTeam;
        } else {
            EList = ExtraEnemyUnitsFromChallenge;
        }

        int LevelPtsActual = 0;
        foreach (Character chr in EList) {
            LevelPtsActual += chr.CharacterLevel;
        }
        int LevelPts_Points = LevelPtsActual * CharacterPointsPerLevel;
        LogInfo += LevelPts_Points.ToString();

        LogInfo += " | ";

        int ActualGearPoints = 0;
        int ActualSkillPoints = 0;

        foreach (Character chr in EList) {
            foreach (Skill skill in chr.Skills) {
                ActualSkillPoints += (int)skill.SkillRarity;
            }
            foreach (Item item in chr.EquippedItems) {
                if (item != null) {
                    ActualGearPoints += (int)item.ItemRarity;
                }
            }
        }
        
        int GearPtsActual = ActualGearPoints * GearPointsPerTier;

        int SkillPtsActual = ActualSkillPoints * SkillPointsPerTier;
        LogInfo += GearPtsActual.ToString() + " | " + SkillPtsActual.ToString();

        if (EnemyBonusUnitCount > 0) {
            LogInfo += " | " + EnemyBonusUnitCount.ToString() + " extra units";
        }
        
        int result = LevelPts_Points + GearPtsActual + SkillPtsActual - TotalTotalQualityPointsAvailable;
        if (result > 6) {
            ExtraString_lastchange += "Quality points exceeded: " + (result).ToString();
        }
        if (ExtraString_lastchange != "") {
            LogInfo = LogInfo + "\n" + ExtraString_lastchange;
        }
        Debug.Log(LogInfo);
    }
    
    public List<int> DividePointsIntoRandomGroups(int groups, int min, int max, int valueOfEachPoint, ref int pointsToUse) {

        // e.g. 77, 3-5 chars, with levels 1-4. first split the points between 3-4 chars (min being met)

        List<int> returnable = new List<int>();

        // When even maximum values cannot use all the points, every group gets max. The strict "<"
        // sends an exact fit to the else branch. Only the returned total's cost is taken from
        // pointsToUse, so the caller keeps the rest.
        if (groups * max * valueOfEachPoint < pointsToUse) {
            // overflow so give max value everywhere

            for (int i = 0; i < groups; i++) {
                returnable.Add(max);
            }
        } else {

            // Every group starts at min and random groups below max rise by one until fewer points
            // than one price remain. Example: 3 groups, min 1, max 4, price 2 and 15 points start
            // at cost 6, allow 4 raises such as [3,1,3], and leave 1 point.
            for (int i = 0; i < groups; i++) {
                returnable.Add(min);
            }

            int CountRemaining = 0;
            // Can be negative when the minimums alone cost more than the points given. The loop
            // then exits at once, and pointsToUse ends below zero.
            CountRemaining = pointsToUse - (groups * min * valueOfEachPoint);
            
            // the above should result in leftover points that need to be used up            
            while (true) {
                // this is an almost surely terminating loop
                if (CountRemaining < valueOfEachPoint) {
                    break;
                }
                int Index = UnityEngine.Random.Range(0, returnable.Count);                
                if (returnable[Index] < max) {
                    returnable[Index] += 1;
                    CountRemaining -= valueOfEachPoint;
                }
            }           
        }

        int PointsUsed = 0;
        returnable.ForEach(x => PointsUsed += x * valueOfEachPoint);
        // The result is the unspent remainder, which the caller reads through the ref argument.
        pointsToUse = pointsToUse - PointsUsed;
        return returnable;
    }

    /// <summary>
    /// Raising a group from v to v+1 costs valueOfEachPoint + v. Example: price 1 takes a group
    /// from 0 to 3 for 1+2+3 = 6. First, every group below min is raised once per round in shuffled
    /// order. The method returns early if a round raises nothing. Then random groups are raised
    /// until the points are used up.
    /// </summary>
    public List<int> DividePointsIntoRandomGroups_IncrementalPrice(int groups, int min, int max, int valueOfEachPoint, ref int pointsToUse) {
        
        // e.g. 83, 3-5 chars

        List<int> returnable = new List<int>();
        for (int i = 0; i < groups; i++) {
            returnable.Add(0);
        }

        while (true) {
            bool minmet = true;
            foreach (int num in returnable) {
                if (num < min) {
                    minmet = false;
                }
            }
            if (minmet) {
                break;
            }
            List<int> shuffleColl = new List<int>();
            for (int i = 0; i < groups; i++) {
                shuffleColl.Add(i);
            }
            HelperMethods.Shuffle(shuffleColl);
            bool anyworked = false;
            for (int i = 0; i < shuffleColl.Count; i++) {
                if (returnable[shuffleColl[i]] >= min) {
                    continue;
                }
                bool worked = ValueAdjustWithIncreasingCostAvailability(shuffleColl[i], ref pointsToUse);
                if (worked) {
                    anyworked = true;
                }
            }
            if (!anyworked) {
                return returnable;
            }
        }

        int InvalidCount = 0;
        while (true) {
            // Stops once no points remain. Unspent points stay in pointsToUse for the caller.
            if (pointsToUse <= 0) {
                return returnable;
            }
            
            // Counts failed random picks in a row. A success resets it, and after 20 failures the
            // method sweeps the groups in order.
            InvalidCount++;
            if (InvalidCount > 20) {
                // This is to solve the problem of units closing to maxed out and then not being able to use points since maxed out
                for (int i = 0; i < groups; i++) {
                    bool worked = ValueAdjustWithIncreasingCostAvailability(i, ref pointsToUse);
                    if (worked) {
                        InvalidCount = 0;
                    } else {
                        return returnable;
                    }
                }
            }
            bool wasSuccessfull = ValueAdjustWithIncreasingCostAvailability(UnityEngine.Random.Range(0, returnable.Count), ref pointsToUse);
            if (wasSuccessfull) {
                InvalidCount = 0;
            }
        }
        
        // Fails when the group is already at max or the next step costs more than the remaining
        // points. Otherwise it raises the group and pays for the step.
        bool ValueAdjustWithIncreasingCostAvailability(int index, ref int pointsRemaining) {
            if (returnable[index] >= max) {
                return false;
            }
            int valueat = ReturnCostForEachPoint(index);

            if (valueat > pointsRemaining) {
                return false;
            }
            returnable[index]++;
            pointsRemaining -= valueat;
            return true;
        }
        
        // The cost grows with the group's current value, which makes higher values steeper.
        int ReturnCostForEachPoint(int index) {
            int value = returnable[index];
            // Increment
            return valueOfEachPoint + value;
        }
    }

    /// <summary>
    /// Connects the enemy team's item arrays to the enemy units so that each character has valid equip array
    /// </summary>
    public void ConnectEnemyItemArraysToEnemyUnits() {
        // One index runs through both lists, so EnemyEquipmentArrays must hold the EnemyTeam
        // arrays first and the challenge units' arrays after them.
        int index = 0;
        foreach (Character character in EnemyTeam) {
            character.EquippedItems = EnemyEquipmentArrays[index];
            character.RecalculateEquipmenBonuses();
            index++;
        }
        foreach (Character character in ExtraEnemyUnitsFromChallenge) {
            character.EquippedItems = EnemyEquipmentArrays[index];
            character.RecalculateEquipmenBonuses();
            index++;
        }
    }

    /// <summary>
    /// For each rarity it draws a category: about 62.5% of draws use the role-based category (Magic
    /// for ranged units, Physical otherwise), 25% use Support and 12.5% use Unspecified. It draws
    /// again while the character already has the skill, then adds an instantiated copy.
    /// </summary>
    public void GiveEnemyCharacterSkills(Character character, List<Rarity> Rarities) {
        foreach (Rarity rarity in Rarities) {
            Skill chosenSkill;

            // Try find categories for CastedEnemies that would make most sense
            
            do {
                SkillCategory testcategory = SkillCategory.Unspecified;
                float odds = UnityEngine.Random.value;

                if (odds > 0.375f) {
                    testcategory = character.UnitRole == RoughUnitRoleClassification.Ranged ? SkillCategory.Magic : SkillCategory.Physical;
                } else if (odds > 0.125f) {
                    testcategory = SkillCategory.Support;
                }

                chosenSkill = GlobalSkillList.instance.GetSkill(rarity, false, true, testcategory);
            } while (character.DoesCharacterHaveThisSkill(chosenSkill));
            // A copy is added, so changes to this enemy's skill do not reach the shared skill list
            // entry.
            Skill skill = Instantiate(chosenSkill);
            character.Skills.Add(skill);
        }
    }

    /// <summary>
    /// Picks a random position among the non-null entries, skipping gaps. With no team members, the
    /// range gives 0, nothing matches and null is returned.
    /// </summary>
    public Character GetRandomTeamMember() {
        int count = HowManyCharactersAreInPlayerTeam();
        int randomint = UnityEngine.Random.Range(0, count);
        int index = 0;
        foreach (Character character in PlayerTeam) {
            if (character != null) {
                if (index == randomint) {
                    return character;
                }
                index++;
            }
        }
        return null;
    }
    /// <summary>
    /// Same as the team picker, but over the roster's non-null entries.
    /// </summary>
    public Character GetRandomRosterMember() {
        int count = HowManyCharactersAreInPlayerRoster();        

        int randomint = UnityEngine.Random.Range(0, count);
        int index = 0;
        foreach (Character character in PlayerRoster) {
            if (character != null) {
                if (index == randomint) {
                    return character;
                }
                index++;
            }
        }
        return null;
    }
    /// <summary>
    /// Collects both lists first so every owned character has the same chance. Returns null when
    /// nobody is owned.
    /// </summary>
    public Character GetRandomTeamMemberOrRosterMember() {
        List<Character> Members = new List<Character>();

        foreach (Character character in PlayerTeam) {
            if (character != null) {
                Members.Add(character);
            }
        }
        foreach (Character character in PlayerRoster) {
            if (character != null) {
                Members.Add(character);
            }
        }

        if (Members.Count == 0) { return null; }

        return Members[UnityEngine.Random.Range(0, Members.Count)];
    }

    /// <summary>
    /// Reference search, team before roster.
    /// </summary>
    public bool DoesPlayerStillHaveThisCharacter(Character character) {
        foreach (Character Member in PlayerTeam) {
            if (Member == character) {
                return true;
            }
        }
        foreach (Character Member in PlayerRoster) {
            if (Member == character) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Looks only at the team. Roster members ready to level are not counted.
    /// </summary>
    public bool DoesSomeoneInTeamHaveLevelUpAvailable() {
        foreach (Character Member in PlayerTeam) {
            if (Member) {
                if (Member.IsCharacterReadyToLevelUp()) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Refreshes each value before comparing. Only strictly greater values win, so ties keep the
    /// first found, with team before roster. Returns null when no value is above 0.
    /// </summary>
    public Character GetMostValuableCharacterInTeamOrRoster() {
        int max_value = 0;
        Character max_char = null;
        foreach (Character Member in PlayerTeam) {
            if (Member) {
                Member.UpdateCharacterValueAndPrice();
                if (Member.CharacterValue > max_value) {
                    max_value = Member.CharacterValue;
                    max_char = Member;
                }
            }
        }
        foreach (Character Member in PlayerRoster) {
            if (Member) {
                Member.UpdateCharacterValueAndPrice();
                if (Member.CharacterValue > max_value) {
                    max_value = Member.CharacterValue;
                    max_char = Member;
                }
            }
        }
        return max_char;
    }

    #region Enemy creation methods

    /// <summary>
    /// Builds one line per pending fight-start effect, joined by newlines. Each line gets a color
    /// tag with a + for positive, - for negative and * otherwise, the translated text for the
    /// effect type, and the effect value in place of &lt;NUMBER&gt;.
    /// </summary>
    public string GetDescriptionsForNextBattleStartEffects() {
        string ReturnableDescription = "";

        int index = 0;
        foreach (FightStartEffect b in NextFightEffects) {

            string concatDescription = "";
            if (index > 0) {
                concatDescription += "\n";
            }

            string polaritystring = "";
            if (b.polarity == InteractionPolarity.Positive) {
                polaritystring = "<color=#A4FF75>+ ";
            } else if (b.polarity == InteractionPolarity.Negative) {
                polaritystring = "<color=#FFA7A7>- ";
            } else {
                polaritystring = "<color=#FFF7A8>* ";
            }

            string text1 = LocalizationManager.GetTranslation("FIGHT.STARTEFFECT/" + b.type.ToString());

            //Pluralize some strings (German pluralizing)
            if (b.type == FightStartEffecType.EnemyTeam_ExtraUnits || b.type == FightStartEffecType.HostileCultists || b.type == FightStartEffecType.HostileOrcs || b.type == FightStartEffecType.HostileSkeletons) {
                text1 = LocalizationManager.GetCorrectPluralizationOfThisString(text1, b.value);
            }

            concatDescription += polaritystring + text1 + "</color>";

            if (concatDescription.Contains("<NUMBER>")) {
                concatDescription = concatDescription.Replace("<NUMBER>", b.value.ToString());
            }
            ReturnableDescription += concatDescription;
            index++;
        }

        return ReturnableDescription;
    }
    /// <returns>0 (start), 1 (end)</returns>
    float GetTotalProgressionValue() {
        // Any positive debug override wins over real progress.
        if (DEBUGSliderValue > 0) {
            return DEBUGSliderValue;
        }

        // Endless runs divide by the default map count, so levels past that count push the value
        // above 1.
        int mapscount = NumberOfMapsThisRun;
        if (GameMode == GameMode.Endless) {
            mapscount = GlobalVariables.DefaultNumberOfMaps;
        }

        // Example: 3 maps, level 2 and halfway through the map give 1/3 + 0.5/3 = 0.5.
        float f1 = (float)(CurrentTournamentLevel - 1) / (float)mapscount;

        float f2 = (1.0f / (float)mapscount) * MapSceneManager.instance.GetCurrentProgressionPercentageOnMap();

        return f1 + f2;
    }

    /// <summary>
    /// Splits progression plus Extra into five bands of 0.2 each. Example: 0.55 + 0.1 = 0.65 gives
    /// Epic.
    /// </summary>
    public Rarity GetRarityBasedOnProgressionValue(float Extra = 0) {
        float value = CurrentTotalProgressionValue + Extra;
        if (value >= 0.8f) {
            return Rarity.Legendary;
        } else if (value >= 0.6f) {
            return Rarity.Epic;
        } else if (value >= 0.4f) {
            return Rarity.Rare;
        } else if (value >= 0.2f) {
            return Rarity.Uncommon;
        } else {
            return Rarity.Common;
        }
    }
    /// <summary>
    /// Same thresholds as the progression version, applied to any float.
    /// </summary>
    public Rarity GetRarityBasedOnFloat(float value) {
        float value1 = value;
        if (value1 >= 0.8f) {
            return Rarity.Legendary;
        } else if (value1 >= 0.6f) {
            return Rarity.Epic;
        } else if (value1 >= 0.4f) {
            return Rarity.Rare;
        } else if (value1 >= 0.2f) {
            return Rarity.Uncommon;
        } else {
            return Rarity.Common;
        }
    }

    /// <summary>
    /// BossType 0 builds an ordinary enemy, 1 adds the Beast perk, and 2 builds a boss. When
    /// duplicate races are barred and the NoRaceRestrictions modifier is off, races already on
    /// either enemy list are excluded. The result always has Team set to 1.
    /// </summary>
    public Character CreateEnemyCharacter(int Level, int BossType = 0, int CreateSpecialCharacter = 0) {

        List<int> AlreadyUsedRaces = new List<int>();

        if (GlobalVariables.NoDuplicateRacesInTeam && !ActiveRunModifiers.Contains(RunModifier.NoRaceRestrictions)) {        
            foreach (Character character in EnemyTeam) {
                AlreadyUsedRaces.Add(character.Race);
            }
            foreach (Character character in ExtraEnemyUnitsFromChallenge) {
                AlreadyUsedRaces.Add(character.Race);
            }
        }

        Character EnemyCharacter;
        if (BossType == 2) {
            if (GameMode != GameMode.Endless) {
                // Outside Endless, races of earlier bosses are also excluded, so a run does not
                // repeat a boss race.
                AlreadyUsedRaces.AddRange(BossesFought);
            }
            if (CreateSpecialCharacter != 0) {
                EnemyCharacter = GlobalCharacterData.instance.GetSpecialCharacter(CreateSpecialCharacter);
            } else {   
                EnemyCharacter = GlobalCharacterData.instance.GetRandomInstantiatedBoss(AlreadyUsedRaces); 
            }
            BossesFought.Add(EnemyCharacter.Race);


            // For bosses, the Level argument is ignored. Tournament 1 gives level 5, tournament 2
            // gives 8, and later tournaments give 10.
            int BossWithoutSkillsLevel = 1;
            if (CurrentTournamentLevel == 1) {
                BossWithoutSkillsLevel = 5;
            }else if (CurrentTournamentLevel == 2) {
                BossWithoutSkillsLevel = 8;
            } else {
                BossWithoutSkillsLevel = 10;
            }

            EnemyCharacter.CharacterLevel = BossWithoutSkillsLevel;
            EnemyCharacter.UpdateCharacterRarity();
            EnemyCharacter.InitializeCharacter(true, false, true);

            // First-tournament bosses drop a fourth skill and a third perk, unless a perk modifier
            // is active, and lose the items in slots 1 and 3.
            if (CurrentTournamentLevel == 1) {
                if (EnemyCharacter.Skills.Count == 4) {
                    EnemyCharacter.Skills.RemoveAt(EnemyCharacter.Skills.Count - 1);
                }
                if (EnemyCharacter.Perks.Count == 3 && !ActiveRunModifiers.Contains(RunModifier.SpawnWithVisionaryPerk) && !ActiveRunModifiers.Contains(RunModifier.SpawnWithRandomPerk)) {
                    EnemyCharacter.RemovePerkAtIndex(EnemyCharacter.Perks.Count - 1);
                }
                EnemyCharacter.EquippedItems[3] = null;
                EnemyCharacter.EquippedItems[1] = null;
            }
        } else {
            EnemyCharacter = GlobalCharacterData.instance.GetRandomInstantiatedCharacter(AlreadyUsedRaces);

            EnemyCharacter.CharacterLevel = Level;
            EnemyCharacter.UpdateCharacterRarity();
            EnemyCharacter.InitializeCharacter(true, false, true);
        }

        if (BossType == 1) {
            EnemyCharacter.GainPerk(GlobalPerkDatabase.instance.GetSpecificPerk(CharacterSpeciality.Beast), true);

        } else if ((BossType == 0 && ExtraBeastCounter >= GlobalVariables.ExtraBeastCounter_TargetValue)) {
            ExtraBeastCounter = 0;
            EnemyCharacter.GainPerk(GlobalPerkDatabase.instance.GetSpecificPerk(CharacterSpeciality.Beast), true);
        }


        EnemyCharacter.Team = 1;

        // Chromatic perks are collected first and removed in a second loop, so Perks is not
        // changed while foreach walks it.
        List<Perk> lst = new List<Perk>();
        foreach (Perk perk in EnemyCharacter.Perks) {
            if (perk.PerkEffect == CharacterSpeciality.Chromatic) {
                lst.Add(perk);
            }
        }
        foreach (Perk perk in lst) {
            // Can add another special, since these are permanent for the character
            if (perk.PerkEffect == CharacterSpeciality.Chromatic) {
                EnemyCharacter.RemovePerk(perk);
            }            
        }
            
        return EnemyCharacter;
    }

    #endregion

    /// <summary>
    /// Special battle maps are chosen first: 10000 for the final boss, 9999 for the special-map
    /// rule. Then the fight outcome is reset, zero-charge items are removed, team members are
    /// marked as having fought and roster members as not, and the Battle scene loads.
    /// </summary>
    public void StartFight() {
        if (IsThisFinalBossFight()) {
            CurrentBattleMap = 10000;
        } else if (CurrentFightSpecialRules.Contains(SpecialRule.SpecialMap)) {
            CurrentBattleMap = 9999;
        }

        LastFightOutcome = 0;
        CleanInventoryOfInvalidItems();

        AudioManager.instance.PlayEffect("EnterBattle");
        DimmingCanvas.instance.AdjustBackgroundDimness(0, true);

        // Set flags for whether or not players just fought in the battle
        foreach (Character Member in PlayerTeam) {
            if (Member) {
                Member.FoughtInLastBattle = true;
            }                
        }
        foreach (Character Member in PlayerRoster) {
            if (Member) {
                Member.FoughtInLastBattle = false;
            }
        }

        SceneTransitionVisuals.instance.ChangeScene("Battle");

    }

    /// <summary>
    /// Clears the finished fight's setup, runs post-battle work for characters that fought, resets
    /// inventory skill cooldowns, grants one movement step, heals everyone, loads the Map scene,
    /// saves after a delay, and may show tutorial tips.
    /// </summary>
    public void EnterMapScene() {

        ClearCurrentFightDetails();

        List<Character> PlayerCharactersList = new List<Character>();
        foreach (Character char1 in PlayerTeam) {
            if (char1 != null) {
                if (char1.FoughtInLastBattle) {
                    char1.ActivitiesOnLeavingBattles();
                }
                PlayerCharactersList.Add(char1);
                // Any death on any owned character, in the team or the roster, rules out the
                // flawless-victory achievement.
                if (char1.TotalDeaths > 0) {
                    PlayerUnitsHaveNotBeenKnockedOut = false;
                }
            }
        }
        foreach (Character char1 in PlayerRoster) {
            if (char1 != null) {
                if (char1.FoughtInLastBattle) {
                    char1.ActivitiesOnLeavingBattles();
                }
                PlayerCharactersList.Add(char1);
                if (char1.TotalDeaths > 0) {
                    PlayerUnitsHaveNotBeenKnockedOut = false;
                }
            }
        }

        // Reset skill cooldowns
        foreach (Item item in PlayerInventory) {
            if (item != null) {
                if (item.GivesSkill != null) {
                    // Only inventory items for equipment slots 0-2 are reset. A charge count of -1
                    // is stored whenever the skill has a per-battle charge count of 0 or more.
                    if (item.EquippableSlot >= 0 && item.EquippableSlot <= 2) {
                        item.GivesSkill.CurrentCooldown = 0;
                        if (item.GivesSkill.ChargesPerBattle >= 0) {
                            item.GivesSkill.ChargesPerBattleLeft = -1;
                        }
                    }
                }
            }
        }

        MapMovementStepsLeft = 1;

        // Heal charas
        foreach (Character char1 in PlayerCharactersList) {
            if (char1 != null) {
                bool useloweredhprecov = false;
                float percent = 1;
                int howmanyloweredones = 0;
                // Every RecoverLessHP entry after the first switches to the second percentage, so
                // with glory levels 3 and 9 both active the second value applies.
                foreach (AdditionalGloryEffect effect in ActiveGloryLevelEffects) {
                    if (effect == AdditionalGloryEffect.RecoverLessHP) {
                        // Only two glory effects affect this
                        if (howmanyloweredones == 0) {
                            percent = GlobalVariables.FirstReducedFightHPRecoveryPercent * 0.01f;
                        } else {
                            percent = GlobalVariables.SecondReducedFightHPRecoveryPercent * 0.01f;
                        }
                        howmanyloweredones++;
                        useloweredhprecov = true;
                    }
                }

                if (GlobalVariables.HealHPAfterFights) {
                    if (useloweredhprecov) {
                        // Negative HP is raised to 0 first. Example: MaxHP 100 at 50% recovery
                        // from -5 gives 50. The clamp keeps at least 1 HP and never more than
                        // MaxHP.
                        if (char1.CurrentHP < 0) {
                            char1.CurrentHP = 0;
                        }
                        char1.CurrentHP = Mathf.Clamp(char1.CurrentHP + Mathf.RoundToInt(char1.MaxHP.GetValue() * percent), 1, char1.MaxHP.GetValue());
                    } else {
                        char1.CurrentHP = char1.MaxHP.GetValue();
                    }
                }
                if (GlobalVariables.HealMPAfterFights) {
                    char1.CurrentMP = char1.MaxMP.GetValue();
                }
                char1.UpdateLatestHPMPPercentages();
            }
        }

        SceneTransitionVisuals.instance.ChangeScene("Map");
        // The save runs as a coroutine after the scene change has been requested.
        StartCoroutine(SaveManager.instance.SaveWithDelay());

        if (FightsLostThisMap <= GlobalVariables.LossesAllowedPerMap) {
            // If wanting to change these to check if first single time, manually reset every new map
            if (FightsWon == 1) { // in theory this can be 'first' time aswell
                TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.85f, 0.71f), TutorialCategory.Battle, 30, 1.3f);
            } else if (FightsWon == 2) {
                TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.72f, 0.68f), TutorialCategory.Map, 1, 1.3f);
                TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.78f, 0.4f), TutorialCategory.General, 20, 1.3f);
            } else if (FightsWon == 3) {
                TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.72f, 0.68f), TutorialCategory.General, 40, 1.3f);
            }
        }
        
    }
    /// <summary>
    /// Counts occupied inventory slots using Unity's object truth test.
    /// </summary>
    public int HowManyItemsInInventory() {
        int returnable = 0;

        foreach (Item chi in PlayerInventory) {
            if (chi) {
                returnable++;
            }
        }

        return returnable;
    }
    /// <summary>
    /// Moves the starting inventory onto team member 0. Spellbooks are learned if there is room and
    /// the skill is new. Perk items roll until they give a perk the character lacks. Equipment
    /// fills the first matching empty slot. Used items are removed after the loop, and any
    /// exception is logged, not thrown.
    /// </summary>
    public void TryToEquipAllItemsAndLearnAllSkillsOnFirstCharacter() {
        try {
            if (!PlayerTeam[0]) {
                return; // happened with debug
            }
            int i = -1;
            List<int> IndexesToNull = new List<int>();

            foreach (Item item in PlayerInventory) {

                i++;
                if (item) {
                    bool CleanThisItem = false;

                    if (item.Type == ItemType.Spellbook) {
                        // Learn Skill
                        if (PlayerTeam[0].Skills.Count >= GlobalVariables.MaxNumberOfSkillsPerCharacter || PlayerTeam[0].DoesCharacterHaveThisSkill(item.GivesSkill)) {
                            // Items that cannot be used stay in the inventory, and the loop moves
                            // on to the next item.
                            continue;
                        }
                        PlayerTeam[0].TryToLearnThisSkill(item.GivesSkill, true);
                        CleanThisItem = true;

                    } else if (item.Type == ItemType.GainRandomPerk) {
                        // Gain perk
                        if (!PlayerTeam[0].DoesCharacterHaveRoomForNewPerk()) {
                            continue;
                        }
                        Perk perk;
                        do {
                            perk = GlobalPerkDatabase.instance.GetPerk(item.ItemRarity, PlayerTeam[0].Perks, false, true);
                        } while (PlayerTeam[0].DoesCharacterHaveThisPerk(perk));
                        PlayerTeam[0].GainPerk(perk);
                        CleanThisItem = true;

                    } else if (item.Type == ItemType.Equippable || item.Type == ItemType.SpecialEquippable || item.Type == ItemType.BattleUsable || item.Type == ItemType.Relic) {
                        // Equip to the first character
                        if (item.EquippableSlot == 0 && TeamMember1Equipment[0] == null) {
                            TeamMember1Equipment[0] = item;
                            CleanThisItem = true;
                        } else if (item.EquippableSlot == 1 && TeamMember1Equipment[1] == null) {
                            TeamMember1Equipment[1] = item;
                            CleanThisItem = true;
                        } else if (item.EquippableSlot == 2) {
                            // Both accessory slots do not have their special properties coded in, so allowing these (but only one in each slot)
                            if (TeamMember1Equipment[2] == null) {
                                TeamMember1Equipment[2] = item;
                                CleanThisItem = true;
                            } else if (TeamMember1Equipment[3] == null) {
                                TeamMember1Equipment[3] = item;
                                CleanThisItem = true;
                            }
                        }
                    }

                    if (CleanThisItem) {
                        IndexesToNull.Add(i);
                    }
                }
            }

            // Removal waits until after the foreach so the array is not changed while it is
            // enumerated.
            foreach (int index in IndexesToNull) {
                PlayerInventory[index] = null;
            }

            // Needed because items were written straight into TeamMember1Equipment, which does not
            // recalculate bonuses.
            RecheckPlayerTeamEquipmentEffects();
        } catch (Exception ex) {
            Debug.LogWarning("Was not able to equip starting items: " + ex);
        }
    }

    /// <summary>
    /// In demo mode, the promo panel is set to open after the switch. Lifetime stats are pushed to
    /// the platform before the main menu loads.
    /// </summary>
    public void EnterMainMenu() {

        if (GlobalVariables.DemoMode) {
            SceneTransitionVisuals.instance.SetAfterSceneSwitchAction(PromoFeatures.instance.TogglePromoPanel);
        }

        SteamIntegration.instance.UpdateSteamStats();
        SceneTransitionVisuals.instance.ChangeScene("MainMenu");
    }

    /// <summary>
    /// True only on a boss node while the tournament level equals NumberOfMapsThisRun. An Endless
    /// level that passes that count never matches again.
    /// </summary>
    public bool IsThisFinalBossFight() {
        if (CurrentMapNodeType == MapDotType.BossFight && CurrentTournamentLevel == NumberOfMapsThisRun) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// The same test for a map dot that may not have been entered yet.
    /// </summary>
    public bool IsThisFinalBossFight(MapDot dot) {
        if (dot.DotType == MapDotType.BossFight && CurrentTournamentLevel == NumberOfMapsThisRun) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ends the run only when the ProgressCheckThree check passes. Shared run-end work runs first,
    /// then profile, achievement and lifetime stats updates, and the victory screen appears one
    /// frame later.
    /// </summary>
    public void WinRun() {
        
        if (!ProgressCheckThree.Verify(true)) { return; }
        
        Debug.Log("Game was won");
        CommonRunEndActivities();
        UpdateVictoryAccomplishments();
        StartCoroutine(SecondFrameWinTasks());
        GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.WinGame, -1, 1f, 2f); // This one has 1 sec delay also cos win screen takes a lot of time in loading all the sprites sometimes

        void UpdateVictoryAccomplishments() {
            int diffint = (int)GameDifficulty;

            PlayerProfile.instance.RunWasWonWithCharacter(StartingRace, diffint);
            PlayerProfile.instance.RunWasWonWithGloryLevel(GloryLevel, diffint);

            foreach (RunModifier modifier in ActiveRunModifiers) {
                PlayerProfile.instance.ChallengeWasCompleted((int)modifier, diffint);
            }


            PlayerLifetimeStats.instance.LifetimeRunsWon++;
            // Update lifettime runs count
            if (PlayerLifetimeStats.instance.LifetimeRunsWon >= 10) {
                SteamIntegration.instance.UnlockAchievement("ACH_TEN_WINS");
            }
            if (PlayerLifetimeStats.instance.LifetimeRunsWon >= 50) {
                SteamIntegration.instance.UnlockAchievement("ACH_FIFTY_WINS");
            }
            if (ActiveRunModifiers.Count >= 3) {
                SteamIntegration.instance.UnlockAchievement("ACH_THREE_CHALLENGES");
            }
            if (PlayerProfile.instance.HasPlayerCompletedAllChallenges()) {
                SteamIntegration.instance.UnlockAchievement("ACH_CLEAR_CHALLENGES");
            }

            if (PlayerUnitsHaveNotBeenKnockedOut) {
                SteamIntegration.instance.UnlockAchievement("ACH_FLAWLESS_VICTORY");
            }            
            // Unlocks the win achievement of every difficulty index from 0 up to the current one,
            // so winning at a higher difficulty also grants the lower ones.
            for (int i = 0; i <= (int)GameDifficulty; i++) {
                SteamIntegration.instance.UnlockAchievement("ACH_WIN_" + i.ToString());
            }


            // Index 1 of each traditional per-difficulty array counts wins. LoseRun uses index 2
            // for losses.
            if (GameMode == GameMode.Traditional) {
                if (GameDifficulty == GameDifficulty.Easy) {
                    PlayerLifetimeStats.instance.GameStats_Traditional_Easy[1]++;
                } else if (GameDifficulty == GameDifficulty.Normal) {
                    PlayerLifetimeStats.instance.GameStats_Traditional_Normal[1]++;
                } else if (GameDifficulty == GameDifficulty.Hard) {
                    PlayerLifetimeStats.instance.GameStats_Traditional_Hard[1]++;
                } else if (GameDifficulty == GameDifficulty.Master) {
                    PlayerLifetimeStats.instance.GameStats_Traditional_Master[1]++;
                }
            }

        }
    }
    /// <summary>
    /// Waits one frame before showing the victory screen, after the run-end work has run.
    /// </summary>
    IEnumerator SecondFrameWinTasks() {
        yield return null;
        RunEndCelebrations.instance.ShowVictoryScreen();
    }
    
    /// <summary>
    /// Closes any open treasure picking first. Abandoned runs skip the sponsor's defeat line.
    /// Shared run-end work and lifetime loss stats follow, and the defeat screen appears a frame
    /// later.
    /// </summary>
    public void LoseRun(bool Abandoned = false) {
        if (TreasureChest.instance.TreasureSection.activeSelf) {
            TreasureChest.instance.EndTreasurePicking();
        }
        if (!Abandoned) {
            GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.LoseGame, -1, 1f, 2f);
        }
        Debug.Log("Game was lost");
        CommonRunEndActivities();

        UpdateLossEffects();

        StartCoroutine(SecondFrameLossTasks());

        void UpdateLossEffects() {
            PlayerLifetimeStats.instance.LifetimeRunsLost++;
            if (GameMode == GameMode.Traditional) {
                if (GameDifficulty == GameDifficulty.Easy) {
                    PlayerLifetimeStats.instance.GameStats_Traditional_Easy[2]++;
                } else if (GameDifficulty == GameDifficulty.Normal) {
                    PlayerLifetimeStats.instance.GameStats_Traditional_Normal[2]++;
                } else if (GameDifficulty == GameDifficulty.Hard) {
                    PlayerLifetimeStats.instance.GameStats_Traditional_Hard[2]++;
                } else if (GameDifficulty == GameDifficulty.Master) {
                    PlayerLifetimeStats.instance.GameStats_Traditional_Master[2]++;
                }
            }
        }
    }

    /// <summary>
    /// One frame delay before the defeat screen, as on the victory path.
    /// </summary>
    IEnumerator SecondFrameLossTasks() {
        yield return null;
        RunEndCelebrations.instance.ShowDefeatScreen();
    }

    void CommonRunEndActivities() { // Used exclusively on ending runs
        // The run save is deleted so an ended run cannot be resumed. The tutorial preference is
        // turned off and saved once nearly all tutorials have been seen.
        GameJustEnded = true;
        SaveManager.instance.DeleteCurrentRunSave();

        if (PlayerPreferences.instance.LatestTutorialEnabled && TutorialManager.instance.DidPlayerSeeAtleastAlmostAllTutorials()) {
            PlayerPreferences.instance.LatestTutorialEnabled = false;
            SaveManager.instance.SavePreferences();
        }
    }

    /// <summary>
    /// Called on each map move. Special rewards from the last node are dropped, and the node
    /// counter used by early-fight scaling goes up.
    /// </summary>
    public void OnMapMovementActions() {

        CurrentSpecialRewards.Clear();

        MapNodesVisited++;
    }
    /// <summary>
    /// Moves to the next tournament level. Losses per map reset, the level comes from
    /// ProgressCheckOne, visited dots clear, lifetime progress stats update, and the map scroll and
    /// celebration run one frame later.
    /// </summary>
    public void PlayerEnteredNewMap() {      
        void UpdateProgressNumbers() {
            try {
                // Runs after the level increment, so level 1 is reached only if the check returned
                // 1.
                if (CurrentTournamentLevel == 1) {
                    return;
                }

                if (GameMode == GameMode.Traditional) {
                    if (CurrentTournamentLevel > 3) {
                        Debug.LogWarning("!!! Tournament level over 3 in traditional mode !!!");
                        return;
                    }
                    int Type = 1;
                    // Traditional mode records level 2 at index 1 and level 3 at index 3.
                    if (CurrentTournamentLevel == 3) { Type = 3; }

                    if (GameDifficulty == GameDifficulty.Easy) {
                        PlayerLifetimeStats.instance.ProgressNumbers_Easy[Type]++;
                    } else if (GameDifficulty == GameDifficulty.Normal) {
                        PlayerLifetimeStats.instance.ProgressNumbers_Normal[Type]++;
                    } else if (GameDifficulty == GameDifficulty.Hard) {
                        PlayerLifetimeStats.instance.ProgressNumbers_Hard[Type]++;
                    } else if (GameDifficulty == GameDifficulty.Master) {
                        PlayerLifetimeStats.instance.ProgressNumbers_Master[Type]++;
                    }

                } else if (GameMode == GameMode.Endless) {
                    // endless is a bit trickier to do - now shows the real level progression reached, but wouldn't make sense to include lot's of category examples for it
                    if (CurrentTournamentLevel <= 11) {
                        // Endless levels up to 11 use index level - 1. Levels 21, 31, 41 and 51
                        // use 9 + level / 10; for example, 31 uses index 12. Levels 101 and 201
                        // use indexes 15 and 16, and other levels are not recorded.
                        PlayerLifetimeStats.instance.GameStats_Endless[CurrentTournamentLevel - 1]++;
                    } else if ((CurrentTournamentLevel - 1) % 10 == 0 && CurrentTournamentLevel <= 51) {
                        PlayerLifetimeStats.instance.GameStats_Endless[9 + (CurrentTournamentLevel / 10)]++;
                    } else if (CurrentTournamentLevel == 101) {
                        PlayerLifetimeStats.instance.GameStats_Endless[15]++;
                    } else if (CurrentTournamentLevel == 201) {
                        PlayerLifetimeStats.instance.GameStats_Endless[16]++;
                    }
                }
            } catch (Exception ex) {
                Debug.LogWarning("Updating progress numbers failed: " + ex);
            }
        }

        FightsLostThisMap = 0;
        CurrentTournamentLevel = ProgressCheckOne.Verify(CurrentTournamentLevel + 1);
        VisitedMapDots.Clear();
        UpdateProgressNumbers();        
        GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.NewLevel, -1, 1f, 1.7f);

        Debug.Log("Entered new tournament level: " + CurrentTournamentLevel);
        StartCoroutine(SecondFrameNewTournametTasks());
    }

    /// <summary>
    /// Delayed a frame after the level change, then scrolls the map and celebrates the new level.
    /// </summary>
    IEnumerator SecondFrameNewTournametTasks() {
        yield return null;
        MapSceneManager.instance.ScrollMapFromTopToBottom(5f);
        MapCelebrations.instance.CelebrateNewTournamentLevel(CurrentTournamentLevel);
    }

    #region Helper functions

    /// <summary>
    /// Counts items in all four team equipment arrays, including the array of an empty team
    /// position. A null filter counts every item type.
    /// </summary>
    public int HowManyEquippedItemsTeamHas(List<ItemType> CheckOnlyTheseTypes = null) {
        int counter = 0;

        void CheckThisArray(Item[] array) {
            foreach (Item item in array) {
                if (item) {
                    if (CheckOnlyTheseTypes == null || CheckOnlyTheseTypes.Contains(item.Type)) {
                        counter++;
                    }
                }
            }
        }

        CheckThisArray(TeamMember1Equipment);
        CheckThisArray(TeamMember2Equipment);
        CheckThisArray(TeamMember3Equipment);
        CheckThisArray(TeamMember4Equipment);

        return counter;
    }

    /// <summary>
    /// True as soon as any team member has at least one perk. Roster members are not checked.
    /// </summary>
    public bool DoesSomeoneInTeamHavePerk() {
        foreach (Character c in PlayerTeam) {
            if (c && c.Perks.Count > 0) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gathers matching items from all four equipment arrays and returns one at random, or null
    /// when there is none.
    /// </summary>
    public Item GetRandomEquippedItem(List<ItemType> CheckOnlyTheseTypes = null) {
        List<Item> Options = new List<Item>();

        void CheckThisArray(Item[] array) {
            foreach (Item item in array) {
                if (item) {
                    if (CheckOnlyTheseTypes == null || CheckOnlyTheseTypes.Contains(item.Type)) {
                        Options.Add(item);
                    }
                }
            }
        }

        CheckThisArray(TeamMember1Equipment);
        CheckThisArray(TeamMember2Equipment);
        CheckThisArray(TeamMember3Equipment);
        CheckThisArray(TeamMember4Equipment);

        if (Options.Count == 0) {
            return null;
        }
        return Options[UnityEngine.Random.Range(0, Options.Count)];
    }
    /// <summary>
    /// The index is a PlayerTeam position from 0 to 3.
    /// </summary>
    public void GiveXPToTeamUnit(int index, int number) {
        PlayerTeam[index].GainXP(number);
    }
    public void GiveXPToWholeTeam(int number) {
        foreach (Character character in PlayerTeam) {
            if (character) {
                character.GainXP(number);
            }
        }
    }

    /// <summary>
    /// Returns the translated description. When the score multiplier is not 1, it appends a score
    /// line with 100 × (multiplier - 1) in place of &lt;NUMBER&gt;. Positive values get a + prefix,
    /// and negative values show their own minus sign.
    /// </summary>
    public string GetDescriptionForRunModifier(RunModifier modifier, bool IncludeScore) {

        string desc = "";
        desc = LocalizationManager.GetTranslation("RUNCHALLENGE/" + modifier.ToString() + "_desc");

        if (IncludeScore) {
            float multiplier = GetScoreMultiplierForModifier(modifier);
            if (multiplier != 1) {
                desc = desc + "\n<color=#C6C6C6><size=90%>" + LocalizationManager.GetTranslation("GENERAL/ScoreEffect").Replace("<NUMBER>", (multiplier > 1 ? "<color=#3FFF24>+" : "<color=#FF2424>") + (100 * (multiplier - 1)).ToString()) + "</size></color></color>";
            }
        }
        return desc;
    }

    /// <summary>
    /// Modifiers not listed fall into the default of 1.0, so they leave the score unchanged.
    /// </summary>
    public float GetScoreMultiplierForModifier(RunModifier modifier) {
        switch (modifier) {
            case RunModifier.SmallTeam:
                return 1.1f;
            case RunModifier.ShortTournament:
                return 1.0f;
            case RunModifier.LongTournament:
                return 1.0f;
            case RunModifier.PermanentDeath:
                return 1.2f;
            case RunModifier.NoRaceRestrictions:
                return 1.0f;
            case RunModifier.MoreSpecialRules:
                return 1.0f;
            case RunModifier.MoreObjects:
                return 1.0f;
            case RunModifier.SpawnWithRandomPerk:
                return 1.0f;
            case RunModifier.MeleeDebuffs:
                return 1.0f;
            case RunModifier.HighKBEnemies:
                return 1.2f;
            case RunModifier.SmartEnemies:
                return 1.1f;
            case RunModifier.SpawnWithVisionaryPerk:
                return 1.0f;
            case RunModifier.StartWithBeast:
                return 0.8f;
            default:
                return 1.0f;
        }
    }

    /// <summary>
    /// Multiplies every active modifier. Example: SmallTeam and PermanentDeath give 1.1 × 1.2 =
    /// 1.32.
    /// </summary>
    public float GetTotalScoreMultiplierForModifiers() {

        float multiplier = 1;
        foreach (RunModifier modifier in ActiveRunModifiers) {
            multiplier *= GetScoreMultiplierForModifier(modifier);
        }

        return multiplier;
    }

    /// <summary>
    /// Rebuilds the list from glory level 1 upward, so effects granted at several levels, such as
    /// RecoverLessHP at 3 and 9, appear once per level.
    /// </summary>
    public void PopulateActivateGloryLevelEffects() {
        ActiveGloryLevelEffects.Clear();
        for (int i = 1; i <= GloryLevel; i++) {
            List<AdditionalGloryEffect> effects = GetNewGloryEffectsForLevel(i);
            foreach (AdditionalGloryEffect effect in effects) {
                ActiveGloryLevelEffects.Add(effect);
            }
        }
    }

    /// <summary>
    /// Returns only the effects first granted at exactly this level. Levels 2 to 15 grant effects,
    /// and any other level returns an empty list.
    /// </summary>
    public List<AdditionalGloryEffect> GetNewGloryEffectsForLevel(int GloryLevel) {
        List<AdditionalGloryEffect> givenEffects = new List<AdditionalGloryEffect>();
        if (GloryLevel == 2) {
            givenEffects.Add(AdditionalGloryEffect.BetterAI);
        }
        if (GloryLevel == 3) {
            givenEffects.Add(AdditionalGloryEffect.RecoverLessHP);
            givenEffects.Add(AdditionalGloryEffect.HealingPotionsInShops);
        }
        if (GloryLevel == 4) {
            givenEffects.Add(AdditionalGloryEffect.BetterElites);
        }
        if (GloryLevel == 5) {
            givenEffects.Add(AdditionalGloryEffect.EnemiesGetPerk);
        }
        if (GloryLevel == 6) {
            givenEffects.Add(AdditionalGloryEffect.BetterBosses);
        }
        if (GloryLevel == 7) {
            givenEffects.Add(AdditionalGloryEffect.MoreBeasts);
        }
        if (GloryLevel == 8) {
            givenEffects.Add(AdditionalGloryEffect.TougherEnemies);
        }
        if (GloryLevel == 9) {
            givenEffects.Add(AdditionalGloryEffect.RecoverLessHP);
        }
        if (GloryLevel == 10) {
            givenEffects.Add(AdditionalGloryEffect.TougherEnemies);
            givenEffects.Add(AdditionalGloryEffect.MoreBeasts);
        }
        if (GloryLevel == 11) {
            givenEffects.Add(AdditionalGloryEffect.FatalKnockouts);
        }
        if (GloryLevel == 12) {
            givenEffects.Add(AdditionalGloryEffect.EnemiesBuffed);
        }
        if (GloryLevel == 13) {
            givenEffects.Add(AdditionalGloryEffect.TeamDebuffed);
        }
        if (GloryLevel == 14) {
            givenEffects.Add(AdditionalGloryEffect.NoLosses);
        }
        if (GloryLevel == 15) {
            givenEffects.Add(AdditionalGloryEffect.NoDeaths);
        }
        return givenEffects;
    }
    /// <summary>
    /// For RecoverLessHP the number shown depends on the level: below 6 it uses the first reduced
    /// percentage, at 6 or above the second. Glory levels 3 and 9 therefore show different values.
    /// </summary>
    public List<string> GetTextForGloryLevelDescription(int level) {
        List<string> texts = new List<string>();

        List<AdditionalGloryEffect> givenEffects = GetNewGloryEffectsForLevel(level);
        foreach (AdditionalGloryEffect effect in givenEffects) {
            string t = LocalizationManager.GetTranslation("GLORYLEVEL/" + effect.ToString());
            if (effect == AdditionalGloryEffect.RecoverLessHP) {
                if (level < 6) {
                    t = t.Replace("<NUMBER>", GlobalVariables.FirstReducedFightHPRecoveryPercent.ToString());
                } else {
                    t = t.Replace("<NUMBER>", GlobalVariables.SecondReducedFightHPRecoveryPercent.ToString());
                }
            }
            texts.Add(t);
        }

        return texts;
    }


    /// <summary>
    /// Writes a fixed value into element 4 of the team member's color settings.
    /// </summary>
    public void DebugTest(int ind) {
        PlayerTeam[ind].ThisCharacterColorSettings[4] = 5;
    }

    /// <summary>
    /// A positive value overrides the progression value until it is set back to 0 or below.
    /// </summary>
    public void AdjustDebugValue(float f) {
        DEBUGSliderValue = f;
    }

    public void AdjustDebugValue_TooltipDelay(float f) {
        PlayerPreferences.instance.DelayForBattlefieldTooltips = f;
    }

    /// <summary>
    /// TryParse writes 0 when the text is not a number, so bad input selects battle map 0.
    /// </summary>
    public void DebugSetMap() {
        string debugvalue = DebugInput.text;
        int debugint = -1;
        Int32.TryParse(debugvalue, out debugint);
        CurrentBattleMap = debugint;
    }

    public void Demo_ReturnToMainMenuPromo() {
        // Don't save the run. Attempt to prevent issues with claiming a refund
        SaveManager.instance.DeleteCurrentRunSave();

        AudioManager.instance.PlayEffect("Demo_EnterMenu");

        // A failure in the tutorial preference update is swallowed, so returning to the menu still
        // goes ahead.
        try {
            if (PlayerPreferences.instance.LatestTutorialEnabled && TutorialManager.instance.DidPlayerSeeAtleastAlmostAllTutorials()) {
                PlayerPreferences.instance.LatestTutorialEnabled = false;
                SaveManager.instance.SavePreferences();
            }
        } catch {
           
        }

        EnterMainMenu();
    }

    /// <summary>
    /// Overwrites inventory slot 1 with an instantiated copy of slot 0.
    /// </summary>
    public void DebugDuplicateFirstInvItem() {
        PlayerInventory[1] = Instantiate(PlayerInventory[0]);
    }

    /// <summary>
    /// Logs every GameObject that has a TextMeshProUGUI but no Localize component, with up to two
    /// parent names as its path. Example: a label under a button inside a panel is logged as "Label
    /// (Panel/Button)".
    /// </summary>
    public void Debug_FindObjectsWithoutLocalization() {
        GameObject[] objects = FindObjectsOfType<GameObject>();
        foreach (GameObject g in objects) {
            TextMeshProUGUI t = g.GetComponent<TextMeshProUGUI>();
            Localize l = g.GetComponent<Localize>();
            if (t != null && l == null) {                
                Transform mypar = g.transform.parent;
                string path = "";
                if (mypar != null) {
                    path += mypar.name;
                    mypar = mypar.parent;
                    if (mypar != null) {
                        path = mypar.name + "/" + path;
                    }
                }

                Debug.Log(g.name + " (" + path + ")");
            }
        }
    }

    #endregion
}
