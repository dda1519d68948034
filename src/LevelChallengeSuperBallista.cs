/*
 * Turns the cannon into a charge-and-fire weapon whose shot explodes on the first zombie hit or
 * ground landing. StartTracking switches battle settings, strips each hero ball's m_Modifier and
 * starts an energy loop. Aiming resets the shot values and starts a coroutine that measures hold
 * time. Release ends the charge and subscribes to the ball's hit and landing events. Explode uses
 * the charged values, unsubscribes those events and retrieves the ball after the charged reload
 * time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class LevelChallengeSuperBallista : LevelChallengeSpecialMode
{
    GameObject fx_explosion_Prefab;

    Vector3 explosionPosition;
    /// <summary>
    /// A reused buffer for the overlap query, so one explosion affects at most 20 colliders and any
    /// extra ones are ignored.
    /// </summary>
    Collider[] explosionHeap;
    CalculatedDamageData damageData;

    bool isAiming;

    /// <summary>
    /// Shot values written by the charging coroutine and read by Explode, which resets them
    /// afterwards.
    /// </summary>
    int cur_damage;
    float cur_explosion_radius, cur_reload_time;
    bool appendElement;

    float knockDown_time = 5f;
    int damage_min = 10, damage_max = 50;
    float reload_min = 0.5f, reload_max = 3f;
    float element_progress_threshold = 0.25f, explosion_progress_threshold = 0.5f;
    float explosion_radius_min = 0.5f, explosion_radius_max = 5f;
    float max_accumulate_time = 4f;

    public LevelChallengeSuperBallista()
    {
        type = Type.superBallista;
        explosionHeap = new Collider[20];
    }
    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        fx_explosion_Prefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_Explosion_Ground_Smoke_Large 1");
        return base.SetCondition(data);
    }
    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }
        return m_textData.description;
    }
    public override void StartTracking()
    {
        state = State.running;

        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
        SingleInstance<BattleController>.Instance.Cannon.FpsMode = true;
        SingleInstance<BattleController>.Instance.canUseFlipperOnCannonActivated = true;
        SingleInstance<BattleController>.Instance.slowmotionInStrategyMode = false;
        SingleInstance<BattleController>.Instance.StartCoroutine(AutoGenerateEnergy());

        foreach (Hero item in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            PinballGameLogic ball = item.MyGameObject.GetComponent<HeroLogic>().MyBall;
            if (ball != null && ball.m_Modifier != null)
            {
                ball.m_Modifier = null;
            }
        }
        CannonLogic.OnCannonReleased += CannonLogic_OnCannonReleased;
        CannonLogic.OnCannonStartAiming += CannonLogic_OnCannonStartAiming;
    }
    public override void StopTracking()
    {
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
        SingleInstance<BattleController>.Instance.Cannon.FpsMode = false;
        SingleInstance<BattleController>.Instance.canUseFlipperOnCannonActivated = false;
        SingleInstance<BattleController>.Instance.slowmotionInStrategyMode = true;

        CannonLogic.OnCannonReleased -= CannonLogic_OnCannonReleased;
        CannonLogic.OnCannonStartAiming -= CannonLogic_OnCannonStartAiming;
        // These two handlers are subscribed only after a release. Removing a handler that was
        // never added does nothing in C#, so this also works when no shot is in flight.
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;

        fx_explosion_Prefab = null;
        base.StopTracking();
    }

    void CannonLogic_OnCannonStartAiming(CannonLogic cannon)
    {
        isAiming = true;

        cur_damage = damage_min;
        cur_explosion_radius = explosion_radius_min;
        cur_reload_time = reload_min;
        appendElement = false;

        // A new charging coroutine starts each time aiming starts. It finishes when release clears
        // isAiming or when the hold passes 4 seconds.
        SingleInstance<BattleController>.Instance.StartCoroutine(AccumulateCannonCoroutine());

    }

    void CannonLogic_OnCannonReleased(GameObject ball)
    {
        isAiming = false;
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground += PinballPhysicalLogic_OnLandOnground;
    }

    IEnumerator AccumulateCannonCoroutine()
    {
        float timer = 0;
        int ui_hint_threshold = 1;
        // timer and the hint counter live in this coroutine. Accumulate updates them through ref
        // each frame until it returns true.
        yield return new WaitUntil(() => Accumulate(ref timer, ref ui_hint_threshold));

        // A 2-second hold gives progress 0.5: damage 30, reload 1.75 s, radius 2.75 and an
        // element. A 1.2-second hold gives progress 0.3: damage 22, reload 1.25 s, radius 0.5 and
        // an element. Below 1 second no element is added, and the radius jumps from 0.5 to 2.75 at
        // progress 0.5.
        float progress = Mathf.Clamp01(timer / max_accumulate_time);
        cur_damage = Mathf.RoundToInt(Mathf.Lerp(damage_min, damage_max, progress));
        cur_reload_time = Mathf.Lerp(reload_min, reload_max, progress);
        if (progress < explosion_progress_threshold)
        {
            cur_explosion_radius = explosion_radius_min;
        }
        else
        {
            cur_explosion_radius = Mathf.Lerp(explosion_radius_min, explosion_radius_max, progress);
        }
        appendElement = progress >= element_progress_threshold;
    }

    bool Accumulate(ref float timer, ref int hintTreshold)
    {
        if (!isAiming)
        {
            return true;
        }

        // Hints fire as the hold passes 1, 2, 3 and 4 seconds. The first three show the damage for
        // the current timer (about 20 just past 1 second); the fourth, with the counter at 4,
        // shows "Max!".
        if (timer > hintTreshold)
        {
            float fontSize = 120;
            string hintText = string.Empty;
            if (hintTreshold >= max_accumulate_time)
            {
                hintText = string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.attack, "Max!");
            }
            else
            {
                hintText = string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.attack, Mathf.RoundToInt(Mathf.Lerp(damage_min, damage_max, timer / max_accumulate_time)));
            }
            SingleInstance<PinballUtility>.Instance.PopupIndicatorByScreenRatio(0.5f, 0.5f, hintText, fontSize, false, Color.white, 0f,UIDynamicText.PopupStyle.fast);
            hintTreshold++;
        }
        // Past 4 seconds the timer is pinned to exactly 4, and charging ends even if the player is
        // still aiming. This check comes after the hint so the "Max!" popup appears first.
        if (timer > max_accumulate_time)
        {
            timer = max_accumulate_time;
            return true;
        }
        // Unscaled time keeps charging at real speed during slow motion, while the timeScale check
        // stops it when the game is paused at 0.
        if (Time.timeScale > 0f)
        {
            timer += Time.unscaledDeltaTime;
        }
        return false;
    }

    void Explode(PinballPhysicalLogic pinball)
    {
        explosionPosition = pinball.transform.position;
        // The blast is centred at the ball's horizontal position but at ground height.
        explosionPosition.y = 0.1f;

        damageData.damage = cur_damage;
        if (cur_explosion_radius > explosion_radius_min && fx_explosion_Prefab != null)//an explosionRadius greater than 0.5 will activate the VFX
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_explosion_Prefab, explosionPosition, fx_explosion_Prefab.transform.rotation, null);
        }
        int hitCount = Physics.OverlapSphereNonAlloc(explosionPosition, cur_explosion_radius, explosionHeap, GlobalSettings.enemyLayer);
        for (int i = 0; i < hitCount; i++)
        {
            ExecuteEvents.Execute<IOnAppyDamage>(explosionHeap[i].gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));
            if(appendElement && ExecuteEvents.CanHandleEvent<IEffectable>(explosionHeap[i].gameObject))
            {
                // GetEffect is called for each target rather than once per explosion, using the
                // element of whichever hero is current at that moment.
                BattleEffect effect = GetEffect(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element);
                if (effect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(explosionHeap[i].gameObject, null, (x, y) => x.Add(effect,false));
                }
            }
            ExecuteEvents.Execute<IFaintable>(explosionHeap[i].gameObject, null, (x, y) => x.FallDown(knockDown_time, false, true, FallDownAnimWay.random));
        }
        // Removing the hit and landing handlers here means each shot explodes only once, even if
        // the ball later hits another zombie or the ground.
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
        pinball.GetComponent<PinballGameLogic>().OnDisappear();

        // Started before the reset below, so the coroutine receives the charged reload time rather
        // than reload_min.
        SingleInstance<BattleController>.Instance.StartCoroutine(DelayedRetrieveBall(cur_reload_time));

        //reset
        cur_damage = damage_min;
        cur_explosion_radius = 0.5f;
        cur_reload_time = reload_min;
        appendElement = false;

    }
    BattleEffect GetEffect(ElementType element)
    {
        BattleEffectName effectName = BattleEffectName.none;
        // Shock keeps the param's initial values. Fire and nature set an 8-second duration, and
        // water sets an initial degree of 0.5. Any other element returns null, so no effect is
        // added.
        BattleEffect.BasicParam param = new BattleEffect.BasicParam(10f, 1f, false);
        if (element == ElementType.Electricity)
        {
            effectName = BattleEffectName.shock;
        }
        else if (element == ElementType.Fire)
        {
            effectName = BattleEffectName.burn;
            param.duration = 8f;
        }
        else if (element == ElementType.Nature)
        {
            effectName = BattleEffectName.poisoned;
            param.duration = 8f;
        }
        else if (element == ElementType.Water)
        {
            effectName = BattleEffectName.frozen;
            param.initDegree = 0.5f;
        }
        if (effectName != BattleEffectName.none)
        {
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(effectName, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            if (effect != null)
            {
                effect.param = param;
            }
            return effect;
        }
        return null;
    }
    IEnumerator DelayedRetrieveBall(float delay)
    {
        float timer = delay;
        yield return new WaitUntil(() =>
        {
            if (timer > 0)
            {
                // Counts down with scaled deltaTime, unlike charging, so the reload delay
                // stretches in slow motion and stops while the game is paused.
                timer -= Time.deltaTime;
                return false;
            }
            return true;
        });

        // The ball is taken from the hero who is current when the delay ends, reactivated, and
        // then handed to RetrieveBall.
        PinballGameLogic ball = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;
        ball.gameObject.SetActive(true);
        SingleInstance<BattleController>.Instance.RetrieveBall(ball, true, false);
    }
    IEnumerator AutoGenerateEnergy()
    {
        float secTimer = 0f;
        yield return new WaitUntil(() =>
        {
            while (this.state != State.running)
            {
                return true;
            }
            // About once per second of scaled time, 2 energy is added. The add happens on the
            // frame after the timer reaches 1, and the timer then restarts from 0.
            if (secTimer < 1f)
            {
                secTimer += Time.deltaTime;
            }
            else
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(2);//because it's two flippers
                secTimer = 0f;
            }
            return false;
        });
    }
    void PinballPhysicalLogic_OnLandOnground(PinballPhysicalLogic pinball)
    {
        Explode(pinball);
    }
    void PinballPhysicalLogic_OnKnockDownZombie(PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic)
    {
        Explode(pinball);
    }
}
