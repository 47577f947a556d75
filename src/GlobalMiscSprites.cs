/*
 * Holds shared UI art and stat colours as a scene singleton. Awake keeps the first instance in the
 * static field and destroys later copies, and callers then read sprites and colours through that
 * instance. The list lookups turn an enum or number straight into a list index, so each Inspector
 * list must be ordered to match the values used to index it. The two colour methods map the same
 * stat groups to a saturated tint and a paler tint, and return white for any stat they do not
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalMiscSprites : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and null until then, so a caller that reads it before any Awake has
    /// run gets null.
    /// </summary>
    public static GlobalMiscSprites instance;

    public Sprite GoldCoins;

    public List<Sprite> SkillDescSmallIcons = new List<Sprite>();
    public List<Sprite> EquipmentTypeIcons = new List<Sprite>();
    public List<Sprite> StatIcons = new List<Sprite>();
    public List<Color> TrophyDifficultyColors = new List<Color>();
    public List<Sprite> SkillBooks = new List<Sprite>();
    public Sprite DiscoverableCharacterSprite;
    public Sprite DiscoverableRelicSprite;
    public Sprite DiscoverableJewellerySprite;
    public Sprite DiscoverableWeaponSprite;
    public Sprite DiscoverableArmorSprite;
    public Sprite DiscoverableSpellbookSprite;
    public Sprite DiscoverableBattleUsable;
    public Sprite DiscoverableBookSprite_Physical;
    public Sprite DiscoverableBookSprite_Magic;
    public Sprite DiscoverableBookSprite_Support;

    /// <summary>
    /// A later copy destroys its whole GameObject, not just this component, and the static
    /// reference keeps pointing at the first copy.
    /// </summary>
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

    /// <summary>
    /// The enum's underlying integer is the index, so StatIcons must list icons in enum order. A
    /// value at or beyond the list's Count throws ArgumentOutOfRangeException.
    /// </summary>
    public Sprite GetStatIcon(StatTypes type)
    {
        int index = (int)type;
        return StatIcons[index];
    }

    /// <summary>
    /// Uses the same scheme as GetStatIcon: the category's integer value indexes SkillBooks
    /// directly.
    /// </summary>
    public Sprite GetSpriteForSkillbook(SkillCategory category)
    {
        int index = (int)category;
        return SkillBooks[index];
    }

    /// <summary>
    /// difficulty is a raw index into TrophyDifficultyColors, so it must be from 0 to Count - 1.
    /// </summary>
    public Color GetColorForTrophy(int difficulty)
    {
        return TrophyDifficultyColors[difficulty];
    }

    /// <summary>
    /// Stats fall into four tint groups. STR, PhysicalDamage and KnockbackChance get red (1, 0.3,
    /// 0.3). AGI, AP, CriticalChance and MovesLeft get orange (1, 0.8, 0.4). WIS, MP, MagicDamage
    /// and CurrentMP get blue (0.4, 0.7, 1). VIT, HP, Protection and CurrentHP get green (0.3, 1,
    /// 0.4).
    /// </summary>
    public Color GetStatColor_ForGlowingMaterial(StatTypes type)
    {
        // This is the default for any stat that the switch below does not list.
        Color ColorToReturn = Color.white;

        switch (type)
        {
            case StatTypes.STR:
                ColorToReturn = new Color(1f, 0.3f, 0.3f, 1f);
                break;
            case StatTypes.AGI:
                ColorToReturn = new Color(1f, 0.8f, 0.4f, 1f);
                break;
            case StatTypes.WIS:
                ColorToReturn = new Color(0.4f, 0.7f, 1f, 1f);
                break;
            case StatTypes.VIT:
                ColorToReturn = new Color(0.3f, 1f, 0.4f, 1f);
                break;
            case StatTypes.PhysicalDamage:
                ColorToReturn = new Color(1f, 0.3f, 0.3f, 1f);
                break;
            case StatTypes.KnockbackChance:
                ColorToReturn = new Color(1f, 0.3f, 0.3f, 1f);
                break;
            case StatTypes.AP:
                ColorToReturn = new Color(1f, 0.8f, 0.4f, 1f);
                break;
            case StatTypes.CriticalChance:
                ColorToReturn = new Color(1f, 0.8f, 0.4f, 1f);
                break;
            case StatTypes.MP:
                ColorToReturn = new Color(0.4f, 0.7f, 1f, 1f);
                break;
            case StatTypes.MagicDamage:
                ColorToReturn = new Color(0.4f, 0.7f, 1f, 1f);
                break;
            case StatTypes.HP:
                ColorToReturn = new Color(0.3f, 1f, 0.4f, 1f);
                break;
            case StatTypes.Protection:
                ColorToReturn = new Color(0.3f, 1f, 0.4f, 1f);
                break;
            case StatTypes.CurrentMP:
                ColorToReturn = new Color(0.4f, 0.7f, 1f, 1f);
                break;
            case StatTypes.CurrentHP:
                ColorToReturn = new Color(0.3f, 1f, 0.4f, 1f);
                break;
            case StatTypes.MovesLeft:
                ColorToReturn = new Color(1f, 0.8f, 0.4f, 1f);
                break;
        }

        return ColorToReturn;
    }

    /// <summary>
    /// Uses the same four groups as GetStatColor_ForGlowingMaterial with paler values; STR gives
    /// (0.98, 0.635, 0.643) here and (1, 0.3, 0.3) there. A new stat needs a case in both switches,
    /// or it falls back to white.
    /// </summary>
    public Color GetStatColor(StatTypes type)
    {
        Color ColorToReturn = Color.white;

        switch (type)
        {
            case StatTypes.STR:
                ColorToReturn = new Color(0.98f, 0.635f, 0.643f, 1f);
                break;
            case StatTypes.AGI:
                ColorToReturn = new Color(0.98f, 0.928f, 0.635f, 1f);
                break;
            case StatTypes.WIS:
                ColorToReturn = new Color(0.635f, 0.944f, 0.98f, 1f);
                break;
            case StatTypes.VIT:
                ColorToReturn = new Color(0.669f, 0.98f, 0.635f, 1f);
                break;
            case StatTypes.PhysicalDamage:
                ColorToReturn = new Color(0.98f, 0.635f, 0.643f, 1f);
                break;
            case StatTypes.KnockbackChance:
                ColorToReturn = new Color(0.98f, 0.635f, 0.643f, 1f);
                break;
            case StatTypes.AP:
                ColorToReturn = new Color(0.98f, 0.928f, 0.635f, 1f);
                break;
            case StatTypes.CriticalChance:
                ColorToReturn = new Color(0.98f, 0.928f, 0.635f, 1f);
                break;
            case StatTypes.MP:
                ColorToReturn = new Color(0.635f, 0.944f, 0.98f, 1f);
                break;
            case StatTypes.MagicDamage:
                ColorToReturn = new Color(0.635f, 0.944f, 0.98f, 1f);
                break;
            case StatTypes.HP:
                ColorToReturn = new Color(0.669f, 0.98f, 0.635f, 1f);
                break;
            case StatTypes.Protection:
                ColorToReturn = new Color(0.669f, 0.98f, 0.635f, 1f);
                break;
            case StatTypes.CurrentMP:
                ColorToReturn = new Color(0.635f, 0.944f, 0.98f, 1f);
                break;
            case StatTypes.CurrentHP:
                ColorToReturn = new Color(0.669f, 0.98f, 0.635f, 1f);
                break;
            case StatTypes.MovesLeft:
                ColorToReturn = new Color(0.98f, 0.928f, 0.635f, 1f);
                break;
        }

        return ColorToReturn;
    }
}
