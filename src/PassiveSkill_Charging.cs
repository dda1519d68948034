/*
 * Buffs Water-element heroes once a battle has begun: attack is multiplied, magic from level 4,
 * and health from level 6, with the hero's MaxHP resynced to the modified health attribute. The
 * coroutine started in OnEnable waits for the battle, builds the modifiers from the current level
 * and applies them to the Water heroes already in the sequence. Heroes added mid-battle get the
 * same buff through the hero-added event. At level 10, Water element damage on a living zombie may
 * shock it for 3 seconds. OnDisable unsubscribes, strips the modifiers from the Water heroes and
 * resets their MaxHP from the health attribute.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_Charging : PassiveSkill
{
    /// <summary>
    /// Linear in level: level 1 gives 1.10 and level 10 gives 1.55.
    /// </summary>
    private float atkFactor { get { return 1.05f + 0.05f * (level); } }
    private float mgcFactor { get { switch (level) { case 4: return 1.15f; case 5: return 1.3f; case 6: return 1.4f; case 7: return 1.5f; case 8: return 1.6f; case 9: return 1.7f; case 10: return 1.8f; default: return 1f; } } }
    private bool activeMagicBoost {  get { return level >= 4; } }

    private bool activeWaterHeroHealthier { get { return level >= 6; } }

    private bool activeWaterDamageAlsoShock {  get { return level >= 10; } }
    private const float shockChance = 0.3f;
    private const float shockDuration = 3f;

    /// <summary>
    /// Adds 0.2 per level, from 1.2 at level 6 to 2.0 at level 10. Below level 6 it is neutral and
    /// the health modifier is never created.
    /// </summary>
    private float healthFactor { get { switch (level) { case 6: return 1.2f; case 7: return 1.4f; case 8: return 1.6f; case 9: return 1.8f; case 10: return 2.0f; default: return 1f; }; } }

    public GameObject fx_buff;
    private GameObject fx_buff_instance;

    AttributeModifier atkModifier; 
    AttributeModifier mgcModifier;
    AttributeModifier healthModifier;

    void OnEnable()
    {
        HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
        DamagableZombieLogic.OnZombieDamaged += DamagableZombieLogic_OnZombieDamaged;

        StartCoroutine(DelayStart());
    }

    private void DamagableZombieLogic_OnZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageData)
    {
        if (activeWaterDamageAlsoShock)
            if (damageData.elementDamage > 0)
                if (damageData.elementType == ElementType.Water) {
                    // A roll below shockChance (0.3) shocks the zombie, so roughly three
                    // qualifying hits in ten.
                    float roll = UnityEngine.Random.Range(0f, 1f);
                    if (roll < shockChance) {
                        IHealth health = zombie.GetComponent<IHealth>();
                        BattleEffect.BasicParam effectParam = new BattleEffect.BasicParam();
                        if (!health.IsDead) {
                            effectParam.duration = shockDuration;
                            BattleEffect shockEffect = BattleEffectPool.Instance.Get(BattleEffectName.shock, effectParam, owner);

                            // The shock is delivered through Unity's event system to whatever
                            // IEffectable handler the zombie's GameObject carries.
                            ExecuteEvents.Execute<IEffectable>(zombie.gameObject, null, (x, y) => {
                                x.Add(shockEffect);
                            });
                        }
                    }
                }
    }

    void OnDisable () {
        HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
        DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;

        foreach (var hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros) {
            if (hero.Element == ElementType.Water) {
                hero.Attribute_HighLevelAttack.RemoveModifier(atkModifier);
                if (activeMagicBoost) 
                    hero.Attribute_HighLevelMagic.RemoveModifier(mgcModifier);
                if (activeWaterHeroHealthier)
                {
                    hero.GetAttribute(CharacterAttributeName.Health).RemoveModifier(healthModifier);
                    // MaxHP is an int set from the attribute, so it must be set again after the
                    // modifier is removed, or the hero keeps the boosted maximum.
                    hero.MyGameObject.GetComponent<IHealth>().MaxHP = (int)hero.GetAttribute(CharacterAttributeName.Health).CurrentValue;
                }
            }
            
        }
        Destroy(fx_buff_instance);
    }

    IEnumerator DelayStart() {
        yield return new WaitUntil(() => BattleController.Instance.IsBattleBegan);
        atkModifier = new AttributeModifier(atkFactor, AttributeModifierAlgorithmType.LinearMultiplication);
        if (activeMagicBoost)
            mgcModifier = new AttributeModifier(mgcFactor, AttributeModifierAlgorithmType.LinearMultiplication);
        if (activeWaterHeroHealthier)
            healthModifier = new AttributeModifier(healthFactor, AttributeModifierAlgorithmType.LinearMultiplication);

        foreach (var hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros) {
            if (hero.Element == ElementType.Water) {
                AddBuffToHero(hero);
            }
        }
    }

    private void HeroSequence_OnHeroAddedInBattle(Hero hero) {
        if (hero.Element == ElementType.Water) {
            AddBuffToHero(hero);
        }
    }

    /// <summary>
    /// Used by both the battle-start pass and the hero-added event. Attack is always modified;
    /// magic and health are modified only when their level gates are met. The same modifier
    /// instances are shared by every buffed hero.
    /// </summary>
    private void AddBuffToHero(Hero hero) 
    {
        fx_buff_instance = Instantiate(fx_buff);
        hero.MyGameObject.GetComponent<HeroLogic>().AddBuffFx(fx_buff_instance);
        hero.Attribute_HighLevelAttack.AddModifier(atkModifier);
        if (activeMagicBoost)
            hero.Attribute_HighLevelMagic.AddModifier(mgcModifier);
        if (activeWaterHeroHealthier)
        {
            hero.GetAttribute(CharacterAttributeName.Health).AddModifier(healthModifier);
            hero.MyGameObject.GetComponent<IHealth>().MaxHP = (int)hero.GetAttribute(CharacterAttributeName.Health).CurrentValue;
        }
    }
}
