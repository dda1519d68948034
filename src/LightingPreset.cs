using System;
using UnityEngine;

/// <summary>
/// The lighting of one moment of the day; pointLightData says whether the stage's point lights
/// (torches, tomb lights) are lit in it.
/// </summary>
[Serializable]
public class LightingPreset
{
    [Serializable]
    public class PointLightData
    {
        public bool enabled;
    }

    public DayMoment dayMoment;
    public PointLightData pointLightData = new PointLightData();
}
