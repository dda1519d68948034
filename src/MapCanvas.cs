/*
 * Runs the map screen's canvas. Once the map reports it has loaded, it reveals the top panel and
 * the side buttons, and it can run a countdown label for limited bundles. Choosing a level point
 * stores it and opens the pre-battle panel. StartBattle then reads that stored point, checks the
 * hero line-up and, when online, spends the mode's ticket or vitality. It then hands over to
 * EnterBattle, which waits briefly and calls the point's own EnterBattle. Static events let other
 * components react when the pre-battle panel opens or closes and when a battle starts from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A single scene instance reached through SingleInstance&lt;MapCanvas&gt;.Instance, the same way
/// EnterBattle reaches its own tooltip controller.
/// </summary>
public class MapCanvas : SingleInstance<MapCanvas>
{
    // UI References
    [Header("UI Panel Reference")]
    public UI_Global_PriceColorImage Global_PriceColorImage;
    public UI_FXValueAdder FXValueAdder;
    public GatchaShop GatchaShop;
    public PlayFab_UI_ConfirmationPanel ConfirmationPanel;
    public UI_ArkPanel UIArkPanel; //for generic arkpanel use
    public UI_ArkPanel_BottomPanel_Arrows ArkPanel_BottomPanel_Arrows;
    public UI_ArkPanelsHandler ArkPanelsHandler;
    public UI_LaboratoryPanel LaboratoryPanel;
    public UI_HeroPanelContentFiller HeroPanelContentFiller;
    public UI_QuestPanel QuestPanel;
    public UI_SettingsPanel SettingsPanel;
    public UI_SkillInventory SkillInventory;
    public UI_TopPanelToggler TopPanelToggler;
    public UIFriendMessagesPanel UIFriendMessagesPanel;
    public UI_MapHeroSpecialCanvas MapHeroSpecialCanvas;
    public UI_TooltipController TooltipController;

    // Reference to Main UI Element
    [Header("Local Reference")]
    public Canvas canvasMainArk;
    public Canvas canvasOverlay;
    public GameObject poorPopUp;
    public GameObject TopPanel;
    public GameObject ArkPanel;
    public GameObject BottomPanel;
    public GameObject tutorialPanel;
    public Image screenFocusMask;
    public GameObject goToSurvivalButton;
    public GameObject goToWeeklyButton;
    public GameObject goToLatestButton;
    public GameObject rankingButton;
    public GameObject newsButton;
    public GameObject DailyEventsButton;
    public GameObject surveyButton;
    public GameObject bundlesButton;
    public GameObject adsRewardsButton;
    public GameObject signupButton;
    public GameObject limitedButton;
    public TMPro.TextMeshProUGUI limitedButtonText;

    /// <summary>
    /// Edge buttons that ShowSideButtonsCoroutine hides together and then reveals one by one. The
    /// array is built in Awake, and entries are null when an inspector slot is empty.
    /// </summary>
    private GameObject[] sideButtons;

    // References to game data elements
    public MapCamera mapCamera;
    /// <summary>
    /// Spinner created lazily by StartBattle while hero data is still transferring. It is kept so
    /// that repeated taps reuse one icon instead of stacking copies.
    /// </summary>
    private GameObject pendingIcon;

    public float duration = 0.6f;
    public Vector3 farViewPointPosition = new Vector3(150, 100, 135);
    public Vector3 farViewPointRotation = new Vector3(90, 0, 0);
    public float waitBeforeBattle = 0.5f;
    public float cameraBackDuration = 1.0f;
    private float halfHeight = 340f;

    public LevelPoint CurrentLevelPoint
    {
        get
        {
            return levelPoint;
        }
    }

    public static event Action<LevelPoint> OnEnterBattleFromPrepareBattlePanel;

    public static event Action<LevelPoint> OnUIPrepareBattlePanelOpen;
    public static event Action<LevelPoint> OnUIPrepareBattlePanelClosed;

    /// <summary>
    /// Point chosen through ShowInformationPanel. StartBattle and EnterBattleWithWait read it, and
    /// HideInformationPanel sets it back to null.
    /// </summary>
    private LevelPoint levelPoint;
    private bool isPreparing;

    private Vector2 infoPanelMoveOffset, preparePanelMoveOffset;

    protected MapCanvas()
    {
    }

    /// <summary>
    /// Keeps the top panel hidden until OnMapLoaded fires, and builds the side-button array once,
    /// before OnEnable subscribes.
    /// </summary>
    private void Awake()
    {
        if (TopPanel != null)
        {
            TopPanel.SetActive(false);
        }

        sideButtons = new GameObject[] { goToSurvivalButton, goToWeeklyButton, goToLatestButton, rankingButton, newsButton, DailyEventsButton, surveyButton, bundlesButton, adsRewardsButton, signupButton, limitedButton };
    }

    private void Start()
    {
        Time.timeScale = 1;
        isPreparing = false;

        if (screenFocusMask != null)
        {
            ScreenFocusMask();
        }
    }

    /// <summary>
    /// Subscribing on enable and unsubscribing on disable stops the static MapManager event from
    /// calling into a disabled or destroyed canvas.
    /// </summary>
    private void OnEnable()
    {
        MapManager.OnMapLoaded += ShowTopPanelAndButtons;
    }

    private void OnDisable()
    {
        MapManager.OnMapLoaded -= ShowTopPanelAndButtons;
    }

    /// <summary>
    /// Handler for MapManager.OnMapLoaded. The map argument is not used; the call only reveals the
    /// fixed panels and starts the side-button pass.
    /// </summary>
    public void ShowTopPanelAndButtons(Map map)
    {
        TopPanel.SetActive(true);
        ArkPanel.SetActive(true);
        tutorialPanel.SetActive(true);

        StartCoroutine(ShowSideButtonsCoroutine());
    }

    /// <summary>
    /// Hides every side button first. It then returns early, leaving all of them hidden, unless the
    /// player has progress on a level id of 3 or more.
    /// </summary>
    IEnumerator ShowSideButtonsCoroutine()
    {
        foreach (GameObject _go in sideButtons)
        {
            if (_go != null)
            {
                _go.SetActive(false);
            }
        }

        // Determine the level for side buttons
        int maxLevel = 0;
        // maxLevel is the highest id among progress entries whose n is above zero. Entries with
        // ids 1, 2 and 4 and positive n give 4, which passes the check below.
        List<LevelPointProgressData> levelPointProgressList = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.FindAll(x => x.n > 0);
        foreach (var outerLPPDData in levelPointProgressList)
        {
            if (outerLPPDData.id > maxLevel)
            {
                maxLevel = outerLPPDData.id;
            }
        }

        // Stop logic if level is lower than tutorial is complete 
        if (maxLevel < 3) { yield break; }

        // Interest Level Logic
        yield return new WaitUntil(() => SingleInstance<MapManager>.Instance.currentMap.interestedLevels.Count == 0);

        // Buttons are re-shown only after the current map's interestedLevels list is empty. The
        // latest, survival, weekly, bundles and ads buttons are never re-enabled here. Ranking,
        // news and survey are always shown, and the rest must pass their own test.
        foreach (GameObject _go in sideButtons)
        {
            if (_go != null)
            {
                if (_go == goToLatestButton || _go == goToSurvivalButton || _go == goToWeeklyButton)
                {
                    continue;
                }

                if (_go == DailyEventsButton)
                {
                    // Daily events appear once farthestLevelPointId reaches 2.
                    if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 2)
                    {
                        continue;
                    }
                }
                else if (_go == bundlesButton)
                {
                    continue;
                }
                else if (_go == adsRewardsButton)
                {
                    continue;
                }
                else if (_go == signupButton)
                {
                    // The sign-up button stays hidden once a username has been saved.
                    if (!string.IsNullOrEmpty(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedUsername))
                    {
                        continue;
                    }
                }
                else if (_go == limitedButton)
                {
                    // Bundle data is reinitialised before counting, so the limited button follows
                    // the current list; an empty list keeps it hidden.
                    Singleton<GlobalGameController>.Instance.CurrentBundleManager.initBundleData();
                    if (Singleton<GlobalGameController>.Instance.CurrentBundleManager.limitedBundles.Count <= 0)
                    {
                        continue;
                    }
                }

                _go.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Counts down from startTime seconds, rewriting the limited-button label about once a second
    /// with the two largest units. Each unit comes from its own TextDatabase format string, and the
    /// two parts are joined with a colon.
    /// </summary>
    public IEnumerator limitedBundleTimer(float startTime)
    {
        float secondsRemaining = startTime;
        while (secondsRemaining > 0)
        {
            // Example with 90061 s: days = 1 and hours = (90061 % 86400) / 3600 = 1, so days and
            // hours are shown.
            int daysRemaining = (int)(secondsRemaining / 86400);
            if (daysRemaining > 0)
            {
                limitedButtonText.text = string.Format(
                    "{0}:{1}",
                    string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeD, daysRemaining),
                    string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeH, (int)((secondsRemaining % 86400) / 3600))
                    );
            }
            else
            {
                // Example with 3725 s: days 0, hours 1, minutes (3725 % 3600) / 60 = 2. Below one
                // hour, 125 s shows 2 minutes and 5 seconds.
                int secondsToHour = (int)((secondsRemaining % 86400) / 3600);
                if (secondsToHour > 0)
                {
                    limitedButtonText.text = string.Format(
                        "{0}:{1}",
                        string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeH, (int)((secondsRemaining % 86400) / 3600)),
                        string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeM, (int)((secondsRemaining % 86400 % 3600) / 60))
                        );
                }
                else
                {
                    limitedButtonText.text = string.Format(
                        "{0}:{1}",
                        string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeM, (int)((secondsRemaining % 86400 % 3600) / 60)),
                        string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeS, (int)((secondsRemaining % 86400 % 3600) % 60))
                        );
                }
            }

            // WaitForSeconds runs on scaled time, so a zero timeScale stalls the countdown. A
            // fractional start such as 0.5 makes one pass and then stops.
            yield return new WaitForSeconds(1.0f);
            secondsRemaining -= 1;
        }

        // Runs once after the loop. A startTime of zero or less skips the loop and reaches this
        // call at once.
        Singleton<GlobalGameController>.Instance.CurrentBundleManager.initBundleData();
    }


    /// <summary>
    /// Stores the point first, because the panel's init and a later StartBattle both read it.
    /// </summary>
    public void ShowInformationPanel(LevelPoint theLevelPoint)
    {
        levelPoint = theLevelPoint;
        SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.init(levelPoint);
        SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.showPanel();
    }

    /// <summary>
    /// The field is cleared before the close event fires, so subscribers receive null rather than
    /// the point that was shown.
    /// </summary>
    public void HideInformationPanel()
    {
        levelPoint = null;
        if (OnUIPrepareBattlePanelClosed != null)
        {
            OnUIPrepareBattlePanelClosed(levelPoint);
        }
    }

    /// <summary>
    /// Marks preparation and raises the open event with the stored point; nothing else in the UI
    /// changes here.
    /// </summary>
    public void PrepareBattle()
    {
        isPreparing = true;

        if (OnUIPrepareBattlePanelOpen != null)
        {
            OnUIPrepareBattlePanelOpen(CurrentLevelPoint);
        }
    }

    /// <summary>
    /// With no heroes in the sequence it only shows an error log. Offline, it fills the hero
    /// sequence from the pre-battle panel and enters at once. Online, it returns without entering
    /// while hero data is transferring or when the mode's ticket or vitality is short, and the
    /// player has to start again.
    /// </summary>
    public void StartBattle()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count == 0)
        {
            Singleton<UIGlobalCanvas>.Instance.ShowLog<MapCanvas>(Singleton<TextDatabase>.Instance.uielementData.error_enterBattle_noHero,
                            this,
                            confirmText: "confirm");
            return;
        }

        bool localMode = Singleton<GlobalGameController>.Instance.offlineMode;

        // Use counts rise here, before the online checks below that can still return without a
        // battle.
        foreach (Hero _currentHero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            _currentHero.uses++;
        }

        if (localMode)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.FillFromTempSequence(SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.createHeroArray(), CurrentLevelPoint.DynamicLevelData.useHeroMode);
            EnterBattle();
            if (OnEnterBattleFromPrepareBattlePanel != null)
            {
                OnEnterBattleFromPrepareBattlePanel(levelPoint);
            }
        }
        else
        {
            // While a hero transfer is in flight, one pending icon is placed beside the panel's
            // entry image and added to CommunicationController's list. No battle starts on this
            // call.
            if (Singleton<CommunicationController>.Instance.heroDataTransferring)
            {
                if (pendingIcon == null)
                {
                    GameObject pendingPrefab = Resources.Load<GameObject>("Prefabs/UI/UIPendingIcon");
                    pendingIcon = Instantiate(pendingPrefab, SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.entryImage.transform.parent);
                    pendingIcon.transform.SetAsLastSibling();
                    Singleton<CommunicationController>.Instance.heroDataPendingIconList.Add(pendingIcon);
                }
                return;
            }

            Singleton<CommunicationController>.Instance.InitPre();
            // Each mode spends its own currency before entry: one survival or weekly ticket, or
            // the level's FinalVitalityCost in vitality. An empty ticket count opens the ticket
            // help and too little vitality opens the energy panel; both return without entering.
            if (levelPoint.DynamicLevelData.levelMode == LevelMode.survival)
            {
                // Subtract Ticket in Advance
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.survivalTicket] <= 0 || localMode)
                {
                    SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.OnTicketHelpButtonClicked();
                    return;
                }
                else
                {
                    Singleton<CommunicationController>.Instance.SubtractVCPrebattle("ST", 1);
                }
            }
            else if (levelPoint.DynamicLevelData.levelMode == LevelMode.adventure)
            {
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality] < SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.currentVitalityCost || localMode)
                {
                    // Go to purchase interface
                    SingleInstance<UI_CanvasOverlay>.Instance.EnergyPanel.showPanel();
                    return;
                }
                else
                {
                    Singleton<CommunicationController>.Instance.SubtractVCPrebattle("VT", levelPoint.DynamicLevelData.FinalVitalityCost);
                }
            }
            else if (levelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
            {
                // Subtract Ticket in Advance
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.weeklyTicket] <= 0 || localMode)
                {
                    SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.OnTicketHelpButtonClicked();
                    return;
                }
                else
                {
                    Singleton<CommunicationController>.Instance.SubtractVCPrebattle("WT", 1);
                }
            }

            // The chosen heroes are copied into the live sequence only after currency is spent, so
            // the borrowed-hero loop below sees the final line-up.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.FillFromTempSequence(SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.createHeroArray(), CurrentLevelPoint.DynamicLevelData.useHeroMode);

            // Adjust players borrowedHeroRemainingUse and weeklyAttemptsToday
            foreach (Hero theHero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                if (theHero.IsBorrowed)
                {
                    // Each borrowed hero lowers the shared remaining-use count by the level's
                    // VitalityMultiplier; two borrowed heroes at multiplier 2 take 4.
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse -= levelPoint.DynamicLevelData.VitalityMultiplier;
                }
            }

            if (levelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.weeklyAttemptsToday++;
            }

            // Records the inventory rating as the highest Battle_Power value, then sends the full
            // statistic list to PlayFab.
            Singleton<Statistics>.Instance.setHighestValue(Statistics.trackedStatistic.Battle_Power, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Rating(true));
            Singleton<PlayFabManager>.Instance.updateStatistics(new List<StatisticUpdate>(Singleton<Statistics>.Instance.createStatisticUpdateList()));

            // EnterBattle only schedules level entry after waitBeforeBattle, so the backup and the
            // event below run before levelPoint.EnterBattle is called.
            EnterBattle();

            Singleton<PlayFabManager>.Instance.BackupPlayerData();

            if (OnEnterBattleFromPrepareBattlePanel != null)
            {
                OnEnterBattleFromPrepareBattlePanel(levelPoint);
            }
        }
    }

    private void EnterBattle()
    {
        Quaternion farViewPointQuat;
        farViewPointQuat = new Quaternion();
        farViewPointQuat.eulerAngles = farViewPointRotation;

        TopPanel.SetActive(false);


        AnalyticsManager.levelStartEvent(SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript);

        SingleInstance<MapCanvas>.Instance.TooltipController.closeAllTooltips();

        StartCoroutine(EnterBattleWithWait());
    }

    /// <summary>
    /// Reads levelPoint after the delay, so the point selected at that moment is the one entered.
    /// </summary>
    private IEnumerator EnterBattleWithWait()
    {
        yield return new WaitForSeconds(waitBeforeBattle);
        levelPoint.EnterBattle();
        yield return null;
    }

    /// <summary>
    /// When show is false it disables the mask and ignores position and size. When true it enables
    /// the mask, moves it to position and makes it a size-by-size square. It returns the mask's
    /// GameObject, or null after an optional error log when no mask is assigned. Start calls it
    /// with defaults to hide the mask.
    /// </summary>
    public GameObject ScreenFocusMask(bool show = false, Vector2 position = default(Vector2), float size = 512.0f)
    {
        if (screenFocusMask != null)
        {
            if (!show)
            {
                screenFocusMask.enabled = false;
            }
            else
            {
                screenFocusMask.enabled = show;
                screenFocusMask.transform.position = position;
                screenFocusMask.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
            }

            return screenFocusMask.gameObject;
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Failed to find the screen focus mask");
            }

            return null;
        }
    }

    /// <summary>
    /// Works like ScreenFocusMask, but takes separate width and height, for example 512 wide by 256
    /// tall.
    /// </summary>
    public GameObject ScreenFocusMaskEllipse(bool show = false, Vector2 position = default(Vector2), float horizontal = 512.0f, float vertical = 512.0f)
    {
        if (screenFocusMask != null)
        {
            if (!show)
            {
                screenFocusMask.enabled = false;
            }
            else
            {
                screenFocusMask.enabled = show;
                screenFocusMask.transform.position = position;
                screenFocusMask.GetComponent<RectTransform>().sizeDelta = new Vector2(horizontal, vertical);
            }

            return screenFocusMask.gameObject;
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Failed to find the screen focus mask");
            }

            return null;
        }
    }
}
