/*
 * Enum whose only member, SIZE, carries the constant value 100.
 */
using Online.Shared.Game;
using UnityEngine;

internal enum ColliderListSize
{
    SIZE = 100
}
