/*
 * Race asset holding a name, numeric ID and portrait sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Race", menuName = "Race")]
public class RaceTemplate : ScriptableObject
{
    public string Name;
    public int ID;
    public Sprite Portrait;
}
