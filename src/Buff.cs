using System.Collections.Generic;

using I2.Loc;

using UnityEngine;

/// <summary>
/// Buff definition asset that also serves as a tooltip source; the runtime fields BuffCausedBy,
/// BuffIndirectlyCausedBy and Duration are filled on applied copies, and an unapplied asset leaves
/// them null or zero.
/// </summary>
[CreateAssetMenu(fileName = "New Buff", menuName = "Buff")]
public class Buff : ScriptableObject, ITooltippable
{
    /// <summary>
    /// What is the unique ID of this buff? Find skill ID in translation sheets
    /// </summary>
    public int ID;

    /// <summary>
    /// What sprite is there to be shown in place of this buff?(results in a 1:1 pixel ratio image, not stretchable! best to leave in 5x5 size)
    /// </summary>
    public Sprite Icon;

    /// <summary>
    /// What stat(s) will be affected by this buff? Will show in the tooltip, there is no need to write it in translation.
    /// </summary>
    public List<StatTypes> AffectsStats;
    /// <summary>
    /// How strong is this buff, where 100 stands for 100% which shows in tooltip. 1 would show 1% and 200 would show 200%.
    /// </summary>
    public float EffectStrength;

    /// <summary>
    /// How long will this buff be active for by default in rounds? -1 would have the buff last throughout the rest of battle.
    /// </summary>
    public int DefaultDuration;
    /// <summary>
    /// The animation this buff has when applied by a skill, will be played at the time of skill applying output
    /// </summary>
    public int OnApplyAnimation;
    /// <summary>
    /// The animation this buff will play at turn end, mostly DoT ticks and the like.
    /// </summary>
    public int AnimationAtTurnEnd;

    /// <summary>
    /// If true, this buff cannot be cleansed by any means.
    /// </summary>
    public bool CannotBeCleansed;

    /// <summary>
    /// What is the skill type?
    /// </summary>
    public BuffEffect BuffType;

    /// <summary>
    /// Ignores defenses?
    /// </summary>
    public PierceType Piercing;

    /// <summary>
    /// Heals the buff-causer by .5 x the damage that the unit received at turn end
    /// </summary>
    public bool HealsCausedBy;

    /// <summary>
    /// SFX when a bufff is applied, shows in inspector as a path but set it as whats shown in the FMOD SFX event, aka "event:/SFX/VoiceWhereasSomethingElse" etc
    /// </summary>
    public string OnApplySFX;
    /// <summary>
    /// SFX at the time of buff doing it's function, shows in inspector as a path but set it as whats shown in the FMOD SFX event, aka "event:/SFX/VoiceWhereasSomethingElse" etc, if there is no SFX call it can be left empty
    /// </summary>
    public string ActivationSFX;

    /// <summary>
    /// If there is no translation in "Buff/xx_desc" where xx = Buff ID, then these descriptions will be added at the end of the buff tooltip.
    /// </summary>
    public List<DescAddition> DescAdditions;



    /// <summary>
    /// ReadOnly version of <see cref="BuffCausedBy"/>, to be retrieved by scripts
    /// </summary>
    [ReadOnly] public Character BuffCausedBy;
    /// <summary>
    /// Second source for the buff, kept next to BuffCausedBy; the tooltip code here never reads it.
    /// </summary>
    [ReadOnly] public Character BuffIndirectlyCausedBy;

    /// <summary>
    /// ReadOnly version of <see cref="Duration"/>, to be retrieved by scripts
    /// </summary>
    [ReadOnly] public int Duration;


    /// <summary>
    /// Does this debuff get cleansed when something clears debuffs?
    /// </summary>
    public bool Debuff;

    /// <summary>
    /// Does the buff become inactive after a single turn end while remaining in the list?
    /// </summary>
    public bool ActivateAtTurnEnd;

    /// <summary>
    /// If true, cannot receive more copies of this buff.
    /// </summary>
    public bool DoesNotRefresh;

    /// <summary>
    /// How much is the AI in battle going to value this buff, a value of 1 is the default which means a move that buffs this ability is equal in worth to do as it is to do a basic attack. Maybe with helpful buffs this would be like 1.5-2, while a very important buff may be 3-5 or something, while a negative buff can be at 0.3 or lower strength.
    /// </summary>
    public float BuffValueForAI = 1; // 1 is equal to a basic attack

    /// <summary>
    /// Is the buff spreading onto nearby units?
    /// </summary>
    public bool SpreadsToNearbyUnitsOnMove = false;

    /// <summary>
    /// Gets the sub tooltips for this skill,
    /// ie i dont know, a column
    /// </summary>
    public List<ITooltippable> GetChildTooltips()
    {
        // Buffs have no child tooltips; callers get null rather than an empty list, unlike
        // DynamicTileDetails.
        return null;
    }
    /// <summary>
    /// Gets the full description in <see cref="I2Loc"/> of this skill
    /// </summary>
    public List<string> GetDescription()
    {
        // Builds one rich-text string for TextMeshPro; the order of appends below is the order
        // lines appear in the tooltip.
        string desc = "";

        desc += GetName();
        // An applied buff shows its remaining Duration; an unapplied asset (Duration 0) or an
        // expired one falls back to DefaultDuration, so -1 shows as "-1".
        if (Duration > 0)
            desc += "  <size=90%><sprite index=0>" + Duration.ToString() + "</size>";
        else
            desc += "  <size=90%><sprite index=0>" + DefaultDuration.ToString() + "</size>";
        if(CannotBeCleansed)
            desc += "\n<size=90%><color=#FF888D>" + LocalizationManager.GetTranslation("BUFF/Functions_Uncurable") + "</color></size>";
        if (HealsCausedBy)
        {
            // Names the causer in its unit colour only when the buff has been applied by someone;
            // the asset itself uses the generic line.
            if (BuffCausedBy != null)
                desc += "\n<size=90%>" + LocalizationManager.GetTranslation("BUFF/Functions_HealsAttacker2").Replace("<NAME>",GlobalCharacterData.instance.GetUnitHTMLColor(BuffCausedBy.ThisUnit) + BuffCausedBy.CharName + "</color>") + "</size>\n";
            else
                desc += "\n<size=90%>" + LocalizationManager.GetTranslation("BUFF/Functions_HealsAttacker")+ "</size>\n";
        }
        if (SpreadsToNearbyUnitsOnMove)
        {
            desc += "\n<size=90%>" + LocalizationManager.GetTranslation("BUFF/Functions_Spreading") + "</size>\n";
        }
        // Only one end-of-turn or on-move line is added per buff; the <DESC> swap closes the
        // colour and size tags opened before the header, so the effect text is drawn in default
        // style.
        if (BuffType == BuffEffect.HoT)
        {
            desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/EndOfTurn_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("GENERAL/HealingDone").Replace("<NUMBER>", Mathf.RoundToInt(EffectStrength).ToString()));
        }
        else if (BuffType == BuffEffect.ActivateSkill)
        {
            // For ActivateSkill, EffectStrength holds a skill ID; a float such as 12 turns into
            // "12" in the key, but a fractional value would produce a key like "SKILL/12.5_desc".
            desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/EndOfTurn_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("SKILL/" + EffectStrength + "_desc"));
        }
        else if (BuffType == BuffEffect.DoTPercentualOfMaxHP)
        {
            desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/EndOfTurn_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("GENERAL/DealsDamagePercentual").Replace("<NUMBER>", Mathf.RoundToInt(EffectStrength).ToString()));
        }
        else if (BuffType == BuffEffect.DoT)
        {
            desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/EndOfTurn_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("GENERAL/DealsDamage").Replace("<NUMBER>", Mathf.RoundToInt(EffectStrength).ToString()));
        }
        else if (BuffType == BuffEffect.Bleed)
        {
            desc += "\n<color=#FFC475><size=75%>" + LocalizationManager.GetTranslation("GENERAL/OnMove_desc").Replace("<DESC>", "</color></size>\n" + LocalizationManager.GetTranslation("GENERAL/DealsDamage").Replace("<NUMBER>", Mathf.RoundToInt(EffectStrength).ToString()));
        }

        // Term existence is checked first so a missing translation adds nothing instead of a
        // missing-term placeholder.
        if (LocalizationManager.GetTermData("BUFF/" + ID + "_desc") != null)
        {
            desc += "\n" + LocalizationManager.GetTranslation("BUFF/" + ID + "_desc");
        }

        // CautiousStart uses two placeholders: the first <NUMBER> pass fills the main text with
        // the AP limit, then the alt text is appended and its <NUMBER> filled with 50. This must
        // run before the generic <NUMBER> replacement below or EffectStrength would win.
        if (BuffType == BuffEffect.CautiousStart)
        {
            desc = desc.Replace("<NUMBER>", GlobalVariables.CautiousStartAPLimit.ToString());
            desc += "\n" + LocalizationManager.GetTranslation("BUFF/" + ID + "_desc_alt");
            desc = desc.Replace("<NUMBER>", 50.ToString());
        }

        // Generic placeholders are filled after all translated text is appended, so they also
        // reach tags inside the BUFF/ID_desc text. Unrounded here: 12.5 shows as "12.5", while the
        // stat lines below round to 13.
        if (desc.Contains("<NUMBER>"))
            desc = desc.Replace("<NUMBER>", EffectStrength.ToString());
        if (desc.Contains("<+NUMBER>"))
            desc = desc.Replace("<+NUMBER>", "+" + EffectStrength.ToString());
        if (desc.Contains("<BLEEDING>"))
            desc = desc.Replace("<BLEEDING>", "<color=#FFA3E9>" + LocalizationManager.GetTranslation("BUFF/505") + "</color>");
        // Fire and acid names come from the tile database, so changing a tile's name translation
        // updates every buff that mentions it.
        if (desc.Contains("<FIRE>")) 
            desc = desc.Replace("<FIRE>", GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(DynamicTileType.Fire).GetName());
        if (desc.Contains("<ACID>"))
            desc = desc.Replace("<ACID>", GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(DynamicTileType.AcidMist).GetName());

        if (AffectsStats != null && AffectsStats.Count > 0)
        {
            // One line per affected stat, all using the same rounded strength, e.g. EffectStrength
            // 25 with Attack and Defense gives two "25" lines.
            foreach(StatTypes stat in AffectsStats)
            {
                desc += "\n" + GlobalMiscInfo.instance.GetStatEffectString(stat,Mathf.RoundToInt(EffectStrength),StatEffectType.adjust);
            }
        }
        // Counts the special lines so only the first one gets the vertical offset.
        int SpecialAdditions = 0;
        
        if(DescAdditions != null)
            foreach (DescAddition Stuff in DescAdditions)
            {
                // Each DescAddition enum value maps to the term "SKILL/DESCADD_" plus its name;
                // renaming an enum member breaks that lookup.
                AddSpecialDescLine(ref SpecialAdditions, LocalizationManager.GetTranslation("SKILL/DESCADD_" + Stuff.ToString()),ref desc);
            }
        
        if (Piercing == PierceType.Full)
            AddSpecialDescLine(ref SpecialAdditions, LocalizationManager.GetTranslation("GENERAL/Piercing"), ref desc);
        else if (Piercing == PierceType.Half)
            AddSpecialDescLine(ref SpecialAdditions, LocalizationManager.GetTranslation("GENERAL/PiercingHalf"), ref desc);

        if (BuffType == BuffEffect.Sneaking)
            AddSpecialDescLine(ref SpecialAdditions, LocalizationManager.GetTranslation("BUFF/Functions_RemovedWhenAttacking"), ref desc);
        if (DoesNotRefresh)
            AddSpecialDescLine(ref SpecialAdditions, LocalizationManager.GetTranslation("BUFF/Functions_NotRefreshable"), ref desc);
        // Always a single-entry list; the whole tooltip lives in one string.
        List<string> list = new List<string>();

        list.Add(desc);
        return list;
    }
    /// <summary>
    /// Appends a highlighted note line; the counter is passed by ref so the offset is applied only
    /// once across several calls.
    /// </summary>
    private static void AddSpecialDescLine(ref int SpecialAdditions, string addition, ref string desc)
    {
        addition = "<size=80%><sprite=17 color=#FFF76C><color=#FFC875>" + addition + "</color></size>";
        
        // Position it based on the amount of functions i guess
        if (SpecialAdditions == 0)
            addition = "<voffset=-0.2em>" + addition +"</voffset>";

        desc += "\n" + addition;
        // Counter must increase after every line, or each later line would also get the offset.
        SpecialAdditions++;
    }

    /// <summary>
    /// Gets the image attached to this skill to be shown in tooltips
    /// </summary>
    public Sprite GetImage()
    {
        return Icon;
    }
    /// <summary>
    /// If the image is to be forced i guess
    /// </summary>
    public bool ShouldImageBeForced()
    {
        // Buff icons are never forced.
        return false;
    }
    /// <summary>
    /// Buff name from "BUFF/" plus ID, tinted in the same colour used for &lt;BLEEDING&gt; and tile
    /// buff names.
    /// </summary>
    public string GetName()
    {
        string desc = LocalizationManager.GetTranslation("BUFF/" + ID.ToString());
        desc = "<color=#FFA3E9>" + desc + "</color>";
        return desc;
    }
    /// <summary>
    /// Instead of actually showing this tooltip, it can link to a completely different tooltip. For example this is useful for skill overloads, where the actual overload tooltip is linked to the skill description
    /// </summary>
    public ITooltippable LinkToAnotherTooltip()
    {
        // Buffs never redirect to another tooltip.
        return null;
    }
    public List<TooltipMiniIconType> GetIconLinksToShow()
    {
        // Returns null, not an empty list; callers must handle both.
        return null;
    }
    public int GetSpecialIntValue(int type = 0)
    {
        // Buffs carry no special values; any type returns 0.
        return 0;
    }
    public Skill GetRelatedSkill()
    {
        // No related skill is linked to a buff.
        return null;
    }
}
