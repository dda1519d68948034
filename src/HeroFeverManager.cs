/*
 * Tracks a fever meter filled by combos and runs a timed fever mode. Each combo above 1 adds
 * points from GetFeverPointOfCombo, and exceeding enterFeverThreshold calls EnterFever. EnterFever
 * raises the slow-motion base multiplier, starts a countdown and raises the static OnEnterFever
 * event with true. Update counts down only while the battle is in a stage; ExitFever resets speed,
 * points and bar and raises false. In adventure and weekly modes, combos add nothing and the bar
 * is hidden unless canEnterFeverInAdventureMode is set.
 */
using UnityEngine;

public class HeroFeverManager : MonoBehaviour, IFeverable
{
    bool inFever = false;
    public bool canEnterFeverInAdventureMode;
    public AnimationCurve comboToFeverPointCurve;
    public UIBar feverProgressBarInstance;

    /// <summary>
    /// Static backing delegate for OnEnterFever, raised with true on entry and false on exit.
    /// </summary>
    static event System.Action<bool> _OnEnterFever;
    public static event System.Action<bool> OnEnterFever
    {
        add
        {
            _OnEnterFever += value;
        }
        remove
        {
            _OnEnterFever -= value;
        }
    }

    #region attribute

    public float feverModeTimeScaleMultiplier = 1.5f;
    public float enterFeverThreshold = 50;
    public float baseFeverDuration = 20;

    public float comboToFeverPointMin = 0.1f;
    public float comboToFeverPointMax = 3f;
    public float maxComboNum = 50;

    public float feverCameraShakeOffset = 0.4f;
    public float feverCameraShakeDuration = 0.1f;
    public float feverCameraShakeFrequency = 20;
    public float feverCameraShareDamp = 0.8f;
    public CameraShakeFov.Mode feverCameraShakeMode = CameraShakeFov.Mode.fasterExpand;

    public float shakeInterval = 1;
    #endregion


    /// <summary>
    /// Starts at 1 and is multiplied by the drop rate on each fever entry, for example 1 → 0.6 →
    /// 0.36. Later combos fill the meter more slowly, and nothing here resets it.
    /// </summary>
    float comboToFeverPointMultiplier = 1;
    public float comboToFeverPointDropRate = 0.6f;
    float lastShakeTime = -99;

    float curFeverComboCount;
    /// <summary>
    /// The setter also pushes the fill ratio to the bar; for example, 25 points with threshold 50
    /// shows 0.5.
    /// </summary>
    public float CurrentFeverPointAccordingToCombo
    {
        get { return curFeverComboCount; }
        set {
            curFeverComboCount = value;
            if (feverProgressBarInstance != null) {
                feverProgressBarInstance.SetValue(curFeverComboCount / enterFeverThreshold);
            }
        }
    }

    float curFeverDuration;
    float feverTimer;
    /// <summary>
    /// Remaining time saved by PauseFever; 0 means RecoverFever does nothing.
    /// </summary>
    float lastFeverTimer;

    #region Unity functions
    private void OnEnable() {
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        BattleController.OnBattleOver += BattleController_OnBattleOver;
    }

    void OnDisable()
    {
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        BattleController.OnBattleOver -= BattleController_OnBattleOver;
    }

    void Start() {
        if (feverProgressBarInstance != null)
        {
            feverProgressBarInstance.MaxValue = 1;
            feverProgressBarInstance.curFillMode = UIBar.UIBarMode.colorLerp;

        }
    }

    void Update() {
        if (inFever)
        {
            // Exit happens on the frame after the timer falls below zero; a timer of exactly zero
            // still counts down once more.
            if (feverTimer < 0)
            {
                ExitFever();
                return;
            }
            else {
                // The timer is frozen in any other battle state.
                if(SingleInstance<BattleController>.Instance.CurrentBattleState==BattleController.State.inStage) {
                    feverTimer -= Time.deltaTime;
                }
            }

            if (feverProgressBarInstance != null) {
                // The bar shows the remaining fraction of the current duration, clamped to 0..1.
                float fever = feverTimer / curFeverDuration;
                fever = Mathf.Clamp(fever, 0, 1);
                feverProgressBarInstance.SetValue(fever);
            }
        }
    }
    #endregion

    /// <summary>
    /// combo / maxComboNum is fed to the curve and scaled by the multiplier, then lerped between
    /// min and max, with Lerp clamping t to 0..1. For example, combo 25 with max 50 evaluates at
    /// 0.5; a curve value of 0.5 with multiplier 1 gives 0.1 + 0.5 * 2.9 = 1.55.
    /// </summary>
    public float GetFeverPointOfCombo(int combo) {
        float curveT = comboToFeverPointCurve.Evaluate(combo / maxComboNum) * comboToFeverPointMultiplier;
        return Mathf.Lerp(comboToFeverPointMin, comboToFeverPointMax, curveT);
    }

    void ComboManager_OnComboAdded(int curCombo) {
        if (!canEnterFeverInAdventureMode) {
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
            {
                return;
            }
        }

        // Combos of 0 or 1 add nothing, and points do not grow while already in fever.
        if (curCombo > 1)
        {
            if (inFever == false) {
                CurrentFeverPointAccordingToCombo += GetFeverPointOfCombo(curCombo);
                // The threshold must be strictly exceeded; reaching exactly 50 does not start
                // fever.
                if (CurrentFeverPointAccordingToCombo > enterFeverThreshold) {
                    EnterFever();

                    comboToFeverPointMultiplier *= comboToFeverPointDropRate;
                }
            }
        }
    }

    void BattleController_OnBattleBegan()
    {
        if (!canEnterFeverInAdventureMode)
        {
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
            {
                // Like the other accesses, this one checks the bar for null.
                if (feverProgressBarInstance != null)
                {
                    feverProgressBarInstance.gameObject.SetActive(false);
                }
            }
        }
    }

    private void BattleController_OnBattleOver(int phaseId, bool win)
    {
        ExitFever();
    }

    /// <summary>
    /// Saves the remaining time before ExitFever zeroes feverTimer.
    /// </summary>
    public void PauseFever() {
        if (inFever) {
            lastFeverTimer = feverTimer;
            ExitFever();
        }
    }

    /// <summary>
    /// Re-enters with the saved remainder as the duration. That entry also advances fever quests
    /// again and sets lastFeverTimer to 0, so a second recover does nothing.
    /// </summary>
    public void RecoverFever() {
        if (lastFeverTimer > 0) {
            EnterFever(lastFeverTimer);
        }
    }

    /// <summary>
    /// Adds to both the total and the remaining time; for example, 10 of 20 left plus 5 gives 15 of
    /// 25.
    /// </summary>
    public void AddDuration(float time) {
        curFeverDuration += time;
        feverTimer += time;
    }

    /// <summary>
    /// A duration of 0 or less (default -1) falls back to baseFeverDuration. Calls made while
    /// already in fever are ignored.
    /// </summary>
    public void EnterFever(float duration=-1) {
        if (!inFever) {
            SingleInstance<PinballUtility>.Instance.slowMotion.baseTimeScaleMultiplier = feverModeTimeScaleMultiplier;

            Singleton<QuestPool>.Instance.advanceFeverQuests(1);
            inFever = true;
            curFeverDuration = (duration>0) ? duration : baseFeverDuration;
            feverTimer = curFeverDuration;
            lastFeverTimer = 0;
            if (feverProgressBarInstance != null)
            {
                // Initial bar value is at least 1. With the default -1 the value is Max(1, -0.05)
                // = 1; with 30 over a base of 20 it is 1.5.
                feverProgressBarInstance.SetValue(Mathf.Max(1,duration / baseFeverDuration));
            }
            SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 1);
            SingleInstance<BattleUILogic>.Instance.banner.RunEnterFeverBanner();

            if (_OnEnterFever != null) {
                _OnEnterFever(true);
            }
        }
    }

    /// <summary>
    /// Always restores the base multiplier and stops slow motion if timeScale is above 1, even when
    /// not in fever. The point, bar and event reset happen only when in fever.
    /// </summary>
    public void ExitFever() {
        SingleInstance<PinballUtility>.Instance.slowMotion.baseTimeScaleMultiplier = 1;
        if (Time.timeScale > 1) {
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        }
        if (inFever)
        {
            inFever = false;
            feverTimer = 0;

            CurrentFeverPointAccordingToCombo = 0;
            if (feverProgressBarInstance != null)
            {
                feverProgressBarInstance.SetValue(0);
            }
            if (_OnEnterFever != null)
            {
                _OnEnterFever(false);
            }
        }

    }

    public bool InFever {
        get {
            return inFever;
        }
    }
}
