/*
 * Drives a pinball's rigidbody on every physics step. On the ground it adds a forward Z-axis pull,
 * in the air it adds extra Y gravity, and it also caps speed, optionally bounces the ball and
 * records recent positions. Radius, density and top speed live in three CustomAttribute values,
 * which ApplyBallPhysicalAttributes turns into scale and mass, either at once or through a short
 * scale-lerp coroutine. OnShoot, LandOnGround, LeaveGround and OnRetrieved move the ball between
 * air, ground and parked states by changing constraints and kinematic mode. Collisions land the
 * ball, update quest and accuracy counters, knock down enemies, play throttled hit sounds and
 * raise static events, while SetHomingTarget adds a timed pull toward a target.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[Serializable]
public class PinballPhysicalLogic : MonoBehaviour, IPinballOnRetrieved, IElemental, ISetClone
{
    /// <summary>
    /// Handlers can set keepDefaultLogic to false to stop the knockdown that OnCollisionEnter
    /// otherwise applies to a zombie hit by a launched ball.
    /// </summary>
    public delegate void OnPinballHitZombieFromBallistaShoot(PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic);
    public delegate void OnPinballLandOnGround(PinballPhysicalLogic pinball);
    /// <summary>
    /// The sender is the ball's GameObject and the target is the object it touched.
    /// </summary>
    public delegate void BallPhysicEvent(GameObject sender, GameObject target);

    #region Properties

    #region General
    public const float NORMAL_ADDITIONAL_GRAVITY = 0;
    /// <summary>
    /// Multiplier on Physics.gravity that YAxisGravity adds while airborne in rain, so at Unity's
    /// default gravity the ball gets about 21.6 units/s² of extra downward acceleration.
    /// </summary>
    public const float RAINY_ADDITIONAL_GRAVITY = 2.2f;

    /// <summary>
    /// While true, FixedUpdate skips the Z-axis pull on the ground, so the ball is not pushed off
    /// the spot between the flippers.
    /// </summary>
    public bool IsAtCenterOfBothFlippers { get; set; }
    /// <summary>
    /// Set by the first collision outside the flipper and default layers, and by LandOnGround; it
    /// turns on the airborne velocity clamp and bounce-mode damping. OnDisable and OnRetrieved
    /// clear it.
    /// </summary>
    protected bool hitObjectAfterShooting;
    #endregion

    #region Attributes
    public const float BASE_RADIUS = 1f;

    /// <summary>
    /// These base values are multiplied by the inspector multipliers once in Awake to seed the
    /// three attributes.
    /// </summary>
    public const float BASE_DENSITY = 1f;
    public const float BASE_MAXSPEED = 65f;

    public float radiusMutiplier = 1f;
    public float densityMutiplier = 1f;
    public float maxSpeedMutiplier = 1f;

    public float zAxisFocreMultiplier = 1f;
    /// <summary>
    /// After the ball has hit something, FixedUpdate clamps the airborne |x| and |z| velocity to
    /// this value and removes upward y velocity.
    /// </summary>
    public float max_XZspeed_afterHitInAir = 3f;

    /// <summary>
    /// Left at its default, which is no constraints; OnShoot applies it when the ball is launched.
    /// </summary>
    protected RigidbodyConstraints rigidbody_constraint_air;
    /// <summary>
    /// Freezing Y keeps a landed ball rolling on a plane. LandOnGround clears this bit again when
    /// the battle controller unlocks vertical movement.
    /// </summary>
    protected RigidbodyConstraints rigidbody_constraint_ground = RigidbodyConstraints.FreezePositionY;

    protected CustomAttribute maxSpeedAttribute = null;
    protected CustomAttribute radiusAttribute = null;
    protected CustomAttribute densityAttribute = null;

    protected Rigidbody m_rigidBody;
    protected SphereCollider m_collider;
    #endregion

    #region  Quest
    /// <summary>
    /// The three quest flags are read and reset on flipper contact in OnCollisionEnter to tell a
    /// whiff from a negative impact and to count accuracy.
    /// </summary>
    [HideInInspector]
    public bool quest_ballHitObject = false;
    [HideInInspector]
    public bool quest_ballHasTouchedFlipper = false;
    [HideInInspector]
    public bool quest_ballWasLaunched = false;
    #endregion

    #region Trail
    [Header("Trail")]
    public bool enableTrailOnGround;
    protected TrailRenderer trail = null;
    #endregion

    #region Weather
    [Header("Weather")]
    public GameObject ballHitRainyGroundFX = null;
    #endregion

    #region Ball Position Indicator
    [Header("Ball Position Indicator")]
    public GameObject fx_beamLight_prefab = null;
    /// <summary>
    /// Created in Awake as a separate object, and destroyed in OnDestroy or when SetClone(true) is
    /// called.
    /// </summary>
    private PinballBeamLight fx_beamLight_instance;
    #endregion

    #region Ball Position Prediction
    protected Vector3 tempVelocity;
    protected Vector3 gravityForce;
    protected Vector3 lastVelocity;
    /// <summary>
    /// Index 0 holds the newest position; FixedUpdate shifts the older entries toward the end.
    /// </summary>
    protected Vector3[] positionPastFrame;

    /// <summary>
    /// Must be set before Awake, because the array is allocated there with this length.
    /// </summary>
    protected int positionPastFrameLength = 15;
    #endregion

    #region Special Logic
    /// <summary>
    /// When true, FixedUpdate does not publish this ball's ground state, position or velocity to
    /// the battle controller.
    /// </summary>
    private bool ignoreStaticTransformInfo;
    #endregion

    #endregion

    #region SFX
    [Header("SFX")]
    protected AudioSource m_Audio;
    public LayerMask playHitSFXLayer;
    public LayerMask playSpecificSFXlayer;
    public AudioClip[] audio_generic_hitObject;
    public AudioClip[] audio_specific_hitObject;
    public AudioClip[] sfx_zombieHitByLaunchedBall;
    /// <summary>
    /// Indices into audio_specific_hitObject, played one per hit in order and wrapping back to the
    /// start.
    /// </summary>
    public int[] melody;

    protected int curretnNoteID = 0;
    protected int currentNote = 0;
    /// <summary>
    /// Starts far in the past so the first hit always passes the interval check in PlayHitSound.
    /// </summary>
    protected float lastPlayHitSFXTime = -99f;
    public float minPlayHitSFXInterval = 0.35f;
    #endregion

    #region Enemy Effects
    #region Fever Cobra
    [Header("Fever")]
    public float feverModeAcceleration = 60f;
    public float feverModeAccelerationThreshold = 10;
    #endregion

    #region Homing
    [Header("Homing Effect")]
    public int homing_force = 10;
    private GameObject homing_target = null;
    private float homing_timer = 0;
    private GameObject homing_fx_instance = null;
    /// <summary>
    /// When true, only hitting the homing target itself cancels homing; otherwise any enemy hit
    /// cancels it.
    /// </summary>
    private bool homing_protected = false;
    #endregion
    #endregion

    #region Event
    public static event OnPinballHitZombieFromBallistaShoot onPinballHitZombieFromBallistaShoot;
    public static event OnPinballLandOnGround OnLandOnground;
    /// <summary>
    /// LandOnGround raises this per-instance callback first and then the static OnLandOnground
    /// event.
    /// </summary>
    public System.Action<PinballPhysicalLogic> onLandOnGround;

    /// <summary>
    /// Invoked after scale and mass are updated, on both the instant path and the coroutine path.
    /// </summary>
    public System.Action<PinballPhysicalLogic> onPhysicAttributeApplied;
    #endregion

    #region Physic
    /// <summary>
    /// Counts bounces from 1 to 7. The 7th bounce sets maxBounce and the 8th wraps to 0 for a
    /// ground slam, so from a fresh start calls 1–6 are normal, call 7 is boosted and call 8 slams.
    /// </summary>
    protected int bounceIndex = 0;
    protected int maxBounceIndex = 7;

    /// <summary>
    /// Reusable buffer for OverlapSphereNonAlloc, created lazily on the first bounce; at most 15
    /// enemies are hit per slam.
    /// </summary>
    protected Collider[] bounceHeap = null;
    protected CalculatedDamageData bounceDamageData;

    protected GameObject fx_maxBounce_prefab;

    protected float lastBounceTime = 0;
    protected bool maxBounce = false;
    #endregion
    public Rigidbody MyRigidBody
    {
        get { return m_rigidBody; }
    }

    public bool IsOnGround
    {
        get
        {
            // The ball counts as grounded while its centre is below 0.51 of its world Y scale. At
            // scale 2 the threshold is 1.02, and a ball placed by AdjustVerticalPositionOnGround
            // with centre at 1.0 counts as grounded.
            return transform.position.y < (transform.lossyScale.y * 0.51f);
        }
    }

    public bool HasHitObjectAfterShooting
    {
        get { return hitObjectAfterShooting; }
    }

    public float currentMaxSpeed
    {
        get
        {
            // Attribute value times a global multiplier; with base 65 and a multiplier of 1.2 the
            // cap is 78 units/s.
            return (maxSpeedAttribute.CurrentValue) * SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler;
        }
    }

    public Vector3[] PositionPastFrame
    {
        get { return positionPastFrame; }
    }

    public Vector3 LastestPastFrame
    {
        // Returns the last array slot, which FixedUpdate fills with the oldest stored position, or
        // the current position if the history length is zero.
        get
        {
            if (positionPastFrame.Length == 0)
                return transform.position;

            return positionPastFrame[positionPastFrame.Length - 1];
        }
    }

    public Vector3 LastVelocity
    {
        get { return lastVelocity; }
    }

    public CustomAttribute MaxSpeedAttribute
    {
        get { return maxSpeedAttribute; }
    }

    public CustomAttribute RadiusAttribute
    {
        get { return radiusAttribute; }
    }

    public CustomAttribute DensityAttribute
    {
        get { return densityAttribute; }
    }

    public bool IsBallNearFlipper
    {
        get
        {
            // True when the stage origin's z minus the ball's z is under 5, which includes every
            // ball beyond the stage origin in +z.
            return SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - transform.position.z < 5f;
        }
    }

    public Vector3 YAxisGravity
    {
        get
        {
            // Has side effects: it rewrites additionalGravityMultiplier and yAxisGravity on each
            // read. The result is gravity × 2.2 in rain unless the controller ignores rain, and a
            // zero vector otherwise.
            if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather == Weather.rainy && !SingleInstance<BattleController>.Instance.ignoreRainyEffectOnBall)
                additionalGravityMultiplier = RAINY_ADDITIONAL_GRAVITY;
            else
                additionalGravityMultiplier = 0f;

            yAxisGravity = Physics.gravity * 1f * additionalGravityMultiplier;

            return yAxisGravity;
        }
    }


    public Vector3 ZAxisGravity
    {
        get
        {
            // Overwrites gravityForce on each read, returning (0, 0, 30 × controller multiplier),
            // for example (0, 0, 45) at multiplier 1.5.
            gravityForce = Vector3.forward;
            gravityForce.z = 30f * SingleInstance<BattleController>.Instance.pinballZAxisForceMultiplier;
            return gravityForce;
        }
    }


    protected float additionalGravityMultiplier = 1f;
    protected Vector3 yAxisGravity = Vector3.up;

    public static event BallPhysicEvent OnBallHitObject;

    #region MonoBehaviour API

    void OnEnable()
    {
        // Re-applies scale and mass without the lerp whenever the ball is activated, for example
        // when it is taken from a pool.
        ApplyBallPhysicalAttributes(true);
    }

    void OnDisable()
    {
        // Resets per-shot state so a reused ball starts clean; LeaveGround also clears homing and
        // UnpausePhysic leaves the body non-kinematic.
        IsAtCenterOfBothFlippers = false;
        hitObjectAfterShooting = false;
        gravityForce = Vector3.forward;

        bounceIndex = 0;
        maxBounce = false;

        homing_target = null;
        homing_protected = false;

        LeaveGround();
        UnpausePhysic();
    }

    void OnDestroy()
    {
        // The beam light is instantiated as its own object, not a child, so it has to be destroyed
        // explicitly.
        if (fx_beamLight_instance != null && fx_beamLight_instance.gameObject != null)
        {
            Destroy(fx_beamLight_instance.gameObject);
        }
    }

    void Awake()
    {
        m_rigidBody = GetComponent<Rigidbody>();
        m_collider = GetComponent<SphereCollider>();
        m_Audio = GetComponent<AudioSource>();

        positionPastFrame = new Vector3[positionPastFrameLength];
        trail = GetComponentInChildren<TrailRenderer>();

        // The attributes are created before the scene check so that the attribute properties and
        // GetMass still work where this component disables itself.
        maxSpeedAttribute = new CustomAttribute(BASE_MAXSPEED * maxSpeedMutiplier);
        radiusAttribute = new CustomAttribute(BASE_RADIUS * radiusMutiplier);
        densityAttribute = new CustomAttribute(BASE_DENSITY * densityMutiplier);

        if (GlobalGameController.currentScene != "BattleScene")
        {
            enabled = false;
            return;
        }

        if (fx_beamLight_instance == null && fx_beamLight_prefab != null)
        {
            GameObject _fx_beamLight_instance = Instantiate(fx_beamLight_prefab);
            fx_beamLight_instance = _fx_beamLight_instance.GetComponent<PinballBeamLight>();
            fx_beamLight_instance.SetBall(this);
        }

        // A zombie clone doesn't report its transform to the battle controller,
        // because its position teleports to and from the _instances list and it causes wrong information.
        if (gameObject.CompareTag(GlobalSettings.tag_zombie))
        {
            ignoreStaticTransformInfo = true;
        }
    }

    void FixedUpdate()
    {
        BattleController _battle = SingleInstance<BattleController>.Instance;

        // Clones and zombie clones skip this step so that only the main ball's state reaches the
        // battle controller.
        if (_battle != null && !isClone && !ignoreStaticTransformInfo)
        {
            _battle.LastPinballOnGround = IsOnGround;
            _battle.LastPinballPosition = transform.position;
            _battle.LastPinballVelocity = m_rigidBody.velocity;
        }

        if (_battle != null && _battle.CurrentBattleState != BattleController.State.inStage)
        {
            // Outside the inStage state the ball is held still on every step.
            m_rigidBody.velocity = Vector3.zero;
            return;
        }

        // A kinematic body means the ball is paused or parked, so no forces are applied.
        if (m_rigidBody.isKinematic)
            return;

        if (IsOnGround && SingleInstance<BattleController>.Instance.InCinematic)
        {
            m_rigidBody.velocity = Vector3.zero;
            return;
        }

        // Captured before any of this step's forces or clamps change the velocity.
        lastVelocity = m_rigidBody.velocity; // Last velocity is at this moment as current velocity.

        // The ground branch runs when grounded or when vertical movement is unlocked; otherwise
        // the air branch adds the rain gravity.
        if (IsOnGround || SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints)
        {
            if (!IsAtCenterOfBothFlippers)
            {
                m_rigidBody.AddForce(ZAxisGravity * zAxisFocreMultiplier, ForceMode.Acceleration);
            }

            // Homing force towards enemy's position.
            if (homing_target != null)
            {
                if (homing_timer > 0 && homing_target.activeSelf)
                {
                    // The timer counts down only while the target is active. When it reaches zero
                    // or the target is deactivated, homing is cleared and its VFX is hidden.
                    homing_timer -= Time.deltaTime;

                    Vector3 _distance = homing_target.transform.position - transform.position;
                    // Y is flattened so the homing pull stays horizontal and cannot lift the ball.
                    _distance.y = 0;
                    _distance.Normalize();

                    m_rigidBody.AddForce(_distance * homing_force, ForceMode.VelocityChange);
                }
                else
                {
                    SetHomingTarget(null, 0, false);
                }
            }
        }
        else
        {
            m_rigidBody.AddForce(YAxisGravity, ForceMode.Acceleration);

            // Force Z-axis gravity to pinball when the velocity on the Z-axis is really low.
            Vector3 _velocity = m_rigidBody.velocity;
            // This checks total speed, not only the z component, so any airborne ball slower than
            // 1 unit/s gets the forward pull.
            if (_velocity.sqrMagnitude < 1f)
                m_rigidBody.AddForce(ZAxisGravity, ForceMode.Acceleration);
        }

        if (!IsOnGround && hitObjectAfterShooting && !SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints)
        {
            tempVelocity.Set(m_rigidBody.velocity.x, m_rigidBody.velocity.y, m_rigidBody.velocity.z);

            // Example with a limit of 3: a velocity of (10, 5, -4) becomes (3, 0, -3).
            if (tempVelocity.y > 0)
                tempVelocity.y = 0;

            if (Mathf.Abs(tempVelocity.x) > max_XZspeed_afterHitInAir)
                tempVelocity.x = Mathf.Sign(tempVelocity.x) * max_XZspeed_afterHitInAir;
            if (Mathf.Abs(tempVelocity.z) > max_XZspeed_afterHitInAir)
                tempVelocity.z = Mathf.Sign(tempVelocity.z) * max_XZspeed_afterHitInAir;

            m_rigidBody.velocity = tempVelocity;
        }

        if (_battle.hasConstantBallForce)
        {
            if (IsOnGround)
                m_rigidBody.AddForce(_battle.constantBallForce, ForceMode.Acceleration);
        }

        if (_battle.keepPinballVelocityInSlowMotion)
        {
            // While slow motion changes the time scale, velocity compounds by 1.1 on each step;
            // the max-speed cap below bounds the growth.
            if (Time.timeScale > 0 && SingleInstance<PinballUtility>.Instance.slowMotion.additionTimeScaleMultiplier != 1)
            {
                m_rigidBody.velocity *= 1.1f;
            }
        }

        if (m_rigidBody.velocity.sqrMagnitude > currentMaxSpeed * currentMaxSpeed)
        {
            // Example: a speed of 100 with a cap of 65 is rescaled to 65 in the same direction.
            m_rigidBody.velocity = m_rigidBody.velocity.normalized * currentMaxSpeed;
        }

        if (_battle.addBounceForceToPinball)
        {
            // A bounce needs at least 1 s since the last flipper kick and since the last bounce, a
            // grounded ball, and more than 10 z-units from the stage origin.
            if (Time.time - FlipperPhysicalLogic._lastKickBallTime > 1f && IsOnGround && Time.time - lastBounceTime > 1f)
            {
                if (Mathf.Abs(_battle.CurrentStage.transform.position.z - transform.position.z) > 10f)
                    BounceVertically();
            }

            if (hitObjectAfterShooting)
            {
                Rigidbody _rd = m_rigidBody.GetComponent<Rigidbody>();
                // Uses the default ForceMode.Force, so this extra 3.5× gravity is divided by mass,
                // unlike the Acceleration forces above.
                if (transform.position.y > base.transform.lossyScale.y * 0.5f)
                    _rd.AddForce(1f * Physics.gravity * 3.5f);

                Vector3 _velocity = _rd.velocity;
                // Horizontal speed is clamped to ±30 normally; after the boosted 7th bounce,
                // horizontal motion is zeroed while airborne so the ball drops straight down.
                if (!maxBounce)
                {
                    _velocity.x = Mathf.Clamp(_velocity.x, -30f, 30f);
                    _velocity.z = Mathf.Clamp(_velocity.z, -30f, 30f);
                }
                else if (!IsOnGround)
                {
                    _velocity.x = 0;
                    _velocity.z = 0;
                }
                _rd.velocity = _velocity;
            }
        }

        // Shifts the history one slot toward the end, dropping the oldest entry, before storing
        // the current position at index 0.
        for (int i = positionPastFrame.Length - 1; i > 0; i--)
        {
            positionPastFrame[i] = positionPastFrame[i - 1];
        }

        positionPastFrame[0] = this.transform.position;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// This only clears the modifiers; scale and mass keep their old values until
    /// ApplyBallPhysicalAttributes runs.
    /// </summary>
    public void ClearAttributeModifier()
    {
        densityAttribute.ClearModifier();
        radiusAttribute.ClearModifier();
        maxSpeedAttribute.ClearModifier();
    }

    public void PausePhysic()
    {
        // Velocity is zeroed before the body is made kinematic, so the ball does not resume with
        // stale speed when unpaused.
        m_rigidBody.velocity = Vector3.zero;
        m_rigidBody.isKinematic = true;
    }

    public void UnpausePhysic()
    {
        m_rigidBody.isKinematic = false;
    }

    public void Accelerate(float ratio)
    {
        // A ratio of 0.5 multiplies velocity by 1.5; the next FixedUpdate still applies the speed
        // cap.
        m_rigidBody.velocity *= (1 + ratio);
    }

    public void Decelerate(float ratio)
    {
        // A ratio of 0.3 keeps 70% of the speed; any ratio of 1 or more stops the ball, and a
        // negative ratio speeds it up.
        float newRatio = 1 - ratio;
        if (newRatio < 0)
            newRatio = 0;

        m_rigidBody.velocity *= (newRatio);
    }

    public void SetScale(Vector3 scale)
    {
        // Bypasses the radius attribute, so the next ApplyBallPhysicalAttributes overwrites this
        // scale.
        transform.localScale = scale;
        AdjustVerticalPositionOnGround();
    }

    public void ToggleTrail(bool show)
    {
        if (trail != null)
            trail.enabled = show;
    }

    public void ApplyBallPhysicalAttributes(bool instantly = false)
    {
        // Ground state is read before the scale changes, because IsOnGround depends on scale.
        bool _isOnGround = IsOnGround;
        // An inactive object cannot run coroutines, so it always takes the instant path.
        if (instantly || !base.gameObject.activeInHierarchy)
        {
            // If there is still Coroutine active, terminate it.
            if (changeScaleCoroutine != null)
            {
                StopCoroutine(changeScaleCoroutine);
                changeScaleCoroutine = null;
            }
            transform.localScale = Vector3.one * radiusAttribute.CurrentValue;

            if (_isOnGround)
                AdjustVerticalPositionOnGround();

            m_rigidBody.mass = GetMass();
            if (onPhysicAttributeApplied != null)
                onPhysicAttributeApplied(this);
        }
        else
        {
            if (changeScaleCoroutine != null)
                StopCoroutine(changeScaleCoroutine);

            changeScaleCoroutine = StartCoroutine(ChangeScaleCoroutine(Vector3.one * radiusAttribute.CurrentValue, 30f, _isOnGround));
        }
    }

    private Coroutine changeScaleCoroutine = null;
    /// <summary>
    /// Each frame lerps from the current scale with a t that grows over 0.5 s, so it closes faster
    /// than linearly, then snaps to the target.
    /// </summary>
    private IEnumerator ChangeScaleCoroutine(Vector3 targetScale, float speed, bool isOnGround)
    {
        float timer = 0.5f;
        float time = 0;
        yield return new WaitUntil(() => {
            if (time < timer)
            {
                transform.localScale = Vector3.Lerp(transform.localScale, targetScale, time / timer);
                time += Time.deltaTime;
                return false;
            }

            transform.localScale = targetScale;
            return true;
        });

        // Passes false so the adjustment does not stop this coroutine and call
        // ApplyBallPhysicalAttributes again.
        if (isOnGround)
            AdjustVerticalPositionOnGround(false);

        m_rigidBody.mass = GetMass();
        if (onPhysicAttributeApplied != null)
            onPhysicAttributeApplied(this);

        changeScaleCoroutine = null;
        yield break;
    }

    public float GetMass()
    {
        // 4/3pi(r^3) = volume, volume * density = mass
        // But for easy calculation, use the following :
        float _radius = radiusAttribute.CurrentValue;
        float _density = densityAttribute.CurrentValue;
        // Simplified mass: radius 1.5 and density 2 give a mass of 3.
        return _radius * _density;
    }

    public void AdjustVerticalPositionOnGround(bool checkChangingScaleCoroutine = true)
    {
        // A running scale lerp is finished at once so the height is computed from the final scale;
        // the instant apply may call back here, but by then the coroutine reference is null.
        if (checkChangingScaleCoroutine && changeScaleCoroutine != null)
        {
            StopCoroutine(changeScaleCoroutine);
            changeScaleCoroutine = null;

            ApplyBallPhysicalAttributes(true);
        }

        // Puts the centre half the local scale above the parent's origin, which is the value
        // IsOnGround treats as grounded.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localScale.y * 0.5f, transform.localPosition.z);
    }

    public void OnShoot()
    {
        // Launches the ball into the air with no constraints and with gravity, then applies
        // attributes through the lerp because the ball is active.
        Rigidbody _rb = gameObject.GetComponent<Rigidbody>();
        _rb.isKinematic = false;
        _rb.constraints = rigidbody_constraint_air;
        _rb.useGravity = true;

        if (trail != null)
            trail.enabled = true;

        ApplyBallPhysicalAttributes();
    }

    public void LandOnGround()
    {
        // Landing counts as having hit something, so later airborne phases use the velocity clamp.
        hitObjectAfterShooting = true;

        AdjustVerticalPositionOnGround();
        m_rigidBody.constraints = rigidbody_constraint_ground;

        if (SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints)
            m_rigidBody.constraints &= ~RigidbodyConstraints.FreezePositionY;

        m_rigidBody.isKinematic = false;

        if (!enableTrailOnGround && trail != null)
            trail.enabled = false;

        if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather == Weather.rainy)
        {
            // In rain, landing keeps only 75% of the speed and spawns the splash effect at y 0.1.
            m_rigidBody.velocity *= 0.75f;
            if (ballHitRainyGroundFX != null)
            {
                Vector3 _position = transform.position;
                _position.y = 0.1f;

                // If the scene is missing the ball hit vfx prefab, don't spawn it.
                try { SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ballHitRainyGroundFX, _position, ballHitRainyGroundFX.transform.rotation); }
                catch { }
            }
        }

        if (onLandOnGround != null)
            onLandOnGround(this);

        if (OnLandOnground != null)
            OnLandOnground(this);

        // With bounce mode on, a landing more than 1 s after a flipper kick and more than 10
        // z-units from the stage origin bounces the ball again.
        if (SingleInstance<BattleController>.Instance.addBounceForceToPinball)
        {
            if (Time.time - FlipperPhysicalLogic._lastKickBallTime > 1f)
            {
                if (Mathf.Abs(SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - transform.position.z) > 10f)
                    BounceVertically();
            }
        }
    }

    public void LeaveGround()
    {
        // All constraints are removed so the ball can move vertically; homing is cancelled as
        // well.
        m_rigidBody.constraints = RigidbodyConstraints.None;

        SetHomingTarget(null, 0, false);
    }

    private void BounceVertically()
    {
        bounceIndex++;
        maxBounce = false;

        if (bounceIndex > maxBounceIndex)
        {
            bounceIndex = 0;
        }
        else if (bounceIndex == maxBounceIndex)
        {
            maxBounce = true;
        }

        lastBounceTime = Time.time;
        if (bounceHeap == null)
        {
            bounceHeap = new Collider[15];

            bounceDamageData = CalculatedDamageData.One;
            bounceDamageData.damage = 15;
        }

        // The wrap to 0 is the slam: camera shake, a smoke explosion and, within radius 4,
        // knockdown and 15 damage for each enemy collider found.
        if (bounceIndex == 0)
        {
            SingleInstance<PinballUtility>.Instance.CameraShake(1f, 0.8f, 45f);

            if (fx_maxBounce_prefab == null)
            {
                fx_maxBounce_prefab = Resources.Load("Prefabs/Particles/Particle_Explosion_Ground_Smoke_Large") as GameObject;
            }
            if (fx_maxBounce_prefab != null)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_maxBounce_prefab, transform.position, fx_maxBounce_prefab.transform.rotation);
            }

            int hitCount = Physics.OverlapSphereNonAlloc(transform.position, 4f, bounceHeap, GlobalSettings.enemyLayer);
            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    GameObject _target = bounceHeap[i].gameObject;
                    ExecuteEvents.Execute<IFaintable>(_target, null, (x, y) => x.FallDown(6f, false, true, FallDownAnimWay.random));
                    ExecuteEvents.Execute<IOnAppyDamage>(_target, null, (x, y) => x.OnApplyDamage(bounceDamageData));
                }
            }
        }

        float _force = 50;
        if (maxBounce)
            _force *= 2.5f;

        // Gravity y is negative, so this points up: at default gravity, 50 × 9.81 = 490.5 units/s²
        // for one step, or 2.5 times that on the boosted bounce.
        m_rigidBody.AddForce(-Vector3.up * Physics.gravity.y * _force, ForceMode.Acceleration);
    }

    public virtual void PlayHitSound(ref AudioClip[] clips, bool playSpecificAudio)
    {
        // Throttled in real time, so hits closer than minPlayHitSFXInterval are silent even in
        // slow motion.
        if (m_Audio != null && (Time.realtimeSinceStartup - lastPlayHitSFXTime) > minPlayHitSFXInterval)
        {
            lastPlayHitSFXTime = Time.realtimeSinceStartup;
            if (!playSpecificAudio)
                AudioManager.PlayAudio(m_Audio, clips);
            else
            {
                if (melody.Length > 0)
                {
                    if (curretnNoteID >= melody.Length)
                        curretnNoteID = 0;

                    currentNote = melody[curretnNoteID];

                    curretnNoteID += 1;

                    // A note index past the clip array plays nothing, but it still uses up the
                    // throttle window and advances the melody.
                    if (currentNote >= clips.Length)
                        return;
                    AudioManager.PlayAudio(m_Audio, clips[currentNote]);
                }
                else
                    AudioManager.PlayAudio(m_Audio, clips);
            }
        }
    }

    #endregion

    #region SFX
    protected bool ShouldIPlayHitSFX()
    {
        return m_Audio != null;
    }
    #endregion

    #region MonoBehaviour
    void OnCollisionEnter(Collision other)
    {
        // A paused or parked ball ignores collisions entirely.
        if (m_rigidBody != null && m_rigidBody.isKinematic)
            return;

        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
        {
            if (homing_protected)
            {
                if (other.gameObject == homing_target)
                    SetHomingTarget(null, 0, false);
            }
            else
            {
                SetHomingTarget(null, 0, false);
            }
        }

        // Landing is debounced to at most once per 0.1 s so that repeated ground contacts do not
        // rerun LandOnGround.
        if (CustomMethods.HasLayer((1 << other.gameObject.layer), GlobalSettings.groundLayer) && Time.time - lastFireOnGroundTime > 0.1f)
        {
            lastFireOnGroundTime = Time.time;
            LandOnGround();
        }

        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer) && other.gameObject.GetComponent<ZombieLogic>() != null)
        {
            quest_ballHitObject = true;
        }

        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.flipperLayer))
            if (other.gameObject.GetComponent<FlipperGameLogic>() != null)
            {


                // Flipper contact settles the last shot: a launched ball that hit nothing is a
                // negative impact, and an unlaunched, untouched ball that hit nothing is a whiff
                // and a miss.
                if (quest_ballWasLaunched && !quest_ballHitObject)
                    Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(+1, SimpleCounterQuest.countType.BallNegativeImpact);

                if (!quest_ballWasLaunched && !quest_ballHasTouchedFlipper && !quest_ballHitObject)
                {
                    Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(+1, SimpleCounterQuest.countType.BallWhiff);

                    SingleInstance<BattleController>.Instance.accuracyMisses++;
                }

                if (quest_ballHitObject)
                    SingleInstance<BattleController>.Instance.accuracyHits++;

                quest_ballWasLaunched = false;
                quest_ballHasTouchedFlipper = true;
            }

        // Only the first qualifying hit after a shot counts; an airborne ball that hits an enemy
        // plays the launch-hit sound and knocks the enemy down for the cannon's faint time unless
        // a handler vetoes it.
        if (!hitObjectAfterShooting && !CustomMethods.HasLayer(other.gameObject, GlobalSettings.flipperLayer | GlobalSettings.defaultLayer))
        {
            hitObjectAfterShooting = true;

            if (!IsOnGround && CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
            {
                AudioManager.PlayAudio(m_Audio, sfx_zombieHitByLaunchedBall);

                bool _do = true;
                if (onPinballHitZombieFromBallistaShoot != null)
                    onPinballHitZombieFromBallistaShoot(this, other.gameObject, ref _do);
                if (_do)
                    ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.FallDown(SingleInstance<BattleController>.Instance.Cannon.shootingFaintTime, false, true, FallDownAnimWay.random));
            }
        }

        // If a layer is in both masks, the generic sound wins and the melody does not advance.
        if (((1 << other.gameObject.layer) & playHitSFXLayer.value) != 0)
        {
            PlayHitSound(ref audio_generic_hitObject, false);
        }
        else if (((1 << other.gameObject.layer) & playSpecificSFXlayer.value) != 0)
        {
            PlayHitSound(ref audio_specific_hitObject, true);
        }

        if (OnBallHitObject != null)
            OnBallHitObject(gameObject, other.gameObject);
    }

    void OnTriggerEnter(Collider other)
    {
        // Triggers cancel homing with the same rules as collisions but do not land the ball or
        // update quests.
        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
        {
            if (homing_protected)
            {
                if (other.gameObject == homing_target)
                    SetHomingTarget(null, 0, false);
            }
            else
            {
                SetHomingTarget(null, 0, false);
            }
        }

        if (OnBallHitObject != null)
            OnBallHitObject(gameObject, other.gameObject);
    }
    #endregion

    #region IPinballOnRetrieved
    /// <summary>
    /// Starts far in the past so the first ground contact always lands.
    /// </summary>
    float lastFireOnGroundTime = -99f;
    public virtual void OnRetrieved()
    {
        // Resets the same shot state as OnDisable, but leaves the body kinematic and still so it
        // stops moving once retrieved.
        LeaveGround();
        IsAtCenterOfBothFlippers = false;
        hitObjectAfterShooting = false;
        gravityForce = Vector3.forward;

        // Pause the ball then remove from pool, because
        //  otherwise the ball will keep moving after goes in to the Cannon.
        // The ball may activate other logic.
        m_rigidBody.isKinematic = true;
        m_rigidBody.velocity = Vector3.zero;

        bounceIndex = 0;
    }
    #endregion

    #region IElemental
    public ElementType GetElement()
    {
        // Always reports no element; SetElement only forwards the element to the beam light.
        return ElementType.None;
    }

    public void SetElement(ElementType element)
    {
        if (fx_beamLight_instance != null)
        {
            fx_beamLight_instance.SetElement(element);
        }
    }
    #endregion

    #region ISetClone
    protected bool isClone = false;
    public void SetClone(bool clone)
    {
        // Clones lose their beam light and no longer publish state to the battle controller in
        // FixedUpdate.
        isClone = clone;
        if (isClone && fx_beamLight_instance != null)
        {
            // The PinballBeamLight GameObject is destroyed here together with its component.
            Destroy(fx_beamLight_instance.gameObject);
        }
    }
    #endregion

    #region Homing Code
    public void SetHomingTarget(GameObject _target, float duration, bool _homingProtected = false, bool overrideExistingHoming = true)
    {
        // With overrideExistingHoming false, an active target is kept and the call is ignored.
        if (!overrideExistingHoming && homing_target != null)
            return;
        homing_target = _target;

        // Clearing the target resets the timer and protection and hides the homing VFX without
        // destroying it.
        if (homing_target == null)
        {
            homing_timer = 0;
            homing_protected = false;

            if (homing_fx_instance != null)
                homing_fx_instance.gameObject.SetActive(false);
        }
        else
        {
            homing_protected = _homingProtected;
            homing_timer = duration;
        }
    }

    public void ShowHomingVfx(GameObject prefab)
    {
        // The VFX is instantiated once as a child of the ball and then reused by toggling it
        // active.
        if (homing_fx_instance == null && prefab != null)
        {
            homing_fx_instance = UnityEngine.Object.Instantiate(prefab, transform);
        }

        if (homing_fx_instance != null)
        {
            homing_fx_instance.gameObject.SetActive(true);
        }
    }
    #endregion
}
