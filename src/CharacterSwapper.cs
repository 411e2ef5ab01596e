/*
 * Puts a mesh and material pair from the characters list on a skinned mesh renderer, chosen by
 * index or by name. On Awake, a connected client picks the index from its network ID modulo 2, so
 * IDs alternate between the first two entries; a disconnected one uses entry 0.
 */
using UnityEngine;
using System.Collections.Generic;
using Online.Client;

public class CharacterSwapper : MonoBehaviour
{
    [SerializeField] private List<CharacterData> characters = new List<CharacterData>();
    [SerializeField] private SkinnedMeshRenderer skinnedMeshRenderer;


    [SerializeField] private int idBegin = 0;




    private void Awake()
    {
        if (skinnedMeshRenderer == null)
            skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();

        if (NetworkClient.GetInstance().GetState() != NetworkClient.ClientState.DISCONNECTED)
        {
            // Example: ID 7 gives 1 and ID 4 gives 0; a negative ID gives a negative remainder,
            // which SetCharacter rejects with a warning.
            int id = NetworkClient.GetInstance().GetID() % 2;
            SetCharacter(id);
        }
        else
        {
            SetCharacter(0);
        }
    }

    public void SetCharacter(int id)
    {
        if (id < 0 || id >= characters.Count)
        {
            Debug.LogWarning($"[CharacterSwapper] ID {id} invalide.");
            return;
        }
        Apply(characters[id]);
    }

    public void SetCharacter(string characterName)
    {
        // With duplicate names, the first matching entry wins.
        int index = characters.FindIndex(c => c.name == characterName);
        if (index == -1)
        {
            Debug.LogWarning($"[CharacterSwapper] Perso '{characterName}' introuvable.");
            return;
        }
        Apply(characters[index]);
    }

    /// <summary>
    /// Setting the shared assets directly means no per-renderer copy of the material is made.
    /// </summary>
    private void Apply(CharacterData data)
    {
        skinnedMeshRenderer.sharedMesh = data.mesh;
        skinnedMeshRenderer.sharedMaterial = data.material;
    }
}
