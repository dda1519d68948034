/*
 * EnterFever defaults to a 99f duration, AddDuration extends it, and ExitFever ends it.
 */
using UnityEngine.EventSystems;

public interface IFeverable : IEventSystemHandler
{
    bool InFever { get; }

    void AddDuration(float time);

    void EnterFever(float duration = 99f);

    void ExitFever();
}
