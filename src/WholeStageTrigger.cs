/*
 * A trigger volume that moves under the current battle stage when it wakes. It forwards enter,
 * stay and exit events to optional callbacks, but only for colliders whose layer is included in
 * targetLayer.
 */
using System;
using UnityEngine;

public class WholeStageTrigger : MonoBehaviour
{
	public LayerMask targetLayer;
	
	public Action<Collider> OnTargetTriggerEnter;
	public Action<Collider> OnTargetTriggerStay;
	public Action<Collider> OnTargetTriggerExit;

	private void Awake ()
	{
		// The stage position is added before reparenting, so the prefab's own position acts as an
		// offset from the stage origin.
		transform.position += SingleInstance<BattleController>.Instance.CurrentStage.transform.position; 
		transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);
	}

	public void SetLayerMask (LayerMask layer)
	{
	}

	private void OnTriggerEnter (Collider other)
	{
		// The collider's layer becomes a single bit and is ANDed with the mask; layer 8 gives 256,
		// which passes only if bit 8 is set in targetLayer.
		if ((1 << other.gameObject.layer & targetLayer.value) > 0)
			if (OnTargetTriggerEnter != null)
				OnTargetTriggerEnter(other);
	}

	private void OnTriggerStay(Collider other)
	{
		if ((1 << other.gameObject.layer & targetLayer.value) > 0)
			if (OnTargetTriggerStay != null)
				OnTargetTriggerStay(other);
	}

	private void OnTriggerExit(Collider other)
	{
		if ((1 << other.gameObject.layer & targetLayer.value) > 0)
			if (OnTargetTriggerExit != null)
				OnTargetTriggerExit(other);
	}
}
