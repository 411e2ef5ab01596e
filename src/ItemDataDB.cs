/*
 * ItemData database built wholly on the shared DatabaseTemplate base.
 */
using Loot;

public class ItemDataDB : DatabaseTemplate<ItemData, ItemDataDB>
{

}
