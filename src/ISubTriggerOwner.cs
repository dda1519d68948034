/*
 * Receives trigger enter and exit forwarded to it, each with the other Collider.
 */
using UnityEngine;
using UnityEngine.EventSystems;

//如某些场景需要开启其他tigger等等
public interface ISubTriggerOwner : IEventSystemHandler
{
    void OnSubTriggerEnter(Collider other);

    void OnSubTriggerExit(Collider other);
}
