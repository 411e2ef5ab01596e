/*
 * Converts between the four cardinal GridDirection values and their grid vectors, world vectors
 * and rotations. Grid y maps to world z, so North is +y on the grid, forward in the world and no
 * rotation, while East turns 90 degrees about Y. AllDirections and AllVector list the same
 * directions in the same order, which lets one index serve both lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Grid_Direction
{   
    //static vector
    public static readonly Vector2Int north = new Vector2Int(0, 1);
    public static readonly Vector2Int east = new Vector2Int(1, 0);
    public static readonly Vector2Int south = new Vector2Int(0, -1);
    public static readonly Vector2Int west = new Vector2Int(-1, 0);

    public static readonly List<GridDirection> AllDirections = new List<GridDirection>{GridDirection.North, GridDirection.East, GridDirection.South, GridDirection.West};

    public static readonly List<Vector2Int> AllVector = new List<Vector2Int>{north, east, south, west};

    public static Vector2Int ToVector(GridDirection dir)
    {
        switch (dir)
        {
            case GridDirection.North: return north;
            case GridDirection.East: return east;
            case GridDirection.South: return south;
            case GridDirection.West: return west;
            // Any other value maps to zero here and in the world conversions, while FromVector and
            // GetOppositeDirection throw instead.
            default: return Vector2Int.zero;
        }
    }

    public static GridDirection FromVector(Vector2Int dir)
    {
        if (dir == north) return GridDirection.North;
        if (dir == east)  return GridDirection.East;
        if (dir == south) return GridDirection.South;
        if (dir == west)  return GridDirection.West;
        // Only exact unit cardinal vectors are accepted; zero and diagonal vectors throw.
        throw new ArgumentException($"Invalid grid direction vector: {dir}");
    }
    public static GridDirection FromVector(Vector2 dir)
    {
        // The Vector2Int constants are compared as Vector2, so a fractional input such as (0.5, 0)
        // matches nothing and throws.
        if (dir == north) return GridDirection.North;
        if (dir == east)  return GridDirection.East;
        if (dir == south) return GridDirection.South;
        if (dir == west)  return GridDirection.West;
        throw new ArgumentException($"Invalid grid direction vector: {dir}");
    }

    public static GridDirection GetDirection(Vector2Int from, Vector2Int to)
    {
        Vector2Int diff = to - from;
        // Each component is clamped to -1..1, so cells far apart in a straight line still work:
        // (0,0) to (0,4) gives (0,1), North. A diagonal difference such as (2,3) becomes (1,1) and
        // FromVector throws, as it does when from equals to.
        diff = new Vector2Int(Mathf.Clamp(diff.x, -1, 1), Mathf.Clamp(diff.y, -1, 1));
        return FromVector(diff);
    }
    public static GridDirection GetDirection(Vector2 from, Vector2Int to)
    {
        Vector2 diff = to - from;
        diff = new Vector2(Mathf.Clamp(diff.x, -1, 1), Mathf.Clamp(diff.y, -1, 1));
        return FromVector(diff);
    }

    public static GridDirection GetOppositeDirection(GridDirection dir)
    {
        switch (dir)
        {
            case GridDirection.North: return GridDirection.South;
            case GridDirection.East: return GridDirection.West;
            case GridDirection.South: return GridDirection.North;
            case GridDirection.West: return GridDirection.East;
            default: throw new System.ArgumentException($"Invalid grid direction: {dir}");
        }
    }

    public static Vector3 ToWorldVector(GridDirection dir)
    {
        switch (dir)
        {
            case GridDirection.North: return Vector3.forward;
            case GridDirection.East: return Vector3.right;
            case GridDirection.South: return Vector3.back;
            case GridDirection.West: return Vector3.left;
            default: return Vector3.zero;
        }
    }
    public static Quaternion ToQuaternion(GridDirection dir)
    {
        switch (dir)
        {
            case GridDirection.North: return Quaternion.Euler(0, 0, 0);
            case GridDirection.East: return Quaternion.Euler(0, 90, 0);
            case GridDirection.South: return Quaternion.Euler(0, 180, 0);
            case GridDirection.West: return Quaternion.Euler(0, -90, 0);
            default: return Quaternion.identity;
        }
    }

    public static Vector2Int GetRandomDirection()
    {
        // The index is drawn from AllDirections but read from AllVector, which relies on both
        // lists having the same length and order.
        int index = UnityEngine.Random.Range(0, AllDirections.Count);
        return AllVector[index];
    }
}
