/*
 * An item lying in the world that the player picks up by interacting with it. Interact passes it
 * to the interactor, which decides where it goes, while TryCollect can put it straight into an
 * inventory and destroy it. Initialize sets the item and fills the world label from the item's
 * weapon or stat config. It also starts a 60-second despawn for despawnable items and tints child
 * visual effects with the rarity color.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.VFX;
using Loot;
using static IInteractable;

[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(Rigidbody))]
public class ItemEntity_Pickup : ItemEntity, IInteractable
{
    [SerializeField] private GameObject canvas;

    private Rigidbody m_rigidbody;
    private BoxCollider m_boxCollider;
    private SphereCollider m_sphereCollider;

    public void Interact(IInteractor _interactor)
    {
        Loot.LootManager.Log($"Interactable (item with ID:{ID}) triggered by {_interactor.GetType().Name}", false, LootDebugType.InteractionEvent);
        _interactor.OnInteractWith(this);
    }

    public bool TryCollect(Inventory _inventory)
    {
        // The item goes into the inventory's first empty accepting slot; if the inventory is full,
        // nothing happens and false is returned.
        if (_inventory.TryAddItem(m_item, out _))
        {
            if (AudioManager.instance != null)
            {
                AudioManager.instance.PlaySoundAtLocation("PickUp", transform.position);
            }
            // The object is destroyed directly here, unlike the despawn timer, which removes the
            // item through the loot manager.
            Destroy(gameObject);
            return true;
        }
        return false;
    }

    public override void Initialize(Item _item)
    {
        SetItem(_item);

        WorldItem_UI ui = GetComponentInChildren<WorldItem_UI>();
        Weapon_Config weapon_Config = _item.Data.Script as Weapon_Config;
        if (weapon_Config != null)
        {
            if (weapon_Config.weaponType == WeaponType.Heal)
            {
                // Relies on the order of the rarity enum: anything above Common shows the large
                // heal sprite.
                if (_item.Data.Rarity > ItemRarity.Common)
                {
                    ui.Setup(weapon_Config.weaponID, _item.Data.Rarity, weapon_Config.bigHealSprite);
                }
                else
                {
                    ui.Setup(weapon_Config.weaponID, _item.Data.Rarity, weapon_Config.weaponIcon);
                }
            }
            else
            {
                ui.Setup(weapon_Config.weaponID, _item.Data.Rarity, weapon_Config.weaponIcon);
            }
        }
        // A script that is neither a weapon nor a stat config leaves the label untouched.
        StatItem_SO statItem_SO = _item.Data.Script as StatItem_SO;
        if (statItem_SO != null)
        {
            ui.Setup(statItem_SO.displayName, _item.Data.Rarity, statItem_SO.icon);
            // Force the rarity on the SO instance to match the item data rarity (shared SO assets)
            statItem_SO.rarity = _item.Data.Rarity;
            statItem_SO.rarityColor = WorldItem_UI.GetRarityColor(_item.Data.Rarity);
        }

        if (m_item.Data.CanDespawn)
            StartCoroutine(DespawnTimer(60f));

        // Apply rarity color to VFX graphs
        ApplyRarityColorToVFX(_item.Data.Rarity);
    }

    /// <summary>
    /// Finds all VisualEffect components in children and sets their MainColor property
    /// based on the item rarity color.
    /// </summary>
    private void ApplyRarityColorToVFX(ItemRarity _rarity)
    {
        Color rarityColor = WorldItem_UI.GetRarityColor(_rarity);
        // Passing true also reaches effects on inactive children.
        VisualEffect[] vfxComponents = GetComponentsInChildren<VisualEffect>(true);
        foreach (VisualEffect vfx in vfxComponents)
        {
            if (vfx.HasVector4("MainColor"))
            {
                // Only graphs that expose a MainColor property are changed; the color is passed in
                // as a Vector4.
                vfx.SetVector4("MainColor", rarityColor);
            }
        }
    }

    public void OnHoveredTrue()
    {
        if (canvas != null)
        {
            canvas.SetActive(true);
        }
    }

    public void OnHoveredFalse()
    {
        if (canvas != null)
        {
            canvas.SetActive(false);
        }
    }

    private IEnumerator DespawnTimer(float _time)
    {
        yield return new WaitForSeconds(_time);
        DeleteItem();
    }

    void Start()
    {
        // RequireComponent guarantees that both colliders exist for these lookups.
        m_boxCollider = GetComponent<BoxCollider>();
        m_sphereCollider = GetComponent<SphereCollider>();
        if (canvas != null)
        { 
            // The prompt stays hidden until the player's raycast hovers over the item.
            canvas.SetActive(false);
        }
    }

    public static ItemEntity_Pickup Default()
    {
        return new ItemEntity_Pickup();
    }
}
