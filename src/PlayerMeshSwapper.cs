/*
 * Gives the player's skinned renderer one of the configured meshes and material sets, then tints
 * its _Swap_Color. Online, the parent PlayerObject's ID modulo 2 alternates players between the
 * first two entries: ID 3 picks index 1, ID 4 picks index 0. Offline, the first entry is used.
 */
using System.Collections.Generic;
using Online.Client;
using Online.Shared.Game;
using UnityEngine;

public class PlayerMeshSwapper : MonoBehaviour
{
    public List<PlayerMesh> plrMeshes = new List<PlayerMesh>();

    [SerializeField]
    private string currentMeshId;

    [SerializeField]
    private SkinnedMeshRenderer skndMesh;

    public Color meshColor;


    private void Start()
    {
        if (NetworkClient.GetInstance() && NetworkClient.GetInstance().GetState() != NetworkClient.ClientState.DISCONNECTED)
        {
            SetPlayerMesh(plrMeshes[transform.parent.GetComponent<PlayerObject>().GetID() % 2].id);
        }
        else
        {
            SetPlayerMesh(plrMeshes[0].id);
        }
    }

    private void Update()
    {
    }

    public void SetPlayerMesh(string _plrMeshId)
    {
        PlayerMesh plrMesh = GetPlrMesh(_plrMeshId);

        // SET MODEL
        if(skndMesh != null)
        {
            skndMesh.sharedMesh = plrMesh.mesh;
            skndMesh.materials = plrMesh.materials;
        }

        // SET SKINS
        // The renderer's own copies (Renderer.materials instances them), not the mesh's shared
        // material assets, which every player with this mesh uses.
        if (skndMesh != null)
        {
            foreach (var mat in skndMesh.materials)
            {
                // Runs after the material assignment, so the colour lands on the materials just
                // set.
                mat.SetColor("_Swap_Color", meshColor);
            }
        }
    }

    private PlayerMesh GetPlrMesh(string _meshId)
    {
        foreach(PlayerMesh plrMesh in plrMeshes)
        {
            if(plrMesh.id == _meshId){
                return plrMesh;
            }
        }
        // When no id matches, a newly constructed PlayerMesh is returned rather than null.
        return new PlayerMesh();
    }

}
