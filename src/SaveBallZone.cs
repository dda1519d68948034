/*
 * Trigger zone that, while activated, passes colliders on the Pinball layer to
 * onSaveBallZoneHitBall. SetActive stores the flag and shows or hides the aura object to match.
 */
using UnityEngine;
using UnityEngine.Events;
public class SaveBallZone : MonoBehaviour, IActive {
    public System.Action<Collider> onSaveBallZoneHitBall;
    public ParticleSystem aura;
	bool activated;
    public bool IsActivated
    {
        get
        {
            return activated;
        }
    }


	void OnTriggerEnter (Collider other) {
		if (other.gameObject.layer.HasLayer (LayerMask.NameToLayer ("Pinball"))) {
			// Hits are dropped when the zone is inactive or has no subscriber.
			if (activated) {
	            if (onSaveBallZoneHitBall != null)
	                onSaveBallZoneHitBall(other);
			}
		}
	}
	public void SetActive (bool active) {
		activated = active;
		if (active) {
			aura.gameObject.SetActive (true);
		} else {
			aura.gameObject.SetActive (false);
		}
	}
}
