/*
 * Lets a scene prop stand in as a zombie by holding a Zombie data instance and reporting its name,
 * tier and maximum tier. Awake caches the Collider, Rigidbody, EffectableObject, AudioSource and
 * IHealth from the same GameObject into the inherited fields. SetClassInstance then binds the
 * Zombie, points it back at this GameObject and applies the tier stored so far. Tier calls go to
 * the bound Zombie; until one is bound they are kept locally.
 */
using UnityEngine;

/// <summary>
/// Base of the enemy props that count as zombies, such as tombs and troys: the prop carries a
/// Zombie instance with its tier, and is known to the player by its zombie name.
/// </summary>
public class ZombiePropLogic : AbstractCharacterLogic, IAttributeContainerReference<Character>, IEvolvable
{
    public string zombieName;

    protected Zombie zombieInstance;
    protected IHealth characterHealth;
    protected Vector3 initScale;
    protected bool isKnownToPlayer;

    /// <summary>
    /// Holds the tier until a Zombie is bound, so a SetTier that comes before SetClassInstance
    /// still takes effect: SetTier(2) and then binding gives the Zombie tier 2.
    /// </summary>
    int tier = 1;

    public Zombie ZombieInstance
    {
        get { return zombieInstance; }
    }

    public override string CharacterName
    {
        get { return zombieName; }
    }

    protected virtual void Awake()
    {
        m_Transform = transform;
        m_Collider = GetComponent<Collider>();
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Effectable = GetComponent<EffectableObject>();
        m_Audio = GetComponent<AudioSource>();
        characterHealth = GetComponent<IHealth>();
        initScale = transform.localScale;
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void FixedUpdate()
    {
    }

    public override void EnterPhase(int phase)
    {
    }

    #region IAttributeContainerReference

    /// <summary>
    /// A null argument clears the binding; a Character that is not a Zombie makes the cast throw.
    /// </summary>
    public virtual void SetClassInstance(Character data)
    {
        zombieInstance = (Zombie)data;
        if (zombieInstance != null)
        {
            zombieInstance.MyGameObject = gameObject;
            zombieInstance.SetTier(tier);
        }
    }

    public Character GetClassInstance()
    {
        return zombieInstance;
    }

    #endregion

    #region IEvolvable

    public int Tier
    {
        get { return zombieInstance != null ? zombieInstance.Tier : tier; }
    }

    public int MaxTier
    {
        get { return zombieInstance != null ? zombieInstance.MaxTier : 3; }
        // With no Zombie bound, the value is dropped and the getter keeps answering 3.
        set
        {
            if (zombieInstance != null)
            {
                zombieInstance.MaxTier = value;
            }
        }
    }

    public virtual void SetTier(int _tier)
    {
        tier = _tier;
        if (zombieInstance != null)
        {
            zombieInstance.SetTier(_tier);
        }
    }

    #endregion
}
