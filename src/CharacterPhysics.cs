using System;
using UnityEngine;
using UnityEngine.EventSystems;

public interface CharacterPhysics : IEventSystemHandler
{
    Rigidbody CurrentRigidbody { get; }
    bool IsOnGround { get; }

    /// <summary>
    /// Receives the fallen object's GameObject and its physics handler.
    /// </summary>
    Action<GameObject, CharacterPhysics> delegateOnFallOnGround { get; set; }

    /// <summary>
    /// These three calls switch the rigidbody among free, constrained and frozen states.
    /// </summary>
    void FreeRigidboy();                //rigidbody is in free mode, no constrict
    void ConstraintRigidbody();         //rigidbody is stoped and constrainted, no translate and rotate
    void FreezeRigidbody();             //rigidbody is frozen, no translate, same as the effect with faint.
    void ToggleCollider(bool enable);   //enable or disable collider to avoid hit test
}
