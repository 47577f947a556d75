/*
 * Persists three groups of data through the ES3 API: the current run, a lifetime player profile
 * and player preferences. Each group has a save method that writes its values under string keys
 * and a load method that reads the same keys back into singletons such as ProgressManager,
 * PlayerProfile and PlayerPreferences. Loading a run takes two steps. LoadGame reads the shared
 * run state at once and can request the Map scene. The SecondFrameLoadTasks coroutine then waits
 * for that scene and restores the data for the current map node type, and LoadingOngoing stays
 * true across both steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton MonoBehaviour whose public methods are the entry points for saving and loading.
/// SaveGame, SaveProfile and SavePreferences each return at once when SavingEnabled is false, and
/// the profile methods also return in demo mode. The load methods do not check SavingEnabled.
/// </summary>
public class SaveManager : MonoBehaviour
{
    //bool variables
    public bool SavingEnabled;
    /// <summary>
    /// True from the start of LoadGame until SecondFrameLoadTasks finishes or the load fails. Other systems read it
    /// to avoid acting on half-loaded state.
    /// </summary>
    public bool LoadingOngoing;

    /// <summary>
    /// Set by the first SaveManager to run Awake. Later duplicates are destroyed before they can
    /// overwrite it.
    /// </summary>
    public static SaveManager instance;

    /// <summary>
    /// Holds the skill list that LoadGame reads before any other key. It stays filled until
    /// SecondFrameLoadTasks clears it after the node-specific restore.
    /// </summary>
    private List<Skill> SkillTempListForLoading = new List<Skill>();
    /// <summary>
    /// Shared buffer that holds either the shop's item stock or the fight's preset item rewards,
    /// depending on the saved node type. LoadGame fills it, and it is emptied at the end of
    /// SecondFrameLoadTasks after its contents are handed on.
    /// </summary>
    private List<Item> ItemTempListForLoading = new List<Item>();
    /// <summary>
    /// Second item buffer, filled only for fight nodes, with the extra-challenge preset item
    /// rewards.
    /// </summary>
    private List<Item> ItemTempList2ForLoading = new List<Item>();
    /// <summary>
    /// Character buffer, filled only for shop nodes, with the unbought recruits that are later
    /// passed to ShopManager.LoadShop.
    /// </summary>
    private List<Character> CharacterTempListForLoading = new List<Character>();

    private void Awake()
    {
        // A second SaveManager destroys its whole GameObject, with every component on it, and
        // returns before the assignment below, so instance keeps pointing at the first one.
        if(instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    #region game save

    //checks if file exists and also checks it it's a demo mode or actual game file, return true if correct file
    public bool DoesSaveFileExist()
    {
        // These settings are used only for the existence check. The CacheFile and Load calls that
        // follow use their own default settings.
        var settings = new ES3Settings(ES3.EncryptionType.AES, "");
        settings.location = ES3.Location.File;

        // A missing file returns false straight away, without caching or reading anything.
        if(ES3.FileExists("Data.es3", settings) == true)
        {
            // Caches the default file so that the Demo flag written by SaveGame can be read.
            ES3.CacheFile();

            // A save from the demo build is refused by the full build, and the other way round.
            // The stored Demo flag must equal GlobalVariables.DemoMode, or the method reports that
            // no usable save exists.
            if(ES3.Load<bool>("Demo") != GlobalVariables.DemoMode)
            {
                return false;
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Deletes Data.es3 with the same location settings that DoesSaveFileExist uses, so that check
    /// returns false afterwards.
    /// </summary>
    public void DeleteCurrentRunSave()
    {
        var settings = new ES3Settings(ES3.EncryptionType.AES, "");
        settings.location = ES3.Location.File;

        ES3.DeleteFile("Data.es3", settings);
    }

    /// <summary>
    /// Reads the run state into ProgressManager and related singletons, then starts
    /// SecondFrameLoadTasks for the node-specific work. Pass ReloadScene as false only when the Map
    /// scene is already active or another caller will load it: the coroutine waits for an active
    /// scene named Map, and until then LoadingOngoing stays true.
    /// </summary>
    public void LoadGame(bool ReloadScene = true)
    {
        try
        {
            LoadingOngoing = true; //to stop other things from running at the same time as load

            // Caches the default file once before any of the keys are read. SaveGame ends with
            // StoreCachedFile, so both sides work through the cache.
            ES3.CacheFile();

            // Read before any character or item key. SaveGame writes this same list first, built
            // by GetAllInstancedSkills.
            SkillTempListForLoading = ES3.Load<List<Skill>>("SkillTempListForLoading"); //list with skills already created for this save, assigning it to this instance of the script means skills that appear multiple times will be the same

            //progressmanager load
            ProgressManager.instance.MapSeed = ES3.Load<int>("MapSeed");
            // Apart from GameDuration here and CurrentRerollCost later, the keys are read with no
            // default. A key missing from the file makes Load throw, and the catch then ends the
            // whole load.
            ProgressManager.instance.VisitedMapDots = ES3.Load<List<int>>("VisitedMapDots");
            ProgressManager.instance.PlayerTeamName = ES3.Load<string>("PlayerTeamName");
            ProgressManager.instance.PlayerTeam = ES3.Load<Character[]>("PlayerTeam");
            ProgressManager.instance.PlayerRoster = ES3.Load<Character[]>("PlayerRoster");
            ProgressManager.instance.PlayerInventory = ES3.Load<Item[]>("PlayerInventory");
            ProgressManager.instance.TeamMember1Equipment = ES3.Load<Item[]>("TeamMember1Equipment");
            ProgressManager.instance.TeamMember2Equipment = ES3.Load<Item[]>("TeamMember2Equipment");
            ProgressManager.instance.TeamMember3Equipment = ES3.Load<Item[]>("TeamMember3Equipment");
            ProgressManager.instance.TeamMember4Equipment = ES3.Load<Item[]>("TeamMember4Equipment");
            ProgressManager.instance.PlayerTotalGold = ES3.Load<int>("PlayerTotalGold");
            ProgressManager.instance.CurrentTournamentLevel = ES3.Load<int>("CurrentTournamentLevel");
            ProgressManager.instance.MapMovementStepsLeft = ES3.Load<int>("MapMovementStepsLeft");
            ProgressManager.instance.CompletedEvents = ES3.Load<List<int>>("CompletedEvents");
            ProgressManager.instance.UnlockedEvents = ES3.Load<List<int>>("UnlockedEvents");
            ProgressManager.instance.CurrentBattleMap = ES3.Load<int>("CurrentBattleMap");
            // Decides both node switches: the one below in this method and the one in
            // SecondFrameLoadTasks. It must be assigned before either switch runs.
            ProgressManager.instance.CurrentMapNodeType = ES3.Load<MapDotType>("CurrentMapNodeType");
            ProgressManager.instance.CurrentFightChestLevel = ES3.Load<int>("CurrentFightChestLevel");
            ProgressManager.instance.CurrentFightSpecialRules = ES3.Load<List<SpecialRule>>("CurrentFightSpecialRules");
            ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow = ES3.Load<int>("NumberOfRewardDiscoverOptionsToShow");
            ProgressManager.instance.EnemyTeamName = ES3.Load<string>("EnemyTeamName");
            // For fight nodes this list is walked again in BattlePreviewLoadProcedure, where each
            // enemy's challenge modifiers are cleared.
            ProgressManager.instance.EnemyTeam = ES3.Load<List<Character>>("EnemyTeam");
            ProgressManager.instance.ExtraEnemyUnitsFromChallenge = ES3.Load<List<Character>>("ExtraEnemyUnitsFromChallenge");
            // Loaded as plain arrays. For fight nodes, ConnectEnemyItemArraysToEnemyUnits links
            // them to the enemy characters only after the Map scene is active.
            ProgressManager.instance.EnemyEquipmentArrays = ES3.Load<List<Item[]>>("EnemyEquipmentArrays");
            ProgressManager.instance.NumberOfMapsThisRun = ES3.Load<int>("NumberOfMapsThisRun");
            ProgressManager.instance.GameMode = ES3.Load<GameMode>("GameMode");
            ProgressManager.instance.GameDifficulty = ES3.Load<GameDifficulty>("GameDifficulty");
            // LoadPreferences uses the same fallback of 2 for LatestDurationSetting.
            ProgressManager.instance.GameDuration = ES3.Load<int>("GameDuration", 2); //default is medium
            ProgressManager.instance.GloryLevel = ES3.Load<int>("GloryLevel");
            ProgressManager.instance.ActiveGloryLevelEffects = ES3.Load<List<AdditionalGloryEffect>>("ActiveGloryLevelEffects");
            ProgressManager.instance.ActiveRunModifiers = ES3.Load<List<RunModifier>>("ActiveRunModifiers");
            ProgressManager.instance.PlayerCurrentScore = ES3.Load<int>("PlayerCurrentScore");
            ProgressManager.instance.FightsWon = ES3.Load<int>("FightsWon");
            ProgressManager.instance.FightsTied = ES3.Load<int>("FightsTied");
            ProgressManager.instance.FightsLost = ES3.Load<int>("FightsLost");
            ProgressManager.instance.FightsLostThisMap = ES3.Load<int>("FightsLostThisMap");
            ProgressManager.instance.BossesFought = ES3.Load<List<int>>("BossesFought");
            ProgressManager.instance.TotalKnockouts = ES3.Load<int>("TotalKnockouts");
            ProgressManager.instance.TotalDamageDealt = ES3.Load<int>("TotalDamageDealt");
            ProgressManager.instance.CharactersRecruited = ES3.Load<int>("CharactersRecruited");
            ProgressManager.instance.ItemsBought = ES3.Load<int>("ItemsBought");
            ProgressManager.instance.MapNodesVisited = ES3.Load<int>("MapNodesVisited");
            ProgressManager.instance.GoldCollected = ES3.Load<int>("GoldCollected");
            ProgressManager.instance.GoldSpent = ES3.Load<int>("GoldSpent");
            // The field NextFightEffects is stored under the key NextFightDisadvantages on both
            // the save and the load side. Changing the key on one side only would make this Load
            // throw for every existing save.
            ProgressManager.instance.NextFightEffects = ES3.Load<List<FightStartEffect>>("NextFightDisadvantages");
            ProgressManager.instance.StartingRace = ES3.Load<int>("StartingRace");
            ProgressManager.instance.ExtraBeastCounter = ES3.Load<int>("ExtraBeastCounter");
            ProgressManager.instance.CautiousStart = ES3.Load<bool>("CautiousStart");
            ProgressManager.instance.PlayerUnitsHaveNotBeenKnockedOut = ES3.Load<bool>("PlayerUnitsHaveNotBeenKnockedOut");
            ProgressManager.instance.BonusEffectActiveForReachingFistBossInPreviousRun = ES3.Load<bool>("BonusEffectActiveForReachingFistBossInPreviousRun");

            //tutorial manager load
            TutorialManager.instance.SeenTutorials = ES3.Load<List<int>>("SeenTutorials");

            //load node type specific stuff that wasn't loaded into some instances above yet

            switch (ProgressManager.instance.CurrentMapNodeType)
            {
                // Only Shop and the three fight node kinds read extra keys here. Event and
                // Treasure data, and the rest of the fight data, are read in SecondFrameLoadTasks
                // once the Map scene is active. Any other node type reads nothing extra.
                case MapDotType.Shop:
                    TempLoadShopDetails();
                    break;
                case MapDotType.Fight:
                    TempLoadFightDetails();
                    break;
                case MapDotType.EliteFight:
                    TempLoadFightDetails();
                    break;
                case MapDotType.BossFight:
                    TempLoadFightDetails();
                    break;
            }

            // The shop stock goes into the shared buffers rather than straight into ShopManager.
            // ShopLoadProcedure passes the buffers on after the scene is ready.
            void TempLoadShopDetails()
            {
                ItemTempListForLoading = ES3.Load<List<Item>>("ShopItems");
                CharacterTempListForLoading = ES3.Load<List<Character>>("ShopCharacters");
            }

            // The item rewards are buffered for BattlePreviewLoadProcedure. The fight modifiers
            // are assigned directly to ProgressManager.
            void TempLoadFightDetails()
            {
                ItemTempListForLoading = ES3.Load<List<Item>>("PresetItemRewards");
                ItemTempList2ForLoading = ES3.Load<List<Item>>("ExtraChallenge_PresetItemRewards");

                ProgressManager.instance.CurrentFightObjectScenario = ES3.Load<ObjectStartupScenario>("CurrentFightObjectScenario");
                ProgressManager.instance.ObjectStartupSeverityMultiplier = ES3.Load<float>("ObjectStartupSeverityMultiplier");
                ProgressManager.instance.CurrentFightRewardMultiplier = ES3.Load<float>("CurrentFightRewardMultiplier");
                ProgressManager.instance.CurrentFightEnemyBonusToMainStats = ES3.Load<int>("CurrentFightEnemyBonusToMainStats");
                ProgressManager.instance.CurrentFightEnemyBonusUnits = ES3.Load<int>("CurrentFightEnemyBonusUnits");
                ProgressManager.instance.CurrentFightSpecificExtraUnits = ES3.Load<List<Character>>("CurrentFightSpecificExtraUnits");
            }

            //load
            if (ReloadScene)
            {
                // The data above is already held on the singletons when the scene change is
                // requested. The coroutine started next does no scene work until Map is active.
                SceneTransitionVisuals.instance.ChangeScene("Map", false);
            }

            // Runs on this MonoBehaviour, so destroying or deactivating this GameObject stops it
            // early. LoadingOngoing is cleared only near the end of the coroutine.
            StartCoroutine(SecondFrameLoadTasks());

            
        }
        catch (Exception e)
        {
            // Reached by any failed Load or missing singleton. The flag is cleared so other
            // systems are not held back, the coroutine never starts, and any values assigned
            // before the failure stay in place.
            LoadingOngoing = false;
            Debug.LogWarning("!!! WARNING !!! UNABLE TO LOAD GAME: " + e);
            LogWriter.instance.AddToLog("!!! WARNING !!! UNABLE TO LOAD GAME: " + e, true);
        }
    }

    /// <summary>
    /// Second half of LoadGame. After one frame it waits for the Map scene, then restores what
    /// needs that scene: equipment effects, the battle preview, the shop, an open event or treasure
    /// window, and the gold counter. It then empties the buffers, waits three more frames, clears
    /// LoadingOngoing and logs a summary of the loaded run.
    /// </summary>
    IEnumerator SecondFrameLoadTasks()
    {
        yield return null; //wait for 1 frame between loading data and doing adjustments when players opens save

        // Checks the active scene name once per frame. The loop has no timeout, so it ends only
        // when the active scene is named Map.
        while (true) //wait for map to be loaded
        {
            if (SceneManager.GetActiveScene().name == "Map")
            {
                break;
            }

            yield return null;
        }

        yield return null; //wait 1 extra frame to give assets some time to load

        // Runs for every node type, before the node switch.
        ProgressManager.instance.RecheckPlayerTeamEquipmentEffects(); //load updated scriptableobject references

        // Matches the switch in SaveGame. A node type without a case here restores nothing beyond
        // the shared run state read in LoadGame.
        switch (ProgressManager.instance.CurrentMapNodeType)
        {
            case MapDotType.Fight:
                BattlePreviewLoadProcedure();
                break;
            case MapDotType.EliteFight:
                BattlePreviewLoadProcedure();
                break;
            case MapDotType.BossFight:
                BattlePreviewLoadProcedure();
                break;
            case MapDotType.Shop:
                ShopLoadProcedure();
                break;
            case MapDotType.Event:
                EventLoadProcedure();
                break;
            case MapDotType.Treasure:
                TreasureNodeLoadProcedure();
                break;
        }
        // Local function that captures this instance, so it can read the item buffers. It restores
        // the reward preview and the challenge data for Fight, EliteFight and BossFight nodes.
        void BattlePreviewLoadProcedure()
        {
            // Copies into the manager's existing list instead of assigning the buffer itself. The
            // Clear of ItemTempListForLoading further down therefore empties only the buffer and
            // leaves the rewards in place.
            BattlePreviewManager.instance.PresetItemRewards.Clear();
            BattlePreviewManager.instance.PresetItemRewards.AddRange(ItemTempListForLoading);
            // The character rewards and the values below are read from the cache only here, after
            // the scene change, not in LoadGame.
            BattlePreviewManager.instance.PresetCharacterRewards = ES3.Load<List<Character>>("PresetCharacterRewards");
            BattlePreviewManager.instance.GoldRewardAmount = ES3.Load<int>("GoldRewardAmount");
            BattlePreviewManager.instance.ExtraChallengeValue = ES3.Load<int>("ExtraChallengeValue");
            BattlePreviewManager.instance.CurrentChallenge = ES3.Load<BattleChallengeType>("CurrentChallenge");
            BattlePreviewManager.instance.ExtraChallengeGoldRewardAmount = ES3.Load<int>("ExtraChallengeGoldRewardAmount");
            // Uses the same copy pattern for the extra-challenge item rewards taken from
            // ItemTempList2ForLoading.
            BattlePreviewManager.instance.ExtraChallenge_PresetItemRewards.Clear();
            BattlePreviewManager.instance.ExtraChallenge_PresetItemRewards.AddRange(ItemTempList2ForLoading);
            BattlePreviewManager.instance.ExtraChallenge_PresetCharacterRewards = ES3.Load<List<Character>>("ExtraChallengeCharacterRewards");
            ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards = ES3.Load<List<RewardDetails>>("CurrentBattle_ExtraChallenge_DiscoveryRewards"); //make sure these are loaded before discover (loading ongoing is false, but loading discover option doesn't trigger right away, so we should be okay)

            //making sure the stat modifications that don't get saved are added again
            foreach (Character c in ProgressManager.instance.EnemyTeam)
            {
                // Clears the challenge modifiers on each enemy's four main stats.
                // UpdateSecondaryStats then runs after all four clears, so it works from the
                // cleared stats.
                c.STR.ClearChallengeModifiers();
                c.AGI.ClearChallengeModifiers();
                c.WIS.ClearChallengeModifiers();
                c.VIT.ClearChallengeModifiers();
                c.UpdateSecondaryStats();
            }

            // Called only after every preview field and every enemy stat above has been set.
            BattlePreviewManager.instance.VisualizeCurrentFightDetails();

            ProgressManager.instance.ConnectEnemyItemArraysToEnemyUnits();
        }

        // Declared static, so it can use only the singletons and ES3, not this instance's buffers.
        // An active event id of 0 reopens no event window; any other id is shown again with the
        // active flag set.
        static void EventLoadProcedure()
        {
            ProgressManager.instance.CurrentEventNode_ActiveEvent = ES3.Load<int>("CurrentEventNode_ActiveEvent");

            if(ProgressManager.instance.CurrentEventNode_ActiveEvent != 0)
            {
                MapEventManager.instance.ShowEvent(ProgressManager.instance.CurrentEventNode_ActiveEvent, true); //bool for if this is active event or not
            }

        }

        // The reroll cost falls back to 0 when its key is missing. Any reference that LoadShop
        // keeps to the two buffers will see them emptied when they are cleared below.
        void ShopLoadProcedure()
        {
            ShopManager.instance.CurrentRerollCost = ES3.Load<int>("CurrentRerollCost", 0);
            ShopManager.instance.CurrentShopWares = ES3.Load<List<ShopWareTypes>>("CurrentShopWares");

            // Holds one count per entry in CurrentShopWares, in the same order. Each count tells
            // how many entries of the flattened item or character list belong to that ware type.
            List<int> WareCounts = ES3.Load<List<int>>("WareCounts");

            ShopManager.instance.LoadShop(ProgressManager.instance.CurrentMapNodeType, ItemTempListForLoading, CharacterTempListForLoading, WareCounts);

        }

        // Also static. If the node was already looted, the two values are restored and no window
        // opens.
        static void TreasureNodeLoadProcedure()
        {
            TreasureChest.instance.DiscoverItemSets = ES3.Load<List<List<Item>>>("DiscoverItemSets");
            ProgressManager.instance.CurrentTreasureNode_NotYetLooted = ES3.Load<bool>("CurrentTreasureNode_NotYetLooted");

            if (ProgressManager.instance.CurrentTreasureNode_NotYetLooted)
            {
                MapTreasureSection.instance.OpenMapSceneTreasureWindow(); //triggered here becaues this one loads and returns values, until then values in TreasureChest will be empty
            }
        }

        // Runs after the node switch, whichever case matched.
        PlayerProgressUI.instance.UpdateGoldCounter(); //make sure it has the correct count

        // Empties the four buffers after every consumer above has run. A consumer that kept a
        // reference to a buffer instead of copying it would see that buffer emptied here.
        SkillTempListForLoading.Clear();
        ItemTempListForLoading.Clear();
        ItemTempList2ForLoading.Clear();
        CharacterTempListForLoading.Clear();

        yield return null; //needs 1 frame extra for discover rewards to load (they do not load at the set node point, but instead "after a frame") Def not my favorite way to do it, but works for now
        yield return null; //a frame extra to be safe
        yield return null; //a frame extra to be safe

        LoadingOngoing = false; //done, set to false. A bit awkward place to put it since it is done before this co routine ends, but should work fine.

        //level up glow
        PlayerProgressUI.instance.CheckIfLevelUpGlowShouldBeShown();

        // Builds a one-line summary separated by spaces: mode, difficulty, glory level, number of
        // run modifiers, cautious start and starting race, then, after "#L:", tournament level,
        // nodes visited and node type. For example, mode 1, difficulty 2, glory 3, two modifiers,
        // CautiousStart true, race 4, level 5, 17 nodes and node type 3 give "1 2 3 2 True 4 #L: 5
        // 17 3".
        string LoadedGameString = ((int)ProgressManager.instance.GameMode).ToString() + " " +
        (int)ProgressManager.instance.GameDifficulty + " " + ProgressManager.instance.GloryLevel.ToString() + " " + ProgressManager.instance.ActiveRunModifiers.Count.ToString() + " " + ProgressManager.instance.CautiousStart.ToString() + " " + ProgressManager.instance.StartingRace.ToString() +
            " #L: " + ProgressManager.instance.CurrentTournamentLevel.ToString() + " " + ProgressManager.instance.MapNodesVisited.ToString() + " " + ((int)ProgressManager.instance.CurrentMapNodeType).ToString();
        Debug.Log("Loaded game: " + LoadedGameString);
        // The same summary string is handed to LogWriter as the latest run details.
        LogWriter.instance.UpdateLatestRunDetails(LoadedGameString);
    }

    //------------------------------------------

    public IEnumerator SaveWithDelay() //to make sure no info changes messes with save by delaying for a few frames
    {
        // Checks once per frame until the Map scene is active, then waits one more frame, so
        // SaveGame runs only while Map is active. If Map never becomes active, no save happens,
        // and the method only moves forward when it is run as a coroutine.
        while (true)
        {
            if (SceneManager.GetActiveScene().name == "Map")
            {
                break;
            }

            yield return null;
        }

        yield return null;

        SaveGame();
    }

    /// <summary>
    /// Writes the whole run in order: the skill list, the version and demo flags, the
    /// ProgressManager values, the seen tutorials, the node-specific block chosen by
    /// CurrentMapNodeType, and finally StoreCachedFile. An exception is logged and stops every
    /// write after it.
    /// </summary>
    public void SaveGame()
    {
        if (SavingEnabled == false)
        {
            return;
        }

        // Skipped while GameJustEnded is set. A save requested at that point leaves the existing
        // file as it is.
        if (ProgressManager.instance.GameJustEnded == true)
        {
            return;
        }

        try
        {
            // The default file is deleted before any write. Keys from an earlier node type, such
            // as shop stock after the player has moved to a fight, therefore do not carry over
            // into the new save.
            ES3.DeleteFile();

            // Written first because LoadGame reads it first. The list is built by
            // GetAllInstancedSkills below.
            ES3.Save<List<Skill>>("SkillTempListForLoading", GetAllInstancedSkills());

            ES3.Save<int>("GameVersion", GlobalVariables.CurrentVersion);
            // DoesSaveFileExist compares this value with GlobalVariables.DemoMode.
            ES3.Save<bool>("Demo", GlobalVariables.DemoMode);
            ES3.Save<int>("MapSeed", ProgressManager.instance.MapSeed);
            ES3.Save<List<int>>("VisitedMapDots", ProgressManager.instance.VisitedMapDots);
            ES3.Save<string>("PlayerTeamName", ProgressManager.instance.PlayerTeamName);
            ES3.Save<Character[]>("PlayerTeam", ProgressManager.instance.PlayerTeam);
            ES3.Save<Character[]>("PlayerRoster", ProgressManager.instance.PlayerRoster);
            ES3.Save<Item[]>("PlayerInventory", ProgressManager.instance.PlayerInventory);
            ES3.Save<Item[]>("TeamMember1Equipment", ProgressManager.instance.TeamMember1Equipment);
            ES3.Save<Item[]>("TeamMember2Equipment", ProgressManager.instance.TeamMember2Equipment);
            ES3.Save<Item[]>("TeamMember3Equipment", ProgressManager.instance.TeamMember3Equipment);
            ES3.Save<Item[]>("TeamMember4Equipment", ProgressManager.instance.TeamMember4Equipment);
            ES3.Save<int>("PlayerTotalGold", ProgressManager.instance.PlayerTotalGold);
            ES3.Save<int>("CurrentTournamentLevel", ProgressManager.instance.CurrentTournamentLevel);
            ES3.Save<int>("MapMovementStepsLeft", ProgressManager.instance.MapMovementStepsLeft);
            ES3.Save<List<int>>("CompletedEvents", ProgressManager.instance.CompletedEvents);
            ES3.Save<List<int>>("UnlockedEvents", ProgressManager.instance.UnlockedEvents);
            ES3.Save<int>("CurrentBattleMap", ProgressManager.instance.CurrentBattleMap);
            // Decides which node branch both this method and LoadGame take.
            ES3.Save<MapDotType>("CurrentMapNodeType", ProgressManager.instance.CurrentMapNodeType);
            ES3.Save<int>("CurrentFightChestLevel", ProgressManager.instance.CurrentFightChestLevel);
            ES3.Save<List<SpecialRule>>("CurrentFightSpecialRules", ProgressManager.instance.CurrentFightSpecialRules);
            ES3.Save<int>("NumberOfRewardDiscoverOptionsToShow", ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow);
            ES3.Save<string>("EnemyTeamName", ProgressManager.instance.EnemyTeamName);
            ES3.Save<List<Character>>("EnemyTeam", ProgressManager.instance.EnemyTeam);
            ES3.Save<List<Character>>("ExtraEnemyUnitsFromChallenge", ProgressManager.instance.ExtraEnemyUnitsFromChallenge);
            ES3.Save<List<Item[]>>("EnemyEquipmentArrays", ProgressManager.instance.EnemyEquipmentArrays);
            ES3.Save<int>("NumberOfMapsThisRun", ProgressManager.instance.NumberOfMapsThisRun);
            ES3.Save<GameMode>("GameMode", ProgressManager.instance.GameMode);
            ES3.Save<GameDifficulty>("GameDifficulty", ProgressManager.instance.GameDifficulty);
            ES3.Save<int>("GameDuration", ProgressManager.instance.GameDuration);
            ES3.Save<int>("GloryLevel", ProgressManager.instance.GloryLevel);
            ES3.Save<List<AdditionalGloryEffect>>("ActiveGloryLevelEffects", ProgressManager.instance.ActiveGloryLevelEffects);
            ES3.Save<List<RunModifier>>("ActiveRunModifiers", ProgressManager.instance.ActiveRunModifiers);
            ES3.Save<int>("PlayerCurrentScore", ProgressManager.instance.PlayerCurrentScore);
            ES3.Save<int>("FightsWon", ProgressManager.instance.FightsWon);
            ES3.Save<int>("FightsLost", ProgressManager.instance.FightsLost);
            ES3.Save<int>("FightsTied", ProgressManager.instance.FightsTied);
            ES3.Save<int>("FightsLostThisMap", ProgressManager.instance.FightsLostThisMap);
            ES3.Save<List<int>>("BossesFought", ProgressManager.instance.BossesFought);
            ES3.Save<int>("TotalKnockouts", ProgressManager.instance.TotalKnockouts);
            ES3.Save<int>("TotalDamageDealt", ProgressManager.instance.TotalDamageDealt);
            ES3.Save<int>("CharactersRecruited", ProgressManager.instance.CharactersRecruited);
            ES3.Save<int>("ItemsBought", ProgressManager.instance.ItemsBought);
            ES3.Save<int>("MapNodesVisited", ProgressManager.instance.MapNodesVisited);
            ES3.Save<int>("GoldCollected", ProgressManager.instance.GoldCollected);
            ES3.Save<int>("GoldSpent", ProgressManager.instance.GoldSpent);
            ES3.Save<List<FightStartEffect>>("NextFightDisadvantages", ProgressManager.instance.NextFightEffects);
            ES3.Save<int>("StartingRace", ProgressManager.instance.StartingRace);
            ES3.Save<int>("ExtraBeastCounter", ProgressManager.instance.ExtraBeastCounter);
            ES3.Save<bool>("CautiousStart", ProgressManager.instance.CautiousStart);
            ES3.Save<bool>("PlayerUnitsHaveNotBeenKnockedOut", ProgressManager.instance.PlayerUnitsHaveNotBeenKnockedOut);
            ES3.Save<bool>("BonusEffectActiveForReachingFistBossInPreviousRun", ProgressManager.instance.BonusEffectActiveForReachingFistBossInPreviousRun);

            //tutorial manager save
            ES3.Save<List<int>>("SeenTutorials", TutorialManager.instance.SeenTutorials);

            //save extra stuff about current map node

            switch (ProgressManager.instance.CurrentMapNodeType)
            {
                // Event nodes save only the active event id. The fight kinds, Shop and Treasure
                // each save their own block. Any other node type writes nothing extra.
                case MapDotType.Fight:
                    SaveFightDetails();
                    break;
                case MapDotType.EliteFight:
                    SaveFightDetails();
                    break;
                case MapDotType.BossFight:
                    SaveFightDetails();
                    break;
                case MapDotType.Event:
                    SaveEventNodeDetails();
                    break;
                case MapDotType.Shop:
                    SaveShopDetails(ProgressManager.instance.CurrentMapNodeType);
                    break;
                case MapDotType.Treasure:
                    SaveTreasureNodeDetails();
                    break;
            }

            // Collects the skills reachable from the run: the racial skill and skill list of each
            // non-null character in the team, roster, enemy team, extra enemy units, shop recruits
            // and preset character rewards, plus the GivesSkill of each non-null item in
            // equipment, inventory, rewards, shop slots and treasure sets. Duplicates are not
            // removed, so a skill reached from two places is added twice.
            List<Skill> GetAllInstancedSkills()
            {
                List<Skill> SkillsToBeSaved = new List<Skill>();

                // Null entries are skipped, so fixed-size arrays with empty positions add nothing
                // for those positions.
                foreach (Character c in ProgressManager.instance.PlayerTeam)
                {
                    if(c != null)
                    {
                        SkillsToBeSaved.Add(c.RacialSkill);

                        foreach (Skill s in c.Skills)
                        {
                            SkillsToBeSaved.Add(s);
                        }
                    }
                }

                foreach (Character c in ProgressManager.instance.PlayerRoster)
                {
                    if(c != null)
                    {
                        SkillsToBeSaved.Add(c.RacialSkill);

                        foreach (Skill s in c.Skills)
                        {
                            SkillsToBeSaved.Add(s);
                        }
                    }

                }

                foreach (Character c in ProgressManager.instance.EnemyTeam)
                {
                    if(c != null)
                    {
                        SkillsToBeSaved.Add(c.RacialSkill);

                        foreach (Skill s in c.Skills)
                        {
                            SkillsToBeSaved.Add(s);
                        }
                    }

                }

                foreach (Character c in ProgressManager.instance.ExtraEnemyUnitsFromChallenge)
                {
                    if(c != null)
                    {
                        SkillsToBeSaved.Add(c.RacialSkill);

                        foreach (Skill s in c.Skills)
                        {
                            SkillsToBeSaved.Add(s);
                        }
                    }

                }

                // Walks each enemy's equipment array item by item, skipping null items and items
                // with no skill.
                foreach (Item[] Items_Array in ProgressManager.instance.EnemyEquipmentArrays)
                {
                    foreach (Item i in Items_Array)
                    {
                        if (i != null && i.GivesSkill != null)
                            SkillsToBeSaved.Add(i.GivesSkill);
                    }
                }

                foreach (Item i in ProgressManager.instance.TeamMember1Equipment)
                {
                    if (i != null && i.GivesSkill != null)
                        SkillsToBeSaved.Add(i.GivesSkill);
                }

                foreach (Item i in ProgressManager.instance.TeamMember2Equipment)
                {
                    if (i != null && i.GivesSkill != null)
                        SkillsToBeSaved.Add(i.GivesSkill);
                }

                foreach (Item i in ProgressManager.instance.TeamMember3Equipment)
                {
                    if (i != null && i.GivesSkill != null)
                        SkillsToBeSaved.Add(i.GivesSkill);
                }

                foreach (Item i in ProgressManager.instance.TeamMember4Equipment)
                {
                    if (i != null && i.GivesSkill != null)
                        SkillsToBeSaved.Add(i.GivesSkill);
                }

                foreach (Item i in ProgressManager.instance.PlayerInventory)
                {
                    if (i != null && i.GivesSkill != null)
                        SkillsToBeSaved.Add(i.GivesSkill);
                }

                // Both this ProgressManager reward list and the BattlePreviewManager reward lists
                // further down are walked.
                foreach (Character c in ProgressManager.instance.CurrentBattle_PresetCharacterRewards)
                {
                    if (c != null)
                    {
                        SkillsToBeSaved.Add(c.RacialSkill);

                        foreach (Skill s in c.Skills)
                        {
                            SkillsToBeSaved.Add(s);
                        }
                    }
                }

                foreach (Item i in ProgressManager.instance.CurrentBattle_PresetItemRewards)
                {
                    if (i != null && i.GivesSkill != null)
                        SkillsToBeSaved.Add(i.GivesSkill);
                }

                //shop items
                foreach (ShopSlot slot in ShopManager.instance.ShopSlots_Weapons)
                {
                    // Shop slots are read whatever the current node type is, and whether or not
                    // the slot was bought.
                    if (slot.ContainsItem != null && slot.ContainsItem.GivesSkill != null)
                        SkillsToBeSaved.Add(slot.ContainsItem.GivesSkill);
                }

                foreach (ShopSlot slot in ShopManager.instance.ShopSlots_Spells)
                {
                    if (slot.ContainsItem != null && slot.ContainsItem.GivesSkill != null)
                        SkillsToBeSaved.Add(slot.ContainsItem.GivesSkill);
                }
                foreach (ShopSlot slot in ShopManager.instance.ShopSlots_Armor)
                {
                    if (slot.ContainsItem != null && slot.ContainsItem.GivesSkill != null)
                        SkillsToBeSaved.Add(slot.ContainsItem.GivesSkill);
                }

                foreach (ShopSlot slot in ShopManager.instance.ShopSlots_Accessories)
                {
                    if (slot.ContainsItem != null && slot.ContainsItem.GivesSkill != null)
                        SkillsToBeSaved.Add(slot.ContainsItem.GivesSkill);
                }
                // Recruitment slots add the same racial and listed skills as any other character.
                foreach (ShopSlot slot in ShopManager.instance.ShopSlots_Recruitment)
                {
                    if (slot.ContainsCharacter != null)
                    {
                        SkillsToBeSaved.Add(slot.ContainsCharacter.RacialSkill);

                        foreach (Skill s in slot.ContainsCharacter.Skills)
                        {
                            SkillsToBeSaved.Add(s);
                        }
                    }
                }

                foreach (Character c in BattlePreviewManager.instance.PresetCharacterRewards)
                {
                    if (c != null)
                    {
                        SkillsToBeSaved.Add(c.RacialSkill);

                        foreach (Skill s in c.Skills)
                        {
                            SkillsToBeSaved.Add(s);
                        }
                    }
                }

                foreach (Character c in BattlePreviewManager.instance.ExtraChallenge_PresetCharacterRewards)
                {
                    if (c != null)
                    {
                        SkillsToBeSaved.Add(c.RacialSkill);

                        foreach (Skill s in c.Skills)
                        {
                            SkillsToBeSaved.Add(s);
                        }
                    }
                }

                foreach (Item i in BattlePreviewManager.instance.PresetItemRewards)
                {
                    if (i != null && i.GivesSkill != null)
                        SkillsToBeSaved.Add(i.GivesSkill);
                }

                foreach (Item i in BattlePreviewManager.instance.ExtraChallenge_PresetItemRewards)
                {
                    if (i != null && i.GivesSkill != null)
                        SkillsToBeSaved.Add(i.GivesSkill);
                }

                // The treasure item sets are a list of lists, so they are walked two levels deep.
                foreach (List<Item> ItemList in TreasureChest.instance.DiscoverItemSets)
                {
                    foreach (Item i in ItemList)
                    {
                        if (i != null && i.GivesSkill != null)
                            SkillsToBeSaved.Add(i.GivesSkill);
                    }
                }

                // Every collection walked above must be non-null. A null one throws, and the catch
                // in SaveGame logs it. Because this list is built before the first Save call, none
                // of the keys are written in that case.
                return SkillsToBeSaved;
            }

            // Writes the reward preview from BattlePreviewManager and the fight modifiers from
            // ProgressManager. LoadGame reads the modifiers and the item lists, and
            // BattlePreviewLoadProcedure reads the rest after the scene change.
            void SaveFightDetails()
            {
                ES3.Save<List<Item>>("PresetItemRewards", BattlePreviewManager.instance.PresetItemRewards);
                ES3.Save<List<Character>>("PresetCharacterRewards", BattlePreviewManager.instance.PresetCharacterRewards);
                ES3.Save<int>("GoldRewardAmount", BattlePreviewManager.instance.GoldRewardAmount);
                ES3.Save<int>("ExtraChallengeValue", BattlePreviewManager.instance.ExtraChallengeValue);
                ES3.Save<BattleChallengeType>("CurrentChallenge", BattlePreviewManager.instance.CurrentChallenge);
                ES3.Save<int>("ExtraChallengeGoldRewardAmount", BattlePreviewManager.instance.ExtraChallengeGoldRewardAmount);
                ES3.Save<List<Item>>("ExtraChallenge_PresetItemRewards", BattlePreviewManager.instance.ExtraChallenge_PresetItemRewards);
                // The field ExtraChallenge_PresetCharacterRewards is stored under the key
                // ExtraChallengeCharacterRewards, and the load side uses that same key.
                ES3.Save<List<Character>>("ExtraChallengeCharacterRewards", BattlePreviewManager.instance.ExtraChallenge_PresetCharacterRewards);

                ES3.Save<ObjectStartupScenario>("CurrentFightObjectScenario", ProgressManager.instance.CurrentFightObjectScenario);
                ES3.Save<float>("ObjectStartupSeverityMultiplier", ProgressManager.instance.ObjectStartupSeverityMultiplier);
                ES3.Save<float>("CurrentFightRewardMultiplier", ProgressManager.instance.CurrentFightRewardMultiplier);
                ES3.Save<int>("CurrentFightEnemyBonusToMainStats", ProgressManager.instance.CurrentFightEnemyBonusToMainStats);
                ES3.Save<int>("CurrentFightEnemyBonusUnits", ProgressManager.instance.CurrentFightEnemyBonusUnits);
                ES3.Save<List<Character>>("CurrentFightSpecificExtraUnits", ProgressManager.instance.CurrentFightSpecificExtraUnits);
                // Saved together with the fight data and read back in BattlePreviewLoadProcedure.
                ES3.Save<List<RewardDetails>>("CurrentBattle_ExtraChallenge_DiscoveryRewards", ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards);
            }

            // On load, a saved value of 0 means no event window is reopened.
            void SaveEventNodeDetails()
            {
                ES3.Save<int>("CurrentEventNode_ActiveEvent", ProgressManager.instance.CurrentEventNode_ActiveEvent);
            }

            // Pairs with TreasureNodeLoadProcedure, which reads both of these keys.
            void SaveTreasureNodeDetails()
            {
                ES3.Save<List<List<Item>>>("DiscoverItemSets", TreasureChest.instance.DiscoverItemSets);
                ES3.Save<bool>("CurrentTreasureNode_NotYetLooted", ProgressManager.instance.CurrentTreasureNode_NotYetLooted);
            }

            // Flattens the shop into three lists: unbought items, unbought recruits, and one count
            // per ware type in the order of CurrentShopWares. For example, wares [Weapons,
            // Characters, Armor] with 3 unbought weapons, 2 recruits and 1 armor piece give
            // ShopItems of 4 entries (3 weapons, then 1 armor), ShopCharacters of 2, and
            // WareCounts [3, 2, 1].
            void SaveShopDetails(MapDotType type)
            {
                List<Item> ItemTempList = new List<Item>();

                List<Character> CharacterTempList = new List<Character>();

                List<int> WareCounts = new List<int>();

                ES3.Save<int>("CurrentRerollCost", ShopManager.instance.CurrentRerollCost);
                ES3.Save<List<ShopWareTypes>>("CurrentShopWares", ShopManager.instance.CurrentShopWares);

                int templength = 0;

                // SaveGame calls this method only for Shop nodes, so this branch runs on every
                // call from there. With another type, the three lists would be saved empty.
                if (type == MapDotType.Shop)
                {
                    foreach (ShopWareTypes q in ShopManager.instance.CurrentShopWares)
                    {
                        switch (q)
                        {
                            // Each case resets templength, so a count covers only its own ware
                            // type. Bought slots and empty slots are left out of both the list and
                            // the count. A ware type with no case here adds no count at all.
                            case ShopWareTypes.Weapons:
                                templength = 0;
                                for (int i = 0; i < ShopManager.instance.ShopSlots_Weapons.Count; i++)
                                {
                                    if (ShopManager.instance.ShopSlots_Weapons[i].SlotBought == false)
                                    {
                                        if (ShopManager.instance.ShopSlots_Weapons[i].ContainsItem != null)
                                        {
                                            ItemTempList.Add(ShopManager.instance.ShopSlots_Weapons[i].ContainsItem);
                                            templength = templength + 1;
                                        }
                                    }
                                }
                                WareCounts.Add(templength);
                                break;
                            case ShopWareTypes.Armor:
                                templength = 0;
                                for (int i = 0; i < ShopManager.instance.ShopSlots_Armor.Count; i++)
                                {
                                    if (ShopManager.instance.ShopSlots_Armor[i].SlotBought == false)
                                    {
                                        if (ShopManager.instance.ShopSlots_Armor[i].ContainsItem != null)
                                        {
                                            ItemTempList.Add(ShopManager.instance.ShopSlots_Armor[i].ContainsItem);
                                            templength = templength + 1;
                                        }
                                    }
                                }
                                WareCounts.Add(templength);
                                break;
                            case ShopWareTypes.Accessories:
                                templength = 0;
                                for (int i = 0; i < ShopManager.instance.ShopSlots_Accessories.Count; i++)
                                {
                                    if (ShopManager.instance.ShopSlots_Accessories[i].SlotBought == false)
                                    {
                                        if (ShopManager.instance.ShopSlots_Accessories[i].ContainsItem != null)
                                        {
                                            ItemTempList.Add(ShopManager.instance.ShopSlots_Accessories[i].ContainsItem);
                                            templength = templength + 1;
                                        }
                                    }
                                }
                                WareCounts.Add(templength);
                                break;
                            case ShopWareTypes.Spellbooks:
                                templength = 0;
                                for (int i = 0; i < ShopManager.instance.ShopSlots_Spells.Count; i++)
                                {
                                    if (ShopManager.instance.ShopSlots_Spells[i].SlotBought == false)
                                    {
                                        if (ShopManager.instance.ShopSlots_Spells[i].ContainsItem != null)
                                        {
                                            ItemTempList.Add(ShopManager.instance.ShopSlots_Spells[i].ContainsItem);
                                            templength = templength + 1;
                                        }
                                    }
                                }
                                WareCounts.Add(templength);
                                break;
                            case ShopWareTypes.Statboosts:
                                templength = 0;
                                for (int i = 0; i < ShopManager.instance.ShopSlots_StatBoosts.Count; i++)
                                {
                                    if (ShopManager.instance.ShopSlots_StatBoosts[i].SlotBought == false)
                                    {
                                        if (ShopManager.instance.ShopSlots_StatBoosts[i].ContainsItem != null)
                                        {
                                            ItemTempList.Add(ShopManager.instance.ShopSlots_StatBoosts[i].ContainsItem);
                                            templength = templength + 1;
                                        }
                                    }
                                }
                                WareCounts.Add(templength);
                                break;
                            // Recruits go to the character list instead of the item list, but they
                            // still get their own WareCounts entry, which keeps the counts lined
                            // up with CurrentShopWares.
                            case ShopWareTypes.Characters:
                                templength = 0;
                                for (int i = 0; i < ShopManager.instance.ShopSlots_Recruitment.Count; i++)
                                {
                                    if (ShopManager.instance.ShopSlots_Recruitment[i].SlotBought == false)
                                    {
                                        if (ShopManager.instance.ShopSlots_Recruitment[i].ContainsCharacter != null)
                                        {
                                            CharacterTempList.Add(ShopManager.instance.ShopSlots_Recruitment[i].ContainsCharacter);
                                            templength = templength + 1;
                                        }
                                    }
                                }
                                WareCounts.Add(templength);
                                break;
                        }
                    }
                }

                // Written even when empty, so LoadGame finds all three keys for any Shop node.
                ES3.Save<List<Item>>("ShopItems", ItemTempList);
                ES3.Save<List<Character>>("ShopCharacters", CharacterTempList);
                ES3.Save<List<int>>("WareCounts", WareCounts);
            }

            //store cached file
            ES3.StoreCachedFile();

        }
        catch (Exception e)
        {
            // The failure goes to the Unity console and to LogWriter; nothing is retried.
            Debug.LogWarning("!!! WARNING !!! UNABLE TO SAVE GAME: " + e);
            LogWriter.instance.AddToLog("!!! WARNING !!! UNABLE TO SAVE GAME: " + e, true);
        }


    }

    #endregion

    #region profile save
    /// <summary>
    /// Skipped in demo mode. Reads Profile.es3 into PlayerLifetimeStats and PlayerProfile. Each key
    /// has a default, so a missing key gives 0, 1, an empty list or a zeroed fixed-size array
    /// instead of throwing.
    /// </summary>
    public void LoadProfile()
    {
        if (GlobalVariables.DemoMode == true)
        {
            return;
        }

        try
        {
            // Every read below passes these settings, so the reads go to Profile.es3 and not to
            // the run save.
            var settings = new ES3Settings("Profile.es3");

            // Caches the profile file before the reads, matching the StoreCachedFile call in
            // SaveProfile.
            ES3.CacheFile("Profile.es3");

            //player lifetime stats instance
            PlayerLifetimeStats.instance.LifetimeBattleVictories = ES3.Load<int>("LifetimeBattleVictories", 0, settings);
            PlayerLifetimeStats.instance.LifetimeBattleLosses = ES3.Load<int>("LifetimeBattleLosses", 0, settings);
            PlayerLifetimeStats.instance.LifetimeBattleTies = ES3.Load<int>("LifetimeBattleTies", 0, settings);
            PlayerLifetimeStats.instance.LifetimeKnockouts = ES3.Load<int>("LifetimeKnockouts", 0, settings);
            PlayerLifetimeStats.instance.LifetimeDamageDealt = ES3.Load<int>("LifetimeDamageDealt", 0, settings);
            PlayerLifetimeStats.instance.LifetimeRunsWon = ES3.Load<int>("LifetimeRunsWon", 0, settings);
            PlayerLifetimeStats.instance.LifetimeRunsLost = ES3.Load<int>("LifetimeRunsLost", 0, settings);
            PlayerLifetimeStats.instance.TotalGamesStarted = ES3.Load<int>("TotalGamesStarted", 0, settings);
            // The array defaults are zeroed and of fixed length: 4 for high scores, 5 for progress
            // numbers, 3 for each traditional difficulty and 17 for endless stats.
            PlayerLifetimeStats.instance.HighScores_Traditional = ES3.Load<int[]>("HighScores_Traditional", new int[4], settings);
            PlayerLifetimeStats.instance.HighScores_Endless = ES3.Load<int[]>("HighScores_Endless", new int[4], settings);

            //player profile instance
            PlayerProfile.instance.PlayerProgressLevel = ES3.Load<int>("PlayerProgressLevel", 1, settings);
            PlayerProfile.instance.PlayerCurrentXP = ES3.Load<int>("PlayerCurrentXP", 0, settings);
            PlayerProfile.instance.HighestGloryLevelWon = ES3.Load<int>("HighestGloryLevelWon", 0, settings);

            PlayerProfile.instance.ChallengesCompleted_Easy = ES3.Load<List<int>>("ChallengesCompleted_Easy", new List<int>(), settings);
            PlayerProfile.instance.ChallengesCompleted_Normal = ES3.Load<List<int>>("ChallengesCompleted_Normal", new List<int>(), settings);
            PlayerProfile.instance.ChallengesCompleted_Hard = ES3.Load<List<int>>("ChallengesCompleted_Hard", new List<int>(), settings);
            PlayerProfile.instance.ChallengesCompleted_Master = ES3.Load<List<int>>("ChallengesCompleted_Master", new List<int>(), settings);

            PlayerProfile.instance.VictoryWithCharacters_Easy = ES3.Load<List<int>>("VictoryWithCharacters_Easy", new List<int>(), settings);
            PlayerProfile.instance.VictoryWithCharacters_Normal = ES3.Load<List<int>>("VictoryWithCharacters_Normal", new List<int>(), settings);
            PlayerProfile.instance.VictoryWithCharacters_Hard = ES3.Load<List<int>>("VictoryWithCharacters_Hard", new List<int>(), settings);
            PlayerProfile.instance.VictoryWithCharacters_Master = ES3.Load<List<int>>("VictoryWithCharacters_Master", new List<int>(), settings);

            PlayerProfile.instance.VictoryWithGloryLevel_Easy = ES3.Load<List<int>>("VictoryWithGloryLevel_Easy", new List<int>(), settings);
            PlayerProfile.instance.VictoryWithGloryLevel_Normal = ES3.Load<List<int>>("VictoryWithGloryLevel_Normal", new List<int>(), settings);
            PlayerProfile.instance.VictoryWithGloryLevel_Hard = ES3.Load<List<int>>("VictoryWithGloryLevel_Hard", new List<int>(), settings);
            PlayerProfile.instance.VictoryWithGloryLevel_Master = ES3.Load<List<int>>("VictoryWithGloryLevel_Master", new List<int>(), settings);

            PlayerLifetimeStats.instance.ProgressNumbers_Easy = ES3.Load<int[]>("ProgressNumbers_Easy", new int[5], settings);
            PlayerLifetimeStats.instance.ProgressNumbers_Normal = ES3.Load<int[]>("ProgressNumbers_Normal", new int[5], settings);
            PlayerLifetimeStats.instance.ProgressNumbers_Hard = ES3.Load<int[]>("ProgressNumbers_Hard", new int[5], settings);
            PlayerLifetimeStats.instance.ProgressNumbers_Master = ES3.Load<int[]>("ProgressNumbers_Master", new int[5], settings);

            PlayerLifetimeStats.instance.GameStats_Traditional_Easy = ES3.Load<int[]>("GameStats_Easy", new int[3], settings); //remember to keep EPIC at the end here, won't hold good data if we add anything new at the end over the ones that already exist
            PlayerLifetimeStats.instance.GameStats_Traditional_Normal = ES3.Load<int[]>("GameStats_Normal", new int[3], settings);
            PlayerLifetimeStats.instance.GameStats_Traditional_Hard = ES3.Load<int[]>("GameStats_Hard", new int[3], settings);
            PlayerLifetimeStats.instance.GameStats_Traditional_Master = ES3.Load<int[]>("GameStats_Master", new int[3], settings);
            // Endless stats default to 17 entries, and the patch below brings a stored array of
            // another length back to 17.
            PlayerLifetimeStats.instance.GameStats_Endless = ES3.Load<int[]>("GameStats_Endless", new int[17], settings);

            PlayerProfile.instance.BonusForReachingFirstBossAvailable = ES3.Load<bool>("BonusForReachingFirstBossAvailable", false, settings);

            //patches

            if (PlayerLifetimeStats.instance.GameStats_Endless.Length != 17) //needs to be a certain length
            {
                AdjustLengthOfEndlessArray();
                Debug.Log("!!! Adjusted length of stat array");
            }

            // The new array starts zeroed, and entries are copied from index 0 upward, keeping
            // their positions.
            void AdjustLengthOfEndlessArray()
            {
                int[] newarray = new int[17];

                Debug.Log(PlayerLifetimeStats.instance.GameStats_Endless.Length);

                for(int i = 0; i < PlayerLifetimeStats.instance.GameStats_Endless.Length; i++)
                {
                    newarray[i] = PlayerLifetimeStats.instance.GameStats_Endless[i];
                }

                PlayerLifetimeStats.instance.GameStats_Endless = newarray;
            }
        }
        catch (Exception e)
        {
            // Fields assigned before the failure keep their loaded values; the rest keep whatever
            // they held before. The error is only logged.
            Debug.LogWarning("!!! WARNING !!! UNABLE TO LOAD Profile: " + e);
            LogWriter.instance.AddToLog("!!! WARNING !!! UNABLE TO LOAD Profile: " + e, true);
        }


    }

    /// <summary>
    /// Skipped in demo mode and when SavingEnabled is false. Writes each profile field under the
    /// key LoadProfile reads, then stores the cached Profile.es3.
    /// </summary>
    public void SaveProfile()
    {
        if (GlobalVariables.DemoMode == true)
        {
            return;
        }

        if (SavingEnabled == false)
        {
            return;
        }

        try
        {
            // Every Save below passes these settings, so the writes go to Profile.es3.
            var settings = new ES3Settings("Profile.es3");

            ES3.DeleteFile();

            //player lifetime stats instance
            ES3.Save<int>("LifetimeBattleVictories", PlayerLifetimeStats.instance.LifetimeBattleVictories, settings);
            ES3.Save<int>("LifetimeBattleLosses", PlayerLifetimeStats.instance.LifetimeBattleLosses, settings);
            ES3.Save<int>("LifetimeBattleTies", PlayerLifetimeStats.instance.LifetimeBattleTies, settings);
            ES3.Save<int>("LifetimeKnockouts", PlayerLifetimeStats.instance.LifetimeKnockouts, settings);
            ES3.Save<int>("LifetimeDamageDealt", PlayerLifetimeStats.instance.LifetimeDamageDealt, settings);
            ES3.Save<int>("LifetimeRunsWon", PlayerLifetimeStats.instance.LifetimeRunsWon, settings);
            ES3.Save<int>("LifetimeRunsLost", PlayerLifetimeStats.instance.LifetimeRunsLost, settings);
            ES3.Save<int>("TotalGamesStarted", PlayerLifetimeStats.instance.TotalGamesStarted, settings);
            ES3.Save<int[]>("HighScores_Traditional", PlayerLifetimeStats.instance.HighScores_Traditional, settings);
            ES3.Save<int[]>("HighScores_Endless", PlayerLifetimeStats.instance.HighScores_Endless, settings);

            //player profile instance
            ES3.Save<int>("PlayerProgressLevel", PlayerProfile.instance.PlayerProgressLevel, settings);
            ES3.Save<int>("PlayerCurrentXP", PlayerProfile.instance.PlayerCurrentXP, settings);
            ES3.Save<int>("HighestGloryLevelWon", PlayerProfile.instance.HighestGloryLevelWon, settings);

            ES3.Save<List<int>>("ChallengesCompleted_Easy", PlayerProfile.instance.ChallengesCompleted_Easy, settings);
            ES3.Save<List<int>>("ChallengesCompleted_Normal", PlayerProfile.instance.ChallengesCompleted_Normal, settings);
            ES3.Save<List<int>>("ChallengesCompleted_Hard", PlayerProfile.instance.ChallengesCompleted_Hard, settings);
            ES3.Save<List<int>>("ChallengesCompleted_Master", PlayerProfile.instance.ChallengesCompleted_Master, settings);

            ES3.Save<List<int>>("VictoryWithCharacters_Easy", PlayerProfile.instance.VictoryWithCharacters_Easy, settings);
            ES3.Save<List<int>>("VictoryWithCharacters_Normal", PlayerProfile.instance.VictoryWithCharacters_Normal, settings);
            ES3.Save<List<int>>("VictoryWithCharacters_Hard", PlayerProfile.instance.VictoryWithCharacters_Hard, settings);
            ES3.Save<List<int>>("VictoryWithCharacters_Master", PlayerProfile.instance.VictoryWithCharacters_Master, settings);

            ES3.Save<List<int>>("VictoryWithGloryLevel_Easy", PlayerProfile.instance.VictoryWithGloryLevel_Easy, settings);
            ES3.Save<List<int>>("VictoryWithGloryLevel_Normal", PlayerProfile.instance.VictoryWithGloryLevel_Normal, settings);
            ES3.Save<List<int>>("VictoryWithGloryLevel_Hard", PlayerProfile.instance.VictoryWithGloryLevel_Hard, settings);
            ES3.Save<List<int>>("VictoryWithGloryLevel_Master", PlayerProfile.instance.VictoryWithGloryLevel_Master, settings);

            ES3.Save<int[]>("ProgressNumbers_Easy", PlayerLifetimeStats.instance.ProgressNumbers_Easy, settings);
            ES3.Save<int[]>("ProgressNumbers_Normal", PlayerLifetimeStats.instance.ProgressNumbers_Normal, settings);
            ES3.Save<int[]>("ProgressNumbers_Hard", PlayerLifetimeStats.instance.ProgressNumbers_Hard, settings);
            ES3.Save<int[]>("ProgressNumbers_Master", PlayerLifetimeStats.instance.ProgressNumbers_Master, settings);

            ES3.Save<int[]>("GameStats_Easy", PlayerLifetimeStats.instance.GameStats_Traditional_Easy, settings); //remember to keep EPIC last, easier to add new stats over old save that way
            // The GameStats_Traditional_* fields are stored under GameStats_Easy, GameStats_Normal
            // and so on, without "Traditional". LoadProfile reads those same keys.
            ES3.Save<int[]>("GameStats_Normal", PlayerLifetimeStats.instance.GameStats_Traditional_Normal, settings);
            ES3.Save<int[]>("GameStats_Hard", PlayerLifetimeStats.instance.GameStats_Traditional_Hard, settings);
            ES3.Save<int[]>("GameStats_Master", PlayerLifetimeStats.instance.GameStats_Traditional_Master, settings);
            ES3.Save<int[]>("GameStats_Endless", PlayerLifetimeStats.instance.GameStats_Endless, settings);

            ES3.Save<bool>("BonusForReachingFirstBossAvailable", PlayerProfile.instance.BonusForReachingFirstBossAvailable, settings);

            // Stores the cached Profile.es3 so the writes above reach storage.
            ES3.StoreCachedFile("Profile.es3");
        }
        catch (Exception e)
        {
            Debug.LogWarning("!!! WARNING !!! UNABLE TO SAVE Profile: " + e);
            LogWriter.instance.AddToLog("!!! WARNING !!! UNABLE TO SAVE Profile: " + e, true);
        }

        

    }
    #endregion

    #region player preferences save
    /// <summary>
    /// Reads Preferences.es3 into PlayerPreferences, using a default for each key that is absent.
    /// The Application.runInBackground step at the end runs even when the read fails.
    /// </summary>
    public void LoadPreferences()
    {
        try
        {
            var settings = new ES3Settings("Preferences.es3");

            ES3.CacheFile("Preferences.es3");

            //resolution and fullscreen settings, don't actually do the changing here, but saves the latest setting in instance
            PlayerPreferences.instance.LatestResolutionSetting = ES3.Load<int>("LatestResolutionSetting", 4, settings);
            PlayerPreferences.instance.LatestFullscreenSetting = ES3.Load<bool>("LatestFullscreenSetting", false, settings);
            PlayerPreferences.instance.LatestFramerateSetting = ES3.Load<int>("LatestFramerateSetting", 1, settings);
            PlayerPreferences.instance.LatestVSyncSetting = ES3.Load<bool>("LatestVSyncSetting", true, settings);

            //audio volume values -- assigning new values triggers the set function of the volume saves, making it change global audio volumes automatically
            PlayerPreferences.instance.LatestEffectsVolume = ES3.Load<float>("LatestEffectsVolume", 0.5f, settings);
            PlayerPreferences.instance.LatestMusicVolume = ES3.Load<float>("LatestMusicVolume", 0.5f, settings);
            PlayerPreferences.instance.LatestMasterVolume = ES3.Load<float>("LatestMasterVolume", 0.5f, settings);
            PlayerPreferences.instance.LatestMuteSetting = ES3.Load<bool>("LatestMuteSetting", false, settings);

            //visual setting values
            PlayerPreferences.instance.Debugmode = ES3.Load<bool>("Debugmode", false, settings);
            PlayerPreferences.instance.ScreenShakeEnabled = ES3.Load<bool>("ScreenShakeEnabled", true, settings);
            PlayerPreferences.instance.ShowBattleIntro = ES3.Load<bool>("ShowBattleIntro", true, settings);
            PlayerPreferences.instance.HighlightUnitWithTurn = ES3.Load<bool>("HighlightUnitWithTurn", true, settings);
            PlayerPreferences.instance.ShowAudience = ES3.Load<bool>("ShowAudience", true, settings);
            PlayerPreferences.instance.EnableCharacterColorVariation = ES3.Load<bool>("EnableCharacterColorVariation", true, settings);

            //gameplay setting values
            PlayerPreferences.instance.FastAI = ES3.Load<bool>("FastAI", false, settings);
            PlayerPreferences.instance.PermanentUnitOutlines = ES3.Load<bool>("PermanentUnitOutlines", false, settings);
            PlayerPreferences.instance.QuickChest = ES3.Load<bool>("QuickChest", false, settings);
            PlayerPreferences.instance.GoblinSponsor = ES3.Load<bool>("GoblinSponsor", true, settings);
            PlayerPreferences.instance.PlayTooltipOpenSounds = ES3.Load<bool>("PlayTooltipOpenSounds", true, settings);
            PlayerPreferences.instance.BattlefieldTooltipsNeedClick = ES3.Load<bool>("BattlefieldTooltipsNeedClick", false, settings);
            PlayerPreferences.instance.DelayForBattlefieldTooltips = ES3.Load<float>("DelayForBattlefieldTooltips", 0, settings);

            //game start setting values
            PlayerPreferences.instance.LatestGameModeSetting = ES3.Load<int>("LatestGameModeSetting", 0, settings);
            // Defaults are 1 for difficulty and 2 for duration. The duration default matches the
            // GameDuration fallback in LoadGame.
            PlayerPreferences.instance.LatestDifficultySetting = ES3.Load<int>("LatestDifficultySetting", 1, settings);
            PlayerPreferences.instance.LatestDurationSetting = ES3.Load<int>("LatestDurationSetting", 2, settings);
            PlayerPreferences.instance.LatestGloryLevelSetting = ES3.Load<int>("LatestGloryLevelSetting", 0, settings);
            PlayerPreferences.instance.LatestStarterCharacter = ES3.Load<int>("LatestStarterCharacter", 0, settings);
            PlayerPreferences.instance.LatestTutorialEnabled = ES3.Load<bool>("LatestTutorialEnabled", true, settings);
            PlayerPreferences.instance.LatestCautiousStart = ES3.Load<bool>("LatestCautiousStart", false, settings);
            PlayerPreferences.instance.LatestTeamName = ES3.Load<string>("LatestTeamName", "", settings);
            PlayerPreferences.instance.LatestPlayerSetCharacterName = ES3.Load<string>("LatestPlayerSetCharacterName", "", settings);
            PlayerPreferences.instance.LatestChallengesEnabled = ES3.Load<List<int>>("LatestChallengesEnabled", new List<int>(), settings);

            //player favorite settings
            PlayerPreferences.instance.ShowGridInBattle = ES3.Load<bool>("ShowGridInBattle", false, settings);
            PlayerPreferences.instance.DisableTooltipsOnBattlefield = ES3.Load<bool>("DisableTooltipsOnBattlefield", false, settings);
            PlayerPreferences.instance.LatestMapZoomLevel = ES3.Load<int>("LatestMapZoomLevel", 12, settings); //def value is level 3 (- 3 if unzoomed)
            PlayerPreferences.instance.TooltipSizeMultiplier = ES3.Load<float>("TooltipSizeMultiplier", 1f, settings); //def value is normal level
            PlayerPreferences.instance.LatestRunInBackground = ES3.Load<bool>("LatestRunInBackground", false, settings);
            PlayerPreferences.instance.ShowComparisonTooltips = ES3.Load<bool>("ShowComparisonTooltips", true, settings);
        }
        catch (Exception e)
        {
            Debug.LogWarning("!!! WARNING !!! UNABLE TO LOAD Preferences: " + e);
            LogWriter.instance.AddToLog("!!! WARNING !!! UNABLE TO LOAD Preferences: " + e, true);
        }

        //these don't need the save file to be wrote, updates right away

        try
        {
            // Kept in its own try so the setting is applied even when loading failed above. In
            // that case it uses whatever LatestRunInBackground already held.
            Application.runInBackground = PlayerPreferences.instance.LatestRunInBackground;
        }
        catch
        {
            Debug.LogWarning("! Something went wrong with Run in Background setting");
        }
    }

    /// <summary>
    /// Checks only that the preferences file exists. Unlike DoesSaveFileExist, it reads no key from
    /// the file.
    /// </summary>
    public bool DoesPlayerPreferencesSaveExist()
    {
        var settings = new ES3Settings(ES3.EncryptionType.AES, "");
        settings.location = ES3.Location.File;

        if (ES3.FileExists("Preferences.es3", settings) == true)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Skipped when SavingEnabled is false. Unlike SaveProfile, it also runs in demo mode. Writes
    /// each preference under the key LoadPreferences reads, then stores the cached Preferences.es3.
    /// </summary>
    public void SavePreferences()
    {
        if (SavingEnabled == false)
        {
            return;
        }

        try
        {
            // Every Save below passes these settings, so the writes go to Preferences.es3.
            var settings = new ES3Settings("Preferences.es3");
            ES3.DeleteFile();

            //resolution and fullscreen settings
            ES3.Save<int>("LatestResolutionSetting", PlayerPreferences.instance.LatestResolutionSetting, settings);
            ES3.Save<bool>("LatestFullscreenSetting", PlayerPreferences.instance.LatestFullscreenSetting, settings);
            ES3.Save<int>("LatestFramerateSetting", PlayerPreferences.instance.LatestFramerateSetting, settings);
            ES3.Save<bool>("LatestVSyncSetting", PlayerPreferences.instance.LatestVSyncSetting, settings);


            //audio volume values
            ES3.Save<float>("LatestEffectsVolume", PlayerPreferences.instance.LatestEffectsVolume, settings);
            ES3.Save<float>("LatestMusicVolume", PlayerPreferences.instance.LatestMusicVolume, settings);
            ES3.Save<float>("LatestMasterVolume", PlayerPreferences.instance.LatestMasterVolume, settings);
            ES3.Save<bool>("LatestMuteSetting", PlayerPreferences.instance.LatestMuteSetting, settings);

            //visual setting values
            ES3.Save<bool>("Debugmode", PlayerPreferences.instance.Debugmode, settings);
            ES3.Save<bool>("ScreenShakeEnabled", PlayerPreferences.instance.ScreenShakeEnabled, settings);
            ES3.Save<bool>("ShowBattleIntro", PlayerPreferences.instance.ShowBattleIntro, settings);
            ES3.Save<bool>("HighlightUnitWithTurn", PlayerPreferences.instance.HighlightUnitWithTurn, settings);
            ES3.Save<bool>("ShowAudience", PlayerPreferences.instance.ShowAudience, settings);
            ES3.Save<bool>("EnableCharacterColorVariation", PlayerPreferences.instance.EnableCharacterColorVariation, settings);
            
            //gameplay setting values
            ES3.Save<bool>("FastAI", PlayerPreferences.instance.FastAI, settings);
            ES3.Save<bool>("PermanentUnitOutlines", PlayerPreferences.instance.PermanentUnitOutlines, settings);
            ES3.Save<bool>("QuickChest", PlayerPreferences.instance.QuickChest, settings);
            ES3.Save<bool>("GoblinSponsor", PlayerPreferences.instance.GoblinSponsor, settings);
            ES3.Save<bool>("PlayTooltipOpenSounds", PlayerPreferences.instance.PlayTooltipOpenSounds, settings);
            ES3.Save<bool>("BattlefieldTooltipsNeedClick", PlayerPreferences.instance.BattlefieldTooltipsNeedClick, settings);
            ES3.Save<float>("DelayForBattlefieldTooltips", PlayerPreferences.instance.DelayForBattlefieldTooltips, settings);

            //game start setting values
            ES3.Save<int>("LatestGameModeSetting", PlayerPreferences.instance.LatestGameModeSetting, settings);
            ES3.Save<int>("LatestDifficultySetting", PlayerPreferences.instance.LatestDifficultySetting, settings);
            ES3.Save<int>("LatestDurationSetting", PlayerPreferences.instance.LatestDurationSetting, settings);
            ES3.Save<int>("LatestGloryLevelSetting", PlayerPreferences.instance.LatestGloryLevelSetting, settings);
            ES3.Save<int>("LatestStarterCharacter", PlayerPreferences.instance.LatestStarterCharacter, settings);
            ES3.Save<bool>("LatestTutorialEnabled", PlayerPreferences.instance.LatestTutorialEnabled, settings);
            ES3.Save<bool>("LatestCautiousStart", PlayerPreferences.instance.LatestCautiousStart, settings);
            ES3.Save<string>("LatestTeamName", PlayerPreferences.instance.LatestTeamName, settings);
            ES3.Save<string>("LatestPlayerSetCharacterName", PlayerPreferences.instance.LatestPlayerSetCharacterName, settings);
            ES3.Save<List<int>>("LatestChallengesEnabled", PlayerPreferences.instance.LatestChallengesEnabled, settings);

            //player favorite settings
            ES3.Save<bool>("ShowGridInBattle", PlayerPreferences.instance.ShowGridInBattle, settings);
            ES3.Save<bool>("DisableTooltipsOnBattlefield", PlayerPreferences.instance.DisableTooltipsOnBattlefield, settings);
            ES3.Save<int>("LatestMapZoomLevel", PlayerPreferences.instance.LatestMapZoomLevel, settings);
            ES3.Save<float>("TooltipSizeMultiplier", PlayerPreferences.instance.TooltipSizeMultiplier, settings);
            // LoadPreferences applies this value to Application.runInBackground when it runs.
            ES3.Save<bool>("LatestRunInBackground", PlayerPreferences.instance.LatestRunInBackground, settings);
            ES3.Save<bool>("ShowComparisonTooltips", PlayerPreferences.instance.ShowComparisonTooltips, settings);

            // Stores the cached preferences file so the writes above reach storage.
            ES3.StoreCachedFile("Preferences.es3");
        }
        catch (Exception e)
        {
            Debug.LogWarning("!!! WARNING !!! UNABLE TO SAVE Preferences: " + e);
            LogWriter.instance.AddToLog("!!! WARNING !!! UNABLE TO SAVE Preferences: " + e, true);
        }

    }
    #endregion

}
