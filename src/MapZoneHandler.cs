/*
 * Hosts map zone transition coroutines; while its flag is set, blending pauses.
 */
using UnityEngine;

public class MapZoneHandler : MonoBehaviour {
	public bool is3dModelHandlerActive;
}
