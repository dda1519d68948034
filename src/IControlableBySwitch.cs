/*
 * A single Toggle call lets a switch flip the receiver's state.
 */
using UnityEngine.EventSystems;

public interface IControlableBySwitch : IEventSystemHandler
{
    void Toggle();
}
