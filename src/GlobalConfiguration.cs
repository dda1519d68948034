using UnityEngine;

/// <summary>
/// Game-wide configuration that the scenes share, set up once at start: the lighting presets.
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
    }
}
