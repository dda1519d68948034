/*
 * On Start, every Rigidbody on this object or its children is pushed away from the first child's
 * position with force, radius 3; a child must exist.
 */
using UnityEngine;

public class ExplosiveProp : MonoBehaviour {

	public float force = 1000f;
	Rigidbody[] rigidbodyParts;
	Transform explosionCenter;

	// Use this for initialization
	void Start () {
		explosionCenter = transform.GetChild(0);
		rigidbodyParts = GetComponentsInChildren<Rigidbody>();
		for (int i = 0; i < rigidbodyParts.Length; i++) {
			Rigidbody rb = rigidbodyParts[i];
			rb.AddExplosionForce(force, explosionCenter.position, 3f);
		}
	}
}
