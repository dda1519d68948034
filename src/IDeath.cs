using UnityEngine;
using UnityEngine.EventSystems;

// Use this interface for those who should define their own deathly behaviors
public interface IDeath : IEventSystemHandler
{
    /// <summary>
    /// Calling OnDeath() with no arguments passes deadWay 0 and random true.
    /// </summary>
    void OnDeath(int deadWay = 0, bool random = true);

    void OnDisappear();
}
