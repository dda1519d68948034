/*
 * Moves the battle camera between poses with tween components: focusing on a target and back, free
 * moves, and going forward or backward between the original, aiming and ship-forward transforms. A
 * priority guards interruptions: focus and defocus take the first priority and cannot be cut by
 * the forward and backward moves, while moves of the second priority may replace each other. Each
 * finished tween returns the priority to none, restores unscaled timing and, after a defocus,
 * replays the state saved before focusing. Stage start and finish events pick and override the
 * original and aiming transforms per stage and restore them afterwards.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class CameraLogic : MonoBehaviour {
    /// <summary>
    /// Lower values win: a forward or backward move is refused while the current value is below
    /// PRORITY_SECOND, that is during focus or defocus; PRORITY_NONE means no transition is
    /// running.
    /// </summary>
    private const int PRORITY_NONE = 99;
    private const int PRORITY_FIRST = 0;
    private const int PRORITY_SECOND = 1;

    enum State {
        none,
        goForwardForAiming,
        goBackward,
        goForwardForSprint,
        focus,
        defocus,
        move
    }

    private MoveToAnimation movetoAnim;
    private RotateAnimation rotateAnim;

    private Camera m_Camera;

    public Transform cameraTransformOriginal_CastleWall;
    public Transform cameraTransformOriginal_Backwall;
    public Transform cameraTransformWhenAiming;
    public Transform cameraTransformWhenShipGoForward;

    #region Caches
    bool inTransition = false;
    public bool InTransition { get { return inTransition; } }

    /// <summary>
    /// Remembers whether this stage overrode the original pose, so stage finish restores only what
    /// stage start changed.
    /// </summary>
    bool overrideCameraTransform = false;

    Transform curCameraTransformOriginal;
    Vector3 initOriginalPosition;
    Vector3 initOriginalRotation;

    Vector3 initAimPosition;
    Vector3 initAimRotation;

    State state;
    State previousState;

    int currentPriority = PRORITY_NONE;

    /// <summary>
    /// The pose to return to on defocus, written by focus and by MoveTo.
    /// </summary>
    [HideInInspector]
    public Vector3 postionBeforeFocus;
    Vector3 rotationBeforeFocus;
    #endregion

    void OnEnable () {
        BattleController.OnStageStart += BattleController_OnStageStart;
        BattleController.OnStageFinished += BattleController_OnStageFinished;
    }

    void OnDisable () {
        BattleController.OnStageStart -= BattleController_OnStageStart;
        BattleController.OnStageFinished -= BattleController_OnStageFinished;
    }

    void BattleController_OnStageStart (int stageID) {
        LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;

        // A stage containing a CastleWallLogic uses the castle wall pose, any other stage the back
        // wall pose.
        CastleWallLogic castleWall = stage.GetComponentInChildren<CastleWallLogic> ();

        if (castleWall != null) {
            curCameraTransformOriginal = cameraTransformOriginal_CastleWall;
        } else {
            curCameraTransformOriginal = cameraTransformOriginal_Backwall;
        }

        // Captured before any override so stage finish can put the transform back.
        initOriginalPosition = curCameraTransformOriginal.localPosition;
        initOriginalRotation = curCameraTransformOriginal.localRotation.eulerAngles;

        overrideCameraTransform = stage.Data.overrideCameraTransform;

        if (overrideCameraTransform) {
            curCameraTransformOriginal.localPosition = stage.Data.overrideCameraPosition;
            curCameraTransformOriginal.localRotation = Quaternion.Euler (stage.Data.overrideCaemraRotation);
        }

        if (stage.Data.overrideCameraAimingTransform) {
            cameraTransformWhenAiming.localPosition = stage.Data.overrideCameraAimingPosition;
            cameraTransformWhenAiming.localRotation = Quaternion.Euler (stage.Data.overrideCaemraAimingRotation);
        }
    }

    void BattleController_OnStageFinished (int stageID) {
        LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;

        if (overrideCameraTransform) {
            curCameraTransformOriginal.localPosition = initOriginalPosition;
            curCameraTransformOriginal.localRotation = Quaternion.Euler (initOriginalRotation);
        }

        if (stage.Data.overrideCameraAimingTransform) {
            // Restores the pose captured in Start, not one taken at this stage's start.
            cameraTransformWhenAiming.localPosition = initAimPosition;
            cameraTransformWhenAiming.localRotation = Quaternion.Euler (initAimRotation);
        }
    }

    void Start() {
        m_Camera = GetComponent<Camera> ();

        #region Animation
        // Tweens run on unscaled time by default; only the ship-forward move switches to scaled
        // time.
        movetoAnim = MethodExtensionForMonoBehaviourTransform.GetOrAddComponent<MoveToAnimation>(this);
        rotateAnim = MethodExtensionForMonoBehaviourTransform.GetOrAddComponent<RotateAnimation>(this);
        movetoAnim.ignoreTimeScale = true;
        rotateAnim.ignoreTimeScale = true;
        #endregion

        initAimPosition = cameraTransformWhenAiming.localPosition;
        initAimRotation = cameraTransformWhenAiming.localRotation.eulerAngles;
    }

    public void OnFocusTarget(GameObject target, Vector3 offset, float time, bool doRotate, Vector3 rotation) {
        // A refocus during focus or defocus keeps the earlier saved state, so the later defocus
        // returns to what ran before the first focus.
        if (state != State.focus && state != State.defocus) {
            previousState = state;
        }

        state = State.focus;
        currentPriority = PRORITY_FIRST;

        movetoAnim.Reset ();
        rotateAnim.Reset ();

        // Read from the camera's current pose, so a second focus started mid-transition records
        // that intermediate pose.
        postionBeforeFocus = transform.position;
        rotationBeforeFocus = transform.rotation.eulerAngles;

        // The completion callback with no parameter is chosen by overload; like the GameObject
        // overload, it restores ignoreTimeScale.
        movetoAnim.MoveTo(target.transform.position + offset, time, EaseType.easeInQuad, null, OnCameraTransitionCompleted);
        if (doRotate) {
            rotateAnim.RotateTo(Quaternion.Euler (rotation), time, EaseType.easeInQuad);
        }

        inTransition = true;
    }

    public void OnDefocusTarget(float time, bool doRotate = false) {
        // Set here and again when the tween completes.
        QualitySettings.shadowDistance = SingleInstance<BattleController>.Instance.shadowDistance;

        // previousState is left as focus saved it, for the replay on completion.
        state = State.defocus;
        currentPriority = PRORITY_FIRST;
        movetoAnim.Reset ();
        rotateAnim.Reset ();

        movetoAnim.MoveTo (postionBeforeFocus, time, EaseType.easeInQuad, null, OnCameraTransitionCompleted);
        if (doRotate) {
            rotateAnim.RotateTo (Quaternion.Euler (rotationBeforeFocus), time, EaseType.easeInQuad);
        }

        inTransition = true;
    }

    public void MoveTo (Vector3 position, float time) {
        if (state != State.focus && state != State.defocus) {
            previousState = state;
        }

        state = State.move;
        currentPriority = PRORITY_SECOND;
        movetoAnim.Reset ();
        rotateAnim.Reset ();

        // Also saves the start pose, so a later defocus brings the camera back here.
        postionBeforeFocus = transform.position;
        rotationBeforeFocus = transform.rotation.eulerAngles;

        movetoAnim.MoveTo (position, time, EaseType.easeInQuad, null, OnCameraTransitionCompleted);

        inTransition = true;
    }

    public void OnGoingForward() {
        // Refused while a focus or defocus holds the first priority; a running second-priority
        // move is stopped first, while with no transition there is nothing to reset.
        if (currentPriority < PRORITY_SECOND) return;
        if (currentPriority == PRORITY_SECOND) {
            movetoAnim.Reset ();
            rotateAnim.Reset ();
        }

        previousState = State.none;
        state = State.goForwardForAiming;
        currentPriority = PRORITY_SECOND;

        movetoAnim.MoveTo (cameraTransformWhenAiming.position, 1f, EaseType.easeInOutQuad, null, OnCameraTransitionCompleted);
        rotateAnim.RotateTo (cameraTransformWhenAiming.rotation, 1f, EaseType.easeInOutQuad);

        inTransition = true;
    }

    public void OnGoingBackWard() {
        if (currentPriority < PRORITY_SECOND) return;
        if (currentPriority == PRORITY_SECOND) {
            movetoAnim.Reset ();
            rotateAnim.Reset ();
        }

        previousState = State.none;
        state = State.goBackward;
        currentPriority = PRORITY_SECOND;

        movetoAnim.MoveTo (curCameraTransformOriginal.position, 1, EaseType.easeInOutQuad, null, OnCameraTransitionCompleted);
        rotateAnim.RotateTo (curCameraTransformOriginal.rotation, 1, EaseType.easeInOutQuad);

        inTransition = true;
    }

    public void OnGoingForwardWhenShipGoesForward() {
        if (currentPriority < PRORITY_SECOND) return;
        if (currentPriority == PRORITY_SECOND) {
            movetoAnim.Reset ();
            rotateAnim.Reset ();
        }

        previousState = State.none;
        state = State.goForwardForSprint;
        currentPriority = PRORITY_SECOND;

        // This move follows the game time scale; the completion handler switches both tweens back
        // to unscaled time.
        movetoAnim.ignoreTimeScale = false;
        rotateAnim.ignoreTimeScale = false;

        // The duration is 1 divided by the slow-motion base multiplier, e.g. a multiplier of 0.5
        // gives 2.
        movetoAnim.MoveTo (cameraTransformWhenShipGoForward.position, 1f / SingleInstance<PinballUtility>.Instance.slowMotion.baseTimeScaleMultiplier, EaseType.easeInOutQuad, null, OnCameraTransitionCompleted);
        rotateAnim.RotateTo (cameraTransformWhenShipGoForward.rotation, 1f / SingleInstance<PinballUtility>.Instance.slowMotion.baseTimeScaleMultiplier, EaseType.easeInOutQuad);

        inTransition = true;
    }

    public void OnGoingBackwardAfterShipGoesForward () {
        if (currentPriority < PRORITY_SECOND) return;
        if (currentPriority == PRORITY_SECOND) {
            movetoAnim.Reset ();
            rotateAnim.Reset ();
        }

        // state and previousState are kept, unlike in the other moves.
        currentPriority = PRORITY_SECOND;

        movetoAnim.MoveTo (curCameraTransformOriginal.position, 1, EaseType.easeInOutQuad, null, OnCameraTransitionCompleted);
        rotateAnim.RotateTo (curCameraTransformOriginal.rotation, 1, EaseType.easeInOutQuad);

        inTransition = true;
    }

    private void OnCameraTransitionCompleted() {
        // After a defocus the shadow distance is set back to the battle controller's value.
        if (state == State.defocus) {
            QualitySettings.shadowDistance = SingleInstance<BattleController>.Instance.shadowDistance;
        }

        movetoAnim.ignoreTimeScale = true;
        rotateAnim.ignoreTimeScale = true;
        // Priority is cleared before replaying, so the replayed move passes its own priority
        // check.
        currentPriority = PRORITY_NONE;
        inTransition = false;

        // A defocus ends by replaying, through DoState, the move that was running when the focus
        // began.
        if (state == State.defocus) {
            DoState (previousState);
        }

        state = State.none;
    }

    /// <summary>
    /// Same bookkeeping as the parameterless handler, without the shadow-distance reset.
    /// </summary>
    private void OnCameraTransitionCompleted(GameObject camera) {
        movetoAnim.ignoreTimeScale = true;
        rotateAnim.ignoreTimeScale = true;
        currentPriority = PRORITY_NONE;
        inTransition = false;

        if (state == State.defocus) {
            DoState (previousState);
        }

        state = State.none;
    }

    /// <summary>
    /// Maps a saved state to the move that resumes it: aiming forward and backward are rerun, a
    /// sprint forward returns to the original pose, and any other state just clears previousState.
    /// </summary>
    void DoState (State state) {
        switch (state) {
            case State.defocus:
                previousState = State.none;
                break;
            case State.focus:
                previousState = State.none;
                break;
            case State.goBackward:
                OnGoingBackWard ();
                break;
            case State.goForwardForAiming:
                OnGoingForward ();
                break;
            case State.goForwardForSprint:
                OnGoingBackwardAfterShipGoesForward ();
                break;
            case State.none:
                previousState = State.none;
                break;
            default:
                previousState = State.none;
                break;
        }
    }
}
