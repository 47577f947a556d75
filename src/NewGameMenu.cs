/*
 * Runs the new-game setup screen. Start builds one modifier toggle per run modifier and waits a
 * frame before loading options and trophies from saved preferences and profile progress. After
 * that, scroller changes and language changes redraw the trophies and translated text. StartGame
 * reads every selection, updates lifetime stats and stored preferences, and resets the run state.
 * It then copies the choices into ProgressManager, saves, and loads the map scene.
 * ProgressManager, PlayerProfile and PlayerPreferences are shared singletons, read and written
 * throughout.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewGameMenu : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static NewGameMenu instance;

    public TextOptionScroller Gamemode;
    public TextOptionScroller Difficulty;
    public TextOptionScroller AdditionalGlory;
    public TextOptionScroller GameDuration;

    public GameObject NewGamePanel;
    public GameObject ExistingGameWarning;

    public GameObject ModifiersPanel;
    public GameObject ModifiersContainer;
    public GameObject ModifierPrefab;
    public TextMeshProUGUI ModifiersDescription;
    public Button ModifiersButton;
    /// <summary>
    /// One entry per created toggle, filled in Start; every modifier query and trophy update walks
    /// this list.
    /// </summary>
    private List<ModifierToggle> ModifierSelections = new List<ModifierToggle>();

    public Button StartButton;
    public Toggle TutorialToggle;
    public Toggle CautiousStartToggle;
    public TooltippableGeneric CautiousStartTooltip;
    public GameObject HighScoreTitle;
    public List<Image> HighscoreTrophies = new List<Image>();

    public Image AdditionalGloryTrophy;
    public Image DifficultyTrophy;

    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of NewGameMenu");
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }
    }

    private void Start()
    {
        // Toggles must exist before the deferred InitializeGameSettings restores saved choices
        // into them.
        CreateModifierSelections();

        // Defers settings setup to the next frame, after the Start methods of the scene's other
        // objects have run.
        StartCoroutine(Because_of_challenge_translation());

        // Language switches re-translate every piece of text this menu builds itself.
        LanguageChanger.instance.OnLanguageChange.AddListener(UpdateModifierTranslations);
        LanguageChanger.instance.OnLanguageChange.AddListener(RefreshAdditionalGlorySettings);
        LanguageChanger.instance.OnLanguageChange.AddListener(RefreshModifierSectionDescription);
        LanguageChanger.instance.OnLanguageChange.AddListener(Gamemode.UpdateTextField);
        LanguageChanger.instance.OnLanguageChange.AddListener(GameDuration.UpdateTextField);
        LanguageChanger.instance.OnLanguageChange.AddListener(Difficulty.UpdateTextField);

        // Instantiates a toggle under ModifiersContainer for each RunModifier value. The two
        // tournament modifiers are skipped when the player can set game duration directly. Each
        // toggle plays a sound when clicked.
        void CreateModifierSelections()
        {
            ModifierSelections.Clear();
            foreach (RunModifier runmod in System.Enum.GetValues(typeof(RunModifier)))
            {
                if(GlobalVariables.PlayerCanAdjustGameDuration && (runmod == RunModifier.ShortTournament || runmod == RunModifier.LongTournament))
                {
                    continue;
                }

                ModifierToggle NewModiferToggle = Instantiate(ModifierPrefab, ModifiersContainer.transform).GetComponent<ModifierToggle>();

                NewModiferToggle.UIToggle.onValueChanged.AddListener(ToggleButtonWasClicked);

                NewModiferToggle.ThisModifier = runmod;

                ModifierSelections.Add(NewModiferToggle);
            }
            UpdateModifierTranslations();
        }

    }

    private IEnumerator Because_of_challenge_translation()
    {
        // yield return null resumes the coroutine on the next frame.
        yield return null;
        InitializeGameSettings();
        // Character details are initialized only after the game settings are in place.
        CharacterSelection.instance.InitializeDetails();
    }

    public void ToggleNewGameMenu()
    {
        NewGamePanel.SetActive(!NewGamePanel.activeSelf);
        // Opening re-applies the stored tutorial and cautious-start choices without firing
        // onValueChanged listeners. It also refreshes the character panel and shows the overwrite
        // warning when a save file exists.
        if (NewGamePanel.activeSelf)
        {
            TutorialToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestTutorialEnabled);
            CautiousStartToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestCautiousStart);
            CharacterSelection.instance.UpdateNewCharacterDetails();
            ToggleExistingSaveWarning(SaveManager.instance.DoesSaveFileExist());
            AudioManager.instance.PlayEffect("UI_Click");
        }
        else { AudioManager.instance.PlayEffect("UI_Back"); }
    }

    public void ToggleExistingSaveWarning(bool toggle)
    {
        ExistingGameWarning.SetActive(toggle);
    }

    private void UpdateModifierTranslations()
    {
        foreach (ModifierToggle modt in ModifierSelections)
        {
            // Each key is the modifier's enum name between a fixed prefix and suffix, so the enum
            // names must match the translation table.
            modt.Text.SetText(LocalizationManager.GetTranslation("RUNCHALLENGE/" + modt.ThisModifier.ToString() + "_name"));
        }
    }

    public void UpdateDifficultyTrophy()
    {
        // The difficulty index 0–3 doubles as the trophy colour index.
        DifficultyTrophy.color = GlobalMiscSprites.instance.GetColorForTrophy(Difficulty.CurrentIndex);
    }

    /// <summary>
    /// Shows one trophy per difficulty (indices 0–3) with that difficulty's best score for the
    /// selected mode. HighscoreTrophies therefore needs at least four entries. A score of 0 hides
    /// its trophy, and the title is hidden when all four are hidden. A mode index other than 0 or 1
    /// leaves every score at 0.
    /// </summary>
    public void UpdateHighscores()
    {
        bool AtLeastOneScoreIsActive = false;
        for (int i = 0; i < 4; i++)
        {
            int ScoreOnCurrentTrophy = 0;
            if (Gamemode.CurrentIndex == 0)
            {
                ScoreOnCurrentTrophy = PlayerLifetimeStats.instance.HighScores_Traditional[i];
            }
            else if (Gamemode.CurrentIndex == 1)
            {
                ScoreOnCurrentTrophy = PlayerLifetimeStats.instance.HighScores_Endless[i];
            }

            if (ScoreOnCurrentTrophy == 0)
            {
                HighscoreTrophies[i].gameObject.SetActive(false);
            }
            else
            {
                HighscoreTrophies[i].GetComponentInChildren<TextMeshProUGUI>().SetText(ScoreOnCurrentTrophy.ToString());
                HighscoreTrophies[i].gameObject.SetActive(true);
                AtLeastOneScoreIsActive = true;
            }
        }

        HighScoreTitle.SetActive(AtLeastOneScoreIsActive);
    }

    public void UpdateTrophyForGlorySetting()
    {
        // The scroller is 0-based while glory levels start at 1.
        int SelectedGloryLevel = AdditionalGlory.CurrentIndex + 1;

        // Checked from Master downward, so the best difficulty won at this level sets the colour.
        // For example, level 3 found in both the Hard and Easy lists gives colour index 2.
        if (PlayerProfile.instance.VictoryWithGloryLevel_Master.Contains(SelectedGloryLevel))
        {
            UpdateTrophyForDifficulty(3);
        }
        else if (PlayerProfile.instance.VictoryWithGloryLevel_Hard.Contains(SelectedGloryLevel))
        {
            UpdateTrophyForDifficulty(2);
        }
        else if (PlayerProfile.instance.VictoryWithGloryLevel_Normal.Contains(SelectedGloryLevel))
        {
            UpdateTrophyForDifficulty(1);
        }
        else if (PlayerProfile.instance.VictoryWithGloryLevel_Easy.Contains(SelectedGloryLevel))
        {
            UpdateTrophyForDifficulty(0);
        }
        else
        {
            AdditionalGloryTrophy.gameObject.SetActive(false);
        }

        void UpdateTrophyForDifficulty(int difficulty)
        {
            AdditionalGloryTrophy.color = GlobalMiscSprites.instance.GetColorForTrophy(difficulty);
            AdditionalGloryTrophy.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Offers glory levels 1 up to one above the highest level won, capped at HighestGloryLevel.
    /// For example, with 2 won and a ladder of 10 the options are 1, 2 and 3. The saved choice is
    /// clamped to 1 through HighestGloryLevelWon+1 and shifted to a 0-based index, so a stored 5
    /// with 2 won selects index 2 (level 3).
    /// </summary>
    private void RefreshAdditionalGlorySettings()
    {
        int GloryLadder = GlobalVariables.HighestGloryLevel;

        List<(string, string)> OptionList = new List<(string, string)>();

        for (int i = 1; i <= Mathf.Clamp(PlayerProfile.instance.HighestGloryLevelWon + 1, 1, GloryLadder); i++)
        {
            OptionList.Add((i.ToString(), GetFullDescriptionForGloryLevel(i)));
        }

        int LastChoise = Mathf.Clamp(PlayerPreferences.instance.LatestGloryLevelSetting, 1, PlayerProfile.instance.HighestGloryLevelWon + 1) - 1;

        AdditionalGlory.InitializeOptions(OptionList, LastChoise);

        // Below the unlock level the list is still built, but its buttons are disabled and a
        // locked message replaces the description.
        if (PlayerProfile.instance.PlayerProgressLevel < GlobalVariables.GloryLevels_UnlockLevel)
        {
            AdditionalGlory.ToggleButtons(false);
            AdditionalGlory.ShowCustomDescription("<i>" + LocalizationManager.GetTranslation("UI.UNLOCK/WinToUnlock") + "</i>");
        }
    }

    private void RefreshModifierSectionDescription()
    {
        if (PlayerProfile.instance.PlayerProgressLevel < GlobalVariables.Challenges_UnlockLevel)
        {
            ModifiersDescription.SetText("<i>" + LocalizationManager.GetTranslation("UI.UNLOCK/WinToUnlock") + "</i>");
        }
        else
        {
            UpdateModifiersDescriptionText();
        }
    }

    /// <summary>
    /// Called once per scene from the deferred coroutine. It clears leftover run modifiers and
    /// fills the mode, difficulty, duration and glory scrollers from stored preferences. It applies
    /// the unlock gates for endless mode, challenges and cautious start, then draws every trophy.
    /// </summary>
    public void InitializeGameSettings()
    {
        ProgressManager.instance.ActiveRunModifiers.Clear();

        List<(string, string)> Gamemodes = new List<(string, string)>();

        Gamemodes.Add(("GAMEMODE/Traditional_name", ""));

        // Endless is listed only once unlocked, so index 0 is always Traditional and index 1
        // Endless. StartGame and TransferNewGameDetailsToProgressManager depend on that order.
        if (PlayerProfile.instance.PlayerProgressLevel >= GlobalVariables.EndlessMode_UnlockLevel)
        {
            Gamemodes.Add(("GAMEMODE/Endless_name", "GAMEMODE/Endless_desc"));
        }

        // Clamping drops a stored Endless choice back to Traditional while Endless is still
        // locked.
        Gamemode.InitializeOptions(Gamemodes, Mathf.Clamp(PlayerPreferences.instance.LatestGameModeSetting, 0, Gamemodes.Count - 1));

        Difficulty.InitializeOptions(new List<(string, string)>() { ("DIFFICULTY/Easy", "DIFFICULTY/Description"), ("DIFFICULTY/Normal", "DIFFICULTY/Description"), 
            ("DIFFICULTY/Hard", "DIFFICULTY/Description"), ("DIFFICULTY/Master", "DIFFICULTY/Description") }, PlayerPreferences.instance.LatestDifficultySetting);

        GameDuration.InitializeOptions(new List<(string, string)>() { ("UI.MAINMENU/GameDuration_0", "UI.MAINMENU/GameDuration_desc"), ("UI.MAINMENU/GameDuration_1", "UI.MAINMENU/GameDuration_desc"), 
            ("UI.MAINMENU/GameDuration_2", "UI.MAINMENU/GameDuration_desc"), ("UI.MAINMENU/GameDuration_3", "UI.MAINMENU/GameDuration_desc"), ("UI.MAINMENU/GameDuration_4", "UI.MAINMENU/GameDuration_desc") }, PlayerPreferences.instance.LatestDurationSetting);

        // Handlers are attached after the initial options are set.
        Gamemode.onValueChanged += UpdateHighscores;
        AdditionalGlory.onValueChanged += UpdateTrophyForGlorySetting;
        Difficulty.onValueChanged += UpdateDifficultyTrophy;

        RefreshAdditionalGlorySettings();
        
        if (PlayerProfile.instance.PlayerProgressLevel < GlobalVariables.Challenges_UnlockLevel)
        {
            ModifiersButton.interactable = false;
            // Toggles are cleared without notification even when locked, so no modifier can be
            // active before challenges unlock.
            DisableAllModifiers();
            ModifiersDescription.SetText("<i>" + LocalizationManager.GetTranslation("UI.UNLOCK/WinToUnlock") + "</i>");
        }
        else
        {
            ModifiersButton.interactable = true;
            DisableAllModifiers();
            // Re-selects the modifiers whose int values appear in the last saved challenge list.
            SetAllModifiersBasedOnLastChoices();
            UpdateModifiersDescriptionText();
        }

        void DisableAllModifiers()
        {
            foreach (ModifierToggle NewToggleToCheck in ModifierSelections)
            {
                NewToggleToCheck.UIToggle.SetIsOnWithoutNotify(false);
            }
        }

        void SetAllModifiersBasedOnLastChoices()
        {
            foreach (ModifierToggle NewToggleToCheck in ModifierSelections)
            {
                if (PlayerPreferences.instance.LatestChallengesEnabled.Contains((int)NewToggleToCheck.ThisModifier))
                {
                    NewToggleToCheck.UIToggle.SetIsOnWithoutNotify(true);
                }
            }
        }

        if (PlayerProfile.instance.PlayerProgressLevel < GlobalVariables.CautiousStart_UnlockLevel)
        {
            CautiousStartToggle.interactable = false;
            CautiousStartTooltip.type = "WinToUnlock";
            // A locked cautious start is forced off, and its tooltip switches to the unlock hint.
            CautiousStartToggle.SetIsOnWithoutNotify(false);
        }
        else
        {
            CautiousStartToggle.interactable = true;
            CautiousStartTooltip.type = "CautiousStart";
            CautiousStartToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestCautiousStart);
        }

        TutorialToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestTutorialEnabled);

        UpdateHighscores();
        UpdateTrophyForGlorySetting();
        UpdateTrophiesForModifierSection();
        UpdateDifficultyTrophy();
    }


    /// <summary>
    /// Level 1 has a single fixed description. Higher levels list each effect on its own line,
    /// alternating two colours (the first effect gets #FFECA8, the second #F1CD8E, and so on). From
    /// level 3 up, a smaller line is appended referring to the previous levels.
    /// </summary>
    public string GetFullDescriptionForGloryLevel(int level)
    {
        if (level == 1) { return LocalizationManager.GetTranslation("GLORYLEVEL/1_desc"); }

        string toReturn = "";
        bool Shade = false;

        foreach (string effect in ProgressManager.instance.GetTextForGloryLevelDescription(level))
        {
            string ColorTag = (Shade) ? "<color=#F1CD8E>" : "<color=#FFECA8>";
            toReturn += ColorTag + effect + "</color>\n";
            Shade = !Shade;
        }

        if(level > 2)
        {
            toReturn += 
                "<size=85%>" + LocalizationManager.GetTranslation("GLORYLEVEL/PlusPrevious") + "</size>";
        }

        return toReturn;
    }

    public void ToggleModifiersSection()
    {
        ModifiersPanel.SetActive(!ModifiersPanel.activeSelf);
        if (ModifiersPanel.activeSelf) { AudioManager.instance.PlayEffect("UI_Click"); } else { AudioManager.instance.PlayEffect("UI_Back"); }
        UpdateModifiersDescriptionText();
    }

    /// <summary>
    /// The gate here is HighestGloryLevelWon being 0, not the challenge unlock level used
    /// elsewhere. No active modifiers gives an empty text. Otherwise the translated sentence has
    /// its &lt;NUMBER&gt; placeholder replaced by the highlighted count.
    /// </summary>
    public void UpdateModifiersDescriptionText()
    {
        if (PlayerProfile.instance.HighestGloryLevelWon == 0)
        {
            ModifiersDescription.SetText("<i>" + LocalizationManager.GetTranslation("UI.UNLOCK/WinToUnlock") + "</i>");
        }
        else
        {
            int NumberOfModifiers = GetActiveModifiers().Count;

            if (NumberOfModifiers == 0)
            {
                ModifiersDescription.SetText("");
                return;
            }

            ModifiersDescription.SetText(LocalizationManager.GetTranslation("UI.GAMESTART/ActiveChallenges")
                .Replace("<NUMBER>", "<color=#D3FF78><size=120%>" + NumberOfModifiers.ToString() + "</color></size>"));
        }
    }

    public void ToggleButtonWasClicked(bool Toggle)
    {
        AudioManager.instance.PlayEffect("UI_Toggle_" + Toggle.ToString());
    }

    /// <summary>
    /// Returns the int values of the ticked toggles; these ints are what preferences and profile
    /// lists store.
    /// </summary>
    public List<int> GetActiveModifiers()
    {
        List<int> ModifiersToReturn = new List<int>();

        foreach (ModifierToggle modt in ModifierSelections)
        {
            if (modt.UIToggle.isOn)
            {
                ModifiersToReturn.Add((int)modt.ThisModifier);
            }
        }

        return ModifiersToReturn;
    }

    /// <summary>
    /// Each toggle's trophy takes the colour of the best difficulty at which that challenge was
    /// completed, checked from Master down to Easy. A challenge never completed hides its trophy.
    /// </summary>
    public void UpdateTrophiesForModifierSection()
    {
        foreach (ModifierToggle modt in ModifierSelections)
        {
            modt.CompletionTrophy.gameObject.SetActive(true);
            int NumberToCheck = (int)modt.ThisModifier;

            if (PlayerProfile.instance.ChallengesCompleted_Master.Contains(NumberToCheck))
            {
                modt.CompletionTrophy.color = GlobalMiscSprites.instance.GetColorForTrophy(3);
                continue;
            }
            else if (PlayerProfile.instance.ChallengesCompleted_Hard.Contains(NumberToCheck))
            {
                modt.CompletionTrophy.color = GlobalMiscSprites.instance.GetColorForTrophy(2);
                continue;
            }
            else if (PlayerProfile.instance.ChallengesCompleted_Normal.Contains(NumberToCheck))
            {
                modt.CompletionTrophy.color = GlobalMiscSprites.instance.GetColorForTrophy(1);
                continue;
            }
            else if (PlayerProfile.instance.ChallengesCompleted_Easy.Contains(NumberToCheck))
            {
                modt.CompletionTrophy.color = GlobalMiscSprites.instance.GetColorForTrophy(0);
                continue;
            }
            else
            {
                modt.CompletionTrophy.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same selection as GetActiveModifiers but typed as RunModifier, skipping any duplicate value.
    /// </summary>
    public List<RunModifier> GetSelectedModifiers()
    {
        List<RunModifier> ModifiersToReturn = new List<RunModifier>();

        foreach (ModifierToggle modt in ModifierSelections)
        {
            if (modt.UIToggle.isOn && !ModifiersToReturn.Contains(modt.ThisModifier))
            {
                ModifiersToReturn.Add(modt.ThisModifier);
            }
        }

        return ModifiersToReturn;
    }

    public void StartGame()
    {
        // Does nothing while the selected character is locked.
        if (!CharacterSelection.instance.IsCurrentCharacterUnlocked())
        {
            return;
        }

        int GamemodeChoice = Gamemode.CurrentIndex;
        int DifficultyChoice = Difficulty.CurrentIndex;
        int DurationChoice = GameDuration.CurrentIndex;

        if (GlobalVariables.PlayerCanAdjustGameDuration == false)
        {
            // Without the duration setting, runs always use duration index 2, matching
            // TransferNewGameDetailsToProgressManager.
            DurationChoice = 2;
        }

        if (GamemodeChoice == 0)
        {
            if (DifficultyChoice == 0)
            {
                // Slot 0 of each per-mode stats array is incremented on every start of that mode
                // and difficulty.
                PlayerLifetimeStats.instance.GameStats_Traditional_Easy[0]++;
            }
            else if (DifficultyChoice == 1)
            {
                PlayerLifetimeStats.instance.GameStats_Traditional_Normal[0]++;
            }
            else if (DifficultyChoice == 2)
            {
                PlayerLifetimeStats.instance.GameStats_Traditional_Hard[0]++;
            }
            else if (DifficultyChoice == 3)
            {
                PlayerLifetimeStats.instance.GameStats_Traditional_Master[0]++;
            }
        }
        else if (GamemodeChoice == 1)
        {
            PlayerLifetimeStats.instance.GameStats_Endless[0]++;
        }

        PlayerLifetimeStats.instance.TotalGamesStarted++;

        ProgressManager.instance.GameJustEnded = false;
        // The first-boss bonus moves from the profile into this run and is consumed, so it applies
        // to one run only.
        ProgressManager.instance.BonusEffectActiveForReachingFistBossInPreviousRun = PlayerProfile.instance.BonusForReachingFirstBossAvailable;
        PlayerProfile.instance.BonusForReachingFirstBossAvailable = false;

        PlayerPreferences.instance.LatestGameModeSetting = GamemodeChoice;
        PlayerPreferences.instance.LatestDifficultySetting = DifficultyChoice;
        PlayerPreferences.instance.LatestDurationSetting = DurationChoice; ;
        PlayerPreferences.instance.LatestChallengesEnabled = GetActiveModifiers();

        CharacterSelection.instance.StartGameButtonWasClicked();

        // Order matters here. The old run save is deleted and ProgressManager reset before the new
        // details are copied in. The glory preference is read back from ProgressManager
        // afterwards, so it stores the clamped level actually used.
        SaveManager.instance.DeleteCurrentRunSave();
        TutorialManager.instance.ResetSeenTutorials();
        ProgressManager.instance.ResetValues();
        TransferNewGameDetailsToProgressManager();

        PlayerPreferences.instance.LatestGloryLevelSetting = ProgressManager.instance.GloryLevel;

        SaveManager.instance.SaveProfile();
        SaveManager.instance.SavePreferences();

        AudioManager.instance.PlayEffect("EnterBattle");
        // The scene changes only after profile and preferences are saved.
        SceneTransitionVisuals.instance.ChangeScene("Map", false);

        SteamIntegration.instance.UpdateLanguageSteamStats();

        if (GlobalVariables.PlayerCanAdjustGameDuration)
        {
            SteamIntegration.instance.UpdateGameDurationSteamStats();
        }            
    }

    /// <summary>
    /// Records the choice immediately as the preferred setting for the next visit.
    /// </summary>
    public void ToggleCautiousStart(bool Toggle)
    {
        AudioManager.instance.PlayEffect("UI_Toggle_" + Toggle.ToString());
        PlayerPreferences.instance.LatestCautiousStart = Toggle;
    }

    public void ToggleTutorialVisibility(bool Toggle)
    {
        AudioManager.instance.PlayEffect("UI_Toggle_" + Toggle.ToString());
        PlayerPreferences.instance.LatestTutorialEnabled = Toggle;
    }

    /// <summary>
    /// Copies the menu choices into ProgressManager for the new run. Mode and difficulty are cast
    /// straight from scroller indices, so the option lists must match the enum order. Glory effects
    /// are populated after GloryLevel is set, and modifier perks are granted to the first team
    /// member once ActiveRunModifiers holds the selection.
    /// </summary>
    private void TransferNewGameDetailsToProgressManager()
    {
        ProgressManager.instance.GameMode = (GameMode)Gamemode.CurrentIndex;
        ProgressManager.instance.GameDifficulty = (GameDifficulty)Difficulty.CurrentIndex;
        ProgressManager.instance.GameDuration = (GlobalVariables.PlayerCanAdjustGameDuration) ? GameDuration.CurrentIndex : 2;
        // Clamped again so the run never exceeds one level above the highest won, even if the
        // scroller holds a larger index.
        ProgressManager.instance.GloryLevel = Mathf.Clamp(AdditionalGlory.CurrentIndex + 1, 1, PlayerProfile.instance.HighestGloryLevelWon + 1);
        ProgressManager.instance.PopulateActivateGloryLevelEffects();
        ProgressManager.instance.ActiveRunModifiers = GetSelectedModifiers();
        ProgressManager.instance.CautiousStart = CautiousStartToggle.isOn;

        ProgressManager.instance.PlayerTeamName = PlayerPreferences.instance.LatestTeamName;
        // The selected character becomes team slot 0; its race is kept as the run's starting race.
        ProgressManager.instance.PlayerTeam[0] = CharacterSelection.instance.CurrentCharacterDetails;

        ProgressManager.instance.StartingRace = ProgressManager.instance.PlayerTeam[0].Race;

        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.StartWithBeast))
        {
            ProgressManager.instance.PlayerTeam[0].GainPerk(GlobalPerkDatabase.instance.GetSpecificPerk(CharacterSpeciality.Beast), false);
        }

        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.SpawnWithVisionaryPerk))
        {
            Perk VisionaryPerk = GlobalPerkDatabase.instance.GetSpecificPerk(CharacterSpeciality.RandomizeSkillsAfterUse);
            ProgressManager.instance.PlayerTeam[0].GainPerk(VisionaryPerk, false);
        }
        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.SpawnWithRandomPerk))
        {
            ProgressManager.instance.PlayerTeam[0].GainCompletelyRandomPerk(false);
        }

        int DefaultNumberOfMaps = GlobalVariables.DefaultNumberOfMaps;

        if ((int)ProgressManager.instance.GameMode == 0)
        {
            ProgressManager.instance.NumberOfMapsThisRun = DefaultNumberOfMaps;
        }

        if (ProgressManager.instance.GameMode == GameMode.Endless)
        {
            // Endless runs use 999 maps as their map count.
            ProgressManager.instance.NumberOfMapsThisRun = 999;
        }

        ProgressManager.instance.PlayerTotalGold = 0;

        ProgressManager.instance.SetupLootForStartingChest(
            CharacterSelection.instance.StartItemsForCurrentCharacter,
            CharacterSelection.instance.StartDiscoverablesForCurrentCharacter,
            CharacterSelection.instance.StartGoldForCurrentCharacter);

        // Space-separated summary: mode, difficulty, glory level, modifier count, cautious flag,
        // race. For example, Traditional on difficulty 1, glory 3, two modifiers and cautious
        // start yields "0 1 3 2 True " followed by the race.
        string gamedetails = ((int)ProgressManager.instance.GameMode).ToString() + " "
            + ((int)ProgressManager.instance.GameDifficulty).ToString() + " "
            + ProgressManager.instance.GloryLevel.ToString() + " "
            + ProgressManager.instance.ActiveRunModifiers.Count.ToString() + " "
            + ProgressManager.instance.CautiousStart.ToString() + " "
            + ProgressManager.instance.StartingRace.ToString();

        Debug.Log("Starting new game: " + gamedetails);

        LogWriter.instance.UpdateLatestRunDetails(gamedetails);

        // Runs after every run field above has been filled in.
        ProgressManager.instance.NewRunActions();
    }
}
