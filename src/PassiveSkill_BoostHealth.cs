/*
 * A passive skill that supplies a level-based multiplier to its PassiveSkill_BoostAttribute base
 * through ModifierValue. From level 3 it also heals the lowest-HP living hero of the current
 * player's lineup every regenHpInterval seconds. From level 10 it turns one lethal hit into a
 * short window in which all damage is zeroed. OnEnable starts the regen coroutine and subscribes
 * to the static DamagableShip.beforeSufferDamage event, and OnDisable undoes both. The cancel
 * timestamp and the spawned effect object persist on the instance across damage events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class PassiveSkill_BoostHealth : PassiveSkill_BoostAttribute
{
    [Header("Boost Health")]
    public SkillGrowableValue_Float hpMultiplier;
    public GameObject invulnerableFxPrefab;
    GameObject invulnerableFx;

    [Header("Propotional Hp")]
    public float propotionalHp_multiplier = 0.01f;
    /// <summary>
    /// Checked first in the damage handler; below level 10 that handler leaves damage untouched.
    /// </summary>
    bool activeCancelFatal => level >= 10;

    [Header("Level 3+ CurrentHero regenrate hp")]
    public float regenHpInterval = 5f;
    public int baseHeroRegenHp = 3;
    public int heroRegenHpIncrement = 3;

    /// <summary>
    /// Level is capped at 5, so level 3 gives 3, level 4 gives 6, and level 5 or higher gives 9
    /// with the default fields. Level 1 would give -3, but the Level setter only turns regen on
    /// from level 3.
    /// </summary>
    protected int HpRegeneration => baseHeroRegenHp + (Mathf.Min(5, level) - 3) * heroRegenHpIncrement;

    protected override float ModifierValue
    {
        get
        {
            // Levels 1–5 grow through hpMultiplier, and levels 6–10 use fixed values (level 6
            // returns 1.15). Any level outside 1–10 returns 0 rather than 1.
            switch (level)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    return 1 + hpMultiplier.finalValue(level);

                case 6: return 1.15f;
                case 7: return 1.2f;
                case 8: return 1.25f;
                case 9: return 1.3f;
                case 10: return 1.35f;

                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Only the Level setter in this class sets it true, and it is never set back to false here, so
    /// lowering the level does not stop regen.
    /// </summary>
    public bool doRegenerateHp;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            // The base setter runs first; the check below then reads level.
            base.Level = value;

            if (level >= 3)
            {
                doRegenerateHp = true;
            }
        }
    }

    Coroutine regenCoroutine;

    protected override void OnEnable()
    {
        base.OnEnable();
        // The handle is kept so OnDisable can stop this otherwise endless loop.
        regenCoroutine = StartCoroutine(RegenerateHpCoroutine());
        // This is a static event, so the matching unsubscribe in OnDisable keeps a disabled
        // component from still altering damage.
        DamagableShip.beforeSufferDamage += DamagableShip_beforeSufferDamage;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (regenCoroutine != null)
        {
            StopCoroutine(regenCoroutine);
            regenCoroutine = null;
        }
        DamagableShip.beforeSufferDamage -= DamagableShip_beforeSufferDamage;
    }
    /// <summary>
    /// The cooldown is 120 s between cancels, and every hit is zeroed for the 10 s after a cancel.
    /// The -999 start makes Time.time minus it exceed 120 at any time, so the first lethal hit is
    /// always eligible.
    /// </summary>
    const int cancelFatalCD = 120;
    const float invulnerableTime = 10;
    float lastCancelFatalTime = -999;
    private void DamagableShip_beforeSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData)
    {
        if (activeCancelFatal)
        {
            var hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
            // Lethal is judged against the current player's current hero, not against the ship
            // argument. For example, with the hero at 50 HP, a hit of 60 and the last cancel 200 s
            // ago, the hit becomes 0 and the cooldown restarts.
            if (damageData.damage >= hero.MyHealth.CurrentHP && Time.time - lastCancelFatalTime > cancelFatalCD)
            {
                damageData.damage = 0;
                lastCancelFatalTime = Time.time;

                // The effect object is created once and reused on later cancels. Its "SphereBlast"
                // particle lifetime is set to invulnerableTime, so the visual lasts as long as the
                // immunity.
                if (invulnerableFx == null)
                {
                    invulnerableFx = Instantiate(invulnerableFxPrefab, hero.MyGameObject.transform.position, invulnerableFxPrefab.transform.rotation);
                    var childs = invulnerableFx.GetComponentsInChildren<ParticleSystem>();
                    foreach (var ps in childs)
                    {
                        if (ps.name.Equals("SphereBlast"))
                        {
                            var main = ps.main;
                            main.startLifetime = invulnerableTime;
                        }
                    }
                }
                invulnerableFx.GetComponent<ParticleSystem>().Play();
            }

            // This runs for every hit, fatal or not. After a cancel at t=300, a hit at t=305 is
            // zeroed, while one at t=311 passes unchanged.
            if (Time.time - lastCancelFatalTime < invulnerableTime)
            {
                damageData.damage = 0;
            }
        }
    }

    protected virtual IEnumerator RegenerateHpCoroutine()
    {
        // The wait is built once, so changing regenHpInterval only takes effect when OnEnable
        // restarts the coroutine.
        var waitForRegen = new WaitForSeconds(regenHpInterval);

        while (true)
        {
            yield return waitForRegen;

            var battleControler = SingleInstance<BattleController>.Instance;
            if (doRegenerateHp && battleControler != null && battleControler.CurrentBattleState == BattleController.State.inStage)
            {
                // find hero with lowest hp
                var minHp = 99999;
                // This is the fallback target. If no hero is both alive and below max HP, the
                // current hero receives the heal.
                var foundHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
                for (var i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; i++)
                {
                    Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[i];
                    var health = hero.MyHealth;
                    // The strict comparison keeps the earliest hero on ties. Because minHp starts
                    // at 99999, a hero at or above that HP is never chosen.
                    if (!health.IsDead && health.CurrentHP < minHp && health.CurrentHP < health.MaxHP)
                    {
                        minHp = health.CurrentHP;
                        foundHero = hero;
                    }
                }

                HealHero(foundHero);
            }
        }
    }

    private void HealHero(Hero h)
    {
        var health = h.MyHealth;
        // The heal is a flat amount plus a share of max HP. At level 5 with MaxHP 1000 and the
        // default 0.01 share, that is 9 + 10 = 19 HP.
        float toHeal = HpRegeneration + h.MyHealth.MaxHP * propotionalHp_multiplier;
        health.OnHealed(Mathf.RoundToInt(toHeal), HealingLevel.Low);
    }
}
