/*
 * Drone subclass that only adds normal and fever particle object references.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DroneThorn : Drone {

	public GameObject normalParticles;
	public GameObject feverParticles;
}
