/*
 * Moves a selection marker over the cells that UnitTargetingVisualizer highlights, by mouse or by
 * directional steps, and confirms the choice through that visualizer. In mouse mode, each frame
 * the marker follows the cursor's rounded world cell and is parked at DefaultLocation when that
 * cell is not highlighted; any mouse press switches back into mouse mode. MoveTargetingSquare
 * turns mouse mode off and steps the marker: first straight along the direction for up to six
 * cells, then to the nearest highlighted cell on that side. SelectionIsOK gates confirmation in
 * both modes, and OnDisable resets the marker.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class FreeformTargeting : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// True while the marker follows the mouse; directional moves set it to false and any mouse
    /// press sets it back to true.
    /// </summary>
    public bool MouseTargetingOn;
    public bool SelectionIsOK;
    public Vector3Int InitializeTo; //The position this object should return to if the freeform targeting is disabled
    /// <summary>
    /// Off-grid marker position meaning nothing is selected; positions are compared with it to
    /// detect that state.
    /// </summary>
    public Vector3Int DefaultLocation = new Vector3Int(-99, -99, 0);
    void Update()
    {
        if(MouseTargetingOn == true)
        {
            var v = Mouse.current.position.ReadValue(); //Might not be best practise/most efficient
            // Converts the cursor to world space and rounds x and y to the nearest cell; z is
            // dropped.
            Vector2Int p = Vector2Int.RoundToInt(Camera.main.ScreenToWorldPoint(v));

            if(UnitTargetingVisualizer.instance.HighlightedCells.Contains(p))
            {
                transform.position = (Vector3Int)p;
                SelectionIsOK = true;
            }
            else
            {
                transform.position = DefaultLocation;
                SelectionIsOK = false;
            }

            if(UnitTargetingVisualizer.instance.ShowAoEVisual == true)
            {
                UnitTargetingVisualizer.instance.UpdateUnitsWithinAoEVisualizerForDamageEstimation();
            }

            // Releasing the left button over a highlighted cell confirms the target.
            if(Mouse.current.leftButton.wasReleasedThisFrame == true && MouseTargetingOn == true && SelectionIsOK == true)
            {
                UnitTargetingVisualizer.instance.ConfirmSelection();
            }
        }
        else
        {
            // Pressing either button returns to mouse mode, so the marker jumps to the cursor on
            // the next frame.
            if(Mouse.current.leftButton.isPressed == true || Mouse.current.rightButton.isPressed == true)
            {
                MouseTargetingOn = true;
            }
        }
    }

    public void MoveTargetingSquare(int direction)      // 0=left, 1=leftup, 2=up, 3=upright, 4=right, 5=rightdown, 6=down, 7=leftdown
    {
        if(UnitTargetingVisualizer.instance.HighlightedCells.Count == 0)
        {
            return;     //Crashes sometimes when used too fast without this line
        }

        // Turning mouse mode off stops Update from moving the marker back to the cursor.
        MouseTargetingOn = false;
        // A pending start position is applied once and then cleared back to the sentinel.
        if(InitializeTo != DefaultLocation)
        {
            transform.position = InitializeTo;
            InitializeTo = DefaultLocation;
        }

        // With nothing selected yet, the first step selects the first highlighted cell whatever
        // the direction.
        if(transform.position == DefaultLocation)
        {
            transform.position = (Vector3Int)UnitTargetingVisualizer.instance.HighlightedCells[0];
            SelectionIsOK = true;
            return;
        }


        Vector3 pushDirection = Vector3.zero;
        if (direction == 0)
        {
            pushDirection = Vector3.left;
        }
        else if (direction == 1)
        {
            pushDirection = Vector3.left + Vector3.up;
        }
        else if (direction == 2)
        {
            pushDirection = Vector3.up;
        }
        else if (direction == 3)
        {
            pushDirection = Vector3.up + Vector3.right;
        }
        else if (direction == 4)
        {
            pushDirection = Vector3.right;
        }
        else if (direction == 5)
        {
            pushDirection = Vector3.right + Vector3.down;
        }
        else if (direction == 6)
        {
            pushDirection = Vector3.down;
        }
        else if (direction == 7)
        {
            pushDirection = Vector3.down + Vector3.left;
        }

        Vector3Int toPush = DefaultLocation;

        // Checks offsets 1 to 6 along the direction; diagonals move by (±1, ±1), so they reach
        // only exact diagonal cells. E.g. from (2,2) going right with (5,2) highlighted, it checks
        // (3,2), (4,2), then lands on (5,2).
        for (int i = 1; i < 7; i++) //Try to hop in the 'direction'
        {
            toPush = Vector3Int.RoundToInt(transform.position + (pushDirection * i));

            if (UnitTargetingVisualizer.instance.HighlightedCells.Contains((Vector2Int)toPush))    //Very important that you use Vector2Int.Contains here, as Vector3Int will get equality conditional wrong
            {
                transform.position = toPush;
                SelectionIsOK = true;

                if(UnitTargetingVisualizer.instance.ShowAoEVisual == true)
                {
                    UnitTargetingVisualizer.instance.UpdateUnitsWithinAoEVisualizerForDamageEstimation();
                }

                // Sounds are grouped by direction: 0–1 left, 2–3 up, 4–5 right, 6–7 down.
                if(direction < 2)
                {
                    AudioManager.instance.PlayEffect("TargetSelector_Left", 1);
                }
                else if(direction < 4)
                {
                    AudioManager.instance.PlayEffect("TargetSelector_Up", 1);
                }
                else if(direction < 6)
                {
                    AudioManager.instance.PlayEffect("TargetSelector_Right", 1);
                }
                else if(direction < 8)
                {
                    AudioManager.instance.PlayEffect("TargetSelector_Down", 1);
                }

                return;
            }
        }

        //If it didn't find one, find the nearest tile that's available in the 'direction'
        toPush = DefaultLocation;
        // Fallback: the nearest highlighted cell, by straight-line distance, lying strictly on
        // that side or in that quadrant. E.g. going up from (2,2) with (5,3) and (2,6)
        // highlighted, distances 3.16 and 4 give (5,3). The start value 99 ignores anything
        // farther away; if nothing qualifies, the marker stays put and no sound plays.
        float distance1 = 99;
        foreach (Vector2Int v in UnitTargetingVisualizer.instance.HighlightedCells)
        {
            Vector3Int v3 = (Vector3Int)v;
            float distance2 = Vector3.Distance(v3, transform.position);
            if (distance2 != 0) //Don't choose the current tile
            {
                if (direction == 0 && v3.x < transform.position.x && distance2 < distance1)
                {
                    toPush = v3;
                    distance1 = distance2;
                }
                else if (direction == 1 && v3.x < transform.position.x && v3.y > transform.position.y && distance2 < distance1)
                {
                    toPush = v3;
                    distance1 = distance2;
                }
                else if (direction == 2 && v3.y > transform.position.y && distance2 < distance1)
                {
                    toPush = v3;
                    distance1 = distance2;
                }
                else if (direction == 3 && v3.x > transform.position.x && v3.y > transform.position.y && distance2 < distance1)
                {
                    toPush = v3;
                    distance1 = distance2;
                }
                else if (direction == 4 && v3.x > transform.position.x && distance2 < distance1)
                {
                    toPush = v3;
                    distance1 = distance2;
                }
                else if (direction == 5 && v3.x > transform.position.x && v3.y < transform.position.y && distance2 < distance1)
                {
                    toPush = v3;
                    distance1 = distance2;
                }
                else if (direction == 6 && v3.y < transform.position.y && distance2 < distance1)
                {
                    toPush = v3;
                    distance1 = distance2;
                }
                else if (direction == 7 && v3.x < transform.position.x && v3.y < transform.position.y && distance2 < distance1)
                {
                    toPush = v3;
                    distance1 = distance2;
                }
            }
        }
        if (toPush != DefaultLocation)
        {
            transform.position = (Vector3Int)toPush;
            SelectionIsOK = true;

            if (UnitTargetingVisualizer.instance.ShowAoEVisual == true)
            {
                UnitTargetingVisualizer.instance.UpdateUnitsWithinAoEVisualizerForDamageEstimation();
            }

            if (direction < 2)
            {
                AudioManager.instance.PlayEffect("TargetSelector_Left", 1);
            }
            else if (direction < 4)
            {
                AudioManager.instance.PlayEffect("TargetSelector_Up", 1);
            }
            else if (direction < 6)
            {
                AudioManager.instance.PlayEffect("TargetSelector_Right", 1);
            }
            else if (direction < 8)
            {
                AudioManager.instance.PlayEffect("TargetSelector_Down", 1);
            }


        }
    }

    /// <summary>
    /// Clears the selection and any pending start position and parks the marker, so the next
    /// activation starts with nothing selected.
    /// </summary>
    private void OnDisable()
    {
        SelectionIsOK = false;
        transform.position = DefaultLocation;
        InitializeTo = DefaultLocation;
    }

    /// <summary>
    /// Confirms on a click only in mouse mode and only over a highlighted cell.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if(MouseTargetingOn == true)
        {
            if (SelectionIsOK == true)
            {
                UnitTargetingVisualizer.instance.ConfirmSelection();
            }
        }
    }

}
