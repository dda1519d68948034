/*
 * Select and deselect callbacks, plus ToggleLock, which takes a lock flag.
 */
using UnityEngine.EventSystems;

public interface ISelectable : IEventSystemHandler
{
    void OnSelect();

    void OnDeselect();

    void ToggleLock(bool doLock);
}
