/*
 * Runs the battle HUD: on Awake it caches the action buttons, the banner and the canvas, and after
 * OnBattleBegan it recomputes isHidingBattleUI each frame from BattleController state.
 * ShowFinishStageUI is a coroutine that runs the victory, stage-clear, wave-clear or defeat
 * banner. For a final stage it then waits for dialog, the XP panel and delayResultPage before
 * calling ShowResultPage. Reward events add to the level bank and update the gold and gem
 * counters. The mapping helpers turn UI screen positions into world points through the main
 * camera, and the top panel shifts down once for survival mode or a boss bar.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using System.Collections;

public class BattleUILogic : SingleInstance<BattleUILogic> {
    // heroBar attribute

    public bool showDetailedBattleUI;

    [Header("Panel Reference")]
    public RectTransform topPanel;
    public Transform botPanel;
    public RectTransform bossHpBarAnchor;
    public Transform keyPanelTransform;
    public Transform energyBarTransform;
    public Transform rewardPanelTransform;
    public Transform hpBarTransform;
    public Transform pauseBtnPanel;
    public Transform qteUITransformCenter;
    public Image screenFocusMask;
    public Transform floatIndicators;
    RectTransform rectTransform;    //screen width and height

    // right pannel data;
    public UIDynamicNumber coinsInBattle;
    public UIDynamicNumber diamondsInBattle;

    public Transform debugButtonGroup;

    public UIBattleResultPage postBattlePanel;
    public HeroSequenceUI heroSequenceUI;
    public UI_PowerupSelectionPanel_InBattle powerupSelectionPanel;
    public UI_Global_PriceColorImage globalPriceColorImage;

    [Header("UI Prefabs")]
    public UIReruitButton recruitBtn;
    public GameObject bossHPBar;

    // add xp panel
    public UIHeroAddXPPanel uiHeroAddXPPanel;
    public Transform heroPanel;

    // time counter
    public PhaseTimeCounter timeCounter;
    [HideInInspector]
    public BattleButtonReload battleButtonReload;
    [HideInInspector]
    public BattleButtonSkill battleButtonSkill;
    [HideInInspector]
    public UIBanners banner;
    Canvas m_Canvas;

    public GameObject BossHpBarUIInstance {
        get {
            return bossHpBarUIInstance;
        }
    }

    public Canvas MyCanvas {
        get {
            return m_Canvas;
        }
    }

    public float CanvasHeight {
        get {
            return rectTransform.rect.height;
        }
    }
    public float CanvasWidth {
        get {
            return rectTransform.rect.width;
        }
    }

    void Awake() {
        // cache for displaying defeat/victory logo
        if(screenFocusMask != null) {
            ScreenFocusMask(true, default(Vector2), 512);
        }

        // FindObjectOfType returns the first active match in the loaded scenes, so each field is
        // null if no such object is active at this point.
        battleButtonReload = FindObjectOfType<BattleButtonReload>();
        battleButtonSkill = FindObjectOfType<BattleButtonSkill>();
        banner = FindObjectOfType<UIBanners>();
        m_Canvas = GetComponent<Canvas>();
        rectTransform = GetComponent<RectTransform>();
        timeCounter.gameObject.SetActive(false);
        if(postBattlePanel == null) {
            postBattlePanel = GetComponentInChildren<UIBattleResultPage>(true);
        }
    }

    private void Start() {
        if(screenFocusMask != null) {
            ScreenFocusMask(false, default(Vector2), 512);
        }
    }

    bool initialized = false;
    void Update() {
        // isHidingBattleUI keeps its previous value until the battle has begun.
        if(!initialized) {
            return;
        }

        if(SingleInstance<BattleController>.Instance.InCinematic || SingleInstance<BattleController>.Instance.IsHeroCastingSpell ||
                SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage || SingleInstance<BattleController>.Instance.InBonusLevel) {
            isHidingBattleUI = true;
        } else {
            isHidingBattleUI = false;
        }

    }

    void OnEnable() {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        BattleController.OnBattleOver += BattleController_OnBattleOver;

        Player.OnPlayerGetReward += SetLevelBank_OnPlayerGetReward;
    }

    void OnDisable() {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        BattleController.OnBattleOver -= BattleController_OnBattleOver;

        Player.OnPlayerGetReward -= SetLevelBank_OnPlayerGetReward;
    }

    void BattleController_OnBattleBegan() {
        if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
            timeCounter.gameObject.SetActive(true);
            MoveTopPanelDownward();
        }
        // disable back button if this is the first time
        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlock_map == false) {
            pauseBtnPanel.gameObject.SetActive(false);
        }
        showDetailedBattleUI = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.showDetailedBattleInfo;
        initialized = true;
    }

    bool isTopPanelUpward = true;
    public void MoveTopPanelDownward() {
        // This is one-shot: survival start and a boss bar both call it, but the 50-unit shift of
        // the top panel and hero panel happens only once.
        if(isTopPanelUpward) {
            isTopPanelUpward = false;

            Vector2 anchor = topPanel.anchoredPosition;
            anchor.y -= 50;
            topPanel.anchoredPosition = anchor;

            // heroPanel is declared as a Transform, and this cast succeeds only if it is in fact a
            // RectTransform.
            anchor = ((RectTransform)heroPanel).anchoredPosition;
            anchor.y -= 50;
            ((RectTransform)heroPanel).anchoredPosition = anchor;
        }
    }

    GameObject bossHpBarUIInstance;
    public GameObject SpawnBossHpBar() {
        if(bossHPBar != null) {
            MoveTopPanelDownward();
            bossHpBarUIInstance = Instantiate(bossHPBar);
            // worldPositionStays false keeps the prefab's local layout relative to the anchor
            // instead of its world placement.
            bossHpBarUIInstance.transform.SetParent(bossHpBarAnchor, false);
            return bossHpBarUIInstance;
        }
        // Without a prefab, no bar is made and the top panel stays where it is.
        return null;
    }

    public bool isHidingBattleUI;
    public void ShowEnterStageUI() {
        banner.RunReadyBanner();
    }

    /// <summary>
    /// Realtime waits keep banner timing independent of Time.timeScale. Wins in adventure or weekly
    /// mode branch on isFinal and the level id, and wins in other modes show the wave-clear banner
    /// for the current phase.
    /// </summary>
    public IEnumerator ShowFinishStageUI(bool isFinal, BattleController.Result result, Action delegateOnHideStageClearPage = null) {
        if(result == BattleController.Result.win) {
            if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly) {
                if(isFinal) {
                    int levelid = Singleton<GlobalGameController>.Instance.currentLevelPointData.id;
                    // These ids wait 1 s and run no banner here, while any other final win runs
                    // the victory banner and waits 2.5 s.
                    if(levelid == 1 || levelid == 4 || levelid == 5 || levelid == 7 || levelid == 9 || levelid == 18) {// final victor for level 01, 04, 05, 07, 09, 18
                        yield return new WaitForSecondsRealtime(1f);
                    }
                    else if(levelid == 3 || levelid == 6) {// final victor for level 03, 06
                        yield return new WaitForSecondsRealtime(1f);
                    }
                    else {  // final victor 
                        banner.RunVictoryBanner();
                        yield return new WaitForSecondsRealtime(2.5f);
                    }
                } else {    //stage victor
                    banner.RunStageClearBanner();
                    yield return new WaitForSecondsRealtime(2.5f);
                }
            } else {
                banner.RunWaveClearBanner(SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase);
                yield return new WaitForSecondsRealtime(2.5f);
            }
        } else {
            banner.RunDefeatedBanner();
            yield return new WaitForSecondsRealtime(2.5f);
        }

        // One extra frame passes before the final-or-not branch.
        yield return null;
        // A final stage waits for chat to end, then for the XP panel to close, then for
        // delayResultPage to clear. A non-final stage hands control back through the callback at
        // once.
        if(isFinal) {
            // wait for level end dialogues
            yield return new WaitUntil(() => {
                return !Singleton<DialogEventManager>.Instance.inChat;
            });
            uiHeroAddXPPanel.Show(result);
            yield return new WaitWhile(() => {
                return uiHeroAddXPPanel.gameObject.activeInHierarchy;
            });

            yield return new WaitWhile(() => {
                return delayResultPage;
            });
            ShowResultPage(result);
        } else {
            delegateOnHideStageClearPage?.Invoke();
        }
    }

    private void SetLevelBank_OnPlayerGetReward(Player player, Reward reward) {
        // LevelBank accumulates every reward type, but only gold and gems drive a counter: 120
        // gold plus a 30-gold reward sets the coin target to 150.
        SingleInstance<BattleController>.Instance.LevelBank[reward.myRewardType] += reward.amount;
        // effect
        if(reward.myRewardType == ItemType.gold) {
            coinsInBattle.TargetValue = SingleInstance<BattleController>.Instance.LevelBank[ItemType.gold];
        } else if(reward.myRewardType == ItemType.gems) {
            diamondsInBattle.TargetValue = SingleInstance<BattleController>.Instance.LevelBank[ItemType.gems];
        }
    }

    /// <summary>
    /// Being static, it lets listeners subscribe without a scene reference, and it receives the
    /// stage id when the result page appears.
    /// </summary>
    public static System.Action<int> OnBattleResultPageShown;

    [HideInInspector]
    public bool delayResultPage;
    private void BattleController_OnBattleOver(int arg1, bool arg2) {
    }

    public void ShowRecruitButton(Hero hero) {
        if(recruitBtn != null) {
            UIReruitButton instance = Instantiate(recruitBtn);
            if(instance != null) {
                instance.transform.SetParent(transform, false);
                instance.SetHero(hero);
            }
        }
    }

    public void ShowResultPage(BattleController.Result result) {
        // A second call while the page is showing is refused, so the result event fires at most
        // once per showing.
        if(postBattlePanel.IsShowing) {
            if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH)) {
                Debug.LogError("Failed to show the post-battle panel. It is already showing. Check the call stack.");
            }
            return;
        }
        postBattlePanel.gameObject.SetActive(true);
        // The last sibling draws on top of the other canvas children.
        postBattlePanel.transform.SetAsLastSibling();
        postBattlePanel.SetGameResult(result);

        OnBattleResultPageShown?.Invoke(SingleInstance<BattleController>.Instance.CurrentStageId);
    }

    #region  Battle Audio Playback / Dialogs
    public void OnShowDialog() {
    }
    #endregion

    #region interface

    /// <summary>
    /// The UI position is treated as a screen point. The mode adds an offset and sets the depth
    /// past the near clip plane, e.g. HeroIcon maps (x, y) to (x + 50, y − 50) at nearClipPlane + 8
    /// before ScreenToWorldPoint.
    /// </summary>
    public Vector3 GetUIPanelPositoinInWorld(Vector3 uiPosition, UIMappingMode mode = UIMappingMode.None) {
        float z;
        Vector2 vecOffset = Vector2.zero;
        switch(mode) {
            case UIMappingMode.None:
                z = 30;
                break;
            case UIMappingMode.HeroIcon:
                vecOffset = new Vector2(50, -50);
                z = 8;
                break;
            case UIMappingMode.Engergy:
                z = 15;
                break;
            default:
                z = 30;
                break;
        }

        Vector3 screenPos = new Vector3(uiPosition.x + vecOffset.x, uiPosition.y + vecOffset.y, Camera.main.nearClipPlane + z);
        screenPos = Camera.main.ScreenToWorldPoint(screenPos);
        return screenPos;
    }

    public Vector3 GetHPBarPositionInWorld(Vector3 targetPosition) {
        // Takes the first hero icon's HP number position and maps it at the default depth of 30.
        Vector3 hpBarPostion = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.FirstHeroIconPair.icon.hpNum.transform.position;
        return GetUIPanelPositoinInWorld(hpBarPostion, UIMappingMode.None);
    }

    public void ScreenFocusMask(bool show = false, Vector2 position = default(Vector2), float size = 512) {
        if(screenFocusMask != null) {
            // Hiding only disables the image, and position and size are set only when showing, as
            // a square of the given size.
            if(!show) {
                screenFocusMask.enabled = false;
            } else {
                screenFocusMask.enabled = show;
                screenFocusMask.transform.position = position;
                screenFocusMask.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
            }
        }
    }

    public Vector3 GetEnergyBarPositionInWorld(Vector3 targetPosition) {
        // Maps the energy bar's position at the default depth of 30.
        return GetUIPanelPositoinInWorld(energyBarTransform.position, UIMappingMode.None);
    }
    #endregion
}
