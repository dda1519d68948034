/*
 * Hides the sword, rerolls the equipment rotation and clears the stabbing flag.
 */
using UnityEngine;
public class SwordAnimCallback : MonoBehaviour {

	private void OnStabFinish() {
		gameObject.SetActive(false);
		GetComponentInParent<BallEquipment>().RandomRotation();
		transform.parent.GetComponentInChildren<SwordLogicMetalBall>().isStabbing = false;
	}
}
