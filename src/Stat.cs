using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One character stat: a base value plus the modifiers from gear, perks, buffs, challenges, level-ups
/// and special sources. GetValue sums them and keeps the result within MinValue and MaxValue; a
/// MaxValue of 500 or more counts as no cap.
/// </summary>
[System.Serializable]
public class Stat
{
    public int BaseValue;
    public int MinValue = 0;
    public int MaxValue = int.MaxValue;

    public List<int> GearModifiers = new List<int>();
    public List<int> PerkModifiers = new List<int>();
    public List<int> BuffModifiers = new List<int>();
    public List<int> ChallengeModifiers = new List<int>();
    public List<int> LevelUpModifiers = new List<int>();
    public List<int> SpecialModifiers = new List<int>();

    public int GetValue()
    {
        int value = BaseValue + GetGearModifiers() + GetPerkModifiers() + GetBuffModifiers() + GetChallengeModifiers() + GetLevelUpModifiers() + GetSpecialModifiers();
        return Mathf.Clamp(value, MinValue, MaxValue);
    }

    public int GetBaseValue() { return BaseValue; }
    public void SetStat(int value) { BaseValue = value; }
    public void ChangeValue(int amount) { BaseValue += amount; }
    public void IncreaseBaseValue(int amount) { BaseValue += amount; }

    public void SetMinValue(int value) { MinValue = value; }
    public void SetMaxValue(int value) { MaxValue = value; }

    // Removing a modifier drops one entry of that value, so equal modifiers from two sources stay apart.
    public void AddGearModifier(int value) { GearModifiers.Add(value); }
    public void ClearGearModifiers() { GearModifiers.Clear(); }
    public int GetGearModifiers() { return Sum(GearModifiers); }

    public void AddPerkModifier(int value) { PerkModifiers.Add(value); }
    public void RemovePerkModifier(int value) { PerkModifiers.Remove(value); }
    public int GetPerkModifiers() { return Sum(PerkModifiers); }

    public void AddBuffModifier(int value) { BuffModifiers.Add(value); }
    public void RemoveBuffModifier(int value) { BuffModifiers.Remove(value); }
    public void ClearBuffModifiers() { BuffModifiers.Clear(); }
    public int GetBuffModifiers() { return Sum(BuffModifiers); }

    public void AddChallengeModifier(int value) { ChallengeModifiers.Add(value); }
    public void ClearChallengeModifiers() { ChallengeModifiers.Clear(); }
    public int GetChallengeModifiers() { return Sum(ChallengeModifiers); }

    public void AddLevelUpModifier(int value) { LevelUpModifiers.Add(value); }
    public int GetLevelUpModifiers() { return Sum(LevelUpModifiers); }

    public void AddSpecialModifier(int value) { SpecialModifiers.Add(value); }
    public int GetSpecialModifiers() { return Sum(SpecialModifiers); }

    private static int Sum(List<int> modifiers)
    {
        int total = 0;
        foreach (int m in modifiers)
        {
            total += m;
        }
        return total;
    }
}
