/*
 * A passive skill that, once a battle begins, lowers each hero's maximum and current HP by a
 * level-scaled fraction and reduces elemental damage the ship suffers. It also periodically adds
 * an attribute modifier to every hero, scaled by how many zombies are burning, and from level 6
 * can add combo when burns start or tick. The Level setter precomputes the calculated* fields that
 * the handlers read, so these values change only when Level is assigned. OnEnable subscribes the
 * static event handlers and starts two coroutines, both of which first wait for BattleController
 * to report that the battle has begun.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_BurningHeart : PassiveSkill
{
    [Header("Level 1-5")]
    public GameObject auraVfxPrefab;
    protected GameObject auraInstance;
    public float baseHealthPercentLost;
    public float healthPercentLostPerLevel;
    public float baseFireDamageReduction;
    public float fireDamageReductionPerLevel;

    [Header("Level 3-5")]
    public float baseWaterDamageReduction;
    public float waterDamageReductionPerLevel;

    public float baseElectricDamageReduction;
    public float electricDamageReductionPerLevel;

    public float baseNatureDamageReduction;
    public float natureDamageReductionPerLevel;

    public float baseManaRegenPerBurningZombie;
    public float manaRegenPerBurningZombiePerLevel;

    /// <summary>
    /// Sets both the countdown between modifier applications and the modDuration written into
    /// attributeModifierData.
    /// </summary>
    public float calculateManaRegenEveryXSeconds;
    public CharacterAttributeModifier attributeModifierData;
    protected AttributeModifier attributeModifier;

    [Header("Level 6-10")]
    public float L6_BaseComboChanceOnIgnite = 0.3f;
    public float L6_ComboChancePerLevel = 0.1f;

    [Header("Level 5")]
    public float comboRequiredToIgnite;
    public float igniteDuration;
    public float damageScalePerBurningZombie;
    public float L6_fireDamageReductionPerLevel;
    public float L6_waterDamageReductionPerLevel;
    public float L6_electricDamageReductionPerLevel;
    public float L6_natureDamageReductionPerLevel;
    [Header("Level 10")]
    public float L10_BurnDamageComboChance = 0.10f;

    /// <summary>
    /// These are written only by the Level setter and read by the damage, health and combo
    /// handlers.
    /// </summary>
    protected float calculatedHealthPercentLost;
    protected float calculatedFireDamageReduction;
    protected float calculatedWaterDamageReduction;
    protected float calculatedElectricDamageReduction;
    protected float calculatedNatureDamageReduction;
    protected float calculatedManaRegenPerBurningZombie;
    protected float calculatedL6ComboChanceOnIgnite;

    /// <summary>
    /// Read fresh on each access, so it follows the current hero's HighLevelMagic value at the
    /// moment of use.
    /// </summary>
    protected float calculatedDamagePer5Combo
    {
        get
        {
            return damageScalePerBurningZombie * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_HighLevelMagic.CurrentValue;
        }
    }
    bool registered;
    /// <summary>
    /// Recounts the burning zombies on every read instead of caching the count.
    /// </summary>
    protected virtual float ModifierValue
    {
        get
        {
             return calculateManaRegen();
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

            // Level is clamped to 0–5, so these stop growing at level 5. With a base of 0.1, 0.02
            // per level and level 4, the result is 0.1 + 0.02 × 3 = 0.16.
            calculatedHealthPercentLost = baseHealthPercentLost + (healthPercentLostPerLevel) * (Mathf.Clamp(value, 0, 5) - 1);
            calculatedFireDamageReduction = baseFireDamageReduction + (fireDamageReductionPerLevel) * (Mathf.Clamp(value, 0, 5) - 1);

            if (Level >= 3)
            {
                // These start at their base at level 3 and grow through level 5.
                calculatedWaterDamageReduction = baseWaterDamageReduction + (waterDamageReductionPerLevel) * (Mathf.Clamp(value, 0, 5) - 3);
                calculatedElectricDamageReduction = baseElectricDamageReduction + (electricDamageReductionPerLevel) * (Mathf.Clamp(value, 0, 5) - 3);
                calculatedNatureDamageReduction = baseNatureDamageReduction + (natureDamageReductionPerLevel) * (Mathf.Clamp(value, 0, 5) - 3);
                calculatedManaRegenPerBurningZombie = baseManaRegenPerBurningZombie + (manaRegenPerBurningZombiePerLevel) * (Mathf.Clamp(value, 0, 5) - 3);

                if (Level >= 6)
                {
                    // From level 6, each level above 5 adds on top of the level-5 value; level 8
                    // adds three steps.
                    calculatedFireDamageReduction += L6_fireDamageReductionPerLevel * (value - 5);
                    calculatedWaterDamageReduction += L6_waterDamageReductionPerLevel * (value - 5);
                    calculatedElectricDamageReduction += L6_electricDamageReductionPerLevel * (value - 5);
                    calculatedNatureDamageReduction += L6_natureDamageReductionPerLevel * (value - 5);
                }
            }
            else
            {
                // These are zeroed below level 3 so that a lowered level does not keep earlier
                // values.
                calculatedWaterDamageReduction = 0;
                calculatedElectricDamageReduction = 0;
                calculatedNatureDamageReduction = 0;
                calculatedManaRegenPerBurningZombie = 0;
            }

            if (Level >= 6)
            {
                // Level 6 gives 0.3 and level 10 gives 0.3 + 0.1 × 4 = 0.7 with the defaults.
                calculatedL6ComboChanceOnIgnite = L6_BaseComboChanceOnIgnite + L6_ComboChancePerLevel * (value - 6);
            }
            else
            {
                calculatedL6ComboChanceOnIgnite = 0;
            }
        }
    }

    private void OnEnable()
    {
        BattleController.OnBattleBegan += onBattleBegan;
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        // Heroes that join mid-battle get the same HP cut. Unlike DelayStart, this path does not
        // check for the onePunchMan challenge.
        HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
        BattleEffectBurn.onBeginBurn += OnBurnBegin;
        BattleEffectBurn.onBurnTick += OnBurnTick;
        if (registered)
            DamagableShip.beforeSufferDamage += beforeShipSufferDamage;

        StartCoroutine(DelayStart());
        StartCoroutine(calculateManaRegenRoutine());
    }

    private void HeroSequence_OnHeroAddedInBattle(Hero h)
    {
        applyHealthReductionToHero(h);
    }

    private void OnDisable()
    {
        BattleController.OnBattleBegan -= onBattleBegan;
        // Removed here; it is added first in onBattleBegan, guarded by registered, and again on
        // each later enable.
        DamagableShip.beforeSufferDamage -= beforeShipSufferDamage;
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
        BattleEffectBurn.onBeginBurn -= OnBurnBegin;
        BattleEffectBurn.onBurnTick -= OnBurnTick;
    }

    protected virtual IEnumerator DelayStart()
    {
        // Both conditions must hold before the challenge list can be searched.
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.challenges != null);

        // The HP cut is skipped entirely when any challenge has type onePunchMan.
        if (SingleInstance<BattleController>.Instance.challenges.
            FindIndex(lc => lc.type == LevelChallenge.Type.onePunchMan) < 0)
        {
            var heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;

            for (int i = 0; i < heroSequence.heros.Count; i++)
            {
                applyHealthReductionToHero(heroSequence.heros[i]);
            }
        }
    }

    /// <summary>
    /// Sets the hero's maxHpMultiplier, then lowers CurrentHP to the reduced cap without ever
    /// raising it. With MaxHP read as 1000 and a 0.2 loss, a hero at 900 drops to 800, while a hero
    /// at 500 stays at 500.
    /// </summary>
    protected void applyHealthReductionToHero(Hero h)
    {
        IHealth health = h.MyGameObject.GetComponent<IHealth>();

        h.MyGameObject.GetComponent<DamagableHeroLogic>().maxHpMultiplier = (1 - calculatedHealthPercentLost);

        var currentHealth = health.CurrentHP; // note: don't higher than last value
        health.CurrentHP = (int)(health.MaxHP * (1 - calculatedHealthPercentLost));

        if (currentHealth < health.CurrentHP)
        {
            health.CurrentHP = currentHealth;
        }

    }
 
    /// <summary>
    /// The modifier object is taken once after the battle begins and reused on every tick. The
    /// timer counts down by frame time, so the first application comes one full interval after the
    /// battle starts.
    /// </summary>
    protected IEnumerator calculateManaRegenRoutine()
    {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
        attributeModifier = attributeModifierData.Mod;

        float timer = calculateManaRegenEveryXSeconds;

        while (true)
        {
            if (timer <= 0)
            {
                timer = calculateManaRegenEveryXSeconds;
                applyManaRegen();
            }

            timer -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Computes one value for this tick and gives it to each hero by setting it on the shared
    /// attributeModifier and passing that same object to the hero's attribute named by
    /// attributeModifierData.
    /// </summary>
    private void applyManaRegen()
  {
        var heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
      float calculatedValue = ModifierValue;

        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            Hero h = heroSequence.heros[i];

            attributeModifier.value = calculatedValue;
            h.GetAttribute((int)attributeModifierData.attributeName).AddModifier(attributeModifier);
        }
    }

    /// <summary>
    /// Returns 0 below level 3. Otherwise it returns the number of alive zombies that carry the
    /// burn effect times the per-zombie amount; for example, 4 burning zombies at 0.5 give 2. It
    /// also writes the interval into modDuration.
    /// </summary>
    private float calculateManaRegen()
    {       
            if (Level < 3)
                return 0;
            int aliveZombies = 0;
            foreach (GameObject zombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
                if (zombie.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.burn))
                    aliveZombies++;

            attributeModifierData.modDuration = calculateManaRegenEveryXSeconds;
            return aliveZombies * calculatedManaRegenPerBurningZombie;
    }
#region burn_zombie


    /// <summary>
    /// Burns a random alive zombie for igniteDuration at degree 1. It then deals damage equal to
    /// calculatedDamagePer5Combo times the number of burning zombies, attributed to the current
    /// hero's GameObject.
    /// </summary>
    private void igniteZombie()
    {
        GameObject target = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[UnityEngine.Random.Range(0, SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count)];

        BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, owner);
        effect.param.duration = igniteDuration;
        effect.param.initDegree = 1;

        if (effect != null)
            ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effect));

        CalculatedDamageData damageData = new CalculatedDamageData();

        int aliveZombies = 0;
        foreach (GameObject zombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
            if (zombie.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.burn))
                aliveZombies++;

        damageData.damage = (int)((calculatedDamagePer5Combo) * aliveZombies);

        damageData.source = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject;

        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData));
    }
    #endregion
#region Battle_Events

    private void onBattleBegan()
    {
        if (!registered)
        {
            DamagableShip.beforeSufferDamage += beforeShipSufferDamage;
            registered = true;

            // The aura is created only on the first battle start and is placed at the ship's
            // origin as its child.
            auraInstance = GameObject.Instantiate(auraVfxPrefab);
            auraInstance.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.transform);
            auraInstance.transform.localPosition = Vector3.zero;
        }
    }

    private void ComboManager_OnComboAdded(int curCombo)
    {
    }
   
    /// <summary>
    /// Finds the attacker's element from a zombie source, or failing that from the owner of a
    /// GenericAmmo source. It then reduces the hit by the matching fraction, fire at any level and
    /// water, electricity and nature from level 3. For example, 200 fire damage with a 0.25
    /// reduction becomes 150, clamped to 0–100000000.
    /// </summary>
    private void beforeShipSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData)
    {
        if (damageData.damage > 0)
        {
            ZombieLogic zombie = damageData.source.GetComponent<ZombieLogic>();

            ElementType type = ElementType.None;

            if (zombie != null)
                type = zombie.ZombieInstance.Element;

            if (zombie == null && damageData.source.GetComponent<GenericAmmo>() != null && damageData.source.GetComponent<GenericAmmo>().GetOwner() != null)
                type = damageData.source.GetComponent<GenericAmmo>().GetOwner().Element;

            if (type != ElementType.None)
            {
                if (type == ElementType.Fire)
                    damageData.damage = (int)Mathf.Clamp(damageData.damage - (damageData.damage * calculatedFireDamageReduction), 0, 100000000f);


                if (Level >= 3)
                {
                    if (type == ElementType.Water)
                        damageData.damage = (int)Mathf.Clamp(damageData.damage - (damageData.damage * calculatedWaterDamageReduction), 0, 100000000f);

                    if (type == ElementType.Electricity)
                        damageData.damage = (int)Mathf.Clamp(damageData.damage - (damageData.damage * calculatedElectricDamageReduction), 0, 100000000f);

                    if (type == ElementType.Nature)
                        damageData.damage = (int)Mathf.Clamp(damageData.damage - (damageData.damage * calculatedNatureDamageReduction), 0, 100000000f);
                }
            }
        }

    }

    /// <summary>
    /// From level 6, each burn start rolls once against the precomputed chance to add one combo.
    /// </summary>
    private void OnBurnBegin()
    {
        if (Level >= 6)
        {
            if (UnityEngine.Random.Range(0.0f, 1.0f) < calculatedL6ComboChanceOnIgnite)
            {
                SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
            }
        }
    }

    private void OnBurnTick()
    {
        // From level 10, each burn tick has an L10_BurnDamageComboChance chance, 0.1 by default,
        // to add one combo.
        if (Level >= 10)
        {
            if (UnityEngine.Random.Range(0.0f, 1.0f) < L10_BurnDamageComboChance)
            {
                SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
            }
        }
    }
    #endregion
}
