using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of everything in battle that has hit points and can be damaged, healed, killed and
/// revived. Subclasses decide how damage is taken; this keeps the health, the hp bar, the death
/// sequence and the events.
/// </summary>
public class DamagableLogic : MonoBehaviour, IHealth, IDeath, IOnAppyDamage, IActive, IBallHit, IDamagable, IUnitSpaceType, IRevive
{
    /// <summary>
    /// A particle spawned on an event: the prefab, its offset from this object and whether it
    /// follows this object.
    /// </summary>
    [Serializable]
    public struct ParticleParam
    {
        public GameObject prefab;
        public Vector3 offset;
        public bool attachToObject;
    }

    public static event Action<DamagableLogic> OnDamagableObjectDie;
    public static event Action<DamagableLogic> OnDamagableObjectDisappear;

    public Action<DamagableLogic, CalculatedDamageData> delegateOnDamaged;
    public Action<DamagableLogic> delegateOnDeath;

    [Header("Health")]
    public int maxHitPoint = 100;
    public float maxHpMultiplier = 1f;
    /// <summary>
    /// A positive value keeps hit points from falling below maxHitPoint times it.
    /// </summary>
    public float lockHealthThreshold;
    public int hitPoint;
    public bool isDamagable = true;
    public bool canBeDamagedByBall = true;
    public bool canBeDamagedByZombies;
    public UnitSpaceType unitSpaceType = UnitSpaceType.ground;
    public int LevelID;

    [Header("HP Bar")]
    public bool showHPBar = true;
    public bool showHpBarOnActive;
    public bool hpBarFollowObject = true;
    public GameObject hpBarPrefab;
    public float hpBarHeight = 1f;
    public float hpBarDepth;
    public Transform headTransform;

    [Header("Damaged")]
    public bool doShowDamage = true;
    public bool doShowDamagedEffect = true;
    public bool doCountCombo;
    public ParticleParam fx_damaged_param;
    public bool spawnFX_Damaged_ParamOnce;
    public ParticleParam fx_disappear_param;
    public Renderer[] m_Renderers = new Renderer[0];

    [Header("Death")]
    public bool disappearOnDeath = true;
    public float disappearTime = 1f;
    public bool useObjectrPool;
    public AudioClip[] audio_OnDeath;

    protected bool isDead;
    protected bool isActivated;
    protected bool didSpawnFX_Damage_Param;
    protected DamagableObjectHPBar hpBarInstance;
    protected AudioSource m_Audio;

    public DamagableObjectHPBar HPBarInstance
    {
        get { return hpBarInstance; }
    }

    /// <summary>
    /// The source of the hit that killed this object.
    /// </summary>
    public GameObject LastFatalDamageSource { get; set; }

    public virtual void Awake()
    {
        m_Audio = GetComponent<AudioSource>();
        hitPoint = Mathf.RoundToInt(maxHitPoint * maxHpMultiplier);
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    #region IHealth
    public bool IsDead
    {
        get { return isDead; }
        set { isDead = value; }
    }

    public int MaxHP
    {
        get { return maxHitPoint; }
        set { maxHitPoint = value; }
    }

    public int CurrentHP
    {
        get { return hitPoint; }
        set { hitPoint = value; }
    }

    public virtual void OnHealed(int amount, HealingLevel healingLevel = HealingLevel.Low)
    {
        if (isDead)
        {
            return;
        }
        hitPoint = Mathf.Min(hitPoint + amount, maxHitPoint);
    }
    #endregion

    /// <summary>
    /// Revival never lowers hit points: a standing object revived with the others keeps its own.
    /// </summary>
    public virtual void Revive(float reviveHPMultiplier)
    {
        isDead = false;
        LastFatalDamageSource = null;
        hitPoint = Mathf.Max(hitPoint, Mathf.RoundToInt(maxHitPoint * reviveHPMultiplier));
    }

    #region IActive
    public bool IsActivated
    {
        get { return isActivated; }
    }

    public virtual void SetActive(bool active)
    {
        isActivated = active;
    }
    #endregion

    #region IDamagable
    public bool IsDamagable
    {
        get { return isDamagable && !isDead; }
    }

    public bool IsDamagableToPlayer
    {
        get { return IsDamagable && canBeDamagedByBall; }
    }

    public bool IsDamagableToZombie
    {
        get { return IsDamagable && canBeDamagedByZombies; }
    }
    #endregion

    public UnitSpaceType GetUnitSpaceType
    {
        get { return unitSpaceType; }
    }

    /// <summary>
    /// Takes the damage as it is; subclasses add their own rules.
    /// </summary>
    public virtual void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        if (isDead || !isDamagable || damageData.damage <= 0)
        {
            return;
        }
        hitPoint -= damageData.damage;
        if (delegateOnDamaged != null)
        {
            delegateOnDamaged(this, damageData);
        }
        if (CheckDeathCondition())
        {
            LastFatalDamageSource = damageData.source;
            ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath());
        }
    }

    public virtual bool CheckDeathCondition()
    {
        return !isDead && hitPoint <= 0;
    }

    /// <summary>
    /// Counts a combo when doCountCombo is set.
    /// </summary>
    public virtual void OnBallHit(Collider ball, Vector3 position)
    {
        if (doCountCombo && !isDead)
        {
            BattleController battle = SingleInstance<BattleController>.Instance;
            if (battle != null && battle.comboManager != null)
            {
                battle.comboManager.AddCombo(1);
            }
        }
    }

    #region IDeath
    /// <summary>
    /// Marks the object dead, raises the death events and starts the wait for OnDisappear.
    /// </summary>
    public virtual void OnDeath(int _deadWay = 0, bool random = true)
    {
        isDead = true;
        hitPoint = 0;
        HideHpBar();
        if (delegateOnDeath != null)
        {
            delegateOnDeath(this);
        }
        if (OnDamagableObjectDie != null)
        {
            OnDamagableObjectDie(this);
        }
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(OnDeathCoroutine());
        }
    }

    protected virtual IEnumerator OnDeathCoroutine()
    {
        yield return new WaitForSeconds(disappearTime);
        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
    }

    public virtual void OnDisappear()
    {
        if (OnDamagableObjectDisappear != null)
        {
            OnDamagableObjectDisappear(this);
        }
    }
    #endregion

    #region HP bar
    /// <summary>
    /// The top of the head, or of the object's collider when there is no head.
    /// </summary>
    public Vector3 TopPosition
    {
        get { return headTransform != null ? headTransform.position : ObjectPhysicScale.GetGameObjectPhysicTop(gameObject); }
    }

    public Vector3 HpBarPosition
    {
        get { return TopPosition + Vector3.up * hpBarHeight - Vector3.forward * hpBarDepth; }
    }

    protected virtual void SpawnHpBar()
    {
        if (hpBarInstance == null && hpBarPrefab != null && !isDead)
        {
            GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hpBarPrefab, HpBarPosition, hpBarPrefab.transform.rotation, null);
            if (go != null)
            {
                hpBarInstance = go.GetComponent<DamagableObjectHPBar>();
                if (hpBarInstance != null)
                {
                    hpBarInstance.Init(this);
                }
            }
        }
    }

    public virtual void ShowHpBar()
    {
        if (hpBarInstance != null)
        {
            hpBarInstance.gameObject.SetActive(true);
        }
    }

    public virtual void HideHpBar()
    {
        if (hpBarInstance != null)
        {
            hpBarInstance.gameObject.SetActive(false);
        }
    }
    #endregion

    /// <summary>
    /// Spawns the particle from the battle's pool; null when there is no prefab.
    /// </summary>
    protected GameObject SpawnParticle(ParticleParam param)
    {
        if (param.prefab == null)
        {
            return null;
        }
        Transform parent = param.attachToObject ? transform : null;
        return SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(param.prefab, transform.position + param.offset, param.prefab.transform.rotation, parent);
    }
}
