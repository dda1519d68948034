/*
 * Lets event-system callers switch an object on or off and read its activation state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IActive : IEventSystemHandler
{
	void SetActive(bool active);
	bool IsActivated { get; }
}
