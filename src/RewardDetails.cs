/*
 * Serializable pair of a reward type and rarity, so Unity can save it and edit it in the inspector
 * as a field of other components.
 */
using UnityEngine;

[System.Serializable]
public class RewardDetails
{
    public RewardType type;
    public Rarity rarity;
}
