// The menus a player meets first: main menu, options, key bindings, language, pause menu and links.
using System;
using System.IO;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Play;
using Object = UnityEngine.Object;

/// <summary>
/// Each test gets a fresh Play, which boots the game in its own temporary save folder and drives it
/// through host command lines. Tests read files back from that folder to see what the game
/// persisted.
/// </summary>
public class MenuTests
{
    // The game started again in the same save folder, as a player starts it the next time.
    static void Restart(Play play) => play.Host.Start(play.SaveDir);

    /// <summary>
    /// The file is parsed as JSON. If the game never wrote it, File.ReadAllText throws, so the test
    /// fails with an exception rather than an assertion.
    /// </summary>
    static JObject Saved(Play play, string file) => JObject.Parse(File.ReadAllText(Path.Combine(play.SaveDir, file)));

    [Fact]
    public void ContinueNeedsARunSaveOfThisEditionAndQuitSavesThePreferences()
    {
        using var play = new Play();
        // A fresh save folder has no Data.es3, so Continue starts disabled.
        Assert.False(MainMenu.instance.ContinueGameButton.interactable);
        // Quit is pressed with the options menu still open, and the volume set there still reaches
        // Preferences.es3.
        play.Do("MainMenu.OptionsButtonPressed", "OptionsMenu.SetMusicVolume 0.25", "MainMenu.QuitButtonPressed");
        Assert.True(Application.QuitRequested);
        // The explicit JToken cast gives a float, and exact equality holds because 0.25 is exactly
        // representable in binary.
        Assert.Equal(0.25f, (float)Saved(play, "Preferences.es3")["LatestMusicVolume"]);

        // A hand-written Data.es3 holding only the Demo flag is enough for the game to offer
        // Continue.
        File.WriteAllText(Path.Combine(play.SaveDir, "Data.es3"), "{\"Demo\": false}");
        Restart(play);
        Assert.True(MainMenu.instance.ContinueGameButton.interactable);
        // Full alpha here, against 0.2 for the disabled button further down.
        Assert.Equal(1f, MainMenu.instance.ContinueButtonText.color.a);

        File.WriteAllText(Path.Combine(play.SaveDir, "Data.es3"), "{\"Demo\": true}");   // a demo's run
        Restart(play);
        // A save marked as a demo's run does not count, so the button is disabled again.
        Assert.False(MainMenu.instance.ContinueGameButton.interactable);
        Assert.Equal(0.2f, MainMenu.instance.ContinueButtonText.color.a);

        play.Do("MainMenu.CreditsButtonPressed");
        // Cancel closes the credits panel opened by the previous line.
        Assert.Contains("[Screen] CreditsPanel closed", play.Do("PlayerInputReceiver.CancelAction started"));
        Assert.Contains("[Screen] PromoPanel opened", play.Do("MainMenu.FullGamePromoButtonInfoPressed"));
    }

    [Fact]
    public void OptionsAreSavedOnCloseAndReadBackOnTheNextStart()
    {
        using var play = new Play();
        play.Do("MainMenu.OptionsButtonPressed", "OptionsMenu.SetMasterVolume 0.8", "OptionsMenu.ToggleMute true", "OptionsMenu.SetFPS 3",
            "OptionsMenu.ToggleVSync false", "OptionsMenu.SetTooltipDelay 0.5", "OptionsMenu.AdjustRunInBackground true",
            "OptionsMenu.ToggleAdvancedGameplayOptions", "OptionsMenu.FastAIToggle.OnPointerClick", "OptionsMenu.ToggleFullScreen false");
        // Larger than the 1920x1080 monitor: steps down until the screen takes it.
        string log = play.Do("OptionsMenu.SetResolution 6");
        Assert.Contains("2880 x 1620 was not OK", log);
        Assert.Contains("2560 x 1440 was not OK", log);
        Assert.Contains("1920 x 1080 is OK", log);
        Assert.Equal(4, OptionsMenu.instance.Resolution.value);
        Assert.False(Screen.fullScreen);

        // Closing the options menu is what writes Preferences.es3, so the next assertions read the
        // file only after this line.
        play.Do("OptionsMenu.ToggleOptionsMenu");
        var prefs = Saved(play, "Preferences.es3");
        // The saved setting is the stepped-down index 4, not the requested 6.
        Assert.Equal(4, (int)prefs["LatestResolutionSetting"]);
        Assert.True((bool)prefs["FastAI"]);
        Assert.True((bool)prefs["LatestMuteSetting"]);

        // Everything below is read from Preferences.es3 by the new start, not carried over in
        // memory.
        Restart(play);
        var options = OptionsMenu.instance;
        Assert.Equal(0.8f, options.AudioMaster.value);
        Assert.True(options.AudioMute.isOn);
        // Mute reaches the audio manager's effect player, not just the toggle.
        Assert.True(AudioManager.instance.EffectPlayer.mute);
        Assert.Equal(3, options.Framerate.value);
        // Framerate dropdown index 3 is expected to set a target of 120 frames per second.
        Assert.Equal(120, Application.targetFrameRate);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(0.5f, options.BattleTooltipDelaySlider.value);
        Assert.True(Application.runInBackground);
        Assert.True(options.FastAIToggle.isOn);
        Assert.False(options.Fullscreen.isOn);
    }

    [Fact]
    public void ARebindIsSavedOnCloseLoadedOnTheNextStartAndReset()
    {
        using var play = new Play();
        play.Do("MainMenu.OptionsButtonPressed", "OptionsMenu.ToggleKeyBindingsMenu", "KeyBindingMenu.KeyBindingStarted");
        KeyBindingMenu.instance.Player1KeyBindings.FindAction("ToggleGrid").ApplyBindingOverride(0, "<Keyboard>/h");   // the rebinding UI takes the key
        play.Do("PlayerInputReceiver.CancelAction started");   // a key is being bound: the window stays
        Assert.True(OptionsMenu.instance.KeybindingsWindow.activeSelf);
        // SetBindingAsInactive ends the binding state, so this Cancel closes the window and saves.
        Assert.Contains("Keybindings saved", play.Do("KeyBindingMenu.SetBindingAsInactive", "PlayerInputReceiver.CancelAction started"));
        // The rebinds field holds the overrides as one string, and the new key path appears inside
        // it.
        Assert.Contains("<Keyboard>/h", (string)Saved(play, "Keybindings.es3")["rebinds"]);

        Restart(play);
        // The printed name is trimmed of surrounding whitespace. H shows the override was loaded
        // on restart.
        Assert.Equal("-> H", play.Do("PlayerInputReceiver.GetKeyBindingNameForAction ToggleGrid").Trim());
        // Closing the key bindings menu after the reset is what rewrites Keybindings.es3.
        play.Do("MainMenu.OptionsButtonPressed", "OptionsMenu.ToggleKeyBindingsMenu", "KeyBindingMenu.ResetAllBindings", "OptionsMenu.ToggleKeyBindingsMenu");
        // G is the default key that comes back after the reset.
        Assert.Equal("-> G", play.Do("PlayerInputReceiver.GetKeyBindingNameForAction ToggleGrid").Trim());
        Assert.DoesNotContain("<Keyboard>/h", (string)Saved(play, "Keybindings.es3")["rebinds"]);
    }

    [Fact]
    public void LinksOpenTheirAddresses()
    {
        using var play = new Play();
        // All five link commands run in one call, so their OpenURL lines collect in a single log.
        string log = play.Do("WebsiteLinks.OpenWebsite", "WebsiteLinks.OpenDiscord", "WebsiteLinks.OpenFeedbackForm", "WebsiteLinks.OpenMoreGames",
            "MainMenu.FullGameLinkPressed");
        Assert.Contains("OpenURL https://www.examplestudio.example", log);
        Assert.Contains("OpenURL https://discord.gg/", log);
        Assert.Contains("OpenURL https://forms.gle/", log);                        // the full edition's form, not the demo's
        Assert.Contains("OpenURL https://store.steampowered.com/developer/", log);  // not GOG
        Assert.Contains("OpenURL https://store.steampowered.com/app/", log);
    }

    [Fact]
    public void PickingALanguageRelabelsAndReloadsNamesAndTheTutorialArchive()
    {
        using var play = new Play();
        // The archive is opened and closed once in English before the language changes, so the
        // later check can see its entries rebuilt rather than added to.
        play.Do("TutorialManager.ToggleTutorialArchive", "TutorialManager.ToggleTutorialArchive", "LanguageChanger.ToggleSelectMenu");
        // Single throws unless exactly one language button has the code "de".
        var german = Object.FindObjectsOfType<LanguageButton>().Single(b => b.LanguageCode == "de");
        // At names the button by its index among LanguageButton objects sorted by instance ID.
        Assert.Contains("[Screen] SelectMenu closed", play.Do(At(german) + ".ThisWasPressed"));
        Assert.Equal("de", LocalizationManager.CurrentLanguageCode);

        // The "texts" command prints the visible texts as "Name: text" lines.
        string screen = play.Do("TutorialManager.ToggleTutorialArchive", "texts");
        Assert.Contains("CurrentLanguageText: Deutsch", screen);
        Assert.Single(screen.Split('\n'), l => l.StartsWith("text: Öffne die Truhe"));   // rebuilt once, in German
        Assert.DoesNotContain("Open the chest", screen);
        // Option 6 of the framerate dropdown is relabelled too, not just screen texts.
        Assert.Equal("Unbegrenzt", OptionsMenu.instance.Framerate.options[6].text);
        Assert.Contains("Eiserne ", GlobalNameDatabase.instance.TeamNames_Part1);
        Assert.Equal("", CharacterSelection.instance.TeamName.text);
    }

    [Fact]
    public void PauseOpensOverTheMapAndQuittingFromItSavesTheRun()
    {
        using var play = new Play();
        // The starting chest is opened and skipped, which uses it up.
        play.Do("MainMenu.NewGameButtonPressed", "NewGameMenu.StartGame", "TreasureChest.OpenChest", "TreasureChest.SkipButtonPressed");
        Assert.False(ProgressManager.instance.StarterChestAvailable);

        // On the map, Cancel opens the pause menu.
        Assert.Contains("[Screen] PauseWindow opened", play.Do("PlayerInputReceiver.CancelAction started"));
        Assert.Contains("[Screen] OptionsWindow opened", play.Do("PauseMenu.OpenOptions"));
        // Cancel closes the topmost layer: the options (saving them), then the pause menu.
        Assert.Contains("[Screen] OptionsWindow closed", play.Do("PlayerInputReceiver.CancelAction started"));
        Assert.Contains("[Screen] PauseWindow closed", play.Do("PlayerInputReceiver.CancelAction started"));

        // The pause button opens the pause menu again after both Cancels closed it.
        play.Do("MapSceneManager.PauseButtonWasClicked", "PauseMenu.ToggleQuitConfirmationWindow");
        // The doubled backslashes match a literal backslash-n in the printed text, not a line
        // break.
        Assert.Contains("ConfirmationText: Are you sure?\\n\\n<size=75%>Your progress is saved.</size>", play.Do("texts"));
        Assert.Contains("[Scene] MainMenu", play.Do("PauseMenu.QuitToMainMenu"));
        // Quitting from the pause menu leaves a run save, which turns Continue back on.
        Assert.True(File.Exists(Path.Combine(play.SaveDir, "Data.es3")));
        Assert.True(MainMenu.instance.ContinueGameButton.interactable);
    }
}
