/*
 * Runs a repeating blizzard cycle. After initBlizzardDelay, each cycle shows a weather object,
 * chills every alive zombie and any zombie activated while it lasts, and ticks damage on Fire
 * zombies once a second. From blizzardBuff_level, it also cuts the damage ships take and adds crit
 * chance to Water heroes. BlizzardCoroutine drives the cycle, and blizzardEnabled together with
 * the OnZombieActivated subscription marks the window in which the blizzard is active. The level
 * sets the interval, chill strength and damage through the computed properties, and OnDisable
 * drops the subscriptions and the crit buff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Every x seconds, a zombie is chilled, lvl3++, zombie take damage, happend lvl10, critical chacne _++
/// </summary>
public class PassiveSkill_Blizzard : PassiveSkill
{
    /// <summary>
    /// Or vfx
    /// </summary>
    public GameObject blizzardPrefab;
    /// <summary>
    /// Created once from blizzardPrefab and reused, shown and hidden each cycle.
    /// </summary>
    private GameObject blizzardInstance;
    public int blizzardIntervalBase = 36;
    public int blizzardIntervalReduction = -4;
    public int blizzardIntervalMin = 8;
    /// <summary>
    /// True only from the start of a cycle to the end of its blizzardDuration wait; the damage
    /// reduction checks it.
    /// </summary>
    bool blizzardEnabled;

    public float chillEffect_baseDegree = 0.75f;
    public float chillEffect_Incremeent = -0.05f;
    public float chillEffect_minDegree = 0.15f;
    /// <summary>
    /// Filled once after the initial delay and shared by every chill this skill applies.
    /// </summary>
    private BattleEffect.BasicParam chillParam;

    public float initBlizzardDelay = 10;
    public float blizzardDuration = 6;

    [Header("Lvl3+ Damage Fire Enemies")]
    public bool dealDamageToFireEnemies;
    public float baseDamageMultiplier = 2f;
    public float damageIncrement = 1f;
    public SkillGrowableValue_Float damageMulToFireEnemy_tier2;
    public DamageCalculator.Param damageParam;

    [Header("BlizzardBuff")]
    public int blizzardBuff_level = 10;
    public ParticleSystem blizzardBuff_damageResistance_vfx;
    public float blizzardBuff_damageResistance_water = 0.1f;
    public float blizzardBuff_damageResistance_other = 0.5f;
    public GameObject blizzardBuff_critVfxPrefab;
    public float blizzardBuff_critChanceAdder = 0.4f;
    AttributeModifier blizzardBuff_critChanceModifier;

    public int BlizzardInterval {
        get {
            // The interval shrinks by 4 per level from 36: level 1 gives 36 seconds, level 8 gives
            // 8, and higher levels stay at the minimum of 8.
            int res = blizzardIntervalBase + (level - 1) * blizzardIntervalReduction;
            return Mathf.Max(blizzardIntervalMin, res);
        }
    }

    public float ChillEffect_degree {
        get {
            // Level 1 gives 0.75 and level 5 gives 0.55; from level 13 on it stays at 0.15.
            float res = chillEffect_baseDegree + (level - 1) * chillEffect_Incremeent;
            return Mathf.Max(chillEffect_minDegree, res);
        }
    }

    public float DamageMultiplier {
        get {
            // Below level 3 the multiplier is zero. Level 5 gives 2 + 2 × 1 = 4, plus the tier-2
            // growth value.
            if (level < 3) {
                return 0f;
            } else {
                return (baseDamageMultiplier + (level - 3) * damageIncrement) + damageMulToFireEnemy_tier2.finalValue(level);
            }
        }
    }

    public override int Level {
        get => base.Level;
        set {
            base.Level = value;
            // Only turns the flag on; a lower level later leaves it set.
            if (level >= 3) {
                dealDamageToFireEnemies = true;
            }
        }
    }
    private void Awake() {
        blizzardBuff_critChanceModifier = new AttributeModifier(blizzardBuff_critChanceAdder, AttributeModifierAlgorithmType.Addition);
    }

    void OnEnable() {
        StartCoroutine(BlizzardCoroutine());
        DamagableShip.beforeSufferDamage += DamagableShip_beforeSufferDamage;
    }

    void OnDisable() {
        blizzardEnabled = false;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
        DamagableShip.beforeSufferDamage -= DamagableShip_beforeSufferDamage;

        if (level >= blizzardBuff_level) {
            RemoveCriticalChanceFromWaterHeroes();
        }
    }

    IEnumerator BlizzardCoroutine() {
        yield return new WaitForSeconds(initBlizzardDelay);

        // Read once here, so a level change after the initial delay does not change the chill
        // degree for this run of the coroutine.
        chillParam.initDegree = this.ChillEffect_degree;
        chillParam.duration = blizzardDuration;

        while (enabled)
        {
            blizzardEnabled = true;


            if (blizzardPrefab != null && blizzardInstance == null) {
                blizzardInstance = Instantiate(blizzardPrefab);
            }

            if (blizzardInstance != null) {
                // The prefab's own position serves as an offset from the current stage.
                blizzardInstance.transform.position = blizzardPrefab.transform.position + SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
                blizzardInstance.SetActive(true);
            }

            var alivedZombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
            foreach (GameObject zombie in alivedZombies) {
                AddChillEffect(zombie);
            }

            // Runs alongside the wait below, for the same duration.
            StartCoroutine(BlizzardDamageCoroutine(blizzardDuration));

            // Subscribed only during the blizzard window, so zombies that activate between
            // blizzards are not chilled; the handler is removed after the wait.
            ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;

            if (level >= blizzardBuff_level) {
                AddCriticalChanceToWaterHeroes();
            }

            yield return new WaitForSeconds(blizzardDuration);
            if (blizzardInstance != null) {
                blizzardInstance.SetActive(false);
            }
            ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
            blizzardEnabled = false;

            if (level >= blizzardBuff_level) {
                RemoveCriticalChanceFromWaterHeroes();
            }

            // Time from the end of one blizzard to the start of the next; at level 1 a full cycle
            // takes 6 + 36 = 42 seconds.
            yield return new WaitForSeconds(this.BlizzardInterval);
        }
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie) {
        AddChillEffect(zombie.gameObject);
    }

    private void DamagableShip_beforeSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData) {
        // Scales the damage in place through the ref parameter before the ship takes it, rounding
        // up: 25 damage with the Water factor 0.1 becomes 3, and with 0.5 it becomes 13.
        if (this.level >= blizzardBuff_level && this.blizzardEnabled) {
            Character c = ship.GetClassInstance();
            float multiplier = c.Element == ElementType.Water
                ? this.blizzardBuff_damageResistance_water
                : this.blizzardBuff_damageResistance_other;

            int damage = damageData.damage;
            damage = Mathf.CeilToInt(damage * multiplier);
            damageData.damage = damage;

            if (this.blizzardBuff_damageResistance_vfx != null) {
                this.blizzardBuff_damageResistance_vfx.transform.position = c.MyGameObject.transform.position;
                this.blizzardBuff_damageResistance_vfx.Play();
            }
        }
    }

    private void AddCriticalChanceToWaterHeroes() {
        // Any exception ends the whole loop and is logged, so heroes after the failing one get no
        // buff.
        try {
            var heros = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
            foreach (Hero hero in heros) {
                if (hero.Element != ElementType.Water) {
                    continue;
                }

                hero.GetAttribute((int)CharacterAttributeName.CritChance).AddModifier(this.blizzardBuff_critChanceModifier);
                HeroLogic logic = hero.MyGameObject.GetComponent<HeroLogic>();
                logic.AddBuffFx(SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.blizzardBuff_critVfxPrefab, hero.MyGameObject.transform.position));
            }
        } catch {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                Debug.LogErrorFormat("Failed to add critical chance buff to water heros.");
            }
        }
    }

    private void RemoveCriticalChanceFromWaterHeroes() {
        // Mirrors the add, with the same Water filter; the effect is removed by the prefab's name.
        try {
            var heros = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
            foreach (Hero hero in heros) {
                if (hero.Element != ElementType.Water) {
                    continue;
                }

                hero.GetAttribute((int)CharacterAttributeName.CritChance).RemoveModifier(this.blizzardBuff_critChanceModifier);
                HeroLogic logic = hero.MyGameObject.GetComponent<HeroLogic>();
                logic.RemoveBuffFx(this.blizzardBuff_critVfxPrefab.name);
            }
        } catch {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                Debug.LogErrorFormat("Failed to remove critical chance buff from water heros.");
            }
        }
    }

    void AddChillEffect(GameObject zombie) {
        BattleEffectChill chillEffect = (BattleEffectChill)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, chillParam,
            Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
        if (chillEffect != null) {
            // Lets this chill turn into a freeze; the flag is set on each pooled instance taken
            // here.
            chillEffect.canUpgradeToFreeze = true;
            ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => {
                x.Add(chillEffect);
            });
        }
    }

    private IEnumerator BlizzardDamageCoroutine(float duration)
    {
        // Ticks once a second: a duration of 6 gives six ticks, the first at once and the last
        // five seconds in.
        while (duration > 0)
        {
            if (SingleInstance<BattleController>.Instance.CurrentStage != null)
            {
                // Refreshed on each tick, so a level change during a blizzard alters the next
                // tick's damage.
                this.damageParam.elementMultiplier = this.DamageMultiplier;
                for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
                {
                    var z = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
                    var elementalLogic = z.GetComponent<IElemental>();
                    // Only Fire-element zombies take this damage; the target character stays null
                    // if the zombie lacks the reference component.
                    if (elementalLogic != null && elementalLogic.GetElement() == ElementType.Fire)
                    {
                        Character characterToReceiveDamage = null;
                        var logicRef = z.GetComponent<IAttributeContainerReference<Character>>();
                        if (logicRef != null)
                        {
                            characterToReceiveDamage = logicRef.GetClassInstance();
                        }

                        var damageData = DamageCalculator.Calculate(this.owner, characterToReceiveDamage, 1f, gameObject, this.damageParam);
                        ExecuteEvents.Execute<IOnAppyDamage>(z, null, (x, y) => { x.OnApplyDamage(damageData, true); });
                    }

                }
            }
            yield return new WaitForSeconds(1f);
            duration--;
        }
    }
}
