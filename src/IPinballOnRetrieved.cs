/*
 * A single OnRetrieved callback sent to the receiver.
 */
using UnityEngine.EventSystems;

public interface IPinballOnRetrieved : IEventSystemHandler
{
    void OnRetrieved();
}
