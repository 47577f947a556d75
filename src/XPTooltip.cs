/*
 * Builds a rich-text tooltip about a character's experience on hover and shows it through
 * TooltipManager's Extras tooltip. OnPointerEnter reads ConnectedChar.CurrentCharacter and
 * assembles the text from localized strings. It loads that text into Extras, then shows Extras
 * with this component as the opener. Pointer exit and OnDisable close the tooltip again.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using UnityEngine.EventSystems;


public class XPTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{

    bool MouseIsOverThis = false;
    /// <summary>
    /// Passed to ShowTooltip in the same argument position where the skill and perk slots pass
    /// ThisIsTooltip.
    /// </summary>
    public bool ThisBelongsToCharacterTooltip = false;
    public CharDetailsUI ConnectedChar;

    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject()
    {
        return this.gameObject;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        string xpstatus = "";

        // At or above GlobalVariables.CharacterMaxLevel, only the max-level text is used. Below
        // it, a character with CurrentXP 40 and an XP limit of 100 gets the XP_Status text with
        // <NUMBER> replaced by 40 and <NUMBERMAX> by 100. The first Replace leaves <NUMBERMAX>
        // alone because that tag has MAX where <NUMBER> has its closing bracket.
        if (ConnectedChar.CurrentCharacter.CharacterLevel >= GlobalVariables.CharacterMaxLevel)
        {
            xpstatus = LocalizationManager.GetTranslation("UI/XP_MAX_alt");
        }
        else
        {
            xpstatus = LocalizationManager.GetTranslation("UI/XP_Status").Replace("<NUMBER>", ConnectedChar.CurrentCharacter.CurrentXP.ToString()).Replace("<NUMBERMAX>", ConnectedChar.CurrentCharacter.GetCurrentXPLimit().ToString());
        }

        // A character counts as a summon only when it has a unit and that unit is Summoned. Clone
        // and specter notes are added only for summons.
        bool isSummon = false;
        if(ConnectedChar.CurrentCharacter.ThisUnit != null)
        {
            if(ConnectedChar.CurrentCharacter.ThisUnit.Summoned)
            {
                isSummon = true;
            }
        }

        if (isSummon)
        {
            xpstatus = xpstatus + "\n\n<size=80%><color=#FFE292>" + LocalizationManager.GetTranslation("EXTRAS/SummonedAI") + "</size></color>";
            xpstatus = xpstatus + "\n" + LocalizationManager.GetTranslation("GENERAL/Summoned_desc");

            if (ConnectedChar.CurrentCharacter.ThisUnit.Clone)
            {
                xpstatus = xpstatus + "\n\n" + LocalizationManager.GetTranslation("GENERAL/Clone_desc");
            }
            if (ConnectedChar.CurrentCharacter.ThisUnit.Specter)
            {
                xpstatus = xpstatus + "\n\n" + LocalizationManager.GetTranslation("GENERAL/Specter_desc");
            }
        }

        // The battle statistics block appears only for team 0 characters that are not summons, and
        // each count is colored inside its localized line.
        if (ConnectedChar.CurrentCharacter.Team == 0 && !isSummon)
        {
            xpstatus = xpstatus + "\n\n<color=#FFE292>" + LocalizationManager.GetTranslation("UI/STATS_UNIT_Title") + "</color>";
            xpstatus += "<size=75%>";
            xpstatus = xpstatus + "\n" + LocalizationManager.GetTranslation("UI/STATS_UNIT_DamageDealt").Replace("<NUMBER>", "<color=#FFE292>" + ConnectedChar.CurrentCharacter.TotalDamageDealtToEnemies.ToString() + "</color>");
            xpstatus = xpstatus + "\n" + LocalizationManager.GetTranslation("UI/STATS_UNIT_Knockouts").Replace("<NUMBER>", "<color=#FFE292>" + ConnectedChar.CurrentCharacter.TotalKnockouts.ToString() + "</color>");
            xpstatus = xpstatus + "\n" + LocalizationManager.GetTranslation("UI/STATS_UNIT_Deaths").Replace("<NUMBER>", "<color=#FFE292>" + ConnectedChar.CurrentCharacter.TotalDeaths.ToString() + "</color>");
            xpstatus = xpstatus + "\n" + LocalizationManager.GetTranslation("UI/STATS_UNIT_Wins").Replace("<NUMBER>", "<color=#FFE292>" + ConnectedChar.CurrentCharacter.TotalWins.ToString() + "</color>"); 
            xpstatus = xpstatus + "\n" + LocalizationManager.GetTranslation("UI/STATS_UNIT_Losses").Replace("<NUMBER>", "<color=#FFE292>" + ConnectedChar.CurrentCharacter.TotalLosses.ToString() + "</color>");
            xpstatus = xpstatus + "\n" + LocalizationManager.GetTranslation("UI/STATS_UNIT_Ties").Replace("<NUMBER>", "<color=#FFE292>" + ConnectedChar.CurrentCharacter.TotalTies.ToString() + "</color>");
        }

        // Extras lives on the TooltipManager singleton, so its content must be set before
        // ShowTooltip and is overwritten each time it is initialized.
        TooltipManager.instance.Extras.InitializeSpecialTooltip("", 0, null, xpstatus);
        TooltipManager.instance.ShowTooltip(this, TooltipManager.instance.Extras, transform.position, false, 1, 1, ThisBelongsToCharacterTooltip, true, false, false, false);
    }

    /// <summary>
    /// Closes unfocused tooltips in general rather than only this opener's, the same way the perk
    /// and skill slots do.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    private void OnDisable()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }


}
