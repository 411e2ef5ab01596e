/*
 * Keeps one scene-wide instance that holds the dungeon context, the player prefab and the
 * generation settings for the current run. Generators register settings through the static setter
 * before generating, and clear them through the reset method.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class Dungeon_Bootstrap : MonoBehaviour
{
    [Header("References")]
    public Dungeon_Context dungeonContext;

    public GameObject playerPrefab;

    private Generation_Settings runtimeGenerationSettings;

    public static Dungeon_Bootstrap Instance;
    private void Awake()
    {
        // The first instance to wake keeps the static slot and any later one destroys its own
        // GameObject, so GetInstance returns null until some Awake has run.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    public static Dungeon_Bootstrap GetInstance()
    {
        return Instance;
    }

    //Getter elements
    public Dungeon_Context GetDungeonContext()
    {
        return dungeonContext;
    }

    public Generation_Settings GetRuntimeGenerationSettings()
    {
        return runtimeGenerationSettings;
    }

    //Setter elements

    public static void SetRuntimeGenerationSettings(Generation_Settings settings)
    {
        if (Instance != null)
        {
            Instance.runtimeGenerationSettings = settings;
        }
        else
        {
            Debug.LogError("Dungeon_Bootstrap: No instance found to set runtime generation settings.");
        }
    }

    public void ResetRuntimeGenerationSettings()
    {
        Destroy(runtimeGenerationSettings);
        runtimeGenerationSettings = null;
    }
}
