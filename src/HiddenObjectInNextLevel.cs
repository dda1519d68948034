/*
 * Lets other code show or hide this GameObject.
 */
using UnityEngine;

public class HiddenObjectInNextLevel : MonoBehaviour
{
	public void ToggleActive (bool active)
	{
		gameObject.SetActive(active);
	}
}
