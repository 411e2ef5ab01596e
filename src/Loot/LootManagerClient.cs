/*
 * Client-side loot manager: it never decides loot itself but sends the player's requests (open a
 * chest, pick up an item, register an inventory, add an item, roll a drop) to the server. It then
 * rebuilds the server's answers as local scene objects. ReadNetworkEvent dispatches each incoming
 * event to a private handler that instantiates chests or items, deletes them, forces an item into
 * a slot, or swaps an inventory's local ID for a global one. Spawned objects live in the inherited
 * m_worldEntities list under their server ID. Inventories wait in m_localInventories until the
 * server confirms them. The inherited entry points for creating loot return nothing or destroy the
 * object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Online.Shared;
using LiteNetLib;
using LiteNetLib.Utils;
using Online.Client;
using Online.Shared.Game;
using Online.Shared.Utils;

namespace Loot
{
    /// <summary>
    /// Sealed; the one instance is reached through Instance, which builds it lazily through
    /// CreateInstance(false).
    /// </summary>
    public sealed class LootManagerClient : LootManager
    {
        /// <summary>
        /// Lock object used only by the Instance getter, so two threads racing on a null m_instance
        /// cannot both create it.
        /// </summary>
        private static readonly object padlock = new object();

        // Client keeps a local index and will associate a global index (from the server) to every inventory.
        private Dictionary<int, Inventory> m_localInventories = new Dictionary<int, Inventory>();

        /// <summary>
        /// Last step of both CreateLinked methods, so the object is already positioned and
        /// initialized when it gets the server ID and the current lobby.
        /// </summary>
        private void ReferenceLootEntity(LootObjectMono _obj, int _id)
        {
            // The same object is never referenced twice, so its ID and lobby are not reassigned. A
            // different object with the same ID is destroyed and dropped from the list, which
            // keeps one list entry per ID.
            if (m_worldEntities.Contains(_obj)) return;

            // Delete previously existing linked entity
            if (m_worldEntities.Any(x => x.ID == _id))
                DeleteLinkedEntity(_id);

            m_worldEntities.Add(_obj);
            _obj.SetID(_id);

            // GetLobby can be null here; the object then gets a null lobby and the log prints
            // "None".
            LobbyObject lb = GetLobby();
            _obj.SetLobby(lb);

            LootManager.Log($"Referencing new entity: {_obj.GetType().Name}, lobby id: {lb?.GetID() ?? "None"},id: {_id}", false);
        }

        public override void DeleteLootEntity(LobbyObject _lobby, int _id)
        {
            // Only asks the server; nothing is removed locally until a DeleteLootEntity event is
            // received and handled by DeleteLootEntityEvent.
            WriteNetworkEvent(new DeleteLootEntityNetworkEventData(_id), _lobby, -1);
        }

        private void DeleteLinkedEntity(int _id)
        {
            // An unknown ID is logged and ignored, so a repeated delete event for the same entity
            // does nothing.
            if (!m_worldEntities.Any(x => x.ID == _id))
            {
                LootManager.Log($"No linked entity with ID:{_id} found", false);
                return;
            }

            LootObjectMono toDelete = m_worldEntities.Find(x => x.ID == _id);
            // Unity defers the actual destruction to the end of the frame, but the list entry is
            // removed at once, so later lookups by this ID already miss.
            GameObject.Destroy(toDelete.gameObject);
            m_worldEntities.Remove(toDelete);
        }

        public override ChestEntity CreateChestEntity(LobbyObject _lobby, DropTable _table, Vector3 _pos, Quaternion _rot)
        {
            // Do not create a chest entity on the client.
            return null;
        }

        public override void CreateItemEntity(LobbyObject _lobby, Item _item, Vector3 _pos, Quaternion _rot, Vector3 _velocity = new Vector3())
        {
            // Do not create an item entity on the client.
        }

        private void CreateLinkedChestEntity(DropTable _table, Vector3 _pos, Quaternion _rot, int _id)
        {
            // The prefab is loaded from Resources on every call. With a null table SetDropTable is
            // skipped, so the chest keeps the table set on the prefab, as the warning states.
            ChestEntity ce = UnityEngine.Object.Instantiate(Resources.Load<ChestEntity>("ChestPrefab"), _pos, _rot);

            if (_table != null)
            {
                ce.SetDropTable(_table);
            }
            else
            {
                LootManager.LogWarning("Trying to create a chest entity with no loot tables. Using default table", true);
            }

            LootManager.Log($"Created New Linked Chest Entity. ID: {_id}", false);
            ReferenceLootEntity(ce, _id);
        }

        private void CreateLinkedItemEntity(Item _item, Vector3 _pos, Quaternion _rot, Vector3 _velocity, int _id)
        {
            // The prefab comes from the item's data and must carry a Rigidbody, or the velocity
            // line throws.
            ItemEntity it = UnityEngine.Object.Instantiate(_item.Data.Prefab, _pos, _rot);
            it.Initialize(_item);
            // Velocity is given in the spawn rotation's frame. For example, (0,0,5) with a 90°
            // turn around Y becomes about (5,0,0) in world space.
            it.GetComponent<Rigidbody>().linearVelocity = _rot * _velocity;

            if (AudioManager.instance != null)
                AudioManager.instance.PlaySound("ChestDrop", it.gameObject);

            LootManager.Log($"Created New Linked Item Entity. ID: {_id}", false);

            ReferenceLootEntity(it, _id);
        }

        /// <summary>
        /// A client may not introduce loot. The object is destroyed, so no entity without a server
        /// ID stays in the scene.
        /// </summary>
        public override void RegisterNewLootObject(LobbyObject _lobby, LootObjectMono _entity)
        {
            LootManager.LogError("Trying to register a new LootObject as client (type: " + _entity.GetType().Name + ")", true);
            GameObject.Destroy(_entity.gameObject);
        }

        public override void TriggerChestOpening(LobbyObject _lobby, int _chestID)
        {
            // The _lobby argument is ignored and GetLobby() is used. The chest only plays its
            // opening when the server's OpenChest event comes back through OpenChestEvent.
            LootManager.Log($"Requesting opening of chest (id {_chestID})", false, LootDebugType.Event);

            WriteNetworkEvent(new OpenChestNetworkEventData(_chestID), GetLobby(), -1);
        }

        protected override void WriteNetworkEvent(ILootNetworkEventData _event, LobbyObject _lobby = null, int _target = -1)
        {
            // Packet layout: one byte ClientPacketType.SendLoot, then the serialized event. _lobby
            // and _target are not written; the lobby is only logged.
            NetDataWriter writer = new NetDataWriter();

            writer.Put((byte)Online.Shared.Networking.ClientPacketType.SendLoot);

            LootManager.LootMessageSerialize(_event, writer);

            LobbyObject lb = GetLobby();
            LootManager.Log("Sending querry to server: " + _event.GetType().Name + ". From lobby: " + (lb?.GetID() ?? "NULL"), false);

            // A send failure is logged and not retried, and the packet is still written to the
            // packet log below.
            try
            {
                NetworkClient.GetInstance().SendPacket(writer, DeliveryMethod.ReliableUnordered);
            }
            catch (System.Exception e)
            {
                LootManager.LogError(e.ToString(), true);
            }

            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, "LootManager", Online.Shared.Networking.ClientPacketType.SendLoot, writer);
        }

        /// <summary>
        /// Picks the handler by the event's runtime type. Unknown types only produce a warning, and
        /// the base handler runs in every case with source -1.
        /// </summary>
        protected override void ReadNetworkEvent(ILootNetworkEventData _event, LobbyObject _lobby, int _source = -1)
        {
            LootManager.Log($"Received event from server: {_event.GetType().Name}\n {_event}", false);

            switch (_event)
            {
                case OpenChestNetworkEventData ev:
                    OpenChestEvent(ev);
                    break;
                case AddItemNetworkEventData ev:
                    AddItemEvent(ev);
                    break;
                case SpawnChestEntityNetworkEventData ev:
                    CreateChestEvent(ev);
                    break;
                case SpawnItemEntityNetworkEventData ev:
                    CreateItemEvent(ev);
                    break;
                case RegisterInventoryNetworkEventData ev:
                    RegisterInventoryEvent(ev);
                    break;
                case DeleteLootEntityNetworkEventData ev:
                    DeleteLootEntityEvent(ev);
                    break;
                default:
                    LootManager.LogWarning($"Received invalid message: {_event}", true);
                    break;
            }

            base.ReadNetworkEvent(_event, _lobby, -1);
        }

        private void OpenChestEvent(OpenChestNetworkEventData eventData)
        {
            int chestID = eventData.chestID;
            LootObjectMono lootObject = m_worldEntities.Find(x => x.ID == chestID);

            // Only ChestEntity objects react; a different loot object that has this ID is ignored.
            if (lootObject == null) return; // Not found in current lobby.

            if (lootObject is ChestEntity chest)
                chest.TriggerOpening();
        }

        private void DeleteLootEntityEvent(DeleteLootEntityNetworkEventData _eventData)
        {
            DeleteLinkedEntity(_eventData.LootEntityID);
        }

        /// <summary>
        /// The event must name known item data and a registered inventory, or it is dropped with a
        /// warning. A fresh Item is then forced into the given slot.
        /// </summary>
        private void AddItemEvent(AddItemNetworkEventData _eventData)
        {
            LootManager.Log($"Trying to add item to inventory...", false);
            ItemData data = GetItemDataObjectFromID(_eventData.ItemDataID);

            if (data == null)
            {
                LootManager.LogWarning("Invalid Item Data", true);
                return;
            }

            Inventory inv = FindRegisteredInventory(_eventData.InventoryID);

            if (inv == null)
            {
                LootManager.LogWarning("Invalid Inventory ID", true);
                return;
            }

            LootManager.Log($"Forcing Item {data.name} in Inventory ID:{inv.ID}, slot {_eventData.SlotID}", false);
            inv.ForceSetItem(new Item(data), _eventData.SlotID);
        }

        private void CreateChestEvent(SpawnChestEntityNetworkEventData _eventData)
        {
            DropTable table = GetDropTableObjectFromID(_eventData.DropTableID);

            if (table == null)
            {
                LootManager.LogError("Drop table is null", true);
                return;
            }

            // The server sends vectors and quaternions as separate floats. They are rebuilt here
            // in X, Y, Z(, W) order to match Unity's constructors.
            Vector3 position = new Vector3(_eventData.PositionX, _eventData.PositionY, _eventData.PositionZ);
            Quaternion rotation = new Quaternion(_eventData.RotationX, _eventData.RotationY, _eventData.RotationZ, _eventData.RotationW);

            CreateLinkedChestEntity(table, position, rotation, _eventData.ChestEntityID);
        }

        private void CreateItemEvent(SpawnItemEntityNetworkEventData _eventData)
        {
            ItemData itemData = GetItemDataObjectFromID(_eventData.ItemDataID);

            // Unknown item data drops the spawn without any log, unlike the chest path, which logs
            // an error.
            if (itemData == null)
            {
                return;
            }

            Vector3 position = new Vector3(_eventData.PositionX, _eventData.PositionY, _eventData.PositionZ);
            Vector3 velocity = new Vector3(_eventData.VelocityX, _eventData.VelocityY, _eventData.VelocityZ);
            Quaternion rotation = new Quaternion(_eventData.RotationX, _eventData.RotationY, _eventData.RotationZ, _eventData.RotationW);

            CreateLinkedItemEntity(new Item(itemData), position, rotation, velocity, _eventData.ItemEntityID);
        }

        /// <summary>
        /// AdditionalData carries the global ID. The local entry is removed afterwards, so a second
        /// reply for the same local ID only warns.
        /// </summary>
        private void RegisterInventoryEvent(RegisterInventoryNetworkEventData eventData)
        {
            // Client inventory assigned a global ID
            if (!m_localInventories.TryGetValue(eventData.ClientInventoryID, out Inventory inv))
            {
                LootManager.LogWarning($"Could not find any inventory with LocalID {eventData.ClientInventoryID}, failed to assign globalID", true);
                return;
            }

            inv.SetID(eventData.AdditionalData);
            m_localInventories.Remove(eventData.ClientInventoryID);

            LootManager.Log($"Assigned global ID [{eventData.AdditionalData}] to inventory with local id [{eventData.ClientInventoryID}]", false);

        }

        /// <summary>
        /// Sends a pickup request with the inventory ID, the item entity's ID and the given pose.
        /// The inventory changes only when the server answers, for example with an AddItem event.
        /// The item is checked for null before the inventory.
        /// </summary>
        public override void AddItemToInventory(Inventory _inventory, ItemEntity _item, Vector3 _pos = default, Quaternion _rot = default)
        {
            if (_item == null)
            {
                LootManager.Log($"Could not request add item to inventory ({_inventory?.ID}): Item is null", false, LootDebugType.InventoryEvent);
                return;
            }
            else if (_inventory == null)
            {
                LootManager.Log($"Could not request add item to inventory: Inventory is null", false, LootDebugType.InventoryEvent);
                return;
            }

            WriteNetworkEvent(new PickupItemNetworkEventData(_inventory.ID, _item.ID, _pos, _rot));
        }

        public override void RegisterInventory(Inventory _object)
        {
            // An inventory already in m_inventoryList is rejected, so it never gets a second local
            // ID or a second request.
            if (m_inventoryList.Contains(_object))
            {
                LootManager.LogWarning("Inventory is already registered", true);
                return;
            }

            m_inventoryList.Add(_object);

            // Pre-increment, so the first inventory gets local ID 1. If LocalID is 0, index 1 is
            // stored and sent with the DataID, and the server's RegisterInventory reply with
            // ClientInventoryID 1 resolves it back.
            int index = ++LocalID;
            m_localInventories.Add(index, _object);

            LootManager.Log($"Registerd new inventory. Local ID:{_object.ID}", false);
            WriteNetworkEvent(new RegisterInventoryNetworkEventData(index, _object.DataID));
        }

        public override void TryAddInventoryItem(Inventory inventory, ItemData data)
        {
            // Sends a request with IReference.DefaultID as the slot and changes nothing locally.
            // Both arguments are dereferenced without null checks.
            WriteNetworkEvent(new AddItemNetworkEventData(inventory.ID, data.ID, IReference.DefaultID), GetLobby());
        }

        public override void UnregisterInventory(Inventory _object)
        {
        }

        /// <summary>
        /// Double-checked lazy creation. The `as` cast yields null if m_instance already holds a
        /// different LootManager subtype.
        /// </summary>
        public static LootManagerClient Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (padlock)
                    {
                        if (m_instance == null) CreateInstance(false);
                    }
                }
                return m_instance as LootManagerClient;
            }
            private set
            {
                m_instance = value;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// The server picks the item from the table ID. _lobby is not used, and _table must be
        /// non-null.
        /// </summary>
        public override void SpawnRandomItemFromLootTable(LobbyObject _lobby, DropTable _table, Vector3 _pos, Quaternion _rot, Vector3 _velocity = new Vector3())
        {
            LootManager.Log($"Requestion random drop to server...", false);
            WriteNetworkEvent(new RequestRandomDropNetworkEventData(_table.ID, _pos, _rot, _velocity));
        }
    }
}
