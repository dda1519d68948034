/*
 * A passive skill that rewrites the damage about to hit a zombie whose health fraction is under a
 * level-dependent threshold. OnEnable adds BeforeZombieDamaged to the static
 * DamagableZombieLogic.beforeZombieDamagedCallbackList, and OnDisable removes it again. The damage
 * is multiplied by a base factor, then from extraDamage_level by a bonus that grows as the
 * zombie's HP falls, then from antiFury_level, against zombies carrying the fury effect, by a
 * chance-based extra factor. The product is kept in a long and capped at int.MaxValue before being
 * written back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PassiveSkill_BullyLowHpEnemy : PassiveSkill
{
    public SkillGrowableValue_Float damageMultiplier_v2;

    [Header("More damage to low hp")]
    public int extraDamage_level = 5;
    public SkillGrowableValue_Float extraDamage_max;
    

    [Header("Anti-Fury")]
    public int antiFury_level = 10;
    public SkillGrowableValue_Float antiFury_damageMul;
    public float antiFury_critToChance = 0.1f;
    public GameObject antiFury_vfx;

    public float baseHealthThreshold = 0.3f;
    public float healthThresholdIncrement = 0.05f;
    public float maxHealthThreshold = 0.37f;
    
    public float baseDamageMultiplier = 0.5f;
    public float damageMultiplierIncrement = 0.15f;
    /// <summary>
    /// Level 1 gives 0.3 and level 2 gives 0.35; level 3's 0.40 is capped to 0.37 by default.
    /// </summary>
    public float fatalHealthThreshold => Mathf.Min(baseHealthThreshold + (level - 1) * healthThresholdIncrement, maxHealthThreshold);
    /// <summary>
    /// Level 1 gives 1.5 plus damageMultiplier_v2 at level 1, and each further level adds 0.15 by
    /// default.
    /// </summary>
    public float fatalDamageMultiplier => 1 + baseDamageMultiplier + (level - 1) * damageMultiplierIncrement + damageMultiplier_v2.finalValue(level);
   
    private void OnEnable()
    {
        DamagableZombieLogic.beforeZombieDamagedCallbackList.Add(BeforeZombieDamaged);
    }

    private void OnDisable()
    {
       DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(BeforeZombieDamaged);
    }

    private void BeforeZombieDamaged(DamagableZombieLogic damagableZombie, ref CalculatedDamageData damageData)
    {
        if (damagableZombie == null) return;

        var percent = damagableZombie.CurrentHP * 1.0f / damagableZombie.MaxHP;
        if (percent < fatalHealthThreshold)
        {
            long damage = damageData.damage;

            damage = (long)(damage * fatalDamageMultiplier);

            if(level >= extraDamage_level)
            {
                // Progress is 0 at 0 HP and 1 at the threshold, so the factor falls from
                // extraDamage_max to 1. With threshold 0.37, HP at 0.185 and a max of 2, the
                // factor is 1.5.
                float progress = Mathf.Clamp01((float)percent / fatalHealthThreshold);
                float extraDamageMultiplier = Mathf.Lerp(extraDamage_max.finalValue(level), 1f, progress);
                damage = (long)(damage * extraDamageMultiplier);
            }

            if (level >= antiFury_level)
            {
                var effectable = damagableZombie.GetComponent<IEffectable>();
                if(effectable != null && effectable.ContainsEffect(BattleEffectName.fury))
                {
                    // Crit chance is converted to a whole percentage. A crit chance of 0.5 times
                    // 0.1 gives 5, and a roll of 0–99 below 5 succeeds 5% of the time.
                    var chance = Mathf.RoundToInt(owner.GetAttribute((int)CharacterAttributeName.CritChance).CurrentValue * antiFury_critToChance * 100);
                    var roll = UnityEngine.Random.Range(0, 100);

                    if(roll < chance)
                    {
                        var spawnPos = damagableZombie.transform.position;
                        // The effect is raised by the prefab's own local y offset above the
                        // zombie.
                        spawnPos.y += antiFury_vfx.transform.localPosition.y;
                        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(antiFury_vfx, spawnPos);
                        damage = (long)(damage * antiFury_damageMul.finalValue(level));
                    }
                }
            }

            // The cap runs before the narrowing cast, so a large product cannot wrap negative.
            if (damage > int.MaxValue) damage = int.MaxValue;
            damageData.damage = (int)damage;
        }
    }
}
