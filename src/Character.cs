/*
 * Abstract base for characters: holds name, element, star rating, prefab, the scene object with
 * its IHealth, and a map of attributes looked up by enum. Subclasses supply tier handling and can
 * override data loading, prefab and icon. The static HighLevelAttributeTo methods turn one raw
 * stat value into gameplay numbers such as health, defense and crit values, using caps and
 * piecewise curves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class Character : IEvolvable
{
    protected string name;
    protected ElementType element;
    protected ElementType baseElement;
    protected GameObject prefab;
    protected int star = 1;
    protected GameObject gameObject;
    protected IHealth m_Health;
    protected Dictionary<CharacterAttributeName, CustomAttribute> attributeMap;

    public virtual GameObject GetPrefab()
    {
        return prefab;
    }

    /// <summary>
    /// True for Zombie instances, including subclasses of Zombie.
    /// </summary>
    public bool IsZombie
    {
        get
        {
            return this is Zombie;
        }
    }

    public string Name
    {
        get 
        { 
            return name; 
        }
        set
        {
            name = value;
        }
    }

    public ElementType Element
    {
        get
        {
            return element;
        }
        set
        {
            element = value;
        }
    }

    public ElementType BaseElement
    {
        get
        {
            return baseElement;
        }
    }

    public abstract void SetTier(int _tier);

    public abstract int Tier
    {
        get;
    }

    public abstract int MaxTier
    {
        get;
        set;
    }

    public virtual Sprite Icon
    {
        get
        {
            return null;
        }
    }

    public int Star
    {
        get
        {
            return star;
        }
        set
        {
            star = value;
        }
    }
    

    protected Character()
    {
    }

    public Dictionary<CharacterAttributeName, CustomAttribute> AttributeMap
    {
        get
        {
            return attributeMap;
        }
    }

    public static int AttributeCount
    {
        get
        {
            // Counts the CharacterAttributeName names once and caches the result in
            // attributeCount, with -1 marking it as not yet computed.
            if (attributeCount == -1)
            {
                attributeCount = Enum.GetNames(typeof(CharacterAttributeName)).Length;
            }
            return attributeCount;
        }
    }

    /// <summary>
    /// AttackInterval is treated as attacks per second, so a value of 2 gives 0.5 s. If that attribute
    /// is missing, GetAttribute returns null and this throws.
    /// </summary>
    public float AttackAnimationTime
    {
        get
        {
            return 1 / GetAttribute(CharacterAttributeName.AttackInterval).CurrentValue;
        }
    }

    public ElementType GetElementType()
    {
        return element;
    }

    public GameObject MyGameObject
    {
        get
        {
            return gameObject;
        }
        set
        {
            gameObject = value;
            // Setting the object also refreshes the cached IHealth from it, or clears it for null,
            // so MyHealth follows MyGameObject.
            if(gameObject != null)
            {
                m_Health = gameObject.GetComponent<IHealth>();
            } else
            {
                m_Health = null;
            }
        }
    }

    public IHealth MyHealth
    {
        get
        {
            return m_Health;
        }
    }

    public virtual CustomAttribute GetAttribute(int id)
    {
        CharacterAttributeName name = (CharacterAttributeName)id;
        CustomAttribute attribute = null;
        // Returns null when the id has no entry; attributeMap is read directly, so it must already
        // be set.
        attributeMap.TryGetValue(name, out attribute);

        return attribute;
    }

    public CustomAttribute GetAttribute(CharacterAttributeName name)
    {
        return GetAttribute((int)name);
    }

    public void ClearAttributeModifier()
    {
        // Clears the modifiers on each attribute but keeps the entries themselves.
        foreach (var entry in attributeMap)
        {
            entry.Value.ClearModifier();
        }
    }

    public virtual void LoadData(CharacterData _data)
    {
    }

    public static float HighLevelAttributeToHealth(float value)
    {
        // Tiers stack: each threshold passed adds its own slope on top of the base 4 per point, so
        // a point is worth 4 up to 100, 5 to 200, 7 to 300, 10 to 400, 13 to 500, 18 to 600 and 23
        // beyond; 250 gives 1000 + 100 + 150 = 1250.
        float result = 0;
        result += value * 4; // from 1 to 100
        if(value > 600)
        {
            result += (value - 600) * 5;
        }
        if(value > 500)
        {
            result += (value - 500) * 5; // // from 501 to 600
        }
        if (value > 400)
        {
            result += (value - 400) * 3; // from 401 to 500
        }
        if (value > 300)
        {
            result += (value - 300) * 3; // from 301 to 400
        }
        if (value > 200)
        {
            result += (value - 200) * 2;// from 201 to 300
        }
        if (value > 100)
        {
            result += value - 100;// from 101 to 200
        }
        return result;
    }

    public static float HighLevelAttributeToAttack(float value)
    {
        float result = value;
        return result;
    }

    public static float HighLevelAttributeToDefense(float value)
    {
        // Rounds value/30 to an integer and caps it at 16: 100 gives 3, and 480 or more gives 16.
        float result = Mathf.RoundToInt(value / 30);
        result = Mathf.Min(result, 16);
        return result;
    }

    public static float HighLevelAttributeToElementAttack(float value)
    {
        float result = value;
        return result;
    }

    public static float HighLevelAttributeToCritChance(float value)
    {
        float result = 0;
        // The log curve applies above 265 and starts near 0.705 at 266. The rational curve below
        // gives about 0.29 at 100 and 0.70 at 265. The result is capped at 0.75, reached near 587,
        // and negative input gives 0.
        if(value > 265)
        {
            result = 0.13f * Mathf.Log10(value * 1000);
        } else
        {
            result = Mathf.Max(0.3f * value / (100 + 0.05f * value), 0);
        }
        result = Mathf.Min(0.75f, result);
        return result;
    }

    public static float HighLevelAttributeToCritDamage(float value)
    {
        float result = 0;
        // Linear up to 280 (1 + value/50, so 280 gives 6.6), logarithmic above (281 gives about
        // 6.61), capped at 7 from roughly 668; there is no lower bound, so negative input gives
        // less than 1.
        if (value > 280)
        {
            result = 1 + 1.03f * Mathf.Log10(value * 1000);
        }
        else
        {
            result = 1 + value / 50;
        }
        result = Mathf.Min(7.0f, result);
        return result;
    }

    public static float HighLevelAttributeToEnergyRefillSpeed(float value)
    {
        // Two rational curves meet near 40 (about 0.83 just below, 0.87 at 40); 0 gives about 0.64
        // and the 1.35 cap is reached around 84.
        if (value < 40)
        {
            return Mathf.Clamp((1.50f * value + 90f) / (value + 140), 0, 1.35f);
        }
        else
        {
            return Mathf.Clamp((3f * value + 10) / (value + 110f), 0, 1.35f);
        }
    }

    public static float HighLevelAttributeToSkillCooldown(float value)
    {
        // Zero up to 30, then one per 5 points: 80 gives 10.
        return Mathf.Max(0, value / 5 - 6);
    }

    public static int attributeCount = -1;
}
