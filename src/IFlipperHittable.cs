/*
 * Flipper hit callback that receives a FlipperGameLogic, plus a toggle and read-only flag for
 * ignoring flipper hits.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IFlipperHittable : IEventSystemHandler
{
    void OnFlipperHit(FlipperGameLogic flipper);

    void ToggleIgnoreFlipperHit(bool ignore);

    bool IgnoreFlipperHit { get; }
}
