/*
 * Shows or hides every child except the first, which stays visible so it can act as the toggle.
 * Start collapses the group, and ToggleActive switches between all children visible and only child
 * zero visible.
 */
using UnityEngine;

public class DebugGroupLogic : MonoBehaviour {
    bool isActive;
	// Use this for initialization
	void Start ()
    {
        SwitchInactive();
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
    
    void SwitchActive()
    {
        isActive = true;
        for(int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }
    void SwitchInactive()
    {
        isActive = false;
        // Starts at index 1, so child zero is never hidden. SwitchActive does include child zero,
        // so it always ends up active.
        for(int i = 1; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }
    public void ToggleActive()
    {
        if (isActive)
            SwitchInactive();
        else
            SwitchActive();
    }
}
