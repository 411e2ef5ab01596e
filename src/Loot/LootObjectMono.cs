/*
 * Base component for loot objects in the world, holding the lobby it belongs to and a network ID
 * that stays IReference.DefaultID (-1) until SetID assigns one.
 */
using Online.Shared.Game;
using UnityEngine;

namespace Loot
{
	public abstract class LootObjectMono : MonoBehaviour
	{
		public LobbyObject AssignedLobby { get; protected set; }

		public int ID { get; protected set; } = IReference.DefaultID;

		public void SetLobby(LobbyObject lobbyObject)
		{
			AssignedLobby = lobbyObject;
		}

		public void SetID(int id)
		{
			ID = id;
		}
	}
}
