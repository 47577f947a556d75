/*
 * Tooltip source for UI elements that describe a rule or effect by an ID string rather than by an
 * object's own data. A caller sets the ID, an optional number and image, and an optional one-time
 * text through InitializeSpecialTooltip. GetDescription then maps the ID to a localized string
 * from I2 Localization, fills placeholders from the number or from game-wide managers, and returns
 * it as a single-item list. The other interface members return fixed defaults, apart from the name
 * and the image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Implements ITooltippable so it can go wherever a tooltip source is expected. It holds only the
/// state set by the last InitializeSpecialTooltip call.
/// </summary>
public class SpecialTooltips : MonoBehaviour, ITooltippable
{
    /// <summary>
    /// Returned by GetImage, and null when none was given.
    /// </summary>
    private Sprite CurrentImage;
    /// <summary>
    /// Selects the branch of GetDescription; an ID that matches no branch gives an empty
    /// description.
    /// </summary>
    private string CurrentID;
    /// <summary>
    /// Fills &lt;NUMBER&gt; for GOLD and the two AtDuration IDs, and picks the tile type for
    /// SpawnTileWhenDurationEnds and the rule for SpecialRule_desc. Other IDs ignore it.
    /// </summary>
    private int CurrentInt;
    /// <summary>
    /// Text shown in place of the ID's text on the next GetDescription call only; empty means no
    /// override.
    /// </summary>
    private string overrideOnceText;
    /// <summary>
    /// Each call overwrites all four fields, so a reused component loses any earlier override or
    /// image unless they are passed again.
    /// </summary>
    public void InitializeSpecialTooltip(string ID, int number = 0, Sprite img = null, string ovr = "")
    {
        CurrentID = ID;
        CurrentInt = number;
        CurrentImage = img;
        overrideOnceText = ovr;
    }
    /// <summary>
    /// These tooltips have no nested tooltips.
    /// </summary>
    public List<ITooltippable> GetChildTooltips() { return null; }
    /// <summary>
    /// Most IDs map to one translation key. Several fill placeholders: &lt;NUMBER&gt; from
    /// CurrentInt for GOLD and the AtDuration IDs, or from a fixed 1 to 5 for AOERange/EffectAOE
    /// and 1 to 2 for Exclusion. &lt;EFFECT&gt; gets a coloured, translated tile-effect name, and
    /// &lt;TYPE&gt; gets a targeting category's translation. &lt;TILE&gt; gets the name found under
    /// "TILE/" plus the DynamicTileType enum name of CurrentInt plus "_name".
    /// </summary>
    public List<string> GetDescription()
    {
        // The text stays empty when neither an override nor a known ID applies, and the list still
        // holds that one entry. SpecialRule_desc and DISADVANTAGES take their text from
        // GlobalSpecialRulesDatabase and ProgressManager instead of a translation key.
        string text = "";
        // The override is checked before the ID, so the chain of string comparisons (ordinal, via
        // ==) is reached only when no override is pending.
        if (overrideOnceText != "")
        {
            text = overrideOnceText;
            // Clearing here limits the override to one read: calling GetDescription twice shows
            // the override first and then the ID's normal text.
            overrideOnceText = "";
        }
        else if (CurrentID == "GOLD") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Gold").Replace("<NUMBER>", CurrentInt.ToString());
        else if (CurrentID == "DISCOVER") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Discover");
        else if (CurrentID == "NoLOS") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/NoLOS");
        else if (CurrentID == "TargetDirectLine") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/CrossTargeting");
        else if (CurrentID == "TargetStar") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/StarTargeting");
        else if (CurrentID == "PreventsLiquids") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/RemoveLiquids");
        else if (CurrentID == "PreventsAerials") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/RemoveGas");
        else if (CurrentID == "PreventsNonAerials") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/RemoveNonGas");
        else if (CurrentID == "SpreadsThroughLiquids") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/SpreadThroughLiquids");
        else if (CurrentID == "RemovesFire") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/RemovesFire");
        else if (CurrentID == "HasMoving") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/MovingTile");
        else if (CurrentID == "HasSpreading") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/SpreadingTile");
        else if (CurrentID == "HasMovingAtDuration") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/EffectAtDuration").Replace("<NUMBER>", CurrentInt.ToString()).Replace("<EFFECT>", "<color=#FF888D>" + I2.Loc.LocalizationManager.GetTranslation("TILE_EFFECT/Moving")+"</color>");
        else if (CurrentID == "HasSpreadingAtDuration") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/EffectAtDuration").Replace("<NUMBER>", CurrentInt.ToString()).Replace("<EFFECT>","<color=#FF888D>"+ I2.Loc.LocalizationManager.GetTranslation("TILE_EFFECT/Spreading")+ "</color>");
        else if (CurrentID == "AOERange1") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Damage").Replace("<NUMBER>", 1.ToString());
        else if (CurrentID == "EffectAOE1") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Effect").Replace("<NUMBER>", 1.ToString());
        else if (CurrentID == "AOERange2") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Damage").Replace("<NUMBER>", 2.ToString());
        else if (CurrentID == "EffectAOE2") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Effect").Replace("<NUMBER>", 2.ToString());
        else if (CurrentID == "AOERange3") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Damage").Replace("<NUMBER>", 3.ToString());
        else if (CurrentID == "EffectAOE3") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Effect").Replace("<NUMBER>", 3.ToString());
        else if (CurrentID == "AOERange4") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Damage").Replace("<NUMBER>", 4.ToString());
        else if (CurrentID == "EffectAOE4") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Effect").Replace("<NUMBER>", 4.ToString());
        else if (CurrentID == "AOERange5") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Damage").Replace("<NUMBER>", 5.ToString());
        else if (CurrentID == "EffectAOE5") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/AoE_Effect").Replace("<NUMBER>", 5.ToString());
        else if (CurrentID == "FreeformTargeting") text = "Can target empty tiles";
        else if (CurrentID == "PiercingFull") text = I2.Loc.LocalizationManager.GetTranslation("GENERAL/Piercing");
        else if (CurrentID == "PiercingHalf") text = I2.Loc.LocalizationManager.GetTranslation("GENERAL/PiercingHalf");
        else if (CurrentID == "PiercingThird") text = I2.Loc.LocalizationManager.GetTranslation("GENERAL/PiercingThird");
        else if (CurrentID == "Exclusion1") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Exclusion").Replace("<NUMBER>", 1.ToString());
        else if (CurrentID == "Exclusion2") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Exclusion").Replace("<NUMBER>", 2.ToString());
        else if (CurrentID == "SpawnTileWhenDurationEnds") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/SpawnTileUponExpiration").Replace("<TILE>", "<color=#FFA500>"+ I2.Loc.LocalizationManager.GetTranslation("TILE/"+((DynamicTileType)CurrentInt).ToString()+"_name") + "</color>");
        else if (CurrentID == "RemovesAllTiles") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/RemoveAllTiles");
        else if (CurrentID == "Clone") text = I2.Loc.LocalizationManager.GetTranslation("GENERAL/Clone_desc");
        else if (CurrentID == "Specter") text = I2.Loc.LocalizationManager.GetTranslation("GENERAL/Specter_desc");
        else if (CurrentID == "UnoccupiedTile") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/UnoccupiedTile");
        else if (CurrentID == "PreventCrit") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/NoCrit");
        else if (CurrentID == "CantTargetBoss") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/NoBoss");
        else if (CurrentID == "CantTargetObject") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/NoObject");
        else if (CurrentID == "ChargeOnKO") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/ChargeOnKO");
        else if (CurrentID == "ChargeOnMelee") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/ChargeOnMelee");
        else if (CurrentID == "MeleeAttack") text = I2.Loc.LocalizationManager.GetTranslation("EXTRAS/MeleeAttack2");
        else if (CurrentID == "UnderUnits") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/UnderUnits");
        else if (CurrentID == "SpecialRule_desc") text = GlobalSpecialRulesDatabase.instance.GetSpecialRuleDescription(CurrentInt);
        else if (CurrentID == "DuplicateEffects") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIP/DUPLICATEEFFECTS");
        else if (CurrentID == "DISADVANTAGES") text = ProgressManager.instance.GetDescriptionsForNextBattleStartEffects();
        else if (CurrentID == "MAXPERKS") text = I2.Loc.LocalizationManager.GetTranslation("UI/MaxPerks");
        else if (CurrentID == "LOSTFIGHTTHISLEVEL") text = I2.Loc.LocalizationManager.GetTranslation("UI.MAP/LossesThisLevel");
        else if (CurrentID == "WinToUnlock") text = I2.Loc.LocalizationManager.GetTranslation("UI.UNLOCK/WinToUnlock");
        else if (CurrentID == "CautiousStart") text = I2.Loc.LocalizationManager.GetTranslation("UI.MAINMENU/CautiousStart");
        else if(CurrentID == "CHALLENGE_COMPLETED")
        {
            // The header is coloured and ends with a line break, and a <size=90%> tag is opened so
            // the challenge text appended after it renders smaller.
            text = "<color=#FFEDB3>" + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/ExtraChallengeCompleted") + "</color>\n<size=90%>";
            // The translation key is the active challenge's enum name appended to
            // "BATTLECHALLENGE/".
            string tooltipText = I2.Loc.LocalizationManager.GetTranslation("BATTLECHALLENGE/" + ProgressManager.instance.ActiveBattleChallenge.ToString());
            // Only these two challenge types take a number, both from ExtraChallengeValue; other
            // challenges use the translation as is.
            if (ProgressManager.instance.ActiveBattleChallenge == BattleChallengeType.ExtraUnits)
            {
                // The plural form is chosen with ExtraChallengeValue as the count before <NUMBER>
                // is filled.
                tooltipText = I2.Loc.LocalizationManager.GetCorrectPluralizationOfThisString(tooltipText, ProgressManager.instance.ExtraChallengeValue);
                tooltipText = tooltipText.Replace("<NUMBER>", ProgressManager.instance.ExtraChallengeValue.ToString());
            }
            else if (ProgressManager.instance.ActiveBattleChallenge == BattleChallengeType.PlayerStartsWithLessHP)
            {
                // The value is substituted without any plural handling.
                tooltipText = tooltipText.Replace("<NUMBER>", ProgressManager.instance.ExtraChallengeValue.ToString());
            }
            // The header comes first, so the tooltip reads as the header line followed by the
            // smaller challenge line.
            text += tooltipText;
        }
        else if (CurrentID == "PixelPerfect") text = I2.Loc.LocalizationManager.GetTranslation("EXTRAS/PixelPerfect_desc");
        else if (CurrentID == "Targeting_All") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_All"));
        else if (CurrentID == "Targeting_Enemies") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_Enemies"));
        else if (CurrentID == "Targeting_Friendlies") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_Friendlies"));
        else if (CurrentID == "Targeting_Self") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_Self"));
        else if (CurrentID == "Targeting_FriendliesNotSelf") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_FriendliesNotSelf"));
        else if (CurrentID == "Targeting_AllNotSelf") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_AllNotSelf"));
        else if (CurrentID == "Targeting_EnemiesDead") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_EnemiesDead"));
        else if (CurrentID == "Targeting_FriendliesDead") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_FriendliesDead"));
        else if (CurrentID == "Targeting_Dead") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_Dead"));
        else if (CurrentID == "Targeting_AllTiles") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_AllTiles"));
        else if (CurrentID == "Targeting_AllTilesNoUnits") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_AllTilesNoUnits"));
        else if (CurrentID == "Targeting_AllTilesNotSelf") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_AllTilesNotSelf"));
        else if (CurrentID == "Targeting_SpecificTiles") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_SpecificTiles"));
        else if (CurrentID == "Targeting_Summoned") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_Summoned"));
        else if (CurrentID == "Targeting_FriendlySummoned") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_FriendlySummoned"));
        else if (CurrentID == "Targeting_EnemySummoned") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_EnemySummoned"));
        else if (CurrentID == "Targeting_Objects") text = I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting").Replace("<TYPE>", I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/Targeting_Objects"));

        // There is always exactly one entry, even when the text is empty.
        List<string> tt = new List<string>();
        tt.Add(text);
        return tt;
    }
    /// <summary>
    /// Returns the Unity object's name, which is the GameObject's name, not CurrentID.
    /// </summary>
    public string GetName() { return name; }
    /// <summary>
    /// The image passed to InitializeSpecialTooltip, which may be null.
    /// </summary>
    public Sprite GetImage() { return CurrentImage; }
    /// <summary>
    /// This and the members below report no forced image, no linked tooltip and no mini icons.
    /// </summary>
    public bool ShouldImageBeForced() { return false; }
    public ITooltippable LinkToAnotherTooltip() { return null; }
    public List<TooltipMiniIconType> GetIconLinksToShow() { return null; }
    /// <summary>
    /// The type argument is ignored, and the value is always 0.
    /// </summary>
    public int GetSpecialIntValue(int type = 0)
    {
        return 0;
    }
    /// <summary>
    /// Returns null, so no skill is linked to these tooltips.
    /// </summary>
    public Skill GetRelatedSkill()
    {
        return null;
    }
}
