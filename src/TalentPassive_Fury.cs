/*
 * Gives a hero the fury battle effect while its health is at or below healthThreshold of its
 * maximum. Start subscribes to the static hero damaged and healed events, and each handler uses
 * the hero passed with the event. Every hit that leaves health at or under the threshold requests
 * a pooled fury effect and adds it. Every heal that lifts health above the threshold kills any
 * fury effect present.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;
public class TalentPassive_Fury : TalentPassive
{

    float healthThreshold = 0.3f;

    public TalentPassive_Fury(Talent.SerializedData _data)
    {
        data = _data;
        // A failed parse falls back to the 0.3 threshold.
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out healthThreshold))
        {
            healthThreshold = 0.3f;
        }
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], healthThreshold * 100);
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
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
        DamagableHeroLogic.OnHeroHealed += DamagableHeroLogic_OnHeroHealed;
    }

    private void DamagableHeroLogic_OnHeroHealed(Hero hero, int amount)
    {
        var health = hero.MyGameObject.GetComponent<IHealth>();

        // Strictly above: with MaxHP 100 and threshold 0.3, healing to 31 removes fury, while 30
        // keeps it.
        if (health.CurrentHP > health.MaxHP * healthThreshold)
        {
            var fury = hero.MyGameObject.GetComponent<IEffectable>().GetEffect(BattleEffectName.fury);
            if (fury != null)
            {
                fury.Die();
            }
        }
    }

    private void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData damageData)
    {
        var health = hero.MyGameObject.GetComponent<IHealth>();

        // At or below: with MaxHP 100 and threshold 0.3, a hit that leaves 30 HP triggers fury and
        // one that leaves 31 does not.
        if (health.CurrentHP <= health.MaxHP * healthThreshold)
        {
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.fury, hero);
            if (effect != null)
            {
                ExecuteEvents.Execute<IEffectable>(hero.MyGameObject, null,
                (x, y) =>
                {
                    x.Add(effect);
                }
                );
            }
        }
    }

    public override void End(Hero hero)
    {
        // Removing a handler that was never added does nothing for C# events, so unsubscribing
        // before the isActivated guard has no effect when the talent never started.
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
        DamagableHeroLogic.OnHeroHealed -= DamagableHeroLogic_OnHeroHealed;

        if (!isActivated)
        {
            return;
        }

        base.End(hero);
    }
}
