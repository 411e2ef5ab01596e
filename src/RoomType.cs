/*
 * Enums for room type, difficulty, spawnable content kind and load state; each one's first member
 * has value 0.
 */
using Online.Shared.Game;
using UnityEngine;

public enum RoomType
{
    NONE,
    SPAWN,
    LOOT,
    HALLWAY,
    EXP
}

public enum RoomDifficulty
{
    EASY,
    MEDIUM,
    HARD,
}

public enum SpawnType
{
    Chest,
    Platform,
    Props,
    Stuff,
}
public enum RoomState
{
    UNLOADED,
    PRELOADED,
    ACTIVE
}
