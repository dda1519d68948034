/*
 * Receives the ball's Collider and the contact position when a ball hits the implementer.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IBallHit : IEventSystemHandler
{
    void OnBallHit(Collider ball, Vector3 position);
}
