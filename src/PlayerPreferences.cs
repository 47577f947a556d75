/*
 * Holds player settings and last-used new-game choices as public fields on a single instance, with
 * defaults set in the field initializers. Other scripts read and write these fields directly, as
 * the input receiver does with DisableTooltipsOnBattlefield.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class PlayerPreferences : MonoBehaviour
{
    /// <summary>
    /// Awake keeps the first instance and destroys the GameObject of any later copy.
    /// </summary>
    public static PlayerPreferences instance;

    public bool ScreenShakeEnabled = true;
    public bool HighlightUnitWithTurn = true;
    public bool ShowAudience = true;
    public bool Debugmode;
    public bool ShowBattleIntro;
    public bool QuickChest;
    public bool GoblinSponsor;
    public bool EnableCharacterColorVariation = true;

    public float LatestEffectsVolume;
    public float LatestMusicVolume;
    public float LatestMasterVolume;
    public bool LatestMuteSetting;
    public bool LatestVSyncSetting;
    public bool LatestFullscreenSetting;
    public int LatestResolutionSetting;
    public int LatestFramerateSetting;
    public float TooltipSizeMultiplier = 1f;
    public bool ShowComparisonTooltips = true;
    public float DelayForBattlefieldTooltips = 0;
    public bool BattlefieldTooltipsNeedClick = false;
    public bool PlayTooltipOpenSounds = false;
    public bool LatestRunInBackground = false;
    public bool LatestMapLegendToggle = false;
    /// <summary>
    /// Flipped by the tooltip toggle key. While it is true, holding the show-tooltips key shows
    /// tooltips temporarily.
    /// </summary>
    public bool DisableTooltipsOnBattlefield;
    public int LatestMapZoomLevel = 12;
    public bool ShowGridInBattle = false;
    public bool FastAI = false;
    public bool PermanentUnitOutlines = false;

    //Basic
    public int LatestGameModeSetting;
    public int LatestDifficultySetting = 1;
    public int LatestDurationSetting = 2;
    public int LatestGloryLevelSetting = 0;
    public bool LatestTutorialEnabled = true;
    public string LatestTeamName = "";
    public int LatestStarterCharacter = 0;
    public string LatestPlayerSetCharacterName = "";
    public List<int> LatestChallengesEnabled = new List<int>();
    public bool LatestCautiousStart = false;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    void Start()
    {
        // Raises DOTween's pool capacity to 200 tweeners and 250 sequences once, at startup.
        DOTween.SetTweensCapacity(200, 250);
    }
}
