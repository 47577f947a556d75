/*
 * Keeps the options panel's controls and the PlayerPreferences singleton in step, and applies
 * display, frame-rate and audio settings to the engine. InitializeOptions fills the dropdowns,
 * mutes the panel's own feedback sounds for one frame, chooses a resolution and frame rate from
 * the display on a first run, then applies the stored preferences and copies them into the
 * controls. The dropdown indices match the fixed tables in SetFPS and IndexToWidthAndHeight.
 * Display, audio and slider handlers write their preference at once, while the gameplay toggles
 * are copied into PlayerPreferences only by SaveOptionsValues when the window closes. Resolution
 * changes run in a coroutine that steps down the table until the screen reports the requested
 * size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class OptionsMenu : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; every other instance destroys itself.
	/// </summary>
	public static OptionsMenu instance;

	public GameObject OptionsWindow;
	public GameObject KeybindingsWindow;
	public GameObject AdvancedGameplayOptions;

	[Space(10)]
	public GameObject PixelPerfectIcon;
	public Toggle DebugToggle;
	public Toggle ScreenShakeToggle;
	public Toggle BattleIntroToggle;
	public Toggle ActiveOutlineToggle;
	public Toggle AudienceToggle;
	public Toggle AltColorsToggle;
	public Toggle FastAIToggle;
	public Toggle FastLootingToggle;
	public Toggle GoblinSponsorToggle;
	public Toggle PermanentOutlinesToggle;

	[Space(10)]
	public Toggle Fullscreen;
	public Toggle VSync;
	public TMP_Dropdown Resolution;
	public TMP_Dropdown Framerate;

	[Space(10)]
	public Slider AudioMaster;
	public Slider AudioEffects;
	public Slider AudioMusic;
	public Toggle AudioMute;

	[Space(10)]
	public Toggle ShowTutorialsToggle;
	public Toggle TooltipSoundsToggle;
	public Toggle TooltipsNeedClickToggle;
	public Toggle RunInBackgroundToggle;
	public Toggle CompareEquipmentToggle;
	
	[Space(10)]
	public Slider BattleTooltipDelaySlider;
	public Slider TooltipSizeSlider;

	/// <summary>
	/// While true, the click, toggle and slider feedback sounds are skipped, so applying saved
	/// settings in code makes no noise. InitializeOptions sets it, and DelayDesoundSet clears it
	/// one frame later.
	/// </summary>
	public bool DisableSounds;
	void Awake()
	{
		// A second copy destroys its whole GameObject and returns before it can replace the stored
		// instance.
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
	}

	/// <summary>
	/// The dropdowns are filled before anything reads their indices. DisableSounds is set before
	/// the setters run, and DelayDesoundSet only clears it after yielding a frame, so every call
	/// made synchronously below stays silent.
	/// </summary>
	public void InitializeOptions()
	{
		DisableSounds = true;

		RefreshFramerateSettings();
		RefreshResolutionSettings();

		StartCoroutine(DelayDesoundSet());
		AdvancedGameplayOptions.SetActive(false);

		bool DoWeDetermineResolutionNow = false;
		// No saved preferences means this is a first launch.
		if(!SaveManager.instance.DoesPlayerPreferencesSaveExist()) { DoWeDetermineResolutionNow = true; }
		if(DoWeDetermineResolutionNow)
		{
			// SavePreferences runs in the same frame that SetResolution only starts its coroutine,
			// so it stores the index DetermineFirstTimeResolutionAndFPS picked, before any
			// step-down.
			DetermineFirstTimeResolutionAndFPS();
			SetResolution(PlayerPreferences.instance.LatestResolutionSetting);
			SetFPS(PlayerPreferences.instance.LatestFramerateSetting);
			SaveManager.instance.SavePreferences();
		}

		// Runs on every start. On a first launch it applies the frame rate a second time.
		InitializeSettingsBasedOnPreferences();
	}
	/// <summary>
	/// Entries 0 to 6 are 30, 60, 90, 120, 144, 240 and the localized unlimited label, matching the
	/// cases in SetFPS. The last label is looked up at call time, so calling this again refreshes
	/// its text.
	/// </summary>
	public void RefreshFramerateSettings()
	{
		Framerate.ClearOptions();
		Framerate.options.Add(new TMP_Dropdown.OptionData(30.ToString()));
		Framerate.options.Add(new TMP_Dropdown.OptionData(60.ToString()));
		Framerate.options.Add(new TMP_Dropdown.OptionData(90.ToString()));
		Framerate.options.Add(new TMP_Dropdown.OptionData(120.ToString()));
		Framerate.options.Add(new TMP_Dropdown.OptionData(144.ToString()));
		Framerate.options.Add(new TMP_Dropdown.OptionData(240.ToString()));
		Framerate.options.Add(new TMP_Dropdown.OptionData(I2.Loc.LocalizationManager.GetTranslation("UI.OPTIONS/Unlimited")));

		Framerate.RefreshShownValue();
		// SetValueWithoutNotify restores the stored index without raising the dropdown's change
		// event.
		Framerate.SetValueWithoutNotify(PlayerPreferences.instance.LatestFramerateSetting);
	}
	/// <summary>
	/// Entry order must match IndexToWidthAndHeight: index 4 is 1920 x 1080, the index
	/// TryToSetResolution and DetermineFirstTimeResolutionAndFPS use as their default.
	/// </summary>
	private void RefreshResolutionSettings()
	{
		Resolution.ClearOptions();

		Resolution.options.Add(new TMP_Dropdown.OptionData("960 x 540"));
		Resolution.options.Add(new TMP_Dropdown.OptionData("1280 x 720"));
		Resolution.options.Add(new TMP_Dropdown.OptionData("1366 x 768"));
		Resolution.options.Add(new TMP_Dropdown.OptionData("1600 x 900"));
		Resolution.options.Add(new TMP_Dropdown.OptionData("1920 x 1080"));
		Resolution.options.Add(new TMP_Dropdown.OptionData("2560 x 1440"));
		Resolution.options.Add(new TMP_Dropdown.OptionData("2880 x 1620"));

		Resolution.RefreshShownValue();
		Resolution.SetValueWithoutNotify(PlayerPreferences.instance.LatestResolutionSetting);
	}
	/// <summary>
	/// Applies the stored audio, frame-rate, VSync and mute settings, then copies every preference
	/// into the controls.
	/// </summary>
	public void InitializeSettingsBasedOnPreferences()
	{
		AudioManager.instance.OptionsSetMasterVolume();
		SetFPS(PlayerPreferences.instance.LatestFramerateSetting);
		ToggleVSync(PlayerPreferences.instance.LatestVSyncSetting);
		ToggleMute(PlayerPreferences.instance.LatestMuteSetting);
		
		UpdateOptionsValuesWithCurrentStatus();
	}
	/// <summary>
	/// Reads activeSelf before flipping it. On close, the gameplay toggles are saved and the
	/// advanced panel is hidden. On open, the controls are reloaded from PlayerPreferences, so
	/// toggle changes that were never saved do not show.
	/// </summary>
	public void ToggleOptionsMenu()
	{
		if(OptionsWindow.activeSelf)
		{
			AudioManager.instance.PlayEffect("UI_Back", 1f);

			SaveOptionsValues();
			AdvancedGameplayOptions.SetActive(false);
		}
		else
		{
			AudioManager.instance.PlayEffect("UI_Click", 1f);
			UpdateOptionsValuesWithCurrentStatus();
		}
		
		OptionsWindow.SetActive(!OptionsWindow.activeSelf);
	}
	/// <summary>
	/// Closing the keybindings window saves through KeyBindingMenu; opening it only plays a sound.
	/// </summary>
	public void ToggleKeyBindingsMenu()
	{
		if(KeybindingsWindow.activeSelf)
		{
			AudioManager.instance.PlayEffect("UI_Back", 1f);
			KeyBindingMenu.instance.SaveKeybindings();
		}
		else
		{
			AudioManager.instance.PlayEffect("UI_Click", 1f);
		}

		KeybindingsWindow.SetActive(!KeybindingsWindow.activeSelf);
	}
	public void ToggleAdvancedGameplayOptions()
	{
		if(AdvancedGameplayOptions.activeSelf)
		{
			AudioManager.instance.PlayEffect("UI_Back", 1f);
		}
		else
		{
			AudioManager.instance.PlayEffect("UI_Click", 1f);
		}

		AdvancedGameplayOptions.SetActive(!AdvancedGameplayOptions.activeSelf);
	}

	/// <summary>
	/// The effect name comes from the bool, so true plays "UI_Toggle_True" and false plays
	/// "UI_Toggle_False".
	/// </summary>
	public void ToggleButtonWasClicked(bool Toggle)
	{
		if(DisableSounds) { return; }
		AudioManager.instance.PlayEffect("UI_Toggle_" + Toggle.ToString(), 1f);
	}
	public void SliderWasAdjusted()
	{
		if(DisableSounds) { return; }
		AudioManager.instance.PlayEffect("UI_Slider", 1f);
	}
	/// <summary>
	/// Every write uses the WithoutNotify form, so filling the controls triggers no handler,
	/// preference write or sound.
	/// </summary>
	public void UpdateOptionsValuesWithCurrentStatus()
	{
		DebugToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.Debugmode);
		ScreenShakeToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.ScreenShakeEnabled);
		BattleIntroToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.ShowBattleIntro);
		ActiveOutlineToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.HighlightUnitWithTurn);
		AudienceToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.ShowAudience);
		AltColorsToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.EnableCharacterColorVariation);
		ShowTutorialsToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestTutorialEnabled);
		TooltipSoundsToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.PlayTooltipOpenSounds);
		TooltipsNeedClickToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.BattlefieldTooltipsNeedClick);
		BattleTooltipDelaySlider.SetValueWithoutNotify(PlayerPreferences.instance.DelayForBattlefieldTooltips);
		TooltipSizeSlider.SetValueWithoutNotify(PlayerPreferences.instance.TooltipSizeMultiplier);
		FastAIToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.FastAI);
		FastLootingToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.QuickChest);
		GoblinSponsorToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.GoblinSponsor);
		PermanentOutlinesToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.PermanentUnitOutlines);

		RunInBackgroundToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestRunInBackground);
		CompareEquipmentToggle.SetIsOnWithoutNotify(PlayerPreferences.instance.ShowComparisonTooltips);
		AudioMaster.SetValueWithoutNotify(PlayerPreferences.instance.LatestMasterVolume);
		AudioMusic.SetValueWithoutNotify(PlayerPreferences.instance.LatestMusicVolume);
		AudioEffects.SetValueWithoutNotify(PlayerPreferences.instance.LatestEffectsVolume);
		Resolution.SetValueWithoutNotify(PlayerPreferences.instance.LatestResolutionSetting);
		Framerate.SetValueWithoutNotify(PlayerPreferences.instance.LatestFramerateSetting);
		Fullscreen.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestFullscreenSetting);
		VSync.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestVSyncSetting);
		AudioMute.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestMuteSetting);
	}
	/// <summary>
	/// The outline check must stay above the assignment to PermanentUnitOutlines, because it
	/// compares the old value with the toggle. It acts only in the Battle scene, and any exception
	/// there is swallowed. Only the gameplay toggles are copied here; the other controls were
	/// already stored by their handlers.
	/// </summary>
	public void SaveOptionsValues()
	{
		if(PlayerPreferences.instance.PermanentUnitOutlines != PermanentOutlinesToggle.isOn)
		{
			if (SceneManager.GetActiveScene().name == "Battle")
			{
				try { UnitBattleManager.instance.MakeAdjustmentsForPermanentUnitOutlines(PermanentOutlinesToggle.isOn); }
				catch {}
			}
		}
		
		PlayerPreferences.instance.Debugmode = DebugToggle.isOn;
		PlayerPreferences.instance.ScreenShakeEnabled = ScreenShakeToggle.isOn;
		PlayerPreferences.instance.ShowBattleIntro = BattleIntroToggle.isOn;
		PlayerPreferences.instance.HighlightUnitWithTurn = ActiveOutlineToggle.isOn;
		PlayerPreferences.instance.ShowAudience = AudienceToggle.isOn;
		PlayerPreferences.instance.EnableCharacterColorVariation = AltColorsToggle.isOn;
		PlayerPreferences.instance.FastAI = FastAIToggle.isOn;
		PlayerPreferences.instance.QuickChest = FastLootingToggle.isOn;
		PlayerPreferences.instance.GoblinSponsor = GoblinSponsorToggle.isOn;
		PlayerPreferences.instance.PermanentUnitOutlines = PermanentOutlinesToggle.isOn;
		PlayerPreferences.instance.LatestTutorialEnabled = ShowTutorialsToggle.isOn;
		PlayerPreferences.instance.BattlefieldTooltipsNeedClick = TooltipsNeedClickToggle.isOn;
		PlayerPreferences.instance.PlayTooltipOpenSounds = TooltipSoundsToggle.isOn;
		PlayerPreferences.instance.ShowComparisonTooltips = CompareEquipmentToggle.isOn;

		SaveManager.instance.SavePreferences();
	}

	/// <summary>
	/// Index 6 sets targetFrameRate to 0. Any other index outside 0 to 6 sets 60 but is still
	/// stored as given, so index 9 runs at 60 and saves 9.
	/// </summary>
	public void SetFPS(int index)
	{
		if(index == 0) { Application.targetFrameRate = 30; }
		else if(index == 1) { Application.targetFrameRate = 60; }
		else if(index == 2) { Application.targetFrameRate = 90; }
		else if(index == 3) { Application.targetFrameRate = 120; }
		else if(index == 4) { Application.targetFrameRate = 144; }
		else if(index == 5) { Application.targetFrameRate = 240; }
		else if(index == 6) { Application.targetFrameRate = 0; }
		else { Application.targetFrameRate = 60; }
		
		PlayerPreferences.instance.LatestFramerateSetting = index;

		if(!DisableSounds) { AudioManager.instance.PlayEffect("UI_Click", 1f); }
	}
	/// <summary>
	/// A vSyncCount of 1 waits for each vertical blank. While it is above zero, Unity ignores
	/// Application.targetFrameRate, so the frame-rate dropdown has no effect.
	/// </summary>
	public void ToggleVSync(bool toggle)
	{
		if(toggle) { QualitySettings.vSyncCount = 1; }
		else { QualitySettings.vSyncCount = 0; }
		
		PlayerPreferences.instance.LatestVSyncSetting = toggle;

		ToggleButtonWasClicked(toggle);
	}
	/// <summary>
	/// Mutes both the effect and music players. On the Map scene, playing event ambience has its
	/// volume recomputed, and the try/catch keeps going when that manager is absent.
	/// </summary>
	public void ToggleMute(bool toggle)
	{
		PlayerPreferences.instance.LatestMuteSetting = toggle;
		AudioManager.instance.EffectPlayer.mute = toggle;
		AudioManager.instance.MusicPlayer.mute = toggle;

		try { if(SceneManager.GetActiveScene().name == "Map") { if(MapEventManager.instance.EventAmbience.isPlaying) { MapEventManager.instance.UpdateEventAmbianceVolume(); } } }
		catch {}

		ToggleButtonWasClicked(toggle);
	}
	/// <summary>
	/// The preference is stored before OptionsSetMasterVolume, which takes no argument. Master
	/// volume also refreshes map ambience or battle audience sounds if they are playing; effects
	/// volume refreshes only the audience, and music volume only the ambience.
	/// </summary>
	public void SetMasterVolume(float vol)
	{	
		PlayerPreferences.instance.LatestMasterVolume = vol;
		AudioManager.instance.OptionsSetMasterVolume();
		
		SliderWasAdjusted();

		try
		{
			if(SceneManager.GetActiveScene().name == "Map" && MapEventManager.instance.EventAmbience.isPlaying) { MapEventManager.instance.UpdateEventAmbianceVolume(); }
			else if(SceneManager.GetActiveScene().name == "Battle" && AudienceManager.instance.AudienceSounds.isPlaying) { AudienceManager.instance.UpdateAudienceTargetVolume(); }
		}
		catch {}
	}
	/// <summary>
	/// Only the battle audience sounds are refreshed here.
	/// </summary>
	public void SetEffectsVolume(float vol)
	{	
		PlayerPreferences.instance.LatestEffectsVolume = vol;
		AudioManager.instance.OptionsSetEffectsVolume();
		
		SliderWasAdjusted();

		try { if(SceneManager.GetActiveScene().name == "Battle") { if(AudienceManager.instance.AudienceSounds.isPlaying) { AudienceManager.instance.UpdateAudienceTargetVolume(); } } }
		catch {}
	}
	/// <summary>
	/// Only map event ambience is refreshed here.
	/// </summary>
	public void SetMusicVolume(float vol)
	{	
		PlayerPreferences.instance.LatestMusicVolume = vol;
		AudioManager.instance.OptionsSetMusicVolume();

		SliderWasAdjusted();

		try { if(SceneManager.GetActiveScene().name == "Map") { if(MapEventManager.instance.EventAmbience.isPlaying) { MapEventManager.instance.UpdateEventAmbianceVolume(); } } }
		catch {}
	}
	/// <summary>
	/// Both tooltip sliders only store the value and play the slider sound.
	/// </summary>
	public void SetTooltipDelay(float value)
	{	
		PlayerPreferences.instance.DelayForBattlefieldTooltips = value;
		
		SliderWasAdjusted();
	}
	public void SetTooltipSize(float value)
	{	
		PlayerPreferences.instance.TooltipSizeMultiplier = value;

		SliderWasAdjusted();
	}

	/// <summary>
	/// Applied to the engine at once as well as stored.
	/// </summary>
	public void AdjustRunInBackground(bool value)
	{	
		PlayerPreferences.instance.LatestRunInBackground = value;
		Application.runInBackground = value;
		
		ToggleButtonWasClicked(value);
	}

	IEnumerator SetResolutionWithDelay(int index)
	{
		yield return null;
		SetResolution(index);
	}
	/// <summary>
	/// Returns before the resolution takes effect, since the coroutine finishes in a later frame.
	/// The click plays now, not when the result is known.
	/// </summary>
	public void SetResolution(int index)
	{
		StartCoroutine(TryToSetResolution(index));

		if(!DisableSounds) { AudioManager.instance.PlayEffect("UI_Click", 1f); }
	}
	/// <summary>
	/// Tries the requested entry first, then each smaller one. On a 1920 x 1080 monitor, index 6
	/// (2880 x 1620) fails, index 5 fails and index 4 matches, so index 4 is stored and shown. If
	/// index 0 also fails, it forces 1920 x 1080 windowed and logs a warning.
	/// </summary>
	IEnumerator TryToSetResolution(int StartingIndex)
	{
		int CurrentIndex = StartingIndex;

		while(true)
		{
			int width = 0; int height = 0;
			IndexToWidthAndHeight(CurrentIndex, ref width, ref height);
			
			Screen.SetResolution(width, height, PlayerPreferences.instance.LatestFullscreenSetting);
			// Waits one frame so that Screen.width and Screen.height show the outcome of the
			// request.
			yield return null; // delay to check

			if(Screen.width == width && Screen.height == height)
			{
				Debug.Log($"{Screen.width} x {Screen.height} is OK. Setting.");
				break;
			}

			if(CurrentIndex <= 0)
			{
				Screen.SetResolution(1920, 1080, false);
				
				PlayerPreferences.instance.LatestResolutionSetting = 4;
				Resolution.SetValueWithoutNotify(PlayerPreferences.instance.LatestResolutionSetting);

				PlayerPreferences.instance.LatestFullscreenSetting = false;
				Fullscreen.SetIsOnWithoutNotify(PlayerPreferences.instance.LatestFullscreenSetting);
				
				Debug.LogWarning($"ISSUE WITH RESOLUTION SETTING - Reverting to 1080");
				LogWriter.instance.AddToLog($"ISSUE WITH RESOLUTION SETTING - Reverting to 1080");

				break;
			}

			Debug.Log($"{width} x {height} was not OK. (Currently: {Screen.width} x {Screen.height})");
			CurrentIndex--;
		}

		PlayerPreferences.instance.LatestResolutionSetting = CurrentIndex;
		Resolution.SetValueWithoutNotify(PlayerPreferences.instance.LatestResolutionSetting);
	}

	/// <summary>
	/// Returns the size through the ref parameters. Any index outside 0 to 6 gives 1920 x 1080.
	/// </summary>
	void IndexToWidthAndHeight(int index, ref int width, ref int height)
	{
		int XWidth = 0;
		int XHeight = 0;

		if(index == 0) { XWidth = 960; XHeight = 540; }
		else if(index == 1) { XWidth = 1280; XHeight = 720; }
		else if(index == 2) { XWidth = 1366; XHeight = 768; }
		else if(index == 3) { XWidth = 1600; XHeight = 900; }
		else if(index == 4) { XWidth = 1920; XHeight = 1080; }
		else if(index == 5) { XWidth = 2560; XHeight = 1440; }
		else if(index == 6) { XWidth = 2880; XHeight = 1620; }
		else { XWidth = 1920; XHeight = 1080; }

		width = XWidth; height = XHeight;
	}

	bool CheckIfResolutionFitsScreen(int index, int x, int y)
	{
		int CurrentScreenWidth = Screen.currentResolution.width;
		int CurrentScreenHeight = Screen.currentResolution.height;

		float AspectRatio = (float)CurrentScreenWidth / (float)CurrentScreenHeight;
		Debug.Log("Aspect Ratio: " + AspectRatio);

		bool FitsRatio = true;
		if(Mathf.Abs(AspectRatio - 1.77f) > 0.05f)
		{
			Debug.Log("Aspect ratio didn't fit. " + Mathf.Abs(AspectRatio - 1.77f));
			FitsRatio = false;
		}

		if(CurrentScreenWidth < x || CurrentScreenHeight < y || !FitsRatio)
		{
			Debug.Log("Resolution does not fit / Checked: " + x + " " + y + " " + index + "   |   Actuals: " + CurrentScreenWidth + " / " + CurrentScreenHeight);
			return false;
		}

		return true;
	}

	/// <summary>
	/// TryToSetResolution reads the fullscreen flag from PlayerPreferences, so the flag is stored
	/// first and the current resolution is then applied again.
	/// </summary>
	public void ToggleFullScreen(bool toggle)
	{
		PlayerPreferences.instance.LatestFullscreenSetting = toggle;
		SetResolution(PlayerPreferences.instance.LatestResolutionSetting);

		if(!DisableSounds) { ToggleButtonWasClicked(toggle); }
	}

	/// <summary>
	/// Only shows or hides the icon.
	/// </summary>
	public void TogglePixelPerfectIcon(bool toggle)
	{
		PixelPerfectIcon.SetActive(toggle);
	}
	/// <summary>
	/// Picks the largest table entry that fits inside the display, and chooses fullscreen only when
	/// the display height equals that entry's height. A 2560 x 1600 display gets index 5 (2560 x
	/// 1440), windowed, because 1600 is not 1440. Anything smaller than 960 x 540 gets index 4,
	/// windowed.
	/// </summary>
	public void DetermineFirstTimeResolutionAndFPS()
	{
		int StartWidth = Display.main.systemWidth;
		int StartHeight = Display.main.systemHeight;

		int StartResolution = 4;
		bool StartFullscreen = true;

		if(StartWidth >= 2880 && StartHeight >= 1620)
		{
			StartResolution = 6;
			if(StartHeight == 1620) { StartFullscreen = true; }
			else { StartFullscreen = false; }
		}
		else if(StartWidth >= 2560 && StartHeight >= 1440)
		{
			StartResolution = 5;
			if(StartHeight == 1440) { StartFullscreen = true; }
			else { StartFullscreen = false; }
		}
		else if(StartWidth >= 1920 && StartHeight >= 1080)
		{
			StartResolution = 4;
			if(StartHeight == 1080) { StartFullscreen = true; }
			else { StartFullscreen = false; }
		}
		else if(StartWidth >= 1600 && StartHeight >= 900)
		{
			StartResolution = 3;
			if(StartHeight == 900) { StartFullscreen = true; }
			else { StartFullscreen = false; }
		}
		else if(StartWidth >= 1366 && StartHeight >= 768)
		{
			StartResolution = 2;
			if(StartHeight == 768) { StartFullscreen = true; }
			else { StartFullscreen = false; }
		}
		else if(StartWidth >= 1280 && StartHeight >= 720)
		{
			StartResolution = 1;
			if(StartHeight == 720) { StartFullscreen = true; }
			else { StartFullscreen = false; }
		}
		else if(StartWidth >= 960 && StartHeight >= 540)
		{
			StartResolution = 0;
			if(StartHeight == 540) { StartFullscreen = true; }
			else { StartFullscreen = false; }
		}
		else
		{
			StartResolution = 4;
			StartFullscreen = false;
			Debug.Log("Default to 1080p");
		}

		PlayerPreferences.instance.LatestFullscreenSetting = StartFullscreen;
		PlayerPreferences.instance.LatestResolutionSetting = StartResolution;

		// Keeps 60 if reading the refresh rate throws.
		int StartingRefreshRate = 60;
		try { StartingRefreshRate = Screen.currentResolution.refreshRate; }
		catch {}

		// Maps to the highest dropdown rate not above the monitor's: 165 Hz gives index 4 (144),
		// and anything below 60 gives index 0 (30).
		int RefreshRateToSet = 0;
		if(StartingRefreshRate >= 240) { RefreshRateToSet = 5; }
		else if(StartingRefreshRate >= 144) { RefreshRateToSet = 4; }
		else if(StartingRefreshRate >= 120) { RefreshRateToSet = 3; }
		else if(StartingRefreshRate >= 90) { RefreshRateToSet = 2; }
		else if(StartingRefreshRate >= 60) { RefreshRateToSet = 1; }

		PlayerPreferences.instance.LatestFramerateSetting = RefreshRateToSet;

		Debug.Log($"First time startup. Players resolutions is {StartWidth} x {StartHeight}. Monitor framerate is {StartingRefreshRate}. Initializing game with values: {StartResolution} {StartFullscreen} {RefreshRateToSet}");
	}

	/// <summary>
	/// Waits one frame before turning the panel's feedback sounds back on.
	/// </summary>
	IEnumerator DelayDesoundSet()
	{
		yield return null;
		DisableSounds = false;
	}
}
