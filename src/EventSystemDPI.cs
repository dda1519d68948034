/*
 * Raises the event system's drag threshold in proportion to screen DPI at start, never below the
 * default.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EventSystemDPI : MonoBehaviour
{
	public float divisor = 160;
	
	void Start ()
	{
		int defaultThreshold = EventSystem.current.pixelDragThreshold;
		// Example: a default of 10 at 320 dpi gives 20; when dpi is zero or low, Max keeps 10.
		EventSystem.current.pixelDragThreshold = Mathf.Max(defaultThreshold, (int)(defaultThreshold * Screen.dpi / divisor));
	}
}
