using System.Collections.Generic;
using UnityEngine;

namespace Online.Shared.Utils
{
    /// <summary>
    /// Packs an entity type into the top byte of an int and a per-type counter into the low three
    /// bytes.
    /// </summary>
    public static class ID
    {
        public enum EntityType
        {
            Player = 1 << 0,
            Ennemy1 = 1 << 1,
            Ennemy2 = 1 << 2,
            Ennemy3 = 1 << 3,
            None = 1 << 4,
            Bullet = 1 << 5,
        }

        /// <summary>
        /// Attacker ID of zone damage. Its top byte is no entity type, so CreateID never makes it.
        /// </summary>
        public const int ZONE_ID = int.MaxValue;

        /// <summary>
        /// There is one counter per type, so IDs of different types can share a unique part and
        /// differ only in the top byte.
        /// </summary>
        private static Dictionary<EntityType, int> idCounter = new Dictionary<EntityType, int>();
        private const int TYPE_SHIFT = 3 * 8; // 3 bytes for shift
        private const int ID_MASK = (1 << 8 << 8 << 8) - 1; // 3 bytes for unique id UNIQUE_ID_BITS = 3 * 8

        /// <summary>
        /// Creates a new int ID for a given entity type.
        /// </summary>
        /// <param name="_type"></param>
        /// <returns></returns>
        public static int CreateID(EntityType _type)
        {
            if (!idCounter.ContainsKey(_type))
            {
                idCounter[_type] = 0;
            }

            // Post-increment means the first ID of each type has unique part 0. For example, the
            // first Player ID is 1 << 24 = 16777216.
            int _uniqueId = idCounter[_type]++;

            // For Ennemy1 (2) with counter 5, (2 << 24) | 5 = 33554437. The counter is masked to
            // 24 bits, so counter 16777216 gives unique part 0 again.
            return ((int)_type << TYPE_SHIFT) | (_uniqueId & ID_MASK);
        }

        /// <summary>
        /// Gets the entity type from an int ID
        /// </summary>
        /// <param name="_id"></param>
        /// <returns></returns>
        public static EntityType GetEntityType(int _id)
        {
            // Shifting drops the unique part. A top byte matching no member still casts without
            // error.
            return (EntityType)(_id >> TYPE_SHIFT);
        }

        /// <summary>
        /// Gets the unique ID forn an int ID
        /// </summary>
        /// <param name="_id"></param>
        /// <returns></returns>
        public static int GetUniqueID(int _id)
        {
            return _id & ID_MASK;
        }

        /// <summary>
        /// Check if an entity ID is valid
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_log"></param>
        /// <returns></returns>
        public static bool CheckEntityID(int _id, bool _log = false)
        {
            EntityType _type = GetEntityType(_id);
            int _uniqueID = GetUniqueID(_id);

            // None and any undefined type fail this rule, so an ID carrying the None type is never
            // accepted here.
            bool _rule1 = _type == EntityType.Player || _type == EntityType.Ennemy1 || _type == EntityType.Ennemy2 || _type == EntityType.Ennemy3;
            bool _rule2 = _id != -1;

            if (!_rule1 || !_rule2)
            {
                if (_log) Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, nameof(ID), "Given string ID invalid : [rule1={0}, rule2={1}]", _rule1, _rule2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if an int ID is valid
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_log"></param>
        /// <returns></returns>
        public static bool CheckID(int _id, bool _log = false)
        {
            // Only -1 is rejected. Zero and other negative values pass.
            bool _rule1 = _id != -1;

            if (!_rule1)
            {
                if (_log) Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, nameof(ID), "Given int ID invalid : [rule1={0}]", _rule1);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if a string ID is valid
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_log"></param>
        /// <returns></returns>
        public static bool CheckID(string _id, bool _log = false)
        {
            // Null and empty strings fail, but a whitespace-only string passes.
            bool _rule1 = !string.IsNullOrEmpty(_id);
            bool _rule2 = _id != "-1";

            if (!_rule1 || !_rule2)
            {
                if (_log) Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, nameof(ID), "Given string ID invalid : [rule1={0}, rule2={1}]", _rule1, _rule2);
                return false;
            }

            return true;
        }
    }
}
