/*
 * A single setter for the confused-attack status; it does not extend IEventSystemHandler.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface ISetAttackConfusedStatus
{
    void SetAttackConfusedStatus(bool confused);
}
