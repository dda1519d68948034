/*
 * Manages one group of zombies in a level, both characters already placed under this object and
 * ones built by child placeholders, and brings them into play when the level reaches appearPhase.
 * Awake records the active placeholders, child characters and spawners, and Start registers the
 * required ZombieWave with the parent LevelLogic only when there is something to spawn. When the
 * battle begins, the group is destroyed if the difficulty is unsupported; otherwise phase-one
 * groups of the first stage initialize at once, and later stages wait for
 * OnNextLevelHiddenObjectsShown or OnEnterPhase. Initialize runs once, and the phase event then
 * activates the zombies, alerts them and starts the spawners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Awake still null-checks the ZombieWave before using it.
/// </summary>
[RequireComponent(typeof(ZombieWave))]
public class ZombiePhaseGroup : MonoBehaviour, ILevelID
{
    /// <summary>
    /// The phase of its level in which this group appears; 1 means it initializes together with its
    /// level, and the value is copied onto this group's wave and the spawners' waves.
    /// </summary>
    public int appearPhase = 1;
    public ZombiePlaceholder.Param placeHolderGroupParam;
    public bool faceRandomDirection;
    public bool supportNormalMode = true;
    public bool supportEliteMode = true;
    public bool alertOnStart;
    public bool showAlertFx = true;
    public bool isMovable = true;
    public bool isAttackable = true;
    public bool isZombieAppearFromHole;
    public bool randomIdleWay;
    [Tooltip("If true, the zombie will set the ship as target even in phase one.")]
    public bool setShipAsTargetAtPhaseOne;
    public GameObject specifiedAttackTarget;
    public BattleEffectName initEffect;
    public BattleEffect.BasicParam initEffectParam;
    [Header("Leader")]
    public bool canHaveLeader;
    public ZombieGroupLeader.OverrideData leaderOverrideData;
    /// <summary>
    /// Set in Awake when any active placeholder is a leader, or when canHaveLeader promotes the
    /// first placeholder.
    /// </summary>
    bool hasLeader;

    /// <summary>
    /// These events are static and shared by all groups, so a handler must check the group argument
    /// to react only to its own group.
    /// </summary>
    public static event Action<ZombiePhaseGroup, GameObject> OnActivateZombie;
    public static event Action<ZombiePhaseGroup, GameObject> OnSpawnZombie;

    public int LevelID { get; set; }

    /// <summary>
    /// Shared by every group, so each group with a random element draws its element relative to the
    /// one the previous group chose.
    /// </summary>
    public static ElementType lastGroupElement;

    List<ZombiePlaceholder> placeHolderList;
    bool isInitialized;
    bool isActivated; 
    ZombieWave zombieWave;
    /// <summary>
    /// Only active child characters are returned, because GetComponentsInChildren is called without
    /// includeInactive.
    /// </summary>
    AbstractCharacterLogic[] existedZombies;
    private List<AbstractCharacterLogic> zombies;
    public List<AbstractCharacterLogic> Zombies { get { return zombies; } }

    IZombieSpawner[] izombieSpawners;

    /// <summary>
    /// Elite and solo both count as elite mode. For example, with supportNormalMode false and
    /// supportEliteMode true, normal gives false and solo gives true.
    /// </summary>
    public bool SupportLevelDifficulty(LevelDifficulty difficulty)
    {
        return ((supportNormalMode && difficulty == LevelDifficulty.normal) || (supportEliteMode && (difficulty == LevelDifficulty.elite || difficulty == LevelDifficulty.solo)));
    }

    /// <summary>
    /// The handlers are attached to static events, so OnDisable must detach them or they would keep
    /// firing for a disabled group.
    /// </summary>
    void OnEnable()
    {
        BattleController.OnBattleBegan += GameController_OnBattleBegan;
        BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;
        LevelLogic.OnNextLevelHiddenObjectsShown += LevelLogic_OnNextLevelHiddenObjectsShown;
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= GameController_OnBattleBegan;       
        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
        LevelLogic.OnNextLevelHiddenObjectsShown -= LevelLogic_OnNextLevelHiddenObjectsShown;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
    }

    void Awake()
    {
        this.zombies = new List<AbstractCharacterLogic>();

        if (placeHolderGroupParam.randomElement)
        {
            placeHolderGroupParam.element = ElementRelation.GetRandomElement(ZombiePhaseGroup.lastGroupElement);
            ZombiePhaseGroup.lastGroupElement = placeHolderGroupParam.element;
        }

        // Record the placeholder. There is no need to take care of child behaviour because active zombies are the child of placeholders
        placeHolderList = new List<ZombiePlaceholder>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform trans = transform.GetChild(i);
            // Inactive children are skipped, so a disabled placeholder neither spawns a zombie nor
            // counts as a leader.
            if (!trans.gameObject.activeInHierarchy) continue;
            ZombiePlaceholder phd = transform.GetChild(i).GetComponent<ZombiePlaceholder>();
            if (phd != null)
            {
                if (phd.isLeader)
                {
                    this.hasLeader = true;
                }
                placeHolderList.Add(phd);
            }
        }
        // If a leader is allowed but no placeholder was marked as one, the first recorded
        // placeholder becomes the leader. With three unmarked placeholders, index 0 leads.
        if (this.canHaveLeader && !this.hasLeader && this.placeHolderList.Count > 0)
        {
            this.hasLeader = true;
            this.placeHolderList[0].isLeader = true;
        }


        // Record the child objects
        existedZombies = GetComponentsInChildren<AbstractCharacterLogic>();

        zombieWave = GetComponent<ZombieWave>();
        if (zombieWave != null)
        {
            zombieWave.phase = appearPhase;
        }

        // Only active spawners are collected, and each spawner's own target takes priority over
        // specifiedAttackTarget, which only fills an empty target.
        izombieSpawners = GetComponentsInChildren<IZombieSpawner>(false);
        foreach (var item in izombieSpawners)
        {
            if (item is ZombieSpawnerLogic)
            {
                ZombieSpawnerLogic zsl = (item as ZombieSpawnerLogic);
                if (zsl.specifiedTarget == null)
                {
                    zsl.specifiedTarget = specifiedAttackTarget;
                }
            }
        }
    }

    void Start()
    {
        if (zombieWave != null)
        {
            LevelLogic level = GetComponentInParent<LevelLogic>();
            // The wave is registered only if a parent LevelLogic exists and there is at least one
            // placeholder or child character. Otherwise the wave is disabled, and
            // OnAllZombieSpawned then leaves it alone.
            if (level != null && (placeHolderList.Count > 0 || existedZombies.Length > 0))
            {
                level.AddZombieWave(zombieWave);
            }
            else
            {
                zombieWave.enabled = false;
            }
        }
    }

    public void Initialize()
    {
        if (isInitialized)
        {
            return;
        }
        isInitialized = true;

        // Create controller for child zombies
        for (int i = 0; i < existedZombies.Length; ++i)
        {
            AbstractCharacterLogic c = existedZombies[i];
            // The character is reactivated here because OnBattleBegan may have hidden it for a
            // later phase or stage.
            c.gameObject.SetActive(true);
            // Each character receives a clone of the pool entry for its CharacterName, passed in
            // through IAttributeContainerReference.
            Zombie z = Singleton<ZombiePool>.Instance.GetZombie(c.CharacterName).Clone();
            c.gameObject.Execute<IAttributeContainerReference<Character>>(x =>
            {
                x.SetClassInstance(z);
            });

            zombies.Add(c);

            SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(c.gameObject);

            // Set movement and colliability
            if (!isMovable)
            {
                c.gameObject.Execute<IMovable>(x => { x.IsMovable = false; });
            }
            if (!isAttackable)
            {
                c.gameObject.Execute<IAttackable>(x => { x.IsAttackable = false; });
            }

            // Tier defaults to 1 and element to None unless a ZombieOverrideConfiguration sets
            // them.
            int tier = 1;
            ElementType element = ElementType.None;
            ZombieOverrideConfiguration overrideConfig = c.GetComponent<ZombieOverrideConfiguration>();
            if (overrideConfig != null)
            {
                if (overrideConfig.data.doOverrideTier)
                {
                    tier = (int)overrideConfig.data.overrideTier;
                }
                if (overrideConfig.data.doOverrideElement)
                {
                    element = overrideConfig.data.overrideElement;
                }
            }

            // In elite or solo, props are raised to at least tier 2: tier 1 becomes 2, tier 2
            // stays 2, and tier 3 is unchanged.
            if (c is ZombiePropLogic)
            {
                if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite
                    || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo)
                {
                    if (tier <= 2)
                    {
                        tier = 2;
                    }
                }
            }
            c.gameObject.Execute<IEvolvable>(x =>
            {
                x.SetTier(tier);
            });
            c.gameObject.Execute<IElemental>(x =>
            {
                x.SetElement(element);
            });

            // Only groups with appearPhase above 1 turn their existing characters here; phase-one
            // groups turn them in BattleController_OnEnterNextStage.
            if (this.appearPhase > 1 && faceRandomDirection)
            {
                c.transform.rotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360));
            }

            if (OnSpawnZombie != null)
			{
                OnSpawnZombie(this, c.gameObject);
			}
        }

        // Create child zombies
        for (int i = 0; i < placeHolderList.Count; ++i)
        {
            ZombiePlaceholder placeHolder = placeHolderList[i];
            SpawnZombie(placeHolder);
        }

        // Spawning above is synchronous, so the wave is completed right afterwards, and only if
        // Start left it enabled.
        if (zombieWave != null)
        {
            this.OnAllZombieSpawned(null);
        }
    }

    void OnAllZombieSpawned(IZombieSpawner zombieSpawner)
    {
        if (zombieWave.enabled)
        {
            zombieWave.CompleteWave();
        }
    }

    /// <summary>
    /// The placeholder builds the object from the current difficulty, the group parameters and the
    /// leader settings. If it returns null, nothing is registered and null is passed back.
    /// </summary>
    GameObject SpawnZombie(ZombiePlaceholder placeHolder)
    {
        GameObject go = placeHolder.Initialize(SingleInstance<BattleController>.Instance.CurrentDifficulty, this.placeHolderGroupParam, this.canHaveLeader, this.leaderOverrideData);
        if (go != null)
        {
            go.SetActive(true);

            SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(go);
            // Every spawned object that implements ILevelID is tagged with the current stage id.
            go.Execute<ILevelID>(x => { x.LevelID = SingleInstance<BattleController>.Instance.CurrentStageId; });

            AbstractCharacterLogic c = go.GetComponent<AbstractCharacterLogic>();
            if (c != null)
            {
                // Random facing and the underground start apply only to ZombieLogic, so props keep
                // their placed orientation.
                if (c is ZombieLogic)
                {
                    if (faceRandomDirection)
                    {
                        c.transform.rotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360));
                    }
                    if (isZombieAppearFromHole)
                    {
                        c.GetComponent<ZombieLogic>().DiveUndergroundImmediatelly();
                    }
                }

                // Only objects with an AbstractCharacterLogic enter the zombies list, so
                // activation and alerts skip any other object, although OnSpawnZombie still fires
                // for it.
                zombies.Add(c);
            }

            // Set movement and colliability
            go.Execute<IRevive>(x => { x.Revive(1.0f); });
            if (!isMovable)
            {
                go.Execute<IMovable>(x => { x.IsMovable = false; });
            }
            if (!isAttackable)
            {
                go.Execute<IAttackable>(x => { x.IsAttackable = false; });
            }

            if (OnSpawnZombie != null)
            {
                OnSpawnZombie(this, go);
            }
        }
        return go;
    }

    /// <summary>
    /// Props are simply set active. Other zombies are set active, then either start their idle
    /// animation or dive and crawl up from the ground, and they receive initEffect when one is
    /// configured. Activation expects Initialize to have filled the zombies list first.
    /// </summary>
    public void ActivateZombies()
    {
        for (int i = 0; i < zombies.Count; ++i)
        {
            AbstractCharacterLogic c = zombies[i];
            if (OnActivateZombie != null)
            {
                OnActivateZombie(this, zombies[i].gameObject);
            }
            if (c is ZombiePropLogic)
            {
                c.gameObject.Execute<IActive>(x => { x.SetActive(true); });
            }
            else
            {
                // This path assumes the character has a ZombieLogic and a ZombieAnimLogic.
                ZombieLogic logic = c.GetComponent<ZombieLogic>();
                c.gameObject.Execute<IActive>(x => { x.SetActive(true); });
                if (!isZombieAppearFromHole)
                {
                    // The |= lets the group switch random idling on but never off for a zombie
                    // whose own flag is already set.
                    c.GetComponent<ZombieAnimLogic>().randomIdleWay |= this.randomIdleWay;
                    c.gameObject.Execute<CharacterAnim>(x => { x.OnAnimIdle(IdleAnimWay.normal); });
                }
                else
                {
                    // The zombie is first forced underground so that the crawl starts from below
                    // the surface.
                    logic.DiveUndergroundImmediatelly();
                    logic.CrawlOntoGround(null);
                }
                if (this.initEffect != BattleEffectName.none)
                {
                    // The effect is taken from the pool only if the object handles IEffectable,
                    // and it is created for this zombie's instance.
                    if (ExecuteEvents.CanHandleEvent<IEffectable>(logic.gameObject))
                    {
                        BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(this.initEffect, this.initEffectParam, logic.ZombieInstance);
                        logic.gameObject.Execute<IEffectable>(x => { x.Add(effect, false); });
                    }
                }
            }
        }
    }

    public void AlertZombies()
    {
        for (int i = 0; i < zombies.Count; ++i)
        {
            ZombieLogic zlogic = zombies[i].GetComponent<ZombieLogic>();
            if (zlogic != null)
            {
                // Priority: with a specified target, alertOnStart picks between a full Alert and
                // just setting the attack target. Without one, alertOnStart alerts the zombies
                // toward the ship. Otherwise the ship is set as target only for later phases or
                // when setShipAsTargetAtPhaseOne is on, so phase-one zombies otherwise get no
                // target.
                if (this.specifiedAttackTarget != null)
                {
                    if (this.alertOnStart)
                    {
                        zlogic.Alert(this.specifiedAttackTarget, this.showAlertFx);
                    }
                    else
                    {
                        zombies[i].gameObject.Execute<IAttackable>(x => { x.SetAttackTarget(this.specifiedAttackTarget); });
                    }
                }
                else if (this.alertOnStart)
                {
                    zlogic.Alert(SingleInstance<BattleController>.Instance.ShipStim.gameObject, this.showAlertFx);
                }
                else if (this.appearPhase > 1 || this.setShipAsTargetAtPhaseOne)
                {
                    zombies[i].gameObject.Execute<IAttackable>(x => { x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim.gameObject); });
                }
            }
        }
    }

    void ActivateZombieSpawners()
    {
        if (izombieSpawners != null && izombieSpawners.Length > 0)
        {
            for (int i = 0; i < izombieSpawners.Length; ++i)
            {
                IZombieSpawner z = izombieSpawners[i];
                // Each spawner is wrapped separately, so an exception from one is logged and the
                // remaining spawners still activate.
                try
                {
                    z.GetGameObject().SetActive(true);
                    z.GetGameObject().Execute<IActive>(x => { x.SetActive(true); });
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    void LevelLogic_OnNextLevelHiddenObjectsShown(LevelLogic level)
    {
        // Phase-one groups of a later stage initialize when that stage's hidden objects are shown.
        if (this.LevelID == level.LevelID && this.appearPhase == 1)
        {
            Initialize();
        }
    }

    void GameController_OnBattleBegan()
    {
        if (!this.SupportLevelDifficulty(SingleInstance<BattleController>.Instance.CurrentDifficulty))
        {
            // For an unsupported difficulty, the wave is completed before the group destroys
            // itself, and nothing else runs.
            this.zombieWave.CompleteWave();
            Destroy(this.gameObject);
            return;
        }

        // Only phase-one groups of the first stage initialize when the battle begins.
        if (this.LevelID == SingleInstance<BattleController>.Instance.FirstStageId && appearPhase == 1)
        {
            Initialize();
        }

        // Add waves from IZombieSpawner after the battle has began
        if (izombieSpawners != null && izombieSpawners.Length > 0)
        {
            for (int i = 0; i < izombieSpawners.Length; ++i)
            {
                IZombieSpawner z = izombieSpawners[i];
                try
                {
                    // Spawner waves take this group's phase and are added only once the battle has
                    // begun.
                    ZombieWave wave = z.GetZombieWave;
                    if (wave != null)
                    {
                        wave.phase = appearPhase;
                        wave.AddWave();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Reset wave 2~n to inactive
        for (int i = 0; i < existedZombies.Length; i++)
        {
            if (this.isZombieAppearFromHole)
            {
                if (existedZombies[i] is ZombieLogic)
                {
                    existedZombies[i].GetComponent<ZombieLogic>().DiveUndergroundImmediatelly();
                }
            }
            // Existing characters stay visible only for a phase-one group with LevelID 0. For
            // example, a group with LevelID 2 and phase 1 is hidden until Initialize reactivates
            // it.
            if (this.appearPhase > 1 || this.LevelID > 0)
            {
                existedZombies[i].gameObject.SetActive(false);
            }
        }
    }

    void BattleController_OnEnterNextStage(int curLevelID)
    {
        // Entering a stage turns the existing characters of its phase-one groups to new random
        // directions.
        if (curLevelID == LevelID && appearPhase == 1)
        {
            if (this.faceRandomDirection)
            {
                for (int i = 0; i < existedZombies.Length; i++)
                {
                    existedZombies[i].transform.rotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360));
                }
            }
        }
    }

    void LevelLogic_OnEnterPhase(LevelLogic level, int phase)
    {
        // Initialize must run before activation so that the zombies list is filled; alerts and
        // spawners follow on every matching phase entry.
        if (level.LevelID == LevelID && appearPhase == phase)
        {
            if (!isInitialized)
            {
                Initialize();
            }
            if (!isActivated)
            {
                ActivateZombies();
            }
            AlertZombies();
            ActivateZombieSpawners();
        }
    }
}
