/*
 * Turns a Room_Grid's cell data into scene objects, with positions from CellToWorld. It places
 * platforms, stuff and props per cell, and doors or walls on the room's door slots. SetRoomVisual
 * places contents, running platform, stuff and prop placement when objects are wanted, and chest
 * placement when a chest is. DoorPlacement is called per dungeon cell with a HashSet shared across
 * calls, so each door position is built once. Prefabs come by name from the Room_Creation
 * singleton's dictionaries, and every spawned object keeps local coordinates under its parent, so
 * the room is centred on that parent.
 */
using Online.Shared.Game;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class Room_Visual
{
    private Room_Grid room;
    /// <summary>
    /// World size of one grid cell, used by CellToWorld for both horizontal spacing and height.
    /// </summary>
    private float cellSize = 1f;

    // constructor
    public Room_Visual(Room_Grid _room)
    {
        room = _room;
    }


    /// <summary>
    /// Sums the offsets to every neighbouring Wall cell and faces the opposite way. A wall at (0,1)
    /// gives facing (0,0,-1) and a 180° turn; walls at (0,1) and (1,0) give -135°. Walls on
    /// opposite sides cancel out and return identity.
    /// </summary>
    public Quaternion OrientObject(int cellX, int cellZ)
    {
        Vector3 wallDir = Vector3.zero;

        foreach (Vector2Int offset in Grid_Direction.AllVector)
        {
            int nx = cellX + offset.x;
            int nz = cellZ + offset.y;

            // InBounds is checked first, so edge cells never index outside the grid.
            if (room.InBounds(nx, nz) && room.GetGrid()[nx, nz].cellType == CellType.Wall)
                wallDir += new Vector3(offset.x, 0, offset.y);
        }

        if (wallDir == Vector3.zero)
            return Quaternion.identity;

        Vector3 facing = -wallDir.normalized; // face opposite the wall
        float yAngle = Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg;
        return Quaternion.Euler(0, yAngle, 0);
    }


    // visual //
    private Vector3 SelectRoof(Vector3 _pos, int x, int z)
    {
        // Height is roof minus one for roof values 0, 1, 2, 3 and 7. Any other value returns _pos
        // as passed, which the placement methods set to Vector3.zero.
        if (room.GetGrid()[x, z].roof == 0) { _pos = CellToWorld(x, z, -1); }
        else if (room.GetGrid()[x, z].roof == 1) { _pos = CellToWorld(x, z, 0); }
        else if (room.GetGrid()[x, z].roof == 2) { _pos = CellToWorld(x, z, 1); }
        else if (room.GetGrid()[x, z].roof == 3) { _pos = CellToWorld(x, z, 2); }
        else if (room.GetGrid()[x, z].roof == 7) { _pos = CellToWorld(x, z, 6); }
        return _pos;
    }
    /// <summary>
    /// Platform, stuff and prop placement run in this order when isObjectSpawned is set.
    /// ChestPlacement runs independently and gets the drop table and lobby.
    /// </summary>
    public void SetRoomVisual(Transform parentTransform, bool isObjectSpawned, bool isChestSpawned, DropTable _table, LobbyObject _lobby = null)
    {
        if (isObjectSpawned)
        {
            PlatformPlacement(parentTransform);
            StuffPlacement(parentTransform);
            PropsPlacement(parentTransform);
        }
        if (isChestSpawned)
        {
            ChestPlacement(parentTransform, _table, _lobby);
        }
    }

    public void DoorPlacement(Dungeon_Cell cell, Dungeon_Context dungeon, GameObject doorPrefab, GameObject wallPrefab, Transform parentTransform, HashSet<(Vector2Int, Vector2Int)> instantiated)
    {
        var map = dungeon.currentMap;

        // construct door
        List<DoorInfo> roomDoor = room.GetDoorPos();
        // The dictionary lookup throws if the cell has no room entry.
        Dungeon_Room doorRoom = dungeon.roomDoors[cell];
        List<Vector2Int> doorPos = new List<Vector2Int>(); // pos where door spawn
        List<Vector2Int> doorDir = new List<Vector2Int>(); // direction where door should be oriented
        List<GridDirection> doorSubDir = new List<GridDirection>(); // sub direction where door should be oriented

        foreach (DoorInfo doorInfo in roomDoor)
        {
            doorPos.Add(doorInfo.position);
            doorDir.Add(doorInfo.direction);
            doorSubDir.Add(doorInfo.subDirection);
        }

        // A room with no door slots spawns nothing. The lists above are simply empty in that case.
        if (roomDoor.Count == 0) { return; }

        // spawn door
        for (int i = 0; i < roomDoor.Count; i++)
        {
            // place door in center
            Vector2 offset = Vector2.zero;
            Quaternion doorRot = Quaternion.identity;
            // check door is north or south
            if (doorDir[i] == Grid_Direction.north || doorDir[i] == Grid_Direction.south) { offset = new Vector2(0.5f, 0); }
            // check door is east or west
            if (doorDir[i] == Grid_Direction.east || doorDir[i] == Grid_Direction.west) { offset = new Vector2(0, 0.5f); doorRot = Quaternion.Euler(0, 90, 0); }

            // CellToWorld already centres on the cell, so the extra half cell puts the door on the
            // edge between cells. With width 6, a north door at (2,0) is placed at x = 3.0 - 3 =
            // 0, between cells 2 and 3.
            Vector3 worldPos = CellToWorld(doorPos[i].x + offset.x, doorPos[i].y + offset.y, 0);

            // Takes the state of the first door matching both main and sub-direction. When none
            // matches, FirstOrDefault yields default(Door_State), and only Door or Wall pick a
            // prefab.
            Door_State _doorState = doorRoom.GetDoors()
                .Where(d => d.mainDirection == Grid_Direction.FromVector(doorDir[i]) && d.subDirection == doorSubDir[i])
                .Select(d => d.state)
                .FirstOrDefault();

            GameObject selectedPrefab = _doorState == Door_State.Door ? doorPrefab :
                                        _doorState == Door_State.Wall ? wallPrefab : null;

            // instantiate prefab based on door state
            if (selectedPrefab != null)
            {
                // The key combines the cell's position with the door cell and direction. A slot
                // already in the shared set is skipped, so adjacent rooms do not build it twice.
                Vector2Int roomToCellOffset = cell.GetPosition() + doorPos[i]; // change offset according to cell orientation
                var uniqueKey = (roomToCellOffset, doorDir[i]);

                if (instantiated.Contains(uniqueKey)) continue;

                instantiated.Add(uniqueKey);

                GameObject obj = GameObject.Instantiate(selectedPrefab, worldPos, doorRot);
                // With worldPositionStays false, the position from CellToWorld becomes the local
                // position under parentTransform.
                obj.transform.SetParent(parentTransform, false);
            }
        }
    }

    /// <summary>
    /// Scans every cell row by row and spawns the named platform prefab on PlatformZone cells, at
    /// SelectRoof height and with the cell's rotation. Names with no prefab are skipped.
    /// </summary>
    private void PlatformPlacement(Transform parentTransform)
    {
        for (int z = 0; z < room.GetDepth(); z++)
        {
            for (int x = 0; x < room.GetWidth(); x++)
            {
                RoomCell cell = room.GetGrid()[x, z];

                if (cell.cellType == CellType.PlatformZone)
                {
                    Vector3 spawnPos;
                    spawnPos = new Vector3();

                    // select roof position
                    spawnPos = SelectRoof(spawnPos, x, z);

                    GameObject prefab = Room_Creation.instance.GetPrefabFromDico(Room_Creation.instance.GetPlatformDico(), cell.platformsName);

                    if (prefab != null)
                    {
                        GameObject obj = GameObject.Instantiate(prefab, spawnPos, Quaternion.Euler(0, cell.rotation, 0));
                        obj.transform.SetParent(parentTransform, false);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same scan as PlatformPlacement, for StuffZone cells and the stuff dictionary.
    /// </summary>
    private void StuffPlacement(Transform parentTransform)
    {
        for (int z = 0; z < room.GetDepth(); z++)
        {
            for (int x = 0; x < room.GetWidth(); x++)
            {
                RoomCell cell = room.GetGrid()[x, z];

                if (cell.cellType == CellType.StuffZone)
                {
                    Vector3 spawnPos;
                    spawnPos = new Vector3();

                    // select roof position
                    spawnPos = SelectRoof(spawnPos, x, z);

                    GameObject prefab = Room_Creation.instance.GetPrefabFromDico(Room_Creation.instance.GetStuffDico(), cell.stuffName);

                    if (prefab != null)
                    {
                        GameObject obj = GameObject.Instantiate(prefab, spawnPos, Quaternion.Euler(0, cell.rotation, 0));
                        obj.transform.SetParent(parentTransform, false);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same scan for PropsZone cells, except that wall-bound props take their rotation from
    /// OrientObject.
    /// </summary>
    private void PropsPlacement(Transform parentTransform)
    {
        for (int z = 0; z < room.GetDepth(); z++)
        {
            for (int x = 0; x < room.GetWidth(); x++)
            {
                RoomCell cell = room.GetGrid()[x, z];

                if (cell.cellType == CellType.PropsZone)
                {
                    Vector3 spawnPos;
                    spawnPos = new Vector3();

                    // select roof position
                    spawnPos = SelectRoof(spawnPos, x, z);

                    GameObject prefab = Room_Creation.instance.GetPrefabFromDico(Room_Creation.instance.GetPropsDico(), cell.propsName);

                    if (prefab != null)
                    {
                        Quaternion dir = Quaternion.identity;

                        if (cell.againstWall)
                        {
                            dir = OrientObject(x, z); // face outward from nearest wall
                        }
                        else
                        {
                            dir = Quaternion.Euler(0, cell.rotation, 0);
                        }

                        GameObject obj = GameObject.Instantiate(prefab, spawnPos, dir);
                        obj.transform.SetParent(parentTransform, false);

                    }
                }
            }
        }
    }

    /// <summary>
    /// Centres the grid on the origin. With width 4 and cellSize 1, offsetX is 2, so x = 0 maps to
    /// -1.5 and x = 3 to 1.5. Fractional x or z, as used for doors, fall between centres.
    /// </summary>
    public Vector3 CellToWorld(float x, float z, float y = 0f)
    {
        // Offset to center the grid around world origin
        float offsetX = room.GetWidth() * cellSize * 0.5f;
        float offsetZ = room.GetDepth() * cellSize * 0.5f;

        return new Vector3(
            (x + 0.5f) * cellSize - offsetX,
            y * cellSize,
            (z + 0.5f) * cellSize - offsetZ
        );
    }
}
