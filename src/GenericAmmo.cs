/*
 * Base projectile that flies from its position to a destination over a clamped duration, along a
 * straight line or a quadratic Bezier arc, and applies effects and damage on hit. MoveTo starts
 * the flight: it activates the ammo and sets the timer that Update counts down. Hits come from
 * OnTriggerEnter during flight or from reaching the destination, and each one runs OnHitTarget,
 * which lowers a hit counter and pools the object through OnDeath when it runs out. The ammo also
 * dies when its owner disappears or when it takes positive damage.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GenericAmmo : MonoBehaviour, IAmmo
{
    public LayerMask damagableLayer;
    public DamageCalculator.Param damageParam;
    public GameObject hitFX;
    public bool isBlockable;
    public AmmoMode mode;
    public bool rotateTowardsVelocity;    
    /// <summary>
    /// Hits allowed before the ammo dies; SetActive copies it into curHitAmount.
    /// </summary>
    public int maxHitAmount = 1;
    public float maxFlyDuration = 3;
    public float minFlyDuration = 0.3f;
    public bool realTimeScale;

    [Header("Append Battle Effect")]
    public BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;
    [Header("Clear Battle Effect")]
    public bool doClearBattleEffect;
    public BattleEffectName[] clearBattleEffects;

    protected int curHitAmount;
    protected float curFlySpeed;
    protected Vector3 startPosition;
    protected Vector3 destination;
    protected Vector3 midPosition; //for bezier
    protected Character owner;
    protected GameObject curHitFx;
    protected bool isActive;
    protected float timer;
    protected Vector3 prevPosition;
    protected GameObject attackTarget;
    protected int currentTier;
    /// <summary>
    /// SetActive and OnDeath reset this to 1, so a value set through DamageMultiplier before MoveTo
    /// is lost; it has to be set after MoveTo.
    /// </summary>
    protected float damageMultiplier = 1f;

    [Header("Hit Recovery")]
    public float hitTime = 1f;
    public HitDegree hitDegree = HitDegree.mid;

    protected float duration = 1f; //for bezier
    public float DamageMultiplier
    {
        set => damageMultiplier = value;
    }

    public int maxTier = 2;
    protected virtual void Awake()
    {
        curHitFx = hitFX;
        prevPosition = transform.position;
    }

    void Update()
    {
        if (!isActive)
            return;
        // Losing the owner ends the flight at once, without damage.
        if (owner == null || owner.MyGameObject == null || !owner.MyGameObject.activeInHierarchy)
        {
            OnDeath();
            return;
        }

        // Reaching the end forces curHitAmount to 0, so the decrement after this final hit drops
        // it below zero and the ammo dies there.
        if (timer <= 0)
        {
            curHitAmount = 0;
            transform.position = destination;
            OnHitTarget(attackTarget);
        }
        else
        {
            if(rotateTowardsVelocity)
                prevPosition = transform.position;
            // Progress runs from 0 to 1 as timer falls from duration to 0, e.g. duration 2 with
            // 0.5 s left gives 0.75.
            if(mode == AmmoMode.bezier)
                transform.position = BezierCurve.GetPoint(startPosition, midPosition, destination, 1 - timer/duration);
            else
                transform.position = Vector3.Lerp(startPosition, destination, 1 - timer / duration);

            if (rotateTowardsVelocity)
            {
                // Rotation is skipped when the position did not change, since LookRotation needs a
                // nonzero direction.
                if ((transform.position - prevPosition).sqrMagnitude > 0)
                {
                    transform.rotation = Quaternion.LookRotation((transform.position - prevPosition), Vector3.up);
                }
            }

            // realTimeScale makes the flight ignore Time.timeScale, for example during slow
            // motion.
            timer -= !realTimeScale ? Time.deltaTime : Time.unscaledDeltaTime;
        }
    }

    public virtual void SetActive(bool active)
    {
        isActive = active;
        curHitAmount = maxHitAmount;
        damageMultiplier = 1f;
    }

    public bool IsActivated => isActive;

    public void SetAmmoMode(AmmoMode _mode)
    {
        mode = _mode;
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }

    public GameObject AttackTarget => attackTarget;

    public bool SetAttackTarget(GameObject _target)
    {
        attackTarget = _target;
        return true;
    }

    public virtual void MoveTo(Vector3 _destination, float _speed, float height = 10)
    {
        SetActive(true);
        destination = _destination;
        startPosition = transform.position;
        // Bezier control point is the midpoint raised by height, e.g. start (0,0,0), end (10,0,0)
        // and height 10 give (5,10,0).
        midPosition = (startPosition + destination) / 2;
        midPosition.y += height;
        curFlySpeed = _speed;
        // Duration is distance over speed clamped to [minFlyDuration, maxFlyDuration]: 20 units at
        // speed 10 gives 2 s, 50 units at 10 is cut to 3 s, and zero distance becomes 0.3 s with
        // the defaults.
        duration = Mathf.Clamp((destination - startPosition).magnitude / _speed, minFlyDuration, maxFlyDuration);
        timer = duration;
    }

    public virtual void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        // Any positive damage destroys the ammo, so it can be shot down; zero or negative damage
        // is ignored.
        if (damageData.damage > 0)
        {
            OnDeath();
        }
    }

    public virtual void OnDeath(int deadWay = 0, bool random = true)
    {
        // Only the first call while active clears the target and returns the object to the pool;
        // later calls only reset the multiplier.
        if (isActive)
        {
            isActive = false;
            SetAttackTarget(null);
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }

        damageMultiplier = 1f;
    }

    public void OnDisappear()
    {
        
    }

    protected virtual void SpawnHitFx(Vector3 position)
    {
        if (curHitFx != null)
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(curHitFx, position);
    }

    public virtual void OnHitTarget(GameObject target)
    {
        // A missing or inactive target, or no owner, ends the ammo without applying anything.
        if (target == null || !target.activeSelf || owner == null)
        {
            OnDeath();
            return;
        }

        if (hitTime > 0f)
            ExecuteEvents.Execute<IFaintable>(target, null,
                (x, y) => x.EnterHitRecovery(hitTime, hitDegree));

        if (additionalEffect != BattleEffectName.none || doClearBattleEffect)
        {
            if (ExecuteEvents.CanHandleEvent<IEffectable>(target))
            {
                var effectableObject = target.GetComponent<IEffectable>();
                if (additionalEffect != BattleEffectName.none)
                {
                    BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam, owner);
                    if (effect != null)
                        effectableObject.Add(effect);
                }
                
                // Each listed effect the target currently holds is ended through Die; names it
                // does not hold are skipped.
                if (doClearBattleEffect && clearBattleEffects != null)
                {
                    for (int i = 0; i < clearBattleEffects.Length; i++)
                    {
                        var effectName = clearBattleEffects[i];
                        var effect = effectableObject.GetEffect(effectName);
                        if (effect != null)
                        {
                            effect.Die();
                        }
                    }
                }

            }
        }

        if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target) && owner != null)
        {
            var enemy = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
            CalculatedDamageData damageData = DamageCalculator.Calculate(owner, enemy, damageMultiplier, gameObject, damageParam);
            ExecuteEvents.Execute<IOnAppyDamage>(target, null,
                (x, y) => x.OnApplyDamage(damageData));
        }
        else
        {
            // Non-character targets get the owner's raw attack value with no calculation and no
            // damageMultiplier, all counted as physical damage.
            CalculatedDamageData damageData = new CalculatedDamageData(owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue, Relation.none, false, gameObject);
            damageData.physicalDamage = damageData.damage;
            ExecuteEvents.Execute<IOnAppyDamage>(target, null,
                (x, y) => x.OnApplyDamage(damageData));
        }

        SpawnHitFx(transform.position);
        // With maxHitAmount 3, the ammo survives two trigger hits and dies on the third.
        curHitAmount--;
        if (curHitAmount <= 0)
        {
            OnDeath();
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (!isActive)
            return;
        // towardTarget ammo reacts only to its assigned target, while keepDirection and bezier
        // ammo hit any object on the damagable layers.
        if (other.gameObject == attackTarget && mode == AmmoMode.towardTarget)
        {
            OnHitTarget(attackTarget);
            return;
        }
        else if (mode == AmmoMode.keepDirection || mode == AmmoMode.bezier)
        {
            if (other.gameObject.HasLayer(damagableLayer.value))
            {
                OnHitTarget(other.gameObject);
            }
        }

        // A blockable ammo touching a ball dies even if it already hit something in this call.
        if (isBlockable && (1 << other.gameObject.layer).HasLayer(GlobalSettings.ballLayer))
        {
            OnDeath();
        }
    }

    //with Upgrade interface
    public virtual void SetTier(int _tier)
    {
        // Clamped to 0..MaxTier, e.g. with maxTier 2, 5 becomes 2 and -1 becomes 0.
        currentTier = Mathf.Clamp(_tier, 0, MaxTier);
    }
    public int Tier => currentTier;
    public int MaxTier
    {
        get => maxTier;
        set => maxTier = value;
    }
}
