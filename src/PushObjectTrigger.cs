/*
 * Pushes rigidbodies on the chosen layers along this object's forward axis. They are pushed once
 * as they enter the trigger. When doCheckInternal is on, whatever overlaps the box is also pushed
 * again every internalCheck_cooldown seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class PushObjectTrigger : MonoBehaviour
{
  public int force;
  public ForceMode forceMode = ForceMode.Acceleration;
  public LayerMask layer;
  public bool doCheckInternal = true;
  public float internalCheck_cooldown = 3;



  private BoxCollider boxCollider;
  private Collider[] internalCheck_colliders;
  // Use this for initialization
  void Awake()
  {
    boxCollider = GetComponent<BoxCollider>();
    // This is a reusable buffer, so each periodic check handles at most five colliders.
    internalCheck_colliders = new Collider[5];
  }

  private void OnEnable()
  {
    if (doCheckInternal)
      StartCoroutine(InternalCheckCoroutine());
  }

  IEnumerator InternalCheckCoroutine()
  {
    // The cooldown is read once here. A new value only takes effect when the component is enabled
    // again.
    var waitForNextTick = new WaitForSeconds(internalCheck_cooldown);
    // The loop ends once the component is disabled, and OnEnable starts a fresh one.
    while (enabled)
    {
      yield return waitForNextTick;
      var center = transform.TransformPoint(boxCollider.center);
      var size = boxCollider.size;
      // OverlapBox takes half extents.
      size /= 2f;
      int count = Physics.OverlapBoxNonAlloc(center, size, internalCheck_colliders, transform.rotation, layer);
      for (int i = 0; i < count; i++)
      {
        var target = internalCheck_colliders[i];
        Rigidbody rigidbody = target.GetComponent<Rigidbody>();
        if (rigidbody != null)
        {
          rigidbody.AddForce(transform.forward * force, forceMode);
        }
      }
    }
  }

  void OnTriggerEnter(Collider other)
  {
    if (CustomMethods.HasLayer(other.gameObject, layer.value))
    {
      Rigidbody rigidbody = other.GetComponent<Rigidbody>();
      if (rigidbody != null)
      {
        rigidbody.AddForce(transform.forward * force, forceMode);
      }
    }
  }
}
