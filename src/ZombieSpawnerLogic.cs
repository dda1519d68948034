using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the spawners that release zombies from a list of sequences, one list per difficulty.
/// Zombies appear at the slots under spawnZombieSlotsGroup in turn, intervalMin to intervalMax
/// seconds apart, spawnSpeed at a time, while fewer than maxAlivedZombieAmountLimit are alive. In
/// endless mode the sequence starts over once done. The spawned zombies go after specifiedTarget,
/// or the ship when there is none.
/// </summary>
public abstract class ZombieSpawnerLogic : MonoBehaviour, IZombieSpawner, IElemental, IActive
{
    public List<SpawnZombieSequence> spawnZombieSequenceList = new List<SpawnZombieSequence>();

    [Header("Spawning")]
    public float delaySpawnTime;
    public float intervalMin = 3f;
    public float intervalMax = 5f;
    [Tooltip("If not negative, both intervals on elite or harder")]
    public float overrideEliteInterval = -1f;
    public int spawnSpeed = 1;
    public int maxAlivedZombieAmountLimit = 10;
    public bool endlessMode;

    [Header("Element")]
    public ElementType elementType = ElementType.None;
    public bool randomElement;
    public bool randomSpawnElement;

    [Header("Place")]
    public Transform spawnZombieSlotsGroup;
    public GameObject exitPath;
    public GameObject specifiedTarget;

    protected List<Transform> spawnZombieSlots = new List<Transform>();
    protected int currentSpawnZombieSlotID;
    protected int prefabAmountSum;
    protected bool isActivated;

    ZombieWave zombieWave;

    public Action<IZombieSpawner> delegateOnAllZombieSpawned { get; set; }

    public Action<IZombieSpawner, GameObject> delegateOnZombieSpawned { get; set; }

    public ZombieWave GetZombieWave
    {
        get
        {
            if (zombieWave == null)
            {
                zombieWave = GetComponent<ZombieWave>();
            }
            return zombieWave;
        }
    }

    protected virtual void Awake()
    {
        SetSlotGroup(spawnZombieSlotsGroup);
    }

    /// <summary>
    /// Zombies appear at the children of group; with no group or no children, at this spawner.
    /// </summary>
    public void SetSlotGroup(Transform group)
    {
        spawnZombieSlots = new List<Transform>();
        if (group != null)
        {
            foreach (Transform slot in group)
            {
                spawnZombieSlots.Add(slot);
            }
        }
        if (spawnZombieSlots.Count == 0)
        {
            spawnZombieSlots.Add(transform);
        }
        currentSpawnZombieSlotID = 0;
    }

    protected int GetNextAvailableSpawnSlot(int slotID)
    {
        return spawnZombieSlots.Count > 0 ? (slotID + 1) % spawnZombieSlots.Count : 0;
    }

    /// <summary>
    /// The first sequence for the difficulty; elite and solo take each other's when they have none.
    /// </summary>
    public SpawnZombieSequence GetFirstZombieSequence(LevelDifficulty difficulty)
    {
        SpawnZombieSequence sequence = spawnZombieSequenceList.Find(x => x.difficulty == difficulty);
        if (sequence == null && (difficulty == LevelDifficulty.elite || difficulty == LevelDifficulty.solo))
        {
            sequence = spawnZombieSequenceList.Find(x => x.difficulty == LevelDifficulty.elite || x.difficulty == LevelDifficulty.solo);
        }
        return sequence;
    }

    /// <summary>
    /// Waits delay seconds, then spawns the sequence as one wave.
    /// </summary>
    protected IEnumerator DelaySpawnCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (GetZombieWave != null)
        {
            GetZombieWave.AddWave();
        }
        yield return StartCoroutine(SpawnZombieCoroutine());
        if (GetZombieWave != null)
        {
            GetZombieWave.CompleteWave();
        }
        if (delegateOnAllZombieSpawned != null)
        {
            delegateOnAllZombieSpawned(this);
        }
    }

    protected abstract IEnumerator SpawnZombieCoroutine();

    public abstract void Spawn(ref SpawnZombieSequenceData data);

    #region IZombieSpawner

    public void ActivateZombie(AbstractCharacterLogic zombie)
    {
        if (zombie == null)
        {
            return;
        }
        ExecuteEvents.Execute<IActive>(zombie.gameObject, null, (x, y) => x.SetActive(true));
        GameObject target = specifiedTarget != null ? specifiedTarget : SingleInstance<BattleController>.Instance.ShipStim;
        ExecuteEvents.Execute<IAttackable>(zombie.gameObject, null, (x, y) => x.SetAttackTarget(target));
    }

    public void Stop()
    {
        StopAllCoroutines();
        if (GetZombieWave != null)
        {
            GetZombieWave.CompleteWave();
        }
        if (delegateOnAllZombieSpawned != null)
        {
            delegateOnAllZombieSpawned(this);
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    #endregion

    #region IActive

    public virtual void SetActive(bool active)
    {
        isActivated = active;
    }

    public bool IsActivated
    {
        get { return isActivated; }
    }

    #endregion

    #region IElemental

    public ElementType GetElement()
    {
        return elementType;
    }

    public void SetElement(ElementType element)
    {
        elementType = element;
    }

    #endregion
}
