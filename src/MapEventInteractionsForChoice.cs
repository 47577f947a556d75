/*
 * Serializable data tying an interaction type, polarity, values and a tooltip flag to a choice
 * number.
 */
using System;
using UnityEngine;

[Serializable]
public class MapEventInteractionsForChoice
{
    public EventInteractions InteractionType;
    public InteractionPolarity Polarity;
    public int ChoiceNumber;
    public int InteractionValue;
    public int InteractionValue_secondary;
    public bool Tooltippable = true;
}
