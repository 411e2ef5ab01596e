namespace Loot
{
    
    public readonly struct SelectedItemEventData : IItemEventData
    {
        public ItemEventType EventType => ItemEventType.OnSelected;
    }

}
