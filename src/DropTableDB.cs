/*
 * Database of DropTable entries that returns the first entry whose ID matches, or the default when
 * none does.
 */
using UnityEngine;

public class DropTableDB : Loot.DatabaseTemplate<DropTable, DropTableDB>
{
    public DropTable GetDropTable(int _id) { return m_dataBaseList.Find(x => x.ID == _id); }   
}
