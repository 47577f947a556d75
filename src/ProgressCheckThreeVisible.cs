/*
 * Verify returns the given bool unchanged, with no other state or effect.
 */
using UnityEngine;

public class ProgressCheckThreeVisible : ScriptableObject
{
    public bool Verify(bool check)
    {
        return check;
    }
}
