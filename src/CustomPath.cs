/*
 * Defines a waypoint path from this object's child transforms, in hierarchy order, and lets a
 * mover step through them by index. Callers keep their own index and pass it by ref to
 * GetNextPoint, which advances it, wraps it to 0 when looping, or raises OnDestinationReached at
 * the end. In the editor it draws the path's segments and optional reach-radius spheres.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CustomPath : MonoBehaviour
{
    public List<Transform> poinList;
    public System.Action OnDestinationReached;

    public bool disableAttack = true;

    public bool doOverrideReachPathPointDistance = false;
    public float overrideReachPathPointDistance = 0.5f;
    public float overrideReachFinalPathPointDistance = 0.5f;

    private void Start()
    {
        // Start replaces any list set in the inspector with the children, so points are valid only
        // from Start on, and children added later are not picked up.
        poinList = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            poinList.Add(transform.GetChild(i));
        }
    }

    public Transform LastPoint
    {
        get
        {
            // Throws on an empty list.
            return poinList[poinList.Count - 1];
        }
    }

    public Transform GetCurrentPoint(int currentPointID)
    {
        if (currentPointID < poinList.Count)
        {
            return poinList[currentPointID];
        }
        return null;
    }

    public Transform GetNextPoint(ref int currentPointID, bool loop = false)
    {
        if (currentPointID + 1 < poinList.Count)
        {
            currentPointID = currentPointID + 1;
            return poinList[currentPointID];
        }
        else
        {
            // At the end without looping, the index stays put and null is returned: with 3 points
            // and index 2, looping gives index 0; otherwise the callback fires and null comes
            // back.
            if (loop)
            {
                currentPointID = 0;
                return poinList[currentPointID];
            }
            else if (OnDestinationReached != null)
            {
                OnDestinationReached();
            }
        }
        return null;
    }

    public bool IsLastPoint(int currentPointID)
    {
        return currentPointID == (poinList.Count - 1);
    }

    private static Color reachPointColor = new Color(1f, 1f, 1f, 0.5f);

    void OnDrawGizmos()
    {
        if (poinList == null)
        {
            return;
        }

        for (int i = 0; i < poinList.Count; i++)
        {
            if (i + 1 < poinList.Count)
            {
                if (poinList[i] == null || poinList[i + 1] == null)
                {
                    // Drawing stops at the first missing point, so later segments and spheres are
                    // skipped.
                    return;
                }

                Gizmos.DrawLine(poinList[i].position, poinList[i + 1].position);
            }

            if (doOverrideReachPathPointDistance)
            {
                if (i == poinList.Count - 1)
                {
                    Gizmos.DrawWireSphere(poinList[i].transform.position, overrideReachFinalPathPointDistance);
                }
                else
                {
                    Gizmos.DrawWireSphere(poinList[i].transform.position, overrideReachPathPointDistance);
                }
            }
        }
    }
}
