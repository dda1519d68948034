using UnityEngine;

/// <summary>
/// The physical size of an object, read from its collider's world bounds (or its scale when it has
/// no collider): the size, the top point and an approximate radius on the ground plane.
/// </summary>
public static class ObjectPhysicScale
{
    public static Vector3 GetGameObjectPhysicScale(GameObject target)
    {
        Collider collider = target.GetComponent<Collider>();
        return collider != null ? collider.bounds.size : target.transform.lossyScale;
    }

    /// <summary>
    /// The top centre of the object in world space.
    /// </summary>
    public static Vector3 GetGameObjectPhysicTop(this GameObject target)
    {
        return target.transform.position + GetGameObjectRelateivePhysicTop(target);
    }

    /// <summary>
    /// The top centre of the object relative to its position.
    /// </summary>
    public static Vector3 GetGameObjectRelateivePhysicTop(GameObject target)
    {
        Collider collider = target.GetComponent<Collider>();
        if (collider == null)
        {
            return Vector3.up * target.transform.lossyScale.y;
        }
        Bounds bounds = collider.bounds;
        return new Vector3(bounds.center.x, bounds.max.y, bounds.center.z) - target.transform.position;
    }

    /// <summary>
    /// Half the larger horizontal size of the object.
    /// </summary>
    public static float GetApproximateRadius(GameObject target)
    {
        Vector3 size = GetGameObjectPhysicScale(target);
        return Mathf.Max(size.x, size.z) * 0.5f;
    }
}
