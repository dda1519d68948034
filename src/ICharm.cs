/*
 * Paired callbacks that mark the start and the end of a charm on the receiver.
 */
using UnityEngine.EventSystems;

public interface ICharm : IEventSystemHandler
{
    void OnCharmStart();

    void OnCharmFinished();
}
