/*
 * Finds weighted eight-direction paths with A* on a grid of Node objects. InitializeGrid must run
 * first, because it creates the grid and the permanent wall list. Tile markers add up in each
 * node's penalties and bonus until ClearGrid resets them and restores the permanent walls. GetPath
 * runs FindPath, which leaves gCost, hCost and parent on the shared nodes, and turns the path into
 * a cost in penalty units plus a list of issues.
 */
using UnityEngine;
using System.Collections.Generic;

public class AStar_Pathfinding
{
    public int gridSizeX, gridSizeY;
    public Node[,] grid;

    /// <summary>
    /// ClearGrid marks these nodes unwalkable again after its reset. Walls added through
    /// AddWallToGrid are not stored here, so they disappear on the next clear.
    /// </summary>
    private List<Node> PermanentWalls;

    public int DefaultPenaltyAmount;
    public int DefaultBonusAmount;


    public void InitializeGrid(int width, int height)
    {
        gridSizeX = width;
        gridSizeY = height;
        grid = new Node[gridSizeX, gridSizeY];

        for (int x = 0; x < gridSizeX; x++)
        {
            for (int y = 0; y < gridSizeY; y++)
            {
                grid[x, y] = new Node(x, y, true);
            }
        }
        // This is one penalty unit. GetPath divides the summed penalties by it, so an ice tile (3
        // × 12 = 36) counts as 3 and a tornado tile counts as 5.
        DefaultPenaltyAmount = 12;
        DefaultBonusAmount = 6;


        PermanentWalls = new List<Node>();
    }
    public void AddPermanentWallsToGrid(List<Vector2Int> walls)
    {
        foreach(Vector2Int vector in walls)
        {
            Node node = grid[vector.x, vector.y];
            node.isWalkable = false;
            PermanentWalls.Add(node);
        }
    }
    public void AddWallToGrid(int x, int y)
    {
        grid[x, y].isWalkable = false;
    }
    public void AddIceTile(int x, int y)
    {
        grid[x, y].penalties += 3 * DefaultPenaltyAmount;
        grid[x, y].isIce = true;
    }
    public void AddTornadoTile(int x, int y)
    {
        // Only the penalty changes here. isTornado is not set, so GetPath reports no issue for
        // this tile.
        grid[x, y].penalties += 5 * DefaultPenaltyAmount;
    }
    public void AddPenaltyCounterToNode(int x, int y)
    {
        grid[x, y].penalties += DefaultPenaltyAmount;
    }
    public void AddBonusCounterToNode(int x, int y)
    {
        grid[x, y].bonus += DefaultBonusAmount;
    }
    public void ClearGrid()
    {
        for (int x = 0; x < gridSizeX; x++)
        {
            for (int y = 0; y < gridSizeY; y++)
            {
                Node node = grid[x, y];
                node.penalties = 0;
                node.bonus = 0;
                node.isWalkable = true;
                node.isIce = false;
                node.gCost = 0;
                node.hCost = 0;
                node.parent = null;
            }
        }
        foreach (Node node in PermanentWalls)
        {
            node.isWalkable = false;
        }
    }
    public (List<Node>, int, List<PathFindingIssue>) GetPath(Vector2Int A, Vector2Int B, int penaltymultiplier)
    {
        // Only the upper bounds are checked. A negative coordinate makes the indexing below throw,
        // and the catch then returns the same (null, 0, null).
        if (A.x >= grid.GetLength(0) || B.x >= grid.GetLength(0) || A.y >= grid.GetLength(1) || B.y >= grid.GetLength(1))
        {
            Debug.LogWarning("!!! TRIED TO GET PATH TO/FROM OUTSIDE GRID: " + A.ToString() + " -> " + B.ToString());
            return (null, 0, null);
        }

        List<PathFindingIssue> issues = new List<PathFindingIssue>();
        int totalcost = 0;

        try
        {
            List<Node> newpath = FindPath(grid[A.x, A.y], grid[B.x, B.y], penaltymultiplier);
            if (newpath == null)
                return (null, 0, null);
            foreach (Node node in newpath)
            {
                if(node.isIce)
                    issues.Add(PathFindingIssue.IceOnPath);
                totalcost += node.penalties;
            }
            // This is integer division. One ice node plus one penalty counter gives (36 + 12) / 12
            // = 4.
            totalcost = totalcost / DefaultPenaltyAmount;

            return (newpath, totalcost, issues);
        }
        catch(System.Exception e)
        {
            Debug.LogWarning("!!! PATHFINDING ERROR !!! Was unable to find path for: " + A.ToString() + " -> " + B.ToString() + " / " + penaltymultiplier.ToString() + " = " + e);
            return (null, 0, null);
        }
    }
    List<Node> FindPath(Node startNode, Node endNode, int penaltymultiplier)
    {
        List<Node> Blocklist = new List<Node>();
        List<Node> unexplored = new List<Node>();
        HashSet<Node> explored = new HashSet<Node>(); // Using HashSet to improve performance for 'contains'

        unexplored.Add(startNode);

        while (unexplored.Count > 0)
        {
            // Get the node with the lowest f cost
            Node currentNode = unexplored[0];
            for (int i = 1; i < unexplored.Count; i++)
            {
                // Ties go to the smaller hCost. Because the scan is linear, each pick costs the
                // size of the open list.
                if (unexplored[i].fCost < currentNode.fCost || (unexplored[i].fCost == currentNode.fCost && unexplored[i].hCost < currentNode.hCost))
                {
                    currentNode = unexplored[i];
                }
            }

            unexplored.Remove(currentNode);
            explored.Add(currentNode);

            // If the current node is the destination, return the path
            if (currentNode == endNode)
            {
                // Follows the parent links back to the start, but does not add the start node
                // itself. The path therefore runs from the first step to endNode, its penalties
                // are never counted, and it is empty when A equals B.
                while (currentNode != startNode)
                {
                    Blocklist.Add(currentNode);
                    currentNode = currentNode.parent;
                }
                Blocklist.Reverse();
                return Blocklist;
            }

            // Check the node's neighbors
            foreach (Node neighbor in GetNeighbors(currentNode))
            {
                // An unwalkable endNode is never entered, so FindPath returns null. Diagonal steps
                // are still taken when both orthogonal neighbours are walls.
                if (!neighbor.isWalkable || explored.Contains(neighbor))
                {
                    continue;
                }

                int newCostToNeighbor = currentNode.gCost + GetDistance(currentNode, neighbor);

                // The penalties and bonus of the node being left are charged here, not those of
                // the neighbour. Only the penalties are scaled. For example, a straight step out
                // of an ice node with multiplier 2 costs 100 + 36 × 2 = 172.
                newCostToNeighbor += currentNode.penalties * penaltymultiplier;
                newCostToNeighbor -= currentNode.bonus;

                // A node not yet in the open list always has its costs overwritten, which replaces
                // values left on these shared nodes by an earlier search.
                if (newCostToNeighbor < neighbor.gCost || !unexplored.Contains(neighbor))
                {
                    neighbor.gCost = newCostToNeighbor;
                    neighbor.hCost = GetDistance(neighbor, endNode);
                    neighbor.parent = currentNode;

                    if (!unexplored.Contains(neighbor))
                    {
                        unexplored.Add(neighbor);
                    }
                }
            }
        }

        return null; // No path found
    }
    /// <summary>
    /// Octile distance, with 100 per straight step and 101 per diagonal. From (0,0) to (3,1) it is
    /// 101 × 1 + 100 × 2 = 301.
    /// </summary>
    int GetDistance(Node nodeA, Node nodeB)
    {
        int distX = Mathf.Abs(nodeA.x - nodeB.x);
        int distY = Mathf.Abs(nodeA.y - nodeB.y);

        if (distX > distY)
            return 101 * distY + 100 * (distX - distY);
        return 101 * distX + 100 * (distY - distX);
    }
    List<Node> GetNeighbors(Node node)
    {
        List<Node> neighbors = new List<Node>();

        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                if (x == 0 && y == 0)
                    continue;

                int checkX = node.x + x;
                int checkY = node.y + y;

                if (checkX >= 0 && checkX < gridSizeX && checkY >= 0 && checkY < gridSizeY)
                {
                    neighbors.Add(grid[checkX, checkY]);
                }
            }
        }

        return neighbors;
    }
}
public class Node
{
    public int x, y, penalties, bonus;
    public bool isWalkable, isIce, isTornado;
    public Node parent;
    public int gCost, hCost;

    public int fCost { get { return gCost + hCost; } }

    public Node(int _x, int _y, bool _isWalkable)
    {
        x = _x;
        y = _y;
        isWalkable = _isWalkable;
    }
}
