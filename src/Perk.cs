/*
 * Stores one perk's data as a Unity asset and turns it into tooltip content. GetDescription builds
 * a single rich-text string with these parts in order: the localized name in the perk's colour,
 * the localized description with its placeholders filled in, one line per stat effect, and
 * optional notes chosen by PerkEffect. ID drives the localization keys for both name and
 * description. GetChildTooltips adds the related dynamic tile's tooltip. Most remaining
 * ITooltippable members return fixed defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

[CreateAssetMenu(fileName = "New Perk", menuName = "Perk")]
public class Perk : ScriptableObject, ITooltippable
{
    public int UnlockedAtPlayerLevel;
    /// <summary>
    /// Forms the localization keys "PERK/&lt;ID&gt;_name" and "PERK/&lt;ID&gt;_desc".
    /// </summary>
    public int ID;
    public Sprite Icon;
    public Rarity PerkRarity;
    public bool OverrideColorToRed;
    public bool AIFriendly;
    public CharacterSpeciality PerkEffect;
    /// <summary>
    /// A value other than None adds a child tooltip and fills the &lt;RELATEDTILE&gt; placeholder
    /// in the description.
    /// </summary>
    public DynamicTileType RelatedDynamicTile;
    public bool RemoveFromDemo;
    
    [System.Serializable]
    public class StatEffect
    {
        public StatTypes stat;
        public int value;
    }
    
    /// <summary>
    /// Each entry adds one description line through GetStatEffectString with StatEffectType.adjust.
    /// An empty list adds nothing.
    /// </summary>
    public List<StatEffect> StatEffects = new List<StatEffect>();
    
    // TOOLTIPS
    
    // Interface
    
    public List<ITooltippable> GetChildTooltips()
    {
        // Returns null, not an empty list, when no tile is linked. Otherwise it returns a
        // one-element list holding that tile's details.
        if (RelatedDynamicTile != DynamicTileType.None)
        {
            List<ITooltippable> toReturn = new List<ITooltippable>();
            toReturn.Add(GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(RelatedDynamicTile));
            return toReturn;
        }
        
        return null;
    }
    
    /// <summary>
    /// The hex string has no leading '#', because GetDescription adds "&lt;color=#" itself.
    /// </summary>
    public string GetPerkColor()
    {
        if (OverrideColorToRed)
            return "FF4F4F";
        else return "C3FF00";
    }
    
    public List<string> GetDescription()
    {
        string desc = "<color=#" + GetPerkColor() + ">" + GetTranslatedName();
        // The term's existence is checked before translating. A perk with no "_desc" term leaves d
        // empty and gets no description line. For example, ID 12 looks up "PERK/12_desc".
        TermData td = LocalizationManager.GetTermData("PERK/"+ID.ToString()+"_desc");
        string d = "";
        if (td != null)
        {
            d = "\n<color=#FFDB9C><size=90%>" + LocalizationManager.GetTranslation("PERK/"+ID.ToString()+"_desc") + "</color></size>";
            // When RelatedDynamicTile is None, any <RELATEDTILE> text stays in the description
            // unchanged.
            if (RelatedDynamicTile != DynamicTileType.None)
            {
                DynamicTileDetails tile = GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(RelatedDynamicTile);
                d = d.Replace("<RELATEDTILE>", tile.GetName());
            }

            // Each placeholder becomes the localized stat or effect name wrapped in its own colour
            // tag.
            d = d.Replace("<MOVING>", "<color=#FF888D>"+LocalizationManager.GetTranslation("TILE_EFFECT/Moving")+"</color>");   
            d = d.Replace("<MAXHP>", "<color=#ABFAA2>" + LocalizationManager.GetTranslation("STAT/MaxHP") + "</color>");   
            d = d.Replace("<STRENGTH>", "<color=#FAA2A4>" + LocalizationManager.GetTranslation("STAT/STR") + "</color>");   
            d = d.Replace("<AGILITY>", "<color=#FAEDA2>" + LocalizationManager.GetTranslation("STAT/AGI") + "</color>");   
            d = d.Replace("<WISDOM>", "<color=#A2F1FA>" + LocalizationManager.GetTranslation("STAT/WIS") + "</color>");   
            d = d.Replace("<MAXAP>", "<color=#FAEDA2>" + LocalizationManager.GetTranslation("STAT/AP") + "</color>");   
            d = d.Replace("<MAXMP>", "<color=#A2F1FA>" + LocalizationManager.GetTranslation("STAT/MaxMP") + "</color>");   
            d = d.Replace("<CURRENTHP>", "<color=#ABFAA2>" + LocalizationManager.GetTranslation("STAT/CurrentHP") + "</color>");   
            d = d.Replace("<HP>", "<color=#ABFAA2>" + LocalizationManager.GetTranslation("STAT/HP") + "</color>");   
            d = d.Replace("<MP>", "<color=#A2F1FA>" + LocalizationManager.GetTranslation("STAT/MP") + "</color>");   
            d = d.Replace("<CRITICALCHANCE>", "<color=#FAEDA2>" + LocalizationManager.GetTranslation("STAT/CriticalChance") + "</color>");   
            d = d.Replace("<KNOCKBACKCHANCE>", "<color=#FAA2A4>" + LocalizationManager.GetTranslation("STAT/KnockbackChance") + "</color>");   
            // <BLOOD> becomes the Blood tile's name, with no colour tag added.
            d = d.Replace("<BLOOD>", GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(DynamicTileType.Blood).GetName());  
        }

        string tooltips = "";
        foreach (StatEffect eff in StatEffects)
        {
            tooltips += "\n" + GlobalMiscInfo.instance.GetStatEffectString(eff.stat, eff.value, StatEffectType.adjust);
        }

        // Closes the name's colour tag and sets the size for the text that follows: description
        // first, then stat lines.
        desc += "</color><size=90%>" + d+tooltips;
        
        int specialAdditions = 0;
        
        
        // Appends one note line and increments the counter through ref. Only the first note gets
        // the voffset wrapper. For example, Boss adds two notes, and only the stun-immunity note
        // is offset.
        void pc(ref string desc, string addition, ref int specialAdditions)
        {
            addition = "<size=80%><sprite=17 color=#FFF76C><color=#FFC875>" + addition + "</color></size>";
            if (specialAdditions == 0)
                addition = "<voffset=-0.2em>" + addition + "</voffset>";
            desc += "\n" + addition;
            specialAdditions++;
        }
        
        // At most one branch runs, and only these four specialities add notes.
        if (PerkEffect == CharacterSpeciality.Boss)
        {
            pc(ref desc,LocalizationManager.GetTranslation("TOOLTIPS.NOTE/ImmuneToStuns"), ref specialAdditions);
            pc(ref desc,LocalizationManager.GetTranslation("TOOLTIPS.NOTE/ImmuneToCooldownIncreases"), ref specialAdditions);
        } else if (PerkEffect == CharacterSpeciality.RandomStatFromKnockout)
        {
            pc(ref desc,LocalizationManager.GetTranslation("TOOLTIPS.NOTE/OnlyMainTargets"), ref specialAdditions);
        } else if (PerkEffect == CharacterSpeciality.RandomizeSkillsAfterUse)
        {
            pc(ref desc,LocalizationManager.GetTranslation("TOOLTIPS.NOTE/CanNotUseOnSameTurn"), ref specialAdditions);
        } else if (PerkEffect == CharacterSpeciality.MovingOnLiquidsIsFree)
        {
            // The <NUMBER> placeholder takes the per-turn activation limit from GlobalVariables.
            pc(ref desc,LocalizationManager.GetTranslation("TOOLTIPS.NOTE/ActivationLimit").Replace("<NUMBER>", GlobalVariables.AmphibiousPerkActivationsPerTurn.ToString()), ref specialAdditions);
        }

        // The whole tooltip is returned as one string inside the list.
        List<string> toReturn = new List<string>();
        toReturn.Add(desc);
        return toReturn;
    }

    public List<TooltipMiniIconType> GetIconLinksToShow()
    {
        return null;
    }

    /// <summary>
    /// Among these interface members, only GetImage and GetName read perk data; the others return
    /// null, false or 0.
    /// </summary>
    public Sprite GetImage()
    {
        return Icon;
    }

    public bool ShouldImageBeForced()
    {
        return false;
    }

    public string GetName()
    {
        return GetTranslatedName();
    }

    public Skill GetRelatedSkill()
    {
        return null;
    }

    public int GetSpecialIntValue(int type = 0)
    {
        return 0;
    }

    public ITooltippable LinkToAnotherTooltip()
    {
        return null;
    }

    public string GetTranslatedName()
    {
       // For example, ID 7 looks up "PERK/7_name".
       return LocalizationManager.GetTranslation("PERK/"+ID.ToString()+"_name");
    }
}
