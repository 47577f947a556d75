/*
 * Drives the visible state of skill targeting in battle. It paints valid and excluded cells on two
 * tilemaps, tracks which highlighted unit is selected, and moves that selection with directional
 * input. Confirming hands a unit or a cell to SkillController. Two-step skills run through
 * DoubleTargeting: at 1 the first confirm locks the selected unit and repaints the second range,
 * and at 2 freeform cell targeting starts from that locked unit. An area square, either free or
 * pinned to the caster, shows damage estimates on the units it covers. ClearTargeting resets all
 * of this state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class UnitTargetingVisualizer : MonoBehaviour
{
    public static UnitTargetingVisualizer instance;

    public bool TargetingActive;

    public bool UseRuleTile;

    public Tilemap TargetingLayer;

    public Tilemap TargetingLayerSecondaryOnTop;

    public RuleTile TargetingTile;

    public Tile DEBUGTargetingTile;

    public Tile DEBUGExclusionTile;

    public Tile StuckInFogTile;

    public LineRenderer DebugLineRenderer;

    public List<Unit> HighlightedUnits = new List<Unit>();

    public Unit CurrentlySelectedUnit;

    public SpriteRenderer FreeformTargetingSquare;

    public FreeformTargeting FreeformTargetingON;

    /// <summary>
    /// 0 means single-step targeting, and ClearTargeting resets it to 0. At 1, a confirm locks the
    /// selected unit. At 2, a freeform confirm sends LockedInTarget along with the chosen cell.
    /// </summary>
    public int DoubleTargeting;

    public Unit LockedInTarget;

    public SpriteRenderer DoubleTargetingSquare;

    public List<Vector2Int> HighlightedCells = new List<Vector2Int>();

    public bool ConfirmCooldownActive;

    public bool ShowAoEVisual;

    public bool ShowAoEDamage;

    public bool UseStuckOnCasterVisualizer;

    public bool AoEDamage_IgnoreCenter;

    public Transform AoEVisual;

    public Transform AoEVisual_StuckOnCaster;

    /// <summary>
    /// The tile last used for damage estimates. It is set to (-99,-99) on clear so that the next
    /// update always recomputes.
    /// </summary>
    public Vector2Int LatestTileForAoEVisual;

    /// <summary>
    /// Units currently showing a damage estimate from the area square; these are hidden again when
    /// they leave it.
    /// </summary>
    public List<Unit> UnitsWithinAoETargeting = new List<Unit>();

    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of UnitTargetingVisualizer");
            Object.Destroy(base.gameObject);
        }
        else
        {
            instance = this;
        }
    }

    public void ClearTargeting()
    {
        TargetingLayer.ClearAllTiles();
        TargetingLayerSecondaryOnTop.ClearAllTiles();
        ClearDamageEstimatesForUnitsWithinAoEVisualizer();
        // A negative range hides both area squares and turns off damage display; estimates are
        // cleared first, while the list is still filled.
        ToggleAoEVisualizer(-1, false, false);
        HighlightedCells.Clear();
        RemoveUnitTargetHighlights();
        CurrentlySelectedUnit = null;
        TargetingActive = false;
        FreeformTargetingON.enabled = false;
        DoubleTargeting = 0;
        LockedInTarget = null;
        // Parks the secondary marker at an off-board position instead of disabling it.
        DoubleTargetingSquare.transform.position = new Vector2(-99f, -99f);
    }

    public void ConfirmSelection(Unit ForceTargetingOnThisUnit = null)
    {
        // Confirms arriving within GlobalVariables.TargetingConfirmCooldown seconds of an accepted
        // confirm are dropped, so one input cannot lock the first target and also confirm the
        // second.
        if (ConfirmCooldownActive)
        {
            return;
        }
        if (ForceTargetingOnThisUnit != null && CurrentlySelectedUnit != ForceTargetingOnThisUnit)
        {
            // A forced unit becomes the selection first, so the branches below act on it.
            ThisUnitWasSelected(ForceTargetingOnThisUnit);
        }
        StartCoroutine(StartConfirmCooldown());
        if (DoubleTargeting == 1 && CurrentlySelectedUnit != null)
        {
            TargetingLayer.ClearAllTiles();
            TargetingLayerSecondaryOnTop.ClearAllTiles();
            HighlightedCells.Clear();
            LockedInTarget = CurrentlySelectedUnit;
            RemoveUnitTargetHighlights();
            CurrentlySelectedUnit = null;
            // Secondary targeting types measured from the target (square, direct line, star)
            // center the second range on the locked unit; other types center it on the unit whose
            // turn it is.
            Unit unit = ((SkillController.instance.CurrentlyActiveSkill.secondarytargetingtype != TargetingType.SquareFromTarget && SkillController.instance.CurrentlyActiveSkill.secondarytargetingtype != TargetingType.DirectLineFromTarget && SkillController.instance.CurrentlyActiveSkill.secondarytargetingtype != TargetingType.StarFromTarget) ? TurnHandler.instance.UnitWithTurn : LockedInTarget);
            UnitBattleManager.instance.HighlightTargetingAroundUnit(unit, SkillController.instance.CurrentlyActiveSkill, SecondaryTargetingMode: true);
            DoubleTargetingSquare.transform.position = LockedInTarget.transform.position;
        }
        else if (DoubleTargeting == 2 && FreeformTargetingON.enabled && FreeformTargetingON.SelectionIsOK)
        {
            // The cell is the freeform square's position rounded to integers. In this second step
            // the locked unit is sent with it, while the plain freeform branch below sends null.
            SkillController.instance.UseActivatedSkillOnLocation(LockedInTarget, Vector2Int.RoundToInt(FreeformTargetingON.transform.position));
        }
        else if (FreeformTargetingON.enabled && FreeformTargetingON.SelectionIsOK)
        {
            SkillController.instance.UseActivatedSkillOnLocation(null, Vector2Int.RoundToInt(FreeformTargetingON.transform.position));
        }
        else if (CurrentlySelectedUnit != null)
        {
            // Reached only when no freeform selection is valid, so a selected unit is the last
            // fallback.
            SkillController.instance.UseActivatedSkillOnTarget(CurrentlySelectedUnit);
        }
    }

    private IEnumerator StartConfirmCooldown()
    {
        ConfirmCooldownActive = true;
        yield return new WaitForSeconds(GlobalVariables.TargetingConfirmCooldown);
        ConfirmCooldownActive = false;
    }

    public void ThisUnitWasSelected(Unit unit)
    {
        // The old selection is cleared before it is replaced. While the area square is shown, it
        // jumps to the new unit and its estimates refresh.
        CurrentlySelectedUnit?.ClearSelectionOnThisUnit();
        CurrentlySelectedUnit = unit;
        if (ShowAoEVisual)
        {
            AoEVisual.transform.position = unit.transform.position;
            UpdateUnitsWithinAoEVisualizerForDamageEstimation();
        }
    }

    public void ThisUnitWasDeselected(Unit unit)
    {
        // Only a different stored selection is cleared here; the selection becomes null in every
        // case.
        if (CurrentlySelectedUnit != null && CurrentlySelectedUnit != unit)
        {
            CurrentlySelectedUnit.ClearSelectionOnThisUnit();
        }
        CurrentlySelectedUnit = null;
        if (ShowAoEVisual)
        {
            ClearDamageEstimatesForUnitsWithinAoEVisualizer();
            AoEVisual.transform.position = new Vector2(-99f, -99f);
        }
    }

    public void TargetSquares(List<Vector2Int> SquaresToHighlight, bool FreeformTargeting = false)
    {
        TileBase tile;
        if (UseRuleTile)
        {
            tile = TargetingTile;
        }
        else
        {
            tile = DEBUGTargetingTile;
        }
        foreach (Vector2Int square in SquaresToHighlight)
        {
            TargetingLayer.SetTile(new Vector3Int(square.x, square.y, 0), tile);
        }
        TargetingActive = true;
        // Stores the caller's list object itself, not a copy of it.
        HighlightedCells = SquaresToHighlight;
        if (FreeformTargeting)
        {
            ActivateFreeformTargeting();
            // Freeform targeting starts on the locked unit during the second step, and on the unit
            // whose turn it is otherwise.
            if (DoubleTargeting == 2)
            {
                FreeformTargetingON.InitializeTo = Vector3Int.RoundToInt(LockedInTarget.transform.position);
            }
            else
            {
                FreeformTargetingON.InitializeTo = Vector3Int.RoundToInt(TurnHandler.instance.UnitWithTurn.transform.position);
            }
        }
    }

    /// <summary>
    /// Paints cells without setting TargetingActive or HighlightedCells, so these cells are only
    /// visual.
    /// </summary>
    public void AddCosmeticTargetedSquares(List<Vector2Int> SquaresToHighlight)
    {
        TileBase tile;
        if (UseRuleTile)
        {
            tile = TargetingTile;
        }
        else
        {
            tile = DEBUGTargetingTile;
        }
        foreach (Vector2Int square in SquaresToHighlight)
        {
            TargetingLayer.SetTile(new Vector3Int(square.x, square.y, 0), tile);
        }
    }

    public void AddCosmeticTileFor_StuckInFog(Vector2Int pos)
    {
        TargetingLayer.SetTile(new Vector3Int(pos.x, pos.y, 0), StuckInFogTile);
    }

    /// <summary>
    /// Exclusion cells go on the secondary layer, which is drawn above the main targeting layer.
    /// </summary>
    public void PaintExclusionSquares(List<Vector2Int> SquaresToHighlight)
    {
        foreach (Vector2Int square in SquaresToHighlight)
        {
            TargetingLayerSecondaryOnTop.SetTile(new Vector3Int(square.x, square.y, 0), DEBUGExclusionTile);
        }
    }

    public void ToggleAoEVisualizerOnUnit(int range, bool ShowDamage, bool IgnoreCenter, Unit unit)
    {
        UseStuckOnCasterVisualizer = true;
        // The side length is 1 + 2 × range, so range 2 gives a 5×5 square. This sets
        // UseStuckOnCasterVisualizer but leaves ShowAoEVisual unchanged.
        AoEVisual_StuckOnCaster.transform.localScale = new Vector2(1 + range * 2, 1 + range * 2);
        AoEVisual_StuckOnCaster.transform.position = unit.transform.position;
        ShowAoEDamage = ShowDamage;
        AoEDamage_IgnoreCenter = IgnoreCenter;
    }

    public void ToggleAoEVisualizer(int range, bool ShowDamage, bool IgnoreCenter)
    {
        // Any negative range hides both squares off-board. The damage flags below are still taken
        // from the arguments.
        if (range >= 0)
        {
            AoEVisual.transform.localScale = new Vector2(1 + range * 2, 1 + range * 2);
            AoEVisual.transform.localPosition = Vector3.zero;
            ShowAoEVisual = true;
        }
        else
        {
            ShowAoEVisual = false;
            UseStuckOnCasterVisualizer = false;
            AoEVisual.transform.localPosition = new Vector2(-199f, -199f);
            AoEVisual_StuckOnCaster.transform.position = new Vector2(-199f, -199f);
        }
        ShowAoEDamage = ShowDamage;
        AoEDamage_IgnoreCenter = IgnoreCenter;
    }

    /// <summary>
    /// Leaves estimates unchanged while the square stays on the same tile. Otherwise it rebuilds
    /// the covered-unit list and updates only the differences, so units that stay covered keep
    /// their current estimate.
    /// </summary>
    public void UpdateUnitsWithinAoEVisualizerForDamageEstimation()
    {
        if (!ShowAoEDamage)
        {
            return;
        }
        Transform transform = ((!UseStuckOnCasterVisualizer) ? AoEVisual : AoEVisual_StuckOnCaster);
        Vector2Int vector2Int = Vector2Int.RoundToInt(transform.transform.position);
        if (vector2Int == LatestTileForAoEVisual)
        {
            return;
        }
        LatestTileForAoEVisual = vector2Int;
        // Recovers the range from the scale: a scale of 5 gives (5 − 1) / 2 = 2, so a 5×5 area of
        // 25 tiles is scanned, or 24 when the center is ignored.
        int num = (Mathf.RoundToInt(transform.localScale.x) - 1) / 2;
        List<Unit> list = new List<Unit>();
        for (int i = 0 - num; i <= num; i++)
        {
            for (int j = 0 - num; j <= num; j++)
            {
                if (AoEDamage_IgnoreCenter && i == 0 && j == 0)
                {
                    continue;
                }
                Vector2Int position = vector2Int + new Vector2Int(i, j);
                Unit unit = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(position);
                // Null results and dead units are skipped.
                if (!(unit == null) && !unit.Dead)
                {
                    list.Add(unit);
                }
            }
        }
        foreach (Unit unitsWithinAoETargeting in UnitsWithinAoETargeting)
        {
            if (!list.Contains(unitsWithinAoETargeting))
            {
                // Units that have left the area lose their estimate.
                unitsWithinAoETargeting.HideDamageEstimation();
            }
        }
        foreach (Unit item in list)
        {
            if (!UnitsWithinAoETargeting.Contains(item))
            {
                // Only newly covered units ask SkillController for a fresh estimate.
                int damageEstimationForCurrentSituation = SkillController.instance.GetDamageEstimationForCurrentSituation(item);
                item.ShowDamageEstimation(damageEstimationForCurrentSituation, DifferentiateAoETargets: true);
            }
        }
        UnitsWithinAoETargeting = list;
    }

    private void ClearDamageEstimatesForUnitsWithinAoEVisualizer()
    {
        foreach (Unit item in UnitsWithinAoETargeting)
        {
            item.HideDamageEstimation();
        }
        UnitsWithinAoETargeting.Clear();
        LatestTileForAoEVisual = new Vector2Int(-99, -99);
    }

    private void ActivateFreeformTargeting()
    {
        FreeformTargetingON.enabled = true;
        FreeformTargetingON.MouseTargetingOn = true;
    }

    /// <summary>
    /// Directions run around the compass starting on the left, with y up: 0 left, 1 up-left, 2 up,
    /// 3 up-right, 4 right, 5 down-right, 6 down, 7 down-left. Straight directions accept a whole
    /// half-plane, while diagonals need both axes to match. Free-cell targeting takes the input
    /// first.
    /// </summary>
    public void MoveTargeting(int direction)
    {
        if (FreeformTargetingON.enabled)
        {
            FreeformTargetingON.MoveTargetingSquare(direction);
            return;
        }
        if (HighlightedUnits.Count == 0)
        {
            return;
        }
        if (HighlightedUnits.Count == 1)
        {
            // With only one highlighted unit, input selects it only if nothing is selected yet.
            if (CurrentlySelectedUnit == null)
            {
                HighlightedUnits[0].ActivateSelectionOnThisUnit();
            }
            return;
        }
        Vector2 a = Vector2.zero;
        // Distances are measured from the current selection, or from the unit whose turn it is
        // when nothing is selected.
        a = ((!(CurrentlySelectedUnit != null)) ? ((Vector2)TurnHandler.instance.UnitWithTurn.transform.position) : ((Vector2)CurrentlySelectedUnit.transform.position));
        float num = 99f;
        Unit unit = null;
        foreach (Unit highlightedUnit in HighlightedUnits)
        {
            Vector2 vector = highlightedUnit.transform.position;
            float num2 = Mathf.Abs(vector.x - a.x);
            float num3 = Mathf.Abs(vector.y - a.y);
            float num4 = Vector2.Distance(vector, a);
            // The unit standing at the origin itself is skipped.
            if (num4 == 0f)
            {
                continue;
            }
            if (num2 == 0f || num3 == 0f)
            {
                // Units in the same row or column get a 0.9 bonus. From (0,0) moving right, (3,0)
                // scores 2.1 and beats (2,1) at about 2.24.
                num4 -= 0.9f;
            }
            if ((direction == 0 && vector.x < a.x && num4 < num) || (direction == 1 && vector.x < a.x && vector.y > a.y && num4 < num) || (direction == 2 && vector.y > a.y && num4 < num) || (direction == 3 && vector.x > a.x && vector.y > a.y && num4 < num) || (direction == 4 && vector.x > a.x && num4 < num) || (direction == 5 && vector.x > a.x && vector.y < a.y && num4 < num) || (direction == 6 && vector.y < a.y && num4 < num) || (direction == 7 && vector.x < a.x && vector.y < a.y && num4 < num))
            {
                unit = highlightedUnit;
                num = num4;
            }
        }
        if (!(unit != null))
        {
            return;
        }
        unit.ActivateSelectionOnThisUnit();
        // Each pair of directions shares one sound: 0–1 left, 2–3 up, 4–5 right, 6–7 down.
        if (direction < 2)
        {
            AudioManager.instance.PlayEffect("TargetSelector_Left");
        }
        else if (direction < 4)
        {
            AudioManager.instance.PlayEffect("TargetSelector_Up");
        }
        else if (direction < 6)
        {
            AudioManager.instance.PlayEffect("TargetSelector_Right");
        }
        else if (direction < 8)
        {
            AudioManager.instance.PlayEffect("TargetSelector_Down");
        }
    }

    /// <summary>
    /// Selects the Selectable highlighted unit nearest to the unit whose turn it is, by
    /// straight-line distance with no axis bonus. Units 99 or more away are never chosen.
    /// </summary>
    public void TargetNearestViableTarget()
    {
        if (HighlightedUnits.Count == 0)
        {
            return;
        }
        // A single unit that is not Selectable falls through to the loop, which then selects
        // nothing.
        if (HighlightedUnits.Count == 1 && HighlightedUnits[0].Selectable)
        {
            if (CurrentlySelectedUnit == null)
            {
                HighlightedUnits[0].ActivateSelectionOnThisUnit();
            }
            return;
        }
        Vector2 vector = TurnHandler.instance.UnitWithTurn.transform.position;
        float num = 99f;
        Unit unit = null;
        foreach (Unit highlightedUnit in HighlightedUnits)
        {
            if (highlightedUnit.Selectable)
            {
                float num2 = Vector2.Distance(highlightedUnit.transform.position, vector);
                if (num2 < num)
                {
                    num = num2;
                    unit = highlightedUnit;
                }
            }
        }
        unit?.ActivateSelectionOnThisUnit();
    }

    /// <summary>
    /// Logs the distance, the per-axis gaps, and a value of 0.9 − 0.25 × gap for each gap of 3 or
    /// less. For example, a gap of 2 gives 0.4.
    /// </summary>
    public void DebugMeasureDistance(Unit unitA, Unit unitB)
    {
        float num = Mathf.Abs(unitA.transform.position.x - unitB.transform.position.x);
        float num2 = Mathf.Abs(unitA.transform.position.y - unitB.transform.position.y);
        float num3 = Vector2.Distance(unitA.transform.position, unitB.transform.position);
        float num4 = 0f;
        float num5 = 0f;
        if (num <= 3f)
        {
            num4 = 0.9f - num * 0.25f;
        }
        if (num2 <= 3f)
        {
            num5 = 0.9f - num2 * 0.25f;
        }
        Debug.Log(num3.ToString() + " " + num + " " + num2 + " " + num4 + " " + num5);
    }

    private void CycleHighlightList(bool forward)
    {
        if (HighlightedUnits.Count == 0)
        {
            return;
        }
        // IndexOf gives -1 when nothing is selected, so forward then picks index 0 and backward
        // picks the last unit.
        int num = HighlightedUnits.IndexOf(CurrentlySelectedUnit);
        CurrentlySelectedUnit?.ClearSelectionOnThisUnit();
        if (forward)
        {
            // Wraps at the end. With 3 units and index 2, 2 + 2 > 3, so forward returns to index
            // 0.
            if (num + 2 > HighlightedUnits.Count)
            {
                HighlightedUnits[0].ActivateSelectionOnThisUnit();
            }
            else
            {
                HighlightedUnits[num + 1].ActivateSelectionOnThisUnit();
            }
        }
        else if (num - 1 < 0)
        {
            HighlightedUnits[HighlightedUnits.Count - 1].ActivateSelectionOnThisUnit();
        }
        else
        {
            HighlightedUnits[num - 1].ActivateSelectionOnThisUnit();
        }
    }

    public void DEBUGTargetSquares(List<Vector3Int> SquaresToHighlight, Vector2Int StartTile, Vector2Int EndTile)
    {
        foreach (Vector3Int square in SquaresToHighlight)
        {
            TargetingLayer.SetTile(square, DEBUGTargetingTile);
        }
        // Draws a two-point line from the start tile to the end tile over the painted cells.
        DebugLineRenderer.positionCount = 2;
        DebugLineRenderer.SetPosition(0, (Vector2)StartTile);
        DebugLineRenderer.SetPosition(1, (Vector2)EndTile);
    }

    /// <summary>
    /// Each tuple holds the unit, a movement-preview-only flag and a curse flag. Units are appended
    /// without clearing the list first, so RemoveUnitTargetHighlights should precede a new set.
    /// </summary>
    public void HighlightUnitTargets(List<(Unit, bool, bool)> UnitsToHighlight)
    {
        foreach (var item in UnitsToHighlight)
        {
            Unit item2 = item.Item1;
            bool onlyMovementPreview = item.Item2;
            bool forCurse = item.Item3;
            item2.ActivateTargetingOnThisUnit(onlyMovementPreview, forCurse);
            HighlightedUnits.Add(item2);
        }
    }

    public void RemoveUnitTargetHighlights()
    {
        // Clears targeting on every alive and dead unit, not only the highlighted ones, before
        // emptying the list.
        foreach (Unit item in UnitBattleManager.instance.AliveUnitsInGame)
        {
            item.ClearTargetingOnThisUnit();
        }
        foreach (Unit item2 in UnitBattleManager.instance.DeadUnitsInGame)
        {
            item2.ClearTargetingOnThisUnit();
        }
        HighlightedUnits.Clear();
    }

    public void Debug_ColorTile(Color color, Vector2Int pos)
    {
        // Tile flags are set to None first, because a tile with LockColor ignores SetColor.
        TargetingLayer.SetTileFlags(new Vector3Int(pos.x, pos.y, 0), TileFlags.None);
        TargetingLayer.SetColor(new Vector3Int(pos.x, pos.y, 0), color);
    }
}
