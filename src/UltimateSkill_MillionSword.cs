/*
 * Drops a rain of swords on enemies that carry the exorcised effect. CastSkillBegan fixes the
 * level 6 bounce values and registers a pool entry sized to the sword count. SkillCoroutine ends
 * the skill after one frame, and CastSkillOver then starts spawnSwords, so the swords fall after
 * the skill itself has finished. Each sword targets a random living exorcised enemy. At level 10,
 * swords left unused when no targets remain give back part of the energy cost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UltimateSkill_MillionSword : UltimateSkill
{

    [Header("Level 1-5")]
    public GameObject swordPrefab;
    [Header("Million Sword")]
    public int swordHeight = 30;
    public int swordSpeed = 20;
    public float swordPositionOffset = 1;
    public int baseSwordAmount = 30;

    public float baseDamageScaling;
    public float damageScalingPerLevel;

    [Header("Level 3-5")]
    public int baseBonusSwordAmount = 10;
    public int bonusSwordAmount = 10;

    [Header("Level 5")]
    public float bonusPercentagePerSword = 0.01f;

    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1;
    public float L6_damageMultiplierPerlevel = 1;

    //Level 6
    public float L6_BaseBounceRadius = 2;
    public float L6_bounceRadiusPerLevel = 0.5f;
    public float L6_baseBounceDamageMultiplier = 1;
    public float L6_bounceDamageMultiplierPerLevel = 1;

    [Header("Level 10")]
    public float L10_SwordBonusCountMultiplier = 1;
    public float L10_EnergyReturnMultiplier = .75f;

    bool hasValidPosition;

    /// <summary>
    /// Attack multiplier per sword, given in percent; for example, base 100 and 10 per level at
    /// level 3 give (100 + 20) / 100 = 1.2.
    /// </summary>
    protected float CalculatedDamageMultiplier { get { return ((baseDamageScaling + damageScalingPerLevel * (Level - 1)) / 100); } }
    /// <summary>
    /// With defaults, levels 1-2 give 30 swords, level 3 gives 30 + 10 = 40, level 5 gives 60, and
    /// level 10 gives (30 + 10 + 70) * (1 + 1) = 220.
    /// </summary>
    protected int CalculatedSwordAmount
    {
        get
        {
            if (Level >= 3)
            {
                if (Level >= 10)
                {
                    return (int)((baseSwordAmount + baseBonusSwordAmount + (Level - 3) * bonusSwordAmount) * (1 + L10_SwordBonusCountMultiplier));
                }
                return (baseSwordAmount + baseBonusSwordAmount + ((Level - 3) * bonusSwordAmount));
            }
            return baseSwordAmount;
        }
    }

    protected float calculatedL6BounceRadius;
    protected float calculatedL6BounceDamageMultiplier;

    /// <summary>
    /// Returns 1 below level 6; with defaults, level 6 gives 1 + 1 + 0 = 2 and level 8 gives 4.
    /// </summary>
    protected float calculatedL6DamageMultiplier
    {
        get
        {
            if (Level >= 6)
            {
                return (1 + L6_BaseDamageMultiplier + (L6_damageMultiplierPerlevel * (Level - 6)));
            }
            return 1;
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);
        // Bounce values are fixed once per cast. With defaults, level 6 gives radius 2 and
        // multiplier 1, and level 8 gives radius 3 and multiplier 3; below level 6 both are 0.
        if (Level >= 6)
        {
            calculatedL6BounceRadius = L6_BaseBounceRadius + (L6_bounceRadiusPerLevel * (Level - 6));
            calculatedL6BounceDamageMultiplier = L6_baseBounceDamageMultiplier + (L6_bounceDamageMultiplierPerLevel * (Level - 6));
        }
        else
        {
            calculatedL6BounceRadius = 0;
            calculatedL6BounceDamageMultiplier = 0;
        }
        // The pool entry uses the same count that spawnSwords will try to spawn.
        SingleInstance<BattleController>.Instance.gameObjectPool.PushToPoolDictionary(new PooledObject(swordPrefab, CalculatedSwordAmount));
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;
        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        base.CastSkillOver();
        StartCoroutine(spawnSwords());
    }

    public IEnumerator spawnSwords()
    {

        // Sword spawning waits while time is slowed or paused.
        while (Time.timeScale < 1)
        {
            yield return null;
        }
        List<GameObject> alivedZombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
        List<GameObject> exorcisedZombies = new List<GameObject>();
        // Collects active enemies that have an EffectableObject and an exorcised entry in their
        // effect list; each enemy is added only once, even if it has several such entries.
        for (int i = 0; i < alivedZombies.Count; i++)
        {
            if (alivedZombies[i].GetComponent<EffectableObject>() != null)
            {
                List<BattleEffect> effects = (alivedZombies[i].GetComponent<IEffectable>()).List;
                for (int j = 0; j < effects.Count; j++)
                {
                    if (effects[j].EffectName == BattleEffectName.exorcised)
                    {
                        if (alivedZombies[i].activeSelf && !exorcisedZombies.Contains(alivedZombies[i]))
                        {
                            exorcisedZombies.Add(alivedZombies[i]);
                        }
                    }
                }
            }
        }

        float bonusPercentage = 1;
        int swordCount = CalculatedSwordAmount, usedSwords = 0;
        // The loop stops early when no exorcised targets remain, which leaves usedSwords below
        // swordCount.
        for (int i = 0; i < swordCount && exorcisedZombies.Count > 0; i++)
        {
            GameObject target;
            IHealth targetHealth;
            // Dead targets are dropped and another is drawn until a living one is found or the
            // list runs out.
            do
            {
                target = exorcisedZombies[UnityEngine.Random.Range(0, exorcisedZombies.Count)];
                targetHealth = target.GetComponent<IHealth>();
                if (targetHealth.IsDead)
                {
                    exorcisedZombies.Remove(target);
                }
            }
            while (targetHealth.IsDead && exorcisedZombies.Count > 0);
            if (exorcisedZombies.Count > 0)
            {
                usedSwords++;
                // The sword starts swordHeight above the target, with random jitter up to
                // swordPositionOffset, and falls straight down to y = -5.
                Vector3 spawnPos = target.transform.position; spawnPos.y += swordHeight; spawnPos += UnityEngine.Random.insideUnitSphere * swordPositionOffset;
                Vector3 targetPos = spawnPos; targetPos.y = -5;
                GameObject swordTemp = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(swordPrefab, spawnPos, swordPrefab.transform.rotation);
                MillionSwordAmmo swordAmmo = swordTemp.GetComponent<MillionSwordAmmo>();
                // Damage combines the level scaling, the level 5 per-sword bonus and the level 6
                // multiplier.
                swordAmmo.damageParam.attackMultiplier = (CalculatedDamageMultiplier * bonusPercentage) * calculatedL6DamageMultiplier;
                // Only even-numbered swords can bounce, using the radius set in CastSkillBegan.
                if (i % 2 == 0)
                {
                    swordAmmo.bounceRadius = calculatedL6BounceRadius;
                }
                else
                {
                    swordAmmo.bounceRadius = 0;
                }
                swordAmmo.didBounce = false;
                swordAmmo.bounceDamageMultiplier = calculatedL6BounceDamageMultiplier;
                swordAmmo.SetOwner(owner);
                swordAmmo.MoveTo(targetPos, swordSpeed, 30);
            }
            // From level 5, each later sword hits 1% harder by default, so the 11th sword gets 1 +
            // 10 * 0.01 = 1.1.
            if (Level >= 5)
            {
                bonusPercentage += bonusPercentagePerSword;
            }
            // Spacing uses baseSwordAmount, not swordCount, so extra swords stretch the rain past
            // duration: 220 swords with 30 base take about 220 / 30 ≈ 7.3 times duration.
            yield return new WaitForSeconds(duration / (float)baseSwordAmount);
        }
        if (Level >= 10 && usedSwords < swordCount)
        {
            // Gives back the unused share of the energy cost; for example, 110 of 220 swords
            // unused with a cost of 100 gives (int)(0.5 * 100 * 0.75) = 37.
            float usedPercentage = ((float)(swordCount - usedSwords) / swordCount);
            int energyCalculated = (int)(usedPercentage * EnergyCost * L10_EnergyReturnMultiplier);
            Singleton<GlobalGameController>.Instance.CurrentPlayer.energyInventory.Add(energyCalculated);
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            {
                Debug.LogFormat("Million Sword returned {0} energy", energyCalculated);
            }
        }
    }
}
