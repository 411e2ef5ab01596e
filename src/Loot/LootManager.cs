/*
 * Keeps one loot coordinator per process, a client or server subclass picked by CreateInstance,
 * that looks up item, inventory and drop-table assets by ID or name, tracks registered world loot
 * objects and inventories, and decodes network packets into typed event structs. An incoming
 * packet goes ReceiveLootEvent, then ReadLootMessage, whose leading byte picks the struct, then
 * LootMessageDeserialize, then the virtual ReadNetworkEvent, which by default raises
 * EventReceived. Outgoing structs are written by LootMessageSerialize as that byte plus each
 * supported field, so both ends must share the struct layouts. Unloading any scene discards the
 * instance; the next Instance access builds a client one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using LiteNetLib;
using LiteNetLib.Utils;
using Online.Client;
using Online.Shared.Game;

namespace Loot
{
	/// <summary>
	/// Initialize and create a singleton of this LootManager instance with CreateInstance(). <br />
	/// Usage: <br />
	/// - Server Side: LootManager.Instance.CreateInstance(true); <br />
	/// - Client Side: LootManager.Instance.CreateInstance();
	/// </summary>
	public abstract class LootManager // Singleton
	{
		/// <summary>
		/// Handler signature for EventReceived; the argument is null when the packet's type byte
		/// matched no known event.
		/// </summary>
		public delegate void ServerEvent(ILootNetworkEventData _event);

		/// <summary>
		/// Raised by the base ReadNetworkEvent after each packet is decoded; a subclass that
		/// overrides ReadNetworkEvent decides whether it still fires.
		/// </summary>
		public ServerEvent EventReceived;

		protected int LocalID = 0;

		/// <summary>
		/// Master switch: when false, Log and WriteLog return at once, so neither the console nor
		/// the log file gets anything.
		/// </summary>
		private static readonly bool EnableLogs = true;
		/// <summary>
		/// Gates only the Unity console output in Log; the file write still happens.
		/// </summary>
		private static readonly bool EnableUnityMessage = true;

		/// <summary>
		/// Rich-text prefixes per severity, shown as-is in the Unity console; RemoveHTMLTags strips
		/// the markup before the same text goes to the log file.
		/// </summary>
		private static readonly Dictionary<LootDebugType, string> DictionaryMessageType = new()
		{
			{ LootDebugType.Error, "<b><color=red> ERROR </color></b>" },
			{ LootDebugType.Warning, "<b><color=yellow> WARNING </color></b>" },
			{ LootDebugType.Message, "<b><color=white> Message </color></b>" }
		};

		/// <summary>
		/// Maps a field's exact type to its writer and reader. Only bool, int, float and byte
		/// fields travel over the network; a field of any other type is skipped on both sides and
		/// only noted in the log. This is why the event structs split Vector3 and Quaternion into
		/// separate floats.
		/// </summary>
		private static readonly Dictionary<Type, ILootReadWriteBehavior> DictionaryReadWriteActions = new()
		{
			{ typeof(bool), new LootNetworkReadWrite<bool>(WriteBool, ReadBool) },
			{ typeof(int), new LootNetworkReadWrite<int>(WriteInt, ReadInt) },
			{ typeof(float), new LootNetworkReadWrite<float>(WriteFloat, ReadFloat) },
			{ typeof(byte), new LootNetworkReadWrite<byte>(WriteByte, ReadByte) }
		};

		/// <summary>
		/// True while the instance is the server's (CreateInstance(true)); creating a client instance
		/// sets it back. WriteLog reads it to pick the file name.
		/// </summary>
		public static bool IsServer { get; protected set; }

		// Singleton
		private static readonly object padlock = new(); // This thing is useful to make our class Thread-Safe for Multi-Threading

		/// <summary>
		/// Backing field; set by CreateInstance and cleared by Destroy.
		/// </summary>
		protected static LootManager m_instance;
		/// <summary>
		/// Never returns null: with no instance it builds a client one under the lock, so a server
		/// must call CreateInstance(true) before anything reads Instance. The second null check
		/// inside the lock stops two threads that both saw null from each creating an instance.
		/// </summary>
		public static LootManager Instance
		{
			get
			{
				if (m_instance == null)
				{
					lock (padlock) // To avoid this introduction to be processed multiple times during separate thread(s)
					{
						if (m_instance == null)
						{
							CreateInstance();
						}
					}
				}

				return m_instance;
			}
			// Destroy uses this setter to clear the instance.
			protected set
			{
				m_instance = value;
			}
		}

		/// <summary>
		/// Does nothing if an instance already exists, so whichever call comes first fixes client
		/// or server mode for the whole run. IsServer is set before Initialize so the first log
		/// header lands in the matching file.
		/// </summary>
		public static void CreateInstance(bool isServer = false)
		{
			if (m_instance != null) return;

			// Instantiate a new instance of LootManager
			if (!isServer)
			{
				m_instance = new LootManagerClient();
				IsServer = false;
			}
			else
			{
				m_instance = new LootManagerServer();
				IsServer = true;
			}

			// Initialize
			m_instance.Initialize();
		}

		/// <summary>
		/// Protected so instances come only through CreateInstance and the subclasses.
		/// </summary>
		protected LootManager() { }
		/// <summary>
		/// World loot objects and inventories, each searched linearly by ID; the base class reads
		/// these lists but never adds to them.
		/// </summary>
		protected readonly List<LootObjectMono> m_worldEntities = new();
		protected readonly List<Inventory> m_inventoryList = new();

		/// <summary>
		/// Returns null, after logging a warning, when the database has no table with that ID;
		/// callers need to check.
		/// </summary>
		public DropTable GetDropTableObjectFromID(int _tableID)
		{
			DropTable dropTable = DropTableDB.Instance.GetDropTable(_tableID);
			if (dropTable == null)
				LogWarning($"Could not find any DropTable with ID: [{_tableID}]");

			return dropTable;
		}
		/// <summary>
		/// Reads _table.ID directly, so a null table throws NullReferenceException.
		/// </summary>
		public int GetDropTableIDFromObject(DropTable _table)
		{
			return _table.ID;
		}

		/// <summary>
		/// Linear search of ItemDataDB; the first item whose ID matches wins, and null comes back
		/// with a warning when none does.
		/// </summary>
		public ItemData GetItemDataObjectFromID(int _id)
		{
			ItemData itemData = ItemDataDB.Instance.Datas.Find(x => x.ID == _id);
			if (itemData == null)
				LogWarning($"Could not find any ItemData with ID: [{_id}]");

			return itemData;
		}

		/// <summary>
		/// Same search by Name, using exact, case-sensitive string equality.
		/// </summary>
		public ItemData GetItemDataObjectFromName(string _name)
		{
			ItemData itemData = ItemDataDB.Instance.Datas.Find(x => x.Name == _name);
			if (itemData == null)
				LogWarning($"Could not find any ItemData with NAME: [{_name}]");

			return itemData;
		}

		public int GetItemDataIDFromObject(ItemData _item)
		{
			return _item.ID;
		}

		/// <summary>
		/// For an unknown ID the lookup logs a warning and returns null, so reading Name then
		/// throws NullReferenceException.
		/// </summary>
		public string GetItemNameFromID(int _id)
		{
			return GetItemDataObjectFromID(_id).Name;
		}

		/// <summary>
		/// Unlike GetItemNameFromID, an unknown name yields IReference.DefaultID (-1) instead of
		/// throwing.
		/// </summary>
		public int GetItemIDFromName(string _name)
		{
			ItemData itemData = GetItemDataObjectFromName(_name);
			return itemData != null ? itemData.ID : IReference.DefaultID;
		}

		/// <summary>
		/// Linear search of InventoryDataDB by ID; null with a warning when missing.
		/// </summary>
		public InventoryData GetInventoryData(int _id)
		{
			InventoryData inventoryData = InventoryDataDB.Instance.Datas.Find(x => x.ID == _id);
			if (inventoryData == null)
				LogWarning($"Could not find any InventoryData with ID: [{_id}]");

			return inventoryData;
		}

		protected LootObjectMono FindRegisteredLootObject(int _id)
		{
			return m_worldEntities.Find(x => x.ID == _id);
		}

		/// <summary>
		/// Collects this lobby's entities into a separate list first, then deletes from the end of
		/// that list, so DeleteLootEntity may remove entries from m_worldEntities without
		/// disturbing the loop. With 3 matches, count starts at 3 and --count visits indexes 2, 1,
		/// 0.
		/// </summary>
		public void CleanLobby(LobbyObject _lobby)
		{
			List<LootObjectMono> list = m_worldEntities.FindAll(x => x.AssignedLobby == _lobby);

			int count = list.Count();
			while (--count >= 0)
			{
				DeleteLootEntity(_lobby, list[count].ID);
			}
		}

		/// <summary>
		/// No-op here; only a subclass override gives it behavior.
		/// </summary>
		public virtual void TriggerChestOpening(LobbyObject _lobby, int _chestID)
		{

		}

		/// <summary>
		/// Logs the lobby's ID, or [NULL] when the lobby or its data is missing, then decodes the
		/// packet and hands the event to ReadNetworkEvent. An unknown type byte produces a null
		/// event, which is still passed on.
		/// </summary>
		public void ReceiveLootEvent(NetPacketReader _reader, LobbyObject _lobby, int _source = -1)
		{
			Log("Received Event from Lobby " + (_lobby?.GetData()?.GetID() ?? "[NULL]"));

			ILootNetworkEventData data = ReadLootMessage(_reader);

			ReadNetworkEvent(data, _lobby, _source);
		}

		/// <summary>
		/// The base behavior only forwards the event to EventReceived subscribers; subclasses
		/// override this to act on it.
		/// </summary>
		protected virtual void ReadNetworkEvent(ILootNetworkEventData _event, LobbyObject _lobby, int _source = -1)
		{
			EventReceived?.Invoke(_event);
		}

		#region Abstract
		/// <summary>
		/// Per-side operations implemented by the client and server subclasses.
		/// </summary>
		public abstract void DeleteLootEntity(LobbyObject _lobby, int _id);
		public abstract ChestEntity CreateChestEntity(LobbyObject _lobby, DropTable _table, Vector3 _pos, Quaternion _rot);
		public abstract void CreateItemEntity(LobbyObject _lobby, Item _item, Vector3 _pos, Quaternion _rot, Vector3 _velocity = new());
		public abstract void RegisterNewLootObject(LobbyObject _lobby, LootObjectMono _entity);

		protected abstract void WriteNetworkEvent(ILootNetworkEventData _event, LobbyObject _lobby, int _target = -1);
		#endregion
		#region Inventory
		protected Inventory FindRegisteredInventory(int _id)
		{
			return m_inventoryList.Find(x => x.ID == _id);
		}

		public abstract void AddItemToInventory(Inventory _inventory, ItemEntity _item, Vector3 _pos = new(), Quaternion _rot = new());
		public abstract void TryAddInventoryItem(Inventory inventory, ItemData item);
		public abstract void RegisterInventory(Inventory _object);
		public abstract void UnregisterInventory(Inventory _object);
		#endregion
		#region DropTable
		/// <summary>
		/// Resolves the table first; an unknown ID stops here after the lookup's warning, so the
		/// abstract overload receives a non-null table from this path.
		/// </summary>
		public void SpawnRandomItemFromLootTable(LobbyObject _lobby, int _tableID, Vector3 _pos, Quaternion _rot, Vector3 _velocity = new())
		{
			DropTable table = GetDropTableObjectFromID(_tableID);
			if (table == null) return;

			SpawnRandomItemFromLootTable(_lobby, table, _pos, _rot, _velocity);
		}
		public abstract void SpawnRandomItemFromLootTable(LobbyObject _lobby, DropTable _table, Vector3 _pos, Quaternion _rot, Vector3 _velocity = new());
		#endregion
		#region Logs

		/// <summary>
		/// Writes a dated separator straight to the file, bypassing the prefix and console steps of
		/// Log, then logs which subclass was created.
		/// </summary>
		private void InitializeDebug()
		{
			WriteLog("====================[" + DateTime.Now.Date.ToShortDateString() + "]==========================================================================");
			Log("Created New Instance of " + GetType().Name + " (v.1.0)");
		}

		private void PrintAssets()
		{
			Log("Loading Assets...");
			Log(ItemDataDB.Instance.DebugPrintContent());
			Log(InventoryDataDB.Instance.DebugPrintContent());
			Log(DropTableDB.Instance.DebugPrintContent());
		}

		/// <summary>
		/// LogError and LogWarning default to also printing to the Unity console, whereas Log
		/// writes to the file only unless asked.
		/// </summary>
		public static void LogError(string _message, bool createUnityMessage = true, bool includeCallstack = false)
		{
			Log(_message, createUnityMessage, LootDebugType.Error, includeCallstack);
		}
		public static void LogWarning(string _message, bool createUnityMessage = true, bool includeCallstack = false)
		{
			Log(_message, createUnityMessage, LootDebugType.Warning, includeCallstack);
		}
		/// <summary>
		/// Builds the severity prefix, optionally prints the marked-up text to the Unity console,
		/// strips tags, optionally appends a stack trace, stamps the time of day and appends to the
		/// file. For a warning "x", the console shows "[LootManager] " plus the yellow WARNING
		/// markup and "x", while the file gets the time in brackets followed by " WARNING  x".
		/// </summary>
		public static void Log(string _message, bool createUnityMessage = false, LootDebugType type = LootDebugType.Message, bool includeCallstack = false)
		{
			if (!EnableLogs) return;

			string prefix = string.Empty;
			// A type with no entry in the table gets no prefix.
			if (DictionaryMessageType.TryGetValue(type, out string msg))
			{
				prefix = msg + " ";
			}

			string messageWithType = prefix + _message;

			if (createUnityMessage && EnableUnityMessage)
			{
				string unityMessage = "[LootManager] " + messageWithType;

				switch (type)
				{
					case LootDebugType.Warning:
						Debug.LogWarning(unityMessage);
						break;
					case LootDebugType.Error:
						Debug.LogError(unityMessage);
						break;
					case LootDebugType.Message:
					default:
						Debug.Log(unityMessage);
						break;
				}
			}

			// Stripping happens after the console call, so only the file copy loses the markup.
			messageWithType = RemoveHTMLTags(messageWithType);
			if (includeCallstack)
			{
				// The stack trace is captured here, so it includes Log's own frame and, when debug
				// info is available, source file positions.
				messageWithType += $"\nCallstacks:\n{new System.Diagnostics.StackTrace(true)}";
			}


			WriteLog($"[{DateTime.Now.TimeOfDay}] {messageWithType}");
		}

		/// <summary>
		/// Opens the file in append mode on every call and closes it again, so nothing is buffered
		/// between messages; the name ends in _Server or _Client according to IsServer at the
		/// moment of writing, relative to the process's working directory.
		/// </summary>
		private static void WriteLog(string _message)
		{
			if (!EnableLogs) return;

			StreamWriter writer = new("Loot_DebugLog" + (IsServer ? "_Server" : "_Client") + ".txt", true);
			writer.WriteLine(_message);
			writer.Close();
		}
		/// <summary>
		/// The lazy pattern removes each angle-bracketed span separately: "&lt;b&gt;hi&lt;/b&gt;"
		/// becomes "hi". Any angle-bracketed text in a message is removed too, not just markup.
		/// </summary>
		public static string RemoveHTMLTags(string _message)
		{
			return Regex.Replace(_message, "<.*?>", string.Empty);
		}
		#endregion

		#region Network
		/// <summary>
		/// Sent as the first byte of every loot message. Values follow declaration order,
		/// SpawnItemEntity = 0 through AddItem = 7, so inserting or reordering members changes what
		/// both ends read.
		/// </summary>
		public enum LootNetworkEventType : byte
		{
			SpawnItemEntity, // Create a new ItemEntity
			SpawnChestEntity, // Create a new ChestEntity
			RequestRandomDrop, // Request a random drop to the server from the ChestEntity
			RegisterInventory, // Used to get the Server InventoryID in return to create a local one
			DeleteLootEntity, // Delete the passed entity 
			OpenChest, // Send a ChestOpen Request to a specified chest via the EntityID
			PickupItem, // Send a request for picking up an item to the server
			AddItem, // Send a request for adding item to an inventory slot
		}

		/// <summary>
		/// Common type of all event structs; ReadLootMessage returns it and EventReceived passes it
		/// on.
		/// </summary>
		public interface ILootNetworkEventData
		{
			LootNetworkEventType EventType { get; }
		}
		#region Event Data
		/// <summary>
		/// Vectors and rotations are spread into float fields because the read/write table handles
		/// only primitive types.
		/// </summary>
		public struct SpawnItemEntityNetworkEventData : ILootNetworkEventData
		{
			/// <summary>
			/// A property, not a field, so GetFields skips it; the type travels only as the leading
			/// byte written by LootMessageSerialize.
			/// </summary>
			public LootNetworkEventType EventType => LootNetworkEventType.SpawnItemEntity;

			public int ItemDataID;
			public int ItemEntityID;

			public float PositionX;
			public float PositionY;
			public float PositionZ;

			public float RotationX;
			public float RotationY;
			public float RotationZ;
			public float RotationW;

			public float VelocityX;
			public float VelocityY;
			public float VelocityZ;

			/// <summary>
			/// Omitted arguments become zero vectors and an all-zero Quaternion, which is not
			/// Quaternion.identity.
			/// </summary>
			public SpawnItemEntityNetworkEventData(int _dataID, int _itemID, Vector3 _pos = new(), Quaternion _rotation = new(), Vector3 _velocity = new())
			{
				ItemDataID = _dataID;
				ItemEntityID = _itemID;

				PositionX = _pos.x;
				PositionY = _pos.y;
				PositionZ = _pos.z;

				RotationX = _rotation.x;
				RotationY = _rotation.y;
				RotationZ = _rotation.z;
				RotationW = _rotation.w;

				VelocityX = _velocity.x;
				VelocityY = _velocity.y;
				VelocityZ = _velocity.z;
			}
		}

		public struct SpawnChestEntityNetworkEventData : ILootNetworkEventData
		{
			public LootNetworkEventType EventType => LootNetworkEventType.SpawnChestEntity;

			public int DropTableID;
			public int ChestEntityID;
			public float PositionX;
			public float PositionY;
			public float PositionZ;

			public float RotationX;
			public float RotationY;
			public float RotationZ;
			public float RotationW;

			public SpawnChestEntityNetworkEventData(DropTable _table, int _id, Vector3 _pos = new(), Quaternion _rotation = new())
			{
				// A null table is sent as DropTableID 1 instead of failing.
				DropTableID = _table == null ? 1 : _table.ID;
				ChestEntityID = _id;
				PositionX = _pos.x;
				PositionY = _pos.y;
				PositionZ = _pos.z;

				RotationX = _rotation.x;
				RotationY = _rotation.y;
				RotationZ = _rotation.z;
				RotationW = _rotation.w;
			}
		}
		public struct RequestRandomDropNetworkEventData : ILootNetworkEventData
		{
			public LootNetworkEventType EventType => LootNetworkEventType.RequestRandomDrop;

			public int DropTableID;

			public float PositionX;
			public float PositionY;
			public float PositionZ;

			public float RotationX;
			public float RotationY;
			public float RotationZ;
			public float RotationW;

			public float VelocityX;
			public float VelocityY;
			public float VelocityZ;

			public RequestRandomDropNetworkEventData(int _tableID, Vector3 _pos = new(), Quaternion _rotation = new(), Vector3 _velocity = new())
			{
				DropTableID = _tableID;

				PositionX = _pos.x;
				PositionY = _pos.y;
				PositionZ = _pos.z;

				RotationX = _rotation.x;
				RotationY = _rotation.y;
				RotationZ = _rotation.z;
				RotationW = _rotation.w;

				VelocityX = _velocity.x;
				VelocityY = _velocity.y;
				VelocityZ = _velocity.z;
			}
		}

		public struct RegisterInventoryNetworkEventData : ILootNetworkEventData
		{
			public LootNetworkEventType EventType => LootNetworkEventType.RegisterInventory;

			public int ClientInventoryID;
			public int AdditionalData;

			public RegisterInventoryNetworkEventData(int _clientReferenceID, int _additionalData)
			{
				ClientInventoryID = _clientReferenceID;
				AdditionalData = _additionalData;
			}
		}
		public struct DeleteLootEntityNetworkEventData : ILootNetworkEventData
		{
			public LootNetworkEventType EventType => LootNetworkEventType.DeleteLootEntity;

			public int LootEntityID;

			public DeleteLootEntityNetworkEventData(int _entityID)
			{
				LootEntityID = _entityID;
			}
		}

		public struct OpenChestNetworkEventData : ILootNetworkEventData
		{
			public LootNetworkEventType EventType => LootNetworkEventType.OpenChest;

			public int chestID;

			public OpenChestNetworkEventData(int _chestID)
			{
				this.chestID = _chestID;
			}
		}

		public struct PickupItemNetworkEventData : ILootNetworkEventData
		{
			public LootNetworkEventType EventType => LootNetworkEventType.PickupItem;

			public int InventoryID;
			public int ItemEntityID;

			public float PositionX;
			public float PositionY;
			public float PositionZ;

			public float RotationX;
			public float RotationY;
			public float RotationZ;
			public float RotationW;

			public PickupItemNetworkEventData(int _inventoryID, int _itemEntityID, Vector3 _pos, Quaternion _rot)
			{
				InventoryID = _inventoryID;
				ItemEntityID = _itemEntityID;

				PositionX = _pos.x;
				PositionY = _pos.y;
				PositionZ = _pos.z;

				RotationX = _rot.x;
				RotationY = _rot.y;
				RotationZ = _rot.z;
				RotationW = _rot.w;
			}
		}

		public struct AddItemNetworkEventData : ILootNetworkEventData
		{
			public LootNetworkEventType EventType => LootNetworkEventType.AddItem;

			public int InventoryID;
			public int ItemDataID;
			public int SlotID;

			/// <summary>
			/// SlotID defaults to IReference.DefaultID (-1) when no slot is given.
			/// </summary>
			public AddItemNetworkEventData(int _inventoryID, int _itemID, int _slotID = IReference.DefaultID)
			{
				InventoryID = _inventoryID;
				ItemDataID = _itemID;
				SlotID = _slotID;
			}
		}
		#endregion
		/// <summary>
		/// Writes the type byte, then each public field whose type the table supports, in the order
		/// GetFields returns them. Example: a DeleteLootEntity event with LootEntityID 42 becomes
		/// byte 4 followed by the 4-byte int 42, five bytes in all. LootMessageDeserialize reads
		/// fields in the same reflection order, so adding, removing or retyping a field must happen
		/// on both ends.
		/// </summary>
		public static void LootMessageSerialize<T>(T data, NetDataWriter writer) where T : ILootNetworkEventData
		{
			writer.Put((byte)data.EventType);

			FieldInfo[] fields = data.GetType().GetFields();
			Log($"{data.GetType().GetType().Name}: {fields.Length} fields, {data.GetType().GetProperties().Length} properties");
			
			string logText = $"Serializing {data.GetType()} ({fields.Length} fields):";
			foreach (FieldInfo field in fields)
			{
				logText += $"\n\t[{field.Name}] ({field.GetType().Name}) ";
				if(field.IsStatic)
				{
					logText += "is static";
				}

				if (DictionaryReadWriteActions.TryGetValue(field.FieldType, out ILootReadWriteBehavior behavior))
				{
					logText += $"= {field.GetValue(data)}";
					// GetValue boxes the field value; the write delegate unboxes it with a cast
					// that matches because the lookup was by the field's exact type.
					behavior.WriteAction.Invoke(field.GetValue(data), writer);
				}
				else
				{
					logText += $"no valid methods for type = {field.FieldType}";
				}
			}
			Log("[LootNetwork] " + logText);
		}

		/// <summary>
		/// Expects the type byte to have been consumed already. Activator.CreateInstance gives a
		/// zeroed, boxed struct, and fields are set on that boxed object so the changes stick;
		/// setting them on an unboxed copy would be lost.
		/// </summary>
		public static T LootMessageDeserialize<T>(NetDataReader reader) where T : ILootNetworkEventData
		{
			object instance = Activator.CreateInstance(typeof(T));
			
			if (instance == null)
				return default;
			
			FieldInfo[] fields = typeof(T).GetFields();

			string logText = $"Deserializing new {typeof(T)}";
			Log($"{typeof(T).GetType().Name}: {fields.Length} fields, {typeof(T).GetProperties().Length} properties");
			foreach (FieldInfo field in fields)
			{
				// Static fields are not part of the message.
				if(field.IsStatic) continue;

				if (DictionaryReadWriteActions.TryGetValue(field.FieldType, out ILootReadWriteBehavior behavior))
				{
					// The value is read before the try, so even when assignment fails its bytes
					// are consumed and later fields stay aligned with the stream.
					object _value = behavior.ReadAction.Invoke(reader);
					try
					{
						logText += $"\n\t[{field.Name}] ({field.GetType()}) = {_value ?? "[NULL]"}";
						field.SetValue(instance, _value);
					}
					catch(Exception ex)
					{
						LogError($"Failed To Assign Value: " +
						$"Value: {_value ?? "[NULL]"} ({_value?.GetType().Name ?? "[NULL]"}) \n" +
						$"Field: {typeof(T).Name}.{field.Name} ({field.Name})\n" +
						$"With Exception:\n<i>{ex}</i>");
					}
				}
				else
				{
					logText += $"\n\t no valid methods for type = {field.FieldType} (name: {field.Name})";
				}
			}
			Log("[LootNetwork] " + logText);
			return (T)instance;
		}

		/// <summary>
		/// Consumes one byte to choose the struct; an unknown value returns null and leaves the
		/// rest of the packet unread.
		/// </summary>
		public static ILootNetworkEventData ReadLootMessage(NetDataReader _reader)
		{
			return (LootNetworkEventType)_reader.GetByte() switch
			{
				LootNetworkEventType.SpawnItemEntity => LootMessageDeserialize<SpawnItemEntityNetworkEventData>(_reader),
				LootNetworkEventType.SpawnChestEntity => LootMessageDeserialize<SpawnChestEntityNetworkEventData>(_reader),
				LootNetworkEventType.RequestRandomDrop => LootMessageDeserialize<RequestRandomDropNetworkEventData>(_reader),
				LootNetworkEventType.RegisterInventory => LootMessageDeserialize<RegisterInventoryNetworkEventData>(_reader),
				LootNetworkEventType.DeleteLootEntity => LootMessageDeserialize<DeleteLootEntityNetworkEventData>(_reader),
				LootNetworkEventType.OpenChest => LootMessageDeserialize<OpenChestNetworkEventData>(_reader),
				LootNetworkEventType.PickupItem => LootMessageDeserialize<PickupItemNetworkEventData>(_reader),
				LootNetworkEventType.AddItem => LootMessageDeserialize<AddItemNetworkEventData>(_reader),
				_ => null,
			};
		}
		#endregion
		#region Utils
		/// <summary>
		/// Checks for an instance without triggering the lazy creation done by Instance.
		/// </summary>
		public static bool HasBeenInitialized()
		{
			return m_instance != null;
		}

		/// <summary>
		/// Null when no NetworkClient instance exists.
		/// </summary>
		public LobbyObject GetLobby()
		{
			return NetworkClient.GetInstance()?.GetLobby().Get() ?? null;
		}

		/// <summary>
		/// Subscribes to scene unloads and writes the log header; an override that skips
		/// base.Initialize loses both.
		/// </summary>
		protected virtual void Initialize()
		{
			SceneManager.sceneUnloaded += OnSceneUnloaded;

			InitializeDebug();
		}

		/// <summary>
		/// Unity raises sceneUnloaded for any unloaded scene, so every scene unload ends this
		/// instance.
		/// </summary>
		protected void OnSceneUnloaded(Scene current)
		{
			Destroy();
		}

		/// <summary>
		/// Unsubscribes and drops the singleton reference; the lists are not cleared but go with
		/// the discarded object. A later Instance read creates a new client instance, so a server
		/// has to call CreateInstance(true) again.
		/// </summary>
		public void Destroy()
		{
			SceneManager.sceneUnloaded -= OnSceneUnloaded;

			Log("Destroying LootManager");
			Instance = null;
			m_instance = null;
		}
		#endregion

		/// <summary>
		/// Adapts a typed reader into the object-returning ReadDelegate, boxing the result, so the
		/// table can hold every type behind one interface.
		/// </summary>
		private readonly struct LootNetworkReadWrite<T> : ILootReadWriteBehavior
		{ 
			public delegate T ReadDelegate(NetDataReader _reader);
			public LootNetworkReadWrite(ILootReadWriteBehavior.WriteDelegate _write, ReadDelegate _read)
			{ 
				WriteAction = (object _field, NetDataWriter _writer) => _write(_field, _writer); ReadAction = (NetDataReader _reader) =>
				{
					return _read(_reader);
				};
			}

			public ILootReadWriteBehavior.WriteDelegate WriteAction { get; }
			public ILootReadWriteBehavior.ReadDelegate ReadAction { get; }
		}

		private interface ILootReadWriteBehavior
		{
			public delegate object ReadDelegate(NetDataReader _reader);
			public delegate void WriteDelegate(object _field, NetDataWriter _writer);

			public ILootReadWriteBehavior.WriteDelegate WriteAction { get; }
			public ILootReadWriteBehavior.ReadDelegate ReadAction { get; }
		}

		private static IEnumerable<FieldInfo> GetFieldsData<T>()
		{
			return typeof(T).GetFields().Where(x => !x.IsStatic);
		}

		private static bool NoFieldStatic(FieldInfo _field)
		{
			return !_field.IsStatic;
		}
		#region read_write methods

		/// <summary>
		/// Each writer unboxes with a cast that must match the field's exact type, which the table
		/// lookup by FieldType ensures; LiteNetLib writes int and float as 4 bytes, bool and byte
		/// as 1.
		/// </summary>
		private static void WriteBool(object _field, NetDataWriter writer)
		{
			writer.Put((bool)_field);
		}

		private static void WriteInt(object _field, NetDataWriter writer)
		{
			writer.Put((int)_field);
		}

		private static void WriteFloat(object _field, NetDataWriter writer)
		{
			writer.Put((float)_field);
		}

		private static void WriteByte(object _field, NetDataWriter writer)
		{
			writer.Put((byte)_field);
		}

		/// <summary>
		/// Each reader must consume exactly what the matching writer produced, in the same order.
		/// </summary>
		private static bool ReadBool(NetDataReader reader)
		{
			return reader.GetBool();
		}

		private static int ReadInt(NetDataReader reader)
		{
			return reader.GetInt();
		}

		private static float ReadFloat(NetDataReader reader)
		{
			return reader.GetFloat();
		}

		private static byte ReadByte(NetDataReader reader)
		{
			return reader.GetByte();
		}
		#endregion
	}

}
