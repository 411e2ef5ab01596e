/*
 * Builds a fresh Dungeon_Map with one empty cell at every grid position from -50 to 49 on both
 * axes, 10,000 cells in all.
 */
using UnityEngine;

public class Dungeon_Generator
{
    public Dungeon_Map GenerateDungeon()
    {
        Dungeon_Map map = new Dungeon_Map();

        // Fill the grid with empty cells
        for (int x = -50; x < 50; x++)
        {
            for (int y = -50; y < 50; y++)
            {
                Vector2Int position = new Vector2Int(x, y);
                Dungeon_Cell cell = new Dungeon_Cell();
                map.AddCell(cell, position);
            }
        }

        return map;
    }
}
