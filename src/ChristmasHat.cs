/*
 * Breakable hat that shows one random child model when enabled. Its OnDeath, invoked when the
 * zombie wearing it dies, spawns the matching break effect from the pool, hides the model, and
 * pools the hat once the effect is gone. Before dropping an item, it rewrites its drop list from
 * the ChristmasController's multiplier and budget and from how long the hat has been alive. It
 * then charges dropped gems to the budget and restores the list from a snapshot shared by all
 * hats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(DropItemLogic))]
public class ChristmasHat : MonoBehaviour, IDeath
{
    public GameObject fx_broken_reindeer;

    public GameObject fx_broken_santa;

    GameObject fx_broken_currentPrefab;

    ChristmasController christmasController;

    DropItemLogic dropItemLogic;
    
    /// <summary>
    /// This field is static, so the first hat to enable snapshots the drop list, and every later
    /// hat restores from that same snapshot.
    /// </summary>
    static List<DropItemInfo> dropItemLogicList_backup;

    float enableTime;

    public float reward_value_min = 0.10f;
    public float reward_value_max = 1.00f;
    public float reward_valueProtectedTime = 3.0f;
    public float reward_valueDecayOnTime = 0.10f;
    public float reward_minValueToDropSpecialLoot = 0.50f;

    void Awake()
    {
        dropItemLogic = GetComponent<DropItemLogic>();
    }

    void OnEnable()
    {
        enableTime = Time.time;

        try
        {
            christmasController = BattleController.Instance.GetComponent<ChristmasController>();
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogErrorFormat("Failed to set the reference to christmas controller.");
            }
        }

        int childCount = transform.childCount;
        // Integer Random.Range excludes the upper bound, so exactly one child from 0 to
        // childCount-1 is shown. Index 0 selects the reindeer break effect, and any other index
        // selects the santa one.
        int result = UnityEngine.Random.Range(0, childCount);

        for (int i = 0; i < childCount; i++)
        {
            if (i == result)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        if (result == 0)
        {
            fx_broken_currentPrefab = fx_broken_reindeer;
        } else
        {
            fx_broken_currentPrefab = fx_broken_santa;
        }


        // This is to back up the drop item info, since we need to dynamically change out drop rate and amount.
        if (dropItemLogicList_backup == null || dropItemLogicList_backup.Count <= 0)
        {
            dropItemLogicList_backup = new List<DropItemInfo>(4);

            dropItemLogicList_backup.AddRange(dropItemLogic.dropItemOnDeathList);
        }
            
    }

    void PlayDeathAnimation()
    {
        Vector3 pos = transform.position;

        GameObject fx_broken_instance = BattleController.Instance.gameObjectPool.Spawn(fx_broken_currentPrefab, pos, fx_broken_currentPrefab.transform.rotation);

        fx_broken_instance.transform.localScale = transform.lossyScale;

        int childCount = transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        StartCoroutine(DelayDisappear(fx_broken_instance));
    }

    /// <summary>
    /// Adjust drop item info.
    /// </summary>
    void AdjustDropItemInfo()
    {
        // Lerp clamps its factor to 0..1, so for the first 3 s the multiplier stays 1.0. After
        // that it drops 0.09 per second until it reaches 0.1 at 13 s; at 6 s the factor is 0.3,
        // giving 0.73.
        float lootMultiplier = Mathf.Lerp(reward_value_max, reward_value_min, (Time.time - enableTime -reward_valueProtectedTime) * reward_valueDecayOnTime);

        bool canDropLoot = christmasController.gem_loot_remainingAmount > 0;
        // With the 0.5 threshold, special loot stays possible until about 8.6 s after enable, when
        // the multiplier falls below 0.5.
        bool canDropLootSpecial = lootMultiplier >= reward_minValueToDropSpecialLoot;

        float id_lootMultiplier = christmasController.lootMultiplier;
        for (int i = dropItemLogic.dropItemOnDeathList.Count - 1; i >= 0; i--)
        {
            var item = dropItemLogic.dropItemOnDeathList[i];

            // Non-coin entries are zeroed once the hat is too old. Diamonds are also zeroed once
            // the controller's gem budget is spent.
            if (!(item.genre == DropItemGenre.coin) && !canDropLootSpecial)
            {
                item.dropRate = 0.0f;
            }

            if (item.genre == DropItemGenre.diamond && !canDropLoot)
            {
                item.dropRate = 0.0f;
            }

            if (item.genre == DropItemGenre.coin)
            {
                // Coins scale by both the level multiplier and the age multiplier, never below 1.
                // For example, 10 coins at 1.75 and 0.73 gives 12.775, which rounds to 13.
                item.dropAmount = Mathf.Max(1, Mathf.RoundToInt(item.dropAmount * id_lootMultiplier * lootMultiplier));
            } else if (item.genre == DropItemGenre.hp || item.genre == DropItemGenre.energy)
            {
                item.dropAmount = Mathf.Max(1, Mathf.RoundToInt(item.dropAmount * lootMultiplier));
            }



            // The adjusted entry is written back so that the drop call in OnDeath reads the
            // changed rate and amount.
            dropItemLogic.dropItemOnDeathList[i] = item;

        }
    }

    IEnumerator DelayDisappear(GameObject fx_broken)
    {
        // Waits until the pooled break effect is destroyed or deactivated before returning the hat
        // to the pool.
        yield return new WaitUntil(() => fx_broken == null || (! fx_broken.activeSelf));

        OnDisappear();
    }


    public void OnDeath(int deadWay, bool random)
    {
        PlayDeathAnimation();

        AdjustDropItemInfo();

        GameObject item = dropItemLogic.DropItemOnDeath();

        if (item != null)
        {
            var collectiveItem = item.GetComponent<CollectiveItemSpring>();

            if (collectiveItem != null)
            {
                if (collectiveItem.rewardType == ItemType.gems)
                {
                    // Gems actually dropped are subtracted from the shared budget, which can zero
                    // the diamond rate for later hats.
                    christmasController.gem_loot_remainingAmount -= collectiveItem.currentAmount;
                }
            }
        }

        // This is to revert the changes above
        dropItemLogic.dropItemOnDeathList.Clear();
        // Restores the list from the static snapshot so that the next death starts from the
        // unadjusted rates and amounts.
        for (int i = 0; i < dropItemLogicList_backup.Count; i++)
        {
            dropItemLogic.dropItemOnDeathList.Add(dropItemLogicList_backup[i]);
        }
    }

    public void OnDisappear()
    {
        try
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(this.gameObject);
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW))
            {
                Debug.LogErrorFormat("Failed to add this object to the pool.");
            }
        }
    }
}
