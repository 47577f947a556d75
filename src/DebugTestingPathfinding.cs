/*
 * Visual debug harness for an AStar_Pathfinding grid. It spawns one prefab cell per node at world
 * position (i, j) and recolors the cells from node state after each wall or penalty edit. It also
 * runs path queries and logs the coordinates of the nodes found. InitializeGrid must run first,
 * which Start does, because every other method reads A and grid.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugTestingPathfinding : MonoBehaviour
{
    public GameObject GridCellPrefab;
    public SpriteRenderer[,] grid;
    public AStar_Pathfinding A;
    List<Node> CurrentSolution;
    Vector3 CurrentStartNode;


    // Start is called before the first frame update
    void Start()
    {
        InitializeGrid();
    }

    public void InitializeGrid(int xsize = 10, int ysize = 10)
    {
        A = new AStar_Pathfinding();
        A.InitializeGrid(xsize, ysize);

        int Xlimit = A.gridSizeX;
        int Ylimit = A.gridSizeY;

        // Indexed in the same order as the spawn loop, so cell [i, j] sits at world (i, j).
        grid = new SpriteRenderer[Xlimit, Ylimit];
        for (int i = 0; i < Xlimit; ++i)
        {
            for (int j = 0; j < Ylimit; ++j) 
            {
                GameObject CurrentCell = Instantiate(GridCellPrefab, new Vector3(i, j, 0), Quaternion.identity);
                grid[i, j] = CurrentCell.GetComponent<SpriteRenderer>();
            }
        }
    }


    public void UpdateGrid()
    {
        // Bounds come from A.grid, so this grid must have been built from the same A. The first
        // index, named y here, is the same first index InitializeGrid walked.
        for (int y =0; y < A.grid.GetLength(0); ++y)
        {
            for (int x = 0; x < A.grid.GetLength(1); ++x) 
            {
                Node CurrentNode = A.grid[y,x];
                // Walls take priority over penalties: unwalkable is black, any positive penalty is
                // red, otherwise white.
                if (CurrentNode.isWalkable == false)
                {
                    grid[y,x].color = Color.black;
                }
                else if (CurrentNode.penalties > 0)
                {
                    grid[y,x].color = Color.red;
                }
                else
                {
                    grid[y,x].color = Color.white;
                }
                
            }
        }
    }

    public void AddWall(int x, int y)
    {
        A.AddWallToGrid(x, y);
        UpdateGrid();
    }

    public void AddPenalty(int x, int y)
    {
        A.AddPenaltyCounterToNode(x, y);
        UpdateGrid();
    }


    public void TryToFindPath(Vector2Int A_coord, Vector2Int B_coord, int penaltymultiplier)
    {
        var Osti = A.GetPath(A_coord, B_coord, penaltymultiplier);
        // Recorded before the null check, so it holds the last requested start even when no path
        // was found.
        CurrentStartNode = (Vector2)A_coord;
        // A null path clears CurrentSolution and skips the logging.
        if (Osti.Item1 != null)
        {
            CurrentSolution = Osti.Item1;
        }
        else
        {
            CurrentSolution = null;
            return;
        }
        for (int i = 0; i < CurrentSolution.Count; ++i)
        {
            Debug.Log(CurrentSolution[i].x.ToString() + "," + CurrentSolution[i].y.ToString());
        }
    }
}
