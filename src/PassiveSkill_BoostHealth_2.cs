/*
 * A variant of the health-boost passive whose ModifierValue stops growing at level 5. Above that,
 * level 6–10 cuts damage applied to heroes, and level 10 turns every heal reported by
 * DamagableHeroLogic.OnHeroHealed into fixed damage on each living zombie. OnEnable subscribes to
 * both static events and starts the regen coroutine, and OnDisable removes all three before
 * calling the base. Every regenHpInterval seconds the coroutine heals the lowest-HP living hero.
 * From lowhp_level on, that heal is scaled up when the hero is under lowhp_threshold of max HP.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;

public class PassiveSkill_BoostHealth_2 : PassiveSkill_BoostAttribute
{
       [Header("Boost Health")]
    public SkillGrowableValue_Float hpMultiplier;
    public bool doRegenerateHp;   

    [Header("Others")]
    public AudioClip[] audio_hit;
    public GameObject hitFX;
    public Vector3 spawnOffset;
    /// <summary>
    /// Each healed point becomes 50 damage per zombie at level 10; a heal of 20 deals 1000 to every
    /// living zombie.
    /// </summary>
    private const float damageMultiplierOnHeal = 50;

    [Header("Propotional Hp")]
    public float propotionalHp_multiplier = 0.01f;
    bool activeDamageReduction => level >= 6;
    bool activeDamageOnHeal => level >= 10;
    /// <summary>
    /// This is the fraction removed from hero damage. Level 8 gives 0.3, so 100 damage becomes 70,
    /// and below level 6 it is 0.
    /// </summary>
    float damageReductionMultiplier
    {
        get
        {
            switch (level)
            {
                case 6: return 0.1f;
                case 7: return 0.2f;
                case 8: return 0.3f;
                case 9: return 0.4f;
                case 10: return 0.5f;
                default:
                    return 0f;
            }
        }
    }

    [Header("Level 3+ CurrentHero regenrate hp")]
    public float regenHpInterval = 5f;
    public int baseHeroRegenHp = 3;
    public int heroRegenHpIncrement = 3;

    [Header("More hp regen at low hp")]
    public int lowhp_level = 5;
    public float lowhp_threshold = 0.2f;
    public float lowhp_multiplier_max = 4;
    public float lowhp_multiplier_min = 1.5f;
    /// <summary>
    /// Level is capped at 5: level 3 gives 3, level 4 gives 6, and level 5 or higher gives 9 with
    /// the default fields.
    /// </summary>
    protected int HpRegeneration => baseHeroRegenHp + (Mathf.Min(5, level) - 3) * heroRegenHpIncrement;


    protected override float ModifierValue
    {
        get
        {
            // Level is capped at 5, so levels 6 and higher keep the level-5 multiplier and get
            // their extra effects from the handlers instead.
            return 1 + hpMultiplier.finalValue(Mathf.Min(5, level));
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

            // Regen switches on at level 3 and is never switched off in this class.
            if (level >= 3)
            {
                doRegenerateHp = true;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        DamagableShip.beforeApplyDamageToHero += DamagableShip_beforeApplyDamageToHero;
        DamagableHeroLogic.OnHeroHealed += DamagableHeroLogic_OnHeroHealed;
        regenCoroutine = StartCoroutine(RegenerateHpCoroutine());
    }

    Coroutine regenCoroutine;

    protected override void OnDisable()
    {
        DamagableShip.beforeApplyDamageToHero -= DamagableShip_beforeApplyDamageToHero;
        DamagableHeroLogic.OnHeroHealed -= DamagableHeroLogic_OnHeroHealed;
        if (regenCoroutine != null)
        {
            StopCoroutine(regenCoroutine);
            regenCoroutine = null;
        }
        // The base teardown runs last here, after this class's own subscriptions and coroutine are
        // cleared.
        base.OnDisable();
    }

    /// <summary>
    /// This is the unscaled heal. The regen coroutine calls the two-argument overload below
    /// instead.
    /// </summary>
    private void HealHero(Hero h)
    {
        var health = h.MyHealth;
        float toHeal = HpRegeneration + h.MyHealth.MaxHP * propotionalHp_multiplier;
        health.OnHealed(Mathf.RoundToInt(toHeal), HealingLevel.Low);
    }

    private void DamagableShip_beforeApplyDamageToHero(DamagableShip ship, ref CalculatedDamageData damageData, ref GameObject heroGo)
    {
        if (activeDamageReduction)
        {
            // The result is rounded back to int. At level 7, 90 damage becomes 90 × 0.8 = 72.
            float finalDamage = damageData.damage * (1 - damageReductionMultiplier);

            damageData.damage = Mathf.RoundToInt(finalDamage);
        }
    }

    private void DamagableHeroLogic_OnHeroHealed(Hero hero, int amount)
    {
        // Damage is dealt only while a stage exists, and each heal starts its own DealDamage
        // coroutine, so several heals can overlap.
        if (activeDamageOnHeal && SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.CurrentStage != null)
        {
            StartCoroutine(DealDamage(amount * damageMultiplierOnHeal));
        }
    }

  
    protected IEnumerator RegenerateHpCoroutine()
    {
        var waitForRegen = new WaitForSeconds(regenHpInterval);

        while (true)
        {
            yield return waitForRegen;

            var battleControler = SingleInstance<BattleController>.Instance;
            if (doRegenerateHp && battleControler != null && battleControler.CurrentBattleState == BattleController.State.inStage)
            {
                // find hero with lowest hp
                var minHp = 99999;
                // If no hero is both alive and below max HP, the current hero is healed anyway.
                var foundHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
                for (var i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; i++)
                {
                    Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[i];
                    var health = hero.MyHealth;
                    if (!health.IsDead && health.CurrentHP < minHp && health.CurrentHP < health.MaxHP)
                    {
                        minHp = health.CurrentHP;
                        foundHero = hero;
                    }
                }

                // The heal is scaled by the low-HP multiplier of the chosen hero.
                HealHero(foundHero, HpRegenMultiplier(foundHero.MyHealth));
            }
        }
    }

    /// <summary>
    /// Hits one zombie per frame with a fixed-value damage parameter and this skill's owner as
    /// attacker. Count is re-read on each step, so zombies added or removed between frames change
    /// the walk. Null entries are skipped, and once the battle leaves the inStage state every
    /// remaining entry is skipped, though the loop still yields once per entry.
    /// </summary>
    protected IEnumerator DealDamage(float damageAmount)
    {
        DamageCalculator.Param param = new DamageCalculator.Param();
        param.damageMode = DamageMode.fixedValue;
        param.baseDamage = damageAmount;
        var aliveZombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
        for (var i = 0; i < aliveZombies.Count; i++)
        {
            var zombie = aliveZombies[i];
            if (zombie == null || SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage)
            {
                continue;
            }

            Character target = null;
            // The target stays null when the zombie has no Character accessor, and that null is
            // passed to DamageCalculator as-is.
            var accessor = zombie.GetComponent<IAttributeContainerReference<Character>>();
            if (accessor != null)
            {
                target = accessor.GetClassInstance();
            }

            var damageData = DamageCalculator.Calculate(owner, target, 1, gameObject, param);
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitFX, zombie.transform.position + spawnOffset, Quaternion.identity);
            // The damage reaches the zombie through Unity's ExecuteEvents on its IOnAppyDamage
            // handlers. A pooled hit effect and a hit sound accompany each zombie.
            ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) => x.OnApplyDamage(damageData));
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_hit);
            yield return null;
        }
    }

    /// <summary>
    /// Returns 1 unless the level has reached lowhp_level and CurrentHP is at or under the rounded
    /// threshold. It also returns 1 when health is null.
    /// </summary>
    private float HpRegenMultiplier(IHealth health)
    {
        float multi = 1f;

        if (health == null) return multi;

        if (level >= lowhp_level && health.CurrentHP <= Mathf.RoundToInt(health.MaxHP * lowhp_threshold))
        {
            // The multiplier blends from max at 0 HP to min at the threshold. With MaxHP 1000 and
            // threshold 0.2, the cutoff is 200; at 100 HP, t = 0.5 and the multiplier is 2.75,
            // while at 0 HP it is 4.
            multi = Mathf.Lerp(lowhp_multiplier_max, lowhp_multiplier_min, health.CurrentHP*1.0f / health.MaxHP / lowhp_threshold);
        }

        return multi;
    }

    private void HealHero(Hero h, float multiplier)
    {
        var health = h.MyHealth;
        float toHeal = HpRegeneration + h.MyHealth.MaxHP * propotionalHp_multiplier;
        // Rounding happens after scaling. At level 5 with MaxHP 1000 at 100 HP, the heal is (9 +
        // 10) × 2.75 = 52.25, which rounds to 52.
        health.OnHealed(Mathf.RoundToInt(toHeal * multiplier), HealingLevel.Low);
    }
}
