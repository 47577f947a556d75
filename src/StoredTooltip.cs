/*
 * Holds the arguments of one tooltip request so they can be kept and used later. Each of the three
 * fill methods overwrites only the fields its kind of tooltip needs. Text tooltips set description
 * and the display flags, character tooltips set character and child descriptions, and object
 * tooltips set unit and child descriptions. Fields that a fill method skips keep whatever an
 * earlier fill left in them, so a reused instance can still carry a previous character, unit or
 * description.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StoredTooltip
{
    /// <summary>
    /// Source of the tooltip; all three fill methods set it.
    /// </summary>
    public ITooltipOpener Opener;
    public Vector2 position;
    /// <summary>
    /// Scale factor; FillDetailsForTextTooltip stores its sizeMultiplier argument here.
    /// </summary>
    public float size;
    public bool Reverse_X_direction;
    public bool OpenedFromBattlefield;
    public List<TooltipSpecialInstructions> SpecialInstructions;
    
    public ITooltippable description;
    public bool ShowImage;
    public float pivotMultiplier;
    public bool UsingScreenPosition;
    public bool BlockRaycast;
    
    public Character character;
    /// <summary>
    /// Set by both the character and the object fill methods from their ChildDescriptions argument,
    /// and may be null.
    /// </summary>
    public List<ITooltippable> ChildDescription;
    
    public Unit unit;

    /// <summary>
    /// Copies every argument straight into the matching field, with sizeMultiplier landing in size.
    /// SpecialInstructions defaults to null, not to an empty list.
    /// </summary>
    public void FillDetailsForTextTooltip(ITooltipOpener Opener, ITooltippable description, Vector2 position,
                                          bool ShowImage = false, float sizeMultiplier = 1f, float pivotMultiplier = 1f,
                                          bool UsingScreenPosition = false, bool BlockRaycast = true, bool Reverse_X_direction = false,
                                          bool OpenedFromBattlefield = false, List<TooltipSpecialInstructions> SpecialInstructions = null)
    {
        this.Opener = Opener;
        this.description = description;
        this.position = position;
        this.ShowImage = ShowImage;
        this.size = sizeMultiplier;
        this.pivotMultiplier = pivotMultiplier;
        this.UsingScreenPosition = UsingScreenPosition;
        this.BlockRaycast = BlockRaycast;
        this.Reverse_X_direction = Reverse_X_direction;
        this.OpenedFromBattlefield = OpenedFromBattlefield;
        this.SpecialInstructions = SpecialInstructions;
    }
    
    public void FillDetailsForCharacterTooltip(ITooltipOpener Opener, Character character, Vector2 position, float size = 1f,
                                               List<ITooltippable> ChildDescriptions = null, bool Reverse_X_direction = false, bool OpenedFromBattlefield = false,
                                               List<TooltipSpecialInstructions> SpecialInstructions = null)
    {
        this.Opener = Opener;
        this.character = character;
        this.position = position;
        this.size = size;
        ChildDescription = ChildDescriptions;
        this.Reverse_X_direction = Reverse_X_direction;
        this.OpenedFromBattlefield = OpenedFromBattlefield;
        this.SpecialInstructions = SpecialInstructions;
    }
    
    /// <summary>
    /// Unlike the other two fill methods, this one leaves SpecialInstructions as it was.
    /// </summary>
    public void FillDetailsForObjectTooltip(ITooltipOpener Opener, Unit unit, Vector2 position, float size = 1f, 
                                            List<ITooltippable> ChildDescriptions = null, bool Reverse_X_direction = false, bool OpenedFromBattlefield = false)
    {
        this.Opener = Opener;
        this.unit = unit;
        this.position = position;
        this.size = size;
        ChildDescription = ChildDescriptions;
        this.Reverse_X_direction = Reverse_X_direction;
        this.OpenedFromBattlefield = OpenedFromBattlefield;
    }
}
