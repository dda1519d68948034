using System;
using UnityEngine;

/// <summary>
/// Rim light of a colour change: when changeRim is set, the tinted materials get rimColor and
/// rimPower.
/// </summary>
[Serializable]
public struct RimProperty
{
    public bool changeRim;
    public Color rimColor;
    public float rimPower;

    public RimProperty(bool _changeRim, Color _rimColor, float _rimPower)
    {
        changeRim = _changeRim;
        rimColor = _rimColor;
        rimPower = _rimPower;
    }
}
