/*
 * Connects the game to Steam as a scene singleton and copies local progress, settings and
 * ownership checks into Steam stats and achievements. Start picks the Steam app ID from the demo
 * and prologue flags. It then either relaunches through the Steam client or initializes the client
 * and sets SteamConnected, and most other calls do nothing while that flag is false. Update pumps
 * callbacks each frame and OnDisable shuts the client down. Stat writers only change values
 * locally with SetStat or AddStat, and StoreStats then commits them, either directly or through
 * SaveSteamStats. After connecting, the player's large avatar is fetched asynchronously and cached
 * as a Sprite in UserProfileIcon.
 */
using Steamworks;
using Steamworks.Data;
using System.Threading.Tasks;
using UnityEngine;

public class SteamIntegration : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; later copies log a warning and leave this reference pointing
    /// at the first one.
    /// </summary>
    public static SteamIntegration instance;

    /// <summary>
    /// Master switch checked in Start after the app ID is chosen; when false, the client is never
    /// initialized and SteamConnected stays false.
    /// </summary>
    public bool SteamIntegrationEnabled;

    /// <summary>
    /// Gates UpdateSteamStats, UpdateGameDurationSteamStats and SaveSteamStats; Start forces it to
    /// false for both demo app IDs.
    /// </summary>
    public bool SaveSteamStatsEnabled;

    /// <summary>
    /// Checked by UnlockAchievement; Start forces it to false for both demo app IDs, so only the
    /// main app ID keeps the Inspector value.
    /// </summary>
    public bool AchievementsEnabled;

    /// <summary>
    /// Only a Steam build fetches the avatar; any other platform leaves UserProfileIcon as it was
    /// assigned.
    /// </summary>
    public GamePlatform BuildPlatform;

    /// <summary>
    /// Chosen in Start and reused by DebugForceConnection, so a forced connection uses the same ID
    /// that Start picked.
    /// </summary>
    private uint AppID;

    /// <summary>
    /// Replaced with the downloaded Steam avatar once TryToUpdatePlayerProfileIcon finishes; until
    /// then it holds whatever was assigned beforehand.
    /// </summary>
    public Sprite UserProfileIcon;

    void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of SteamIntegration found!");

            return;
        }

        instance = this;
    }

    /// <summary>
    /// Serialized so the connection state shows in the Inspector, but only Start and
    /// DebugForceConnection set it, and only after SteamClient.Init returns without throwing.
    /// </summary>
    [field: SerializeField] public bool SteamConnected { get; private set; } = false;

    void Start()
    {
        // Close Steam and start through the Steam client if it's not open already
        if (GlobalVariables.DemoMode && GlobalVariables.TestingDemoOnMainApp == false)
        {
            // Demo builds use one of two separate app IDs and switch off both achievements and
            // stat saving, so the flags are reset whatever the Inspector says.
            if (GlobalVariables.PrologueMode)
            {
                AppID = 2728910;

                AchievementsEnabled = false;
                SaveSteamStatsEnabled = false;
            }
            else
            {
                AppID = 2754200;

                AchievementsEnabled = false;
                SaveSteamStatsEnabled = false;
            }
        }
        else
        {
            // The main app ID is also used when TestingDemoOnMainApp runs demo mode on it; in that
            // case the Inspector values for achievements and stats are kept.
            AppID = 2216660;
        }

        // The ID is chosen before this check so that DebugForceConnection still has an ID when
        // integration is switched off.
        if (SteamIntegrationEnabled == false)
        {
            Debug.LogWarning("Steam Integration disabled");

            return;
        }

        // Returns true when the game was not started by the Steam client; Steam then launches it
        // again itself, so this copy quits instead of initializing.
        if (SteamClient.RestartAppIfNecessary(AppID) == true)
        {
            Debug.LogWarning("Restarting through Steam.");

            Application.Quit();
        }
        else
        {
            if (SteamIntegrationEnabled == false)
            {
                return;
            }

            try
            {
                // Throws when Steam is not running or the app ID is not accepted, which leaves
                // SteamConnected false and turns the gated methods into no-ops.
                SteamClient.Init(AppID);

                SteamConnected = true;

                Debug.Log("Steam connected");
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("SteamIntegration start error: " + e);
            }

            // The ownership stats and avatar fetch both need a live client, so they run only after
            // a successful Init.
            if (SteamConnected == true)
            {
                CheckIfPlayerOwnsQuanelorGames();

                TryToUpdatePlayerProfileIcon();
            }
        }
    }

    void Update()
    {
        if (SteamConnected == true)
        {
            // Steam delivers results such as the avatar request through callbacks, which are run
            // here once per frame while connected.
            SteamClient.RunCallbacks();
        }
    }

    private void OnDisable()
    {
        if (SteamConnected == true)
        {
            SteamClient.Shutdown();
        }
    }

    /// <summary>
    /// Initializes with the stored AppID but skips the restart check and the ownership stats; only
    /// the avatar refresh follows.
    /// </summary>
    public void DebugForceConnection()
    {
        try
        {
            SteamClient.Init(AppID);

            SteamConnected = true;

            Debug.Log("Steam connected");

            TryToUpdatePlayerProfileIcon();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("SteamIntegration start error: " + e);
        }
    }

    /// <summary>
    /// Only logs the achievement's current State and changes nothing.
    /// </summary>
    public void IsThisAchievementUnlocked(string id)
    {
        var ach = new Achievement(id);

        Debug.Log("Achievement " + id + " status: " + ach.State);
    }

    /// <summary>
    /// Each stat here is only ever set to 1 when the condition holds and is never reset to 0. The
    /// values are committed with StoreStats directly, so SaveSteamStatsEnabled does not affect
    /// them.
    /// </summary>
    public void CheckIfPlayerOwnsQuanelorGames()
    {
        if (SteamConnected == false)
        {
            return;
        }

        try
        {
            // Skipped in prologue mode, so launching the prologue is not counted.
            if (GlobalVariables.PrologueMode == false)
            {
                SetSteamStat("Launched_game", 1);
            }

            if (SteamApps.IsSubscribedToApp(1097530) == true) // Million Games
            {
                SetSteamStat("Owns_MG1", 1);
            }

            if (SteamApps.IsSubscribedToApp(1324470) == true) // Million Games DLC
            {
                SetSteamStat("Owns_MG1_DLC", 1);
            }

            if (SteamApps.IsSubscribedToApp(1650860) == true) // Cowboys of Dinoterra
            {
                SetSteamStat("Owns_CoDD", 1);
            }

            // Only runs when the main app ID is active, and checks the two IDs that Start uses for
            // demo builds.
            if (AppID == 2216660) // If using main app for SteamApps.cs queries
            {
                if (SteamApps.IsSubscribedToApp(2754200) == true) // Million Games 2 demo
                {
                    SetSteamStat("Played_MG2_demo", 1);
                }

                if (SteamApps.IsSubscribedToApp(2728910) == true) // Million Games 2 prologue
                {
                    SetSteamStat("Played_MG2_prologue", 1);
                }
            }

            SteamUserStats.StoreStats();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Copies the lifetime counters from PlayerLifetimeStats into Steam stats: the suffix _0 to _3
    /// matches the Easy, Normal, Hard and Master arrays, and each progress array needs at least
    /// five entries and each game array at least three.
    /// </summary>
    public void UpdateSteamStats()
    {
        if (SteamConnected == false || SaveSteamStatsEnabled == false)
        {
            return;
        }

        // Kept apart from the endless block so a failure here, such as a missing
        // PlayerLifetimeStats instance or a short array, still lets the endless stats run and the
        // save happen.
        try
        {
            SetSteamStat("Progress_1FirstBoss_0", PlayerLifetimeStats.instance.ProgressNumbers_Easy[0]);
            SetSteamStat("Progress_2FirstBossBeaten_0", PlayerLifetimeStats.instance.ProgressNumbers_Easy[1]);
            SetSteamStat("Progress_3SecondBoss_0", PlayerLifetimeStats.instance.ProgressNumbers_Easy[2]);
            SetSteamStat("Progress_4SecondBossBeaten_0", PlayerLifetimeStats.instance.ProgressNumbers_Easy[3]);
            SetSteamStat("Progress_5ThirdBoss_0", PlayerLifetimeStats.instance.ProgressNumbers_Easy[4]);

            SetSteamStat("Progress_1FirstBoss_1", PlayerLifetimeStats.instance.ProgressNumbers_Normal[0]);
            SetSteamStat("Progress_2FirstBossBeaten_1", PlayerLifetimeStats.instance.ProgressNumbers_Normal[1]);
            SetSteamStat("Progress_3SecondBoss_1", PlayerLifetimeStats.instance.ProgressNumbers_Normal[2]);
            SetSteamStat("Progress_4SecondBossBeaten_1", PlayerLifetimeStats.instance.ProgressNumbers_Normal[3]);
            SetSteamStat("Progress_5ThirdBoss_1", PlayerLifetimeStats.instance.ProgressNumbers_Normal[4]);

            SetSteamStat("Progress_1FirstBoss_2", PlayerLifetimeStats.instance.ProgressNumbers_Hard[0]);
            SetSteamStat("Progress_2FirstBossBeaten_2", PlayerLifetimeStats.instance.ProgressNumbers_Hard[1]);
            SetSteamStat("Progress_3SecondBoss_2", PlayerLifetimeStats.instance.ProgressNumbers_Hard[2]);
            SetSteamStat("Progress_4SecondBossBeaten_2", PlayerLifetimeStats.instance.ProgressNumbers_Hard[3]);
            SetSteamStat("Progress_5ThirdBoss_2", PlayerLifetimeStats.instance.ProgressNumbers_Hard[4]);

            SetSteamStat("Progress_1FirstBoss_3", PlayerLifetimeStats.instance.ProgressNumbers_Master[0]);
            SetSteamStat("Progress_2FirstBossBeaten_3", PlayerLifetimeStats.instance.ProgressNumbers_Master[1]);
            SetSteamStat("Progress_3SecondBoss_3", PlayerLifetimeStats.instance.ProgressNumbers_Master[2]);
            SetSteamStat("Progress_4SecondBossBeaten_3", PlayerLifetimeStats.instance.ProgressNumbers_Master[3]);
            SetSteamStat("Progress_5ThirdBoss_3", PlayerLifetimeStats.instance.ProgressNumbers_Master[4]);

            SetSteamStat("GameStarted_0", PlayerLifetimeStats.instance.GameStats_Traditional_Easy[0]);
            SetSteamStat("GameWon_0", PlayerLifetimeStats.instance.GameStats_Traditional_Easy[1]);
            SetSteamStat("GameLost_0", PlayerLifetimeStats.instance.GameStats_Traditional_Easy[2]);

            SetSteamStat("GameStarted_1", PlayerLifetimeStats.instance.GameStats_Traditional_Normal[0]);
            SetSteamStat("GameWon_1", PlayerLifetimeStats.instance.GameStats_Traditional_Normal[1]);
            SetSteamStat("GameLost_1", PlayerLifetimeStats.instance.GameStats_Traditional_Normal[2]);

            SetSteamStat("GameStarted_2", PlayerLifetimeStats.instance.GameStats_Traditional_Hard[0]);
            SetSteamStat("GameWon_2", PlayerLifetimeStats.instance.GameStats_Traditional_Hard[1]);
            SetSteamStat("GameLost_2", PlayerLifetimeStats.instance.GameStats_Traditional_Hard[2]);

            SetSteamStat("GameStarted_3", PlayerLifetimeStats.instance.GameStats_Traditional_Master[0]);
            SetSteamStat("GameWon_3", PlayerLifetimeStats.instance.GameStats_Traditional_Master[1]);
            SetSteamStat("GameLost_3", PlayerLifetimeStats.instance.GameStats_Traditional_Master[2]);
        }
        catch
        {
            Debug.LogWarning("!!! Setting Steam stats failed");
        }

        ////////////

        try
        {
            // GameStats_Endless needs at least 17 entries. Indices 0 to 10 map to stats with the
            // same number, while 11 to 16 map to Endless_20 up to Endless_200; for example, index
            // 11 is written to Endless_20.
            SetSteamStat("Endless_0", PlayerLifetimeStats.instance.GameStats_Endless[0]);
            SetSteamStat("Endless_1", PlayerLifetimeStats.instance.GameStats_Endless[1]);
            SetSteamStat("Endless_2", PlayerLifetimeStats.instance.GameStats_Endless[2]);
            SetSteamStat("Endless_3", PlayerLifetimeStats.instance.GameStats_Endless[3]);
            SetSteamStat("Endless_4", PlayerLifetimeStats.instance.GameStats_Endless[4]);
            SetSteamStat("Endless_5", PlayerLifetimeStats.instance.GameStats_Endless[5]);
            SetSteamStat("Endless_6", PlayerLifetimeStats.instance.GameStats_Endless[6]);
            SetSteamStat("Endless_7", PlayerLifetimeStats.instance.GameStats_Endless[7]);
            SetSteamStat("Endless_8", PlayerLifetimeStats.instance.GameStats_Endless[8]);
            SetSteamStat("Endless_9", PlayerLifetimeStats.instance.GameStats_Endless[9]);
            SetSteamStat("Endless_10", PlayerLifetimeStats.instance.GameStats_Endless[10]);
            SetSteamStat("Endless_20", PlayerLifetimeStats.instance.GameStats_Endless[11]);
            SetSteamStat("Endless_30", PlayerLifetimeStats.instance.GameStats_Endless[12]);
            SetSteamStat("Endless_40", PlayerLifetimeStats.instance.GameStats_Endless[13]);
            SetSteamStat("Endless_50", PlayerLifetimeStats.instance.GameStats_Endless[14]);
            SetSteamStat("Endless_100", PlayerLifetimeStats.instance.GameStats_Endless[15]);
            SetSteamStat("Endless_200", PlayerLifetimeStats.instance.GameStats_Endless[16]);
        }
        catch
        {
            Debug.LogWarning("!!! Setting Endless stats failed");
        }

        // Called after both blocks so that whatever values were set before an exception are still
        // stored, as long as SaveSteamStatsEnabled is true.
        SaveSteamStats();
    }

    /// <summary>
    /// Writes a one-hot set of nine language stats: if the current code is "ja", Language_ja
    /// becomes 1 and the other eight become 0. A code not in the list sets all nine to 0, and an
    /// exact string match is needed, so "zh-CN" must match case and hyphen.
    /// </summary>
    public void UpdateLanguageSteamStats()
    {
        if (SteamConnected == false)
        {
            return;
        }

        try
        {
            var languageAbbreviations = new System.Collections.Generic.List<string>() { "en", "fi", "zh-CN", "ja", "ko", "fr", "de", "tr", "pt-BR" };

            foreach (var abbreviation in languageAbbreviations)
            {
                if (I2.Loc.LocalizationManager.CurrentLanguageCode == abbreviation)
                {
                    SetSteamStat("Language_" + abbreviation, 1);
                }
                else
                {
                    SetSteamStat("Language_" + abbreviation, 0);
                }
            }

            // Commits directly rather than through SaveSteamStats, so this runs whether or not
            // SaveSteamStatsEnabled is set.
            SteamUserStats.StoreStats();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Writes five one-hot stats for the latest duration setting: a setting of 2 gives
    /// LatestGameDuration_2 = 1 and stats 0, 1, 3 and 4 = 0, while a value outside 0 to 4 sets all
    /// five to 0.
    /// </summary>
    public void UpdateGameDurationSteamStats()
    {
        if (SteamConnected == false)
        {
            return;
        }

        if (SaveSteamStatsEnabled == false)
        {
            return;
        }

        try
        {
            var latestDurationSetting = PlayerPreferences.instance.LatestDurationSetting;

            for (var i = 0; i < 5; i++)
            {
                if (i == latestDurationSetting)
                {
                    SetSteamStat("LatestGameDuration_" + i.ToString(), 1);
                }
                else
                {
                    SetSteamStat("LatestGameDuration_" + i.ToString(), 0);
                }
            }

            SteamUserStats.StoreStats();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Uses the same nine codes as UpdateLanguageSteamStats and logs the stat name that would be
    /// set to 1, or nothing when no code matches.
    /// </summary>
    public void Debug_CheckLanguage()
    {
        try
        {
            var languageAbbreviations = new System.Collections.Generic.List<string>() { "en", "fi", "zh-CN", "ja", "ko", "fr", "de", "tr", "pt-BR" };

            foreach (var abbreviation in languageAbbreviations)
            {
                if (I2.Loc.LocalizationManager.CurrentLanguageCode == abbreviation)
                {
                    Debug.Log("Language_" + abbreviation);
                }
            }
        }
        catch
        {
            Debug.Log("Error");
        }
    }

    /// <summary>
    /// Does nothing while disconnected, when achievements are switched off, or in any demo mode,
    /// including a demo run on the main app ID.
    /// </summary>
    public void UnlockAchievement(string id)
    {
        if (SteamConnected == false || AchievementsEnabled == false)
        {
            return;
        }

        if (GlobalVariables.DemoMode == true)
        {
            return;
        }

        // Triggers only when the achievement is still locked, so repeated calls for one ID unlock
        // it and log once.
        var ach = new Achievement(id);
        if (ach.State == false)
        {
            ach.Trigger();
            Debug.Log("Achievement " + id + " unlocked");
        }
    }

    // TO CLEAR ACHIEVEMENT STATUS
    public void ClearAchievementStatus(string id)
    {
        var ach = new Achievement(id);

        ach.Clear(); // This erases the achievement, requires re-unlocking
    }

    /// <summary>
    /// Sets the value locally; it reaches Steam only when StoreStats is called later. Errors are
    /// swallowed, and nothing happens while disconnected.
    /// </summary>
    public void SetSteamStat(string stat, int value)
    {
        try
        {
            if (SteamConnected == true)
            {
                SteamUserStats.SetStat(stat, value);
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// Float counterpart of the int overload, with the same local-only write and silent failure.
    /// </summary>
    public void SetSteamStat(string stat, float value)
    {
        try
        {
            if (SteamConnected == true)
            {
                SteamUserStats.SetStat(stat, value);
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// Adds to the locally held value instead of replacing it; like the setters, it needs a later
    /// StoreStats.
    /// </summary>
    public void AddToSteamStat(string stat, int value)
    {
        try
        {
            if (SteamConnected == true)
            {
                SteamUserStats.AddStat(stat, value);
            }
        }
        catch
        {

        }
    }

    public void AddToSteamStat(string stat, float value)
    {
        try
        {
            if (SteamConnected == true)
            {
                SteamUserStats.AddStat(stat, value);
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// The one commit path gated by SaveSteamStatsEnabled; the ownership, language and duration
    /// methods call StoreStats themselves.
    /// </summary>
    public void SaveSteamStats()
    {
        try
        {
            if (SteamConnected == true && SaveSteamStatsEnabled == true)
            {
                SteamUserStats.StoreStats();
            }
        }
        catch
        {

        }
    }

    public void Debug_PrintName()
    {
        if (SteamConnected == false)
        {
            return;
        }

        var playerSteamName = SteamClient.Name;

        Debug.Log(playerSteamName);
    }

    /// <summary>
    /// Returns the cached field without fetching, so callers see the Steam avatar only after the
    /// async update has completed.
    /// </summary>
    public Sprite TryToGetPlayerProfileIcon()
    {
        return UserProfileIcon;
    }

    /// <summary>
    /// async void, so Start and DebugForceConnection carry on at once and UserProfileIcon changes
    /// on a later frame; exceptions are caught here because nothing awaits this method.
    /// </summary>
    async void TryToUpdatePlayerProfileIcon()
    {
        if (BuildPlatform != GamePlatform.Steam)
        {
            return;
        }

        try
        {
            Task<Image?> avatar = GetAvatar();

            await avatar;

            // GetAvatar returns null when the request throws, so HasValue is false then and the
            // old icon stays.
            if (avatar.Result.HasValue)
            {
                var image = avatar.Result.Value;

                var profilePictureTexture = ConvertSteamProfilePictureToTexture(image);

                // Covers the whole texture with a centred pivot of (0.5, 0.5).
                var profilePictureSprite = Sprite.Create(profilePictureTexture, new Rect(0.0f, 0.0f, profilePictureTexture.width, profilePictureTexture.height), new Vector2(0.5f, 0.5f));

                UserProfileIcon = profilePictureSprite;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(e);
        }
    }

    /// <summary>
    /// Turns any exception from the avatar request into a null result, so the caller only has to
    /// check HasValue.
    /// </summary>
    async Task<Image?> GetAvatar()
    {
        try
        {
            // Get Avatar using await
            return await SteamFriends.GetLargeAvatarAsync(SteamClient.SteamId);
        }
        catch (System.Exception e)
        {
            // If something goes wrong, log it
            Debug.LogWarning(e);
            return null;
        }
    }

    /// <summary>
    /// Copies the Steam RGBA image into a Unity texture pixel by pixel, scaling each byte channel
    /// to the 0 to 1 range: 255 becomes 1.0 and 128 becomes about 0.502.
    /// </summary>
    public Texture2D ConvertSteamProfilePictureToTexture(Image image)
    {
        // ARGB32 with no mipmaps and a size equal to the source image; Trilinear filtering is set
        // only as the sampling mode.
        Texture2D texture = new Texture2D((int)image.Width, (int)image.Height, TextureFormat.ARGB32, false);
        texture.filterMode = FilterMode.Trilinear;

        for (int x = 0; x < image.Width; x++)
        {
            for (int y = 0; y < image.Height; y++)
            {
                var p = image.GetPixel(x, y);
                // Flips rows because Unity textures start at the bottom while the Steam image is
                // read from the top: with a height of 184, source row 0 goes to texture row 183.
                texture.SetPixel(x, (int)image.Height - 1 - y, new UnityEngine.Color(p.r / 255.0f, p.g / 255.0f, p.b / 255.0f, p.a / 255.0f));
            }
        }

        // SetPixel only changes the CPU copy; Apply uploads it so that the Sprite built from this
        // texture shows the pixels.
        texture.Apply();
        return texture;
    }
}
