using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// Scene-wide skill catalogue reached through the static instance. AllSkills feeds the random
/// pickers; UnlistedSpecialSkills is only reached by ID lookups and the debug listings.
/// </summary>
public class GlobalSkillList : MonoBehaviour
{
    public static GlobalSkillList instance;
    public List<Skill> AllSkills = new List<Skill>();
    /// <summary>
    /// Filled in Start from AllSkills by rarity: Uncommon goes to level 1, Rare to level 2, Epic to
    /// level 3. Skills of any other rarity land in no bucket.
    /// </summary>
    List<Skill> Level1Skills = new List<Skill>();
    List<Skill> Level2Skills = new List<Skill>();
    List<Skill> Level3Skills = new List<Skill>();

    public List<Skill> UnlistedSpecialSkills = new List<Skill>();
    /// <summary>
    /// The first instance wins and later copies destroy their own GameObject, so instance never
    /// changes once set.
    /// </summary>
    void Awake()
    {
        // Destroy duplicates
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        // Rest if initialization
        instance = this;

    }

    // Start is called before the first frame update
    void Start()
    {
        bool foundNullSkill = false;
        foreach (Skill skill in AllSkills)
        {
            
            // A null entry is skipped here and removed once the loop ends, because removing inside
            // the foreach would invalidate the enumerator.
            if (skill == null)
            {
                foundNullSkill = true;
            }
            else if (skill.SkillRarity == Rarity.Uncommon)
            {
                Level1Skills.Add(skill);
            }
            else if (skill.SkillRarity == Rarity.Rare)
            {
                Level2Skills.Add(skill);
            }
            else if (skill.SkillRarity == Rarity.Epic)
            {
                Level3Skills.Add(skill);
            }
        }

        if (foundNullSkill)
        {
            Debug.LogWarning("!!! FOUND NULL SKILL");
            // Walking backwards keeps the indexes still to visit valid while RemoveAt shifts later
            // items down.
            for (int i = AllSkills.Count-1; i >= 0; i--)
            {
                if (AllSkills[i] == null)
                {
                    AllSkills.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// AllSkills is searched first, so if an ID appears in both lists the listed skill wins.
    /// Returns null when neither list has the ID.
    /// </summary>
    public Skill GetSkillDetails(int ID)
    {
        foreach (Skill skill in AllSkills)
        {
            if (skill.ID == ID)
                return skill;
        }

        // Search special skills after
        foreach(Skill skill in UnlistedSpecialSkills)
        {
            if (skill.ID == ID)
                return skill;
        }

        return null;
    
    }

    /// <summary>
    /// Rerolls uniformly over AllSkills until a skill is unlocked at the player's level and, if
    /// AIFriendly is set, usable by AI. If nothing qualifies, the loop never ends.
    /// </summary>
    public Skill GetCompletelyRandomInstantiatedSkill(bool AIFriendly = false)
    {
        // Get skill with their spawn chance in mind
        Skill chosenSkill = null;
        do
        {
            // The int overload of Random.Range excludes its max, so every index from 0 to Count-1
            // can come up. An empty list throws here.
            chosenSkill = AllSkills[UnityEngine.Random.Range(0, AllSkills.Count)];
        }
        while (chosenSkill.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel ||
        (AIFriendly && !chosenSkill.UsableByAI)); // The second requirement (AIFriendly) is a bit of a stop-gap measure to fix weird bug where AIs apparently sometimes get Zeus close to the end of the game even while requiring AI compatible skills, so this is just to set an extra hard limit on this requirement to ensure compatibility

        // Instanitate and send
        return Instantiate(chosenSkill);
    }

    // Special instance that accepts a bonus towards higher level skills
    public Skill GetSkill(float RarityBonus, bool instantiate, bool AIFriendly = false, SkillCategory skillCategory = SkillCategory.Unspecified)
    {
        // Rarity roll: a base of 0..99 plus the bonus. With a bonus of 15, rolls of 96..99 give a
        // total above 110 and pick Epic, rolls of 76..95 give a total above 90 and pick Rare, and
        // the rest pick Uncommon.
        Skill chosenSkill = null;
        float rolledValue;
        rolledValue = UnityEngine.Random.Range(0, 100) + RarityBonus;
        // The rarity is rolled once, before the loop. Retries redraw only inside that bucket, so a
        // bucket with no skill that fits the category, level and AI filters loops forever.
        do{
            if (rolledValue > 110)
                chosenSkill = Level3Skills[UnityEngine.Random.Range(0, Level3Skills.Count)];
            else if (rolledValue > 90)
                chosenSkill = Level2Skills[UnityEngine.Random.Range(0, Level2Skills.Count)];
            else
                chosenSkill = Level1Skills[UnityEngine.Random.Range(0, Level1Skills.Count)];

            // Check category filter, if there is one
            if (skillCategory != SkillCategory.Unspecified && chosenSkill.SkillCategory != skillCategory)
                continue;

            // Keep cycling while not meeting the requirement for level unlock or, if declared, AI-friendly skills only!
            if(chosenSkill.UnlockedAtPlayerLevel <= PlayerProfile.instance.PlayerProgressLevel && (!AIFriendly || chosenSkill.UsableByAI))
                break;

        }while(true);

        // Instantiate if needed
        if (instantiate)
        {
            // Instantiating returns a copy, so changes made by the caller do not touch the shared
            // catalogue asset.
            chosenSkill = Instantiate(chosenSkill);
        }

        // Send
        return chosenSkill;
    } 

    // Version for specifica rarity input
    public Skill GetSkill(Rarity rarity, bool instantiate, bool AIFriendly = false, SkillCategory skillCategory = SkillCategory.Unspecified)
    {
        Skill chosenSkill = null;
        // Any rarity other than Epic or Rare draws from the Uncommon bucket. As above, the loop
        // never ends if nothing in the bucket passes the filters.
        do{
            if (rarity == Rarity.Epic)
                chosenSkill = Level3Skills[UnityEngine.Random.Range(0, Level3Skills.Count)];
            else if (rarity == Rarity.Rare)
                chosenSkill = Level2Skills[UnityEngine.Random.Range(0, Level2Skills.Count)];
            else
                chosenSkill = Level1Skills[UnityEngine.Random.Range(0, Level1Skills.Count)];

            // Check category filter, if there is one
            if (skillCategory != SkillCategory.Unspecified && chosenSkill.SkillCategory != skillCategory)
                continue;

            // Keep cycling while not meeting the requirement for level unlock or, if declared, AI-friendly skills only!
            if(chosenSkill.UnlockedAtPlayerLevel <= PlayerProfile.instance.PlayerProgressLevel && (!AIFriendly || chosenSkill.UsableByAI))
                break;

        }while(true);

        // Instantiate if needed
        if (instantiate)
        {
            chosenSkill = Instantiate(chosenSkill);
        }

        // Send
        return chosenSkill;
    }

    // Specific method to pickup special skills through their ID
    public Skill GetSpecialSkill_NonInstantiated(int id)
    {
        // Looks only in UnlistedSpecialSkills and returns the stored asset itself, not a copy.
        // Returns null when the ID is not found.
        foreach(Skill skill in UnlistedSpecialSkills)
        {
            if (skill.ID == id)
                return skill;
        }

        return null;
    
    }

    // Specifically for getting a skill that hasn't been unlocked yet
    public int GetNewSkillAsIndex()
    {
        // Get skill with their spawn chance in mind
        Skill chosenSkill = null;
        // Returns an ID rather than the skill. Only the player-level gate is checked; the AI
        // filter is not applied here.
        do
        {
            chosenSkill = AllSkills[UnityEngine.Random.Range(0, AllSkills.Count)];
        }
        while (chosenSkill.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel);

        // Send skill ID
        return chosenSkill.ID;
    }

    // For tutorial purposes in hubs
    public List<ITooltippable> GetAllUnlockablesForLevel(int level)
    {
        // Matches the unlock level exactly, so it lists only the skills that become available at
        // that level.
        List<ITooltippable> returnList = new List<ITooltippable>();

        // Check all skills
        foreach(Skill skill in AllSkills)
        {
            if (skill.UnlockedAtPlayerLevel == level)
                returnList.Add(skill);
        }

        // Return list
        return returnList;

    }

    // Debug method to see all skills that use a certain specialinteraction
    public void DebugListSkillsWithEffect(SkillSpecialInteraction effect)
    {
        foreach(Skill skill in AllSkills)
        {
            if (skill.SpecialInteractions.Contains(effect) || skill.ImmediateSpecialInteractions.Contains(effect))
                Debug.Log(skill);
        }

        foreach(Skill skill in UnlistedSpecialSkills)
        {
            if (skill.SpecialInteractions.Contains(effect) || skill.ImmediateSpecialInteractions.Contains(effect))
                Debug.Log(skill);
        }
    
    }

    // Debug method to see skills that use a certain special filter
    public void DebugListSkillsWithSpecialFilter()
    {
        foreach(Skill skill in AllSkills)
        {
            if (skill.DontCheckForKnockback)
                Debug.Log(skill);
        }

        foreach(Skill skill in UnlistedSpecialSkills)
        {
            if (skill.DontCheckForKnockback)
                Debug.Log(skill);
        }
    
    }
}
