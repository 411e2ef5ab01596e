/*
 * Holds the data behind a grid-based dungeon: door states per cell, door rules built from
 * direction triples, a bounding box with world and grid sizes, and the cell itself. A Dungeon_Cell
 * made with the full constructor is an origin that owns itself. Its room type decides two things:
 * its room bases, looked up in Room_Settings, and its footprint. SetFootprint turns that footprint
 * into the list of grid offsets the room covers. The other fields are plain get/set state for
 * spawn transforms, the prefab name and the visit flags, written by callers and read back later.
 */
using System.Collections.Generic;
using UnityEngine;

public class Cell_Doors {
    public Door_State Up;
    public Door_State Down;
    public Door_State Left;
    public Door_State Right;

    /// <summary>
    /// Only the four cardinal directions map to a door; any other GridDirection value leaves every
    /// door unchanged.
    /// </summary>
    public void SetDoorState(GridDirection _dir, Door_State _state) { 
        switch(_dir) {
            case GridDirection.North: Up    = _state; break;
            case GridDirection.South: Down  = _state; break;
            case GridDirection.West:  Left  = _state; break;
            case GridDirection.East:  Right = _state; break;
        }
    }

    public Door_State GetDoorState(GridDirection _dir) {
        switch(_dir) {
            case GridDirection.North: return Up;
            case GridDirection.South: return Down;
            case GridDirection.West:  return Left;
            case GridDirection.East:  return Right;
        }

        // Reached for any direction outside the four cases, so callers get None instead of an
        // error.
        return Door_State.None;
    }
}

public class DoorRule {
    public int OffsetIndex;
    public List<DoorAction> Actions;
}

public class DoorAction {
    public GridDirection mainDir;
    public GridDirection subDir;
    public DoorDir doorDir;

    public DoorAction(GridDirection _mainDir, GridDirection _subDir, DoorDir _doorDir) {
        mainDir = _mainDir;
        subDir = _subDir;
        doorDir = _doorDir;
    }
}

public class Dungeon_Bounding_Box {
    public BoundsValues xBounds, yBounds;
    public float Width, Height, gridWidth, gridHeight;
    public Vector2 Center;
    public Vector3 WorldCenter;
    public int centralCellIndex;

    public Vector2 min;
    /// <summary>
    /// Each bounds vector is packed as (min, max): its x holds the minimum and its y the maximum.
    /// </summary>
    public Dungeon_Bounding_Box( Vector2 xBounds, Vector2 yBounds, float width, float height, Vector2 center, int centralCellIndex, Vector2 gridSize, Vector3 worldCenter ) {
        this.xBounds = new BoundsValues { min = xBounds.x, max = xBounds.y }; this.yBounds = new BoundsValues { min = yBounds.x, max = yBounds.y };
        this.Width = width; this.Height = height; this.Center = center; this.centralCellIndex = centralCellIndex; 
        this.WorldCenter = worldCenter; this.gridWidth = gridSize.x; this.gridHeight = gridSize.y;

        // The lower corner combines the two minimums, e.g. x bounds (2, 9) and y bounds (-3, 4)
        // give min (2, -3).
        min = new Vector2(this.xBounds.min, this.yBounds.min);
    }

    /// <summary>
    /// World and grid perimeters come from separate fields set independently; a grid box of 3 by 5
    /// gives a grid perimeter of 16.
    /// </summary>
    public float GetWorldPerimeter() { return 2 * ( Width + Height ); }
    public float GetGridPerimeter()  { return 2 * ( gridWidth + gridHeight ); }
    public override string ToString() { return $"Bounding Box - Width: {Width}, Height: {Height}, Center: {Center}, Central Cell Index: {centralCellIndex}, World Center: {WorldCenter}"; }
}

public class Dungeon_Cell {
    /// <summary>
    /// Stays at (-100, -100) unless the origin constructor copies the cell's position here.
    /// </summary>
    public Vector2Int originPosition = new Vector2Int(-100, -100); 
    private Vector2Int position;  
    private int depth;             
    private RoomType type;
    private RoomDifficulty difficulty;
    private RoomBases room;
    private List<Room_Grid> grids;
    private Transform insideStart;
    private Transform doorStart;
    private Transform enemyStart;
    private Transform grassStart;
    private Transform start;
    private string prefabName;

    public Cell_Doors doorsStates = new Cell_Doors();

    public Vector2Int footprint = Vector2Int.one; 
    public List<Vector2Int> occupiedOffsets = new List<Vector2Int>();

    public Dungeon_Cell owner;
    public bool isOrigin = false;
    public GridDirection direction;
    public Dungeon_Room roomData;

    private bool playerVisited = false;
    private bool isInside = false;

    ///
    /// Constructors
    ///
    public Dungeon_Cell() {
        // A default cell starts with depth -1 and type NONE, is not an origin and has no owner
        // until one is assigned.
        depth = -1;
        type = RoomType.NONE;
    }
    public Dungeon_Cell( Vector2Int _position, int _depth, RoomType _type, List<Vector2Int> offsets) { // constructor
        position = _position; originPosition = _position;
        // TryGetValue leaves room at its default value when the type has no entry in
        // Room_Settings.
        depth = _depth; type = _type; Room_Settings.roomSettings.TryGetValue( type, out room );
        isOrigin = true; owner = this;
        // The list is stored as given, not copied, so a later SetFootprint clears and refills the
        // caller's own list.
        occupiedOffsets = offsets;
    }

    ///
    /// Get Methods
    ///
    public Vector2Int GetPosition() { return position; }
    public int GetDepth() { return depth; }
    public RoomBases GetRoomBases() { return room; }
    public RoomDifficulty GetRoomDifficulty() { return difficulty; }
    public RoomType GetRoomType() { return type; }
    public List<Room_Grid> GetRoomGrid() { return grids; }
    public Transform GetInsideStart() { return insideStart; }
    public Transform GetEnemyStart() { return enemyStart; }
    public Transform GetGrassStart() { return grassStart; }
    public Transform GetDoorStart() { return doorStart; }
    public Transform GetStart() { return start; }
    public string GetPrefabName() { return prefabName; }
    public bool HasBeenVisited() { return playerVisited; }
    public bool IsInside() { return isInside; }

    ///
    /// Set Methods
    ///
    public void SetPosition( Vector2Int _position ) { position = _position; }
    public void SetDepth( int _depth = 0 ) { depth = _depth; }
    public void SetRoomBases( RoomBases _room ) { room = _room; }
    public void SetRoomDifficulty( RoomDifficulty _difficulty ) { difficulty = _difficulty; }

    public void SetRoomType( RoomType _type ) { 
        // Re-reads the room bases for the new type, overwriting anything set earlier through
        // SetRoomBases.
        type = _type; Room_Settings.roomSettings.TryGetValue( _type, out room );
        
        // Types without a case here keep their current footprint and offsets.
        switch( _type ) {
            case RoomType.SPAWN: SetFootprint(new Vector2Int(1, 1)); break;
            case RoomType.HALLWAY: SetFootprint(new Vector2Int(2, 2)); break;
            case RoomType.LOOT: SetFootprint(new Vector2Int(2, 2)); break;
            case RoomType.EXP: SetFootprint(new Vector2Int(2, 4)); break;
        }
    }

    public void SetRandomType() {
        // The float overload of Random.Range includes both ends, so the split is about 50%
        // hallway, 30% loot and 20% exp, with exactly 1.0 landing on EXP.
        float value = UnityEngine.Random.Range(0f, 1f);

        if(value < 0.5f) SetRoomType(RoomType.HALLWAY);
        else if(value < 0.8f) SetRoomType(RoomType.LOOT);
        else SetRoomType(RoomType.EXP);
    }
    public void SetRoomGrid( List<Room_Grid> _grid ) { grids = _grid; }
    public void SetInsideStart( Transform _insideStart ) { insideStart = _insideStart; }
    public void SetEnemyStart( Transform _enemyStart ) { enemyStart = _enemyStart; }
    public void SetDoorStart( Transform _doorStart ) { doorStart = _doorStart; }
    public void SetGrassStart( Transform _grassStart ) { grassStart = _grassStart; }
    public void SetStart( Transform _start ) { start = _start; }
    public void SetPrefabName( string _prefabName ) { prefabName = _prefabName; }
 
    public void SetFootprint(Vector2Int size) {
        footprint = size;

        // Rebuilds the offsets from scratch with x as the outer loop, so size (2, 4) yields eight
        // offsets: (0,0) through (0,3), then (1,0) through (1,3).
        occupiedOffsets.Clear();
        for (int x = 0; x < size.x; x++)
            for (int y = 0; y < size.y; y++)
                occupiedOffsets.Add(new Vector2Int(x, y));
    }
    public void SetVisited(bool visited) { playerVisited = visited; }
    public void SetIsInside(bool inside) { isInside = inside; }
}
