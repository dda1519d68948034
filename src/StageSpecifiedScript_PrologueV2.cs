/*
 * Runs the prologue tutorial level as a chain of numbered phases. LevelLogic.OnEnterPhase records
 * curPhase and, for phases 3 to 7, starts one coroutine per phase. Prop damage callbacks and
 * camera focus events either advance the stage or set bool flags that those coroutines poll. Phase
 * 1 locks hero health and makes the battle immortal; phase 6 turns the scripted human into a
 * zombie and lifts immortality. Phase 7 auto-casts a black hole and hands off to
 * GoToNextStageCoroutine, which rebuilds the heroes and waits for the next stage. Ship and scene
 * timings are shortened when this level is entered and restored during that hand-off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class StageSpecifiedScript_PrologueV2 : MonoBehaviour, ILevelID, IEventSystemHandler
{
    /// <summary>
    /// Prefab for the on-screen pointing hint. One instance is created in Phase3Coroutine, parented
    /// under the battle UI, and reused by Phase4Coroutine.
    /// </summary>
    public GameObject fingerPrefab;

    /// <summary>
    /// The first hit on this crate opens phase 2: its damage handler plays the center explosion,
    /// drops p2_blocker and advances the stage.
    /// </summary>
    public DamagablePropLogic p1_crate_damagable;
    public GameObject p1_Enemy;

    [Header("Phase 2")]
    public FocusPropCinematic p2_focusFirst3zombies;
    public GameObject p2_blocker;
    public GameObject p2_center_explosion;

    [Header("Phase 3")]
    public WellLogic p3_well;
    public FocusPropCinematic p3_focusRightHouse;
    public HumanLogic p3_humanlogic;
    public CustomPath p3_humanPath;
    public Transform p3_humandestination;
    public Transform p3_humandestination2;
    public GameObject p3_explosiveCrate;
    public GameObject p3_blocker;
    public GameObject p3_left_explosion;
    public GameObject p3_crate_beam;

    [Header("Phase 4")]
    public FocusPropCinematic p4_changeTwin;
    public DamagablePropLogic p4_crate_damagable;
    public GameObject p4_blocker;
    public GameObject p4_left_explosion;
    public GameObject p4_normalCrates;
    public GameObject p4_humanProtectorCrates;

    [Header("Phase 6")]
    public int ChainStopToHumanDieTime;
    public FocusPropCinematic p6_humanDieFocus;
    public DamagablePropLogic p6_finalBarrel;
    public ParticleSystem p6_humanTurnZombieFx;
    public DamagableZombieLogic p6_iceMageDamagable;
    public ZombieLogic p6_iceMageZombieLogic;

    [Header("Phase 7")]
    public FocusPropCinematic p6_changeAlien;

    /// <summary>
    /// Set by the hero-damage handler only while curPhase is 7. Together with the 10-second
    /// countdown it releases the black hole cast through CastBlackhole.
    /// </summary>
    private bool isTwinDamaged;
    /// <summary>
    /// Time.time when Phase7Coroutine begins; CastBlackhole measures elapsed time against it.
    /// </summary>
    private float p6_countDownTimeStart;
    /// <summary>
    /// Set by BattleController_OnStageStart; GoToNextStageCoroutine waits on it before leaving the
    /// cinematic.
    /// </summary>
    private bool isNextStageStart;

    /// <summary>
    /// Holds the last phase number received for this level. Handlers and later coroutine steps
    /// check it so they act only in the matching phase.
    /// </summary>
    private int curPhase;

    /// <summary>
    /// Polled by Phase3Coroutine, which holds back the camera shake, the explosive crate and the
    /// finger hint until this is true.
    /// </summary>
    private bool rightHouseDefocused;
    private bool ballRetrieved;

    /// <summary>
    /// Polled at the end of Phase6Coroutine, so immortality is lifted and the next phase entered
    /// only after the human-death focus ends.
    /// </summary>
    private bool humanDieDefocused;

    /// <summary>
    /// While true, Update keeps the speech bubble two units above the scripted human.
    /// </summary>
    private bool isHumanRunning;
    private UIDialogBubble bubble;

    #region Interface

    /// <summary>
    /// Compared with the ids passed by the static level and stage events, so this instance ignores
    /// events raised for other levels.
    /// </summary>
    public int LevelID { get; set; }

    #endregion

    private ZombieAnimLogic p1_falldownzombieanim;
    private GameObject finger;

    #region Event method

    /// <summary>
    /// The static events are shared by every level, which is why each handler checks ids. The
    /// instance listeners added here tie damage and camera events on this level's props into the
    /// phase flow.
    /// </summary>
    void OnEnable()
    {
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
        BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;

        p1_crate_damagable.delegateOnDamaged += OnP1CrateDamaged;
        p2_focusFirst3zombies.OnCameraFocused.AddListener(OnFocusFirst3Zombies);
        p2_focusFirst3zombies.OnCameraDefocused.AddListener(OnDefocuseFirst3Zombies);
        p3_focusRightHouse.OnCameraDefocused.AddListener(OnFocusRightHouse);
        p4_crate_damagable.delegateOnDamaged += OnP4CrateDamaged;
    }

    void OnDisable()
    {
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
    }

    /// <summary>
    /// Runs when any stage is entered. For this level it disables hero switching and automatic
    /// stage finish and shortens ship timings; GoToNextStageCoroutine later restores these to 1, 3
    /// and true.
    /// </summary>
    void BattleController_OnEnterNextStage(int stageId)
    {
        if (stageId != this.LevelID) {
            return;
        }

        SingleInstance<BattleController>.Instance.canSwitchHero = false;
        SingleInstance<BattleController>.Instance.CurrentStage.autoFinishStage = false;
        SingleInstance<BattleController>.Instance.Ship.waitBeforeMoveTime = 0.1f;
        SingleInstance<BattleController>.Instance.Ship.moveForwardTime = 1f;
        SingleInstance<BattleController>.Instance.Ship.createSpeedLine = false;

        // Kept at -1 while this level plays and reset to 2.4 just before the earlier scenes are
        // unloaded in the hand-off.
        SingleInstance<BattleController>.Instance.GetSceneGroup.unloadFinishedLevelTime = -1;
        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros) {
            hero.MyGameObject.GetComponent<HeroLogic>().enterShipTime = 0.5f;
        }
        HeroSequence.intervalBetweenEnterAndExitShip = 0.35f;
    }

    void Update()
    {
        // Repositions the bubble every frame; the bubble is assigned when the human speaks in
        // phases 3 and 6.
        if (this.isHumanRunning && this.bubble != null) {
            this.bubble.transform.position = this.p3_humanlogic.transform.position + new Vector3(0, 2, 0);
        }
    }

    /// <summary>
    /// Counts hits only in phase 7, where any damaged hero lets the black hole cast start before
    /// the 10 seconds run out.
    /// </summary>
    void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData data)
    {
        if (this.curPhase == 7) {
            this.isTwinDamaged = true;
        }
    }

    /// <summary>
    /// Phases 1 and 2 act inline; each later phase stores curPhase first and then starts its
    /// coroutine, so that coroutine's curPhase checks see the new value.
    /// </summary>
    void LevelLogic_OnEnterPhase(LevelLogic level, int phase)
    {
        if (this.LevelID != level.LevelID) {
            return;
        }

        if (phase == 1) {
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            this.curPhase = 1;

            foreach(Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros) {
                DamagableLogic damagable = hero.MyGameObject.GetComponent<DamagableLogic>();
                // Set to 0.3 on every hero's DamagableLogic. The battle is also made immortal, and
                // isImmortal stays on until the end of Phase6Coroutine.
                damagable.lockHealthThreshold = 0.3f;
            }
            SingleInstance<BattleController>.Instance.isImmortal = true;
        }

        else if (phase == 2) {
            this.curPhase = 2;

            // The opening pose plays only when p1_Enemy holds exactly two ZombieLogic children.
            // The first falls forward and is stood up later by Phase2Coroutine; the second idles.
            var firsttwo = this.p1_Enemy.GetComponentsInChildren<ZombieLogic>();
            if (firsttwo.Length == 2) {
                this.p1_falldownzombieanim = firsttwo[0].GetComponent<ZombieAnimLogic>();
                this.p1_falldownzombieanim.OnAnimFallDown(FallDownAnimWay.front);
                firsttwo[1].GetComponent<ZombieAnimLogic>().OnAnimIdle(IdleAnimWay.normal_2);
            }
        }

        else if (phase == 3) {
            this.curPhase = 3;
            StartCoroutine(Phase3Coroutine());
        }

        else if (phase == 4) {
            this.curPhase = 4;
            StartCoroutine(Phase4Coroutine());
        }

        else if (phase == 5) {
            this.curPhase = 5;
            StartCoroutine(Phase5Coroutine());
        }

        else if (phase == 6) {
            this.curPhase = 6;
            StartCoroutine(Phase6Coroutine());
        }

        else if (phase == 7) {
            this.curPhase = 7;
            StartCoroutine(Phase7Coroutine());
        }
    }

    /// <summary>
    /// Unsubscribes before acting, so repeated hits on the crate fire the explosion and the phase
    /// advance only once.
    /// </summary>
    void OnP1CrateDamaged(DamagableLogic dl, CalculatedDamageData data)
    {
        this.p1_crate_damagable.delegateOnDamaged -= OnP1CrateDamaged;

        this.p2_center_explosion.SetActive(true);
        this.p2_blocker.SetActive(false);

        SingleInstance<BattleController>.Instance.CurrentStage.EnterNextPhase();
    }

    /// <summary>
    /// Same one-shot pattern as the phase 1 crate. Deactivating p4_blocker here is what
    /// Phase4Coroutine's finger hint waits for.
    /// </summary>
    void OnP4CrateDamaged(DamagableLogic dl, CalculatedDamageData data)
    {
        this.p4_crate_damagable.delegateOnDamaged -= OnP4CrateDamaged;

        this.p4_left_explosion.SetActive(true);
        this.p4_blocker.SetActive(false);
    }

    /// <summary>
    /// Removes itself so the phase 2 coroutine starts only on the first focus.
    /// </summary>
    void OnFocusFirst3Zombies()
    {
        this.p2_focusFirst3zombies.OnCameraFocused.RemoveListener(OnFocusFirst3Zombies);
        StartCoroutine(Phase2Coroutine());
    }

    void OnDefocuseFirst3Zombies()
    {
        this.p2_focusFirst3zombies.OnCameraDefocused.RemoveListener(OnDefocuseFirst3Zombies);
        // Player input is switched back on here, when the first camera focus ends.
        SingleInstance<InputController>.Instance.canInput = true;
    }

    /// <summary>
    /// Registered on the right-house camera's defocus event in OnEnable; the flag it sets lets
    /// Phase3Coroutine continue.
    /// </summary>
    void OnFocusRightHouse()
    {
        this.p3_focusRightHouse.OnCameraFocused.RemoveListener(OnFocusRightHouse);
        this.rightHouseDefocused = true;
    }

    /// <summary>
    /// Registered by Phase6Coroutine right after it focuses the camera on the human.
    /// </summary>
    void OnDefocusHumanDie()
    {
        this.p6_humanDieFocus.OnCameraDefocused.RemoveListener(OnDefocusHumanDie);
        this.humanDieDefocused = true;
    }

    /// <summary>
    /// While in phase 3 it clears the twin-change defocus listeners. It retrieves the main ball
    /// only when the ball rests on the ground, but marks ballRetrieved in every case.
    /// </summary>
    private void RetriveBall()
    {
        if (curPhase == 3) {
            this.p4_changeTwin.OnCameraDefocused.RemoveAllListeners();
        }

        if (SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround) {
            SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall, true, false);
        }
        this.ballRetrieved = true;
    }

    #endregion

    #region Phase method

    /// <summary>
    /// Started by the first camera focus. One second later it stands up the zombie that was knocked
    /// down when phase 2 began.
    /// </summary>
    IEnumerator Phase2Coroutine()
    {
        AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_ShootBall);

        var first2 = this.p1_Enemy.GetComponentsInChildren<ZombieLogic>();

        yield return new WaitForSeconds(1f);

        ExecuteEvents.Execute<ZombieAnimLogic>(first2[0].gameObject, null, (x, y) => {
            x.OnAnimStandUp();
        });
    }

    /// <summary>
    /// Walks the burning human along its path and jumps it to two landing spots, then arms the
    /// well. It then guides the player with the finger, first to the explosive crate and afterwards
    /// to the well.
    /// </summary>
    IEnumerator Phase3Coroutine()
    {
        AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_Wave1);

        SimpleCharacterMove humanMove = this.p3_humanlogic.GetComponent<SimpleCharacterMove>();

        yield return new WaitForSeconds(2f);

        humanMove.SetPath(this.p3_humanPath);
        humanMove.IsMovable = true;

        // The walk animation waits until the mover reports motion after the path is set and
        // movement is allowed.
        yield return new WaitUntil(() => humanMove.IsMoving);

        ExecuteEvents.Execute<PedestriansAnimLogic>(this.p3_humanlogic.gameObject, null, (x, y) => {
            x.OnAnimWalk(WalkAnimWay.onfire);
        });

        yield return new WaitForSeconds(2f);

        // The returned bubble is tracked by Update while isHumanRunning is true.
        this.bubble = this.p3_humanlogic.Speak(Singleton<TextDatabase>.Instance.dialogData.callforhelp1, 4, 5);
        this.isHumanRunning = true;

        // Once the path ends and the human stops, the two scripted jumps take over its position.
        yield return new WaitWhile(() => humanMove.IsMoving);

        var start = this.p3_humanlogic.transform.position;
        var end = this.p3_humandestination.position;

        ExecuteEvents.Execute<PedestriansAnimLogic>(this.p3_humanlogic.gameObject, null, (x, y) => {
            x.OnAnimJump();
        });

        // Each jump takes thirty frames with t = (i + 1) / 30, so the first frame is already at
        // 1/30 and the last lands exactly on the destination. The middle point sits two units
        // above the midpoint, and the falling animation starts at frame 15, halfway.
        for (int i = 0; i < 30; i++) {
            if (i == 15) {
                ExecuteEvents.Execute<PedestriansAnimLogic>(this.p3_humanlogic.gameObject, null, (x, y) => {
                    x.OnAnimJumpFall();
                });
            }
            this.p3_humanlogic.transform.position = BezierCurve.GetPoint(start, (start + end) / 2 + Vector3.up * 2, end, (i + 1f) / 30f);
            yield return null;
        }

        yield return new WaitForSeconds(0.3f);

        ExecuteEvents.Execute<PedestriansAnimLogic>(this.p3_humanlogic.gameObject, null, (x, y) => {
            x.OnAnimJump();
        });

        start = this.p3_humanlogic.transform.position;
        end = this.p3_humandestination2.position;

        for (int i = 0; i < 30; i++) {
            if (i == 15) {
                ExecuteEvents.Execute<PedestriansAnimLogic>(this.p3_humanlogic.gameObject, null, (x, y) => {
                    x.OnAnimJumpFall();
                });
            }
            this.p3_humanlogic.transform.position = BezierCurve.GetPoint(start, (start + end) / 2 + Vector3.up * 2, end, (i + 1f) / 30f);
            yield return null;
        }

        humanMove.SetPath(null);

        ExecuteEvents.Execute<PedestriansAnimLogic>(this.p3_humanlogic.gameObject, null, (x, y) => {
            x.OnAnimIdle(IdleAnimWay.normal_2);
        });

        this.p3_humanlogic.GetComponentInChildren<Animator>().speed = 2;

        this.isHumanRunning = false;

        yield return new WaitForSeconds(1);

        // Both are set to 1 here; Phase4Coroutine resets both to 9999.
        this.p3_well.minTriggerInterval = 1;
        this.p3_well.triggerRate = 1;

        yield return new WaitUntil(() => this.rightHouseDefocused);

        yield return new WaitForSeconds(0.5f);

        SingleInstance<PinballUtility>.Instance.CameraShake(3, 1, 50);

        yield return new WaitForSeconds(1f);

        p3_explosiveCrate.SetActive(true);

        yield return new WaitForSeconds(2f);

        // The instance is kept in a field and Phase4Coroutine hides and reuses it, so phase 4
        // depends on this step having run.
        this.finger = Instantiate(this.fingerPrefab, SingleInstance<BattleUILogic>.Instance.transform) as GameObject;
        this.finger.transform.localScale *= 0.6f;
        // Unity's overloaded == reports a destroyed crate as null, so the wait below ends when the
        // crate is destroyed.
        if (p3_explosiveCrate != null) {
            // A screen-space position offset 80 pixels up and 10 pixels right, so the finger
            // hovers above the crate.
            this.finger.GetComponent<RectTransform>().position = Camera.main.WorldToScreenPoint(p3_explosiveCrate.transform.position) + Vector3.up * 80 + Vector3.right * 10;
            this.finger.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_3", -1, 0);
            yield return new WaitUntil(() => this.p3_explosiveCrate == null);
        }
        this.finger.SetActive(false);

        // With the crate gone, the left explosion plays and p3_blocker is removed. Three seconds
        // later the finger reappears over the well.
        this.p3_left_explosion.SetActive(true);
        this.p3_blocker.SetActive(false);
        yield return new WaitForSeconds(3f);

        this.finger.GetComponent<RectTransform>().position = Camera.main.WorldToScreenPoint(p3_well.transform.position) + Vector3.up * 120 + Vector3.right * 10;
        this.finger.SetActive(true);
        this.finger.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_3", -1, 0);
    }

    /// <summary>
    /// Disables the well, toughens the crates and points at the blocker. After most protector
    /// crates fall or 35 seconds pass, it switches to the second hero in a cinematic and casts its
    /// skill with a long duration. It then weakens the crates and zombies.
    /// </summary>
    IEnumerator Phase4Coroutine()
    {
        AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_Wave2);

        // Undoes the phase 3 well settings.
        this.p3_well.triggerRate = 9999;
        this.p3_well.minTriggerInterval = 9999;
        this.p3_well.GetComponentInChildren<PropChangeColorLogic>().ShowNormalState();

        this.p4_crate_damagable.enabled = true;

        var crates = this.p4_humanProtectorCrates.GetComponentsInChildren<DamagablePropLogic>();

        // Protector and normal crates both get 400 hit points for the fight; they drop to 1 after
        // the scripted skill cast.
        foreach (var item in crates) {
            item.hitPoint = 400;
        }

        var normalCrates = this.p4_normalCrates.GetComponentsInChildren<DamagablePropLogic>();
        foreach (var item in normalCrates) {
            item.hitPoint = 400;
        }

        this.finger.SetActive(false);

        yield return new WaitForSeconds(2f);

        // The hint shows only if the blocker is still present. If the phase 4 crate was already
        // hit, OnP4CrateDamaged has deactivated the blocker and the hint is skipped.
        if (p4_blocker.activeInHierarchy) {
            this.finger.SetActive(true);
            this.finger.GetComponent<RectTransform>().position = Camera.main.WorldToScreenPoint(p4_blocker.transform.position) + Vector3.up * 120;
            this.finger.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_3", -1, 0);
            yield return new WaitUntil(() => this.p4_blocker.activeInHierarchy == false);
            this.finger.SetActive(false);
        }

        float phase4Time = Time.time;
        // Ends when at most two protector crates remain active or after 35 seconds. For example,
        // with five crates, three destroyed leaves a count of 2 and ends the wait.
        yield return new WaitUntil(() => ActiveItemsCount(crates) <= 2 || Time.time - phase4Time > 35);

        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
        SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall, true, true);
        // A realtime wait, so the pause holds regardless of Time.timeScale during the cinematic.
        yield return new WaitForSecondsRealtime(1f);
        // Index 1 picks the second hero in the sequence; the dialog coroutine blocks until the
        // chat finishes.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ChooseHero(1);
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d2d");
        SingleInstance<BattleController>.Instance.ExitCinematic();

        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        HeroSpellCaster spellCaster = hero.MyGameObject.GetComponent<HeroSpellCaster>();
        // Adds a 999 linear-multiplication modifier to the skill's duration attribute, then begins
        // the cast with no target at the origin.
        spellCaster.CurrentSkill.DurationAttribute.AddModifier(new AttributeModifier(999, AttributeModifierAlgorithmType.LinearMultiplication));
        spellCaster.CurrentSkill.CastSkillBegan(null, Vector3.zero);

        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround);
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        yield return new WaitForSeconds(3f);

        // Crates are looked up again and null-checked, because destroyed ones compare equal to
        // null; every survivor drops to 1 hit point.
        foreach (var normalCrate in this.p4_normalCrates.GetComponentsInChildren<DamagablePropLogic>()) {
            if (normalCrate != null) {
                normalCrate.hitPoint = 1;
            }
        }

        foreach (var protectCrate in crates) {
            if (protectCrate != null) {
                protectCrate.hitPoint = 1;
            }
        }

        // Both max and current hit points are cut to a tenth with truncation, so 500 becomes 50.
        // The second pass five seconds later, only if still in phase 4, brings 50 down to 5.
        foreach (var item in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
            DamagableZombieLogic damagable = item.GetComponent<DamagableZombieLogic>();
            if (damagable != null) {
                damagable.maxHitPoint = (int)(damagable.maxHitPoint * 0.1f);
                damagable.hitPoint = (int)(damagable.hitPoint * 0.1f);
            }
        }

        yield return new WaitForSeconds(5f);
        if (curPhase == 4) {
            foreach (var item in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
                DamagableZombieLogic damagable = item.GetComponent<DamagableZombieLogic>();
                if (damagable != null) {
                    damagable.maxHitPoint = (int)(damagable.maxHitPoint * 0.1f);
                    damagable.hitPoint = (int)(damagable.hitPoint * 0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Shields the ice mage: no ball damage, super hit degree, and immunity to effects and physical
    /// effects. It also disables the ball chain colliders when the current skill is a ball chain.
    /// Phase6Coroutine restores the hit degree, the effect flags and the colliders.
    /// </summary>
    IEnumerator Phase5Coroutine()
    {
        AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_Twins);

        p6_iceMageDamagable.canBeDamagedByBall = false;
        p6_iceMageZombieLogic.MyHitDegree = HitDegree.super;
        p6_iceMageZombieLogic.GetComponent<EffectableObject>().ImmuneToAllEffects = true;
        p6_iceMageZombieLogic.canAffectPhysicalEffect = false;

        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        HeroSpellCaster spellCaster = hero.MyGameObject.GetComponent<HeroSpellCaster>();
        if (spellCaster.CurrentSkill is UltimateSkill_BallChain) {
            PinballBallChain[] chains = ((UltimateSkill_BallChain)spellCaster.CurrentSkill).GetChains().ToArray();
            foreach (var chain in chains) {
                chain.GetComponent<Collider>().enabled = false;
            }
        }

        yield return null;
    }

    /// <summary>
    /// Releases the ice mage, then after ChainStopToHumanDieTime focuses on the human. It breaks
    /// the cage by destroying the barrel, drops the human to the ground and turns it into a zombie.
    /// Finally it sends every alive zombie toward the ship before advancing.
    /// </summary>
    IEnumerator Phase6Coroutine()
    {
        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        HeroSpellCaster spellCaster = hero.MyGameObject.GetComponent<HeroSpellCaster>();
        spellCaster.CurrentSkill.SetTimer(this.ChainStopToHumanDieTime - 6f);

        yield return new WaitForSeconds(2);

        p6_iceMageDamagable.isDamagable = true;
        p6_iceMageZombieLogic.MyHitDegree = HitDegree.mid;
        p6_iceMageZombieLogic.GetComponent<EffectableObject>().ImmuneToAllEffects = false;
        p6_iceMageZombieLogic.canAffectPhysicalEffect = true;

        yield return new WaitForSeconds(1f);

        if (spellCaster.CurrentSkill is UltimateSkill_BallChain) {
            PinballBallChain[] chains = ((UltimateSkill_BallChain)spellCaster.CurrentSkill).GetChains().ToArray();
            foreach (var chain in chains) {
                chain.GetComponent<Collider>().enabled = true;
            }
        }

        // This wait is counted after the two-second and one-second waits above.
        yield return new WaitForSeconds(this.ChainStopToHumanDieTime);

        this.p6_humanDieFocus.FocusOnThisObject();
        this.p6_humanDieFocus.OnCameraDefocused.AddListener(OnDefocusHumanDie);

        yield return new WaitForSeconds(2);

        bubble = p3_humanlogic.Speak(Singleton<TextDatabase>.Instance.dialogData.callforhelp2, 1.5f, 1.6f);
        this.isHumanRunning = true;

        yield return new WaitForSeconds(1f);

        // The barrel is set to 1 hit point; the wait below ends once Unity reports it destroyed.
        this.p6_finalBarrel.GetComponent<DamagablePropLogic>().hitPoint = 1;

        yield return new WaitUntil(() => this.p6_finalBarrel == null);

        this.p3_humanlogic.OnCageBroken(null);

        // The WaitUntil predicate runs once per frame, so it also drives a 0.5-second drop. After
        // 0.25 seconds the lerp factor is 1 - 0.25 / 0.5 = 0.5, halfway down to y = 0.
        float timer = 0.5f;

        var start = this.p3_humanlogic.transform.position;
        var end = start;
        end.y = 0;

        yield return new WaitUntil(() => {
            if (timer > 0) {
                timer -= Time.deltaTime;
                this.p3_humanlogic.transform.position = Vector3.Lerp(start, end, 1 - timer / 0.5f);
                return false;
            }

            return true;
        });

        // SetTier(2) is sent through the IEvolvable event interface. The callback registered next
        // sets a local flag when the human becomes a zombie and doubles the zombie's scale.
        ExecuteEvents.Execute<IEvolvable>(p3_humanlogic.gameObject, null, (x, y) => {
            x.SetTier(2);
        });

        bool isHumanTransfered = false;
        p3_humanlogic.onHumanTransferToZombie = (h, z) => {
            isHumanTransfered = true;
            z.transform.localScale *= 2;
        };

        Singleton<AudioManager>.Instance.bgmManager.StopCoroutine(Singleton<AudioManager>.Instance.bgmManager.BattleBGMCoroutine());

        this.isHumanRunning = false;
        yield return new WaitUntil(() => isHumanTransfered);

        p6_humanTurnZombieFx.Play();

        AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_BoyDeath);

        // The zombie the human turned into is made undamageable.
        p3_humanlogic.transferredZombie.GetComponent<DamagableZombieLogic>().isDamagable = false;

        SingleInstance<PinballUtility>.Instance.CameraShake(0.8f, 1, 50);

        Singleton<AudioManager>.Instance.bgmManager.PlayBossBattleBGM();

        yield return new WaitForSeconds(1.3f);

        // Each alive zombie drops its path and is alerted to the ship's stimulus. A second later
        // every one plays the burning walk.
        foreach (var item in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
            ExecuteEvents.Execute<IPathMovable>(item, null, (x, y) => {
                x.SetPath(null);
            });
            item.GetComponent<ZombieLogic>().Alert(SingleInstance<BattleController>.Instance.ShipStim, false);
        }

        yield return new WaitForSeconds(1f);

        foreach (var item in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
            item.GetComponent<ZombieAnimLogic>().OnAnimWalk(WalkAnimWay.onfire);
        }

        // Immortality, set in phase 1, is lifted and the stage advances to phase 7 only after the
        // human-death focus ends.
        yield return new WaitUntil(() => this.humanDieDefocused);

        SingleInstance<BattleController>.Instance.isImmortal = false;
        SingleInstance<BattleController>.Instance.CurrentStage.EnterNextPhase();
    }

    /// <summary>
    /// Waits for a hero hit or 10 seconds, then frames the ship's hero stand point and switches to
    /// the third hero. It drives the black hole skill with scripted touch input, blacks out the
    /// screen, passes the stage and kills the remaining zombies.
    /// </summary>
    IEnumerator Phase7Coroutine()
    {
        this.p6_countDownTimeStart = Time.time;

        yield return new WaitUntil(() => CastBlackhole());

        // A temporary object at heroStandPoint carries a focus copied from the third hero's
        // settings, with a 0.5-second move, focusTime -1 and no movie mask.
        GameObject placeholder = new GameObject("heroPos");
        placeholder.transform.position = SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position;
        FocusPropCinematic phFocus = placeholder.AddComponent<FocusPropCinematic>();
        FocusPropCinematic alienFocus = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[2].MyGameObject.GetComponent<FocusPropCinematic>();

        phFocus.offset = alienFocus.offset;
        phFocus.rotation = alienFocus.rotation;
        phFocus.moveToTime = 0.5f;
        phFocus.focusTime = -1f;
        phFocus.generateMovieMask = false;
        phFocus.autoplay = alienFocus.autoplay;
        phFocus.doPauseCharacterBehavior = alienFocus.doPauseCharacterBehavior;

        phFocus.FocusOnThisObject();

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 1e13f);
        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
        yield return new WaitForSecondsRealtime(1f);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ChooseHero(2);

        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        HeroLogic alienLogic = hero.MyGameObject.GetComponent<HeroLogic>();
        HeroSpellCaster spellCaster = hero.MyGameObject.GetComponent<HeroSpellCaster>();

        // Kept off while this coroutine drives the cast, and turned back on just before the stage
        // is passed.
        spellCaster.controlCinematic = false;

        yield return new WaitUntil(() => alienLogic.onShip);

        // A direct cast, which throws InvalidCastException if the third hero's current skill is
        // not a black hole skill.
        UltimateSkill_Blackhole skillBlkHole = (UltimateSkill_Blackhole)spellCaster.CurrentSkill;
        skillBlkHole.enablePlayerInput = false;
        spellCaster.StartCastSpell();

        Singleton<DialogEventManager>.Instance.StartChat("c1_d2f");

        yield return new WaitUntil(() => skillBlkHole.InQTE);

        yield return new WaitForSecondsRealtime(0.5f);

        // Spawns the black hole 15 units behind the stage center. A Began touch and, one frame
        // later, an Ended touch at screen center play the tap the skill expects.
        skillBlkHole.SpawnPosition = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 15f;
        skillBlkHole.CheckPlayerInput(new Vector2(Screen.width / 2, Screen.height / 2), 0, TouchPhase.Began);

        yield return null;

        skillBlkHole.CheckPlayerInput(new Vector2(Screen.width / 2, Screen.height / 2), 0, TouchPhase.Ended);

        yield return new WaitUntil(() => skillBlkHole.BlackHoleInstance != null);

        BlackholeLogic bh = skillBlkHole.BlackHoleInstance.GetComponent<BlackholeLogic>();
        // Doubles the radius, so 5 would become 10.
        bh.effectRadius *= 2f;

        AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_Blackhole);

        bool isBlackHoleBeforeExplode = false;
        // The callback flips a local flag that the wait below polls.
        bh.OnBlackHoleBeforeExplosion = (blackHole) => {
            isBlackHoleBeforeExplode = true;
        };

        yield return new WaitForSecondsRealtime(0.3f);
        SingleInstance<BattleController>.Instance.ExitCinematic();
        Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();

        yield return new WaitUntil(() => isBlackHoleBeforeExplode);

        SingleInstance<PinballUtility>.Instance.CameraShake(2f, 0.5f, 30);

        yield return new WaitUntil(() => bh.counter <= 0);

        SingleInstance<PinballUtility>.Instance.CameraShake(1f, 2f, 30);

        // Waits about 0.15 seconds' worth of frames at the target frame rate: at 60 the loop
        // yields 9 frames, and a zero or negative target yields none.
        for (int i = 0; i < Application.targetFrameRate * 0.15f; i++) {
            yield return null;
        }

        // Switches to the DialogOnly audio snapshot and shows the interlude with its fader fully
        // opaque at once; GoToNextStageCoroutine fades it back out.
        Singleton<AudioManager>.Instance.TransiteToSnapShots("DialogOnly", new float[] { 1f }, 0f);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.SetActive(true);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.fader.CrossFadeAlpha(1, 0, true);

        AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_Blackscreen);

        yield return new WaitForSecondsRealtime(2f);

        spellCaster.controlCinematic = true;

        // After the stage is passed, every remaining zombie is sent OnDeath through the IDeath
        // event interface.
        SingleInstance<BattleController>.Instance.PassStageDirectly();
        for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++) {
            GameObject _zombie = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
            ExecuteEvents.Execute<IDeath>(_zombie, null, (x, y) => { x.OnDeath(0, true); });
        }
        // Started on BattleController, so the hand-off coroutine is tied to that object rather
        // than to this component.
        SingleInstance<BattleController>.Instance.StartCoroutine(GoToNextStageCoroutine());
    }

    /// <summary>
    /// Restores the time scale and destroys and rebuilds every hero with its ball. It then
    /// subscribes to stage start, plays the closing dialog and waits for the next stage. Last, it
    /// restores audio, ship and unload timings and marks the prologue as done in the save data.
    /// </summary>
    IEnumerator GoToNextStageCoroutine()
    {
        // reset time
        Time.timeScale = 1f;
        yield return null;
        // reset hero
        HeroSequence seq = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        // Each hero's ball is destroyed along with its hero object. MainBall is cleared here and
        // later pointed at the first rebuilt hero's ball.
        for (int i = seq.heros.Count - 1; i >= 0; i--) {
            GameObject heroObject = seq.heros[i].MyGameObject;
            HeroLogic heroLogic = heroObject.GetComponent<HeroLogic>();
            GameObject.Destroy(heroLogic.MyBall.gameObject);
            GameObject.Destroy(seq.heros[i].MyGameObject);
        }
        SingleInstance<BattleController>.Instance.MainBall = null;
        seq.heros.Clear();
        SingleInstance<BattleUILogic>.Instance.heroSequenceUI.Clear();

        // Fill, instantiate, then signal battle start to the sequence and its UI. MainBall is
        // assigned only afterwards, because it reads the new hero instances.
        seq.AutoFill();
        seq.InstantiateAllHeros();
        seq.OnBattleBegan();
        SingleInstance<BattleUILogic>.Instance.heroSequenceUI.HandleOnBattleBegan();

        SingleInstance<BattleController>.Instance.MainBall = seq.heros[0].MyGameObject.GetComponent<HeroLogic>().MyBall;

        // change to next level
        BattleController.OnStageStart += BattleController_OnStageStart;
        // If the ship has no ShipFrontCollecter, GetComponentInChildren returns null and the
        // .gameObject access throws. The catch only logs, and only when high-detail tutorial
        // logging is on.
        try {
            SingleInstance<BattleController>.Instance.Ship.GetComponentInChildren<ShipFrontCollecter>().gameObject.SetActive(false);
        }
        catch {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH)) {
                Debug.LogError("Failed to find the fronst collector of the ship.");
            }
        }

        // The wait on isNextStageStart relies on the OnStageStart subscription made above.
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d2g", false, false, 2);
        yield return new WaitUntil(() => this.isNextStageStart);
        SingleInstance<BattleController>.Instance.ExitCinematic();

        Singleton<AudioManager>.Instance.TransiteToSnapShots("Normal", new float[] { 1f }, 0f);
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        Singleton<AudioManager>.Instance.bgmManager.StartCoroutine(Singleton<AudioManager>.Instance.bgmManager.BattleBGMCoroutine());

        yield return new WaitForSeconds(1);

        Singleton<UIGlobalCanvas>.Instance.uiInterlude.fader.CrossFadeAlpha(0, 0.5f, true);

        SingleInstance<BattleController>.Instance.Ship.waitBeforeMoveTime = 1;
        SingleInstance<BattleController>.Instance.Ship.moveForwardTime = 3f;
        SingleInstance<BattleController>.Instance.Ship.createSpeedLine = true;

        // Restores the unload delay that was -1 for this level, then unloads the scenes before the
        // current stage.
        SingleInstance<BattleController>.Instance.GetSceneGroup.unloadFinishedLevelTime = 2.4f;
        SingleInstance<BattleController>.Instance.GetSceneGroup.UnloadSceneBeforeCurrentStage(SingleInstance<BattleController>.Instance.CurrentStageId);

        // set tutorial flag
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel = true;

        // A realtime wait, so the interlude is hidden half a second later regardless of time
        // scale.
        yield return new WaitForSecondsRealtime(0.5f);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles the next OnStageStart for any stage id. It releases GoToNextStageCoroutine, enters a
    /// cinematic, and unsubscribes itself so it runs only once.
    /// </summary>
    void BattleController_OnStageStart(int stageId)
    {
        this.isNextStageStart = true;
        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e13f);
        BattleController.OnStageStart -= BattleController_OnStageStart;
    }
    #endregion

    #region Other method

    /// <summary>
    /// Counts entries that are non-null, active and enabled; destroyed objects count as null
    /// through Unity's equality. For example, four crates with one destroyed and one disabled yield
    /// 2.
    /// </summary>
    private int ActiveItemsCount(IEnumerable<MonoBehaviour> input)
    {
        int count = 0;
        foreach (var item in input) {
            if (item != null && item.isActiveAndEnabled) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// True once more than 10 seconds have passed since phase 7 began, or once a hero was hit in
    /// phase 7. WaitUntil polls it each frame.
    /// </summary>
    private bool CastBlackhole()
    {
        if (Time.time - this.p6_countDownTimeStart > 10 || this.isTwinDamaged) {
            return true;
        }
        else return false;
    }

    #endregion
}
