/*
 * Raises OnAllPlatesActivated once every toggle plate in the group reports triggered, optionally
 * disabling them first.
 */
using UnityEngine;
using UnityEngine.Events;

public class PressureToggleGroupController : MonoBehaviour {

	public PressureToggleLogic[] pressureToggleGroup;
	public bool disablePlatesAfterActivation;

	public UnityEvent OnAllPlatesActivated;

	/// <summary>
	/// Returns at the first untriggered plate; an empty group passes the check and fires the event
	/// immediately.
	/// </summary>
	public void checkPlates() {
		foreach (PressureToggleLogic plate in pressureToggleGroup) {
			if (!plate.IsTriggered) {
				return;
			}
		}

		if (disablePlatesAfterActivation) {
			foreach (PressureToggleLogic plate in pressureToggleGroup) {
				plate.disablePlate ();
			}
		}

		OnAllPlatesActivated.Invoke ();
	}
		
}
