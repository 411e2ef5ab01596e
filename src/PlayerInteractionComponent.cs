/*
 * Drives player interaction. Every frame, a raycast from m_transform finds the IInteractable in
 * front and toggles hover prompts as the target changes; on the Interact input it plays an
 * interact animation and calls the target's Interact. Pickups come back through OnInteractWith and
 * are routed by their script config: bombs and heals to their own inventories, stat items to the
 * stat inventory, and everything else to the hotbar through the loot manager. Collectibles that
 * are walked into go to player stats or the stat inventory.
 */
using Loot;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInteractionComponent : MonoBehaviour, IInteractor, IReference
{
    [SerializeField]    private HotbarComponent m_hotbar;
    [SerializeField]    private Transform m_transform;
    [SerializeField]    private float m_interactionRange = 4f;
    [SerializeField] private PlayerStats playerStats;
    [SerializeField] StatInventory statInventory;

    IInteractable lastLookedAt;

    [SerializeField]
    WeaponController_Online weaponController;

    public int ID { get; private set; } = IReference.DefaultID;
    public void SetID(int id) // appelé par DataAssigner du Player
    {
        // Only the first ID sticks; later calls are ignored.
        if (ID == IReference.DefaultID)
            ID = id;
    }

    InputAction inputInteraction;

    void Start()
    {
        // Looked up by name in the project-wide input actions.
        inputInteraction = InputSystem.actions.FindAction("Interact");
        if (weaponController == null)
            weaponController = GetComponentInParent<WeaponController_Online>();
    }

    void Update()
    {
        InterractionCheck();
    }
    void InterractionCheck()
    {
        // Hitting an object without an IInteractable counts as looking at nothing and clears the
        // hover.
        if (Physics.Raycast(m_transform.position, m_transform.forward, out RaycastHit _hit, m_interactionRange)
            && _hit.collider.TryGetComponent<IInteractable>(out var _interactable))
        {
            if (lastLookedAt != null)
            {
                // Targets are compared by reference, so moving between two objects hides the old
                // prompt before showing the new one.
                if (lastLookedAt != _interactable)
                {
                    lastLookedAt.OnHoveredFalse();
                    lastLookedAt = _interactable;
                    lastLookedAt.OnHoveredTrue();
                }
            }
            else
            {
                lastLookedAt = _interactable;
                lastLookedAt.OnHoveredTrue();
            }
            if (inputInteraction.WasPressedThisFrame())
            {
                LootManager.Log("Triggered Interaction, target: " + _interactable.GetType().Name, false, LootDebugType.InteractionEvent);
                // The animation runs before Interact; a full bomb or mine stock skips only the
                // animation, and the interaction still happens.
                TriggerInteractAnimation(_interactable);
                _interactable.Interact(this);
            }
        }
        else
        {
            lastLookedAt?.OnHoveredFalse();
            lastLookedAt = null;
        }
        
    }

    private void TriggerInteractAnimation(IInteractable target)
    {
        // On cherche le script qui gére les animations
        // This player's own weapon, in its prefab: the scene also holds the other players' weapons.
        WeaponAnimation weaponAnimation = transform.parent.GetComponentInChildren<WeaponAnimation>();
        Debug.LogError(weaponAnimation?.ToString() + "trouvé ou pas !!");

        // Without a weapon animation there is nothing to play, and the stock checks are skipped as
        // well.
        if (weaponAnimation == null)
            return;

        // On vérifie si on intéragit avec un item, l'interaction avec les Chests se fait toujours les mains vides donc aucune animation par défaut 
        if (target is ItemEntity_Pickup itemPickup)
        {
            Debug.LogError("Je suis un itemEntity_ pickup");

            Weapon_Config weapon_Config = itemPickup.Item.Data.Script as Weapon_Config;

            // Si l'item est une arme on Vérifie si c'est une bombe
            if (weapon_Config != null)
            {
                Debug.LogError("Je suis un weapon_config ");

                // The bomb and mine branches differ only in which stock they count; both compare
                // against the same maximum.
                if (weapon_Config.weaponType == WeaponType.Bomb && weapon_Config.throwableType == ThrowableType.Bomb)
                {
                    Debug.LogError("Je suis une bomb oooooooooooooooooooo");

                    // si l'inventaire est full on stop l'intéraction
                    if (ExplosiveInventory.Instance.GetQuantity(ThrowableType.Bomb) >= ExplosiveInventory.Instance.GetMaxStock())
                    {
                        Debug.LogError("Trop de bomb");

                        return;
                    }
                }
                else if (weapon_Config.weaponType == WeaponType.Bomb && weapon_Config.throwableType == ThrowableType.Mine)
                {
                    Debug.LogError("Je suis une bomb oooooooooooooooooooo");

                    if (ExplosiveInventory.Instance.GetQuantity(ThrowableType.Mine) >= ExplosiveInventory.Instance.GetMaxStock())
                    {
                        Debug.LogError("Trop de mine");

                        return;
                    }
                }
            }
        }

        // Déclenche l'animation
        Debug.LogError("je veux jouer l'anim");
        weaponAnimation.PlayMeleeAnimation("Interact");
    }

    void IInteractor.OnInteractWith(ItemEntity_Pickup _item)
    {
        Debug.Log("[Interactor Component] Rarety : " + _item.Item.Data.Rarity);
        Weapon_Config weapon_Config = _item.Item.Data.Script as Weapon_Config;
        if (weapon_Config != null)
        {
            LootManager.Log($"Weapon_Config type: {weapon_Config.weaponType}", false, LootDebugType.InteractionEvent);
            if (weapon_Config.weaponType == WeaponType.Bomb)
            {
                // The pickup is removed only if the explosive inventory accepts it; either way the
                // method returns, so a refused bomb stays in the world and never reaches the
                // hotbar.
                if (ExplosiveInventory.Instance.Add(weapon_Config, 1))
                    _item.DeleteItem();
                return;
            }
            if (weapon_Config.weaponType == WeaponType.Heal)
            {
                // Heals pass the item's rarity to the heal inventory, which decides whether to
                // accept them, as in the bomb case.
                if (HealInventory.Instance.Add(weapon_Config, _item.Item.Data.Rarity))
                    _item.DeleteItem();
                return;
            }
        }
        // Weapons other than bombs and heals fall through these checks to the hotbar path.
        StatItem_SO statItem_SO = _item.Item.Data.Script as StatItem_SO;
        if (statItem_SO != null)
        {
            // Rarity is written onto the shared config asset before it is added.
            statItem_SO.rarity = _item.Item.Data.Rarity;
            statInventory.AddStatItem(statItem_SO);
            if (AudioManager.instance != null)
            {
                AudioManager.instance.PlaySoundAtLocation("PickUp", transform.position);
            }
            // Stat pickups are always removed once added, on every peer.
            _item.DeleteItem();
            return;
        }


        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlaySoundAtLocation("PickUp", transform.position);
        }
        // Unlike the branches above, the pickup is not deleted here; adding it to the hotbar is
        // left to the loot manager.
        LootManager.Log($"Trying to add item (id:{_item.ID}) to inventory (id:{m_hotbar.Hotbar.ID})", false, LootDebugType.InteractionEvent);
        // The item's place is where an item swapped out of a full hotbar drops back.
        LootManager.Instance.AddItemToInventory(m_hotbar.Hotbar, _item, _item.transform.position, _item.transform.rotation);
    }

    public void OnInteractWith(ItemEntity_Collectible _collectibleEntity)
    {
        // The modifier and stat checks are independent and neither returns, so both run for each
        // collectible.
        if (_collectibleEntity.Item.Data.Script is ModifierClass_SO)
        {
            playerStats.AddModifier((ModifierClass_SO)_collectibleEntity.Item.Data.Script);
        }

        StatItem_SO stat = _collectibleEntity.Item.Data.Script as StatItem_SO;
        if (stat != null)
        {
            stat.rarity = _collectibleEntity.Item.Data.Rarity;
            // Nothing is deleted here; the collectible removes itself after this returns.
            statInventory.AddStatItem(_collectibleEntity.Item.Data.Script as StatItem_SO);
        }
    } 
}
