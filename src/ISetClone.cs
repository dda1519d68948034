/*
 * A single SetClone call that takes a bool clone flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface ISetClone : IEventSystemHandler
{
    void SetClone(bool clone);
}
