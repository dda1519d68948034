/*
 * Keeps reusable zombie GameObjects per zombie name so play can reactivate them instead of
 * instantiating new ones. Init must run first: it loads the database into Zombie data objects and
 * creates the dictionaries the other methods use. CreateZombieCachesOfStage works out how many
 * instances a stage still needs, from fixed survival counts or from the stage's placeholders,
 * spawners and cache owners, and builds them a few per frame from an inactive copy of each prefab.
 * Spawn hands out an idle cached instance or instantiates one, Add resets and deactivates a
 * returned instance, and Clear destroys everything tracked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reached through the Singleton base; the protected constructor stops code outside derived classes
/// from creating it with new.
/// </summary>
public class ZombiePool : Singleton<ZombiePool>
{
    /// <summary>
    /// These names serve as dictionary keys and are compared by exact, case-sensitive match against
    /// the names loaded from the database, so they must match those entries for GetZombie to find
    /// them.
    /// </summary>
    public const string zombie_male = "Male";
    public const string zombie_farmer = "Farmer";
    public const string zombie_boy = "Boy";
    public const string zombie_ranger = "Ranger";
    public const string zombie_warrior = "Warrior01";
    public const string zombie_mage = "IceMage";
    public const string zombie_summoner = "Summoner";
    public const string zombie_suicideBomb = "SuicideBomb";
    public const string zombie_ooze_slow = "Ooze_Slow";
    public const string zombie_ooze_poison = "Ooze_Poison";
    public const string zombie_mole = "Mole";
    public const string zombie_devourer = "Devourer";
    public const string zombie_troy = "Troy";
    public const string zombie_tomb = "Tomb";
    public const string zombie_goblin = "Goblin";

    public const string human_ranger = "HumanRanger";

    static string combinedMeshPathPrefix = "Assets/ZombieRollerZ/Art/Combined/Character/";
    static string noncombinedMeshpathPrefix = "Assets/ZombieRollerZ/Art/Models/Zombie/";
    /// <summary>
    /// Only some zombie names have an entry, and both ooze variants point at the same file, so a
    /// lookup by name should check for the key first.
    /// </summary>
    public static Dictionary<string, string> zombieMeshDictionary = new Dictionary<string, string>()
    {
        { zombie_male, combinedMeshPathPrefix + "Zombie_Male_mesh_combined.asset"},
        { zombie_farmer, combinedMeshPathPrefix + "Zombie_Male_Farmer01_mesh_combined.asset"},
        { zombie_boy, combinedMeshPathPrefix + "Zombie_Male_Boy_mesh_combined.asset"},
        { zombie_ranger, combinedMeshPathPrefix + "Zombie_Male_Warrior02_mesh_combined.asset"},
        { zombie_warrior, combinedMeshPathPrefix + "Zombie_Male_Warrior01_mesh_combined.asset"},
        { zombie_mage, combinedMeshPathPrefix + "zombie_icemage_skin_mesh_combined.asset"},
        { zombie_mole, combinedMeshPathPrefix + "zombie_general_mole_mod_skin_mesh_combined.asset"},
        { zombie_ooze_slow, noncombinedMeshpathPrefix + "zombie_general_ooze_mode_skin.fbx"},
        { zombie_ooze_poison, noncombinedMeshpathPrefix + "zombie_general_ooze_mode_skin.fbx"}
    };

    /// <summary>
    /// Survival mode takes these counts as they stand instead of scanning the stage; names like
    /// Summoner are listed here even though stage scans only count pooled types.
    /// </summary>
    Dictionary<string, int> survivalModeZombieInstanceAmountDictionary = new Dictionary<string, int>()
    {
        { zombie_male, 25 },
        { zombie_farmer, 20 },
        { zombie_boy, 20 },
        { zombie_warrior, 15 },
        { zombie_ranger, 10 },
        { zombie_mage, 4 },
        { zombie_summoner, 4 },
        { zombie_suicideBomb, 25 },
        { zombie_mole, 6}
    };

    /// <summary>
    /// A database entry with this exact name is also kept in template.
    /// </summary>
    public string templateZombieName = "Template";

    bool initialized = false;
    public bool IsInitialized
    {
        get
        {
            return this.initialized;
        }
    }

    /// <summary>
    /// Holds one inactive copy of each loaded prefab, parented under the pool; every instance is
    /// cloned from this copy, so it carries the GOAdditionalParameters component added to it.
    /// </summary>
    Dictionary<string, GameObject> prefabDictionary;

    public List<Zombie> zombies;
    public Zombie template;
    ZombieDatabase database;

    /// <summary>
    /// Cached instances per name; Spawn takes entries whose GOAdditionalParameters.isUsing is
    /// false, and Add puts them back.
    /// </summary>
    Dictionary<string, List<GameObject>> zombieInstanceDictionary;
    /// <summary>
    /// Highest count requested per name since the last clear, so a later stage builds only the
    /// difference.
    /// </summary>
    Dictionary<string, int> finalZombieAmountDictionary;
    /// <summary>
    /// Caps the count added per name for one stage and the list size Add allows when an unlisted
    /// instance comes back.
    /// </summary>
    int maxZombieInstanceAmount = 35;
    /// <summary>
    /// An endless spawner reserves this many per sequence entry, whatever amount the entry lists.
    /// </summary>
    int zombieAmountForEndlessSpawner = 25;
    /// <summary>
    /// Non-endless spawner amounts are scaled and truncated: an amount of 12 gives (int)9.6 = 9
    /// instances.
    /// </summary>
    float spawnerZombieAmountMultiplier = 0.8f;

    /// <summary>
    /// Instances are built in groups of this size, each group awaited before the next.
    /// </summary>
    int slicedZombieGroupSize = 20;

    /// <summary>
    /// Remembers the last name checked by AddZombieInstanceAmount; a repeat skips the linear
    /// GetZombie search only when that name was poolable.
    /// </summary>
    string lastPooledZombieName;
    bool isLastZombieNamePoolable;

    protected ZombiePool()
    {

    }

    void Awake()
    {
        // Reserves transform hierarchy capacity because every cached instance and prefab copy is
        // parented under this object.
        this.transform.hierarchyCapacity = 100;
    }

    /// <summary>
    /// Everything before the final yield runs in the coroutine's first step; calling it again
    /// replaces all containers, so instances cached earlier are no longer tracked, though they stay
    /// in the scene.
    /// </summary>
    public IEnumerator Init()
    {
        this.LoadDatabase();

        this.zombies = new List<Zombie>();
        this.zombieInstanceDictionary = new Dictionary<string, List<GameObject>>();
        this.finalZombieAmountDictionary = new Dictionary<string, int>();
        prefabDictionary = new Dictionary<string, GameObject>();

        for (int i = 0; i < this.database.pool.Count; i++)
        {
            var data = this.database.pool[i];
            Zombie zombie = new Zombie(data.name);
            // If several entries share the template name, the last one processed becomes the
            // template.
            if (data.name.Equals(templateZombieName))
            {
                this.template = zombie;
            }
            zombie.LoadData(data);
            this.zombies.Add(zombie);
        }

        // Marks the pool ready for IsInitialized and forces a garbage collection after loading.
        OnInitializeCompleted();
        yield return null;
    }

    public IEnumerator CreateZombieCachesForFirstStage()
    {
        // Clearing drops tracking of earlier instances without destroying them and resets the
        // high-water counts, so the first stage builds its full amounts; prefab copies are kept.
        this.zombieInstanceDictionary.Clear();
        this.finalZombieAmountDictionary.Clear();
        if (SingleInstance<BattleController>.Instance.Stages.Count > 0)
            yield return StartCoroutine(CreateZombieCachesOfStage(SingleInstance<BattleController>.Instance.Stages[0]));
    }

    /// <summary>
    /// Builds only the instances this stage needs beyond those built for earlier stages since the
    /// last clear.
    /// </summary>
    public IEnumerator CreateZombieCachesOfStage(LevelLogic stage)
    {
        // Number of instances to build now, per name.
        Dictionary<string, int> actualZombieAmountDictionary = new Dictionary<string, int>(5);
        if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
        {
            foreach (var kvp in survivalModeZombieInstanceAmountDictionary)
            {
                // finalZombieAmountDictionary must have been cleared before this, as
                // CreateZombieCachesForFirstStage does, because Add throws on a key that is
                // already present.
                this.finalZombieAmountDictionary.Add(kvp.Key, kvp.Value);
                actualZombieAmountDictionary.Add(kvp.Key, kvp.Value);
            }
        }
        else
        {
            // Totals this stage's needs before they are compared with what earlier stages built.
            Dictionary<string, int> zombieAmountDict = new Dictionary<string, int>(5);
            var placeHolders = stage.GetComponentsInChildren<ZombiePlaceholder>();
            foreach (var placeHolder in placeHolders)
            {
                // Each placeholder reserves one instance of the zombie chosen for the current
                // difficulty; empty names are skipped.
                var holderInfo = placeHolder.GetZombiePlaceHolderUnit(SingleInstance<BattleController>.Instance.CurrentDifficulty);
                if (!string.IsNullOrEmpty(holderInfo.zombieName))
                {
                    AddZombieInstanceAmount(holderInfo.zombieName, 1, zombieAmountDict);

                    // foreign specified zombie
                    if (holderInfo.zombieName.Equals(zombie_summoner))
                    {
                        // Each summoner placeholder also reserves eight suicide bombers, under the
                        // same poolable check and cap as any other count.
                        AddZombieInstanceAmount(zombie_suicideBomb, 8, zombieAmountDict);
                    }
                }
            }

            // spawner case
            var spawners = stage.GetComponentsInChildren<ZombieSpawnerLogic>();
            foreach (var spawner in spawners)
            {
                // Only the first sequence for the current difficulty is counted, one entry at a
                // time.
                var sequence = spawner.GetFirstZombieSequence(SingleInstance<BattleController>.Instance.CurrentDifficulty);
                if (sequence != null)
                {
                    for (int i = 0; i < sequence.list.Count; i++)
                    {
                        if (spawner.endlessMode)
                            AddZombieInstanceAmount(sequence.list[i].zombieName, zombieAmountForEndlessSpawner, zombieAmountDict);
                        else
                            AddZombieInstanceAmount(sequence.list[i].zombieName, (int)(sequence.list[i].amount * spawnerZombieAmountMultiplier), zombieAmountDict);
                    }
                }
            }

            // Cache owners list extra counts by name; entries with an empty name are skipped.
            var zombieCaches = stage.GetComponentsInChildren<ZombieCacheOwner>();
            foreach (var cache in zombieCaches)
            {
                for (int j = 0; j < cache.caches.Length; j++)
                {
                    if (!string.IsNullOrEmpty(cache.caches[j].name))
                        AddZombieInstanceAmount(cache.caches[j].name, cache.caches[j].num, zombieAmountDict);
                }
            }

            // put the partial increased zombie instance amount to actual instance amount config
            foreach (var pair in zombieAmountDict)
            {
                // A name not built before needs its full count.
                if (!finalZombieAmountDictionary.ContainsKey(pair.Key))
                {
                    this.finalZombieAmountDictionary.Add(pair.Key, pair.Value);
                    actualZombieAmountDictionary.Add(pair.Key, pair.Value);
                }
                else if (finalZombieAmountDictionary[pair.Key] < pair.Value)
                {
                    // Example: 10 built for an earlier stage and 14 needed now, so the high-water
                    // mark becomes 14 and 4 more are built; if only 8 are needed, nothing is
                    // added.
                    int increasedAmount = pair.Value - finalZombieAmountDictionary[pair.Key];
                    finalZombieAmountDictionary[pair.Key] = pair.Value;
                    actualZombieAmountDictionary.Add(pair.Key, increasedAmount);
                }
                if (actualZombieAmountDictionary.ContainsKey(pair.Key))
                {
                    // Keeps the number built for this stage between 0 and maxZombieInstanceAmount.
                    actualZombieAmountDictionary[pair.Key] = Mathf.Clamp(actualZombieAmountDictionary[pair.Key], 0, this.maxZombieInstanceAmount);
                }
            }
        }
        // Counts only names with a positive amount, so skipped entries do not shift the pattern
        // below.
        int id = 0;
        foreach (var kvp in actualZombieAmountDictionary)
        {
            if (kvp.Value <= 0) continue;
            // Names at positions 0, 3, 6 and so on are awaited, while the others start alongside
            // them, so this coroutine can finish before those batches do.
            if(id % 3 == 0)
            {
                yield return StartCoroutine(SpawnZombieCoroutine(kvp.Key, kvp.Value));
            }
            else
                StartCoroutine(SpawnZombieCoroutine(kvp.Key, kvp.Value));          
            id++;
        }
    }

    /// <summary>
    /// Adds num to dictionary[name] only when that zombie's data enables useObjectPool, so unknown
    /// and non-pooled names are ignored. The running total is capped: adding 20 and then 20 to one
    /// name gives 35.
    /// </summary>
    void AddZombieInstanceAmount(string name, int num, Dictionary<string, int> dictionary)
    {
        bool poolable = false;
        // A repeat of a poolable name reuses the cached answer; any other name is looked up and
        // becomes the new memo.
        if (name.Equals(this.lastPooledZombieName) && this.isLastZombieNamePoolable)
        {
            poolable = true;
        }
        else
        {
            Zombie zombie = this.GetZombie(name);
            lastPooledZombieName = name;
            if (zombie != null && zombie.BaseData.useObjectPool)
            {
                poolable = true;
                this.isLastZombieNamePoolable = true;
            }
            else
            {
                this.isLastZombieNamePoolable = false;
            }
        }

        if (poolable)
        {
            if (!dictionary.ContainsKey(name))
                dictionary.Add(name, num);
            else
                dictionary[name] += num;
            if (dictionary[name] >= this.maxZombieInstanceAmount)
            {
                dictionary[name] = this.maxZombieInstanceAmount;
            }
        }
    }

    /// <summary>
    /// Builds amount instances of one name and stores them as that name's cache list. An existing
    /// list is extended, so instances in the old list stay tracked here.
    /// </summary>
    IEnumerator SpawnZombieCoroutine(string name, int amount)
    {
        // An unknown name builds nothing and leaves the cache lists unchanged.
        var zombie = GetZombie(name);
        if (zombie == null) yield break;
        var list = new List<GameObject>(amount);

        GameObject prefab = null;
        // On first use of a name, the prefab is loaded from Resources and an inactive copy is kept
        // under the pool, with the GOAdditionalParameters flag that Spawn checks.
        if (!this.prefabDictionary.TryGetValue(name, out prefab) || prefab == null)
        {
            var path = GlobalGameAssetManager.GetResourcePath(zombie.BaseData.prefab, PrefabsGenre.Zombies);
            prefab = Resources.Load<GameObject>(path);
            var instance = UnityEngine.Object.Instantiate(prefab, this.transform);
            instance.name = prefab.name;
            instance.AddComponent<GOAdditionalParameters>();
            instance.SetActive(false);
            prefab = instance;
            if (!this.prefabDictionary.ContainsKey(name))
            {
                this.prefabDictionary.Add(name, instance);
            }
            else
            {
                this.prefabDictionary[name] = instance;
            }
        }

        if (prefab != null)
        {
            // Example: an amount of 45 with a group size of 20 gives two groups of 20 and a rest
            // of 5, with at least one frame per instance.
            int groupNum = amount / this.slicedZombieGroupSize;
            int rest = amount % this.slicedZombieGroupSize;
            for (int i = 0; i < groupNum; i++)
            {
                yield return StartCoroutine(SpawnZombieForSpecifiedAmountCoroutine(list, zombie, prefab, slicedZombieGroupSize));
            }
            if (rest > 0)
            {
                yield return StartCoroutine(SpawnZombieForSpecifiedAmountCoroutine(list, zombie, prefab, rest));
            }
        }
        if (!this.zombieInstanceDictionary.ContainsKey(zombie.Name))
        {
            this.zombieInstanceDictionary.Add(zombie.Name, list);
        }
        else
        {
            this.zombieInstanceDictionary[zombie.Name].AddRange(list);
        }

        // Waits one more frame before the coroutine ends.
        yield return 0;
    }

    /// <summary>
    /// Each instance gets its own Zombie clone, so changes to one instance's data do not reach the
    /// others.
    /// </summary>
    GameObject SpawnZombieInstance(Zombie zombie, GameObject prefab)
    {
        var instance = UnityEngine.Object.Instantiate(prefab, this.transform);
        // Activating the instance briefly lets ExecuteEvents, which skips inactive components,
        // reach the reference component; it is deactivated again before being cached.
        instance.SetActive(true);
        instance.name = prefab.name;

        var zombieClone = zombie.Clone();
        ExecuteEvents.Execute<IAttributeContainerReference<Character>>(instance, null,
            (x, y) => x.SetClassInstance(zombieClone));

        instance.SetActive(false);

        return instance;
    }

    /// <summary>
    /// Adds instances to the shared list one per frame; an instance that comes back null is left
    /// out.
    /// </summary>
    IEnumerator SpawnZombieForSpecifiedAmountCoroutine(List<GameObject> list, Zombie zombie, GameObject prefab, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            var newZombie = SpawnZombieInstance(zombie, prefab);
            if (newZombie != null)
            {
                list.Add(newZombie);
            }
            yield return null;
        }

    }

    void OnInitializeCompleted()
    {
        this.initialized = true;
        GC.Collect();
    }

    public void LoadDatabase()
    {
        // Reads the configuration entry named zombie through the global controller; on failure the
        // database stays null and an error is logged.
        var file = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("zombie");
        this.database = JsonIO.Deserialization<ZombieDatabase>(file);

        if (this.database == null)
        {
            Debug.LogError("Failed to load zombie database at path: " + ZombieDatabase.path);
        }
    }

    public void SaveDatabase()
    {
        // Writes the loaded database to ZombieDatabase.path and does nothing if none is loaded.
        if (this.database != null)
        {
            JsonIO.ExportObjectToJsonFile(this.database, ZombieDatabase.path, true);
        }
    }

    /// <summary>
    /// Linear search by exact, case-sensitive name; returns null before Init or when no entry
    /// matches.
    /// </summary>
    public Zombie GetZombie(string name)
    {
        if (this.zombies == null)
            return null;

        for (int i = 0; i < this.zombies.Count; i++)
        {
            if (this.zombies[i].Name.Equals(name))
                return this.zombies[i];
        }

        return null;
    }

    /// <summary>
    /// Only objects with an IAttributeContainerReference&lt;Character&gt; handler are taken back;
    /// null and other objects are ignored and not destroyed.
    /// </summary>
    public void Add(GameObject instance)
    {
        try
        {
            if (instance != null
            && ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(instance))
            {
                // The instance's own Zombie data chooses the cache list through its Name.
                var zombie = (Zombie)instance.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
                if (this.zombieInstanceDictionary.ContainsKey(zombie.Name))
                {
                    var caches = this.zombieInstanceDictionary[zombie.Name];

                    // An instance already listed is only reset; an unlisted one is kept while the
                    // list has room and destroyed otherwise.
                    if (!caches.Contains(instance))
                    {
                        if (caches.Count < this.maxZombieInstanceAmount)
                        {
                            caches.Add(instance);
                        }
                        else
                        {
                            // Destroy is deferred to the end of the frame, so the check below
                            // still passes and the instance is reparented and reset before it
                            // goes.
                            UnityEngine.Object.Destroy(instance);
                        }
                    }

                    if (instance != null)
                    {
                        instance.transform.SetParent(this.transform);

                        GOAdditionalParameters additonalParameters = instance.GetComponent<GOAdditionalParameters>();
                        if (additonalParameters != null)
                        {
                            // Clearing the flag makes the instance available to Spawn again.
                            additonalParameters.isUsing = false;
                        }
                        // Clears the destination, path and attack target so a reused instance does
                        // not resume the behaviour of its last use.
                        var movable = instance.GetComponent<IMovable>();
                        if (movable != null)
                        {
                            movable.ClearDestination();
                        }
                        var pathMovable = instance.GetComponent<IPathMovable>();
                        if (pathMovable != null)
                        {
                            pathMovable.SetPath(null);
                        }
                        var attackable = instance.GetComponent<IAttackable>();
                        if (attackable != null)
                        {
                            attackable.SetAttackTarget(null);
                        }
                        instance.SetActive(false);
                    }
                }
                else
                {
                    // An instance whose name has no cache list is destroyed instead of kept.
                    UnityEngine.Object.Destroy(instance);
                }
            }
        }
        catch (NullReferenceException e)
        {
            // A null data object from the reference component fails at zombie.Name and ends here;
            // the error is logged and the instance is left as it was.
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Places the zombie at the pool's position with no rotation, parented to the pool, with
    /// default HP multiplier, tier and element.
    /// </summary>
    public GameObject Spawn(string name)
    {
        return this.Spawn(name, this.transform.position, Quaternion.identity, this.transform, 1.0f, 1, ElementType.None);
    }
    /// <summary>
    /// Tries the cache first, taking the first non-null entry whose isUsing flag is false, and
    /// otherwise instantiates a new instance.
    /// </summary>
    public GameObject Spawn(string name, Vector3 position, Quaternion rotation, Transform parent, float hpMultiplier = 1.0f, int tier = 1, ElementType element = ElementType.None)
    {
        try
        {
            if (this.zombieInstanceDictionary.ContainsKey(name))
            {
                var caches = this.zombieInstanceDictionary[name];

                for (int i = 0; i < caches.Count; i++)
                {
                    var instance = caches[i];
                    if (instance != null)
                    {
                        GOAdditionalParameters additonalParameters = caches[i].GetComponent<GOAdditionalParameters>();
                        if (instance != null && additonalParameters != null && !additonalParameters.isUsing)
                        {
                            // The flag is set before anything else, so the instance is marked as
                            // taken even if a later step throws.
                            additonalParameters.isUsing = true;

                            // Activation comes before the events below, because ExecuteEvents does
                            // not reach inactive components.
                            instance.SetActive(true);

                            instance.transform.position = position;
                            instance.transform.rotation = rotation;
                            // SetParent keeps the world position and rotation just set.
                            instance.transform.SetParent(parent);

                            // Element and tier are set before Revive applies hpMultiplier, then
                            // equipment is applied; handlers the object lacks are skipped.
                            ExecuteEvents.Execute<IElemental>(instance, null, (x, y) => x.SetElement(element));
                            ExecuteEvents.Execute<IEvolvable>(instance, null, (x, y) => x.SetTier(tier));
                            ExecuteEvents.Execute<IRevive>(instance, null, (x, y) => x.Revive(hpMultiplier));
                            ExecuteEvents.Execute<IEquipmentOwner>(instance, null, (x, y) => x.EquipAll());
                            return instance;
                        }
                    }
                }
            }
        }
        catch (NullReferenceException e)
        {
            // After the exception is logged, control falls through and a new instance is created.
            Debug.LogException(e);
        }

        // Reached when no list exists for the name, every listed entry is null or in use, or an
        // exception was caught.
        var zombie = GetZombie(name);
        if (zombie != null)
        {
            var zombieCLone = zombie.Clone();

            #region Spawn a new instance
            GameObject prefab = null;
            // Uses the same inactive-copy setup as SpawnZombieCoroutine.
            if (!this.prefabDictionary.TryGetValue(name, out prefab) || prefab == null)
            {
                var path = GlobalGameAssetManager.GetResourcePath(zombieCLone.BaseData.prefab, PrefabsGenre.Zombies);
                prefab = Resources.Load<GameObject>(path);
                var instance = UnityEngine.Object.Instantiate(prefab, this.transform);
                instance.name = prefab.name;
                instance.AddComponent<GOAdditionalParameters>();
                instance.SetActive(false);
                prefab = instance;
                this.prefabDictionary.Add(name, instance);
            }

            if (prefab != null)
            {
                // The clone is placed and parented directly by Instantiate.
                var instance = UnityEngine.Object.Instantiate(prefab, position, rotation, parent);
                instance.name = prefab.name;
                instance.SetActive(true);

                ExecuteEvents.Execute<IAttributeContainerReference<Character>>(instance, null,
                   (x, y) => x.SetClassInstance(zombieCLone));

                // The component comes from the inactive copy; setting isUsing marks the new
                // instance as taken.
                var additonalParameters = instance.GetComponent<GOAdditionalParameters>();
                additonalParameters.isUsing = true;
                ExecuteEvents.Execute<IElemental>(instance, null, (x, y) => x.SetElement(element));
                ExecuteEvents.Execute<IEvolvable>(instance, null, (x, y) => x.SetTier(tier));
                ExecuteEvents.Execute<IRevive>(instance, null, (x, y) => x.Revive(hpMultiplier));
                ExecuteEvents.Execute<IEquipmentOwner>(instance, null, (x, y) => x.EquipAll());
                // Only pooled types are tracked. No cap is applied here, and Add's cap covers only
                // instances not already listed, so a list can grow past maxZombieInstanceAmount.
                if (zombie.BaseData.useObjectPool)
                {
                    if (!this.zombieInstanceDictionary.ContainsKey(name))
                    {
                        this.zombieInstanceDictionary.Add(name, new List<GameObject>());
                    }

                    this.zombieInstanceDictionary[name].Add(instance);
                }
                return instance;
            }

            #endregion
        }
        // Null means no Zombie data has this name.
        return null;
    }

    public void Clear()
    {
        // Every listed instance is destroyed, including ones in use; the keys stay with empty
        // lists, so later Spawn calls create new instances.
        foreach (var pair in this.zombieInstanceDictionary)
        {
            for (int i = pair.Value.Count - 1; i >= 0; i--)
            {
                GameObject.Destroy(pair.Value[i].gameObject);
            }
            pair.Value.Clear();
        }

        // Destroying the prefab copies means the next spawn of each name loads its prefab from
        // Resources again.
        foreach (var kvp in prefabDictionary)
        {
            GameObject.Destroy(kvp.Value);
        }
        prefabDictionary.Clear();
    }

    /// <summary>
    /// For bonus stage only.
    /// </summary>
    public void CollectAll()
    {
        // Instances not already dead get OnDeath(0, true) and then OnDisappear; null entries and
        // dead instances are skipped, and the lists stay unchanged.
        foreach (var pair in this.zombieInstanceDictionary)
        {
            for (int i = pair.Value.Count - 1; i >= 0; i--)
            {
                var instance = pair.Value[i];
                if (instance != null)
                {
                    var health = instance.GetComponent<IHealth>();
                    if (!health.IsDead)
                    {
                        ExecuteEvents.Execute<IDeath>(instance, null, (x, y) => x.OnDeath(0, true));
                        ExecuteEvents.Execute<IDeath>(instance, null, (x, y) => x.OnDisappear());
                    }
                }
            }
        }
    }
}
