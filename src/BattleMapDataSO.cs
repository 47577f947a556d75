using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Map layout asset stored as paired lists per tilemap layer; each Locations list is matched by
/// index to its Tiles list, so both lists of a pair must keep the same length and order or tiles
/// land on the wrong cells.
/// </summary>
[CreateAssetMenu(fileName = "New Map SO", menuName = "Map")]
public class BattleMapDataSO : ScriptableObject
{
    /// <summary>
    /// Tile locations of where the tiles needs to go
    /// </summary>
    public List<Vector3Int> BackgroundTileLocations;
    /// <summary>
    /// The accompanying Tile names at the <see cref="BackgroundTileLocations"/> mentioned
    /// </summary>
    public List<TileBase> BackgroundTiles;

    /// <summary>
    /// Tile locations of where the tiles needs to go
    /// </summary>
    public List<Vector3Int> BackgroundVisualsTileLocations;
    /// <summary>
    /// The accompanying Tile names at the <see cref="BackgroundVisualsTileLocations"/> mentioned
    /// </summary>
    public List<TileBase> BackgroundVisualsTiles;

    /// <summary>
    /// Tile locations of where the tiles needs to go
    /// </summary>
    public List<Vector3Int> AlwaysBelowUnits_BottomLocations;
    /// <summary>
    /// The accompanying Tile names at the <see cref="AlwaysBelowUnits_BottomLocations"/> mentioned
    /// </summary>
    public List<TileBase> AlwaysBelowUnits_BottomTiles;

    /// <summary>
    /// Tile locations of where the tiles needs to go
    /// </summary>
    public List<Vector3Int> DynamicTilesToSpawnLocations;
    /// <summary>
    /// The accompanying Tile names at the <see cref="DynamicTilesToSpawnLocations"/> mentioned
    /// </summary>
    public List<TileBase> DynamicTilesToSpawn;

    /// <summary>
    /// Tile locations of where the tiles needs to go
    /// </summary>
    public List<Vector3Int> SameLevelAsUnits_Locations;
    /// <summary>
    /// The accompanying Tile names at the <see cref="SameLevelAsUnits_Locations"/> mentioned
    /// </summary>
    public List<TileBase> SameLevelAsUnits_Tiles;

    /// <summary>
    /// Tile locations of where the tiles needs to go
    /// </summary>
    public List<Vector3Int> AlwaysBelowUnits_TopLocations;
    /// <summary>
    /// The accompanying Tile names at the <see cref="AlwaysBelowUnits_TopLocations"/> mentioned
    /// </summary>
    public List<TileBase> AlwaysBelowUnits_TopTiles;

    /// <summary>
    /// Tile locations of where the tiles needs to go
    /// </summary>
    public List<Vector3Int> OutsideArenaBottomLocations;
    /// <summary>
    /// The accompanying Tile names at the <see cref="OutsideArenaBottomLocations"/> mentioned
    /// </summary>
    public List<TileBase> OutsideArenaBottomTiles;

    /// <summary>
    /// Tile locations of where the tiles needs to go
    /// </summary>
    public List<Vector3Int> OutsideArenaMidLocations;
    /// <summary>
    /// The accompanying Tile names at the <see cref="OutsideArenaMidLocations"/> mentioned
    /// </summary>
    public List<TileBase> OutsideArenaMidTiles;

    /// <summary>
    /// Tile locations of where the tiles needs to go
    /// </summary>
    public List<Vector3Int> OutsideArenaTopLocations;
    /// <summary>
    /// The accompanying Tile names at the <see cref="OutsideArenaTopLocations"/> mentioned
    /// </summary>
    public List<TileBase> OutsideArenaTopTiles;
    /// <summary>
    /// Where the colosseum's royalty audience is spawned
    /// </summary>
    public Vector2 SpawnRoyaltyAudienceLocation;

    /// <summary>
    /// Disable all audience spawning
    /// </summary>
    public bool NoAudience;

    /// <summary>
    /// Disables left audience spawning(Only spawns top and right at most)
    /// </summary>
    public bool SpawnAudience_Left;
    /// <summary>
    /// Disables right audience spawning(Only spawns top and left at most)
    /// </summary>
    public bool SpawnAudience_Right;
    /// <summary>
    /// Disables top audience spawning
    /// </summary>
    public bool SpawnAudience_Top;
    
    /// <summary>
    /// Whether the map has a pit, causes immediate death on entering
    /// </summary>
    public bool ContainsPit;

    /// <summary>
    /// Flags read by the spawning code to mirror player spawn positions on this map; the default
    /// false keeps the normal layout.
    /// </summary>
    public bool ReversePlayerSpawns;
    /// <summary>
    /// Same as the player flag, but for enemy spawn positions; both flags are independent, so
    /// either side can be reversed alone.
    /// </summary>
    public bool ReverseEnemySpawns;
}
