/*
 * Provides a generic singleton base for ScriptableObject databases. Each concrete TDatabase is
 * loaded once from a Resources asset named after its type, cached in a static field, and then read
 * by index or by ID from its serialized list. The indexer and DebugPrintContent read through
 * Instance, so they use that cached asset. A failed load is logged and leaves the cache null, so
 * the next access to Instance tries to load again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Loot
{
    /// <summary>
    /// TDatabase is the concrete subclass itself, so Instance returns the derived type without a
    /// cast. Because static fields belong to each closed generic type, every database type gets its
    /// own m_instance.
    /// </summary>
    public abstract class DatabaseTemplate<TData, TDatabase> : DataBaseTemplateBase
        where TData : DatabaseObject, new() where TDatabase : DatabaseTemplate<TData, TDatabase>, new()
    {
        //singelton 
        protected static TDatabase m_instance;

        //basic access by index
        public int           Count => m_dataBaseList.Count;
        
        public TData this[int i]
        {
            // An index at or past Count returns default (null for a class TData) instead of
            // throwing, and a write past the end is dropped without effect.
            get => i < Instance.m_dataBaseList.Count ? Instance.m_dataBaseList[i] : default;
            set
            {
                if (i < Instance.m_dataBaseList.Count) Instance.m_dataBaseList[i] = value;
            }
        }

        public static TDatabase Instance
        {
            get
            {
                if (m_instance == null)
                {
                    LootManager.Log($"Received request for {typeof(TDatabase)} DataBase (file name: {typeof(TDatabase).Name})",
                        false, LootDebugType.Message);
                    try
                    {
                        // Resources.Load returns null when no asset with this name exists under a
                        // Resources folder, so a missing file ends in the null check below rather
                        // than in the catch.
                        m_instance = Resources.Load<TDatabase>(typeof(TDatabase).Name);

                        LootManager.Log($"Loading Database: {typeof(TDatabase).Name}. Type: {m_instance?.GetType().ToString() ?? "[NULL]"}",
                            false, LootDebugType.Message);
                    }
                    catch (Exception e)
                    {
                        LootManager.LogError($"DataBase error: {e}", true);
                    }
                }

                //if still null
                if (m_instance == null)
                {
                    LootManager.LogError($"Failed to fetch DataBase {typeof(TDatabase).Name}", true);
                }

                return m_instance;
            }

            private set => m_instance = value;
        }


        public List<TData> Datas => m_dataBaseList;


        //SERIALIZING
        [SerializeField] protected List<TData> m_dataBaseList = new List<TData>();


        /// <summary>
        /// Returns the first entry whose ID matches, so among duplicate IDs the earliest in list
        /// order wins; returns null when nothing matches.
        /// </summary>
        public TData GetDataByID(int _id)
        {
            if (m_dataBaseList.Exists(x => x.ID == _id))
                return m_dataBaseList.Find(x => (x.ID == _id));
            return
                default;
        }

        public string DebugPrintContent()
        {
            string s = string.Empty;

            //basic 
            s += $"<b>[{(Instance).GetType()}] Contains {Count} items :</b>";

            for (int i = 0; i < Count; i++) s += $"\n     [id:{this[i].ID}]\t<i>{this[i].name}</i>";
            return s;
        }
    }
}
