using System;
using UnityEngine;

/// <summary>
/// Rim light of a colour change: when changeRim is set, the tinted materials get rimColor and
/// rimPower, the width of the rim.
/// </summary>
[Serializable]
public struct RimProperty
{
    public bool changeRim;
    public Color rimColor;
    public float rimPower;

    public RimProperty(bool _changeRim, Color _rimColor, float rimWidth)
    {
        changeRim = _changeRim;
        rimColor = _rimColor;
        rimPower = rimWidth;
    }
}
