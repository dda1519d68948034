/*
 * Runs a rescue-target character through one stage. When the stage whose number matches LevelID
 * starts, it fetches its Hero and activates. Intro focuses the camera for an intro line, and after
 * the camera defocuses a coroutine repeats random battle lines. When that stage finishes, the
 * dummy is marked rescued, the battle loop is cut and the camera refocuses for a thanks line and
 * the recruit button. A later recruit click plays the recruit cinematic and opens the finish UI,
 * while OnDisappear sinks the dummy and loses the battle. Camera steps are chained through
 * listeners added to FocusPropCinematic events and cleared when they fire.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Attach this to a root of prefab or a gameobject on map.
/// It's designed for Hero levels.
/// For other use,you may want to use other classes derived of LevelLogic.
/// </summary>
[RequireComponent(typeof(FocusPropCinematic))]
public class HeroDummy : AbstractCharacterLogic, ILevelID, IDeath 
{
    #region setup inspector
    /// <summary>
    /// Offset of dialog bubbles from this transform's position; the Vector3 initializer converts
    /// implicitly to a Vector2 and keeps only x and y.
    /// </summary>
    public Vector2 dialogPositionOffset = new Vector3(0, 2);

    [Header("Intro")]//追加标题分组
    public string dialog_intro = "I have nowhere to run….HELP!!!!";
    [HideInInspector]
    public float dialog_intro_duration = 1f;
    public int heroID;
    [Header("InBattle")]//追加标题分组
    public string[] dialog_battle;
    public float dialog_battle_duration = 2f;
    /// <summary>
    /// Seconds waited after each battle line before the next. WaitForSeconds counts scaled time, so
    /// slow motion stretches the gap.
    /// </summary>
    public float dialog_battle_interval = 5f;


    [Header("Rescue")]
    public string dialog_rescued = "Thank You!";
    public float dialog_rescued_duration = 2f;
    public GameObject recruitHeroFX;
    public GameObject auraFxPrefab;

    [Header("Recruited")]
    public float recruited_finish_duration = 3f;
    public AutoRotate pinballRotateController;
    public GameObject pinball;
    public AudioClip sfx_recruit_hero;

    #endregion

    #region properties
    public int LevelID { get; set; }
    public override string CharacterName
    {
        get
        {
            // The name is the numeric id as text, so heroID 12 gives "12".
            return heroID.ToString();
        }
    }
    #endregion

    #region params
    protected Hero hero;
    protected FocusPropCinematic cameraFocus;
    protected Coroutine action_battle_Coroutine;
    protected UIDialogBubble dialog;
    /// <summary>
    /// Read at the top of each ActionInBattle pass; HeroDummyDancer sets it on its emergency phase,
    /// and the loop then ends after its current wait.
    /// </summary>
    protected bool stopActionInBattle;
    /// <summary>
    /// Set only when this dummy's own stage finishes. Recruit clicks arrive through a static event,
    /// so this flag keeps dummies from other stages from reacting.
    /// </summary>
    private bool rescued;
    #endregion

    #region behaviour methods
    /// <summary>
    /// Subscribes to static events; OnDisable removes the same handlers so a disabled dummy stops
    /// receiving them.
    /// </summary>
    protected virtual void OnEnable()
    {
        //注册事件
        BattleController.OnStageStart += GameController_OnLevelStart;
        BattleController.OnStageFinished += GameController_OnLevelFinished;
        UIReruitButton.OnRecruitButtonClicked += UIReruitButton_OnRecruitButtonClicked;
    }

    protected virtual void OnDisable()
    {
        BattleController.OnStageStart -= GameController_OnLevelStart;
        BattleController.OnStageFinished -= GameController_OnLevelFinished;
        UIReruitButton.OnRecruitButtonClicked -= UIReruitButton_OnRecruitButtonClicked;
    }

    private void GameController_OnLevelStart(int curLevel)
    {
        // Runs for every stage start, not only this dummy's, so auto-finish is switched off
        // whenever any stage begins. LoseBattle switches it back on.
        SingleInstance<BattleController>.Instance.CurrentStage.autoFinishStage = false;

        if (curLevel == LevelID)
        {
            if (hero == null)
            {
                // The hero is fetched once and kept for later starts of the same stage.
                hero = Singleton<HeroPool>.Instance.GetHero(heroID);
            }

            SetActive(true);
        }
    }

    private void GameController_OnLevelFinished(int curLevel)
    {
        if (curLevel == LevelID)
        {
            // The flag must be set before GetRescued so that a recruit click during the rescue
            // sequence is already accepted.
            rescued = true;
            GetRescued();
        }
    }

    private void UIReruitButton_OnRecruitButtonClicked()
    {
        // Only a dummy whose hero was rescued starts its recruit sequence on a click.
        if (!rescued || hero == null)
        {
            return;
        }
        StartCoroutine(GetRecruitedCouroutine());
    }

    protected virtual void Awake()
    {
        m_Audio = GetComponent<AudioSource>();
        // Searches this object first and then its parents; RequireComponent puts a
        // FocusPropCinematic on this object.
        cameraFocus = GetComponentInParent<FocusPropCinematic>();
    }
    #endregion

    #region avatar behaviours

    #region intro
    /// <summary>
    /// Stage_OnIntro之后,执行.
    /// </summary>
    public void Intro()
    {
        // Listeners are added after the focus call. The focused handler shows the intro line, and
        // the defocused handler starts the battle loop.
        cameraFocus.enabled = true;
        cameraFocus.FocusOnThisObject();
        cameraFocus.OnCameraFocused.AddListener(OnCameraFocusedAtIntro);
        cameraFocus.OnCameraDefocused.AddListener(OnCameraDefocusedAfterIntro);

        // At night the pinball light is switched on during the intro as well.
        if (Singleton<GlobalDayTimeController>.Instance.currentDayMoment == DayMoment.night)
        {
            PinballLightController pinballLightController = pinball.GetComponent<PinballLightController>();
            if (pinballLightController != null)
            {
                pinballLightController.ToggleLight(true);
            }
        }
    }

    public virtual void OnCameraFocusedAtIntro()
    {
        // RemoveAllListeners clears every listener on the event, so the intro handler runs once
        // per Intro call.
        cameraFocus.OnCameraFocused.RemoveAllListeners();
        Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, dialog_intro, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 1.5f, 2.5f, 1f);
        // ExecuteEvents sends the call only to CharacterAnim handlers on this GameObject.
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimAlert());
    }

    public virtual void OnCameraDefocusedAfterIntro()
    {
        cameraFocus.OnCameraDefocused.RemoveAllListeners();
        // The handle is kept so that GetRescued can stop the loop.
        action_battle_Coroutine = StartCoroutine(ActionInBattle());
    }

    protected virtual IEnumerator ActionInBattle()
    {
        while (!stopActionInBattle)
        {
            yield return null;
            // For ints, Range(0, n) excludes n; with three lines, index 0, 1 or 2 is picked.
            string dialog_sentence = dialog_battle[UnityEngine.Random.Range(0, dialog_battle.Length)];
            dialog = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, dialog_sentence, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 2f, 3f, 1f);
            yield return new WaitForSeconds(dialog_battle_interval);
        }

        //若进入拯救剧情之前对话未完成,强制结束
        if (dialog != null)
        {
            dialog.FinishDialog();
        }
    }
    #endregion

    #region Rescued
    /// <summary>
    /// 关卡结束时调用.
    /// </summary>
    public virtual void GetRescued()
    {
        // Stopping the coroutine during its wait skips the loop's own FinishDialog, so the open
        // bubble is finished here instead.
        if (action_battle_Coroutine != null)
        {
            StopCoroutine(action_battle_Coroutine);

            if (dialog != null)
            {
                dialog.FinishDialog();
            }
        }

        cameraFocus.enabled = true;
        cameraFocus.focusTime = -1f;
        cameraFocus.FocusOnThisObject();
        cameraFocus.OnCameraFocused.AddListener(OnCameraFocusedWhenRescued);
    }

    public void OnCameraFocusedWhenRescued()
    {
        // The idle animation plays once the camera reaches the rescued dummy, before the thanks
        // line.
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimIdle());
        cameraFocus.OnCameraFocused.RemoveAllListeners();
        StartCoroutine(GetRescuedCoroutine());
    }

    protected virtual IEnumerator GetRescuedCoroutine()
    {
        Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, dialog_rescued, DialogManager.DialogBubbleStyle.lowerRight_small, 0.7f);
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        // WaitForSeconds counts scaled time, so scaling by timeScale keeps the real wait near 2
        // seconds. At timeScale 0.5 this waits 1 scaled second, which is 2 real seconds.
        yield return new WaitForSeconds(2 * Time.timeScale);
        // The recruit button appears only after the thanks line; its click returns to
        // UIReruitButton_OnRecruitButtonClicked.
        SingleInstance<BattleUILogic>.Instance.ShowRecruitButton(hero);
    }

    /// <summary>
    /// 被点击recruit按钮事件调用.
    /// </summary>
    /// <returns></returns>
    protected virtual IEnumerator GetRecruitedCouroutine()
    {
        SingleInstance<PinballUtility>.Instance.CameraShake(4.5f, 0.3f, 50, 0);
        SingleInstance<ScreenFaderLogic>.Instance.FadeWhite();
        yield return new WaitForSeconds(0.5f);
        string title = hero.Name;
        // The hero's name is used as the key into uielementDict, and title takes the entry found
        // there.
        Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(title, out title);
        GameObject cinematicTitle = SingleInstance<PinballUtility>.Instance.ShowCinematicTitle(title, 3f, 0f);
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_recruit_hero, false);
        }
        GetComponent<HeroAnimLogic>().OnAnimCelebrate();

        //添加被拯救出来的特效
        if (auraFxPrefab != null)
        {
            var aura = Instantiate(auraFxPrefab, transform.position, auraFxPrefab.transform.rotation);
            // The aura is parented so it moves with the dummy.
            aura.transform.SetParent(transform);
        }

        if (pinball != null)
        {
            // Each recruit adds (2, 2, 0) to the pinball's local position.
            pinball.transform.localPosition += new Vector3(2f, 2f, 0f);
            if (pinballRotateController != null)
            {
                pinballRotateController.enabled = true;
                pinballRotateController.rotateSpeed = 120;
            }

            if (SingleInstance<BattleController>.Instance.mainLight.currentDaymoment == DayMoment.night)
            {
                PinballLightController pinballLightController = pinball.GetComponent<PinballLightController>();
                if (pinballLightController != null)
                {
                    pinballLightController.ToggleLight(true);
                }
            }
        }

        float timer = recruited_finish_duration;
        // With a duration of 3 at 60 frames per second, the loop runs about 180 frames. A click
        // breaks out before the yield, so the finish runs in that same frame.
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            if (Input.GetMouseButtonDown(0))
            {
                break;
            }
            else
            {
                yield return null;
            }
        }

        if (cinematicTitle != null)
        {
            Destroy(cinematicTitle);
        }
        // A coroutine belongs to the MonoBehaviour that starts it. Started on BattleUILogic, the
        // finish UI does not stop when this dummy's coroutines are stopped.
        SingleInstance<BattleUILogic>.Instance.StartCoroutine(SingleInstance<BattleUILogic>.Instance.ShowFinishStageUI(true, SingleInstance<BattleController>.Instance.CurrentBattleResult));
    }


    #endregion

    #region override methods
    public override void SetActive(bool active)
    {
        // Activation only sets the flag here.
        isActivated = active;
    }

    public override void EnterPhase(int phase)
    {
    }

    /// <param name="deadWay"></param>
    /// <param name="random"></param>
    public virtual void OnDeath(int deadWay = 0, bool random = true)
    {
    }

    /// <summary>
    /// 当战斗结束后,隐藏该物体,通常比OnDead晚. 动画触发消失.
    /// </summary>
    public virtual void OnDisappear()
    {
        // Stops the battle loop and any rescue or recruit sequence still running.
        StopAllCoroutines();
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDeath(0, true));
        MoveToAnimation moveToAnimation = this.GetOrAddComponent<MoveToAnimation>();
        moveToAnimation.ignoreTimeScale = true;
        // Moves the dummy down to y = 0 while keeping x and z, over 0.6 seconds that ignore
        // timeScale, and loses the battle when the move ends.
        moveToAnimation.MoveTo(new Vector3(transform.position.x, 0f, transform.position.z), 0.6f, EaseType.none, null, (go) => { LoseBattle(); }); 
    }

    private void LoseBattle()
    {
        // Restores the auto-finish that the stage-start handler switched off, before the loss is
        // reported.
        SingleInstance<BattleController>.Instance.CurrentStage.autoFinishStage = true;
        SingleInstance<BattleController>.Instance.LoseBattleAndNoRevive();
    }

    public virtual void CastSkill()
    {

    }
    #endregion

    #endregion
}
