/*
 * Builds the cell map for one roof of a room from Room_Data and fills it with randomly placed
 * chests, platforms, props and stuff. The constructor sets every cell to Walkable with empty
 * names. It then marks walls, occupied cells and doors with their inner corridors, and runs the
 * chest, platform, props and stuff passes in that order. Each placement pass only takes cells
 * still Walkable, so earlier marks win. Placement draws from UnityEngine.Random, so the result
 * follows the seed and the call order. Door centres and directions are collected for callers
 * through GetDoorPos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;


public class Room_Grid
{
    private int m_widthRoom;
    private int m_depthRoom;
    private int m_roof;

    private RoomCell[,] grid;

    private List<DoorInfo> doorInfo = new List<DoorInfo>();


    public Room_Grid(Room_Data data, int roof)
    {
        // roomSize is treated as the largest coordinate, inclusive: a size of (30, 30) gives a 31
        // × 31 grid with indices 0 to 30.
        m_widthRoom = data.roomSize.x + 1;
        m_depthRoom = data.roomSize.y + 1;
        m_roof = roof;

        grid = new RoomCell[m_widthRoom, m_depthRoom];
        InitGrid();
        SetGrid(data);
    }

    public int GetWidth() { return m_widthRoom; }
    public int GetDepth() { return m_depthRoom; }
    public List<DoorInfo> GetDoorPos() { return doorInfo; }
    public RoomCell[,] GetGrid() { return grid; }
    
    private void InitGrid()
    {
        for (int z = 0; z < m_depthRoom; z++)
        {
            for (int x = 0; x < m_widthRoom; x++)
            {
                grid[x, z].cellType = CellType.Walkable;
                grid[x, z].platformsName = "";
                grid[x, z].propsName = "";
            }
        }
    }
    private void SetGrid(Room_Data data)
    {
        // Occupied rectangles overwrite walls, and the door pass then overwrites both.
        MarkCellFromData(data.wallPositions, CellType.Wall);
        MarkCellFromData(data.occupiedCellPositions, CellType.Occupied);

        MarkDoorsFromData(data);

        MarkChestArea(data);
        MarkPlatformArea(data);
        MarkPropsArea(data);
        MarkStuffArea(data);
    }

    // HELPER
    public bool IsRoof(int roof)
    {
        return m_roof == roof;
    }
    
    public bool InBounds(int x, int z)
    {
        return x >= 0 && z >= 0 && x < m_widthRoom && z < m_depthRoom;
    }

    /// <summary>
    /// The footprint grows toward +x and +z from (x, z), widened by padding on every side. For x=2,
    /// z=3, width 2, depth 1 and padding 1 it checks x 1 to 4 and z 2 to 4. Any cell out of bounds
    /// or not Walkable fails the test.
    /// </summary>
    private bool IsAreaFree(int x, int z, int width, int depth, int padding)
    {
        // Walk over the item's footprint, widened by padding on every side
        for (int dz = -padding; dz < depth + padding; dz++)
            for (int dx = -padding; dx < width + padding; dx++)
            {
                int nx = x + dx, nz = z + dz;
                if (!InBounds(nx, nz)) return false; // padding pushes it out of bounds
                if (grid[nx, nz].cellType != CellType.Walkable) return false;
            }
        return true;
    }

    /// <summary>
    /// Neighbours outside the grid are ignored. The test fails if any neighbour is a door, an
    /// occupied cell or a zone, which keeps new objects from touching door corridors or items
    /// already placed.
    /// </summary>
    private bool Check4Dir(int x, int z)
    {
        foreach (Vector2Int dir in Grid_Direction.AllVector)
        {
            int nx = x + dir.x;
            int nz = z + dir.y;

            if (!InBounds(nx, nz)) continue;
            if (grid[nx, nz].cellType != CellType.Walkable && grid[nx, nz].cellType != CellType.Wall)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Only the footprint cells' neighbours are tested here; the footprint cells themselves are
    /// checked by IsAreaFree.
    /// </summary>
    private bool IsAreaCheck4Dir(int x, int z, int width, int depth)
    {
        for (int dz = 0; dz < depth; dz++)
            for (int dx = 0; dx < width; dx++)
                if (!Check4Dir(x + dx, z + dz)) return false;
        return true;
    }

    private bool IsAdjacentToWall(int x, int z)
    {
        foreach (var dir in Grid_Direction.AllVector)
        {
            int nx = x + dir.x;
            int nz = z + dir.y;

            if (!InBounds(nx, nz)) continue;
            if (grid[nx, nz].cellType == CellType.Wall) return true;
        }
        return false;
    }

    /// <summary>
    /// Expects at least one item. With weights 1 and 3, the total is 4; a roll of 2.5 passes the
    /// cumulative 1 and stops at 4, returning the second item.
    /// </summary>
    private T PickWeighted<T>(List<T> items, Func<T, float> getWeight) where T : class
    {
        // Sum all weights
        float total = 0f;
        foreach (var item in items)
            total += getWeight(item);

        // Roll a random number in [0, total)
        float roll = Random.Range(0f, total);

        // Walk through the items until roll falls inside one item's weight range
        float cumulative = 0f;
        foreach (var item in items)
        {
            cumulative += getWeight(item);
            if (roll <= cumulative)
                return item;
        }

        // Fallback in case of floating point edge case
        return items[items.Count - 1];
    }

    #region Marker
    /// <summary>
    /// Rectangles are inclusive on both corners, and cells outside the grid are dropped.
    /// </summary>
    private void MarkCellFromData(List<WallData> data, CellType type)
    {
        foreach (var wall in data)
        {
            for (int x = wall.bottomLeft.x; x <= wall.topRight.x; x++)
            {
                for (int z = wall.bottomLeft.y; z <= wall.topRight.y; z++)
                {
                    if (InBounds(x, z))
                        grid[x, z].cellType = type;
                }
            }
        }
    }

    /// <summary>
    /// Each door rectangle becomes Door, then 6 more layers are marked by stepping against the
    /// outward direction, into the room. A door from (0,10) to (0,12) with outward (-1,0) also
    /// marks x 1 to 6 for z 10 to 12. Doors are marked whatever this grid's roof is.
    /// </summary>
    private void MarkDoorsFromData(Room_Data data)
    {
        foreach (var door in data.doorPositions)
        {
            for (int x = door.bottomLeft.x; x <= door.topRight.x; x++)
                for (int z = door.bottomLeft.y; z <= door.topRight.y; z++)
                    if (InBounds(x, z))
                        grid[x, z].cellType = CellType.Door;
        
            // Door center
            int centerX = (door.bottomLeft.x + door.topRight.x) / 2;
            // The centre uses integer division: z 10 to 12 gives 11, and an even span such as 10
            // to 11 rounds down to 10.
            int centerZ = (door.bottomLeft.y + door.topRight.y) / 2;

            // Outward direction (Vector2Int)
            Vector2Int outward = Grid_Direction.ToVector(door.direction);

            // Also mark the 6 cells behind the door, towards the room's inside
            for (int i = 1; i <= 6; i++)
            {
                for (int x = door.bottomLeft.x; x <= door.topRight.x; x++)
                {
                    for (int z = door.bottomLeft.y; z <= door.topRight.y; z++)
                    {
                        int nx = x - outward.x * i;
                        int nz = z - outward.y * i;

                        if (InBounds(nx, nz))
                            grid[nx, nz].cellType = CellType.Door;
                    }
                }
            }
            
            doorInfo.Add(
                new DoorInfo()
                {
                    position = new Vector2Int(centerX, centerZ),
                    direction = outward,
                    subDirection = door.subDirection
                }
            );
        }
    }

    private void MarkSpawnZoneFromData(Room_Data data)
    {
        foreach (var zone in data.spawnZones)
        {
            for (int x = zone.bottomLeft.x; x <= zone.topRight.x; x++)
            {
                for (int z = zone.bottomLeft.y; z <= zone.topRight.y; z++)
                {
                    if (!InBounds(x, z)) continue;
                    if (grid[x, z].cellType != CellType.Walkable) continue;
                    if (!IsRoof(zone.roof)) continue;
                    switch (zone.type)
                    {
                        case SpawnType.Chest:    grid[x, z].cellType = CellType.ChestZone;    break;
                        case SpawnType.Platform: grid[x, z].cellType = CellType.PlatformZone; break;
                        case SpawnType.Props:    grid[x, z].cellType = CellType.PropsZone;    break;
                        case SpawnType.Stuff:    grid[x, z].cellType = CellType.StuffZone;    break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each zone wants between minObjects and maxObjects chests, inclusive, and gets up to 100
    /// tries, so it can end with fewer. The integer Random.Range excludes its max, so a chest never
    /// lands on the zone's topRight row or column. A spot must be free, touch a wall, have only
    /// walkable or wall neighbours, and the zone must belong to this roof.
    /// </summary>
    private void MarkChestArea(Room_Data data)
    {
        foreach (var zone in data.GetZones(SpawnType.Chest))
        {
            int chestAttemptsLeft = 100;
            int placed = Random.Range(zone.minObjects, zone.maxObjects + 1);

            while (placed > 0 && chestAttemptsLeft-- > 0)
            {
                int x = Random.Range(zone.bottomLeft.x, zone.topRight.x);
                int z = Random.Range(zone.bottomLeft.y, zone.topRight.y);

                if (IsAreaFree(x, z, 1, 1, 0) && IsAdjacentToWall(x, z) && Check4Dir(x, z) && IsRoof(zone.roof))
                {
                    grid[x, z].cellType = CellType.ChestZone;
                    grid[x, z].roof = zone.roof;
                    placed--;
                }
            }
        }
    }

    // Generic placer — works for both PlatformData and PropsData
    private void MarkArea<T>(
        List<SpawnZone> zones,
        List<T> objects,
        Func<T, Vector2Int> getSize,
        Action<int, int, T, int, int> markCenter   // (x, z, data, rotation, roof)
    ) where T : class
    {
        // Each zone gets up to 100 attempts. remaining drops only on a success, while attemptsLeft
        // drops on every try.
        foreach (var zone in zones)
        {
            int attemptsLeft = 100;
            int remaining = Random.Range(zone.minObjects, zone.maxObjects + 1);

            // The object is drawn by weight: ObjectData.weight is used, or 1 for any item that is
            // not ObjectData.
            while (remaining > 0 && attemptsLeft-- > 0)
            {
                // --- MATERIAL ---
                T obj = PickWeighted(objects, item => (item as ObjectData)?.weight ?? 1f);
                
                int x = Random.Range(zone.bottomLeft.x, zone.topRight.x);
                int z = Random.Range(zone.bottomLeft.y, zone.topRight.y);

                // --- ROTATION ---
                int randomIndex = Random.Range(0,4);
                // One of 0, 90, 180 or 270 degrees, stored later on the centre cell.
                int rotation    = randomIndex * 90;

                // Swap width/depth for 90/270 rotations
                Vector2Int size  = getSize(obj);
                // The footprint swaps for quarter turns: a size of (3,1) rotated 90 covers width 1
                // and depth 3.
                int width        = (rotation == 90 || rotation == 270) ? size.y : size.x;
                int depth        = (rotation == 90 || rotation == 270) ? size.x : size.y;

                // Any rejected spot still uses up one of the zone's 100 attempts.
                if (!IsRoof(zone.roof)
                    || !IsAreaFree(x, z, width, depth, 0) 
                    || !IsAreaCheck4Dir(x, z, width, depth)) continue;
                
                ObjectData ctx = obj as ObjectData;
                
                // Only the centre cell is tested for a wall neighbour: width 3 and depth 1 test
                // (x+1, z).
                if (ctx != null && ctx.againstWall && !IsAdjacentToWall(x + width / 2,z + depth / 2))
                    continue;

                for (int dz = 0; dz < depth; dz++)
                {
                    for (int dx = 0; dx < width; dx++)
                    {
                        int nx = x + dx;
                        int nz = z + dz;

                        if (!InBounds(nx, nz)) continue;

                        // The centre is the cell at width/2 and depth/2, so an even width of 4
                        // picks dx 2. Only the centre keeps the object's data; the rest become
                        // Occupied and block later placements.
                        bool isCenter = dx == width / 2 && dz == depth / 2;

                        if (isCenter)
                            markCenter(nx, nz, obj, rotation, zone.roof);
                        else
                            grid[nx, nz].cellType = CellType.Occupied;
                    }
                }

                remaining--;
            }
        }
    }

    /// <summary>
    /// The platform pass stores the name, rotation and roof on the centre cell; the props pass
    /// below also stores againstWall, and the stuff pass stores stuffName.
    /// </summary>
    private void MarkPlatformArea(Room_Data data)
    {
        MarkArea(
            data.GetZones(SpawnType.Platform),
            data.platformsData,
            obj => obj.size,
            (nx, nz, obj, rot, roof) =>
            {
                grid[nx, nz].cellType  = CellType.PlatformZone;
                grid[nx, nz].platformsName= obj.name;
                grid[nx, nz].rotation  = rot;
                grid[nx, nz].roof      = roof;
            }
        );
    }

    private void MarkPropsArea(Room_Data data)
    {
        MarkArea(
            data.GetZones(SpawnType.Props),
            data.propsData,
            obj => obj.size,
            (nx, nz, obj, rot, roof) =>
            {
                grid[nx, nz].cellType    = CellType.PropsZone;
                grid[nx, nz].propsName   = obj.name;
                grid[nx, nz].againstWall = obj.againstWall;
                grid[nx, nz].rotation    = rot;
                grid[nx, nz].roof        = roof;
            }
        );
    }
    
    private void MarkStuffArea(Room_Data data)
    {
        MarkArea(
            data.GetZones(SpawnType.Stuff),
            data.stuffData,
            obj => obj.size,
            (nx, nz, obj, rot, roof) =>
            {
                grid[nx, nz].cellType  = CellType.StuffZone;
                grid[nx, nz].stuffName = obj.name;
                grid[nx, nz].rotation  = rot;
                grid[nx, nz].roof      = roof;
            }
        );
    }
    #endregion
}
