using UnityEngine;

/// <summary>
/// Game-wide configuration that the scenes share, set up once at start: the lighting presets, from
/// the "lighting" file where the start loaded one.
/// </summary>
public class GlobalConfiguration : Singleton<GlobalConfiguration>
{
    protected GlobalConfiguration() { }

    public LightingPresetPool lightingPresetPool;

    public void Init()
    {
        if (lightingPresetPool == null)
        {
            lightingPresetPool = new LightingPresetPool();
        }
        string file = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("lighting");
        if (!string.IsNullOrEmpty(file))
        {
            JsonIO.DeserializationAndOverride(lightingPresetPool, file);
        }
    }
}
