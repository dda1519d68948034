/*
 * Runs a two-phase tutorial in one level. It moves the player onto the hero with ID 10002, forces
 * that hero's skill to the ice wall, and walks them through casting it, tracing its line and then
 * reloading the ball. Init runs when the battle begins: it either discards the tutorial, when the
 * save flag is already set, or prepares the hero and caches skillIceWall. Phase events drive the
 * rest. Phase 1 starts ChangeHero. Phase 2 subscribes button and skill events and starts
 * StartTutorial, whose skill click leads in turn to DrawIceWallTutotrialLine,
 * IceWallTutorial_OnSkillFinished and AfterDrawIceWallTutorial. Update and the click handlers only
 * set the shared hasInput and click flags while isWaitingForInput is true, and each coroutine
 * clears those flags after its wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class IcewallLineTutorial : TutorialComponent {
    public GameObject fingerPrefab;
    public GameObject fingerPrefab2;
    public Transform lineAnchor;
    public Transform fingerAnchor;
    public float waitForFingerAnimTime_line = 1.7f;

    /// <summary>
    /// fingerInstance is the hand that hints the line to trace. fingerInstance2 is one hand that is
    /// moved from the skill button to the reload button and is destroyed after the reload step.
    /// </summary>
    GameObject fingerInstance;
    GameObject fingerInstance2;
    HeroSequence heroSequence;
    UltimateSkill_IceWall skillIceWall;
    /// <summary>
    /// Guards StartTutorial so phase 2 starts it at most once for this component.
    /// </summary>
    bool isHinted = false;
    bool isWaitingForInput = false;
    bool hasInput = false;
    bool isSkillButtonClicked = false;
    bool isReloadButtonClicked = false;
    bool isSwitchedHero = false;
    /// <summary>
    /// Index in the hero sequence of the hero with ID 10002, as set by CheckAndSwithToBearHero. It
    /// is passed to HeroIconFastDialog for this hero's speech bubbles.
    /// </summary>
    int bearOrder;

    protected override void OnEnable() {
        base.OnEnable();
        // Button and skill events are subscribed only in phase 2, so clicks in earlier phases are
        // not captured.
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;
    }

    protected override void OnDisable() {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        BattleButtonSkill.OnSkillButtonClicked -= ContinueTutorial_OnSkillButtonClicked;
        BattleButtonReload.OnReloadButtonClicked -= ContinueTutorial_OnReloadButtonClicked;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
        UltimateSkill.OnSkillBegan -= IcewallTutorial_OnSkillBegan;
        UltimateSkill.OnSkillFinished -= IceWallTutorial_OnSkillFinished;

        UIHeroIconInBattle.OnHeroIconClicked -= PolarBearSpeak_OnHeroIconClicked;

        // skillIceWall is only assigned once Init finds the hero, so it can still be null here.
        if (skillIceWall != null) {
            skillIceWall.OnIcewallRedraw -= OnIcewallRedraw;
        }

        // Restores hero switching so that disabling the component part way through does not leave
        // switching locked.
        SingleInstance<BattleController>.Instance.canSwitchHero = true;
    }

    void Update() {
        // GetMouseButton is true on every frame the button is held, and the flag stays latched
        // until a coroutine clears it.
        if (isWaitingForInput && Input.GetMouseButton(0)) {
            hasInput = true;
        }
    }

    IEnumerator StartTutorial() {
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
        // Counts down with unscaledDeltaTime, so the 3-second hold is real time whatever
        // Time.timeScale is.
        float waitZombieTimer = 3;
        yield return new WaitUntil(() => {
            if (waitZombieTimer > 0) {
                waitZombieTimer -= Time.unscaledDeltaTime;
                return false;
            } else {
                return true;
            }
        });
        SingleInstance<BattleController>.Instance.ExitCinematic();

        //Cast the skill
        skillIceWall.LastUseSkillTime = -99;  //Instantly cast the skill, without the normal time cooldown
        // If energy is short, the full cost is added rather than the difference. For example, with
        // 30 energy and a cost of 100 the player ends with 130.
        int energy = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy;
        if (energy < skillIceWall.EnergyCost) {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(skillIceWall.EnergyCost);
        }

        // The same call that is later marked as pausing the game. The waits below are frame-based
        // or event-based, so they keep running.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e+13f);
        
        SingleInstance<UITutorialScreenMask>.Instance.Show();

        fingerInstance2 = Instantiate(fingerPrefab2);
        //Try to press the Skill Btn
        RectTransform skillRect = SingleInstance<BattleUILogic>.Instance.battleButtonSkill.GetComponent<RectTransform>();

        fingerInstance2.transform.SetParent(SingleInstance<BattleUILogic>.Instance.battleButtonSkill.transform, false);
        fingerInstance2.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        fingerInstance2.transform.localScale = Vector3.one * 0.7f;
        fingerInstance2.SetActive(true);
        // Lifts the hand above the button and shifts it left. For example, a 200-wide hand over a
        // 100-high button ends at (-60, 120).
        fingerInstance2.GetComponent<RectTransform>().anchoredPosition += new Vector2(-fingerInstance2.GetComponent<RectTransform>().sizeDelta.x * 0.3f, skillRect.sizeDelta.y * 1.2f);
        fingerInstance2.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_2");

        Singleton<DialogEventManager>.Instance.StartChat("c1_d29a", false, false, 2);

        isWaitingForInput = true;
        yield return StartCoroutine(CheckAndSwithToBearHero());
        // Locks switching only after the move to the hero, so the player cannot leave that hero
        // before pressing the skill.
        SingleInstance<BattleController>.Instance.canSwitchHero = false;

        // Set only by ContinueTutorial_OnSkillButtonClicked while isWaitingForInput is true.
        while (!isSkillButtonClicked) {
            yield return null;
        }

        isWaitingForInput = false;
        isSkillButtonClicked = false;
        hasInput = false;

        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        fingerInstance2.SetActive(false);
    }

    /// <summary>
    /// Started by IcewallTutorial_OnSkillBegan. It blocks the skill's line input while a dialog
    /// plays inside a cinematic. When the cinematic ends, it shows the hand and ground hint and
    /// then re-enables input.
    /// </summary>
    IEnumerator DrawIceWallTutotrialLine() {
        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
        skillIceWall.CanInput = false;
        Singleton<DialogEventManager>.Instance.StartChat("c1_d29h", false, false, 5);

        fingerInstance = Instantiate(fingerPrefab);

        yield return new WaitUntil(() => !SingleInstance<BattleController>.Instance.InCinematic); //Right after the dialog unless the skill use start before dialog.
        // Both anchors move under the world UI root. lineAnchor is destroyed later in
        // IceWallTutorial_OnSkillFinished.
        lineAnchor.SetParent(SingleInstance<WorldUILogic>.Instance.transform);
        fingerAnchor.SetParent(SingleInstance<WorldUILogic>.Instance.transform);

        fingerInstance = Instantiate(fingerPrefab);
        fingerInstance.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        // Converts the world anchor to a screen point, so the UI hand sits over that spot on
        // screen.
        fingerInstance.transform.position = Camera.main.WorldToScreenPoint(fingerAnchor.transform.position);

        // A normalized time of 0 restarts each animation from its start even if it is already
        // playing; OnIcewallRedraw relies on the same restart.
        fingerInstance.GetComponentInChildren<Animator>().Play("UI_Hint_IcewallLine2D", -1, 0f);
        lineAnchor.GetComponent<Animator>().Play("IcewallLineGroundFx", -1, 0f);

        //This will make the PolarBear skill drawing looks like only started at this point.
        SingleInstance<BattleController>.Instance.ExitCinematic();
        skillIceWall.CanInput = true;
        // Clears any press latched during the dialog.
        hasInput = false;
    }

    /// <summary>
    /// Runs after the ice wall finishes. It protects the hero briefly, brings back the reload
    /// button, waits for the ball to land, then pauses and points at reload before handing control
    /// back.
    /// </summary>
    IEnumerator AfterDrawIceWallTutorial() {
        // The current hero cannot take damage for the next ten frames.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<DamagableLogic>().isDamagable = false;
        for (int i = 0; i < 10; i++) {
            yield return null;
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<DamagableLogic>().isDamagable = true;

        SingleInstance<BattleController>.Instance.ResetRetrieveBallCooldown();
        // Undoes the forceHidden set at the start of StartTutorial.
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;

        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround);

        //pause the game
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e+13f);
        SingleInstance<UITutorialScreenMask>.Instance.Show();
        // Takes the reload button out of cooldown so it can be pressed while the game is paused.
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.ExitCooldown();

        RectTransform reloadRect = SingleInstance<BattleUILogic>.Instance.battleButtonReload.GetComponent<RectTransform>();
        fingerInstance2.transform.SetParent(SingleInstance<BattleUILogic>.Instance.battleButtonReload.transform, false);
        fingerInstance2.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        fingerInstance2.SetActive(true);
        fingerInstance2.GetComponent<RectTransform>().anchoredPosition += new Vector2(-fingerInstance2.GetComponent<RectTransform>().sizeDelta.x * 0.3f, reloadRect.sizeDelta.y * 1.2f);
        fingerInstance2.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_2");

        Singleton<DialogEventManager>.Instance.StartChat("c1_d29i", false, false, 1);

        isWaitingForInput = true;
        // Ends on a reload click, or as soon as the cannon already holds the ball.
        while (!isReloadButtonClicked && !SingleInstance<BattleController>.Instance.Cannon.HasBall) {
            yield return null;
        }

        isWaitingForInput = false;
        isReloadButtonClicked = false;
        hasInput = false;
        Destroy(fingerInstance2);
        SingleInstance<UITutorialScreenMask>.Instance.Hide();

        // isWaitingForInput is false for these ten frames, so presses in that time are not
        // latched. After that, any press releases the tutorial.
        for (int i = 0; i < 10; i++) {
            yield return null;
        }
        isWaitingForInput = true;
        while (!hasInput) {
            yield return null;
        }

        isWaitingForInput = false;
        isReloadButtonClicked = false;
        hasInput = false;

        // Unlocks the switching locked in StartTutorial.
        SingleInstance<BattleController>.Instance.canSwitchHero = true;

        yield return new WaitForSeconds(1f);

        Singleton<DialogEventManager>.Instance.StartChat("c1_d29d", false, false, 1);


        // The save flag is set only if the stage is still in phase 2 at this point.
        if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase == 2) {
            CompleteTutorial();
        }

    }

    void ContinueTutorial_OnSkillButtonClicked() {
        if (isWaitingForInput) {
            isSkillButtonClicked = true;
        }
    }

    void ContinueTutorial_OnReloadButtonClicked() {
        if (isWaitingForInput) {
            // A reload click also skips the mentor's current line.
            Singleton<UIGlobalCanvas>.Instance.uiMentor.SkipCurrent();
            isReloadButtonClicked = true;
        }
    }

    void ContinueTutorial_OnSwitchedHero(Hero hero) {
        if (isWaitingForInput && hero.ID == 10002 ) {
            isSwitchedHero = true;
        }
    }

    /// <summary>
    /// Ignores phase events from other levels' stages.
    /// </summary>
    void HandleEnterTutorial_OnEnterPhase(LevelLogic levelLogic, int phase) {
        if (this.LevelID == SingleInstance<BattleController>.Instance.CurrentStage.LevelID) {
            if (phase == 1) {
                UIHeroIconInBattle.OnHeroIconClicked += PolarBearSpeak_OnHeroIconClicked;
                StartCoroutine(ChangeHero());
            }
            else if (phase == 2) {
                BattleButtonSkill.OnSkillButtonClicked += ContinueTutorial_OnSkillButtonClicked;
                BattleButtonReload.OnReloadButtonClicked += ContinueTutorial_OnReloadButtonClicked;
                UltimateSkill.OnSkillBegan += IcewallTutorial_OnSkillBegan;
                UltimateSkill.OnSkillFinished += IceWallTutorial_OnSkillFinished;
                // Hides the regular skill hint until IceWallTutorial_OnSkillFinished turns it back
                // on.
                SingleInstance<BattleController>.Instance.isDisableSkillHint = true;

                skillIceWall.OnIcewallDraw += OnIcewallSpawn;
                skillIceWall.OnIcewallRedraw += OnIcewallRedraw;

                if (!isHinted) {
                    isHinted = true;
                    this.StartCoroutine(StartTutorial());
                }
            }
        }
    }

    /// <summary>
    /// On a redraw, shows the hand again, restarts both hint animations and turns off every dot's
    /// "full" child, so the lit dots reset for the new line.
    /// </summary>
    void OnIcewallRedraw() {
        fingerInstance.SetActive(true);
        fingerInstance.GetComponentInChildren<Animator>().Play("UI_Hint_IcewallLine2D", -1, 0f);
        lineAnchor.GetComponent<Animator>().Play("IcewallLineGroundFx", -1, 0f);
        foreach (Transform dotTrans in lineAnchor) {
            dotTrans.Find("full").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each wall segment drawn lights the dot nearest its position, hides the hand and sets the
    /// ground line animation to IDLE.
    /// </summary>
    void OnIcewallSpawn(Vector3 pos) {
        LightNearestDot(pos);
        fingerInstance.SetActive(false);
        lineAnchor.GetComponent<Animator>().Play("IDLE", -1, 0f);
    }

    /// <summary>
    /// Scans lineAnchor's children for the closest dot under 999 units. For example, with dots at
    /// distances 3, 1.5 and 4, index 1 gets its "full" child turned on.
    /// </summary>
    void LightNearestDot(Vector3 fingerPos) {
        float minDist = 999f;
        int targetIndex = -1;
        for (int i = 0; i < lineAnchor.childCount; i++) {
            // Distance is measured to each dot's first child, but it is the child named "full"
            // that is switched on.
            Vector3 dotPos = lineAnchor.GetChild(i).GetChild(0).position;
            Vector3 delta = (fingerPos - dotPos);
            if (delta.magnitude < minDist) {
                minDist = (fingerPos - dotPos).magnitude;
                targetIndex = i;
            }
        }
        lineAnchor.GetChild(targetIndex).Find("full").gameObject.SetActive(true);
    }

    IEnumerator CheckAndSwithToBearHero() {
        heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        // Defaults to the current order, so when the hero is already active its index is kept
        // without switching.
        bearOrder = heroSequence.CurrentOrder;
        for (int i = 0; i < heroSequence.heros.Count; i++) {
            if (heroSequence.heros[i].ID == 10002 && heroSequence.CurrentOrder != i) {
                if (heroSequence.heros[i].MyGameObject.GetComponent<IHealth>().IsDead) {
                    // A dead hero is revived with 1f before being chosen.
                    heroSequence.heros[i].MyGameObject.GetComponent<IRevive>().Revive(1f);
                }
                heroSequence.ChooseHero(i);
                bearOrder = i;
            }
        }
        // Yields one frame so callers can wait on it with yield return StartCoroutine.
        yield return null;
    }

    /// <summary>
    /// Blocks input until the cannon is active, then moves to the hero, shows the auto-change
    /// dialog and locks switching. Once the cannon is active again, it restores input, clears the
    /// input flags and unlocks switching.
    /// </summary>
    IEnumerator ChangeHero() {
        SingleInstance<InputController>.Instance.canInput = false;
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.Cannon.IsActivated);
        inTutorial = true;
        yield return StartCoroutine(CheckAndSwithToBearHero());
        dialog = Singleton<DialogManager>.Instance.HeroIconFastDialog(bearOrder, Singleton<TextDatabase>.Instance.dialogData.tutorial_polarBear_autoChangeHero, 2f, 999f);
        SingleInstance<BattleController>.Instance.canSwitchHero = false;
        // Scaling by timeScale keeps this near half a real second. For example, at timeScale 0.5
        // it waits 0.25 game seconds.
        yield return new WaitForSeconds(0.5f * Time.timeScale);
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.Cannon.IsActivated);
        SingleInstance<InputController>.Instance.canInput = true;
        isWaitingForInput = false;
        hasInput = false;

        SingleInstance<BattleController>.Instance.canSwitchHero = true;

    }

    void IcewallTutorial_OnSkillBegan(UltimateSkill skill) {
        // Acts only during the tutorial, for the ice wall, in phase 2, and then unsubscribes
        // itself so the line hint runs once.
        if (inTutorial && skill is UltimateSkill_IceWall) {
            int index = SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase;
            if (index == 2) {
                UltimateSkill.OnSkillBegan -= IcewallTutorial_OnSkillBegan;
                StartCoroutine(DrawIceWallTutotrialLine());
            }
        }
    }

    void IceWallTutorial_OnSkillFinished(UltimateSkill skill) {
        if (inTutorial && skill is UltimateSkill_IceWall) {
            // Removes every phase-2 subscription, restores the skill hint, destroys the hand and
            // the line, and then starts the reload step.
            UltimateSkill.OnSkillFinished -= IceWallTutorial_OnSkillFinished;
            BattleButtonSkill.OnSkillButtonClicked -= ContinueTutorial_OnSkillButtonClicked;
            BattleButtonReload.OnReloadButtonClicked -= ContinueTutorial_OnReloadButtonClicked;
            UltimateSkill.OnSkillBegan -= IcewallTutorial_OnSkillBegan;
            SingleInstance<BattleController>.Instance.isDisableSkillHint = false;
            skillIceWall.OnIcewallDraw -= OnIcewallSpawn;
            skillIceWall.OnIcewallRedraw -= OnIcewallRedraw;
            Destroy(fingerInstance);
            Destroy(lineAnchor.gameObject);
            StartCoroutine(AfterDrawIceWallTutorial());
        }
    }

    void PolarBearSpeak_OnHeroIconClicked() {
        // Reacts only in this level, while switching is locked and the current hero is not the one
        // with ID 10002.
        if (SingleInstance<BattleController>.Instance.CurrentStageId == LevelID && !SingleInstance<BattleController>.Instance.canSwitchHero && Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.ID != 10002) {
            this.StartCoroutine(PolarBearSpeak());
        }
    }

    IEnumerator PolarBearSpeak() {
        UIDialogBubble dialog = Singleton<DialogManager>.Instance.HeroIconFastDialog(bearOrder, Singleton<TextDatabase>.Instance.dialogData.tutorial_polarBear_refuseToChangeHero, 0.2f, 999f);
        // Keeps the refusal bubble up for 120 frames, so its duration depends on frame rate.
        for (int i = 0; i < 120; i++) {
            yield return null;
        }
        dialog.FinishDialog();
    }

    public override void Init() {
        // When the tutorial is already done, the stage's first phaseLowEnemyThreshold entry is set
        // to 1 (a one-entry array is made if it is empty), and then the component removes itself.
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer)) {
            int[] phaseLowEnemyThreshold = SingleInstance<BattleController>.Instance.CurrentStage.Data.phaseLowEnemyThreshold;
            if (phaseLowEnemyThreshold.Length > 0) {
                phaseLowEnemyThreshold[0] = 1;
            } else {
                phaseLowEnemyThreshold = new int[] { 1 };
            }
            SingleInstance<BattleController>.Instance.CurrentStage.Data.phaseLowEnemyThreshold = phaseLowEnemyThreshold;
            this.enabled = false;
            Destroy(this);
            return;
        }
        Hero polarBear = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Find(x => x.ID == 10002);

        //If Bear is not in player's hero sequence, disable this tutorial script and complete the tutorial.
        if (polarBear == null) {
            LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
            CompleteTutorial();
            this.enabled = false;
            return;
        }

        //Force player's skill to be Icewall.
        polarBear.MyGameObject.GetComponent<HeroSpellCaster>().ForceSetSkill("UltimateSkill_IceWall", 1);
        // Points the skill button at this hero so it shows the forced skill.
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetSkill(polarBear);

        //Find the skill in the hero sequence and cache the reference.
        heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        for (int i = 0; i < heroSequence.heros.Count; i++) {
            if (heroSequence.heros[i].ID == 10002) {
                skillIceWall = (UltimateSkill_IceWall)heroSequence.heros[i].MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill;
                // Input stays off until DrawIceWallTutotrialLine turns it on.
                skillIceWall.CanInput = false;
            }
        }
        if (skillIceWall == null) {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH))
                Debug.LogError("Failed to find the polar bear hero in the sequence. Disable this tutorial.");

            // Disabling runs OnDisable, which removes the event subscriptions and re-enables hero
            // switching.
            this.enabled = false;
        }
    }

    public override bool CheckPlayerProgress(Player player) {
        // Completion is stored in the save's bearSkillLine flag, which Init checks.
        return player.currentSave.tutorialData.bearSkillLine;
    }

    public override void CompleteTutorial() {
        base.CompleteTutorial();

        AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.L4_Icewall);
        // Setting the flag makes later runs of Init discard the tutorial.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.bearSkillLine = true;
    }
}
