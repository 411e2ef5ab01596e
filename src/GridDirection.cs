/*
 * Twelve grid directions: four cardinal, four diagonal, then diagonals with an extra east or west
 * step.
 */
using UnityEngine;

public enum GridDirection
{
    North,
    East,
    South,
    West,

    North_East,
    North_West,
    South_East,
    South_West,

    North_East_East,
    North_West_West,
    South_East_East,
    South_West_West,
}
