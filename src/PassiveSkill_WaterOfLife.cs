/*
 * Changes how the player ship takes damage from Water and Electricity zombies. Once per enable, on
 * battle start, it hooks the ship's pre-damage event. Water zombie hits are turned into a heal.
 * From level 3 such a heal also chills and damages a random zombie, and from level 5 the heal is
 * multiplied when the hero's HP is low. Electricity zombie hits are raised by a level-scaled
 * percentage. The Level setter caches the heal, lightning and chill values.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PassiveSkill_WaterOfLife : PassiveSkill
{
    [Header("Level 1-5")]
    public float baseHealPercent;
    public float healPercentPerLevel;
    public float baseLightningPercent;
    public float lightningPercentPerLevel;

    [Header("Level 3-5")]
    public float baseDamageWhenHealedScaling;
    public float damageWhenHealedScalingPerLevel;
    public float baseChillTime;
    public float chillTimePerLevel;

    [Header("Level 5")]
    public float doubleHealRequirement;
    public float quadrupleHealRequirement;

    /// <summary>
    /// Scaled by the hero's high-level magic at call time. For example, base 1, 0.5 per level,
    /// Level 5 and magic 30 give (1 + 0.5 * 2) * 30 = 60.
    /// </summary>
    protected float calculatedDamagedWhenHealedScaling
    {
        get
        {
            if (Level>= 3)
            {
                return (baseDamageWhenHealedScaling + damageWhenHealedScalingPerLevel * (Level - 3)) * (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_HighLevelMagic.CurrentValue);
            }
            else
            {
                return 0f;
            }
        }
    }

    protected float calculatedHealPercent;
    protected float calculatedLightningPercent;
    protected float calculatedChillTime;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;

            calculatedHealPercent = baseHealPercent + healPercentPerLevel * (value-1);
            calculatedLightningPercent = baseLightningPercent + lightningPercentPerLevel * (value - 1);
            if (value >= 3)
            {
                calculatedChillTime = baseChillTime + chillTimePerLevel * (value - 3);
            }
            else
            {
                // Below level 3 the chill time is 1. Chill is only applied from level 3, through
                // damageRandomZombie.
                calculatedChillTime = 1;
            }
        }
    }

    private void OnEnable()
    {
        BattleController.OnBattleBegan += onBattleBegan;
        
    }

    private void OnDisable()
    {
        BattleController.OnBattleBegan -= onBattleBegan;
        // Unsubscribing here while subscription happens on battle start; registered is cleared, so
        // after a disable and re-enable the handler is added again on the next battle.
        DamagableShip.beforeSufferDamage -= beforeShipSufferDamage;
        registered = false;
    }

    /// <summary>
    /// This guards against adding the handler twice across several battle starts within one enable.
    /// </summary>
    bool registered;

    void onBattleBegan() {
        //DamagableShip.beforeSufferDamage registered when battle begins
        if (!registered)
        {
            DamagableShip.beforeSufferDamage += beforeShipSufferDamage;
            registered = true;
        }
    }

    void beforeShipSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData) {
        //if water element attack,than act as a heal
        if (damageData.damage > 0 && damageData.source != null)
        {
            ZombieLogic zombieSource = damageData.source.GetComponent<ZombieLogic>();
            if (zombieSource != null)
            {
                if (zombieSource.ZombieInstance.Element == ElementType.Water)
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                    {
                        Debug.Log("Heal the player due to water source");
                    }
                    // The water hit is cancelled here; its damage is turned into the heal.
                    healPlayer(damageData);
                    damageData.damage = 0;
                }
                // Only one branch can apply because a zombie has a single element. Example: 40
                // damage with a 0.5 lightning percent becomes 40 + 20 = 60.
                if (zombieSource.ZombieInstance.Element == ElementType.Electricity)
                {
                    Debug.LogFormat("Receive {0} more damage from lightning source", (int)(damageData.damage * calculatedLightningPercent));
                    damageData.damage += (int)(damageData.damage * calculatedLightningPercent);
                }
            }
        }
    }

    private void healPlayer(CalculatedDamageData incomingDamageData)
    {
        // The heal is computed from the incoming hit's damage. For example, 50 damage at 0.4 heals
        // 20.
        int healAmt = (int)(incomingDamageData.damage * calculatedHealPercent);
        if (Level >= 3)
        {
            damageRandomZombie();

            if (Level >= 5)
            {
                // The quadruple threshold is checked first, so an HP fraction below both
                // thresholds gives a heal of 4 times, not 8. For example, 20 of 100 HP is 0.2;
                // below a 0.25 requirement, a heal of 20 becomes 80.
                if (((float)Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.CurrentHP / Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.MaxHP) < quadrupleHealRequirement)
                {
                    healAmt *= 4;
                }
                else if (((float)Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.CurrentHP / Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.MaxHP) < doubleHealRequirement)
                {
                    healAmt *= 2;
                }
            }
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.OnHealed(healAmt, HealingLevel.Low);
    }

    private void damageRandomZombie() {
        CalculatedDamageData damageData = new CalculatedDamageData();
        damageData.damage = (int)calculatedDamagedWhenHealedScaling;
        damageData.source = owner.MyGameObject;

        var levelLogic = SingleInstance<BattleController>.Instance.CurrentStage;
        GameObject randomZombie = levelLogic.alivedZombies[Random.Range(0, levelLogic.alivedZombies.Count)];
        if (ExecuteEvents.CanHandleEvent<IEffectable>(randomZombie)) {
            if (Level >= 3) {
                var effectable = randomZombie.GetComponent<EffectableObject>();
                // The chill check happens before this call adds its own chill. Damage is therefore
                // doubled only for zombies already chilled or frozen, turning 60 into 120.
                if (effectable.ContainsEffect(BattleEffectName.chill) || effectable.ContainsEffect(BattleEffectName.frozen)) {
                    damageData.damage = damageData.damage * 2;
                }
            }
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, owner);
            if (effect != null) {
                effect.param.duration = calculatedChillTime;
                effect.param.initDegree = 1f;
                ExecuteEvents.Execute<IEffectable>(randomZombie, null, (x, y) => x.Add(effect, false));
            }
        }
        // The damage is applied after the chill is added, and it is sent even when the zombie
        // cannot take effects.
        ExecuteEvents.Execute<IOnAppyDamage>(randomZombie, null, (x, y) => x.OnApplyDamage(damageData, true));
    }

}
