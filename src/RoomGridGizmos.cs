/*
 * Draws an editor gizmo tile for every cell of one Room_Grid, coloured by the cell's type and
 * centred on this object's transform, plus a red sphere at the pivot. The grid is given through
 * Init, which Room_Creation calls right after adding this component; until then nothing is drawn.
 */
using UnityEngine;

public class RoomGridGizmos : MonoBehaviour
{
    public Room_Grid grid;

    [Header("Gizmos Colors")]
    public Color walkableColor = Color.white;
    public Color wallColor = Color.yellow;
    public Color doorColor = Color.blue;
    public float cellSize = 1f;

    public void Init(Room_Grid g)
    {
        grid = g;
    }

    private void OnDrawGizmos()
    {
        if (grid == null)
            return;

        RoomCell[,] cells = grid.GetGrid();

        int width = grid.GetWidth();
        int depth = grid.GetDepth();

        // Half the grid's extent, so the grid is centred on the pivot: width 31 with cellSize 1
        // gives offsetX 15.5, so cell 0 sits at local x -15 and cell 30 at +15.
        float offsetX = (width * cellSize) / 2f;
        float offsetZ = (depth * cellSize) / 2f;

        for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < depth; z++)
            {
                Vector3 localPos = new Vector3(
                    x * cellSize - offsetX + cellSize / 2f,
                    0,
                    z * cellSize - offsetZ + cellSize / 2f
                );

                Vector3 worldPos = transform.TransformPoint(localPos);

                Gizmos.color = GetColor(cells[x, z]);

                // Each tile is a thin slab, one cellSize wide and deep and 0.05 × cellSize tall,
                // so tiles of neighbouring cells touch edge to edge.
                Gizmos.DrawCube(
                    worldPos,
                    new Vector3(1f, 0.05f, 1f) * cellSize
                );
            }
        }

        // Draw pivot
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, 0.3f);
    }

    /// <summary>
    /// Only walkable, wall and door colours can be set in the inspector; zone colours are fixed,
    /// and any type not listed falls back to walkableColor.
    /// </summary>
    private Color GetColor(RoomCell cell)
    {
        switch (cell.cellType)
        {
            case CellType.Walkable:
                return walkableColor;

            case CellType.Wall:
                return wallColor;

            case CellType.Door:
                return doorColor;

            case CellType.ChestZone:
                return Color.green;

            case CellType.PlatformZone:
                return Color.cyan;

            case CellType.StuffZone:
                return Color.purple;

            case CellType.PropsZone:
                return Color.magenta;

            case CellType.Occupied:
                return Color.grey;

            case CellType.None:
                return Color.black;
        }

        return walkableColor;
    }
}
