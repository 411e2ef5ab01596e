using UnityEngine;

/// <summary>
/// None is value 0, so a zero-initialized RoomCell has cellType None. Wall and Door apply only to
/// cells on the room bounds edge.
/// </summary>
public enum CellType
{
    None,       // vide
    Walkable,   // Sol
    Occupied,   // Objet ou mur
    Wall,       // Sur le rebord du bounds de la room, toutes les cellules hors porté d'une porte
    Door,       // Sur le rebord du bounds de la room, toutes les cellules couvertes par une porte
    ChestZone,
    PlatformZone,
    PropsZone,
    StuffZone,
}
