/*
 * Builds the localized list of things unlocked on reaching a given level. Each entry is a title
 * and description pair looked up by key in I2 Localization.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerUnlockables : MonoBehaviour
{
    /// <summary>
    /// Returns a new list on each call. Levels 2, 3 and 4 add three, two and one pairs, and any
    /// other level gives an empty list, not null.
    /// </summary>
    public List<(string,string)> GetUnlockablesForLevel(int level)
    {
        List<(string,string)> unlocks = new List<(string,string)>();
        switch (level)
        {
            case 2:
                unlocks.Add((I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_GloryLevels") , I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_GloryLevels_desc")));
                unlocks.Add((I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_Challenges") ,  I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_Challenges_desc")));
                // Unlike the other entries, this pair takes its title and description from keys
                // outside the UI/END_Unlocks group.
                unlocks.Add((I2.Loc.LocalizationManager.GetTranslation("BUFF/900") ,  I2.Loc.LocalizationManager.GetTranslation("UI.MAINMENU/CautiousStart")));
                break;
            case 3:
                unlocks.Add((I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_EndlessMode") ,  I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_EndlessMode_desc")));
                unlocks.Add((I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_RareEquipment") ,  I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_RareEquipment_desc")));
                break;
            case 4:
                unlocks.Add((I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_RoyaltyBosses") , I2.Loc.LocalizationManager.GetTranslation("UI/END_Unlocks_RoyaltyBosses_desc")));
                break;
        }

        return unlocks;
    }
}
