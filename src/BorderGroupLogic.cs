/*
 * Builds a closed polygon from BorderAnchorPoint children, held both in the points list and as a
 * chain linked through next from head to last. AddPoint, InsertPoint and DeletePoint update the
 * list and the chain together. BuildAllBorder then creates a border prefab for each linked point,
 * and ShowBorder, HideBorder and UpdateBorder act on those borders. IsWithinBorder projects an
 * object onto the x-z plane and tests it against the polygon in list order. Init has to run before
 * AddPoint when points is still null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BorderGroupLogic : MonoBehaviour
{
    public enum Type
    {
        ball,
        zombie,
        BallifyBorder
    }

    public Type type;

    public List<BorderAnchorPoint> points;

    public BorderAnchorPoint head;

    public BorderAnchorPoint last;

    public bool Empty
    {
        get
        {
            return points.Count == 0;
        }
    }

    private void Awake()
    {
        // Any border that already exists is forced to a y scale of 40 and a local y of 10.
        foreach (BorderAnchorPoint b in points)
        {
            if (b.border != null)
            {
                Vector3 localScale = b.border.transform.localScale;
                localScale.y = 40f;
                b.border.transform.localScale = localScale;
                Vector3 localPosition = b.border.transform.localPosition;
                localPosition.y = 10f;
                b.border.transform.localPosition = localPosition;
            }
        }
    }

    public void Init()
    {
        if (points == null)
        {
            points = new List<BorderAnchorPoint>();
        }
    }

    public void ResetBorders()
    {
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.EDITOR, DebugLogUtility.Degree.LOW))
        {
            UnityEngine.Debug.Log("reset borders ");
        }
        this.ClearPoints();
        this.Init();
        // The six points trace a U: down the left side at x -7 from z -3 to -28, across the
        // bottom, and up the right side at x 7. No border closes the top, but IsPointInPolygon
        // still wraps from the last point back to the first.
        BorderAnchorPoint p0 = this.AddPoint(new Vector3(-7f, 0f, -3f));
        BorderAnchorPoint p1 = this.AddPoint(new Vector3(-7f, 0f, -28f));
        BorderAnchorPoint p2 = this.AddPoint(new Vector3(-2.8f, 0f, -28f));
        BorderAnchorPoint p3 = this.AddPoint(new Vector3(2.8f, 0f, -28f));
        BorderAnchorPoint p4 = this.AddPoint(new Vector3(7f, 0f, -28f));
        BorderAnchorPoint p5 = this.AddPoint(new Vector3(7f, 0f, -3f));
    }

    private BorderAnchorPoint CreatePoint(Vector3 position)
    {
        // The name suffix is the current point count, which is the index the point gets when
        // appended.
        BorderAnchorPoint borderAnchorPoint = new GameObject("border anchor point " + this.points.Count, new System.Type[]
		{
			typeof(BorderAnchorPoint)
		}).GetComponent<BorderAnchorPoint>();
        borderAnchorPoint.transform.position = position;
        borderAnchorPoint.transform.SetParent(base.transform);
        borderAnchorPoint.connectToNext = true;
        return borderAnchorPoint;
    }

    public BorderAnchorPoint AddPoint(Vector3 position)
    {
        BorderAnchorPoint borderAnchorPoint = this.CreatePoint(position);
        // The new point is linked after the current tail; the very first point becomes both head
        // and last.
        if (this.last != null)
        {
            this.last.next = borderAnchorPoint;
            this.last = borderAnchorPoint;
        }
        else
        {
            this.head = borderAnchorPoint;
            this.last = borderAnchorPoint;
        }
        this.points.Add(borderAnchorPoint);
        return borderAnchorPoint;
    }

    public BorderAnchorPoint InsertPoint(BorderAnchorPoint point)
    {
        // A point with no next has no segment to split, so nothing is inserted.
        if (point.next == null)
        {
            return null;
        }
        int pointIndex = this.points.IndexOf(point);
        // The new point goes at the middle of the segment, for example (-7,0,-15.5) between
        // (-7,0,-3) and (-7,0,-28).
        Vector3 position = (point.next.transform.position + point.transform.position) * 0.5f;
        BorderAnchorPoint borderAnchorPoint = this.CreatePoint(position);
        borderAnchorPoint.next = point.next;
        point.next = borderAnchorPoint;
        // The new point is placed right after point in the list so that list order matches chain
        // order; last is unchanged because point.next was not null.
        this.points.Insert(pointIndex + 1, borderAnchorPoint);
        return borderAnchorPoint;
    }

    public void DeletePoint(BorderAnchorPoint point)
    {
        if (point == this.head)
        {
            this.head = point.next;
        }
        if (point == this.last)
        {
            // last is recomputed by walking from head while the link to the old last still exists;
            // deleting the only point leaves both head and last null.
            this.last = this.GetOnePointBeforeLast();
        }
        // Every point linking to the deleted one is relinked to its successor.
        for (int i = 0; i < this.points.Count; i++)
        {
            BorderAnchorPoint borderAnchorPoint = this.points[i];
            if (borderAnchorPoint.next == point)
            {
                borderAnchorPoint.next = point.next;
            }
        }
        this.points.Remove(point);
        // DestroyImmediate removes the object within this call.
        UnityEngine.Object.DestroyImmediate(point.gameObject);
    }

    public void ConnectPoint(BorderAnchorPoint start, BorderAnchorPoint end)
    {
        start.next = end;
    }

    public void ClearPoints()
    {
        if (this.points != null)
        {
            for (int i = 0; i < this.points.Count; i++)
            {
                // Points are destroyed before the list is cleared, because the list is the only
                // handle on them here.
                UnityEngine.Object.DestroyImmediate(this.points[i].gameObject);
            }
            this.head = null;
            this.last = null;
            this.points.Clear();
        }
    }

    public void BuildAllBorder(GameObject prefab)
    {
        if (this.points != null)
        {
            for (int i = 0; i < this.points.Count; i++)
            {
                BorderAnchorPoint borderAnchorPoint = this.points[i];
                // Points with connectToNext off or with no next get no border, so the six points
                // from ResetBorders yield five borders.
                if (borderAnchorPoint.connectToNext && borderAnchorPoint.next != null)
                {
                    GameObject instance = UnityEngine.Object.Instantiate<GameObject>(prefab);
                    borderAnchorPoint.AddBorder(instance);
                }
            }
        }
    }

    public void UpdateBorder()
    {
        foreach (BorderAnchorPoint b in points)
        {
            // Each point then realigns its border every frame in its own Update until
            // StopUpdateBorder is called.
            b.updateBorder = true;
        }
    }
    public void StopUpdateBorder()
    {
        foreach (BorderAnchorPoint b in points)
        {
            b.updateBorder = false;
        }
    }

    public void ClearBorders()
    {
        if (this.points != null)
        {
            foreach (BorderAnchorPoint borderAnchorPoint in this.points)
            {
                borderAnchorPoint.ClearBorder();
            }
        }
    }

    /// <summary>
    /// Skips points without a border; every border is assumed to have an AutoDisableMeshRenderer.
    /// The last point usually has none.
    /// </summary>
    public void ShowBorder()
    {
        foreach (BorderAnchorPoint b in points)
        {
            if (b.border == null)
            {
                continue;
            }
            b.border.GetComponent<AutoDisableMeshRenderer>().Show();
        }
    }

    public void HideBorder()
    {
        // Mirrors ShowBorder: points without a border are skipped.
        foreach (BorderAnchorPoint b in points)
        {
            if (b.border == null)
            {
                continue;
            }
            b.border.GetComponent<AutoDisableMeshRenderer>().Hide();
        }
    }

    public BorderAnchorPoint GetOnePointBeforeTarget(BorderAnchorPoint point)
    {
        int index = this.points.IndexOf(point);
        // The lookup uses list order, not the chain, and gives null for the first point or for a
        // point not in the list, where IndexOf returns -1.
        if (index <= 0)
        {
            return null;
        }
        return this.points[index - 1];
    }

    public BorderAnchorPoint GetOnePointBeforeLast()
    {
        if (this.head == null || this.last == null || this.head == this.last)
        {
            return null;
        }
        BorderAnchorPoint borderAnchorPoint = this.head;
        // The walk stops at the node whose next is last; if the chain ends first, that end node is
        // returned.
        while (borderAnchorPoint.next != null && borderAnchorPoint.next != this.last)
        {
            borderAnchorPoint = borderAnchorPoint.next;
        }
        return borderAnchorPoint;
    }

    private BorderAnchorPoint GetClosetPoint(Vector2 position)
    {
        if (this.points.Count == 0)
        {
            return null;
        }
        // The search starts from 9999, so if every point is farther away than that, index 0 is
        // returned. transform.position converts to a Vector2 by dropping z, so the distance uses x
        // and y.
        float closestDistance = 9999f;
        int index = 0;
        for (int i = 0; i < this.points.Count; i++)
        {
            BorderAnchorPoint borderAnchorPoint = this.points[i];
            float distance = Vector2.Distance(position, borderAnchorPoint.transform.position);
            if (distance < closestDistance)
            {
                index = i;
                closestDistance = distance;
            }
        }
        return this.points[index];
    }

    public bool IsWithinBorder(GameObject other)
    {
        // World x and z serve as the 2D coordinates.
        Vector2 point = new Vector2(other.transform.position.x, other.transform.position.z);
        return this.IsPointInPolygon(point);
    }

    public bool IsPointInPolygon(Vector2 point)
    {
        int count = this.points.Count;
        int index = 0;
        bool isInside = false;
        float pointX = point.x;
        float pointY = point.y;
        float previousX;
        float previousY;
        float currentX;
        float currentY;
        // This is an even-odd ray cast. The previous vertex starts as the last point so that the
        // closing edge from last to first is tested too. points must not be empty.
        Vector2 lastPoint = new Vector2(this.points[count - 1].transform.position.x, this.points[count - 1].transform.position.z);
        currentX = lastPoint.x;
        currentY = lastPoint.y;
        while (index < count)
        {
            previousX = currentX;
            previousY = currentY;
            Vector2 currentPoint = new Vector2(this.points[index].transform.position.x, this.points[index].transform.position.z);
            currentX = currentPoint.x;
            currentY = currentPoint.y;
            // The flag toggles when an edge straddles pointY and crosses it to the right of
            // pointX; the division only runs when the edge straddles, so previousY never equals
            // currentY there. With the ResetBorders U and point (0,-10), only the right edge at x
            // 7 counts, so the result is inside.
            isInside ^= (currentY > pointY ^ previousY > pointY && pointX - currentX < (pointY - currentY) * (previousX - currentX) / (previousY - currentY));
            index++;
        }
        return isInside;
    }
}
