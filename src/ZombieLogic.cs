/*
 * Runs one zombie's battle behaviour on top of its Rigidbody and Collider. It covers activation
 * with scaled attributes, choosing targets from stimuli, alerting, diving underground and crawling
 * out, faint, fall-down and airborne states, tier visuals, tier regression and mass modifiers.
 * Awake caches sibling components and the rigidbody's starting constraints, drag, scale, mass and
 * gravity, and OnDisable puts those values back and clears the transient flags so a pooled object
 * starts again from rest. Per-frame work runs only while activated. Animation, equipment, element
 * and colour changes go to other components on the same GameObject through ExecuteEvents.
 * EnterFaint, FallDown, BlowIntoAir and EnterHitRecovery all share faint state through
 * faintDuration and lastEnterFaintTime, which together give the remaining faint time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ZombieLogic : AbstractCharacterLogic, IStimulatable, IAttributeContainerReference<Character>, IFaintable, CharacterPhysics, IEvolvable, ICrawl, IRegression {
    /// <summary>
    /// Shared by every zombie: how many elite-eye effects are lit. SetTier raises it, and OnDisable
    /// and a drop to tier 1 lower it. It is floored at 0 after each decrement.
    /// </summary>
    public static int eliteEyeHaloAmount;

    private const float EXTRA_SIZE_PER_TIER = 0.1f;

    /// <summary>
    /// Sets how strongly the rigidbody is pulled back down after a blow. Lower values keep the
    /// zombie close to the ground.
    /// </summary>
    public float strongGravityFieldHeight = 0.5f;
    public string zombieName;
    public bool isBoss;
    public GameObject dropOnGroundFXPrefab;

    public AudioClip[] sfx_grunt;
    [Range(0f, 1f)]
    public float sfx_grunt_rate = 0.5f;
    public AudioClip[] sfx_digOutOfGround;

    protected Zombie zombieInstance;
    protected IPathMovable characterPathMove;
    protected IMovable characterMove;
    protected IAttackable characterAttackable;
    protected ISpellCaster spellCaster;
    protected IHealth characterHealth;
    protected IInvulnerable invulnerable;
    protected IDamagable damagble;

    /// <summary>
    /// Captured in Awake. ConstraintRigidbody restores these after FreeRigidboy or FreezeRigidbody
    /// replace the constraints.
    /// </summary>
    protected RigidbodyConstraints m_RigidboyContraints;
    protected Vector3 initScale;
    protected bool initUseGravity = true;
    protected float inAirGravityMultiplier = 2;

    protected GenericCharacterBody characterBody;
    protected InfoQueue infoQueue;

    /// <summary>
    /// The stimulus the zombie follows now, or StimulationInfo.Empty when there is none.
    /// GetStimulated weighs each new stimulus against it.
    /// </summary>
    protected StimulationInfo currentStimulationInfo = StimulationInfo.Empty;
    protected CustomAttribute massAttribute;
    protected float initDrag;
    protected float initAngularDrag;

    [Header("Tier")]
    public bool changeSizeOnHighTier = true;

    public static event Action<ZombieLogic> OnZombieActivated;
    public Action<ZombieLogic> delegateOnDiveUnderground;
    public Action<ZombieLogic> delegateOnCrawledOutOfGround;

    protected Color alertColor = new Color(1, 234f / 255, 0.1f);
    protected bool isKnownToPlayer;

    public GameObject[] fx_elite_eyes;
    public GameObject[] tier_2_objects;
    public GameObject[] tier_3_objects;
    /// <summary>
    /// Pushed as a rim colour change when the zombie reaches tier 3. Regress removes it by name
    /// before lowering the tier.
    /// </summary>
    protected EffectableObjectColorMod tier_3_colorMod;

    #region Monsterous Stuff
    [Header("Others")]
    public GameObject fx_hole_prefab;
    /// <summary>
    /// Set when a dive finishes and cleared in OnCrawledOntoGround. While it is set, GetStimulated
    /// refuses stimuli and FixedUpdate adds no constant force.
    /// </summary>
    [HideInInspector] public bool isUnderground;
    public float crawlTime = 3;
    public float diveTime = 3;
    protected Coroutine crawlCoroutine;
    protected GameObject fx_hole;
    #endregion

    private bool isStimulated;
    protected bool inFaint;
    protected bool isFallDown;
    [HideInInspector] public bool isInTheAir;
    protected float faintDuration;
    protected float lastEnterFaintTime;
    protected float resetColliderAfterFalldownTimer;
    private HitDegree initHitDefense;
    /// <summary>
    /// Called from OnCollisionEnter on the first ground contact after BlowIntoAir. It is read and
    /// replaced through delegateOnFallOnGround and nulled in OnDisable.
    /// </summary>
    private Action<GameObject, CharacterPhysics> OnFallOnGround;

    /// <summary>
    /// When false, FallDown and BlowIntoAir do not move the zombie; each turns into a 2 second hit
    /// recovery and returns false.
    /// </summary>
    public bool canAffectPhysicalEffect = true;
    protected bool initCanAffectPhysicalEffect = true;
    public HitDegree hitDefense = HitDegree.mid;
    /// <summary>
    /// Scales the faint time of EnterHitRecovery when the zombie is not already fainted. A value of
    /// zero or below skips that faint, so no hit animation plays either.
    /// </summary>
    public float hitRecoverTimeMultiplier = 1f;

    public ZombieLogic(){
    }

    #region Getter and Setter
    public Zombie ZombieInstance {
        get {
            return zombieInstance;
        }
    }

    public override string CharacterName {
        get {
            return zombieName;
        }
    }

    public bool isDiving {
        get;
        set;
    }

    public bool isCrawling {
        get;
        set;
    }

    public bool IsUnderground {
        get {
            return isUnderground;
        }
    }

    public float lastCrawlTime {
        get;
        set;
    }
    #endregion

    #region MonoBehaviour Event
    /// <summary>
    /// Subscribes to player discovery news; OnDisable removes the same handler, so the two calls
    /// must stay paired. It also clears the dive and crawl flags and hides the tier objects until
    /// SetTier shows them again.
    /// </summary>
    protected virtual void OnEnable() {
        Player.OnPlayerMetNewZombieCallbackList.Add(Handle_Player_OnPlayerMetNewZombie);

        isCrawling = false;
        isDiving = false;

        HideTierObjects();
    }

    /// <summary>
    /// Hides every tier-specific object.
    /// </summary>
    void HideTierObjects() {
        for (int i = 0; i < tier_2_objects.Length; i++) {
            tier_2_objects[i].SetActive(false);
        }
        for (int i = 0; i < tier_3_objects.Length; i++) {
            tier_3_objects[i].SetActive(false);
        }
    }

    /// <summary>
    /// Undoes everything a battle run changed, so the object can be re-enabled from a pool in its
    /// initial state. Stopping all coroutines first ends any dive, crawl or alert in progress
    /// before their flags are reset below.
    /// </summary>
    protected virtual void OnDisable() {
        Player.OnPlayerMetNewZombieCallbackList.Remove(Handle_Player_OnPlayerMetNewZombie);

        StopAllCoroutines();

        isUnderground = false;
        IsFallDown = false;
        InFaint = false;
        isInTheAir = false;
        isActivated = false;
        isStimulated = false;
        ConstraintRigidbody();

        // With -99 and 0, RestFaintDuration comes out strongly negative, so nothing takes this as
        // an unfinished faint.
        lastEnterFaintTime = -99f;
        faintDuration = 0f;

        delegateOnFallOnGround = null;
        delegateOnCrawledOutOfGround = null;
        delegateOnCharacterActivated = null;

        hitDefense = initHitDefense;
        currentStimulationInfo = StimulationInfo.Empty;
        ResetMass();
        m_Rigidbody.useGravity = initUseGravity;
        canAffectPhysicalEffect = initCanAffectPhysicalEffect;

        // Tells every IMovable on the object that it may move again.
        ExecuteEvents.Execute(gameObject, null, (ExecuteEvents.EventFunction<IMovable>)((x, y) => { x.IsMovable = true; }));

        // A hole effect still held here belongs to a dive or crawl that was cut short. It goes
        // back to the pool instead of being left in the scene.
        if (fx_hole != null) {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_hole);
            fx_hole = null;
        }

        // Only eyes that are lit lower the shared counter, so it stays matched to the effects
        // actually showing.
        for (int i = 0; i < fx_elite_eyes.Length; i++) {
            if (fx_elite_eyes[i] != null && fx_elite_eyes[i].activeSelf) {
                fx_elite_eyes[i].SetActive(false);
                eliteEyeHaloAmount--;
                eliteEyeHaloAmount = Mathf.Max(eliteEyeHaloAmount, 0);
            }
        }

        // Removes the attribute modifiers SetActive(true) added, so the next activation does not
        // stack them again.
        if (zombieInstance != null) {
            zombieInstance.ClearAttributeModifier();
        }
    }

    /// <summary>
    /// Caches sibling components and records the rigidbody and scale values that OnDisable,
    /// ConstraintRigidbody, ResetMass and InitScale later restore. Runs before SetTier or InitScale
    /// can read initScale.
    /// </summary>
    protected virtual void Awake() {
        m_Collider = GetComponent<Collider>();
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Effectable = GetComponent<EffectableObject>();
        characterMove = GetComponent<IMovable>();
        characterPathMove = GetComponent<IPathMovable>();
        characterAttackable = GetComponent<IAttackable>();
        m_RigidboyContraints = m_Rigidbody.constraints;
        damagble = GetComponent<IDamagable>();
        m_Audio = GetComponent<AudioSource>();
        characterHealth = GetComponent<IHealth>();
        invulnerable = GetComponent<IInvulnerable>();
        initDrag = m_Rigidbody.drag;
        initAngularDrag = m_Rigidbody.angularDrag;
        // lossyScale is the world scale. InitScale later writes localScale from it, so the two
        // match only while the parent is unscaled.
        initScale = transform.lossyScale;
        // A center of mass 0.75 units above the pivot changes how the body tips and spins once
        // FreeRigidboy removes the rotation constraints.
        m_Rigidbody.centerOfMass = Vector3.up * 0.75f;
        characterBody = GetComponent<GenericCharacterBody>();
        spellCaster = GetComponent<ISpellCaster>();
        infoQueue = GetComponent<InfoQueue>();

        // Saved so OnDisable can undo runtime changes made through MyHitDegree.
        initHitDefense = hitDefense;
        // The base value is the rigidbody's mass at start. Mass modifiers are applied on top of it
        // and ResetMass returns to it.
        massAttribute = new CustomAttribute(m_Rigidbody.mass);
        initUseGravity = m_Rigidbody.useGravity;
        initCanAffectPhysicalEffect = canAffectPhysicalEffect;
    }

    /// <summary>
    /// Runs only while activated, so faint timing and the collider timer are paused while the
    /// zombie is inactive.
    /// </summary>
    protected virtual void Update() {
        if (!IsActivated) {
            return;
        }

        // FallDown sets this timer to 0.5 s. Once it drops below zero, the next frame zeroes it
        // and turns the collider back on if the zombie is still lying down.
        if (resetColliderAfterFalldownTimer > 0) {
            resetColliderAfterFalldownTimer -= Time.deltaTime;
        } else if(resetColliderAfterFalldownTimer < 0) {
            resetColliderAfterFalldownTimer = 0;
            if (isFallDown) {
                ToggleCollider(true);
            }
        }

        // Ends the faint once the time since lastEnterFaintTime reaches faintDuration. For
        // example, entering at t=10 with 3 s ends it on the first frame at t>=13.
        if (InFaint && (Time.time - lastEnterFaintTime) >= faintDuration) {
            ExitFaint();
        }
    }

    /// <summary>
    /// When inactive and dead, the zombie gets twice the gravity vector as extra force each step
    /// while above y=0, which pulls the body down faster. When active and above ground, the
    /// battle-wide constant force applies only inside a thin band around y=0 (-0.01 to 0.02), so
    /// airborne or sunken zombies are not pushed.
    /// </summary>
    protected virtual void FixedUpdate() {
        if (!isActivated) {
            if (characterHealth.IsDead) {
                if (transform.position.y > 0) {
                    m_Rigidbody.AddForce(Physics.gravity * 2);
                }
            }
            return;
        }

        if (m_Rigidbody != null && !isUnderground && SingleInstance<BattleController>.Instance.hasConstantZombieForce) {
            if (transform.position.y >= -0.01f) {
                if (transform.position.y <= 0.02f) {
                    m_Rigidbody.AddForce(SingleInstance<BattleController>.Instance.constantZombieForce, ForceMode.Acceleration);
                }
            }
        }
    }

    /// <summary>
    /// Reacts only to colliders on the ground layer mask; the layer index is turned into a
    /// single-bit mask for the test.
    /// </summary>
    void OnCollisionEnter(Collision collision) {
        if (CustomMethods.HasLayer(1 << collision.collider.gameObject.layer, GlobalSettings.groundLayer)) {
            // Landing after BlowIntoAir: if at least 0.5 s of faint remain, the zombie falls down
            // for that remaining time with its collider left on.
            if (isInTheAir) {
                isInTheAir = false;

                if (RestFaintDuration >= 0.5f) {
                    FallDown(duration: RestFaintDuration, disableCollider: false);
                }

                // A living zombie is snapped to y=0 and set upright, keeping only its yaw, then
                // frozen in place until ConstraintRigidbody releases it.
                if (!characterHealth.IsDead) {
                    Vector3 onGroundPos = transform.position;
                    onGroundPos.y = 0;
                    transform.position = onGroundPos;
                    Vector3 rota = transform.rotation.eulerAngles;
                    rota.x = rota.z = 0;
                    transform.rotation = Quaternion.Euler(rota);
                    FreezeRigidbody();
                }
                if (dropOnGroundFXPrefab != null) {
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(dropOnGroundFXPrefab, transform.position, dropOnGroundFXPrefab.transform.rotation);
                }
                // This invokes the one-shot callbacks BlowIntoAir adds, along with any callback
                // set directly through delegateOnFallOnGround.
                if (OnFallOnGround != null) {
                    OnFallOnGround(gameObject, this);
                }
            } else if (characterHealth.IsDead) {
                m_Collider.enabled = false;
                FreezeRigidbody();
            }
        }
    }
    #endregion

    #region AbstractCharacterLogic Interface
    /// <summary>
    /// Per-zombie copies of the global modifiers, which OwnCopy reuses on later activations.
    /// </summary>
    AttributeModifier ownHpMod, ownAttackMod, ownElemAttackMod;

    /// <summary>
    /// Deactivating only clears the flag; activating records player knowledge, resets the stimulus
    /// and adds the attribute modifiers before raising the activation events.
    /// </summary>
    public override void SetActive(bool active) {
        isActivated = active;

        if (active) {
            m_Effectable.SetActive(true);
            // KnowZombie and MeetNewZombie use the name together with the tier, so a tier 2 zombie
            // counts as a different entry than tier 1.
            isKnownToPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer.KnowZombie(zombieInstance.Name, Tier);
            if (!isKnownToPlayer) {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.MeetNewZombie(zombieName, Tier, isBoss);
            }
            currentStimulationInfo = StimulationInfo.Empty;

            BattleController bc = SingleInstance<BattleController>.Instance;

            // Each zombie scales its own copies, so the shared global modifiers stay as they are.
            AttributeModifier hpMod = AttributeModifier.OwnCopy(ref ownHpMod, bc.GlobalZombieHpMod);
            AttributeModifier attackMod = AttributeModifier.OwnCopy(ref ownAttackMod, bc.GlobalZombieAttackMod);
            AttributeModifier elemAttackMod = AttributeModifier.OwnCopy(ref ownElemAttackMod, bc.GlobalZombieElemAttackMod);
            AttributeModifier moveSpeedMod = bc.GlobalZombieMovespeedMod;
            AttributeModifier attackIntervalMod = bc.GlobalZombieAttackIntervalMod;

            // The tier buff is a percentage, so 200 becomes 2.0. Values below 0.1 are raised to
            // 0.1, so the scaled bonus below never shrinks to nothing or flips sign.
            float hpMultiplier = zombieInstance.GetGlobalBuffMultiplierAtTier(Tier, CharacterAttributeName.Health) / 100.0f;
            float attackMultiplier = zombieInstance.GetGlobalBuffMultiplierAtTier(Tier, CharacterAttributeName.Attack) / 100.0f;

            hpMultiplier = Mathf.Max(0.1f, hpMultiplier);
            attackMultiplier = Mathf.Max(0.1f, attackMultiplier);

            // Only the part of the modifier above 1 is scaled. For example, a global value of 1.5
            // with multiplier 2 gives 1 + 0.5*2 = 2, and with multiplier 0.1 gives 1.05.
            hpMod.value = 1 + (hpMod.value - 1) * hpMultiplier;
            attackMod.value = 1 + (attackMod.value - 1) * attackMultiplier;
            elemAttackMod.value = 1 + (elemAttackMod.value- 1) * attackMultiplier;
            zombieInstance.GetAttribute((int)CharacterAttributeName.Health).AddModifier(hpMod);
            zombieInstance.GetAttribute((int)CharacterAttributeName.Attack).AddModifier(attackMod);
            zombieInstance.GetAttribute((int)CharacterAttributeName.ElementAttack).AddModifier(elemAttackMod);
            // Move speed and attack interval add the shared global modifiers themselves, not
            // copies.
            zombieInstance.GetAttribute((int)CharacterAttributeName.MovementSpeed).AddModifier(moveSpeedMod);
            zombieInstance.GetAttribute((int)CharacterAttributeName.AttackInterval).AddModifier(attackIntervalMod);

            // Shrinks health by the player's health-reduction cards for this zombie. For example,
            // a total of 0.2 adds a 0.8 multiplier.
            zombieInstance.GetAttribute((int)CharacterAttributeName.Health).AddModifier(new AttributeModifier(1 - Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(zombieInstance.Name, ZombieData.ZombieCardType.ZombieHealthReduction), AttributeModifierAlgorithmType.LinearMultiplication));

            // MaxHP takes the fully modified health, truncated to an int, so it is set only after
            // all health modifiers are in place.
            characterHealth.MaxHP = (int)zombieInstance.GetAttribute((int)CharacterAttributeName.Health).CurrentValue;

            if (delegateOnCharacterActivated != null) {
                delegateOnCharacterActivated(this);
            }

            if (OnZombieActivated != null) {
                OnZombieActivated(this);
            }
        }
    }

    public override void EnterPhase(int phase) {
    }
    #endregion

    #region Alert
    /// <summary>
    /// Targets the battle's ship stimulus without the "!" popup.
    /// </summary>
    public void AlertAndAttackShip(){
        Alert(SingleInstance<BattleController>.Instance.ShipStim, spawnAttentionFX: false);
    }

    /// <summary>
    /// The attack target changes on every call. The alert sequence starts only when none is
    /// running, so repeated alerts during one sequence just switch the target.
    /// </summary>
    public virtual void Alert(GameObject target, bool spawnAttentionFX = true){
        if (characterAttackable != null) {
            characterAttackable.StopAttack();
            characterAttackable.SetAttackTarget(target);
        }
        if (!isStimulated){
            isStimulated = true;
            StartCoroutine(AlertCoroutine(target, spawnAttentionFX));
        }
    }

    /// <summary>
    /// Waits until the zombie is active and not crawling. It then shows the optional "!" popup and
    /// plays the alert animation, turns toward the target, and holds for 1.75 s. The sequence ends
    /// early if the zombie is deactivated, loses isStimulated, faints, is paused, or the target
    /// disappears. isStimulated is cleared at the end in every case, which lets the next Alert
    /// start a new sequence.
    /// </summary>
    IEnumerator AlertCoroutine(GameObject target, bool spawnAttentionFX = true) {
        float timer = 1.75f;
        bool faceTarget = false;

        yield return new WaitUntil(()=> isActivated && !isCrawling);

        if (spawnAttentionFX && characterBody != null && characterBody.headTop != null) {
            // The popup sits 0.2 units per unit of local Y scale above the head top, but it keeps
            // the body's own X and Z.
            Vector3 popTextWorldPos = (Vector3.up * 0.2f * transform.localScale.y) + characterBody.headTop.position;
            popTextWorldPos.x = transform.position.x;
            popTextWorldPos.z = transform.position.z;
            SingleInstance<PinballUtility>.Instance.PopupInWorldCanvas(popTextWorldPos, "!", alertColor, style: UIDynamicText.PopupStyle.keep);
        }

        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => { x.OnAnimAlert(); });
        // The predicate runs once per frame. RotateTo is called each frame until it reports the
        // target faced, and only then does the 1.75 s timer count down by deltaTime.
        yield return new WaitUntil(()=> {
            if (!isActivated || !isStimulated || InFaint || SingleInstance<BattleController>.Instance.PauseZombieBehavior) {
                return true;
            }
            if (target == null || !target.activeSelf) {
                return true;
            }

            if (!faceTarget) {
                if (characterMove.RotateTo(target.transform.position)) {
                    faceTarget = true;
                };
                return false;
            }

            if (timer < 0) {
                return true;
            }
            timer -= Time.deltaTime;
            return false;
        });

        isStimulated = false;
    }
    #endregion

    #region Underground

    /// <summary>
    /// The callback replaces any earlier one, and the info queue is reset before the dive starts.
    /// </summary>
    public virtual void DiveUnderground(Action<ZombieLogic> onDiveUnderground = null) {
        delegateOnDiveUnderground = onDiveUnderground;

        if (infoQueue != null) {
            infoQueue.Reset();
        }
        StartCoroutine(DiveUndergroundCoroutine());
    }

    /// <summary>
    /// The body becomes kinematic so physics cannot move it during the dig-in animation. After
    /// diveTime the zombie drops to y=-15. The hole is shrunk and its reference cleared before the
    /// callback runs, so OnDisable does not pool it a second time.
    /// </summary>
    protected virtual IEnumerator DiveUndergroundCoroutine(){
        isDiving = true;
        m_Rigidbody.isKinematic = true;

        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => { x.OnAnimDigIn(); });
        if (fx_hole_prefab != null) {
            Vector3 spawnPos = transform.position;
            spawnPos.y = 0;
            // The hole is placed at ground level under the zombie, sized to its transform, and
            // turned to a random yaw.
            fx_hole = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hole_prefab, spawnPos, fx_hole_prefab.transform.rotation);
            fx_hole.GetComponent<TombHoleLogic>().SetSize(transform);
            fx_hole.GetComponent<TombHoleLogic>().Expand();
            fx_hole.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0.0f, 360.0f), 0);
        }

        yield return new WaitForSeconds(diveTime);
        DiveUndergroundImmediatelly();

        if (fx_hole != null) {
            fx_hole.GetComponent<TombHoleLogic>().Shrink();
            fx_hole = null;
        }
        if (delegateOnDiveUnderground != null) {
            delegateOnDiveUnderground(this);
        }
    }

    /// <summary>
    /// Skips the animation and wait: it marks the zombie underground at once and parks it kinematic
    /// at y=-15, out of the ground band used by IsOnGround and FixedUpdate.
    /// </summary>
    public virtual void DiveUndergroundImmediatelly(){
        isDiving = false;
        isUnderground = true;

        Vector3 pos = transform.position;
        m_Rigidbody.isKinematic = true;
        pos.y = -15;
        transform.position = pos;
    }

    /// <summary>
    /// Marks the zombie as crawling, opens a hole at ground level, plays the dig sound and
    /// animation, and makes the body non-kinematic. A crawl already running is stopped first, so
    /// only one timer can finish the crawl.
    /// </summary>
    public virtual void CrawlOntoGround(Action<ZombieLogic> onOutOfGround = null) {
        isCrawling = true;

        Vector3 inGroundPos = transform.position;
        inGroundPos.y = 0;
        if (fx_hole_prefab != null) {
            fx_hole = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hole_prefab, inGroundPos, fx_hole_prefab.transform.rotation);
            fx_hole.GetComponent<TombHoleLogic>().SetSize(transform);
            fx_hole.GetComponent<TombHoleLogic>().Expand();
            fx_hole.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0.0f, 360.0f), 0);
        }
        AudioManager.PlayAudio(m_Audio, sfx_digOutOfGround);

        m_Rigidbody.isKinematic = false;
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => { x.OnAnimDigOut(); });
        delegateOnCrawledOutOfGround = onOutOfGround;

        if (crawlCoroutine != null) {
            StopCoroutine(crawlCoroutine);
        }
        crawlCoroutine = StartCoroutine(CrawlCoroutine());
    }

    /// <summary>
    /// Waits one frame before snapping to y=0, then waits crawlTime before finishing the crawl and
    /// stamping lastCrawlTime.
    /// </summary>
    protected IEnumerator CrawlCoroutine() {
        yield return null;
        Vector3 pos = transform.position;
        pos.y = 0;
        transform.position = pos;

        yield return new WaitForSeconds(crawlTime);

        OnCrawledOntoGround();
        lastCrawlTime = Time.time;
    }

    /// <summary>
    /// Public so the crawl can be finished directly. It clears all three underground flags and
    /// closes the hole. The callback fires at most once, because it is nulled right after it runs.
    /// </summary>
    public void OnCrawledOntoGround() {
        isUnderground = false;
        isCrawling = false;
        isDiving = false;

        if (fx_hole != null) {
            fx_hole.GetComponent<TombHoleLogic>().Shrink();
            fx_hole = null;
        }
        if (delegateOnCrawledOutOfGround != null) {
            delegateOnCrawledOutOfGround (this);
            delegateOnCrawledOutOfGround = null;
        }
    }

    #endregion

    #region IStimulable Event
    /// <summary>
    /// Unsubscribes first, so each subscription from GetStimulated fires only once. If the dead
    /// object was the current stimulus sender or the attack target, the stimulus and target are
    /// dropped. A MissingReferenceException from a destroyed sender is caught, and the handler then
    /// returns without changes.
    /// </summary>
    protected virtual void HandleOnDamagableObjectDie(DamagableLogic target) {
        target.delegateOnDeath -= HandleOnDamagableObjectDie;

        if (characterAttackable == null) {
            return;
        }

        if (currentStimulationInfo.sender != null) {
            try {
                if (target.gameObject == currentStimulationInfo.sender.GetGameObject() || target.gameObject == characterAttackable.AttackTarget) {
                    currentStimulationInfo = StimulationInfo.Empty;
                    characterAttackable.StopAttack();
                    characterAttackable.SetAttackTarget(null);
                }
            } catch (MissingReferenceException) {
                
            }
        }
    }

    /// <summary>
    /// Registered in OnEnable. When the player meets a zombie with the same name and tier, this
    /// zombie is marked as known too.
    /// </summary>
    private void Handle_Player_OnPlayerMetNewZombie(Player player, string zombie, int tier) {
        if (zombie == zombieName && Tier == tier) {
            isKnownToPlayer = true;
        }
    }

    #endregion
    public bool canStimulated {
        get {
            return _canStimulated;
        }
        set {
            _canStimulated = value;
        }
    }
    bool _canStimulated = true;

    public StimulationInfo CurrentStimulationInfo{
        get {
            return currentStimulationInfo;
        }
    }

    public bool IsStimulated{
        get {
            return isStimulated;
        }
    }

    /// <summary>
    /// Returns false without changing anything when the zombie is inactive, underground, crawling,
    /// diving, unable to take stimuli, without an attacker, more than 27 units along Z from the
    /// current stage, or of another element (ElementType.None matches any element). A zombie with a
    /// live current sender then keeps it unless the new stimulus has a sender, is not a repeat of
    /// the current target, and has a priority value no higher. On equal priority, the nearer sender
    /// wins, and a tie goes to the newcomer.
    /// </summary>
    public bool GetStimulated(StimulationInfo info){
        if (!isActivated || (isUnderground || isCrawling || isDiving || !canStimulated || characterAttackable == null)) {
            return false;
        }
        if (SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - transform.position.z > 27) {
            return false;
        }
        if (!(info.elemenType.Equals(zombieInstance.Element) || info.elemenType.Equals(ElementType.None))) {
            return false;
        }
        if (currentStimulationInfo.sender != null && currentStimulationInfo.sender.GetGameObject() != null) {
            if (info.sender == null) {
                return false;
            }
            if (info.sender.Equals(currentStimulationInfo.sender) && characterAttackable.AttackTarget == info.sender.GetGameObject()) {
                return false;
            }
            // A lower priority number wins. For example, a current priority of 1 rejects a
            // newcomer with 2, and a current priority of 2 gives way to a newcomer with 1.
            if (currentStimulationInfo.priority < info.priority) {
                return false;
            }
            if (currentStimulationInfo.priority == info.priority && currentStimulationInfo.sender != null) {
                float currentDisSqr = (transform.position - currentStimulationInfo.sender.GetGameObject().transform.position).sqrMagnitude;
                float newDisSqr = (transform.position - info.sender.GetGameObject().transform.position).sqrMagnitude;
                if (newDisSqr > currentDisSqr) {
                    return false;
                }
            }
        } else if (currentStimulationInfo.type != StimulationType.None) {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
                Debug.LogError("stimulator is null");
            }
        }

        // Attack stimuli take effect only if SetAttackTarget accepts the sender. The zombie then
        // subscribes to the sender's death and raises an alert.
        if (info.type.Equals(StimulationType.Attack)) {
            if (characterAttackable.SetAttackTarget(info.sender.GetGameObject())) {
                currentStimulationInfo = info;
                var newInfo = info.sender.GetGameObject();
                newInfo.GetComponent<DamagableLogic>().delegateOnDeath += HandleOnDamagableObjectDie;
                Alert(newInfo, currentStimulationInfo.showFx);
            }
        }else if (info.type.Equals(StimulationType.MoveTo)) {
            currentStimulationInfo = info;
            info.sender.GetGameObject().GetComponent<DamagableLogic>().delegateOnDeath += HandleOnDamagableObjectDie;
            characterMove.SetDestination(info.sender.GetGameObject().transform);
            if (characterPathMove != null) {
                characterPathMove.SetPath(null);
            }
        }
        // True is also returned when an Attack stimulus is refused by SetAttackTarget, in which
        // case currentStimulationInfo is unchanged.
        return true;
    }

    /// <summary>
    /// Ends the stimulus only if it came from the current sender, so a stale stop from another
    /// sender does nothing.
    /// </summary>
    public void StopStimulated(StimulationInfo info){
        if (info.sender.Equals(currentStimulationInfo.sender)) {
            currentStimulationInfo = StimulationInfo.Empty;
            characterAttackable.SetAttackTarget(null);
        }
    }

    /// <summary>
    /// The data must be a Zombie, or the cast throws InvalidCastException. The element and
    /// known-to-player state are refreshed from it.
    /// </summary>
    public virtual void SetClassInstance(Character data) {
        zombieInstance = (Zombie)data;
        zombieInstance.MyGameObject = gameObject;

        ExecuteEvents.Execute<IElemental>(gameObject, null, (x, y) => { x.SetElement(zombieInstance.BaseElement); });
        
        isKnownToPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer.KnowZombie(zombieInstance.Name, Tier);
    }

    public virtual Character GetClassInstance() {
        return zombieInstance;
    }
    #region IFaintable
    public bool CanAffectPhysicalEffect {
        get {
            return canAffectPhysicalEffect;
        }
    }

    public bool InFaint{
        get {
            return inFaint;
        }
        set{
            inFaint = value;
        }
    }
    public bool IsFallDown{
        get {
            return isFallDown;
        }
        set {
            isFallDown = value;
        }
    }
	public float FaintDuration{
		get{
			return faintDuration;
		}
		set{
			faintDuration = value;
		}
	}
	/// <summary>
	/// Negative once the faint has run out. For example, faintDuration 3 entered at t=10 gives 1 at
	/// t=12 and -1 at t=14.
	/// </summary>
	public float RestFaintDuration{
		get{
			return faintDuration - (Time.time - lastEnterFaintTime);
		}
	}

    /// <summary>
    /// Restarts the faint clock, so the full faintDuration counts again from now.
    /// </summary>
    public void RefreshTimer() {
        lastEnterFaintTime = Time.time;
    }

    public float HitRecoveryTimeMultiplier {
        set {
            hitRecoverTimeMultiplier = value;
        }
    }

    /// <summary>
    /// Starts a faint, or lengthens one already running when the new duration is longer than the
    /// time left. For example, with 1 s left, EnterFaint(3) restarts a 3 s faint and returns true,
    /// while EnterFaint(0.5) returns false.
    /// </summary>
    public virtual bool EnterFaint(float duration){
        if (!InFaint) {
            InFaint = true;
            faintDuration = duration;
            lastEnterFaintTime = Time.time;
            ExecuteEvents.Execute<IFlipperHittable>(gameObject, null, (x, y) => { x.ToggleIgnoreFlipperHit(false); });
            return true;
        } else if(duration > RestFaintDuration) {
            faintDuration = duration;
            lastEnterFaintTime = Time.time;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Restores constraints and collider, then either stands up from a fall or plays the unfaint
    /// animation. The zombie is snapped to y=0 and upright with only its yaw kept.
    /// </summary>
    public virtual void ExitFaint() {
        if (InFaint) {
            InFaint = false;
            faintDuration = 0f;
            ConstraintRigidbody();
            ToggleCollider(true);

            if (isFallDown) {
                GetUp();
            } else {
                ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => { x.OnAnimUnfaint(); });
            }

            Vector3 rejustPos = transform.position;
            rejustPos.y = 0;
            transform.position = rejustPos;

            Vector3 rotat = transform.rotation.eulerAngles;
            rotat.x = rotat.z = 0;
            transform.rotation = Quaternion.Euler(rotat);
        }
    }

    /// <summary>
    /// The battle's extra fall-down time is added before any check, so the faint comparison uses
    /// the longer duration. If the zombie is already lying down, it returns true without extending
    /// the faint or replaying the animation.
    /// </summary>
    public bool FallDown(float duration = 10, bool disableCollider = true, bool playAnim =  true, FallDownAnimWay falldownAnimWay = FallDownAnimWay.random) {
        if (SingleInstance<BattleController>.Instance.additionalFalldownTime > 0) {
            duration += SingleInstance<BattleController>.Instance.additionalFalldownTime;
        }
        if (invulnerable.Invulnerable || !damagble.IsDamagable) {
            return false;
        }
        // Zombies that resist physical effects get a heavy 2 s hit recovery instead; heavy passes
        // hitDefense whenever it is not above heavy.
        if (!canAffectPhysicalEffect) {
            EnterHitRecovery(2, HitDegree.heavy);
            return false;
        }
        // A running faint with more time left than the new duration is left alone.
        if (inFaint && RestFaintDuration > duration) {
            return false;
        }
        if (characterHealth.IsDead) {
            
            return false;
        }
        if (!IsFallDown) {
            IsFallDown = true;

            if (playAnim) {
                ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => { x.OnAnimFallDown(falldownAnimWay); });
            }
            // Locking Y rotation keeps the body from spinning around its vertical axis while it
            // lies down.
            m_Rigidbody.constraints |= RigidbodyConstraints.FreezeRotationY;
            EnterFaint(duration);

            // The collider is turned off at once and turned back on by Update after the 0.5 s
            // timer runs out.
            if (disableCollider) {
                resetColliderAfterFalldownTimer = 0.5f;
                ToggleCollider(false);
            }
            ExecuteEvents.Execute<IEquipmentOwner>(gameObject, null, (x, y) => { x.UnequipAll(); });
        }
        return true;
    }

    /// <summary>
    /// Does nothing for a dead zombie. The stand-up animation plays only while activated, but
    /// equipment is re-equipped either way.
    /// </summary>
    public void GetUp() {
        if (characterHealth.IsDead) {
            return;
        }

        if (isActivated) {
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => { x.OnAnimStandUp(); });
        }

        IsFallDown = false;

        ExecuteEvents.Execute<IEquipmentOwner>(gameObject, null, (x, y) => { x.EquipAll(); });
    }

    /// <summary>
    /// Frees all constraints, enters the faint and marks the zombie airborne. Landing is then
    /// handled in OnCollisionEnter.
    /// </summary>
    public bool BlowIntoAir(float duration, bool enableCollider = true, Action<GameObject, CharacterPhysics> delegateOnFallOnGround = null) {
        if (!canAffectPhysicalEffect) {
            EnterHitRecovery(2);
            return false;
        }

        FreeRigidboy();
        isInTheAir = true;
        EnterFaint(duration);
        ToggleCollider(enableCollider);
        // Each throw's callback is added once and removes itself when it runs, so it runs on this
        // throw's landing only; callbacks added through delegateOnFallOnGround are kept.
        if (delegateOnFallOnGround != null) {
            Action<GameObject, CharacterPhysics> once = null;
            once = (go, cp) => { OnFallOnGround -= once; delegateOnFallOnGround(go, cp); };
            OnFallOnGround += once;
        }
        gameObject.GetComponent<ZombieAnimLogic>().OnAnimExplosion();

        // Lifting 0.1 units moves the zombie above the 0.02 ground band, so IsOnGround reads false
        // from this point.
        if (IsOnGround) {
            transform.Translate(Vector3.up * 0.1f);
        }

        return true;
    }

    /// <summary>
    /// A hit counts only if hitDegree is at least hitDefense and the zombie is not invulnerable. A
    /// zombie lying down only plays the hit animation. A fainted zombie standing up has its
    /// remaining time pushed back by faintTime when less than faintTime is left. For example, with
    /// rest 1 and faintTime 3, lastEnterFaintTime moves 3 s later and rest becomes 4.
    /// </summary>
    public virtual void EnterHitRecovery(float faintTime, HitDegree hitDegree = HitDegree.mid, HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false) {
        if (hitDegree >= hitDefense && !invulnerable.Invulnerable) {
            if (InFaint) {
                if (isFallDown) {
                    ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => { x.OnAnimHit(hitAnimWay, pauseAnim); });
                } else if (RestFaintDuration < faintTime) {
                    lastEnterFaintTime += faintTime;
                    ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => { x.OnAnimHit(hitAnimWay, pauseAnim); });
                }
            } else {
                if (hitRecoverTimeMultiplier > 0) {
                    EnterFaint(faintTime * hitRecoverTimeMultiplier);
                }
                // Checked again because EnterFaint is skipped when the multiplier is zero or
                // below, and then no hit animation plays.
                if (InFaint) {
                    ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => { x.OnAnimHit(hitAnimWay, pauseAnim); });
                }
            }
        }
    }

    public HitDegree MyHitDegree {
        get {
            return hitDefense;
        }
        set {
            hitDefense = value;
        }
    }

    public Rigidbody CurrentRigidbody {
        get {
            return m_Rigidbody;
        }
    }
    /// <summary>
    /// True only inside the band 0 &lt;= y &lt;= 0.02 around ground level.
    /// </summary>
    public bool IsOnGround {
        get {
            return transform.position.y >= 0 && transform.position.y <= 0.02f;
        }
    }

    /// <summary>
    /// Setting this replaces every callback, including one-shot ones that BlowIntoAir added for a
    /// throw still in the air.
    /// </summary>
    public Action<GameObject, CharacterPhysics> delegateOnFallOnGround {
        get {
            return OnFallOnGround;
        }
        set {
            OnFallOnGround = value;
        }
    }

    /// <summary>
    /// Clears all constraints and raises linear drag to 2 for the airborne phase. Angular drag is
    /// left as it is.
    /// </summary>
    public virtual void FreeRigidboy() {
        m_Rigidbody.constraints = RigidbodyConstraints.None;
        m_Rigidbody.drag = 2;
    }

    /// <summary>
    /// Restores the constraints and drags from Awake. The null check lets this run after the battle
    /// controller has gone, for example in OnDisable.
    /// </summary>
    public virtual void ConstraintRigidbody() {
        m_Rigidbody.constraints = m_RigidboyContraints;
        m_Rigidbody.drag = initDrag;
        m_Rigidbody.angularDrag = initAngularDrag;

        // When the battle unlocks horizontal movement, the X and Z position freezes are cleared
        // from the restored mask.
        if (SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.unlockZombieHorizontalPositionConstraints){
            m_Rigidbody.constraints &= ~(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);
        }
    }

    /// <summary>
    /// Stops all motion and locks position and rotation. ConstraintRigidbody undoes this.
    /// </summary>
    public virtual void FreezeRigidbody() {
        m_Rigidbody.velocity = Vector3.zero;
        m_Rigidbody.constraints = RigidbodyConstraints.FreezePosition
            | RigidbodyConstraints.FreezeRotation
            ;
        m_Rigidbody.drag = initDrag;
        m_Rigidbody.angularDrag = initAngularDrag;
    }

    /// <summary>
    /// A missing collider is logged instead of thrown, so callers in the middle of a state change
    /// continue.
    /// </summary>
    public virtual void ToggleCollider(bool enable) {
        try {
            m_Collider.enabled = enable;
        } catch (System.NullReferenceException e) {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Returns the body to its normal standing physics: collider on, initial constraints, and
    /// non-kinematic.
    /// </summary>
    private void ResetPhysics() {
        ToggleCollider(true);
        ConstraintRigidbody();
        CurrentRigidbody.isKinematic = false;
    }
    #endregion

    #region Tiers

    /// <summary>
    /// Adds 0.1 scale per tier above 1, with a floor of zero. For example, tier 1 gives 0, tier 3
    /// gives 0.2, and tier 0 gives 0.
    /// </summary>
    public static float GetTierScaleAdder(int _tier) {
        return Mathf.Max(0, (_tier - 1) * 0.1f);
    }

    /// <summary>
    /// Without a battle controller, the cap is 99 and the multiplier is 1.
    /// </summary>
    public void InitScale() {
        float maxScale = SingleInstance<BattleController>.Instance == null ? 99f : SingleInstance<BattleController>.Instance.zombieMaxScale;
        float scaleAdder = GetTierScaleAdder(Tier);
        if (!changeSizeOnHighTier) {
            scaleAdder = 0;
        }
        float scaleMultiplier = SingleInstance<BattleController>.Instance == null ? 1 : SingleInstance<BattleController>.Instance.zombieScaleMultiplier;
        // The tier bonus and multiplier apply per axis, then each axis is capped. For example,
        // initScale 1, tier 3 and multiplier 1.5 give 1.8, which a cap of 1.6 cuts to 1.6.
        transform.localScale = Vector3.Min((initScale + scaleAdder * Vector3.one) * scaleMultiplier, maxScale * Vector3.one);
    }

    /// <summary>
    /// Computes the same target scale as InitScale, but returns it instead of applying it.
    /// </summary>
    public Vector3 getInitScale() {
        float maxScale = SingleInstance<BattleController>.Instance == null ? 99f : SingleInstance<BattleController>.Instance.zombieMaxScale;
        float scaleAdder = GetTierScaleAdder(Tier);
        if (!changeSizeOnHighTier) {
            scaleAdder = 0;
        }
        float scaleMultiplier = SingleInstance<BattleController>.Instance == null ? 1 : SingleInstance<BattleController>.Instance.zombieScaleMultiplier;
        return Vector3.Min((initScale + scaleAdder * Vector3.one) * scaleMultiplier, maxScale * Vector3.one);
    }

    /// <summary>
    /// The tier is clamped to 1..MaxTier, so SetTier(5) with MaxTier 3 gives 3 and SetTier(0) gives
    /// 1. Scale is recomputed before the tier visuals change.
    /// </summary>
    public virtual void SetTier(int _tier) {
        int newTier = Mathf.Clamp(_tier, 1, MaxTier);
        if (zombieInstance != null) {
            zombieInstance.SetTier(newTier);
        }
        InitScale();

        if (newTier > 1) {
            // The 40 cap is checked once before the loop, and unlit eyes on this zombie are then
            // lit and counted one by one.
            if (eliteEyeHaloAmount < 40) {
                for (int i = 0; i < fx_elite_eyes.Length; i++) {
                    if (fx_elite_eyes[i] != null && !fx_elite_eyes[i].activeSelf) {
                        fx_elite_eyes[i].SetActive(true);
                        eliteEyeHaloAmount++;
                    }
                }
            }

            // Tier 2 shows its own objects and hides tier 3 ones.
            if (newTier == 2) {
                for (int i = 0; i < tier_2_objects.Length; i++) {
                    tier_2_objects[i].SetActive(true);
                }
                for (int i = 0; i < tier_3_objects.Length; i++) {
                    tier_3_objects[i].SetActive(false);
                }
            } else if (newTier == 3) {
                // Tier 3 turns its objects on, but does not change the tier 2 objects.
                for (int i = 0; i < tier_3_objects.Length; i++) {
                    tier_3_objects[i].SetActive(true);
                }

                ElementType elem = GetComponent<IElemental>().GetElement();

                Color rimColor = new Color(215f / 255f, 0 / 255f, 235 / 255f);

                // Sets a 2-wide rim on the tier 3 colour change and pushes it to every
                // IChangeColorMod on the object.
                tier_3_colorMod.rim = new RimProperty(true, rimColor , rimWidth: 2f);
                ExecuteEvents.Execute<IChangeColorMod>(gameObject, null, (x, y) => { x.PushColorChange(tier_3_colorMod); });

            }
        }else {
            // Tier 1 hides all tier objects and turns off lit eyes, lowering the shared counter
            // for each one.
            HideTierObjects();
            for (int i = 0; i < fx_elite_eyes.Length; i++) {
                if (fx_elite_eyes[i] != null && fx_elite_eyes[i].activeSelf) {
                    fx_elite_eyes[i].SetActive(false);
                    eliteEyeHaloAmount--;
                    eliteEyeHaloAmount = Mathf.Max(eliteEyeHaloAmount, 0);
                }
            }
        }
    }

        /// <summary>
        /// Falls back to 1 when no Zombie data is set.
        /// </summary>
        public int Tier {
        get {
            if (zombieInstance != null) {
                return zombieInstance.Tier;
            }
            return 1;
        }
    }

    /// <summary>
    /// Falls back to 3 without Zombie data, and setting it then does nothing.
    /// </summary>
    public int MaxTier {
        get {
            if (zombieInstance != null) {
                return zombieInstance.MaxTier;
            }
            return 3;
        }
        set{
            if (zombieInstance != null) {
                zombieInstance.MaxTier = value;
            }
        }
    }

    /// <summary>
    /// Lowers the tier by the given step, clamped to at least 1, and keeps the health ratio across
    /// the change. A step of 0, a negative step, or a zombie already at tier 1 or a boss returns
    /// false with nothing changed.
    /// </summary>
    public bool Regress(int tier) {
        if (CanRegress()) {
            int newTier = (zombieInstance.Tier - tier);
            newTier = Mathf.Clamp(newTier, 1, MaxTier);
            if (newTier < zombieInstance.Tier) {
                // The ratio is taken before SetTier changes the health attribute.
                float healthPercentage = (characterHealth.CurrentHP * 1f) / characterHealth.MaxHP;
                ExecuteEvents.Execute<IChangeColorMod>(gameObject, null, (x, y) => { x.RemoveColorChange(tier_3_colorMod.name); });
                SetTier(newTier);
                characterHealth.MaxHP = (int)zombieInstance.GetAttribute((int)CharacterAttributeName.Health).CurrentValue;
                // For example, 500/1000 HP with a new max of 800 gives 400. The result is kept at
                // least 1, so regressing never kills.
                characterHealth.CurrentHP = Mathf.Clamp(Mathf.RoundToInt(characterHealth.MaxHP * healthPercentage), 1, characterHealth.MaxHP);

                DamagableZombieLogic damagableZombieLogic = GetComponent<DamagableZombieLogic>();
                if (damagableZombieLogic != null) {
                    damagableZombieLogic.SetHpBarTier(newTier);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Bosses and tier 1 zombies cannot regress, and a zombie without data returns false.
    /// </summary>
    public bool CanRegress() {
        return zombieInstance != null && !zombieInstance.IsBoss && zombieInstance.Tier > 1;
    }

    /// <summary>
    /// The rigidbody mass is rewritten from the attribute after each change, so it always shows the
    /// base mass with all current modifiers.
    /// </summary>
    public void AddMassModifier(AttributeModifier modifier) {
        massAttribute.AddModifier(modifier);
        if (m_Rigidbody != null) {
            m_Rigidbody.mass = massAttribute.CurrentValue;
        }
    }

    public void RemoveMassModifier(AttributeModifier modifier) {
        massAttribute.RemoveModifier(modifier);
        if (m_Rigidbody != null) {
            m_Rigidbody.mass = massAttribute.CurrentValue;
        }
    }

    /// <summary>
    /// Drops every mass modifier and returns the rigidbody to the mass recorded in Awake.
    /// </summary>
    public void ResetMass() {
        massAttribute.ClearModifier();
        if (m_Rigidbody != null) {
            m_Rigidbody.mass = massAttribute.CurrentValue;
        }
    }

    #endregion
}
