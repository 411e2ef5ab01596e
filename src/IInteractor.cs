/*
 * Receiver side of an interaction, with one overload per interacted kind; each overload has an
 * empty default body, so implementers override only what they handle.
 */
using Unity.VisualScripting;
using UnityEngine;

public interface IInteractor
{
    public void OnInteractWith(GameObject _object) { }
    public void OnInteractWith(ChestEntity _chest) { }
    public void OnInteractWith(ItemEntity_Pickup _item) { }
    public void OnInteractWith(ItemEntity_Collectible _collectible) { }
}
