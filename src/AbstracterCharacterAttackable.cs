/*
 * Abstract MonoBehaviour base that holds one character's attack state: the current target with its
 * cached IDamagable and IUnitSpaceType, the distance to it, the attack cooldown and the layer mask
 * of what it may hit. Update drops a target whose GameObject has gone inactive and otherwise
 * refreshes the distance. CalculateDistance measures to the cached closetPointAroundTarget rather
 * than to the target itself, so that point has to be refreshed, for example from
 * GetClosetPositionNearTarget, before the distance means anything. Charm start and finish rebuild
 * attackableLayer from the mask captured in Awake.
 */
using UnityEngine;

public abstract class AbstracterCharacterAttackable : MonoBehaviour, IAttackable, IActive, ICharm, ISetAttackConfusedStatus, IAttackTarget
{

    public bool isAttackable = true;
    public bool drawGizmos;

    public LayerMask attackableLayer;
    [EnumFlag]
    public UnitSpaceType attackableUnitSpaceType;
    public int damageToPropMultiplier = 1;

    protected IAttributeContainerReference<Character> characterRef;

    protected GameObject attackTarget;
    protected IDamagable targetDamagable;
    protected IUnitSpaceType targetUnitSpace;

    protected bool isAttacking;

    protected AudioSource m_Audio;

    /// <summary>
    /// Starting 20 seconds in the past makes any AttackInterval of 20 seconds or less already
    /// elapsed when play begins.
    /// </summary>
    protected float lastAttackTime = -20f;
    protected float distanceToTarget = 99f;

    protected Vector3 closetPointAroundTarget;

    protected float currentDamageMultiplier;

    protected bool isConfused;
    bool isAttackInterrupt;

    /// <summary>
    /// Captured once in Awake so both charm callbacks can rebuild attackableLayer from the
    /// unmodified inspector value.
    /// </summary>
    LayerMask initAttackLayer;

    protected AbstracterCharacterAttackable() { }

    protected virtual void OnEnable()
    {
        // Placeholder distance that stands until CalculateDistance runs against a target.
        distanceToTarget = 999;
    }

    protected virtual void OnDisable()
    {
        isAttacking = false;
        isConfused = false;
    }

    protected bool isActivated = false;

    public virtual void SetActive(bool active)
    {
        isActivated = active;
    }

    public bool IsActivated
    {
        get
        {
            return isActivated;
        }
    }

    protected virtual void Awake()
    {
        initAttackLayer = attackableLayer;
        m_Audio = GetComponent<AudioSource>();

        characterRef = GetComponent<IAttributeContainerReference<Character>>();
    }

    protected virtual void Update()
    {
        if (AttackTarget != null)
        {
            if (!AttackTarget.gameObject.activeSelf)
            {
                // An inactive target is cleared and the method returns, so no distance is computed
                // for it.
                SetAttackTarget(null);

                return;
            }

            CalculateDistance(AttackTarget);
        }
    }

    public virtual bool FindPotentialTarget()
    {
        // empty virtual

        return true;
    }

    /// <summary>
    /// Resets the attack cooldown.
    /// </summary>
    public void ResetAttackCooldown()
    {
        // Backdating by one full interval makes InCoolDown false at once; with Time.time 50 and an
        // interval of 2, lastAttackTime becomes 48, the elapsed time is 2, and 2 < 2 is false.
        lastAttackTime = Time.time - AttackInterval;
    }


    public virtual int Damage
    {
        get
        {
            return 0;
        }
    }

    protected virtual float AttackInterval
    {
        get
        {
            return 99999f;
        }
    }

    public virtual float AttackRange
    {
        get
        {
            return 9999f;
        }
    }

    protected virtual bool InCoolDown
    {
        get
        {
            float timeSinceLastAttack = Time.time - lastAttackTime;

            return timeSinceLastAttack < AttackInterval;
        }
    }

    protected float DistanceToTarget
    {
        get
        {
            return distanceToTarget;
        }
    }

    /// <summary>
    /// Determines whether this target is attackable
    /// </summary>
    /// <returns><c>true</c> if this instance is target attackable the specified target; otherwise, <c>false</c>.</returns>
    /// <param name="target">Target.</param>
    protected virtual bool IsTargetAttackable(GameObject target)
    {
        if (target == null || !target.activeSelf)
        {
            return false;
        }

        // A character on the enemy layer also requires the target to report IsDamagableToZombie.
        if (targetDamagable == null || !targetDamagable.IsDamagable || (gameObject.HasLayer(GlobalSettings.enemyLayer) && !targetDamagable.IsDamagableToZombie))
        {
            return false;
        }

        // Flag test: the target is rejected when its unit-space flags share no bit with
        // attackableUnitSpaceType; a target without IUnitSpaceType skips this check.
        if (targetUnitSpace != null && (targetUnitSpace.GetUnitSpaceType & attackableUnitSpaceType) <= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Calculates the distance to the target
    /// </summary>
    /// <param name="target">Target.</param>
    protected virtual void CalculateDistance(GameObject target)
    {
        if (target != null)
        {
            // The target only gates the update; the distance uses the cached
            // closetPointAroundTarget, which this method does not refresh.
            distanceToTarget = Vector3.Distance(transform.position, closetPointAroundTarget);
        }
    }

    protected virtual Vector3 GetClosetPositionNearTarget(GameObject target)
    {
        if (target != null)
        {
            return target.transform.position;
        }

        return transform.position;
    }

    /// <summary>
    /// Base on CharacterAnim.OnAnimAttack
    /// </summary>
    public virtual void OnAttackAnimHit()
    {
    }

    #region IAttackable
    public GameObject AttackTarget
    {
        get
        {
            if (attackTarget != null)
            {
                return attackTarget;
            }

            return null;
        }
    }

    public LayerMask AttackableLayer
    {
        get
        {
            return attackableLayer;
        }
    }

    public virtual bool IsAttacking
    {
        get
        {
            return isAttacking;
        }
        set
        {
            isAttacking = value;
        }
    }

    public virtual bool IsAttackable
    {
        get
        {
            return isAttackable;
        }
        set
        {
            isAttackable = value;
        }
    }

    public virtual bool IsTargetWithinAttackRange
    {
        get
        {
            return distanceToTarget <= AttackRange;
        }
    }

    public virtual void StopAttack()
    {
        isAttacking = false;
    }

    public virtual bool SetAttackTarget(GameObject target)
    {
        // Null clears the target and both cached components; the base version always returns true.
        attackTarget = target;

        if (target != null)
        {
            targetDamagable = target.GetComponent<IDamagable>();
            targetUnitSpace = target.GetComponent<IUnitSpaceType>();
        }
        else
        {
            targetDamagable = null;
            targetUnitSpace = null;
        }

        return true;
    }
    #endregion // IAttackable

    #region ISetAttackConfusedStatus

    public void SetAttackConfusedStatus(bool confused)
    {
        isConfused = confused;
    }

    #endregion // ISetAttackConfusedStatus

    #region ICharm

    public virtual void OnCharmStart()
    {
        // The charmed unit starts from its original mask, adds the enemy layer and removes the
        // character layer, so it now targets enemies instead of characters.
        attackableLayer = initAttackLayer;
        attackableLayer |= GlobalSettings.enemyLayer;
        attackableLayer &= ~(GlobalSettings.characterLayer);

        isAttackable = true;

        // reset the cooldown
        ResetAttackCooldown();
        SetAttackTarget(null);
    }

    public virtual void OnCharmFinished()
    {
        // Restores the original mask and drops whatever target was picked while charmed.
        attackableLayer = initAttackLayer;

        SetAttackTarget(null);
    }

    #endregion
}
