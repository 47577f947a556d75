// Stand-in for UnityEngine.Tilemaps' Tilemap, TileBase and Tile: cells of size 1 hold tiles; cell (x, y) is centred on world (x, y, 0) (Unity does not run here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    [Flags]
    public enum TileFlags { None = 0, LockColor = 1, LockTransform = 2, InstantiateGameObjectRuntimeOnly = 4, KeepGameObjectRuntimeOnly = 8, LockAll = LockColor | LockTransform }

    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase { }

    public class Tilemap : Behaviour
    {
        class Cell { public TileBase tile; public TileFlags flags = TileFlags.LockColor; public Color color = Color.white; }

        readonly Dictionary<Vector3Int, Cell> cells = new Dictionary<Vector3Int, Cell>();
        Vector3Int boundsMin, boundsMax; // max is exclusive; equal means empty

        // Grows to take in every cell painted since the last ClearAllTiles/CompressBounds; erasing never shrinks it.
        public BoundsInt cellBounds => new BoundsInt(boundsMin, boundsMax - boundsMin);

        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out var cell) && cell.tile ? cell.tile : null;
        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
        public bool HasTile(Vector3Int position) => GetTile(position) != null;

        // A painted cell starts with the tile's defaults: colour white, locked against SetColor.
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) { cells.Remove(position); return; }
            cells[position] = new Cell { tile = tile };
            Grow(position);
        }

        public void SetTileFlags(Vector3Int position, TileFlags flags) { if (cells.TryGetValue(position, out var cell)) cell.flags = flags; }

        public void SetColor(Vector3Int position, Color color)
        {
            if (cells.TryGetValue(position, out var cell) && (cell.flags & TileFlags.LockColor) == 0) cell.color = color;
        }

        public void ClearAllTiles()
        {
            cells.Clear();
            boundsMin = boundsMax = Vector3Int.zero;
        }

        // Shrinks cellBounds to the cells that hold a tile.
        public void CompressBounds()
        {
            boundsMin = boundsMax = Vector3Int.zero;
            foreach (var position in cells.Keys) Grow(position);
        }

        void Grow(Vector3Int position)
        {
            if (boundsMin == boundsMax) { boundsMin = position; boundsMax = position + Vector3Int.one; }
            else { boundsMin = Vector3Int.Min(boundsMin, position); boundsMax = Vector3Int.Max(boundsMax, position + Vector3Int.one); }
        }

        // The grid sits at origin (-0.5, -0.5) with cell size 1, so every cell centre lies on whole numbers.
        public Vector3 GetCellCenterWorld(Vector3Int position) => new Vector3(position.x, position.y, 0f);
    }
}
