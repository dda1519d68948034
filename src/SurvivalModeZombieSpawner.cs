/*
 * Spawns survival-mode zombie waves from a point on the stage grid, one chosen pattern per call to
 * StartSpawnZombies. At battle start the configured patterns are cloned and points whose unit
 * cannot spawn at the player's survival tier are removed; SetActive then collects nearby enemy
 * slots and may rename some units. Each wave takes a pattern from GetZombieSequenceDataFromPool,
 * waits, then runs either the formation or the sequential coroutine, and both place units through
 * Spawn, which sets tier, element, leader status and phase modifiers. After the wave it notifies
 * listeners and sweeps a push collider from its start anchor to its end anchor. A static leader
 * weight is shared by every spawner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.EventSystems;

/// <summary>
/// Awake reads ZombieWave with GetComponent, so the attribute keeps that component present on the
/// object.
/// </summary>
[RequireComponent(typeof(ZombieWave))]
public class SurvivalModeZombieSpawner : MonoBehaviour, ILevelID, IZombieSpawner, IElemental, IActive
{
    public enum Location
    {
        near,
        mid,
        far
    }
    /// <summary>
    /// Selects which coroutine StartSpawnZombies runs: formation places units at offsets from this
    /// spawner's grid coordinate, sequential cycles them through the nearby slots in batches.
    /// </summary>
    public enum Mode
    {
        formation,
        sequential
    }

    /// <summary>
    /// Both spawn coroutines pause in one-second steps while the stage's alive zombie count is at
    /// or above this value.
    /// </summary>
    public int maxAlivedZombieAmountLimit = 10;
    /// <summary>
    /// Radius passed to GetNearbyCoordinates when collecting spawnZombieSlots.
    /// </summary>
    public int spawnSlotRadius = 1;
    /// <summary>
    /// Outside boss phases a pattern fits only if its score lies between difficulty times the min
    /// multiplier and difficulty times this one; with difficulty 100 that is scores 20 to 75.
    /// </summary>
    public float zombiePatternMaxScoreMultiplier = 0.75f;
    public float zombiePatternMinScoreMultiplier = 0.2f;
    public Location location;
    public Mode mode;
    public int minPhase;
    public int minSpawnDifficulty;
    /// <summary>
    /// SetActive turns propExplosionGroup on and propBlockGroup off the first time slots are
    /// collected.
    /// </summary>
    public GameObject propBlockGroup;
    public GameObject propExplosionGroup;

    /// <summary>
    /// Source assets. They are cloned at battle start, so weight changes and renames during play
    /// act on the clones in randomZombiePatternList.
    /// </summary>
    public List<SurvivalModeZombiePattern> spawnZombiePatternList;

    /// <summary>
    /// When an entry's phase equals the stage's current phase, GetZombieSequenceDataFromPool uses
    /// that pattern instead of a random one and skips the score-fit, tier and budget checks; the
    /// first matching entry wins.
    /// </summary>
    [Serializable]
    public struct FixedZombiePatternOnPhase
    {
        public int phase;
        public SurvivalModeZombiePattern pattern;
    }
    public List<FixedZombiePatternOnPhase> fixedZombieSequenceList;

    /// <summary>
    /// Acceleration along transform.forward given to each zombie that has a Rigidbody, in
    /// sequential mode only.
    /// </summary>
    public float pushZombieForce = 100f;
    /// <summary>
    /// Seconds the push collider takes to travel from its start anchor to its end anchor after a
    /// wave.
    /// </summary>
    public int pushZombieTime = 10;
    [Header("Push Zombie Collider")]
    public GameObject pushZombieCollider;
    public Transform pushZombieCollider_anchor_start;
    public Transform pushZombieCollider_anchor_end;
    /// <summary>
    /// Raised when StartSpawnZombies finishes a wave; Stop does not raise it.
    /// </summary>
    static public event Action<SurvivalModeZombieSpawner> OnSurvivalModeZombieSpawnerFinishSpawnPattern;

    [Header("ZombieLeader")]
    static Weight spawnLeaderWeight;
    /// <summary>
    /// Copied onto the ZombieGroupLeader component added to the wave's leader in Spawn.
    /// </summary>
    public ZombieGroupLeader.OverrideData leaderOverrideData;

    /// <summary>
    /// Direct cast, so this throws if the current stage is not a SurvivalModeStageController.
    /// </summary>
    protected SurvivalModeStageController CurrentSurvivalModeStageController
    {
        get
        {
            return (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;
        }
    }

    /// <summary>
    /// Element given to units that declare none; Spawn may rotate it to avoid the lone hero's
    /// strong element.
    /// </summary>
    protected ElementType currentElement;

    [Header("Tomb")]
    public float tomb_t3_spawnee_threshold = 60;
    public float tomb_t3_spawnee_multiplier = 1;
    /// <summary>
    /// Tier-2 counterpart; a refValue of 30 gives 30 * (30 - 20) * 10 = 3000, while tier 3 stays 0
    /// because 30 is not above 60.
    /// </summary>
    public float tomb_t2_spawnee_threshold = 20;
    public float tomb_t2_spawnee_multiplier = 10;

    [Header("Troy")]
    public float troy_t3_spawnee_threshold = 50;
    /// <summary>
    /// Tier-2 ratio is (refValue - 12) / 50 clamped to 0..1; 37 gives 0.5.
    /// </summary>
    public float troy_t2_spawnee_threshold = 12;

    /// <summary>
    /// Set by the first StartSpawnZombies call, which uses a fixed 7 s (door) or 1 s wait instead
    /// of the passed delay.
    /// </summary>
    protected bool hasSpawnedOnce;
    /// <summary>
    /// Square root of the stage's difficulty ratio; a ratio of 4 gives 2.
    /// </summary>
    protected float ZombieSequenceAmountMultpliier
    {
        get
        {
            return Mathf.Sqrt(CurrentSurvivalModeStageController.LevelDifficultyToBasicDifficulty);
        }
    }

    /// <summary>
    /// Seconds between sequential batches: speedParam times the square root of the inverse
    /// difficulty ratio, clamped to the attribute's range. With speedParam 2 and a ratio of 4 this
    /// is 2 * 0.5 = 1 before clamping, so harder levels shorten the interval.
    /// </summary>
    public float GetSpawnSpeed(SurvivalModeSpawnerAttribute attr)
    {
        float speed = 1;
        speed = attr.speedParam * Mathf.Sqrt(1f / CurrentSurvivalModeStageController.LevelDifficultyToBasicDifficulty);
        speed = Mathf.Clamp(speed, attr.minSpeed, attr.maxSpeed);
        return speed;
    }

    /// <summary>
    /// Set in Awake from the parent's children; when present, the first wave calls PrepareBreakDoor
    /// and waits 7 seconds.
    /// </summary>
    protected IDoorOwner doorOwner;
    /// <summary>
    /// Holds the pattern being spawned and is null between waves; the coroutines read
    /// SpawnLeaderRate through it, which is the same object they were passed while run from
    /// StartSpawnZombies.
    /// </summary>
    public SurvivalModeZombiePattern CurrentPattern
    {
        get
        {
            return zombieSequence;
        }
    }

    /// <summary>
    /// Guards StartSpawnZombies so only one wave runs at a time; cleared at wave end and by Stop.
    /// </summary>
    protected bool isSpawning;

    /// <summary>
    /// Filled with filtered clones in BattleController_OnBattleBegan; the random selection shuffles
    /// and sorts this list in place.
    /// </summary>
    protected List<SurvivalModeZombiePattern> randomZombiePatternList;
    /// <summary>
    /// Cleared and refilled on each random selection with the candidates that pass every filter.
    /// </summary>
    protected List<SurvivalModeZombiePattern> tempPatternList;
    /// <summary>
    /// Created once in Awake and shared by every zombie this spawner buffs in later phases.
    /// </summary>
    protected AttributeModifier attrMod_p4_movementSpeed;
    protected AttributeModifier attrMod_p5_attack;
    protected AttributeModifier attrMod_p6_hp;
    [HideInInspector]
    public List<StageCoordinatePoint> spawnZombieSlots;
    protected SurvivalModeZombiePattern zombieSequence;
    /// <summary>
    /// Rolled at the start of each wave and cleared in Spawn once a leader is made, so a wave gets
    /// at most one leader.
    /// </summary>
    protected bool canSpawnLeader;
    /// <summary>
    /// This spawner's grid coordinate; formation points are offsets added to it.
    /// </summary>
    protected IntVector2 m_Coordinate;
    /// <summary>
    /// Cursor into spawnZombieSlots, reset to 0 at each sequential wave and advanced by
    /// GetSpawnZombieSlot.
    /// </summary>
    protected int currentSpawnZombieSlotID;

    protected float lastSpawnZombieTime;

    public int LevelID { get; set; }
    protected ZombieWave zombieWave;
    public ZombieWave GetZombieWave
    {
        get
        {
            return zombieWave;
        }
    }

    public ZombieWave MyZombieWave
    {
        get
        {
            return zombieWave;
        }
    }


    /// <summary>
    /// Runs before the battle starts and needs a parent transform, since the door owner is looked
    /// up through it.
    /// </summary>
    protected virtual void Awake()
    {
        zombieWave = GetComponent<ZombieWave>();
        // The int cast truncates toward zero, so x = -2.7 becomes -2 and 3.9 becomes 3; y is
        // forced to 0.
        transform.position = new Vector3((int)transform.position.x, 0, (int)transform.position.z);
        doorOwner = transform.parent.GetComponentInChildren<CityBuildingLogic>();
        randomZombiePatternList = new List<SurvivalModeZombiePattern>();
        tempPatternList = new List<SurvivalModeZombiePattern>();
        // Phase buffs: movement speed times 1.5, attack plus 1.0, health times 1.5, each with the
        // stated algorithm type.
        attrMod_p4_movementSpeed = new AttributeModifier(1.5f, AttributeModifierAlgorithmType.LinearMultiplication);
        attrMod_p5_attack = new AttributeModifier(1.0f, AttributeModifierAlgorithmType.Addition);
        attrMod_p6_hp = new AttributeModifier(1.5f, AttributeModifierAlgorithmType.LinearMultiplication);
        // Only the first spawner to wake creates the shared weight; later ones keep its
        // accumulated value.
        if (spawnLeaderWeight == null)
        {
            Weight weight = new Weight();
            weight.maxValue = 100;
            weight.valueMod_fail = 15;
            weight.valueMod_succss = -100;
            weight.currentValue = 0;
            spawnLeaderWeight = weight;
        }
    }
    /// <summary>
    /// Subscribing only while enabled keeps disabled spawners from building patterns or stopping
    /// coroutines on battle events.
    /// </summary>
    void OnEnable()
    {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        BattleController.OnBattleOver += BattleController_OnBattleOver;
    }
    void OnDisable()
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        BattleController.OnBattleOver -= BattleController_OnBattleOver;
    }
    /// <summary>
    /// Builds the random pool: each configured pattern is instantiated, points whose unit cannot
    /// spawn at the player's current survival tier are removed, and Initialize then runs on the
    /// filtered clone.
    /// </summary>
    void BattleController_OnBattleBegan()
    {
        foreach (var pattern in spawnZombiePatternList)
        {
            var clone = Instantiate<SurvivalModeZombiePattern>(pattern);
            clone.points.RemoveAll((SurvivalModeZombiePattern.Point p) => { return !p.unit.CanSpawn(GlobalGameController.Instance.currentSurvivalModeTier); });
            clone.Initialize();
            randomZombiePatternList.Add(clone);
        }
    }
    /// <summary>
    /// Ends any running wave or push sweep and hides the collider.
    /// </summary>
    void BattleController_OnBattleOver(int stageId, bool isWin)
    {
        StopAllCoroutines();
        DeactivatePushZombieZone();
    }

    Coroutine pushZombieColliderCoroutine;
    /// <summary>
    /// Moves the collider linearly from start to end over delay seconds; at delay 10 and 2.5 s
    /// elapsed it is 25 % of the way. The final assignment snaps it to the end, and with delay 0
    /// the loop is skipped and it goes there at once. The handle is cleared at the end so the next
    /// wave can start a new sweep, and if any reference is missing only the handle is cleared.
    /// </summary>
    IEnumerator ActivatePushZombieZone(int delay)
    {
        if (pushZombieCollider != null && pushZombieCollider_anchor_start != null && pushZombieCollider_anchor_end != null)
        {
            pushZombieCollider.transform.position = pushZombieCollider_anchor_start.position;
            pushZombieCollider.SetActive(true);
            float timer = 0;
            while (timer < delay)
            {
                timer += Time.deltaTime;
                pushZombieCollider.transform.position = Vector3.Lerp(pushZombieCollider_anchor_start.position, pushZombieCollider_anchor_end.position, timer / delay);
                yield return null;
            }
            pushZombieCollider.transform.position = pushZombieCollider_anchor_end.position;
        }
        pushZombieColliderCoroutine = null;
    }
    /// <summary>
    /// Called at each wave start and at battle over: stops a running sweep and hides the collider,
    /// which stays hidden until the next wave ends.
    /// </summary>
    void DeactivatePushZombieZone()
    {
        if (pushZombieColliderCoroutine != null)
        {
            StopCoroutine(pushZombieColliderCoroutine);
            pushZombieColliderCoroutine = null;
        }
        if (pushZombieCollider != null)
        {
            pushZombieCollider.SetActive(false);
        }
    }
    /// <summary>
    /// Written by SetActive and read through IsActivated.
    /// </summary>
    bool isActive;
    /// <summary>
    /// If the world position does not map to a grid coordinate the slot list is left unchanged.
    /// </summary>
    void FindAvailableCoordinatePointsNearby()
    {
        StageArea stageArea = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea;
        if (stageArea.GetCoordinatePointOfWorldPosition(transform.position, out m_Coordinate))
        {
            spawnZombieSlots = stageArea.GetNearbyCoordinates(m_Coordinate, spawnSlotRadius, StageModeMask.enemy);
        }
    }

    #region IZombieSpawner implementation

    /// <summary>
    /// Sends SetActive(true) through ExecuteEvents to the IActive components on the zombie's
    /// object, then gives regular zombies the ship as their attack target.
    /// </summary>
    public void ActivateZombie(AbstractCharacterLogic zombie)
    {
        if (zombie != null)
        {
            ExecuteEvents.Execute<IActive>(zombie.gameObject, null, (x, y) => { x.SetActive(true); });
            if (zombie is ZombieLogic)
            {
                ExecuteEvents.Execute<IAttackable>(zombie.gameObject, null, (x, y) => { x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim.gameObject); });
            }
        }
    }

    /// <summary>
    /// Called once per wave, by StartSpawnZombies on completion and by Stop.
    /// </summary>
    public Action<IZombieSpawner> delegateOnAllZombieSpawned { get; set; }

    /// <summary>
    /// Called for each zombie that the spawn coroutines actually create.
    /// </summary>
    public Action<IZombieSpawner, GameObject> delegateOnZombieSpawned { get; set; }

    #endregion

    /// <summary>
    /// In the editor only the score band applies. During a boss phase the score must equal
    /// CurrentPhase / period with integer division, so with period 5, phases 10 to 14 all require
    /// score 2.
    /// </summary>
    public bool IsPatternScoreFit(SurvivalModeZombiePattern pattern, int difficulty)
    {
        if (!Application.isPlaying)
        {
            return pattern.spawnAttribute.score <= difficulty * zombiePatternMaxScoreMultiplier && pattern.spawnAttribute.score >= difficulty * zombiePatternMinScoreMultiplier;
        }
        SurvivalModeStageController stageController = (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;
        if (stageController.IsBossPhase)
        {
            return pattern.spawnAttribute.score == stageController.CurrentPhase / stageController.period;
        }
        return pattern.spawnAttribute.score <= difficulty * zombiePatternMaxScoreMultiplier && pattern.spawnAttribute.score >= difficulty * zombiePatternMinScoreMultiplier;
    }

    /// <summary>
    /// Has three outcomes. A fixed pattern for this phase is freshly instantiated and its score is
    /// subtracted from the phase budget even if that goes negative. Otherwise a weighted roll picks
    /// among patterns that fit the score band, the tier and the remaining budget and have a
    /// non-empty formation. With no candidates, one of the eight highest-scoring pool patterns is
    /// returned with no budget or weight change.
    /// </summary>
    public SurvivalModeZombiePattern GetZombieSequenceDataFromPool()
    {
        SurvivalModeStageController stageController = (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;
        int index = fixedZombieSequenceList.FindIndex((FixedZombiePatternOnPhase p) => { return p.phase == SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase; });
        SurvivalModeZombiePattern pattern;
        FixedZombiePatternOnPhase fixedPattern;
        if (index > -1)
        {
            fixedPattern = fixedZombieSequenceList[index];
            pattern = Instantiate<SurvivalModeZombiePattern>(fixedPattern.pattern);
            pattern.Initialize();
            CurrentSurvivalModeStageController.ZombieSpawnerManager.CurrentPhaseScore -= pattern.spawnAttribute.score;
            return pattern;
        }
        // Randomizes candidate order, which sets where each pattern's slice falls in the weighted
        // roll below.
        CustomMethods.ShuffleList(randomZombiePatternList);
        int index_selected = -1;
        float weight_total = 0;
        float weight_check = 0;
        int currentPhaseScore = CurrentSurvivalModeStageController.ZombieSpawnerManager.CurrentPhaseScore;
        tempPatternList.Clear();
        for (int i = 0; i < randomZombiePatternList.Count; i++)
        {
            SurvivalModeZombiePattern current = randomZombiePatternList[i];
            if (IsPatternScoreFit(current, stageController.LevelDifficulty))
            {
                if (current.minTier <= stageController.TierDifficulty && current.spawnAttribute.score <= currentPhaseScore)
                {
                    if (current.Formation == null || current.Formation.Count <= 0)
                    {
                        continue;
                    }
                    tempPatternList.Add(current);
                    weight_total += current.currentWeight;
                }
            }
        }
        if (tempPatternList.Count == 0)
        {
            randomZombiePatternList.Sort((SurvivalModeZombiePattern a, SurvivalModeZombiePattern b) => { return b.spawnAttribute.score.CompareTo(a.spawnAttribute.score); });
            // With fewer than eight patterns the pick covers the whole pool; Random.Range with int
            // bounds excludes the upper bound.
            int maxIndex = Mathf.Min(randomZombiePatternList.Count, 8);
            return randomZombiePatternList[UnityEngine.Random.Range(0, maxIndex)];
        }

        // Roulette pick: with weights 3 and 1 the total is 4, and r = 2.5 lands in the first slice
        // [0, 3). The chosen pattern gains weightChangeOnSuccess, every other candidate gains
        // weightChangeOnFailure, and only the chosen score is taken from the phase budget.
        float weight_r = UnityEngine.Random.Range(0, weight_total);
        for (int i = 0; i < tempPatternList.Count; i++)
        {
            SurvivalModeZombiePattern current = tempPatternList[i];
            if (weight_r >= weight_check && weight_r < current.currentWeight + weight_check)
            {
                weight_check += current.currentWeight;
                current.currentWeight += current.spawnAttribute.weightChangeOnSuccess;
                index_selected = i;
                CurrentSurvivalModeStageController.ZombieSpawnerManager.CurrentPhaseScore -= current.spawnAttribute.score;
            }
            else
            {
                weight_check += current.currentWeight;
                current.currentWeight += current.spawnAttribute.weightChangeOnFailure;
            }
        }
        // If no slice contains r, for example when every weight is 0 so the total is 0, the result
        // is null and the coroutines then spawn nothing.
        SurvivalModeZombiePattern selectedPattern = index_selected < 0 ? null : tempPatternList[index_selected];
        return selectedPattern;
    }

    /// <summary>
    /// Tells the Zombie Sequence to start
    /// </summary>
    public IEnumerator StartSpawnZombies(float delay)
    {
        // Prevent start multiple coroutine
        if (isSpawning)
        {
            // A second call while a wave is running ends at once.
            yield break;
        }
        // Set before the first yield, so calls arriving during the waits below are also turned
        // away.
        isSpawning = true;
        DeactivatePushZombieZone();
        // Chosen before the wait, so the phase budget is charged as soon as the wave is requested.
        zombieSequence = GetZombieSequenceDataFromPool();
        if (!hasSpawnedOnce)
        {
            hasSpawnedOnce = true;
            if (doorOwner != null)
            {
                doorOwner.PrepareBreakDoor();
                yield return new WaitForSeconds(7f);
            }
            else
            {
                yield return new WaitForSeconds(1f);
            }
        }
        else
        {
            yield return new WaitForSeconds(delay);
        }
        // AddWave and CompleteWave bracket the actual spawning, after the wait.
        if (zombieWave != null)
        {
            zombieWave.AddWave();
        }
        lastSpawnZombieTime = Time.time;
        if (mode == Mode.formation)
        {
            yield return StartCoroutine(SpawnZombieFormationCoroutine(zombieSequence));
        }
        else if (mode == Mode.sequential)
        {
            yield return StartCoroutine(SpawnZombieSequenceCoroutine(zombieSequence));
        }
        // Completion steps run even when no pattern was found and nothing spawned.
        if (zombieWave != null)
        {
            zombieWave.CompleteWave();
        }
        if (delegateOnAllZombieSpawned != null)
        {
            delegateOnAllZombieSpawned(this);
        }
        if (OnSurvivalModeZombieSpawnerFinishSpawnPattern != null)
        {
            OnSurvivalModeZombieSpawnerFinishSpawnPattern(this);
        }
        zombieSequence = null;
        isSpawning = false;

        // The push sweep starts only after the wave has finished spawning and if none is running.
        if (pushZombieColliderCoroutine == null)
        {
            pushZombieColliderCoroutine = StartCoroutine(ActivatePushZombieZone(pushZombieTime));
        }
    }

    /// <summary>
    /// Spawns units in list order through the rotating slot list. Outside mini-boss phases only 70
    /// % of the formation is used, rounded, with at least one: 7 units become 5, 1 stays 1.
    /// </summary>
    protected virtual IEnumerator SpawnZombieSequenceCoroutine(SurvivalModeZombiePattern zombiePattern)
    {
        if (zombiePattern != null && zombiePattern.Formation.Count > 0)
        {
            float zombieSequenceAmountMultpliier = this.ZombieSequenceAmountMultpliier;
            // Two rolls must pass: the pattern's leader rate, and the shared weight's current
            // value over its max. A failed wave increases the weight through OnFail.
            canSpawnLeader = UnityEngine.Random.Range(0, 1f) <= CurrentPattern.SpawnLeaderRate && UnityEngine.Random.Range(0, 1f) < (float)spawnLeaderWeight.currentValue / (float)spawnLeaderWeight.maxValue;
            if (!canSpawnLeader)
            {
                spawnLeaderWeight.OnFail();
            }
            WaitForSeconds waitForMaxAlivedZombieLimit = new WaitForSeconds(1f);
            // Queue Patterns
            Queue<SurvivalModeZombiePattern.Unit> units = new Queue<SurvivalModeZombiePattern.Unit>();
            int unitAmount = zombiePattern.Formation.Count;
            if (!CurrentSurvivalModeStageController.IsMiniBossPhase)
            {
                unitAmount = Mathf.Max(1, Mathf.RoundToInt(unitAmount * 0.7f));
            }
            for (int u = 0; u < unitAmount; u++)
            {
                units.Enqueue(zombiePattern.Formation[u].unit);
            }
            float spawnSpeed = GetSpawnSpeed(zombiePattern.spawnAttribute);
            currentSpawnZombieSlotID = 0;
            SurvivalModeStageController stageController = (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;
            BattleController battleController = SingleInstance<BattleController>.Instance;
            while (units.Count > 0)
            {
                // Batches of up to three: 5 units spawn as 3, then after spawnSpeed seconds 2,
                // with no wait after the last batch.
                int quantity = Mathf.Min(units.Count, 3);
                while (quantity > 0)
                {
                    while (battleController != null && battleController.CurrentStage != null && battleController.CurrentStage.alivedZombies.Count >= maxAlivedZombieAmountLimit)
                    {
                        yield return waitForMaxAlivedZombieLimit;
                    }
                    // The slot and the unit are consumed even when the checks below reject them,
                    // so a skipped unit is not retried and the cursor still advances.
                    StageCoordinatePoint stagePoint = GetSpawnZombieSlot(ref currentSpawnZombieSlotID);
                    SurvivalModeZombiePattern.Unit unit = units.Dequeue();
                    if (!unit.disableSequencePattern && unit.CanSpawn(stageController.TierDifficulty) && stagePoint != null && stagePoint.currentState == StageCoordinatePoint.State.empty && !string.IsNullOrEmpty(unit.zombieName))
                    {
                        AbstractCharacterLogic zombie = Spawn(unit, stagePoint);
                        if (zombie != null)
                        {
                            ActivateZombie(zombie);
                            if (delegateOnZombieSpawned != null)
                            {
                                delegateOnZombieSpawned(this, zombie.gameObject);
                            }
                            Rigidbody rb = zombie.GetComponent<Rigidbody>();
                            if (rb != null)
                            {
                                // Pushes the new zombie forward out of the spawn point.
                                rb.AddForce(transform.forward * pushZombieForce, ForceMode.Acceleration);
                            }
                        }
                    }
                    quantity--;
                }
                if (units.Count > 0)
                {
                    yield return new WaitForSeconds(spawnSpeed);
                }
            }
        }
    }


    /// <summary>
    /// Shuffles the pattern's own Formation list in place, then tries each point at the spawner's
    /// coordinate plus its offset. Points that are empty, disabled for formations or not spawnable
    /// at this tier are skipped without delay; others wait 0.05 s before the next point, except
    /// after the last. Leader odds use 1.5 times the weight ratio.
    /// </summary>
    protected virtual IEnumerator SpawnZombieFormationCoroutine(SurvivalModeZombiePattern zombiePattern)
    {
        if (zombiePattern != null && zombiePattern.Formation.Count > 0)
        {
            WaitForSeconds waitForMaxAlivedZombieLimit = new WaitForSeconds(1f);
            canSpawnLeader = UnityEngine.Random.Range(0, 1f) <= CurrentPattern.SpawnLeaderRate && UnityEngine.Random.Range(0, 1f) < (float)spawnLeaderWeight.currentValue * 1.5f / spawnLeaderWeight.maxValue;
            if (!canSpawnLeader)
            {
                spawnLeaderWeight.OnFail();
            }
            SurvivalModeStageController stageController = (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;
            List<AbstractCharacterLogic> zombieList = new List<AbstractCharacterLogic>();
            StageArea stageArea = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea;
            CustomMethods.ShuffleList(zombiePattern.Formation);
            WaitForSeconds waitForNextPoint = new WaitForSeconds(0.05f);
            for (int i = 0; i < zombiePattern.Formation.Count; i++)
            {
                SurvivalModeZombiePattern.Point point = zombiePattern.Formation[i];
                if (point.IsPointEmpty || point.unit.disableFormationPattern)
                {
                    continue;
                }
                if (!point.unit.CanSpawn(stageController.TierDifficulty))
                {
                    continue;
                }

                while (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count >= maxAlivedZombieAmountLimit)
                {
                    yield return waitForMaxAlivedZombieLimit;
                }

                // A point is placed only if the offset coordinate is inside the area, allows
                // enemies and is currently empty.
                IntVector2 coordinate = m_Coordinate + point.coordinate;
                if (stageArea.IsCoordinateWithinArea(coordinate))
                {
                    StageCoordinatePoint stagePoint = stageArea.GetCoordinatePoint(coordinate.x, coordinate.z);
                    if (stagePoint.HasMode(StageModeMask.enemy) && stagePoint.currentState == StageCoordinatePoint.State.empty && !string.IsNullOrEmpty(point.unit.zombieName))
                    {
                        AbstractCharacterLogic zombie = Spawn(point.unit, stagePoint);
                        if (zombie != null)
                        {
                            // Difficulty ratio times tier difficulty; the tomb and Troy thresholds
                            // are compared against this value.
                            float tierRefValue = stageController.LevelDifficultyToBasicDifficulty * stageController.TierDifficulty;
                            if (zombie is TombLogic)
                            {
                                TombSpawnLogic spawnLogicBase = zombie.GetComponent<TombSpawnLogic>();
                                // A t1 list shorter than three entries is replaced with three
                                // default entries so indexes 0 to 2 below exist.
                                if (spawnLogicBase.spawnZombieSequenceList[0].list.Count < 3)
                                {
                                    // for backward compability
                                    // spawnZombieSequenceList[0] is 't1'
                                    spawnLogicBase.spawnZombieSequenceList[0].list = new List<SpawnZombieSequenceData>()
                                    {
                                        new SpawnZombieSequenceData("Boy", 100, 1),
                                        new SpawnZombieSequenceData("Boy", 10, 2),
                                        new SpawnZombieSequenceData("Boy", 1, 3),
                                    };
                                }
                                SpawnZombieSequenceData zt1 = spawnLogicBase.spawnZombieSequenceList[0].list[0];
                                SpawnZombieSequenceData zt2 = spawnLogicBase.spawnZombieSequenceList[0].list[1];
                                SpawnZombieSequenceData zt3 = spawnLogicBase.spawnZombieSequenceList[0].list[2];
                                // A non-empty param_1 renames all three spawnee entries.
                                if (!string.IsNullOrEmpty(point.unit.param_1))
                                {
                                    zt1.zombieName = point.unit.param_1;
                                    zt2.zombieName = point.unit.param_1;
                                    zt3.zombieName = point.unit.param_1;
                                }
                                if (tierRefValue > tomb_t3_spawnee_threshold)
                                {
                                    zt3.amount = (int)(tierRefValue * (tierRefValue - tomb_t3_spawnee_threshold) * tomb_t3_spawnee_multiplier);
                                }
                                else
                                {
                                    zt3.amount = 0;
                                }
                                if (tierRefValue > tomb_t2_spawnee_threshold)
                                {
                                    zt2.amount = (int)(tierRefValue * (tierRefValue - tomb_t2_spawnee_threshold) * tomb_t2_spawnee_multiplier);
                                }
                                else
                                {
                                    zt2.amount = 0;
                                }
                                // Tier-1 amount is always set to 100; tiers 2 and 3 follow the
                                // thresholds above.
                                zt1.amount = 100;
                                spawnLogicBase.spawnZombieSequenceList[0].list[0] = zt1;
                                spawnLogicBase.spawnZombieSequenceList[0].list[1] = zt2;
                                spawnLogicBase.spawnZombieSequenceList[0].list[2] = zt3;
                            }
                            if (zombie is ZombieTroy)
                            {
                                Vector3 pos = zombie.transform.position;
                                // The Troy is placed at height 15 when spawned.
                                pos.y = 15;
                                zombie.transform.position = pos;
                                ZombieTroy troy = (ZombieTroy)zombie;
                                if (tierRefValue >= troy_t3_spawnee_threshold)
                                {
                                    troy.t3_spawnee_ratio = Mathf.Clamp01((tierRefValue - troy_t3_spawnee_threshold) / 100f);
                                }
                                else
                                {
                                    troy.t3_spawnee_ratio = 0;
                                }
                                if (tierRefValue >= troy_t2_spawnee_threshold)
                                {
                                    troy.t2_spawnee_ratio = Mathf.Clamp01((tierRefValue - troy_t2_spawnee_threshold) / 50f);
                                }
                                else
                                {
                                    troy.t2_spawnee_ratio = 0;
                                }
                            }
                            if (zombie is HeavyZLogic)
                            {
                                // HeavyZ is set to x = 0, y = -5 and raised 0.05 per frame until
                                // it reaches ground, about 100 frames that hold up the rest of the
                                // formation; it is then made immovable and the stage's prop
                                // spawner is cleared.
                                Vector3 pos = zombie.transform.position;
                                pos.y = -5;
                                pos.x = 0;
                                zombie.transform.position = pos;
                                while (zombie.transform.position.y < 0)
                                {
                                    zombie.transform.position += Vector3.up * 0.05f;
                                    yield return null;
                                }
                                zombie.GetComponent<IMovable>().IsMovable = false;
                                ((SurvivalModeStageController)(SingleInstance<BattleController>.Instance.CurrentStage)).PropSpawner.Clear();
                            }
                            else if (zombie is ZombieLogic && !(zombie is ZombieMoleLogic))
                            {
                                // Other zombies except moles play their crawl-out with no
                                // callback.
                                zombie.GetComponent<ZombieLogic>().CrawlOntoGround(null);
                            }
                            // Activation comes after placement and the rise or crawl has started.
                            ActivateZombie(zombie);
                            zombieList.Add(zombie);
                            if (delegateOnZombieSpawned != null)
                            {
                                delegateOnZombieSpawned(this, zombie.gameObject);
                            }
                        }
                    }
                }

                if (i != zombiePattern.Formation.Count - 1)
                {
                    yield return waitForNextPoint;
                }
            }
        }
    }

    public virtual AbstractCharacterLogic Spawn(SurvivalModeZombiePattern.Unit unit, StageCoordinatePoint summonPosition)
    {
        // The slot check uses currentSpawnZombieSlotID, not summonPosition. In formation mode this
        // ID is only changed by the sequential path, so it just requires at least one slot to
        // exist. In sequential mode the ID has already advanced past the slot handed out, so the
        // check uses the one before it.
        bool canSpawnZombie = IsSpawnZombieSlotValid(mode == Mode.sequential ? currentSpawnZombieSlotID - 1 : currentSpawnZombieSlotID);
        // No slot means nothing spawns for this unit.
        if (!canSpawnZombie)
        {
            return null;
        }
        SurvivalModeStageController stageController = (SurvivalModeStageController)(SingleInstance<BattleController>.Instance.CurrentStage);
        float difficultyToBasicDifficulty = stageController.LevelDifficultyToBasicDifficulty;
        int tier = unit.GetTier(stageController.TierDifficulty);
        // Tier is clamped to 1..3; while a leader is still owed, a leader-capable tier-1 unit is
        // raised to tier 2.
        tier = Mathf.Clamp(tier, 1, 3);
        if (canSpawnLeader && unit.canBecomeLeader && tier == 1)
        {
            tier = 2;
        }
        ElementType element = currentElement;
        bool forceElementChange = true;
        // A unit's own element overrides the spawner's and is never written back.
        if (unit.element != ElementType.None)
        {
            element = unit.element;
            forceElementChange = false;
        }
        Player player = GlobalGameController.Instance.CurrentPlayer;
        Zombie asset = ZombiePool.Instance.GetZombie(unit.zombieName);
        // With exactly one hero, an element equal to the one strong against the hero, or a default
        // element whose asset's base element is that one, is moved to the next enum value,
        // wrapping from Nature back to Fire.
        if (player.heroSequence.heros.Count == 1)
        {
            Hero hero = player.heroSequence.heros[0];
            ElementType heroElement = ElementRelation.GetStrongElement(hero.Element);
            if (heroElement == element || (asset != null && element == ElementType.None && asset.BaseElement == heroElement))
            {
                int nextElement = (int)heroElement;
                nextElement++;
                if (nextElement > (int)ElementType.Nature)
                {
                    nextElement = (int)ElementType.Fire;
                }
                element = (ElementType)nextElement;
                // Only a borrowed spawner element is updated, so later spawns start from the
                // rotated value.
                if (forceElementChange)
                {
                    currentElement = element;
                }
            }
        }
        // Spawned under this transform, facing the spawner's forward, at the slot's position.
        GameObject zombieObj = ZombiePool.Instance.Spawn(unit.zombieName, summonPosition.position, Quaternion.LookRotation(transform.forward, Vector3.up), transform, 1, tier, element);

        if (zombieObj != null)
        {
            AbstractCharacterLogic zombieLogic = zombieObj.GetComponent<AbstractCharacterLogic>();
            if (mode == Mode.formation && unit.randomDirection)
            {
                // Random yaw applies only in formation mode and only for units that ask for it.
                zombieObj.transform.rotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360));
            }
            // Registers the zombie with the stage, whose alivedZombies count is checked by the
            // spawn coroutines.
            SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(zombieObj);
            if (zombieLogic is ZombieLogic)
            {
                // Phase buffs stack with later phases; with period 5, speed applies from phase 16,
                // attack from 21 and health from 31.
                if (stageController.CurrentPhase >= stageController.period * 3 + 1)
                {
                    ((ZombieLogic)zombieLogic).ZombieInstance.GetAttribute((int)CharacterAttributeName.MovementSpeed).AddModifier(attrMod_p4_movementSpeed);
                }
                if (stageController.CurrentPhase >= stageController.period * 4 + 1)
                {
                    ((ZombieLogic)zombieLogic).ZombieInstance.GetAttribute((int)CharacterAttributeName.Attack).AddModifier(attrMod_p5_attack);
                }
                if (stageController.CurrentPhase >= stageController.period * 6 + 1)
                {
                    ((ZombieLogic)zombieLogic).ZombieInstance.GetAttribute((int)CharacterAttributeName.Health).AddModifier(attrMod_p6_hp);
                }
                // The first leader-capable regular zombie becomes the leader; the flag is cleared
                // so no second one is made this wave.
                if (canSpawnLeader && unit.canBecomeLeader)
                {
                    canSpawnLeader = false;
                    spawnLeaderWeight.OnSuccess();
                    ZombieGroupLeader leader = zombieObj.AddComponent<ZombieGroupLeader>();
                    leader.overrideData = leaderOverrideData;
                }
            }
            return zombieLogic;
        }

        return null;
    }

    /// <summary>
    /// True only for 0 &lt;= id &lt; slot count.
    /// </summary>
    protected virtual bool IsSpawnZombieSlotValid(int _currentSpawnZombieSlotID)
    {
        if (spawnZombieSlots.Count > _currentSpawnZombieSlotID && _currentSpawnZombieSlotID >= 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null when there are no slots; an out-of-range ID wraps to 0, and the ID is
    /// post-incremented. With three slots and ID 2, slot 2 is returned and the ID becomes 3, so the
    /// next call resets to slot 0.
    /// </summary>
    public StageCoordinatePoint GetSpawnZombieSlot(ref int slotID)
    {
        if (spawnZombieSlots.Count == 0)
        {
            return null;
        }
        if (slotID < 0 || spawnZombieSlots.Count <= slotID)
        {
            slotID = 0;
        }
        return spawnZombieSlots[slotID++];
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Ends the wave early: all coroutines stop, including a running push sweep, and the wave is
    /// completed and delegateOnAllZombieSpawned fires, but the static finish event does not.
    /// </summary>
    public void Stop()
    {
        StopAllCoroutines();
        zombieSequence = null;
        isSpawning = false;
        if (zombieWave != null)
        {
            zombieWave.CompleteWave();
        }
        if (delegateOnAllZombieSpawned != null)
        {
            delegateOnAllZombieSpawned(this);
        }
    }


    /// <summary>
    /// On activation an empty slot list triggers the slot search and prop swap, so they run only
    /// while no slots are known.
    /// </summary>
    public void SetActive(bool active)
    {
        isActive = active;
        if (isActive)
        {
            if (spawnZombieSlots != null && spawnZombieSlots.Count == 0)
            {
                FindAvailableCoordinatePointsNearby();
                if (propExplosionGroup != null)
                {
                    propExplosionGroup.SetActive(true);
                }
                if (propBlockGroup != null)
                {
                    propBlockGroup.SetActive(false);
                }
            }
            // Runs on every activation over the cloned patterns, so replacements build up across
            // activations.
            for (int p = 0; p < randomZombiePatternList.Count; p++)
            {
                SurvivalModeZombiePattern pattern = randomZombiePatternList[p];
                if (pattern == null || pattern.Formation == null) continue;
                for (int u = 0; u < pattern.Formation.Count; u++)
                {
                    // Only units named Male or Farmer are candidates: with kw_moreRanger a 20 %
                    // chance makes them Ranger, and if that did not happen kw_moreBoy gives a 40 %
                    // chance of Boy.
                    if (pattern.Formation[u].unit.zombieName == "Male" || pattern.Formation[u].unit.zombieName == "Farmer")
                    {
                        bool replaceWithRanger = false;
                        if (Singleton<KeywordPool>.Instance.IsKeywordTrue("kw_moreRanger"))
                        {
                            replaceWithRanger = UnityEngine.Random.Range(0f, 1f) < 0.2f;
                            if (replaceWithRanger)
                            {
                                pattern.Formation[u].unit.zombieName = "Ranger";
                            }
                        }
                        if (!replaceWithRanger && Singleton<KeywordPool>.Instance.IsKeywordTrue("kw_moreBoy"))
                        {
                            replaceWithRanger = UnityEngine.Random.Range(0f, 1f) < 0.4f;
                            if (replaceWithRanger)
                            {
                                pattern.Formation[u].unit.zombieName = "Boy";
                            }
                        }
                    }
                }
            }
        }
    }

    public bool IsActivated
    {
        get
        {
            return isActive;
        }
    }

    /// <summary>
    /// Element that Spawn gives units declaring none.
    /// </summary>
    public ElementType GetElement()
    {
        return currentElement;
    }

    public void SetElement(ElementType element)
    {
        currentElement = element;
    }

    public int gizmoWidth = 6;
}
