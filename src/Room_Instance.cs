/*
 * Groups a room's GameObject, its controller and its current state.
 */
using UnityEngine;

public class Room_Instance
{
    public GameObject gObject;
    public Room_Controller controller;
    public RoomState state;
}
