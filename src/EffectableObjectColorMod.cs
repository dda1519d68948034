using System;
using UnityEngine;

/// <summary>
/// A named colour change pushed onto an EffectableObject. Each channel (main, additive, rim,
/// grayscale) applies only when its flag is set; a higher priority wins.
/// </summary>
[Serializable]
public struct EffectableObjectColorMod
{
    public string name;
    public int priority;
    public bool changeMain;
    public Color main;
    public bool changeAdditive;
    public Color additive;
    public RimProperty rim;
    public bool grayScale;

    public EffectableObjectColorMod(string _name, bool _changeMain, Color _main, bool _changeAdditive, Color _additive)
    {
        name = _name;
        priority = 0;
        changeMain = _changeMain;
        main = _main;
        changeAdditive = _changeAdditive;
        additive = _additive;
        rim = default(RimProperty);
        grayScale = false;
    }
}
