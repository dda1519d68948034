/*
 * Watches the MultistageObject components under this object. Once all of them are active, it
 * toggles each target through IControlableBySwitch and raises allObjectsAreActivated. Every
 * MultistageObject reports hits through one static event, so each activator filters for its own
 * children. On completion the objects can be locked, or reset to their starting states so the
 * puzzle can be solved again. Optionally, a hit out of order against the sequence list resets the
 * objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MultistageActivator : MonoBehaviour
{
    public bool resetAllStatesWhenCompleted = false;
    public bool lockStateOfObjectsWhenCompleted = true;

    public GameObject[] targetsToActivate;

    [Header("Sequence Parameters")]
    public bool objectsMustBeHitInSequence = false;
    public bool resetObjectsIfWrongSequence = false;
    public List<MultistageObject> sequence;
    private int sequenceIndex = 0;

    private List<MultistageObject> objectList;
    private bool completedAndLocked = false;

    public static event AllObjectsAreActivated allObjectsAreActivated;

    // Start is called before the first frame update
    void Start()
    {
        // The list is collected once. GetComponentsInChildren includes components on this object
        // itself and skips inactive children, so objects enabled later are never counted.
        objectList = new List<MultistageObject>(GetComponentsInChildren<MultistageObject>());
    }

    private void OnEnable()
    {
        MultistageObject.onHit += MultiStageObjectWasHit;
    }

    private void OnDisable()
    {
        MultistageObject.onHit -= MultiStageObjectWasHit;
    }

    private void MultiStageObjectWasHit(MultistageObject mO, bool isActive)
    {
        if (objectList.Contains(mO) && !completedAndLocked)
        {
            if (checkForCompletion())
            {
                if (lockStateOfObjectsWhenCompleted)
                {
                    setAllObjectsLockedStateTo(true);
                    // When reset is also enabled, the activator stays unlocked, and the reset
                    // below restores each object's initial lockState.
                    completedAndLocked = !resetAllStatesWhenCompleted;
                }
                for (int i = 0; i < targetsToActivate.Length; i++)
                {
                    ExecuteEvents.Execute<IControlableBySwitch>(targetsToActivate[i], null, (x, y) => x.Toggle());

                }
                if (resetAllStatesWhenCompleted)
                {
                    sequenceIndex = 0;
                    resetAllObjectsState();
                }

                //All objects are activated event
                if (allObjectsAreActivated != null)
                {
                    allObjectsAreActivated(this);
                }
            }
            else
            {
                // The sequence is checked only on hits that leave the set incomplete, so the final
                // hit is never compared against the list.
                if (objectsMustBeHitInSequence)
                {
                    sequenceCheck(mO);
                }
            }
        }
    }

    void sequenceCheck(MultistageObject mO)
    {
        // Once the index passes the end, further hits are ignored until a reset; a correct hit
        // advances it, for example from 0 to 1.
        if (sequenceIndex >= 0 && sequenceIndex < sequence.Count)
        {
            if (sequence[sequenceIndex] == mO)
                sequenceIndex++;
            else if (resetObjectsIfWrongSequence)
            {

                resetAllObjectsState();
                sequenceIndex = 0;
            }
        }
    }

    bool checkForCompletion()
    {
        foreach (MultistageObject m in objectList)
        {
            if (m.isActive == false)
                return false;
        }
        return true;
    }
    void resetAllObjectsState()
    {
        foreach (MultistageObject m in objectList)
        {
            m.reset();
        }
    }
    void setAllObjectsStateTo(bool state)
    {
        foreach (MultistageObject m in objectList)
        {
            m.isActive = state;
        }
    }
    void setAllObjectsLockedStateTo(bool state)
    {
        foreach (MultistageObject m in objectList)
        {
            m.lockState = state;
        }
    }
    public delegate void AllObjectsAreActivated(MultistageActivator mA);
}
