/*
 * Runs the end-of-run screen for a victory or a defeat. Both public entry points go through
 * CommonEndActions. It fills in the run details and profile icon, computes the score with the
 * endless or standard formula, fades the panel in with a DOTween sequence, submits the score and
 * turns it into player XP. GainXP applies the XP to the profile at once, while the XPBar animates
 * afterwards and receives HandleNextLevelUp as its level-up callback. That callback walks OldLevel
 * toward NewLevel and spawns staggered unlock entries under UnlockedParent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class RunEndCelebrations : MonoBehaviour
{
    // Singleton Instance
    public static RunEndCelebrations instance;
    
    
    [Header("Text Reference")]
    public TMPro.TextMeshProUGUI EndTextVictory;
    public TMPro.TextMeshProUGUI EndTextLoss;
    public TMPro.TextMeshProUGUI EndTextDescription;
	public TMPro.TextMeshProUGUI RunDetails;
    public TMPro.TextMeshProUGUI ScoreText;

    [Header("General References")]
    public GameObject EndPanel;
    public GameObject VictoryTrophy;
    public GameObject LossSymbol;
    public GameObject HighScoreText;
    public CanvasGroup EndPanelAlpha;

    [Header("Unlock References")]

    public GameObject UnlockedfeaturePrefab;
    public Transform UnlockedParent;
    
	[Header("Player XP Refs")]
    public XPBar PlayerProgress;
    public ParticleSystem VictoryParticles;
    
	[Header("Other Refs")]
    public Image PlayerProfileIcon;
    public Sprite DefaultProfileIcon;
    public PlayerUnlockables Unlockables;
	/// <summary>
	/// OldLevel is advanced one step per HandleNextLevelUp call and may never pass NewLevel.
	/// </summary>
	private int OldLevel;      // PlayerProfile.instance.PlayerProgressLevel Before gains
	private int NewLevel;      // PlayerProfile.instance.PlayerProgressLevel After gains

	
	
    /// <summary>
    /// Holds the running fade sequence; OnComplete clears it, so OnDisable only kills a sequence
    /// still in progress.
    /// </summary>
    private Sequence ActiveSequence;
    public Button MainMenuButton;
    
    #region ContinueButtonAdvancedStuff

    void Awake()
	{
		if(instance != null)
		{
			Debug.LogWarning("More than one instance of BattlePreviewManager");
			Destroy(this.gameObject);
			return;
		}

		instance = this;
	}

	#endregion

    public void ShowVictoryScreen()
    {
        // Runs before CommonEndActions so that a new HighestGloryLevelWon is already set when
        // CommonEndActions saves the profile.
        HandleGenericVictoryUnlocks();
        
        // Gameover screen
        CommonEndActions();
        
        // Deactivate  & Activate Victory Stuff
        this.EndTextVictory.gameObject.SetActive(true);
        this.EndTextLoss.gameObject.SetActive(false);
        VictoryTrophy.SetActive(true);
        LossSymbol.SetActive(false);
        this.EndTextDescription.SetText("<color=#FEFF62><i>" + LocalizationManager.GetTranslation("UI/END_VictoryDesc") + "</i></color>");
        
        // The victory particles start 0.8 s later, via a coroutine.
        StartCoroutine(ParticleSystemCountdown());
        AudioManager.instance.PlayEffectWithDelay("WinGame", 0.35f, 1f);
        AudioManager.instance.ToggleMusicToBackground(true, true);
        AudioManager.instance.PlayMusic("VictoryAmbiance");
    }

    public void ShowDefeatScreen()
    {
        // Gameover screen
        CommonEndActions();
        
        // Deactivate  & Activate Loss Stuff
        this.EndTextVictory.gameObject.SetActive(false);
        this.EndTextLoss.gameObject.SetActive(true);
        VictoryTrophy.SetActive(false);
        LossSymbol.SetActive(true);
	    this.EndTextDescription.SetText("<color=#B5B5B5><i>" + LocalizationManager.GetTranslation("UI/END_DefeatDesc") + "</i></color>");
        
        // Defeat plays only a sound: no particles and no music change.
        AudioManager.instance.PlayEffectWithDelay("LoseGame", 0.35f, 1f);
    }
    
    private void CommonEndActions()
	{
        // Stays disabled until the fade sequence completes, so the player cannot leave mid-fade.
        this.MainMenuButton.interactable = false;
		UpdateRunDetails();
		UpdatePlayerProfileIcon();
		HighScoreText.SetActive(false);
        // Alpha is zeroed before the panel is activated, so the panel never flashes fully visible.
        this.EndPanelAlpha.alpha = 0f;
        EndPanel.SetActive(true);

		// Save scores
		int score;
		if(ProgressManager.instance.GameMode == GameMode.Endless)
        {
            score = CalculateScoreForEndlessMode();
        }
		else
		{
			score = CalculateTotalScore();
		}
		// Cleared only after the score calculation has read it; resetting earlier would zero the
		// fight points of a standard run.
		ProgressManager.instance.PlayerCurrentScore = 0;		// Reset
		
		// The <NUMBER> token in the translated string is replaced by the score wrapped in size and
		// colour tags.
		ScoreText.SetText(LocalizationManager.GetTranslation("UI/END_Score").Replace("<NUMBER>", "<size=130%><color=#61FF60>" + score.ToString()));
		
		// Fading
		float StartDelay = 0.5f;
        ActiveSequence = DOTween.Sequence();
        		
		// Waits 0.5 s, then fades over 1 s, so the button unlocks about 1.5 s after the screen
		// opens; StartDelay is reused by the XP animation.
		ActiveSequence.AppendInterval(StartDelay)
            .Append(EndPanelAlpha.DOFade(1f, 1f))
            .OnComplete(() => {
                this.MainMenuButton.interactable = true;
                ActiveSequence = null;   // Done
            });

		
		// A new high score reveals HighScoreText, which was hidden a few lines above.
		SubmitScore(score);
		
		// XP handling
		int PlayerXPGained;
		if(ProgressManager.instance.GameMode == GameMode.Endless)
        {
            // Endless runs convert score to XP at three times the rate, e.g. a score of 120 gives
            // 360 XP before any multipliers.
            PlayerXPGained = Mathf.RoundToInt(score * 3f) ;			// For endless Mode more XP is gained
	    }
		else
		{
			PlayerXPGained = score;												// XP is based on score 1:1
		}
		
		// The global multiplier scales the XP, e.g. 360 with a multiplier of 1.5 becomes 540.
		PlayerXPGained = Mathf.RoundToInt(PlayerXPGained * GlobalVariables.PlayerXPGainMultiplier);     // Apply possible modifier

		
		if(GlobalVariables.PlayerCanAdjustGameDuration)							// Adjust a bit based on the game duration selected (smaller tournaments give less XP
        {
            // The multiplier is looked up by the selected GameDuration, which is used as an index.
            PlayerXPGained = Mathf.RoundToInt(PlayerXPGained * GlobalVariables.TournamentLengthMultipliers_playerXP[ProgressManager.instance.GameDuration]);
        }
		
        // If it's a new player that has not gained their first level, then give them a bunch of XP to hook them
        if(PlayerProfile.instance.PlayerProgressLevel == 1 && PlayerXPGained < PlayerProfile.instance.GetCurrentXPLimit())
        {
            Debug.Log(PlayerProfile.instance.GetCurrentXPLimit());
            // The bonus factor falls from 2.2 at zero XP to 1.05 at the level limit. With a limit
            // of 100, 10 XP gives t = 0.1, factor 2.085 and 21 XP; 50 XP gives factor 1.625 and 81
            // XP.
            PlayerXPGained = Mathf.RoundToInt(Mathf.Lerp(2.2f, 1.05f, (float)PlayerXPGained / (float)PlayerProfile.instance.GetCurrentXPLimit()) * PlayerXPGained );
        }

        // Must run after all the XP adjustments above, since it applies the XP to the profile at
        // once.
        HandlePlayerXP(PlayerXPGained, StartDelay);
		
		
		// Steam logic
		if(PlayerProfile.instance.PlayerProgressLevel >= GlobalVariables.PlayerMaxLevel){
			// Checked after the XP was applied, so a max level reached during this run already
			// counts.
			SteamIntegration.instance.UnlockAchievement("ACH_UNLOCK_EVERYTHING");
		}
		
		// Persists the score reset, the XP, the new level and any glory record.
		SaveManager.instance.SaveProfile();			// save in case player quits
				
		
			
		// Tutorial tip scheduling for the main menu button
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.16f, 0.58f), TutorialCategory.General, 30, 2f);
    }

	
	/// <summary>
	/// Combines the fight score and the visited nodes, then applies progression, difficulty, glory,
	/// modifier and duration multipliers, and finally scales by 10.
	/// </summary>
	private int CalculateTotalScore()
	{
		// Total Score is influenced my multiple factors

		float totalscore = 0f;
		
		// Demo mode returns the raw fight score, skipping every multiplier and the x10 factor.
		if(GlobalVariables.DemoMode)
		{
			return ProgressManager.instance.PlayerCurrentScore;
		}
		
		// How many points did the player score in the different fights?
		totalscore += ProgressManager.instance.PlayerCurrentScore;
		
		// How many nodes did the player visited?
		if(ProgressManager.instance.MapNodesVisited > 1) {				// Ship starts at map so does not count.
			// A single visited node adds nothing; from two nodes on, every visited node is
			// counted, including the first.
			totalscore += ProgressManager.instance.MapNodesVisited * GlobalVariables.ScorePerNode; }
		
		// Total Progression Value
		totalscore *= (3f + ProgressManager.instance.CurrentTotalProgressionValue) / 3f;
		
		// Difficulty Level
		totalscore *= (1  + 0.1f*(int)ProgressManager.instance.GameDifficulty);

		// Glory Level
		totalscore *= (1 + 0.075f*(ProgressManager.instance.GloryLevel - 1));	// 7.5% more
		
		// Modifiers
		totalscore *= ProgressManager.instance.GetTotalScoreMultiplierForModifiers();
		
		// Game duration
		if(ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.ShortTournament)){
			// Only one duration branch applies, and explicit tournament modifiers take precedence
			// over an adjustable duration; e.g. a value of 0.2 gives x1.2 for short and x0.8 for
			// long.
			totalscore *= 1+GlobalVariables.TournamentLengthMultiplierValue;
		}
		else if(ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.LongTournament)){
			totalscore *= 1-GlobalVariables.TournamentLengthMultiplierValue;
		}
		else if(GlobalVariables.PlayerCanAdjustGameDuration)
		{
			// Mirrors the duration multiplier around 1, so a table value of 0.8 becomes x1.2 and
			// 1.1 becomes x0.9.
			totalscore *= 2-GlobalVariables.TournamentLengthMultipliers_score[ProgressManager.instance.GameDuration];
		}

		// Example: 100 fight points plus 10 nodes at 5 each gives 150. Progression 3 makes it 300,
		// difficulty 2 makes it 360, glory 3 makes it 414, and with neutral modifiers the x10
		// gives 4140.
		totalscore *= 10f;
		
		// Rounded to the nearest integer by Mathf.RoundToInt.
		return Mathf.RoundToInt(totalscore);
	}
	
	/// <summary>
	/// Endless score ignores the fight points and uses only progression times score per level times
	/// the default map count.
	/// </summary>
	private int CalculateScoreForEndlessMode()
	{
		int PointsGainedInEndlessMode = 
			0
			+ Mathf.RoundToInt(ProgressManager.instance.CurrentTotalProgressionValue * GlobalVariables.Endless_ScorePerLevel * GlobalVariables.DefaultNumberOfMaps);
			
		return PointsGainedInEndlessMode;
	}

	/// <summary>
	/// The high-score store is keyed by game mode and difficulty. On a new record the text scales
	/// from zero with an overshoot ease, after a one-second delay.
	/// </summary>
	public void SubmitScore(int score)
    {
        bool IsANewHighscore = PlayerLifetimeStats.instance.SubmitHighScore(ProgressManager.instance.GameMode,  (int)ProgressManager.instance.GameDifficulty, score);
        
        if(IsANewHighscore)
        {
			HighScoreText.transform.localScale = Vector3.zero;
            HighScoreText.SetActive(true);
            HighScoreText.transform.DOScale(1f, .5f).SetEase(Ease.OutBack).SetDelay(1f);
        }
    }
	
	/// <summary>
	/// Tries the Steam avatar first, then the portrait of the starting race, and falls back to
	/// DefaultProfileIcon if the portrait is null or its lookup throws.
	/// </summary>
	private void UpdatePlayerProfileIcon()
	{
		// Get Steam Profile Icon
		Sprite SteamIcon = SteamIntegration.instance.TryToGetPlayerProfileIcon();
		
		if(SteamIcon != null){
			this.PlayerProfileIcon.sprite = SteamIcon;
		}
		else{
			// Get Profile Icon based on Starting Character Race
			try
            {
                Sprite RacialAvatar = GlobalCharacterData.instance.GetCharacterPortrait(ProgressManager.instance.StartingRace);
			    
			    if(RacialAvatar == null) {
				    this.PlayerProfileIcon.sprite = DefaultProfileIcon;
			    }
			    else { 
				    this.PlayerProfileIcon.sprite = RacialAvatar;
                }
            }
			catch
			{
                this.PlayerProfileIcon.sprite = DefaultProfileIcon;
            }
	    }
	}
	
	
	/// <summary>
	/// Increments before unlocking, so the unlocks belong to the level just reached. With OldLevel
	/// 3 and NewLevel 5, calls unlock 4 and then 5, and a third call only logs a warning.
	/// </summary>
	public void HandleNextLevelUp() {
		OldLevel = OldLevel+1;
		if(OldLevel > NewLevel)
		{
			Debug.LogWarning("Something went wrong with unlocks! Tried to unlock more than supposed");
			return;
		}
		HandleLevelUpUnlocks(OldLevel);
	}
	
	
	/// <summary>
	/// The bar is initialised from the pre-gain level and percentage; it must happen before GainXP
	/// changes those profile values.
	/// </summary>
	private void HandlePlayerXP(int XPGained, float startdelay)
	{
		// Drive XP bar gains via levels
		
		PlayerProgress.InitializeXPBar(
			PlayerProfile.instance.PlayerProgressLevel, 
			PlayerProfile.instance.GetCurrentXPPercentage(), 
			GlobalVariables.PlayerMaxLevel,
			this.HandleNextLevelUp);
		
		// Slows the bar so the level-up animation plays out.
		PlayerProgress.AdjustSpeedMultiplier(0.225f);								// Extra slow bar gains
		
		// Add XP to XP Pool. HandleNextLevelUp is called for every level up via the XPBar
		
		OldLevel = PlayerProfile.instance.PlayerProgressLevel;
		// GainXP changes the profile immediately; NewLevel is read afterwards to cap
		// HandleNextLevelUp.
		GainXP(XPGained);
		NewLevel = PlayerProfile.instance.PlayerProgressLevel;
		
		// Animate XP Bar Gains
		StartCoroutine(ForceFinalCheck(startdelay));
	}
	
	/// <summary>
	/// With the 0.5 s start delay it waits 2 s, matching the end of the panel fade. It then pushes
	/// the bar by the gap between the profile level and the bar's CurrentLevel, plus the final XP
	/// percentage.
	/// </summary>
	IEnumerator ForceFinalCheck(float startdelay)
	{
		yield return new WaitForSeconds(1.5f+startdelay);
		this.PlayerProgress.IncreaseXP(PlayerProfile.instance.PlayerProgressLevel - this.PlayerProgress.CurrentLevel, PlayerProfile.instance.GetCurrentXPPercentage());
	}
	
	
	/// <summary>
	/// Carries overflow across levels, rechecking the limit for each new level. E.g. 80 XP plus 50
	/// against a limit of 100 levels up once and leaves 30. At max level the XP is cleared and the
	/// loop stops.
	/// </summary>
	void GainXP(int number)
	{
		PlayerProfile.instance.PlayerCurrentXP += number;
		
		// Check if this caused levelups
		while(true)
		{
            if (PlayerProfile.instance.PlayerProgressLevel >= GlobalVariables.PlayerMaxLevel) // Max lvl
            { 
                PlayerProfile.instance.PlayerCurrentXP = 0;
                break;
            }
            
            int xplimit = PlayerProfile.instance.GetCurrentXPLimit();
			if(PlayerProfile.instance.PlayerCurrentXP >= xplimit){
                PlayerProfile.instance.PlayerCurrentXP -= xplimit;
				GainLevel();								// Level up
			}
			else{
				break;					// Leave loop
			}			
		}
	}
	
	/// <summary>
	/// Clears XP on reaching max level; GainXP's loop then stops on its next max-level check.
	/// </summary>
	void GainLevel()
	{
		PlayerProfile.instance.PlayerProgressLevel++;
        if(PlayerProfile.instance.PlayerProgressLevel >= GlobalVariables.PlayerMaxLevel) // Max lvl
        {
            PlayerProfile.instance.PlayerCurrentXP = 0;    // Empty it
        }

	}
	
	
	
	/// <summary>
	/// Builds one line per detail. Glory appears only above level 1, the challenge count only when
	/// modifiers are active, and endless mode shows CurrentTournamentLevel - 1 as the levels
	/// cleared.
	/// </summary>
	private void UpdateRunDetails()
	{
		string Details = "";
		
		Details += 	LocalizationManager.GetTranslation("DETAILS/Gamemode").Replace("<NUMBER>", "<size=130%><color=#FFECA8>"+ LocalizationManager.GetTranslation("GAMEMODE/"+ProgressManager.instance.GameMode.ToString()+"_name")+"</size></color>" ) +"\n";
		Details += 	LocalizationManager.GetTranslation("DETAILS/Difficulty").Replace("<NUMBER>", "<size=130%><color=#FFECA8>"+ LocalizationManager.GetTranslation("DIFFICULTY/"+ProgressManager.instance.GameDifficulty.ToString()) +"</size></color>" )+"\n";
        if(ProgressManager.instance.GloryLevel > 1) { Details += LocalizationManager.GetTranslation("DETAILS/GloryLevel").Replace("<NUMBER>", "<size=130%><color=#FFECA8>"+ (ProgressManager.instance.GloryLevel).ToString()+"</size></color>"  )+"\n"; }
		if(ProgressManager.instance.ActiveRunModifiers.Count > 0) { Details += LocalizationManager.GetTranslation("DETAILS/ActiveChallenges").Replace("<NUMBER>", "<size=130%><color=#FFECA8>"+ (ProgressManager.instance.ActiveRunModifiers.Count).ToString()+"</size></color>"  )+"\n"; }
		
		
		// How many tournaments were won in endless mode?
		if(ProgressManager.instance.GameMode == GameMode.Endless) {
			Details += 	LocalizationManager.GetTranslation("UI/END_Endless_LevelsCleared").Replace("<NUMBER>", "<size=130%><color=#FFECA8>"+ (ProgressManager.instance.CurrentTournamentLevel-1).ToString() +"</size></color>" )+"\n";
		}

		RunDetails.SetText(Details);
	}
	
	
	/// <summary>
	/// Records a new highest glory level and announces the next one only while below
	/// HighestGloryLevel. Achievements are sent for every glory level from 2 up to the current one;
	/// glory 1 unlocks none.
	/// </summary>
	private void HandleGenericVictoryUnlocks()
	{
		if(ProgressManager.instance.GloryLevel > PlayerProfile.instance.HighestGloryLevelWon){
			PlayerProfile.instance.HighestGloryLevelWon = ProgressManager.instance.GloryLevel;
			
			// Unlock and show next Glory Level
			if(ProgressManager.instance.GloryLevel < GlobalVariables.HighestGloryLevel){
				StartCoroutine(ShowUnlockWithDelay(0f, LocalizationManager.GetTranslation("DETAILS/GloryLevel_alt").Replace("<NUMBER>", (ProgressManager.instance.GloryLevel+1).ToString() ), LocalizationManager.GetTranslation("UI/END_Unlocks_GloryLevel_tooltip") , null));
			}
		}
		
		
		// Unlock Steam Achievements
		for(int g=2; g<=ProgressManager.instance.GloryLevel; g++)
		{
			SteamIntegration.instance.UnlockAchievement("ACH_GLORY_"+g.ToString());
		}
	}
	
	
	
	
	
	/// <summary>
	/// Entries are spaced 0.3 s apart: first the feature unlocks from PlayerUnlockables, then one
	/// summary entry each for skills, perks and items, only when that list is non-empty.
	/// </summary>
	private void HandleLevelUpUnlocks(int level)
	{
		float delay; 

		// Unlock DataForm elements
		delay = 0f;
		float delaybetween = 0.3f;
		
		
		(string, string) title_and_description;
		foreach(var item in Unlockables.GetUnlockablesForLevel(level))
		{
			title_and_description = item;
			StartCoroutine(ShowUnlockWithDelay(delay, title_and_description.Item1, title_and_description.Item2 , null));
			delay += delaybetween;
		}
		
		
		List<ITooltippable> UnlockedSkills = GlobalSkillList.instance.GetAllUnlockablesForLevel(level);
		List<ITooltippable> UnlockedPerks = GlobalPerkDatabase.instance.GetAllUnlockablesForLevel(level);
		List<ITooltippable> UnlockedItems = GlobalItemDatabase.instance.GetAllUnlockablesForLevel(level);
		
		// New Unlockables Announce
		if(UnlockedSkills.Count > 0)
		{
			StartCoroutine(ShowUnlockWithDelay(delay, LocalizationManager.GetTranslation("UI/END_Unlocks_NewSkills"), "" , UnlockedSkills, false));
			delay += delaybetween;
		}
		if(UnlockedPerks.Count > 0)
		{
			// Only the perk entry passes true for the Perks flag.
			StartCoroutine(ShowUnlockWithDelay(delay, LocalizationManager.GetTranslation("UI/END_Unlocks_NewPerks"), "" , UnlockedPerks, true));
			delay += delaybetween;
		}
		if(UnlockedItems.Count > 0)
		{
			StartCoroutine(ShowUnlockWithDelay(delay, LocalizationManager.GetTranslation("UI/END_Unlocks_NewItems"), "" , UnlockedItems, false));
			delay += delaybetween;
		}
	}
	
	

	
	/// <summary>
	/// Waits the given delay so several unlocks announced in the same frame appear one after
	/// another.
	/// </summary>
	private IEnumerator ShowUnlockWithDelay(float delay, string title, string tooltip, List<ITooltippable> UnlockedItems, bool Perks = false)
	{
		yield return new WaitForSeconds(delay);
		ShowNewUnlock(title, tooltip, UnlockedItems, Perks);
	}
	
	
	/// <summary>
	/// Creates the entry under UnlockedParent and fades it in. It forces an immediate layout
	/// rebuild so the new entry is positioned in the same frame, then plays the unlock sound.
	/// </summary>
	public void ShowNewUnlock(string unlockedtitle, string texttooltip, List<ITooltippable> UnlockedTooltips, bool Perks = false)
	{
		var new_item = Instantiate(UnlockedfeaturePrefab, UnlockedParent);
		UnlockedFeature target = new_item.GetComponent<UnlockedFeature>();
		target.InitializeDetails(unlockedtitle, texttooltip, UnlockedTooltips, Perks);
		target.alpha.DOFade(1f,0.5f);
		
		LayoutRebuilder.ForceRebuildLayoutImmediate(UnlockedParent.GetComponent<RectTransform>());
		
		AudioManager.instance.PlayEffect("UnlockFeature", 1f); // Sound effect
	}
	/// <summary>
	/// Clicks are only possible once the fade sequence has made the button interactable.
	/// </summary>
	public void MainMenuButtonClicked()
    {
	    AudioManager.instance.PlayEffect("UI_Click", 1f);
		ProgressManager.instance.EnterMainMenu();
    }
	
	#region Particles

	/// <summary>
	/// Delays the particles by 0.8 s so they start after the panel has begun to appear.
	/// </summary>
	IEnumerator ParticleSystemCountdown()
	{
		yield return new WaitForSeconds(0.8f);
		VictoryParticles.Play();
	}

    #endregion
    
    
	
	#region Destruction

    /// <summary>
    /// Kills the fade if the object is disabled mid-fade, so its OnComplete does not run on a
    /// disabled screen.
    /// </summary>
    private void OnDisable()
    {
        if(this.ActiveSequence == null) { return; }
        
        this.ActiveSequence.Kill();
    }

	#endregion
}
