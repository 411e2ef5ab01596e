/*
 * A component that collects door records, each holding a main direction, a sub direction and a
 * state. AddDoor appends without checking for duplicates, and GetDoors returns the list itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class Room_Doors : MonoBehaviour
{
    public List<doorsData> doors = new List<doorsData>();
    
    public void AddDoor(GridDirection mainDir, GridDirection subDir, Door_State state)
    {
        doorsData data = new doorsData
        {
            mainDirection = mainDir,
            subDirection = subDir,
            state = state
        };
        doors.Add(data);
    }

	public List<doorsData> GetDoors()
	{
		return doors;
	}

}
