/*
 * Runs one stage of a battle. It tracks the living enemies, the pending zombie waves and, when
 * required, the enemy props, and raises static events when a phase begins and when the stage
 * objective is met. Awake caches child groups and the hidden-object list, and OnEnable subscribes
 * to battle, wave and damage events. Each handler acts only when an id such as index or LevelID
 * matches this stage. Initialize runs once to choose the data set, weather, boss and zones.
 * StartStage then enters phase 1, and later phases come from the countdown in Update or from enemy
 * counts falling to a threshold. A separate path shows or hides the stage's children and
 * next-level objects as the battle moves between stages.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Phase flow is shared state: currentPhase is the phase entered last, targetPhase is the next one
/// to enter, and phaseTimer drives timed advances between them.
/// </summary>
public class LevelLogic : MonoBehaviour
{  
	[HideInInspector]public string stageId;
    /// <summary>
    /// Besides display, this name is compared in HandleOnLevelFinished to set the prologue tutorial
    /// flag.
    /// </summary>
    public string stageName;

    //editor only
    public static int editor_stagePhase;
    /// <summary>
    /// Static editor-only settings shared by every instance, not read by any method here.
    /// </summary>
    public static LevelDifficulty editor_levelDifficulty;

    /// <summary>
    /// The normal data set; Awake makes it current and Initialize may replace it with elite_data.
    /// </summary>
    public LevelLogicData data;
    public LevelLogicData elite_data;
    /// <summary>
    /// The data set every phase, weather and final-rush lookup reads from; it is whichever of data
    /// or elite_data Initialize chose.
    /// </summary>
    protected LevelLogicData currentData;

    public bool drawGizmos;
    /// <summary>
    /// Makes Initialize run its body only once per instance.
    /// </summary>
    protected bool initialized;
    protected bool stageStarted = false;
    /// <summary>
    /// This stage's level id, matched against BattleController stage ids and wave LevelIDs to
    /// filter the shared static events.
    /// </summary>
    protected int index;
    /// <summary>
    /// The next phase to enter. It starts at 1 and is raised by one each time EnterPhase loads a
    /// phase that is within totalPhase.
    /// </summary>
    protected int targetPhase = 1;
    /// <summary>
    /// Seconds left before Update enters targetPhase. The large start value means no timed advance
    /// happens until a phase duration is loaded. A value of exactly 0 leaves Update idle, and -1 or
    /// less also stops it.
    /// </summary>
    protected float phaseTimer = 9999f;

    [Tooltip("The phase index which contains a boss. If it's -1, it is ignored.")]
    public int bossPhase = -1;
    /// <summary>
    /// Set in Initialize when any ZombieLogic child is flagged as boss; if several are, boss keeps
    /// the last one found.
    /// </summary>
    protected bool hasBoss;
    protected GameObject boss;

    protected int currentPhase = 0;
    /// <summary>
    /// Alive-enemy count at or below which the next phase is entered early, once the current
    /// phase's waves are cleared. It stays at its last loaded value when the threshold array is
    /// shorter than the phase count.
    /// </summary>
    protected int targetLowEnemyThreshold;
    protected float targetPhaseTime;
    /// <summary>
    /// Count of data-driven phases, the longer of the duration and threshold arrays. It is computed
    /// only in adventure or weekly mode and otherwise stays 0, so EnterPhase loads no timers or
    /// thresholds.
    /// </summary>
    protected int totalPhase;

    [Tooltip("If the level is automatically finished when all enemies are cleared. It's used for speicfic levels like when a hero is rescued, we need the hero cinematic to be finished.")]
    public bool autoFinishStage = true;
    [Tooltip("If checked, won't win battle when all zombies are killed. Then manual winbattle()")]
    public bool autoWinBattle = true;

    /// <summary>
    /// Enemies counted toward clearing the stage; Awake creates it, AddZombie fills it and the
    /// disappear handler and RemoveZombie empty it.
    /// </summary>
    public List<GameObject> alivedZombies;
    /// <summary>
    /// Waves that have been added and not yet completed; an empty list is one of the conditions for
    /// the objective being met.
    /// </summary>
    public List<ZombieWave> zombieWaves = new List<ZombieWave>();

    /// <summary>
    /// Filled only when requireClearingEnemyProps is set, because AddEnenmyProp rejects props
    /// otherwise.
    /// </summary>
    public List<GameObject> alivedEnemyProps = new List<GameObject>(3);

    public float energyDropRateMultiplier = 1;

    protected LevelDifficulty difficultyMode;

    /// <summary>
    /// Collected once in Awake; objects created later, such as the rain instance, must be added by
    /// hand to be toggled with the rest.
    /// </summary>
    protected List<HiddenObjectInNextLevel> hiddenObjectsInNextLevelList;
    
    /// <summary>
    /// When set, the objective also waits for alivedEnemyProps to be empty, and enemy-layer objects
    /// tagged as props are removed from it as they disappear.
    /// </summary>
    public bool requireClearingEnemyProps = false;

    #region Stage Zone
    /// <summary>
    /// The zone fields below are local rects in this transform's space; InitZone converts them to
    /// world rects in ballZone and mainZone.
    /// </summary>
    [Header("Stage Zone")]
    protected Rect2D ballZone;

    protected Rect2D mainZone;

    public Rect2D overrideMainZone = new Rect2D(6f, -4f, 12f, 33f);
    public bool useOverrideMainZone;

    public Rect2D overrideBallZone = new Rect2D(11f, 1f, 22f, 37f);
    public bool useOverrideBallZone;

    /// <summary>
    /// When enabled, InitZone replaces this field with its transformed rect.
    /// </summary>
    public Rect2D zombieAttackZone = new Rect2D(11f, -1f, 22f, 37f);
    public bool enableZombieAttackZone;

    protected Transform actors;
    protected Transform props;

    public int LevelID
    {
        get
        { return index; }
        set
        { index = value; }
    }

    public float StageBeginTime { get; set; }
    /// <summary>
    /// HasBoss comes from a boss-flagged zombie found in Initialize, while HasMiniBoss only checks
    /// that bossPhase is set.
    /// </summary>
    public bool HasBoss { get { return hasBoss; } }
    public bool HasMiniBoss { get { return bossPhase >= 0; } }
    public GameObject Boss { get { return boss; } set { boss = value; } }
    public int ZombieCount { get { return alivedZombies.Count; } }

    protected StageArea stageArea;
    protected GameObject enemyGroup; 

    protected Weather weather;
    public Weather CurrentWeather
    {
        get
        {
            return weather;
        }
        // Any weather other than sunny loads the rain prefab on first use and parents it under
        // the actor group. It also adds the rain to the next-level hidden objects, so it is shown
        // and hidden with them.
        set
        {
            // The setter reads hiddenObjectsInNextLevelList and actors, so it must run after
            // Awake, as Initialize does.
            weather = value;
            if (weather == Weather.sunny)
            {
                if (rainInstance != null)
                {
                    rainInstance.SetActive(false);
                }
            }
            else
            {
                if (rainPrefab == null)
                {
                    // Loaded once and kept in rainPrefab, so later weather changes reuse it.
                    rainPrefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_Rain_04");
                }
                if (rainInstance == null && rainPrefab != null)
                {
                    rainInstance = Instantiate(rainPrefab);
                    rainInstance.transform.SetParent(actors);

                    var hiddenObject = rainInstance.GetComponent<HiddenObjectInNextLevel>();
                    if (hiddenObject != null && !hiddenObjectsInNextLevelList.Contains(hiddenObject)) hiddenObjectsInNextLevelList.Add(hiddenObject);
                }
                if (rainInstance != null)
                {
                    rainInstance.SetActive(true);
                }
            }
        }
    }
    [Header("Rain")]
    public GameObject rainPrefab;
    protected GameObject rainInstance;
    /// <summary>
    /// Read by EnterStage to switch the global lighting to the rainy moment.
    /// </summary>
    public bool setLightingToRainIfRainy = true;

    /// <summary>
    /// Returns this stage's own transform.
    /// </summary>
    public Transform ShipArrivalPoint
    {
        get
        {
            return this.transform;
        }
    }

    public LevelDifficulty DifficultyMode
    {
        get
        {
            return difficultyMode;
        }

        set
        {
            difficultyMode = value;
        }
    }

    public int CurrentPhase
    {
        get
        {
            return currentPhase;
        }

        set
        {
            currentPhase = value;
        }
    }

    public LevelLogicData Data
    {
        get
        {
            return currentData;
        }
    }

    /// <summary>
    /// Finds the child by name on first use, so the getter also works if called before Awake.
    /// </summary>
    public Transform Actors
    {
        get
        {
            if (actors == null)
            {
                actors = transform.Find("Actor Group");
            }
            return actors;
        }
    }

    public Transform Props
    {
        get
        {
            if (props == null)
            {
                props = transform.Find("Props Group");
            }
            return props;
        }
    }

    /// <summary>
    /// Needs both an "Actor Group" child and an "Enemy Group" under it; if either is missing the
    /// lookup fails on the null result.
    /// </summary>
    public GameObject EnemyGroup
    {
        get
        {
            if (enemyGroup == null)
            {
                enemyGroup = Actors.Find("Enemy Group").gameObject;
            }

            return enemyGroup;
        }
    }

    public Rect2D BallZone
    {
        get
        {
            return ballZone;
        }
    }

    public Rect2D MainZone
    {
        get
        {
            return mainZone;
        }
    }

    private Vector3 stageCenter = new Vector3(0, 0, 0);
    /// <summary>
    /// Keeps x and y from the field (zero unless changed) and sets z to the stage's z minus half
    /// the main zone height. For example, z 100 and height 33 give 83.5. It reads mainZone, which
    /// is only set once InitZone has run.
    /// </summary>
    public Vector3 StageCenter
    {
        get
        {
            stageCenter.Set(stageCenter.x, stageCenter.y, transform.position.z - mainZone.height * 0.5f);
            return stageCenter;
        }
    }

    /// <summary>
    /// True when no waves are pending, whether the list is null or empty.
    /// </summary>
    public bool AllZombieWavesAppeared
    {
        get 
        {
            if(zombieWaves == null || zombieWaves.Count == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public StageArea MyStageArea
    {
        get
        {
            return stageArea;
        }
    }
    #endregion
    /// <summary>
    /// Writes to data, not currentData, so the elite set is unaffected when it is the current one.
    /// </summary>
    public void SetOverrideCamera (bool enable) {
        data.overrideCameraTransform = enable;
    }

    protected LevelMode CurrentLevelMode
    {
        get
        {
            return SingleInstance<BattleController>.Instance.CurrentLevelMode;
        }
    }

    /// <summary>
    /// Static events raised by every instance with itself as the first argument, so listeners must
    /// check which stage sent them.
    /// </summary>
    public static event Action<LevelLogic> OnNextLevelHiddenObjectsShown;
    public static event Action<LevelLogic, int> OnEnterPhase;
    public static event Action<LevelLogic, int> OnAllZombieWavesSpawned;
    public static event Action<LevelLogic> OnStageObjectiveAchieved;

    /// <summary>
    /// Per-instance callback invoked after every ToggleNextLevelHiddenObjects call with the
    /// requested state.
    /// </summary>
    public Action<LevelLogic, bool> delegateOnToggleNextlevelHiddenObjects;

    /// <summary>
    /// Lets subclasses read the static OnEnterPhase event.
    /// </summary>
    protected Action<LevelLogic, int> delegateOnEnterPhase { get { return OnEnterPhase; } }

    /// <summary>
    /// Caches the child groups and the stage area. It gathers next-level hidden objects from the
    /// children active at this point and starts with the normal data set.
    /// </summary>
    protected virtual void Awake()
    {
        actors = transform.Find("Actor Group");
        props = transform.Find("Props Group");

        stageArea = GetComponentInChildren<StageArea>();
        hiddenObjectsInNextLevelList = GetComponentsInChildren<HiddenObjectInNextLevel>().ToList();
        alivedZombies = new List<GameObject>();

        currentData = data;
    }

    /// <summary>
    /// Every instance subscribes to the same static events; each handler then filters by this
    /// stage's index.
    /// </summary>
    protected virtual void OnEnable()
    {
        DamagableLogic.OnDamagableObjectDisappear += HandleOnDamagableObjectDisappear;
        BattleController.OnBattleBegan += HandleOnBattleBegan;
        BattleController.OnGoToNextStage += HandleOnGoToNextStage;
        BattleController.OnStageFinished += HandleOnLevelFinished;

        ZombieWave.OnZombieWaveAdded += ZombieWave_OnZombieWaveAdded;
        ZombieWave.OnZombieWaveCompleted += ZombieWave_OnZombieWaveCompleted;
    }

    /// <summary>
    /// Unsubscribes from the same set of events, so a disabled stage stops reacting to them.
    /// </summary>
    protected virtual void OnDisable()
    {
        DamagableLogic.OnDamagableObjectDisappear -= HandleOnDamagableObjectDisappear;

		BattleController.OnBattleBegan -= HandleOnBattleBegan;
        BattleController.OnGoToNextStage -= HandleOnGoToNextStage;
        BattleController.OnStageFinished -= HandleOnLevelFinished;

        ZombieWave.OnZombieWaveAdded -= ZombieWave_OnZombieWaveAdded;
        ZombieWave.OnZombieWaveCompleted -= ZombieWave_OnZombieWaveCompleted;
    }

    // Use this for initialization
    void Start()
    {
        // Passing true finds inactive children too, so every difficulty adapter and phase group
        // object is switched on at start.
        foreach (DifficultyAdapter difficultyAdapter in GetComponentsInChildren<DifficultyAdapter>(true))
        {
            difficultyAdapter.gameObject.SetActive(true);
        }
        foreach (ZombiePhaseGroup zombiePhraseGroup in GetComponentsInChildren<ZombiePhaseGroup>(true))
        {
            zombiePhraseGroup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Counts phaseTimer down only after StartStage. When it drops below 0 it is clamped to 0 and
    /// targetPhase is entered. If that phase loads no new duration, the timer stays at 0 and no
    /// further timed advance happens.
    /// </summary>
    void Update()
    {
        if (stageStarted)
        {
            if (phaseTimer <= -1f)
                return;

            if (phaseTimer < 0f)
            {
                phaseTimer = 0;
                EnterPhase(targetPhase);
            }
            else if (phaseTimer > 0.0f)
            {
                phaseTimer -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Must run before StartStage, since it picks currentData and the zones. Later calls do
    /// nothing.
    /// </summary>
    public virtual void Initialize()
    {
        if (!initialized)
        {
            initialized = true;

            // Passes this stage's index to every child that carries a level id.
            var levelIDList = GetComponentsInChildren<ILevelID>();
            foreach (var levelID in levelIDList) levelID.LevelID = index;

            //elite to level logic data
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure 
                || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
            {
                // Elite and solo difficulties in adventure or weekly mode swap in elite_data;
                // every other case keeps data.
                if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite
                    || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo)
                {
                    currentData = elite_data;
                }
            }
            else
            {
                //clear phase data if not normal battle mode
                data.phaseDuration = new int[0];
                data.phaseLowEnemyThreshold = new int[0];
            }

            CurrentWeather = currentData.weather;
            if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure
                || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
            {
                var zombieList = this.GetComponentsInChildren<ZombieLogic>();
                foreach (var zombie in zombieList)
                {
                    if(zombie.isBoss)
                    {
                        hasBoss = true;
                        boss = zombie.gameObject;
                    }
                }
            }

            // Runs as a coroutine because the fallback wall prefab is loaded asynchronously.
            StartCoroutine(CheckWall());

            //force batch for each level
            var batches = GetComponentsInChildren<BatchInRuntime>();
            foreach (var batch in batches)
            {
                batch.Batch();
            }

            // Runs last; it uses this transform to compute the world zones.
            InitZone();
        }
    }

    /// <summary>
    /// Does nothing when a WallLogic child exists. Otherwise it loads the empty wall prefab and
    /// places it under the first child once loading finishes, if the asset was found.
    /// </summary>
    private IEnumerator CheckWall()
    {
        var wall = this.GetComponentInChildren<WallLogic>();
        if (wall == null)
        {
            var request = Resources.LoadAsync<GameObject>("Prefabs/Utility/EmptyWall");
            yield return request;
            if (request.isDone && request.asset != null)
            {
                var emptyWallPrefab = (GameObject)request.asset;
                var emptyWallGo = GameObject.Instantiate(emptyWallPrefab, transform.GetChild(0));
            }
        }
    }

    protected virtual void BeginBattle()
    {
        if (rainInstance != null)
        {
            // Zeroes the rain's local x and z but uses its current world y as the local y.
            var fixedPos = Vector3.zero;
            fixedPos.y = rainInstance.transform.position.y;
            rainInstance.transform.localPosition = fixedPos;
        }

        // With FirstStageId 3, stages 5 and later hide their first two children and stage 4 hides
        // only its next-level objects. DelayEnableNextLevelCoroutine turns them back on when the
        // battle reaches them.
        if (index > SingleInstance<BattleController>.Instance.FirstStageId + 1)
        {
            //hide the levels beyond the next one
            for (int i = 0; i < 2; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        else if (index == SingleInstance<BattleController>.Instance.FirstStageId + 1)
        {
            ToggleNextLevelHiddenObjects(false);
        }
    }

    /// <summary>
    /// Called when the level is prepared just before the battle starts.
    /// </summary>
    public void EnterStage()
    {
        // Only rainy weather acts here. The lighting switches to the rainy moment unless it is
        // night or dusk, and that moment also becomes the initial one.
        if (CurrentWeather == Weather.rainy)
        {
            if (rainInstance != null)
            {
                rainInstance.SetActive(true);
            }
            if (setLightingToRainIfRainy)
            {
                if (Singleton<GlobalDayTimeController>.Instance.currentDayMoment != DayMoment.night
                        && Singleton<GlobalDayTimeController>.Instance.currentDayMoment != DayMoment.dusk)
                {
                    Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.rainy, false);
                    Singleton<GlobalDayTimeController>.Instance.SetInitDayMoment(DayMoment.rainy);
                }
            }
        }
    }

    /// <summary>
    /// Marks the stage started so Update runs the phase timer, then enters phase 1; currentPhase
    /// starts at 0, so the call is never ignored.
    /// </summary>
    public virtual void StartStage()
    {
        this.stageStarted = true;
        if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure
                || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
        {
            totalPhase = Mathf.Max(currentData.phaseDuration.Length, currentData.phaseLowEnemyThreshold.Length);
        }
        AnalyticsManager.stageStartEvent(SingleInstance<BattleController>.Instance);
        StageBeginTime = Time.time;
        EnterPhase(1);
    }

    /// <summary>
    /// Looks only at the first root object of the scene and returns null, with a log when enabled,
    /// if it lacks the component or the scene is empty.
    /// </summary>
    public static LevelLogic FindLevelLogicFromScene(Scene scene)
    {
        GameObject[] roots = scene.GetRootGameObjects();
        if (roots.Length > 0)
        {
            GameObject root = roots[0];
            LevelLogic ll = root.GetComponent<LevelLogic>();
            if (ll == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Failed to find levellogic in the root gameObject");
            }
            return ll;
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Failed to find level logic. The scene is empty.");
            }
            return null;
        }
    }

    /// <summary>
    /// Sends each damageable zombie child a death covering every part and then a disappear, then
    /// switches off every spawner under this stage.
    /// </summary>
    public virtual void ClearStage()
    {
        var zombieHps = transform.GetComponentsInChildren<DamagableZombieLogic>();
        for (int i = 0; i < zombieHps.Length; i++)
        {
            ExecuteEvents.Execute<IDeath>(zombieHps[i].gameObject, null, (x, y) => x.OnDeath(PartBitmask._ALL));
            ExecuteEvents.Execute<IDeath>(zombieHps[i].gameObject, null, (x, y) => x.OnDisappear());
        }

        var spawners = this.transform.GetComponentsInChildren<IZombieSpawner>();
        foreach (var spawner in spawners)
        {
            spawner.SetActive(false);
        }
    }

    /// <summary>
    /// Ignores phases at or below the current one, so repeated or backward calls do nothing. Only
    /// points whose unlock phase equals this phase exactly are unlocked, so a skipped phase leaves
    /// its points locked.
    /// </summary>
    public virtual void EnterPhase(int phase)
    {
        if (currentPhase >= phase) return;

        //unlock new spawn point for gameplay zone (StageCoordinatePoint in StageArea)
        if(stageArea != null)
        {
            for (int i = 0; i < stageArea.pointList.Count; ++i)
            {
                var point = stageArea.pointList[i];
                if(point.isUnlocked == false && point.unlockPhase == phase)
                {
                    point.isUnlocked = true;
                }
            }
        }

        currentPhase = phase;
        if (OnEnterPhase != null) OnEnterPhase(this, phase);

        // With durations [30, 45] and thresholds [5], totalPhase is 2. Phase 1 loads a 30 s timer
        // and threshold 5, and targetPhase becomes 2. Phase 2 loads 45 s and keeps threshold 5,
        // and targetPhase becomes 3. Phase 3 loads nothing, so the timer ends at 0.
        if (currentPhase <= totalPhase)
        {
            if (currentPhase <= currentData.phaseDuration.Length)
            {
                targetPhaseTime = currentData.phaseDuration[currentPhase - 1];
                phaseTimer = targetPhaseTime;
            }

            if (currentPhase <= currentData.phaseLowEnemyThreshold.Length)
            {
                targetLowEnemyThreshold = currentData.phaseLowEnemyThreshold[currentPhase - 1];
            }

            targetPhase++;
        }
    }

    /// <summary>
    /// Moves one phase past the current one, whatever targetPhase holds.
    /// </summary>
    public virtual void EnterNextPhase()
    {
        EnterPhase(currentPhase + 1);
    }
    
    /// <summary>
    /// Destroyed entries are skipped; the callback then receives the requested state.
    /// </summary>
    virtual public void ToggleNextLevelHiddenObjects(bool active)
    {
        for (int i = 0; i < hiddenObjectsInNextLevelList.Count; i++)
        {
            var hiddenObject = hiddenObjectsInNextLevelList[i];
            if(hiddenObject != null)
            {
                hiddenObjectsInNextLevelList[i].gameObject.SetActive(active);
            }
        }

        if(delegateOnToggleNextlevelHiddenObjects != null)
        {
            delegateOnToggleNextlevelHiddenObjects(this, active);
        }
    }

    /// <summary>
    /// Only enemy-layer objects are counted, each once. Self-detonating bombs are left out so they
    /// never hold back the objective.
    /// </summary>
    virtual public void AddZombie(GameObject zombie)
    {
        if (CustomMethods.HasLayer(zombie, GlobalSettings.enemyLayer) && !alivedZombies.Contains(zombie))
        {
            //do not track self-detonate bomb, it should be controlled by global rule and separated
            if (zombie.GetComponent<SuicideExplosionAttack>() != null)
                return;

            alivedZombies.Add(zombie);
        }
    }

    /// <summary>
    /// Raises the objective when the last counted enemy goes and no props are left where props are
    /// required; unlike the other paths, it does not check pending waves.
    /// </summary>
    virtual public void RemoveZombie(GameObject zombie)
    {
        if (alivedZombies.Contains(zombie))
        {
            alivedZombies.Remove(zombie);

            int alivedZombieCount = alivedZombies.Count;
            int alivedEnemyPropCount = alivedEnemyProps.Count;
            if (alivedZombieCount <= 0)
            {
                if (!requireClearingEnemyProps || alivedEnemyPropCount <= 0)
                {
                    BroadcastOnObjectiveAchievedEvent();
                }
            }
        }
    }

    virtual public void AddZombieWave(ZombieWave wave)
    {
        if (zombieWaves != null && !zombieWaves.Contains(wave))
        {
            zombieWaves.Add(wave);
        }
    }

    /// <summary>
    /// Phase and objective checks run only when this is the current stage and a phase has been
    /// entered. In that case OnAllZombieWavesSpawned fires after every completed wave, with the
    /// current phase.
    /// </summary>
    virtual public void RemoveZombieWave(ZombieWave wave)
    {
        if (zombieWaves != null && zombieWaves.Contains(wave))
        {
            zombieWaves.Remove(wave);
        }
        if (SingleInstance<BattleController>.Instance.CurrentStageId == index && currentPhase > 0)
        {
            if (alivedZombies.Count <= targetLowEnemyThreshold && currentPhase < targetPhase)
            {
                if (AllZombieWavesOfCurrentPhaseCleared)
                {
                    EnterPhase(targetPhase);
                }
            }

            int alivedZombieCount = alivedZombies.Count;
            int alivedEnemyPropCount = alivedEnemyProps.Count;
            if (alivedZombieCount <= 0)
            {
                if (!requireClearingEnemyProps || alivedEnemyPropCount <= 0)
                {
                    if (zombieWaves.Count <= 0)
                    {
                        BroadcastOnObjectiveAchievedEvent();
                    }
                }
            }

            if (OnAllZombieWavesSpawned != null) OnAllZombieWavesSpawned(this, currentPhase);
        }
    }

    /// <summary>
    /// Returns true only for a new, non-null prop on a stage that requires props to be cleared.
    /// Each rejection returns false and logs if logging is enabled.
    /// </summary>
    public bool AddEnenmyProp(GameObject prop)
    {
        if(prop == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Failed to add enemy prop to the level. The prop is null");
            }
            return false;
        }

        if (!requireClearingEnemyProps)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            {
                Debug.LogErrorFormat("Failed to add enemy prop <{0}> to the level. This level does not require clearing enemy props.",prop.name);
            }
            return false;
        }

        if (!alivedEnemyProps.Contains(prop))
        {
            alivedEnemyProps.Add(prop);
            return true;
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            {
                Debug.LogErrorFormat("Failed to add enemy prop <{0}> to the level. The prop is already added.", prop.name);
            }
            return false;
        }
    }

    /// <summary>
    /// A successful removal also checks whether the stage is now cleared, with no enemies, no props
    /// and no pending waves.
    /// </summary>
    public virtual bool RemoveEnemyProp(GameObject prop)
    {
        if(prop == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            {
                Debug.LogErrorFormat("Failed to remove enemy prop from the level. The prop is null");
            }
            return false;
        }

        if (!requireClearingEnemyProps)
        {
            if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            {
            Debug.LogErrorFormat("Failed to remove enemy prop <{0}> from the level. This level does not require clearing enemy props.", prop.name);

            }
            return false;
        }

        if (alivedEnemyProps.Contains(prop))
        {
            alivedEnemyProps.Remove(prop);

            int alivedZombieCount = alivedZombies.Count;
            int alivedEnemyPropCount = alivedEnemyProps.Count;
            if (alivedZombieCount <= 0)
            {
                if (!requireClearingEnemyProps || alivedEnemyPropCount <= 0)
                {
                    if (zombieWaves.Count <= 0)
                    {
                        BroadcastOnObjectiveAchievedEvent();
                    }
                }
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Starts a coroutine, so listeners may be notified several frames later; each call starts its
    /// own coroutine.
    /// </summary>
    public void BroadcastOnObjectiveAchievedEvent()
    {
        StartCoroutine(BroadcastCoroutine());
    }

    /// <summary>
    /// On the final stage a guest waits until the game is offline or logged in. A player past the
    /// first level whose pre-requests failed sees a retry window, unless one is already shown, and
    /// the event waits for those requests to succeed.
    /// </summary>
    private IEnumerator BroadcastCoroutine()
    {
        if(LevelID == SingleInstance<BattleController>.Instance.FinalStageId)
        {
            if (Singleton<PlayFabManager>.Instance.isGuestMode)
            {
                Singleton<PlayFabManager>.Instance.isGuestModeWaitForClose = true;
                yield return new WaitUntil(() => Singleton<GlobalGameController>.Instance.offlineMode || Singleton<PlayFabManager>.Instance.isLoggedIn);
            }
            else if (
               Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 1 // tutorial level
               && !Singleton<CommunicationController>.Instance.preRequestsAllSuccess 
               && !Singleton<UIGlobalCanvas>.Instance.ExistMyLog(Singleton<CommunicationController>.Instance))
            {
                Singleton<CommunicationController>.Instance.PopPreManualRetryWindow();
                yield return new WaitUntil(() => Singleton<CommunicationController>.Instance.preRequestsAllSuccess);
            }
        }

        if (OnStageObjectiveAchieved != null)OnStageObjectiveAchieved(this);
    }

    #region Stage Logic
    public void SetAutoFinishStage(bool autoFinish)
    {
        autoFinishStage = autoFinish;
    }
    #endregion

    #region Stage Zone Logic
    /// <summary>
    /// Converts the override rects or the LevelZone defaults into world rects with this transform;
    /// the attack zone is converted only when enabled.
    /// </summary>
    private void InitZone()
    {
        if (useOverrideBallZone)
        {
            ballZone = Rect2D.GetTransformedRect(overrideBallZone, transform);
        }
        else
        {
            ballZone = Rect2D.GetTransformedRect(LevelZone.ballZone, transform);
        }
        
        if (useOverrideMainZone)
        {
            mainZone = Rect2D.GetTransformedRect(overrideMainZone, transform);
        }
        else
        {
            mainZone = Rect2D.GetTransformedRect(LevelZone.mainZone, transform);
        }

        if(enableZombieAttackZone)
        {
            zombieAttackZone = Rect2D.GetTransformedRect(zombieAttackZone, transform);
        }
    }
    #endregion

    #region Event Handler
    protected virtual void HandleOnBattleBegan()
    {
        BeginBattle();
    }

    /// <summary>
    /// False while any pending wave belongs to the current phase or an earlier one. With
    /// currentPhase 2, waves [3] give true and waves [2, 3] give false.
    /// </summary>
    private bool AllZombieWavesOfCurrentPhaseCleared
    { get
        {
            for (int index = 0; index < zombieWaves.Count; ++index)
            {
                var wave = zombieWaves[index];
                if (wave.phase <= currentPhase)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Acts only for the current stage. It removes the first entry that is the sender or a
    /// destroyed object, then stops, so one event removes at most one entry. Phase and objective
    /// checks run only in adventure or weekly mode.
    /// </summary>
    protected virtual void HandleOnDamagableObjectDisappear(DamagableLogic sender)
    {
        if (SingleInstance<BattleController>.Instance.CurrentStageId == index)
        {
            if (CustomMethods.HasLayer(1 << sender.gameObject.layer, GlobalSettings.enemyLayer | GlobalSettings.characterLayer))
            {                
                for (int index = 0; index < alivedZombies.Count; ++index)
                {
                    GameObject zombie = alivedZombies[index];
                    if (zombie == sender.gameObject || zombie == null)
                    {
                        alivedZombies.Remove(zombie);
                        if (CurrentLevelMode == LevelMode.adventure || CurrentLevelMode == LevelMode.weekly)
                        {                            
                            if (targetLowEnemyThreshold >= 0 && alivedZombies.Count <= targetLowEnemyThreshold && currentPhase < targetPhase)
                            {
                                if (AllZombieWavesOfCurrentPhaseCleared)
                                {
                                    EnterPhase(targetPhase);
                                }
                            }

                            int alivedZombieCount = alivedZombies.Count;
                            int alivedEnemyPropCount = alivedEnemyProps.Count;
                            if (alivedZombieCount <= 0)
                            {
                                if (!requireClearingEnemyProps || alivedEnemyPropCount <= 0)
                                {
                                    if(zombieWaves.Count <= 0)
                                    {
                                        BroadcastOnObjectiveAchievedEvent();
                                    }
                                }
                            }
                        }

                        break;
                    }
                }

                // Final rush: when the current phase has no pending waves and 1 to finalThreshold
                // enemies remain, fury starts. The phase's threshold is then set to 0 so it fires
                // once; with threshold 3, it fires as the count drops to 3.
                int finalThreshold = 0;
                int zombieWaveCount = 0;
                if (currentData.finalRushEnemyAmountThreshold != null && currentData.finalRushEnemyAmountThreshold.Length >= currentPhase
                    && currentData.finalRushEnemyAmountThreshold.Length > 0)
                {
                    finalThreshold = currentData.finalRushEnemyAmountThreshold[currentPhase - 1];
                }
                if(finalThreshold > 0)
                {
                    for (int index = 0; index < zombieWaves.Count; ++index)
                    {
                        if (zombieWaves[index].phase == currentPhase)
                            zombieWaveCount++;
                    }
                    if (zombieWaveCount == 0 && alivedZombies.Count <= finalThreshold && alivedZombies.Count > 0)
                    {
                        currentData.finalRushEnemyAmountThreshold[currentPhase - 1] = 0;
                        StartCoroutine(EnterFuryCoroutine());
                    }
                }
            }

            // Props are recognised by the enemy layer plus the prop tag and only matter when
            // clearing them is required.
            if(requireClearingEnemyProps && CustomMethods.HasLayer(sender.gameObject, GlobalSettings.enemyLayer) && sender.CompareTag(GlobalSettings.tag_prop))
            {
                RemoveEnemyProp(sender.gameObject);
            }

        }
    }

    /// <summary>
    /// All the work happens before the single yield. Each living non-prop enemy without fury has
    /// its HP set to MaxHP / 7 but at least 2, for example 700 to 100. Purgeable effects not sent
    /// by zombies are removed before fury is added. Without reduceHealth, health is neither read
    /// nor checked for death.
    /// </summary>
    protected IEnumerator EnterFuryCoroutine(bool reduceHealth = true)
    {
        for (int index = 0; index < alivedZombies.Count; ++index)
        {
            GameObject zombie = alivedZombies[index];
            if (zombie != null)
            {
                if (zombie.CompareTag(GlobalSettings.tag_prop))
                    continue;
                var effectable = zombie.GetComponent<IEffectable>();
                if (effectable != null && effectable.GetEffect(BattleEffectName.fury) == null)
                {
                    IHealth health;
                    if (reduceHealth)
                    {
                        health = zombie.GetComponent<IHealth>();
                        if (health.IsDead)
                            continue;
                        health.CurrentHP = Mathf.Max(2, health.MaxHP / 7);
                    }

                    var furyEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.fury, zombie.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance());
                    effectable.KillAll((be) => (be.Sender == null || !be.Sender.IsZombie) && be.canBePurged);
                    effectable.Add(furyEffect);
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Wave events are static, so only waves whose LevelID matches this stage are handled.
    /// </summary>
    protected virtual void ZombieWave_OnZombieWaveCompleted(ZombieWave wave)
    {
        if (wave.LevelID == index)
        {
            RemoveZombieWave(wave);
        }
    }

    protected virtual void ZombieWave_OnZombieWaveAdded(ZombieWave wave)
    {
        if(wave.LevelID == index)
        {
            AddZombieWave(wave);
        }
    }

    /// <summary>
    /// Clears the finished stage and stops the phase timer. Finishing the stage named
    /// "Prologue_Ultimate_01" also sets the prologue flag in the player's save once.
    /// </summary>
    protected virtual void HandleOnLevelFinished(int finishedLevel)
    {
        if (index == finishedLevel)
        {
            ClearStage();
            
            if (! Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel  && stageName.Equals("Prologue_Ultimate_01"))
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel = true;
            }
            if (stageStarted)
            {
                stageStarted = false;
            }
        }
    }

    /// <summary>
    /// After 0.75 s it turns the first two children back on. The stage being entered shows its
    /// next-level objects and raises the shown event, while the stage after it keeps them hidden.
    /// </summary>
    IEnumerator DelayEnableNextLevelCoroutine(int curLevel)
    {
        yield return new WaitForSeconds(.75f);
        //activate current and next level
        for (int i = 0; i < 2; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
        if (index == curLevel)
        {
            ToggleNextLevelHiddenObjects(true);
            if (OnNextLevelHiddenObjectsShown != null) OnNextLevelHiddenObjectsShown(this);
        }
        else
        {
            ToggleNextLevelHiddenObjects(false);
        }
    }

    /// <summary>
    /// Only the stage at curLevel and the one after it react.
    /// </summary>
    protected virtual void HandleOnGoToNextStage(int curLevel)
    {
        if (index >= curLevel && index <= curLevel + 1)
        {
            StartCoroutine(DelayEnableNextLevelCoroutine(curLevel));
        }
    }
    #endregion

    #region EditorScript
    /// <summary>
    /// Draws from the local rects in the editor; each helper converts them to world space itself.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!drawGizmos)
            return;

        if (useOverrideMainZone)
        {
            DrawLevelZoneGizmos(overrideMainZone, Color.blue);
        }
        else
        {
            DrawLevelZoneGizmos(LevelZone.mainZone, Color.blue);
        }

        if (useOverrideBallZone)
        {
            DrawLevelZoneGizmos(overrideBallZone, Color.white);
        }
        else
        {
            DrawLevelZoneGizmos(LevelZone.ballZone, Color.white);
        }

        if(enableZombieAttackZone)
        {
            DrawLevelZoneGizmosFilled(zombieAttackZone, Color.red);
        }
    }

    /// <summary>
    /// Outlines the transformed rect with four lines and resets the gizmo color to white.
    /// </summary>
    private void DrawLevelZoneGizmos(Rect2D _rect, Color color)
    {
        Rect2D rect = Rect2D.GetTransformedRect(_rect, transform);

        Gizmos.color = color;
        Gizmos.DrawLine(rect.leftBottomPoint, rect.leftTopPoint);
        Gizmos.DrawLine(rect.leftTopPoint, rect.RightTopPoint);
        Gizmos.DrawLine(rect.RightTopPoint, rect.RightBottomPoint);
        Gizmos.DrawLine(rect.RightBottomPoint, rect.leftBottomPoint);
        Gizmos.color = Color.white;
    }

    private void DrawLevelZoneGizmosFilled(Rect2D _rect, Color color)
    {
        Rect2D rect = Rect2D.GetTransformedRect(_rect, transform);

        Gizmos.color = color;
        // The box is centered between the transformed corners but sized from the untransformed
        // width and height, flat at 0.1 in y.
        Gizmos.DrawCube((rect.leftBottomPoint + rect.RightTopPoint) / 2, new Vector3(_rect.width, 0.1f, _rect.height));
        Gizmos.color = Color.white;
    }
    #endregion
}
