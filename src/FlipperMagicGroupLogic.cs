/*
 * Manages three ball-type buttons held as children: index 0 is normal, 1 is fire and 2 is ice.
 * Choosing a type disables that type's button and enables the other two, so the current choice
 * cannot be picked again.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlipperMagicGroupLogic : MonoBehaviour
{
	private void Start()
	{
		// Normal is the initial selection, so its button starts disabled.
		base.transform.GetChild(0).GetComponent<Button>().interactable = false;
	}

	private void Update()
	{
	}

	public void OnSwitchNormalBall()
	{
		base.transform.GetChild(0).GetComponent<Button>().interactable = false;
		base.transform.GetChild(1).GetComponent<Button>().interactable = true;
		base.transform.GetChild(2).GetComponent<Button>().interactable = true;
	}

	public void OnSwitchFireBall()
	{
		base.transform.GetChild(0).GetComponent<Button>().interactable = true;
		base.transform.GetChild(1).GetComponent<Button>().interactable = false;
		base.transform.GetChild(2).GetComponent<Button>().interactable = true;
	}

	public void OnSwitchIceBall()
	{
		base.transform.GetChild(0).GetComponent<Button>().interactable = true;
		base.transform.GetChild(1).GetComponent<Button>().interactable = true;
		base.transform.GetChild(2).GetComponent<Button>().interactable = false;
	}
}
