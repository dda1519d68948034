/*
 * This variant of the burn modifier applies a level-configured cursed fire effect to hitLayer
 * targets that accept effects, and adds a stack when one is already present. A direct shot on a
 * target whose effect is lost can kick that target away and notify the effect. From
 * comboLost_level, each combo count that is a multiple of the threshold turns every cursed alive
 * zombie lost. From doom_level, new effects are created with doom enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;

public class BallModifier_CursedFire : BallModifier_Burn
{
#pragma warning disable 649
    [Header("Cursed Fire")]
    public float baseLostEffectInterval = 6f;
    public float lostEffectIntervalReductionPerLevel = -0.5f;
    public float minLostEffectInterval = 4f;

    [Header("Kick lost zombie")]
    public bool doKickLostZombie = false;
    public float kickLostZombieForce = 10000000f;
    public SkillGrowableValue_Float kickLoseZombie_BaseDamageMul;
    public SkillGrowableValue_Float kickLoseZombie_BaseDamageMul_tier2;

    [Header("Combo Lost")]
    public int comboLost_level = 5;
    public SkillGrowableValue_Int comboLost_comboThreshold;

    [Header("Doom Curse")]
    public int doom_level = 10;
    public int doom_delay = 12;
#pragma warning restore 649

    private BattleEffect.BasicParam lostEffect_param;
    private float lostEffectInterval;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            // Writes level directly rather than calling the base setter, so only the clamp and the
            // burn duration update shown here run.
            level = Mathf.Clamp(value, minLevel, MaxLevel);
            burnEffect_param.duration = BurnEffectDuration;

            // With the defaults of 6, -0.5 and a minimum of 4, level 3 gives 5, level 5 gives 4,
            // and level 7 would give 3 but is held at 4.
            lostEffectInterval = Mathf.Max(minLostEffectInterval, baseLostEffectInterval + lostEffectIntervalReductionPerLevel * (level - 1));

            // This is only ever set to true here, so kicking stays on even if the level later
            // drops.
            if (level >= 3)
            {
                doKickLostZombie = true;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    public override void HitTarget(GameObject target)
    {
        // base.HitTarget is not called, so the burn parent's hit handling is replaced entirely.
        if (target.HasLayer(hitLayer.value) && ExecuteEvents.CanHandleEvent<IEffectable>(target))
        {
            // get effectObj
            EffectableObject effectable = target.GetComponent<EffectableObject>();

            BattleEffect effect = effectable.GetEffect(BattleEffectName.cursedFire);
            BattleEffectCursedFire effectBurn = (effect == null) ? null : effect as BattleEffectCursedFire;

            // new a burnEffect object for the target
            if (effectBurn == null)
            {
                // If the pool returns null or an effect of another type, the cast yields null and
                // nothing is added.
                effectBurn = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.cursedFire, burnEffect_param, owner) as BattleEffectCursedFire;

                if (effectBurn != null)
                {
                    effectBurn.OverrideDamageSource = this.gameObject;
                    effectBurn.fireDamageIntervalMod = burnEffect_damageIntervalMod.finalValue(level);
                    effectBurn.fireDamageMultiplierMod = BurnEffectDamageMod;
                    effectBurn.passFireEnergy = 1;

                    // cursed fire affects
                    effectBurn.lost_interval = lostEffectInterval;
                    // The kick area-damage multiplier is the sum of both growable tiers at the
                    // current level.
                    effectBurn.kicked_aoe_damageMultiplier = kickLoseZombie_BaseDamageMul.finalValue(level) + kickLoseZombie_BaseDamageMul_tier2.finalValue(level);

                    if (doOverrideBurnEffectFx && override_fx_burn_prefab != null)
                    {
                        effectBurn.override_fx_burn_prefab = override_fx_burn_prefab;
                    }

                    // The effect is made unpurgeable in both branches, and only the doom fields
                    // depend on doom_level.
                    if (level >= doom_level)
                    {
                        effectBurn.canBePurged = false;
                        effectBurn.doom_enabled = true;
                        effectBurn.doom_delay = doom_delay;
                    }
                    else
                    {
                        effectBurn.canBePurged = false;
                    }

                    // add it to target
                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effectBurn, false));
                }
            }
            // there is already an burnEffect instance on target
            else
            {
                // add stack
                effect.AddStack(1);

                if (doKickLostZombie)
                {
                    if (pinballGameLogic.IsDirectShoot && effectBurn.IsLost)
                    {
                        Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();

                        // The kick direction runs from the ball's latest past-frame position to
                        // the target, flattened to XZ and normalized, and it is then scaled by
                        // kickLostZombieForce.
                        Vector3 direction = (target.transform.position - pinballPhysicLogic.LastestPastFrame);
                        direction.y = 0;
                        direction.Normalize();

                        targetRigidbody.AddForce(direction * kickLostZombieForce);

                        effectBurn.OnKicked();
                    }
                }
            }
        }
    }

    private void MakeAllCursedEnemiesLost()
    {
        // Alive zombies that have no IEffectable or no cursed fire effect are skipped.
        foreach (var each in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
        {
            IEffectable effectable = each.GetComponent<IEffectable>();

            if (effectable != null)
            {
                BattleEffect efc = effectable.GetEffect(BattleEffectName.cursedFire);

                if (efc != null)
                {
                    (efc as BattleEffectCursedFire).TriggerLost();
                    (efc as BattleEffectCursedFire).OnKicked();
                }
            }
        }
    }

    private void ComboManager_OnComboAdded(int currentCombo)
    {
        if (level >= comboLost_level)
        {
            // The currentCombo > 0 check excludes 0, which would otherwise pass the modulo test.
            // With a threshold of 10, combos 10, 20 and 30 trigger.
            if (currentCombo > 0 && currentCombo % comboLost_comboThreshold.finalValue(level) == 0)
            {
                MakeAllCursedEnemiesLost();
            }
        }
    }

}
