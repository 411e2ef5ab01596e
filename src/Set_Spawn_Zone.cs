/*
 * Inspector settings for a spawn zone: its roof level, spawn type and minimum and maximum object
 * counts, exposed through getters and setters.
 */
using UnityEngine;

public class Set_Spawn_Zone : MonoBehaviour
{
    [SerializeField] private int roof;
    [SerializeField] private SpawnType type;
    [SerializeField] private int minObject;
    [SerializeField] private int maxObject;

    /// <summary>
    /// Each field is passed back to its own setter, so the Inspector values stay as they are. roof
    /// is not touched here.
    /// </summary>
    private void Start()
    {
        SetSpawnType(type);
        SetSpawnMin(minObject);
        SetSpawnMax(maxObject);
    }

    public void SetSpawnType(SpawnType _type) {  this.type = _type; }
    public SpawnType GetSpawnType() { return this.type; }

    public void SetSpawnMax(int _maxObject) { this.maxObject = _maxObject; }
    public int GetSpawnMax() { return this.maxObject; }

    public void SetSpawnMin(int _minObject) { this.minObject = _minObject; }
    public int GetSpawnMin() {  return this.minObject; }

    public void SetSpawnRoof(int _roof) { this.roof = _roof; }
    public int GetSpawnRoof() { return this.roof; }
}
