/*
 * Plain data holder pairing a size and sprite with a building flag, all set by the constructor.
 */
using System;
using UnityEngine;

/// <summary>
/// Lets Unity serialize these public fields when embedded in components.
/// </summary>
[Serializable]
public class SceneryDetails
{
    public SceneryDetails(Vector2 _size, Sprite _sprite, bool _building)
    {
        size = _size;
        sprite = _sprite;
        building = _building;
    }

    public Vector2 size;
    public Sprite sprite;
    public bool building;
}
