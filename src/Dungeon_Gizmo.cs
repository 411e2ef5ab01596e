/*
 * Draws editor gizmos for the dungeon held by the bootstrap's context: a red outline of its
 * bounding box, and a coloured sphere at every position that each cell occupies. Grid coordinates
 * become world coordinates by multiplying by 15, with grid y placed on world z.
 */
using UnityEngine;

public class Dungeon_Gizmo : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        // The null-conditional only covers a missing bootstrap; each drawing step below is skipped
        // when its value is null.
        Dungeon_Bounding_Box bounding_box = Dungeon_Bootstrap.GetInstance()?.GetDungeonContext().boundingBox;

        Dungeon_Map map = Dungeon_Bootstrap.GetInstance()?.GetDungeonContext().currentMap;
        if (bounding_box != null)
        {
            Gizmos.color = Color.red;
            // A zero Y size draws the box as a flat rectangle on the ground plane.
            Gizmos.DrawWireCube(bounding_box.WorldCenter, new Vector3(bounding_box.Width, 0, bounding_box.Height));
        }

        if (map != null)
        {
            foreach (var cell in map.mapData)
            {
                for (int i = 0; i < cell.occupiedOffsets.Count; i++)
                {
                    Vector2Int offset = cell.occupiedOffsets[i];
                    Dungeon_Cell cellAtOffset = map.GetCellAtPosition(cell.GetPosition() + offset);
                    // The colour shows the offset's index in the list; an index above 7 keeps the
                    // colour of the previous offset.
                    switch (i)
                    {
                        case 0:
                            Gizmos.color = Color.magenta;
                            break;
                        case 1:
                            Gizmos.color = Color.blue;
                            break;
                        case 2:
                            Gizmos.color = Color.cyan;
                            break;
                        case 3:
                            Gizmos.color = Color.gray;
                            break;
                        case 4:
                            Gizmos.color = Color.orange;
                            break;
                        case 5:
                            Gizmos.color = Color.black;
                            break;
                        case 6:
                            Gizmos.color = Color.green;
                            break;
                        case 7:
                            Gizmos.color = Color.yellow;
                            break;
                    }
                    Gizmos.DrawSphere(new Vector3(cellAtOffset.GetPosition().x * 15, 0, cellAtOffset.GetPosition().y * 15), 1.0f);
                }
            }
        }
    }
}
