/*
 * Serializable player appearance entry: a mesh, its materials and a string id.
 */
using System;
using UnityEngine;

[Serializable]
public struct PlayerMesh
{

    public Mesh mesh;
    public Material[] materials;
    public string id;
}
