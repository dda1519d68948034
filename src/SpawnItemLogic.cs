/*
 * Rolls for a loot drop when the owning object dies and instantiates the chosen prefab at this
 * object's position plus an offset. In one mode the specified item gets a single roll; in the
 * other the items array is walked with a fresh roll per entry, and the first hit wins. A spawned
 * CollectiveItem gets its amount scaled by the battle loot multiplier and may be collected at
 * once. Energy pickups are destroyed while the tutorial energy flag is off, and any other spawn is
 * activated through IActive and reported through OnItemActivated.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SpawnItemLogic : MonoBehaviour, IDeath
{
    public bool spawnRandomly = true;
    public bool collectSpawnedItemInstantly = true;
    public Vector3 spawnOffset;
    public bool doOverrideSpawnHeight;
    public float overrideSpawnHeight;
    public SpawnedItem specifiedItem;
    public SpawnedItem[] items;
    private GameObject spawnedItemInstance;
    private GameObject targetPrefab;
    private float spawnRatio;
    public System.Action<SpawnItemLogic, GameObject> OnItemActivated;
    private float maxRatio = 1;

    private void Start()
    {
        if (spawnRandomly)
        {
            float totalRatio = 0;
            for (int i = 0; i < items.Length; i++)
            {
                totalRatio += items[i].ratio;
            }
            // maxRatio is the sum of the item ratios, but never below 1: for example, 0.3 + 0.4
            // still gives 1.
            maxRatio = totalRatio >= 1 ? totalRatio : 1;
        }
    }

    public void SpawnItem()
    {
        SpawnedItem _spawnedItem = new SpawnedItem();
        targetPrefab = null;
        if (spawnRandomly == false)
        {
            float randomRatio = UnityEngine.Random.Range(0, 1.0f);
            // With a ratio of 0.3 the item spawns on about 30% of rolls, and a ratio of 1 or more
            // always spawns it.
            if (randomRatio <= specifiedItem.ratio)
            {
                targetPrefab = specifiedItem.prefab;
                _spawnedItem = specifiedItem;
            }
        }
        else
        {
            for (int i = 0; i < items.Length; i++)
            {
                // Each entry rolls independently, so earlier entries take precedence. With ratios
                // of 0.5 and 0.5, the first item drops 50% of the time, the second 25%, and
                // nothing 25%.
                float randomRatio = UnityEngine.Random.Range(0, 1.0f);
                float ratio = items[i].ratio;
                if (randomRatio < ratio)
                {
                    targetPrefab = items[i].prefab;
                    _spawnedItem = items[i];
                    break;
                }
            }
        }
        // targetPrefab is cleared at the start of each call, so a failed roll spawns nothing.
        if (targetPrefab != null)
        {
            Vector3 spawnPos = transform.position + spawnOffset;
            if (doOverrideSpawnHeight)
            {
                spawnPos.y = overrideSpawnHeight;
            }
            spawnedItemInstance = Instantiate(targetPrefab, spawnPos, targetPrefab.transform.rotation);
            if (spawnedItemInstance == null)
            {
                return;
            }

            var collectiveItem = spawnedItemInstance.GetComponent<CollectiveItem>();
            if (collectiveItem != null)
            {
                collectiveItem.fixAmount = true;
                // The amount is scaled and rounded, with a floor of 1. A base of 3 with multiplier
                // 1.2 gives 3.6, which rounds to 4; a result of 0.2 rounds to 0 and is lifted to
                // 1.
                collectiveItem.amount = Mathf.Max(Mathf.RoundToInt(_spawnedItem.amount * BattleController.Instance.DroppableLootAmountMultiplier), 1);
                if (collectSpawnedItemInstantly)
                {
                    collectiveItem.OnDrop();
                }
            }
            // This check runs after OnDrop may already have been called on the same instance.
            if (spawnedItemInstance.GetComponent<CollectiveEnergy>() != null && GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.energy == false)
            {
                GameObject.Destroy(spawnedItemInstance);
                return;
            }
            // ExecuteEvents calls SetActive(true) on each component of the instance that
            // implements IActive.
            ExecuteEvents.Execute<IActive>(spawnedItemInstance, null, (x, y) =>
            {
                x.SetActive(true);
            });

            if (OnItemActivated != null)
            {
                OnItemActivated.Invoke(this, spawnedItemInstance);
            }
        }
    }

    public void OnDeath(int _deadWay = 0, bool random = true)
    {
        // The death arguments are ignored; every death triggers one spawn roll.
        SpawnItem();
    }

    public void OnDisappear()
    {
    }
}
