/*
 * Checks that each loot network event survives a write and a read: one instance of every event
 * type is written with LootMessageSerialize into a fresh writer, read back with ReadLootMessage,
 * compared with what was sent, and the reader must then be at its end.
 */
using System;
using LiteNetLib.Utils;
using Loot;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The loot events that server and clients send each other, written and read back.</summary>
    public class LootMessageTests
    {
        [Fact]
        public void EveryEventTypeReadsBackWithItsFieldValues()
        {
            var pos = new Vector3(1.5f, -2f, 3.25f);
            var rot = new Quaternion(0.1f, 0.2f, 0.3f, 0.9f);
            var vel = new Vector3(-4f, 5f, 6.5f);
            var events = new LootManager.ILootNetworkEventData[]
            {
                new LootManager.SpawnItemEntityNetworkEventData(7, 42, pos, rot, vel),
                new LootManager.SpawnChestEntityNetworkEventData(null, 9, pos, rot),
                new LootManager.RequestRandomDropNetworkEventData(3, pos, rot, vel),
                new LootManager.RegisterInventoryNetworkEventData(2, 11),
                new LootManager.DeleteLootEntityNetworkEventData(13),
                new LootManager.OpenChestNetworkEventData(17),
                new LootManager.PickupItemNetworkEventData(2, 42, pos, rot),
                new LootManager.AddItemNetworkEventData(2, 7, 1),
            };
            // One entry per LootNetworkEventType value, so an event type added to the enum without
            // a case here fails this count.
            Assert.Equal(Enum.GetValues<LootManager.LootNetworkEventType>().Length, events.Length);

            foreach (var sent in events)
            {
                // A new writer per event keeps one event's bytes from running into the next one's
                // read.
                var writer = new NetDataWriter();
                LootManager.LootMessageSerialize(sent, writer);
                var reader = new NetDataReader(writer);
                // Assert.Equal uses the event type's own equality, so every field must come back
                // as written.
                Assert.Equal(sent, LootManager.ReadLootMessage(reader));
                // Catches a reader that reads fewer fields than the writer wrote, which the
                // equality check alone could miss.
                Assert.True(reader.EndOfData, $"{sent.EventType} left bytes unread");
            }
        }
    }
}
