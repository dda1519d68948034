using UnityEngine;

/// <summary>
/// Logs each frame when a 5-unit ray in front of the object hits the chosen layers.
/// </summary>
public class TestRaycast : MonoBehaviour {

	public LayerMask layer;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// The origin is moved 0.6 units forward, so colliders closer than that are never hit; the
		// drawn ray is only 1 unit long against the 5-unit cast.
		Debug.DrawRay (transform.position + transform.forward * 0.6f, transform.forward);
		if (Physics.Raycast(transform.position + transform.forward * 0.6f, transform.forward, 5, layer)) {
			Debug.Log("hit something");
		}
	}
}
