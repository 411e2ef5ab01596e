/*
 * Asset that carries a hidden serialized integer ID, which starts at IReference.DefaultID and is
 * read through ID.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Rendering;

public class DatabaseObject : ScriptableObject, IReference
{
    [HideInInspector]
    [SerializeField]
    int m_id = IReference.DefaultID;
    public int ID => m_id;

    public void SetID(int _id)
    {
       
    }
}
