/*
 * Serializable character entry pairing a name with its mesh and material.
 */
using UnityEngine;

[System.Serializable]
public struct CharacterData
{
    public string name;

    public Mesh mesh;
    public Material material;
}
