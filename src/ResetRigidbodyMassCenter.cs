/*
 * Sets the rigidbody's center of mass, which is read in the body's local space, to center's
 * localPosition.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ResetRigidbodyMassCenter : MonoBehaviour {
  public Transform center;
  private Rigidbody m_Rigidbody;
	// Use this for initialization
	void Start () {
    m_Rigidbody = GetComponent<Rigidbody>();

    if (center != null && m_Rigidbody != null)
      m_Rigidbody.centerOfMass = center.localPosition;
	}
}
