/*
 * A pooled shot's life runs from enable to death. Awake caches the collider and rigidbody once.
 * OnEnable resets the flags, so each reuse starts fresh. A hit reported by a sub trigger or by a
 * physical collision leads to the same OnDeath. OnDeath shows the hit effect and hands the object
 * back to the battle pool.
 */
using UnityEngine;

/// <summary>
/// A shot moved by its rigidbody instead of a path. A blockable shot dies when it touches a
/// blockable layer; subclasses decide what its death does.
/// </summary>
public class RigidbodyAmmo : MonoBehaviour, IHasOwner<Character>, IDeath, ISubTriggerOwner
{
    public LayerMask damagableLayer;
    public DamageCalculator.Param damageParam;
    public GameObject hitFX;
    public bool isBlockable;
    public LayerMask blockableLayer;
    public BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;
    /// <summary>
    /// Extra height kept above the ground once the shot has landed.
    /// </summary>
    public float additioanlHeightToGround;

    protected Character owner;
    protected bool isActive;
    protected bool onGround;
    protected Collider m_Collider;
    protected Rigidbody m_Rigidbody;

    protected virtual void Awake()
    {
        m_Collider = GetComponent<Collider>();
        m_Rigidbody = GetComponent<Rigidbody>();
    }

    protected virtual void OnEnable()
    {
        // Needed because the object comes back from the pool: without this reset a reused shot
        // would keep isActive false, and OnDeath would do nothing.
        isActive = true;
        onGround = false;
        if (m_Collider != null)
        {
            m_Collider.enabled = true;
        }
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }

    public virtual void OnDeath(int deadWay = 0, bool random = true)
    {
        // The guard makes death run once per enable, even when a sub trigger and a collision both
        // report a blocking hit before the object is pooled.
        if (isActive)
        {
            isActive = false;
            // The effect is spawned at the shot's current position before the object goes back to
            // the pool.
            SpawnHitFx(transform.position);
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }
    }

    public void OnDisappear()
    {
    }

    protected virtual void SpawnHitFx(Vector3 position)
    {
        if (hitFX != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitFX, position);
        }
    }

    public virtual void OnSubTriggerEnter(Collider other)
    {
        // Hits on any layer outside blockableLayer, and all hits on a shot that is not blockable,
        // are ignored here.
        if (isBlockable && CustomMethods.HasLayer(other.gameObject, blockableLayer))
        {
            OnDeath();
        }
    }

    public virtual void OnSubTriggerExit(Collider other)
    {
    }

    protected virtual void OnCollisionEnter(Collision other)
    {
        if (isBlockable && CustomMethods.HasLayer(other.gameObject, blockableLayer))
        {
            OnDeath();
        }
    }
}
