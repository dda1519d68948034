/*
 * Runs a scripted battle tutorial that teaches the reload button in one level, driven entirely by
 * static battle events subscribed in OnEnable. GameController_OnLevelStart sets inLevel when the
 * started stage matches LevelID, and every other handler stays idle until then. In phase 1 it sets
 * a health threshold on the first zombie and plays a short aim prompt when the cannon activates.
 * Each cannon release switches which of the three retrieve zones are enabled, based on the current
 * phase. Entering phase 2 starts a timed coroutine that reveals and spotlights the reload button.
 * Clicking the button removes the overlay and restores input, while CompleteTutorial saves the
 * reshoot flag and unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ReshootBallTutorial : TutorialComponent
{

    /// <summary>
    /// Instantiated by TutorialCoroutine as a child of the reload button, and destroyed on button
    /// click or in CompleteTutorial.
    /// </summary>
    public GameObject fingerPrefab;
    private GameObject fingerInstance;
    /// <summary>
    /// Offset added after anchoredPosition is reset to zero, so it is measured from the button's
    /// own anchor.
    /// </summary>
    public Vector2 fingerPostion;
    /// <summary>
    /// Written to the finger Animator's "trigAnim" integer parameter.
    /// </summary>
    public int fingerAnimID = 3;

    /// <summary>
    /// Scaled seconds that TutorialCoroutine waits after phase 2 starts before showing the mask.
    /// </summary>
    public float showTutorialDelay = 4f;

    /// <summary>
    /// Cached in Init. TutorialCoroutine dereferences it, so Init must run before EnterTutorial.
    /// </summary>
    private BattleButtonReload button;
    /// <summary>
    /// Set only when the stage number matches LevelID and never cleared here, so every handler
    /// below stays idle in other levels.
    /// </summary>
    private bool inLevel;
    /// <summary>
    /// Set as soon as aimTutorialCoroutine starts, so the aim prompt runs at most once for this
    /// component.
    /// </summary>
    private bool finishAimTutor;
    private int cannonActiveCount;

    /// <summary>
    /// Records the last phase number received from OnEnterPhase.
    /// </summary>
    private int curPhase;

    public ZombiePhaseGroup firstZombiePhaseGroup;
    /// <summary>
    /// All three zones share OnBallRetrieved. CannonLogic_OnCannonReleased enables and disables
    /// them per phase.
    /// </summary>
    public RetrieveBallZone retrieveBallZone_1;
    public RetrieveBallZone retrieveBallZone_2;
    public RetrieveBallZone retrieveBallZone_3;


    /// <summary>
    /// The three zone fields are dereferenced here, so all three must be assigned or enabling the
    /// component fails.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        BattleController.OnBattleBegan += Init;
        BattleController.OnStageStart += GameController_OnLevelStart;
        BattleButtonReload.OnReloadButtonClicked += HandleOnButtonClicked;
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
        CannonLogic.OnCannonReleased += CannonLogic_OnCannonReleased;
        CannonLogic.OnCannonActivated += CannonLogic_OnCannonActivated;
        PinballPhysicalLogic.OnBallHitObject += PinballPhysicalLogic_OnBallHitObject;
        

        retrieveBallZone_1.OnBallRetrieved += OnBallRetrieved;
        retrieveBallZone_2.OnBallRetrieved += OnBallRetrieved;
        retrieveBallZone_3.OnBallRetrieved += OnBallRetrieved;
    }

    /// <summary>
    /// Only counts hits by the main ball on objects that have a ZombieLogic. On such a hit it sets
    /// lockHealthThreshold to -1 on every zombie in the alive list of the LevelLogic on this
    /// GameObject, replacing the 0.1 set when phase 1 began.
    /// </summary>
    private void PinballPhysicalLogic_OnBallHitObject(GameObject sender, GameObject target)
    {
        if (inLevel && sender == SingleInstance<BattleController>.Instance.MainBall.gameObject && target.GetComponent<ZombieLogic>() != null)
        {
            foreach(GameObject z in GetComponent<LevelLogic>().alivedZombies)
            {
                z.GetComponent<DamagableZombieLogic>().lockHealthThreshold = -1f;
            }
        }
    }

    /// <summary>
    /// Mirrors OnEnable so the static events do not keep calling into a disabled or destroyed
    /// component.
    /// </summary>
    protected override void OnDisable()
    { 
        base.OnDisable();

        BattleController.OnBattleBegan -= Init;
        BattleController.OnStageStart -= GameController_OnLevelStart;
        BattleButtonReload.OnReloadButtonClicked -= HandleOnButtonClicked;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        CannonLogic.OnCannonReleased -= CannonLogic_OnCannonReleased;
        CannonLogic.OnCannonActivated -= CannonLogic_OnCannonActivated;
        PinballPhysicalLogic.OnBallHitObject -= PinballPhysicalLogic_OnBallHitObject;

        retrieveBallZone_1.OnBallRetrieved -= OnBallRetrieved;
        retrieveBallZone_2.OnBallRetrieved -= OnBallRetrieved;
        retrieveBallZone_3.OnBallRetrieved -= OnBallRetrieved;
    }


    /// <summary>
    /// Any enabled zone that reports a retrieved ball in this level shows the same mentor line,
    /// typed out. The last two numbers are passed positionally as given.
    /// </summary>
    private void OnBallRetrieved(RetrieveBallZone rbzone)
    {
        if(inLevel)
        {
            Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(0);
            Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.tutorial_changeBall_shootBallIntoFence },
                useTypewriter: true, forceTime: true, dontSetTime: false, 0.2f, 999f);
        }
    }


    /// <summary>
    /// Called on OnBattleBegan. If the player already has the reshoot flag, the component disables
    /// and destroys itself, and the return skips the UI changes below.
    /// </summary>
    public override void Init()
    {
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
            return;
        }

        // The reload button is unhidden later in TutorialCoroutine, and the skill button only in
        // CompleteTutorial.
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = true;
        button = SingleInstance<BattleUILogic>.Instance.battleButtonReload;
    }
    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.reshoot;
    }


    public override void EnterTutorial()
    {
        base.EnterTutorial();

        StartCoroutine(TutorialCoroutine());
    }

    /// <summary>
    /// The steps are: delay, raise the top panel, reveal the button, block input, let the button
    /// appear, then slow time, spotlight the button, start the chat and place the finger.
    /// </summary>
    protected override IEnumerator TutorialCoroutine()
    {
        yield return new WaitForSeconds(showTutorialDelay);

        // SET UP (end overlay and screen focus mask)
        int siblingIndex           = SingleInstance<BattleUILogic>.Instance.topPanel.GetSiblingIndex();
        int tutorialScreenMaskSibling = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();

        // Clears the retrieve cooldown so the button can be used as soon as it is shown.
        SingleInstance<BattleController>.Instance.ResetRetrieveBallCooldown();

        // Gives the top panel the mask's sibling index, which changes its draw order relative to
        // the mask.
        SingleInstance<BattleUILogic>.Instance.topPanel.SetSiblingIndex(tutorialScreenMaskSibling);
        SingleInstance<UITutorialScreenMask>.Instance.Show();

        // Clears the forced hide, marks the button as past its tutorial, ends any cooldown and
        // shows it.
        button.forceHidden = false;
        button.passedTutorial = true;
        button.ExitCooldown();
        button.Show();

        // Input stays blocked until HandleOnButtonClicked turns it back on.
        SingleInstance<InputController>.Instance.canInput = false;


        RectTransform buttonrect = button.GetComponent<RectTransform>();

        // WaitForSeconds counts scaled time, so slow motion is stopped before waiting
        // appearDuration. SlowMotionInstant is called only after the button has finished
        // appearing.
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        yield return new WaitForSeconds(button.appearDuration);
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 10000000000000f);
        
        SingleInstance<UITutorialScreenMask>.Instance.Show();
        
        // The spotlight centre is the button's position minus (anchoredPosition plus a shift of
        // half the width left and a fifth of the height down), scaled by lossyScale.x. For
        // example, a size of 200x100, anchoredPosition (-150,80), scale 1 and position (900,120)
        // give (900,120)-(-250,60) = (1150,60).
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, (Vector2)buttonrect.position - (buttonrect.anchoredPosition + Vector2.left * buttonrect.sizeDelta.x * 0.5f + Vector2.down * buttonrect.sizeDelta.y * 0.2f) * buttonrect.lossyScale.x, 500);



        Singleton<DialogEventManager>.Instance.StartChat("c1_d19b");


        // The finger is parented with worldPositionStays false, so its scale of 0.7 and its
        // position are local to the button.
        fingerInstance = Instantiate(fingerPrefab);
        RectTransform rect = fingerInstance.GetComponent<RectTransform>();
        rect.SetParent(button.transform, false);
        rect.localScale = Vector3.one * 0.7f;
        rect.anchoredPosition = Vector2.zero;
        rect.anchoredPosition += fingerPostion;
        fingerInstance.GetComponentInChildren<Animator>().SetInteger("trigAnim", fingerAnimID);



        yield return null;
    }

    /// <summary>
    /// Repeats the overlay teardown from HandleOnButtonClicked, finishes any open inherited dialog,
    /// and saves the reshoot flag. It also unsubscribes the battle and cannon handlers so later
    /// stages do not trigger it again.
    /// </summary>
    public override void CompleteTutorial()
    {
        base.CompleteTutorial();

        Singleton<DialogEventManager>.Instance.StartChat("c1_d20", true, true);

        if (fingerInstance != null)
        {
            Destroy(fingerInstance);
        }
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512);
        int siblingIndex = SingleInstance<BattleUILogic>.Instance.topPanel.GetSiblingIndex();
        int tutorialScreenMaskSibling = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
        SingleInstance<BattleUILogic>.Instance.topPanel.SetSiblingIndex(tutorialScreenMaskSibling);


        if (dialog != null)
        {
            dialog.FinishDialog();
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.reshoot = true;


        BattleController.OnBattleBegan -= Init;
        BattleController.OnStageStart -= GameController_OnLevelStart;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        BattleButtonReload.OnReloadButtonClicked -= HandleOnButtonClicked;
        CannonLogic.OnCannonReleased -= CannonLogic_OnCannonReleased;
        CannonLogic.OnCannonActivated -= CannonLogic_OnCannonActivated;

        // The skill button was force-hidden in Init and stays hidden until this point.
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
    }


    /// <summary>
    /// Only acts while inTutorial. StopAllCoroutines also stops aimTutorialCoroutine if it is still
    /// in its one-second wait.
    /// </summary>
    void HandleOnButtonClicked()
    {
        if (inTutorial)
        {
            Singleton<UIGlobalCanvas>.Instance.uiMentor.SkipCurrent();
            StopAllCoroutines();
            if (fingerInstance != null)
            {
                Destroy(fingerInstance);
            }
            SingleInstance<UITutorialScreenMask>.Instance.Hide();
            SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512);
            int siblingIndex = SingleInstance<BattleUILogic>.Instance.topPanel.GetSiblingIndex();
            int tutorialScreenMaskSibling = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
            SingleInstance<BattleUILogic>.Instance.topPanel.SetSiblingIndex(tutorialScreenMaskSibling);

            // Restores the input that TutorialCoroutine blocked.
            SingleInstance<InputController>.Instance.canInput = true;
        }
    }

    /// <summary>
    /// Phase 1 sets a threshold of 0.1 on the first alive zombie, or logs an error if the list is
    /// empty. Phase 2 enters the tutorial once, because inTutorial blocks a second entry.
    /// </summary>
    void LevelLogic_OnEnterPhase(LevelLogic ll, int phase)
    {
        curPhase = phase;
        if(inLevel && phase == 1)
        {
            if (ll.alivedZombies.Count > 0)
            {
                ll.alivedZombies[0].GetComponent<DamagableZombieLogic>().lockHealthThreshold = 0.1f;
            }
            else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("alivedZombies.count == 0");
            }
        }
        
        if (inLevel && !inTutorial && phase == 2)
        {
            EnterTutorial();
        }
    }


    void GameController_OnLevelStart(int levelNum)
    {
        if (levelNum == LevelID)
        {
            inLevel = true;

        }
    }

    /// <summary>
    /// Phase 1 enables zones 2 and 3. Phase 2 enables zones 1 and 3, returns the hint to normal
    /// mode with a 2 s delay, and starts a 10.5 s retrieve cooldown. Phase 3 switches to zones 1
    /// and 2 only while zone 2 is off, so after the first phase 3 release the later ones change
    /// nothing.
    /// </summary>
    void CannonLogic_OnCannonReleased(GameObject obj)
    {
        if (inLevel)
        {
            if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase == 1)
            {
                retrieveBallZone_1.enabled = false;
                retrieveBallZone_2.enabled = true;
                retrieveBallZone_3.enabled = true;
            }
            if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase == 2)
            {
                // The hint is searched for under the parent of the battle UI. When it is missing,
                // only the zones and the cooldown are changed.
                ShootingHint shootingHint = SingleInstance<BattleUILogic>.Instance.transform.parent.GetComponentInChildren<ShootingHint>();
                if (shootingHint != null)
                {
                    shootingHint.aimMode = false;
                    shootingHint.enableHintTime = 2;
                }

                retrieveBallZone_1.enabled = true;
                retrieveBallZone_2.enabled = false;
                retrieveBallZone_3.enabled = true;

                SingleInstance<BattleController>.Instance.EnterRetrieveBallCooldown(10.5f);
            }
            if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase == 3 && retrieveBallZone_2.enabled == false)
            {
                retrieveBallZone_1.enabled = true;
                retrieveBallZone_2.enabled = true;
                retrieveBallZone_3.enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs only in phase 1 of this level, and only once because finishAimTutor is set inside the
    /// coroutine.
    /// </summary>
    void CannonLogic_OnCannonActivated(CannonLogic obj)
    {
        if (inLevel && !finishAimTutor && SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase == 1)
        {
            StartCoroutine(aimTutorialCoroutine());
        }
    }

    IEnumerator aimTutorialCoroutine()
    {
        // The flag is set first, so a second activation during the wait cannot start another copy.
        finishAimTutor = true;

        SingleInstance<InputController>.Instance.canInput = false;

        ShootingHint shootingHint = SingleInstance<BattleUILogic>.Instance.transform.parent.GetComponentInChildren<ShootingHint>();
        if (shootingHint != null)
        {
            // aimMode with no delay makes ShootingHint show its aim animation immediately, even
            // while a chat or the mentor is showing.
            shootingHint.aimMode = true;
            shootingHint.enableHintTime = 0;
        }

        Singleton<DialogEventManager>.Instance.StartChat("c1_d19a");
        // Realtime wait, so the one second of blocked input does not stretch under slow motion.
        yield return new WaitForSecondsRealtime(1f);

        SingleInstance<InputController>.Instance.canInput = true;
    }
}
