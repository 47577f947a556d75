/*
 * Deactivates the game object this component sits on, hiding it.
 */
using UnityEngine;

public class TurnIndicatorVisual : MonoBehaviour
{
    public void TurnOffThisObject()
    {
        this.gameObject.SetActive(false);
    }
}
