/*
 * Keeps every perk asset in AllPerks and, at Start, sorts them by rarity into private pools used
 * for random draws. Lookups by ID, speciality or unlock level scan AllPerks. Random draws read the
 * pools and redraw until a perk fits the player's progress level in PlayerProfile and any filters
 * the caller passed. The pools stay empty until Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalPerkDatabase : MonoBehaviour
{
    public static GlobalPerkDatabase instance;

    /// <summary>
    /// Filled in the Inspector; null slots are reported and removed at Start.
    /// </summary>
    public List<Perk> AllPerks = new List<Perk>();

    /// <summary>
    /// Uncommon, Rare and Epic perks go to Level1, Level2 and Level3, and Common perks go to
    /// SpecialPerks. Any other rarity is left out of every pool.
    /// </summary>
    List<Perk> Level1Perks = new List<Perk>();
    List<Perk> Level2Perks = new List<Perk>();
    List<Perk> Level3Perks = new List<Perk>();
    List<Perk> SpecialPerks = new List<Perk>();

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

    void Start()
    {
        bool FoundNull = false;
        foreach (Perk p in AllPerks)
        {
            if (p == null)
            {
                FoundNull = true;
                continue;
            }

            if (p.PerkRarity == Rarity.Uncommon)
            {
                Level1Perks.Add(p);
            }
            else if (p.PerkRarity == Rarity.Rare)
            {
                Level2Perks.Add(p);
            }
            else if (p.PerkRarity == Rarity.Epic)
            {
                Level3Perks.Add(p);
            }
            else if (p.PerkRarity == Rarity.Common)
            {
                SpecialPerks.Add(p);
            }
        }

        // Nulls are skipped while sorting and removed afterward. The loop runs backward so that
        // RemoveAt does not shift entries not yet visited.
        if (FoundNull)
        {
            Debug.LogWarning("!!! FOUND NULL PERK");

            for(int i = AllPerks.Count - 1; i >= 0; i--)
            {
                if (AllPerks[i] == null)
                {
                    AllPerks.RemoveAt(i);
                }
            }
        }
    }

    #region RETURN PERK BY ID
    /// <summary>
    /// Returns the first perk whose ID matches, or null if none does.
    /// </summary>
    public Perk GetPerkDetails(int ID)
    {
        foreach(Perk p in AllPerks)
        {
            if (p.ID == ID)
            {
                return p;
            }
        }

        return null;
    }
    #endregion

    public Perk GetCompletelyRandomPerk(bool ExcludePotentiallyNegativePerks = false)
    {
        Perk Result = null;

        List<Perk> Pool = new List<Perk>();
        Pool.AddRange(Level1Perks);
        Pool.AddRange(Level2Perks);
        Pool.AddRange(Level2Perks);

        // Draws again until the perk is unlocked at the player's current progress level and, when
        // the flag is set, is neither ID 900020 nor ID 900021. There is no cap on the number of
        // draws.
        do
        {
            Result = Pool[Random.Range(0, Pool.Count)];
        }
        while (Result.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel 
            || (ExcludePotentiallyNegativePerks && (Result.ID == 900020 || Result.ID == 900021)));

        return Result;
    }

    #region GET RANDOM PERK BY RARITY
    public Perk GetPerk(Rarity rarity, List<Perk> AvoidThese = null, bool AIFriendly = false, bool ExcludePotentiallyNegativePerks = false)
    {
        Perk Result = null;

        // Values above 4 are clamped to Epic and values below 2 to Uncommon. Any remaining value
        // that is neither Rare nor Epic draws from Level1Perks below.
        if ((int)rarity > 4)
        {
            rarity = Rarity.Epic;
        }
        else if ((int)rarity < 2)
        {
            rarity = Rarity.Uncommon;
        }

        while (true)
        {
            if (rarity == Rarity.Epic)
            {
                Result = Level3Perks[Random.Range(0, Level3Perks.Count)];
            }
            else if (rarity == Rarity.Rare)
            {
                Result = Level2Perks[Random.Range(0, Level2Perks.Count)];
            }
            else
            {
                Result = Level1Perks[Random.Range(0, Level1Perks.Count)];
            }

            // A rejected draw just picks again, so the method returns only once a perk passes
            // every check.
            if (AvoidThese != null)
            {
                if (AvoidThese.Contains(Result))
                {
                    continue;
                }
            }

            if (AIFriendly)
            {
                if (!Result.AIFriendly)
                {
                    continue;
                }
            }

            if (Result.UnlockedAtPlayerLevel <= PlayerProfile.instance.PlayerProgressLevel && !(ExcludePotentiallyNegativePerks && (Result.ID == 900020 || Result.ID == 900021)))
            {
                break;
            }
        }

        return Result;
    }
    #endregion

    #region GET RANDOM PERK BY TYPE
    public Perk GetRandomCursedPerk()
    {
        // Random.Range with int bounds excludes the maximum, so PerkID is 800500 to 800504. It is
        // looked up only in SpecialPerks, and null is returned when no perk there has that ID.
        int PerkID = Random.Range(800500, 800505);

        foreach (Perk p in SpecialPerks)
        {
            if (p.ID == PerkID)
            {
                return p;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first perk in AllPerks with a matching PerkEffect; when none matches, it logs a
    /// warning and returns null.
    /// </summary>
    public Perk GetSpecificPerk(CharacterSpeciality type)
    {
        foreach (Perk p in AllPerks)
        {
            if (p.PerkEffect == type)
            {
                return p;
            }
        }

        Debug.LogWarning("!!! RETURNING NULL FOR GetSpecificPerk");
        return null;
    }
    #endregion

    #region GET ALL UNLOCKABLES
    /// <summary>
    /// Matches the unlock level exactly, so perks unlocked at earlier levels are not included.
    /// </summary>
    public List<ITooltippable> GetAllUnlockablesForLevel(int level)
    {
        List<ITooltippable> UnlockableList = new List<ITooltippable>();

        foreach(Perk p in AllPerks)
        {
            if (p.UnlockedAtPlayerLevel == level)
            {
                UnlockableList.Add(p);
            }
        }

        return UnlockableList;
    }

    /// <summary>
    /// Only logs the name of each perk with this effect; it returns nothing.
    /// </summary>
    public void DoesPerkHaveThisSpeciality(CharacterSpeciality type)
    {
        foreach(Perk p in AllPerks)
        {
            if (p.PerkEffect == type)
            {
                Debug.Log(p.name);
            }
        }
    }
    #endregion
}
