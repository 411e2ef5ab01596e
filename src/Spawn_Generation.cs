/*
 * Computes the grid bounding box of the current dungeon and adds spawn cells just outside its
 * edges. ComputeBoundingBox caches the context's current map in the map field and stores a new box
 * in the context. GenerateSpawnRooms reads both, so it needs a ComputeBoundingBox call before it,
 * and another one after it to include the new cells. Spawn targets are spaced evenly along the box
 * perimeter, each is matched to the nearest outermost cell on its side, and a SPAWN cell is added
 * one step beyond that cell.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Playables;


public class Spawn_Generation
{
    private Dungeon_Context context;
    public Dungeon_Map map;

    public Spawn_Generation()
    {
        // The context is fetched once here, so a context set on the bootstrap later is not seen by
        // this object.
        context = Dungeon_Bootstrap.GetInstance().GetDungeonContext();
    }

    // Calculate the bounding box of the dungeon
    public void ComputeBoundingBox()
    {
        // LINQ Min and Max throw on an empty sequence, so the map needs at least one cell.
        map = context.currentMap;
        
        // Min & Max extraction
        int minX = map.mapData.Min(c => c.GetPosition().x);
        int maxX = map.mapData.Max(c => c.GetPosition().x);
        int minY = map.mapData.Min(c => c.GetPosition().y);
        int maxY = map.mapData.Max(c => c.GetPosition().y);

        // Points
        Vector2 xBounds = new Vector2(minX, maxX);
        Vector2 yBounds = new Vector2(minY, maxY);
        // The center can fall between cells: x from -2 to 3 gives 0.5.
        Vector2 center = new Vector2((minX + maxX) / 2f, (minY + maxY) / 2f);

        // Used to link the cell to the Bounding Box
        float minDistanceToCenter = float.MaxValue;
        int closestCellIndex = -1;

        foreach (var cell in map.mapData)
        {
            float distance = Vector2.Distance(cell.GetPosition(), center);
            if (distance < minDistanceToCenter)
            {
                minDistanceToCenter = distance;
                closestCellIndex = map.mapData.IndexOf(cell);
            }
        }

        // Bounding Box World Position
        Vector3 worldCenter = new Vector3(center.x * 15f, 0, center.y * 15f);

        // Each cell spans 15 world units and both end cells count, so x from -2 to 3 is 6 cells
        // and 90 units wide.
        float width = ((maxX - minX) * 15f) + 15f;
        float height = ((maxY - minY) * 15f) + 15f;

        // Grid size
        Vector2 gridSize = new Vector2(maxX - minX + 1, maxY - minY + 1);
        // Create the bounding box and store it in the context
        Dungeon_Bootstrap.GetInstance().GetDungeonContext().boundingBox = new Dungeon_Bounding_Box(xBounds, yBounds, width, height, center, closestCellIndex, gridSize, worldCenter);
    }

    public void GenerateSpawnRooms()
    {
        // Get the spawn number from the config
        int spawnCount = Dungeon_Bootstrap.GetInstance().GetRuntimeGenerationSettings().nbPlayers;

        // With a spawn count of zero the loop below never runs.
        float spacing = context.boundingBox.GetGridPerimeter() / spawnCount;

        //Calcul each spawn position in the dungeon and store it in a list
        List<Vector2> spawnPositions = new List<Vector2>();

        List<GridDirection> spawnSide = new List<GridDirection>();

        for (int i = 0; i < spawnCount; i++)
        {
            float distance = i * spacing;
            // Each call appends one side to spawnSide, so spawnSide[i] belongs to
            // spawnPositions[i].
            spawnPositions.Add(GetPositionAlongPerimeter(context.boundingBox, distance, spawnSide));
        }

        // Store the extreme cell of each row and column
        Dictionary<int, int> topRowByX = new Dictionary<int, int>();
        Dictionary<int, int> lowRowByX = new Dictionary<int, int>();
        Dictionary<int, int> rightColumnByY = new Dictionary<int, int>();
        Dictionary<int, int> leftColumnByY = new Dictionary<int, int>();

        // One pass records, for each column x, its highest and lowest y, and for each row y, its
        // rightmost and leftmost x.
        foreach (var cell in map.mapData)
        {
            Vector2Int pos = Vector2Int.RoundToInt(cell.GetPosition());

            // For each cell we compare the distance between the target position and the cell position, and respectively store them
            if (!topRowByX.ContainsKey(pos.x) || pos.y > topRowByX[pos.x])
                topRowByX[pos.x] = pos.y;

            if (!lowRowByX.ContainsKey(pos.x) || pos.y < lowRowByX[pos.x])
                lowRowByX[pos.x] = pos.y;

            if (!rightColumnByY.ContainsKey(pos.y) || pos.x > rightColumnByY[pos.y])
                rightColumnByY[pos.y] = pos.x;

            if (!leftColumnByY.ContainsKey(pos.y) || pos.x < leftColumnByY[pos.y])
                leftColumnByY[pos.y] = pos.x;
        }

        HashSet<Dungeon_Cell> selectedCells = new HashSet<Dungeon_Cell>();

        Vector2 mapCenter = context.boundingBox.Center;
        for (int i = 0; i < spawnPositions.Count; i++)
        {
            Vector2 target = spawnPositions[i];
            Vector2Int targetInt = Vector2Int.RoundToInt(target);
            GridDirection direction = spawnSide[i];
            Dungeon_Cell currentBestCell = null;
            float bestDist = float.MaxValue;

            foreach (var cell in map.mapData)
            {
                if (selectedCells.Contains(cell))
                    continue;
                Vector2Int pos = Vector2Int.RoundToInt(cell.GetPosition());
                // A candidate must be the outermost cell of its column or row on the target's side
                // and lie beyond the center on that side; for North that means the lowest cell in
                // its column, below the center.
                bool valid = direction switch
                {
                    GridDirection.North => lowRowByX.TryGetValue(pos.x, out int y) && pos.y == y && pos.y < mapCenter.y,
                    GridDirection.South => topRowByX.TryGetValue(pos.x, out int y) && pos.y == y && pos.y > mapCenter.y,
                    GridDirection.East => leftColumnByY.TryGetValue(pos.y, out int x) && pos.x == x && pos.x < mapCenter.x,
                    GridDirection.West => rightColumnByY.TryGetValue(pos.y, out int x) && pos.x == x && pos.x > mapCenter.x,
                    _ => false
                };
                if (!valid)
                    continue;

                // Among candidates, the one nearest the rounded target wins; on a tie, the first
                // in list order wins.
                float dist = Vector2Int.Distance(pos, targetInt);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    currentBestCell = cell;
                }
            }

            // When no candidate remains on that side, this spawn is skipped, so fewer spawns than
            // requested can be placed.
            if (currentBestCell != null)
            {
                selectedCells.Add(currentBestCell);
                // The spawn sits one step past the edge cell: an edge cell at (4,-3) on the North
                // side gives (4,-4).
                Vector2Int gridSpawnPos = Vector2Int.RoundToInt(currentBestCell.GetPosition()) - Grid_Direction.ToVector(direction);
                // No cell is added when one already occupies that position. An added cell is one
                // deeper than its neighbour, has type SPAWN and has a single zero offset.
                if (!map.mapData.Any(c => c.GetPosition() == gridSpawnPos))
                {
                    map.mapData.Add(new Dungeon_Cell(gridSpawnPos, currentBestCell.GetDepth() + 1, RoomType.SPAWN, new List<Vector2Int> { Vector2Int.zero }));
                }
            }
        }
    }
    /// <summary>
    /// The walk starts at (min x, min y) and runs along y min toward max x, up along x max, back
    /// along y max and down along x min. With x from -2 to 3 and y from -1 to 1 the perimeter is
    /// 14, and a distance of 6 gives (3, 0) on the West side.
    /// </summary>
    public Vector2 GetPositionAlongPerimeter(Dungeon_Bounding_Box box, float distance, List<GridDirection> dir)
    {
        // Calculate the width and height of the bounding box
        float width = box.xBounds.max - box.xBounds.min;
        // Width and height are plain differences of the bounds, without the extra end cell, and
        // the distance wraps modulo the resulting perimeter.
        float height = box.yBounds.max - box.yBounds.min;

        // Calculate the total perimeter length
        float perimeterLength = 2 * (width + height);

        // Ensure the distance is within the bounds of the perimeter length
        distance = distance % perimeterLength;

        // Determine the position along the perimeter
        if (distance < width)
        {
            // Top side
            dir.Add(GridDirection.North);
            return new Vector2(box.xBounds.min + distance, box.yBounds.min);
        }
        else if (distance < width + height)
        {
            // Right side
            dir.Add(GridDirection.West);
            return new Vector2(box.xBounds.max, box.yBounds.min + (distance - width));
        }
        else if (distance < 2 * width + height)
        {
            // Bottom side
            dir.Add(GridDirection.South);
            return new Vector2(box.xBounds.max - (distance - (width + height)), box.yBounds.max);
        }
        else
        {
            // Left side
            dir.Add(GridDirection.East);
            return new Vector2(box.xBounds.min, box.yBounds.max - (distance - (2 * width + height)));
        }
    }
}
