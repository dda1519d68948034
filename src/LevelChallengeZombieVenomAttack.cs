/*
 * Weakens non-boss zombie attacks but poisons a hero each time a zombie damages them.
 * StartTracking rebuilds the attack modifier and the poison parameters from the current level,
 * then subscribes to hero damage and zombie activation. StopTracking unsubscribes both. Each
 * zombie hit takes a poison effect from the pool, sets its damage from the hero's MaxHP and adds
 * it to the hero.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeZombieVenomAttack : LevelChallengeMod
{
    private BattleEffect.BasicParam effectParam;
    private AttributeModifier attackModifier;
    private float poisonDamageMultiplierToHeroHp = 0.05f;

    public LevelChallengeZombieVenomAttack()
    {
        type = Type.zombieVenomAttack;
        // Built here from the level at that time and built again in StartTracking, once the level
        // is set. Level 0 gives 0.3 and level 1 gives 0.6, so a lower value here means less
        // attack. From level 3 on, the multiplier is above 1.
        attackModifier = new AttributeModifier(1 - attackModValue, AttributeModifierAlgorithmType.LinearMultiplication);
        // The duration is fixed when tracking starts, for example 7 seconds at level 1.
        effectParam = new BattleEffect.BasicParam(effect_duration, 1, false);
    }

    private int effect_duration
    {
        get
        {
            // Level 1 gives 7 and level 2 gives 10.
            return 4 + 3*level;
        }
    }

    private float attackModValue
    {
        get
        {
            // Level 1 gives 0.4, shown as 40 in the text.
            return 0.7f - 0.3f*level;
        }
    }
    private int PoisonDamage(Hero hero)
    {
        float damage = hero.MyHealth.MaxHP * poisonDamageMultiplierToHeroHp;
        // A hero with 1200 MaxHP takes 60 from each poison.
        return Mathf.RoundToInt(damage);
    }

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, attackModValue * 100);
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        attackModifier = new AttributeModifier(1 - attackModValue, AttributeModifierAlgorithmType.LinearMultiplication);
        effectParam = new BattleEffect.BasicParam(effect_duration, 1, false);
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking()
    {
        base.StopTracking();
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    private void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData damageData)
    {
        // Only damage whose source is on the enemy layer and tagged as a zombie applies poison.
        if(damageData.source != null
            && CustomMethods.HasLayer(damageData.source, GlobalSettings.enemyLayer)
            && damageData.source.CompareTag(GlobalSettings.tag_zombie))
        {
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, effectParam, null);
            // If the pool returns null, nothing is applied for this hit.
            if(effect != null)
            {
                // The cast requires the pooled poisoned effect to be a BattleEffectPoison. The
                // damage uses the hero's MaxHP at the moment of the hit.
                effect.MaxStackLevel = 10;
                ((BattleEffectPoison)effect).fixedDamage = PoisonDamage(hero);

                // Delivered through ExecuteEvents to each IEffectable on the hero's object.
                ExecuteEvents.Execute<IEffectable>(hero.MyGameObject, null, (x, y)=>
                {
                    x.Add(effect, false);
                });
            }
        }
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        if(zombie.ZombieInstance != null && !zombie.ZombieInstance.IsBoss)
        {
            // Scales attack by 1 - attackModValue, for example 0.6 at level 1.
            zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Attack).AddModifier(attackModifier);
        }
    }
}
