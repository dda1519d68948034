/*
 * Finds the point on the X-Z outline of a collider's axis-aligned bounds that lies nearest a given
 * position, with y dropped.
 */
using UnityEngine;


public static class CustomPhysics
{
    /// <summary>
    /// assume that the collider is box collider
    /// </summary>
    public static Vector3 GetClosetPointOnCollider(Collider col, Vector3 position)
    {
        Vector3 minPoint = col.bounds.min;
        minPoint.y = 0f;
        Vector3 maxPoint = col.bounds.max;
        maxPoint.y = 0f;
        Vector3 leftOrRightPoint = new Vector3(minPoint.x, 0f, maxPoint.z);
        Vector3 topOrBottomPoint = new Vector3(maxPoint.x, 0f, minPoint.z);
        Vector3 nPoint = col.transform.position;

        // Within the x range, the point snaps to the max-z or min-z edge, picked by which side of
        // the bounds center the position lies on; within the z range, it snaps to the min-x or
        // max-x edge. Bounds x 0-4, z 0-2 with position (1,0,5) give (1,0,2). Corner regions fall
        // back to ClosestPointOnBounds, which keeps y.
        if (position.x >= minPoint.x && position.x <= topOrBottomPoint.x)
        {
            // top or bottom
            if (position.z >= col.bounds.center.z)
            {
                nPoint = new Vector3(position.x, 0f, leftOrRightPoint.z);
            }
            else
            {
                nPoint = new Vector3(position.x, 0f, minPoint.z);
            }
        }
        else if (position.z >= minPoint.z && position.z <= leftOrRightPoint.z)
        {
            // leftOrRight
            if (position.x <= col.bounds.center.x)
            {
                nPoint = new Vector3(leftOrRightPoint.x, 0f, position.z);
            }
            else
            {
                nPoint = new Vector3(maxPoint.x, 0f, position.z);
            }
        }
        else
        {
            nPoint = col.ClosestPointOnBounds(position);
        }

        return nPoint;
    }
}
