/*
 * Builds and runs the map scene, from the moment the scene finishes loading until the player
 * reaches and opens a map node. On start it waits for the scene transition to end. It then uses
 * ProgressManager state to settle whether the run is lost, won or moved to a new map, has
 * MapGenerator build the map, and restores CurrentDot from the last visited dot ID. After that it
 * places the travelers and camera and marks the reachable dots in DotsPlayerCanTravelTo as
 * selectable. Picking a dot calls MoveToThisDot, which walks the travelers along the connecting
 * line in staggered coroutines with CurrentDot set to null. The last traveler to arrive hands off
 * to AfterActorsHaveMoved, which sets CurrentDot, sets up the node's fight, event, shop or
 * treasure, and saves; zoom, legend and debug helpers share the same state.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Scene-level singleton: Awake keeps the first instance in the static instance field and destroys
/// any later copy, so other classes reach it through MapSceneManager.instance.
/// </summary>
public class MapSceneManager : MonoBehaviour
{
    // This class manages creating the map, travelers track and travel,
    // and putting the game in motion after they stop moving.

    public static MapSceneManager instance;
    public MapGenerator MapGenerator;
    /// <summary>
    /// Four traveler slots. Slot index decides where a traveler stands around a dot (see
    /// TeleportMapTravelersToCurrentDot and MoveTraveler). A slot with no character is hidden by
    /// disabling its image, not by nulling the slot, so all four still move.
    /// </summary>
    public MapTravelingUnit[] MapTravelingTeam = new MapTravelingUnit[4];
    public ParticleSystem MapParticleSystem;
    /// <summary>
    /// Null for the whole time travelers are walking between dots: MoveToThisDot clears it and
    /// AfterActorsHaveMoved sets it to the reached dot. Code that reads CurrentDot.RowIndex needs
    /// it non-null.
    /// </summary>
    public MapDot CurrentDot;
    public GameObject LegendWindow;

    /// <summary>
    /// Holds the camera scroll tween from ScrollMapFromTopToBottom so OnDisable can kill it; the
    /// tween's OnKill callback sets it back to null.
    /// </summary>
    private Sequence ActiveSequence;
    /// <summary>
    /// While true, MoveToThisDot teleports to the clicked dot instead of walking there, then
    /// switches this mode off again.
    /// </summary>
    public bool DebugTravelingModeOn;
    public TMP_Dropdown DebugSkillSelection;
    public TMP_Dropdown DebugPerkSelection;
    public TMP_Dropdown DebugEventSelection;
    public GameObject LossIndicator;
    public GameObject DebugContainer;

    public Button ZoomButtonPlus;
    public Button ZoomButtonMinus;

    /// <summary>
    /// Dots currently made selectable as travel targets. ClearDotSelectableStatuses unselects every
    /// entry before emptying the list, so entries must only be added through
    /// CheckWhichDotsPlayerCanTravelTo.
    /// </summary>
    public List<MapDot> DotsPlayerCanTravelTo = new List<MapDot>();

    private void Awake()
    {
        // A second manager in the scene removes its own GameObject and returns before touching
        // instance, so the first one stays active.
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of MapSceneManager");
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    private void Start()
    {
        // Background dimming is reset to zero as the map scene opens; the true argument is passed
        // through unchanged.
        DimmingCanvas.instance.AdjustBackgroundDimness(0, true);

        if (GlobalVariables.EnableZoomOnMap)
        {
            // Zoom is restored from preferences only when map zoom is enabled globally; otherwise
            // the camera keeps its scene default.
            UpdateMapZoomLevelBasedOnPreferences();
        }

        // Map setup is deferred to a coroutine so it never runs while SceneTransitionVisuals still
        // reports a change in progress.
        StartCoroutine(WaitForSceneLoad());
    }

    IEnumerator WaitForSceneLoad()
    {
        // One frame is skipped before polling, then the loop checks the transition flag every
        // frame; MapSceneStartActions runs exactly once, after the flag clears.
        yield return null;

        while (SceneTransitionVisuals.instance.SceneChangeOngoing)
        {
            yield return null;
        }

        MapSceneStartActions();
    }

    public void MapSceneStartActions()
    {
        bool playBossMusic = false;
        bool newMapJustLoaded = false;
        bool isOnLastMap = false;
        bool GameIsOver = false;
        bool RunJustStarted = false;

        // Actions to take when entering the scene we should continue on by creating the map.

        if (!SaveManager.instance.LoadingOngoing)
        {
            // Run-ending checks apply only outside save loading. The run is lost if losses exceed
            // the allowance, or any loss happens under NoLosses, or a unit was knocked out under
            // NoDeaths. Example: with LossesAllowedPerMap 2, three losses end the run and two do
            // not.
            if (ProgressManager.instance.FightsLostThisMap > GlobalVariables.LossesAllowedPerMap
                || (ProgressManager.instance.ActiveGloryLevelEffects.Contains(AdditionalGloryEffect.NoLosses) && ProgressManager.instance.FightsLostThisMap > 0)
                || (ProgressManager.instance.ActiveGloryLevelEffects.Contains(AdditionalGloryEffect.NoDeaths) && !ProgressManager.instance.PlayerUnitsHaveNotBeenKnockedOut))
            {
                // Game over!
                // Single loss or death ends the game
                ProgressManager.instance.LoseRun();
                // GameIsOver later suppresses map music, the autosave and the sponsor lines in
                // AfterActorsHaveBeenPositioned.
                GameIsOver = true;

            }
            else if (ProgressManager.instance.VisitedMapDots.Count > 0
                && ProgressManager.instance.VisitedMapDots[ProgressManager.instance.VisitedMapDots.Count - 1] == 1000)
            {
                // We completed the final boss fight
                // New map!

                if (ProgressManager.instance.CurrentTournamentLevel == ProgressManager.instance.NumberOfMapsThisRun)
                {
                    // This is the final map, and the final boss was just defeated!
                    // Win the game

                    ProgressManager.instance.WinRun();
                    // Winning requires that the last visited dot ID is 1000 (the ID this class
                    // treats as the boss node) and that the current level equals the run's map
                    // count.
                    GameIsOver = true;
                }
                else
                {
                    // Carry on

                    ProgressManager.instance.PlayerEnteredNewMap();
                    // Only set when the boss dot was the last visit and more maps remain; it is
                    // passed as CreateMap's first argument so the generator knows a new map was
                    // just entered.
                    newMapJustLoaded = true;
                }
            }
        }





        // Evaluated again after PlayerEnteredNewMap may have changed the level, so the value
        // reflects the map that is about to be built.
        if (ProgressManager.instance.CurrentTournamentLevel == ProgressManager.instance.NumberOfMapsThisRun)
        {
            isOnLastMap = true;
        }
        else
        {
            isOnLastMap = false;
        }

        // The map must exist before the rest of this method runs: SpawnedDots, StarterDot and
        // EndDot are read right after.
        MapGenerator.CreateMap(newMapJustLoaded, isOnLastMap, ProgressManager.instance.CurrentTournamentLevel);

        // The loss marker is visible whenever at least one fight on this map has been lost.
        if (ProgressManager.instance.FightsLostThisMap > 0)
        {
            LossIndicator.SetActive(true);
        }
        else
        {
            LossIndicator.SetActive(false);
        }

        // If it's the very first time loading the map, turn on the map legend if the player prefers it.

        if (PlayerLifetimeStats.instance.TotalGamesStarted == 1 
            && ProgressManager.instance.MapNodesVisited == 0)
        {
            // On the very first game, before any node is visited, the legend preference is forced
            // on so the legend opens regardless of earlier choices.
            PlayerPreferences.instance.LatestMapLegendToggle = true;
        }
        // ToggleMapLegendOnSilent only shows the window; it neither plays a sound nor writes the
        // preference back.
        if (PlayerPreferences.instance.LatestMapLegendToggle)
        {
            ToggleMapLegendOnSilent();
        }

        // Get current position and set it as the current dot
        // If visited nodes don't exist, it means we just started the game. Select the first available node automatically

        if (ProgressManager.instance.VisitedMapDots.Count == 0)
        {
            // Starting the game now

            CurrentDot = MapGenerator.StarterDot;
            // A fresh map grants one movement step, which sends execution into
            // CheckWhichDotsPlayerCanTravelTo below so the first row becomes selectable.
            ProgressManager.instance.MapMovementStepsLeft = 1;

            // Only the first map of a run counts as a run start; later maps also start with no
            // visited dots but do not open the start chest.
            if (ProgressManager.instance.CurrentTournamentLevel == 1)
            {
                RunJustStarted = true;
            }
        }
        else
        {
            // Find the current dot according to the visited nodes
            int currentDotID = ProgressManager.instance.VisitedMapDots[ProgressManager.instance.VisitedMapDots.Count - 1];

            // Linear search with no break, so if two dots shared an ID the later one in
            // SpawnedDots would win.
            foreach (MapDot dot in MapGenerator.SpawnedDots)
            {
                if (dot.DotID == currentDotID)
                {
                    CurrentDot = dot;
                }
            }

            // If no spawned dot matches the saved ID, the travelers are placed at EndDot instead
            // of leaving CurrentDot null.
            if (CurrentDot == null)
            {
                // For some mystery reason the correct dot was not found. Just go to the end of the map
                CurrentDot = MapGenerator.EndDot;
            }

            // The camera should be placed at the correct dot

            float XPos = 0;
            
            // The camera is centred horizontally at x 0 and vertically on the restored dot, at z
            // -10 so it sits in front of the map.
            Camera.main.transform.position = new Vector3(XPos, CurrentDot.transform.position.y, -10f);
        }

        // Needs CurrentDot, which every branch above has set by this point.
        TeleportMapTravelersToCurrentDot();
        // Camera travel is limited to 6 units past the first and last dots. Example: StarterDot at
        // y 0 and EndDot at y 50 gives limits 6 and 44.
        CameraController.instance.SetCameraYLimits(MapGenerator.StarterDot.transform.position.y + 6f, MapGenerator.EndDot.transform.position.y - 6f);

        // If the player has not used all their movement steps so far on this leg of the journey, let them keep moving.
        // Otherwise, reveal the paths ahead.

        if (ProgressManager.instance.MapMovementStepsLeft == 0)
        {
            // With no steps left the player has to deal with the current node, so only that dot is
            // made selectable and no paths ahead open.
            CurrentDot.AdjustSelectability(true);
        }
        else
        {
            // Show highlight to the paths ahead
            CheckWhichDotsPlayerCanTravelTo();
        }

        // This last part is done after a delay that lets the traveler move to the current position

        if (!GameIsOver)
        {
            // Play music
            if (playBossMusic)
            {
                // playBossMusic starts as false and is not reassigned in this method, so the
                // regular map track branch below is the one taken.
                AudioManager.instance.PlayMusicWithDelay("Map_BeforeFinalBoss", 0.01f);
            }
            else
            {
                // Moving the music out of background mode is skipped while a save is loading; the
                // map track is requested either way.
                if (!SaveManager.instance.LoadingOngoing)
                {
                    AudioManager.instance.ToggleMusicToBackground(false, false);
                }
                AudioManager.instance.PlayMusicWithDelay("Map", 0.01f);
            }
        }

        // The flags are handed over because the follow-up work runs a frame later, after the
        // travelers and camera have been placed.
        StartCoroutine(AfterActorsHaveBeenPositioned(RunJustStarted, GameIsOver));
    }

    IEnumerator AfterActorsHaveBeenPositioned(bool RunJustStarted, bool GameIsOver)
    {
        // Waiting one frame lets the positioning done in MapSceneStartActions take effect before
        // the team visuals and popups appear.
        yield return null;

        PlayerProgressUI.instance.FadeInInventoryOpenButton();

        // Refreshes which traveler slots are shown and with which characters, using the current
        // ProgressManager team.
        UpdateTravelingTeamVisualization();

        // A new run opens the start chest instead of autosaving; a lost or won run and a save load
        // get neither the autosave nor sponsor comments.
        if (RunJustStarted)
        {
            // Open the big new run chest

            ProgressManager.instance.ShowGameStartChestIfViable();
        }
        else if (!GameIsOver && !SaveManager.instance.LoadingOngoing)
        {
            // Autosave progress

            SaveManager.instance.SaveGame();

            // Outcome codes as handled here: 1 leads to the win comment, 2 to the loss comment, 3
            // to the tie comment; any other value says nothing.
            int FightResult = ProgressManager.instance.LastFightOutcome;

            if (FightResult == 1)
            {
                // Sponsor thoughts about the victory

                if (ProgressManager.instance.FightsWon > 1)
                {
                    if (PlayerLifetimeStats.instance.TotalGamesStarted == 1 && ProgressManager.instance.FightsWon == 2)
                    {
                        GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.Newcomer, 2, 1f, 1f);
                    }
                    else
                    {
                        GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.FightWin, -1, 0.125f, 1f);
                    }
                }
            }
            else if (FightResult == 2)
            {
                GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.FightLost, -1, 0.5f, 1f);
            }
            else if (FightResult == 3)
            {
                GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.FightTie, -1, 1f, 1f);
            }
        }
    }

    public bool IsItTimeToPlayPreparationMusicForFinalBoss(MapDot DotWeAreAt)
    {
        // True on the last map once the dot is within StartFinalBossMapMusicWithinDistanceOfBoss
        // rows of the end. Example: 10 rows and a distance of 3 qualify rows 7 and above.
        if (MapGenerator.LastMap && DotWeAreAt.RowIndex >= MapGenerator.DotRows.Count - GlobalVariables.StartFinalBossMapMusicWithinDistanceOfBoss)
        {
            // Skipped when the pre-boss clip is already loaded, so moving between late rows does
            // not restart it.
            if (AudioManager.instance.MusicPlayer.clip != AudioManager.instance.MapMusicBeforeFinalBoss)
            {
                return true;
            }
        }
        return false;
    }

    public void ScrollMapFromTopToBottom(float duration)
    {
        // This function is triggered after transition to map scene if the game is just starting

        Sequence mapScroll = DOTween.Sequence();
        // Stored so OnDisable can kill the tween if the scene goes away mid-scroll.
        ActiveSequence = mapScroll;

        mapScroll.SetEase(Ease.InOutCubic);

        // The camera jumps straight to the EndDot position before the tween starts, so the scroll
        // always runs from the map's far end.
        CameraController.instance.transform.position = new Vector3(MapGenerator.EndDot.transform.position.x, MapGenerator.EndDot.transform.position.y, Camera.main.transform.position.z);

        mapScroll.AppendInterval(0.1f);
        // Ends 6 units above the starter dot, matching the camera limit set in
        // MapSceneStartActions, over the given duration after a 0.1 s pause.
        mapScroll.Append(Camera.main.transform.DOMove(new Vector3(MapGenerator.StarterDot.transform.position.x, MapGenerator.StarterDot.transform.position.y + 6f, Camera.main.transform.position.z), duration));

        mapScroll.OnStart(() =>
        {
            CameraController.instance.ToggleScrollingEnabled(false);
        });

        mapScroll.OnComplete(() =>
        {
            CameraController.instance.ToggleScrollingEnabled(true);
        });

        // Runs when the tween is killed, including the early kill from OnDisable, so manual
        // scrolling is switched back on even if the scroll never completes.
        mapScroll.OnKill(() =>
        {
            CameraController.instance.ToggleScrollingEnabled(true);
            ActiveSequence = null;
        });
    }

    public float GetCurrentProgressionPercentageOnMap()
    {
        // Current row divided by the end dot's row minus one, clamped to 0 to 1. Example: EndDot
        // row 11, current row 5 gives 5/10 = 0.5; row 10 and above give 1. CurrentDot must be set.
        return Mathf.Clamp((float)CurrentDot.RowIndex / (float)(MapGenerator.EndDot.RowIndex - 1), 0f, 1f);
    }

    public void CheckWhichDotsPlayerCanTravelTo()
    {
        // Clearing first unselects the dots reachable from the previous position, so only exits of
        // the current dot stay selectable.
        ClearDotSelectableStatuses();

        foreach ((MapDot Dot, LineRenderer Line) in CurrentDot.ThisDotLeadsTo)
        {
            DotsPlayerCanTravelTo.Add(Dot);
        }

        foreach (MapDot dot in DotsPlayerCanTravelTo)
        {
            dot.AdjustSelectability(true);
        }
    }

    public void ClearDotSelectableStatuses()
    {
        foreach (MapDot dot in DotsPlayerCanTravelTo)
        {
            dot.AdjustSelectability(false);
        }
        DotsPlayerCanTravelTo.Clear();
    }

    /// <summary>
    /// Moves the shared particle system onto the node, copies the node's scale, and emits a single
    /// particle there.
    /// </summary>
    public void ShowSelectionParticlesOnNode(MapDot Node)
    {
        MapParticleSystem.transform.position = Node.transform.position;
        MapParticleSystem.transform.localScale = Node.transform.localScale;
        MapParticleSystem.Emit(1);
    }

    /// <summary>
    /// Fills the four traveler slots in order from the active team, skipping null team entries.
    /// Example: team [A, null, B, null] shows A in slot 0 and B in slot 1 and hides slots 2 and 3.
    /// </summary>
    public void UpdateTravelingTeamVisualization()
    {
        int indexA = 0;
        int indexB = 0;
        // The roster block below runs only when this is true, and it is set to false here.
        bool lookAtRostersToo = false;

        // Look for any remaining player team members and update their unit in map scene

        for (int i = 0; i < 4; i++)
        {
            bool isThisUnitSet = false;

            // Check the player's active team first

            for (int ii = indexA; ii < ProgressManager.instance.PlayerTeam.Length; ii++)
            {
                // indexA is advanced before the null check, so a unit placed in one slot is never
                // placed again when the next slot resumes the scan.
                indexA += 1;

                if (ProgressManager.instance.PlayerTeam[ii] == null)
                {
                    // No more player units
                    continue;
                }
                else
                {
                    UpdateTraveler(i, ProgressManager.instance.PlayerTeam[ii]);
                    isThisUnitSet = true;
                    break;
                }
            }

            // Check the reserve rosters if necessary

            if (!isThisUnitSet && lookAtRostersToo)
            {
                for (int ii = indexB; ii < ProgressManager.instance.PlayerRoster.Length; ii++)
                {
                    indexB += 1;
                    if (ProgressManager.instance.PlayerRoster[ii] == null)
                    {
                        // No more units in the roster
                        continue;
                    }
                    else
                    {
                        // Unit was found in roster
                        UpdateTraveler(i, ProgressManager.instance.PlayerRoster[ii]);
                        isThisUnitSet = true;
                        break;
                    }

                }
            }

            // If this is not a unit, set unit to empty and stop looking

            if (!isThisUnitSet)
            {
                // Neither the team nor (when enabled) the roster had a unit left for this slot, so
                // it is hidden.
                UpdateTraveler(i, null);
            }
        }



    }

    private void UpdateTraveler(int index, Character c)
    {
        MapTravelingUnit unit = MapTravelingTeam[index];

        // The animation restarts from time 0 on every update, also for slots that are about to be
        // hidden.
        unit.UnitAnimator.Play("UnitAnimation", -1, 0f);

        if (c == null)
        {
            // A null character disables both the animator and the image; the slot's GameObject
            // stays in the array and still receives movement.
            unit.UnitAnimator.enabled = false;
            unit.UnitImage.enabled = false;
            return;
        }

        // Apply color customization
        CharacterColorCustomizer.instance.AdjustColor(unit.UnitImage.material, c);

        // The color is applied to the image's material and the race selects the animation through
        // the RaceID animator parameter before the slot is shown.
        unit.UnitAnimator.SetInteger("RaceID", c.Race);
        unit.UnitAnimator.enabled = true;
        unit.UnitImage.enabled = true;
    }
    /// <summary>
    /// A traveler counts as present only if its image is enabled, which UpdateTraveler controls.
    /// </summary>
    private bool IsTravelingTeamEmpty()
    {
        foreach (MapTravelingUnit unit in MapTravelingTeam)
        {
            if (unit.UnitImage.enabled == true)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Counts traveler slots whose image is enabled, the same visibility test IsTravelingTeamEmpty
    /// uses.
    /// </summary>
    private int HowManyTravelersAreThere()
    {
        int TravelerCount = 0;

        foreach (MapTravelingUnit unit in MapTravelingTeam)
        {
            if (unit.UnitImage.enabled == true)
            {
                TravelerCount += 1;
            }
        }

        return TravelerCount;
    }


    /// <summary>
    /// Diagnostic: picks the left, up or right line from the current dot to the given dot and logs
    /// every line point lying within 0.01 of either end.
    /// </summary>
    public void DebugTestMoveOneUnitOnLine(MapDot dot)
    {

        // Find the line we need to examine

        LineRenderer triggerLine = null;

        if (CurrentDot.ConnectedDotLeft == dot)
        {
            triggerLine = CurrentDot.LineGoingLeft;

        }
        else if (CurrentDot.ConnectedDotUp == dot)
        {
            triggerLine = CurrentDot.LineGoingUp;

        }
        else if (CurrentDot.ConnectedDotRight == dot)
        {
            triggerLine = CurrentDot.LineGoingRight;

        }

        // Positions are copied into an array sized by positionCount, the pattern
        // LineRenderer.GetPositions expects.
        Vector3[] LinePositions = new Vector3[triggerLine.positionCount];
        triggerLine.GetPositions(LinePositions);

        foreach (Vector3 pos in LinePositions)
        {
            float distanceFromStart = Vector2.Distance(CurrentDot.transform.position, pos);
            float distanceFromEnd = Vector2.Distance(dot.transform.position, pos);

            if (distanceFromEnd < 0.01f)
            {
                Debug.Log("Target pos found " + pos + " " + distanceFromStart + " - " + distanceFromEnd);
            }


            if (distanceFromStart < 0.01f)
            {
                Debug.Log("Current pos found " + pos + " " + distanceFromStart + " - " + distanceFromEnd);
            }

        }

    }
    /// <summary>
    /// Walks a unit point by point along the line; t grows by ten times the frame time, so each
    /// segment takes roughly 0.1 s whatever its length.
    /// </summary>
    IEnumerator DebugMoveUnit(MapTravelingUnit unit, Vector3[] LinePositions)
    {
        for (int i = 0; i < LinePositions.Length - 1; i++)
        {
            Vector3 Start = LinePositions[i];
            Vector3 End = LinePositions[i + 1];
            float t = 0f;
            while (t <= 1f)
            {
                unit.transform.position = Vector3.Lerp(Start, End, t);
                yield return null;
                t += Time.deltaTime * 10;
            }
        }
    }

    private void SetTravelerSortingLayerBasedOnPosition(MapTravelingUnit unit)
    {
        // Lower units draw in front: y 2.5 gives order 9750, y -1 gives 10100. The factor 100
        // keeps a 0.01 height difference distinct.
        unit.UnitImage.sortingOrder = 10000 - Mathf.RoundToInt(unit.transform.position.y * 100f);
    }

    public void MoveToThisDot(MapDot dot)
    {
        if (DebugTravelingModeOn)
        {
            // Debug traveling mode bypasses steps, music, the walk and arrival handling, and then
            // switches itself off.
            DEBUGTOOLS1.instance.DebugTeleportToDot(dot);
            ToggleDebugTravelingMode();
            return;
        }

        if (PlayerLifetimeStats.instance.TotalGamesStarted == 1 && dot.RowIndex == 0)
        {
            GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.Newcomer, 1, 1f, 0.5f);
        }


        if (ProgressManager.instance.IsThisFinalBossFight(dot))
        {
            GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.FinalBoss, -1, 1f, 0.5f);
        }

        // The visit is recorded and selectable dots are cleared before the steps check, so with no
        // steps left the dot is still logged but nothing moves.
        dot.Visited = true;
        ProgressManager.instance.VisitedMapDots.Add(dot.DotID);

        ClearDotSelectableStatuses();



        if (ProgressManager.instance.MapMovementStepsLeft <= 0)
        {
            return;
        }


        // Only fight dots use up a step. After a shop, event or treasure dot steps remain, and
        // AfterActorsHaveMoved opens the next paths again.
        if (dot.DotType == MapDotType.Fight || dot.DotType == MapDotType.EliteFight || dot.DotType == MapDotType.BossFight)
        {
            // This destination will lock the player's movement
            ProgressManager.instance.MapMovementStepsLeft--;
        }

        // Play final boss preparation song

        if (IsItTimeToPlayPreparationMusicForFinalBoss(dot))
        {
            // Music fades over 2 s and a separate 2 s sequence then starts the pre-boss track, so
            // the new track begins once the fade is done.
            AudioManager.instance.FadeMusic(0, 2f);

            Sequence musicFinalPart = DOTween.Sequence();
            musicFinalPart.AppendInterval(2f);
            musicFinalPart.OnComplete(() =>
            {
                AudioManager.instance.PlayMusic("Map_BeforeFinalBoss");
            });
        }

        // Sound effect

        AudioManager.instance.PlayEffect("MapNode_MoveTo", 1);

        // The line to follow is taken from the current dot's outgoing connections; if several
        // entries matched, the last would be used.
        LineRenderer triggerLine = null;

        // Calculate how to move unit(s)

        foreach ((MapDot Dot, LineRenderer Line) in CurrentDot.ThisDotLeadsTo)
        {
            if (Dot == dot)
            {
                triggerLine = Line;
            }
        }

        Vector3[] LinePositions = new Vector3[triggerLine.positionCount];
        triggerLine.GetPositions(LinePositions);

        List<Vector3> TravelerDestinations = new List<Vector3>();

        // Points are collected starting at the first one within 0.01 of the current dot, up to and
        // including the first one within 0.01 of the target dot.
        bool SwitchPositionOn = false;

        foreach (Vector3 pos in LinePositions)
        {
            if (!SwitchPositionOn && Vector2.Distance(CurrentDot.transform.position, pos) < 0.01f)
            {
                SwitchPositionOn = true;
            }

            if (SwitchPositionOn)
            {
                TravelerDestinations.Add(pos);

                if (Vector2.Distance(dot.transform.position, pos) < 0.01f)
                {
                    break;
                }
            }
        }

        // Cleared for the duration of the walk; AfterActorsHaveMoved restores it to the
        // destination.
        CurrentDot = null;

        float AddedDelay = 0;

        // Send travelers to destination, in order

        // Check if even one is there to travel

        int travelerCount = 0;
        // Counts non-null slots, so hidden travelers are included and the last slot in the array
        // ends up as the one flagged LastTraveler.
        foreach (MapTravelingUnit unit in MapTravelingTeam)
        {
            if (unit != null)
            {
                travelerCount += 1;
            }
        }


        int count = 0;
        foreach (MapTravelingUnit unit in MapTravelingTeam)
        {
            count += 1;

            if (unit == null) { continue; }

            // Each traveler gets the same path; the flag is true only for the last non-null slot,
            // whose arrival triggers the arrival handling.
            StartCoroutine(MoveTraveler(unit, TravelerDestinations, AddedDelay, count == travelerCount, dot));

            // Start delays become 0, 0.22, 0.33 and 0.44 s for the four slots, so the team leaves
            // in a short trail.
            if (count == 1)
            {
                AddedDelay += 0.22f;
            }
            else
            {
                AddedDelay += 0.11f;
            }
        }

        //  Move camera to location

        Vector3 currentValue = Camera.main.transform.position;

        // The camera aims 4 units above the path's last point and keeps its current x.
        Vector3 GoalValue = new Vector3(currentValue.x, TravelerDestinations[TravelerDestinations.Count - 1].y + 4f, currentValue.z);
        // The distance from slot 0 to the target is passed along with the goal and the value 1.
        float Distance = Vector2.Distance(MapTravelingTeam[0].transform.position, dot.transform.position);
        CameraController.instance.CameraShouldBeHere(GoalValue, 1f, Distance);

        // Update map travelers

        if (travelerCount == 0)
        {
            // With no traveler coroutine there is no last arrival, so the arrival step is started
            // directly.
            StartCoroutine(AfterActorsHaveMoved(dot));
        }
    }

    /// <summary>
    /// Moves one traveler in three phases: straight to path point 3, then point by point up to
    /// point Count-4, then straight to the last point plus a slot offset. Example: 12 points go to
    /// P3, through P4 to P8, then to P11.
    /// </summary>
    IEnumerator MoveTraveler(MapTravelingUnit unit, List<Vector3> Positions, float Delay, bool LastTraveler, MapDot dot)
    {
        // The slot index is looked up so the final offset matches the same spread used in
        // TeleportMapTravelersToCurrentDot.
        int UnitIndex = Array.IndexOf(MapTravelingTeam, unit);

        // Delay is added based on the move index, so each unit has moved the same amount

        WaitForSeconds SpacingDelay = new WaitForSeconds(Delay);
        // Waits out this traveler's stagger delay before any movement or sound.
        yield return SpacingDelay;

        // Play sound

        Coroutine SoundCoroutine = null;
        if (unit.UnitImage.enabled == true)
        {
            // Footsteps loop only for visible travelers and start a quarter of the delay later.
            // Example: delay 0.22 gives 0.055 s. The first traveler, with delay 0, starts at once.
            SoundCoroutine = StartCoroutine(TravelSound(Delay * 1.25f - Delay));
        }

        // Move the traveler to the destination from their current position

        int Index = 3;
        int ReverseIndex = 3;

        Vector3 CurrentPos = unit.transform.position;
        Vector3 GoalPos = Positions[Index];

        float Speed = GlobalVariables.MapMovementSpeed;
        float Distance = Vector2.Distance(CurrentPos, GoalPos);

        unit.ToggleMovingAnimation(1);

        // The step is frame time times Speed over Distance, so movement runs at Speed units per
        // second. Example: Speed 4 over 2 units takes about 0.5 s.
        for (float i = 0; i <= 1f; i += Time.deltaTime * Speed / Distance)
        {
            unit.transform.position = Vector3.Lerp(CurrentPos, GoalPos, i);

            yield return null;
        }

        float MovementMultiplier = 1f;

        // The bound Count-1-ReverseIndex keeps the last three points for the final phase, which
        // replaces them with a straight, offset approach.
        for (int ii = Index; ii < Positions.Count - 1 - ReverseIndex; ii++)
        {
            Vector3 Start = Positions[ii];
            Vector3 End = Positions[ii + 1];

            Distance = Vector2.Distance(Start, End);

            for (float i = 0; i <= 1f; i += Time.deltaTime * MovementMultiplier * Speed / Distance)
            {
                unit.transform.position = Vector3.Lerp(Start, End, i);
                yield return null;
            }
        }

        // Used as a scale for the final spread: slots 0 and 1 end 0.4 left and right, slots 2 and
        // 3 end 1.2 left and right, the same offsets as TeleportMapTravelersToCurrentDot.
        float BoostedSpeed = 0.8f;

        CurrentPos = unit.transform.position;
        GoalPos = Positions[Positions.Count - 1];

        // Set end position for traveler, so they are more spread out on the last node
        if (UnitIndex == 0)
        {
            GoalPos += (Vector3.left * BoostedSpeed * 0.5f);
        }
        else if (UnitIndex == 1)
        {
            GoalPos += (Vector3.right * BoostedSpeed * 0.5f);
        }
        else if (UnitIndex == 2)
        {
            GoalPos += ((Vector3.left * BoostedSpeed * 1.5f));
        }
        else if (UnitIndex == 3)
        {
            GoalPos += ((Vector3.right * BoostedSpeed * 1.5f));
        }

        // Adds a random vertical shift between -0.5 and 0.5 so the group does not line up on one
        // row.
        GoalPos += (UnityEngine.Random.Range(-0.5f, 0.5f) * Vector3.up);

        Distance = Vector2.Distance(CurrentPos, GoalPos);

        for (float i = 0; i <= 1f; i += Time.deltaTime * Speed / Distance)
        {
            unit.transform.position = Vector3.Lerp(CurrentPos, GoalPos, i);
            yield return null;
        }

        unit.ToggleMovingAnimation(0);

        // Stops this traveler's footstep loop and plays one closing step.
        if (SoundCoroutine != null)
        {
            StopCoroutine(SoundCoroutine);
            AudioManager.instance.PlayEffect("Footsteps_Map", 1);
        }


        // If this was the last traveling unit, start the next step of the map

        if (LastTraveler)
        {
            // Arrival handling runs once, from the traveler flagged last; the others just stop.
            StartCoroutine(AfterActorsHaveMoved(dot));
        }



    }


    /// <summary>
    /// True if any outgoing connection of CurrentDot points at dot ID 1000, the boss ID used
    /// elsewhere in this class.
    /// </summary>
    private bool DoesCurrentDotLeadToBossNode()
    {
        // Return true if the node we are at leads to a boss node

        foreach ((MapDot Dot, LineRenderer Line) in CurrentDot.ThisDotLeadsTo)
        {
            if (Dot.DotID == 1000)
            {
                return true;
            }
        }
        return false;
    }

    IEnumerator TravelSound(float startdelay)
    {
        yield return new WaitForSeconds(startdelay);

        // Loops until stopped from MoveTraveler, one footstep sound every 0.75 s after the initial
        // delay.
        while (true)
        {
            AudioManager.instance.PlayEffect("Footsteps_Map", 1);
            yield return new WaitForSeconds(0.75f);
        }
    }

    IEnumerator AfterActorsHaveMoved(MapDot dot)
    {

        // Waits a frame, then until the camera travel started in MoveToThisDot finishes, so the
        // node opens with the camera in place.
        yield return null;

        while (CameraController.instance.CameraTravelOnGoing)
        {
            yield return null;
        }

        // In demo mode, reaching the configured row ends the demo here, before CurrentDot is set
        // or the node is opened.
        if (GlobalVariables.DemoMode
            && GlobalVariables.DemoEndsAtRow == dot.RowIndex)
        {
            // The demo is over! Perform demo promo actions.

            ProgressManager.instance.Demo_ReturnToMainMenuPromo();

            yield break;
        }

        // CurrentDot is set again before anything else reads it; InitializeDot's shop branch
        // depends on it.
        CurrentDot = dot; // This is the current dot now!
        ProgressManager.instance.OnMapMovementActions();

        ProgressManager.instance.CurrentMapNodeType = CurrentDot.DotType;

        // Sets up the node's content (fight, event, treasure or shop) before the save, so the
        // prepared state is what gets saved.
        InitializeDot(dot);

        // Save game on map dot visit

        SaveManager.instance.SaveGame();

        // autostart!

        if (GlobalVariables.DebugSkipFights)
        {
            // Skipping fights adds a step, so the next paths open even after a fight dot.
            ProgressManager.instance.MapMovementStepsLeft += 1;
        }

        // Remaining steps mean this node does not stop the player, so the next dots are offered
        // after 0.3 s.
        if (ProgressManager.instance.MapMovementStepsLeft > 0)
        {
            StartCoroutine(ChangeFightOutcomeShowAfterDelay(0.3f));
        }

    }

    /// <summary>
    /// Returns 0 to N-1 for the N non-royalty maps, or 100 plus an offset for royalty maps.
    /// Example: 5 plain and 3 royalty maps, roll 6 gives 100 + 1 = 101.
    /// </summary>
    public int GetRandomNormalMap()
    {
        // Picks one from our map list, either available from the beginning, or with royalty only.

        int ListMax = GlobalMapDatabase.instance.NormalMaps_NoRoyalty.Count + GlobalMapDatabase.instance.NormalMaps_Royalty.Count;
        int RandomIndex = UnityEngine.Random.Range(0, ListMax);

        if (RandomIndex >= GlobalMapDatabase.instance.NormalMaps_NoRoyalty.Count)
        {
            // The royalty map was picked
            return 100 + (RandomIndex - GlobalMapDatabase.instance.NormalMaps_NoRoyalty.Count);
        }
        return RandomIndex;
    }

    /// <summary>
    /// Boss maps come only from the royalty list; with PreventPitsInBossFights on, it rerolls until
    /// DoesMapHavePit reports no pit.
    /// </summary>
    public int GetRandomMapForBossFight()
    {
        // The bosses can't have pits

        int mapID = 100;
        do
        {
            mapID = 100 + UnityEngine.Random.Range(0, GlobalMapDatabase.instance.NormalMaps_Royalty.Count);

        } while (GlobalVariables.PreventPitsInBossFights && DoesMapHavePit(mapID));
        return mapID;
    }

    /// <summary>
    /// The ID range picks the list: 10000 and up are specified maps, 1000 and up special maps, 100
    /// and up royalty maps, 0 and up plain maps. Example: 1003 reads SpecialMaps[3]. Negative IDs
    /// return false.
    /// </summary>
    public bool DoesMapHavePit(int ID)
    {
        if (ID >= 10000)
        {
            // Specified/themed maps
            return GlobalMapDatabase.instance.SpecifiedMaps[ID - 10000].ContainsPit;
        }
        else if (ID >= 1000)
        {
            // Special maps (boss maps for example)
            return GlobalMapDatabase.instance.SpecialMaps[ID - 1000].ContainsPit;
        }
        else if (ID >= 100)
        {
            // The Royalty maps
            return GlobalMapDatabase.instance.NormalMaps_Royalty[ID - 100].ContainsPit;
        }
        else if (ID >= 0)
        {
            // The originals
            return GlobalMapDatabase.instance.NormalMaps_NoRoyalty[ID].ContainsPit;
        }
        return false;
    }

    /// <summary>
    /// Places every slot at CurrentDot with no animation: slots 0 and 1 sit 0.4 left and right,
    /// slots 2 and 3 sit 1.2 left and right, each with a random vertical shift of up to 0.5.
    /// CurrentDot must be set.
    /// </summary>
    public void TeleportMapTravelersToCurrentDot()
    {
        // This takes place when ENTERING the room. We don't want to see the transitioning

        int ii = 0;

        foreach (MapTravelingUnit unit in MapTravelingTeam)
        {
            Vector3 newpos = CurrentDot.transform.position;

            if (ii == 0) { newpos += (Vector3.left * 0.4f); }
            else if (ii == 1) { newpos += (Vector3.right * 0.4f); }
            else if (ii == 2) { newpos += ((Vector3.left * 1.2f)); }
            else if (ii == 3) { newpos += ((Vector3.right * 1.2f)); }

            newpos += (UnityEngine.Random.Range(-0.5f, 0.5f) * Vector3.up);

            unit.transform.position = newpos;
            ii += 1;
        }
    }

    /// <summary>
    /// Reopens a node the player is standing on. Fight dots show the battle preview only when no
    /// steps remain, shop dots reopen the shop, and the other types do nothing.
    /// </summary>
    public void OpenThisDot(MapDot dot)
    {

        // Open relevant windows

        switch (dot.DotType)
        {
            case MapDotType.None:
                break;

            case MapDotType.Fight:

                if (ProgressManager.instance.MapMovementStepsLeft == 0)
                {
                    BattlePreviewManager.instance.ToggleMainBattlePreview();
                }

                break;

            case MapDotType.EliteFight:
                if (ProgressManager.instance.MapMovementStepsLeft == 0)
                {
                    BattlePreviewManager.instance.ToggleMainBattlePreview();
                }

                break;
            case MapDotType.BossFight:
                if (ProgressManager.instance.MapMovementStepsLeft == 0)
                {
                    BattlePreviewManager.instance.ToggleMainBattlePreview();
                }

                break;
            case MapDotType.Shop:

                ShopManager.instance.OpenShop();

                break;
            case MapDotType.EquipmentShop:
            case MapDotType.RecruitShop:
            case MapDotType.MagicShop:
                break;
            case MapDotType.Event:
                break;

            case MapDotType.Treasure:
                break;
        }


    }


    public void PauseButtonWasClicked()
    {
        PauseMenu.instance.TogglePauseMenu();
    }

    public void ToggleMapLegend()
    {
        // The preference is written from the window's new state, so the next scene load restores
        // whatever the player left.
        LegendWindow.SetActive(!LegendWindow.activeSelf);
        PlayerPreferences.instance.LatestMapLegendToggle = LegendWindow.activeSelf;

        if (LegendWindow.activeSelf)
        {
            AudioManager.instance.PlayEffect("UI_Click");
        }
        else
        {
            AudioManager.instance.PlayEffect("UI_Back");
        }

    }
    /// <summary>
    /// Shows the legend without a sound and without touching the preference; used when restoring
    /// the saved choice.
    /// </summary>
    public void ToggleMapLegendOnSilent()
    {
        LegendWindow.SetActive(true);

    }

    private void UpdateMapZoomLevelBasedOnPreferences()
    {
        CameraController.instance.AdjustCameraZoomLevel(PlayerPreferences.instance.LatestMapZoomLevel);
        UpdateZoomButtons();
    }

    public void ZoomCloser()
    {
        // Orthographic size is the zoom measure: at or below the minimum no further zoom-in is
        // allowed, and false is passed to CameraController to move closer.
        if (Camera.main.orthographicSize <= GlobalVariables.MapSceneCameraZoomMinLimit)
        {
            return;
        }
        CameraController.instance.AdjustCameraZoomLevel(false);
        AudioManager.instance.PlayEffect("UI_Click");
        UpdateZoomButtons();
    }

    public void ZoomFurther()
    {
        // At or above the maximum size zooming out stops; true is passed to CameraController to
        // move further.
        if (Camera.main.orthographicSize >= GlobalVariables.MapSceneCameraZoomMaxLimit)
        {
            return;
        }
        CameraController.instance.AdjustCameraZoomLevel(true);
        AudioManager.instance.PlayEffect("UI_Click");
        UpdateZoomButtons();
    }

    /// <summary>
    /// Each button is disabled at its limit, so ZoomCloser and ZoomFurther leave the buttons
    /// matching the new zoom after every change.
    /// </summary>
    public void UpdateZoomButtons()
    {
        if (Camera.main.orthographicSize >= GlobalVariables.MapSceneCameraZoomMaxLimit)
        {
            ZoomButtonMinus.interactable = false;
        }
        else
        {
            ZoomButtonMinus.interactable = true;
        }

        if (Camera.main.orthographicSize <= GlobalVariables.MapSceneCameraZoomMinLimit)
        {
            ZoomButtonPlus.interactable = false;
        }
        else
        {
            ZoomButtonPlus.interactable = true;
        }
    }

    public void DebugSave()
    {
        SaveManager.instance.SaveGame();
    }

    public void DebugLoad()
    {
        SaveManager.instance.LoadGame(true);
    }

    public void DebugBarrelsInNextMap()
    {
        // This will be checked after fight
        ProgressManager.instance.CurrentFightObjectScenario = ObjectStartupScenario.OnlyBarrels;
        ProgressManager.instance.ObjectStartupSeverityMultiplier = 0.4f;
    }

    public void DebugTornadoesInNextMap()
    {
        // Replaces any queued special rules with tornado spawning alone.
        ProgressManager.instance.CurrentFightSpecialRules.Clear();
        ProgressManager.instance.CurrentFightSpecialRules.Add(SpecialRule.SpawnTornadoesAtStart);
    }

    public void DebugReloadScene()
    {
        // Empties every team slot first, so the four new characters go through AddToTeamOrRoster
        // into a cleared team.
        for (int i = 0; i < ProgressManager.instance.PlayerTeam.Length; i++)
        {
            ProgressManager.instance.PlayerTeam[i] = null;
        }

        for (int i = 0; i < 4; i++)
        {
            // Each replacement is a random character with four random skills on team 0; the
            // visuals are refreshed afterwards.
            Character character = GlobalCharacterData.instance.GetRandomInstantiatedCharacter(0.5f);
            character.InitializeCharacter();
            character.Team = 0;

            character.Skills.Add(GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill());
            character.Skills.Add(GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill());
            character.Skills.Add(GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill());
            character.Skills.Add(GlobalSkillList.instance.GetCompletelyRandomInstantiatedSkill());
            ProgressManager.instance.AddToTeamOrRoster(character);
        }

        UpdateTravelingTeamVisualization();
    }

    public void ToggleDebugTravelingMode()
    {
        DebugTravelingModeOn = !DebugTravelingModeOn;

        if (DebugTravelingModeOn == true)
        {
            // Turning the mode on grants one step so a dot can be chosen; all spawned dots then
            // follow the mode's selectability.
            ProgressManager.instance.MapMovementStepsLeft = 1;
        }

        foreach (MapDot dot in MapGenerator.SpawnedDots)
        {
            dot.AdjustSelectability(DebugTravelingModeOn);
        }
    }

    public void DebugActivateSkillDropdown()
    {
        // Fills the dropdown with every skill name in AllSkills order, flips its visibility and
        // opens its list a frame later; any exception is only logged.
        try
        {
            DebugSkillSelection.ClearOptions();
            List<TMP_Dropdown.OptionData> data = new List<TMP_Dropdown.OptionData>();
            foreach (Skill sk in GlobalSkillList.instance.AllSkills)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(sk.GetTranslatedName());
                data.Add(option);
            }
            DebugSkillSelection.AddOptions(data);
            DebugSkillSelection.gameObject.SetActive(!DebugSkillSelection.gameObject.activeSelf);
            StartCoroutine(RefreshSkillDropdown());
        }
        catch
        {
            Debug.Log("skilllist error");
        }
    }
    IEnumerator RefreshSkillDropdown()
    {
        // Show is called a frame after the options and visibility change, so the dropdown is
        // active when its list opens.
        yield return null;
        DebugSkillSelection.Show();
    }

    /// <summary>
    /// orderid is a position in AllSkills, the same order the dropdown was filled in; an index past
    /// the end leaves SkillToLearn null and nothing happens.
    /// </summary>
    public void DebugLearnSkill(int orderid)
    {
        int ii = 0;

        Skill SkillToLearn = null;
        foreach (Skill sk in GlobalSkillList.instance.AllSkills)
        {
            if (ii == orderid)
            {
                SkillToLearn = sk;
                break;
            }
            ii += 1;
        }

        if (SkillToLearn == null)
        {
            return;
        }

        foreach (Character c in ProgressManager.instance.PlayerTeam)
        {
            if (c == null) { continue; }
            // A unit already holding four skills loses its first one before learning the new
            // skill.
            if (c.Skills.Count == 4)
            {
                // Remove 1st skill
                c.Skills.RemoveAt(0);
            }
            c.TryToLearnThisSkill(SkillToLearn, true);
        }

        DebugSkillSelection.gameObject.SetActive(!DebugSkillSelection.gameObject.activeSelf);
    }

    /// <summary>
    /// Same pattern as the skill dropdown, built from GlobalPerkDatabase's AllPerks in list order.
    /// </summary>
    public void DebugActivatePerkDropdown()
    {
        try
        {
            DebugPerkSelection.ClearOptions();
            List<TMP_Dropdown.OptionData> data = new List<TMP_Dropdown.OptionData>();
            foreach (Perk pe in GlobalPerkDatabase.instance.AllPerks)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(pe.GetTranslatedName());
                data.Add(option);
            }
            DebugPerkSelection.AddOptions(data);
            DebugPerkSelection.gameObject.SetActive(!DebugPerkSelection.gameObject.activeSelf);
            StartCoroutine(RefreshPerkDropdown());
        }
        catch
        {
            Debug.Log("perklist error");
        }
    }
    /// <summary>
    /// Opens the perk list one frame after it was filled and shown.
    /// </summary>
    IEnumerator RefreshPerkDropdown()
    {
        yield return null;
        DebugPerkSelection.Show();
    }

    public void DebugLearnPerk(int orderid)
    {
        int ii = 0;

        Perk perk = null;
        foreach (Perk pe in GlobalPerkDatabase.instance.AllPerks)
        {
            if (ii == orderid)
            {
                perk = pe;
                break;
            }
            ii += 1;
        }

        if (perk == null)
        {
            return;
        }

        foreach (Character c in ProgressManager.instance.PlayerTeam)
        {
            if (c == null) { continue; }
            // Perks are capped at three here: the oldest one is removed before the new perk is
            // gained.
            if (c.Perks.Count == 3)
            {
                // Remove 1st perk
                c.Perks.RemoveAt(0);
            }
            c.GainPerk(perk);
        }

        DebugPerkSelection.gameObject.SetActive(!DebugPerkSelection.gameObject.activeSelf);
    }

    public void DebugShowEventList()
    {
        try
        {
            DebugEventSelection.ClearOptions();
            List<TMP_Dropdown.OptionData> data = new List<TMP_Dropdown.OptionData>();
            foreach (MapEventEntry me in MapEventManager.instance.AllEvents)
            {
                // IDs 201 and 431 are left out of the list; DebugShowEvent skips the same IDs so
                // option indexes match events.
                if (me.ID != 201 && me.ID != 431)
                {
                    TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(me.ID.ToString());
                    data.Add(option);
                }
            }
            DebugEventSelection.AddOptions(data);
            DebugEventSelection.gameObject.SetActive(!DebugEventSelection.gameObject.activeSelf);
            StartCoroutine(RefreshEventDropdown());
        }
        catch
        {
            Debug.Log("eventlist error");
        }
    }
    /// <summary>
    /// Opens the event list one frame after it was filled and shown.
    /// </summary>
    IEnumerator RefreshEventDropdown()
    {
        yield return null;
        DebugEventSelection.Show();
    }

    /// <summary>
    /// id is the option index; it counts only events that are not 201 or 431, the same filter used
    /// to build the list.
    /// </summary>
    public void DebugShowEvent(int id)
    {
        int ii = 0;

        MapEventEntry ME = null;
        foreach (MapEventEntry me in MapEventManager.instance.AllEvents)
        {
            if (me.ID != 201 && me.ID != 431)
            {
                if (ii == id)
                {
                    ME = me;
                    break;
                }
                ii += 1;
            }
        }

        if (ME == null)
        {
            return;
        }

        MapEventManager.instance.ShowEvent(ME.ID, true);

        DebugEventSelection.gameObject.SetActive(!DebugEventSelection.gameObject.activeSelf);
    }

    public void DEbugTestEvent()
    {
        // Opens event 100 directly, passing true as the second argument like the other ShowEvent
        // calls.
        MapEventManager.instance.ShowEvent(100, true);
    }

    public void DebugGetGold()
    {
        ProgressManager.instance.AdjustPlayerGold(10000);
    }

    public void DebugBosses()
    {
        // Needs at least two enemies; the first two get races 112 and 113 and are flagged as
        // bosses.
        if (ProgressManager.instance.EnemyTeam.Count >= 2)
        {
            ProgressManager.instance.EnemyTeam[0].Race = 112;
            ProgressManager.instance.EnemyTeam[0].Boss = true;
            ProgressManager.instance.EnemyTeam[1].Race = 113;
            ProgressManager.instance.EnemyTeam[1].Boss = true;
        }
    }

    public void DebugNewEnemyTeam()
    {
        ProgressManager.instance.DEBUGCreateEnemyTeam(-1);
    }
    public void DebugNewBossTeam()
    {
        ProgressManager.instance.DebugCreateBossFightTeam(-1);
    }

    public void DebugStats()
    {
        foreach (Character c in ProgressManager.instance.PlayerTeam)
        {
            if (c == null) { continue; }

            // Integer Random.Range excludes the upper bound, so each stat gains between 4 and 8.
            c.STR.AddSpecialModifier(UnityEngine.Random.Range(4, 9));
            c.AGI.AddSpecialModifier(UnityEngine.Random.Range(4, 9));
            c.WIS.AddSpecialModifier(UnityEngine.Random.Range(4, 9));
            c.VIT.AddSpecialModifier(UnityEngine.Random.Range(4, 9));
        }
    }

    public void DebugWinGame()
    {
        ProgressManager.instance.WinRun();
    }

    public void DebugLoseGame()
    {
        ProgressManager.instance.LoseRun();
    }

    public void ToggleDebugButtons()
    {
        DebugContainer.SetActive(!DebugContainer.activeSelf);
    }



    /// <summary>
    /// Adds one to the lifetime counter at statindex for the run's difficulty; other difficulties
    /// change nothing, and an index or lookup error is caught and logged.
    /// </summary>
    internal static void UpdateProgressStats(GameDifficulty difficulty, int statindex)
    {
        try
        {
            if (difficulty == GameDifficulty.Easy)
            {
                PlayerLifetimeStats.instance.ProgressNumbers_Easy[statindex] += 1;
            }
            else if (difficulty == GameDifficulty.Normal)
            {
                PlayerLifetimeStats.instance.ProgressNumbers_Normal[statindex] += 1;
            }
            else if (difficulty == GameDifficulty.Hard)
            {
                PlayerLifetimeStats.instance.ProgressNumbers_Hard[statindex] += 1;
            }
            else if (difficulty == GameDifficulty.Master)
            {
                PlayerLifetimeStats.instance.ProgressNumbers_Master[statindex] += 1;
            }

        }
        catch (Exception e)
        {
            Debug.Log("Issue updating progress stat: " + difficulty + " / " + statindex + ". " + e);
        }

    }

    private void OnDisable()
    {

        // Kill(false) stops the scroll without jumping to its end; the tween's OnKill still turns
        // scrolling back on.
        if (ActiveSequence != null)
        {
            ActiveSequence.Kill(false);
        }

    }

    private void InitializeDot(MapDot dot)
    {
        Debug.Log("Initializing dot: " + dot.DotType.ToString());

        switch (dot.DotType)
        {
            case MapDotType.None:
                break;
            case MapDotType.Fight:

                // Every fight type clears challenge units, picks a battle map, builds the enemy
                // team and opens the preview, in that order.
                ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Clear();
                ProgressManager.instance.CurrentBattleMap = GetRandomNormalMap();
                ProgressManager.instance.CreateEnemyTeam(FightType.Normal);
                BattlePreviewManager.instance.InitializeNewFightDetails(FightType.Normal);
                BattlePreviewManager.instance.ToggleMainBattlePreview();
                break;
            case MapDotType.EliteFight:
                ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Clear();
                ProgressManager.instance.CurrentBattleMap = GetRandomNormalMap();
                ProgressManager.instance.CreateEnemyTeam(FightType.Elite);
                BattlePreviewManager.instance.InitializeNewFightDetails(FightType.Elite);
                BattlePreviewManager.instance.ToggleMainBattlePreview();
                // Elite fights also request tutorial tip 6 of the map category at the given screen
                // position.
                TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.75f, 0.53f), TutorialCategory.Map, 6, 0.6f);
                break;
            case MapDotType.BossFight:
                ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Clear();
                ProgressManager.instance.CurrentBattleMap = GetRandomMapForBossFight();
                ProgressManager.instance.CreateEnemyTeam(FightType.Boss);
                BattlePreviewManager.instance.InitializeNewFightDetails(FightType.Boss);
                BattlePreviewManager.instance.ToggleMainBattlePreview();

                // Reaching the boss dot (ID 1000) enables the first-boss bonus. In Traditional
                // mode it also bumps progress stat 0, 2 or 4 for map levels 1, 2 and 3.
                if (dot.DotID == 1000)
                {
                    // STATISTICS!
                    PlayerProfile.instance.BonusForReachingFirstBossAvailable = true;

                    if (ProgressManager.instance.GameMode == GameMode.Traditional)
                    {
                        if (ProgressManager.instance.CurrentTournamentLevel == 1)
                        {
                            UpdateProgressStats(ProgressManager.instance.GameDifficulty, 0);
                        }
                        else if (ProgressManager.instance.CurrentTournamentLevel == 2)
                        {
                            UpdateProgressStats(ProgressManager.instance.GameDifficulty, 2);
                        }
                        else if (ProgressManager.instance.CurrentTournamentLevel == 3)
                        {
                            UpdateProgressStats(ProgressManager.instance.GameDifficulty, 4);
                        }
                    }
                }


                break;
            case MapDotType.Event:
                int TriggerSpecificEventID = -1;

                // On the last map, an event dot leading to the boss shows event 901; otherwise -1
                // is passed.
                if (ProgressManager.instance.CurrentTournamentLevel == ProgressManager.instance.NumberOfMapsThisRun && DoesCurrentDotLeadToBossNode())
                {
                    // Show the final boss event!
                    TriggerSpecificEventID = 901;
                }

                MapEventManager.instance.ShowEvent(TriggerSpecificEventID, true);
                break;
            case MapDotType.Treasure:
                MapTreasureSection.instance.InitializeTreasureNode();
                MapTreasureSection.instance.OpenMapSceneTreasureWindow();
                GoblinNPC.instance.Sponsor_Say(Sponsor_Occasions.Treasure, -1, 0.3f, 1.5f);
                break;
            case MapDotType.Shop:
                // Prepare shop

                ShopManager.instance.ResetCurrentShop();
                ShopManager.instance.CurrentShopWares = dot.ShopWareTypes;
                ShopManager.instance.InitializeShop(dot.DotType);
                // On the first map, the shop on the configured row discounts its recruits.
                // CurrentDot already equals dot here because AfterActorsHaveMoved set it first.
                if (ProgressManager.instance.CurrentTournamentLevel == 1 && CurrentDot.RowIndex == GlobalVariables.ForceShopWithRecruitmentOnFirstMapOnRow)
                {
                    ShopManager.instance.DiscountRecruits(GlobalVariables.FirstShopRecruitmentDiscount);
                }

                ShopManager.instance.OpenShop();
                break;
            case MapDotType.EquipmentShop:
            case MapDotType.RecruitShop:
            case MapDotType.MagicShop:
                break;
        }
    }

    IEnumerator ChangeFightOutcomeShowAfterDelay(float delay)
    {
        // Waits the given delay before offering the next dots; called from AfterActorsHaveMoved
        // with 0.3 s.
        yield return new WaitForSeconds(delay);

        CheckWhichDotsPlayerCanTravelTo();
    }
}
