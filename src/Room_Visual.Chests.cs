using Loot;
using Online.Shared.Game;
using UnityEngine;

public partial class Room_Visual
{
    /// <summary>
    /// Asks the loot manager for a chest on each ChestZone cell. Only the server's manager creates
    /// one, and it sends the chest with its ID to the lobby's clients.
    /// </summary>
    private void ChestPlacement(Transform parentTransform, DropTable _table, LobbyObject _lobby)
    {
        for (int z = 0; z < room.GetDepth(); z++)
        {
            for (int x = 0; x < room.GetWidth(); x++)
            {
                RoomCell cell = room.GetGrid()[x, z];

                if (cell.cellType == CellType.ChestZone)
                {
                    Vector3 spawnPos = SelectRoof(new Vector3(), x, z);
                    Quaternion spawnRot = parentTransform.rotation * Quaternion.Euler(0, cell.rotation, 0);
                    LootManager.Instance.CreateChestEntity(_lobby, _table, parentTransform.TransformPoint(spawnPos), spawnRot);
                }
            }
        }
    }
}
