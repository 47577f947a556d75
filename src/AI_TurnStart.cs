/*
 * Waits a delay scaled by WaitMultiplier at an AI unit's turn start, then runs its action.
 */
using System.Collections;
using UnityEngine;

public partial class AI : MonoBehaviour
{
    private IEnumerator HandleAI(Unit AIUnit)
    {
        yield return new WaitForSeconds(GlobalVariables.DelayBeforeAITurnStart * WaitMultiplier);
        HandleAIAction(AIUnit);
    }
}
