/*
 * Parent of four cloud variants, and OnEnable shows the one chosen by startingCloudType. The child
 * CloudLogic scripts call back into it to swap variants and to report expiry. A swap fades the
 * current clouds out through disableAllClouds while the new variant starts with a fresh lifetime.
 * When the last active child expires, the handler raises onCloudExpired and destroys itself. A
 * fire stimulus on a poison cloud calls playExplosion, which runs a repeating tick that damages,
 * pushes, knocks down and applies an effect to everything in a sphere.
 */
using UnityEngine;

public class CloudHandlerLogic : MonoBehaviour
{
    public delegate void OnCloudExpires(GameObject cloud);
    public static event OnCloudExpires onCloudExpired;

    public ParticleSystem explosionFX;

    public cloudType startingCloudType;
    public GameObject normalCloud;
    public GameObject blindCloud;
    public GameObject poisonCloud;
    public GameObject staticCloud;

    public BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;
    public CalculatedDamageData defaultDamageData;

    [Header("Explosion Data")]
    public ElementType elementType = ElementType.Fire;
    public float physicalScaling;
    public float elementScaling = 0.5f;
    public float ticksPerSecond = 1;
    public float duration = 5;
    public LayerMask damagableLayer;
    public float radius;

    private float counter;
    /// <summary>
    /// Fixed buffer for OverlapSphereNonAlloc; colliders beyond the first 50 in range are not hit
    /// on that tick.
    /// </summary>
    private Collider[] colliderInRange = new Collider[50];

    [Header("Special Effects")]
    public bool appliesForce;
    public float forceStrength = 5000;
    public bool knocksZombieDown;
    public float knockdownDuration;

    [Header("Screen Shake")]
    public bool appliesShake;
    public float shakeDuration;

    public enum cloudType
    {
        normal,
        blind,
        poison,
        shock
    }

    private float bonusDamagePercent = 0;

    // Use this for initialization
    public void Awake()
    {
        if (Singleton<ResearchPool>.Instance != null && Singleton<ResearchPool>.Instance.getData(researchType.prop_poisoncloud).isAvailable)//当毒雾解锁的时候
        {
            // The research value is doubled and made a fraction, so a value of 10 gives 0.2 and
            // explosion damage times 1.2.
            bonusDamagePercent = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_poisoncloud, upgradeType.poisoncloud_durationdamage) * 2 / 100f;
        }


    }
    public void OnEnable()
    {
        // Every variant is hidden first so that only the one matching startingCloudType is shown
        // when the handler is enabled.
        normalCloud.SetActive(false);
        blindCloud.SetActive(false);
        poisonCloud.SetActive(false);
        staticCloud.SetActive(false);

        if (startingCloudType == cloudType.normal)
            normalCloud.SetActive(true);

        if (startingCloudType == cloudType.blind)
            blindCloud.SetActive(true);

        if (startingCloudType == cloudType.poison)
            poisonCloud.SetActive(true);

        if (startingCloudType == cloudType.shock)
            staticCloud.SetActive(true);

        defaultDamageData.source = this.gameObject;
        this.transform.position = new Vector3(transform.position.x, 0, transform.position.z);

    }

    public void currentCloudLifetimeExpired()
    {
        // The calling cloud is still active when it calls here, because CloudLogic.Update
        // deactivates it only afterwards, so a count of one means the caller is the last cloud
        // left; while another variant is still fading, the handler stays alive.
        int currentCloudsActive = 0;
        foreach (CloudLogic currentclouds in base.GetComponentsInChildren<CloudLogic>())
        {
            if (currentclouds.gameObject.activeSelf)
                currentCloudsActive++;
        }
        if (currentCloudsActive <= 1)
        {
            if (onCloudExpired != null)
                onCloudExpired(this.gameObject);

            Object.Destroy(this.gameObject);
        }
    }
    public void disableAllClouds()
    {
        // Clouds are not switched off directly: lifetime and deathTime of 3 put each active cloud
        // straight into its shrink phase, so it fades over three seconds and then expires through
        // Update.
        foreach (CloudLogic cloudlogicdata in base.GetComponentsInChildren<CloudLogic>())
        {
            cloudlogicdata.lifetime = 3;
            cloudlogicdata.deathTime = 3f;
        }
    }

    public void setLifetime(float lifetime)
    {
        // Written to every variant, active or not; since CloudLogic.OnEnable copies a positive
        // lifetime into startLifetime, a value set before a variant is enabled also becomes what
        // resetLifetime restores.
        normalCloud.GetComponent<CloudLogic_Normal>().lifetime = lifetime;
        blindCloud.GetComponent<CloudLogic_Blind>().lifetime = lifetime;
        poisonCloud.GetComponent<CloudLogic_Poison>().lifetime = lifetime;
        staticCloud.GetComponent<CloudLogic_Static>().lifetime = lifetime;
    }

    public void changeCloudIntoNormal()
    {
        // Fading must come before activation, otherwise the new variant would also get the
        // three-second lifetime; resetLifetime then restores the full lifetime even when the
        // target variant was already active and had just been cut to three seconds.
        disableAllClouds();
        normalCloud.SetActive(true);
        normalCloud.GetComponent<CloudLogic_Normal>().resetLifetime();
    }
    public void changeCloudIntoBlind()
    {
        disableAllClouds();
        blindCloud.SetActive(true);
        blindCloud.GetComponent<CloudLogic_Blind>().resetLifetime();
    }

    public void changeCloudIntoPoison()
    {
        disableAllClouds();
        poisonCloud.SetActive(true);
        poisonCloud.GetComponent<CloudLogic_Poison>().resetLifetime();
    }

    public void changeCloudIntoStatic()
    {
        disableAllClouds();
        staticCloud.SetActive(true);
        staticCloud.GetComponent<CloudLogic_Static>().resetLifetime();
    }

    public void playExplosion()
    {
        if (explosionFX != null)
        {
            explosionFX.Clear();
            explosionFX.Play();
        }

        // Number of ticks to run, e.g. duration 5 and ticksPerSecond 1 give 5 ticks, the first
        // 0.25 s after the explosion and then one per second; computed before the guard below, so
        // a ticksPerSecond of zero or less leaves counter at or below zero and the first tick ends
        // the repetition.
        counter = duration * ticksPerSecond;
        if (ticksPerSecond <= 0)
            ticksPerSecond = 1;
        InvokeRepeating("tick", .25f, 1f / ticksPerSecond);

        if (appliesShake)
            SingleInstance<PinballUtility>.Instance.CameraShake(shakeDuration, 0.5f, 30.0f);
    }

    private void tick()
    {
        int amount = Physics.OverlapSphereNonAlloc(transform.position, radius, colliderInRange, damagableLayer);
        for (int i = 0; i < amount; i++)
        {
            Collider col = colliderInRange[i];

            if (appliesForce)
            {
                // Pushes each collider outward from the cloud centre with an impulse; the collider
                // must carry a Rigidbody.
                Vector3 pos = col.transform.position - transform.position;
                pos.Normalize();
                col.GetComponent<Rigidbody>().AddForce(pos * forceStrength, ForceMode.Impulse);
            }
            if (knocksZombieDown)
            {
                col.gameObject.ExecuteEvents<IFaintable>(x => x.FallDown(knockdownDuration));
            }
            if (col.gameObject.CanHandleEvents<IEffectable>() && additionalEffect != BattleEffectName.none)
            {
                var effect = Singleton<BattleEffectPool>.Instance.Get(
                additionalEffect, //从属性里面获取毒效果
                effectParam, // 是毒效果的BasicParam
                Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero //当前玩家的英雄
                );

                if (effect != null)
                {
                    col.gameObject.ExecuteEvents<IEffectable>(e => e.Add(effect));
                }
               
            }

            CalculatedDamageData tempDamageData = new CalculatedDamageData(defaultDamageData.damage, Relation.none, false);
            // Damage is (base + physicalScaling × hero damage + elementScaling × hero element
            // damage) × (1 + bonus), truncated to int; e.g. base 10, physical scaling 0, element
            // scaling 0.5, element damage 40 and bonus 0.2 give (10 + 20) × 1.2 = 36.
            tempDamageData.damage = (int)((defaultDamageData.damage +
                physicalScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_Damage.CurrentValue +
                elementScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue) * (1 + bonusDamagePercent));

            if (physicalScaling > 0 || elementScaling > 0)
            {
                // The total is split in the ratio of the two scalings: with physical 1 and element
                // 0.5, a total of 36 becomes round(36 × 2/3) = 24 physical and 12 element; the
                // guard keeps the ratio from dividing by zero.
                tempDamageData.physicalDamage = Mathf.RoundToInt(tempDamageData.damage * physicalScaling / (physicalScaling + elementScaling)); //进入temp作为中间变量，进行毒又加物理伤害的运算
                tempDamageData.elementDamage = tempDamageData.damage - tempDamageData.physicalDamage;
                tempDamageData.elementType = elementType;
            }
            col.gameObject.ExecuteEvents<IOnAppyDamage>(x => x.OnApplyDamage(tempDamageData));//造成毒伤的实现
        }

        counter--;
        if (counter <= 0)
            CancelInvoke("tick");
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        foreach (BoxCollider col in GetComponentsInChildren<BoxCollider>())
        {
            Gizmos.DrawWireCube(col.transform.position + col.center, col.size);
        }
    }
}
