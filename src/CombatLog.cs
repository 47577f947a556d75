/*
 * Builds rich-text combat log lines and shows them in a scroll view. Each Create method composes a
 * string from colored names, localized labels and sprite tags through the Fill helpers, then
 * starts AddToWriteQueue with an ID. WriteToLog puts the text into one of 100 pooled TextMeshPro
 * entries created in Start. A reservation made by TryToReserveMainLogEntry holds every other entry
 * until the entry with the reserved ID arrives, and ToggleChildStatus controls whether the
 * following lines are indented under the first one. Start must have run before any entry is
 * written, since the pool and ScrollRect are set up there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class CombatLog : MonoBehaviour
{
    //Implement the singleton pattern
    public static CombatLog instance;
    public GameObject TextEntryPrefab;
    /// <summary>
    /// Used as a ring: WriteToLog takes the front entry and puts it straight back at the end, so
    /// after 100 lines the oldest visible line is reused.
    /// </summary>
    public Queue<TextMeshProUGUI> textpool = new Queue<TextMeshProUGUI>();
    ScrollRect Scroll;
    int PoolSize;
    /// <summary>
    /// When true, WriteToLog indents entries; WriteToLog sets it itself after the first unindented
    /// entry, and ToggleChildStatus(false) clears it.
    /// </summary>
    bool NextEntriesAsChilds = false;

    public Color DefaultColor;

    int LogCounter = 0;

    /// <summary>
    /// While true, AddToWriteQueue makes entries wait, except the one whose ID matches
    /// CurrentMainLogEntryID.
    /// </summary>
    public bool HoldNewEntries;
    public int CurrentMainLogEntryID = 0; //If anything but 0, let this entry and ignore all others until it has been added to the log.

    public void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of CombatLog");
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }
    void Start()
    {
        Scroll = GetComponentInChildren<ScrollRect>();
        // 0 is the bottom of a vertical ScrollRect, which is where new entries are appended.
        Scroll.verticalNormalizedPosition = 0;

        PoolSize = 100;

        for (int i = 0; i < PoolSize; i++)
        {
            GameObject Entry = Instantiate(TextEntryPrefab, Scroll.content);
            textpool.Enqueue(Entry.GetComponent<TextMeshProUGUI>());
            // Pool entries stay inactive until WriteToLog first uses them.
            Entry.gameObject.SetActive(false);
        }
    }

    public void ToggleChildStatus(bool Toggle)
    {
        // Turning child mode off also lifts the hold and clears any reserved main ID, so a group
        // of lines is ended in one call.
        if (Toggle == false) { ToggleHoldOnEntries(false); }
        NextEntriesAsChilds = Toggle;

    }

    /// <summary>
    /// Chooses the layout of an attack line. Tile and buff attackers are handed to their own
    /// methods and return early; otherwise LoggingType decides which of attacker, skill name,
    /// damage and target appear. The attack's RandomNumberForLog is passed on as the ID, so a
    /// reserved main entry can be matched.
    /// </summary>
    public void CreateLogEntryForAttack(AttackDetails attack, int DamageToBeDone, bool ThisIsHealing = false, bool ManaEffect = false)
    {
        if (attack.LoggingType == CombatLogType.OmitEverything) { return; }


        int Captured = attack.RandomNumberForLog;

        string text = "";

        // A crit on a non-sub attack prefixes an enlarged sprite; the tile and buff branches below
        // and OmitAttacker build their own text, so the prefix is dropped there.
        if (attack.Crit == true && attack.SubAttack == false)
        {
            text += "<size=150%>" + "<sprite index=40 color=#FFD4AA>" + "</size>";
        }

        SpecialDamageType type = attack.specialdamagetype;
        // Mana effects are shown with the mana color and icon, whatever the attack's own damage
        // type.
        if (ManaEffect) { type = SpecialDamageType.ManaDamage; }

        if (attack.UseTileAsAttacker != null)
        {
            // Tornado tiles log an effect line with no damage number; any other tile logs damage.
            if (attack.UseTileAsAttacker.type == DynamicTileType.Tornado)
            {
                CreateLogEntryForEffectFromTile(attack.UseTileAsAttacker, attack.TargetUnit, Captured);
                return;
            }

            CreateLogEntryForDamageFromTile(attack.UseTileAsAttacker, attack.TargetUnit, DamageToBeDone, ManaEffect, Captured);
            return;
        }

        //Using a Buff instead of a Unit
        if (attack.UseBuffAsAttacker != null)
        {
            // A buff that triggers a skill logs the skill name instead of a damage amount.
            if (attack.BasedOnSkill != null)
            {
                CreateLogEntryForSkillUseByBuff(attack.UseBuffAsAttacker, attack.TargetUnit, attack.BasedOnSkill, Captured);
                return;
            }

            CreateLogEntryForDamageFromBuff(attack.UseBuffAsAttacker, attack.TargetUnit, DamageToBeDone, ThisIsHealing, ManaEffect, Captured);
            return;
        }

        // Unity's bool conversion skips the attacker name when the unit is null or destroyed.
        if (attack.AttackingUnit)
        {
            text += FillAttackerText(attack.AttackingUnit);
        }
        if (attack.LoggingType == CombatLogType.Default)
        {
            if (attack.BasedOnSkill != null) { text += " : " + "<color=#77FFDC>" + attack.BasedOnSkill.GetTranslatedName() + "</color>"; }
            text += FillDamageText(DamageToBeDone, type, ThisIsHealing);
            text += FillTargetText(attack.TargetUnit);
        }
        else if (attack.LoggingType == CombatLogType.OmitDamage)
        {
            // OmitDamage replaces the number with an arrow sprite between the skill name and the
            // target.
            text += " : ";

            if (attack.BasedOnSkill != null) { text += "<color=#77FFDC>" + attack.BasedOnSkill.GetTranslatedName() + "</color> " + "<sprite index=16 color=#FFDC86> "; }
            text += FillTargetText(attack.TargetUnit);
        }
        else if (attack.LoggingType == CombatLogType.OmitTarget)
        {
            if (attack.BasedOnSkill != null) { text += " : " + "<color=#77FFDC>" + attack.BasedOnSkill.GetTranslatedName() + "</color>"; }
            text += FillDamageText(DamageToBeDone, type, ThisIsHealing);
        }
        else if (attack.LoggingType == CombatLogType.OmitTargetAndDamage)
        {
            if (attack.BasedOnSkill != null) { text += " : " + "<color=#77FFDC>" + attack.BasedOnSkill.GetTranslatedName() + "</color>"; }
        }
        else if (attack.LoggingType == CombatLogType.OmitSkillName)
        {
            text += FillDamageText(DamageToBeDone, type, ThisIsHealing);
            text += FillTargetText(attack.TargetUnit);
        }
        else if (attack.LoggingType == CombatLogType.OmitAttacker)
        {
            // Discards anything written so far, including the crit prefix and the attacker name.
            text = ""; //Omit attacker -> no text yet
            if (attack.BasedOnSkill != null) { text += " : " + "<color=#77FFDC>" + attack.BasedOnSkill.GetTranslatedName() + "</color>"; }
            text += FillDamageText(DamageToBeDone, type, ThisIsHealing);
            text += FillTargetText(attack.TargetUnit);
        }
        else if (attack.LoggingType == CombatLogType.OnlyKnockback)
        {
            // OnlyKnockback shows just an enlarged sprite and the target, the same layout as the
            // tornado effect line.
            text += " " + "<size=150%>" + "<sprite index=1 color=#D9D9D9>" + "</size>" + " ";
            text += FillTargetText(attack.TargetUnit);
        }

        // The line is accepted even while entries are held; the coroutine waits until the hold
        // lifts.
        StartCoroutine(AddToWriteQueue(text, Captured));
    }

    public void CreateLogEntryForManaEffect(Unit ByUnit, Unit Target, int Amount, int ID = -1)
    {
        string text = "";

        if (ByUnit != null)
        {
            text += FillAttackerText(ByUnit);
        }

        text += FillDamageText(Amount, SpecialDamageType.ManaDamage);
        text += FillTargetText(Target);

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    public void CreateLogEntryForHealingEffect(Unit ByUnit, Unit Target, int Amount, int ID = -1)
    {
        string text = "";

        if (ByUnit != null)
        {
            text += FillAttackerText(ByUnit);
        }

        // FillDamageText treats negative amounts as healing, so a positive 8 is flipped to -8 and
        // shows as +8 in green; 0 stays 0 and shows as +0 because ThisIsHealing is set.
        if (Amount > 0) { Amount = -Amount; }
        text += FillDamageText(Amount, SpecialDamageType.None, true);
        text += FillTargetText(Target);

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    /// <summary>
    /// Names the source by unit if one is given, else by tile, else leaves it out, followed by the
    /// localized buff name, an arrow sprite and the target.
    /// </summary>
    public void CreateLogEntryForApplyBuff(Unit ByUnit, DynamicTile ByTile, Unit Target, Buff buff, int ID = -1)
    {
        string text = "";
        if (ByUnit != null)
        {
            text += FillAttackerText(ByUnit) + " ";
        }
        else if (ByTile != null)
        {
            text += FillAttackerText(ByTile) + " ";
        }

        text += "<color=#FFA3E9>" + LocalizationManager.GetTranslation("BUFF/" + buff.ID.ToString()) + "</color>";
        text += " <sprite index=16 color=#FFDC86> ";

        text += FillTargetText(Target);

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    public void CreateLogEntryForyBuffExpiration(Unit ByUnit, Buff buff, int ID = -1)
    {
        // Returns without logging when the unit is missing or destroyed.
        if (!ByUnit) { return; }

        string text = "";
        if (ByUnit != null)
        {
            text += FillAttackerText(ByUnit) + " : ";
        }

        // The localized template carries a <BUFF> placeholder that is replaced with the colored
        // buff name.
        text += LocalizationManager.GetTranslation("EXTRAS/BuffExpired");
        text = text.Replace("<BUFF>", "<color=#FFA3E9>" + LocalizationManager.GetTranslation("BUFF/" + buff.ID.ToString()) + "</color>");

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    public void CreateLogForCustomEntry(string text, int ID = -1)
    {
        // Empty text is dropped so that no blank line uses up a pool entry.
        if (text == "") { return; }

        StartCoroutine(AddToWriteQueue(text, ID));

    }

    //This lays down the CombatLog-Text for an attack or healing done by hazard tiles
    public void CreateLogEntryForDamageFromTile(DynamicTile ByTile, Unit Target, int DamageToBeDone, bool ManaEffect = false, int ID = -1)
    {
        string text = "";
        text += FillAttackerText(ByTile);

        // Tile damage uses the environmental type unless it is a mana effect; both end up with the
        // arrow or mana icon in FillDamageText.
        SpecialDamageType type = SpecialDamageType.Environmental;
        if (ManaEffect) { type = SpecialDamageType.ManaDamage; }

        text += FillDamageText(DamageToBeDone, type);
        text += FillTargetText(Target);

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    //This lays down the CombatLog-Text for a non-attack effect like getting blown up by a tornado
    public void CreateLogEntryForEffectFromTile(DynamicTile ByTile, Unit Target, int ID = -1)
    {
        string text = "";
        text += FillAttackerText(ByTile);

        if (ByTile.type == DynamicTileType.Tornado)
        {
            text += " " + "<size=150%>" + "<sprite index=1 color=#D9D9D9>" + "</size>" + " ";
        }

        text += FillTargetText(Target);

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    //This lays down the CombatLog-Text for an attack or healing caused by buffs, so they don't have to be made up as fake units
    public void CreateLogEntryForDamageFromBuff(Buff ByBuff, Unit Target, int DamageToBeDone, bool Healing = false, bool ManaEffect = false, int ID = -1)
    {
        string text = "";
        text += FillAttackerText(ByBuff);

        // Buff damage is typed as Debuff, and ManaEffect is passed on so that FillDamageText can
        // switch it to mana.
        SpecialDamageType type = SpecialDamageType.Debuff;

        text += FillDamageText(DamageToBeDone, type, Healing, ManaEffect);
        text += FillTargetText(Target);

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    public void CreateLogEntryForSkillUseByBuff(Buff ByBuff, Unit Target, Skill skill, int ID = -1)
    {
        string text = "";
        text += FillAttackerText(ByBuff);

        text += " : ";
        text += "<color=#77FFDC>" + skill.GetTranslatedName() + "</color>" + " <sprite index=16 color=#FFDC86> ";
        text += FillTargetText(Target);

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    public void SkillGainedCharges(Unit unit, Skill skill, int Charges, int ID = -1)
    {
        // The translated template has placeholders for the charge count, arrow symbol, unit and
        // skill, each replaced in turn; for example, 2 charges become +2.
        string text = LocalizationManager.GetTranslation("COMBATLOG/ChargesGained");

        text = text.Replace("<+NUMBER>", "+" + Charges.ToString()).Replace("<ARROWSYMBOL>", "<sprite index=16 color=#FFDC86>").
        Replace("<UNIT>", FillAttackerText(unit)).Replace("<SKILL>", "<color=#77FFDC>" + skill.GetTranslatedName() + "</color>");
        StartCoroutine(AddToWriteQueue(text, ID));
    }
    public void SpecialBuffActivation(Buff buff, Unit Target, int ID = -1)
    {
        // Each buff ID has its own activation template, and only its <UNIT> placeholder is filled.
        string text = LocalizationManager.GetTranslation("COMBATLOG/BuffActivation_" + buff.ID.ToString());
        text = text.Replace("<UNIT>", GlobalCharacterData.instance.GetUnitHTMLColor(Target) + Target.CharacterDetails.CharName + "</color>");

        StartCoroutine(AddToWriteQueue(text, ID));

    }

    public void CustomMessageForCharacter(Unit unit, string text, int ID = -1)
    {
        text = FillAttackerText(unit) + " " + "<sprite index=16 color=#FFDC86>" + text;

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    public void CreateLogEntryForDeath(Unit Target, int ID = -1)
    {
        // Death and resurrection lines share a layout: an enlarged sprite followed by the colored
        // unit name.
        string text = "<size=120%>" + "<sprite index=12>";
        text += GlobalCharacterData.instance.GetUnitHTMLColor(Target) + Target.CharacterDetails.CharName + "</color></size>";

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    public void CreateLogEntryForResurrection(Unit Target, int ID = -1)
    {
        string text = "<size=120%>" + "<sprite index=23 color=#DFFFB3>";
        text += GlobalCharacterData.instance.GetUnitHTMLColor(Target) + Target.CharacterDetails.CharName + "</color></size>";

        StartCoroutine(AddToWriteQueue(text, ID));
    }

    #region FillTextMethods

    /// <summary>
    /// Builds the number and icon part of a line inside a 150% size tag. For non-mana types, 12
    /// becomes -12 in #FFD4AA with the type's icon. A negative value or the healing flag gives a
    /// green +N with the heal sprite, so -5 becomes +5. A 0 without healing is grey with its own
    /// sprite. Mana values keep their own sign, +7 or -7, in the mana color.
    /// </summary>
    private string FillDamageText(int Damage, SpecialDamageType type = SpecialDamageType.None, bool ThisIsHealing = false, bool ManaEffect = false)
    {
        string text = "<size=150%> ";

        string IconString = "";

        string ColorToUse = "#FFD4AA";
        string ArrowSymbol = " <sprite index=8 color=" + ColorToUse + ">";
        // ManaEffect overrides the type, so callers can pass either the flag or ManaDamage.
        if (ManaEffect) { type = SpecialDamageType.ManaDamage; }
        switch (type)
        {
            case SpecialDamageType.None:
                IconString = ArrowSymbol;
                break;
            case SpecialDamageType.Knockback:
                IconString = "<sprite index=24 color=" + ColorToUse + ">";
                break;
            case SpecialDamageType.Environmental:
                IconString = ArrowSymbol;
                break;
            case SpecialDamageType.Debuff:
                IconString = ArrowSymbol;
                break;
            // Mana uses a blue icon and a blue number instead of the default color.
            case SpecialDamageType.ManaDamage:
                IconString = " <sprite index=7 color=#B3E6FF>";
                ColorToUse = "#B3E6FF";
                break;
            case SpecialDamageType.PercentualOfCurrentHP:
                // PercentualOfCurrentHP leaves IconString empty, so a positive value shows no
                // icon; the healing and zero branches still set one.
                break;
            default:
                IconString = ArrowSymbol;
                break;
        }
        if (type == SpecialDamageType.ManaDamage)
        {

            if (Damage > 0)
            {
                text += "<color=" + ColorToUse + ">" + "+" + Damage.ToString() + "</color>";
            }
            else if (Damage < 0)
            {
                text += "<color=" + ColorToUse + ">" + Damage.ToString() + "</color>";
            }
            else
            {
                text += "<color=" + ColorToUse + ">" + Damage.ToString() + "</color>";
            }
        }
        else
        {
            if (Damage > 0) { text += "<color=" + ColorToUse + ">" + "-" + Damage.ToString() + "</color>"; }
            else if (Damage < 0 | ThisIsHealing == true)
            {
                text += "<color=#DFFFB3>" + "+" + Mathf.Abs(Damage) + "</color>";
                IconString = "<sprite index=20 color=#DFFFB3>";

            }
            else
            {
                IconString = "<sprite index=13 color=#D9D9D9>";
                text += "<color=#D9D9D9>" + Damage.ToString() + "</color>";
            }
        }




        text += IconString;

        text += "</size>" + " ";

        return text;
    }

    //This is for regular units
    private string FillAttackerText(Unit Attacker)
    {
        string text = "";

        //Logging the Attacking Unit
        text += GlobalCharacterData.instance.GetUnitHTMLColor(Attacker) + Attacker.CharacterDetails.CharName + "</color>";

        return text;
    }

    //This is for the unique context of hazard tiles as attacking entity
    private string FillAttackerText(DynamicTile Attacker)
    {
        string text = "";

        //Logging the faked Unit
        text += "<color=#FFA500>" + LocalizationManager.GetTranslation("TILE/" + Attacker.type.ToString() + "_name") + "</color>";

        return text;
    }

    //This is for the unique context of buffs as attacking entity
    private string FillAttackerText(Buff Attacker)
    {
        string text = "";

        text += "<color=#FFA3E9>" + LocalizationManager.GetTranslation("BUFF/" + Attacker.ID.ToString()) + "</color>";
        return text;
    }

    private string FillTargetText(Unit Target)
    {
        string text = "";

        // A null target yields an empty string, so lines without a target simply end after the
        // amount.
        if (Target != null) { text += GlobalCharacterData.instance.GetUnitHTMLColor(Target) + Target.CharacterDetails.CharName + "</color>"; }

        return text;
    }


    #endregion

    #region WriteToLogMethods


    /// <summary>
    /// Only the first reservation counts: a later call while an ID is reserved is ignored. The hold
    /// is switched on so that other entries wait for this ID.
    /// </summary>
    public void TryToReserveMainLogEntry(int ID)
    {
        if (CurrentMainLogEntryID == 0)
        {
            CurrentMainLogEntryID = ID;
            ToggleHoldOnEntries(true);
        }
    }
    public void ToggleHoldOnEntries(bool toggle)
    {
        HoldNewEntries = toggle;

        if (toggle == false)
        {
            // A leftover ID here means the hold was lifted before the reserved entry arrived; it
            // is logged and cleared so later reservations can start.
            if (CurrentMainLogEntryID != 0) { Debug.Log("!MAIN ID WAS NOT NULL WHEN LIFTING HOLD ON COMBAT LOG ENTRIES: " + CurrentMainLogEntryID.ToString()); }
            CurrentMainLogEntryID = 0;
        }

    }

    /// <summary>
    /// The entry with the reserved ID is written at once and ends the hold; all others poll once
    /// per frame until HoldNewEntries is false. With no reservation the reserved ID is 0, so an
    /// entry with ID 0 takes the first path and also lifts any hold.
    /// </summary>
    IEnumerator AddToWriteQueue(string text, int ID)
    {
        if (ID == CurrentMainLogEntryID)
        {
            WriteToLog(text);
            CurrentMainLogEntryID = 0;
            ToggleHoldOnEntries(false);
            yield break;
        }

        while (HoldNewEntries == true) { yield return null; }

        WriteToLog(text);
    }


    public void WriteToLog(string text)
    {

        bool AutoScrolling = false;
        // Only follows new entries when the view is already within 10% of the bottom, so a player
        // reading older lines is not pulled down.
        if (Scroll.verticalNormalizedPosition <= 0.1f) { AutoScrolling = true; }

        Color colorToUse = DefaultColor;

        // The first line after child mode is cleared goes in unindented and turns child mode on,
        // so later lines are indented by 5% beneath it.
        if (NextEntriesAsChilds)
        {
            text = "<margin=5%>" + text;
        }
        else { ToggleChildStatus(true); }


        TextMeshProUGUI TextEntry = textpool.Dequeue();
        TextEntry.gameObject.SetActive(true);

        TextEntry.color = colorToUse;

        TextEntry.SetText(text, true);

        // Moving the reused entry to the end of the content puts it below every other line,
        // wherever it was before.
        TextEntry.transform.SetAsLastSibling();
        textpool.Enqueue(TextEntry);

        if (AutoScrolling == true) { StartCoroutine(ScrollToBottom()); }



        LogCounter++;
    }

    IEnumerator ScrollToBottom()
    {
        // Waits for the end of the frame so the content has been laid out with the new line before
        // snapping to the bottom.
        yield return new WaitForEndOfFrame();

        Scroll.verticalNormalizedPosition = 0;
    }
    #endregion

}
