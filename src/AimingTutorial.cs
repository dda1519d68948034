/*
 * Runs a flipper aiming tutorial on the stage whose LevelID matches this component, driven by
 * static events that OnEnable subscribes and OnDisable drops. Init, called when the battle begins,
 * either destroys the component when the save already has flipperAim set or hides the skill and
 * reload buttons. The first effective ball direction indicator on the matching stage calls
 * EnterTutorial, which sets that flag and, while finishTutorialPhase is 0, starts
 * SideFlipTutorial. MidlineFlipTutorial places finger and touch effects over both flippers, plays
 * two dialogs, turns the motors off and then hooks the press events. A single press replays a
 * reminder, while a press on both flippers leads to praise and CompleteTutorial, which restores
 * the indicators and buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AimingTutorial : TutorialComponent
{
	/// <summary>
	/// Written to the trigAnim integer of each finger's Animator in MidlineFlipTutorial.
	/// </summary>
	public int trigAnimID = 3;
    /// <summary>
    /// Copied into every flipper's maxWaitForPartnerFrame when the midline step starts.
    /// </summary>
    public int overrideWaitFrame = 10;

    public GameObject fingerPrefabDownwards;
    public GameObject fingerPrefabUpwards;

    public Vector2 fingerPostion;
    public GameObject touchFX;

    /// <summary>
    /// Circle scale and the circles' offsets in their finger's local UI space. The Vector3
    /// initialisers convert to Vector2, so only x and y are kept.
    /// </summary>
    public float ui_circle_scale = 1f;
    public float ui_finger_scale = 0.3f;
    public Vector2 ui_circle_r_offset = new Vector3(150, -100);
    public Vector2 ui_circle_l_offset = new Vector3(-150, -100);

    private int maxTutorialPhase = 3;
    private GameObject leftTouchFX;
    private GameObject rightTouchFX;

    /// <summary>
    /// Filled once in Awake with every FlipperPhysicalLogic in the scene. MidlineReTutor reads
    /// indices 0 and 1, so it needs at least two entries.
    /// </summary>
    private FlipperPhysicalLogic[] flippers;
    private GameObject leftFlipper;
    private GameObject rightFlipper;
    private GameObject fingerInstanceLeft;
    private GameObject fingerInstanceRight;

    private Vector3 ballPos_tutor1;
    private Vector3 balldir_tutor1;

    private BattleButtonSkill buttonSkill;
    private BattleButtonReload buttonReload;
    /// <summary>
    /// Set by a click on the screen mask while a dialog exists. The dialog wait loops act on it
    /// only after frame 60, and it is cleared after each loop.
    /// </summary>
    private bool interruptDialog;

    /// <summary>
    /// Stays 0 until praise or the level finishing sets it to 2. EnterTutorial starts the side flip
    /// step only while it is 0.
    /// </summary>
    private int finishTutorialPhase;
    private int defaultWaitFrame;
    private FlipperPhysicalLogic leftFlipperPhysic;
    private FlipperPhysicalLogic rightFlipperPhysic;
    /// <summary>
    /// Handle of the running reminder, so that a new single press can stop it before starting
    /// another.
    /// </summary>
    private Coroutine midlineRetutorCoroutine;

    void Awake()
    {
        // Done in Awake because Unity runs Awake before OnEnable on the same object, and OnEnable
        // needs this array to pick out the flippers by slot.
        flippers = FindObjectsOfType<FlipperPhysicalLogic>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleController.OnBattleBegan += Init;
        BattleController.OnStageStart += BattleController_OnStageStart;
        FlipperBallDirectionIndicator.OnBallDirectionIndicatorEffective += HandleEnterTutorial_OnBallDirectionIndicatorEffective;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;
        UITutorialScreenMask.OnScreenMaskClicked += StopDialogAndContinue_OnScreenMaskClicked;

        // If several flippers share a slot, the last one found is kept. Flippers in other slots
        // are ignored.
        foreach(FlipperPhysicalLogic flipper in flippers)
        {
            if(flipper.slot == ShipItemSlot.left)
            {
                leftFlipper = flipper.gameObject;
            }
            else if(flipper.slot == ShipItemSlot.right)
            {
                rightFlipper = flipper.gameObject;
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        BattleController.OnStageStart -= BattleController_OnStageStart;
        FlipperBallDirectionIndicator.OnBallDirectionIndicatorEffective -= HandleEnterTutorial_OnBallDirectionIndicatorEffective;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
        UITutorialScreenMask.OnScreenMaskClicked -= StopDialogAndContinue_OnScreenMaskClicked;

        // Only MidlineFlipTutorial adds these handlers, so they are dropped here in case the
        // component is disabled mid-step. Removing a handler that was never added does nothing.
        FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
        FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
    }

    public override void Init()
    {
        // Setting enabled to false runs OnDisable first, which drops every subscription before the
        // component is destroyed.
        if (CheckPlayerProgress(GlobalGameController.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
            return;
        }

        // The skill and reload buttons stay hidden until CompleteTutorial shows them again.
        buttonSkill = FindObjectOfType<BattleButtonSkill>();
        buttonSkill.forceHidden = true;

        buttonReload = FindObjectOfType<BattleButtonReload>();
        buttonReload.forceHidden = true;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.flipperAim;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();
        // The flag is saved on entry, so CheckPlayerProgress reports the tutorial as done from
        // here on, even if it is never finished.
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.flipperAim = true;
        switch (finishTutorialPhase)
        {
            case 0:
                // SideFlipTutorial stops this slow motion again on its first frame.
                SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 10000000000000);
                StartCoroutine(SideFlipTutorial());
                break;
        }
    }

    protected IEnumerator SideFlipTutorial()
    {
        // Makes sure the indicator effect of each flipper carries a
        // TimeScaleIndependentParticleSystem component.
        leftFlipper.GetComponent<FlipperPhysicalLogic>().DirectionIndicator.indicatorFX.GetOrAddComponent<TimeScaleIndependentParticleSystem>();
        rightFlipper.GetComponent<FlipperPhysicalLogic>().DirectionIndicator.indicatorFX.GetOrAddComponent<TimeScaleIndependentParticleSystem>();

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        // Turns the motors back on after BattleController_OnStageStart turned them off for the
        // matching stage.
        leftFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(true);
        rightFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(true);

        yield return null;
    }

    private void StopDialogAndContinue_OnScreenMaskClicked()
    {
        // Only raises a flag. The wait loops in MidlineFlipTutorial poll it.
        if(dialog != null)
        {
            interruptDialog = true;
        }
    }

    protected IEnumerator MidlineFlipTutorial()
    {
        // Only the first flipper's earlier value is kept, and it is read before every flipper is
        // overwritten.
        defaultWaitFrame = flippers[0].maxWaitForPartnerFrame;

        foreach(FlipperPhysicalLogic flipper in flippers)
        {
            flipper.maxWaitForPartnerFrame = overrideWaitFrame;
        }

        // Waits for the camera transition to end, so the WorldToScreenPoint calls below use the
        // camera's settled view.
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.CameraLogic.InTransition == false);

        FlipperBallDirectionIndicator[] indicators = FindObjectsOfType<FlipperBallDirectionIndicator>();
        foreach(FlipperBallDirectionIndicator indicator in indicators)
        {
            // The indicators stay paused until CompleteTutorial unpauses them.
            indicator.Pause();
        }

        SingleInstance<UITutorialScreenMask>.Instance.Show();
        // Input stays off while the instructions play and is turned back on after the second
        // dialog.
        SingleInstance<InputController>.Instance.canInput = false;

        // Both fingers use the downward prefab. The left one is mirrored further down by a 180
        // degree turn about the Y axis.
        fingerInstanceLeft = Instantiate(fingerPrefabDownwards);
        fingerInstanceRight = Instantiate(fingerPrefabDownwards);
        leftTouchFX = Instantiate(touchFX);
        rightTouchFX = Instantiate(touchFX);
        // Passing false to SetParent keeps the prefab's local position, rotation and scale under
        // the battle UI.
        leftTouchFX.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rightTouchFX.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);

        RectTransform rect = fingerInstanceRight.GetComponent<RectTransform>();
        rect.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rect.localScale = Vector3.one * ui_finger_scale;
        // Places the finger at the screen point of a spot 2.5 units right, 5 forward and 4.5 up
        // from the right flipper, so it follows the flipper rather than a fixed screen spot.
        rect.position = Camera.main.WorldToScreenPoint(rightFlipper.transform.position + Vector3.right * 2.5f + Vector3.forward * 5 + Vector3.up * 4.5f);

        rightTouchFX.transform.localScale = Vector3.one * ui_circle_scale;
        // The circle is scaled and then parented with false, so its scale is relative to the
        // finger and its anchored offset is measured from the finger.
        rightTouchFX.transform.SetParent(rect, false);
        rightTouchFX.GetComponent<RectTransform>().anchoredPosition = ui_circle_r_offset;

        fingerInstanceRight.GetComponentInChildren<Animator>().SetInteger("trigAnim", trigAnimID);
        rightTouchFX.GetComponentInChildren<Animator>().Play("Zoom_Loop");

        rect = fingerInstanceLeft.GetComponent<RectTransform>();
        // The rotation is applied before parenting, while the finger still has no UI parent.
        rect.Rotate(Vector3.up, 180f);
        rect.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rect.localScale = Vector3.one * ui_finger_scale;
        rect.position = Camera.main.WorldToScreenPoint(leftFlipper.transform.position + Vector3.left * 2.5f + Vector3.forward * 5 + Vector3.up * 4.5f);

        leftTouchFX.transform.localScale = Vector3.one * ui_circle_scale;
        leftTouchFX.transform.SetParent(rect, false);
        leftTouchFX.GetComponent<RectTransform>().anchoredPosition = ui_circle_l_offset;

        fingerInstanceLeft.GetComponentInChildren<Animator>().SetInteger("trigAnim", trigAnimID);
        leftTouchFX.GetComponentInChildren<Animator>().Play("Zoom_Loop");

        // Shows the intro for up to 180 frames. A mask click shortens it only after frame 60: a
        // click at frame 20 leaves the flag set, and the loop breaks when i reaches 61, after 61
        // frames.
        dialog = DialogManager.Instance.FirstHeroFastDialog(TextDatabase.Instance.dialogData.turotial_midline_intro, 0.2f, 999);
        for(int i = 0; i < 180; i++)
        {
            if(i > 60 && interruptDialog == true)
            {
                break;
            }
            yield return null;
        }

        // The flag is cleared here so a click during the first dialog does not also cut the second
        // one short.
        interruptDialog = false;
        if(dialog != null)
        {
            dialog.FinishDialog();
        }

        // The second dialog waits at most 90 frames, with the same 60-frame minimum before a click
        // counts.
        dialog = DialogManager.Instance.FirstHeroFastDialog(TextDatabase.Instance.dialogData.tutorial_aimTutorial_midlineKick, 0.2f, 999);
        for(int i = 0; i < 90; i++)
        {
            if(i > 60 && interruptDialog == true)
            {
                break;
            }
            yield return null;
        }

        interruptDialog = false;
        if(dialog != null)
        {
            dialog.FinishDialog();
        }

        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<InputController>.Instance.canInput = true;

        leftFlipperPhysic = leftFlipper.GetComponent<FlipperPhysicalLogic>();
        rightFlipperPhysic = rightFlipper.GetComponent<FlipperPhysicalLogic>();

        // The motors stay off until MidlinePraise or the level finishing turns them back on.
        leftFlipperPhysic.EnableMotor(false);
        rightFlipperPhysic.EnableMotor(false);

        // The handlers are hooked only now, so presses made before this point are not handled.
        FlipperPhysicalLogic.OnBothFlippersPressed += Praise_OnBothFlippersPressed;
        FlipperPhysicalLogic.OnSingleFlippersPressed += ReHitBall_OnSingleFlippersPressed;
    }

    /// <summary>
    /// Closes any current dialog and shows the emphasis line. It waits until neither flippers[0]
    /// nor flippers[1] is pressed, then keeps the line up for 120 more frames.
    /// </summary>
    protected IEnumerator MidlineReTutor()
    {
        if (dialog != null)
        {
            dialog.FinishDialog();
        }
        dialog = DialogManager.Instance.FirstHeroFastDialog(TextDatabase.Instance.dialogData.tutorial_aimTutorial_emphasize, 0.2f, 999);
        yield return new WaitUntil(delegate
        {
            return flippers[0].IsPressed == false && flippers[1].IsPressed == false;
        });
        for (int i = 0; i < 120; i++)
        {
            yield return null;
        }

        if(dialog != null)
        {
            dialog.FinishDialog();
        }
    }

    /// <summary>
    /// Turns the motors back on, shows the good-job line for 60 frames and then completes the
    /// tutorial.
    /// </summary>
    protected IEnumerator MidlinePraise()
    {
        leftFlipperPhysic.EnableMotor(true);
        rightFlipperPhysic.EnableMotor(true);

        if(dialog != null)
        {
            dialog.FinishDialog();
        }

        dialog = DialogManager.Instance.FirstHeroFastDialog(TextDatabase.Instance.dialogData.tutorial_goodjob, 0.2f, 999);
        for(int i = 0; i < 60; i++)
        {
            yield return null;
        }

        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        CompleteTutorial();
    }

    /// <summary>
    /// A press on only one flipper restarts the reminder. Any earlier reminder is stopped first, so
    /// at most one runs at a time.
    /// </summary>
    public void ReHitBall_OnSingleFlippersPressed()
    {
        if(dialog != null)
        {
            dialog.FinishDialog();
        }

        if(midlineRetutorCoroutine != null)
        {
            StopCoroutine(midlineRetutorCoroutine);
        }

        midlineRetutorCoroutine = StartCoroutine(MidlineReTutor());
    }

    /// <summary>
    /// Runs at most once, because it drops both press handlers at the end, so later presses start
    /// neither praise nor reminders.
    /// </summary>
    public void Praise_OnBothFlippersPressed()
    {
        Destroy(fingerInstanceLeft);
        Destroy(fingerInstanceRight);
        Destroy(leftTouchFX);
        Destroy(rightTouchFX);
        if(dialog != null)
        {
            dialog.FinishDialog();
        }

        StartCoroutine(MidlinePraise());

        // Phase 2 keeps EnterTutorial from starting the side flip step again.
        finishTutorialPhase = 2;
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.flipperAim = true;

        FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
        FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
    }

    public override void CompleteTutorial()
    {
        base.CompleteTutorial();
        // Undoes what the steps changed: hides the mask, unpauses every indicator found now,
        // closes any dialog and shows both buttons again.
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        FlipperBallDirectionIndicator[] indicators = FindObjectsOfType<FlipperBallDirectionIndicator>();
        foreach(FlipperBallDirectionIndicator indicator in indicators)
        {
            indicator.Unpause();
        }
        if(dialog != null)
        {
            dialog.FinishDialog();
        }

        buttonReload.forceHidden = false;
        buttonSkill.forceHidden = false;

    }

    private void HandleEnterTutorial_OnBallDirectionIndicatorEffective(Vector3 pos, Vector3 dir)
    {
        // Events from other stages return early and leave the handler subscribed. On the matching
        // stage, only the first event is handled, and the handler unsubscribes whether or not the
        // tutorial started.
        if (SingleInstance<BattleController>.Instance.CurrentStageId != LevelID)
        {
            return;
        }
        ballPos_tutor1 = pos;
        balldir_tutor1 = dir;

        if (!CheckPlayerProgress(GlobalGameController.Instance.CurrentPlayer) && SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID)
        {
            EnterTutorial();
        }

        FlipperBallDirectionIndicator.OnBallDirectionIndicatorEffective -= HandleEnterTutorial_OnBallDirectionIndicatorEffective;
    }

    private void HandleEnterTutorial_OnEnterPhase(LevelLogic stage, int phase)
    {
        // While the tutorial runs on the matching stage, entering phase 2 stops slow motion. Other
        // phases do nothing.
        if(inTutorial == true && SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID)
        {
            if(phase == 2)
            {
                SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            }
        }
    }

    /// <summary>
    /// Puts the current hero's ball 10 units behind the stage origin on the ground and turns off
    /// isKinematic, so physics moves the ball again.
    /// </summary>
    public void OnCameraFocused()
    {
        PinballGameLogic pinball = GlobalGameController.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;

        //Ensure there is no hero left in firing cannon.
        if (SingleInstance<BattleController>.Instance.Cannon.HasBall == true)
        {
            SingleInstance<BattleController>.Instance.Cannon.ReleaseBall(Vector3.back);
            pinball.GetComponent<PinballPhysicalLogic>().LandOnGround();
        }

        pinball.transform.position = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 10;
        pinball.GetComponent<PinballPhysicalLogic>().AdjustVerticalPositionOnGround(true);
        pinball.GetComponent<Rigidbody>().isKinematic = false;
    }

    public void OnCameraDefocusedAndEnterMidlineTutorial()
    {
        // Deactivates the cannon and sends the camera backward only when the cannon is active. The
        // tutorial is entered either way.
        if (SingleInstance<BattleController>.Instance.Cannon.IsActivated == true)
        {
            SingleInstance<BattleController>.Instance.Cannon.SetActive(false);
            SingleInstance<BattleController>.Instance.CameraLogic.OnGoingBackWard();
        }

        EnterTutorial();
    }

    protected override void Handle_GameController_OnLevelFinished(int stageid)
    {
        // If the level ends mid-tutorial on this stage, this does the same cleanup as praise: it
        // removes the fingers and circles, restores the motors, sets phase 2 and drops the press
        // handlers, then completes.
        if(inTutorial == true && isRunningTutorial && stageid == LevelID)
        {
            Destroy(fingerInstanceLeft);
            Destroy(fingerInstanceRight);
            Destroy(leftTouchFX);
            Destroy(rightTouchFX);
            leftFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(true);
            rightFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(true);
            finishTutorialPhase = 2;

            FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
            FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
            CompleteTutorial();
        }
    }

    private void BattleController_OnStageStart(int phase)
    {
        // On the matching stage, the motors stay off until SideFlipTutorial turns them on, and the
        // interlude fader is faded out.
        if(SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID)
        {
            leftFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(false);
            rightFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(false);
            StartCoroutine(fadeout());
        }
    }

    IEnumerator fadeout()
    {
        // Waits until no chat is running. The fade to alpha 0 lasts 1 second and ignores time
        // scale, while WaitForSeconds counts 1 scaled second before the interlude is hidden.
        yield return new WaitWhile(() => Singleton<DialogEventManager>.Instance.inChat);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.fader.CrossFadeAlpha(0, 1, true);
        yield return new WaitForSeconds(1);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.SetActive(false);
    }
}
