/*
 * Makes research-upgraded crates that may turn unstable on enable, shake at random intervals while
 * unstable, and deal splinter damage to nearby zombies when they die. Awake adds an optional coin
 * drop and clears the forced drop, while OnEnable rolls for instability and OnDisable stops the
 * shaking and resets the state. OnDeath calls dealDamage and then adds one to the crate research
 * progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class Research_CrateLogic : DropItemLogic, IDeath
{
    public LayerMask damagableLayer;
    public float radius;

    private bool unstable;
    private Collider[] colliderInRange;

    private float explosionRatio;
    private CrateAnimLogic cal;

    public static GameObject coinBurstPrefab;

    void Awake()
    {

        if (coinBurstPrefab == null)
        {
            coinBurstPrefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_CoinBurst");
        }

        int dropDollar = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_crate, upgradeType.crate_drop);
        if (dropDollar > 0)
        {
            DropItemInfo info = new DropItemInfo(DropItemGenre.coin, 100, dropDollar, 0);
            info.prefab = coinBurstPrefab;
            dropItemOnHitList.Add(info);
        }

        cal = GetComponent<CrateAnimLogic>();

        specifiedDropItemInfo.dropRate = 0f;
        specifiedDropOnDeath = false;
    }

    private void OnEnable()
    {
        // There is a fixed 10 in 100 chance, and the crate becomes unstable only if the splinter
        // upgrade ratio is also above zero.
        if (UnityEngine.Random.Range(0, 100) < 10)
        {
            explosionRatio = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_crate, upgradeType.crate_splinters);
            if (explosionRatio >0)
            {

                setUnstable();
            }
        }
    }

    private void OnDisable()
    {
        // Stops the endless shaker loop, which would otherwise run again alongside a new one after
        // re-enabling.
        StopAllCoroutines();

        unstable = false;
        specifiedDropItemInfo.dropRate = 0f;
        specifiedDropOnDeath = false;
    }

    public void setUnstable()
    {
        // The buffer is created only here, and dealDamage reads it only when unstable is set, so
        // the two stay paired.
        colliderInRange = new Collider[25];
        unstable = true;
        specifiedDropItemInfo.dropRate = 100;
        specifiedDropOnDeath = true;

        StartCoroutine(shaker());
    }

    public IEnumerator shaker()
    {
        // Each pause lasts a random 0.75 to 1.5 seconds, counted down frame by frame.
        float counter = UnityEngine.Random.Range(0.75f, 1.5f);
        while (true)
        {
            if (counter <= 0)
            {
                if (cal != null)
                {
                    cal.Shake();
                }
                counter = UnityEngine.Random.Range(0.75f, 1.5f);
            }
            counter -= Time.deltaTime;
            yield return null;
        }
    }

    public void dealDamage()
    {
        if (unstable)
        {
            // The non-alloc query fills at most 25 entries, so colliders beyond that are not
            // damaged.
            int targetAmount = Physics.OverlapSphereNonAlloc(transform.position, radius, colliderInRange, damagableLayer);
            for (int i = 0; i < targetAmount; i++)
            {
                Collider currentCollider = colliderInRange[i];
                if (currentCollider.gameObject.CompareTag(GlobalSettings.tag_zombie))
                {
                    float damage = 0;
                    if (currentCollider.GetComponent<IHealth>() != null)
                    {
                        // The ratio is a percent of the target's max HP, so max HP 200 with a
                        // ratio of 15 gives 30, and the result is rounded up.
                        damage = currentCollider.GetComponent<IHealth>().MaxHP * explosionRatio / 100.0f;
                    }

                    CalculatedDamageData damageData = new CalculatedDamageData(Mathf.CeilToInt(damage), Relation.none, false);
                    ExecuteEvents.Execute<IOnAppyDamage>(
                        currentCollider.gameObject,
                        null,
                        (x, y) => { x.OnApplyDamage(damageData, true); });
                }
            }
        }
    }

    public void OnDeath(int deadWay = 0, bool random=true)
    {
        dealDamage();

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_crate)
            .increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_crate));
    }

    public void OnDisappear()
    {
    }

}
