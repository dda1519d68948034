/*
 * Gives a research-upgraded barrel a coin drop on hit and, by a random roll on each enable, an
 * unstable state that forces its death drop and pays gold straight to the player. Awake sets the
 * stable defaults, OnEnable may call setUnstable, and OnDisable resets them. On death it adds one
 * to the barrel research progress.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class Research_BarrelLogic : DropItemLogic, IDeath
{
    private bool unstable;
    private Collider[] colliderInRange;

    private float explosionRatio;
    private CrateAnimLogic cal;

    public static GameObject coinBurstPrefab;

    void Awake()
    {

        // The prefab is static, so the first barrel to wake loads it and later barrels reuse it.
        if (coinBurstPrefab == null)
        {
            coinBurstPrefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_CoinBurst");
        }

        // A coin entry is added to the on-hit drops only when the upgrade value is positive.
        int dropDollar = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_barrel, upgradeType.barrel_gold);
        if (dropDollar > 0)
        {
            DropItemInfo info = new DropItemInfo(DropItemGenre.coin, 100, dropDollar, 0);
            info.prefab = coinBurstPrefab;
            dropItemOnHitList.Add(info);
        }

        cal = GetComponent<CrateAnimLogic> ();

        specifiedDropItemInfo.dropRate = 0f;
        specifiedDropOnDeath = false;
    }

    private void OnEnable()
    {
        // The integer roll is 0 to 99, so an upgrade value of 15 makes rolls 0 to 14 succeed, 15
        // in 100.
        if (UnityEngine.Random.Range(0, 100) < Singleton<ResearchPool>.Instance.getFloat(researchType.prop_barrel, upgradeType.barrel_explosion))
        {
            setUnstable();
        }
    }

    private void OnDisable()
    {
        unstable = false;
        specifiedDropItemInfo.dropRate = 0f;
        specifiedDropOnDeath = false;
    }

    public void setUnstable()
    {
        unstable = true;
        specifiedDropItemInfo.dropRate = 100f;
        specifiedDropOnDeath = true;
    }

    public void spawnGold()
    {
        // The integer overload excludes the upper bound, so gold is 10 to 24.
        int gold = UnityEngine.Random.Range(10, 25);

        if (unstable)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gold, gold));
        }
    }

    public void OnDeath(int deadWay = 0, bool random=true)
    {
        spawnGold();

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_barrel)
            .increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_barrel));
    }

    public void OnDisappear()
    {
    }

}
