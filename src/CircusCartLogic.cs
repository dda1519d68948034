/*
 * Cage cart that opens after enough ball hits, pushes its contents out and swaps pinball
 * placeholders for live pinball clones. It closes again once such a clone has gone inactive.
 * OpenDoor and CloseDoor broadcast through ExecuteEvents to every IDoorOwner component on this
 * object, which reaches this class's own Open and Close as well as any animation logic beside it.
 * CircusCartContentLogic fills circusCartContents and pinballObjects, ejectContents reads them,
 * and checkPinballObjects watches the spawned clones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CircusCartLogic : MonoBehaviour, IDoorOwner, IBallHit, IDeath {
    public bool openOnStart;
    [Tooltip("If the door open status is toggleed repeatedly, or just once")]
    public bool toggleStatus; 
    public bool canOpenByBallHit;
    /// <summary>
    /// Open and Close reset this to 0, so each state change needs ballHitThreshold fresh hits.
    /// </summary>
    private int ballHitCount;
    public int ballHitThreshold = 5;
    private bool isOpen;
    /// <summary>
    /// In one-shot mode this blocks further state changes until checkPinballObjects clears it.
    /// </summary>
    private bool triggered;

    public bool IsOpen { get { return isOpen; } }

    public Collider doorCollider; //the actual cage

    [Header("Push")]
    public Transform pushDirectionAndSpawnLocation; //Will be the direction item push towards
    public float pushForce;
    public float pushTime;
    public Transform pusherTransform;
    public Transform pusherStart;
    public Transform pusherEnd;

    private void Awake() {
        if(doorCollider == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
            Debug.LogError("Door Collider is not assigned");
        }
        if (openOnStart) {
            Open();
        }
    }

    /** When the door is open, everything needs to be ejected. */
    public IEnumerator ejectContents() {
        // Each active placeholder is hidden and replaced by a clone of the main ball at the spawn
        // point, which the placeholder records through setPinball.
        foreach (CircusCartPinballObject pinballObject in pinballObjects) {
            if (pinballObject.gameObject.activeSelf) {
                var pinball = SingleInstance<BattleController>.Instance.MainBall.CloneBall(true, true);
                pinball.gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                pinball.transform.position = pushDirectionAndSpawnLocation.position;
                pinballObject.setPinball(pinball.gameObject);
                pinballObject.gameObject.SetActive(false); 
            }
        }
        pusherTransform.gameObject.SetActive(true);
        var time = 0f;
        while(time < pushTime) {
            // The pusher slides from start to end over pushTime seconds. With a pushTime of 0 or
            // less the loop is skipped and the pusher jumps straight to the end.
            pusherTransform.position = Vector3.Lerp(pusherStart.position, pusherEnd.position, time / pushTime);
            time += Time.deltaTime;
            // Every frame, each active item gets an impulse along the cart-to-spawn-point vector
            // times pushForce. That vector is not normalized, so a spawn point 2 units away with
            // pushForce 3 gives impulses of magnitude 6.
            foreach (Rigidbody item in circusCartContents) {
                if (item != null && item.gameObject.activeSelf)
                    item.AddForce((pushDirectionAndSpawnLocation.position - transform.position) * pushForce, ForceMode.Impulse);
            }
            yield return null;
        }
        pusherTransform.position = pusherEnd.position;
        if(circusCartContents.Count > 0) {
            // Anything still tracked after the push is teleported to the spawn point.
            foreach (Rigidbody item in circusCartContents) {
                if (item != null)
                    item.transform.position = pushDirectionAndSpawnLocation.position;
            }
        }
        if (pinballObjects.Count > 0) {
            StartCoroutine(checkPinballObjects());
        }
    }

    public IEnumerator checkPinballObjects() {
        // Polls every 5 seconds while the cart is open. Once a clone has been deactivated, its
        // placeholder returns, the door closes and one-shot mode is re-armed. Closing clears
        // isOpen, which ends the loop.
        while (isOpen) {
            yield return new WaitForSeconds(5f);
            foreach (CircusCartPinballObject pinballObject in pinballObjects) {
                if (pinballObject.associatedPinball != null && !pinballObject.associatedPinball.activeSelf) {
                    pinballObject.gameObject.SetActive(true);
                    CloseDoor();
                    triggered = false;
                }
            }
        }
    }

    public void OnBallHit(Collider ball, Vector3 pos) {
        ballHitCount++;
        if(OnCageOneMoreHit != null) {
            OnCageOneMoreHit.Invoke();
        }
        // With a threshold of 5, hits 1 to 4 only fire OnCageOneMoreHit, and hit 5 switches the
        // door, after which Open or Close resets the count. In toggle mode this repeats every 5
        // hits; otherwise only the first crossing acts until triggered is cleared.
        if (ballHitCount >= ballHitThreshold) {
            if (toggleStatus) {
                triggered = true;
                if (!isOpen) {
                    
                    OpenDoor();
                } else {
                    CloseDoor();
                }
            } else {
                if (!triggered) {
                    triggered = true;
                    if (!isOpen) {
                        OpenDoor();
                    } else {
                        CloseDoor();
                    }
                }
            }
        }
    }


    public void ToggleStatus() {
        if (isOpen) { CloseDoor(); } else { OpenDoor(); }
    }
    public void OpenDoor() {
        ExecuteEvents.Execute<IDoorOwner>(gameObject, null, (x, y) => x.Open());
    }
    public void CloseDoor() {
        ExecuteEvents.Execute<IDoorOwner>(gameObject, null, (x, y) => x.Close());
    }
    public void PrepareBreakDoor() {
    }

    /** A list of all assets that is within the Cages bounding box */
    [HideInInspector]
    public List<Rigidbody> circusCartContents;
    [HideInInspector]
    public List<CircusCartPinballObject> pinballObjects;
    public UnityEvent OnCageOpened;
    public UnityEvent OnCageClosed;
    public UnityEvent OnCageOneMoreHit;
    public UnityEvent OnContainerBroken;

    public void Open() {
        ballHitCount = 0;
        isOpen = true;
        // The cage collider stays off while the cart is open, and Close turns it back on.
        doorCollider.enabled = false;
        StartCoroutine(ejectContents());
        if (OnCageOpened != null) {
            OnCageOpened.Invoke();
        }
    }

    public void Close() {
        ballHitCount = 0;
        isOpen = false;
        doorCollider.enabled = true;
        if (OnCageClosed != null) {
            OnCageClosed.Invoke();
        }
    }

    public void Break() {
       
    }

    public void OnDoorBroken() {
        
    }

    public void OnDeath(int deadWay = 0, bool random = true) {
        
    }

    public void OnDisappear() {
        OnContainerBroken.Invoke();
    } 
}
