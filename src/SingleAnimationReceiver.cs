/*
 * Forwards OnAnimationCompleted to the parent's scripts; with no parent or no receiver, nothing
 * happens.
 */
using UnityEngine;

public class SingleAnimationReceiver : MonoBehaviour {
	public void OnAnimationCompleted()
	{
		if ( transform.parent != null) {
			transform.parent.SendMessage("OnAnimationCompleted",SendMessageOptions.DontRequireReceiver);
		}
	}
}
