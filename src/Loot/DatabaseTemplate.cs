using System;
using System.Collections.Generic;
using UnityEngine;

namespace Loot
{
    public abstract class DatabaseTemplate<Type, DataBase> : DataBaseTemplateBase
        where Type : DatabaseObject, new() where DataBase : DatabaseTemplate<Type, DataBase>, new()
    {
        //singelton 
        protected static DataBase m_instance;

        //basic access by index
        public int           Count => m_dataBaseList.Count;
        
        public Type this[int i]
        {
            get => i < Instance.m_dataBaseList.Count ? Instance.m_dataBaseList[i] : default;
            set
            {
                if (i < Instance.m_dataBaseList.Count) Instance.m_dataBaseList[i] = value;
            }
        }

        public static DataBase Instance
        {
            get
            {
                if (m_instance == null)
                {
                    LootManager.Log($"Received request for {typeof(DataBase)} DataBase (file name: {typeof(DataBase).Name})",
                        false, LootDebugType.Message);
                    try
                    {
                        m_instance = Resources.Load<DataBase>(typeof(DataBase).Name);

                        LootManager.Log($"Loading Database: {typeof(DataBase).Name}. Type: {m_instance?.GetType().ToString() ?? "[NULL]"}",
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
                    LootManager.LogError($"Failed to fetch DataBase {typeof(DataBase).Name}", true);
                }

                return m_instance;
            }

            private set => m_instance = value;
        }


        public List<Type> Datas => m_dataBaseList;


        //SERIALIZING
        [SerializeField] protected List<Type> m_dataBaseList = new List<Type>();


        public Type GetDataByID(int _id)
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
