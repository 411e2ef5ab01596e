/*
 * Runs the server side of the loot system. It gives world entities and inventories their global
 * IDs and keeps them in the inherited lists. Incoming client events enter through
 * ReadNetworkEvent, which sends each one to a handler by its runtime type. Each handler checks the
 * lobby and, for inventory changes, the sending player's ownership. Only then does it change the
 * state, and it reports the result through WriteNetworkEvent, either to the whole lobby or to the
 * sender alone. Owners are recorded only when an inventory is registered through a client event,
 * and later inventory requests are checked against that record.
 */
using System;
using System.Collections.Generic;
using LiteNetLib;
using LiteNetLib.Utils;
using Online.Shared.Game;
using Online.Shared.Networking;
using Online.Shared.Utils;
using UnityEngine;

namespace Loot
{
    /// <summary>
    /// LootManager
    /// This class provides all kind of functions to manage the loot (mostly creating, deleting and dropping stuff, but also events)
    /// </summary>
    public sealed class LootManagerServer : LootManager
    {
        /// <summary>
        /// Lock object for the double-checked creation of the singleton in Instance.
        /// </summary>
        private static readonly object padlock = new object();

        /// <summary>
        /// The first null check avoids taking the lock once the instance exists. The second check,
        /// inside the lock, keeps two threads that both saw null from each calling CreateInstance.
        /// </summary>
        public static LootManagerServer Instance
        {
            get
            {
                // Critical section
                if (m_instance == null)
                {
                    lock (padlock)
                    {
                        if (m_instance == null) CreateInstance(false);
                    }
                }

                return (LootManagerServer)m_instance;
            }
            private set => m_instance = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Entity ID counter. It is incremented before each use, so the first referenced entity
        /// gets 1, and IDs are not handed out again after a deletion.
        /// </summary>
        private int globalID = 0;

        // The player whose client registered each inventory (by global id): only that player's requests change it.
        private readonly Dictionary<int, int> m_inventoryOwners = new();

        #region To Server

        /// <summary>
        /// A second reference to an entity that is already listed returns early, so the entity
        /// keeps its first ID and lobby. For example, two new entities get IDs 1 and 2, and a third
        /// one added after deleting either of them gets 3.
        /// </summary>
        private void ReferenceLootEntity(LootObjectMono _obj, LobbyObject _lobby)
        {
            if (m_worldEntities.Contains(_obj))
            {
                return;
            }

            m_worldEntities.Add(_obj);
            globalID++;
            _obj.SetID(globalID);
            _obj.SetLobby(_lobby);

            Log(
                $"Referencing new entity: {_obj.GetType().Name}, lobby id: {_lobby?.GetID() ?? "NULL"},id: {globalID}");
        }

        #endregion

        #region Local


        /// <summary>
        /// An unknown ID does nothing and sends nothing. This method does not compare lobbies;
        /// DeleteLootEntityEvent does that before calling it.
        /// </summary>
        public override void DeleteLootEntity(LobbyObject _lobby, int _id)
        {
            if (!m_worldEntities.Exists(x => x.ID == _id))
            {
                return;
            }


            LootObjectMono _obj = m_worldEntities.Find(x => x.ID == _id);
            m_worldEntities.Remove(_obj);

            // Unity's Destroy removes the GameObject at the end of the current frame, but the
            // entity has already left m_worldEntities, so later lookups by this ID fail at once.
            UnityEngine.Object.Destroy(_obj.gameObject);

            Log($"Deleting LootEntity. Lobby ID: {_lobby?.GetID() ?? "NULL"}, id: {_id}");

            // Every client in the lobby is told to remove its copy of the entity.
            WriteNetworkEvent(new DeleteLootEntityNetworkEventData(_id), _lobby);
        }


        // - Create Object

        public override ChestEntity CreateChestEntity(LobbyObject _lobby, DropTable _table, Vector3 _pos, Quaternion _rot)

        {
            Log($"Trying to create chest entity / {_lobby} / {_table} / {_pos} / {_rot}.");

            try
            {
                Log("Loading Prefab...");
                // If the ChestPrefab asset is missing, _prefab is null and the GetType call on the
                // next line throws. The catch then logs the error and the method returns null with
                // nothing spawned or sent.
                var _prefab = Resources.Load("ChestPrefab", typeof(ChestEntity)) as ChestEntity;

                Log("Chest Prefab Loaded: " + (_prefab.GetType().Name ?? "NULL"));

                Log("Creating Chest...");
                var _chest = UnityEngine.Object.Instantiate(_prefab, _pos, _rot);

                Log("Chest Created");
                Log("Received table: " + (_table != null ? _table.name : "[NULL]"));
                // With a null table, SetDropTable is skipped, so the chest keeps whatever table
                // its prefab carries.
                if (_table != null)
                {
                    _chest.SetDropTable(_table);
                }
                else
                {
                    LootManager.LogWarning(
                        $"Trying to create a chest entity with no loot tables. Using default table", true);
                }

                Log("Created New Chest Entity");
                // The chest is referenced before the spawn event so that _chest.ID is the fresh
                // global ID the clients receive.
                ReferenceLootEntity(_chest, _lobby);

                Log("Sending event...");
                // The event carries the table passed in, which can be null.
                WriteNetworkEvent(new SpawnChestEntityNetworkEventData(_table, _chest.ID, _pos, _rot), _lobby);
                return _chest;
            }
            catch (Exception e)
            {
                LootManager.LogError($"Chest Error: {e}", true);
            }

            return null;
        }

        public override void CreateItemEntity(LobbyObject _lobby, Item _item, Vector3 _pos, Quaternion _rot,
            Vector3 _velocity = new Vector3())

        {
            // The prefab comes from the item's data, and Initialize binds the Item instance to the
            // new entity.
            var _itemEntity = UnityEngine.Object.Instantiate(_item.Data.Prefab, _pos, _rot);
            _itemEntity.Initialize(_item);
            // The velocity is rotated by _rot, so it is expressed in the entity's own frame. For
            // example, (0,0,5) with a 90-degree turn about Y becomes about (5,0,0).
            _itemEntity.GetComponent<Rigidbody>().linearVelocity = _rot * _velocity;
            Log("Created New Item Entity");

            ReferenceLootEntity(_itemEntity, _lobby);

            // Clients receive only the item data ID, not the Item itself, and build their copy
            // from the data.
            WriteNetworkEvent(
                new SpawnItemEntityNetworkEventData(_item.Data.ID, _itemEntity.ID, _pos, _rot),
                _lobby);
        }

        /// <summary>
        /// The request is ignored unless the ID exists, belongs to the requesting lobby and is a
        /// chest. Only after these checks is the chest opened and every lobby client notified.
        /// </summary>
        public override void TriggerChestOpening(LobbyObject _lobby, int _chestID)
        {
            LootObjectMono _obj = m_worldEntities.Find(x => x.ID == _chestID);

            if (_obj == null || _obj.AssignedLobby != _lobby)
            {
                return;
            }

            var _chest = _obj as ChestEntity;
            if (_chest == null)
            {
                return;
            }

            Log(
                $"Triggering opening of chest (id {_chestID}, for lobby {_lobby?.GetID() ?? "NULL"})", false,
                LootDebugType.Event);

            _chest.TriggerOpening();

            WriteNetworkEvent(new OpenChestNetworkEventData(_chestID), _lobby);
        }


        #endregion

        #region Events


        public override void RegisterNewLootObject(LobbyObject _lobby, LootObjectMono _entity)
        {
            Log("Registering new entity, type: " + _entity.GetType().Name + " for lobby " + (_lobby?.GetID() ?? "NULL"));
            ReferenceLootEntity(_entity, _lobby);
        }

        /// <summary>
        /// With a null lobby, the method logs and returns without sending. The packet starts with
        /// one BroadcastLoot type byte followed by the serialized event.
        /// </summary>
        protected override void WriteNetworkEvent(ILootNetworkEventData _event, LobbyObject _lobby, int target = -1)
        {
            if (_lobby == null)
            {
                LootManager.LogError(
                    $"Cannot send NetworkEvent \"{_event.GetType().Name}\": invalid lobby ({_lobby?.GetID() ?? "NULL"})\n\tIgnore this error if singleplayer (ex: tutorial)",
                    true);
                return;
            }

            // Creation packet
            NetDataWriter _packet = new();
            _packet.Put((byte)ServerPacketType.BroadcastLoot);
            LootMessageSerialize(_event, _packet);


            // Send to clients
            var lobbyData = _lobby.GetData();
            // GetData can return nothing for the lobby; in that case nothing is sent or logged as
            // sent.
            if (lobbyData == null)
            {
                LootManager.LogError("Lobby is null", true);
                return;
            }

            Log(
                $"Sending message to clients: {_event.GetType().Name}, target: {target}, lobby: {_lobby?.GetID().ToString() ?? "[NULL]"}",
                false, LootDebugType.Message);
            try
            {
                // A target of -1 broadcasts to the lobby. Any other value sends to that one
                // player, and a missing player or peer is skipped silently through the
                // null-conditional calls. ReliableUnordered guarantees delivery but not order.
                if (target != -1) lobbyData.GetPlayer(target)?.GetPeer()?.Send(_packet, DeliveryMethod.ReliableUnordered);
                else lobbyData.SendPacket(_packet, DeliveryMethod.ReliableUnordered);
            }
            catch (Exception e)
            {
                LootManager.LogError(e.ToString(), true);
            }
            // The packet log is written even when sending threw, because the catch does not
            // return.
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, "LootManager", ServerPacketType.BroadcastLoot, _packet);
        }

        /// <summary>
        /// The handlers that change inventories receive _source, the sending player's ID, for their
        /// ownership checks.
        /// </summary>
        protected override void ReadNetworkEvent(ILootNetworkEventData _event, LobbyObject _lobby, int _source = -1)

        {
            Log("Received Event From Lobby " + (_lobby?.GetID() ?? "NULL") + ", type: " + _event.GetType().Name);

            switch (_event)
            {
                case RegisterInventoryNetworkEventData _eventData:
                    RegisterInventoryEvent(_eventData, _lobby, _source);
                    break;

                case PickupItemNetworkEventData _eventData: AddItemToInventoryEvent(_eventData, _lobby, _source); break;
                case RequestRandomDropNetworkEventData _eventData: RequestRandomDropEvent(_eventData, _lobby); break;
                case OpenChestNetworkEventData _eventData: OpenChestEvent(_eventData, _lobby); break;
                case DeleteLootEntityNetworkEventData _eventData:
                    DeleteLootEntityEvent(_eventData, _lobby);
                    break;
                case AddItemNetworkEventData _eventData: AddItemEvent(_eventData, _lobby, _source); break;
                default:
                    LootManager.LogWarning("Received Invalid Message", true);
                    break;
            }


            // The base handler runs after the switch for every event, including ones logged here
            // as invalid.
            base.ReadNetworkEvent(_event, _lobby, _source);
        }

        /// <summary>
        /// A missing inventory and an inventory owned by someone else produce the same warning. On
        /// success, only the requesting player learns the slot that was filled.
        /// </summary>
        void AddItemEvent(AddItemNetworkEventData _eventData, LobbyObject _lobby, int _source)
        {
            var _itemData = GetItemDataObjectFromID(_eventData.ItemDataID);
            if (_itemData == null)
            {
                LootManager.LogWarning($"Could not find itemData with id {_eventData.ItemDataID}", true);
                return;
            }

            var _inventory = FindRegisteredInventory(_eventData.InventoryID);
            if (_inventory == null || !IsInventoryOwner(_inventory, _source))
            {
                LootManager.LogWarning($"Could not find inventory with id {_eventData.InventoryID}", true);
                return;
            }


            if (_inventory.TryAddItem(new Item(_itemData), out var _slot))
            {
                WriteNetworkEvent(new AddItemNetworkEventData(_eventData.InventoryID, _itemData.ID, _slot), _lobby, _source);
            }
            else
            {
                LootManager.LogWarning($"Could not add item to inventory", true);
            }
        }

        /// <summary>
        /// Checks that the entity exists and belongs to the requesting lobby before deleting it.
        /// DeleteLootEntity then looks the entity up again and broadcasts the deletion.
        /// </summary>
        void DeleteLootEntityEvent(DeleteLootEntityNetworkEventData _eventData, LobbyObject _lobby)
        {
            if (!m_worldEntities.Exists(x => x.ID == _eventData.LootEntityID))
            {
                LootManager.LogWarning($"No Entity with GlobalID {_eventData.LootEntityID} found.", true);
                return;
            }

            var _obj = m_worldEntities.Find(x => x.ID == _eventData.LootEntityID);


            if (_obj.AssignedLobby != _lobby)
            {
                LootManager.LogWarning(
                    $"Found Entity, but Assigned lobby {_obj.AssignedLobby.GetID()} is different from requesting lobby {_lobby.GetID()}",
                    true);
                return;
            }

            DeleteLootEntity(_lobby, _eventData.LootEntityID);
        }

        /// <summary>
        /// The InventoryData is looked up by AdditionalData; an unknown ID passes null to the
        /// Inventory constructor. The sender is recorded as owner right after registration, while
        /// the new global ID is known.
        /// </summary>
        void RegisterInventoryEvent(RegisterInventoryNetworkEventData _eventData, LobbyObject _lobby, int _source)
        {
            var _inventory =
                new Inventory(DatabaseTemplate<InventoryData, InventoryDataDB>.Instance.GetDataByID(
                    _eventData.AdditionalData));

            RegisterInventory(_inventory);
            m_inventoryOwners[_inventory.ID] = _source;
            Log(
                $"Registerd a new inventory: GlobalId: {_inventory.ID} / For Lobby (id:{_lobby?.GetID() ?? "[NULL]"} with local id: {_eventData.ClientInventoryID}");


            // The reply pairs the client's local inventory ID with the new global ID and goes only
            // to the sender, so that client can map its inventory to server IDs.
            WriteNetworkEvent(new RegisterInventoryNetworkEventData(_eventData.ClientInventoryID, _inventory.ID),
                _lobby, _source);
        }

        /// <summary>
        /// The checks run in order: inventory ownership, then the entity's existence, then that the
        /// entity is an item in this lobby. Any failure returns without a reply, and only the
        /// ownership failure logs a warning.
        /// </summary>
        void AddItemToInventoryEvent(PickupItemNetworkEventData _eventData, LobbyObject _lobby, int _source)

        {
            Log(
                $"AddItem Event, trying to pickup item ID {_eventData.ItemEntityID} for inventory {_eventData.InventoryID} (lobby {_lobby.GetID()})");
            var _inventory = FindRegisteredInventory(_eventData.InventoryID);
            if (_inventory == null || !IsInventoryOwner(_inventory, _source))
            {
                LootManager.LogWarning($"Could not find inventory with id {_eventData.InventoryID}", true);
                return;
            }

            var _lootEntity = FindRegisteredLootObject(_eventData.ItemEntityID);
            if (_lootEntity == null) return;
            var itemEntity = _lootEntity as ItemEntity;

            // An item of another lobby is not this lobby's to take.
            if (itemEntity == null || itemEntity.AssignedLobby != _lobby) return;


            // PickupOrSwap can give back a displaced item in _rejectedItem. That item is dropped
            // back into the world before the picked entity is deleted.
            if (_inventory.PickupOrSwap(itemEntity.Item, out int _slot, out var _rejectedItem))
            {
                Log($"Adding item {itemEntity.Item.Data.Name} to inventory id:{_inventory.ID}");

                // The slot update goes only to the requesting player, while the later spawn and
                // delete events reach the whole lobby.
                WriteNetworkEvent(
                    new AddItemNetworkEventData(_eventData.InventoryID, itemEntity.Item.Data.ID, _slot), _lobby,
                    _source);

                if (_rejectedItem != null)
                {
                    Vector3 pos = new Vector3(_eventData.PositionX, _eventData.PositionY, _eventData.PositionZ);
                    Quaternion rot = new Quaternion(_eventData.RotationX, _eventData.RotationY, _eventData.RotationZ,
                        _eventData.RotationW);

                    // The swapped-out item spawns at the pose sent with the event, with no
                    // velocity.
                    CreateItemEntity(_lobby, _rejectedItem, pos, rot);
                }

                DeleteLootEntity(_lobby, _eventData.ItemEntityID);
            }
            else
            {
                LootManager.LogWarning(
                    $"Failed to add item {itemEntity.Item.Data.Name} to inventory id:{_inventory.ID}", true);
            }
        }


        /// <summary>
        /// True only when an owner was recorded for this inventory's ID and it equals _source.
        /// Inventories registered without going through RegisterInventoryEvent have no entry, so
        /// every client request on them fails this check.
        /// </summary>
        bool IsInventoryOwner(Inventory _inventory, int _source)
        {
            return m_inventoryOwners.TryGetValue(_inventory.ID, out int _owner) && _owner == _source;
        }

        /// <summary>
        /// Rebuilds the pose and velocity from the event's separate float fields, then hands off to
        /// SpawnRandomItemFromLootTable without any lobby or ownership check.
        /// </summary>
        void RequestRandomDropEvent(RequestRandomDropNetworkEventData _eventData, LobbyObject _lobby)
        {
            Vector3 _pos = new Vector3(_eventData.PositionX, _eventData.PositionY, _eventData.PositionZ);
            Vector3 _velocity = new Vector3(_eventData.VelocityX, _eventData.VelocityY, _eventData.VelocityZ);
            Quaternion _rot = new Quaternion(_eventData.RotationX, _eventData.RotationY, _eventData.RotationZ,
                _eventData.RotationW);

            SpawnRandomItemFromLootTable(_lobby, _eventData.DropTableID, _pos, _rot, _velocity);
        }

        void OpenChestEvent(OpenChestNetworkEventData _eventData, LobbyObject _lobby)

        {
            TriggerChestOpening(_lobby, _eventData.chestID);
        }

        #endregion

        #region Globals
        

        #region Inventory

        /// <summary>
        /// Server-side pickup with no ownership check and no slot message to clients; clients learn
        /// only of the spawn and delete events.
        /// </summary>
        public override void AddItemToInventory(Inventory _inventory, ItemEntity _item, Vector3 _pos = default,
            Quaternion _rot = default)
        {
            if (_item == null)
            {
                Log(
                    $"Could not add item to inventory ({_inventory.ID}): Item is null", false,
                    LootDebugType.InventoryEvent);

                return;
            }

            if (_inventory == null)
            {
                Log($"Could not add item to inventory: Inventory is null", false, LootDebugType.InventoryEvent);
                return;
            }

            if (_inventory.PickupOrSwap(_item.Item, out int _slot, out var _changedItem))
            {
                Log(
                    $"Adding item {_item.Item.Data.Name} ( WorldID:{_item.ID}) to inventory (reference: {_inventory.ID}) in Slot {_slot}",
                    false, LootDebugType.InventoryEvent);
                // The displaced item spawns in the picked entity's lobby at _pos and _rot, whose
                // defaults are a zero position and a default quaternion.
                if (_changedItem != null)
                {
                    CreateItemEntity(_item.AssignedLobby, _changedItem, _pos, _rot);
                }

                DeleteLootEntity(_item.AssignedLobby, _item.ID);
            }
            else
            {
                Log($"Could not add item to inventory", false, LootDebugType.InventoryEvent);
            }
        }

        /// <summary>
        /// Registering an inventory twice keeps its first ID. LocalID is incremented before it is
        /// assigned, so the first registered inventory gets 1.
        /// </summary>
        public override void RegisterInventory(Inventory _object)
        {
            if (m_inventoryList.Contains(_object))
            {
                LootManager.LogWarning("Inventory is already registered", true);
                return;
            }

            m_inventoryList.Add(_object);
            int _id = ++LocalID;

            _object.SetID(_id);
            Log($"Registerd new inventory. ID:{_object.ID}");
        }

        /// <summary>
        /// Adds a fresh Item built from the data and only logs the outcome; no network event is
        /// sent and the slot is not used.
        /// </summary>
        public override void TryAddInventoryItem(Inventory inventory, ItemData data)
        {
            Log($"Try adding item (data: {data.ID} to inventory (id: {inventory.ID}", false, LootDebugType.Message);
            if (inventory.TryAddItem(new Item(data), out var slot))
            {
                Log("Success", false, LootDebugType.Message);
            }
            else
            {
                Log("Failure", false, LootDebugType.Message);
            }
        }

        public override void UnregisterInventory(Inventory _object)
        {
            // Only the list entry is removed; the inventory keeps its ID.
            m_inventoryList.Remove(_object);
        }
        #endregion

        #region Loot Systems

        /// <summary>
        /// Rolls one item from the table and spawns it with the given velocity, which also
        /// broadcasts the spawn to the whole lobby.
        /// </summary>
        public override void SpawnRandomItemFromLootTable(LobbyObject _lobby, DropTable _table, Vector3 _pos,
            Quaternion _rot, Vector3 _velocity = new())
        {
            var _item = new Item(_table.GetRandomItem());

            Log("Generated Random Item Drop", false, LootDebugType.Message);
            CreateItemEntity(_lobby, _item, _pos, _rot, _velocity);
        }

        #endregion

        #endregion
    }
}
