/*
 * Loads the battle map chosen by ProgressManager and reads the marker tiles of a preset tilemap to
 * record permanent walls, arena corners, team spawn points and starting objects, then clears that
 * tilemap. It also keeps ActiveDynamicTiles, the live list of ground and gas effects such as fire,
 * water, ice, blood, smoke and pits. Every spawn goes through TryToSpawnDynamicTile, which merges
 * a new tile with, replaces, or is blocked by the tiles already on its cell. An end-of-turn
 * coroutine ages, expires, spreads and moves those tiles one animation at a time. Position queries
 * for walls, free or safe cells, arena bounds and ice sliding read PermanentWallCoordinates, the
 * two corners and ActiveDynamicTiles, so InitializeMap has to run before any of them. Tile effects
 * on units are sent to AttackManager as attacks built in ActivateDynamicTileOnUnit.
 */
using Febucci.UI;
using Febucci.UI.Effects;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using I2.Loc;
using LeTai.TrueShadow;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class BattleMapManager : MonoBehaviour
{
    #region singleton
    /// <summary>
    /// The one live manager, set in Awake; other classes reach the map state through it.
    /// </summary>
    public static BattleMapManager instance;
    void Awake()
    {
        // A second copy destroys its own GameObject and returns before touching instance, so the
        // first manager to wake stays registered.
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of MapManager");
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    #endregion

    //! -------------------------------- INITIALIZATION -------------------------------- 
    #region -- ------------------------------ INITIALIZATION -------------------------------- 
    public void InitializeMap()
    {
        // CurrentBattleMap holds both the list and the index. 99999 and 9999 take a random map
        // from SpecifiedMaps or SpecialMaps. Values from 10000, 1000 and 100 index SpecifiedMaps,
        // SpecialMaps and NormalMaps_Royalty after that base is subtracted. 0 to 99 index
        // NormalMaps_NoRoyalty, and negative values take a random map from it. 99999 and 9999 have
        // to be tested before the >= 10000 and >= 1000 ranges, or those ranges would catch them
        // first.
        int SelectedMap = ProgressManager.instance.CurrentBattleMap;
        if (SelectedMap == 99999)
        {
            BattleMaps.LoadMap(GlobalMapDatabase.instance.SpecifiedMaps[UnityEngine.Random.Range(0, GlobalMapDatabase.instance.SpecifiedMaps.Count)]);
        }
        else if (SelectedMap == 9999)
        {
            BattleMaps.LoadMap(GlobalMapDatabase.instance.SpecialMaps[UnityEngine.Random.Range(0, GlobalMapDatabase.instance.SpecialMaps.Count)]);
        }
        else if (SelectedMap >= 10000)
        {
            // Clamp keeps the index inside the list. For example, 10005 with three specified maps
            // gives min(5, 2) = 2, the last map.
            BattleMaps.LoadMap(GlobalMapDatabase.instance.SpecifiedMaps[Mathf.Clamp(SelectedMap - 10000, 0, GlobalMapDatabase.instance.SpecifiedMaps.Count - 1)]);
        }
        else if (SelectedMap >= 1000)
        {
            BattleMaps.LoadMap(GlobalMapDatabase.instance.SpecialMaps[Mathf.Clamp(SelectedMap - 1000, 0, GlobalMapDatabase.instance.SpecialMaps.Count - 1)]);
        }
        else if (SelectedMap >= 100)
        {
            BattleMaps.LoadMap(GlobalMapDatabase.instance.NormalMaps_Royalty[Mathf.Clamp(SelectedMap - 100, 0, GlobalMapDatabase.instance.NormalMaps_Royalty.Count - 1)]);
        }
        else if (SelectedMap >= 0)
        {
            BattleMaps.LoadMap(GlobalMapDatabase.instance.NormalMaps_NoRoyalty[Mathf.Clamp(SelectedMap, 0, GlobalMapDatabase.instance.NormalMaps_NoRoyalty.Count - 1)]);
        }
        else
        {
            Debug.LogWarning("Informational: Loaded completely random map");
            BattleMaps.LoadMap(GlobalMapDatabase.instance.NormalMaps_NoRoyalty[UnityEngine.Random.Range(0, GlobalMapDatabase.instance.NormalMaps_NoRoyalty.Count)]);
        }


        //get all Permanent walls and add them to a list
        foreach (Vector3Int position in PresetDynamicTiles.cellBounds.allPositionsWithin)
        {
            Vector3Int localPlace = new Vector3Int(position.x, position.y, position.z);
            // Cell centres are turned into world positions rounded to integers, the same integer
            // grid used by dynamic tile Location, unit positions and every wall check in this
            // class.
            Vector2Int LocationOfCell = Vector2Int.RoundToInt(PresetDynamicTiles.GetCellCenterWorld(localPlace));
            if (PresetDynamicTiles.HasTile(localPlace))
            {
                // Marker tiles are told apart by reference equality with the Tile assets assigned
                // in the inspector.
                if (PresetDynamicTiles.GetTile<Tile>(localPlace) == PermanentWall)
                {
                    // Walls are gathered in their own pass before anything else. The spawning pass
                    // below calls DoesThisTileHaveWalls, which must already see every permanent
                    // wall so that wall cells are skipped there.
                    PermanentWallCoordinates.Add(LocationOfCell);
                }
            }
        }

        //set boundaries based on permanent walls
        BottomLeftWallCorner = new Vector2Int(99, 99);
        TopRightWallCorner = new Vector2Int(0, 0);

        // The corners start at (99, 99) and (0, 0) and are replaced by wall coordinates as lower
        // or higher ones turn up. IsThisCellWithinTheArena and every interior sweep (i from
        // BottomLeft+1 to below TopRight) use these two values as exclusive limits.
        foreach (var wallcoor in PermanentWallCoordinates)
        {
            if ((wallcoor.x < BottomLeftWallCorner.x || wallcoor.y < BottomLeftWallCorner.y))
            {
                BottomLeftWallCorner = wallcoor;
            }
            else if ((wallcoor.x > TopRightWallCorner.x || wallcoor.y > TopRightWallCorner.y))
            {
                TopRightWallCorner = wallcoor;
            }
        }


        //spawn objects from preset map
        List<Vector2> TempPlayerExtraspawns = new List<Vector2>();
        List<Vector2> TempEnemytExtraspawns = new List<Vector2>();
        // Probability from 0 to 1 that a RandomAnyObject marker produces an object. It is compared
        // against Random.value once per marker.
        var TempChanceForRandomSpawns = GlobalVariables.DefaultRandomChanceToSpawnObjects;

        foreach (Vector3Int position in PresetDynamicTiles.cellBounds.allPositionsWithin)
        {
            Vector3Int localPlace = new Vector3Int(position.x, position.y, position.z);
            Vector3 PositionofCell = PresetDynamicTiles.GetCellCenterWorld(localPlace);
            Vector2Int LocationOfCell = Vector2Int.RoundToInt(PositionofCell);
            // A marker is handled only on a cell that has no dynamic tile, no wall and no living
            // unit. Wall markers fail the wall test and are ignored in this pass, and a Pit or
            // SpikeTrap spawned earlier in the scan blocks later markers on the same cell.
            if (AreThereAnyDynamicTileOnThisTile(Vector2Int.RoundToInt(LocationOfCell)) == null && DoesThisTileHaveWalls(LocationOfCell) == false && UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(LocationOfCell) == null)
            {
                if (PresetDynamicTiles.HasTile(localPlace))
                {
                    var cell = PresetDynamicTiles.GetTile<Tile>(localPlace);

                    if (cell == ExplosiveBarrelTile)
                    {
                        // DontSpawnObjectsAtBattleStart suppresses only object spawning. Spawn
                        // markers and hazard markers further down are still read.
                        if (ProgressManager.instance.DontSpawnObjectsAtBattleStart == false)
                            UnitBattleManager.instance.SpawnObjectUnit(ObjectUnit.Barrel, PositionofCell, BarrelType.Explosive);
                    }
                    else if (cell == KnockbackBarrelTile)
                    {
                        if (ProgressManager.instance.DontSpawnObjectsAtBattleStart == false)
                            UnitBattleManager.instance.SpawnObjectUnit(ObjectUnit.Barrel, PositionofCell, BarrelType.Knockback);
                    }
                    else if (cell == RandomBarrelTile)
                    {
                        var value = UnityEngine.Random.Range(0, 100);
                        if (ProgressManager.instance.DontSpawnObjectsAtBattleStart == false)
                            UnitBattleManager.instance.SpawnObjectUnit(0, PositionofCell);
                    }
                    else if (cell == RandomAnyObject)
                    {
                        // With a chance of 0.3, roughly three in ten RandomAnyObject markers spawn
                        // something. A marker that fails the roll leaves nothing behind, because
                        // the tilemap is cleared afterwards.
                        if (UnityEngine.Random.value < TempChanceForRandomSpawns)
                        {

                            if (ProgressManager.instance.DontSpawnObjectsAtBattleStart == false)
                                UnitBattleManager.instance.SpawnObjectUnit(0, PositionofCell);
                        }
                    }
                    else if (cell == PermanentWall)
                    {

                    }
                    else if (cell == PlayerTeamSpawn)
                    {
                        // Main spawn markers go into the team lists in tilemap scan order. Extra
                        // spawn markers are held in temporary lists so they can be sorted by
                        // distance and appended after the main ones.
                        PlayerTeamSpawnLocations.Add(LocationOfCell);
                    }
                    else if (cell == PlayerTeamExtraSpawn)
                    {
                        TempPlayerExtraspawns.Add(LocationOfCell);
                    }
                    else if (cell == EnemyTeamSpawn)
                    {
                        EnemyTeamSpawnLocations.Add(LocationOfCell);
                    }
                    else if (cell == EnemyTeamExtraSpawn)
                    {
                        TempEnemytExtraspawns.Add(LocationOfCell);
                    }
                    else if (cell == NeutralTeamSpawn)
                    {
                        NeutralTeamSpawnLocations.Add(LocationOfCell);
                    }
                    else if (cell == Pit)
                    {
                        // Pit and SpikeTrap markers become real dynamic tiles, so they join
                        // ActiveDynamicTiles with their default duration and follow the usual
                        // layering rules.
                        TryToSpawnDynamicTile(DynamicTileType.DeathHole, LocationOfCell);
                    }
                    else if (cell == SpikeTrap)
                    {
                        TryToSpawnDynamicTile(DynamicTileType.SpikeTrap, LocationOfCell);
                    }
                }
            }
        }

        // The markers are only data. Clearing the tilemap hides them, and from here on positions
        // live only in the lists and corner fields.
        PresetDynamicTiles.ClearAllTiles();

        //Set Visual Grid's constraints, based on the Battlefield's size
        VisualGrid.transform.position = (Vector2)BottomLeftWallCorner + new Vector2(0.51f, 0.51f); ;
        // The grid sprite covers only the interior between the walls. With corners (0,0) and
        // (10,8) it sits at (0.51, 0.51) with size (9, 7), matching interior cells x 1..9 and y
        // 1..7.
        VisualGrid.size = new Vector2(TopRightWallCorner.x - BottomLeftWallCorner.x - 1, TopRightWallCorner.y - BottomLeftWallCorner.y - 1);

        //SORT OUT EXTRA SPAWNS
        var ArenaMiddleOnX = (TopRightWallCorner.x + BottomLeftWallCorner.x) / 2f;

        // Player extra spawns are ordered nearest-first to the middle of the bottom wall, enemy
        // ones to the middle of the top wall. With corners (0,0) and (10,10) the player reference
        // point is (5, 0).
        var ArrangedPlayerSpawnCoordinatesForExtraSpawns = ArrangeSpawnLocationsBasedOnDistance(TempPlayerExtraspawns, new Vector2(ArenaMiddleOnX, BottomLeftWallCorner.y));
        var ArrangedEnemySpawnCoordinatesForExtraSpawns = ArrangeSpawnLocationsBasedOnDistance(TempEnemytExtraspawns, new Vector2(ArenaMiddleOnX, TopRightWallCorner.y));

        // The reverse flags flip the main list and the sorted extras separately before they are
        // joined, so main spawns always come before extra spawns in the index order that
        // GetSpawnLocation reads.
        if (ReversePlayerSpawns)
        {
            ArrangedPlayerSpawnCoordinatesForExtraSpawns.Reverse();
            PlayerTeamSpawnLocations.Reverse();
        }

        if (ReverseEnemySpawns)
        {
            ArrangedEnemySpawnCoordinatesForExtraSpawns.Reverse();
            EnemyTeamSpawnLocations.Reverse();
        }

        //Add Extra spawns to normal spawns list
        PlayerTeamSpawnLocations.AddRange(ArrangedPlayerSpawnCoordinatesForExtraSpawns);
        EnemyTeamSpawnLocations.AddRange(ArrangedEnemySpawnCoordinatesForExtraSpawns);
    }

    /// <summary>
    /// A selection sort by distance. Each outer pass scans every point not yet added and appends
    /// the nearest one, so the result has as many entries as the input. Example with reference
    /// (5,0): (2,1), (5,2) and (8,1) are about 3.16, 2 and 3.16 away, giving the order (5,2),
    /// (2,1), (8,1).
    /// </summary>
    List<Vector2> ArrangeSpawnLocationsBasedOnDistance(List<Vector2> OriginalList, Vector2 FilterCoordinate)
    {
        var ArrangedList = new List<Vector2>();

        for (int i = 0; i < OriginalList.Count; i++)
        {
            var HoldingIndex = 0;
            // The comparison below uses a strict <, so on equal distances the point with the lower
            // index wins. That is why (2,1) comes before (8,1) in the example.
            var HoldingDistance = 99f;

            for (int j = 0; j < OriginalList.Count; j++)
            {
                // Points already in the result are skipped by value equality, so two identical
                // coordinates in the input count as one used point.
                if (ArrangedList.Contains(OriginalList[j]) == false)
                {
                    var dist = Vector2.Distance(OriginalList[j], FilterCoordinate);
                    if (dist < HoldingDistance)
                    {
                        HoldingIndex = j;
                        HoldingDistance = dist;
                    }
                }
            }

            ArrangedList.Add(OriginalList[HoldingIndex]);
        }

        return ArrangedList;


    }



    /// <summary>
    /// Map loader whose LoadMap call at the start of InitializeMap fills the scene with the chosen
    /// preset, including PresetDynamicTiles.
    /// </summary>
    [SerializeField]
    BattleMapSaving BattleMaps;

    /// <summary>
    /// Every spawned dynamic tile is reparented here, keeping its world position.
    /// </summary>
    public Transform DynamicTilesParent;
    public GameObject DynamicTilePrefab;

    /// <summary>
    /// Sprite pools used by AdjustDynamictileSprite. The blood pools are picked by the tile's
    /// ExtraVariable size of 1, 2 or 3, and the other pools by tile type.
    /// </summary>
    public List<Sprite> SmallBloodTileSprites;
    public List<Sprite> MediumBloodTileSprites;
    public List<Sprite> BigBloodTileSprites;
    public List<Sprite> WaterTileSprites;
    public List<Sprite> IceTiles;
    public List<Sprite> AcidTiles;
    public List<Sprite> SmokeTiles;
    public List<Sprite> MudPillarTiles;
    /// <summary>
    /// Spawn points filled by InitializeMap and read by index in GetSpawnLocation: team 0, team 1,
    /// and any other team.
    /// </summary>
    List<Vector2> PlayerTeamSpawnLocations = new List<Vector2>();
    List<Vector2> EnemyTeamSpawnLocations = new List<Vector2>();
    List<Vector2> NeutralTeamSpawnLocations = new List<Vector2>();

    public bool ReversePlayerSpawns;
    public bool ReverseEnemySpawns;

    public SpriteRenderer VisualGrid;
    /// <summary>
    /// Marker tilemap from the loaded map. It is read twice in InitializeMap and then emptied.
    /// </summary>
    public Tilemap PresetDynamicTiles;
    public Vector2 SpawnRoyaltyAudienceLocation;
    public bool NoAudience;
    public bool SpawnAudience_Right;
    public bool SpawnAudience_Left;
    public bool SpawnAudience_Top;

    /// <summary>
    /// Marker assets compared by reference against the tiles of PresetDynamicTiles.
    /// </summary>
    public Tile PermanentWall;
    public Tile RandomAnyObject;
    public Tile ExplosiveBarrelTile;
    public Tile KnockbackBarrelTile;
    public Tile RandomBarrelTile;
    public Tile PlayerTeamSpawn;
    public Tile PlayerTeamExtraSpawn;
    public Tile EnemyTeamSpawn;
    public Tile EnemyTeamExtraSpawn;
    public Tile NeutralTeamSpawn;
    public Tile EternalFire;
    public Tile Mud;
    public Tile Water;
    public Tile Blood;
    public Tile Pit;
    public Tile SpikeTrap;

    #endregion

    //!-------------------------------- BATTLE MAP INFO --------------------------------

    #region -- -----------------------------BATTLE MAP INFO ------------------------------ 
    public Vector2Int BottomLeftWallCorner = Vector2Int.zero;
    /// <summary>
    /// Corner wall cells from InitializeMap. Cells strictly between them form the playable arena.
    /// </summary>
    public Vector2Int TopRightWallCorner = Vector2Int.zero;

    /// <summary>
    /// Integer positions of every permanent wall. DoesThisTileHaveWalls searches this list
    /// linearly.
    /// </summary>
    public List<Vector2Int> PermanentWallCoordinates = new List<Vector2Int>();
    #endregion

    //! -------------------------------- DYNAMIC TILES -------------------------------- 
    #region -- ------------------------------ DYNAMIC TILES -------------------------------- 

    public List<DynamicTile> ActiveDynamicTiles = new List<DynamicTile>();

    /// <summary>
    /// The flag is raised before the coroutine starts and lowered only at its end, so callers can
    /// poll it to know when the whole pass, with all its frame waits, has finished.
    /// </summary>
    public void ProcessDynamicTileGlobalEndOfTurnEffects()
    {
        DynamicTileEndProcessingOnGoing = true;
        StartCoroutine(ProcessDynamicTileGlobalEndOfTurnEffectsRoutine());
    }

    /// <summary>
    /// The pass runs in a fixed order: age every tile, destroy the expired ones, spread, move, then
    /// destroy the tiles displaced by moves. Spreading and moving handle one tile at a time and
    /// wait for running animations in between.
    /// </summary>
    IEnumerator ProcessDynamicTileGlobalEndOfTurnEffectsRoutine()
    {
        List<DynamicTile> TilesOnWayToDestruction = new List<DynamicTile>();
        List<DynamicTile> TilesOnSpreadingList = new List<DynamicTile>();
        List<DynamicTile> TilesOnMovingList = new List<DynamicTile>();
        foreach (var tile in ActiveDynamicTiles)
        {
            int amountoftimeskeeptimerunning = 1;

            // A tile is queued to spread or move only if it has more than one turn left before the
            // decrement. A tile with 2 turns is queued and drops to 1. A tile with 1 turn is not
            // queued, drops to 0 and is destroyed below.
            if (tile.TurnsLeft > amountoftimeskeeptimerunning)
            {
                //copy the tilelist for looping
                if (tile.Moving == true)
                {
                    TilesOnMovingList.Add(tile);
                }
                if (tile.Spreading == true)
                {
                    TilesOnSpreadingList.Add(tile);
                }
            }

            // Every active tile loses one turn here, whether or not it spreads or moves.
            tile.AffectDuration(-amountoftimeskeeptimerunning);


            if (tile.TurnsLeft <= 0)
            {
                TilesOnWayToDestruction.Add(tile);
            }
        }

        // Expired tiles are destroyed only after the enumeration of ActiveDynamicTiles has ended.
        foreach (var tile in TilesOnWayToDestruction)
        {
            tile.DestroyThisDynamicTile();
            // A tile type can leave something behind when it expires. The replacement is spawned
            // at the same Location through the usual spawn rules.
            if (tile.details.SpawnTypeOnDurationEnd != DynamicTileType.None)
            {
                TryToSpawnDynamicTile(tile.details.SpawnTypeOnDurationEnd, tile.Location);
            }
        }
        // The list is emptied and reused to gather stationary tiles displaced by movers. Those are
        // destroyed at the end of the pass.
        TilesOnWayToDestruction.Clear();

        //SPREADING
        foreach (var SpreadableTile in TilesOnSpreadingList)
        {
            if (TilesOnWayToDestruction.Contains(SpreadableTile))
            {
                continue;
            }

            // Each spreading tile waits at least one frame and then until AnimationController
            // reports no running animations, so spread animations play one after another instead
            // of overlapping.
            yield return null;
            while (AnimationController.instance.HowManyAnimationsAreRunning() > 0)
            {
                yield return null;
            }

            // Earlier spreads during the waits may have destroyed this tile. The null test also
            // catches a destroyed Unity object, and ThisIsBeingDestroyed catches one that is still
            // fading out.
            if (SpreadableTile == null || SpreadableTile.ThisIsBeingDestroyed)
            {
                continue;
            }

            // The four orthogonal neighbours are always candidates. The diagonal setting adds four
            // more, for eight.
            var vectorlist = new List<Vector2>
            {
                SpreadableTile.Location + Vector2Int.left,
                SpreadableTile.Location + Vector2Int.up,
                SpreadableTile.Location + Vector2Int.right,
                SpreadableTile.Location + Vector2Int.down
            };

            ///Get dynamic tile movement / spread in diagonal
            if (GlobalVariables.DynamicTilesMoveAndSpreadDiagonally)
            {
                vectorlist.Add(SpreadableTile.Location + Vector2Int.left + Vector2Int.up);
                vectorlist.Add(SpreadableTile.Location + Vector2Int.left + Vector2Int.down);
                vectorlist.Add(SpreadableTile.Location + Vector2Int.right + Vector2Int.up);
                vectorlist.Add(SpreadableTile.Location + Vector2Int.right + Vector2Int.down);
            }

            // Shuffling gives a random direction. The debug toggle keeps the fixed order left, up,
            // right, down (then the diagonals) so the outcome can be reproduced.
            if (GlobalVariables.DebugDynamicTilesSpreadNotRandom == false)
            { HelperMethods.Shuffle(vectorlist); }
            else { Debug.Log("!!! DEBUG TOGGLE ON for spread direction"); }

            // A tile spreads at most once per turn, to the first candidate cell without walls
            // where no living tile answers 0. Answers 3 and 4 do not cancel, so
            // TryToSpawnDynamicTile's own fire, ice and water rules settle what happens there.
            foreach (var VectorOfTileToSpreadOn in vectorlist)
            {
                /// Check walls
                if (DoesThisTileHaveWalls(VectorOfTileToSpreadOn) == false)
                {
                    bool CancelSpreading = false;
                    var stationarytiles = GetDynamicTilesOnTile(Vector2Int.RoundToInt(VectorOfTileToSpreadOn));

                    foreach (var StationaryTile in stationarytiles)
                    {
                        if (StationaryTile.ThisIsBeingDestroyed == false)
                        {
                            var Answer = CanThisDynamicTileMoveIntoAnotherDynamicTile(SpreadableTile, StationaryTile);

                            // Answer 0 also comes back for a tile of the same type, so a tile
                            // never spreads onto a cell that already holds its own type and tries
                            // the next direction instead.
                            if (Answer == 0)
                            {
                                CancelSpreading = true;
                                break;
                            }
                        }
                    }

                    //Spawn new tile / re-spawn tile to trigger update
                    if (CancelSpreading == false)
                    {
                        // The copy keeps the spreader's remaining TurnsLeft and ExtraVariable. If
                        // the target lies outside the arena, TryToSpawnDynamicTile rejects it
                        // quietly, but the break still ends the search for this tile.
                        TryToSpawnDynamicTile(SpreadableTile.type, Vector2Int.RoundToInt(VectorOfTileToSpreadOn), duration: SpreadableTile.TurnsLeft, ExtraVariable: SpreadableTile.ExtraVariable);
                        break;
                    }
                }
            }
        }

        //MOVING
        var currentanimationspeed = GlobalVariables.MovementAnimationDuration * 3;

        ///Amount of moving tiles on battle
        if (TilesOnMovingList.Count > 18)
        { currentanimationspeed = currentanimationspeed * 0.25f; }

        // Both reductions apply when more than 18 tiles move. With 20 movers the duration is 3 ×
        // base × 0.25 × 0.5 = 0.375 × base. With 10 movers it is 1.5 × base. With 9 or fewer it
        // stays 3 × base.
        if (TilesOnMovingList.Count > 9)
        { currentanimationspeed = currentanimationspeed * 0.5f; }

        //make tiles move in a random direction
        foreach (var TileOnDa in TilesOnMovingList)
        {
            // A tile displaced by an earlier mover in this pass is skipped, even though it is
            // still alive until the final cleanup.
            if (TilesOnWayToDestruction.Contains(TileOnDa))
            {
                continue;
            }

            yield return null;
            while (AnimationController.instance.HowManyAnimationsAreRunning() > 0)
            {
                yield return null;
            }

            if (TileOnDa == null || TileOnDa.ThisIsBeingDestroyed)
            {
                continue;
            }

            var vectorlist = new List<Vector2>
            {
                TileOnDa.Location + Vector2Int.left,
                TileOnDa.Location + Vector2Int.up,
                TileOnDa.Location + Vector2Int.right,
                TileOnDa.Location + Vector2Int.down
            };

            ///Get dynamic tile movement / spread in diagonal
            if (GlobalVariables.DynamicTilesMoveAndSpreadDiagonally)
            {
                vectorlist.Add(TileOnDa.Location + Vector2Int.left + Vector2Int.up);
                vectorlist.Add(TileOnDa.Location + Vector2Int.left + Vector2Int.down);
                vectorlist.Add(TileOnDa.Location + Vector2Int.right + Vector2Int.up);
                vectorlist.Add(TileOnDa.Location + Vector2Int.right + Vector2Int.down);
            }

            if (GlobalVariables.DebugDynamicTilesSpreadNotRandom == false)
            { HelperMethods.Shuffle(vectorlist); }
            else { Debug.Log("!!! DEBUG TOGGLE ON for spread direction"); }

            foreach (var VectorOfTileToSpreadOn in vectorlist)
            {
                /// Check walls
                if (DoesThisTileHaveWalls(VectorOfTileToSpreadOn) == false)
                {
                    bool CancelMovement = false;
                    bool MovementAlreadyHandled = false;

                    // Stationary tiles answering 2 are only noted here. They are marked for
                    // destruction only if this direction is finally taken.
                    var stationarytileLocations = GetDynamicTilesOnTile(Vector2Int.RoundToInt(VectorOfTileToSpreadOn));
                    List<DynamicTile> StationaryTilesToTurnIntoAnother = new List<DynamicTile>();

                    foreach (var stationarytiles in stationarytileLocations)
                    {
                        if (stationarytiles.ThisIsBeingDestroyed == false)
                        {
                            // The answers mean: 0 blocks this direction; 1 lets both tiles share
                            // the cell; 2 lets the mover displace the stationary tile; 3 and 4
                            // slide the mover in and then destroy both tiles when the tween
                            // completes.
                            var Answer = CanThisDynamicTileMoveIntoAnotherDynamicTile(TileOnDa, stationarytiles);
                            if (Answer == 0)
                            {
                                CancelMovement = true;
                                break;
                            }

                            /// if Current tile is more important
                            else if (Answer == 2)
                            {
                                StationaryTilesToTurnIntoAnother.Add(stationarytiles);

                                //Sizzle effect
                                if (stationarytiles.type == DynamicTileType.Water && TileOnDa.type == DynamicTileType.Fire)
                                {
                                    AudioManager.instance.PlayEffect("DynamicTile_FireSizzles");
                                }
                            }

                            /// if Current tile and stationary tile are Fire and Ice
                            else if (Answer == 3)
                            {
                                // Location is updated before the tween starts, so later checks in
                                // this pass already see the tile at its new cell while it is still
                                // animating.
                                TileOnDa.Location = Vector2Int.RoundToInt(VectorOfTileToSpreadOn);
                                // OnStart registers a Movement animation and the completion
                                // callback removes it. The wait loops above depend on this pairing
                                // to know when the move has visually finished.
                                TileOnDa.transform.DOMove(VectorOfTileToSpreadOn, currentanimationspeed).OnStart(() => AnimationController.instance.AddToImportantAnimationList(AnimationType.Movement)).
                                    OnComplete(() => RemoveFireAndIceEffects(TileOnDa, stationarytiles));
                                MovementAlreadyHandled = true;
                            }

                            /// if Current tile and stationary tile are Fire and Water
                            else if (Answer == 4)
                            {
                                TileOnDa.Location = Vector2Int.RoundToInt(VectorOfTileToSpreadOn);
                                TileOnDa.transform.DOMove(VectorOfTileToSpreadOn, currentanimationspeed).OnStart(() => AnimationController.instance.AddToImportantAnimationList(AnimationType.Movement)).
                                    OnComplete(() => GlobalFireAndWaterEffects(TileOnDa, stationarytiles));
                                MovementAlreadyHandled = true;
                            }
                        }
                    }

                    //Move tile / trigger update
                    if (CancelMovement == false)
                    {
                        // After a fire, ice or water reaction has started its own tween, the
                        // normal move is skipped. The break ends the direction search for this
                        // tile in both cases.
                        if (MovementAlreadyHandled)
                        {
                            break;
                        }

                        // Displaced tiles are queued instead of destroyed at once, so movers
                        // handled later in the same pass still see them and skip them through the
                        // Contains test.
                        foreach (var item in StationaryTilesToTurnIntoAnother)
                        {
                            TilesOnWayToDestruction.Add(item);
                        }

                        TileOnDa.Location = Vector2Int.RoundToInt(VectorOfTileToSpreadOn);
                        AudioManager.instance.PlayEffect("DynamicTile_Move");
                        // Once the slide finishes, ActivateOnMovement applies the tile's enter
                        // effect to any living unit on the new cell.
                        TileOnDa.transform.DOMove(VectorOfTileToSpreadOn, currentanimationspeed).OnStart(() => AnimationController.instance.AddToImportantAnimationList(AnimationType.Movement)).
                            OnComplete(() => ActivateOnMovement(TileOnDa, VectorOfTileToSpreadOn));
                        break;
                    }
                }


            }

        }

        // Tiles displaced by movers are destroyed only after every mover has been handled.
        foreach (var item in TilesOnWayToDestruction)
        {
            item.DestroyThisDynamicTile();
        }

        // Lowered after the last mover's tween has been started, but that tween may still be
        // running. AnimationController keeps track of it until its completion callback fires.
        DynamicTileEndProcessingOnGoing = false;

        /// 1) Make Tiles To Move Or/And Spread Effects
        void ActivateOnMovement(DynamicTile tile, Vector2 NewLoc)
        {
            // tile.Location was already set to the destination before the tween, so this finds the
            // unit standing where the tile arrived.
            var unitonthistile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(tile.Location);
            if (unitonthistile != null)
            {
                ActivateDynamicTileOnUnit(unitonthistile, tile, ActivationOccasion.EnterTile);
            }
            AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Movement);
        }

        void RemoveFireAndIceEffects(DynamicTile movingtile, DynamicTile stationarytile)
        {
            movingtile.DestroyThisDynamicTile();
            stationarytile.DestroyThisDynamicTile();
            AudioManager.instance.PlayEffect("DynamicTile_FireSizzles");
            // Fire meeting ice leaves water on the stationary tile's cell. It is spawned after
            // both tiles have been destroyed.
            TryToSpawnDynamicTile(DynamicTileType.Water, stationarytile.Location);
            AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Movement);
            
        }    
        
        void GlobalFireAndWaterEffects(DynamicTile movingtile, DynamicTile stationarytile)
        {
            // Fire meeting water removes both tiles and spawns nothing in their place.
            movingtile.DestroyThisDynamicTile();
            stationarytile.DestroyThisDynamicTile();
            AudioManager.instance.PlayEffect("DynamicTile_FireSizzles");
            AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Movement);
            
        }
    }

    /// <summary>
    /// Each interior cell rolls the chance on its own, so an 8×8 interior with chance 0.1 yields
    /// about six attempts. The avoid flags decide whether cells with units or with existing tiles
    /// are skipped.
    /// </summary>
    public void TryToSpawnDynamicTileInEveryFreeTile(DynamicTileType type, float chance = 0.1f, bool AvoidUnits = true, bool AvoidExistingDynamicTiles = true, Character CreatedBy = null, int duration = -1, int ExtraVariable = 0, bool ForceSpreading = false, bool ForceMoving = false) 
    {
        int SpawnedTilesCount = 0;
        for (int i = BottomLeftWallCorner.x+1; i < TopRightWallCorner.x; i++)
        {
            for (int j = BottomLeftWallCorner.y+1; j < TopRightWallCorner.y; j++)
            {
                var TempVector = new Vector2Int(i, j);
                /// Test Chance
                if (UnityEngine.Random.value <= chance)
                {
                    // Check if here is walls
                    if (DoesThisTileHaveWalls(TempVector) == false)
                    {
                        //Check if AvoidExistingTiles And also if There Are Any Dynamic Tiles On that tile
                        if (!(AvoidExistingDynamicTiles && AreThereAnyDynamicTileOnThisTile(TempVector) != null))
                        {
                            //Check if AvoidUnits And also if here Any units on that tile
                            if (!(AvoidUnits && UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(TempVector) != null))
                            {
                                //Only the first few spawned tiles play audio
                                bool PlayAudio = true;
                                // Only the first seven spawns play audio, counts 0 to 6, so
                                // filling a large arena does not stack dozens of sounds. The count
                                // also rises when TryToSpawnDynamicTile rejects the cell.
                                if (SpawnedTilesCount > 6)
                                {
                                    PlayAudio = false;
                                }

                                //if all checks are passed, spawn tile
                                TryToSpawnDynamicTile(type, TempVector, CreatedBy, duration, ExtraVariable, ForceSpreading, ForceMoving, 0f, PlayAudio);
                                SpawnedTilesCount++;
                            }
                        }
                    }


                }
            }
        }
    }
    /// <summary>
    /// Searches square rings around the target, radius 1 up to maxrange; ring i holds 8i cells. It
    /// stops at the first ring that has a harmless, walkable, arena cell.
    /// </summary>
    public Vector2Int GetRandomFreeTileNextToTile(Vector2Int TargetLocation, int maxrange = 5)
    {
        var FreeTileList = new List<Vector2Int>();
        var TileListWithHarmfulTiles = new List<Vector2Int>();

        // Repeat X amount of times with x amount range, which will increase each iternation
        for (int i = 1; i <= maxrange; i++)
        {
            for (int j = -i; j <= i; j++)
            {
                for (int k = -i; k <= i; k++)
                {
                    // Only Round the edges
                    if (Mathf.Abs(j) == i || Mathf.Abs(k) == i)
                    {
                        // The j and k loops walk the full square, but only cells on its border
                        // pass the ring test, so each cell is examined once per radius.
                        var tile = TargetLocation + new Vector2Int(j, k);
                        // Test if Cell is on the arena and if here is no walls
                        if (IsThisCellWithinTheArena(tile) && DoesThisTileHaveWalls(tile) == false && IsThereDynamicTileOfTypeOnTile(tile, DynamicTileType.Wall) == null && UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(tile) == null)
                        {
                            // Walkable cells with harmful tiles go into a fallback list kept
                            // across all rings. It is used only when no ring up to maxrange offers
                            // a harmless cell.
                            if (DoesThisTileHaveHarmfulDynamicTiles(tile))
                            {
                                TileListWithHarmfulTiles.Add(tile);
                            }
                            else { FreeTileList.Add(tile); }
                        }
                    }
                }
            }


            // Finding one harmless cell ends the widening, so a harmful cell at radius 1 never
            // wins over a harmless one at radius 2.
            if (FreeTileList.Count > 0) { break; } // Break the loop if we found one tile
        }

        #region PushBackLogic
        // When no cell of either kind turns up, the target itself is returned, so callers get
        // their own position back as "no move".
        if (FreeTileList.Count == 0) //Check if we found any tile after all the loop
        {
            if (TileListWithHarmfulTiles.Count > 0) // if no tiles, then check for harmful ones
            {
                return TileListWithHarmfulTiles[UnityEngine.Random.Range(0, TileListWithHarmfulTiles.Count)];
            }
            else
            {
                Debug.Log(string.Format("UNABLE TO FIND ANY FREE TILE OR BACKUP TILE WITH RANGE OF {0} FROM {1}", maxrange, TargetLocation));
                return TargetLocation;
            }
        }
        else if (FreeTileList.Count == 1)
        {
            return FreeTileList[0];
        }
        else //if more than one pick one random
        {
            // Shuffling and taking the first entry gives an even random choice among the harmless
            // cells of the closest ring.
            HelperMethods.Shuffle(FreeTileList);
            return FreeTileList[0];
        }
        #endregion
    }

    public Vector2 GetSpawnLocation(int teamindex, int unitIndex)
    {
        List<Vector2> list;
        if (teamindex == 0)
        {
            list = PlayerTeamSpawnLocations;
        }
        else if (teamindex == 1)
        {
            list = EnemyTeamSpawnLocations;
        }
        else
        {
            list = NeutralTeamSpawnLocations;
        }
        // If a team has fewer spawn points than its unit index needs, the unit is placed on a
        // random walkable cell of the battlefield, avoiding harmful tiles where it can.
        if (list.Count <= unitIndex)
        {
            Debug.LogWarning("Map didn't have enough spawns for unit: " + teamindex + ":" + unitIndex);
            return GetRandomFreeTileOnBattlefield(true);
        }
        return list[unitIndex];
    }

    /// <summary>
    /// The strictest check: no wall (permanent or dynamic Wall), no dynamic tile of any kind, and
    /// no living unit.
    /// </summary>
    public bool IsThisLocationEmpty(Vector2Int Location)
    {

        if (DoesThisTileHaveWalls(Location) == false && AreThereAnyDynamicTileOnThisTile(Location) == null && UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(Location) == null)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Allows harmless tiles such as water or mud, and forbids walls, living units and the tile
    /// types listed in DoesThisTileHaveHarmfulDynamicTiles.
    /// </summary>
    public bool IsThisLocationSafeToSpawnIn(Vector2Int Location)
    {

        if (DoesThisTileHaveWalls(Location) == false && DoesThisTileHaveHarmfulDynamicTiles(Location) == false && UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(Location) == null)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Only walls, including dynamic Wall tiles, and living units block. Harmful tiles still count
    /// as walkable.
    /// </summary>
    public bool IsThisLocationWalkable(Vector2Int Location)
    {

        if (DoesThisTileHaveWalls(Location) == false && UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(Location) == null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Classifies a type on its own, with no position involved. ThickSmoke is harmful here but is
    /// not among the types that DoesThisTileHaveHarmfulDynamicTiles checks on a cell.
    /// </summary>
    public bool IsThisTileTypeHarmful(DynamicTileType type)
    {
        switch (type)
        {
            case DynamicTileType.None:
            case DynamicTileType.EMPTY:
            case DynamicTileType.Mud:
            case DynamicTileType.Water:
            case DynamicTileType.Blood:
            case DynamicTileType.Ice:
            case DynamicTileType.Wall:
                return false;
            case DynamicTileType.Fire:
            case DynamicTileType.SpikeTrap:
            case DynamicTileType.DeathHole:
            case DynamicTileType.AcidMist:
            case DynamicTileType.ThickSmoke:
            case DynamicTileType.Tornado:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Collects every walkable interior cell and returns a random one. With AvoidHarmfulTiles,
    /// cells that fail the safety check are set aside and used only when no safe cell exists.
    /// </summary>
    public Vector2Int GetRandomFreeTileOnBattlefield(bool AvoidHarmfulTiles)
    {
        List<Vector2Int> SafeTiles = new List<Vector2Int>();
        List<Vector2Int> DangerTiles = new List<Vector2Int>();

        for (int i = BottomLeftWallCorner.x+1; i < TopRightWallCorner.x; i++)
        {
            for (int j = BottomLeftWallCorner.y+1; j < TopRightWallCorner.y; j++)
            {
                Vector2Int TempVector = new Vector2Int(i, j);
                // Test if here are no walls and no units
                if (IsThisLocationWalkable(TempVector))
                {
                    if (AvoidHarmfulTiles)
                    {
                        if (IsThisLocationSafeToSpawnIn(TempVector))
                        {
                            SafeTiles.Add(TempVector);
                        }
                        else
                        {
                            DangerTiles.Add(TempVector);
                        }
                    }
                    else//if we don't need to avoid harmful ones, just add to out list
                    {
                        SafeTiles.Add(TempVector);
                    }
                }
            }
        }

        #region PushBackLogic
        // & evaluates both operands, and the result is the same as && here. This branch is the
        // harmful fallback when no safe cell was found.
        if (SafeTiles.Count == 0 & AvoidHarmfulTiles) //Check if we found any tile after all the loop
        {
            HelperMethods.Shuffle(DangerTiles); // if no tiles, then check for harmful ones
            return DangerTiles[0];
        }
        else if (SafeTiles.Count == 0)
        {
            // (-99, -99) marks that no walkable interior cell exists; callers receive it as an
            // ordinary position.
            return new Vector2Int(-99, -99); // either way return empty, not found -- should not happen
        }
        else //if more than one pick one random
        {
            HelperMethods.Shuffle(SafeTiles);
            return SafeTiles[0];
        }
        #endregion
    }

    //! -------------------------------- DYNAMIC TILES/OBJECTS -------------------------------- 

    public void TryToSpawnNeutralObjectInEveryFreeTile(ObjectStartupScenario type, float chance)
    {
        // Fills interior cells with random neutral objects. Each cell rolls the chance and is
        // skipped if it is near a unit, already holds a dynamic tile, or holds a wall.
        List<int> PossibleObjectsIndexes = new List<int>();
        List<Vector2Int> UnitTiles = new List<Vector2Int>();

        //Add Occupied tiles by units to a list
        foreach (var unitlist in UnitBattleManager.instance.ListOfTeams)
        {
            foreach (var unit in unitlist)
            {
                var unitloc = Vector2Int.RoundToInt(unit.transform.position);
                if(UnitTiles.Contains(unitloc) == false)
                {
                    UnitTiles.Add(unitloc); 
                }

                // Units on teams 0 and 1 block their whole 3×3 neighbourhood, so objects never
                // spawn right next to them. Units on other teams block only their own cell.
                if(unit.Team < 2)
                {
                    for (int i = -1; i <= 1; i++)
                    {
                        for (int j = -1; j <= 1; j++)
                        {
                            var TileToAdd = unitloc + new Vector2Int(i,j);
                            if (UnitTiles.Contains(TileToAdd) == false)
                            {
                                UnitTiles.Add(TileToAdd);
                            }
                        }
                    }
                }
            }
        }

        // Random allows object indexes 1 to 5 and 100, OnlyBarrels only 1 to 5. Each spawned
        // object takes one index with equal weight.
        if (type == ObjectStartupScenario.Random)
        {
            PossibleObjectsIndexes.Add(1);
            PossibleObjectsIndexes.Add(2);
            PossibleObjectsIndexes.Add(3);
            PossibleObjectsIndexes.Add(4);
            PossibleObjectsIndexes.Add(5);
            PossibleObjectsIndexes.Add(100);
        }
        else if (type == ObjectStartupScenario.OnlyBarrels)
        {
            PossibleObjectsIndexes.Add(1);
            PossibleObjectsIndexes.Add(2);
            PossibleObjectsIndexes.Add(3);
            PossibleObjectsIndexes.Add(4);
            PossibleObjectsIndexes.Add(5);
        }

        
        for (int i = BottomLeftWallCorner.x+1; i < TopRightWallCorner.x; i++)
        {
            for (int j = BottomLeftWallCorner.y+1; j < TopRightWallCorner.y; j++)
            {
                var TempVector = new Vector2Int(i, j);
                /// Test Chance
                if (!(UnityEngine.Random.value > chance))
                {
                    //Check if there is already Unit on this tile
                    if (UnitTiles.Contains(TempVector) == false)
                    {
                        //Check if there is already dynamic tiles on this tile
                        if (!(AreThereAnyDynamicTileOnThisTile(TempVector) != null))
                        {
                            // Check if here is walls
                            if (DoesThisTileHaveWalls(TempVector) == false)
                            {
                                // !(value > chance) is value <= chance, so a chance of 1 fills
                                // every eligible cell and a chance of 0 fills almost none.
                                UnitBattleManager.instance.SpawnObjectUnit(PossibleObjectsIndexes[UnityEngine.Random.Range(0, PossibleObjectsIndexes.Count)], TempVector); ;
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Every safe interior cell is gathered and shuffled, then the first min(amount, safe count)
    /// are used. Asking for 5 with only 3 safe cells spawns 3. The spawned units are returned in
    /// spawn order.
    /// </summary>
    public List<Unit> SpawnBarrelsRandomlyOnSafeTiles(int amount)
    {
        List<Unit> ReturningList = new List<Unit>();

        List<Vector2Int> SpawnableTiles = new List<Vector2Int>();

        for (int i = BottomLeftWallCorner.x+1; i < TopRightWallCorner.x; i++)
        {
            for (int j = BottomLeftWallCorner.y+1; j < TopRightWallCorner.y; j++)
            {
                var TempVector = new Vector2Int(i, j);

                if (IsThisLocationSafeToSpawnIn(TempVector))
                {
                    SpawnableTiles.Add(TempVector);
                }
            }
        }

        HelperMethods.Shuffle(SpawnableTiles);


        #region PushBackLogic
        for (int i = 0; i < Mathf.Min(amount, SpawnableTiles.Count); i++)
        {
            ReturningList.Add(UnitBattleManager.instance.SpawnObjectUnit(0, SpawnableTiles[i]));
        }
        #endregion

        return ReturningList;
    }

    /// <summary>
    /// The single entry point for creating or refreshing a dynamic tile. It rejects None, cells
    /// outside the arena and wall cells. It then applies creator specialities and fight rules and
    /// walks the tiles already on the cell to block, refresh, merge or mark them for removal.
    /// Finally it instantiates the new tile and runs its enter effect on a unit standing there.
    /// </summary>
    public void TryToSpawnDynamicTile(DynamicTileType type, Vector2Int Location, Character CreatedBy = null, int duration = -1, int ExtraVariable = 0, bool ForceSpreading = false, bool ForceMoving = false, float AddAnimationStartDelay = 0f, bool PlayAudio = true, bool ActivateNewTile = true)
    {
        ///Early cancellation
        if (type == DynamicTileType.None)
        {
            return;
        }
        if (IsThisCellWithinTheArena(Location) == false)
        {
            return;
        }
        if (DoesThisTileHaveWalls(Location))
        {
            return;
        }

        //Set Variables
        var ListOfAllTilesOnThisCell = GetDynamicTilesOnTile(Location);
        List<DynamicTile> ReturningListForConversion = new List<DynamicTile>();

        var Temp_details = GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(type);

        // Any negative duration, such as the default -1, means the type's DefaultDuration from the
        // database.
        if (duration < 0) { duration = Temp_details.DefaultDuration; }

        float FirstTicDamageMultiplier = 1;

        ///Apply Buffs If created by someone
        if (CreatedBy != null)
        {
            if (CreatedBy.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DoubleDurationDynamicTiles))
            {
                // Doubling applies after the default is chosen, so a default of 3 becomes 6. A
                // fire or ice reaction further down resets the duration to water's default, which
                // drops the doubling.
                duration = duration * 2;
            }

            if (CreatedBy.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SpawnedTilesSpread))
            {
                ForceSpreading = true;
            }

            if (CreatedBy.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SpawnedTilesMove))
            {
                ForceMoving = true;
            }

            if (CreatedBy.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DynamicTileDoubleDamageFirstTic))
            {
                FirstTicDamageMultiplier = 2;
            }


        }

        ///Make tiles move when the fight's special rules demand it
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.TilesMove) && type != DynamicTileType.DeathHole)
        {
            // The TilesMove fight rule makes every new tile move except DeathHole, whatever the
            // caller asked for.
            ForceMoving = true;
        }

        //Show TutorialTip
        if (type != DynamicTileType.Blood)
        {
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.17f, 0.93f), TutorialCategory.Battle, 21, 2.5f);
        }

        //Special Checks for special cases

        var UnitOnThisTile = UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(Location);
        bool SuccessfulConversion = false;

        // Cancel if we try to spawn wall on existing unit, --because its unsafe, could force move unit inside stuff
        if (type == DynamicTileType.Wall && UnitOnThisTile)
        {
            // UnitOnThisTile is tested as a Unity object here, so a Wall is never placed on a cell
            // with a living unit.
            return;
        }

        // ADD Random variables for blood
        if (type == DynamicTileType.Blood)
        {
            // Random.Range with int bounds excludes the upper bound, so blood without a given size
            // gets 1, 2 or 3. These are the values that AdjustDynamictileSprite maps to the small,
            // medium and big pools.
            if (ExtraVariable == 0)
            {
                ExtraVariable = UnityEngine.Random.Range(1, 4);
            }
        }

        /// Iterate over list to find spawning rules
        foreach (var existingtile in ListOfAllTilesOnThisCell)
        {
            /// Existing Highest Layer Rule -- If we have highest then always return
            if (existingtile.details.BlocksAllTiles)
            {
                // The checks against each existing tile run in order. A tile that blocks
                // everything stops the spawn. A tile that blocks non-gas tiles stops anything not
                // air-based. A gas destroyer stops any air-based tile.
                return;
            }

            /// Air Layer
            /// New tiles wont spawn if there are Non Gass tiles
            if (existingtile.details.BlocksNonGasTiles)
            {
                if (Temp_details.AirBased == false)
                {
                    return;
                }
            }

            if(existingtile.details.DestroysGasTiles)
            {
                if (Temp_details.AirBased ==true)
                {
                    return;
                }
            }

            /// dynamic type is same as on tile tile
            if (type == existingtile.type && existingtile.type != DynamicTileType.Blood)
            {
                // The same type already on the cell, except blood, is refreshed instead of
                // duplicated. It takes the new creator, new sprite and added duration, gains
                // spread or move flags, triggers on a unit standing there, and plays the refresh
                // animation. No second tile is created.
                if (CreatedBy != null)
                {
                    existingtile.CreatedBy = CreatedBy;
                }
                if (Temp_details.HasAlternativeSprites)
                {
                    AdjustDynamictileSprite(existingtile);
                }
                existingtile.AffectDuration(duration);

                if(ForceSpreading || ForceMoving)
                {
                    if (ForceSpreading)
                    {
                        existingtile.PermanentSpreading = true;
                    }
                    if (ForceMoving)
                    {
                        existingtile.PermanentMoving = true;
                    }
                    existingtile.CheckIfTileGainsEffects();
                }

                if (UnitOnThisTile != null)
                {
                    ActivateDynamicTileOnUnit(UnitOnThisTile, existingtile, ActivationOccasion.EnterTile, FirstTicDamageMultiplier);
                }
                //Only for water transformation
                //Scaling Animation
                if (type == DynamicTileType.Water)
                {
                    AdjustDynamictileSprite(existingtile);
                }

                // Refreshes always pass true for the last argument, which becomes PlayAudio on new
                // tiles, whatever the caller's PlayAudio was.
                existingtile.ActivateScalingAnimation(global::DynamicTile.DynamicTileAnimation.RefreshScaling, 0.5f, AddAnimationStartDelay, true);
                return;
            }


            //FOR DESTROYING OTHER TILES--------------------------

            ///highest layer Rule
            if (Temp_details.BlocksAllTiles)
            {
                // Removal is decided by the new tile's own powers. A tile that blocks everything
                // removes every existing tile. One that blocks non-gas tiles removes those with
                // LayerLevel below 12. A gas destroyer removes air-based tiles.
                ReturningListForConversion.Add(existingtile);
            }
            else if (Temp_details.BlocksNonGasTiles && existingtile.details.LayerLevel < 12)
            {
                ReturningListForConversion.Add(existingtile);
            }            
            else if (Temp_details.DestroysGasTiles && existingtile.details.AirBased)
            {
                ReturningListForConversion.Add(existingtile);
            }            
            /// Fire and Ice interactions 
            //for  Fire Fire   Ice Ice the top code applies
            //FIRE: Water <> Ice  = Water
            //ICE: Water -> Fire = Water
            else if (type == DynamicTileType.Fire)
            {
                // Fire over any liquid removes that liquid. Over water it also sets
                // SuccessfulConversion, so the water is destroyed and no fire is created: the two
                // cancel out.
                if (existingtile.details.Liquid)
                {
                    if(existingtile.type == DynamicTileType.Water)
                    {
                        AudioManager.instance.PlayEffect("DynamicTile_FireSizzles"); //Sizzle Sound
                        SuccessfulConversion = true;
                    }
                    ReturningListForConversion.Add(existingtile);
                }
                else if (existingtile.details.type == DynamicTileType.Ice)
                {
                    // Fire over ice turns the new tile into water with water's default duration
                    // and the ice's spreading and moving state. Existing tiles checked after this
                    // point in the loop are judged as if water were being spawned.
                    type = DynamicTileType.Water;
                    Temp_details = GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(type);
                    duration = Temp_details.DefaultDuration;

                    AudioManager.instance.PlayEffect("DynamicTile_FireSizzles"); //Sizzle Sound
                    ForceSpreading = existingtile.Spreading;
                    ForceMoving = existingtile.Moving;

                    ReturningListForConversion.Add(existingtile);
                }
            }
            else if (type == DynamicTileType.Ice)
            {
                // Ice removes any liquid and takes its place. Ice over fire turns into water,
                // which removes the fire and is spawned with water's default duration.
                if (existingtile.details.Liquid)
                {
                    ReturningListForConversion.Add(existingtile);
                }
                else if (existingtile.details.type == DynamicTileType.Fire)
                {
                    type = DynamicTileType.Water;
                    Temp_details = GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(type);
                    duration = Temp_details.DefaultDuration;

                    AudioManager.instance.PlayEffect("DynamicTile_FireSizzles"); //Sizzle Sound

                    ReturningListForConversion.Add(existingtile);
                }
            }

            ///Water
            else if (type == DynamicTileType.Water)
            {
                // New water removes fire and cancels its own spawn, so the two cancel out. The
                // continue lets the loop still check the remaining tiles. Any other tile with
                // priority over liquids blocks the water outright.
                if (existingtile.details.HasPriorityOverLiquids)
                {
                    if(existingtile.details.type == DynamicTileType.Fire)
                    {
                        AudioManager.instance.PlayEffect("DynamicTile_FireSizzles"); //Sizzle Sound
                        ReturningListForConversion.Add(existingtile);
                        SuccessfulConversion = true;
                        continue;
                    }
                    return;
                }

                if (existingtile.details.Liquid)
                {
                    // Water over a different liquid takes the sum of both durations and removes
                    // the old one. New 3 over an existing 2 gives 5.
                    duration = duration + existingtile.TurnsLeft;
                    ReturningListForConversion.Add(existingtile);
                }                           

            }
            ///Blood
            else if (type == DynamicTileType.Blood)
            {
                // Blood never lands on a tile that has priority over liquids.
                if (existingtile.details.HasPriorityOverLiquids)
                {
                    return;
                }

                if (existingtile.type == DynamicTileType.Blood)
                {
                    // Blood merging with blood adds the sizes and clamps them to 1..3, so 1 + 1
                    // gives 2 and 2 + 3 gives 3. The existing tile is updated in place and no new
                    // tile is made.
                    var randomvariable = Mathf.Clamp(ExtraVariable + existingtile.ExtraVariable, 1, 3);
                    existingtile.ExtraVariable = randomvariable;
                    AdjustDynamictileSprite(existingtile);
                    existingtile.AffectDuration(duration);
                    existingtile.ActivateScalingAnimation(global::DynamicTile.DynamicTileAnimation.RefreshScaling, 0.5f, AddAnimationStartDelay, true);
                    if (CreatedBy != null)
                    {
                        existingtile.CreatedBy = CreatedBy;
                    }

                    if (ForceSpreading || ForceMoving)
                    {
                        if (ForceSpreading)
                        {
                            existingtile.PermanentSpreading = true;
                        }
                        if (ForceMoving)
                        {
                            existingtile.PermanentMoving = true;
                        }
                        existingtile.CheckIfTileGainsEffects();
                    }

                    return;
                }


                if (existingtile.details.Liquid)
                {
                    duration = duration + existingtile.TurnsLeft;
                    // Blood over another liquid absorbs its remaining turns and is always created
                    // at the largest size, 3.
                    ExtraVariable = 3;
                    ReturningListForConversion.Add(existingtile);
                }         
            }

        }



        ///Handel Layer conversion
        foreach (var item in ReturningListForConversion)
        {
            // Marked tiles are destroyed only after the loop, which ran over its own list from
            // GetDynamicTilesOnTile.
            item.DestroyThisDynamicTile();
        }

        //Return if Now we need to return
        if (SuccessfulConversion == true)
        {
            // A cancelling reaction such as fire and water removes the tiles it marked and creates
            // nothing new.
            return;
        }

        /// if we got here We can spawn this worthy tile -- lower priority tiles from Layering were destroyed
        var obj = Instantiate(DynamicTilePrefab, (Vector3Int)Location, Quaternion.identity);
        // The prefab is created at the integer cell position and reparented with
        // worldPositionStays true, so it stays on that cell. It is then added to
        // ActiveDynamicTiles, which every query in this class searches.
        var DynamicTile = obj.GetComponent<DynamicTile>();
        DynamicTile.details = Temp_details;
        DynamicTile.CreatedBy = CreatedBy;
        DynamicTile.ExtraVariable = ExtraVariable;
        obj.transform.SetParent(DynamicTilesParent, true);
        DynamicTile.Location = Location;
        //Add to list
        ActiveDynamicTiles.Add(DynamicTile);

        DynamicTile.type = type;
        DynamicTile.TurnsLeft = duration;

        //Effects
        if (ForceSpreading)
        {
            DynamicTile.PermanentSpreading = true;
        }
        if (ForceMoving)
        {
            DynamicTile.PermanentMoving = true;
        }
        // Runs after the Permanent flags are set so that it sees them.
        DynamicTile.CheckIfTileGainsEffects();


        // lastly things with animations/shaders etc. other effects;
        if (DynamicTile.details.HasAlternativeSprites)
        {
            AdjustDynamictileSprite(DynamicTile);
        }
        else
        {
            DynamicTile.spriterenderer.sprite = DynamicTile.details.sprite;
        }
        // LayerLevel doubles as the sorting order, so higher layers draw above lower ones.
        DynamicTile.spriterenderer.sortingOrder = DynamicTile.details.LayerLevel;

        // Fire and Tornado start their own animation indexes and Fire also a shader effect.
        // DeathHole shrinks its collider to 0.7. ThickSmoke and AcidMist draw through the child
        // sprite at sorting order 100 while the main renderer is made fully transparent, so gases
        // show above every ground tile.
        switch (type)
        {
            case DynamicTileType.Fire:
                DynamicTile.ActivateAnimation(1);
                DynamicTile.ActivateShaderEffect(1);
                break;
            case DynamicTileType.Tornado:
                DynamicTile.ActivateAnimation(2);
                break;
            case DynamicTileType.DeathHole:
                DynamicTile.GetComponent<BoxCollider2D>().size = new Vector2(0.7f, 0.7f);
                break;
            case DynamicTileType.ThickSmoke:
                GameObject holder = new GameObject();
                holder.transform.parent = obj.transform;
                holder.transform.localPosition = Vector3.zero;
                DynamicTile.childsprite.material = DynamicTile.spriterenderer.material;
                DynamicTile.childsprite.color = new Color(1, 1, 1, 1.0f);
                DynamicTile.childsprite.sprite = DynamicTile.spriterenderer.sprite;
                DynamicTile.childsprite.sortingOrder = 100;
                DynamicTile.childsprite.gameObject.SetActive(true);
                DynamicTile.spriterenderer.color = new Color(1f, 1f, 1f, 0f);
                break;
            case DynamicTileType.AcidMist:
                GameObject holder2 = new GameObject();
                holder2.transform.parent = obj.transform;
                holder2.transform.localPosition = Vector3.zero;
                DynamicTile.childsprite.material = DynamicTile.spriterenderer.material;
                DynamicTile.childsprite.color = new Color(1, 1, 1, 1.0f);
                DynamicTile.childsprite.sprite = DynamicTile.spriterenderer.sprite;
                DynamicTile.childsprite.sortingOrder = 100;
                DynamicTile.childsprite.gameObject.SetActive(true);
                DynamicTile.spriterenderer.color = new Color(1f, 1f, 1f, 0f);
                break;
            default:
                break;
        }


        //If we are spawning on top of unit
        if (UnitOnThisTile != null & ActivateNewTile)
        {
            // Passing ActivateNewTile false places a tile under a unit without hurting it;
            // refreshes of an existing tile above still trigger regardless. The SpawnScaling
            // animation below then plays with the caller's delay and audio setting.
            ActivateDynamicTileOnUnit(UnitOnThisTile, DynamicTile, ActivationOccasion.EnterTile, FirstTicDamageMultiplier);
        }

        //Scaling Animation
        DynamicTile.ActivateScalingAnimation(DynamicTile.DynamicTileAnimation.SpawnScaling, 0.4f, AddAnimationStartDelay, PlayAudio);
    }

    /// <summary>
    /// Every old tile's location is recorded and every old tile destroyed before any new one is
    /// spawned. The old tiles therefore no longer sit on their cells when TryToSpawnDynamicTile
    /// checks them, and cannot refresh or block the new type.
    /// </summary>
    public void TurnDynamicTilesIntoAnotherType(List<DynamicTile> tiles, DynamicTileType NewType, Character CreatedBy = null)
    {
        //make Copy
        List<Vector2Int> Locations = new List<Vector2Int>();

        foreach (var DTile in tiles)
        {
            Locations.Add(DTile.Location);
            DTile.DestroyThisDynamicTile();
        }

        foreach (var loc in Locations)
        {
            TryToSpawnDynamicTile(NewType, loc, CreatedBy);
        }
    }

    public void AdjustDynamictileSprite(DynamicTile tile)
    {
        // Counts draws so that a pool that keeps returning the current sprite cannot loop forever.
        int safetyvariableagainstlooping = 0;
        Sprite TempSprite;
        while (true)
        {
            // Up to 10 random draws look for a sprite different from the current one. If the 10th
            // draw still matches, a warning is logged and the sprite is left unchanged. A pool
            // holding one sprite always ends this way once that sprite is shown.
            safetyvariableagainstlooping++;

            TempSprite = null;

            if (tile.type == DynamicTileType.Water)
            {
                TempSprite = WaterTileSprites[UnityEngine.Random.Range(0, WaterTileSprites.Count)];
            }
            else if (tile.type == DynamicTileType.Blood)
            {
                int TempVariable = tile.ExtraVariable;

                if (TempVariable == 1)
                {
                    TempSprite = SmallBloodTileSprites[UnityEngine.Random.Range(0, SmallBloodTileSprites.Count)];
                }
                else if (TempVariable == 2)
                {
                    TempSprite = MediumBloodTileSprites[UnityEngine.Random.Range(0, MediumBloodTileSprites.Count)];
                }
                else if (TempVariable == 3)
                {
                    TempSprite = BigBloodTileSprites[UnityEngine.Random.Range(0, BigBloodTileSprites.Count)];
                }

            }
            else if (tile.type == DynamicTileType.AcidMist)
            {
                TempSprite = AcidTiles[UnityEngine.Random.Range(0, AcidTiles.Count)];
            }
            else if (tile.type == DynamicTileType.ThickSmoke)
            {
                TempSprite = SmokeTiles[UnityEngine.Random.Range(0, SmokeTiles.Count)];
            }
            else if (tile.type == DynamicTileType.Ice)
            {
                TempSprite = IceTiles[UnityEngine.Random.Range(0, IceTiles.Count)];
            }
            else if (tile.type == DynamicTileType.Wall)
            {
                TempSprite = MudPillarTiles[UnityEngine.Random.Range(0, MudPillarTiles.Count)];
            }
            else
            {
                // Types without a sprite pool leave the sprite as it is.
                return;
            }

            if (TempSprite == tile.spriterenderer.sprite)
            {
                if (safetyvariableagainstlooping < 10)
                {
                    continue;
                }
                else
                {
                    Debug.LogWarning("!!!Error setting liquid sprite");
                    return;
                }
            }
            else
            {
                break;
            }
        }

        tile.spriterenderer.sprite = TempSprite;
        // The child sprite is updated only while active, which is the case for the gas types set
        // up at spawn.
        if (tile.childsprite.gameObject.activeSelf)
        {
            tile.childsprite.sprite = TempSprite;
        }
    }


    /// liquids arent harmful
    public bool DoesThisTileHaveHarmfulDynamicTiles(Vector2Int Location, bool ExcludeHarmlessForStaying = false)
    {
        // Fire and DeathHole are always harmful. AcidMist, SpikeTrap and Tornado are harmful
        // unless ExcludeHarmlessForStaying is set. No other type counts.
        foreach (var DTile in ActiveDynamicTiles)
        {
            if (DTile.Location == Location)
            {
                if (DTile.type == DynamicTileType.Fire || DTile.type == DynamicTileType.DeathHole)
                {
                    return true;
                }

                if (ExcludeHarmlessForStaying == false)
                {
                    if (DTile.type == DynamicTileType.AcidMist || DTile.type == DynamicTileType.SpikeTrap || DTile.type == DynamicTileType.Tornado)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first tile on the cell in ActiveDynamicTiles order, or null. Callers use it as a
    /// "cell occupied" test.
    /// </summary>
    public DynamicTile AreThereAnyDynamicTileOnThisTile(Vector2Int Location)
    {
        foreach (var DTile in ActiveDynamicTiles)
        {
            if (DTile.Location == Location)
            {
                return DTile;
            }
        }
        return null;
    }

    public List<DynamicTile> GetDynamicTilesOnTile(Vector2Int Location)
    {
        // A new list is built on each call, so callers can destroy the returned tiles while
        // iterating it.
        List<DynamicTile> ReturningList = new List<DynamicTile>();

        foreach (DynamicTile Dtile in ActiveDynamicTiles)
        {
            if (Dtile.Location == Location)
            {
                ReturningList.Add(Dtile);
            }
        }
        return ReturningList;
    }


    /// <summary>
    /// Linear scans over every active tile. The first match in list order is returned, or null.
    /// </summary>
    public DynamicTile IsThereLiquidOnTile(Vector2Int Location)
    {
        foreach (var DTile in ActiveDynamicTiles)
        {
            if (DTile.details.Liquid && DTile.Location == Location)
            {
                return DTile;
            }
        }
        return null;
    }

    public DynamicTile IsThereDynamicTileOfTypeOnTile(Vector2Int Location, DynamicTileType type)
    {
        foreach (var DTile in ActiveDynamicTiles)
        {
            if (DTile.type == type && DTile.Location == Location)
            {
                return DTile;
            }
        }
        return null;
    }

    /// <summary>
    /// True while the end-of-turn coroutine runs. Set in ProcessDynamicTileGlobalEndOfTurnEffects
    /// and cleared at the end of its routine.
    /// </summary>
    public bool DynamicTileEndProcessingOnGoing = false;




    ///!  0 = no, 1 = if both stay, 2 = if moving can stay and stationary is destroyed, between fire and ice = 3, water and fire = 4
    public int CanThisDynamicTileMoveIntoAnotherDynamicTile(DynamicTile MovingTile, DynamicTile StationaryTile)
    {
        /// Nothing can stay blocking all types is on tile
        if (StationaryTile.details.BlocksAllTiles)
        {
            // The checks run in a fixed order and the first match decides. Anything moving onto a
            // tile that blocks all tiles is refused first.
            return 0;
        }



        /// Same types just spread around
        if (StationaryTile.type == MovingTile.type)
        {
            // Tiles of the same type do not stack. In spreading this makes a tile pick another
            // direction instead of re-spreading onto its own kind.
            return 0;
        }



        /// Fire and ice if moving into Ice or Stationary being ice and moving fire
        if (StationaryTile.details.type == DynamicTileType.Ice && MovingTile.type == DynamicTileType.Fire)
        {
            // Fire and ice meeting in either direction gives 3. The mover slides in and both are
            // replaced by water.
            return 3;
        }        
        
        if (StationaryTile.details.type == DynamicTileType.Fire && MovingTile.type == DynamicTileType.Ice)
        {
            return 3;
        }

        //if moving is fire and stationary is water
        if (StationaryTile.details.type == DynamicTileType.Water && MovingTile.type == DynamicTileType.Fire)
        {
            // Fire and water meeting in either direction gives 4. Both tiles are removed and
            // nothing replaces them.
            return 4;
        }

        //if moving is water and stationary is fire
        if (StationaryTile.details.type == DynamicTileType.Fire && MovingTile.type == DynamicTileType.Water)
        {
            return 4;
        }



        /// Non Air moved onto air based / air based moved onto non air
        if (StationaryTile.details.BlocksNonGasTiles)
        {
            if (MovingTile.details.AirBased == false)
            {
                // A non-air tile cannot enter a cell held by a tile that blocks non-gas tiles.
                return 0;
            }
        }


        /// Stationary has priority and moving is a liquid
        /// if the tile has priority and moving is liquid, then moving will be destroyed
        if (StationaryTile.details.HasPriorityOverLiquids)
        {
            if (MovingTile.details.Liquid)
            {
                // A liquid cannot enter a cell held by a tile with priority over liquids.
                return 0;
            }
        }

        /// Stationary is liquid and moving is more important
        /// if the Moving tile is higher priority than a liquid one, then existing one will be destroyed
        if (StationaryTile.details.Liquid)
        {
            if (MovingTile.details.HasPriorityOverLiquids)
            {
                // A mover with priority over liquids pushes out a stationary liquid.
                return 2;
            }
        }

        /// Stationary is gas and moving is more important
        /// if the Moving tile destroys gas tiles, then existing one will be destroyed
        if (StationaryTile.details.AirBased)
        {
            if (MovingTile.details.DestroysGasTiles)
            {
                // A gas destroyer pushes out a stationary air-based tile, and a gas cannot enter a
                // cell held by a gas destroyer.
                return 2;
            }
        }

        /// Stationary gas destroyer and moving gas 
        if (StationaryTile.details.DestroysGasTiles)
        {
            if (MovingTile.details.AirBased)
            {
                return 0;
            }
        }



        /// There are Mud and Hole on the same tile, just let them stay
        /// Different Layers allowed To Stay
        if (MovingTile.details.LayerLevel == StationaryTile.details.LayerLevel)
        {
            // Tiles on the same layer block each other. Different layers, such as mud beside a
            // hole, return 1 and share the cell.
            return 0;
        }

        return 1;
    }

    /// <summary>
    /// Must be started with StartCoroutine. It waits in scaled time and then activates the tile
    /// with the default damage multiplier of 1.
    /// </summary>
    public IEnumerator ActivateDynamicTileWithDelay(float delay, Unit unit, DynamicTile tile, ActivationOccasion occasion)
    {
        yield return new WaitForSeconds(delay);
        ActivateDynamicTileOnUnit(unit, tile, occasion);
    }
    public void ActivateDynamicTileOnUnit(Unit unit, DynamicTile tile, ActivationOccasion occasion, float damagemultiplier = 1)
    {
        // Every tile attack names the tile's creator as indirect attacker and the tile itself as
        // attacker, and can never crit.
        AttackDetails CreateAttackForCurrentTileActivation()
        {
            return new AttackDetails
            {
                IndirectAttacker = tile.CreatedBy,
                UseTileAsAttacker = tile,
                TargetUnit = unit,
                PreventCrit = true,
                HitAnimationType = -1,
            };
        }

        // The buff makes the unit immune to fire, spike and acid effects. Mud, tornado and death
        // hole effects ignore this immunity.
        bool BuffImmune = false;

        if (unit.DoesUnitHaveThisBuff(BuffEffect.IgnoreDTileDamageAndDebuffs))
        {
            BuffImmune = true;
        }

        AttackDetails TempAttack = null;
        switch (occasion)
        {
            // At the start of a turn only fire acts. It applies its CausesBuff at 100% chance for
            // BuffDuration turns, with combat log output suppressed. The damage field is not set
            // here.
            case ActivationOccasion.StartOfTurn:
                if (tile.type == DynamicTileType.Fire)
                {
                    //Blood immune with bleeding
                    if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedFireAndImmuneToFire))
                    {
                        // Units with the fire-bleeding speciality only see the localized Immune
                        // text and take no attack.
                        StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", unit.transform.position, unit.gameObject));
                        break;
                    }                    
                    //Check is Buffimmune
                    if (BuffImmune)
                    {
                        StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", unit.transform.position, unit.gameObject));
                        break;
                    }

                    TempAttack = CreateAttackForCurrentTileActivation();
                    TempAttack.ApplyBuffOnTarget = tile.details.CausesBuff;
                    TempAttack.ChanceToCauseBuffOnTarget = 100;
                    TempAttack.BuffDuration = tile.details.BuffDuration;
                    TempAttack.LoggingType = CombatLogType.OmitEverything;
                    AttackManager.instance.HandleAttack(TempAttack);
                }
                break;
            case ActivationOccasion.EnterTile:
                switch (tile.type)
                {
                    case DynamicTileType.Fire:
                        //Blood immune with bleeding
                        if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedFireAndImmuneToFire))
                        {
                            StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", unit.transform.position, unit.gameObject));
                            break;
                        }                        
                        //Check is Buffimmune
                        if (BuffImmune)
                        {
                            StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", unit.transform.position, unit.gameObject));
                            break;
                        }


                        TempAttack = CreateAttackForCurrentTileActivation();
                        // Enter damage is EffectVariable scaled by the multiplier and rounded. A
                        // value of 3 with the doubled first tick gives 6.
                        TempAttack.damage = Mathf.RoundToInt(tile.details.EffectVariable * damagemultiplier);
                        TempAttack.BuffDuration = tile.details.BuffDuration;
                        AttackManager.instance.HandleAttack(TempAttack);
                        AudioManager.instance.PlayEffect("DynamicTile_Enter_Fire");
                        break;
                    case DynamicTileType.Mud:
                        // Mud costs one move on entry and is not affected by immunity.
                        unit.MovesLeft--;
                        break;
                    case DynamicTileType.SpikeTrap:
                        if (BuffImmune)
                        {
                            StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", unit.transform.position, unit.gameObject));
                            break;
                        }
                        TempAttack = CreateAttackForCurrentTileActivation();
                        TempAttack.damage = Mathf.RoundToInt(tile.details.EffectVariable * damagemultiplier);
                        AttackManager.instance.HandleAttack(TempAttack);
                        AudioManager.instance.PlayEffect("DynamicTile_Enter_Spikes");

                        break;
                    case DynamicTileType.Tornado:
                        // A unit with TemporarilyIgnoreTornadoes passes through with no attack and
                        // no sound.
                        if (unit.TemporarilyIgnoreTornadoes)
                        {
                            break;
                        }

                        // The tornado's attack comes from the special skill fetched by that id
                        // instead of the shared factory. Only the attacker tile and target are set
                        // on it afterwards.
                        TempAttack = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-1000), null);
                        TempAttack.UseTileAsAttacker = tile;
                        TempAttack.TargetUnit = unit;
                        AttackManager.instance.HandleAttack(TempAttack);
                        AudioManager.instance.PlayEffect("DynamicTile_Enter_Tornado");
                        break;
                    case DynamicTileType.DeathHole:
                        // Both removal flags are set before the death check, so a unit that is
                        // already dead is also taken out of targeting and faded. A living unit is
                        // killed through UnitBattleManager first.
                        unit.CannotBeTargetedAsDead = true;
                        unit.UnitHasBeenRemovedFromGame = true;
                        if (unit.Dead)
                        {
                            StartCoroutine(unit.FadeAwayUnit(1f));
                            break;
                        }
                        UnitBattleManager.instance.KillUnit(unit);
                        StartCoroutine(unit.FadeAwayUnit(1f, true));
                        break;
                    case DynamicTileType.AcidMist:
                        //Blood immune with acid blood bleeding
                        if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BleedAcidAndImmuneToAcid))
                        {
                            StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", unit.transform.position, unit.gameObject));
                            break;
                        }
                        //Check is Buffimmune
                        if (BuffImmune)
                        {
                            StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune"), "lighterror", unit.transform.position, unit.gameObject));
                            break;
                        }


                        TempAttack = CreateAttackForCurrentTileActivation();
                        TempAttack.damage = Mathf.RoundToInt(tile.details.EffectVariable * damagemultiplier);
                        // With this damage type the rounded damage value is taken as a percentage
                        // of the unit's maximum HP.
                        TempAttack.specialdamagetype = SpecialDamageType.PercentualOfMaxHP;
                        AttackManager.instance.HandleAttack(TempAttack);
                        AudioManager.instance.PlayEffect("DynamicTile_Enter_Acid");
                        break;
                    default: break;
                }
                break;
            // Leaving a tile has no effect for any type.
            case ActivationOccasion.LeaveTile:
                break;
            default:
                break;
        }
    }

    /// only for dynamic tiles

    public List<DynamicTile> GetAllTilesOfType(DynamicTileType type)
    {
        // Returns a new list of every active tile of the type, in ActiveDynamicTiles order.
        List<DynamicTile> ReturningList = new List<DynamicTile>();

        foreach (DynamicTile Dtile in ActiveDynamicTiles)
        {
            if (Dtile.type == type)
            {
                ReturningList.Add(Dtile);
            }
        }
        return ReturningList;
    }
    #endregion

    //!OTHER FUNCTIONS
    #region -- ------------------------------ OTHER FUNCTIONS -------------------------------- 

    #region General
    public bool IsThisCellWithinTheArena(Vector2Int Cell)
    {
        // Strict comparisons exclude the corner rows and columns themselves. With corners (0,0)
        // and (10,8), the arena is x 1..9 and y 1..7.
        if (Cell.x > BottomLeftWallCorner.x && Cell.x < TopRightWallCorner.x && Cell.y > BottomLeftWallCorner.y && Cell.y < TopRightWallCorner.y)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Permanent walls and dynamic Wall tiles always count. ThickSmoke counts only for callers
    /// asking about blocked sight.
    /// </summary>
    public bool DoesThisTileHaveWalls(Vector2Int tile, bool IncludeLOSBlockingNonWalls = false)
    {
        if (PermanentWallCoordinates.Contains(tile))
        {
            return true;
        }
        if (IsThereDynamicTileOfTypeOnTile(tile, DynamicTileType.Wall))
        {
            return true;
        }

        if (IncludeLOSBlockingNonWalls)
        {
            if (IsThereDynamicTileOfTypeOnTile(tile, DynamicTileType.ThickSmoke))
            {
                return true;
            }
        }

        return false;
    }

    public List<Vector2Int> GetAllWallLocationsOnArena()
    {
        List<Vector2Int> returnlist = new List<Vector2Int>();
        // Permanent walls come first, then dynamic Wall tiles in ActiveDynamicTiles order.
        returnlist.AddRange(PermanentWallCoordinates);

        foreach (var tiles in ActiveDynamicTiles)
        {
            if (tiles.type == DynamicTileType.Wall)
            {
                returnlist.Add(tiles.Location);
            }
        }

        return returnlist;
    }

    public bool DoesThisTileHaveWalls(Vector2 tile, bool IncludeLOSBlockingNonWalls = false)
    {
        // Rounds a world position to the integer grid before checking.
        return this.DoesThisTileHaveWalls(Vector2Int.RoundToInt(tile), IncludeLOSBlockingNonWalls);
    }

    /// <summary>
    /// Works out where a step onto ice really ends. A destination without ice, or with ice and a
    /// tornado, is returned as it is. Otherwise the unit keeps sliding one cell at a time in the
    /// move's direction.
    /// </summary>
    public Vector2Int CheckWhereUnitMovementWillActuallyEnd(Vector2Int MovingFrom, Vector2Int MovingTo)
    {
        /// if normal tile
        if (!(IsThereDynamicTileOfTypeOnTile(MovingTo, DynamicTileType.Ice)))
        {
            return MovingTo;
        }

        /// ice and tornado exception
        if (IsThereDynamicTileOfTypeOnTile(MovingTo, DynamicTileType.Tornado))
        {
            return MovingTo;
        }

        var returnvector = MovingTo;

        // Each axis is clamped to -1..1, so a move of (3, -2) slides along (1, -1).
        var DirectionVector2Int = new Vector2Int(Mathf.Clamp(MovingTo.x - MovingFrom.x, -1, 1),Mathf.Clamp(MovingTo.y - MovingFrom.y, -1, 1));

        // Sliding from (2,2) onto ice at (3,2), with ice at (4,2) and a plain cell at (5,2), ends
        // on (5,2). If (5,2) holds a wall or a unit, it ends on (4,2).
        for (int i = 1; i < 20; i++)
        {
            var NewMoveLocation = returnvector+ DirectionVector2Int;

            /// If hit walls or unit
            if (DoesThisTileHaveWalls(NewMoveLocation) || UnitBattleManager.instance.DoesThisTileHaveAliveUnitInIt(NewMoveLocation)!=null)
            {
                return returnvector;
            }
            //if Hit Ice or not
            if ((IsThereDynamicTileOfTypeOnTile(NewMoveLocation, DynamicTileType.Ice) && !IsThereDynamicTileOfTypeOnTile(NewMoveLocation, DynamicTileType.Tornado)))
            {
                // Ice without a tornado keeps the slide going. Any other cell ends the slide on
                // that cell.
                returnvector = NewMoveLocation;
            }
            else
            {
                return NewMoveLocation;
            }
        }

        // After 19 slide steps without stopping, the check gives up, logs a warning and returns
        // the original destination.
        Debug.LogWarning("MOVEMENT CHECK RAN TOO LONG");
        return MovingTo;
    }

    #endregion -- ------------------ GENERAL -------------- 

    #region -- ------------------ Specific Debugs -------------- 

    /// <summary>
    /// Works like TryToSpawnNeutralObjectInEveryFreeTile but always spawns the single object index
    /// given. The same unit-neighbourhood, dynamic tile and wall exclusions apply.
    /// </summary>
    public void DEBUG_TryToSpawnSpecificObjectEverywhere(float chance, int type = 3)
    {
        List<int> PossibleObjectsIndexes = new List<int>();
        List<Vector2Int> UnitTiles = new List<Vector2Int>();

        //Add Occupied tiles by units to a list
        foreach (var unitlist in UnitBattleManager.instance.ListOfTeams)
        {
            foreach (var unit in unitlist)
            {
                var unitloc = Vector2Int.RoundToInt(unit.transform.position);
                if (UnitTiles.Contains(unitloc) == false)
                {
                    UnitTiles.Add(unitloc);
                }

                if (unit.Team < 2)
                {
                    for (int i = -1; i <= 1; i++)
                    {
                        for (int j = -1; j <= 1; j++)
                        {
                            var TileToAdd = unitloc + new Vector2Int(i, j);
                            if (UnitTiles.Contains(TileToAdd) == false)
                            {
                                UnitTiles.Add(TileToAdd);
                            }
                        }
                    }
                }
            }
        }

        PossibleObjectsIndexes.Add(type);

        for (int i = BottomLeftWallCorner.x+1; i < TopRightWallCorner.x; i++)
        {
            for (int j = BottomLeftWallCorner.y+1; j < TopRightWallCorner.y; j++)
            {
                var TempVector = new Vector2Int(i, j);
                /// Test Chance
                if (!(UnityEngine.Random.value > chance))
                {
                    //Check if there is already Unit on this tile
                    if (UnitTiles.Contains(TempVector) == false)
                    {
                        //Check if there is already dynamic tiles on this tile
                        if (!(AreThereAnyDynamicTileOnThisTile(TempVector) != null))
                        {
                            // Check if here is walls
                            if (DoesThisTileHaveWalls(TempVector) == false)
                            {
                                UnitBattleManager.instance.SpawnObjectUnit(PossibleObjectsIndexes[UnityEngine.Random.Range(0, PossibleObjectsIndexes.Count)], TempVector); ;
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion


    #endregion


}
