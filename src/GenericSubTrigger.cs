/*
 * Forwards trigger entries to the nearest ISubTriggerOwner among its parents, filtered by a layer
 * mask. EnterFever swaps the mask to feverModeLayerMask, while ExitFever or disabling the object
 * restores triggerLayer.
 */
using UnityEngine;

public class GenericSubTrigger : MonoBehaviour
{
    public LayerMask triggerLayer;

    public LayerMask feverModeLayerMask;

    private LayerMask layerMask;

    private ISubTriggerOwner subTriggerOwner;

    void Awake()
    {
        // The owner is looked up only when a parent exists; without one, entries are ignored.
        if (transform.parent != null)
        {
            subTriggerOwner = GetComponentInParent<ISubTriggerOwner>();
        }

        layerMask = triggerLayer;
    }

    private void OnDisable()
    {
        layerMask = triggerLayer;
    }

    void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, layerMask.value))
        {
            if (subTriggerOwner != null)
            {
                subTriggerOwner.OnSubTriggerEnter(other);
            }
        }
    }

    public void EnterFever()
    {
        layerMask = feverModeLayerMask;
    }

    public void ExitFever()
    {
        layerMask = triggerLayer;
    }
}
