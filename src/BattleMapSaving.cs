/*
 * Copies tile data between nine scene Tilemaps and a BattleMapDataSO, which stores each layer as
 * two parallel lists: one of cell positions and one of tiles. LoadMap rebuilds every layer through
 * LoadLayer, which pairs the two lists into a dictionary and hands it to PrintLayer to clear and
 * repaint the Tilemap. In play mode, LoadMap also copies the map's audience and spawn settings to
 * BattleMapManager.instance. StoreLayer goes the other way: it scans a Tilemap's occupied bounds
 * and writes the non-empty cells into the SO fields for that layer, which it finds by comparing
 * references. Two debug helpers move tiles from one layer to another.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BattleMapSaving : MonoBehaviour
{
    // LAYERS THAT I GET TO INTERACT WITH AND SAVE --------------------
    public Tilemap BackgroundTiles;
    public Tilemap BackgroundVisualsTiles;
    public Tilemap AlwaysBelowUnits_Bottom;
    public Tilemap AlwaysBelowUnits_Top;
    public Tilemap OutsideArenaBottomTiles;
    public Tilemap OutsideArenaTopTiles;
    public Tilemap OutsideArenaMidTiles;
    public Tilemap SameLevelAsUnitsTiles;
    public Tilemap DynamicTilesToSpawn;
    public Dictionary<Vector3Int, TileBase> SavedLayer = new Dictionary<Vector3Int, TileBase>();
    
    public void LoadMap(BattleMapDataSO LoadableMap)
    {
        // Each LoadLayer call clears its target before painting, so no tiles from a previously
        // loaded map survive on that layer.
        LoadLayer(this.BackgroundTiles, LoadableMap.BackgroundTileLocations, LoadableMap.BackgroundTiles);
        LoadLayer(this.BackgroundVisualsTiles, LoadableMap.BackgroundVisualsTileLocations, LoadableMap.BackgroundVisualsTiles);
        LoadLayer(this.OutsideArenaMidTiles, LoadableMap.OutsideArenaMidLocations, LoadableMap.OutsideArenaMidTiles);
        LoadLayer(this.AlwaysBelowUnits_Bottom, LoadableMap.AlwaysBelowUnits_BottomLocations, LoadableMap.AlwaysBelowUnits_BottomTiles);
        LoadLayer(this.DynamicTilesToSpawn, LoadableMap.DynamicTilesToSpawnLocations, LoadableMap.DynamicTilesToSpawn);
        LoadLayer(this.AlwaysBelowUnits_Top, LoadableMap.AlwaysBelowUnits_TopLocations, LoadableMap.AlwaysBelowUnits_TopTiles);
        LoadLayer(this.OutsideArenaBottomTiles, LoadableMap.OutsideArenaBottomLocations, LoadableMap.OutsideArenaBottomTiles);
        LoadLayer(this.OutsideArenaTopTiles, LoadableMap.OutsideArenaTopLocations, LoadableMap.OutsideArenaTopTiles);
        LoadLayer(this.SameLevelAsUnitsTiles, LoadableMap.SameLevelAsUnits_Locations, LoadableMap.SameLevelAsUnits_Tiles);
        
        // Map-wide settings reach the BattleMapManager singleton only while the game is playing;
        // outside play mode, only the tiles are loaded.
        if(Application.isPlaying)
        {
            BattleMapManager.instance.SpawnRoyaltyAudienceLocation = LoadableMap.SpawnRoyaltyAudienceLocation;
            BattleMapManager.instance.NoAudience = LoadableMap.NoAudience;
            BattleMapManager.instance.SpawnAudience_Right = LoadableMap.SpawnAudience_Right;
            BattleMapManager.instance.SpawnAudience_Left = LoadableMap.SpawnAudience_Left;
            BattleMapManager.instance.SpawnAudience_Top = LoadableMap.SpawnAudience_Top;

            BattleMapManager.instance.ReversePlayerSpawns = LoadableMap.ReversePlayerSpawns;
            BattleMapManager.instance.ReverseEnemySpawns = LoadableMap.ReverseEnemySpawns;
        }
    }

    /// <summary>
    /// Repaints the two outside-arena layers with the given map's background and background-visuals
    /// layers and leaves the other seven layers untouched.
    /// </summary>
    public void DebugTransition(BattleMapDataSO LoadableMap)
    {
        ClearLayer(this.OutsideArenaBottomTiles);
        ClearLayer(this.OutsideArenaTopTiles);

        LoadLayer(this.OutsideArenaBottomTiles, LoadableMap.BackgroundTileLocations, LoadableMap.BackgroundTiles);
        LoadLayer(this.OutsideArenaTopTiles, LoadableMap.BackgroundVisualsTileLocations, LoadableMap.BackgroundVisualsTiles);
    }

    public void ClearLayer(Tilemap layer)
    {
        layer.ClearAllTiles();
    }

    /// <summary>
    /// Pairs Locations[i] with Tiles[i]. When the two lengths differ, it logs a warning and uses
    /// the shorter one: 10 locations and 8 tiles give 8 cells, and 6 locations with 9 tiles give 6,
    /// because Count already starts at Locations.Count.
    /// </summary>
    private void LoadLayer(Tilemap t, List<Vector3Int> Locations, List<TileBase> Tiles)
    {
        Dictionary<Vector3Int, TileBase> Tmp = new Dictionary<Vector3Int, TileBase>();

        int Count = Locations.Count;
        if(Count != Tiles.Count)
        {
            Debug.LogWarning("!!! LOCATIONS COUNT DIFFERENT FROM TILES COUNT");

            // I'll give the highest common numnbers
            // One of them may not have all Tiles
            if(Tiles.Count < Count) { Count = Tiles.Count; }
        }

        for(int Counter = 0; Counter < Count; Counter++)
        {
            // Dictionary.Add throws on a repeated key, so each position may appear only once in
            // Locations; StoreLayer produces lists that meet this, since it visits each cell once.
            Tmp.Add(Locations[Counter], Tiles[Counter]);
        }

        PrintLayer(Tmp, t);
    }

    /// <summary>
    /// CompressBounds shrinks cellBounds to the occupied area, so the scan below skips empty
    /// margins.
    /// </summary>
    private void StoreLayer(Tilemap tilemap, BattleMapDataSO SO)
    {
        tilemap.CompressBounds();

        // I'll store these
        List<Vector3Int> AllLocations = new List<Vector3Int>();
        List<TileBase> AllTiles = new List<TileBase>();

        // we go over the tilemap position by position 
        foreach (var position in tilemap.cellBounds.allPositionsWithin)
        {
            // The order in which allPositionsWithin walks the bounds sets the order of both lists,
            // and that order keeps index i pointing at the same cell in each.
            var pos = new Vector3Int(position.x, position.y, position.z);
            TileBase tile = tilemap.GetTile(pos);

            // we get the tile at the position
            // if it has something at the position, we save it
            if(tile != null)
            { 
                AllLocations.Add(pos);
                AllTiles.Add(tile);
            }
        }

        // The layer is identified by reference equality with the fields above. A Tilemap that
        // matches none of them leaves the SO unchanged. A match replaces both stored lists with
        // new ones.
        if(tilemap == BackgroundTiles)
        {
            SO.BackgroundTileLocations = AllLocations;
            SO.BackgroundTiles = AllTiles;
        }
        else if(tilemap == BackgroundVisualsTiles)
        {
            SO.BackgroundVisualsTileLocations = AllLocations;
            SO.BackgroundVisualsTiles = AllTiles;
        }
        else if(tilemap == OutsideArenaMidTiles)
        {
            SO.OutsideArenaMidLocations = AllLocations;
            SO.OutsideArenaMidTiles = AllTiles;
        }
        else if(tilemap == AlwaysBelowUnits_Bottom)
        {
            SO.AlwaysBelowUnits_BottomLocations = AllLocations;
            SO.AlwaysBelowUnits_BottomTiles = AllTiles;
        }
        else if(tilemap == DynamicTilesToSpawn)
        {
            SO.DynamicTilesToSpawnLocations = AllLocations;
            SO.DynamicTilesToSpawn = AllTiles;
        }
        else if(tilemap == AlwaysBelowUnits_Top)
        {
            SO.AlwaysBelowUnits_TopLocations = AllLocations;
            SO.AlwaysBelowUnits_TopTiles = AllTiles;
        }
        else if(tilemap == OutsideArenaBottomTiles)
        {
            SO.OutsideArenaBottomLocations = AllLocations;
            SO.OutsideArenaBottomTiles = AllTiles;
        }
        else if(tilemap == OutsideArenaTopTiles)
        {
            SO.OutsideArenaTopLocations = AllLocations;
            SO.OutsideArenaTopTiles = AllTiles;
        }
        else if(tilemap == SameLevelAsUnitsTiles)
        {
            SO.SameLevelAsUnits_Locations = AllLocations;
            SO.SameLevelAsUnits_Tiles = AllTiles;
        }
    }

    /// <summary>
    /// Clearing first means the layer ends up holding exactly the dictionary's cells; an entry with
    /// a null tile leaves that cell empty.
    /// </summary>
    private void PrintLayer(Dictionary<Vector3Int, TileBase> Tiles, Tilemap Layer)
    {
        ClearLayer(Layer);

        foreach (KeyValuePair<Vector3Int, TileBase> pair in Tiles)
        {
            // for every position, copy the tile to the correct Tilemap
            Layer.SetTile(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Moves wall tiles in one row from OutsideArenaMidTiles to AlwaysBelowUnits_Top, and from
    /// OutsideArenaBottomTiles to AlwaysBelowUnits_Bottom. The corners must share a y value, and
    /// LeftCorner must have the smaller x.
    /// </summary>
    public void DebugTransferTopWallTileRow(Vector2Int LeftCorner, Vector2Int RightCorner)
    {
        if(LeftCorner == RightCorner) 
        {
            Debug.LogWarning("!!! CANNOT BE SAME LOCATION FOR CORNERS");
            return;
        }
        if(LeftCorner.x >= RightCorner.x)
        {
            Debug.LogWarning("!!! LEFT NEEDS TO HAVE SMALLER X THAN RIGHT");
            return;
        }
        if(LeftCorner.y != RightCorner.y)
        {
            Debug.LogWarning("!!! NEEDS TO BE ON SAME ROW");
            return;
        }

        // first we need to find the tiles locations
        List<Vector2Int> TilesLocations = new List<Vector2Int>();

        // Collects cells from LeftCorner rightwards and stops once x passes RightCorner.x. For
        // example, (2,5) to (5,5) gives the four cells (2,5), (3,5), (4,5) and (5,5). A span wider
        // than 20 cells is cut to LeftCorner.x through LeftCorner.x+19.
        for(int Counter = 0; Counter < 20; Counter++) // no more than 20
        {
            Vector2Int Tmp = LeftCorner + Counter * Vector2Int.right;

            if(Tmp.x > RightCorner.x)
            {
                break;
            }

            TilesLocations.Add(Tmp);
        }

        // now let's move things around
        foreach (var position in this.OutsideArenaMidTiles.cellBounds.allPositionsWithin)
        {
            var pos = new Vector3Int(position.x, position.y, position.z);
            TileBase tile = this.OutsideArenaMidTiles.GetTile(pos);

            // The cast to Vector2Int drops z, so a tile at any z in the chosen cells matches.
            // Unity's bool conversion on tile is false when no tile is present.
            if(tile && TilesLocations.Contains((Vector2Int)pos)) // if there is a wall to move around
            {
                Debug.Log("1. Moving: " + pos.ToString());
                this.AlwaysBelowUnits_Top.SetTile(pos, tile); // copy it to the other layer
                // Setting null removes the tile, so the wall ends up only on the destination
                // layer.
                this.OutsideArenaMidTiles.SetTile(pos, null);
                // and erase it from original layer
            }
        }

        // same for the next row as well
        foreach (var position in this.OutsideArenaBottomTiles.cellBounds.allPositionsWithin)
        {
            // Applies the same row test to the bottom outside-arena layer and moves its matching
            // tiles onto the bottom always-below-units layer.
            var pos = new Vector3Int(position.x, position.y, position.z);
            TileBase tile = this.OutsideArenaBottomTiles.GetTile(pos);

            if(tile && TilesLocations.Contains((Vector2Int)pos)) // if there is a wall to move around
            {
                Debug.Log("2. Moving: " + pos.ToString());
                this.AlwaysBelowUnits_Bottom.SetTile(pos, tile); // copy it to the other layer
                this.OutsideArenaBottomTiles.SetTile(pos, null);
                // and erase it from original layer
            }
        }        
    }
}
