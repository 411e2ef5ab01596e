/*
 * Dungeon generation settings asset. It holds the room and player counts and a seed option, and
 * Clone copies them into a separate instance.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Dungeon/Generation Settings")]
public class Generation_Settings : ScriptableObject
{
    [Header("Dungeon Settings")]
    public int nbRoom = 20;
    public int nbPlayers = 2;

    [Header("Seed Settings")]
    public bool useRandomSeed = false;
    public int seed = 0;

    public Generation_Settings Clone()
    {
        // CreateInstance makes a new in-memory object, so later edits to the clone leave this
        // asset unchanged.
        Generation_Settings clone = CreateInstance<Generation_Settings>();
        clone.nbRoom = this.nbRoom;
        clone.nbPlayers = this.nbPlayers;
        clone.useRandomSeed = this.useRandomSeed;
        clone.seed = this.seed;
        return clone;
    }
}
