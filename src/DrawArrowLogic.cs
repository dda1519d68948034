using UnityEngine;

/// <summary>
/// Draws an arrow with gizmos: a line from pos along direction with a two-stroke head.
/// </summary>
public static class DrawArrowLogic
{
    public static void ForGizmo(Vector3 pos, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20f)
    {
        if (direction == Vector3.zero)
        {
            return;
        }
        Vector3 tip = pos + direction;
        Gizmos.DrawLine(pos, tip);
        Vector3 right = Quaternion.LookRotation(direction) * Quaternion.Euler(0f, 180f + arrowHeadAngle, 0f) * Vector3.forward;
        Vector3 left = Quaternion.LookRotation(direction) * Quaternion.Euler(0f, 180f - arrowHeadAngle, 0f) * Vector3.forward;
        Gizmos.DrawLine(tip, tip + right * arrowHeadLength);
        Gizmos.DrawLine(tip, tip + left * arrowHeadLength);
    }
}
