/*
 * Changes damage aimed at the hero party. The damage is scaled, may be cut by the Tough state, and
 * is sent to the living hero best able to survive it. Any excess above a share of that hero's max
 * HP is reduced. If the hit would be fatal, the damage is split across all living heroes. The
 * handler edits damageData and heroGo by reference, so the caller sees the new amount and target.
 * Tough is a level-10 state that any hero damage turns on; a coroutine that checks once per second
 * turns it off after tough_duration seconds pass without a new hit.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class PassiveSkill_SharingPain : PassiveSkill
{
    [Header("Lvl5+ Sharing Fatal Damage")]
    public bool shareFatalDamage;

    public SkillGrowableValue_Float maxTakenDamage_damageMul;

    public float baseExtraDamageMultiplier = 0.35f;
    public float extraDamageReduction = -0.03f;
    public float extraDamageReduction_2 = -0.03f;

    bool tough_activated;
    float tough_lastTime;

    [Header("Max taken damage")]
    public int maxTakenDamage_level = 6;
    public float maxTakenDamage_hpRatioTreshold = 0.1f;

    [Header("Tough")]
    public int tough_level = 10;
    public int tough_duration = 5;
    public float tough_damageReduction = 0.95f;
    public GameObject tough_fxPrefab;

    Dictionary<int, GameObject> tough_fxDictionary = new Dictionary<int, GameObject>(HeroSequence.MAX_HERO_NUM);

    Coroutine tough_Coroutine;

    float ExtraDamageMultiplier
    {
        get
        {
            // Extra damage taken drops by 0.03 per level with defaults: level 1 gives 0.35 and
            // level 5 gives 0.23. From level 6, all four first-tier steps are added, so level 8
            // gives 0.35 - 0.12 - 0.09 = 0.14.
            float multiplier = baseExtraDamageMultiplier;

            if(level >= 6)
            {
                multiplier += (level - 5) * extraDamageReduction_2 + (4) * extraDamageReduction;
            }
            else
            {
                multiplier += (level - 1) * extraDamageReduction;
            }
            

            return multiplier;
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

            if(level >= 5)
            {
                shareFatalDamage = true;
            }
        }
    }

    void OnEnable()
    {
        DamagableShip.beforeApplyDamageToHero += DamagableShip_beforeApplyDamageToHero;
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
    }

    void OnDisable()
    {
        DamagableShip.beforeApplyDamageToHero -= DamagableShip_beforeApplyDamageToHero;
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;

        DisableTough();

        tough_Coroutine = null;
    }

    void DamagableShip_beforeApplyDamageToHero(DamagableShip ship, ref CalculatedDamageData damageData, ref GameObject heroGo)
    {
        // At level 1, 100 damage becomes 135; the floor of 1 keeps any hit from dropping to zero.
        damageData.damage = Mathf.RoundToInt(damageData.damage * (1f + ExtraDamageMultiplier));
        damageData.damage = Mathf.Max(1, damageData.damage);

        if(level >= tough_level && tough_activated)
        {
            // With the default reduction Tough keeps only 5%, so 135 becomes round(6.75) = 7.
            damageData.damage = Mathf.RoundToInt(damageData.damage * (1 - tough_damageReduction));
            damageData.damage = Mathf.Max(1, damageData.damage);
        }

        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count < 0)
        {
            return;
        }

        int totalHP = 0;
        Hero suggestedHero = null;

        // Only living heroes add to totalHP. Among heroes whose current HP is above the damage,
        // the one with the most HP is chosen, and a tie keeps the earlier hero in the sequence.
        foreach(var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            if (hero.MyHealth.IsDead)
                continue;

            totalHP += hero.MyHealth.CurrentHP;

            if(damageData.damage >= hero.MyHealth.CurrentHP)
            {
                continue;
            }

            if(suggestedHero == null)
            {
                suggestedHero = hero;
            }
            else
            {
                if(hero.MyHealth.CurrentHP > suggestedHero.MyHealth.CurrentHP)
                {
                    suggestedHero = hero;
                }
            }
        }

        var currentHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero;

        // When no hero can take the whole hit and live, it goes to the current hero.
        if(suggestedHero == null)
        {
            suggestedHero = currentHero;
        }

        heroGo = suggestedHero.MyGameObject;


        if(level >= maxTakenDamage_level)
        {
            int hp = suggestedHero.MyHealth.MaxHP;
            // MaxHP 500 gives a threshold of 50, so 120 damage with a multiplier of 0.5 becomes 50
            // + round(70 * 0.5) = 85.
            int threshold = Mathf.RoundToInt(hp * maxTakenDamage_hpRatioTreshold);

            if (damageData.damage > threshold)
            {
                //we can calculate the extra damage
                int extraDamage = Mathf.RoundToInt((damageData.damage - threshold) * maxTakenDamage_damageMul.finalValue(level));

                damageData.damage = threshold + extraDamage;
            }
        }

        if (shareFatalDamage)
        {
            // Sharing happens only when the hit would take the ship to zero and the current hero
            // is the chosen target.
            if (suggestedHero == currentHero && damageData.damage >= ship.CurrentHP)
            {
                //is fatal and suggested hero is current hero so try to share this

                int totalShareDamage = damageData.damage;
                bool suggestedHeroDieOnDamage = false;

                foreach(var iterateHero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                {
                    if(iterateHero == currentHero)
                    {
                        // The current hero's share of the damage, in proportion to its current HP
                        // against the party total.
                        totalShareDamage = (int)(((float)iterateHero.MyHealth.CurrentHP / (float)totalHP) * damageData.damage);

                        // If even that share would kill the current hero, or it is already at 1
                        // HP, the damage is not shared.
                        if(totalShareDamage >= iterateHero.MyHealth.CurrentHP || iterateHero.MyHealth.CurrentHP <= 1)
                        {
                            suggestedHeroDieOnDamage = true;
                        }
                    }
                }

                if (suggestedHeroDieOnDamage)
                {
                    //if the suggested hero will die because of the damage, just apply full amount to it.
                    damageData.damage = currentHero.MyHealth.CurrentHP;
                }
                else
                {
                    //otherwise, we spread the damageData to other heros
                    foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                    {
                        if (hero.MyHealth.IsDead)
                            continue;

                        // Heroes with 60 and 40 HP out of 100 split 80 damage into 48 and 32; the
                        // int cast truncates, so the shares can add up to less than the damage.
                        int applyDamage = (int)(((float)hero.MyHealth.CurrentHP / (float)totalHP) * damageData.damage);

                        if (hero != Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
                        {
                            // Each other hero is capped at one below its current HP so the shared
                            // damage cannot kill it, and it takes that damage directly.
                            applyDamage = Mathf.Min(applyDamage, hero.MyHealth.CurrentHP - 1);

                            CalculatedDamageData newDamageData = damageData;
                            newDamageData.damage = applyDamage;

                            ExecuteEvents.Execute<IOnAppyDamage>(hero.MyGameObject, null, (x, y) => x.OnApplyDamage(newDamageData, true));
                        }
                        else
                        {
                            totalShareDamage = applyDamage;

                            if(hero.MyHealth.CurrentHP <= 1)
                            {
                                totalShareDamage = 1;
                            }
                        }
                    }

                    // Only the current hero's share is left in damageData for the caller.
                    damageData.damage = totalShareDamage;
                }
            }
        }
    }

    void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData arg2)
    {
        if(level >= tough_level)
        {
            EnableTough();
        }
    }

    void EnableTough()
    {
        // Each damage event restarts this timer, so Tough lasts tough_duration seconds after the
        // latest hit.
        tough_lastTime = Time.time;

        if (!tough_activated)
        {
            tough_activated = true;

            var heroes = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;

            foreach (var hero in heroes)
            {
                GameObject tough_fx = null;

                // The effect for each hero ID is created once and reused on later activations.
                if (tough_fxDictionary.TryGetValue(hero.ID, out tough_fx))
                {
                    tough_fx.SetActive(true);
                }
                else
                {
                    tough_fx = GameObject.Instantiate<GameObject>(tough_fxPrefab);

                    tough_fxDictionary[hero.ID] = tough_fx;
                    hero.MyGameObject.GetComponent<HeroLogic>().AddBuffFx(tough_fx);
                }
            }

            // Only one watcher coroutine is kept; OnDisable clears the handle so the first
            // activation after re-enabling starts a new one.
            if (tough_Coroutine == null)
            {
                tough_Coroutine = StartCoroutine(Tough_Coroutine());
            }
        }
    }

    void DisableTough()
    {
        if (tough_activated)
        {
            tough_activated = false;

            var heroes = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;

            foreach (var hero in heroes)
            {
                GameObject tough_fx = null;

                if (tough_fxDictionary.TryGetValue(hero.ID, out tough_fx))
                {
                    tough_fx.SetActive(false);
                }
            }
        }
    }

    IEnumerator Tough_Coroutine()
    {
        var waitForNextTick = new WaitForSeconds(1f);

        while (enabled)
        {
            // Checked once per second, so Tough can last up to a second past tough_duration.
            if (tough_activated && Time.time - tough_lastTime > tough_duration)
            {
                DisableTough();
            }

            yield return waitForNextTick;
        }
    }
}
