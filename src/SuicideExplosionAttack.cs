/*
 * Turns a character into a walking bomb. Update keeps an attack target, defaulting to the battle
 * controller's ship, and measures the distance to the nearest point on it. Once within
 * AttackRange, it raises OnDeath on its own object, and touching the target body does the same
 * through OnCollisionEnter. OnDeath leads to Explode, which finds attackable colliders within
 * explosionRadius. It sends each damageable one a DamageCalculator result, with a multiplier
 * chosen by whether the target is a zombie, another character or a prop. Cool-down never applies.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/*
 * Specialized Attack method of the zombie model "Suicide Explosion"
 */
public class SuicideExplosionAttack : AbstracterCharacterAttackable,IBomb,IDeath
{
    #region Fields
    public float explosionRadius = 3;
    public float damageToZombieMultiplier = 5;
    public float damageToHeroMultiplier = 1;
    public DamageCalculator.Param damageParam;
    #endregion
    #region Private properties

    /// <summary>
    /// Starts far in the past so the first Update refreshes the nearest point at once. After that
    /// it refreshes once per updateClosetPointInterval seconds.
    /// </summary>
    float lastUpdateClosetPointTime = -99;
    float updateClosetPointInterval = 1;
    CalculatedDamageData damageData = CalculatedDamageData.Empty;
    protected CustomAttribute attribute_AttackRange;
    protected CustomAttribute attribute_DamageToObstacle;
    protected Collider[] damagableTargetsInAttackArea;
    /// <summary>
    /// Reused buffer for the overlap query in Explode; its length caps one explosion at 8
    /// colliders.
    /// </summary>
    Collider[] effectedObjectHeap;
    public override int Damage
    {
        get
        {
            if (characterRef.GetClassInstance() != null)
            {
                // The Attack attribute is truncated to int, so 37.8 becomes 37.
                return (int)characterRef.GetClassInstance().GetAttribute(CharacterAttributeName.Attack).CurrentValue;
            }
            else return base.Damage;
        }
    }
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject == AttackTarget)
        {
            // Dispatches OnDeath to every IDeath component on this object, this one included, so
            // contact with the target detonates regardless of range.
            ExecuteEvents.Execute<IDeath>(gameObject, null,
                delegate (IDeath x, BaseEventData y)
                {
                    x.OnDeath();
                });
        }
    }

    #endregion
    #region Properties

    public override float AttackRange
    {
        get
        {
            // The attribute is looked up once and cached. While the character instance is missing,
            // the lookup is retried on each read and the range falls back to 2.
            if (attribute_AttackRange == null)
            {
                if (characterRef.GetClassInstance() != null)
                {
                    attribute_AttackRange = characterRef.GetClassInstance().GetAttribute(CharacterAttributeName.AttackRange);
                }
                else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                {
                    Debug.LogError("Failed to get attackRange attribute: no character found");
                }
            }
            if (attribute_AttackRange != null)
            {
                if (transform.parent != null)
                {
                    /*
                     * Since this bomb has its own script control when in carrying state
                     * so that when it receives method CalculateDistance()
                     * it wont self-explode and just wait until zombie position set
                     * This field is for that
                     */
                    return 2;
                }

                return attribute_AttackRange.CurrentValue;
            }
            else return 2;
        }
    }
    #endregion
    #region Overide methods
    protected override void OnEnable()
    {
        base.OnEnable();
        GetComponent<Collider>().enabled = true;
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        isAttackable = true;
    }
    protected override void Awake()
    {
        base.Awake();

        damagableTargetsInAttackArea = new Collider[10];
        effectedObjectHeap = new Collider[8];
        currentDamageMultiplier = 1;
    }
    protected override void Update()
    {
        if (!isActivated || SingleInstance<BattleController>.Instance.PauseZombieBehavior) return;

        if (AttackTarget != null)
        {
            // Distance is measured every frame, but against the cached nearest point, which can be
            // up to one interval old.
            CalculateDistance(AttackTarget);
            if (Time.time - lastUpdateClosetPointTime > updateClosetPointInterval)
            {
                lastUpdateClosetPointTime = Time.time;
                closetPointAroundTarget = GetClosetPositionNearTarget(AttackTarget);
            }
            if (distanceToTarget <= AttackRange)
            {
                StartAttack(0);
            }
        }
        else
        {
            // Without a target, the bomb retargets the ship and only starts measuring on a later
            // frame.
            SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
        }
    }
    protected override void CalculateDistance(GameObject target)
    {
        if (target!=null)
        {
            // Measures from this object to the cached closest point, not to the target's pivot;
            // the target argument only gates the update.
            distanceToTarget = transform.position.GetHorizontalDistance(closetPointAroundTarget);
        }
    }
    protected override Vector3 GetClosetPositionNearTarget(GameObject target)
    {
        if (target != null)
        {
            Collider col = target.GetComponent<Collider>();
            if (col != null)
            {
                return CustomPhysics.GetClosetPointOnCollider(col, transform.position);
            }
            else return target.transform.position;
        }
        // With no target, this object's own position is returned.
        return gameObject.transform.position;
    }
    #region Cool Down
    protected override bool InCoolDown
    {
        get
        {
            return false;
        }
    }
    #endregion

    public override bool SetAttackTarget(GameObject target)
    {
        // The base assignment runs before the check, whatever the outcome. The result is true for
        // a cleared or attackable target. It is false when the target fails IsTargetAttackable,
        // and then the cached point keeps its old value.
        base.SetAttackTarget(target);
        if (target != null && IsTargetAttackable(target))
        {
            closetPointAroundTarget = GetClosetPositionNearTarget(target);
            return true;
        }
        else if (target == null)
        {
            return true;
        }
        return false;
    }
    public void StartAttack(int attackWay, float damageMultiplier = 1)
    {
        // attackWay is not read. The multiplier is kept in currentDamageMultiplier, and detonation
        // goes through OnDeath.
        currentDamageMultiplier = damageMultiplier;
        ExecuteEvents.Execute<IDeath>(gameObject, null,
            delegate (IDeath x, BaseEventData y)
            {
                x.OnDeath();
            });
    }
    #endregion
    #region IDeath
    public void OnDeath(int deadWay = 0, bool random = true)
    {
        Explode();
    }
    public void OnDisappear()
    {
    }
    #endregion
    #region IBomb
    public void Explode(ExplosionParameter data, float delay = 0)
    {
        // The data parameter is not read here; both overloads end in the same overlap pass.
        Explode(delay);
    }
    public void Explode(float delay = 0)
    {
        if (effectedObjectHeap != null)
        {
            // Gathers only colliders on attackableLayer within explosionRadius of this object, up
            // to the buffer length.
            int count = Physics.OverlapSphereNonAlloc(transform.position, explosionRadius, effectedObjectHeap, attackableLayer.value);
            for (int i = 0; i < count; i++)
            {
                Collider col = effectedObjectHeap[i];
                if (col != null)
                {
                    GameObject target = col.gameObject;
                    // Other suicide bombers, and this bomb itself, are never damaged by an
                    // explosion.
                    if (target.GetComponent<SuicideExplosionAttack>() != null) continue;
                    if (ExecuteEvents.CanHandleEvent<IOnAppyDamage>(target))
                    {
                        if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target))
                        {
                            Character result = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
                            // Zombies take damageToZombieMultiplier (5 by default) and other
                            // characters take damageToHeroMultiplier (1). Objects without a
                            // character reference count as props, using damageToPropMultiplier and
                            // no defender.
                            if (result is Zombie)
                            {
                                damageData = DamageCalculator.Calculate(characterRef.GetClassInstance(), result, damageToZombieMultiplier, gameObject,damageParam);
                            }
                            else
                            {
                                damageData = DamageCalculator.Calculate(characterRef.GetClassInstance(), result, damageToHeroMultiplier, gameObject, damageParam);
                            }
                        }
                        else
                        {
                            damageData = DamageCalculator.Calculate(characterRef.GetClassInstance(), null, damageToPropMultiplier, gameObject, damageParam);
                        }
                         // The result sits in a field that the delegate reads. The call runs
                         // synchronously, so each target receives its own value before the next is
                         // computed.
                         ExecuteEvents.Execute<IOnAppyDamage>(target, null,
                            delegate (IOnAppyDamage x, BaseEventData y)
                            {
                                x.OnApplyDamage(damageData, true);
                            });
                    }
                }
            }
        }
    }
    #endregion

}
