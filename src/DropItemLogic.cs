/*
 * Decides and spawns loot from a prop or zombie when a ball hits it or when it dies. DropItemInfo
 * describes one candidate drop. CalculateDropItem walks a list in order and adjusts each rate for
 * hero health, tutorial flags, stage and combo multipliers and the remaining gold or gem caps. It
 * rolls once per entry and spawns only the first success through DropItem. DropItem computes an
 * amount, charges it against the battle's gold or gem cap, spawns the prefab from the pool and
 * tells it the amount. Specified drops skip the rolls.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// One drop candidate. dropRate is compared with a random value from 0 to 1, and dropAmountDiff is
/// a fractional spread around dropAmount.
/// </summary>
[System.Serializable]
public struct DropItemInfo
{
    public DropItemGenre genre;
    public float dropRate;                  //掉落概率
    public int dropAmount;                  //掉落数量
    public float dropAmountDiff;            //掉落数量波动范围
    public GameObject prefab;               //掉落物

    /// <summary>
    /// Leaves prefab null, so one must be assigned before DropItem can spawn anything.
    /// </summary>
    public DropItemInfo(DropItemGenre _genre, float _rate, int _amount, float _diff)
    {
        genre = _genre;
        dropRate = _rate;
        dropAmount = _amount;
        dropAmountDiff = _diff;

        prefab = null;
    }

    /// <summary>
    /// Copies every data field but keeps an existing prefab, taking the source prefab only when
    /// this one is null.
    /// </summary>
    public void CopyFrom( DropItemInfo dropItemInfo)
    {
        genre = dropItemInfo.genre;
        dropRate = dropItemInfo.dropRate;
        dropAmount = dropItemInfo.dropAmount;
        dropAmountDiff = dropItemInfo.dropAmountDiff;
        if (prefab == null)
            prefab = dropItemInfo.prefab;
    }
}
public class DropItemLogic : MonoBehaviour, IDropItem, IBallHit
{
    /// <summary>
    /// Set in Awake from a ZombieLogic component; heart and coin rules differ for zombies.
    /// </summary>
    private bool isZombie;

    private int lastBallHitFrame = 0; 

    /// <summary>
    /// Hearts become possible for zombies only once the current hero's HP is at or below 50.
    /// </summary>
    public const int dropHeartHealthThreshold = 50;
    public const int dropHeartHitThreshold = 10;
    /// <summary>
    /// Static, so the count of low-health heart checks is shared by every DropItemLogic.
    /// </summary>
    public static int dropHeartHitCount = 0;


    public bool dropItemOnHit = true;//球碰撞导致的掉落
    public Vector3 spawnItemPositionOffset = new Vector3(0f, 0.5f, 0f); //掉落物生成的坐标偏移
    public bool userHeroEnergyDropRate = true;      //掉落小能量

    public List<DropItemInfo> dropItemOnHitList; //碰撞掉落列表
    public List<DropItemInfo> dropItemOnDeathList;//死亡掉落物列表

    public DropItemInfo specifiedDropItemInfo;

    public bool specifiedDropOnHit;         //球撞击会掉落指定的掉落物
    public bool specifiedDropOnDeath;       //死亡时指定掉落

    private DropItemEventType curDropItemEventType;      //当前掉落方式

    void Awake()
    {
        isZombie = GetComponent<ZombieLogic>() != null;
    }
    /// <summary>
    /// 计算掉落物, 计算大黄金和大绿宝石的掉落数量是否超过游戏限定上限
    /// </summary>
    /// <returns></returns>
    protected virtual GameObject CalculateDropItem(List<DropItemInfo> dropItemInfos, bool limitedByMaxDroppableAmount)
    {
        GameObject dropItem = null;
        Player m_player = Singleton<GlobalGameController>.Instance.CurrentPlayer;

        // Entries are tried in list order and the loop stops at the first successful roll, so at
        // most one item drops per call and earlier entries take priority.
        for (int i = 0; i < dropItemInfos.Count; i++)
        {

            float dropRate = dropItemInfos[i].dropRate;
            float finalParameter = 1;
            
            // Entries with a zero or negative rate are skipped without a roll.
            if (dropItemInfos[i].dropRate > 0)
            {
                if (dropItemInfos[i].genre == DropItemGenre.hp)
                {
                    // For zombies the authored heart rate is discarded and becomes 0 or 1 from the
                    // checks below; non-zombies keep their rate.
                    if (isZombie)
                    {
                        dropRate = 0;
                        IHealth playerHp = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHeroHealth;
                        if ( playerHp.CurrentHP <= dropHeartHealthThreshold )
                        {
                            // The first time health is low, a one-off save flag is set and a heart
                            // is guaranteed on levels with an id below 8. After that, each
                            // low-health check counts, and a heart drops when the count reaches 10
                            // times max(Level/5, 1); a level 10 hero needs 20 checks.
                            if ( Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.cheatHpDrop == false )
                            {
                                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.cheatHpDrop = true;

                                if ( Singleton<GlobalGameController>.Instance.currentLevelPointData.id < 8 )
                                {
                                    dropRate = 1;
                                }
                            }
                            else
                            {
                                dropHeartHitCount ++ ;
                                if ( dropHeartHitCount >= dropHeartHitThreshold * Mathf.Max( Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Level/5, 1 ) )
                                {
                                    dropHeartHitCount = 0;
                                    dropRate = 1;
                                }
                            }

                        }
                    }

                }
                else if (dropItemInfos[i].genre == DropItemGenre.energy)
                {
                    // Energy never drops before its tutorial flag is set. After that the stage
                    // multiplier applies, and when current plus potential energy is under the
                    // battle's threshold the factor is forced to 10.
                    if ( Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy == false)
                    {
                        finalParameter = 0;
                    }
                    else
                    {
                        finalParameter *= SingleInstance<BattleController>.Instance.CurrentStage.energyDropRateMultiplier;
                        if ( m_player.CurrentEnergy + m_player.PotentialEnergy < SingleInstance<BattleController>.Instance.additionalEnergyDropThreshold)
                            finalParameter = 10;
                    }

                } 
                else if (dropItemInfos[i].genre == DropItemGenre.coin)
                {
                    // Gold scales with the combo multiplier and is zeroed when capped drops are
                    // requested and the gold allowance is used up.
                    finalParameter *= SingleInstance<BattleController>.Instance.comboManager.GoldRateMultiplier;
                    if (limitedByMaxDroppableAmount && SingleInstance<BattleController>.Instance.MaxDroppableAmount_gold <= 0)
                    {
                        finalParameter = 0;
                    }
                }
                else if (dropItemInfos[i].genre == DropItemGenre.diamond)
                {                    
                    if (limitedByMaxDroppableAmount && SingleInstance<BattleController>.Instance.MaxDroppableAmount_gem <= 0)
                    {
                        finalParameter = 0;
                    }
                }

                // The final chance also includes the global drop-rate factor. For example, a 0.2
                // coin rate with combo 1.5 and global 1 gives 0.3, so a roll of 0.25 drops and a
                // roll of 0.35 does not.
                dropRate *= finalParameter * SingleInstance<BattleController>.Instance.dropRateMultiplier;

                float rate = Random.Range(0f, 1f);
                if (rate <= dropRate)
                {
                    dropItem = DropItem(dropItemInfos[i]);
                    break;
                }               
            }
        }
        return dropItem;
    }

    /// <summary>
    /// Takes an info directly, so specified drops skip the rate rolls but still go through the
    /// amount and prefab checks.
    /// </summary>
    public GameObject DropItem(DropItemInfo dropItemInfo)
    {
        GameObject dropItem;
        float dropAmountMutiplier = 1f;
        int dropAmountLevelModifier = 0;

        if (dropItemInfo.genre == DropItemGenre.energy)
        {
            // Energy is refused before its tutorial flag is set or when the stage's energy
            // multiplier is zero or below. Under the threshold, a flat amount is added after
            // scaling.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy == false || SingleInstance<BattleController>.Instance.CurrentStage.energyDropRateMultiplier <=0 )
            {
                return null;
            }
            dropAmountMutiplier = SingleInstance<BattleController>.Instance.energyDropMultiplier;
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy < SingleInstance<BattleController>.Instance.additionalEnergyDropThreshold)
            {
                dropAmountLevelModifier = SingleInstance<BattleController>.Instance.additionalEnergyDropAmountModifier;
            }
        }
        else if (dropItemInfo.genre == DropItemGenre.hp)
        {
            if (isZombie && SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
                dropAmountMutiplier = Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.survivalModeHpDropRateMultiplier;
        }
        else if (dropItemInfo.genre == DropItemGenre.coin)
        {
            if (isZombie)
            {
                if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
                    dropAmountMutiplier = Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.survivalModeDroppableCoinAmountMultiplier;

            }
        }

        dropAmountMutiplier *= SingleInstance<BattleController>.Instance.dropAmountMultiplier;

        float dropAmountDiff = dropItemInfo.dropAmountDiff;
        // Amount spread: base 10 with a diff of 0.2 gives min 8 and max 13. Integer Random.Range
        // excludes the max, so 8 to 12 is picked before the multiplier and modifier, and the
        // result is truncated toward zero.
        int dropAmundDiffMin = Mathf.RoundToInt(dropItemInfo.dropAmount * (1 - dropAmountDiff));
        int dropAmundDiffMax = Mathf.RoundToInt(dropItemInfo.dropAmount * (1 + dropAmountDiff)) + 1;
        
        int dropAmount = (int)(Random.Range(dropAmundDiffMin, dropAmundDiffMax) * dropAmountMutiplier + dropAmountLevelModifier);

        // A zero or negative amount or a missing prefab drops nothing and leaves the caps
        // untouched.
        if (dropAmount <= 0 || dropItemInfo.prefab == null)
            return null;

        // Caps are charged before spawning, for capped and uncapped calls alike. They can go below
        // zero, which then zeroes any later capped gold or gem rolls.
        if (dropItemInfo.genre == DropItemGenre.coin)
            SingleInstance<BattleController>.Instance.MaxDroppableAmount_gold -= dropAmount;
        else if (dropItemInfo.genre == DropItemGenre.diamond)
            SingleInstance<BattleController>.Instance.MaxDroppableAmount_gem -= dropAmount;

        // Spawns at this object's physical top plus the offset, keeping the prefab's own rotation.
        Vector3 spawnPos = ObjectPhysicScale.GetGameObjectPhysicTop(gameObject);
        spawnPos += spawnItemPositionOffset;
        dropItem = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(dropItemInfo.prefab, spawnPos, dropItemInfo.prefab.transform.rotation);

        if (dropItem != null)
        {
            // The spawned object learns its amount through IDroppable.
            ExecuteEvents.Execute<IDroppable>(dropItem, null, (x, y) => {
                x.OnDrop(dropAmount);
            });
        }
        return dropItem;
    }

    /// <summary>
    /// 设置掉落物
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="dropItemInfo"></param>
    public void SetDropItemInfo(DropItemEventType eventType, DropItemInfo dropItemInfo)
    {
        // Replaces every entry of the same genre in the chosen list; a genre that is not already
        // present is not added.
        if (eventType == DropItemEventType.onHit)//碰撞
        {
            for (int i = 0; i < dropItemOnHitList.Count; i++)
            {
                DropItemInfo existingInfo = dropItemOnHitList[i];
                if (existingInfo.genre == dropItemInfo.genre)
                {
                    dropItemOnHitList[i] = dropItemInfo;
                }
            }
        }
        else  //死亡掉落
        {
            for (int i = 0; i < dropItemOnDeathList.Count; i++)
            {
                if (dropItemOnDeathList[i].genre == dropItemInfo.genre)
                {
                    dropItemOnDeathList[i] = dropItemInfo;
                }
            }
        }
    }

    /// <summary>
    /// 死亡时掉落物品
    /// </summary>
    public GameObject DropItemOnDeath()
    {
        curDropItemEventType = DropItemEventType.onDeath;

        // Death drops roll without the gold and gem caps, while hit drops respect them.
        if (specifiedDropOnDeath)
        {
            return DropItem(specifiedDropItemInfo);
        }
        else
        {
            return CalculateDropItem(dropItemOnDeathList, false);
        }
    }

    /// <summary>
    /// 碰撞时掉落物品
    /// </summary>
    public GameObject DropItemOnHit()
    {
        curDropItemEventType = DropItemEventType.onHit;

        if (specifiedDropOnHit)
        {
            return DropItem(specifiedDropItemInfo);
        }
        else
        {
            return CalculateDropItem(dropItemOnHitList, true);
        }
    }

    #region 碰撞
    public void OnBallHit(Collider ball, Vector3 position)
    {
        //如果采用碰撞掉落
        if (!dropItemOnHit)
            return;

        // Hits within two frames of the last accepted one are ignored, so a ball touching for
        // several frames makes one drop attempt. The frame stamp is updated even when the collider
        // is not the player's ball.
        if (Time.frameCount - lastBallHitFrame <= 2)//防止在一帧内碰撞多次产生多个掉落
            return;
        else
            lastBallHitFrame = Time.frameCount;

        //球碰撞掉落物
        if (ball.gameObject.CompareTag(GlobalSettings.tag_player))
        {
            DropItemOnHit();
        }
    }
    #endregion
}
