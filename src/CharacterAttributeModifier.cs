using System;

/// <summary>
/// Inspector data for a modifier on one character attribute. Mod is built once and then reused, so
/// the same instance can be added and removed again.
/// </summary>
[Serializable]
public class CharacterAttributeModifier
{
    public CharacterAttributeName attributeName;
    public float attributeModValue;
    public AttributeModifierAlgorithmType algorithm;
    /// <summary>
    /// Seconds the modifier stays on; 0 or less keeps it.
    /// </summary>
    public float modDuration;

    private AttributeModifier mod;

    public CharacterAttributeModifier(CharacterAttributeName _attributeName, float _attributeModValue, AttributeModifierAlgorithmType _algorithm)
    {
        attributeName = _attributeName;
        attributeModValue = _attributeModValue;
        algorithm = _algorithm;
    }

    public AttributeModifier Mod
    {
        get
        {
            if (mod == null)
            {
                mod = new AttributeModifier(attributeModValue, algorithm);
            }
            return mod;
        }
    }
}
