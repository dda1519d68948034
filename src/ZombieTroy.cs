/*
 * A rolling enemy that physics pushes along +z once activated. Its acceleration falls as it nears
 * a speed cap, and that cap rises the longer it stays active. It explodes when it comes within
 * autoExplodeDistance of the current stage or when its timer runs out. Each activation spawns
 * placeholder zombies from zombieGroup and keeps them inactive until OnDeath drops the group and
 * activates each at a random tier. OnDisappear damages and knocks back active objects in
 * explosionRadius, except after the stage or timer explosions. While fainted, forward and positive
 * sideways motion is cancelled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class ZombieTroy : ZombiePropLogic, ILevelID, IDeath, IBallHit, IFaintable
{
    [Tooltip("The min distance to ship that this troy will explode")]
    public float autoExplodeDistance = 12.0f;
    public float velocityMultipilerIncreasementSpeed = 0.1f;

    public float maxForwardVelocity = 2.0f;
    public float initForce = 10.0f;
    [Tooltip("Troy's min movement acceleration")]
    public float minAcceleration = 0.5f;
    [Tooltip("Troy's max movement acceleration")]
    public float maxAcceleration = 3f;
    [Tooltip("The force of pinball's hit compared to pinball's velocity's SQUARE MAGNITUDE")]
    public float ballHitForceCompareToVelocity = 1.0f;
    public float maxBallHitForce = 300.0f;
    public float explosionRadius = 8.0f;
    public float explosionFaintDuration = 2.0f;
    public float explosionForce = 300.0f;
    public float explosionImpactRadiusMulitplier = 0.5f;
    public float explosionUpModifier = 2.0f;
    public float validForwardHitAngle = 160.0f;

    [Header("Tier 2")]
    public float tier2_scale = 1.1f;
    [Header("Tier 3")]
    public float tier3_scale = 1.2f;

    [Header("Troy")]
    public Transform zombieGroup;
    public ZombiePlaceholder.Param zombiePlaceholderGroupParam;
    public LayerMask explosionLayermask;
    public float t3_spawnee_ratio;
    public float t2_spawnee_ratio;

    /// <summary>
    /// Reset to 1 on enable and raised by velocityMultipilerIncreasementSpeed per second while
    /// active. It scales both the speed cap and the acceleration. At 0.1 per second, after 10 s it
    /// is 2 and the default cap becomes 4.
    /// </summary>
    float velocityMultiplier = 1;

    /// <summary>
    /// Set on activation and cleared by the stage and timer explosions, so only other deaths splash
    /// damage onto neighbours.
    /// </summary>
    bool doDamageAfterExplosion = true;

    private bool isVeryHighUp;
    private bool isRolling;
    private List<GameObject> zombies;

    [Header("Sounds")]
    public AudioSource singleAudioSource;
    public AudioSource rollingAudioSource;
    public AudioClip sfx_OnLandOnGround;
    public AudioClip sfx_RollingLoop;
    public float minVelocityForRollingSound;
    Vector3 tempVelocity;
    private int levelID = -1;
    public static int troyExplodeDamage = 1200;
    CalculatedDamageData explodeDamage;
    public float autoExplodeTime = 45;
    Coroutine autoExplodeCoroutine;
    Animator anim;
    int hit_forward, hit_side;
    bool onGround;
    private float lastEnterFaintTime;

    public static event Action<ZombieTroy> OnZombieTroyApproachToShipAndExplode;
    public float AutoExplodeTime
    {
        set
        {
            autoExplodeTime = value;
        }
    }
    /// <summary>
    /// Lerps from maxAcceleration down to minAcceleration by the share of the cap already reached.
    /// With the defaults and z speed 1 of cap 2, t is 0.5 and the result is 1.75. A backward speed
    /// is treated as 0, which gives the maximum. Mathf.Lerp clamps t, so at or above the cap the
    /// result is minAcceleration.
    /// </summary>
    float CurrentAcceleration
    {
        get
        {
            if (m_Rigidbody != null)
            {
                float forwardVelocity = m_Rigidbody.velocity.z;
                if (forwardVelocity < 0)
                {
                    forwardVelocity = 0;
                }
                float lerpValue = forwardVelocity / CurrentMaxForwardVelocity;

                float acceleration = Mathf.Lerp(maxAcceleration, minAcceleration, lerpValue) * velocityMultiplier;
                return acceleration;
            }
            return maxAcceleration;
        }
    }
    float CurrentMaxForwardVelocity
    {
        get
        {
            return maxForwardVelocity * velocityMultiplier;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        velocityMultiplier = 1;
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        // Stopping the timer here keeps a disabled troy from exploding later.
        if (autoExplodeCoroutine != null)
        {
            StopCoroutine(autoExplodeCoroutine);
        }
        // Timer
        InFaint = false;
    }

    protected override void Awake()
    {
        base.Awake();
        if (string.IsNullOrEmpty(zombieName))
        {
            zombieName = "Troy";
        }
        // A starting value; SetTier overwrites the damage amount.
        explodeDamage = CalculatedDamageData.Max;
        // The body stays kinematic until SetActive(true), so it does not fall or roll while
        // inactive.
        m_Rigidbody.isKinematic = true;

        anim = GetComponentInChildren<Animator>();
        // Full layer.state names are hashed once so OnBallHit can pass them straight to
        // Animator.Play.
        hit_side = Animator.StringToHash("Troy Layer.hit_side");
        hit_forward = Animator.StringToHash("Troy Layer.hit_forward");

        zombies = new List<GameObject>();
    }
    private void Update()
    {
        // Faint
        if (!isActivated)
        {
            return;
        }
        // Runs every active frame even when not fainted; ExitFaint only clears the flag.
        if (Time.time - lastEnterFaintTime > FaintDuration)
        {
            ExitFaint();
        }

        velocityMultiplier += velocityMultipilerIncreasementSpeed * Time.deltaTime;

        float sqrMagnitude = (transform.position - BattleController.Instance.CurrentStage.transform.position).sqrMagnitude;
        if (sqrMagnitude < autoExplodeDistance * autoExplodeDistance)
        {
            if (isActivated)
            {
                doDamageAfterExplosion = false;
                // Explode calls SetActive(false), so Update returns early from the next frame on
                // and the explosion fires once.
                Explode();

                if (OnZombieTroyApproachToShipAndExplode != null)
                {
                    OnZombieTroyApproachToShipAndExplode(this);
                }
            }
        }

        // Falling below -10 counts as death, delivered to every IDeath handler on this object.
        if (transform.position.y < -10)
        {
            ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) =>
            {
                x.OnDeath();
            });
        }
    }
    protected void shakeCamera()
    {
        // Shake strength grows with speed: at 3 units per second the third argument is 6.
        if (m_Rigidbody != null)
            PinballUtility.Instance.CameraShake(0.25f, 0.05f, 2.0f * m_Rigidbody.velocity.magnitude, 0);
    }
    protected override void FixedUpdate()
    {
        if (!isActivated)
        {
            return;
        }
        if (m_Rigidbody != null)
        {
            // Below 2.5 the troy counts as grounded. Landing after having been above 10 plays the
            // landing sound and a strong shake once.
            if (transform.position.y <= 2.5f)
            {
                if (isVeryHighUp == true)
                {
                    isVeryHighUp = false;
                    AudioManager.PlayAudio(singleAudioSource, sfx_OnLandOnGround);
                    PinballUtility.Instance.CameraShake(0.5f, 0.5f, 30, 0);
                }
                if (m_Rigidbody.velocity.magnitude >= minVelocityForRollingSound)
                {
                    // The repeating shake starts only while the rolling loop is silent, so it is
                    // scheduled once per rolling spell and cancelled when speed drops.
                    if (!rollingAudioSource.isPlaying)
                    {
                        InvokeRepeating("shakeCamera", 0, 0.25f);
                        AudioManager.PlayAudio(rollingAudioSource, sfx_RollingLoop, true);
                    }
                }
                else
                {
                    CancelInvoke("shakeCamera");
                    rollingAudioSource.Stop();
                }
                // The whole velocity vector, including its vertical part, is scaled down to the
                // cap.
                if (m_Rigidbody.velocity.sqrMagnitude > CurrentMaxForwardVelocity * CurrentMaxForwardVelocity)
                {
                    m_Rigidbody.velocity = m_Rigidbody.velocity.normalized * CurrentMaxForwardVelocity;
                }
                if (m_Rigidbody.velocity.z <= CurrentMaxForwardVelocity)
                {
                    Vector3 force = Vector3.forward;
                    // VelocityChange with acceleration times fixedDeltaTime adds acceleration per
                    // second to the velocity, whatever the mass.
                    m_Rigidbody.AddForce(force * CurrentAcceleration * Time.fixedDeltaTime, ForceMode.VelocityChange);
                }
            }
            else if (transform.position.y > 10)
            {
                isVeryHighUp = true;
            }
            // faint
            if (InFaint)
            {
                tempVelocity = m_Rigidbody.velocity;
                // If z or x is positive, both are zeroed and y is kept. Purely negative horizontal
                // motion is left alone.
                if (m_Rigidbody.velocity.z > 0 || m_Rigidbody.velocity.x > 0)
                {
                    tempVelocity.Set(0, m_Rigidbody.velocity.y, 0);
                    m_Rigidbody.velocity = tempVelocity;
                }
            }
        }
    }

    /// <summary>
    /// After the delay the troy explodes only if an IHealth component exists and is not dead.
    /// </summary>
    private IEnumerator AutoExplodeCoroutine(float delay)
    {

        yield return new WaitForSeconds(delay);
        // if not dead
        IHealth health = gameObject.GetComponent<IHealth>();
        if (health != null && !health.IsDead)
        {
            doDamageAfterExplosion = false;
            Explode();

            if (OnZombieTroyApproachToShipAndExplode != null)
            {
                OnZombieTroyApproachToShipAndExplode(this);
            }
        }
    }
    /// <summary>
    /// Deactivating first stops coroutines and per-frame logic. The maximum damage then goes to
    /// this object's own IOnAppyDamage handlers.
    /// </summary>
    public void Explode()
    {
        SetActive(false);
        ExecuteEvents.Execute<IOnAppyDamage>(gameObject, null, (x, y) =>
        {
            x.OnApplyDamage(CalculatedDamageData.Max, true);
        });
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);

        if (active)
        {
            // With no zombie data yet, a clone of the pooled Troy entry is handed to every
            // IAttributeContainerReference<Character> component.
            if (zombieInstance == null)
            {
                Zombie zombie = ZombiePool.Instance.GetZombie("Troy").Clone();
                ExecuteEvents.Execute<IAttributeContainerReference<Character>>(gameObject, null, (x, y) =>
                {
                    x.SetClassInstance(zombie);
                });
            }

            if (BattleController.Instance.CurrentLevelMode == LevelMode.survival)
            {
                Vector3 pos = transform.position;
                // In survival mode the troy starts at height 15, so it drops in and, being above
                // 10, plays the landing effects.
                pos.y = 15;
                transform.position = pos;
            }

            doDamageAfterExplosion = true;
            m_Rigidbody.isKinematic = false;
            // The handle is kept so OnDisable can stop this timer.
            autoExplodeCoroutine = StartCoroutine(AutoExplodeCoroutine(autoExplodeTime));
            // Each activation spawns a fresh set and appends it to the list.
            SpawnZombies();
        }
        else
        {
            // This also stops the auto-explode timer.
            StopAllCoroutines();
        }
    }
    /// <summary>
    /// Tiers 1 to 3 set the scale; any other tier keeps the current scale. The explosion damage is
    /// tier times troyExplodeDamage, so tier 3 gives 3600.
    /// </summary>
    public override void SetTier(int _tier)
    {
        base.SetTier(_tier);
        if (Tier == 1)
        {
            transform.localScale = initScale;
        }
        else if (Tier == 2)
        {
            transform.localScale = initScale * tier2_scale;
        }
        else if (Tier == 3)
        {
            transform.localScale = initScale * tier3_scale;
        }

        explodeDamage.damage = Tier * troyExplodeDamage;
    }
    /// <summary>
    /// fromPoint runs from the ball's last recorded position to the hit point, flattened.
    /// Vector3.Angle yields 0 to 180 degrees. With the default 160, every angle meets one side of
    /// the test, so the forward branch runs. Limits below 90 leave a side band between the limit
    /// and 180 minus it.
    /// </summary>
    public void OnBallHit(Collider ball, Vector3 position)
    {
        PinballPhysicalLogic pinballLogic = ball.GetComponent<PinballPhysicalLogic>();
        if (pinballLogic != null)
        {
            // must forward hit
            Vector3 frontPoint = pinballLogic.LastestPastFrame;
            Vector3 fromPoint = position - frontPoint;
            fromPoint.y = 0;
            float angle = Vector3.Angle(Vector3.forward, fromPoint);
            if (Mathf.Abs(angle) < validForwardHitAngle || Mathf.Abs(angle) > 180 - validForwardHitAngle)
            {
                // For fromPoint (3,0,4) the force is 25/2 = 12.5 times the multiplier, clamped to
                // maxBallHitForce. The normalized direction keeps only z, here 0.8, so the push is
                // 10 along z. Acceleration mode ignores mass.
                float force = (fromPoint.sqrMagnitude / 2) * ballHitForceCompareToVelocity;
                force = Mathf.Clamp(force, 0, maxBallHitForce);
                Vector3 direction = fromPoint.normalized;
                direction.x = direction.y = 0;
                m_Rigidbody.AddForce(force * direction, ForceMode.Acceleration);
                anim.Play(hit_forward);
            }
            else
            {
                anim.Play(hit_side);
            }
        }
    }
    /// <summary>
    /// On elite or solo difficulty t2_spawnee_ratio is set to 1 on this component from then on. The
    /// tier 3 roll comes first, then tier 2. With ratios 0.2 and 0.5, that is about 20% tier 3, 40%
    /// tier 2 and 40% tier 1. The zombie then gets its tier, level id, a revive with 1, activation
    /// and the ship as its target.
    /// </summary>
    public void ActivateZombie(GameObject zombie)
    {
        if (zombie != null)
        {
            zombie.SetActive(true);
            int tier = 1;
            if (BattleController.Instance.CurrentDifficulty == LevelDifficulty.elite || BattleController.Instance.CurrentDifficulty == LevelDifficulty.solo)
            {
                t2_spawnee_ratio = 1;
            }
            if (t3_spawnee_ratio > 0 && UnityEngine.Random.Range(0f, 1f) <= t3_spawnee_ratio)
            {
                tier = 3;
            }
            else if (t2_spawnee_ratio > 0 && UnityEngine.Random.Range(0f, 1f) <= t2_spawnee_ratio)
            {
                tier = 2;
            }
            else
            {
                tier = 1;
            }

            ExecuteEvents.Execute<IEvolvable>(zombie, null, (x, y) =>
            {
                x.SetTier(tier);
            });
            ExecuteEvents.Execute<ILevelID>(zombie, null, (x, y) =>
            {
                x.LevelID = BattleController.Instance.CurrentStageId;
            });

            ExecuteEvents.Execute<IEvolvable>(zombie, null, (x, y) =>
            {
                x.SetTier(tier);
            });

            ExecuteEvents.Execute<IRevive>(zombie, null, (x, y) =>
            {
                x.Revive(1);
            });
            ExecuteEvents.Execute<IActive>(zombie, null, (x, y) =>
            {
                x.SetActive(true);
            });
            ExecuteEvents.Execute<IAttackable>(zombie, null, (x, y) =>
            {
                x.SetAttackTarget(BattleController.Instance.ShipStim.gameObject);
            });
        }
    }
    /// <summary>
    /// Each ZombiePlaceholder child is initialized for the current difficulty. Each result is
    /// registered with the stage, stored and hidden until OnDeath.
    /// </summary>
    public void SpawnZombies(float duration = 99999)
    {

        if (zombieGroup != null)
        {
            for (int i = 0; i < zombieGroup.childCount; i++)
            {
                GameObject child = zombieGroup.GetChild(i).gameObject;
                ZombiePlaceholder placeholder = child.GetComponent<ZombiePlaceholder>();
                if (placeholder != null)
                {
                    GameObject newZombie = placeholder.Initialize(BattleController.Instance.CurrentDifficulty, zombiePlaceholderGroupParam, false, null);
                    if (newZombie != null)
                    {
                        BattleController.Instance.CurrentStage.AddZombie(newZombie);

                        zombies.Add(newZombie);
                        newZombie.SetActive(false);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Counts every child of zombieGroup, including any without a ZombiePlaceholder.
    /// </summary>
    public int GetAmount()
    {
        if (zombieGroup != null)
        {
            return zombieGroup.childCount;
        }
        return 0;
    }
    public int LevelID
    {
        get
        {
            return levelID;
        }
        set
        {
            levelID = value;
        }
    }

    // NOTE: deadway zero means it dies naturally, so we do random for the droplist here
    public void OnDeath(int deadWay = 0, bool random = true)
    {
        m_Rigidbody.isKinematic = true;
        // Reparenting to the stage keeps the group in the scene while the troy goes. It is placed
        // at ground level under the collider's centre with no rotation.
        zombieGroup.transform.SetParent(BattleController.Instance.CurrentStage.transform);
        Vector3 dropPosition = m_Collider.bounds.center;
        dropPosition.y = 0;
        zombieGroup.transform.position = dropPosition;
        zombieGroup.transform.rotation = Quaternion.identity;
        for (int i = 0; i < zombies.Count; i++)
        {
            ActivateZombie(zombies[i]);
        }
        // Clearing the list means a second OnDeath activates nothing more.
        zombies.Clear();
    }
    public void OnDisappear()
    {
        // Explode position
        if (doDamageAfterExplosion)
        {
            // Targets are skipped if they are this object or lack an active IActive. Whether a
            // target dies is decided from its HP before the damage lands. Targets that will die
            // are blown into the air with a landing callback; the rest fall down. Any attached
            // rigidbody also gets an explosion force over a reduced radius.
            Collider[] targets = Physics.OverlapSphere(transform.position, explosionRadius, (int)explosionLayermask);
            foreach (var target in targets)
            {
                if (target.gameObject == gameObject)
                {
                    continue;
                }
                if (!ExecuteEvents.CanHandleEvent<IActive>(target.gameObject) || !target.GetComponent<IActive>().IsActivated)
                {
                    continue;
                }
                bool willTargetDie = false;
                IHealth health = target.GetComponent<IHealth>();
                if (health != null)
                {
                    if (explodeDamage.damage >= health.CurrentHP)
                    {
                        willTargetDie = true;
                    }
                }
                ExecuteEvents.Execute<IOnAppyDamage>(target.gameObject, null, (x, y) =>
                {
                    x.OnApplyDamage(explodeDamage, true);
                });
                if (willTargetDie)
                {
                    ExecuteEvents.Execute<IFaintable>(target.gameObject, null, (x, y) =>
                     {
                         x.BlowIntoAir(explosionFaintDuration, true, OnFallOnGround);
                     });
                }
                else
                {
                    ExecuteEvents.Execute<IFaintable>(target.gameObject, null, (x, y) =>
                     {
                         x.FallDown(explosionFaintDuration, false, true, FallDownAnimWay.random);
                     });
                }
                if (target.attachedRigidbody != null)
                {
                    target.attachedRigidbody.AddExplosionForce(explosionForce, transform.position, explosionRadius * explosionImpactRadiusMulitplier, explosionUpModifier, ForceMode.Acceleration);
                }
            }
        }
    }

    /// <summary>
    /// Each target gets the delay scaled by a random 0.95 to 1.05. Null, inactive and prop-tagged
    /// targets are skipped. The coroutine runs on the zombie's own component.
    /// </summary>
    void ApplyDelayDamageToExplodedZombies(Collider[] targets, float delay)
    {
        if (targets != null && targets.Length > 0)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                var randomDelay = delay * UnityEngine.Random.Range(0.95f, 1.05f);

                if (targets[i] != null && targets[i].gameObject.activeSelf && !targets[i].gameObject.CompareTag(GlobalSettings.tag_prop))
                {
                    DamagableZombieLogic zombie = targets[i].GetComponent<DamagableZombieLogic>();
                    if (zombie != null)
                    {
                        zombie.StartCoroutine(zombie.ApplyDelayedDamage(explodeDamage, randomDelay));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Called when a blown-up target lands; if it is dead by then, its IDeath handlers get
    /// OnDisappear.
    /// </summary>
    private void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
    {
        // NOTE: execute order issue, we want to check device if it's still able to affect physics before enter faint
        IHealth health = go.GetComponent<IHealth>();
        if (health.IsDead)
        {
            ExecuteEvents.Execute<IDeath>(go, null, (x, y) =>
            {
                x.OnDisappear();
            });
        }
    }

    //IFaintable
    public bool EnterFaint(float duration = 9999)
    {
        InFaint = true;
        lastEnterFaintTime = Time.time;
        FaintDuration = duration;
        m_Rigidbody.velocity = Vector3.zero;
        return true;
    }

    public void ExitFaint()
    {
        InFaint = false;
    }

    #region unused
    /// <summary>
    /// These members report false or do nothing, so knockdown calls from another troy's explosion
    /// leave this one unaffected.
    /// </summary>
    public bool CanAffectPhysicalEffect
    {
        get
        {
            return false;
        }
    }

    public bool FallDown(float duration = 10, bool disableCollider = true, bool playAnim = true, FallDownAnimWay falldownAnimWay = FallDownAnimWay.random)
    {
        return false;
    }

    public void GetUp()
    {

    }

    public bool InFaint { get; set; }
    public float FaintDuration { get; set; }

    /// <summary>
    /// Restarts the current faint so its full duration counts from now.
    /// </summary>
    public void RefreshTimer()
    {
        lastEnterFaintTime = Time.time;
    }

    public bool IsFallDown { get; set; }

    public HitDegree MyHitDegree { get; set; }

    public bool BlowIntoAir(float duration, bool enableCollider, System.Action<GameObject, CharacterPhysics> delegateOnFallOnGround)
    {
        return false;
    }

    public void EnterHitRecovery(float faintTime, HitDegree hitDegree = HitDegree.mid, HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false)
    {
    }
    #endregion
}
