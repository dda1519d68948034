/*
 * Drives a summoned balloon that hunts the nearest enemy, flies above it and drops pooled bombs
 * until its ammo runs out, then climbs away and returns itself to the object pool. Update picks
 * one branch each frame: with no valid target it searches or wanders, with a target out of range
 * it approaches, and in range it drops a bomb once the cooldown has passed. The level set through
 * SetLevel scales ammo and damage. It also unlocks a flame aura at level 4 and the stimulator
 * shutdown at 5, and with the default fields stronger flames and pinball refills at 10. The battle
 * events subscribed in OnEnable end the balloon through IDeath.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Balloon : MonoBehaviour, IHasOwner<Character>, IMovable, IAttackable, IActive, IAttackTarget
{
    /// <summary>
    /// Starts at 1, so maxBombNum equals maxBombNum_base until SetLevel is called.
    /// </summary>
    private int level = 1;

    public int maxBombNum_base = 4;
    public int maxBombNum_growth = 1;
    public int maxBombNum_max = 10;
    /// <summary>
    /// Ammo capacity grows linearly with level and is capped. With the defaults, level 1 gives 4,
    /// level 5 gives 8, and level 8 would give 11 but returns 10.
    /// </summary>
    int maxBombNum
    {
        get
        {
            int value = maxBombNum_base + (level - 1) * maxBombNum_growth;
            value = Mathf.Min(maxBombNum_max, value);
            return value;
        }
    }
    public GameObject bombPrefab;
    public float attackRange = 1.5f;
    public float heightAboveTarget = 1.5f;

    public float rotateSpeed = 360;
    [Header("Movement")]
    public float maxSpeed;
    public float minSpeed;
    public float accelerate;
    public float decelerate;
    Vector3 direction;
    public GameObject fx_disappear;
    /// <summary>
    /// Buffer for the non-allocating overlap query, sized 10 in Start, so one search sees at most
    /// 10 colliders.
    /// </summary>
    Collider[] findTargetHeap;

    [Header("Find Target")]
    public float findTargetInterval = 3;
    /// <summary>
    /// Starting at -99 makes the first check treat the interval as long expired, so the balloon
    /// searches right away.
    /// </summary>
    private float lastFindTargetTime = -99;
    public float wanderTime = 8f;
    private float lastSetRandomDestTime = -99;

    [Header("Bomb Mode")]
    public float attackInterval = 5;
    /// <summary>
    /// Starting at -99 keeps InCoolDown false for the first bomb.
    /// </summary>
    float lastDropBombTime = -99;
    public SkillGrowableValue_Float bomb_damageMul;
    public SkillGrowableValue_Float bomb_damageMul_v2;
    GameObject currentBombPrefab;
    /// <summary>
    /// Bombs left. SpawnBomb decrements it, RefillBomb raises it, and OnEnable and SetLevel reset
    /// it to maxBombNum.
    /// </summary>
    int canDropBombNum;

    [Header("Flame Mode")]
    public ParticleSystem flame;
    public float flameDamageRadius = 2;
    public SkillGrowableValue_Float flameDamageMultiplier;
    public SkillGrowableValue_Float flameDamageMultiplier_v2;
    public BattleEffect.BasicParam burnParam;
    public DamageCalculator.Param flameDamageParam;
    public float flameDamageInterval = 1;
    Collider[] flameTargetsHeap;
    /// <summary>
    /// Computed once per flame run, then changed in place by the stronger-flame boost.
    /// </summary>
    CalculatedDamageData flameDamage;

    [Header("Stronger Flame")]
    public int strongerFlame_level = 10;
    public float strongerFlame_damageMul_growth = .1f;
    public int strongerFlame_damageMul_amount = 15;

    [Header("Refill Bomb")]
    public int refillBomb_level = 10;
    public int refillBomb_threshold = 2;

    [Header("Ammo Bar")]
    public Image ammo_bar;

    Animator anim;

    bool isMovable = true;
    float curMovementSPeed;
    bool isMaxSpeed;

    Vector3 destination;
    bool hasDestination;

    /// <summary>
    /// Counts direct pinball hits on enemies toward the next refill, and is reset only when a
    /// refill happens.
    /// </summary>
    int refillBomb_count;

    [Header("SFX")]
    public AudioSource m_Audio;
    public AudioSource s_Audio;
    public AudioClip sfx_balloonSummoned;
    public AudioClip sfx_balloonDisappear;
    public AudioClip sfx_flameThrowerLoop;
    public AudioClip sfx_dropBomb;
    public AudioClip sfx_balloonDestroyed;


    /// <summary>
    /// Recomputes the ammo from the new level, because OnEnable fills it with whatever level was
    /// current when the object was enabled.
    /// </summary>
    public void SetLevel(int _level)
    {
        level = _level;
        canDropBombNum = maxBombNum;
    }
    /// <summary>
    /// Resets the per-use state so each enable starts with full ammo and zero speed. The event
    /// subscriptions here are paired with removals in OnDisable, so a re-enabled balloon does not
    /// receive each event more than once.
    /// </summary>
    private void OnEnable()
    {
        canDropBombNum = maxBombNum;
        curMovementSPeed = 0;
        refillBomb_count = 0;
        IsAttackable = true;
        ammo_bar.fillAmount = 1;

        BattleController.OnStageFinished += BattleController_OnStageFinished;
        BattleController.OnBattleOver += BattleController_OnBattleOver;
        HeroFeverManager.OnEnterFever += HeroFeverManager_OnEnterFever;

        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
        SurvivalModeSpecialModeController.OnSurvivalModeSpecialModeStarted += SurvivalModeSpecialModeController_OnSurvivalModeSpecialModeStarted;

        AudioManager.PlayAudio(m_Audio, sfx_balloonSummoned, false);

    }
    private void OnDisable()
    {
        // Coroutines halt when the object is disabled, so FlameModeCoroutine may never reach its
        // own Stop call. Stopping here keeps the particles from playing on the disabled object.
        flame.Stop();

        BattleController.OnStageFinished -= BattleController_OnStageFinished;
        BattleController.OnBattleOver -= BattleController_OnBattleOver;
        HeroFeverManager.OnEnterFever -= HeroFeverManager_OnEnterFever;
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        SurvivalModeSpecialModeController.OnSurvivalModeSpecialModeStarted -= SurvivalModeSpecialModeController_OnSurvivalModeSpecialModeStarted;
    }

    /// <summary>
    /// Each of these battle-event handlers ends the balloon the same way, by sending OnDeath(0,
    /// true) to the IDeath handlers on its own GameObject.
    /// </summary>
    private void BattleController_OnStageFinished(int obj)
    {
        ExecuteEvents.Execute<IDeath>(gameObject, null, (target, data) => target.OnDeath(0, true));
    }

    void HeroFeverManager_OnEnterFever(bool feverMode)
    {
        ExecuteEvents.Execute<IDeath>(gameObject, null, (target, data) => target.OnDeath(0, true));
    }

    void SurvivalModeSpecialModeController_OnSurvivalModeSpecialModeStarted(SurvivalModeSpecialModeController obj)
    {
        ExecuteEvents.Execute<IDeath>(gameObject, null, (target, data) => target.OnDeath(0, true));
    }

    private void BattleController_OnBattleOver(int arg1, bool arg2)
    {
        ExecuteEvents.Execute<IDeath>(gameObject, null, (target, data) => target.OnDeath(0, true));
    }

    /// <summary>
    /// Only direct shots that hit an enemy-layer object count, and only from refillBomb_level on.
    /// With threshold 2, every second counted hit adds one bomb. While the ammo is full the counter
    /// keeps growing, so the first counted hit after a drop refills at once.
    /// </summary>
    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if(level >= refillBomb_level)
        {
            if (isDirectShoot && CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
            {
                refillBomb_count++;
                if (refillBomb_count >= refillBomb_threshold && canDropBombNum < maxBombNum)
                {
                    refillBomb_count = 0;

                    RefillBomb(1);
                }
            }
        }
    }

    private void Start()
    {
        anim = GetComponentInChildren<Animator>();

        flameTargetsHeap = new Collider[10];
        findTargetHeap = new Collider[10];
    }

    void Update()
    {
        if (isActive)
        {
            // A target that is gone, inactive or no longer damagable is dropped. In this branch
            // SetAttackTarget(null) only clears the destination flag, and the destination vector
            // is kept for wandering.
            if (!CanAttackTarget(attackTarget))
            {
                SetAttackTarget(null);

                // findTargetInterval throttles searches, and the balloon wanders between them.
                if (Time.time - lastFindTargetTime >= findTargetInterval)
                {
                    FindClosetTargetNearby();
                }
                else if (Time.time - lastSetRandomDestTime > wanderTime || CustomMethods.GetSquaredHorizontalDistance(transform.position, destination) < .1f)
                {
                    // A new random point is chosen when wanderTime has elapsed, or when the
                    // balloon is within 0.1 squared horizontal distance (about 0.32 units) of the
                    // current point.
                    lastSetRandomDestTime = Time.time;
                    SetRandomPositionAsDestination();
                }
                else
                {
                    // The direction is flattened and normalized so the balloon keeps its height
                    // while it wanders at half speed.
                    direction = destination - transform.position;
                    direction.y = 0;
                    direction = direction.normalized;

                    Move(direction, .5f);
                }

            }
            else if (!IsTargetWithinAttackRange)
            {
                // Refreshed every frame so the destination follows a moving target, held
                // heightAboveTarget above the target's physical top.
                SetDestination(attackTarget.transform);

                direction = destination - transform.position;
                direction.y = 0;
                direction = direction.normalized;

                Move(direction, 1);
            }
            else if (!InCoolDown)
            {
                // Reached only when the target is in range and the cooldown has passed. DropBomb
                // also handles empty ammo by flying away.
                DropBomb();
            }
        }
    }

    /// <summary>
    /// Each drop resets the speed to zero, so the balloon accelerates again from rest afterwards.
    /// </summary>
    public void DropBomb()
    {
        if (canDropBombNum > 0)
        {
            SpawnBomb();
            curMovementSPeed = 0;
            isMaxSpeed = false;
        }
        else
        {
            StartCoroutine(FlyAway());
        }
    }

    /// <summary>
    /// Ignored while inactive, for example during FlyAway. Adds ammo up to maxBombNum, updates the
    /// ammo bar, and queues a yellow "+1" message on the owner's InfoQueue. Any exception from that
    /// lookup is swallowed, so the refill itself still stands.
    /// </summary>
    void RefillBomb(int amount)
    {
        if (isActive)
        {
            canDropBombNum = Mathf.Min(canDropBombNum + amount, maxBombNum);
            ammo_bar.fillAmount = Mathf.Clamp01(canDropBombNum * 1f / maxBombNum);
            try
            {
                InfoQueue ownerInfo = owner.MyGameObject.GetComponent<InfoQueue>();
                BattleInfo info = new BattleInfo(string.Format("+1 {0}", Singleton<TextDatabase>.Instance.uielementData.bomb), Color.yellow, 55);
                ownerInfo.Enqueue(info);
            }
            catch { }
        }
    }

    void SpawnBomb()
    {
        // The attack animation restarts from its first frame even when no bombPrefab is assigned.
        anim.Play("Attack", -1, 0f);
        if (bombPrefab != null)
        {
            // Stamping the drop time starts the cooldown that InCoolDown reads.
            lastDropBombTime = Time.time;

            canDropBombNum--;
            ammo_bar.fillAmount = Mathf.Clamp01(canDropBombNum * 1f / maxBombNum);

            currentBombPrefab = bombPrefab;

            AudioManager.PlayAudio(m_Audio, sfx_dropBomb, false);
            GameObject spawnItem = BattleController.Instance.gameObjectPool.Spawn(currentBombPrefab, transform.position, bombPrefab.transform.rotation);

            // The bomb's element multiplier is the sum of both growable values at this level.
            spawnItem.GetComponent<GenericBomb>().damageParam.elementMultiplier = bomb_damageMul.finalValue(level) + bomb_damageMul_v2.finalValue(level);
            // The pooled bomb is activated and given the balloon's owner through its event
            // handlers.
            ExecuteEvents.Execute<IActive>(spawnItem, null, (target, data) => target.SetActive(true));
            ExecuteEvents.Execute<IHasOwner<Character>>(spawnItem, null, (target, data) => target.SetOwner(owner));

            // Emptying the ammo sends the balloon away right after the last bomb, instead of
            // waiting for the next DropBomb.
            if (canDropBombNum <= 0)
            {
                StartCoroutine(FlyAway());
            }
        }
    }

    /// <summary>
    /// Deactivating first stops Update from acting and ends the flame loop. The balloon then moves
    /// at double speed for 3 seconds toward a point 1 unit along x and 20 up, then the disappear
    /// sound and effect play and the object goes back to the pool.
    /// </summary>
    IEnumerator FlyAway()
    {
        ExecuteEvents.Execute<IActive>(gameObject, null, (target, data) => target.SetActive(false));
        SetAttackTarget(null);
        SetDestination(transform.position + new Vector3(1, 20, 0));

        float timer = 3;
        // WaitUntil evaluates its predicate once per frame, so the lambda also serves as the
        // per-frame movement step until the timer runs out.
        yield return new WaitUntil(() =>
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                Move((destination - transform.position).normalized, 2);
                return false;
            }
            return true;
        });
        AudioManager.PlayAudio(m_Audio, sfx_balloonDisappear, false);
        BattleController.Instance.gameObjectPool.Spawn(fx_disappear, transform.position, transform.rotation);
        BattleController.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }

    #region Flame
    IEnumerator FlameModeCoroutine()
    {
        flame.Play();
        AudioManager.PlayAudio(s_Audio, sfx_flameThrowerLoop, true);

        // Damage is calculated once when the flame starts, so a level change afterwards does not
        // affect a running flame.
        flameDamageParam.elementMultiplier = flameDamageMultiplier.finalValue(level) + flameDamageMultiplier_v2.finalValue(level);
        flameDamage = DamageCalculator.Calculate(owner, null, 1, gameObject, flameDamageParam);

        float flameDamageMul = 1;
        int flameDamageBoostAmount = 0;

        int flameBaseDamage = flameDamage.damage;

        WaitForSeconds waitForDamage = new WaitForSeconds(flameDamageInterval);
        while (isActive)
        {
            // The sphere is centred at ground height, so the balloon's altitude does not shrink
            // the area it burns.
            Vector3 pos = transform.position;
            pos.y = 0;
            int rangeCount = Physics.OverlapSphereNonAlloc(pos, flameDamageRadius, flameTargetsHeap, GlobalSettings.enemyLayer);
            for (int i = 0; i < rangeCount; i++)
            {
                GameObject target = flameTargetsHeap[i].gameObject;

                // Each enemy found takes the current flame damage every tick, and either gains one
                // burn stack or receives a new burn effect from the pool.
                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (t, data) => t.OnApplyDamage(flameDamage, true));

                if (ExecuteEvents.CanHandleEvent<IEffectable>(target))
                {
                    IEffectable effectable = target.GetComponent<IEffectable>();

                    BattleEffect burnEffect = effectable.GetEffect(BattleEffectName.burn);
                    if (burnEffect != null)
                    {
                        burnEffect.AddStack(1);
                    }
                    else
                    {
                        BattleEffect newBurnEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burnParam, owner);
                        if (newBurnEffect != null)
                        {
                            effectable.Add(newBurnEffect, false);
                        }
                    }
                }
            }

            // After each tick the multiplier grows by strongerFlame_damageMul_growth, up to
            // strongerFlame_damageMul_amount times. With 0.1 and 15, the first tick deals base
            // damage and later ticks climb to 2.5 times base, so a base of 40 goes 40, 44, 48 and
            // so on up to 100.
            if (level >= strongerFlame_level && flameDamageBoostAmount < strongerFlame_damageMul_amount)
            {
                flameDamageBoostAmount++;
                flameDamageMul += strongerFlame_damageMul_growth;
                {
                    flameDamage.damage = Mathf.RoundToInt(flameBaseDamage * flameDamageMul);
                    // Element damage is kept equal to the boosted damage.
                    flameDamage.elementDamage = flameDamage.damage;
                }
            }

            yield return waitForDamage;
        }
        flame.Stop();
    }
    #endregion

    bool isActive;
    /// <summary>
    /// From level 4, activation starts the flame loop. From level 5, it also turns off any
    /// StimulatorLogic on the balloon so that component neither runs now nor starts on its own.
    /// </summary>
    public void SetActive(bool active)
    {
        isActive = active;

        if (level >= 4)
        {
            StartCoroutine(FlameModeCoroutine());
        }
        if(level >= 5)
        {
            StimulatorLogic stimulator = GetComponent<StimulatorLogic>();
            if(stimulator != null)
            {
                stimulator.activateOnStart = false;
                stimulator.SetActive(false);
            }
        }
    }
    public bool IsActivated { get { return isActive; } }

    Character owner;
    public void SetOwner(Character _sender)
    {
        owner = _sender;
    }
    public Character GetOwner()
    {
        return owner;
    }

    /// <summary>
    /// Returns the target's position lifted to the balloon's current height.
    /// </summary>
    Vector3 GetClosetPositionNearTarget(Transform _transform)
    {
        Vector3 target = _transform.position;
        target.y = transform.position.y;
        return target;
    }

    public void SetDestination(Vector3 _destination)
    {
        hasDestination = true;
        destination = _destination;
    }
    /// <summary>
    /// A null transform clears the destination. Otherwise the height is heightAboveTarget plus the
    /// target's physical top floored at 0, so a top of 2 gives 3.5 with the default 1.5.
    /// </summary>
    public void SetDestination(Transform _transform)
    {
        if (_transform == null)
        {
            ClearDestination();
        }
        else
        {
            Vector3 target = _transform.position;
            Vector3 scale = ObjectPhysicScale.GetGameObjectPhysicTop(_transform.gameObject);
            scale.y = Mathf.Max(0, scale.y);
            target.y = heightAboveTarget + scale.y;
            SetDestination(target);
        }
    }
    public void ClearDestination()
    {
        hasDestination = false;
    }

    Vector3 tempMovement;
    /// <summary>
    /// Speed ramps up until it passes maxSpeed, then clamps and locks. With maxSpeed 5 and
    /// accelerate 2 it goes 2, 4, 6, then 5 on the next call. Once locked, it drops by decelerate
    /// per call within 1.5 units of the destination while above minSpeed. A step that would leave
    /// the stage's MainZone is skipped, but the facing still turns.
    /// </summary>
    public void Move(Vector3 direction, float moveSpeedMultiplier = 1)
    {
        if (!isMaxSpeed)
        {
            if (curMovementSPeed < maxSpeed)
                curMovementSPeed += accelerate;
            else if (curMovementSPeed > maxSpeed)
            {
                curMovementSPeed = maxSpeed;
                isMaxSpeed = true;
            }
        }
        else
        {
            if (DistanceToDestination < 1.5f)
            {
                if (curMovementSPeed > minSpeed)
                    curMovementSPeed -= decelerate;
            }
        }
        tempMovement = direction * curMovementSPeed * moveSpeedMultiplier * Time.deltaTime;
        if (Rect2D.ContainsPosition(BattleController.Instance.CurrentStage.MainZone, transform.position + tempMovement))
        {
            transform.Translate(tempMovement, Space.World);
        }

        direction.y = 0;
        Quaternion targetRotation = Quaternion.LookRotation(direction, Vector3.up);
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, 5f * Time.deltaTime);
    }

    /// <summary>
    /// Turns horizontally at rotateSpeed degrees per second, converted to radians for
    /// RotateTowards, and returns true once the facing is within 5 degrees of the target.
    /// </summary>
    public bool RotateTo(Vector3 target, float rotateSpeedMultiplier = 1)
    {
        Vector3 goal = target;
        float rotStep = rotateSpeed * rotateSpeedMultiplier * Mathf.Deg2Rad * Time.deltaTime;
        Vector3 targetDir = goal - transform.position;
        targetDir.y = 0;
        Vector3 newDir = Vector3.RotateTowards(transform.forward, targetDir, rotStep, 0f);
        newDir.y = 0;
        transform.rotation = Quaternion.LookRotation(newDir, Vector3.up);
        return Vector3.Angle(transform.forward, targetDir) < 5f;
    }

    public void SetRandomPositionAsDestination()
    {
        Rect2D spawnZone = BattleController.Instance.CurrentStage.MainZone;
        Vector3 target = Rect2D.GetRandomLocation(spawnZone, 2f);
        SetDestination(target);
    }

    public bool IsMovable { get { return isMovable; } set { isMovable = value; } }
    public float CurrentMovementSpeed { get { return curMovementSPeed; } }
    public bool HasDestination { get { return hasDestination; } }
    public Vector3 CurrentDestination { get { return destination; } set { destination = value; } }
    /// <summary>
    /// -1 as a LayerMask sets every bit, which means all layers.
    /// </summary>
    public LayerMask UnwalkableLayer { get { return -1; } }
    protected float DistanceToDestination { get { return Vector3.Distance(transform.position, destination); } }

    /// <summary>
    /// A target stays valid only while it exists, is active and has an IDamagable component that
    /// reports IsDamagable.
    /// </summary>
    public bool CanAttackTarget(GameObject target)
    {
        if (target == null || !target.activeSelf)
            return false;
        IDamagable damagable = target.GetComponent<IDamagable>();
        if (damagable == null || !damagable.IsDamagable)
            return false;
        return true;
    }

    /// <summary>
    /// Scans 40 units around the balloon's ground position on the enemy layer and picks the
    /// horizontally nearest collider other than itself. The result sets or clears the attack
    /// target, and the timestamp throttles the next search.
    /// </summary>
    bool FindClosetTargetNearby()
    {
        lastFindTargetTime = Time.time;

        Vector3 currentPosition = transform.position;
        currentPosition.y = 0;
        float closetDistance = 9999;
        int rangeCount = Physics.OverlapSphereNonAlloc(currentPosition, 40, findTargetHeap, AttackableLayer);
        GameObject closet = null;
        if (rangeCount > 0)
        {
            for (int i = 0; i < rangeCount; i++)
            {
                Collider col = findTargetHeap[i];
                if(col.gameObject != gameObject)
                {
                    float distance = CustomMethods.GetHorizontalDistance(currentPosition, col.transform.position);
                    if (distance < closetDistance)
                    {
                        closetDistance = distance;
                        closet = col.gameObject;
                    }
                }
            }
        }

        if (closet != null)
        {
            SetAttackTarget(closet);
            return true;
        }
        else
        {
            SetAttackTarget(null);
            return false;
        }
    }

    /// <summary>
    /// The squared horizontal distance is compared with AttackRange as given, so the default of 1.5
    /// counts as in range within about 1.22 units.
    /// </summary>
    public bool IsTargetWithinAttackRange
    {
        get
        {
            if (attackTarget == null)
                return false;
            return CustomMethods.GetSquaredHorizontalDistance(transform.position, attackTarget.transform.position) <= AttackRange;
        }
    }

    public Vector3 GetClosetPositionNearTarget(GameObject target)
    {
        return GetClosetPositionNearTarget(target.transform);
    }

    /// <summary>
    /// Choosing a target restarts the acceleration ramp and aims the destination above it, while
    /// null clears the destination. The method returns true in both cases.
    /// </summary>
    public bool SetAttackTarget(GameObject target)
    {
        attackTarget = target;
        if (target != null)
        {
            curMovementSPeed = 0;
            isMaxSpeed = false;
            SetDestination(target.transform);
        }
        else
        {
            ClearDestination();
        }
        return true;
    }

    GameObject attackTarget;

    public void StopAttack()
    {

    }

    public GameObject AttackTarget { get { return attackTarget; } }
    public bool IsAttacking { get; set; }
    public float AttackInterval { get { return attackInterval; } }
    public LayerMask AttackableLayer { get { return GlobalSettings.enemyLayer; } }
    public float AttackRange { get { return attackRange; } }
    /// <summary>
    /// True for attackInterval seconds after the last bomb. With 5, a bomb at time 10 blocks the
    /// next one until 15.
    /// </summary>
    public bool InCoolDown { get { return Time.time - lastDropBombTime < attackInterval; } }
    public bool IsAttackable { get; set; }

    public int Damage { get { return 1; } }

    /// <summary>
    /// Falls back to 99 when there is no target.
    /// </summary>
    public float DistanceToTarget
    {
        get
        {
            if (attackTarget != null)
                return CustomMethods.GetHorizontalDistance(transform.position, attackTarget.transform.position);
            return 99;
        }
    }
}
