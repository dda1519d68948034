/*
 * Holds a dropped item as a child centred on the slot at unit scale, and hands it back to the
 * slot's own parent when released.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISlot : MonoBehaviour 
{
	public bool isOccupied = false;
	public GameObject occupiedObject;

	private Image slotIcon;

	public virtual void DropItem(GameObject item)
	{
		isOccupied = true;
		occupiedObject = item.gameObject;
		// The item's world position is kept while reparenting, then reset to the slot's origin.
		item.transform.SetParent(transform, true);
		item.transform.localPosition = Vector3.zero;
		item.transform.localScale = Vector3.one;
	}

	public virtual void LoseItem()
	{
		if (occupiedObject != null)
		{
			occupiedObject.transform.SetParent(transform.parent);
		}
		isOccupied = false;
		occupiedObject = null;
	}
}
