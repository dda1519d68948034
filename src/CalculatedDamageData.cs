using UnityEngine;

/// <summary>
/// The outcome of one damage calculation: the total, its physical and element shares, the element
/// relation and the hit's flags. It is a value type, so each receiver works on its own copy unless
/// it is passed by ref.
/// </summary>
public struct CalculatedDamageData
{
    public int damage;
    /// <summary>
    /// The damage before crits and other bonuses.
    /// </summary>
    public int baseDamage;
    public int physicalDamage;
    public int elementDamage;
    public ElementType elementType;
    public Relation elementEffect;
    public bool isCritical;
    public bool isCounter;
    public bool isBullseye;
    /// <summary>
    /// Silent damage skips the receivers' callbacks and events.
    /// </summary>
    public bool silent;
    public GameObject source;

    public CalculatedDamageData(int _damage, Relation _elementEffect, bool _isCritical, GameObject _source = null)
    {
        damage = _damage;
        baseDamage = _damage;
        physicalDamage = _damage;
        elementDamage = 0;
        elementType = ElementType.None;
        elementEffect = _elementEffect;
        isCritical = _isCritical;
        isCounter = false;
        isBullseye = false;
        silent = false;
        source = _source;
    }

    /// <summary>
    /// No damage and no source.
    /// </summary>
    /// <summary>
    /// A computed amount is rounded to the nearest whole point.
    /// </summary>
    public CalculatedDamageData(float _damage, Relation _elementEffect, bool _isCritical, GameObject _source = null)
        : this(Mathf.RoundToInt(_damage), _elementEffect, _isCritical, _source)
    {
    }

    public static CalculatedDamageData Empty
    {
        get { return default(CalculatedDamageData); }
    }

    public static CalculatedDamageData One
    {
        get { return new CalculatedDamageData(1, Relation.none, false); }
    }

    /// <summary>
    /// Enough to kill anything, with room left so that multiplying it does not overflow an int.
    /// </summary>
    public static CalculatedDamageData Max
    {
        get { return new CalculatedDamageData(99999999, Relation.none, false); }
    }
}
