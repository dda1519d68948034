/*
 * Settable pickable flag plus an OnPickup callback.
 */
using UnityEngine.EventSystems;

public interface IPickable : IEventSystemHandler
{
    bool IsPickable { get; set; }

    void OnPickup();
}
