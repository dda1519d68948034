/*
 * Boosts the current player's heroes once a battle has begun, as long as at least one of them is
 * of the Nature element. From level 5 it also lengthens shocks that non-zombie senders put on
 * enemies. OnEnable starts a coroutine and subscribes to the global battle-effect event. The
 * coroutine waits for the battle, builds multiplicative modifiers from the current level, and
 * applies them to every hero along with a buff effect. OnDisable removes the modifiers,
 * unsubscribes and destroys the spawned effects. At level 10 each lengthened shock also adds a
 * fully stacked poison whose duration scales with the shock's.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PassiveSkill_Capacitor : PassiveSkill
{
    /// <summary>
    /// Levels 1-5 rise by 0.05 per level, from 1.08 at level 1 to 1.28 at level 5. Levels 6-10 are
    /// fixed values stepping by 0.15 up to 2. Any other level gives 1, a neutral multiplier.
    /// </summary>
    private float atkFactor { get { switch (level) { case 1: case 2: case 3: case 4: case 5: return 1.03f + 0.05f * level; case 6: return 1.4f; case 7: return 1.55f; case 8: return 1.7f; case 9: return 1.85f; case 10: return 2f; default: return 1f; } } }
    /// <summary>
    /// Levels 1-5 are centred on level 3 at 0.98 and step by 0.15 per level, so level 4 gives 1.13
    /// and level 5 gives 1.28. The modifier is only built from level 4. Levels 6-10 use the same
    /// values as the attack table.
    /// </summary>
    private float mgcFactor { get { switch (level) { case 1: case 2: case 3: case 4: case 5: return 0.98f + 0.15f * (level - 3); case 6:return 1.4f; case 7: return 1.55f; case 8: return 1.7f; case 9: return 1.85f; case 10: return 2f; default: return 1f; } } }
    private bool activeShockDurationUp { get { return level >= 5; } }
    private const float shockDurationMultiplier = 2f;
    private bool activeMagicBoost { get { return level >= 4; } }
    private bool activePoison { get { return level >= 10; } }
    private const float poisonShockRatio = 5f;
    public GameObject fx_buff;
    private GameObject fx_buff_instance;
    private List<GameObject> fx_buff_instances = new List<GameObject>();

    AttributeModifier atkModifier;
    AttributeModifier mgcModifier;
    AttributeModifier shockDurationModifier;

    void OnEnable()
    {
        StartCoroutine(DelayStart());
        EffectableObject.OnBattleEffectAdded += EffectableObject_OnBattleEffectAdded;
    }

    void OnDisable() {
        foreach (var hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros) {
            hero.Attribute_HighLevelAttack.RemoveModifier(atkModifier);
            if (activeMagicBoost)
                hero.Attribute_HighLevelMagic.RemoveModifier(mgcModifier);
        }
        EffectableObject.OnBattleEffectAdded -= EffectableObject_OnBattleEffectAdded;

        foreach (var fx in fx_buff_instances)
            Destroy(fx);
        fx_buff_instances.Clear();
    }

    IEnumerator DelayStart() {
        yield return new WaitUntil(() => BattleController.Instance.IsBattleBegan);
        atkModifier = new AttributeModifier(atkFactor, AttributeModifierAlgorithmType.LinearMultiplication);
        if (activeMagicBoost)
            mgcModifier = new AttributeModifier(mgcFactor, AttributeModifierAlgorithmType.LinearMultiplication);
        if (activeShockDurationUp) 
            shockDurationModifier = new AttributeModifier(shockDurationMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);

        if (GlobalGameController.Instance.CurrentPlayer.heroSequence.heros.FindIndex(x => x.Element == ElementType.Nature) >= 0) {
            foreach (var hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros) {
                // Each hero gets its own effect instance, and each one is kept for
                // destroying on disable.
                fx_buff_instance = Instantiate(fx_buff);
                fx_buff_instances.Add(fx_buff_instance);
                hero.MyGameObject.GetComponent<HeroLogic>().AddBuffFx(fx_buff_instance);
                hero.Attribute_HighLevelAttack.AddModifier(atkModifier);
                if (activeMagicBoost)
                    hero.Attribute_HighLevelMagic.AddModifier(mgcModifier);
            }
        }
    }

    private void EffectableObject_OnBattleEffectAdded(EffectableObject effectableObj, BattleEffect effect)
    {
        // Shocks are lengthened only from level 5 on. The nested checks limit this to shocks on
        // enemy-layer objects that come from a known sender which is not a Zombie.
        if (activeShockDurationUp && shockDurationModifier.value != 0)
            if (effect.EffectName == BattleEffectName.shock) // If shocked
                if (CustomMethods.HasLayer(effectableObj.gameObject, GlobalSettings.enemyLayer)) // If zombie is shocked 
                    if (effect.Sender != null) // If shock sender is known
                        if (!(effect.Sender is Zombie)) // If shocked sender is not a zombie 
                        {
                            effect.DurationAttribute.AddModifier(shockDurationModifier);
                            // The time is reset after the modifier is added, so the shock restarts
                            // from its lengthened maximum instead of keeping the time already
                            // elapsed.
                            effect.ResetTimeToMaxDuration();

                            if (activePoison)
                            {
                                // The poison lasts five times effect.Duration as read at this
                                // point; for example, 6 seconds gives a 30-second poison, applied
                                // at a single stack before being raised to its maximum stack
                                // level.
                                BattleEffect.BasicParam param = new BattleEffect.BasicParam(poisonShockRatio * effect.Duration, 1, false);
                                BattleEffect poison = BattleEffectPool.Instance.Get
                                    (BattleEffectName.poisoned, param);
                                effectableObj.Add(poison, false);
                                poison.AddStack(poison.MaxStackLevel);
                            }
                        }
    }
}
