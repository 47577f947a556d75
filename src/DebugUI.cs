/*
 * Singleton text panel that shows the unit holding the turn with its remaining moves, or any
 * message passed to UpdateDebugUIEnd.
 */
using UnityEngine;
using TMPro;

public class DebugUI : MonoBehaviour
{
    public static DebugUI instance = null;

    public TextMeshProUGUI DebugTurnDetails;

    public int TEst;

    private void Awake()
    {
        // A later copy destroys itself, keeping the first instance.
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of DebugUI");
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    public void UpdateDebugUI()
    {
        // Reads TurnHandler's current unit on every call, so a unit must hold the turn.
        DebugTurnDetails.SetText("Unit with turn: " + TurnHandler.instance.UnitWithTurn.UnitID.ToString() + "\nMoves left: " + TurnHandler.instance.UnitWithTurn.MovesLeft.ToString());
    }
    public void UpdateDebugUIEnd(string text)
    {
        DebugTurnDetails.SetText(text);
    }
}
