/*
 * Ties an object to a stage grid point by switching that point between empty and occupied.
 * HasValidCoordinates picks the first free, unlocked point from a list and remembers it, and
 * Occupy then marks it taken. Disabling the object frees its point.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageCoordinateOccupier : MonoBehaviour
{
    public StageModeMask stageModeMask;
    public int width = 1;
    public int height = 1;

    [HideInInspector]
    public StageCoordinatePoint coordinatePoint;

    void OnDisable()
    {
        Lose();
    }

    /// <summary>
    /// This only records the choice; the point stays empty until Occupy() is called.
    /// </summary>
    public bool HasValidCoordinates(List<StageCoordinatePoint> points)
    {
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].currentState == StageCoordinatePoint.State.empty && points[i].isUnlocked)
            {
                coordinatePoint = points[i];
                return true;
            }
        }
        return false;
    }

    public void Occupy(StageCoordinatePoint point)
    {
        if (point != null)
        {
            coordinatePoint = point;
            point.currentState = StageCoordinatePoint.State.occupied;
        }
    }

    /// <summary>
    /// Frees the given point but leaves the stored coordinatePoint as it is.
    /// </summary>
    public void Lose(StageCoordinatePoint point)
    {
        if (point != null)
        {
            point.currentState = StageCoordinatePoint.State.empty;
        }
    }

    public void Occupy()
    {
        if (coordinatePoint != null)
        {
            coordinatePoint.currentState = StageCoordinatePoint.State.occupied;
        }
    }

    public void Lose()
    {
        if (coordinatePoint != null)
        {
            coordinatePoint.currentState = StageCoordinatePoint.State.empty;
            // Clearing the reference makes a second Lose call do nothing.
            coordinatePoint = null;
        }
    }
}
