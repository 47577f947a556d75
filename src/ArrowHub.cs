/*
 * Singleton hub for the directional arrow buttons: Start wires each button in ArrowButtons to
 * report its list index as a direction, and clicks are forwarded to UnitBattleManager only while
 * the turn state is HumanPlayerCanAct. The other methods switch arrows on or off and tint them by
 * the kind of move they stand for. The index in ArrowButtons is the direction, so the list order
 * must match the numbering used by MoveCommandGivenForUnit and AdjustThisDirection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArrowHub : MonoBehaviour
{
    public static ArrowHub instance;

    public List<ArrowButton> ArrowButtons = new List<ArrowButton>();

    public Color DefaultColor;
    public Color AttackColor;
    public Color KnockbackColor;
    private void Awake()
    {
        // A second hub destroys its whole GameObject and leaves the first one as instance.
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of ArrowHub");
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }

    void Start()
    {
        int Counter = 0;

        foreach (ArrowButton data in ArrowButtons)
        {
            // Copy per iteration so each listener keeps its own index; capturing Counter itself
            // would give every button its final value.
            int Captured = Counter;

            data.Button.onClick.AddListener(() => ArrowButtonClicked(Captured));
            Counter++;
        }
    }
    private void ArrowButtonClicked(int direction)
    {
        if (TurnHandler.instance.CurrentTurnState != TurnState.HumanPlayerCanAct)
        {
            return;
        }

        UnitBattleManager.instance.MoveCommandGivenForUnit(direction, true);
    }

    public void EnableAllArrows(bool AdjustSprites = false)
    {

        for (int i = 0; i < ArrowButtons.Count; i++)
        {
            ArrowButtons[i].EnableThisButton();
        }
    }

    public void DisableAllArrows()
    {
        for (int i = 0; i < ArrowButtons.Count; i++)
        {
            ArrowButtons[i].DisableThisButton();
            ArrowButtons[i].Arrow.color = DefaultColor;
        }
    }
    public void AdjustThisDirection(int Direction, int ArrowType)
    {
        //arrowType 0 = deactivated
        // 1 = activated_empty (no color)
        // 2 = attack, 3 = knockback

        switch (ArrowType)
        {
            case 0:
                ArrowButtons[Direction].DisableThisButton();
                ArrowButtons[Direction].Arrow.color = DefaultColor;
                break;
            case 1:
                ArrowButtons[Direction].EnableThisButton();
                ArrowButtons[Direction].Arrow.color = DefaultColor;
                break;
            case 2:
                ArrowButtons[Direction].EnableThisButton();
                ArrowButtons[Direction].Arrow.color = AttackColor;
                break;
            case 3:
                ArrowButtons[Direction].EnableThisButton();
                ArrowButtons[Direction].Arrow.color = KnockbackColor;
                break;
        }

    }
}
