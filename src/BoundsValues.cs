/*
 * Holds a float minimum and maximum; nothing checks that min does not exceed max.
 */
using UnityEngine;

public struct BoundsValues
{
    public float min;
    public float max;
}
