/*
 * Holds one room's doors, each with a main direction, a sub direction and a Door_State. AddDoor
 * appends without duplicate checks, and GetDoors returns the live list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dungeon_Room
{
    public List<doorsData> doors = new List<doorsData>();

    public List<GameObject> neighbors = new List<GameObject>();

    public GameObject GameObject;

    public void AddDoor(GridDirection mainDir, GridDirection subDir, Door_State state)
    {
        doorsData newDoor = new doorsData
        {
            mainDirection = mainDir,
            subDirection = subDir,
            state = state
        };
        doors.Add(newDoor);
    }
    public List<doorsData> GetDoors()
    {
        return doors;
    }


}
