using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lighting presets by moment of the day. A moment with no preset gets one made on first ask,
/// with the point lights lit only at dusk and at night.
/// </summary>
[Serializable]
public class LightingPresetPool
{
    public static string lightingPresetsDataPath = "Assets/Resources/Data/Lighting/LightingPresets.json";

    public List<LightingPreset> presets = new List<LightingPreset>();

    public LightingPreset GetLightingPreset(DayMoment moment)
    {
        LightingPreset preset = presets.Find(x => x != null && x.dayMoment == moment);
        if (preset == null)
        {
            preset = new LightingPreset();
            preset.dayMoment = moment;
            preset.pointLightData.enabled = GlobalDayTimeController.DoesDayMomentSupportLight(moment);
            presets.Add(preset);
        }
        return preset;
    }
}
