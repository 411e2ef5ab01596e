using Online.Shared.Utils;
using UnityEngine;
using Random = System.Random;

namespace Loot
{
    /// <summary>
    /// Kind of a loot log line; LootManager picks its prefix from it.
    /// </summary>
    public enum LootDebugType { Error, Warning, Message, Event, InventoryEvent, EntityEvent, InteractionEvent }

    /// <summary>
    /// Holds no members, so adding it to an object changes no behaviour.
    /// </summary>
    public class LootDebug : MonoBehaviour
    {
    }
}
