/*
 * Static helpers for tile-based code: an in-place list shuffle, first-match string replacement,
 * the larger-axis tile distance, an area-of-effect tally over a bounded grid, the tiles shared by
 * two square ranges, and a random split of a total into groups. Shuffle and
 * SplitNumberRandomlyIntoGroups draw from one shared System.Random, and no other state is kept
 * between calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class HelperMethods
{
    private static System.Random rng = new System.Random();
    /// <summary>
    /// Fisher–Yates shuffle: n walks down from Count-1 to 1, and slot n swaps with a random slot in
    /// 0..n, so lists of zero or one item stay unchanged.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
    /// <summary>
    /// The text is split around the first IndexOf match and rejoined with the replacement, e.g.
    /// "a-b-c" with "-" and "+" gives "a+b-c"; when search is absent the text comes back unchanged.
    /// </summary>
    public static string ReplaceFirst(string text, string search, string replace)
    {
        int pos = text.IndexOf(search);
        if (pos < 0)
        {
            Debug.Log("didn't find");
            return text;
        }
        return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
    }
    public static string ReplaceFirstRegex(string text, string search, string replace)
    {
        // search is a regex pattern, and the count of 1 limits replacement to the first match.
        return new System.Text.RegularExpressions.Regex(search).Replace(text, replace, 1);
    }

    /// <summary>
    /// Diagonal steps count as one, so (0,0) to (3,1) gives 3.
    /// </summary>
    public static int CalculateSimpleDistanceBetweenTiles(Vector2Int A, Vector2Int B)
    {
        int XDif = Mathf.Abs(B.x - A.x);
        int YDif = Mathf.Abs(B.y - A.y);
        if (XDif > YDif)
            return XDif;
        else
            return YDif;
    }
    /// <summary>
    /// The larger float difference is rounded, so (0,0) to (2.6,1) gives 3.
    /// </summary>
    public static int CalculateSimpleDistanceBetweenTiles(Vector2 A, Vector2 B)
    {
        float XDif = Mathf.Abs(B.x - A.x);
        float YDif = Mathf.Abs(B.y - A.y);
        if (XDif > YDif)
            return Mathf.RoundToInt(XDif);
        else
            return Mathf.RoundToInt(YDif);
    }
    /// <summary>
    /// Each target adds its value to every cell of the square of side 2*BoxRange+1 around it,
    /// clipped to the inclusive grid. With BoxRange 1, a target at (3,3) worth 2 and one at (4,3)
    /// worth 1 make (3,3) and (4,3) total 3 and (5,3) total 1.
    /// </summary>
    public static List<(Vector2Int,float)> GetOverlappingTilesWithCount(
        List<(Vector2Int, float)> TargetsWithValues, 
        List<Vector2Int> OnlyCheckTheseLocations,
        List<Vector2Int> AvoidableLocations,
        float MinimumValueForReporting,
        int BoxRange, 
        int GridMinX, 
        int GridMaxX, 
        int GridMinY, 
        int GridMaxY)
    {
        List<(Vector2Int, float)> listOfOverlaps = new List<(Vector2Int, float)>();
        // Bounds are inclusive, so GridMinX 2 and GridMaxX 5 give a width of 4.
        float[,] listOfCounts = new float[GridMaxX + 1 - GridMinX, GridMaxY + 1 - GridMinY];

        foreach (var data in TargetsWithValues)
        {
            //do the AOE calc around this enemy
            for (int x = 0 - BoxRange; x <= BoxRange; x++)
            {
                for (int y = 0 - BoxRange; y <= BoxRange; y++)
                {
                    int targetLocationX = data.Item1.x + x - GridMinX;
                    int targetLocationY = data.Item1.y + y - GridMinY;
                    if (targetLocationX >= 0 && targetLocationY >= 0 && targetLocationX <= GridMaxX - GridMinX && targetLocationY <= GridMaxY - GridMinY)
                        listOfCounts[targetLocationX, targetLocationY] += data.Item2;
                }
            }
        }
        // A non-empty filter reports only those locations, and each must lie inside the grid or
        // the array lookup throws.
        if (OnlyCheckTheseLocations.Count > 0)
        {
            foreach (var location in OnlyCheckTheseLocations)
            {
                float value = listOfCounts[location.x - GridMinX, location.y - GridMinY];
                if(value >= MinimumValueForReporting)
                {
                    int PossibleX = location.x;
                    int PossibleY = location.y;
                    Vector2Int PossibleLocation = new Vector2Int(PossibleX, PossibleY);
                    //check that we're not avoiding this location - this is important for AOE damage to not target the enemy unit that's causing the AOE effect, for example. We only want to be checking the player units.
                    if (!AvoidableLocations.Contains(PossibleLocation))
                        listOfOverlaps.Add((PossibleLocation, value));
                }
            }
        }
        else
        {
            for (int x = 0; x < listOfCounts.GetLength(0); x++)
            {
                for (int y = 0; y < listOfCounts.GetLength(1); y++)
                {
                    if (listOfCounts[x, y] >= MinimumValueForReporting)
                    {
                        int PossibleX = x + GridMinX;
                        int PossibleY = y + GridMinY;
                        Vector2Int PossibleLocation = new Vector2Int(PossibleX, PossibleY);
                        if (!AvoidableLocations.Contains(PossibleLocation))
                            listOfOverlaps.Add((PossibleLocation, listOfCounts[x, y]));
                    }
                }
            }
        }
        return listOfOverlaps;
    }
    /// <summary>
    /// Centres and radii become bottom-left corners and sides of 2*range+1, with exclusive right
    /// and top edges. A at (0,0) with range 1 spans -1..1, and B at (2,0) with range 1 spans 1..3,
    /// which gives (1,-1), (1,0) and (1,1).
    /// </summary>
    public static List<Vector2Int> GetCoordinatesOfOverlapWithSquares(Vector2Int A_Location, int A_Range, Vector2Int B_Location, int B_Range)
    {
        //modify them to actually be the top left corner
        A_Location -= Vector2Int.one * (A_Range);
        A_Range = (A_Range * 2)+1;
        B_Location -= Vector2Int.one * (B_Range);
        B_Range = (B_Range * 2)+1;

        //calculate the min/max to compare gets me the overlap values
        int left = Mathf.Max(A_Location.x, B_Location.x);
        int right = Mathf.Min(A_Location.x + A_Range, B_Location.x + B_Range);
        int bottom = Mathf.Max(A_Location.y, B_Location.y);
        int top = Mathf.Min(A_Location.y + A_Range, B_Location.y + B_Range);

        //if there is no overlap, it means that the left/right and top/bottom flipped, so no overlap
        List<Vector2Int> result = new List<Vector2Int>();
        if (left < right && bottom < top)
        {
            for (int x = left; x < right; x++)
            {
                for (int y = bottom; y < top; y++)
                {
                    result.Add(new Vector2Int(x, y));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Every group starts at MinValue, and the rest is handed out one unit at a time to random
    /// groups: Total 10, Groups 3, MinValue 2 spreads 4 units. If Total is below Groups*MinValue,
    /// nothing is added and the sum exceeds Total.
    /// </summary>
    public static List<int> SplitNumberRandomlyIntoGroups(int Total, int Groups, int MinValue)
    {
        List<int> results = new List<int>();
        for(int x = 0; x < Groups; x++)
        {
            results.Add(MinValue);
            Total -= MinValue;
        }
        for (int i = 0; i < Total; i++)
        {
            int index = rng.Next(0,Groups);
            results[index]++;
        }
        return results;
    }
}
