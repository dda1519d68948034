/*
 * Runs the gameplay side of one pinball. Init configures it once from a spawn parameter, and while
 * the ball is enabled it listens for battle-over, ball-disappear and fever notifications and
 * checks each frame whether it has left the stage's ball zone. Collisions and trigger entries
 * notify the struck object, apply damage through ApplyDamageToTarget, knock enemies back, and
 * spend or reset a direct-shoot energy counter. A main ball keeps a list of the clones it spawns
 * with CloneBall; a clone that disappears is dropped from every enabled ball's list through the
 * static OnBallDisappear event, and a main ball that disappears or is retrieved takes its
 * symbiotic clones with it. Leaving the bounds can damage the current hero, teleport the ball back
 * above a flipper, or hand the ball to event listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PinballGameLogic : MonoBehaviour, IHasOwner<Character>, IPinballOnRetrieved, ISetClone, IElemental
{
    /// <summary>
    /// When true, OnBallOutOfBound puts the ball back above a flipper instead of making it
    /// disappear or raising the out-of-bounds events.
    /// </summary>
    public bool returnWhenOutOfBound { get; set; }

    /// <summary>
    /// Lets a ball whose isClone field is set still damage the hero when it leaves the bounds;
    /// without this flag only non-clones do.
    /// </summary>
    public bool dealOutOfBoundDamageAsClone { get; set; }

    /// <summary>
    /// Scales the hero's powerup tier for clones in CloneBall, with a floor of 1: tier 5 gives
    /// ceil(1.5) = 2, and tier 1 gives ceil(0.3) = 1.
    /// </summary>
    public const float cloneBallPowerupTierMultiplier = .3f;

    /// <summary>
    /// When false, OnCollisionEnter stops forwarding HitTarget to the modifier; OnTriggerEnter
    /// forwards it regardless.
    /// </summary>
    public bool triggerBallModifierHitOnCollision = true;

    [Header("Push Zombie")]
    public const float pushZombieForceOnExecute = 2800000f;
    /// <summary>
    /// Base force for ApplySmallHitBack, scaled the same way as the execute push.
    /// </summary>
    public const float pushZombieForceOnHit = 1000000f;

    [Header("Damage")]
    public DamageCalculator.Param damageParam;

    /// <summary>
    /// Decorates outgoing damage, receives HitTarget calls and follows fever changes; CloneBall
    /// gives each clone its own instance, with the same skill ID and level.
    /// </summary>
    public BallModifier m_Modifier;

    /// <summary>
    /// Applied last in ApplyDamageToTarget; the setter clamps negative values to 0.
    /// </summary>
    protected float damageMultiplier = 1f;
    public float DamageMultiplier
    {
        get
        {
            return damageMultiplier;
        }
        set
        {
            damageMultiplier = Mathf.Max(value, 0f);
        }
    }

    /// <summary>
    /// Starts at the Awake time and is refreshed whenever a collision or trigger touches an
    /// enemy-layer object.
    /// </summary>
    protected float lastHitZombieTime;
    public float LastHitZombieTime
    {
        get
        {
            return lastHitZombieTime;
        }
    }

    /// <summary>
    /// Number of non-enemy ball-hit objects the ball may still touch while counting as a direct
    /// shot. OnShoot and IsDirectShoot = true set it to 2; enabling, retrieval and misses set it to
    /// 0.
    /// </summary>
    protected int directShootEnergy = 2;
    /// <summary>
    /// True only while a BattleController exists with bullseye enabled and energy is above zero;
    /// with no controller it reads false whatever the energy.
    /// </summary>
    public bool IsDirectShoot
    {
        get
        {
            BattleController instance = BattleController.Instance;

            if (instance == null || !instance.enableBullseye)
            {
                return false;
            }

            return directShootEnergy > 0;
        }
        set
        {
            if (value)
            {
                directShootEnergy = 2;
            }
            else
            {
                directShootEnergy = 0;
            }
        }
    }

    /// <summary>
    /// Can push the energy below zero, which IsDirectShoot treats the same as zero.
    /// </summary>
    public void ConsumeDirectShoot(int amount)
    {
        directShootEnergy -= amount;
    }

    public void ResetDirectShootEnergy()
    {
        directShootEnergy = 0;
    }

    /// <summary>
    /// Defaults to true and is overwritten by Init. While true, a disappearing clone is only
    /// deactivated and not handed to the pool, and RemoveClone ignores it, so it stays in its
    /// parent's clone list.
    /// </summary>
    protected bool dontDestroyOnDisappear = true;
    public bool DontDestroyOnDisappear
    {
        get
        {
            return dontDestroyOnDisappear;
        }
    }
    #region events

    /// <summary>
    /// These static events fire for every ball instance; listeners tell the balls apart by the
    /// argument.
    /// </summary>
    public static event Action<PinballGameLogic> OnBallActivated;

    public static event Action<PinballGameLogic> OnBallRetrieved;

    public static event Action<PinballGameLogic> OnBallDisappear;

    public static event Action<PinballGameLogic> OnBallOutOfBounds;

    /// <summary>
    /// Raised in place of OnBallOutOfBounds when a ballify clone leaves the bounds and
    /// returnWhenOutOfBound is off.
    /// </summary>
    public static event Action<PinballGameLogic> OnBallifyBallOutOfBounds;

    /// <summary>
    /// Raised when a direct shot ends without reaching an enemy, just before the combo is reset.
    /// </summary>
    public static event onPinballMissDirectShoot OnBallMissDirectShoot;

    /// <summary>
    /// Raised for every collision with an IBallHit object and by FireOnBallHitObjectEvent.
    /// </summary>
    public static event onPinballHitTarget OnBallHitObject;

    public delegate void onPinballHitTarget(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot);
    public delegate void onPinballMissDirectShoot(PinballGameLogic pinball);

    #endregion

    #region callbacks

    /// <summary>
    /// Covers both kinds of clone; OnBallOutOfBound, OnRetrieved and OnDisappear test the isClone
    /// field alone.
    /// </summary>
    public bool IsClone
    {
        get
        {
            return isClone || isBallifyClone;
        }
    }

    protected bool isClone = false;

    public bool IsBallifyClone
    {
        get
        {
            return isBallifyClone;
        }
    }

    /// <summary>
    /// When true, ClearClones on the main ball makes this clone disappear; when false the clone
    /// outlives it.
    /// </summary>
    public bool IsSymbiosisWithMainball
    {
        get
        {
            return symbiosisWithMainball;
        }
    }

    protected bool isBallifyClone;

    /// <summary>
    /// Unlike the static events, these per-instance delegates reach only the listeners of this one
    /// ball.
    /// </summary>
    public Action<PinballGameLogic> delegateOnBallActivated;
    public Action<PinballGameLogic> delegateOnBallDisappeared;
    public Action<PinballGameLogic> delegateOnBallRetrieved;
    public onPinballHitTarget delegateOnBallHitObject;
    /// <summary>
    /// Invoked by AddClone as (parent, newClone), and only for a clone not already listed.
    /// </summary>
    public Action<PinballGameLogic, PinballGameLogic> delegateOnCloneBallSpawned;
    /// <summary>
    /// Invoked by RemoveClone as (parent, removedClone).
    /// </summary>
    public Action<PinballGameLogic, PinballGameLogic> delegateOnCloneBallDisappear;

    /// <summary>
    /// Contact count per ground surface ID, kept by AddGroundSurfaceObject and
    /// RemoveGroundSurfaceObject and cleared on disable, retrieval and disappearance.
    /// </summary>
    protected Dictionary<string, int> contactedGroundSurfaceDictionary;
    public Dictionary<string, int> ContactedGroundSurfaceDictionary
    {
        get
        {
            return contactedGroundSurfaceDictionary;
        }
    }

    #endregion

    #region interface implementations

    /// <summary>
    /// Cached in Awake. Update skips the bounds check while the body is kinematic, and OnDisable
    /// makes it non-kinematic again.
    /// </summary>
    protected Rigidbody m_Rigidbody;

    public GameObject particle_prop_bounce_prefab;
    public GameObject particle_zombie_bounce_prefab;
    public GameObject particle_ball_disappear;
    public GameObject particle_ball_switch;

    /// <summary>
    /// Supplies ground state, last velocity and previous-frame position for knockback, plus the
    /// shoot used when the ball is returned to a flipper.
    /// </summary>
    protected PinballPhysicalLogic pinballPhysics;

    /// <summary>
    /// Gates the static OnBallActivated in OnEnable, so enable calls that happen before Init has
    /// run do not raise it.
    /// </summary>
    protected bool initialized = false;

    public bool immuneToGroundSurface = false;

    /// <summary>
    /// Frame of the last collision with an IBallHit object; OnCollisionStay uses it to repeat the
    /// hit during long contact.
    /// </summary>
    protected int lastBallHitFrame = 0;

    protected Character m_Owner;

    #endregion
    #region Outer Border

    /// <summary>
    /// A ball falling below y = -20 counts as out of bound.
    /// </summary>
    protected float borderY = -20;

    /// <summary>
    /// Reused for each out-of-bound hit; its damage field is recomputed just before each use.
    /// </summary>
    protected CalculatedDamageData outOfBoundDamage = CalculatedDamageData.One;

    /// <summary>
    /// Left edge of the current stage's ball zone.
    /// </summary>
    public float BorderX
    {
        get
        {
            return BattleController.Instance.CurrentStage.BallZone.left;
        }
    }

    /// <summary>
    /// With RightTopPoint.z = 10 and leftBottomPoint.z = 200, the allowed z range is -40 to 250, so
    /// a ball at z = 260 is out.
    /// </summary>
    public float BorderZMin
    {
        get
        {
            return BattleController.Instance.CurrentStage.BallZone.RightTopPoint.z - 50;
        }
    }

    public float BorderZMax
    {
        get
        {
            return BattleController.Instance.CurrentStage.BallZone.leftBottomPoint.z + 50;
        }
    }

    #endregion

    protected string m_Name;
    protected GameObject m_Prefab;

    protected Collider m_Collider;

    /// <summary>
    /// Filled only through AddClone, which CloneBall calls; ballify clones from
    /// CloneBallNoModifierNoPowerup are never added.
    /// </summary>
    protected List<PinballGameLogic> clones;
    public List<PinballGameLogic> CloneBallList
    {
        get
        {
            return clones;
        }
    }

    /// <summary>
    /// Configures the ball after spawning. SetClone and SetOwner go through ExecuteEvents, so every
    /// component on the object that implements ISetClone or IHasOwner receives them, this one
    /// included. Setting initialized at the end lets later OnEnable calls raise OnBallActivated.
    /// </summary>
    public void Init(SpawnPinballParam param)
    {
        m_Name = param.name;
        m_Prefab = param.prefab;
        ExecuteEvents.Execute<ISetClone>(gameObject, null, (x, y) => { x.SetClone(param.isClone); });
        isBallifyClone = param.isBallifyClone;
        dontDestroyOnDisappear = param.dontDestroyOnDisappear;
        ExecuteEvents.Execute<IHasOwner<Character>>(gameObject, null, (x, y) => { x.SetOwner(param.owner); });
        transform.SetParent(param.parent);
        symbiosisWithMainball = param.symbiosisWithMainball;

        if (param.onGround)
        {
            GetComponent<PinballPhysicalLogic>().LandOnGround();
        }

        initialized = true;
    }

    /// <summary>
    /// Expects a layer mask bit rather than a layer index; SpawnBounceFx passes 1 &lt;&lt; layer.
    /// Enemy layers get the zombie bounce effect and everything else gets the prop effect.
    /// </summary>
    public GameObject GetBounceFxOfLayer(int layer)
    {
        if (CustomMethods.HasLayer(layer, GlobalSettings.enemyLayer))
        {
            return particle_zombie_bounce_prefab;
        }

        return particle_prop_bounce_prefab;
    }

    /// <summary>
    /// A pooled ball runs this each time it is reused, so the subscriptions made here must match
    /// the removals in OnDisable. Subscribing to the static OnBallDisappear means every enabled
    /// ball hears every disappearance and drops that ball from its clone list if present. The
    /// per-instance delegate fires on every enable; the static event fires only after Init.
    /// </summary>
    protected virtual void OnEnable()
    {
        directShootEnergy = 0;
        BattleController.OnBattleOverCallbackList.Add(HandleOnBattleOver);
        OnBallDisappear += PinballGameLogic_OnBallDisappear;
        HeroFeverManager.OnEnterFever += HeroFeverManager_OnEnterFever;

        if (delegateOnBallActivated != null)
        {
            delegateOnBallActivated(this);
        }

        if (initialized && OnBallActivated != null)
        {
            OnBallActivated(this);
        }
    }



    /// <summary>
    /// Restores the Pinball layer, a solid enabled collider and a non-kinematic body, and clears
    /// the ballify flag and surface contacts, so the next reuse from the pool starts from these
    /// defaults.
    /// </summary>
    protected virtual void OnDisable()
    {
        BattleController.OnBattleOverCallbackList.Remove(HandleOnBattleOver);
        OnBallDisappear -= PinballGameLogic_OnBallDisappear;
        HeroFeverManager.OnEnterFever -= HeroFeverManager_OnEnterFever;
        gameObject.layer = LayerMask.NameToLayer("Pinball");
        m_Collider.isTrigger = false;
        m_Collider.enabled = true;
        m_Rigidbody.isKinematic = false;
        isBallifyClone = false;
        ClearGroundSurface();
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Caches components before the first OnEnable, which relies on m_Collider and m_Rigidbody
    /// being set. Any EffectableObject on the ball is destroyed, with a logged error when logging
    /// allows it.
    /// </summary>
    protected virtual void Awake()
    {
        contactedGroundSurfaceDictionary = new Dictionary<string, int>();
        clones = new List<PinballGameLogic>();

        m_Collider = GetComponent<Collider>();

        m_Rigidbody = GetComponent<Rigidbody>();

        pinballPhysics = GetComponent<PinballPhysicalLogic>();

        var fx = GetComponent<EffectableObject>();

        if (fx != null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGHEST))
            {
                Debug.LogError(name + " has an effectable on it, which is not allowed. Please destroy the component in the prefab.");
            }

            Destroy(fx);
        }

        lastHitZombieTime = Time.time;
    }

    /// <summary>
    /// Checks the bounds only while the body is non-kinematic, a controller exists, the battle
    /// state is inStage and no cinematic is playing. The check repeats every frame until the
    /// handler moves or deactivates the ball.
    /// </summary>
    protected virtual void Update()
    {
        if (!m_Rigidbody.isKinematic && BattleController.Instance != null && BattleController.Instance.CurrentBattleState == BattleController.State.inStage)
        {
            if (!BattleController.Instance.InCinematic)
            {
                //4. Nếu ball đang bay ra khỏi ngoài boundary thì là ball out of bound.
                if (IsBallOutOfBound)
                {
                    OnBallOutOfBound(true);
                }
            }
        }
    }

    /// <summary>
    /// Spawns the effect at the world origin, then parents it with worldPositionStays false so it
    /// ends up at the ball's local origin.
    /// </summary>
    protected void CreateSwitchBallParticle()
    {
        GameObject obj = BattleController.Instance.gameObjectPool.Spawn(particle_ball_switch, Vector3.zero, Quaternion.identity);
        obj.transform.SetParent(transform, false);
    }

    /// <summary>
    /// Grants two direct-shoot charges for the new shot.
    /// </summary>
    public void OnShoot()
    {
        directShootEnergy = 2;
    }

    /// <summary>
    /// On the damage path the hero loses a fraction of max HP, rounded and at least 1; for example
    /// MaxHP 200 with a multiplier of 0.1 costs 20. No damage is dealt for clones without the
    /// override, in plinko bonus levels, outside the inStage state, or within 5 seconds of the
    /// stage start.
    /// </summary>
    public virtual void OnBallOutOfBound(bool doDamage = true)
    {
        BattleController battleController = BattleController.Instance;
        Player currentPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer;

        bool isPachinkoLevel = battleController.InBonusLevel && (battleController.BonusLevelMode == SurvivalModeSpecialMode.plinkoAisles || battleController.BonusLevelMode == SurvivalModeSpecialMode.plinkoRandom);

        if (doDamage)
        {
            if (!isClone || dealOutOfBoundDamageAsClone)
            {
                if (!isPachinkoLevel && SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage)
                {
                    if (Time.time - battleController.CurrentStage.StageBeginTime > 5f)
                    {
                        outOfBoundDamage.damage = Mathf.Max(1, Mathf.RoundToInt(currentPlayer.CurrentHero.MyHealth.MaxHP * battleController.pinballOutOfBoundDamageMultiplier.CurrentValue));

                        // The damage reaches the hero through whatever IOnAppyDamage handlers sit
                        // on the hero's object.
                        ExecuteEvents.Execute<IOnAppyDamage>(currentPlayer.CurrentHero.MyGameObject, null, (x, y) => { x.OnApplyDamage(outOfBoundDamage, true); });
                    }
                }
            }
        }

        // The return target alternates with the frame number: the right flipper on even frames and
        // the left on odd ones. The ball is placed 3 units lower in z at height 5, its velocity is
        // zeroed and it is shot again. Any exception is logged and the ball is left where it is.
        if (returnWhenOutOfBound)
        {
            try
            {
                //5. Ở completion, nếu ball out of bound, nhưng chưa bị destroy: Spawn ball ở vị trí trên flipper, với velocity bằng 0
                bool isEven = CustomMethods.IsEven(Time.frameCount);
                Vector3 spawnPosition = isEven ? battleController.Ship.rightFlipper.transform.position : battleController.Ship.leftFlipper.transform.position;
                spawnPosition.z = spawnPosition.z - 3;
                spawnPosition.y = 5f;

                transform.position = spawnPosition;
                pinballPhysics.MyRigidBody.velocity = Vector3.zero;
                pinballPhysics.OnShoot();
            }
            catch
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogErrorFormat("Failed to return the ball {0} back to the level.", name);
                }
            }
        }
        else
        {
            // A plain clone disappears at once; ballify clones and main balls only raise events,
            // leaving the outcome to the listeners.
            if (isClone)
            {
                if (isBallifyClone)
                {
                    if (OnBallifyBallOutOfBounds != null)
                    {
                        OnBallifyBallOutOfBounds(this);
                    }
                }
                else
                {
                    OnDisappear();
                }
            }
            else
            {
                if (OnBallOutOfBounds != null)
                {
                    OnBallOutOfBounds(this);
                }
            }
        }
    }

    /// <summary>
    /// Fever is ended first. A main ball then clears its symbiotic clones; a clone disappears
    /// itself, which deactivates it before OnBallRetrieved is raised.
    /// </summary>
    public virtual void OnRetrieved()
    {
        directShootEnergy = 0;

        if (m_Modifier != null && m_Modifier.InFever)
        {
            m_Modifier.ExitFever();
        }

        if (!isClone)
        {
            ClearClones();
        }
        else
        {
            OnDisappear();
        }

        ClearGroundSurface();

        if (OnBallRetrieved != null)
        {
            OnBallRetrieved(this);
        }
    }

    /// <summary>
    /// The order matters. The disappear particle spawns only when a cannon exists and is not
    /// activated. The static event makes parent balls drop this clone through RemoveClone before a
    /// main ball clears its own symbiotic clones. A clone not flagged dontDestroyOnDisappear goes
    /// back to the pool, or is destroyed if pooling throws. Deactivation comes last and triggers
    /// OnDisable.
    /// </summary>
    public virtual void OnDisappear()
    {
        if (m_Modifier != null && m_Modifier.InFever)
        {
            m_Modifier.ExitFever();
        }

        CannonLogic ballCannon = BattleController.Instance.Cannon;

        if (ballCannon != null && !ballCannon.IsActivated)
        {
            BattleController.Instance.gameObjectPool.Spawn(particle_ball_disappear, transform.position, particle_ball_disappear.transform.rotation);
        }

        ClearGroundSurface();

        if (OnBallDisappear != null)
        {
            OnBallDisappear(this);
        }

        if (delegateOnBallDisappeared != null)
        {
            delegateOnBallDisappeared(this);
        }

        if (!isClone)
        {
            ClearClones();
        }
        else
        {
            if (!dontDestroyOnDisappear)
            {
                try
                {
                    BattleController.Instance.gameObjectPool.AddObjectToPool(gameObject);
                }
                catch (Exception)
                {
                    Destroy(gameObject);
                }
            }
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignores duplicates, so delegateOnCloneBallSpawned fires once per distinct clone.
    /// </summary>
    public void AddClone(PinballGameLogic clone)
    {
        if (!clones.Contains(clone))
        {
            clones.Add(clone);

            if (delegateOnCloneBallSpawned != null)
            {
                delegateOnCloneBallSpawned(this, clone);
            }
        }
    }

    /// <summary>
    /// Clones flagged dontDestroyOnDisappear are never removed, so they stay listed after they
    /// disappear.
    /// </summary>
    public void RemoveClone(PinballGameLogic clone)
    {
        if (clone.dontDestroyOnDisappear)
        {
            return;
        }

        if (clones.Contains(clone))
        {
            clones.Remove(clone);

            if (delegateOnCloneBallDisappear != null)
            {
                delegateOnCloneBallDisappear(this, clone);
            }
        }
    }

    /// <summary>
    /// Walks backward because each OnDisappear raises OnBallDisappear, whose handler on this ball
    /// removes that clone from the list during the loop. Null entries and non-symbiotic clones are
    /// skipped and stay in the list.
    /// </summary>
    public void ClearClones()
    {
        if (clones == null)
        {
            return;
        }

        for (int i = clones.Count - 1; i >= 0; i--)
        {
            if (clones[i] == null)
            {
                continue;
            }

            if (!clones[i].IsSymbiosisWithMainball)
            {
                continue;
            }

            clones[i].OnDisappear();
        }
    }

    /// <summary>
    /// Tests only the z range and the y floor; x is never checked.
    /// </summary>
    public virtual bool IsBallOutOfBound
    {
        get
        {
            if (transform.position.z > BorderZMax || transform.position.z < BorderZMin || transform.position.y < borderY)
            {
                return true;
            }

            return false;
        }
    }

    protected bool symbiosisWithMainball = true;

    /// <summary>
    /// Counts contacts per surface ID, so two overlapping colliders sharing an ID give a count of
    /// 2. Returns the new count; an immune ball records nothing and returns 0.
    /// </summary>
    public int AddGroundSurfaceObject(IGroundSurface surface)
    {
        if (immuneToGroundSurface)
        {
            return 0;
        }

        if (!contactedGroundSurfaceDictionary.ContainsKey(surface.ID))
        {
            contactedGroundSurfaceDictionary.Add(surface.ID, 0);
        }

        contactedGroundSurfaceDictionary[surface.ID] = contactedGroundSurfaceDictionary[surface.ID] + 1;

        return contactedGroundSurfaceDictionary[surface.ID];
    }

    /// <summary>
    /// Decrements with a floor of 0 and returns the new count; an unknown ID returns 0. Entries
    /// that reach 0 stay in the dictionary until ClearGroundSurface.
    /// </summary>
    public int RemoveGroundSurfaceObject(IGroundSurface surface)
    {
        if (contactedGroundSurfaceDictionary.ContainsKey(surface.ID))
        {
            contactedGroundSurfaceDictionary[surface.ID] = contactedGroundSurfaceDictionary[surface.ID] - 1;

            if (contactedGroundSurfaceDictionary[surface.ID] < 0)
            {
                contactedGroundSurfaceDictionary[surface.ID] = 0;
            }

            return contactedGroundSurfaceDictionary[surface.ID];
        }

        return 0;
    }

    public void ClearGroundSurface()
    {
        contactedGroundSurfaceDictionary.Clear();
    }

    /// <summary>
    /// Only targets with an IDamagable whose IsDamagableToPlayer is true take damage. Base damage
    /// comes from the current hero against the target's Character, or against null when there is
    /// none. The modifier, bullseye bonus, combo multiplier, prebattle buff and damageMultiplier
    /// then apply in that order. For example, base 10 with bullseye 1.5 gives 25, combo 0.2 gives
    /// 30, buff 3 gives 33, and multiplier 0.6 gives RoundToInt(19.8) = 20.
    /// </summary>
    public virtual void ApplyDamageToTarget(GameObject _target)
    {
        if (_target == null)
        {
            return;
        }

        CalculatedDamageData damageData = CalculatedDamageData.Empty;
        damageData.source = gameObject;

        IDamagable damagable = _target.GetComponent<IDamagable>();

        if (damagable != null && damagable.IsDamagableToPlayer)
        {
            if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(_target))
            {
                Character hitChar = _target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
                damageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, hitChar, 1, gameObject, damageParam);
            }
            else
            {
                damageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, null, 1, gameObject, damageParam);
            }
        }
        else
        {
            return;
        }

        if (this.m_Modifier != null)
        {
            m_Modifier.DecorateDamageToTarget(ref damageData, _target);
        }

        // The bullseye bonus is skipped on a weak elemental relation; the multiplier is clamped to
        // 1..100 and applied to baseDamage, not to the running total.
        if (IsDirectShoot && damageData.elementEffect != Relation.weak)
        {
            damageData.isBullseye = true;
            float bullseyeMultiplier = Mathf.Clamp(BattleController.Instance.BullsEyeDamageMultiplier.CurrentValue, 1f, 100);
            damageData.damage += Mathf.RoundToInt(damageData.baseDamage * bullseyeMultiplier);
        }

        // The cast truncates toward zero, so 33 with a 0.1 combo adds 3, not 3.3.
        damageData.damage += (int)(damageData.damage * BattleController.Instance.comboManager.ExtraAttackMultiplier.CurrentValue);

        if (PrebattleItemAttackBuff.damageBonus > 0 && CustomMethods.HasLayer(_target, GlobalSettings.enemyLayer))
        {
            damageData.damage += PrebattleItemAttackBuff.damageBonus;

            PrebattleItemAttackBuff.spawnFX(_target);

            PinballUtility.Instance.CameraShake(0.1f, 0.2f, 30);
        }

        // Skipped when the multiplier compares equal to 1. Otherwise the result is at least 1, so
        // even a multiplier of 0 leaves 1 damage.
        if (!damageMultiplier.CompareFloat(1f))
        {
            damageData.damage = Mathf.Max(1, Mathf.RoundToInt(damageData.damage * damageMultiplier));
        }

        // Damage of zero or less is not delivered, but the execute push below can still run.
        if (damageData.damage > 0)
        {
            ExecuteEvents.Execute<IOnAppyDamage>(_target, null, (x, y) => { x.OnApplyDamage(damageData, true); });
        }

        // Executes a dead enemy hit by a grounded ball. The push points horizontally from the
        // ball's previous-frame position toward the target, and y = 0.5 is added after
        // normalizing. Force = 2,800,000 × mass clamped to 0.5..1.5 × max(speed/65, 0.4); with
        // mass 1 and speed 130 that gives 5,600,000, and at speed 13 the 0.4 floor gives
        // 1,120,000.
        if (CustomMethods.HasLayer(_target, GlobalSettings.enemyLayer) && pinballPhysics.IsOnGround)
        {
            IHealth zombieHealth = _target.GetComponent<IHealth>();
            if (zombieHealth.IsDead)
            {
                Vector3 builtinForce = (_target.transform.position - pinballPhysics.LastestPastFrame);
                builtinForce.y = 0;
                builtinForce.Normalize();
                builtinForce.y = 0.5f;
                float finalV = pushZombieForceOnExecute * Mathf.Clamp(m_Rigidbody.mass, 0.5f, 1.5f);
                float finalForce = finalV * Mathf.Max(pinballPhysics.LastVelocity.magnitude / 65f, 0.4f);
                // The CharacterPhysics handlers re-enable the target's collider and free its
                // rigidbody before the force is added, so the push can move it.
                ExecuteEvents.Execute<CharacterPhysics>(_target, null, (x, y) => { x.ToggleCollider(true); });
                ExecuteEvents.Execute<CharacterPhysics>(_target, null, (x, y) => { x.FreeRigidboy(); });

                Rigidbody zombieRigidbody = _target.GetComponent<Rigidbody>();
                if (zombieRigidbody != null)
                {
                    zombieRigidbody.AddForce(builtinForce * finalForce);
                }

                if (m_Modifier != null)
                {
                    m_Modifier.OnExecuteTarget(_target);
                }
            }
        }
    }

    /// <summary>
    /// Small push on a normal hit, skipped for super-degree targets and while the ball is airborne.
    /// </summary>
    public void ApplySmallHitBack(GameObject target, IFaintable faintable, float forceMultiplier = 1f)
    {
        // Pushes only when the target is more than 5 units from the ship stim in z, or when the
        // push points toward negative z. Scaling matches the execute push with the smaller base
        // force and no upward component, multiplied by forceMultiplier.
        if (pinballPhysics.IsOnGround && faintable != null && faintable.MyHitDegree < HitDegree.super)
        {
            Vector3 builtinForce = (target.transform.position - pinballPhysics.LastestPastFrame);
            builtinForce.y = 0;

            if (Mathf.Abs(target.transform.position.z - BattleController.Instance.ShipStim.transform.position.z) > 5f ||
                Vector3.Dot(builtinForce, Vector3.forward) < 0)
            {
                builtinForce.Normalize();
                float finalV = pushZombieForceOnHit * Mathf.Clamp(m_Rigidbody.mass, 0.5f, 1.5f);
                float finalForce = finalV * Mathf.Max(pinballPhysics.LastVelocity.magnitude / 65f, 0.4f);

                Rigidbody zombieRigidbody = target.gameObject.GetComponent<Rigidbody>();
                if (zombieRigidbody != null)
                {
                    zombieRigidbody.AddForce(builtinForce * finalForce * forceMultiplier);
                }
            }
        }
    }

    /// <summary>
    /// Spawns an unparented clone from the pool at this ball's position and rotation, with the same
    /// owner. The modifier copy joins fever with 99 when the fever manager is in fever; a failure
    /// is logged and the clone is still returned. The powerup copy gets the scaled tier. The clone
    /// is registered through AddClone.
    /// </summary>
    public PinballGameLogic CloneBall(bool cloneModifier = true, bool clonePowerup = true, bool _symbiosisWithMainball = true, bool _dontDestroyOnDisappear = false)
    {
        GameObject prefabSpawn = null;

        SpawnPinballParam param = new SpawnPinballParam()
        {
            name = m_Name,
            prefab = m_Prefab,
            position = transform.position,
            rotation = transform.rotation.eulerAngles,
            parent = null,
            isClone = true,
            owner = m_Owner,
            symbiosisWithMainball = _symbiosisWithMainball,
            dontDestroyOnDisappear = _dontDestroyOnDisappear,
        }; ;

        prefabSpawn = PinballPool.Instance.Spawn(param);

        PinballGameLogic pinballSkillLogic = prefabSpawn.GetComponent<PinballGameLogic>();

        if (cloneModifier && m_Modifier != null)
        {
            try
            {
                SkillMetaData tempmetadata = m_Modifier.SkillMeta;
                pinballSkillLogic.m_Modifier = (BallModifier)SkillPool.Instance.GetSkillLogicInstance(tempmetadata.ID, pinballSkillLogic.transform, m_Modifier.Level);
                pinballSkillLogic.m_Modifier.SetOwner(m_Owner);

                if (BattleController.Instance.feverManager.InFever)
                {
                    pinballSkillLogic.m_Modifier.EnterFever(99);
                }

            }
            catch
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogErrorFormat("Failed to clone the ball modifier from the ball: {0}", name);
                }
            }
        }
        else
        {
            pinballSkillLogic.m_Modifier = null;
        }

        if (clonePowerup)
        {
            PowerUp currentPowerup = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyPowerup;

            if (currentPowerup != null)
            {
                PowerUp powerUpInstance = BattleController.Instance.powerupManager.GetPowerupInstance(currentPowerup.MyAttributes.genre);

                if (powerUpInstance != null)
                {
                    powerUpInstance.OnEnter(pinballSkillLogic);
                    powerUpInstance.SetActive(true);
                    powerUpInstance.SetTier(Mathf.Max(1, Mathf.CeilToInt(currentPowerup.Tier * cloneBallPowerupTierMultiplier)));
                }
            }
        }

        AddClone(pinballSkillLogic);

        return pinballSkillLogic;
    }

    /// <summary>
    /// Sets no position or rotation in the parameter and does not call AddClone, so ClearClones
    /// never reaches this clone; when it leaves the bounds it raises OnBallifyBallOutOfBounds.
    /// </summary>
    public PinballGameLogic CloneBallNoModifierNoPowerup()
    {
        SpawnPinballParam param = new SpawnPinballParam()
        {
            name = m_Name,
            prefab = m_Prefab,
            parent = null,
            isClone = true,
            isBallifyClone = true,
            owner = m_Owner,
        }; ;

        {
            GameObject prefabSpawn = PinballPool.Instance.Spawn(param);
            return prefabSpawn.GetComponent<PinballGameLogic>();
        }
    }

    /// <summary>
    /// Turns the layer index into a mask bit for GetBounceFxOfLayer; no effect spawns when the
    /// chosen prefab is null.
    /// </summary>
    public void SpawnBounceFx(GameObject target, Vector3 position)
    {
        GameObject fx = GetBounceFxOfLayer(1 << (target.layer));

        if (fx != null)
        {
            BattleController.Instance.gameObjectPool.Spawn(fx, position, Quaternion.identity);
        }
    }

    /// <summary>
    /// Objects without IBallHit only trigger the modifier hit and, during a direct shot, end the
    /// shot unless they are on a blocker, flipper or ground layer. Objects with IBallHit go through
    /// the ball-hit path and raise the hit events.
    /// </summary>
    protected virtual void OnCollisionEnter(Collision other)
    {
        bool isDirectShootDamage = false;

        //Hit normal objects
        if (!ExecuteEvents.CanHandleEvent<IBallHit>(other.gameObject))
        {
            //1. Nếu ball là modifier, gọi OnHit()
            if (m_Modifier != null && triggerBallModifierHitOnCollision)
            {
                m_Modifier.HitTarget(other.gameObject);
            }

            //2. Reset chuỗi direct shoot (nếu có).
            if (IsDirectShoot)
            {
                //Not interested in these objects, can be returned when directly shot
                if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.blockBallOnlyLayer | GlobalSettings.blockBallLayer | GlobalSettings.flipperLayer | GlobalSettings.groundLayer))
                {
                }
                else
                {
                    directShootEnergy = 0;

                    if (OnBallMissDirectShoot != null)
                    {
                        OnBallMissDirectShoot(this);
                    }

                    BattleController.Instance.comboManager.ResetCombo();
                }
            }
        }
        //Hit ball hit objects
        else
        {
            lastBallHitFrame = Time.frameCount;
            NormalBounceLogic bounce = other.gameObject.GetComponent<NormalBounceLogic>();

            // The bounce component decides whether the contact counts. If it does, the object is
            // notified, damage is applied while IsDirectShoot may still be true (so the bullseye
            // bonus is included), and then enemies react or a charge is spent.
            if (bounce != null && bounce.CheckBallHitModifier(m_Collider, other.contacts[0].point))
            {
                ExecuteEvents.Execute<IBallHit>(other.gameObject, null, (x, y) => { x.OnBallHit(m_Collider, other.contacts[0].point); });

                if (ExecuteEvents.CanHandleEvent<IOnAppyDamage>(other.gameObject))
                {
                    ApplyDamageToTarget(other.gameObject);
                }

                if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
                {
                    IFaintable faintable = other.gameObject.GetComponent<IFaintable>();

                    lastHitZombieTime = Time.time;

                    ApplySmallHitBack(other.gameObject, faintable);

                    ExecuteEvents.Execute<IFaintable>(other.gameObject, null,
                                                                        (x, y) => { x.EnterHitRecovery(0.75f, global::HitDegree.heavy, HitAnimWay.normal, true); });
                }
                else
                {
                    // A counted hit on a non-enemy object spends one charge. Starting from 2, the
                    // second such hit ends the shot, raises the miss event and resets the combo.
                    if (IsDirectShoot)
                    {
                        directShootEnergy--;

                        if (!IsDirectShoot)
                        {
                            if (OnBallMissDirectShoot != null)
                            {
                                OnBallMissDirectShoot(this);
                            }

                            BattleController.Instance.comboManager.ResetCombo();
                        }
                    }
                }

                if (m_Modifier != null && triggerBallModifierHitOnCollision)
                {
                    m_Modifier.HitTarget(other.gameObject);
                }

                // Reaching an enemy during a direct shot marks the hit as direct-shot damage and
                // zeroes the energy. The shake scales with speed: speed 130 gives 0.5 × 2 = 1, and
                // slow balls hit the 0.2 floor for 0.1. The controller's direct-shoot counter is
                // also incremented.
                if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer) && IsDirectShoot)
                {
                    isDirectShootDamage = true;
                    directShootEnergy = 0;

                    float ampMultiplier = 0.5f * Mathf.Max(pinballPhysics.LastVelocity.magnitude / 65f, 0.2f);

                    PinballUtility.Instance.CameraShake(ampMultiplier, 0.5f, 30);

                    BattleController.Instance.directShoot += 1;
                }
            }
            else if (m_Modifier != null && m_Modifier.ignoreNormalBounceBallHitModifier)
            {
                // A modifier set to bypass the bounce check still gets its hit and can still score
                // a direct shot, but no damage is applied here.
                m_Modifier.HitTarget(other.gameObject);

                if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer) && IsDirectShoot)
                {
                    isDirectShootDamage = true;
                    directShootEnergy = 0;

                    float ampMultiplier = 0.5f * Mathf.Max(pinballPhysics.LastVelocity.magnitude / 65f, 0.2f);

                    PinballUtility.Instance.CameraShake(ampMultiplier, 0.5f, 30);

                    BattleController.Instance.directShoot += 1;
                }
            }
            else
            {
                // Hits that neither count nor bypass the check still spend a charge, without
                // raising the miss event.
                ConsumeDirectShoot(1);
            }

            // Both hit events fire for every IBallHit collision, whether or not the hit counted.
            if (delegateOnBallHitObject != null)
            {
                delegateOnBallHitObject(this, other.gameObject, other.contacts[0].point, isDirectShootDamage);
            }

            if (OnBallHitObject != null)
            {
                OnBallHitObject(this, other.gameObject, other.contacts[0].point, isDirectShootDamage);
            }
        }

        // In fever, a hard wall hit shakes the camera: the object must be neither enemy nor
        // destructible, the angle between velocity and contact normal must exceed 45°, and speed
        // must exceed 15 (sqrMagnitude 225).
        if (m_Modifier != null && m_Modifier.InFever && !CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer) && !CustomMethods.HasLayer(other.gameObject, GlobalSettings.destructable))
        {
            Rigidbody ballRigidbody = GetComponent<Rigidbody>();

            float hitAngle = Vector3.Angle(ballRigidbody.velocity, other.contacts[0].normal);

            if (hitAngle > 45f)
            {
                if (ballRigidbody.velocity.sqrMagnitude > 225f)
                {
                    PinballUtility.Instance.CameraShake(0.5f, 0.5f, 30, 1);
                }
            }
        }
    }

    protected virtual void OnCollisionStay(Collision col)
    {
        // While the ball stays in contact with an IBallHit object, the enter logic repeats once
        // more than 15 frames have passed since the last ball hit.
        if (Time.frameCount - lastBallHitFrame > 15 && ExecuteEvents.CanHandleEvent<IBallHit>(col.gameObject))
        {
            lastBallHitFrame = Time.frameCount;
            OnCollisionEnter(col);
        }
    }

    /// <summary>
    /// Other balls are ignored. The hit point is the midpoint between the two transforms. Touching
    /// an enemy clears the direct shot before damage, so trigger hits never get the bullseye bonus.
    /// The modifier hit here ignores triggerBallModifierHitOnCollision.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer))
        {
            return;
        }

        //Game Play Design: event can only be even call when you hit this object successfully
        if (ExecuteEvents.CanHandleEvent<IBallHit>(other.gameObject))
        {
            ExecuteEvents.Execute<IBallHit>(other.gameObject, null, (x, y) => { x.OnBallHit(m_Collider, (transform.position + other.transform.position) / 2f); });

            if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
            {
                lastHitZombieTime = Time.time;
                IsDirectShoot = false;
            }

            if (ExecuteEvents.CanHandleEvent<IOnAppyDamage>(other.gameObject))
            {
                ApplyDamageToTarget(other.gameObject);
            }

            if (m_Modifier != null)
            {
                m_Modifier.HitTarget(other.gameObject);
            }
        }
    }

    /// <summary>
    /// Lets other code raise both hit events, using the current direct-shot state.
    /// </summary>
    public void FireOnBallHitObjectEvent(GameObject hitTarget, Vector3 hitPosition)
    {
        if (delegateOnBallHitObject != null)
        {
            delegateOnBallHitObject(this, hitTarget, hitPosition, IsDirectShoot);
        }

        if (OnBallHitObject != null)
        {
            OnBallHitObject(this, hitTarget, hitPosition, IsDirectShoot);
        }
    }

    /// <summary>
    /// The lifetime is in whole seconds; Unity stops the coroutine if the object is deactivated
    /// first, and then OnDisappear does not run.
    /// </summary>
    public void DelayDisappear(int lifetime)
    {
        StartCoroutine(DelayDisappearCoroutine(lifetime));
    }

    IEnumerator DelayDisappearCoroutine(int lifetime)
    {
        yield return new WaitForSeconds(lifetime);
        OnDisappear();
    }

    /// <summary>
    /// When the battle ends, every enabled ball disappears, clones and main balls alike.
    /// </summary>
    void HandleOnBattleOver(int level, bool result)
    {
        OnDisappear();
    }

    /// <summary>
    /// Runs for every ball that disappears, this one included; RemoveClone ignores balls that are
    /// not listed.
    /// </summary>
    void PinballGameLogic_OnBallDisappear(PinballGameLogic ball)
    {
        RemoveClone(ball);
    }

    /// <summary>
    /// Keeps the modifier's fever in step with the hero's, using the same 99 that CloneBall passes.
    /// </summary>
    void HeroFeverManager_OnEnterFever(bool enterFever)
    {
        if (m_Modifier != null)
        {
            if (enterFever)
            {
                m_Modifier.EnterFever(99);
            }
            else
            {
                m_Modifier.ExitFever();
            }
        }
    }

    #region interface implementation functions

    /// <summary>
    /// Stores the owner and passes the owner's element to every IElemental on the object; a null
    /// owner leaves the element unchanged.
    /// </summary>
    public void SetOwner(Character owner)
    {
        m_Owner = owner;

        if (owner != null)
        {
            ExecuteEvents.Execute<IElemental>(gameObject, null, (x, y) => { x.SetElement(owner.GetElementType()); });
        }
    }

    public Character GetOwner()
    {
        return m_Owner;
    }

    public void SetClone(bool clone)
    {
        isClone = clone;
    }

    /// <summary>
    /// Reads the element from the owner, or returns None when the ball has no owner.
    /// </summary>
    public ElementType GetElement()
    {
        if (m_Owner == null)
        {
            return ElementType.None;
        }
        return m_Owner.Element;
    }

    public void SetElement(ElementType element)
    {
        //Do Nothing
    }

    #endregion
}
