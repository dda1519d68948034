/// <summary>
/// One change to a CustomAttribute. Kept by reference, so the owner can change value later and
/// remove the same instance again. Modifiers apply in ascending level, then in the order added.
/// </summary>
public class AttributeModifier
{
    public float value;
    public AttributeModifierAlgorithmType algorithmType;
    public int level;

    public AttributeModifier(float _value, AttributeModifierAlgorithmType _algorithmType)
    {
        value = _value;
        algorithmType = _algorithmType;
    }

    public void SetValue(float _value)
    {
        value = _value;
    }

    /// <summary>
    /// The owner's own modifier with global's current value, made once so an owner that applies
    /// it again (a pooled zombie activated again) keeps a single copy and global stays as it is.
    /// </summary>
    public static AttributeModifier OwnCopy(ref AttributeModifier own, AttributeModifier global)
    {
        if (own == null)
        {
            own = new AttributeModifier(global.value, global.algorithmType) { level = global.level };
        }
        own.value = global.value;
        return own;
    }

    /// <summary>
    /// Applies this modifier to source through StaticAttributeModifier; None leaves it unchanged.
    /// </summary>
    public float Apply(float source)
    {
        switch (algorithmType)
        {
            case AttributeModifierAlgorithmType.LinearMultiplication:
                return StaticAttributeModifier.LinearMultiplicationMultiplier(source, value);
            case AttributeModifierAlgorithmType.Addition:
                return StaticAttributeModifier.AdditionMultiplier(source, value);
            case AttributeModifierAlgorithmType.Equal:
                return StaticAttributeModifier.FixedValueMultiplier(source, value);
            default:
                return StaticAttributeModifier.NoChangeMultiplier(source, value);
        }
    }
}
