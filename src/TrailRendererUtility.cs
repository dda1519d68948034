/*
 * When clearTrailOnDisable is set, clears the sibling TrailRenderer's points on disable.
 */
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
public class TrailRendererUtility : MonoBehaviour {

	TrailRenderer trail;
	public bool clearTrailOnDisable = true;

	void Awake () {
		trail = GetComponent<TrailRenderer> ();
	}

	void OnDisable () {
		if (clearTrailOnDisable && trail != null) {
			trail.Clear ();
		}
	}
}
