/*
 * A component that only stores a serialized player prefab reference.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Dungeon_Spawner : MonoBehaviour
{
    [SerializeField] private GameObject PlayerPrefab;
}
