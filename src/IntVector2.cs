using System;
using UnityEngine;

/// <summary>
/// A whole-number grid coordinate (x, z) of a stage area.
/// </summary>
[Serializable]
public struct IntVector2
{
    public int x;
    public int z;

    public IntVector2(int _x, int _z)
    {
        x = _x;
        z = _z;
    }

    /// <summary>
    /// A position's x and z, rounded to whole numbers.
    /// </summary>
    public IntVector2(Vector3 position) : this(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z))
    {
    }

    public static IntVector2 operator +(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x + b.x, a.z + b.z);
    }

    /// <summary>
    /// As a point on the ground plane (y = 0).
    /// </summary>
    public Vector3 ToVector3()
    {
        return new Vector3(x, 0f, z);
    }
}
