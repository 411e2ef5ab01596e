/*
 * Turns a room's gameplay child on when the player enters and off when they leave, and tests
 * positions against the BoxCollider on the same object. Awake hides gameplay, so every room starts
 * with it inactive until OnEnterRoom is called.
 */
using UnityEngine;

public class Room_Controller : MonoBehaviour
{
    [Header("Room References")]
    [SerializeField] private GameObject visuals;
    [SerializeField] private GameObject gameplay;

    private BoxCollider roomBounds;

    private void Awake()
    {
        // Validate references
        if (visuals == null)
            Debug.LogError("Room_Controller: Visuals reference is not assigned.", this);

        if (gameplay == null)
            Debug.LogError("Room_Controller: Gameplay reference is not assigned.", this);
        else
            gameplay.SetActive(false);

        // Cache room bounds
        roomBounds = GetComponent<BoxCollider>();
    }

    public void OnEnterRoom()
    {
        if (!gameplay.activeSelf)
        {
            gameplay.SetActive(true);
        }
    }

    public void OnExitRoom()
    {
        if (gameplay.activeSelf)
        {
            gameplay.SetActive(false);
        }
    }

    /// <summary>
    /// The BoxCollider is cached in Awake, so this returns false until Awake has run.
    /// </summary>
    public bool IsPlayerInsideRoom(Vector3 playerPosition)
    {
        if (roomBounds == null)
        {
            Debug.LogError("Room_Controller: Room bounds collider is not assigned.", this);
            return false;
        }

        // Collider.bounds is a world-space axis-aligned box, so for a rotated collider it covers
        // more than the rotated volume.
        return roomBounds.bounds.Contains(playerPosition);
    }
}
