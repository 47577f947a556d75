/*
 * Holds the game's buff, debuff and special-case effect lists in a single-instance component. Name
 * and ID lookups search the buff or debuff list first, then the special-case list, and return the
 * first match or null. Buff lookups never search Debuffs, and debuff lookups never search Buffs.
 * The random pickers draw uniformly, and the non-dramatic variants redraw until the ID stays under
 * a fixed limit.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalBuffDatabase : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys its own GameObject.
    /// </summary>
    public static GlobalBuffDatabase instance;

    public List<Buff> Buffs = new List<Buff>();
    public List<Buff> Debuffs = new List<Buff>();

    public List<Buff> SpecialCaseEffects = new List<Buff>();

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    public Buff GetBuff(string name)
    {
        foreach (Buff item in Buffs)
        {
            if (item.name == name)
            {
                return item;
            }
        }

        foreach (Buff item in SpecialCaseEffects)
        {
            if (item.name == name)
            {
                return item;
            }
        }


        return null;
    }

    public Buff GetBuff(int id)
    {
        foreach (Buff item in Buffs)
        {
            if (item.ID == id)
            {
                return item;
            }
        }

        foreach (Buff item in SpecialCaseEffects)
        {
            if (item.ID == id)
            {
                return item;
            }
        }

        return null;
    }

    public Buff GetRandomBuff()
    {
        // An empty list throws, since Random.Range(0, 0) returns 0 and index 0 does not exist.
        return Buffs[Random.Range(0, Buffs.Count)];
    }

    public Buff GetRandomDebuff()
    {
        return Debuffs[Random.Range(0, Debuffs.Count)];
    }

    public Buff GetRandomNonDramaticBuff()
    {
        Buff buff = null;

        // Redraws until a buff with ID 400 or less comes up; if the list holds none, the loop
        // never ends.
        do
        {
            buff = Buffs[Random.Range(0, Buffs.Count)];

        } while (buff.ID > 400);

        return buff;
    }

    public Buff GetRandomNonDramaticDebuff(bool AvoidRooted = false)
    {
        Buff buff = null;

        // Uses the same retry rule with a limit of 900, and also skips rooted debuffs when
        // AvoidRooted is true.
        do
        {
            buff = Debuffs[Random.Range(0, Debuffs.Count)];

        } while (buff.ID > 900 || (AvoidRooted && buff.BuffType == BuffEffect.Rooted));

        return buff;
    }

    public Buff GetDebuff(string name)
    {
        foreach (Buff item in Debuffs)
        {
            if (item.name == name)
            {
                return item;
            }
        }

        foreach (Buff item in SpecialCaseEffects)
        {
            if (item.name == name)
            {
                return item;
            }
        }

        return null;
    }

    public Buff GetDebuff(int id)
    {
        foreach (Buff item in Debuffs)
        {
            if (item.ID == id)
            {
                return item;
            }
        }

        foreach (Buff item in SpecialCaseEffects)
        {
            if (item.ID == id)
            {
                return item;
            }
        }

        return null;
    }
}
