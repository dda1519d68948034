/*
 * Strikes zombies with lightning each time the combo count reaches a multiple of a level-dependent
 * threshold. The combo handler decides how many bolts to fire. From againtStrongestZombie_level,
 * the first bolt targets the zombie with the most current HP; the rest go to random living
 * zombies. SpawnLightning spawns the effect, computes element damage through DamageCalculator,
 * delivers it, and shocks the zombie if it survives. Damage, shock duration, a triple-damage
 * chance and extra bolts all grow with level.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_ComboLightningBolt : PassiveSkill {

    public int baseRequiredComboNum = 30;
    public int requiredComboNumReducePerLevel = -3;
    public int minRequiredComboNum = 7;
    public float baseDamageMultiplier = 2f;
    public float damageMultiplierIncrement = 0.4f;
    public SkillGrowableValue_Float damageMultiplierIncrement_tier2;

    [Header("Shock")]
    public int baseShockDuration = 3;
    public int shockDurationIncrement = 1;
    public int maxShockDuration = 7;

    /// <summary>
    /// Before the tier-2 term, level 1 gives 2.0 and level 5 gives 3.6; the tier-2 growable value
    /// is added on top.
    /// </summary>
    public float DamageMultiplier { get { return baseDamageMultiplier + (level-1) * damageMultiplierIncrement + damageMultiplierIncrement_tier2.finalValue(level); } }
    /// <summary>
    /// Gives 3 seconds at level 1 and one more per level, capped at 7 from level 5 on.
    /// </summary>
    public int ShockDuration { get { int duration = baseShockDuration + (level - 1) * shockDurationIncrement; duration = Mathf.Min(duration, maxShockDuration); return duration; } }
    public int RequiredComboNum
    {
        get {
            int requiredCombo = baseRequiredComboNum + requiredComboNumReducePerLevel * (Mathf.Min(MaxLevel, level) - 1);
            requiredCombo = Mathf.Max(minRequiredComboNum, requiredCombo);
            return requiredCombo;
        }
    }

    public GameObject fx_lightning_prefab;

    private CalculatedDamageData damageData;
    public DamageCalculator.Param damageParam;
    private BattleEffect.BasicParam shockEffect_param;

    [Header("Against strongest zombie first")]
    public int againtStrongestZombie_level = 3;
    [Header("Triple damage")]
    public int tripleDamage_level = 5;
    public int tripleDamage_baseChance = 50;
    public int tripleDamage_chancePerCombo = 5;
    [Header("Mutiple Bolts")]
    public int multiBolt_level = 10;
    public int multiBolth_elementalAttackToBoltAmount = 100;

    void OnEnable () {
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
	}

    private void OnDisable()
    {
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    void SpawnLightning(GameObject zombie)
    {
        Vector3 position = zombie.transform.position;
        position.y = 0.1f;

        GameObject spawned = BattleController.Instance.gameObjectPool.Spawn(fx_lightning_prefab, position, fx_lightning_prefab.transform.rotation);
        if (spawned != null)
        {
            IHealth health = zombie.GetComponent<IHealth>();
            if (!health.IsDead)
            {
                // Apply damage
                damageParam.elementMultiplier = DamageMultiplier;
                // The receiver stays null when the zombie has no attribute container reference.
                Character reciever = null;
                var attr = zombie.GetComponent<IAttributeContainerReference<Character>>();
                if (attr != null)
                    reciever = attr.GetClassInstance();

                float damageMulti = 1f;
                if (level >= tripleDamage_level)
                {
                    // The roll is out of 1000, so the base chance of 50 means 5%, and each current
                    // combo adds 0.5%. At 30 combos the chance is 200 in 1000, or 20%.
                    int roll = Random.Range(0, 1000);
                    int tripleChance = tripleDamage_baseChance + BattleController.Instance.comboManager.CurrentCombo * tripleDamage_chancePerCombo;
                    if (roll < tripleChance)
                    {
                        damageMulti = 3;
                    }
                }

                damageData = DamageCalculator.Calculate(owner, reciever, damageMulti, gameObject, damageParam);

                ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) => {
                    x.OnApplyDamage(damageData, true);
                });


                // Health is checked again because the damage just applied may have killed the
                // zombie.
                if (!health.IsDead)
                {
                    // Apply shock effect
                    shockEffect_param.duration = ShockDuration;
                    BattleEffect shockEffect = BattleEffectPool.Instance.Get(BattleEffectName.shock, shockEffect_param, owner);

                    ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => {
                        x.Add(shockEffect);
                    });
                }
            }
        }
    }

    void SpawnLightningAtRandomZombie(bool againstStrongestZombie)
    {
        GameObject zombie = null;
        if (level >= againtStrongestZombie_level && againstStrongestZombie==true)
        {
            // Starting at 0 means only a zombie with HP above zero can be picked. On a tie, the
            // first zombie in the list wins.
            int maxHealth = 0;
            foreach (GameObject a in BattleController.Instance.CurrentStage.alivedZombies)
            {
                IHealth health = a.GetComponent<IHealth>();
                if (health.CurrentHP > maxHealth)
                {
                    zombie = a;
                    maxHealth = health.CurrentHP;
                }
            }
        }
        else zombie = CustomMethods.GetRandomItemFromList(BattleController.Instance.CurrentStage.alivedZombies);
        

        if (zombie != null)
        {
            SpawnLightning(zombie);
        }
    }

    private void ComboManager_OnComboAdded(int curCombo)
    {
        if (curCombo % RequiredComboNum == 0 && fx_lightning_prefab != null)
        {
            int boltNum = 1;
            if (level >= multiBolt_level) {
                // Each full 100 of element attack adds a bolt; for example, 250 element attack
                // gives 1 + 2 = 3 bolts.
                boltNum += Mathf.FloorToInt(owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue / multiBolth_elementalAttackToBoltAmount);
            }

            for (int i = 0; i < boltNum; i++)
            {
                // Only the first bolt may target the strongest zombie. Later bolts pick at random,
                // so several bolts can hit the same zombie.
                bool isFirstBolt = false;
                if (i == 0) isFirstBolt = true;

                SpawnLightningAtRandomZombie(isFirstBolt);
            }
        }
    }
}
