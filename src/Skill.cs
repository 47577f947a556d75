/*
 * Defines one game skill as a Unity asset: its combat, targeting, AI, visual and sound settings,
 * plus a few per-battle counters. Through the ITooltippable members it turns those settings into
 * tooltip content. GetDescription builds three rich-text strings (name, damage and stats, then
 * charges, localized effect text and special notes), and GetSpecialDescription builds a shorter
 * damage, cooldown, range and mana summary. Text comes from I2 localization keys built from the
 * skill ID and from enum names, with placeholder tokens replaced by field values.
 * GetIconLinksToShow derives mini icons from the targeting and interaction settings,
 * GetChildTooltips links buffs and spawned tiles, and displayed mana goes through GetManaCost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// CreateAssetMenu adds a "Skill" entry to the Unity asset creation menu, and new assets default to
/// the file name "New Skill"; each asset is one skill definition edited in the inspector.
/// </summary>
[CreateAssetMenu(fileName = "New Skill", menuName = "Skill")]
[ES3Serializable]
public class Skill : ScriptableObject, ITooltippable
{
    public int UnlockedAtPlayerLevel;
    /// <summary>
    /// ID keys the localization lookups: GetTranslatedName reads "SKILL/&lt;ID&gt;_name" and
    /// GetDescription reads "SKILL/&lt;ID&gt;_desc", so ID 12 reads "SKILL/12_name" and
    /// "SKILL/12_desc". GetIconLinksToShow also compares it with one fixed value.
    /// </summary>
    public int ID;

    /// <summary>
    /// Icon is the image GetImage hands to the tooltip.
    /// </summary>
    public Sprite Icon;

    public SkillCategory SkillCategory;

    /// <summary>
    /// Collects the tooltips linked from this skill's tooltip in the order target buff, self buff,
    /// spawned tile details, then that tile's own child tooltips. A buff with a negative ID is left
    /// out, and so is a null buff.
    /// </summary>
    public List<ITooltippable> GetChildTooltips()
    {
        List<ITooltippable> returnable = new List<ITooltippable>();

        if (CausesBuffOnTarget != null && CausesBuffOnTarget.ID >= 0)
        {
            returnable.Add(CausesBuffOnTarget);
        }
        // The reference comparison keeps a buff used both on the target and on self from being
        // listed twice; the self buff is not checked against the list in any other way.
        if (CausesBuffOnSelf != null && CausesBuffOnSelf != CausesBuffOnTarget && CausesBuffOnSelf.ID >= 0)
        {
            returnable.Add(CausesBuffOnSelf);
        }
        // None means no tile is spawned; Blood and Water tiles are also given no tooltip. Any
        // other tile adds its details and then its own child tooltips, with duplicates removed.
        if (SpawnThisTile != DynamicTileType.None && SpawnThisTile != DynamicTileType.Blood && SpawnThisTile != DynamicTileType.Water)
        {
            DynamicTileDetails dynamicTileDetails;
            // The tile details come from the global tile database instance, so that instance must
            // exist whenever SpawnThisTile names a tile that passes the filter above.
            dynamicTileDetails = GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(SpawnThisTile);
            returnable.Add(dynamicTileDetails);
            foreach (var item in dynamicTileDetails.GetChildTooltips())
            {
                // Contains skips child tooltips that are already collected, such as a buff
                // referenced by both the skill and the tile.
                if (returnable.Contains(item) == false)
                {
                    returnable.Add(item);
                }
            }
        }

        return returnable;
    }

    /// <summary>
    /// A skill chains no further tooltip, so callers get null.
    /// </summary>
    public ITooltippable LinkToAnotherTooltip()
    {
        return null;
    }

    /// <summary>
    /// Builds the main tooltip text as a list of exactly three rich-text strings. The first is the
    /// colored name with a racial or item tag. The second is the damage-or-heal line followed by
    /// the cooldown, range and mana row. The third holds the charges, the localized effect text and
    /// the special notes. Every piece reads localized text through I2 and fills placeholders from
    /// this asset's fields.
    /// </summary>
    public List<string> GetDescription()
    {
        // Colors a charge count: zero gets one color and any other number gets another, so a
        // used-up skill stands out. The number itself is written unchanged.
        string addColorBasedOnChargesLeft(int number)
        {
            if (number == 0)
            {
                return "<color=#FF8476>" + number.ToString() + "</color>";
            }
            else
            {
                return "<color=#B5FF76>" + number.ToString() + "</color>";
            }
        }

        
        var tempString = GetTranslatedName();
        // RacialSkill is checked first, so a skill flagged as both racial and item shows only the
        // racial tag.
        if (RacialSkill == true)
        {
            tempString += "\n<size=75%><color=#FFD39C><uppercase>"
                + I2.Loc.LocalizationManager.GetTranslation("GENERAL/RacialSkill") + "</uppercase></size></color>";
        }
        else if (ItemSkill == true)
        {
            tempString += "\n<size=75%><color=#FFD39C><uppercase>"
                + I2.Loc.LocalizationManager.GetTranslation("GENERAL/ItemSkill") + "</uppercase></size></color>";
        }

        // DAMAGE LINE
        var damageLine = "";
        // Stat change preview
        if (DamageScalesFromStats.Count > 0)
        {
            // The label depends on the sign of BaseDamage. Negative means healing; zero or
            // positive means damage, so a pure stat-scaling skill with BaseDamage 0 is labelled as
            // damage.
            if (BaseDamage < 0)
            {
                damageLine += "<color=#DFFFB3><size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_HEAL") + "</size></color> ";
            }
            else
            {
                damageLine += "<color=#FF6F6B><size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DMG") + "</size></color> ";
            }
                
            // count indexes ScalingAmount in step with DamageScalesFromStats, and it also decides
            // when the " + " separator goes in.
            int count = 0;
            foreach (StatTypes stat in DamageScalesFromStats)
            {
                var statString = "";

                if (count > 0)
                {
                    statString += " + ";
                }
                statString += GetTextIconForStat(stat);

                // When ScalingAmount has fewer entries than DamageScalesFromStats, the extra stats
                // get no multiplier text, which reads as a factor of one. Example: stats [STR,
                // AGI] with scaling [Half] give the STR icon, " * 0.5", " + ", then the AGI icon.
                if (ScalingAmount.Count > count)
                {
                    // The field named ScalingAmount hides the enum of the same name inside this
                    // class, so the cases use global:: to reach the enum type.
                    switch (ScalingAmount[count])
                    {
                        case global::ScalingAmount.One:
                            break;
                        case global::ScalingAmount.Half:
                            statString += " * 0.5";
                            break;
                        case global::ScalingAmount.OneAndHalf:
                            statString += " * 1.5";
                            break;
                        case global::ScalingAmount.Two:
                            statString += " * 2";
                            break;
                        case global::ScalingAmount.TwoAndHalf:
                            statString += " * 2.5";
                            break;
                        case global::ScalingAmount.Three:
                            statString += " * 3";
                            break;
                        case global::ScalingAmount.Four:
                            statString += " * 4";
                            break;
                        default:
                            break;
                    }
                }

                damageLine += statString;
                count++;
            }
        }
        // Base damage if it has any
        if (BaseDamage > 0)
        {
            // An empty damageLine means there was no stat scaling, so the damage label is written
            // here instead of a separator. Trace for stats [STR], scaling [Two] and BaseDamage 5:
            // damage label, STR icon, " * 2", " + ", "5<br>".
            if (damageLine == "")
            {
                damageLine = damageLine + "<color=#FF6F6B><size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DMG") + "</size></color> ";
            }
            else
            {
                damageLine += " + ";
            }
            // The three percentual types swap the flat number for the MISC_DamageOfStat template,
            // filling <NUMBER> with BaseDamage and <STAT> with the localized HP stat name. For
            // example, BaseDamage 10 with PercentualOfMaxHP prints that template with 10 and the
            // max HP text.
            if (specialdamagetype == SpecialDamageType.PercentualOfCurrentHP)
            {
                damageLine = damageLine + "<size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DamageOfStat").Replace("<NUMBER>", BaseDamage.ToString())
                    .Replace("<STAT>", "<color=#FFE292>" + I2.Loc.LocalizationManager.GetTranslation("STAT/CurrentHP")) + "</color></size><br>";
            }
            else if (specialdamagetype == SpecialDamageType.PercentualOfMaxHP)
            {
                damageLine = damageLine + "<size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DamageOfStat").Replace("<NUMBER>", BaseDamage.ToString())
                    .Replace("<STAT>", "<color=#FFE292>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MaxHP")) + "</color></size><br>";
            }
            else if (specialdamagetype == SpecialDamageType.PercentualOfMissingHP)
            {
                damageLine = damageLine + "<size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DamageOfStat").Replace("<NUMBER>", BaseDamage.ToString())
                    .Replace("<STAT>", "<color=#FFE292>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MissingHP")) + "</color></size><br>";
            }
            else
            {
                // Flat damage is printed as the raw number. Every branch of this block ends in a
                // <br>, so the stats row starts on a new line.
                damageLine += BaseDamage.ToString();
                damageLine += "<br>";
            }
        }
        else if (BaseDamage < 0)
        {
            // Healing mirrors the damage branch but prints -BaseDamage, so BaseDamage -8 is shown
            // as 8 under the heal label.
            if (damageLine == "")
            {
                damageLine = damageLine + "<color=#DFFFB3><size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_HEAL") + "</size></color> ";
            }
            else
            {
                damageLine += " + ";
            }
            if (specialdamagetype == SpecialDamageType.PercentualOfCurrentHP)
            {
                damageLine = damageLine + "<size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DamageOfStat").Replace("<NUMBER>", (-BaseDamage).ToString())
                    .Replace("<STAT>", "<color=#FFE292>" + I2.Loc.LocalizationManager.GetTranslation("STAT/CurrentHP")) + "</color></size><br>";
            }
            else if (specialdamagetype == SpecialDamageType.PercentualOfMaxHP)
            {
                damageLine = damageLine+ "<size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DamageOfStat").Replace("<NUMBER>", (-BaseDamage).ToString())
                    .Replace("<STAT>", "<color=#FFE292>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MaxHP")) + "</color></size><br>";
            }
            else if (specialdamagetype == SpecialDamageType.PercentualOfMissingHP)
            {
                damageLine = damageLine + "<size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DamageOfStat").Replace("<NUMBER>", (-BaseDamage).ToString())
                    .Replace("<STAT>", "<color=#FFE292>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MissingHP")) + "</color></size><br>";
            }
            else
            {
                damageLine += (-BaseDamage).ToString();
                damageLine += "<br>";
            }
        } else if (DamageScalesFromStats.Count > 0)
        {
            // With stat scaling but BaseDamage 0, no number follows the stat icons, and only the
            // line break is added before the stats row.
            damageLine += "<br>";
        }

        // -
        // STATS LINE
        // -

        damageLine += "<size=90%>";

        // Cooldown
        damageLine += "<sprite index=4 color=#FFF892>" + MaxCooldown.ToString() + "   ";

        // Range
        if (Range > 0)
        {
            // The cooldown is written even when it is 0, while a Range of 0 or less and a ManaCost
            // of 0 or less are left out of the row.
            damageLine += "<sprite index=9 color=#92FF86>" + Range.ToString() + "   ";
        }

        // Mana Cost
        if (ManaCost > 0)
        {
            // The mana figure goes through GetManaCost, so during a battle under the half-mana
            // rule it may be half of ManaCost; the ManaCost > 0 test above uses the raw value.
            damageLine += "<sprite index=7 color=#86C9FF>" + GetManaCost().ToString();
        }

        // -
        // CHARGES LINE
        // -
        var chargesLine = "";
        // ChargesPerBattleLeft takes priority: a value of 0 or more shows the remaining uses.
        // Otherwise a ChargesPerBattle of 0 or more shows the per-battle total. Both default to
        // -1, which hides the charges text entirely.
        if (ChargesPerBattleLeft >= 0)
        {
            // The "</color>" put before the number closes the label color opened at the start, so
            // the count shows only in the color chosen by addColorBasedOnChargesLeft.
            chargesLine += "<color=#FFC475>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_UsesLeft").Replace("<NUMBER>", "</color>" + addColorBasedOnChargesLeft(ChargesPerBattleLeft));
        }
        else if (ChargesPerBattle >= 0)
        {
            chargesLine += "<color=#FFC475>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_UsesPerBattle").Replace("<NUMBER>", "</color>" + addColorBasedOnChargesLeft(ChargesPerBattle));
        }

        // -
        // EFFECT LINE
        // -
        var effectLine = "";

        // The effect text is built only when the localization has the term "SKILL/<ID>_desc".
        // Without it, chargesLine holds only the charges text and the notes added further down.
        if (I2.Loc.LocalizationManager.GetTermData("SKILL/" + ID.ToString() + "_desc") != null)
        {
            effectLine = "<size=90%>" + I2.Loc.LocalizationManager.GetTranslation("SKILL/" + ID.ToString() + "_desc");
            // CausesBuffOnTarget must be assigned whenever the translated text contains this
            // token, because GetName is called on it directly. The same holds for <BUFFONSELF> and
            // CausesBuffOnSelf.
            if (effectLine.Contains("<DEBUFFONTARGET>"))
            {
                string printedString = CausesBuffOnTarget.GetName();
                if (BuffDuration > 0)
                {
                    // Replacing "</color>" puts the multiplier text inside the buff name's own
                    // color tag, at 80% size; Replace affects every "</color>" in the name. This
                    // happens only when BuffDuration is above 0, so the default -1 shows the bare
                    // name.
                    printedString = printedString.Replace("</color>", "<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.BUFF/Multiplier").Replace("<NUMBER>",BuffDuration.ToString()) + "</size></color>");
                }
                effectLine = effectLine.Replace("<DEBUFFONTARGET>", (printedString));
            }
            if (effectLine.Contains("<BUFFONSELF>"))
            {
                string printedString = CausesBuffOnSelf.GetName();
                if (BuffDuration > 0)
                {
                    printedString = printedString.Replace("</color>", "<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.BUFF/Multiplier").Replace("<NUMBER>", BuffDuration.ToString()) + "</size></color>");
                }
                effectLine = effectLine.Replace("<BUFFONSELF>", (printedString));
            }
            if (effectLine.Contains("<RELATEDTILE>"))
            {
                // The tile name comes from the details for SpawnThisTile, looked up in the global
                // tile database.
                effectLine = effectLine.Replace("<RELATEDTILE>", GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(SpawnThisTile).GetName());
            }
            if (effectLine.Contains("<SPAWNTILECHANCE>"))
            {
                // ChanceToSpawnTile is a fraction from 0 to 1 and is written as a percentage
                // number, so 0.25 becomes "25" and 1 becomes "100". No percent sign is added here.
                effectLine = effectLine.Replace("<SPAWNTILECHANCE>", (ChanceToSpawnTile * 100f).ToString());
            }
            if (effectLine.Contains("<EFFECTNUMBER>"))
            {
                // Absolute values let the field hold a negative strength while the text shows a
                // positive number, so SpecialEffectStrength -3 appears as 3. Knockback below is
                // handled the same way.
                effectLine = effectLine.Replace("<EFFECTNUMBER>", Mathf.Abs(SpecialEffectStrength).ToString());
            }
            if (effectLine.Contains("<KBNUMBER>"))
            {
                effectLine = effectLine.Replace("<KBNUMBER>", Mathf.Abs(GuaranteedMeleeKnockback).ToString());
            }
            if (effectLine.Contains("<MAXHP>"))
            {
                // The remaining tokens insert fixed localized stat names, tile names or tile
                // effect names, each with its own color, and none depends on this skill's fields.
                effectLine = effectLine.Replace("<MAXHP>", "<color=#ABFAA2>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MaxHP") + "</color>");
            }
            if (effectLine.Contains("<CURRENTHP>"))
            {
                effectLine = effectLine.Replace("<CURRENTHP>", "<color=#ABFAA2>" + I2.Loc.LocalizationManager.GetTranslation("STAT/CurrentHP") + "</color>");
            }
            if (effectLine.Contains("<HP>"))
            {
                effectLine = effectLine.Replace("<HP>", "<color=#ABFAA2>" + I2.Loc.LocalizationManager.GetTranslation("STAT/HP") + "</color>");
            }
            if (effectLine.Contains("<MP>"))
            {
                effectLine = effectLine.Replace("<MP>", "<color=#A2F1FA>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MP") + "</color>");
            }
            if (effectLine.Contains("<REMAININGAP>"))
            {
                effectLine = effectLine.Replace("<REMAININGAP>", "<color=#FAEDA2>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MovesLeft") + "</color>");
            }
            if (effectLine.Contains("<BLOOD>"))
            {
                effectLine = effectLine.Replace("<BLOOD>", GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(DynamicTileType.Blood).GetName());
            }
            if (effectLine.Contains("<THICKSMOKE>"))
            {
                effectLine = effectLine.Replace("<THICKSMOKE>", GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(DynamicTileType.ThickSmoke).GetName());
            }
            if (effectLine.Contains("<MOVING>"))
            {
                effectLine = effectLine.Replace("<MOVING>", "<color=#FF888D>" + I2.Loc.LocalizationManager.GetTranslation("TILE_EFFECT/Moving") + "</color>");
            }
            if (effectLine.Contains("<SPREADING>"))
            {
                effectLine = effectLine.Replace("<SPREADING>", "<color=#FF888D>" + I2.Loc.LocalizationManager.GetTranslation("TILE_EFFECT/Spreading") + "</color>");
            }
            // The newline goes in only when charges text already exists, so without charges the
            // effect text starts the string.
            if (chargesLine != "")
            {
                chargesLine += "\n";
            }
            chargesLine += effectLine;
        }


        // -
        // SPECIAL EFFECT LINE
        // -
        int specialAdditions = 0;
        // hasAOE is set below from SpecialInteractions and only suppresses the target buff note;
        // the self buff note ignores it.
        bool hasAOE = false;



        // Appends one special note to desc, which is always chargesLine here, wrapping it in a
        // smaller size, a sprite icon and a color. The specialAdditions counter from the enclosing
        // method marks the first note, and only that note gets a vertical offset. desc is passed
        // by ref and changed in place.
        void PlaceAdditionOnBasis(ref string desc, string addition)
        {
            addition = "<size=80%><sprite=17 color=#FFF76C><color=#FFC875>"+ addition +"</color></size>";
            if (specialAdditions == 0)
            {
                addition = "<voffset=-0.2em>"+ addition +"</voffset>";
            }

            // A newline goes in only when desc already has text, so a skill with no charges and no
            // effect text starts directly with its first note.
            if (desc != "")
            {
                desc += "\n";
            }
            desc += addition;
            specialAdditions++;

        }

        // Turns consumption
        if (ConsumesTurns == 0)
        {
            // Notes are appended in a fixed order: turn use, liquid spreading, the pit rule,
            // target buff, self buff, piercing, charge source, charge threshold, all charges,
            // low-HP targeting, the per-turn limit, spawned tile effects, then DescAdditions. Only
            // a ConsumesTurns of exactly 0 adds the zero-turn note.
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_ZeroTurns"));
        }
        if (SpecialInteractions.Contains(SkillSpecialInteraction.SpreadThroughLiquid))
        {
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/SpreadThroughLiquids"));
        }
        if (ExtraTargetingRules.Contains(SpecialTargetingRules.CantTargetPits))
        {
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/CannotTargetPits"));
        }

        

        // SPECIAL INTERACTIONS
        if (SpecialInteractions.Contains(SkillSpecialInteraction.AoEDamage) || SpecialInteractions.Contains(SkillSpecialInteraction.AoEDamage_IgnoreCenter) || SpecialInteractions.Contains(SkillSpecialInteraction.AoEBuff)
            || SpecialInteractions.Contains(SkillSpecialInteraction.ApplyBuffToAllEnemies) || SpecialInteractions.Contains(SkillSpecialInteraction.ApplyBuffToAllFriendly))
        {
            // Any one of these five interactions counts the skill as an area or all-units skill
            // for the note below.
            hasAOE = true;
        }
        // Caused buff on target
        if (CausesBuffOnTarget != null && ChanceToCauseBuffOnTarget == 100 && CausesBuffOnTarget.ID >= 0 && hasAOE == false)
        {
            // The target buff note needs a chance of exactly 100 and a non-negative buff ID, so
            // any lower chance hides it unless the next branch applies.
            string printedString = CausesBuffOnTarget.GetName();
            if (BuffDuration > 0)
            {
                printedString = printedString.Replace("</color>", "<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.BUFF/Multiplier").Replace("<NUMBER>", BuffDuration.ToString()) + "</size></color>");
            }
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_CausesBuffToTarget").Replace("<DEBUFFONTARGET>", (printedString)));
        }
        else if (CausesBuffOnTarget != null && SpecialInteractions.Contains(SkillSpecialInteraction.AfterEffect_Buff) && hasAOE == false)
        {
            // An AfterEffect_Buff interaction shows the same note without the chance and ID
            // checks, but it is still hidden for area skills.
            string printedString = CausesBuffOnTarget.GetName();
            if (BuffDuration > 0)
            {
                printedString = printedString.Replace("</color>", "<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.BUFF/Multiplier").Replace("<NUMBER>", BuffDuration.ToString()) + "</size></color>");
            }
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_CausesBuffToTarget").Replace("<DEBUFFONTARGET>", (printedString)));
        }
        // Caused buff on self
        if (CausesBuffOnSelf != null && ChanceToCauseBuffOnSelf == 100 && CausesBuffOnSelf.ID >= 0)
        {
            // The self buff note needs a chance of 100 and an ID of 0 or more, and it is shown for
            // area skills too.
            string printedString = CausesBuffOnSelf.GetName();
            // Any BuffDuration except the default -1 adds the multiplier here, so a value of 0
            // also prints it.
            if (BuffDuration != -1)
            {
                printedString = printedString.Replace("</color>", "<size=80%> " + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.BUFF/Multiplier").Replace("<NUMBER>", BuffDuration.ToString()) + "</size></color>");
            }
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_CausesBuffToSelf").Replace("<BUFFONSELF>", (printedString)));
        }

        // Piercing
        if (Piercing == PierceType.Full)
        {
            // Only Full, Half and Third produce a note; any other PierceType value adds nothing.
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("GENERAL/Piercing"));
        }
        else if (Piercing == PierceType.Half)
        {
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("GENERAL/PiercingHalf"));
        }
        else if (Piercing == PierceType.Third)
        {
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("GENERAL/PiercingThird"));
        }

        // Charge gain sources
        if (GainChargeFromAction == GainsChargesFrom.Kill)
        {
            // Kill, MeleeAttack and EveryTurnStart each map to one note; any other
            // GainChargeFromAction value adds none.
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/ChargeOnKO"));
        }
        else if (GainChargeFromAction == GainsChargesFrom.MeleeAttack)
        {
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/ChargeOnMelee"));
        }
        else if (GainChargeFromAction == GainsChargesFrom.EveryTurnStart)
        {
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SP/ChargeOnTurnStart"));
        }

        // Charge amounts need
        if (UsableAtXCharges > 1)
        {
            // The default UsableAtXCharges of 1 adds nothing, while a value of 3 writes the note
            // with 3 in place of <NUMBER>.
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_UsableAt").Replace("<NUMBER>", UsableAtXCharges.ToString()));
        }

        if (UsesAllCharges == true)
        {
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_UsesAllCharges"));
        }

        if (ExtraTargetingRules.Contains(SpecialTargetingRules.TargetOnlyUnder20PercentHP) == true)
        {
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_TargetOnlyUnder20PercentHP"));
        }

        // Uses per turn
        if (MaxUsesPerTurn > 0)
        {
            // A MaxUsesPerTurn of 0 or less means no limit, both here and in
            // DoesThisSkillHaveUsesLeft, so no note is shown.
            PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.NOTE/UsesLimit").Replace("<NUMBER>", MaxUsesPerTurn.ToString()));
        }

        // Spawn extra things
        if (SpawnThisTile != DynamicTileType.None)
        {
            // The moving and spreading flags are independent, so a tile with both adds two notes.
            // When SpawnThisTile is None, both flags are ignored.
            if (DynamicTileSpawnsWithMoving)
            {
                PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_SpawnedTilesEffect").Replace("<EFFECT>", "<color=#FF888D>" + I2.Loc.LocalizationManager.GetTranslation("TILE_EFFECT/Moving") + "</color>"));
            }
            if (DynamicTileSpawnsWithSpreading)
            {
                PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_SpawnedTilesEffect").Replace("<EFFECT>", "<color=#FF888D>" + I2.Loc.LocalizationManager.GetTranslation("TILE_EFFECT/Spreading") + "</color>"));
            }
        }


        // SPECIAL ADDITIONS AHEAD ####
        
        if (DescAdditions != null && DescAdditions.Count > 0)
        {
            foreach (DescAddition addToDesc in DescAdditions)
            {
                // Each DescAddition's enum name forms the key, so a value named X reads
                // "SKILL/DESCADD_X". A null or empty list adds nothing.
                PlaceAdditionOnBasis(ref chargesLine, I2.Loc.LocalizationManager.GetTranslation("SKILL/DESCADD_"+addToDesc.ToString()));
            }
        }

        // The order is fixed: name, then damage and stats, then charges and notes.
        List<string> returnable = new List<string>();
        returnable.Add(tempString);
        returnable.Add(damageLine);
        returnable.Add(chargesLine);
        return returnable;
    }

    /// <summary>
    /// A positive BaseDamage is damage, a negative one is healing shown as its absolute value, and
    /// 0 shows no base number. The tooltip and icon code branch on this sign.
    /// </summary>
    [Space]
    public int BaseDamage;

    /// <summary>
    /// The percentual types make both description methods print BaseDamage as an amount of current,
    /// max or missing HP instead of a flat number.
    /// </summary>
    public SpecialDamageType specialdamagetype;

    public PierceType Piercing;

    /// <summary>
    /// DamageScalesFromStats and ScalingAmount are parallel lists matched by index, and a stat with
    /// no ScalingAmount entry counts as a factor of one in both description methods.
    /// </summary>
    public List<StatTypes> DamageScalesFromStats;

    public List<ScalingAmount> ScalingAmount;

    [Tooltip("Use this for damage interactions and for other actions that need to be handled before animations")]
    public List<SkillSpecialInteraction> ImmediateSpecialInteractions;
    [Tooltip("Use as default list for interactions")]
    public List<SkillSpecialInteraction> SpecialInteractions;

    [Space]
    public TargetingType targetingtype;

    public HighlightUnits highlightingtype;

    /// <summary>
    /// These rules feed both the description notes and the tooltip icons; several of them pick the
    /// targeting icon in GetIconLinksToShow.
    /// </summary>
    public List<SpecialTargetingRules> ExtraTargetingRules;
    /// <summary>
    /// AOERange values 1 to 5 map to icons in GetIconLinksToShow, other values add no area icon,
    /// and GetSpecialIntValue returns this field.
    /// </summary>
    public int AOERange;
    public AoEVisualization ShowAOE;

    public TargetingType secondarytargetingtype;

    public HighlightUnits secondaryhighlightingtype;

    public CombatLogType loggingtype;

    [Tooltip("Melee skills can apply knockback")]
    public bool MeleeSkill;
    public bool DontCheckForKnockback;
    /// <summary>
    /// The description prints the absolute value of GuaranteedMeleeKnockback for the
    /// &lt;KBNUMBER&gt; token.
    /// </summary>
    [Tooltip("Always KB for at least amount")]
    public int GuaranteedMeleeKnockback;
    [Tooltip("Apply KB instead of damage")]
    public bool CanPushBarrels;
    public bool RequiresLineOfSight;
    public bool Charge;
    public bool PreventCrit;
    public bool UsableByAI;
    [Tooltip("Will only be used in specific situations")]
    public bool SituationalAISkill;
    [Tooltip("Special case. Will also be considered for normal skill use")]
    public bool SituationalAISkill_IncludeInNormalEvaluationAlso;
    [Tooltip("Special case. Added to value for situational skills.")]
    public float SituationalAISkill_BonusValue;
    [Tooltip("Give specific notes for use by AI")]
    public List<AIOperationalNotes> AINotes;
    public Rarity SkillRarity = Rarity.Uncommon;
    /// <summary>
    /// Both description methods print MaxCooldown, even when it is 0.
    /// </summary>
    public int MaxCooldown;
    public int Range;
    /// <summary>
    /// Only exclusion ranges of 1 and 2 have tooltip icons.
    /// </summary>
    public int ExclusionRange;
    /// <summary>
    /// ConsumesTurns defaults to 1, and a value of 0 adds the zero-turn note to the description.
    /// </summary>
    public int ConsumesTurns = 1;
    [Tooltip("Above -1 will have charges")]
    public int ChargesPerBattle = -1;
    public int UsableAtXCharges = 1;
    public int SpecialEffectStrength;
    /// <summary>
    /// ManaCost is the base cost; displayed values go through GetManaCost.
    /// </summary>
    public int ManaCost;
    public GainsChargesFrom GainChargeFromAction;
    public bool UsesAllCharges;
    public int MaxUsesPerTurn;

    /// <summary>
    /// Returns ManaCost, halved only when the current fight's special rules include HalfManaCosts
    /// and the active scene is named "Battle". Mathf.RoundToInt rounds halves to the even integer,
    /// so 5 becomes 2 and 7 becomes 4. ProgressManager.instance must exist whenever this is called.
    /// </summary>
    public int GetManaCost()
    {
        int cost = ManaCost;

        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.HalfManaCosts))
        {
            if (SceneManager.GetActiveScene().name == "Battle")
            {
                cost = Mathf.RoundToInt(cost * .5f);
            }
        }
        return cost;
    }

    [ColorUsage(true)]
    public Color VFXBasicColor = Color.white;
    [ColorUsage(true,true)]
    public Color VFXAddColor = Color.white;
    [ColorUsage(true, true)]
    public Color MissileColor = Color.white;
    [Space]
    public string CastSFX;
    public string ImpactSFX;
    [Tooltip("Similar to ImpactSFX, but will only be played once in any case")]
    public string ImpactSFX_Capped;
    public bool PlayMeleeImpactSound;
    public bool ShowImpactBlood;
    public bool ShowMeleeAnimation;
    public bool PreventImpactAnimationOnCaster;
    [Tooltip("Above 0 to show special animation")]
    public int CastVFX;
    [Tooltip("Below 0 for no VFX, 0 for default blood hit animation, above 0 for special animations")]
    public int ImpactVFX;
    [Tooltip("Above 0 for special animation on targeted tile")]
    public int LocationVFX;
    [Tooltip("Above 0 for special animation with specific conditions")]
    public int SpecialCaseVFX;
    [Tooltip("Above 0 to add color to VFX with shader")]
    public float VFXAddColorLevel;
    [Tooltip("Above 0 to show shader animation (like increase brightness in unit)")]
    public int ImpactShaderEffect;
    [Tooltip("Above 0 to show missile")]
    public int ShowMissileAnimationType;
    [Tooltip("Above 0 to delay damage and interactions by value AFTER animation (on top for value from GlobalVariables)")]
    public float ExtraHitDelayForAnimation;
    [Tooltip("Above 0 to delay damage by value AFTER special interaction")]
    public float ExtraSpecialInteractionDelay;
    [Tooltip("Adjust between 0 - 100. NOTE! THIS NEEDS TO BE 0 FOR AI VALUE LOGIC IF TARGET WILL NOT GET THIS DUE TO SPECIAL INTERACTIONS")]
    public int ChanceToCauseBuffOnTarget = 100;
    [Tooltip("Adjust between 0 - 100")]
    public int ChanceToCauseBuffOnSelf = 100;
    /// <summary>
    /// In GetDescription, values above 0 add the multiplier text to buff names in the effect tokens
    /// and the target note, and any value other than -1 adds it to the self buff note.
    /// </summary>
    [Tooltip("-1 is default for that specific buff")]
    public int BuffDuration = -1;
    /// <summary>
    /// Either buff may be null, and in the tooltip code a negative buff ID means there is nothing
    /// to show.
    /// </summary>
    [Space]
    public Buff CausesBuffOnTarget;
    public Buff CausesBuffOnSelf;
    /// <summary>
    /// None turns off the spawned-tile notes and the tile's child tooltip.
    /// </summary>
    [Space]
    public DynamicTileType SpawnThisTile;
    [Tooltip("Adjust between 0 - 1")]
    public float ChanceToSpawnTile = 1;
    public bool DynamicTileSpawnsWithSpreading;
    public bool DynamicTileSpawnsWithMoving;
    /// <summary>
    /// Each DescAddition enum name builds an extra localization key for a note at the end of the
    /// description.
    /// </summary>
    [Space]
    public List<DescAddition> DescAdditions;

    [Space]

    public bool RemoveFromDemo;

    /// <summary>
    /// -1 means the count is not shown; any value of 0 or more takes the place of ChargesPerBattle
    /// in the charges text.
    /// </summary>
    public int ChargesPerBattleLeft = -1;
    public bool ItemSkill;
    public int CurrentCooldown;
    public bool RacialSkill;
    /// <summary>
    /// CurrentUsesPerTurn is compared with MaxUsesPerTurn in DoesThisSkillHaveUsesLeft.
    /// </summary>
    public int CurrentUsesPerTurn;

    /// <summary>
    /// Returns false only when a positive per-turn limit is set and CurrentUsesPerTurn has reached
    /// it. A limit of 2 gives false at 2 uses and true at 1 use, and a limit of 0 or less always
    /// gives true.
    /// </summary>
    public bool DoesThisSkillHaveUsesLeft()
    {
        if (MaxUsesPerTurn > 0)
        {
            if (CurrentUsesPerTurn >= MaxUsesPerTurn)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Gives the same colored name as GetTranslatedName, with the fixed color and no rarity color.
    /// </summary>
    public string GetName()
    {
        return GetTranslatedName();
    }
    public Sprite GetImage()
    {
        return Icon;
    }
    /// <summary>
    /// Always returns false.
    /// </summary>
    public bool ShouldImageBeForced()
    {
        return false;
    }

    /// <summary>
    /// Derives the mini icons shown with the tooltip from the targeting, range, exclusion, crit,
    /// area and interaction settings. The targeting icon from the local function comes first, and
    /// the rest follow in the order of the checks. Icons are appended without any duplicate check.
    /// </summary>
    public List<TooltipMiniIconType> GetIconLinksToShow()
    {
        List<TooltipMiniIconType> returnable = new List<TooltipMiniIconType>();

        // Adds at most one targeting icon. SummonedOnly wins over the specific-tile rules, which
        // win over highlightingtype; under SummonedOnly, highlightingtype only picks between the
        // enemy, friendly and general summoned icons.
        void addIconForHighlightTargetingType()
        {
            if (ExtraTargetingRules.Contains(SpecialTargetingRules.SummonedOnly))
            {
                if (highlightingtype == HighlightUnits.Enemies)
                {
                    returnable.Add(TooltipMiniIconType.Targeting_EnemySummoned);
                }
                else if (highlightingtype == HighlightUnits.Friendly)
                {
                    returnable.Add(TooltipMiniIconType.Targeting_FriendlySummoned);
                }
                else
                {
                    returnable.Add(TooltipMiniIconType.Targeting_Summoned);
                }
            }
            else if (ExtraTargetingRules.Contains(SpecialTargetingRules.BloodOnly)
                || ExtraTargetingRules.Contains(SpecialTargetingRules.DTilesOnlyNotPit)
                || ExtraTargetingRules.Contains(SpecialTargetingRules.SpecificDTileOnly))
            {
                returnable.Add(TooltipMiniIconType.Targeting_SpecificTiles);
            }
            else
            {
                switch (highlightingtype)
                {
                    case HighlightUnits.All:
                        returnable.Add(TooltipMiniIconType.Targeting_All);
                        break;
                    case HighlightUnits.Enemies:
                        returnable.Add(TooltipMiniIconType.Targeting_Enemies);
                        break;
                    case HighlightUnits.Friendly:
                        returnable.Add(TooltipMiniIconType.Targeting_Friendlies);
                        break;
                    case HighlightUnits.Self:
                        returnable.Add(TooltipMiniIconType.Targeting_Self);
                        break;
                    case HighlightUnits.FriendlyNotSelf:
                        returnable.Add(TooltipMiniIconType.Targeting_FriendliesNotSelf);
                        break;
                    case HighlightUnits.AllButSelf:
                        returnable.Add(TooltipMiniIconType.Targeting_AllNotSelf);
                        break;
                    case HighlightUnits.EnemiesOnlyDead:
                        returnable.Add(TooltipMiniIconType.Targeting_EnemiesDead);
                        break;
                    case HighlightUnits.FriendlyOnlyDead:
                        returnable.Add(TooltipMiniIconType.Targeting_FriendliesDead);
                        break;
                    case HighlightUnits.AllOnlyDead:
                        returnable.Add(TooltipMiniIconType.Targeting_Dead);
                        break;
                    case HighlightUnits.AllSquares:
                        returnable.Add(TooltipMiniIconType.Targeting_AllTiles);
                        break;
                    case HighlightUnits.AllNonUnitSquares:
                        returnable.Add(TooltipMiniIconType.Targeting_AllTilesNoUnits);
                        break;
                    case HighlightUnits.AllSquaresNotCaster:
                        returnable.Add(TooltipMiniIconType.Targeting_AllTilesNotSelf);
                        break;
                    case HighlightUnits.Objects:
                        returnable.Add(TooltipMiniIconType.Objects);
                        break;
                    // EnemiesIncludingStealthed and any value not listed add no targeting icon.
                    case HighlightUnits.EnemiesIncludingStealthed:
                        break;
                    default:
                        break;
                }
            }
        }
        addIconForHighlightTargetingType();
        // The no-line-of-sight icon appears only when Range is above 1, and the star icon below
        // follows the same range rule.
        if (RequiresLineOfSight == false && Range > 1)
        {
            returnable.Add(TooltipMiniIconType.NoLOS);
        }
        if (targetingtype == TargetingType.DirectLine)
        {
            returnable.Add(TooltipMiniIconType.TargetDirectLine);
        }
        if (targetingtype == TargetingType.Star && Range > 1)
        {
            returnable.Add(TooltipMiniIconType.TargetStar);
        }

        // Exclusion ranges other than 1 and 2 add no icon.
        if (ExclusionRange == 1)
        {
            returnable.Add(TooltipMiniIconType.Exclusion1);
        }
        else if (ExclusionRange == 2)
        {
            returnable.Add(TooltipMiniIconType.Exclusion2);
        }

        if (PreventCrit == true)
        {
            // The crit-prevention icon appears only when BaseDamage is positive or the skill has
            // any stat scaling.
            if (BaseDamage > 0 || DamageScalesFromStats.Count > 0)
            {
                returnable.Add(TooltipMiniIconType.PreventCrit);
            }
        }

        if (SpecialInteractions.Contains(SkillSpecialInteraction.AoEDamage) || SpecialInteractions.Contains(SkillSpecialInteraction.AoEDamage_IgnoreCenter))
        {
            // Area skills with BaseDamage below 0 use the effect-area icons, and other area damage
            // skills use the AOERange icons. An AOERange outside 1 to 5 adds neither.
            if (BaseDamage < 0)
            {
                if (AOERange == 1)
                {
                    returnable.Add(TooltipMiniIconType.EffectAOE1);
                }
                else if (AOERange == 2)
                {
                    returnable.Add(TooltipMiniIconType.EffectAOE2);
                }
                else if (AOERange == 3)
                {
                    returnable.Add(TooltipMiniIconType.EffectAOE3);
                }
                else if (AOERange == 4)
                {
                    returnable.Add(TooltipMiniIconType.EffectAOE4);
                }
                else if (AOERange == 5)
                {
                    returnable.Add(TooltipMiniIconType.EffectAOE5);
                }
            }
            else
            {
                if (AOERange == 1)
                {
                    returnable.Add(TooltipMiniIconType.AOERange1);
                }
                else if (AOERange == 2)
                {
                    returnable.Add(TooltipMiniIconType.AOERange2);
                }
                else if (AOERange == 3)
                {
                    returnable.Add(TooltipMiniIconType.AOERange3);
                }
                else if (AOERange == 4)
                {
                    returnable.Add(TooltipMiniIconType.AOERange4);
                }
                else if (AOERange == 5)
                {
                    returnable.Add(TooltipMiniIconType.AOERange5);
                }
            }
        }
        // Any of these interactions adds the effect-area icon for AOERange 1 to 5. Only the
        // spawn-tiles-around-and-on-center interaction is also checked in
        // ImmediateSpecialInteractions.
        if ((SpecialInteractions.Contains(SkillSpecialInteraction.SpawnDynamicTilesAroundTarget))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.SpawnDynamicTilesAroundTarget_AndOnCenter))
            || (ImmediateSpecialInteractions.Contains(SkillSpecialInteraction.SpawnDynamicTilesAroundTarget_AndOnCenter))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.DebuffToSurroundingEnemies))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.DebuffToSurroundingUnits))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.AoEBuff))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.RandomDebuffToAllSurrounding))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.RemoveDynamicTilesAOE))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.RestoreMPBasedOnDynamicTilesAOE))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.ReduceDTileDurationBy10_Caster))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.CopyTileToSurroundingTiles))
            || (SpecialInteractions.Contains(SkillSpecialInteraction.DealDamageToXRandomUnitsWithinRange)))
        {
            if (AOERange == 1)
            {
                returnable.Add(TooltipMiniIconType.EffectAOE1);
            }
            else if (AOERange == 2)
            {
                returnable.Add(TooltipMiniIconType.EffectAOE2);
            }
            else if (AOERange == 3)
            {
                returnable.Add(TooltipMiniIconType.EffectAOE3);
            }
            else if (AOERange == 4)
            {
                returnable.Add(TooltipMiniIconType.EffectAOE4);
            }
            else if (AOERange == 5)
            {
                returnable.Add(TooltipMiniIconType.EffectAOE5);
            }
        }


        if (ExtraTargetingRules.Contains(SpecialTargetingRules.CantTargetBoss))
        {
            returnable.Add(TooltipMiniIconType.CantTargetBoss);
        }
        if (ExtraTargetingRules.Contains(SpecialTargetingRules.CantTargetObject))
        {
            returnable.Add(TooltipMiniIconType.CantTargetObject);
        }
        // A skill whose ID is 53016 gets the melee icon even when MeleeSkill is false.
        if (MeleeSkill || ID == 53016)
        {
            returnable.Add(TooltipMiniIconType.MeleeAttack);
        }
        if (SpecialInteractions.Contains(SkillSpecialInteraction.CreateClone))
        {
            returnable.Add(TooltipMiniIconType.Clone);
        }
        if (SpecialInteractions.Contains(SkillSpecialInteraction.CreateSpecter))
        {
            returnable.Add(TooltipMiniIconType.Specter);
        }

        // Skills that target dead units, or have AoEResurrect, show the unoccupied-tile icon
        // unless CanTargetUnderObstacles is among the targeting rules.
        if (highlightingtype == HighlightUnits.AllOnlyDead || highlightingtype == HighlightUnits.EnemiesOnlyDead || highlightingtype == HighlightUnits.FriendlyOnlyDead
            || SpecialInteractions.Contains(SkillSpecialInteraction.AoEResurrect))
        {
            if (ExtraTargetingRules.Contains(SpecialTargetingRules.CanTargetUnderObstacles) == false)
            {
                returnable.Add(TooltipMiniIconType.UnoccupiedTile);
            }
        }

        return returnable;
    }

    /// <summary>
    /// The type argument is ignored, and the result is always AOERange.
    /// </summary>
    public int GetSpecialIntValue(int type = 0)
    {
        return AOERange;
    }
    /// <summary>
    /// Returns this asset itself.
    /// </summary>
    public Skill GetRelatedSkill()
    {
        return this;
    }

    /// <summary>
    /// Builds a compact summary. It starts with a damage or healing line made of stat-scaling
    /// percentages plus the base amount, followed by cooldown and range lines, and a mana line when
    /// ManaCost is above 0. Unlike GetDescription, it writes scaling as percentages and always
    /// shows the range, even 0.
    /// </summary>
    public string GetSpecialDescription()
    {
        string skillString = "";

        string mainDamageLine = "";
        // Stat change preview
        int count1 = 0;
        foreach (StatTypes stat in DamageScalesFromStats)
        {
            if (count1 > 0)
            {
                mainDamageLine += " + ";
            }
            // Each scaled stat adds one MISC_StatScaling template, and the stat's enum name forms
            // the key "STAT/<name>".
            mainDamageLine += I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_StatScaling").Replace("<STAT>", I2.Loc.LocalizationManager.GetTranslation("STAT/"+stat.ToString()));

            string scaling = "";

            // Scaling values map to percentages. A stat with no matching ScalingAmount entry
            // counts as 100, while an enum value not listed leaves the percentage empty.
            if (ScalingAmount.Count > count1)
            {
                switch (ScalingAmount[count1])
                {
                    case global::ScalingAmount.One:
                        scaling = "100";
                        break;
                    case global::ScalingAmount.Half:
                        scaling = "50";
                        break;
                    case global::ScalingAmount.OneAndHalf:
                        scaling = "150";
                        break;
                    case global::ScalingAmount.Two:
                        scaling = "200";
                        break;
                    case global::ScalingAmount.TwoAndHalf:
                        scaling = "250";
                        break;
                    case global::ScalingAmount.Three:
                        scaling = "300";
                        break;
                    case global::ScalingAmount.Four:
                        scaling = "400";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                scaling = "100";
            }

            // Earlier stats have already had their <NUMBER> filled, so this Replace fills only the
            // template just appended. Trace: stats [STR, WIS] with scaling [Two] give STR at 200
            // and WIS at 100.
            mainDamageLine = mainDamageLine.Replace("<NUMBER>", scaling);

            count1++;
        }

        string damagePart = "";

        if (BaseDamage != 0)
        {
            // Healing is shown as a positive amount, so BaseDamage -6 prints 6, and the sign only
            // picks the healing label below.
            var damageShown = BaseDamage;
            if (damageShown < 0)
            {
                damageShown = -damageShown;
            }

            // The " + " joins the scaling part to the base amount; with no scaling, the base
            // amount stands alone.
            if (mainDamageLine != "")
            {
                mainDamageLine += " + ";
            }
            if (specialdamagetype == SpecialDamageType.PercentualOfCurrentHP)
            {
                damagePart = damagePart + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DamageOfStat").Replace("<NUMBER>", damageShown.ToString())
                    .Replace("<STAT>", "<color=#FFE292>" + I2.Loc.LocalizationManager.GetTranslation("STAT/CurrentHP") + "</color>");
            }
            else if (specialdamagetype == SpecialDamageType.PercentualOfMaxHP)
            {
                damagePart = damagePart + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DamageOfStat").Replace("<NUMBER>", damageShown.ToString())
                    .Replace("<STAT>", "<color=#FFE292>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MaxHP") + "</color>");
            }
            else if (specialdamagetype == SpecialDamageType.PercentualOfMissingHP)
            {
                damagePart = damagePart + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_DamageOfStat").Replace("<NUMBER>", damageShown.ToString())
                    .Replace("<STAT>", "<color=#FFE292>" + I2.Loc.LocalizationManager.GetTranslation("STAT/MissingHP") + "</color>");
            }
            else
            {
                damagePart += damageShown.ToString();
            }
        }

        var lastPart = "";
        // BaseDamage 0 counts as damage here, so a pure-scaling skill uses the damage label and
        // sprite.
        if (BaseDamage >= 0)
        {
            lastPart = "<sprite index=8 color=#FAA2A4> " + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_Damage").Replace("<NUMBER>", "<color=#FFF19E>" + mainDamageLine + damagePart + "</color>");
        }
        else
        {
            lastPart = "<sprite index=20 color=#DFFFB3> " + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_Healing").Replace("<NUMBER>", "<color=#FFF19E>" + mainDamageLine + damagePart + "</color>");
        }
        // The damage or healing line is skipped when there is neither scaling nor a base amount,
        // which leaves cooldown as the first line.
        if (mainDamageLine != "" || damagePart != "")
        {
            skillString += (lastPart);
        }
        if (skillString != "")
        {
            skillString += "\n";
        }

        // Cooldown and range are written for every skill, values of 0 included.
        skillString = skillString + "<sprite index=4 color=#FFF892> " + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_Cooldown").Replace("<NUMBER>", "<color=#FFF19E>" + MaxCooldown.ToString() + "</color>");
        skillString = skillString + "\n<sprite index=9 color=#92FF86> " + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_Range").Replace("<NUMBER>", "<color=#FFF19E>" + Range.ToString() + "</color>");

        if (ManaCost > 0)
        {
            // ManaCost > 0 checks the raw value, while the printed number comes from GetManaCost
            // and may be halved.
            skillString = skillString + "\n<sprite index=7 color=#86C9FF> " + I2.Loc.LocalizationManager.GetTranslation("SKILL/MISC_ManaCost").Replace("<NUMBER>", "<color=#FFF19E>" + GetManaCost().ToString()+"</color>");
        }


        return skillString;
    }

    /// <summary>
    /// Returns a stat's sprite tag wrapped in a 120% size tag. For AP, MP and HP the size tag
    /// closes early and a smaller "max" label follows; CurrentMP, CurrentHP and MovesLeft get a
    /// "remaining" label instead. The final "&lt;/size&gt;" closes whichever size tag is still
    /// open, and a stat not listed yields only the empty size tags.
    /// </summary>
    public string GetTextIconForStat(StatTypes stat)
    {
        string returnable = "<size=120%>";
        switch (stat)
        {
            
            case StatTypes.STR:
                returnable += "<sprite index=28 color=#FAA2A4>";
                break;
            case StatTypes.AGI:
                returnable += "<sprite index=29 color=#FAEDA2>";
                break;
            case StatTypes.WIS:
                returnable += "<sprite index=30 color=#A2F1FA>";
                break;
            case StatTypes.VIT:
                returnable += "<sprite index=31 color=#ABFAA2>";
                break;
            case StatTypes.PhysicalDamage:
                returnable += "<sprite index=32 color=#FAA2A4>";
                break;
            case StatTypes.KnockbackChance:
                returnable += "<sprite index=33 color=#FAA2A4>";
                break;
            case StatTypes.AP:
                returnable += "<sprite index=35 color=#FAEDA2>";
                returnable += "</size>";
                returnable += "<size=65%>"+ I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SKILL/Stat_Max");
                break;
            case StatTypes.CriticalChance:
                returnable += "<sprite index=40 color=#FAEDA2>";
                break;
            case StatTypes.MP:
                returnable += "<sprite index=37 color=#A2F1FA>";
                returnable += "</size>";
                returnable += "<size=65%>" + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SKILL/Stat_Max");
                break;
            case StatTypes.MagicDamage:
                returnable += "<sprite index=36 color=#A2F1FA>";
                break;
            case StatTypes.HP:
                returnable += "<sprite index=38 color=#ABFAA2>";
                returnable += "</size>";
                returnable += "<size=65%>" + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SKILL/Stat_Max");
                break;
            case StatTypes.Protection:
                returnable += "<sprite index=39 color=#ABFAA2>";
                break;
            case StatTypes.CurrentMP:
                returnable += "<sprite index=37 color=#A2F1FA>";
                returnable += "</size>";
                returnable += "<size=65%>" + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SKILL/Stat_Remaining");
                break;
            case StatTypes.CurrentHP:
                returnable += "<sprite index=38 color=#ABFAA2>";
                returnable += "</size>";
                returnable += "<size=65%>" + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SKILL/Stat_Remaining");
                break;
            case StatTypes.MovesLeft:
                returnable += "<sprite index=35 color=#FAEDA2>";
                returnable += "</size>";
                returnable += "<size=65%>" + I2.Loc.LocalizationManager.GetTranslation("TOOLTIPS.SKILL/Stat_Remaining");
                break;
            default:
                break;
        }

        returnable += "</size>";

        return returnable;
    }

    /// <summary>
    /// Returns the localized name from the key "SKILL/&lt;ID&gt;_name", wrapped in a color tag.
    /// </summary>
    public string GetTranslatedName(bool includeDebugColor = false)
    {
        string colorString = "";
        // With includeDebugColor, the color comes from the rarity color lookup for SkillRarity;
        // otherwise a fixed color is used. GetName and GetDescription both use the fixed one.
        if (includeDebugColor)
        {
            colorString = colorString +"<color="+ GlobalMiscInfo.instance.GetTextRarityColor(SkillRarity) + ">";
        }
        else
        {
            colorString += "<color=#77FFDC>";
        }
        colorString = colorString + I2.Loc.LocalizationManager.GetTranslation("SKILL/" + ID.ToString() + "_name")
            +"</color>";

        return colorString;
    }
}
