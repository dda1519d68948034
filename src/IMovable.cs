/*
 * Movement contract with a movable flag, the current speed, the unwalkable layer, and a
 * destination that can be set, read or cleared.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IMovable : IEventSystemHandler
{
    bool IsMovable { get; set; }

    float CurrentMovementSpeed { get; }

    bool HasDestination { get; }

    Vector3 CurrentDestination { get; set; }

    LayerMask UnwalkableLayer { get; }

    /// <summary>
    /// The two SetDestination overloads take either a fixed point or a Transform.
    /// </summary>
    void SetDestination(Vector3 _destination);

    void SetDestination(Transform _transform);

    void ClearDestination();

    /// <summary>
    /// Move and RotateTo both take speed multipliers that default to 1, and RotateTo returns a
    /// bool.
    /// </summary>
    void Move(Vector3 direcdtion, float moveSpeedMultiplier = 1.0f); 

    bool RotateTo(Vector3 target, float rotateSpeedMultiplier = 1.0f); 
}
