/*
 * Drives a scripted tutorial level by listening to static BattleController and LevelLogic events,
 * and ignores any that carry another level's id. Entering the stage sets ship timings and the hero
 * enter/exit interval. Each phase change then either makes heroes undamageable, arms the cage
 * handlers or starts the phase 3 or phase 5 coroutine. The coroutines coordinate with callbacks
 * through curphase, retriveBallPass and isStageStart. Phase 5 ends by killing the remaining
 * zombies and starting a coroutine on BattleController that rebuilds the hero roster and moves on
 * to the next stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class StageSpecifiedScript_Prologue : MonoBehaviour, ILevelID
{
    [Header("Phase 3")]
    public FocusPropCinematic p3_heroChangeCinematic;

    [Header("Phase 4")]
    public List<DamagableLogic> p4_cage;

    [Header("Phase 5")]
    public GameObject cage;
    public GameObject human;
    public float heroEnterShipTime = 0.5f;
    public float intervalBetweenEnterAndExitShip = 0.5f;
    public ParticleSystem turnFX;
    public FocusPropCinematic p5_focusPropCinemaic;
    public FocusPropCinematic p5_heroChangeCinematic;

    /// <summary>
    /// Last phase reported for this level; RetriveBall reads it to pick which cinematic's listeners
    /// to clear.
    /// </summary>
    private int curphase;

    /// <summary>
    /// Compared with stage ids and LevelLogic.LevelID so that events from other levels are ignored.
    /// </summary>
    public int LevelID
    {
        get;
        set;
    }

    void OnEnable()
    {
        BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
    }

    /// <summary>
    /// Unsubscribes itself first, so the call for help plays only on the first cinematic after this
    /// level is entered.
    /// </summary>
    private void BattleController_OnEnterCinematic(int obj)
    {
        BattleController.OnEnterCinematic -= BattleController_OnEnterCinematic;
        human.GetComponent<HumanLogic>().Speak(Singleton<TextDatabase>.Instance.dialogData.callforhelp1, 2.0f, 3.0f);
    }

    void OnDisable()
    {
        // The interval is static and set when the stage is entered; resetting it here keeps the
        // prologue's value from carrying into later play.
        HeroSequence.intervalBetweenEnterAndExitShip = 0.0f;

        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
    }



    /// <summary>
    /// Listener for a hero-change cinematic's defocus event. It clears that cinematic's listeners,
    /// itself included, and pulls the main ball back if it is resting on the ground. It then sets
    /// retriveBallPass so the waiting coroutine can continue.
    /// </summary>
    void RetriveBall()
    {
        if (curphase == 3)
            p3_heroChangeCinematic.OnCameraDefocused.RemoveAllListeners();
        else if (curphase == 5)
            p5_heroChangeCinematic.OnCameraDefocused.RemoveAllListeners();
        if (SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround)
            SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall, true, true);
        retriveBallPass = true;
    }

    /// <summary>
    /// Cleared just before a cinematic arms RetriveBall and set by it; the phase 3 and phase 5
    /// coroutines wait on it.
    /// </summary>
    bool retriveBallPass;

    IEnumerator StageThreeCoroutine()
    {
        // One cinematic must start and end; the hero-change cinematic begins four seconds after
        // that.
        yield return new WaitUntil(() => { return SingleInstance<BattleController>.Instance.InCinematic; });
        yield return new WaitUntil(() => { return !SingleInstance<BattleController>.Instance.InCinematic; });
        yield return new WaitForSeconds(4);
        p3_heroChangeCinematic.FocusOnThisObject();
        retriveBallPass = false;
        p3_heroChangeCinematic.OnCameraDefocused.AddListener(RetriveBall);
        yield return new WaitForSeconds(1);
        // FindIndex returns -1 when no hero has ID 10006; the coroutine then logs if tutorial
        // logging allows it, and stops, so the rest of phase 3 never plays.
        int heroIndex = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.FindIndex((Hero x) => { return x.ID == 10006; });
        if (heroIndex < 0)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Can't find twin");
            }
            yield break;
        }
        GameObject twin = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[heroIndex].MyGameObject;
        // Held false until the ball has been retrieved, then set back to true.
        twin.GetComponent<HeroTwinsLogic>().canDollEnterShip = false;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ChooseHero(1);
        yield return new WaitForSeconds(1);
        Singleton<DialogEventManager>.Instance.StartChat("c1_d2d", false, false, 2);

        
        yield return new WaitUntil(() => {  return retriveBallPass; });
        twin.GetComponent<HeroTwinsLogic>().canDollEnterShip = true;
        // After retrieval the ball must also be on the ground before the current hero's skill gets
        // a 999 LinearMultiplication duration modifier and is cast at the origin with no target.
        yield return new WaitUntil(() => { return SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround; });
        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        HeroSpellCaster skillCaster = hero.MyGameObject.GetComponent<HeroSpellCaster>();
        skillCaster.CurrentSkill.DurationAttribute.AddModifier(new AttributeModifier(999, AttributeModifierAlgorithmType.LinearMultiplication));
        skillCaster.CurrentSkill.CastSkillBegan(null,Vector3.zero);
    }

    IEnumerator StageFiveCoroutine()
    {
        yield return new WaitUntil(() => { return SingleInstance<BattleController>.Instance.InCinematic; });

        // The cast throws InvalidCastException if the current hero's skill is not
        // UltimateSkill_BallChain.
        UltimateSkill_BallChain skillChain = (UltimateSkill_BallChain)Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill;
        List<PinballBallChain> chains = skillChain.GetChains();
        // Chain colliders stay off through the cage sequence and are turned back on after the
        // focus cinematic defocuses.
        if (chains != null)
        {
            for (int c = 0; c < chains.Count; c++)
            {
                chains[c].GetComponent<Collider>().enabled = false;
            }
        }

        // Parenting the human to the cage makes it ride the cage down; it is moved back to the
        // cage's parent before the cage is broken.
        human.transform.SetParent(cage.transform);
        HumanLogic humanLogic = human.GetComponent<HumanLogic>();
        humanLogic.Speak(Singleton<TextDatabase>.Instance.dialogData.callforhelp2, 2.0f, 3.0f);

        Vector3 cagePos_start = cage.transform.position;
        Vector3 cagePos_end = cagePos_start;
        // The cage drops straight down to y = 0 and keeps its x and z.
        cagePos_end.y = 0;

        // p4_cage empties as OnCenterCageDie removes each destroyed piece.
        yield return new WaitUntil(() => { return p4_cage.Count == 0; });
        // The Lerp fraction is 1 - timer/0.5. After 0.25 s the timer is 0.25, so the cage is
        // halfway down. Once the timer reaches zero or below, the wait ends.
        float timer = 0.5f;
        yield return new WaitUntil(() =>
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                cage.transform.position = Vector3.Lerp(cagePos_start, cagePos_end, 1 - (timer / 0.5f));
                return false;
            }
            else
            {
                return true;
            }
        });

        human.transform.SetParent(cage.transform.parent);
        // One frame passes after reparenting before the cage takes damage.
        yield return null;

        // Sends maximum damage to any IOnAppyDamage handlers on the cage.
        ExecuteEvents.Execute<IOnAppyDamage>(cage, null, (x, y) => x.OnApplyDamage(CalculatedDamageData.Max, true));

        human.GetComponent<HumanLogic>().OnCageBroken(cage);
        ExecuteEvents.Execute<IEvolvable>(human, null, (x, y) => x.SetTier(2));
        bool isHumanTransfered = false;
        // Fires when the human turns into a zombie: it sets the flag the next wait checks and
        // doubles that zombie's scale.
        humanLogic.onHumanTransferToZombie = (h, z) =>
        {
            isHumanTransfered = true;
            z.transform.localScale *= 2.0f;
        };
        Singleton<AudioManager>.Instance.bgmManager.StopCoroutine(Singleton<AudioManager>.Instance.bgmManager.BattleBGMCoroutine());
        yield return new WaitUntil(() => { return isHumanTransfered; });

        turnFX.Play();
        SingleInstance<PinballUtility>.Instance.CameraShake(0.8f, 1f, 50, 0, false);

        Singleton<AudioManager>.Instance.bgmManager.PlayBossBattleBGM();

        foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            h.MyGameObject.GetComponent<DamagableHeroLogic>().isDamagable = false;
        }

        yield return new WaitForSeconds(1);

        // Each living zombie drops its path and is alerted toward the ship's stimulus.
        foreach (GameObject zombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
        {
            ExecuteEvents.Execute<IPathMovable>(zombie, null, (x, y) => x.SetPath(null));
            zombie.GetComponent<ZombieLogic>().Alert(SingleInstance<BattleController>.Instance.ShipStim, true);
        }


        yield return new WaitForSeconds(2);
        p5_focusPropCinemaic.Defocus(true);

        bool isCameraDefocused = false;
        p5_focusPropCinemaic.OnCameraDefocused.AddListener(() => { isCameraDefocused = true; });

        yield return new WaitUntil(() => { return isCameraDefocused; });

        yield return new WaitForSeconds(1);
        if (skillChain != null)
        {
            chains = skillChain.GetChains();
            if (chains != null)
            {
                for (int c = 0; c < chains.Count; c++)
                {
                    chains[c].GetComponent<Collider>().enabled = true;
                }
            }
        }

        yield return new WaitForSeconds(1);


        // Same hand-off as phase 3: the cinematic arms RetriveBall, then the hero at index 2 is
        // chosen and a chat starts.
        p5_heroChangeCinematic.FocusOnThisObject();
        retriveBallPass = false;
        p5_heroChangeCinematic.OnCameraDefocused.AddListener(RetriveBall);
        yield return new WaitForSeconds(1);
        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ChooseHero(2);
        yield return new WaitForSeconds(1);
        Singleton<DialogEventManager>.Instance.StartChat("c1_d2h", false, false, 2);
        yield return new WaitForSeconds(5);


        yield return new WaitUntil(() =>
        {
            return retriveBallPass && SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround;
        });
        // WaitForSeconds counts scaled time and the delay is multiplied by Time.timeScale, so at
        // any nonzero scale this lasts about half a real second. At 0.5 it waits 0.25 scaled
        // seconds, which is still 0.5 real seconds.
        yield return new WaitForSeconds(0.5f * Time.timeScale);
        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        HeroLogic alienLogic = hero.MyGameObject.GetComponent<HeroLogic>();
        yield return new WaitUntil(() => { return alienLogic.onShip; });
        HeroSpellCaster skillCaster = hero.MyGameObject.GetComponent<HeroSpellCaster>();
        UltimateSkill_Blackhole skillBlkHole = (UltimateSkill_Blackhole)skillCaster.CurrentSkill;
        // Input is taken from the player; the script starts the skill and later feeds it a tap
        // itself.
        skillBlkHole.enablePlayerInput = false;
        skillCaster.StartCastSpell(0);

        Singleton<DialogEventManager>.Instance.StartChat("c1_d2f", false, false, 2);

        yield return new WaitUntil(() => { return skillBlkHole.InQTE; });
        // Realtime wait, so a full second passes regardless of Time.timeScale.
        yield return new WaitForSecondsRealtime(1);
        // Spawns 15 units along -z from the stage's position.
        skillBlkHole.SpawnPosition = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back*15;
        // Simulates a tap at screen centre: Began now and Ended on the next frame.
        skillBlkHole.CheckPlayerInput(new Vector2(Screen.width / 2, Screen.height / 2), 0, TouchPhase.Began);
        yield return null;
        skillBlkHole.CheckPlayerInput(new Vector2(Screen.width / 2, Screen.height / 2), 0, TouchPhase.Ended);

        yield return new WaitUntil(() => { return skillBlkHole.BlackHoleInstance != null; });

        // Once the black hole exists, the cinematic ends and any leftover dialog bubble is
        // destroyed.
        SingleInstance<BattleController>.Instance.ExitCinematic();
        if (Singleton<DialogEventManager>.Instance.bubble != null)
        {
            Destroy(Singleton<DialogEventManager>.Instance.bubble.gameObject);
        }

        skillBlkHole.BlackHoleInstance.GetComponent<BlackholeLogic>().effectRadius *= 2;

        // Flag set by the black hole's pre-explosion callback. After it fires, the camera shakes,
        // and the coroutine waits for the counter to run out before the final shake.
        bool isBlackHoleBeforeExplode = false;
        skillBlkHole.BlackHoleInstance.GetComponent<BlackholeLogic>().OnBlackHoleBeforeExplosion = (blackHole) => { isBlackHoleBeforeExplode = true; };
        yield return new WaitUntil(() => { return isBlackHoleBeforeExplode; });

        SingleInstance<PinballUtility>.Instance.CameraShake(2, 0.5f, 30, 0, false);


        BlackholeLogic bh = skillBlkHole.BlackHoleInstance.GetComponent<BlackholeLogic>();

        yield return new WaitUntil(() =>
        {
            return bh.counter <= 0;
        });

        SingleInstance<PinballUtility>.Instance.CameraShake(1, 2f, 30, 0, false);

        // Waits about 0.2 s counted in frames at the target rate. At 60 it yields 12 frames; a
        // target rate of zero or below yields none.
        for (int i = 0; i < Application.targetFrameRate * 0.2f; i++)
        {
            yield return null;
        }

        // Covers the screen with the opaque interlude and switches to the dialog snapshot, so the
        // roster is rebuilt out of sight.
        Singleton<AudioManager>.Instance.TransiteToSnapShots("DialogOnly", new float[] { 1.0f }, 0.0f);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.SetActive(true);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.fader.CrossFadeAlpha(1f, 0f, true);

        yield return new WaitForSeconds(2);

        SingleInstance<BattleController>.Instance.PassStageDirectly();
        // Ends the stage and sends OnDeath to every zombie still alive.
        for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
        {
            GameObject zobmie = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
            ExecuteEvents.Execute<IDeath>(zobmie, null, (x, y) => x.OnDeath(0, true));
        }
        // Runs on BattleController, so it is tied to that object rather than to this script.
        SingleInstance<BattleController>.Instance.StartCoroutine(GoToNextStageCoroutine());
    }

    /// <summary>
    /// Resets the time scale to 1 and destroys every hero and its ball, last to first. It then
    /// clears the list and its UI, reruns AutoFill, instantiation and the battle-begin hooks, and
    /// points MainBall at the new first hero's ball.
    /// </summary>
    IEnumerator GoToNextStageCoroutine()
    {
        Time.timeScale = 1;
        yield return null;
        HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        for (int i = heroSequence.heros.Count- 1; i >= 0; i--)
        {
            HeroLogic logic = heroSequence.heros[i].MyGameObject.GetComponent<HeroLogic>();
            Destroy(logic.MyBall.gameObject);
            Destroy(heroSequence.heros[i].MyGameObject);
        }

        // MainBall is cleared while its object is being destroyed and is set again only once new
        // heroes exist.
        SingleInstance<BattleController>.Instance.MainBall = null;
        heroSequence.heros.Clear();
        SingleInstance<BattleUILogic>.Instance.heroSequenceUI.Clear();
        heroSequence.AutoFill();
        heroSequence.InstantiateAllHeros();
        heroSequence.OnBattleBegan();
        SingleInstance<BattleUILogic>.Instance.heroSequenceUI.HandleOnBattleBegan();
        SingleInstance<BattleController>.Instance.MainBall = heroSequence.heros[0].MyGameObject.GetComponent<HeroLogic>().MyBall;

        // Subscribed before the chat so that the next OnStageStart sets isStageStart; the handler
        // unsubscribes itself.
        BattleController.OnStageStart += BattleController_OnStageStart;
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d2g", false, false, 2);
        SingleInstance<BattleController>.Instance.ExitCinematic();
        yield return new WaitUntil(() => { return isStageStart; });
        // Restores audio, normal speed and battle music, and fades the interlude out. It sets ship
        // and unload timings (1 s, 3 s, 2.4 s) in place of those set on entry, then records
        // prologueLevel in the save.
        Singleton<AudioManager>.Instance.TransiteToSnapShots("Normal", new float[] { 1.0f }, 0.0f);
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        Singleton<AudioManager>.Instance.bgmManager.StartCoroutine(Singleton<AudioManager>.Instance.bgmManager.BattleBGMCoroutine());
        yield return new WaitForSeconds(1);

        Singleton<UIGlobalCanvas>.Instance.uiInterlude.fader.CrossFadeAlpha(0.0f, 0.5f, true);
        SingleInstance<BattleController>.Instance.Ship.waitBeforeMoveTime = 1;
        SingleInstance<BattleController>.Instance.Ship.moveForwardTime = 3;
        SingleInstance<BattleController>.Instance.Ship.createSpeedLine = true;
        SingleInstance<BattleController>.Instance.GetSceneGroup.unloadFinishedLevelTime = 2.4f;
        SingleInstance<BattleController>.Instance.GetSceneGroup.UnloadSceneBeforeCurrentStage(SingleInstance<BattleController>.Instance.CurrentStageId);
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel = true;
    }

    bool isStageStart;
    /// <summary>
    /// One-shot: flags the stage start, enters a cinematic in slow motion and removes itself.
    /// </summary>
    private void BattleController_OnStageStart(int stageId)
    {
        isStageStart = true;
        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
        BattleController.OnStageStart -= BattleController_OnStageStart;
    }

    void OnCenterCageDamaged(DamagableLogic damagable, CalculatedDamageData damageData)
    {
        // Counts only a hit whose source is on the enemy layer and is a tier 3 zombie named
        // "Male". On such a hit, every cage piece stops listening, its HP becomes 12 and the stage
        // enters phase 5.
        if (damageData.source != null && CustomMethods.HasLayer(damageData.source, GlobalSettings.enemyLayer) && damageData.source.GetComponent<ZombieLogic>().Tier == 3 && damageData.source.GetComponent<ZombieLogic>().zombieName.Equals("Male"))
        {
            foreach (DamagableLogic d in p4_cage)
            {
                d.delegateOnDamaged -= OnCenterCageDamaged;
                d.CurrentHP = 12;
            }
            SingleInstance<BattleController>.Instance.CurrentStage.EnterPhase(5);
        }
    }

    void OnCenterCageDie(DamagableLogic damagable)
    {
        if (p4_cage.Contains(damagable))
        {
            p4_cage.Remove(damagable);
        }
    }

    void BattleController_OnEnterNextStage(int stageId)
    {
        // For this level only, it disables hero switching and mutes the human, and stops the stage
        // from finishing itself. It also sets short ship wait and move times (0.1 s, 1 s) and an
        // unload time of -1, and listens for the next cinematic. Finally it applies this script's
        // per-hero enter time and the static enter/exit interval.
        if (stageId != this.LevelID)
        {
            return;
        }
        SingleInstance<BattleController>.Instance.canSwitchHero = false;
        human.GetComponent<HumanLogic>().isShutup = true;
        SingleInstance<BattleController>.Instance.CurrentStage.autoFinishStage = false;
        SingleInstance<BattleController>.Instance.Ship.waitBeforeMoveTime = 0.1f;
        SingleInstance<BattleController>.Instance.Ship.moveForwardTime = 1f;
        SingleInstance<BattleController>.Instance.Ship.createSpeedLine = false;
        SingleInstance<BattleController>.Instance.GetSceneGroup.unloadFinishedLevelTime = -1;
        BattleController.OnEnterCinematic += BattleController_OnEnterCinematic;

        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            hero.MyGameObject.GetComponent<HeroLogic>().enterShipTime = heroEnterShipTime;
        }
        HeroSequence.intervalBetweenEnterAndExitShip = intervalBetweenEnterAndExitShip;
    }

    void LevelLogic_OnEnterPhase(LevelLogic stage, int phase)
    {
        if (stage.LevelID != this.LevelID)
        {
            return;
        }
        // Stored before the branches so that RetriveBall knows which cinematic belongs to the
        // current phase.
        curphase = phase;
        // Phase 1 makes every hero undamageable; phases 3 and 5 start their coroutines, and phase
        // 4 attaches the cage damage and death handlers.
        if (phase == 1)
        {
            foreach (Hero d in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                d.MyGameObject.GetComponent<DamagableHeroLogic>().isDamagable = false;
            }
        }

        if (phase == 3)
        {
            StartCoroutine(this.StageThreeCoroutine());
        }
        else if (phase == 4)
        {
            foreach (DamagableLogic l in p4_cage)
            {
                l.delegateOnDamaged += OnCenterCageDamaged;
                l.delegateOnDeath += OnCenterCageDie;
            }
        }
        else if (phase == 5)
        {
            StartCoroutine(this.StageFiveCoroutine());
        }
    }
}
