/*
 * Enrage takes a target rage level, and CurrentRageLevel exposes the level read-only.
 */
using UnityEngine.EventSystems;

public interface IEnragable : IEventSystemHandler
{
    int CurrentRageLevel { get; }

    void Enrage(int rageLevel);
}
