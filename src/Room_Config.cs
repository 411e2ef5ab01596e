/*
 * Holds one per-room setting, allowRotation, which defaults to true.
 */
using UnityEngine;

public class Room_Config : MonoBehaviour
{
    public bool allowRotation = true;
}
