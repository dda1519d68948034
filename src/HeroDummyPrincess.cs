/*
 * Runs a scripted rescue sequence for one battle stage. When the stage matching LevelID begins,
 * CheckPlayerProgress removes this object and lets the stage auto-finish if the save already has
 * unlock_map set and testAllTutorials is off. Otherwise Intro blocks input and zombies, waits for
 * chats and the interlude to close, then focuses the camera here for a sleeping-princess dialog.
 * When that camera defocuses, the cart is enabled and damage starts. When the stage finishes, the
 * camera refocuses and UnlockMapCoroutine grants gems and the ignite skill, guides the player to
 * equip it, reports the win and loads MapCore.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
public class HeroDummyPrincess : MonoBehaviour, ILevelID {
    /// <summary>
    /// Resources path loaded asynchronously by LoadSkillUICoroutine; nothing is instantiated if the
    /// loaded asset is not a GameObject.
    /// </summary>
    public string skillUIPrefabPath;
    /// <summary>
    /// Optional; when the tutorial is skipped it is deactivated and its component destroyed before
    /// this object is.
    /// </summary>
    public StimulatorLogic stimulator;
    /// <summary>
    /// Kept disabled from Awake until the intro camera defocuses, then enabled and hooked to
    /// OnCartDamaged.
    /// </summary>
    public DamagablePropLogic damaggableCart;
    public GameObject fingerPrefab, giftPrefab;

    [Header("Shake")]
    protected Animator anim;
    protected AudioSource m_Audio;

    /// <summary>
    /// Gem amount granted after the rescue, also shown on the gift popup and in the mentor line.
    /// </summary>
    public int gemCount = 20;
    /// <summary>
    /// Offset for the sleeping-princess bubble; the Vector3 literal converts to Vector2, so its z
    /// is dropped.
    /// </summary>
    public Vector2 dialogPositionOffset = new Vector3(0, 2);

    protected FocusPropCinematic cameraFocus;
    protected UIDialogBubble dialog;


    protected Transform model;

    /// <summary>
    /// Makes the cart-hit warning chat play on the first damage event only.
    /// </summary>
    bool showedZombieHitCartWarning;
    /// <summary>
    /// Set by any skill change and never reset, so a change made earlier in this object's life also
    /// satisfies the wait in UnlockMapCoroutine.
    /// </summary>
    bool equipedSkill = false;

    #region ILevelID
    public int LevelID {
        get;
        set;
    }
    #endregion

    /// <summary>
    /// Static event subscriptions; OnDisable removes the same handlers so a destroyed princess
    /// stops receiving stage events.
    /// </summary>
    protected virtual void OnEnable() {
        BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;
        BattleController.OnStageFinished += GameController_OnLevelFinished;

        UI_SkillCardPanel.OnSkillChanged += UI_SkillCardPanel_OnSkillChanged;
    }

    void UI_SkillCardPanel_OnSkillChanged() {
        equipedSkill = true;
    }

    protected virtual void OnDisable() {
        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
        BattleController.OnStageFinished -= GameController_OnLevelFinished;

        UI_SkillCardPanel.OnSkillChanged -= UI_SkillCardPanel_OnSkillChanged;
    }

    /// <summary>
    /// The events carry the stage number, and only the stage equal to LevelID is acted on.
    /// </summary>
    void BattleController_OnEnterNextStage(int curLevel) {
        if (curLevel == LevelID) {
            CheckPlayerProgress();
        }
    }

    void GameController_OnLevelFinished(int curLevel) {
        if (curLevel == LevelID) {
            GetRescued();
        }
    }

    protected virtual void Awake() {
        anim = GetComponentInChildren<Animator>();
        m_Audio = GetComponent<AudioSource>();

        cameraFocus = GetComponentInParent<FocusPropCinematic>();

        // Takes the first child; GetChild(0) throws if this object has no children.
        model = transform.GetChild(0);

        if (damaggableCart != null) {
            damaggableCart.enabled = false;
        }
    }

    /// <summary>
    /// Returns false after scheduling its own destruction when the map is already unlocked and
    /// testAllTutorials is off, and true when the tutorial should run. Destroy takes effect at the
    /// end of the frame, so the caller still gets the return value.
    /// </summary>
    public bool CheckPlayerProgress() {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlock_map
            && !Singleton<GlobalGameController>.Instance.testAllTutorials) {
            SingleInstance<BattleController>.Instance.CurrentStage.autoFinishStage = true;
            if (stimulator != null)
            {
                stimulator.Deactivate();
                GameObject.Destroy(stimulator);
            }

            GameObject.Destroy(gameObject);
            return false;
        }
        return true;
    }

    IEnumerator LoadSkillUICoroutine() {
        yield return null;

        // Waits one frame before starting the load, then yields on the request until the asset is
        // ready.
        ResourceRequest request = Resources.LoadAsync<GameObject>(skillUIPrefabPath);
        yield return request;
        GameObject prefab = request.asset as GameObject;
        if (prefab != null) {
            GameObject loadedObj = Instantiate<GameObject>(prefab, SingleInstance<BattleUILogic>.Instance.transform);
            //keep the skillUI under the screen focus mask so that it is darkened when the focus property is on
            loadedObj.transform.SetSiblingIndex(SingleInstance<BattleUILogic>.Instance.screenFocusMask.transform.GetSiblingIndex() - 1);
        }
    }

    /// <summary>
    /// Unlike CheckPlayerProgress, this skip check ignores testAllTutorials. The intro and the
    /// skill UI load run as two independent coroutines.
    /// </summary>
    public void Intro() {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlock_map) {
            SingleInstance<BattleController>.Instance.CurrentStage.autoFinishStage = true;
            GameObject.Destroy(gameObject);
            return;
        }

        StartCoroutine(IntroCoroutine());
        StartCoroutine(LoadSkillUICoroutine());
    }
        

    IEnumerator IntroCoroutine() {

        SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;
        SingleInstance<InputController>.Instance.canInput = false;
        
        // Waits until no chat is running and the interlude is hidden; only then is autoFinishStage
        // cleared and the camera focused.
        yield return new WaitUntil(()=> !Singleton<DialogEventManager>.Instance.inChat && !Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.activeSelf);
        SingleInstance<BattleController>.Instance.CurrentStage.autoFinishStage = false;

        cameraFocus.enabled = true;
        // Uses focusTime 0 here, while the rescue focus uses -1 and also turns off the movie mask.
        cameraFocus.focusTime = 0;
        cameraFocus.FocusOnThisObject();
        cameraFocus.OnCameraFocused.AddListener(OnCameraFocusedAtIntro);
        cameraFocus.OnCameraDefocused.AddListener(OnCameraDefocusedAfterIntro);


    }

    public void OnCameraFocusedAtIntro() {
        SingleInstance<InputController>.Instance.canInput = true;
        // Removes every OnCameraFocused listener, not only this one, so this handler runs once per
        // focus setup.
        cameraFocus.OnCameraFocused.RemoveAllListeners();
        StartCoroutine(OnCameraFocusedAtIntroCoroutine());
    }

    IEnumerator OnCameraFocusedAtIntroCoroutine() {
        // This local shadows the field of the same name; the field is never assigned in this
        // class.
        UIDialogBubble dialog;


        dialog = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.hero_heroPrincess_rescued_princessSleep,
            bubbleStyle: DialogManager.DialogBubbleStyle.lowerRight_small, _style: UIDialogBubble.Style.repeatTyping, bubbleSize: 0.7f, _maxWait: 999);

        if (anim != null) {
            anim.Play("Shake");
        }

        
        // WaitForSeconds counts scaled time, so multiplying by timeScale keeps the wait near one
        // real second. For example, at timeScale 0.5 it waits 0.5 scaled seconds, which is 1 real
        // second.
        yield return new WaitForSeconds(1.0f * Time.timeScale);

        // Any left click after the delay closes the bubble and starts the c1_d4 chat; Defocus then
        // triggers OnCameraDefocusedAfterIntro through the listener added in IntroCoroutine.
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));

        //click starts
        if (dialog != null && dialog.gameObject != null) {
            dialog.FinishDialog();
        }

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d4", position: 2);

        cameraFocus.Defocus(true);

    }


    public virtual void OnCameraDefocusedAfterIntro() {
        // Clears all defocus listeners, so the cart setup below runs once.
        cameraFocus.OnCameraDefocused.RemoveAllListeners();
        //start to damage cart
        
        //2. Enable cart function
        if (damaggableCart != null) {
            damaggableCart.enabled = true;
            damaggableCart.delegateOnDamaged += OnCartDamaged;
            // ExecuteEvents calls SetActive(true) on every IActive component on the cart's
            // GameObject.
            ExecuteEvents.Execute<IActive>(damaggableCart.gameObject, null,
                delegate (IActive x, BaseEventData y) {
                    x.SetActive(true);
                });
        }
    }

    /// <summary>
    /// Called on each hit to the cart. The warning chat plays only on the first hit. Each hit that
    /// leaves HP below 20 (for example 19) calls EnterInvulnerable again with the same large value.
    /// </summary>
    void OnCartDamaged(DamagableLogic target, CalculatedDamageData data) {
        
        if (!showedZombieHitCartWarning) {
            Singleton<DialogEventManager>.Instance.StartChat("c1_d5", position: 2);
            showedZombieHitCartWarning = true;
        }

        //start saving princess
        if (target.CurrentHP < 20) {
            ExecuteEvents.Execute<IInvulnerable>(target.gameObject, null,
                delegate (IInvulnerable x, BaseEventData y) {
                    x.EnterInvulnerable(100000000);
                });
        }
    }

    /// <summary>
    /// Triggered by the matching stage-finished event. Focuses without a movie mask and with
    /// focusTime -1, then waits for OnCameraFocused to start the reward flow.
    /// </summary>
    public virtual void GetRescued() {
        cameraFocus.generateMovieMask = false;
        cameraFocus.enabled = true;
        cameraFocus.focusTime = -1;
        cameraFocus.FocusOnThisObject();
        cameraFocus.OnCameraFocused.AddListener(OnCameraFocusedWhenRescued);

    }

    public void OnCameraFocusedWhenRescued() {
        // Clears all focus listeners so the reward coroutine starts only once.
        cameraFocus.OnCameraFocused.RemoveAllListeners();
        StartCoroutine(UnlockMapCoroutine());
    }



    protected IEnumerator UnlockMapCoroutine() {
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        // Real-time wait, so the current timeScale does not stretch it.
        yield return new WaitForSecondsRealtime(1.0f);

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d6a", position: 1);
        // Grants the gems before the popup is shown; the popup only displays gemCount with the gem
        // icon.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gems, gemCount));

        GameObject gift = Instantiate(giftPrefab, SingleInstance<BattleUILogic>.Instance.transform) as GameObject;
        gift.GetComponent<UIGiftItem>().Init(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).GetIconSprite(), gemCount);

        UIAnimationLogic animationLogic = gift.GetComponent<UIAnimationLogic>();
        animationLogic.Popup(UIAnimationLogic.PopupType.appear);

        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData()
        {
            content = gemCount + " " + Singleton<TextDatabase>.Instance.uielementData.Gem_n + "!",
            leftRight = LeftRight.right,
            speaker = CharacterAvatar.Mentor,
        }, true, true, false, 0.2F, 999f);


        // The gift popup stays until the mentor line is dismissed.
        yield return new WaitUntil(() => !Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        Destroy(gift);

        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData()
        {
            content = Singleton<DialogEventManager>.Instance.AllDialog["c1_d59"][1].content,
            speaker = CharacterAvatar.Mentor,
        }, true, true, false, 0.2F, 999f);

        yield return new WaitUntil(() => !Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);

        //upgrade skill
        string igniteSkill = typeof(BallModifier_Ignite).ToString();
        Hero firehero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(10001);//10001 is the id for fire knight
        Singleton<GlobalGameController>.Instance.CurrentPlayer.AddSkill(igniteSkill, 1);
        firehero.EquipSkill(igniteSkill, SkillMetaData.Genre.ballModifier, 0, 1);
        Singleton<GlobalGameController>.Instance.CurrentPlayer.UpdateHeroMetaDataFromHeros();
        var skillData = new System.Collections.Generic.Dictionary<string, string>() { { "skill", JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData, false) } };
        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(skillData);

        SkillMetaData md = Singleton<SkillPool>.Instance.GetSkill(igniteSkill);
        // Sets level 1 on the pool's metadata before handing it to the reward panel with the hero.
        md.Level = 1;
        SingleInstance<UI_SingleSkillRewardPanel>.Instance.setSkillHero(md, firehero);
        SingleInstance<UI_SingleSkillRewardPanel>.Instance.showPanel();

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d6b", position: 6);

        GameObject finger;

        // the finger will point to the button that enables the player to equip skill on a hero.
        Vector2 skillButtonSizeDelta = SingleInstance<UI_SingleSkillRewardPanel>.Instance.skillButton.GetComponent<RectTransform>().sizeDelta;
        Vector3 offset = new Vector3(-skillButtonSizeDelta.x * 0.1f, SingleInstance<UI_SingleSkillRewardPanel>.Instance.skillButton.GetComponent<RectTransform>().rect.height * 0.4f);
        finger = Instantiate(fingerPrefab, SingleInstance<BattleUILogic>.Instance.transform, false) as GameObject;
        finger.transform.localScale = finger.transform.localScale * 0.6f;
        finger.transform.position = SingleInstance<UI_SingleSkillRewardPanel>.Instance.skillButton.transform.position + offset;
        finger.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_2");

        // Waits until the equip button shows and passiveIButton is hidden, then one more frame
        // before reading the button's size.
        yield return new WaitUntil(() => SingleInstance<UI_SkillCardPanel>.Instance.equipButton.activeInHierarchy==true && SingleInstance<UI_SkillCardPanel>.Instance.passiveIButton.activeInHierarchy==false);
        yield return null;

        Vector2 equipButtonSizeDelta = SingleInstance<UI_SkillCardPanel>.Instance.equipButton.GetComponent<RectTransform>().sizeDelta;
        // Offset is 10% of width left and 50% of height up, scaled by 0.6. For example, 200x100
        // gives (-20, 50) * 0.6 = (-12, 30).
        offset = new Vector3(-equipButtonSizeDelta.x * 0.1f, SingleInstance<UI_SkillCardPanel>.Instance.equipButton.GetComponent<RectTransform>().rect.height * 0.5f);
        finger.transform.position = SingleInstance<UI_SkillCardPanel>.Instance.equipButton.transform.position + (offset*0.6f);

        // Waits for OnSkillChanged to set equipedSkill; the panel and finger stay until then.
        yield return new WaitUntil(() => equipedSkill);

        SingleInstance<UI_SingleSkillRewardPanel>.Instance.hidePanel();
        Destroy(finger);

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d6f", position: 6);

        // Reports a win, sends the L1_TutorialDone funnel event, and fades out over 0.5 seconds
        // into the MapCore scene.
        Singleton<CommunicationController>.Instance.InitPos(BattleController.Result.win);
        Singleton<CommunicationController>.Instance.LevelFinishComm();

        AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.L1_TutorialDone);
        SingleInstance<ScreenFaderLogic>.Instance.FadeOutAndLoadScene("MapCore", 0.5f);

    }

}
