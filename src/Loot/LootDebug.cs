using Online.Shared.Utils;
using UnityEngine;
using Random = System.Random;

namespace Loot
{
    /// <summary>
    /// Holds no members, so adding it to an object changes no behaviour.
    /// </summary>
    public class LootDebug : MonoBehaviour
    {
    }
}
