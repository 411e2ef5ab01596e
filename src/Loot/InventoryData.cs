/*
 * Asset listing an inventory's slots, each restricted to an ItemType; Size is 0 when the array is
 * null, and the indexer reads slots directly.
 */
using UnityEngine;

namespace Loot
{
	[CreateAssetMenu(fileName = "InventoryData", menuName = "Loot/InventoryData")]
	public class InventoryData : DatabaseObject
	{
		public SlotData[] Slots => m_slots;
		[SerializeField] private SlotData[] m_slots = new SlotData[] { };

		public int Size => m_slots?.Length ?? 0;
		public SlotData this[int i] => m_slots[i];
	}
	[System.Serializable]
	public class SlotData
	{
		public ItemType Type => m_type;

		[SerializeField] private ItemType m_type;
	}
}
