/*
 * Counts ball hits on a cage and, at the threshold, opens or closes it by sending Open or Close to
 * every IDoorOwner component on this GameObject, this one included. Its own Open and Close reset
 * the hit count and raise the UnityEvents, so with toggleStatus set, a threshold of 5 opens on the
 * fifth hit and closes after five more. Without toggleStatus only the first threshold crossing
 * acts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class CageLogic : MonoBehaviour, IDoorOwner, IBallHit, IDeath
{
    public bool openOnStart = false;

    public int ballHitThreshold = 5;
    [TooltipAttribute("If the door open status is toggleed repeatedly, or just once")]
    public bool toggleStatus = false;
    public bool canOpenByBallHit = false;

    int ballHitCount = 0;
    bool isOpen;
    bool triggered = false;

    public UnityEvent OnCageOpened;
    public UnityEvent OnCageClosed;
    public UnityEvent OnCageOneMoreHit;
    public UnityEvent OnContainerBroken;

    void Awake () {
        // Calls this component's Open directly, so only the local state and OnCageOpened are
        // updated, not the other IDoorOwner components.
        if (openOnStart) {
            Open();
        }
    }

    public void OnBallHit (Collider ball, Vector3 pos) {
		ballHitCount ++;
        if (OnCageOneMoreHit != null) {
            OnCageOneMoreHit.Invoke ();
        }

		if (ballHitCount >= ballHitThreshold) {
            if (toggleStatus) {
                triggered = true;
                if (!isOpen) {
                    OpenDoor ();
                } else {
                    CloseDoor ();
                }
            } else {
                // triggered stays set for good, so later hits only count and raise
                // OnCageOneMoreHit.
                if (!triggered) {
                    triggered = true;
                    if (!isOpen) {
                        OpenDoor ();
                    } else {
                        CloseDoor ();
                    }
                }
            }
		}
	}

    /// <summary>
    /// Flips the door regardless of the hit count or triggered.
    /// </summary>
    public void ToggleStatus () {
        if (isOpen) {
            CloseDoor();
        } else {
            OpenDoor();
        }
    }

    #region Door Interface
    public void OpenDoor()
    {
        ExecuteEvents.Execute<IDoorOwner>(gameObject, null, (x,y)=>x.Open());
    }

    public void CloseDoor()
    {
        ExecuteEvents.Execute<IDoorOwner>(gameObject, null, (x,y)=>x.Close());
    }

    public void PrepareBreakDoor()
    {
    }

    public void Open()
    {
        ballHitCount = 0;
        isOpen = true;
        if (OnCageOpened != null) {
            OnCageOpened.Invoke ();
        }
    }

    public void Close()
    {
        ballHitCount = 0;
        isOpen = false;
        if (OnCageClosed != null) {
            OnCageClosed.Invoke ();
        }
    }

    public void Break()
    {
        
    }

    public void OnDoorBroken()
    {
        
    }
    #endregion

    #region IDeath Implementation
	public void OnDeath (int deadWay = 0, bool random = true) {
	}

	/// <summary>
	/// The container-broken event is raised on disappearance; OnDeath does nothing.
	/// </summary>
	public void OnDisappear () {
        OnContainerBroken.Invoke ();
	}
    #endregion
}
