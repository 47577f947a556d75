/*
 * Verify returns its argument unchanged, with no other state or effect.
 */
using UnityEngine;

public class ProgressCheckOneVisible : ScriptableObject
{
    public int Verify(int i)
    {
        return i;
    }
}
