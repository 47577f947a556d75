/*
 * Turns rarities and stats into rich-text colour codes and localized sentences, behind a static
 * instance where the first copy to wake wins. GetStatEffectString fills I2 Localization templates
 * with a coloured value and a stat name, and it calls GetTextColorForStat when that name should be
 * tinted. GetStatTypeByIndex maps a numeric slot to a stat.
 */
using UnityEngine;
using I2.Loc;

public class GlobalMiscInfo : MonoBehaviour
{
   public static GlobalMiscInfo instance;

    /// <summary>
    /// The same guard as the databases: a later copy destroys its GameObject and leaves instance
    /// unchanged.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }


    /// <summary>
    /// Returns a bare hex code without a color tag; any rarity outside the six listed yields an
    /// empty string.
    /// </summary>
    public string GetTextRarityColor(Rarity rarity)
    {
        string color = "";
        switch (rarity)
        {
            case Rarity.Cursed:
                {
                    color = "#F1181C";
                    break;
                }
            case Rarity.Common:
                {
                    color = "#A2A2A2";
                    break;
                }
            case Rarity.Uncommon:
                {
                    color = "#7EFF7C";
                    break;
                }
            case Rarity.Rare:
                {
                    color = "#47A3FF";
                    break;
                }
            case Rarity.Epic:
                {
                    color = "#B27CFF";
                    break;
                }
            case Rarity.Legendary:
                {
                    color = "#FF7F00";
                    break;
                }
        }

        return color;
    }

    /// <summary>
    /// Returns an empty string for a zero value. Otherwise the number is wrapped in green with a
    /// plus sign, or in red with the minus that ToString supplies, so 3 becomes a green "+3" and -2
    /// a red "-2".
    /// </summary>
    public string GetStatEffectString(StatTypes stat, int value, StatEffectType type, bool IncludeStatColor = false)
    {
        string stringToReturn = "";
        string valueString;
        string statString;
        if (value == 0)
        {
            return stringToReturn;
        }
        else if (value > 0)
        {
            valueString = "<color=#3FFF24>+";
        }
        else //if its not 0 and not positive, its negative
        {
            valueString = "<color=#FF2424>";
        }

        valueString += value.ToString() + "</color>";

        // The stat name comes from the localization key STAT/ plus the enum name, for example
        // STAT/STR, and it is optionally wrapped in that stat's colour.
        statString = LocalizationManager.GetTranslation("STAT/" + stat.ToString());
        if (IncludeStatColor)
        {
            statString = GetTextColorForStat(stat) + statString + "</color>";
        }

        // adjust fills the StatIncreaseSimple template's number and stat placeholders with the
        // coloured signed value. permanent_increase fills PermanentStatIncrease with the stat and
        // the raw value, always green and with no plus sign. Any other effect type returns an
        // empty string.
        if (type == StatEffectType.adjust)
        {
            stringToReturn = LocalizationManager.GetTranslation("GENERAL/StatIncreaseSimple");
            stringToReturn = stringToReturn.Replace("<+NUMBER>", valueString).Replace("<STAT>", statString);
        }
        else if (type == StatEffectType.permanent_increase)
        {
            stringToReturn = LocalizationManager.GetTranslation("GENERAL/PermanentStatIncrease");
            stringToReturn = stringToReturn.Replace("<STAT>", statString).Replace("<NUMBER>", "<color=#3FFF24>" + value.ToString() + "</color>");
        }

        return stringToReturn;
    }

    /// <summary>
    /// Returns an opening color tag that the caller must close. Battle stats share their base
    /// stat's colour: PhysicalDamage and KnockbackChance go with STR; AP, CriticalChance and
    /// MovesLeft with AGI; MP, MagicDamage and CurrentMP with WIS; HP, Protection and CurrentHP
    /// with VIT. None or an unlisted stat gives an empty string.
    /// </summary>
    public string GetTextColorForStat(StatTypes stat)
    {
        string color = "";
        switch (stat)
        {
            case StatTypes.STR:
                {
                    color = "<color=#FAA2A4>";
                    break;
                }
            case StatTypes.AGI:
                {
                    color = "<color=#FAEDA2>";
                    break;
                }
            case StatTypes.WIS:
                {
                    color = "<color=#A2F1FA>";
                    break;
                }
            case StatTypes.VIT:
                {
                    color = "<color=#ABFAA2>";
                    break;
                }

            //Stats in battle

            case StatTypes.PhysicalDamage:
                {
                    color = "<color=#FAA2A4>";
                    break;
                }
            case StatTypes.KnockbackChance:
                {
                    color = "<color=#FAA2A4>";
                    break;
                }
            case StatTypes.AP:
                {
                    color = "<color=#FAEDA2>";
                    break;
                }
            case StatTypes.CriticalChance:
                {
                    color = "<color=#FAEDA2>";
                    break;
                }
            case StatTypes.MP:
                {
                    color = "<color=#A2F1FA>";
                    break;
                }
            case StatTypes.MagicDamage:
                {
                    color = "<color=#A2F1FA>";
                    break;
                }
            case StatTypes.HP:
                {
                    color = "<color=#ABFAA2>";
                    break;
                }
            case StatTypes.Protection:
                {
                    color = "<color=#ABFAA2>";
                    break;
                }
            case StatTypes.CurrentMP:
                {
                    color = "<color=#A2F1FA>";
                    break;
                }
            case StatTypes.CurrentHP:
                {
                    color = "<color=#ABFAA2>";
                    break;
                }
            case StatTypes.MovesLeft:
                {
                    color = "<color=#FAEDA2>";
                    break;
                }
            case StatTypes.None:
                {
                    //nothing lol, default
                    break;
                }
        }

        return color;
    }

    /// <summary>
    /// Indices 0 to 3 give the base stats and 4 to 11 the battle stats, with MagicDamage at 8 ahead
    /// of MP at 9. Any other index, including a negative one, gives None, and CurrentMP, CurrentHP
    /// and MovesLeft have no index.
    /// </summary>
    public StatTypes GetStatTypeByIndex(int index)
    {
        switch (index)
        {
            case 0:
                return StatTypes.STR;
            case 1:
                return StatTypes.AGI;
            case 2:
                return StatTypes.WIS;
            case 3:
                return StatTypes.VIT;

            case 4:
                return StatTypes.PhysicalDamage;
            case 5:
                return StatTypes.KnockbackChance;
            case 6:
                return StatTypes.AP;
            case 7:
                return StatTypes.CriticalChance;
            case 8:
                return StatTypes.MagicDamage;
            case 9:
                return StatTypes.MP;
            case 10:
                return StatTypes.Protection;
            case 11:
                return StatTypes.HP;                                
            default:
                {
                    return StatTypes.None;
                }
        }
    }
}
