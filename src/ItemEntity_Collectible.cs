/*
 * An item picked up by walking into it: the first trigger from an object with a
 * PlayerInteractionComponent hands the item over and removes it through the loot manager.
 * Otherwise, despawnable items are removed after 60 seconds.
 */
using System.Collections;
using UnityEngine;

public class ItemEntity_Collectible : ItemEntity
{
    bool hasBeenPicked = false;
    public override void Initialize(Item _item)
    {
        SetItem(_item);
        if (m_item.Data.CanDespawn)
            StartCoroutine(DespawnTimer(60f));
    }
    private void OnTriggerEnter(Collider other)
    {
        if (!hasBeenPicked)
        {
            if (other.TryGetComponent(out PlayerInteractionComponent _interactor))
            {
                if (AudioManager.instance != null)
                {
                    AudioManager.instance.PlaySoundAtLocation("PickUp", transform.position);
                }
                _interactor.OnInteractWith(this);
                // The flag stops further trigger events from handing the item over again before
                // the deletion takes effect.
                hasBeenPicked = true;
                DeleteItem();
            }
        }
    }

    private IEnumerator DespawnTimer(float _time)
    {
        yield return new WaitForSeconds(_time);
        DeleteItem();
    }
}
