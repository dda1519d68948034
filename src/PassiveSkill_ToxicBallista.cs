/*
 * Adds a poison-cloud effect to ballista shots. The handler subscribed in OnEnable fires on each
 * ballista-shot pinball hit. On a zombie it deals bonus Nature damage scaled by hero max HP (level
 * 3+) and element attack against Electricity zombies (level 5+). It then spawns a poison cloud at
 * the impact point on the ground and tracks it in a list capped by the cloud limit; cloudExpired
 * removes clouds from that list. The Level setter caches durations, the nature bonus and the cloud
 * limit, so it must run after the inspector values are set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PassiveSkill_ToxicBallista : PassiveSkill
{
    [Header("Level 1-5")]
    public float baseCloudPoisonDamageScaling = 1.0f;
    public int baseCloudLimit = 1;
    public GameObject poisonCloudPrefab;
    public float baseCloudDuration;
    public float cloudDurationPerLevel;
    public float basePoisonDuration;
    public float poisonDurationPerLevel;
    public float baseSuperGasDamageScale;
    public float superGasDamageScalePerLevel;

    [Header("Level 3-5")]
    public float baseNatureHPBonusDamage;
    public float natureHPBonusDamagePerLevel;

    [Header("Level 5")]
    public float magicBonusAgainstElectric;

    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;

    [Header("Level 10")]
    public float L10_ResetBallistaChance = .5f;
    public int L10_BonusCloudCount = 1;

    [Header("FX")]
    public GameObject ballistaFXAttachment;
    public GameObject trailFXAttachment;

    /// <summary>
    /// Super gas damage replaces the normal cloud damage when the hit zombie is already dead. For
    /// example, base 2, per level 0.5, Level 3 and element attack 40 give (2 + 0.5 * 2) * 40 = 120.
    /// Element attack is read at call time, so it follows the current attribute value.
    /// </summary>
    protected float calculatedSuperGasDamage
    {
        get
        {
            return (baseSuperGasDamageScale + superGasDamageScalePerLevel * (Level - 1)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;
        }
    }

    protected List<GameObject> currentActiveClouds;
    protected float calculatedCloudDuration;
    protected float calculatedPoisonDuration;
    protected float calculatedNatureHPBonus;
    protected int calculatedCloudLimit = 1;

    /// <summary>
    /// Below level 6 this is 1, a no-op. At level 6 it is 1 + L6_BaseDamageMultiplier, which is 2
    /// with the defaults. It then rises by the per-level value, so level 8 with the defaults gives
    /// 1 + 1 + 1 * 2 = 4.
    /// </summary>
    protected float calculatedL6DamageMultiplier
    {
        get
        {
            if (Level >= 6)
            {
                return 1f +  L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
            }
            else
            {
                return 1f;
            }
        }
    }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // Duration values grow linearly from level 1. The nature HP bonus counts from level 3,
            // so level 4 gives base + one step, and levels 1 and 2 give 0.
            calculatedCloudDuration = baseCloudDuration + cloudDurationPerLevel * (value - 1);
            calculatedPoisonDuration = basePoisonDuration + poisonDurationPerLevel * (value - 1);
            if (Level >= 3)
            {
                calculatedNatureHPBonus = baseNatureHPBonusDamage + natureHPBonusDamagePerLevel * (value - 3);
            }
            else
            {
                calculatedNatureHPBonus = 0f;
            }
            // The limit is rebuilt from the base each time so that repeated Level sets do not
            // stack the level 10 bonus. With the defaults it is 1, or 2 from level 10.
            calculatedCloudLimit = baseCloudLimit;
            if (level >= 10)
            {
                calculatedCloudLimit += L10_BonusCloudCount;
            }
        }
    }

    void OnEnable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += onBallistaImpact;
        CloudHandlerLogic.onCloudExpired += cloudExpired;

        currentActiveClouds = new List<GameObject>();
    }

    void OnDisable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= onBallistaImpact;
        CloudHandlerLogic.onCloudExpired -= cloudExpired;

        currentActiveClouds.Clear();
    }

    /// <summary>
    /// A fraction of the hero's max HP, read at impact time. For example, a 0.1 bonus and 500 max
    /// HP give 50 extra damage.
    /// </summary>
    float bonusImpactDamage
    {
        get
        {
            return calculatedNatureHPBonus * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.MaxHP;
        }
    }

    void onBallistaImpact(PinballPhysicalLogic ppl, GameObject impactedObject, ref bool keepDefaultLogic)
    {
        ZombieLogic affectedZombie = impactedObject.GetComponent<ZombieLogic>();
        if (affectedZombie != null)
        {
           //add damage 
            int bonusMagicDamage = 0;
            IHealth zombieHealth = affectedZombie.GetComponent<IHealth>();

            CalculatedDamageData damageData = new CalculatedDamageData();
            // Example at level 5 against an Electricity zombie: 100 HP-based damage plus 20 magic
            // gives 120. After a multiplier of 3 this becomes 360 total, of which 60 is element
            // damage and 300 is physical.
            if (Level >= 3 )
            {
                damageData.damage = (int)bonusImpactDamage;
                if (Level>= 5 && affectedZombie.ZombieInstance.Element == ElementType.Electricity)
                {
                    bonusMagicDamage = (int)(magicBonusAgainstElectric * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue);
                    damageData.damage += bonusMagicDamage;
                }
            }
            else
            {
                damageData.damage = 0;
            }

            bonusMagicDamage = (int)(bonusMagicDamage * calculatedL6DamageMultiplier);
            damageData.damage = (int)(damageData.damage * calculatedL6DamageMultiplier);
            damageData.source = owner.MyGameObject;
            damageData.physicalDamage = damageData.damage - bonusMagicDamage;
            damageData.elementDamage = bonusMagicDamage;
            damageData.elementType = ElementType.Nature;
            // The damage is applied before the IsDead check below, so a kill caused by this bonus
            // hit also turns the cloud into super gas.
            ExecuteEvents.Execute<IOnAppyDamage>(impactedObject, null, (x, y) => x.OnApplyDamage(damageData, true));

            // When the limit is reached, the oldest tracked cloud is told to disable its clouds.
            // Entries leave the list only through cloudExpired or the Clear in OnDisable.
            if (currentActiveClouds.Count >= calculatedCloudLimit
                && currentActiveClouds.Count > 0 
                && currentActiveClouds[0] != null)
            {
                currentActiveClouds[0].GetComponent<CloudHandlerLogic>().disableAllClouds();
            }

            GameObject poisonCloud = Instantiate(poisonCloudPrefab);
            currentActiveClouds.Add(poisonCloud);
            // Y is forced to 0 so the cloud sits on the ground plane under the hit zombie rather
            // than at its height.
            poisonCloud.transform.position = (new Vector3(impactedObject.transform.position.x,0,impactedObject.transform.position.z));
            CloudHandlerLogic cloudHandler = poisonCloud.GetComponent<CloudHandlerLogic>();
            cloudHandler.setLifetime(calculatedCloudDuration);
            cloudHandler.startingCloudType = CloudHandlerLogic.cloudType.poison;
            CloudLogic_Poison poison = cloudHandler.poisonCloud.GetComponent<CloudLogic_Poison>();
            poison.effectParam.duration = calculatedPoisonDuration;
            // Chance and rate of 1 make the cloud poison every target on every tick.
            poison.applyChance = 1f;
            poison.applyRate = 1f;
            poison.defaultDamageData.source = owner.MyGameObject;
            poison.defaultDamageData.damage = (int)(owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * baseCloudPoisonDamageScaling);
           
            //if target already dead,deal super high damage based only on up to date magic attribute
            if (zombieHealth.IsDead)
            {
                poison.defaultDamageData.damage = (int)calculatedSuperGasDamage;
            }

            // The level 6+ multiplier applies to both normal and super gas cloud damage. The same
            // value is copied into elementDamage, so all cloud damage counts as element damage.
            poison.defaultDamageData.damage = (int)(poison.defaultDamageData.damage * calculatedL6DamageMultiplier);
            poison.defaultDamageData.elementDamage = poison.defaultDamageData.damage;

            // Random.Range with floats can return 1, so `<=` gives about a 50% chance with the
            // default 0.5.
            if (Level >= 10 && Random.Range(0f,1f) <= L10_ResetBallistaChance)
            {
                SingleInstance<BattleController>.Instance.ResetRetrieveBallCooldown();
            }
        }
    }

    void cloudExpired(GameObject cloud)
    {
        currentActiveClouds.Remove(cloud);
    }
}
