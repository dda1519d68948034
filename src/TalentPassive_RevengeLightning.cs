/*
 * Strikes back at enemies that damage a hero. Start loads the lightning particle prefab and
 * subscribes to DamagableHeroLogic.OnHeroDamaged. For each hit whose source is on the enemy layer,
 * the handler spawns the lightning at the source, applies damageMultiplier times the damage back
 * to it, and adds a pooled shock effect lasting shockTime. End unsubscribes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;

public class TalentPassive_RevengeLightning : TalentPassive
{
    BattleEffect.BasicParam shockParam;
    GameObject fx_lightning_prefab;
    /// <summary>
    /// Reused for every reflected hit; only its damage is written each time, so its other members
    /// keep whatever they already held.
    /// </summary>
    CalculatedDamageData revengeDamageData;
    float damageMultiplier = 2f;
    float shockTime = 5f;

    string fx_lightning_prefab_path = "Prefabs/Particles/Particle_Thunder_LV3";

    // hero 1016
    // revenge lightning after being hit
    // reflect damage and inflict
    // param: damage amount, inflict time
    public TalentPassive_RevengeLightning(Talent.SerializedData _data)
    {
        data = _data;
        // A param that fails to parse falls back to the field default (2, 5 s).
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out damageMultiplier))
        {
            damageMultiplier = 2f;
        }
        if (!float.TryParse(data.param_2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out shockTime))
        {
            shockTime = 5f;
        }

        // Shock is applied at degree 1 for shockTime, which defaults to 5.
        shockParam.initDegree = 1;
        shockParam.duration = shockTime;
    }

    public override string GetDescription()
    {
        try
        {
            // damageMultiplier is shown as a percentage: 2 becomes 200.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], damageMultiplier * 100, shockTime);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);
        fx_lightning_prefab = Resources.Load<GameObject>(fx_lightning_prefab_path);
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
    }

    private void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData damageData)
    {

        // If the prefab failed to load, this return skips the reflected damage and the shock as
        // well as the visual.
        if (fx_lightning_prefab == null)
        {
            return;
        }

        if (damageData.source != null && damageData.source.HasLayer(GlobalSettings.enemyLayer))
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_lightning_prefab, damageData.source.transform.position);
            // Rounded up: 7 damage with multiplier 2 gives 14, and 5 damage with 1.5 gives 7.5,
            // rounded up to 8.
            revengeDamageData.damage = Mathf.CeilToInt(damageData.damage * damageMultiplier);
            ExecuteEvents.Execute<IOnAppyDamage>(damageData.source, null,
            (x, y) =>
            {
                x.OnApplyDamage(revengeDamageData, true);
            }
            );
            // The shock is attributed to the player's current hero, which need not be the hero
            // that was hit.
            var shockEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, shockParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            if (shockEffect != null)
            {
                ExecuteEvents.Execute<IEffectable>(damageData.source, null,
                (x, y) =>
                {
                    x.Add(shockEffect);
                }
                );
            }

        }


    }
    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
    }
}
