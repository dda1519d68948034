/*
 * Manages three flipper-type buttons held as children: index 0 is normal, 1 is bouncy and 2 is
 * clone. Choosing a type disables that type's button and enables the other two, so the current
 * choice cannot be picked again.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlipperStateGroupLogic : MonoBehaviour
{
	private void Start()
	{
		// Normal is the initial selection, so its button starts disabled.
		base.transform.GetChild(0).GetComponent<Button>().interactable = false;
	}

	private void Update()
	{
	}

	public void OnSwitchNormalFlipper()
	{
		base.transform.GetChild(0).GetComponent<Button>().interactable = false;
		base.transform.GetChild(1).GetComponent<Button>().interactable = true;
		base.transform.GetChild(2).GetComponent<Button>().interactable = true;
	}

	public void OnSwitchBouncyFlipper()
	{
		base.transform.GetChild(0).GetComponent<Button>().interactable = true;
		base.transform.GetChild(1).GetComponent<Button>().interactable = false;
		base.transform.GetChild(2).GetComponent<Button>().interactable = true;
	}

	public void OnSwitchCloneFlipper()
	{
		base.transform.GetChild(0).GetComponent<Button>().interactable = true;
		base.transform.GetChild(1).GetComponent<Button>().interactable = true;
		base.transform.GetChild(2).GetComponent<Button>().interactable = false;
	}
}
