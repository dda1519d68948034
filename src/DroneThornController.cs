/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DroneThornController : MonoBehaviour {
	
}
