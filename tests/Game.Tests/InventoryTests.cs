/*
 * Builds inventory and item assets in code and drives Inventory and Hotbar directly, with no world
 * running. Data and NewItem create the ScriptableObjects and fill their type and slot fields
 * through Scenes.Set; each test then adds items and reads back the slot each one took and the item
 * each swap returned. The Inventory test covers adding until full and the swap, and the Hotbar
 * test covers how the selected slot changes which slot a full hotbar swaps.
 */
using Host;
using Loot;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Picking items up into an inventory and into the hotbar.</summary>
    public class InventoryTests
    {
        /// <summary>
        /// Slot i accepts slotTypes[i], so the number of arguments is the size of the inventory.
        /// </summary>
        static InventoryData Data(params ItemType[] slotTypes)
        {
            var slots = new SlotData[slotTypes.Length];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = new SlotData();
                Scenes.Set(slots[i], "m_type", slotTypes[i]);
            }
            // Unity's ScriptableObjects are made through CreateInstance rather than a constructor.
            var data = ScriptableObject.CreateInstance<InventoryData>();
            Scenes.Set(data, "m_slots", slots);
            return data;
        }

        static Item NewItem(ItemType type)
        {
            var data = ScriptableObject.CreateInstance<ItemData>();
            Scenes.Set(data, "m_type", type);
            return new Item(data);
        }

        [Fact]
        public void ItemsTakeTheFirstFreeSlotOfTheirTypeUntilFull()
        {
            var inventory = new Inventory(Data(ItemType.WeaponPrimary, ItemType.WeaponSecondary, ItemType.WeaponPrimary));
            var pistol = NewItem(ItemType.WeaponSecondary);
            var rifle = NewItem(ItemType.WeaponPrimary);
            var shotgun = NewItem(ItemType.WeaponPrimary);

            // Slots are [Primary, Secondary, Primary]. The pistol can only go to slot 1, the rifle
            // takes the first free Primary slot (0), and the shotgun takes the other one (2).
            Assert.True(inventory.TryAddItem(pistol, out int slot));
            Assert.Equal(1, slot);
            Assert.True(inventory.TryAddItem(rifle, out slot));
            Assert.Equal(0, slot);
            Assert.True(inventory.TryAddItem(shotgun, out slot));
            Assert.Equal(2, slot);

            // Full: nothing is added, and the server's pickup swaps the first slot that takes the item.
            var smg = NewItem(ItemType.WeaponPrimary);
            // Both Primary slots are held, so TryAddItem fails and reports no slot
            // (IReference.DefaultID).
            Assert.False(inventory.TryAddItem(smg, out slot));
            Assert.Equal(IReference.DefaultID, slot);
            // The swap goes to slot 0, the first Primary slot, and hands back the rifle it held as
            // the dropped item.
            Assert.True(inventory.PickupOrSwap(smg, out slot, out var dropped));
            Assert.Equal(0, slot);
            Assert.Same(rifle, dropped);
            Assert.Same(smg, inventory[0].Item);

            // An item that no slot takes is refused and nothing is dropped.
            Assert.False(inventory.PickupOrSwap(NewItem(ItemType.Melee), out _, out dropped));
            // The inventory has no Melee slot, so the pickup fails and dropped is null.
            Assert.Null(dropped);
        }

        [Fact]
        public void FullHotbarSwapsTheSelectedSlot()
        {
            // The two Any slots take any item. The last slot takes only WeaponSecondary.
            var hotbar = new Hotbar(Data(ItemType.Any, ItemType.Any, ItemType.WeaponSecondary));
            var items = new[] { NewItem(ItemType.WeaponPrimary), NewItem(ItemType.WeaponPrimary), NewItem(ItemType.WeaponSecondary) };
            // The two primaries go to slots 0 and 1 and the secondary goes to slot 2, which fills
            // the hotbar.
            foreach (var item in items) Assert.True(hotbar.PickupOrSwap(item, out _, out _));
            int changes = 0;
            // The handler is attached after the fill, so the count below sees only the swap.
            hotbar.OnChanged += () => changes++;

            Assert.True(hotbar.SetSelectedSlot(1));
            var rifle = NewItem(ItemType.WeaponPrimary);
            Assert.True(hotbar.PickupOrSwap(rifle, out int slot, out var dropped));
            Assert.Equal(1, slot);
            Assert.Same(items[1], dropped);
            Assert.Same(rifle, hotbar.GetSelectedItem());
            Assert.Equal(1, changes);

            // The selected slot does not take the item: the first slot that does is swapped.
            Assert.True(hotbar.SetSelectedSlot(2));
            // Slot 2 is selected but takes only WeaponSecondary, so the swap falls to slot 0. The
            // selection stays on slot 2.
            Assert.True(hotbar.PickupOrSwap(NewItem(ItemType.WeaponPrimary), out slot, out dropped));
            Assert.Equal(0, slot);
            Assert.Same(items[0], dropped);
            Assert.Same(items[2], hotbar.GetSelectedItem());
        }
    }
}
