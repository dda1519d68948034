using UnityEngine;

/// <summary>
/// Points on Bezier curves: quadratic through one control point, cubic through two; t runs from 0
/// at the start to 1 at the end.
/// </summary>
public static class BezierCurve
{
    public static Vector3 GetPoint(Vector3 start, Vector3 control, Vector3 end, float t)
    {
        float u = 1f - t;
        return u * u * start + 2f * u * t * control + t * t * end;
    }

    public static Vector3 GetPointCubic(Vector3 start, Vector3 control1, Vector3 control2, Vector3 end, float t)
    {
        float u = 1f - t;
        return u * u * u * start + 3f * u * u * t * control1 + 3f * u * t * t * control2 + t * t * t * end;
    }
}
