/*
 * Gets and sets the implementer's SlotGroup, which is a CoordinatesGroup.
 */
using UnityEngine.EventSystems;

public interface ISlotGroupOwner : IEventSystemHandler
{
    CoordinatesGroup SlotGroup { get; set; }
}
