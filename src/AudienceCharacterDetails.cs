using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A ScriptableObject class that contains information on the Audience
/// </summary>
[CreateAssetMenu(fileName = "New Audience", menuName = "Audience")]
public class AudienceCharacterDetails : ScriptableObject
{
    /// <summary>
    /// ID of the audience
    /// </summary>
    public int AudienceID;
    /// <summary>
    /// What base colour the audience character has
    /// </summary>
    public Color FromColor;
    /// <summary>
    /// How close a color needs to be to <see cref="FromColor"/> in order to call the colour swap sprites
    /// </summary>
    public int AltColorHueTolerance;
    /// <summary>
    /// Sprite of the unit
    /// </summary>
    public Sprite AudienceSprite;
    /// <summary>
    /// The colours that the new sprites could use, will be randomly chosen and assigned to a new sprite to a colour based on hue. Since <see cref="FromColor"/> won't have anything close to it, it will only use the default sprite <see cref="AudienceSprite"/>
    /// </summary>
    public List<Color> AltColors = new List<Color>();
}
