/*
 * Rescues a hero from fatal damage once per cooldown. Start registers a high-priority entry in
 * DamagableHeroLogic's fatal-damage callback list. When that entry fires, no rescue is running and
 * the cooldown has passed, it returns true and runs MainCoroutine. The coroutine makes the hero
 * invulnerable, starts slow motion and shows a dialog and a nova effect, then stops slow motion
 * after 2 real seconds. The static triggeredGlobally flag blocks a second rescue by any instance
 * while one runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;

public class TalentPassive_IceBlock : TalentPassive
{
    /// <summary>
    /// Static, so it is shared by every IceBlock instance: while one rescue runs, all of them
    /// decline.
    /// </summary>
    public static bool triggeredGlobally;

    private GameObject fx_nova_prefab;
    public float invulnerableTime = 8f;

    public int cooldown = 600;

    private float lastTriggerTime = -9999;

    public string fx_nova_prefabPath = "Prefabs/Particles/Particle_Nova";

    private DamagableHeroLogic.BeforeSufferFatalDamageCallback beforeHeroSufferFatalDamageCallback;

    public TalentPassive_IceBlock(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out invulnerableTime))
        {
            invulnerableTime = 8f;
        }
        if (!int.TryParse(data.param_2, out cooldown))
        {
            cooldown = 600;
        }

    }

    public override string GetDescription()
    {
        try
        {
            // cooldown / 60 is integer division, so 600 shows as 10 and 90 as 1.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], invulnerableTime, cooldown / 60);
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
        // Set far in the past, so with cooldown 600 the first fatal hit after Start passes the
        // cooldown check.
        lastTriggerTime = -99999;
        triggeredGlobally = false;
        fx_nova_prefab = Resources.Load<GameObject>(fx_nova_prefabPath);
        beforeHeroSufferFatalDamageCallback = new DamagableHeroLogic.BeforeSufferFatalDamageCallback { priority = DamagableHeroLogic.FatalDamagePriority_High, callback = DamagableHeroLogic_BeforeHeroSufferFatalDamage };
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Add(beforeHeroSufferFatalDamageCallback);
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Remove(beforeHeroSufferFatalDamageCallback);
        fx_nova_prefab = null;
        triggeredGlobally = false;
    }

    private bool DamagableHeroLogic_BeforeHeroSufferFatalDamage(Hero _hero, GameObject killer)
    {
        if (triggeredGlobally)
        {
            return false;
        }
        // Measured in game-time seconds: with cooldown 600, a rescue at 100 s makes the check fail
        // until Time.time passes 700 s.
        if (Time.time - lastTriggerTime > cooldown)
        {
            lastTriggerTime = Time.time;
            triggeredGlobally = true;
            SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine(_hero));
            return true;
        }
        return false;
    }

    private IEnumerator MainCoroutine(Hero _hero)
    {
        ExecuteEvents.Execute<IInvulnerable>(_hero.MyGameObject, null,
        (x, y) =>
        {
            x.EnterInvulnerable(invulnerableTime);
        }
        );
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 10);

        for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; i++)
        {
            Hero h = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[i];
            // The dialog appears at each sequence index whose hero ID matches the talent's
            // hero_id.
            if (h.ID == data.hero_id)
            {
                Singleton<DialogManager>.Instance.HeroIconFastDialog(i, Singleton<TextDatabase>.Instance.gameplayData.TalentPassive_IceBlock_speaking);
            }
        }
        if (fx_nova_prefab != null)
        {
            Object.Instantiate(fx_nova_prefab, _hero.MyGameObject.transform.position, fx_nova_prefab.transform.rotation);
        }

        float timer = 2f;
        yield return new WaitUntil(() =>
        {
            if (timer > 0)
            {
                // Unscaled time, so the 2-second hold lasts 2 real seconds despite slow motion.
                timer -= Time.unscaledDeltaTime;
                return false;
            }

            return true;
        });
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        // Cleared only here and in End, so another rescue can start once this hold ends, provided
        // the cooldown allows it.
        triggeredGlobally = false;

    }


}
