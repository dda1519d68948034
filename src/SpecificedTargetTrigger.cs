/*
 * Raises UnityEvents when a collider enters or leaves this trigger and passes one filter. The
 * filters are checked in a fixed order: a specific GameObject, then a component type name, then a
 * layer mask. Only the first filter that is set gets used.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class SpecificedTargetTrigger : MonoBehaviour
{
    public GameObject specifiedTarget;
    public string withMonobehavior;
    public LayerMask layer;

    public UnityEvent OnTargetEnter;
    public UnityEvent OnTargetExit;

    /// <summary>
    /// When specifiedTarget is set, no other object fires, even one that matches the name or the
    /// layer. withMonobehavior is matched with GetComponent by type name. OnTriggerExit repeats
    /// these rules, so enter and exit events come in matching pairs.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if(specifiedTarget != null)
        {
            if(other.gameObject == specifiedTarget)
            {
                OnTargetEnter.Invoke();
            }
        }
        else if (!String.IsNullOrEmpty(withMonobehavior))
        {
            if(other.gameObject.GetComponent(withMonobehavior) != null)
            {
                OnTargetEnter.Invoke();
            }
        }
        else if (other.gameObject.HasLayer(layer))
        {
            OnTargetEnter.Invoke();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (specifiedTarget != null)
        {
            if (other.gameObject == specifiedTarget)
            {
                OnTargetExit.Invoke();
            }
        }
        else if (!String.IsNullOrEmpty(withMonobehavior))
        {
            if (other.gameObject.GetComponent(withMonobehavior) != null)
            {
                OnTargetExit.Invoke();
            }
        }
        else if (other.gameObject.HasLayer(layer))
        {
            OnTargetExit.Invoke();
        }
    }
}
