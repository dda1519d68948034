/*
 * Revive takes reviveHPMultiplier as a float.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IRevive : IEventSystemHandler
{
    void Revive(float reviveHPMultiplier);
}
