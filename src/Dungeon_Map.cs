/*
 * Builds a grid dungeon from a flat list of cells in three steps: ConfigureRooms grows rooms
 * outward from the cell at (0,0), ComputeRoomsDoors marks each cell side as door, open or wall,
 * and ComputeDoorsToRoom groups those side states into one Dungeon_Room per room origin. A room is
 * an origin cell that owns the cells covered by its type's rectangle, rotated to one of four
 * directions, and every covered cell points back to the origin through owner and originPosition.
 * All lookups are linear scans over mapData, by position or by reference, and the first match
 * wins. Generation reads and writes shared state on the Dungeon_Bootstrap instance (settings,
 * seed, current map, room doors). The three steps must run in that order, because each reads what
 * the one before it wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Dungeon_Map
{
    /// <summary>
    /// Every lookup below scans this list in order, so a position query costs O(n) and returns the
    /// first cell found at that position. ConfigureRooms replaces the current map's list with only
    /// the cells that ended up in rooms.
    /// </summary>
    public List<Dungeon_Cell> mapData;
    public int furthestDepth { get; private set; }
    public Dungeon_Cell furthestCell { get; private set; }
    public List<Transform> spawnsTransforms = new List<Transform>();

    /// <summary>
    /// Starts with an empty map; cells arrive through AddCell.
    /// </summary>
    public Dungeon_Map()
    {
        mapData = new List<Dungeon_Cell>();
    }

    /// <summary>
    /// True when any cell sits at the position. CanPlaceRoom and ConfigureRooms treat a false
    /// result as a position that cannot be built on.
    /// </summary>
    public bool IsCellInList(Vector2Int _position)
    {
        foreach (Dungeon_Cell cell in mapData)
        {
            if (cell.GetPosition() == _position)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Tests position + direction, so direction is an offset: (3,4) with Vector2Int.right checks
    /// (4,4). The position itself need not hold a cell.
    /// </summary>
    public bool HasNeighborCell(Vector2Int _position, Vector2Int _direction)
    {
        foreach (Dungeon_Cell cell in mapData)
        {
            if (cell.GetPosition() == _position + _direction)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Finds _cell by reference first, so a cell that is not in mapData returns false even when
    /// another cell exists next to its stored position.
    /// </summary>
    public bool HasNeighborCell(Dungeon_Cell _cell, Vector2Int _direction)
    {
        foreach (Dungeon_Cell cell in mapData)
        {
            if (cell == _cell)
            {
                Vector2Int neighborPosition = cell.GetPosition() + _direction;
                foreach (Dungeon_Cell neighborCell in mapData)
                {
                    if (neighborCell.GetPosition() == neighborPosition)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The position is written onto the cell before it is appended. Nothing stops two cells from
    /// sharing a position, and position lookups would then return the one added first.
    /// </summary>
    public void AddCell(Dungeon_Cell _cell, Vector2Int _position)
    {
        _cell.SetPosition(_position);
        mapData.Add(_cell);
    }

    /// <summary>
    /// Returns null when nothing is at the position, and callers here dereference the result.
    /// PlaceRoom and the probes in ConfigureRooms therefore depend on an earlier IsCellInList or
    /// CanPlaceRoom check.
    /// </summary>
    public Dungeon_Cell GetCellAtPosition(Vector2Int position)
    {
        foreach (Dungeon_Cell cell in mapData)
        {
            if (cell.GetPosition() == position)
                return cell;
        }
        return null;
    }

    /// <summary>
    /// Returns (-1000,-1000) when the cell is not in mapData. That value differs from (-100,-100),
    /// which ConfigureRooms uses to mark a cell not yet claimed by a room.
    /// </summary>
    public Vector2Int GetPositionOfCell(Dungeon_Cell _cell)
    {
        foreach (Dungeon_Cell cell in mapData)
        {
            if (cell == _cell)
                return cell.GetPosition();
        }
        return new Vector2Int(-1000, -1000);
    }

    /// <summary>
    /// Same two-step search as the Dungeon_Cell overload of HasNeighborCell, but it returns the
    /// neighbor. The result is null when either the cell or the neighbor is absent, so
    /// ComputeRoomsDoors calls HasNeighborCell before it.
    /// </summary>
    public Dungeon_Cell GetNeighborCell(Dungeon_Cell _cell, Vector2Int _direction)
    {
        foreach (Dungeon_Cell cell in mapData)
        {
            if (cell == _cell)
            {
                Vector2Int neighborPosition = cell.GetPosition() + _direction;
                foreach (Dungeon_Cell neighborCell in mapData)
                {
                    if (neighborCell.GetPosition() == neighborPosition)
                        return neighborCell;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Width (x) and height (y) of each room type before rotation: HALLWAY and LOOT are 2x2, EXP is
    /// 2x4, and SPAWN and every other type get one cell. Both components are at least 1, so
    /// GetDirectionalOffsets never returns an empty list to ComputeFootprint.
    /// </summary>
    private Vector2Int GetRoomFootprint(RoomType type)
    {
        switch (type)
        {
            case RoomType.SPAWN: return new Vector2Int(1, 1);
            case RoomType.HALLWAY: return new Vector2Int(2, 2);
            case RoomType.LOOT: return new Vector2Int(2, 2);
            case RoomType.EXP: return new Vector2Int(2, 4);
            default: return Vector2Int.one;
        }
    }

    /// <summary>
    /// Lists the cells of a size.x by size.y rectangle anchored at (0,0), turned a quarter turn
    /// clockwise per step from North, with y up. The loops run x outer and y inner, so before
    /// rotation index = x * size.y + y, and ComputeDoorsToRoom depends on that index. Example: 2x2
    /// East gives (0,0),(1,0),(0,-1),(1,-1), and EXP 2x4 East spans x 0..3, y -1..0.
    /// </summary>
    private List<Vector2Int> GetDirectionalOffsets(Vector2Int size, GridDirection dir)
    {
        List<Vector2Int> offsets = new List<Vector2Int>();

        // Base rectangle in local coordinates: (0,0) -> (width-1, height-1)
        // Rotate around origin (0,0), so the first offset is always (0,0)

        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                Vector2Int local = new Vector2Int(x, y);
                Vector2Int rotated = local;

                // Rotate around (0,0)
                switch (dir)
                {
                    // Any GridDirection value other than these four matches no case and keeps the
                    // unrotated offset, which gives the same result as North.
                    case GridDirection.North:
                        rotated = new Vector2Int(local.x, local.y);
                        break;
                    case GridDirection.East:
                        rotated = new Vector2Int(local.y, -local.x);
                        break;
                    case GridDirection.South:
                        rotated = new Vector2Int(-local.x, -local.y);
                        break;
                    case GridDirection.West:
                        rotated = new Vector2Int(-local.y, local.x);
                        break;
                }

                offsets.Add(rotated); // rotated around origin directly
            }
        }

        return offsets;
    }





    /// <summary>
    /// Searches by reference and returns -1 when the cell is absent. CanPlaceRoom calls it only
    /// after IsCellInList has confirmed the position.
    /// </summary>
    public int GetCellIndex(Dungeon_Cell cell)
    {
        for (int i = 0; i < mapData.Count; i++)
        {
            if (mapData[i] == cell)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Fisher–Yates shuffle. Random.Range with int arguments excludes the upper bound, so r falls
    /// in [i, Count-1] and every order is equally likely. It draws from UnityEngine.Random, so it
    /// follows the seed set in ConfigureRooms.
    /// </summary>
    private void Shuffle(List<GridDirection> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            int r = UnityEngine.Random.Range(i, list.Count);
            (list[i], list[r]) = (list[r], list[i]);
        }
    }
    /// <summary>
    /// Claims every cell under cell.occupiedOffsets for the room: each one gets owner = cell and
    /// the room's originPosition, which ConfigureRooms and CanPlaceRoom later read as taken. With
    /// offsets from GetDirectionalOffsets, offset (0,0) comes first, so the origin cell owns itself
    /// and heads the returned list. Every position + offset must hold a cell, because the looked-up
    /// cell is dereferenced. ExpandRoom calls this only after CanPlaceRoom has returned true.
    /// </summary>
    public List<Dungeon_Cell> PlaceRoom(Vector2Int position, Dungeon_Cell cell, GridDirection dir)
    {
        List<Dungeon_Cell> ownedCells = new List<Dungeon_Cell>();

        cell.originPosition = position;
        cell.direction = dir;

        foreach (Vector2Int offset in cell.occupiedOffsets)
        {
            Vector2Int pos = position + offset;
            Dungeon_Cell c = GetCellAtPosition(pos);
            c.owner = cell;
            c.originPosition = position;
            ownedCells.Add(c);
        }

        return ownedCells;
    }

    /// <summary>
    /// Grows up to nbRoom rooms from the cell at (0,0) with a randomized frontier search. Each
    /// placed room's origin enters the frontier once, and a random entry is taken out on each pass.
    /// Every free cell touching that room, in a shuffled direction order, gets up to six ExpandRoom
    /// calls to become a new room one depth deeper. Cells never claimed by a room are dropped when
    /// placedCells replaces the current map's mapData.
    /// </summary>
    public void ConfigureRooms()
    {
        // The result is written to the context's current map, while the lookups during generation
        // read this instance's mapData.
        Dungeon_Map map = Dungeon_Bootstrap.GetInstance().GetDungeonContext().currentMap;

        // When a random seed is requested, the chosen value in [1, 9999999] is written back into
        // the settings, so the seed actually used can be read after generation.
        if (Dungeon_Bootstrap.GetInstance().GetRuntimeGenerationSettings().useRandomSeed)
        {
            int _seed = UnityEngine.Random.Range(1, 10000000);
            Dungeon_Bootstrap.GetInstance().GetRuntimeGenerationSettings().seed = _seed;
        }

        // Seeding here makes every UnityEngine.Random draw that follows in this method, including
        // Shuffle and the frontier picks, repeat for the same seed.
        UnityEngine.Random.InitState(Dungeon_Bootstrap.GetInstance().GetRuntimeGenerationSettings().seed);

        Vector2Int originPosition = Vector2Int.zero;

        // Without a cell at (0,0), generation stops here and mapData is left unchanged.
        if (!IsCellInList(originPosition)) return;

        List<Dungeon_Cell> placedCells = new List<Dungeon_Cell>();
        // frontier holds room origins still waiting to be expanded.
        List<Vector2Int> frontier = new List<Vector2Int>();
        // Remembers every origin ever queued, so an origin removed from frontier is never queued
        // again and each room is expanded at most once.
        HashSet<Vector2Int> inFrontier = new HashSet<Vector2Int>();

        // The root room counts toward nbRoom, so a value of 1 or less yields only the root.
        int roomsPlaced = 0;

        Dungeon_Cell rootCell = GetCellAtPosition(originPosition);

        // Step 1: Initialize first room owner
        rootCell.owner = rootCell;
        rootCell.isOrigin = true;
        // The root gets a fresh random type here, because ExpandRoom only draws one itself when
        // the type is NONE.
        rootCell.SetRandomType();

        List<Dungeon_Cell> ownedCells;
        // ExpandRoom picks the root's type, rotation and footprint, claims its cells and hands
        // them back in ownedCells.
        ExpandRoom(rootCell, originPosition, out ownedCells);
        rootCell.originPosition = originPosition;

        // Depth counts room steps from the root; each room placed later gets the depth of the room
        // it grew from plus one.
        rootCell.SetDepth(0);

        inFrontier.Add(originPosition);
        frontier.Add(originPosition);
        placedCells.Add(rootCell);
        // ownedCells starts with the root itself, and the Contains check keeps the root from being
        // listed a second time.
        foreach (Dungeon_Cell owned in ownedCells)
        {
            if (!placedCells.Contains(owned))
                placedCells.Add(owned);
        }
        roomsPlaced++;

        // Step 2: Expand frontier
        Vector2Int[] directions = new Vector2Int[]
        {
        Vector2Int.up,
        Vector2Int.down,
        Vector2Int.left,
        Vector2Int.right
        };


        // nbRoom is re-read on every pass and checked again per direction and per probe below.
        while (frontier.Count > 0 && roomsPlaced < Dungeon_Bootstrap.GetInstance().GetRuntimeGenerationSettings().nbRoom)
        {
            // 1. Pick random cell in frontier (can be empty or room)
            int rndIndex = UnityEngine.Random.Range(0, frontier.Count);
            // A random frontier entry is taken instead of the oldest, so the layout branches
            // unpredictably. Each pass removes one entry, so the loop ends when no queued room
            // remains.
            Vector2Int frontierPos = frontier[rndIndex];
            frontier.RemoveAt(rndIndex);

            Dungeon_Cell cell = GetCellAtPosition(frontierPos);
            // Frontier entries are room origins, which own themselves, so ownerCell is normally
            // the picked cell. The ?? lets an unowned cell act as its own owner.
            Dungeon_Cell ownerCell = cell.owner ?? cell;
            Vector2Int originPos = ownerCell.originPosition;

            // 2. Shuffle directions for randomness
            directions = directions.OrderBy(x => UnityEngine.Random.value).ToArray();

            // 3. Try to build in each direction
            foreach (Vector2Int dir in directions)
            {
                if (roomsPlaced >= Dungeon_Bootstrap.GetInstance().GetRuntimeGenerationSettings().nbRoom)
                    break;

                // Check all occupied offsets of the existing owner
                foreach (Vector2Int offset in ownerCell.occupiedOffsets)
                {
                    if (roomsPlaced >= Dungeon_Bootstrap.GetInstance().GetRuntimeGenerationSettings().nbRoom)
                        break;
                    int attempts = 0;
                    bool result = false;
                    // Probes the cell one step in dir from each cell of the room. Example: a North
                    // 2x2 room at (0,0) with dir = right probes (1,0),(1,1),(2,0),(2,1). The first
                    // two belong to the room itself and fail the free check below, so only (2,0)
                    // and (2,1) can start rooms, possibly both.
                    Vector2Int realPosition = originPos + offset + dir;

                    if (!IsCellInList(realPosition))
                        continue;

                    Dungeon_Cell potentialCell = GetCellAtPosition(realPosition);
                    Dungeon_Cell potentialOwner = potentialCell.owner ?? potentialCell;

                    // A cell counts as free only while its owner, or the cell itself if unowned,
                    // still has originPosition (-100,-100), the value the failure branch below
                    // restores. Cells of placed rooms carry their room's origin and are skipped.
                    if (potentialOwner.originPosition != new Vector2Int(-100, -100))
                    {
                        continue;
                    }


                    // The candidate becomes its own owner before ExpandRoom, so CanPlaceRoom
                    // accepts its own position as belonging to the room being placed.
                    potentialCell.owner = potentialCell;
                    potentialCell.originPosition = realPosition;
                    potentialCell.isOrigin = true;
                    potentialCell.SetDepth(ownerCell.GetDepth() + 1);

                    // Each failed ExpandRoom resets the cell's type to NONE, so the next attempt
                    // starts from a newly drawn random type. There are at most six attempts.
                    while(attempts < 6 && result == false)
                    {
                        result = ExpandRoom(potentialCell, realPosition, out ownedCells);
                        attempts++;
                    }
                    if (result)
                    {
                        // The new room's origin joins the frontier, so its own sides are probed on
                        // a later pass.
                        Vector2Int pos = potentialCell.originPosition;
                        if (!inFrontier.Contains(pos))
                        {
                            inFrontier.Add(pos);
                            frontier.Add(pos);
                        }

                        // Track **all cells** of the newly placed room
                        
                        placedCells.Add(potentialCell);
                        // potentialCell is also in ownedCells at offset (0,0). The Contains check
                        // keeps it from being listed twice.
                        foreach (Dungeon_Cell owned in ownedCells)
                        {
                            if (!placedCells.Contains(owned))
                                placedCells.Add(owned);
                        }

                        roomsPlaced++;
                    }
                    else
                    {
                        // Undoes the claim so this cell can still be probed from another room
                        // later. (-100,-100) is the value the free check above looks for.
                        potentialCell.owner = null;
                        potentialCell.isOrigin = false;
                        potentialCell.originPosition = new Vector2Int(-100, -100);
                    }



                }
            }
        }
        // Only cells that belong to a placed room remain; every other cell leaves the map, and
        // ComputeRoomsDoors then treats their positions as empty.
        map.mapData = placedCells;
    }

    // --- ExpandRoom outputs the list of occupied cells and handles assignment ---
    private bool ExpandRoom(Dungeon_Cell cell, Vector2Int position, out List<Dungeon_Cell> _ownedCells)
    {
        // Ensure the cell has a baseline roomType
        if (cell.GetRoomType() == RoomType.NONE)
            cell.SetRandomType();

        // Tries each room type in turn and, for each type, every direction in a fresh random
        // order. It places the room at the first type and direction CanPlaceRoom accepts and
        // returns true, with the claimed cells in _ownedCells.
        RoomType originalType = cell.GetRoomType();

        // Fallback order: original first, then the others in fixed order
        List<RoomType> types = new List<RoomType> { originalType };
        // Example: originalType LOOT gives LOOT, HALLWAY, EXP, while originalType SPAWN gives
        // SPAWN, HALLWAY, LOOT, EXP. SPAWN is therefore tried only when it is the cell's starting
        // type.
        types.AddRange(new[] { RoomType.HALLWAY, RoomType.LOOT, RoomType.EXP }.Where(t => t != originalType)); // add other types but skip duplicates

        foreach (RoomType tryType in types)
        {
            cell.SetRoomType(tryType);

            // Shuffle directions for placement
            List<GridDirection> directionsToTry = new List<GridDirection>(Grid_Direction.AllDirections);
            // Shuffling a copy leaves Grid_Direction.AllDirections in its own order.
            Shuffle(directionsToTry);

            foreach (GridDirection dir in directionsToTry)
            {
                // CanPlaceRoom walks occupiedOffsets, so they must be the cells this direction places.
                cell.SetFootprint(ComputeFootprint(GetDirectionalOffsets(GetRoomFootprint(tryType), dir)));
                // CanPlaceRoom reads cell.occupiedOffsets as they are at this point. The offsets
                // for dir are assigned to the cell only inside this branch, together with their
                // footprint.
                if (CanPlaceRoom(position, cell))
                {
                    Vector2Int footPrint = GetRoomFootprint(tryType);
                    List<Vector2Int> offsets = GetDirectionalOffsets(footPrint, dir);
                    cell.occupiedOffsets = offsets;

                    cell.SetFootprint(ComputeFootprint(offsets));
                    cell.direction = dir;

                    // PlaceRoom claims the cells under the new offsets, with the origin cell
                    // first.
                    _ownedCells = PlaceRoom(position, cell, dir);

                    Vector2Int fp1 = cell.footprint;
                    Vector2Int fp2 = ComputeFootprint(cell.occupiedOffsets);

                    // A consistency check only: both footprints come from the same offsets, and a
                    // mismatch is logged without failing the placement.
                    if (fp1 != fp2)
                    {
                        Debug.LogError($"Mismatch! {fp1} vs {fp2}");
                    }

                    return true;
                }
            }
        }

        // If nothing worked, reset
        cell.SetRoomType(RoomType.NONE);
        // Together with the NONE type above, this resets the origin cell alone. PlaceRoom is
        // reached only on the success path, so no other cell was claimed.
        cell.owner = null;
        cell.occupiedOffsets.Clear();
        cell.SetFootprint(Vector2Int.zero);
        cell.SetDepth(-1);
        cell.isOrigin = false;
        cell.direction = GridDirection.North;

        // _ownedCells is null whenever the result is false.
        _ownedCells = null;
        return false;
    }

    /// <summary>
    /// Returns the bounding-box size of the offsets, so rotation swaps the axes: EXP 2x4 facing
    /// East spans x 0..3 and y -1..0, giving (4,2). LINQ Min and Max throw on an empty list, so
    /// offsets must hold at least one entry.
    /// </summary>
    private Vector2Int ComputeFootprint(List<Vector2Int> offsets)
    {
        int minX = offsets.Min(o => o.x);
        int maxX = offsets.Max(o => o.x);
        int minY = offsets.Min(o => o.y);
        int maxY = offsets.Max(o => o.y);

        return new Vector2Int(maxX - minX + 1, maxY - minY + 1);
    }


    // --- CanPlaceRoom checks all offsets ---
    private bool CanPlaceRoom(Vector2Int origin, Dungeon_Cell room)
    {
        // Every covered position must exist in mapData and be either unowned or already owned by
        // this room. An empty offset list passes.
        foreach (Vector2Int offset in room.occupiedOffsets)
        {
            Vector2Int pos = origin + offset;
            if (!IsCellInList(pos))
                return false;

            // The index round trip returns the same cell that GetCellAtPosition found. -1 cannot
            // occur here, because IsCellInList has just confirmed the position.
            int index = GetCellIndex(GetCellAtPosition(pos));
            Dungeon_Cell other = mapData[index];
            if (other.owner != null && other.owner != room)
                return false;
        }

        return true;
    }
    /// <summary>
    /// Sets a state on every side listed in Grid_Direction.AllVector for each cell: Wall where no
    /// cell exists, None between cells of the same room, and Door between different rooms only when
    /// the vector has x or y equal to 1. For the four unit directions that means right and up; left
    /// and down toward another room get None. Each wall shared by two rooms is therefore marked
    /// Door on only one of its two cells.
    /// </summary>
    public void ComputeRoomsDoors()
    {
        foreach (Dungeon_Cell cell in mapData)
        {
            foreach (Vector2Int neighborPos in Grid_Direction.AllVector)
            {
                if (HasNeighborCell(cell, neighborPos))
                {
                    // Owners are compared by reference, so two cells whose owners are both null
                    // count as the same room.
                    if (GetNeighborCell(cell, neighborPos).owner != cell.owner)
                    {
                        if(neighborPos.x == 1 || neighborPos.y == 1)
                        {
                            cell.doorsStates.SetDoorState(
                                Grid_Direction.FromVector(neighborPos), Door_State.Door);
                            // continue skips the None assignment below, which would otherwise
                            // overwrite the door.
                            continue;
                        }
                    }

                    cell.doorsStates.SetDoorState(
                        Grid_Direction.FromVector(neighborPos), Door_State.None);
                }
                else
                {
                    cell.doorsStates.SetDoorState(
                        Grid_Direction.FromVector(neighborPos), Door_State.Wall);
                }
                
            }
        }
    }

    /// <summary>
    /// Builds one Dungeon_Room per origin cell by walking the room's occupiedOffsets in order and
    /// recording, for each cell, doors made of a main direction, a sub direction and a state copied
    /// from one side of that cell's doorsStates. The table is chosen by room type, cell index and
    /// rotation, so it depends on the x-outer, y-inner order from GetDirectionalOffsets. It reads
    /// the states that ComputeRoomsDoors sets, and the result replaces roomDoors on the dungeon
    /// context.
    /// </summary>
    public void ComputeDoorsToRoom()
    {
        // Only origin cells become room keys; the cells they own are reached through
        // occupiedOffsets.
        List<Dungeon_Cell> rooms = mapData.Where(c => c.isOrigin).ToList();

        Dictionary<Dungeon_Cell, Dungeon_Room> roomDoors =
            new Dictionary<Dungeon_Cell, Dungeon_Room>();

        foreach (Dungeon_Cell cell in rooms)
        {
            Dungeon_Room room = new Dungeon_Room();

            // Index i is the room's i-th cell. Facing North, it sits at local (i / height, i %
            // height), so EXP index 5 is (1,1).
            for (int i = 0; i < cell.occupiedOffsets.Count; i++)
            {
                Dungeon_Cell curCell =
                    GetCellAtPosition(cell.originPosition + cell.occupiedOffsets[i]);

                // ---------------- EXP ROOM ----------------
                if (cell.GetRoomType() == RoomType.EXP)
                {
                    // Facing North or South, indexes 0, 3, 4 and 7 record two doors and the others
                    // one. Facing East or West, the two-door indexes are 0, 1, 6 and 7. Facing
                    // North, index 0 records South and West under South_West, and index 1 records
                    // West under South_West_West.
                    switch (i)
                    {
                        case 0:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.South, GridDirection.South_West,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.West, GridDirection.South_West,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.South, GridDirection.South_East,
                                        curCell.doorsStates.Left);
                                    room.AddDoor(GridDirection.East, GridDirection.South_East,
                                        curCell.doorsStates.Down);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.North, GridDirection.North_East,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.East, GridDirection.North_East,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.West, GridDirection.North_West,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.North, GridDirection.North_West,
                                        curCell.doorsStates.Left);
                                    break;
                            }
                            break;

                        case 1:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.West, GridDirection.South_West_West,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.South, GridDirection.South_West,
                                        curCell.doorsStates.Left);
                                    room.AddDoor(GridDirection.West, GridDirection.South_West,
                                        curCell.doorsStates.Up);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.East, GridDirection.North_East_East,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.North, GridDirection.North_East,
                                        curCell.doorsStates.Left);
                                    room.AddDoor(GridDirection.East, GridDirection.North_East,
                                        curCell.doorsStates.Up);
                                    break;
                            }
                            break;

                        case 2:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.West, GridDirection.North_West_West,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.East, GridDirection.South_East_East,
                                        curCell.doorsStates.Down);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.East, GridDirection.South_East_East,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.West, GridDirection.North_West_West,
                                        curCell.doorsStates.Down);
                                    break;
                            }
                            break;

                        case 3:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.North, GridDirection.North_West,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.West, GridDirection.North_West,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.West, GridDirection.South_West_West,
                                        curCell.doorsStates.Up);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.South, GridDirection.South_East,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.East, GridDirection.South_East,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.East, GridDirection.North_East_East,
                                        curCell.doorsStates.Up);
                                    break;
                            }
                            break;

                        case 4:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.South, GridDirection.South_East,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.East, GridDirection.South_East,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.East, GridDirection.North_East_East,
                                        curCell.doorsStates.Down);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.North, GridDirection.North_West,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.West, GridDirection.North_West,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.West, GridDirection.South_West_West,
                                        curCell.doorsStates.Down);
                                    break;
                            }
                            break;

                        case 5:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.East, GridDirection.South_East_East,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.West, GridDirection.North_West_West,
                                        curCell.doorsStates.Up);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.West, GridDirection.North_West_West,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.East, GridDirection.South_East_East,
                                        curCell.doorsStates.Up);
                                    break;
                            }
                            break;

                        case 6:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.East, GridDirection.North_East_East,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.North, GridDirection.North_East,
                                        curCell.doorsStates.Right);
                                    room.AddDoor(GridDirection.East, GridDirection.North_East,
                                        curCell.doorsStates.Down);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.West, GridDirection.South_West_West,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.South, GridDirection.South_West,
                                        curCell.doorsStates.Right);
                                    room.AddDoor(GridDirection.West, GridDirection.South_West,
                                        curCell.doorsStates.Down);
                                    break;
                            }
                            break;

                        case 7:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.North, GridDirection.North_East,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.East, GridDirection.North_East,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.West, GridDirection.North_West,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.North, GridDirection.North_West,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.South, GridDirection.South_West,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.West, GridDirection.South_West,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.East, GridDirection.South_East,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.South, GridDirection.South_East,
                                        curCell.doorsStates.Right);
                                    break;
                            }
                            break;
                    }
                }

                // ---------------- Hallway / Loot ----------------
                else if (cell.GetRoomType() == RoomType.HALLWAY ||
                         cell.GetRoomType() == RoomType.LOOT)
                {
                    // The two 2x2 types share one table, and every index records two doors in
                    // every rotation. Facing North, indexes 0 to 3 are local
                    // (0,0),(0,1),(1,0),(1,1), labelled South_West, North_West, South_East and
                    // North_East.
                    switch (i)
                    {
                        case 0:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.South, GridDirection.South_West,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.West, GridDirection.South_West,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.South, GridDirection.South_East,
                                        curCell.doorsStates.Left);
                                    room.AddDoor(GridDirection.East, GridDirection.South_East,
                                        curCell.doorsStates.Down);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.North, GridDirection.North_East,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.East, GridDirection.North_East,
                                        curCell.doorsStates.Left);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.West, GridDirection.North_West,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.North, GridDirection.North_West,
                                        curCell.doorsStates.Left);
                                    break;
                            }
                            break;

                        case 1:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.West, GridDirection.North_West,
                                        curCell.doorsStates.Left);
                                    room.AddDoor(GridDirection.North, GridDirection.North_West,
                                        curCell.doorsStates.Up);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.South, GridDirection.South_West,
                                        curCell.doorsStates.Left);
                                    room.AddDoor(GridDirection.West, GridDirection.South_West,
                                        curCell.doorsStates.Up);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.East, GridDirection.South_East,
                                        curCell.doorsStates.Left);
                                    room.AddDoor(GridDirection.South, GridDirection.South_East,
                                        curCell.doorsStates.Up);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.North, GridDirection.North_East,
                                        curCell.doorsStates.Left);
                                    room.AddDoor(GridDirection.East, GridDirection.North_East,
                                        curCell.doorsStates.Up);
                                    break;
                            }
                            break;

                        case 2:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.South, GridDirection.South_East,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.East, GridDirection.South_East,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.East, GridDirection.North_East,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.North, GridDirection.North_East,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.North, GridDirection.North_West,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.West, GridDirection.North_West,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.West, GridDirection.South_West,
                                        curCell.doorsStates.Down);
                                    room.AddDoor(GridDirection.South, GridDirection.South_West,
                                        curCell.doorsStates.Right);
                                    break;
                            }
                            break;

                        case 3:
                            switch (cell.direction)
                            {
                                case GridDirection.North:
                                    room.AddDoor(GridDirection.North, GridDirection.North_East,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.East, GridDirection.North_East,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.East:
                                    room.AddDoor(GridDirection.West, GridDirection.North_West,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.North, GridDirection.North_West,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.South:
                                    room.AddDoor(GridDirection.South, GridDirection.South_West,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.West, GridDirection.South_West,
                                        curCell.doorsStates.Right);
                                    break;

                                case GridDirection.West:
                                    room.AddDoor(GridDirection.East, GridDirection.South_East,
                                        curCell.doorsStates.Up);
                                    room.AddDoor(GridDirection.South, GridDirection.South_East,
                                        curCell.doorsStates.Right);
                                    break;
                            }
                            break;
                    }
                }

                // ---------------- Default ----------------
                else
                {
                    // Every other type, SPAWN and NONE included, records all four sides of each
                    // cell, using the same direction as both main and sub direction.
                    room.AddDoor(GridDirection.North, GridDirection.North,
                        curCell.doorsStates.Up);
                    room.AddDoor(GridDirection.East, GridDirection.East,
                        curCell.doorsStates.Right);
                    room.AddDoor(GridDirection.South, GridDirection.South,
                        curCell.doorsStates.Down);
                    room.AddDoor(GridDirection.West, GridDirection.West,
                        curCell.doorsStates.Left);
                }
            }

            // The indexer overwrites an existing key instead of throwing.
            roomDoors[cell] = room;
        }

        // Replaces the context's dictionary as a whole, so doors from any earlier call are
        // discarded.
        Dungeon_Bootstrap.GetInstance().GetDungeonContext().roomDoors = roomDoors;
    }

}
