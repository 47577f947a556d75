using System.Collections.Generic;

using I2.Loc;

using UnityEngine;

/// <summary>
/// Store of dynamic tiles and their data obviously. Will require manual update if one was to be added, or it will crash the game
/// </summary>
[CreateAssetMenu(fileName = "New Dynamic Tile", menuName = "Dynamic Tile")]
public class DynamicTileDetails : ScriptableObject, ITooltippable
{
    /// <summary>
    /// Who is this tile?
    /// </summary>
    public DynamicTileType type;
    /// <summary>
    /// What image does this tile want to use?
    /// </summary>
    public Sprite sprite;
    /// <summary>
    /// This tile has different sprites based on whichever side it is being displayed on
    /// </summary>
    public bool HasAlternativeSprites;

    #region Layering
    /// <summary>
    /// What level does this tile want to be on, this will also affect how the tile gets retrieved in <see cref="BattleArena.CheckHeight(GridPos, GridPos)"/> 
    /// </summary>
    public int LayerLevel = 9;
    #endregion

    #region Special interactions
    /// <summary>
    /// If the tile has an alternative sprite for above the duration, for example some tiles only spread to tiles of similar state aka if it has remaining 2 turns it won't spread to another tile that can have max 5 turns remaining
    /// </summary>
    public int HasSpreadingAboveDuration = 99999;
    /// <summary>
    /// If the tile has an alternative sprite for above the duration, for example some tiles only spread to tiles of similar state aka if it has remaining 2 turns it won't spread to another tile that can have max 5 turns remaining
    /// </summary>
    public int HasMovingAboveDuration = 99999;
    #endregion

    #region Tile Mechanics
    /// <summary>
    /// Is this a liquid tile?
    /// </summary>
    public bool Liquid;
    /// <summary>
    /// Can this tile be over Liquid?
    /// </summary>
    public bool AirBased;
    /// <summary>
    /// Can this tile spread to every type of tile or cannot spread onto gas?
    /// </summary>
    public bool BlocksNonGasTiles;
    /// <summary>
    /// Can this tile spread onto any other tile?
    /// </summary>
    public bool BlocksAllTiles;
    /// <summary>
    /// Has priority over liquids, meaning that it can stay over liquid tiles!
    /// </summary>
    public bool HasPriorityOverLiquids;
    /// <summary>
    /// The tile cannot move to another location between turns
    /// </summary>
    public bool CanNeverMove;
    /// <summary>
    /// Destroys Acid mist and similar tiles upon occupying it, in this case probably only smoke.
    /// </summary>
    public bool DestroysGasTiles;
    /// <summary>
    /// Destroys Fire tiles, in this case probably smoke. Removes the buff mentioned as well below that lasts one turn.
    /// </summary>
    public bool DestroysFireTiles;
    #endregion

    #region Tile Effects
    /// <summary>
    /// Buffs that the tile causes, used for example in fire
    /// </summary>
    public Buff CausesBuff;
    /// <summary>
    /// How long will the buff above be active for?
    /// </summary>
    public int BuffDuration;
    /// <summary>
    /// How much damage does this tile cause to units on entering/ending on top of this tile? Not used for fire since it uses buffs.
    /// </summary>
    public float EffectVariable;
    /// <summary>
    /// What will the tile spawn on a duration below zero such as 0 rounds? For example smoke becomes acid.
    /// </summary>
    public DynamicTileType SpawnTypeOnDurationEnd;
    #endregion

    /// <summary>
    /// Default duration, if you set this shit to random it won't save the result value and instead will be saved as some random garbage!
    /// </summary>
    public int DefaultDuration;


    /// <summary>
    /// Gets the sub tooltips for this tile, and since it mentions Fire's buff in the tile description, it will get a tooltip for it!
    /// </summary>
    public List<ITooltippable> GetChildTooltips()
    {
        // Lists the tile's buff so its tooltip can be opened from the tile description; a negative
        // buff ID counts as no buff.
        List<ITooltippable> list = new List<ITooltippable>();
        if (CausesBuff != null && CausesBuff.ID >= 0)
            list.Add(CausesBuff);
        return list;
    }
    /// <summary>
    /// Standard description for the dynamic tiles
    /// </summary>
    public List<string> GetDescription()
    {
        string desc = "";
        desc += GetName();
        // Durations of 800 or more are treated as permanent and get no duration icon.
        if (DefaultDuration < 800)
        {
            desc += "  <size=90%><sprite index=0>" + DefaultDuration.ToString() + "</size>";
        }
        // Checked first so a tile without a description term adds nothing.
        if (LocalizationManager.GetTermData("TILE/" + type.ToString() + "_desc") != null)
        {
            desc += "\n" + LocalizationManager.GetTranslation("TILE/" + type.ToString() + "_desc");
        }

        // Get buff description to add
        string buff_desc = "";

        // Only these tile types get an effect line; other types show only name, duration and
        // description.
        switch (type)
        {
            // Fire reads CausesBuff.ID with no null check, so a Fire tile asset must have
            // CausesBuff set.
            case DynamicTileType.Fire:
                // The opening colour tag is closed after the optional multiplier so both share the
                // buff colour.
                buff_desc = "<color=#FFA3E9>" + LocalizationManager.GetTranslation("BUFF/" + CausesBuff.ID);
                // Modifier
                if(BuffDuration != -1)
                    buff_desc += "<size=80%> " + LocalizationManager.GetTranslation("TOOLTIPS.BUFF/Multiplier").Replace("<NUMBER>",BuffDuration.ToString()) + "</size>";

                buff_desc += "</color>";

                // Stand on desc
                desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/OnEnter_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("GENERAL/DealsDamage").Replace("<NUMBER>", EffectVariable.ToString()));
                // End turn desc
                desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/StartOfTurn_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("GENERAL/CausesBuff").Replace("<BUFF>", (buff_desc)));
                break;
            // For AcidMist, EffectVariable is a percentage, not a flat amount, matching the
            // percentual damage term.
            case DynamicTileType.AcidMist:
                desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/OnEnter_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("GENERAL/DealsDamagePercentual").Replace("<NUMBER>", EffectVariable.ToString()));
                break;
            case DynamicTileType.SpikeTrap:
                desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/OnEnter_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("GENERAL/DealsDamage").Replace("<NUMBER>", EffectVariable.ToString()));
                break;
            case DynamicTileType.Tornado:
                desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/OnEnter_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("TILE/Tornado_desc_special"));
                break;
            // DeathHole also gets the note line added after the switch.
            case DynamicTileType.DeathHole:
                desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/OnEnter_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("TILE/DeathHole_desc_special"));
                break;
        }

        // Several additions to the description in this category!
        int SpecialAdditions = 0;

        // The counter starts at 0 here, so this note is the first special line and gets the
        // offset.
        if (type == DynamicTileType.DeathHole)
            AddSpecialDescLine(ref SpecialAdditions, LocalizationManager.GetTranslation("TOOLTIPS.NOTE/NotTriggerDeathEffects"), ref desc);

        // Single-entry list, like Buff.GetDescription.
        List<string> list = new List<string>();

        list.Add(desc);
        return list;
    }
    /// <summary>
    /// Gets the image attached to this skill to be shown in tooltips
    /// </summary>
    public Sprite GetImage()
    {
        return sprite;
    }
    /// <summary>
    /// If the image is to be forced i guess
    /// </summary>
    public bool ShouldImageBeForced()
    {
        return false;
    }
    /// <summary>
    /// Falls back to the raw enum name and logs a warning when the name term is missing, so a new
    /// tile type stays visible instead of showing an empty name.
    /// </summary>
    public string GetName()
    {
        string desc = "";
        
        if (LocalizationManager.GetTermData("TILE/" + type.ToString() + "_name") != null)
        {
            desc += "<color=#FFA500>" + LocalizationManager.GetTranslation("TILE/" + type.ToString() + "_name") + "</color>";
        }
        else
        {
            Debug.LogWarning("!!! No translation for dynamic tile: " + type.ToString());
            desc += type.ToString();
        }
        return desc;
    }
    /// <summary>
    /// Unlike the Buff version, the newline is skipped for an empty desc, so the note never starts
    /// with a blank line.
    /// </summary>
    private static void AddSpecialDescLine(ref int SpecialAdditions, string addition, ref string desc)
    {
        addition = "<size=80%><sprite=17 color=#FFF76C><color=#FFC875>" + addition + "</color></size>";

        // Position it based on the amount of functions i guess
        if (SpecialAdditions == 0)
            addition = "<voffset=-0.2em>" + addition + "</voffset>";

        if (desc != "")
            desc += "\n";
        // Add at end of desc if something exists before
        desc += addition;
        SpecialAdditions++;
    }


    /// <summary>
    /// Instead of actually showing this tooltip, it can link to a completely different tooltip. For example this is useful for skill overloads, where the actual overload tooltip is linked to the skill description
    /// </summary>
    public ITooltippable LinkToAnotherTooltip()
    {
        return null;
    }
    public List<TooltipMiniIconType> GetIconLinksToShow()
    {
        // Returns an empty list, not null.
        return new List<TooltipMiniIconType>();
    }
    /// <summary>
    /// Type 0 and 1 return the spread and move duration thresholds (99999 by default, effectively
    /// never reached); type 2 returns the follow-up tile type as its enum int; any other type gives
    /// 0.
    /// </summary>
    public int GetSpecialIntValue(int type = 0)
    {
        if (type == 0)
            return HasSpreadingAboveDuration;
        else if(type == 1)
            return HasMovingAboveDuration;
        else if (type == 2)
            return (int)SpawnTypeOnDurationEnd;
        else
            return 0;
    }
    /// <summary>
    /// Tiles have no related skill.
    /// </summary>
    public Skill GetRelatedSkill()
    {
        return null;
    }
}
