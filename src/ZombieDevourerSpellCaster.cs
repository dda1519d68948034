/*
 * Runs the three spells of a zombie-eating boss and picks one each frame in priority order:
 * summoning (id 2), approaching food (id 1), then searching for food (id 0). The food search picks
 * the nearest eatable enemy and stores it in foodTarget. The approach coroutine chases foodTarget
 * until it is in range and faced, then starts the eat animation. TryCatchFood and DevourZombie
 * then hold the target in the mouth and consume it, which heals the caster and raises its growth.
 * Summoning charges a prepare timer that ball hits extend, dives underground, tunnels to a point
 * in front of the stage, resurfaces and spawns a shuffled ring of zombies. The flags
 * isCastingSpell, isSummoningZombie and isApproachingFood link these paths, and FinishCastSpell
 * leaves them unchanged while a summon is still running.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class ZombieDevourerSpellCaster : BasicCharacterSpellCaster, IBallHit {
    /// <summary>
    /// Records the spell id passed to the most recent StartCastSpell.
    /// </summary>
    protected int currentSpellId = 0;
    public Transform mouth;
    public GameObject fx_devourZombie;
    /// <summary>
    /// Invoked by EatFood after every meal with this caster and the eaten object, just before the
    /// cast is finished.
    /// </summary>
    public System.Action<ZombieDevourerSpellCaster, GameObject> delegateOnZombieDevourerEatZombie;
    [Header("Find & Eat Food")]
    public float findFoodRadius = 25f;
    /// <summary>
    /// Minimum seconds between food searches; because SetActive(true) sets lastFindFoodTime 5
    /// seconds ahead, the first search waits at least findFoodInterval plus 5 seconds.
    /// </summary>
    public float findFoodInterval = 2f;
    [Range(0f, 1f)]
    public float initHPMultiplier = 0.2f;
    [Range(0.01f, 1f)]
    public float hpMultiplierPerFood = 0.15f;
    public float bodyGrowSmoothTime = 1f;
    /// <summary>
    /// How full am I? Can't store too much food.
    /// </summary>
    public int maxStomachRoom = 10;
    /// <summary>
    /// Minimum seconds between approach attempts, measured from the start of the previous approach
    /// because the coroutine stamps lastEatFoodTime first.
    /// </summary>
    public float eatFoodInterval = 8f;
    public float eatFoodDistance = 4f;
    public float eatFoodTime = 4f;
    public float discardFoodForce = 500f;
    public float discardFoodDamageRatio_threshold = 0.08f;

    /// <summary>
    /// Starting far in the past lets the interval checks in CanCastSpell pass immediately.
    /// </summary>
    private float lastFindFoodTime = -99f;
    private float lastEatFoodTime = -99f;
    private bool isApproachingFood = false;
    private bool isEatingFood = false;
    public GameObject foodTarget = null;
    /// <summary>
    /// Fixed five-slot buffer, so each search examines at most five overlapping colliders and
    /// ignores any others.
    /// </summary>
    private Collider[] findFoodHeap;
    /// <summary>
    /// Set by CatchZombieAsFood and consumed and cleared by DevourZombie.
    /// </summary>
    private GameObject foodInHand = null;

    /// <summary>
    /// Counts meals since the last SetActive(true) and never rises past maxStomachRoom.
    /// </summary>
    private int currentStomachRoom = 0;
    private float growupProgress = 0f;

    private IHealth health;
    private IAttackable attackable;
    private IMovable movable;
    private IInvulnerable invulnerable;
    private IEnragable enragable;
    private ZombieDevourerDamagableLogic damagable;

    private ZombieDevourerLogic devourerLogic;

    private Vector3 targetBodyScale;
    private Vector3 growBodyVelocity;

    [Header("Summon Zombies")]
    public float summonZombiePositionToMainzone = 0.75f;
    public GameObject moveIndicatorFxPrefab;
    public GameObject fx_summonZombieSeedburst;

    public float summonZombieInterval = 15f;
    public float summonZombieRadius = 3f;
    /// <summary>
    /// Summoning needs the stage's live zombie count to be at or below this value.
    /// </summary>
    public float summonZombie_condition_alivedZombieNum = 1f;
    /// <summary>
    /// Summoning needs current HP below this fraction of MaxHP, so 0.99 allows it after almost any
    /// damage.
    /// </summary>
    public float summonZombie_condition_hp_threshold = 0.99f;

    public float summonZombiePrepareTime = 3f;
    /// <summary>
    /// Seconds that each qualifying ball hit adds back to the prepare timer, capped at
    /// summonZombiePrepareTime.
    /// </summary>
    public float summonZombiePrepareTimeAddupOnHit = 0.2f;

    public float summonEachZombieInterval = 0.5f;

    /// <summary>
    /// Seconds after the spawn starts during which the approach spell stays blocked.
    /// </summary>
    public float waitTimeAfterSummonZombie = 3f;

    /// <summary>
    /// Starting far in the past lets the first summon pass its interval check.
    /// </summary>
    private float lastSummonZombieTime = -999f;
    /// <summary>
    /// Scanned in order, and the last entry whose growthThreshold is at or below growupProgress is
    /// used, so list entries in ascending thresholds.
    /// </summary>
    public List<SummonZombieParam> summonZombieList;
    /// <summary>
    /// Awake forces this to LinearMultiplication, and it is added to the movement speed of every
    /// summoned zombie.
    /// </summary>
    public AttributeModifier speedModOnSummonedZombie;

    public GameObject summonZombiePrepareAuraPrefab = null;
    private float summonZombiePrepareTimer = 0f;

    private bool isSummoningZombie = false;
    private GameObject moveIndicatorFxInstance = null;
    private GameObject summonZombiePrepareAuraInstance = null;

    private EffectableObjectColorMod immuneToFaint_colorMod;

    [Header("State 1")]
    public float state_1_minSpellIntervalMultipliler = 0.5f;
    /// <summary>
    /// Number of ball hits per prepare phase that can extend the timer.
    /// </summary>
    public int maxPrepareTimeAddNum = 10;

    [Header("Sound Effects")]
    public AudioSource m_Audio;
    public AudioSource s_Audio;
    public AudioClip sfx_EatZombie;
    public AudioClip sfx_SummonZombies;
    public AudioClip sfx_Death;
    public AudioClip sfx_Shoop;
    public AudioClip sfx_DigIn;
    public AudioClip sfx_DigOut;
    public AudioClip sfx_Digging;

    /// <summary>
    /// Counts ball hits during the current prepare phase; reset when the phase ends and on
    /// SetActive(true).
    /// </summary>
    private float prepareTimerAddNum = 0;

    public bool IsApproachingToFood {
        get { return isApproachingFood; }
    }

    public bool IsEatingFood {
        get { return isEatingFood; }
    }

    public bool IsSummoning {
        get { return isSummoningZombie; }
    }

    /// <summary>
    /// 0f ~ 1f
    /// </summary>
    public float GrowupProgress {
        get { return growupProgress; }
    }

    public int CurrentStomachRoom {
        get { return currentStomachRoom; }
    }

    /// <summary>
    /// Returns 1 when no IHealth was found or rage level is 0, otherwise the state 1 multiplier.
    /// </summary>
    protected override float castSkillIntervalMultiplier {
        get {
            if (health == null) {
                return 1f;
            }
            else {
                if (enragable.CurrentRageLevel == 0) {
                    return 1f;
                }
                else {
                    return state_1_minSpellIntervalMultipliler;
                }
            }
        }
    }

    /// <summary>
    /// When true, both the search and the approach spells are refused.
    /// </summary>
    public bool IsStomachFull {
        get { return currentStomachRoom >= maxStomachRoom; }
    }

    [System.Serializable]
    public struct SummonZombieParam {
        public ZombieLogic state0_prefab;
        public ZombieLogic state1_prefab;
        public int num;
        public float growthThreshold;
        public int tier;
        /// <summary>
        /// An all-default entry has num 0 and null prefabs, so selecting it spawns nothing and
        /// keeps the name "Male".
        /// </summary>
        public static SummonZombieParam defaultParam = new SummonZombieParam();
    }

    /// <summary>
    /// Eatable means active, carrying a character reference whose class Name differs from this
    /// caster's, with MaxHP not above this caster's MaxHP, not dead, and not this object itself.
    /// </summary>
    public bool IsTargetEatable(GameObject target) {
        if (target == null || target.activeSelf == false) return false;
        IAttributeContainerReference<Character> characterReference = target.GetComponent<IAttributeContainerReference<Character>>();
        if (characterReference == null || characterReference.GetClassInstance().Name == base.characterRef.GetClassInstance().Name) {
            return false;
        }
        IHealth targetHealth = target.GetComponent<IHealth>();
        if (health == null || (health != null && targetHealth.MaxHP > health.MaxHP) || targetHealth.IsDead) {
            return false;
        }
        if (target != this.gameObject) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Caches the sibling components that every spell reads, replaces the m_Audio field with this
    /// object's AudioSource, and builds an additive-only color mod for ImmuneToFaintCoroutine.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        m_Audio = GetComponent<AudioSource>();
        findFoodHeap = new Collider[5];
        health = GetComponent<IHealth>();
        invulnerable = GetComponent<IInvulnerable>();
        enragable = GetComponent<IEnragable>();
        attackable = GetComponent<IAttackable>();
        movable = GetComponent<IMovable>();
        damagable = GetComponent<ZombieDevourerDamagableLogic>();
        devourerLogic = GetComponent<ZombieDevourerLogic>();
        speedModOnSummonedZombie.algorithmType = AttributeModifierAlgorithmType.LinearMultiplication;
        immuneToFaint_colorMod = new EffectableObjectColorMod();
        immuneToFaint_colorMod.name = "devourer_immuneToFaint_colorMod";
        immuneToFaint_colorMod.changeMain = false;
        immuneToFaint_colorMod.changeAdditive = true;
    }

    void Update() {
        // An interruption ends any non-summon cast and skips spell selection, but a running summon
        // ignores it so its coroutine chain can finish.
        if (isSummoningZombie == false && IsInterrupted) {
            if (isCastingSpell) {
                FinishCastSpell();
            }
            return;
        }
        // Because of the else-if chain, at most one spell starts per frame, and higher ids win.
        if (CanCastSpell(2)) {
            StartCastSpell(2);
        }
        else if (CanCastSpell(1)) {
            StartCastSpell(1);
        }
        else if (CanCastSpell(0)) {
            StartCastSpell(0);
        }
        // Keeps the move indicator under the caster at a fixed height of 0.1 while it tunnels.
        if (isCastingSpell && moveIndicatorFxInstance != null) {
            moveIndicatorFxInstance.transform.position = new Vector3(transform.position.x, 0.1f, transform.position.z);
        }
    }


    public override void SetActive(bool active) {
        base.SetActive(active);
        // Reactivation empties the stomach, clears growth, cancels any summon state and delays the
        // first food search.
        if (active) {
            currentStomachRoom = 0;
            growupProgress = 0;
            lastFindFoodTime = Time.time + 5f;
            lastEatFoodTime = -99f;

            isSummoningZombie = false;
            summonZombiePrepareTimer = 0f;
            prepareTimerAddNum = 0;
        }
    }

    public void SFXDigIn() {
        AudioManager.PlayAudio(m_Audio, sfx_DigIn);
        // The third argument loops the digging sound on s_Audio until SFXDigOut stops it.
        AudioManager.PlayAudio(s_Audio, sfx_Digging, true);
    }

    public void SFXDigOut() {
        AudioManager.Stop(s_Audio);
        AudioManager.PlayAudio(m_Audio, sfx_DigOut);
    }

    public void SFXShoop() {
        AudioManager.PlayAudio(s_Audio, sfx_Shoop);
    }

    #region Cast Spell
    public override bool CanCastSpell(int spellID) {
        // Only one spell can run at a time, and rage level 2 or above disables all three spells.
        if (isCastingSpell) return false;
        if (enragable.CurrentRageLevel >= 2) return false;
        if (spellID == 0) {
            // Search only when there is no eatable target, the caster is not crawling, the
            // interval has passed and the stomach has room.
            if (!IsTargetEatable(foodTarget) && !crawl.isCrawling && (Time.time - lastFindFoodTime > findFoodInterval) && !IsStomachFull) {
                return true;
            }
        }
        else if (spellID == 1) {
            if (!isApproachingFood) {
                // Approach needs an eatable target, no crawl, the eat interval passed, stomach
                // room and no ongoing attack.
                if (IsTargetEatable(foodTarget) && !crawl.isCrawling && (Time.time - lastEatFoodTime > eatFoodInterval) && !IsStomachFull && attackable.IsAttacking == false) {
                    return true;
                }
            }
        }
        else if (spellID == 2) {
            if (!isSummoningZombie && !invulnerable.Invulnerable && !damagable.isEnraging) {
                // Summon also needs 10 seconds since the last crawl, few live zombies and missing
                // HP.
                if (((Time.time - lastSummonZombieTime) > summonZombieInterval) &&
                ((Time.time - devourerLogic.lastCrawlTime) > 10f) &&
                SingleInstance<BattleController>.Instance.CurrentStage.ZombieCount <= summonZombie_condition_alivedZombieNum &&
                health.CurrentHP < health.MaxHP * summonZombie_condition_hp_threshold) {
                    float approachingEnrageThreshold = (float)health.CurrentHP / (float)health.MaxHP;
                    bool isNearEnrageState = false;
                    float threshold = 0f;
                    // Refuses the summon when the HP ratio lies within 0.1 above any enrage
                    // threshold: ratio 0.55 with threshold 0.5 gives 0.05, which blocks it, while
                    // ratio 0.45 gives -0.05, which does not.
                    for (int i = 0; i < damagable.enrageThreshold.Length; i++) {
                        threshold = approachingEnrageThreshold - damagable.enrageThreshold[i];
                        if (threshold >= 0 && threshold < 0.1f) {
                            isNearEnrageState = true;
                            break;
                        }
                    }
                    if (isNearEnrageState == false) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Spell 0 runs synchronously and never sets isCastingSpell; spells 1 and 2 run as coroutines.
    /// </summary>
    public override void StartCastSpell(int spellID = 0) {
        currentSpellId = spellID;
        if (spellID == 0) {
            DetectFoodNearby();
        }
        else if (spellID == 1) {
            StartCoroutine(ApproachFoodTargetCoroutine());
        }
        else if (spellID == 2) {
            StartCoroutine(BlinkToSummonZombiesPosition());
        }
    }

    public override void FinishCastSpell() {
        // While summoning, nothing is reset, so SummonZombiesCoroutine clears isSummoningZombie
        // before calling this.
        if (isSummoningZombie) {
            return;
        }
        foodTarget = null;
        // Undoes the effect immunity and super hit degree that the approach and summon paths
        // apply.
        ExecuteEvents.Execute<IEffectImmune>(gameObject, null, (x, y) => x.ImmuneToAllEffects = false);
        ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.heavy);
        isEatingFood = false;
        isApproachingFood = false;
        isCastingSpell = false;

    }
    #endregion

    #region Spell Mechanism
    /// <summary>
    /// Ends the cast when the target is gone or dead, otherwise takes it into the mouth.
    /// </summary>
    public void TryCatchFood() {
        if (foodTarget != null) {
            if (foodTarget.GetComponent<IHealth>().IsDead) {
                FinishCastSpell();
            }
            else {
                CatchZombieAsFood(foodTarget);
            }
        }
        else {
            FinishCastSpell();
        }
    }
    
    /// <summary>
    /// Eats what CatchZombieAsFood stored; without a held target the cast simply ends.
    /// </summary>
    public void DevourZombie() {
        if (foodInHand != null) {
            EatFood(foodInHand);
            foodInHand = null;
        }
        else {
            FinishCastSpell();
        }
    }
    #region FindFood
    public bool DetectFoodNearby() {
        // Stamped before the query, so a failed search also waits findFoodInterval before the next
        // try.
        lastFindFoodTime = Time.time;
        int num_findCache = 0;
        Vector3 pos = transform.position;
        num_findCache = Physics.OverlapSphereNonAlloc(
            pos, findFoodRadius,
            findFoodHeap, GlobalSettings.enemyLayer);
        int candidateIndex = -1;
        // Squared-distance start value, so only candidates within about 316 units can be chosen.
        float closestDistanceSqr = 99999f;
        for (int i = 0; i < num_findCache; i++) {
            GameObject potentialFood = findFoodHeap[i].gameObject;
            if(IsTargetEatable(potentialFood) == false) continue;
            float distance = (potentialFood.transform.position - transform.position).sqrMagnitude;
            if (distance < closestDistanceSqr) {
                closestDistanceSqr = distance;
                candidateIndex = i;
            }
        }
        // On success the caster starts moving toward the target; on failure its destination is
        // cleared.
        if (candidateIndex >= 0) {
            foodTarget = findFoodHeap[candidateIndex].gameObject;
            movable.SetDestination(foodTarget.transform);
            return true;
        }
        else {
            foodTarget = null;
            movable.ClearDestination();
        }
        return false;
    }
    #endregion

    #region ApproachTarget
    /// <summary>
    /// Doubles movement speed while chasing foodTarget for up to 15 seconds, counted only while a
    /// target exists.
    /// </summary>
    IEnumerator ApproachFoodTargetCoroutine() {
        isApproachingFood = true;
        lastEatFoodTime = Time.time;
        AttributeModifier speedMod = new AttributeModifier(2f, AttributeModifierAlgorithmType.LinearMultiplication);
        float timer = 15f;
        characterRef.GetClassInstance().GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(speedMod);
        yield return new WaitUntil(() => {
            // Stops once the target stops being eatable.
            if ((IsTargetEatable(foodTarget) == false) && isApproachingFood) {
                return true;
            }
            if (timer < 0) {
                return true;
            }
            if (foodTarget != null) {
                movable.SetDestination(foodTarget.transform);
                timer -= Time.deltaTime;
                float distance = (foodTarget.transform.position - transform.position).sqrMagnitude;
                // Eating starts only inside spellRadius and once RotateTo reports success; the
                // caster then cannot be knocked back further, and the eat animation begins.
                if (distance <= spellRadius * spellRadius && movable.RotateTo(foodTarget.transform.position, 2f)) {
                    isCastingSpell = true;
                    isEatingFood = true;
                    isApproachingFood = false;
                    ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.super);
                    ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(0f, 1.5f));
                    return true;
                }
            }
            return false;
        });
        // Removes the same modifier instance that was added, restoring normal speed on every exit
        // path.
        characterRef.GetClassInstance().GetAttribute(CharacterAttributeName.MovementSpeed).RemoveModifier(speedMod);
        isApproachingFood = false;
        // When the eat animation was started, isCastingSpell stays set until eating finishes.
        // isEatingFood still marks the eat in progress.
        isCastingSpell = isEatingFood;
        // Clears the chase destination whatever the outcome.
        movable.ClearDestination();
    }

    /// <summary>
    /// Freezes the target's physics, disables its collider, makes it faint for 9999 seconds,
    /// attaches it to the mouth at zero local offset and strips its effects.
    /// </summary>
    void CatchZombieAsFood(GameObject target) {
        AudioManager.PlayAudio(m_Audio, sfx_EatZombie);
        foodInHand = target;
        var rb = foodInHand.GetComponent<Rigidbody>();
        rb.isKinematic = true;
        ExecuteEvents.Execute<CharacterPhysics>(target, null, (x, y) => x.ToggleCollider(false));
        ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(9999f));
        foodInHand.transform.SetParent(mouth);
        foodInHand.transform.localPosition = Vector3.zero;
        foodInHand.transform.localRotation = Quaternion.identity;
        foodInHand.GetComponent<ZombieAnimLogic>().OnAnimExplosion();
        ExecuteEvents.Execute<IEffectable>(foodInHand, null, (x, y) => x.KillAll());
    }

    /// <summary>
    /// Detaches the food, kills it and makes it disappear, then grows, but only when it has
    /// IHealth; the delegate and FinishCastSpell run in every case.
    /// </summary>
    void EatFood(GameObject food) {
        if (food != null) {
            if (fx_devourZombie != null) {
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_devourZombie, mouth.position, fx_devourZombie.transform.rotation);
            }
            food.transform.SetParent(null);
            IHealth foodHealth = food.GetComponent<IHealth>();
            if (foodHealth != null) {
                ExecuteEvents.Execute<IDeath>(food, null, (x, y) => x.OnDeath(0, true));
                ExecuteEvents.Execute<IDeath>(food, null, (x, y) => x.OnDisappear());
                GrowUp(foodHealth);
            }
        }
        if (delegateOnZombieDevourerEatZombie != null) {
            delegateOnZombieDevourerEatZombie(this, food);
        }
        isEatingFood = false;
        FinishCastSpell();
    }
    /// <summary>
    /// * gain life regeneration
    /// * increase body size
    /// </summary>
    /// <param name="food"></param>
    void GrowUp(IHealth food) {
        // Example: MaxHP 1000 and 0.15 give 150 HP.
        int healingAmount = Mathf.RoundToInt(hpMultiplierPerFood * health.MaxHP);
        if (enragable.CurrentRageLevel == 1) {
            
            // state 1 don't heal devourer to much
            int extraHP = (int)(health.MaxHP * 0.6f) - health.CurrentHP;
            extraHP = Mathf.Max(0, extraHP);
            healingAmount = Mathf.Min(extraHP, healingAmount);
        }
        health.OnHealed(healingAmount, HealingLevel.Low);
        // Example: the third meal gives 3 / 10 = 0.3.
        if (currentStomachRoom < maxStomachRoom) {
            currentStomachRoom++;
            growupProgress = (float)currentStomachRoom / (float)maxStomachRoom;
        }

        // avoid bodySize overflow
        if (growupProgress >= 1) {
            // With 10 meals out of 10, progress becomes 0.99 rather than 1.
            growupProgress = 0.99f;
        }

        // Animate grow up
        Animator anim = GetComponentInChildren<Animator>();
        anim.SetFloat("growupProgress", growupProgress);
        // Plays layer 1 at normalized time equal to the progress, so body size follows the meal
        // count.
        anim.Play("GrowUpLoop", 1, growupProgress);
    }
    #endregion

    #region Summon Zombie
    /// <summary>
    /// The burst is instantiated, not pooled, and receives a back-reference to this caster.
    /// </summary>
    public void ShootSummonZombieSeeds() {
        AudioManager.PlayAudio(m_Audio, sfx_SummonZombies);
        GameObject seedBurst = GameObject.Instantiate(fx_summonZombieSeedburst,
                mouth.position, fx_summonZombieSeedburst.transform.rotation);
        seedBurst.GetComponent<ZombieDevourerSeedBurst>().spellCaster = this;
    }

    /// <summary>
    /// Example: a main zone height of 20 with 0.75 puts the point 15 units along -z from the stage
    /// position.
    /// </summary>
    public Vector3 SummonZombiePosition {
        get {
            // 向前平移至主区中心
            return SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * SingleInstance<BattleController>.Instance.CurrentStage.MainZone.height * summonZombiePositionToMainzone;
        }
    }

    /// <summary>
    /// Stays in summon state throughout, which blocks every other spell and interrupt handling,
    /// while the caster is immune to effects and pulses green.
    /// </summary>
    public IEnumerator BlinkToSummonZombiesPosition() {
        isCastingSpell = true;
        isSummoningZombie = true;
        lastSummonZombieTime = Time.time;
        ExecuteEvents.Execute<IEffectImmune>(gameObject, null, (x, y) => {x.ImmuneToAllEffects = true;});
        ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.super);
        StartCoroutine(ImmuneToFaintCoroutine());
        Vector3 summonPosition = SummonZombiePosition;
        ExecuteEvents.Execute<IAttackable>(gameObject, null, (x, y) => x.StopAttack());
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimIdle(IdleAnimWay.normal_2));
        ExecuteEvents.Execute<IMovable>(gameObject, null, (x, y) => x.IsMovable = false);
        if (summonZombiePrepareAuraPrefab != null) {
            Vector3 auraPos = transform.position;
            auraPos.y = summonZombiePrepareAuraPrefab.transform.position.y;
            summonZombiePrepareAuraInstance = Instantiate(summonZombiePrepareAuraPrefab, auraPos, summonZombiePrepareAuraPrefab.transform.rotation);
        }
        // Counts down with an aura that shrinks in proportion, e.g. at 1.5 of 3 seconds left it is
        // half size; OnBallHit can push the timer back up.
        summonZombiePrepareTimer = summonZombiePrepareTime;
        Vector3 initAuraScale = summonZombiePrepareAuraInstance != null ? summonZombiePrepareAuraInstance.transform.localScale : Vector3.one;
        while (summonZombiePrepareTimer > 0) {
            summonZombiePrepareTimer -= Time.deltaTime;
            if (summonZombiePrepareAuraInstance != null) {
                summonZombiePrepareAuraInstance.transform.localScale = (summonZombiePrepareTimer / summonZombiePrepareTime) * initAuraScale;
            }
            yield return null;
        }
        prepareTimerAddNum = 0;
        summonZombiePrepareTimer = 0f;
        Destroy(summonZombiePrepareAuraInstance);
        // Waits until the devourer reports it is underground before turning invulnerable for a
        // very long time.
        devourerLogic.DiveUnderground();
        yield return new WaitUntil(() => { return devourerLogic.IsUnderground; });
        ExecuteEvents.Execute<IInvulnerable>(gameObject, null, (x, y) => x.EnterInvulnerable(100000000));
        if (moveIndicatorFxInstance == null && moveIndicatorFxPrefab != null) {
            moveIndicatorFxInstance = Instantiate(moveIndicatorFxPrefab);
            moveIndicatorFxInstance.transform.SetParent(transform.parent);
        }
        if (moveIndicatorFxInstance != null && moveIndicatorFxInstance.activeInHierarchy == false) {
            moveIndicatorFxInstance.SetActive(true);
        }
        Vector3 tempPos = summonPosition;
        tempPos.y = transform.position.y;
        // Lerps half of the remaining gap per second, scaled by frame time, until the squared
        // horizontal distance falls to 0.1 or below.
        yield return new WaitUntil(() => {
            if (CustomMethods.GetSquaredHorizontalDistance(transform.position, tempPos) > 0.1f) {
                transform.position = Vector3.Lerp(transform.position, tempPos, 0.5f * Time.deltaTime);
                return false;
            }
            else {
                return true;
            }
        });
        yield return new WaitForSeconds(1f);
        yield return new WaitUntil(() => {
            // Faces the stage center before resurfacing, and OnZombieCrawledOntoGround continues
            // the sequence.
            return movable.RotateTo(SingleInstance<BattleController>.Instance.CurrentStage.transform.position, 4f);
        });
		devourerLogic.CrawlOntoGround(OnZombieCrawledOntoGround);
        devourerLogic.FreezeRigidbody();
        ExecuteEvents.Execute<IInvulnerable>(gameObject, null, (x, y) => x.ExitInvulnerable());
        yield return new WaitForSeconds(1f);
        if (moveIndicatorFxInstance != null) {
            Destroy(moveIndicatorFxInstance);
        }
    }
    /// <summary>
    /// Runs once the devourer has resurfaced, playing the spell animation and starting the spawn.
    /// </summary>
    void OnZombieCrawledOntoGround(ZombieLogic zombie) {
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(1f, 1f));
        StartCoroutine(SummonZombiesCoroutine());
    }

    public IEnumerator SummonZombiesCoroutine() {
        // Delays the spawn by 3.5 seconds after resurfacing.
        yield return new WaitForSeconds(3.5f);
        string zombieName = "Male";
        SummonZombieParam param = SummonZombieParam.defaultParam;
        for (int i = 0; i < summonZombieList.Count; i++) {
            if (summonZombieList[i].growthThreshold <= growupProgress) {
                param = summonZombieList[i];
            }
        }
        // The rage level picks which prefab's name to spawn; "Male" remains when that prefab is
        // unset.
        if (enragable.CurrentRageLevel == 0) {
            zombieName = (param.state0_prefab != null) ? param.state0_prefab.zombieName : zombieName;
        }
        if (enragable.CurrentRageLevel >= 1) {
            zombieName = (param.state1_prefab != null) ? param.state1_prefab.zombieName : zombieName;
        }
        // Evenly spaced angles, e.g. num 4 gives 0, 90, 180 and 270, shuffled so the spawn order
        // around the ring varies.
        float[] angles = new float[param.num];
        for (int i = 0; i < angles.Length; i++) {
            angles[i] = (360f / param.num) * i;
        }
        CustomMethods.ShuffleArray(angles);

        // Spawning runs in parallel, so movement and the end of the summon state follow
        // immediately rather than after the last zombie.
        StartCoroutine(SummonZombies(param, angles, zombieName));

        ExecuteEvents.Execute<IMovable>(gameObject, null, (x, y) => x.IsMovable = true);
        isSummoningZombie = false;
        FinishCastSpell();
        // Pushing the timestamp 100 seconds ahead blocks the approach spell for
        // waitTimeAfterSummonZombie; moving it 100 seconds back then allows it at once.
        lastEatFoodTime = Time.time + 100f;
        yield return new WaitForSeconds(waitTimeAfterSummonZombie);
        lastEatFoodTime = Time.time - 100f;
        devourerLogic.ConstraintRigidbody();
    }

    /// <summary>
    /// Places each zombie on a circle of summonZombieRadius around where the caster stood when
    /// spawning began, with each angle offset by 180 degrees.
    /// </summary>
    IEnumerator SummonZombies(SummonZombieParam param, float[] angles, string zombieName) {
        Vector3 m_Pos = transform.position;
        for (int i = 0; i < param.num; i++) {
            float angle = angles[i];
            Vector3 pos = (Quaternion.Euler(0f, angle + 180f, 0f) * (Vector3.right * summonZombieRadius)) + m_Pos;
            int _tier = param.tier;
            // Elite and solo raise the tier by one; other cases replace it or keep param.tier.
            if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite ||
                SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo) {
                _tier = param.tier + 1;
            }
            else if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
                // The integer range excludes its upper bound, so a survival tier of 5 gives r from
                // 0 to 4 and always tier 1.
                int r = UnityEngine.Random.Range(0, Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);
                _tier = r <= 4 ? 1 : 2;
            }
            else if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.normal) {
                // Example: 1 of 10 meals gives ratio 0.2, so r never exceeds 0.3 and the tier is
                // 2; 5 meals gives a ratio of 1, so tier 1 about 70 percent of the time.
                float roomRatio = (float)currentStomachRoom / (float)maxStomachRoom * 2f;
                float r = UnityEngine.Random.Range(0f, Mathf.Min(roomRatio, 1f));
                _tier = r > 0.3f ? 1 : 2;
            }
            GameObject newZombie = Singleton<ZombiePool>.Instance.Spawn(zombieName, pos, Quaternion.Euler(Vector3.forward), transform.parent, 1f, _tier, ElementType.None);
            SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(newZombie);
            ZombieLogic newZombieLogic = newZombie.GetComponent<ZombieLogic>();
            newZombieLogic.ZombieInstance.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(speedModOnSummonedZombie);
            // Each zombie starts underground and crawls out, then alerts toward the ship through
            // OnSummonedZombieCrawlOntoGround.
            newZombieLogic.DiveUndergroundImmediatelly();
            newZombieLogic.CrawlOntoGround(OnSummonedZombieCrawlOntoGround);
            ExecuteEvents.Execute<IActive>(newZombie, null, (x, y) => x.SetActive(true));
            yield return new WaitForSeconds(summonEachZombieInterval);
        }
    }

    /// <summary>
    /// Pulses the green additive between 0 and 0.6 every 0.3 seconds of unscaled time, so slowed
    /// time does not slow it, for as long as cre.MyHitDegree stays super; afterward it removes the
    /// mod by name.
    /// </summary>
    IEnumerator ImmuneToFaintCoroutine() {
        IChangeColorMod changeColorMod = GetComponent<IChangeColorMod>();
        changeColorMod.PushColorChange(immuneToFaint_colorMod);
        Color colorModAdditiveMax = new Color(0f, 0.6f, 0f, 1f);
        Color colorModAdditiveMin = new Color(0f, 0f, 0f, 1f);
        immuneToFaint_colorMod.additive = colorModAdditiveMax;
        float colorChangeTime = 0.3f;
        float colorChangeTimer = colorChangeTime;
        bool isFading = true;
        yield return new WaitUntil(() => {
            if (cre.MyHitDegree != HitDegree.super)
                return true;
            if (isFading) {
                if (colorChangeTimer > 0)
                    colorChangeTimer -= Time.unscaledDeltaTime;
                else {
                    isFading = false;
                    colorChangeTimer = 0;
                }
            }
            else {
                if (colorChangeTimer < colorChangeTime)
                    colorChangeTimer += Time.unscaledDeltaTime;
                else {
                    isFading = true;
                    colorChangeTimer = colorChangeTime;
                }
            }
            immuneToFaint_colorMod.additive = Color.Lerp(colorModAdditiveMin, colorModAdditiveMax, colorChangeTimer / colorChangeTime);
            changeColorMod.PushColorChange(immuneToFaint_colorMod);
            return false;
        });
        changeColorMod.RemoveColorChange(immuneToFaint_colorMod.name);
    }

    void OnSummonedZombieCrawlOntoGround(ZombieLogic zombie) {
        zombie.Alert(SingleInstance<BattleController>.Instance.ShipStim, true);
    }

    public void OnBallHit(Collider ball, Vector3 position) {
        // Extends the prepare timer only while summoning and when more than one addup is left;
        // e.g. 1.0 seconds left becomes 1.2, never more than the full prepare time.
        if (isSummoningZombie && summonZombiePrepareTimer > summonZombiePrepareTimeAddupOnHit) {
            // Counted before the check, so with a limit of 10 only the first ten hits add time, at
            // most 2 seconds with the default values.
            prepareTimerAddNum++;
            if (prepareTimerAddNum > maxPrepareTimeAddNum)
                return;
            summonZombiePrepareTimer += summonZombiePrepareTimeAddupOnHit;
            summonZombiePrepareTimer = Mathf.Min(summonZombiePrepareTime, summonZombiePrepareTimer);
        }
    }
    #endregion
    #endregion
}
