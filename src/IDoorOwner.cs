/*
 * Door calls: open, close, prepare a break, break, and a notice that the door is broken.
 */
using UnityEngine.EventSystems;

public interface IDoorOwner : IEventSystemHandler
{
    void Open();

    void Close();

    void Break();

    void PrepareBreakDoor();

    void OnDoorBroken();
}
