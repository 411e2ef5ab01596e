/*
 * Defines item event kinds and their payloads; a selected-item event carries only its type.
 */
namespace Loot
{
    public enum ItemEventType { OnSelected }

    public interface IItemEventData
    {
        ItemEventType EventType { get; }
    }
    
    public readonly struct SelectedItemEventData : IItemEventData
    {
        public ItemEventType EventType => ItemEventType.OnSelected;
    }

}
