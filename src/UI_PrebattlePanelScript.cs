/*
 * Drives the pre-battle panel shown before a level starts, for three level modes: adventure,
 * survival and weekly. `init` is the entry point. It reads the level's generated data, settles the
 * difficulty, and rebuilds the hero deck, loot, challenge and item rows from the player's save and
 * global settings. `Update` then refreshes entry-cost colours and ticket countdowns every frame
 * while the panel is visible. The banner and mode setters switch difficulty and rebuild the
 * dependent rows. The vitality-multiplier controls change the level data's multiplier and refresh
 * the costs and loot tooltips. Deck edits are written back to the save through `updatePlayerSave`,
 * including when the panel hides.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine.EventSystems;

public class UI_PrebattlePanelScript : UI_Panel
{
    [Header("Color Changes")]
    public Image BG;
    /// <summary>
    /// Background sprites that the normal, elite and solo mode setters swap into `BG`.
    /// </summary>
    public Sprite soloBG;
    public Sprite eliteBG;
    public Sprite normalBG;
    /// <summary>
    /// Its audio is muted by `setBanners` unless elite or solo can be picked for this adventure
    /// level.
    /// </summary>
    public SimpleUIAudioLogic_Button topBannerAudio;

    [Header("Entry")]
    public Button fightButton;
    public Image entryImage;
    public TextMeshProUGUI entryText;
    public TextMeshProUGUI entryNumber;
    /// <summary>
    /// Shown only for survival and weekly levels, which charge a ticket instead of vitality.
    /// </summary>
    public Button specitalTicketHelpButton;
    public Sprite firstKill85normal;
    public Sprite firstKill85elite;
    public Image firstKillImage;
    public UI_TooltipHandler firstKillTooltip;

    [Header("Level")]
    public TextMeshProUGUI LevelName;
    public Text LevelDescription;
    public Text WeeklyDescription;
    public Text SurvivalDescription;
    public GameObject difficultyDropDown;
    /// <summary>
    /// Cached in `Awake` so `ShowRecommendedRating` can put the description box back after it has
    /// been moved onto the survival description's rect.
    /// </summary>
    private Vector2 LevelDescription_defaultAnchorPosition;
    private Vector2 LevelDescription_defaultSize;

    [Header("Elite Toggles")]
    public GameObject EliteShortBanner;
    public GameObject EliteLongBanner;
    public GameObject EliteSkull;

    [Header("Solo Toggles")]
    public GameObject soloScrollview;
    public GameObject SoloShortBanner;
    public GameObject SoloLongBanner;
    public GameObject SoloHelmet;
    public GameObject soloBadgeObject;
    public Transform soloBadgeGroup;

    [Header("Loot")]
    public Transform lootPanel;
    public GameObject imageTemplate;
    public GameObject tmrLoot;
    public UI_TooltipHandler tomorrowTooltip;

    /// <summary>
    /// Gold and gem loot entries built by `initLootPanel`.
    /// `UpdateLootItemTooltipWithMultipleVitality` uses them to find the two tooltips it rewrites.
    /// `hidePanel` clears them.
    /// </summary>
    private UI_LootTemplate lootTemplate_gold = null;
    private UI_LootTemplate lootTemplate_gem = null;

    [Header("Challenges")]
    public UI_ChallengeInfoPanel ChallengeInfoPanel;
    public GameObject ChallengesPanel;
    public GameObject ChallengeItemPrefab;
    public GameObject ChallengeButtonObject;

    [HideInInspector]
    public LevelPoint curLevelPoint;
    /// <summary>
    /// Set together with `curLevelGenerationData` in `init`, so both refer to the same level data
    /// object.
    /// </summary>
    private DynamicLevelGenerationData levelData;

    [Header("Survival")]
    public GameObject survivalTierItemPrefab;
    public Transform survivalTierItemGroup;
    public TextMeshProUGUI survivalRewardMultiplier;
    /// <summary>
    /// Challenge instances built by `initChallengePanel` for adventure and survival. They are read
    /// by `ShowRecommendedRating` and the challenge info button. `OnSurvivalModeTierChanged` edits
    /// their levels.
    /// </summary>
    private List<LevelChallenge> tempSurvivalChallenges = new List<LevelChallenge>(5);
    private bool survivalModeAvailable = false;
    /// <summary>
    /// Starts at float.MaxValue, so the auto-close check in `Update` stays negative until
    /// `showPanel` stores a real open time.
    /// </summary>
    private float openPanelTimeInSeconds = float.MaxValue;
    /// <summary>
    /// Seconds of real time a survival panel may stay open before `Update` hides it.
    /// </summary>
    private const int autoClosePanelTimeDelay = 300;

    [Header("Battledeck")]
    public GameObject BattleDeckPanel;
    public GameObject ItemPanel;
    public GameObject BattleDeckPrefab;
    public GameObject ItemPrefab;
    public GameObject LockedItemPrefab;
    public GameObject BattleDeckImage;
    public Text chooseYourTeamText;
    public int adventureModeBattleDeckSize;
    public int survivalModeBattleDeckSize;

    [HideInInspector]
    public List<GameObject> battleDeckList = new List<GameObject>();
    [HideInInspector]
    public List<GameObject> itemDeckList = new List<GameObject>();
    [HideInInspector]
    public List<PrebattleItem> prebattleitemList = new List<PrebattleItem> ();
    [HideInInspector]
    public List<int> prebattleItemPrices = new List<int>();

    [Header("Vitality Multiplier")]
    public GameObject vitalityMultiplierPanel;
    public Button vitalityMultiplier_button_right;
    public Button vitalityMultiplier_button_left;
    public GameObject vitalityMultiplier_tag;
    public TextMeshProUGUI vitalityMultiplier_text;
    /// <summary>
    /// -1 means no vitality has been sampled yet. This keeps the first frame from rechecking the
    /// multiplier UI.
    /// </summary>
    private int previousVitality = -1;
    /// <summary>
    /// Set once the map canvas reports that a battle was entered from this panel. After that, every
    /// multiplier adjustment, reset and UI refresh is skipped.
    /// </summary>
    private bool enteredBattle = false;

    [HideInInspector]
    public int selectedHeroID;
    private int maxBattleDeck;
    /// <summary>
    /// Static, so the last chosen mode and difficulty persist across panel instances and openings.
    /// `init` re-checks the difficulty against what the level unlocks.
    /// </summary>
    public static LevelMode currentMode;
    public static LevelDifficulty currentDifficulty;
    private UseHeroMode useHeroMode;
    private string storedLevelDescription;

    private UIToggleImageGreyScale[] fightButtonGreyscaleList;

    public Sprite energySprite;
    public Sprite reviveSprite;
    public Sprite powerupSprite;

    private DynamicLevelGenerationData curLevelGenerationData;
    /// <summary>
    /// Captured in `init` from the level data and restored to it by `hidePanel`.
    /// </summary>
    private UseHeroMode initUserHeroMode;
    public static Action OnInitialized;

    public DynamicLevelGenerationData CurrentLevelGenerationData
    {
        get
        {
            return curLevelGenerationData;
        }
    }
    /// <summary>
    /// Returns the level data's final vitality cost, or 9999 before `init` has supplied level data.
    /// </summary>
    public int currentVitalityCost
    {
        get
        {
            if (levelData != null)
                return levelData.FinalVitalityCost;
            return 9999;
        }
    }

    /// <summary>
    /// Caches the fight button's greyscale toggles and the description box's original placement. It
    /// also wires the two multiplier arrows to `AddVitalityMultiplier` and
    /// `ReduceVitalityMultiplier`.
    /// </summary>
    private void Awake()
    {
        fightButtonGreyscaleList = fightButton.GetComponentsInChildren<UIToggleImageGreyScale>();
        var levelDesRectTransform = LevelDescription.GetComponent<RectTransform>();
        LevelDescription_defaultAnchorPosition = levelDesRectTransform.anchoredPosition;
        LevelDescription_defaultSize = levelDesRectTransform.sizeDelta;

        vitalityMultiplier_button_right.onClick.AddListener(AddVitalityMultiplier);
        vitalityMultiplier_button_left.onClick.AddListener(ReduceVitalityMultiplier);
    }

    /// <summary>
    /// Subscribes to help-window clicks (which close the panel) and to battle entry (which freezes
    /// the multiplier). The powerup-replaced event is subscribed in `showPanel` instead.
    /// </summary>
    private void OnEnable()
    {
        UI_HelpWindowItem.OnHelpWindowItemClicked += UI_HelpWindowItem_OnHelpWindowItemClicked;
        MapCanvas.OnEnterBattleFromPrepareBattlePanel += MapCanvas_OnEnterBattleFromPrepareBattlePanel;
        myType = panelType.prebattle;
    }

    /// <summary>
    /// Unsubscribes all three events, including the powerup one added by `showPanel`, so a disabled
    /// panel receives none of them.
    /// </summary>
    private void OnDisable()
    {
        UI_PowerupSelectionPanel.OnPowerupReplaced -= UI_PowerupSelectionPanel_OnPowerupReplaced;
        UI_HelpWindowItem.OnHelpWindowItemClicked -= UI_HelpWindowItem_OnHelpWindowItemClicked;
        MapCanvas.OnEnterBattleFromPrepareBattlePanel -= MapCanvas_OnEnterBattleFromPrepareBattlePanel;
    }

    /// <summary>
    /// Keeps each powerup on only one deck hero. Any other button holding the same powerup data is
    /// cleared to `none`. The save is rewritten only when something was cleared. The hero rating
    /// text is refreshed in every case.
    /// </summary>
    private void UI_PowerupSelectionPanel_OnPowerupReplaced(UI_Ark_HeroButton heroButton, PowerupMetaData pmd)
    {
        bool hasReplaced = false;
        foreach (Transform t in BattleDeckPanel.transform)
        {
            var otherHeroButton = t.GetComponent<UI_Ark_HeroButton>();
            // Skips the button that just received the powerup. Otherwise it would be stripped of
            // the powerup it was just given.
            if (otherHeroButton == heroButton) continue;
            
            if (otherHeroButton.myHero.powerupData == pmd)
            {
                hasReplaced = true;
                otherHeroButton.setPowerup(new PowerupMetaData(PowerUp.Genre.none));
            }
        }
        if (hasReplaced) updatePlayerSave();

        ShowHeroRating();
    }

    private void UI_HelpWindowItem_OnHelpWindowItemClicked()
    {
        hidePanel();
    }

    /// <summary>
    /// Marks battle entry so `ResetVitalityMultiplier` does not set the multiplier back to 1 while
    /// the panel closes on the way into battle.
    /// </summary>
    private void MapCanvas_OnEnterBattleFromPrepareBattlePanel(LevelPoint obj)
    {
        enteredBattle = true;
    }

    /// <summary>
    /// Runs every frame but does work only while the background is active. Each mode branch shows
    /// its own description text and colours the entry number white when the player can pay and red
    /// when they cannot.
    /// </summary>
    private void Update()
    {
        if (background.activeSelf)
        {
            var player = Singleton<GlobalGameController>.Instance.CurrentPlayer;

            if (currentMode == LevelMode.adventure)
            {
                // Adventure pays in vitality. The bank value is compared against
                // `currentVitalityCost`, which already includes the multiplier.
                var currentVitality = player.getFromBank(ItemType.vitality);
                if (currentVitality >= currentVitalityCost)
                {
                    entryNumber.color = new Color(1f, 1f, 1f, 1f);
                }
                else {
                    entryNumber.color = new Color(1, 0, 0, 1);
                }

                LevelDescription.gameObject.SetActive(true);
                WeeklyDescription.gameObject.SetActive(false);
                SurvivalDescription.gameObject.SetActive(false);
                // The challenge info button is shown only when the level has modifiers and the
                // difficulty is normal or elite.
                ChallengeButtonObject.SetActive(levelData.levelModAmount > 0 && (currentDifficulty == LevelDifficulty.normal || currentDifficulty == LevelDifficulty.elite));

                // A change in banked vitality since the last frame can change which multipliers
                // the player can afford, so the multiplier UI is rebuilt. The -1 sentinel skips
                // the first sample.
                if (currentVitality != previousVitality && previousVitality > -1 && curLevelPoint != null)
                {
                    var vmStatus = player.CanUseVitalityMultiplierAdjuster(currentMode, currentDifficulty, curLevelPoint.id);
                    ShowVitalityMultiplierUI(vmStatus);
                }
                previousVitality = currentVitality;
            }
            if (currentMode == LevelMode.survival)
            {
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.survivalTicket] > 0)
                {
                    entryNumber.color = new Color(1f, 1f, 1f, 1f);
                }
                else {
                    // With no ticket left, the description shows the refresh countdown as
                    // hh:mm:ss. For example, a refresh timer of 3725 seconds gives 3725/3600 = 1
                    // hour, (3725%3600)/60 = 2 minutes and 3725%3600%60 = 5 seconds, shown as
                    // 01:02:05 after the stored description.
                    SurvivalDescription.text = string.Format("{0} {1} {2:D2}:{3:D2}:{4:D2}",
                        storedLevelDescription,
                        Singleton<TextDatabase>.Instance.uielementData.moreTicketsIn,
                        (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer / 3600),
                        (int)Mathf.Floor((Singleton<PlayFabManager>.Instance.refreshTimer % 3600) / 60),
                        (int)Mathf.Floor((Singleton<PlayFabManager>.Instance.refreshTimer % 3600) % 60));
                    entryNumber.color = new Color(1, 0, 0, 1);
                }

                LevelDescription.gameObject.SetActive(false);
                WeeklyDescription.gameObject.SetActive(false);
                SurvivalDescription.gameObject.SetActive(true);
                // For survival, the challenge button follows the availability result that `init`
                // computed.
                ChallengeButtonObject.SetActive(survivalModeAvailable);

                // Close the panel if it has been open before for a certain time
                if (Time.realtimeSinceStartup - openPanelTimeInSeconds > autoClosePanelTimeDelay)
                {
                    // Hides the panel after more than 300 real-time seconds since `showPanel`,
                    // then resets the timestamp so the check does not fire again every frame.
                    hidePanel();
                    openPanelTimeInSeconds = Time.realtimeSinceStartup;
                }
            }
            if (currentMode == LevelMode.weekly)
            {
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.weeklyTicket] > 0)
                {
                    entryNumber.color = new Color(1f, 1f, 1f, 1f);
                }
                else {
                    // Same hh:mm:ss countdown as the survival branch, written into the weekly
                    // description when no weekly ticket is left.
                    WeeklyDescription.text = string.Format("{0} {1} {2:D2}:{3:D2}:{4:D2}",
                        storedLevelDescription,
                        Singleton<TextDatabase>.Instance.uielementData.moreTicketsIn,
                        (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer / 3600),
                        (int)Mathf.Floor((Singleton<PlayFabManager>.Instance.refreshTimer % 3600) / 60),
                        (int)Mathf.Floor((Singleton<PlayFabManager>.Instance.refreshTimer % 3600) % 60));
                    entryNumber.color = new Color(1, 0, 0, 1);
                }
                LevelDescription.gameObject.SetActive(false);
                WeeklyDescription.gameObject.SetActive(true);
                SurvivalDescription.gameObject.SetActive(false);
                // Weekly levels never show the challenge info button.
                ChallengeButtonObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The powerup-replaced handler is attached only while the panel is shown. `hidePanel` and
    /// `OnDisable` detach it. The open time is stored for the survival auto-close.
    /// </summary>
    public override void showPanel()
    {
        base.showPanel();

        UI_PowerupSelectionPanel.OnPowerupReplaced += UI_PowerupSelectionPanel_OnPowerupReplaced;

        // Save the time
        openPanelTimeInSeconds = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Does nothing unless the foreground is active, so repeated hide calls are harmless. Before
    /// deactivating, it deselects purchased pre-battle items and saves the deck. It also restores
    /// the level's hero mode, drops the cached loot templates, resets the multiplier UI and removes
    /// the panel from the panel stack.
    /// </summary>
    public override void hidePanel()
    {
        if (foreground.activeSelf)
        {
            deselectAllPrebattleItems();
            updatePlayerSave();
            SingleInstance<MapCanvas>.Instance.HideInformationPanel();
            UI_PowerupSelectionPanel.OnPowerupReplaced -= UI_PowerupSelectionPanel_OnPowerupReplaced;
            background.SetActive(false);
            foreground.SetActive(false);
            if (curLevelPoint != null)
                curLevelPoint.DynamicLevelData.useHeroMode = initUserHeroMode;
            lootTemplate_gold = null;
            lootTemplate_gem = null;
            HideVitalityMultiplierUI();
            SingleInstance<UI_PanelController>.Instance.removePanelFromStack(this);
        }
    }
    
    /// <summary>
    /// Initialises the panel for one level point and must run before the mode setters, which read
    /// `curLevelPoint` and `levelData`. Order matters. Difficulty is decided first, then the
    /// matching mode setter builds the banners and loot. The survival tier list, badges, deck,
    /// loot, challenges and items follow. Ratings and the first-kill icon come last, then
    /// `OnInitialized` fires.
    /// </summary>
    public void init(LevelPoint levelPoint)
    {
        curLevelPoint = levelPoint;
        curLevelGenerationData = levelData = levelPoint.DynamicLevelData;
        if (levelPoint.LevelTextData != null)
        {
            // If the text data exists but one of its fields throws a NullReferenceException, it
            // falls back to the same generic "Level <id>" title and empty description as the
            // branch with no text data at all.
            try
            {
                LevelName.text = levelPoint.LevelTextData.Name;
                LevelDescription.text = levelPoint.LevelTextData.Desc;
                storedLevelDescription = levelPoint.LevelTextData.Desc;
            }
            catch (NullReferenceException exc)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
                    Debug.LogErrorFormat("NullReference, add the level name and description to TextDatabase:{0}", exc.StackTrace);

                LevelName.text = "Level " + levelPoint.id;
                LevelDescription.text = string.Empty;
                storedLevelDescription = string.Empty;
            }
        }
        else
        {
            LevelName.text = "Level " + levelPoint.id;
            LevelDescription.text = string.Empty;
            storedLevelDescription = string.Empty;
        }

        currentMode = levelData.levelMode;
        useHeroMode = levelData.useHeroMode;
        initUserHeroMode = levelData.useHeroMode;
        setFightButtonInteractable(true);

        // `currentDifficulty` is static and may hold the previous level's choice. Without elite
        // unlocked and supported, it drops to normal. A solo choice without solo unlocked drops to
        // elite.
        if (!curLevelPoint.LevelProgressData.isUnlockElite || !curLevelGenerationData.supportEliteDifficulty)
        {
            currentDifficulty = LevelDifficulty.normal;
        }
        else if (!curLevelPoint.LevelProgressData.isUnlockSolo && currentDifficulty== LevelDifficulty.solo)
        {
            currentDifficulty = LevelDifficulty.elite;
        }

        // Passing false builds banners, loot and ratings only. The challenge and deck panels are
        // built further down in this method.
        if (currentDifficulty == LevelDifficulty.normal)
            setNormalMode(false);
        else if (currentDifficulty == LevelDifficulty.elite)
            setEliteMode(false);
        else if (currentDifficulty == LevelDifficulty.solo)
            setSoloMode(false);

        if (currentMode == LevelMode.adventure)
        {
            entryNumber.text = currentVitalityCost.ToString();
        }
        else
        {
            // Survival and weekly levels always cost a single ticket.
            entryNumber.text = "1";
        }

        if (currentMode == LevelMode.weekly || curLevelGenerationData.forceRunChallenges)
        {
            // Compares today's whole day number of server time with the saved day number. When
            // they differ, the daily weekly-reward drop counter is reset.
            if ((int)Singleton<PlayFabManager>.Instance.currentServerTime.TotalDays != Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastWeeklyRewardTime)
            {
                // Reset the limit every new day
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.weeklyRewardDropTimes = 0;
            }

            if (levelData.challengeDataList.Count > 0)
            {
                // Each valid challenge overwrites `WeeklyDescription`, so only the last valid
                // challenge's name and condition remain visible.
                for (int i = 0; i < levelData.challengeDataList.Count; i++)
                {
                    LevelChallengeData data = levelData.challengeDataList[i];
                    var instance = LevelChallenge.GetChallengeInstance(data);
                    if (instance != null)
                    {
                        string name = string.Format("{0}:{1}", instance.ChallengeName, instance.GetCondition());
                        WeeklyDescription.text = name;
                    }
                }
            }
        }

        // Tier items from a previous opening are removed every time, so a non-survival level shows
        // none.
        foreach (Transform child in survivalTierItemGroup)
        {
            GameObject.Destroy(child.gameObject);
        }
        if (currentMode == LevelMode.survival)
        {
            var levelHelper = Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager;
            survivalModeAvailable = false;
            int delay;
            // Only the `available` code keeps the fight button usable. Each other code writes its
            // own reason into the survival description and disables fighting.
            var checkCode = levelHelper.CheckAvailablity(out delay);
            if (checkCode == SurvivalLevelManager.Availablity_Code.available)
            {
                survivalModeAvailable = true;
            }
            else if(checkCode == SurvivalLevelManager.Availablity_Code.waitForDelay)
            {
                SurvivalDescription.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.error_survivalMode_waitForDelay, delay);
                setFightButtonInteractable(false);
            }
            else if(checkCode == SurvivalLevelManager.Availablity_Code.weekOfYearNotMatch)
            {
                SurvivalDescription.text = Singleton<TextDatabase>.Instance.uielementData.error_survivalMode_weekNotMatch;
                setFightButtonInteractable(false);
            }
            else if(checkCode == SurvivalLevelManager.Availablity_Code.closed)
            {
                SurvivalDescription.text = Singleton<TextDatabase>.Instance.uielementData.error_survivalMode_closed;
                setFightButtonInteractable(false);
            }
            else
            {
                SurvivalDescription.text = Singleton<TextDatabase>.Instance.uielementData.error_survivalMode_serverNotUpdated;
                setFightButtonInteractable(false);
            }

            survivalRewardMultiplier.enabled = true;

            bool isEnabled = false;
            int seletcedSurvivalTier = Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.HighestSurvivalModeTier;
            int lastSurvivalModeTier = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastSurvivalModeTier;
            // True when the tier the player last played lies outside this level's min–max tier
            // range. In that case the first unlocked tier met gets highlighted instead.
            var lastSurvivalModeNotAvailableAnymore = lastSurvivalModeTier < levelData.survivalTier_min || lastSurvivalModeTier > levelData.survivalTier_max;

            // Walks from the highest tier down. `SetAsFirstSibling` puts each new item in front,
            // so the lowest tier ends up first. For example, with tiers 1..3, the creation order
            // is 3,2,1 and the display order is 1,2,3.
            for (int i = levelData.survivalTier_max; i >= levelData.survivalTier_min; i--)
            {
                GameObject item = GameObject.Instantiate(survivalTierItemPrefab);
                item.transform.SetParent(survivalTierItemGroup, false);
                item.transform.SetAsFirstSibling();
                item.transform.localScale = Vector3.one;

                UI_SurvivalMode_TierItem script = item.GetComponent<UI_SurvivalMode_TierItem>();

                var isLocked = IsSurvivalTierLocked(i);
                // A tier is highlighted only when it is the controller's current tier and is
                // unlocked.
                var isHilighted = i == Singleton<GlobalGameController>.Instance.currentSurvivalModeTier && !isLocked;

                // If havent started any tier, select tier 1;
                if (i == 1 && seletcedSurvivalTier <= 0)
                {
                    // With no tier reached yet, tier 1 is forced open, highlighted and made the
                    // current tier.
                    isHilighted = true;
                    isLocked = false;
                    Singleton<GlobalGameController>.Instance.currentSurvivalModeTier = 1;
                }

                // Fallback highlight: the first unlocked, non-highlighted tier met while nothing
                // is highlighted yet. The flag is cleared so this happens only once.
                if (!isLocked && !isHilighted && !isEnabled)
                {
                    // Highlight next unlocked tier item if the last mode is not availabe any more
                    if (lastSurvivalModeNotAvailableAnymore)
                    {
                        isHilighted = true;
                        lastSurvivalModeNotAvailableAnymore = false;
                    }
                }

                script.Init(i, isHilighted, isLocked);

                if(isHilighted)
                {
                    // Records that some tier was highlighted. With none, the fight button is
                    // disabled below.
                    isEnabled = isHilighted;
                }
            }

            // Modifier counts are taken from the current tier so the challenge panel built later
            // in `init` uses them.
            levelData.levelModAmount = GlobalSettings.SurvivalModeLevelModAmount(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);
            levelData.superLevelModAmount = GlobalSettings.SurvivalModeSuperLevelModAmount(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);
            if(!isEnabled)
            {
                setFightButtonInteractable(false);
            }
        }
        else
        {
            survivalRewardMultiplier.enabled = false;
        }

        foreach (Transform item in soloBadgeGroup)
        {
            GameObject.Destroy(item.gameObject);
        }
        // Solo badges appear only for adventure levels with solo unlocked and elite support. There
        // is one badge per available hero in the pool, skipping IDs 10000 and 0.
        if (curLevelPoint.LevelProgressData.isUnlockSolo && levelData.supportEliteDifficulty && currentMode == LevelMode.adventure)
        {
            foreach (Hero hero in Singleton<HeroPool>.Instance.heros)
            {
                if (hero.ID == 10000 || hero.ID == 0 || !hero.IsAvailable)
                    continue;

                GameObject badge = GameObject.Instantiate(soloBadgeObject);
                badge.transform.SetParent(soloBadgeGroup, false);
                badge.transform.localScale = Vector3.one;

                // Check for player good finished in this level
                Hero heroToCheck = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(hero.ID);

                badge.GetComponent<Image>().sprite = hero.SoloBadgeIcon;

                int levelId = 0;
                try
                {
                    // Completion is checked against the text data's level ID. When reading it
                    // throws, the level point's own id is used.
                    levelId = curLevelPoint.LevelTextData.ID;
                }
                catch (NullReferenceException exc)
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
                        Debug.LogErrorFormat("NullReference, add the level name and description to TextDatabase:{0}", exc.StackTrace);

                    levelId = curLevelPoint.id;
                }

                if (heroToCheck != null && heroToCheck.HasFinishedSoloLevel(levelId))
                {
                    // Greyscale 0 shows the badge in colour, meaning this hero has finished the
                    // solo level. Greyscale 1 greys it out.
                    badge.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
                }
                else {
                    badge.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
                }

                string tooltipKey;
                // Tries a localized hero name keyed by the hero name's letters lowercased. If no
                // key exists, the raw hero name is used in the badge tooltip.
                if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name), out tooltipKey))
                {
                    badge.GetComponent<UI_TooltipHandler>().tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.heroBadge, tooltipKey);
                }
                else {
                    badge.GetComponent<UI_TooltipHandler>().tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.heroBadge, hero.Name);
                }
            }
        }

        // The deck is built before the loot panel because solo loot reads the first deck hero.
        // Loot and challenges are built for the difficulty settled above.
        initBattleDeckPanel(levelData);
        initLootPanel(currentDifficulty);
        initChallengePanel(currentDifficulty);
        initItemPanel();
        if(levelPoint.DynamicLevelData.levelMode == LevelMode.survival || levelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
        {
            specitalTicketHelpButton.gameObject.SetActive(true);
        }
        else
        {
            specitalTicketHelpButton.gameObject.SetActive(false);
        }

        if(currentMode == LevelMode.survival || (currentMode == LevelMode.adventure && !curLevelGenerationData.forceRunChallenges))
        {
            // Weekly levels and adventure levels that force run challenges keep the description
            // text set earlier and skip the recommended rating.
            ShowRecommendedRating();
        }

        ShowFirstKillIcon();

        if (OnInitialized != null)
            OnInitialized();
    }

    /// <summary>
    /// Shows the first-kill icon only once the level records are initialised and the record reports
    /// either nobody yet or a named player. The tooltip states which of the two applies.
    /// </summary>
    private void ShowFirstKillIcon()
    {
        if (LevelRecordsLogic.Data.isInitilized)
        {
            LevelRecordsLogic.PlayerRecord result = LevelRecordsLogic.GetPlayerRecord(LevelRecordsLogic.RecordType.firstKill, curLevelPoint.id, currentMode, currentDifficulty);
            switch (result.info)
            {
                case LevelRecordsLogic.RecordInfo.NobodyYet:
                case LevelRecordsLogic.RecordInfo.Somebody:
                    firstKillImage.gameObject.SetActive(true);
                    // Only normal and elite have their own sprite. Other difficulties keep
                    // whatever sprite the image already had.
                    switch (currentDifficulty)
                    {
                        case LevelDifficulty.normal:
                            firstKillImage.sprite = firstKill85normal;
                            break;
                        case LevelDifficulty.elite:
                            firstKillImage.sprite = firstKill85elite;
                            break;
                    }
                    break;
                default:
                    firstKillImage.gameObject.SetActive(false);
                    break;
            }
            if (result.info == LevelRecordsLogic.RecordInfo.NobodyYet)
            {
                firstKillTooltip.tooltipText = Singleton<TextDatabase>.Instance.uielementData.noonebeatthislevel;
            }
            else if (result.info == LevelRecordsLogic.RecordInfo.Somebody)
            {
                firstKillTooltip.tooltipText = Singleton<TextDatabase>.Instance.uielementData.firstkillby + result.name;
            }
        }
        else
        {
            firstKillImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// For survival, it writes the zombie attribute bonus and the first challenge into the survival
    /// description, and hides the reward multiplier when survival is unavailable. For adventure, it
    /// appends the recommended rating for the current difficulty and the modifier count to the
    /// level description, moving the text box when there are modifiers.
    /// </summary>
    private void ShowRecommendedRating()
    {
        if (curLevelGenerationData.levelMode == LevelMode.survival)
        {
            if (!survivalModeAvailable)
            {
                survivalRewardMultiplier.enabled = false;
                return;
            }

            var tier = Singleton<GlobalGameController>.Instance.currentSurvivalModeTier;
            // Overwrites the level's normal rating with the survival tier's rating, so later
            // rating comparisons use the tier value.
            curLevelGenerationData.normal_rating = GlobalSettings.SurvivalModeBattleRating(tier);
            if (tier > 0)
            {
                // Seperate the challenge if there are more than one (challenge part)
                string ratingStr = string.Format(Singleton<TextDatabase>.Instance.uielementData.survivalzombieattributes, GlobalSettings.SurvivalModeZombieExtraAttributeMultiplier(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier) * 100);

                System.Text.StringBuilder challengeStr = new System.Text.StringBuilder(40);

                // The first challenge is named and the rest are counted. For example, a modifier
                // amount of 3 shows the first challenge's name followed by "+2".
                int other = levelData.levelModAmount - 1; // Ignore the first challenge. Only show the other
                try
                {
                    if (tempSurvivalChallenges.Count > 0)
                    {
                        challengeStr.AppendFormat("{0}: ", Singleton<TextDatabase>.Instance.uielementData.challenge);
                        var challenge = tempSurvivalChallenges[0];
                        // A challenge at level 0 is shown plainly. Any other level is wrapped in a
                        // red rich-text colour tag.
                        if (challenge.level == 0)
                        {
                            challengeStr.AppendFormat("{0}", challenge.ChallengeName);
                        }
                        else {
                            challengeStr.AppendFormat("<color=red>{0}</color>", challenge.ChallengeName);
                        }
                        if (other > 0)
                        {
                            challengeStr.AppendFormat("+{0}", other);
                        }
                    }
                }
                catch
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
                        Debug.LogErrorFormat("Failed to set up the description for primary challenge");
                }
                SurvivalDescription.text = string.Format("{0}. {1}", ratingStr, challengeStr);
            }
            else {
                SurvivalDescription.text = string.Empty;
            }
        }
        else if (curLevelGenerationData.levelMode == LevelMode.adventure)
        {
            int rating = curLevelGenerationData.GetRating(currentDifficulty);
            string result = string.Format("{0}{1}: {2}", storedLevelDescription, Singleton<TextDatabase>.Instance.uielementData.recommendedbattlelevel, rating);
            int other = 0;
            // Solo adventure shows no modifier count; only normal and elite count
            // `levelModAmount`.
            if (currentDifficulty == LevelDifficulty.normal || currentDifficulty == LevelDifficulty.elite)
            {
                other = levelData.levelModAmount;
            }

            if (other > 0)
            {
                try
                {
                    result = string.Format("{0}. {1} +{2}.", result, Singleton<TextDatabase>.Instance.uielementData.challenge, other);
                    var curRectTransform = LevelDescription.GetComponent<RectTransform>();
                    var defaultRectTransform = SurvivalDescription.GetComponent<RectTransform>();
                    // With modifiers, the level description takes the survival description's
                    // position and size, giving the longer text that box's rect.
                    curRectTransform.anchoredPosition = defaultRectTransform.anchoredPosition;
                    curRectTransform.sizeDelta = defaultRectTransform.sizeDelta;
                }
                catch
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
                        Debug.LogErrorFormat("Failed to set up the description for primary challenge");
                }
            }
            else {
                var curRectTransform = LevelDescription.GetComponent<RectTransform>();
                // Without modifiers, the description box goes back to the placement cached in
                // `Awake`.
                curRectTransform.anchoredPosition = LevelDescription_defaultAnchorPosition;
                curRectTransform.sizeDelta = LevelDescription_defaultSize;
            }
            LevelDescription.text = result;
        }
    }

    /// <summary>
    /// Picks which rating to show. The default is the player's deck rating. Survival and fixed-solo
    /// adventure use the first deck hero's own rating instead. The level then grades that rating,
    /// and the grade picks the colour tag around the number.
    /// </summary>
    private void ShowHeroRating()
    {
        int selectedRating = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.Rating;
        try
        {
            if (levelData.levelMode == LevelMode.survival && battleDeckList.Count > 0)
            {
                var deckItem = battleDeckList[0].GetComponent<UI_Ark_HeroButton>();
                selectedRating = deckItem.myHero.Rating;
            }
            else if (levelData.levelMode == LevelMode.adventure && levelData.fixedDifficulty == LevelDifficulty.solo)
            {
                var deckItem = battleDeckList[0].GetComponent<UI_Ark_HeroButton>();
                selectedRating = deckItem.myHero.Rating;
            }
        }
        catch
        {
            selectedRating = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.Rating;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
                Debug.LogError("Failed to get the hero rating from first battle deck item");
        }
        var result = levelData.CompareLevelRatingToHeroRating(currentDifficulty, selectedRating);
        chooseYourTeamText.text = string.Format("{0}:<color={1}>{2}</color>{3}",
            Singleton<TextDatabase>.Instance.uielementData.yourbattlelevel,
            GlobalSettings.GetLevelRatingDegreeColorTag(result),
            selectedRating,
            getRatingSuffix());
    }

    /// <summary>
    /// Adds a mode hint after the rating. Survival always gets the survival hint. Adventure gets
    /// the hero-story hint with exactly one valid hero and the elemental-story hint with exactly
    /// three. Every other case gets nothing.
    /// </summary>
    private string getRatingSuffix()
    {
        if(currentMode == LevelMode.survival)
            return "   " + Singleton<TextDatabase>.Instance.uielementData.survivalinfo;
        else if (currentMode == LevelMode.adventure)
        {
            if(curLevelGenerationData.validHeros.Count == 1)
                return "   " + Singleton<TextDatabase>.Instance.uielementData.herostoryinfo;
            else if (curLevelGenerationData.validHeros.Count == 3)
                return "   " + Singleton<TextDatabase>.Instance.uielementData.elementalstoryinfo;
            return string.Empty;
        }
        return string.Empty;

    }

    /// <summary>
    /// Includes inactive children, so items whose button is currently hidden are deselected too.
    /// </summary>
    private void deselectAllPrebattleItems()
    {
        foreach (var item in itemDeckList)
        {
            item.GetComponentInChildren<UIPreBattlePurchaseButtons>(true).deselectPrebattleItem();
        }
    }

    /// <summary>
    /// Clicks every visible purchase button whose item is free, has been bought once and is not yet
    /// selected, so those items get selected. Items already selected are left alone, so a second
    /// call does not toggle them off.
    /// </summary>
    public void SelectFreeItems()
    {
        foreach (var btn in GetComponentsInChildren<UIPreBattlePurchaseButtons>())
        {
            if (btn.getItem.Price == 0 && btn.getItem.IsPurchasedOnce && btn.getItem.isSelected == false)
                btn.Click();
        }
     }

    /// <summary>
    /// Rebuilds the item row from the player's pre-battle purchase list. Unlocked items get a
    /// working button and are tracked in the three parallel lists. Locked ones get a placeholder
    /// that is not tracked. The ads button is initialised even when inactive.
    /// </summary>
    public void initItemPanel()
    {
        destroyAndClearList(itemDeckList, ItemPanel);
        prebattleitemList.Clear();
        prebattleItemPrices.Clear();

        {
            GetComponentInChildren<UIPrebattleAdsButton>(true).Init();
        }

        foreach (var preBattleItem in Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle)
        {
            if (preBattleItem.isUnlocked)
            {
                GameObject newItem = Instantiate(ItemPrefab, transform.position, transform.rotation);
                newItem.transform.SetParent(ItemPanel.transform);
                newItem.transform.localScale = Vector3.one;
                newItem.GetComponentInChildren<UIPreBattlePurchaseButtons>().setItem(preBattleItem);
                prebattleitemList.Add(preBattleItem);
                prebattleItemPrices.Add(preBattleItem.Price);
                itemDeckList.Add(newItem);
            }
            else {
                GameObject newItem = Instantiate(LockedItemPrefab);
                newItem.transform.SetParent(ItemPanel.transform, false);
            }
        }
    }

    /// <summary>
    /// Rebuilds the deck row from the saved hero sequence. It first tops up the saved IDs with
    /// unused valid heroes, then rebuilds the player's hero sequence, and finally creates one
    /// button per deck slot. Borrowed heroes are only used while borrowed uses remain. A
    /// help-window hero selection replaces the whole deck with that single hero.
    /// </summary>
    private void initBattleDeckPanel(DynamicLevelGenerationData data)
    {
        //these are hero stories. So on hero story we can only have 1 hero. No deck.
        if (useHeroMode == UseHeroMode.canUseUnlockedHeroGradually)
        {
            // In gradual-unlock mode, the deck image is hidden and buttons are centred. Otherwise
            // they are left-aligned behind the deck image.
            BattleDeckImage.SetActive(false);
            BattleDeckPanel.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
        }
        else
        {
            BattleDeckImage.SetActive(true);
            BattleDeckPanel.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleLeft;
        }

        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;

        //first inital battleDeckID amount
        int battleDeckAmount = 0;
        int selectedHeroId;
        // Counts non-zero saved hero IDs. Zero marks an empty slot.
        for (int i = 0; i < player.currentSave.heroData.heroSequenceIDs.Length; i++)
        {
            selectedHeroId = player.currentSave.heroData.heroSequenceIDs[i];
            if (selectedHeroId != 0) battleDeckAmount++;
        }

        // can be the case if we borrow new heroes.
        if (battleDeckAmount < player.heroInventory.Heros.Count)
        {
            //adding heros to heroinventory if the battledeck is not full
            int[] tempArray = new int[3];
            // Builds a three-slot ID array. Saved non-zero IDs are kept. Each empty slot gets an
            // unused owned hero that is valid for this level and not already in the saved
            // sequence.
            for (int i = 0; i < tempArray.Length; i++)
            {
                if (i < player.currentSave.heroData.heroSequenceIDs.Length && player.currentSave.heroData.heroSequenceIDs[i] != 0)
                {
                    tempArray[i] = player.currentSave.heroData.heroSequenceIDs[i];
                }
                else {
                    tempArray[i] = player.heroInventory.GetUnusedHeroId(tempArray, _id => data.IsHeroValidForCurrentLevel(_id)&& CustomMethods.FindIndexInArray(player.currentSave.heroData.heroSequenceIDs,_id)<0); // can be the case if the hero is borrowed.
                }
            }
            player.currentSave.heroData.heroSequenceIDs = tempArray;
        }

        #region updating battle image according to Ticket Image

        //change image according to difficulty setting
        if (currentMode == LevelMode.survival)
            entryImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.sTicketImage;
        else if (currentMode == LevelMode.weekly)
            entryImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.wTicketImage;
        else
            entryImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.vitImage;

        #endregion

        // setting max battledeck and info text.
        if (useHeroMode == UseHeroMode.canUseUnlockedHeroGradually)
        {
            // means this is a heroStory.
            chooseYourTeamText.text = Singleton<TextDatabase>.Instance.uielementData.choosestartinghero;
            // Gradual-unlock levels use the survival deck size as the slot count; all others use
            // the adventure deck size.
            maxBattleDeck = survivalModeBattleDeckSize;
        }
        else
        {
            // this is a normal adventure level
            chooseYourTeamText.text = Singleton<TextDatabase>.Instance.uielementData.chooseyourteam;
            maxBattleDeck = adventureModeBattleDeckSize;
        }

        // With no saved sequence, the deck gets the first owned hero (if valid for the level) plus
        // empty slots. The slot count is limited by both the deck size and the number of owned
        // heroes. The result is saved at once.
        if (player.currentSave.heroData.heroSequenceIDs == null || player.currentSave.heroData.heroSequenceIDs.Length == 0)
        {
            //delete all hero buttons in battleDeck and our local copy.
            destroyAndClearList(battleDeckList, BattleDeckPanel);

            int startIndex = 0;
            int id = player.currentSave.heroData.heros[startIndex].id;
            string ownerId = player.currentSave.heroData.heros[startIndex].ownerId;
            if (data.IsHeroValidForCurrentLevel(id)) {
                addToBattleDeck(id, startIndex, ownerId);
            }

            //add first hero to level
            startIndex++;

            //fill up with empty slots

            for (int i = startIndex; i < maxBattleDeck && i < player.currentSave.heroData.heros.Count; ++i)
            {
                addEmpty();
            }
            updatePlayerSave();
        }
        else
        {
            //sets battleDeckList with current heroID's.
            destroyAndClearList(battleDeckList, BattleDeckPanel);

            // The runtime hero sequence is rebuilt from scratch, so heroes now invalid for this
            // level, missing, or borrowed with no uses left drop out.
            player.heroSequence.heros.Clear();
            if (player.currentSave.heroData.heroSequenceIDs != null)
            {
                for (int i = 0; i < player.currentSave.heroData.heroSequenceIDs.Length; ++i)
                {
                    var id = player.currentSave.heroData.heroSequenceIDs[i];
                    // make sure, that this hero is unlcoked for this level if this is a hero story.
                    if (data.IsHeroValidForCurrentLevel(id))
                    {
                        Hero hero = player.heroInventory.GetHero(id);
                        if (hero != null)
                        {
                            if (hero.IsBorrowed)
                            {
                                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse > 0)
                                    player.heroSequence.AddHero(hero); ;
                            }
                            else
                            {
                                player.heroSequence.AddHero(hero); ;
                            }
                        }
                    }
                }

                //fill up deck to full
                for (int i = player.heroSequence.heros.Count;i < maxBattleDeck; ++i)
                {
                    // Fills the remaining slots with unused valid heroes. One attempt is made per
                    // empty slot, and a slot stays empty when no unused hero is returned or the
                    // hero is borrowed with no uses left.
                    Hero unusedHero = player.heroInventory.GetUnusedHero(player.heroSequence.heros,
                        hID => data.IsHeroValidForCurrentLevel(hID));
                    if (unusedHero != null && ! player.heroSequence.ContainsHero(unusedHero))
                    {
                        if (unusedHero.IsBorrowed)
                        {
                            if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse > 0)
                                player.heroSequence.AddHero(unusedHero);
                        }
                        else
                        {
                            player.heroSequence.AddHero(unusedHero);
                        }
                    }
                }
            }

            int buttonIndex = 0;
            for (int i = 0; i < maxBattleDeck; i++)
            {
                Hero cur = null;
                if (i < player.heroSequence.heros.Count)
                {
                    cur = player.heroSequence.heros[i];
                }

                // `buttonIndex` is the slot index passed to `addToBattleDeck`. It selects that
                // slot's saved powerup.
                if (battleDeckList.Count < maxBattleDeck)
                {
                    if (cur != null && data.IsHeroValidForCurrentLevel(cur.ID))
                    {
                        if(cur.IsBorrowed)
                        {
                            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse > 0)
                              addToBattleDeck(cur.ID, buttonIndex, cur.ownerId);
                            else
                            {
                               // Create an empty slot if the hero is not valid any more due to limitation of amount of usage
                               addEmpty();
                            }
                        }
                        else
                        {
                           addToBattleDeck(cur.ID, buttonIndex, cur.ownerId);
                        }
                    }
                    else
                    {
                        // Empty slots are only added while the slot index is below the owned hero
                        // count, so a player with two heroes sees at most two slots.
                        if (buttonIndex < player.currentSave.heroData.heros.Count)
                            addEmpty();
                    }
                    buttonIndex++;
                }
            }
        }

        // A hero picked from the help badge window replaces the deck with that single hero in slot
        // 0. The flag is cleared so the next rebuild uses the normal path.
        if(SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.didPressHelpWindowItem)
        {
            destroyAndClearList(battleDeckList, BattleDeckPanel);
            addToBattleDeck(SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.CurrentHero.ID, 0, SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.CurrentHero.ownerId);
            SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.didPressHelpWindowItem = false;
        }

        ShowHeroRating();
    }

    /// <summary>
    /// Adds an empty slot button to the deck row and to `battleDeckList`, with no powerup and the
    /// empty look.
    /// </summary>
    public void addEmpty()
    {
        GameObject newHero = Instantiate(BattleDeckPrefab, transform.position, transform.rotation);
        newHero.transform.SetParent(BattleDeckPanel.transform);
        battleDeckList.Add(newHero);
        newHero.transform.localScale = Vector3.one;
        newHero.GetComponent<UI_Ark_HeroButton>().setPowerup();
        newHero.GetComponent<UI_Ark_HeroButton>().setEmpty();
    }

    /// <summary>
    /// Adds a deck button for a hero ID, then attaches the saved powerup for slot `index`. A slot
    /// outside the saved powerup sequence, or with a negative entry, gets no powerup. A saved index
    /// beyond the stored powerup list leaves the hero's powerup data untouched. The hero panel
    /// filler is flagged so it refreshes its inventory and deck views.
    /// </summary>
    public void addToBattleDeck(int id, int index, string ownerId)
    {
        GameObject newHero = Instantiate(BattleDeckPrefab, transform.position, transform.rotation);
        newHero.transform.SetParent(BattleDeckPanel.transform);
        battleDeckList.Add(newHero);
        newHero.transform.localScale = Vector3.one;
        newHero.GetComponent<UI_Ark_HeroButton>().loadHero(id, UI_HeroInformationPanel.infoType.battleDeck);
        if (index < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence.Length && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[index] >= 0)
        {
            int powerupIndex = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[index];
            if (powerupIndex >= 0 && powerupIndex < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Count) // in case powerupsaves are not in sync yet
                newHero.GetComponent<UI_Ark_HeroButton>().myHero.powerupData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData[Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[index]];
        } else
            newHero.GetComponent<UI_Ark_HeroButton>().myHero.powerupData = new PowerupMetaData(PowerUp.Genre.none);
        
        if(SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null)
        {
            SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.heroInventoryWasChanged = true;
            SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.battledeckWasChanged = true;
        }

        newHero.GetComponent<UI_Ark_HeroButton>().setPowerup();

    }

    private void clearBattleDeckPanel()
    {
        foreach (Transform child in BattleDeckPanel.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Loot row entry: an item plus flags saying which star, elite or challenge reward it comes
    /// from. `getDescription` turns the flags into tooltip suffixes.
    /// </summary>
    protected class lootLocation
    {
        public ZombieRollerz.Item myItem;
        public bool oneStar = false;
        public bool twoStar = false;
        public bool threeStar = false;
        public bool eliteStar = false;
        public bool challengeStar = false;


        public lootLocation(ZombieRollerz.Item theItem)
        {
            myItem = theItem;
        }

        /// <summary>
        /// Takes a zero-based star index: 0 marks the first star, 1 the second and 2 the third.
        /// Other values set no flag.
        /// </summary>
        public lootLocation(ZombieRollerz.Item theItem, int star)
        {
            myItem = theItem;
            if (star == 0)
                oneStar = true;
            else if (star == 1)
                twoStar = true;
            else if (star == 2)
                threeStar = true;
        }

        public lootLocation(ZombieRollerz.Item theItem, bool elite, bool challenge)
        {
            myItem = theItem;
            eliteStar = elite;
            challengeStar = challenge;
        }

        public lootLocation(ZombieRollerz.Item theItem, bool one, bool two, bool three, bool elite, bool challenge)
        {
            myItem = theItem;
            oneStar = one;
            twoStar = two;
            threeStar = three;
            eliteStar = elite;
            challengeStar = challenge;
        }

        /// <summary>
        /// Looks the name up under the item ID plus "_n". For soul stones, it appends the item
        /// description with the final character of the joined text removed. One suffix is added for
        /// each set flag.
        /// </summary>
        public string getDescription()
        {
            if (myItem != null)
            {
                string result = Singleton<TextDatabase>.Instance.uielementDict[myItem.ItemId + "_n"];
                if (myItem.ItemId.Contains("soulstone"))
                {
                    result = result + ". " + myItem.GetDescription;
                    result = result.Remove(result.Length - 1, 1);
                }

                // Star
                if (oneStar)
                    result += string.Format(Singleton<TextDatabase>.Instance.uielementData.itemInStar, 1);
                if (twoStar)
                    result += string.Format(Singleton<TextDatabase>.Instance.uielementData.itemInStar, 2);
                if (threeStar)
                    result += string.Format(Singleton<TextDatabase>.Instance.uielementData.itemInStar, 3);

                // Elite
                if (eliteStar)
                    result += Singleton<TextDatabase>.Instance.uielementData.itemInElite;

                // Challenge
                if (challengeStar)
                    result += Singleton<TextDatabase>.Instance.uielementData.itemInChallenge;

                return result;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Rebuilds the loot row for a difficulty. It collects guaranteed and random loot from the
    /// mode's rules; gold and gems are always guaranteed. Both lists are sorted, and a template is
    /// created per entry, random loot first. Gold and gem tooltips include the drop cap, and their
    /// templates are kept for the multiplier tooltip refresh.
    /// </summary>
    public void initLootPanel(LevelDifficulty difficulty)
    {
        resetLootPanel();

        List<lootLocation> randomLoot = new List<lootLocation>();
        List<lootLocation> guaranteedLoot = new List<lootLocation>();
        LevelPointProgressData progressData = curLevelPoint.LevelProgressData;

        Reward goldReward = new Reward(ItemType.gold, 1);
        Reward gemReward = new Reward(ItemType.gems, 1);
        guaranteedLoot.Add(new lootLocation(Singleton<ItemPool>.Instance.RewardToItem(goldReward)));
        guaranteedLoot.Add(new lootLocation(Singleton<ItemPool>.Instance.RewardToItem(gemReward)));

        switch (currentMode)
        {
            case LevelMode.adventure:
                tmrLoot.SetActive(false);
                switch (difficulty)
                {
                    case LevelDifficulty.normal:
                        // Include Remaining Normal Stars Loot
                        for (int i = progressData.n; i < levelData.starRatingParameters.maxNormalStar; i++)
                        {
                            // Rewards of the normal stars not yet earned. For example, with 3
                            // normal stars and 1 earned, reward lists 1 and 2 are shown. An item
                            // whose ID is already listed is skipped.
                            RewardListData rewardListData = levelData.starRatingParameters.rewards[i];
                            foreach (Reward r in rewardListData.rewardList)
                            {
                                ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(r);
                                if (item != null && !guaranteedLoot.Exists(x => x.myItem.ItemId == item.ItemId))
                                {
                                    // Powerup stones, soul stones and super dust carry their star
                                    // index into the tooltip. Other items get a plain entry.
                                    if (item is PowerupStone || item is SoulStone || item is SuperDust)
                                    {
                                        guaranteedLoot.Add(new lootLocation(item, i));
                                    }
                                    else {
                                        guaranteedLoot.Add(new lootLocation(item));
                                    }
                                }
                            }
                        }

                        break;
                    case LevelDifficulty.elite:
                        // Include Remaining Elite Stars Loot
                        for (int i = levelData.starRatingParameters.maxNormalStar + progressData.e; i < (levelData.starRatingParameters.maxNormalStar + levelData.starRatingParameters.maxEliteStar); i++)
                        {
                            // Elite rewards sit after the normal ones in the same list. For
                            // example, with 3 normal and 2 elite stars and 1 elite star earned,
                            // only reward list 4 is read.
                            RewardListData rewardListData = levelData.starRatingParameters.rewards[i];
                            foreach (Reward r in rewardListData.rewardList)
                            {
                                ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(r);
                                if (item != null && !guaranteedLoot.Exists(x => x.myItem.ItemId == item.ItemId))
                                {
                                    if (item is PowerupStone || item is SoulStone || item is SuperDust)
                                    {
                                        guaranteedLoot.Add(new lootLocation(item, true, false));
                                    }
                                    else {
                                        guaranteedLoot.Add(new lootLocation(item));
                                    }
                                }
                            }
                        }
                        // Challenge rewards follow the elite ones, starting after the challenge
                        // stars already earned.
                        for (int i = levelData.starRatingParameters.maxNormalStar + levelData.starRatingParameters.maxEliteStar + progressData.c; i < (levelData.starRatingParameters.maxNormalStar + levelData.starRatingParameters.maxEliteStar + levelData.starRatingParameters.maxChallengeStar); i++)
                        {
                            RewardListData rewardListData = levelData.starRatingParameters.rewards[i];
                            foreach (Reward r in rewardListData.rewardList)
                            {
                                ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(r);
                                if (item != null && !guaranteedLoot.Exists(x => x.myItem.ItemId == item.ItemId))
                                {
                                    if (item is PowerupStone || item is SoulStone || item is SuperDust)
                                    {
                                        guaranteedLoot.Add(new lootLocation(item, false, true));
                                    }
                                    else {
                                        guaranteedLoot.Add(new lootLocation(item));
                                    }
                                }
                            }
                        }

                        // Review the bonus rewards from elite level and the challenge level
                        if (progressData.e >= levelData.starRatingParameters.maxEliteStar)
                        {
                            // Once every elite star is earned, must-drop rewards from reward lists
                            // at index 3 and above are added as plain entries.
                            for (int i = 0; i < levelData.starRatingParameters.rewards.Count; i++)
                            {
                                if (i >= 3)
                                {
                                    List<Reward> rewardListData = levelData.starRatingParameters.rewards[i].rewardList;
                                    foreach (Reward r in rewardListData)
                                    {
                                        ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(r);
                                        if (r.IsRewardMustDrop())
                                        {
                                            if (item != null && !guaranteedLoot.Exists(x => x.myItem.ItemId == item.ItemId))
                                            {
                                                guaranteedLoot.Add(new lootLocation(item));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        {
                            // Random super dust is offered when the superdust logic allows a drop
                            // for this mode, difficulty, tier and level.
                            bool isAvailable = SuperdustLogic.CanDropRandomSuperdust(currentMode, currentDifficulty, Singleton<GlobalGameController>.Instance.currentSurvivalModeTier, curLevelPoint.id);
                            if (isAvailable)
                            {
                                ZombieRollerz.Item superDust = Singleton<ItemPool>.Instance.items.Find(x => x is SuperDust);
                                randomLoot.Add(new lootLocation(superDust));
                            }
                            break;
                        }
                    case LevelDifficulty.solo:
                        bool soloBonusObtained = false;
                        if (battleDeckList.Count > 0)
                        {
                            // Solo loot depends on the first deck hero. The badge and super
                            // rewards are listed only while that hero has not finished this level
                            // solo, which is why `replaceSelectedWith` rebuilds the loot in solo.
                            Hero h = battleDeckList[0].GetComponent<UI_Ark_HeroButton>().myHero;
                            soloBonusObtained = h.HasFinishedSoloLevel(curLevelPoint.id);
                            if (!soloBonusObtained)
                            {
                                guaranteedLoot.Add(new lootLocation(new BadgeItem(h.ID)));
                                foreach (Reward r in levelData.starRatingParameters.superRewards)
                                {
                                    ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(r);
                                    if (item != null && !guaranteedLoot.Exists(x => x.myItem.ItemId == item.ItemId))
                                    {
                                        if (item is PowerupStone || item is SoulStone)
                                        {
                                            guaranteedLoot.Add(new lootLocation(item, true, false));
                                        }
                                        else {
                                            guaranteedLoot.Add(new lootLocation(item));
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
                break;
            case LevelMode.survival:
                tmrLoot.SetActive(false);
                // An unavailable survival level shows no loot at all, not even gold and gems.
                if (!survivalModeAvailable)
                {
                    guaranteedLoot.Clear();
                }
                else
                {
                    bool isAvailable = SuperdustLogic.CanDropRandomSuperdust(currentMode, currentDifficulty, Singleton<GlobalGameController>.Instance.currentSurvivalModeTier, curLevelPoint.id);
                    if (isAvailable)
                    {
                        ZombieRollerz.Item superDust = Singleton<ItemPool>.Instance.items.Find(x => x is SuperDust);
                        randomLoot.Add(new lootLocation(superDust));
                    }
                }
                break;
            case LevelMode.weekly:
                // Weekly levels list their super rewards and show a preview of tomorrow's reward.
                foreach (Reward r in levelData.starRatingParameters.superRewards)
                {
                    ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(r);
                    if (item != null && !guaranteedLoot.Exists(x => x.myItem.ItemId == item.ItemId))
                    {
                        guaranteedLoot.Add(new lootLocation(item));
                    }
                }
                //PrebattlePanel show tomrrow training
                tmrLoot.SetActive(true);
                if (Singleton<GlobalGameController>.Instance.CurrentWeeklyLevelManager != null)
                {
                    {
                        WeeklyLevelManager weeklyManager = Singleton<GlobalGameController>.Instance.CurrentWeeklyLevelManager;

                        //GlobalGameController.startDateTime.DayOfYear start at day0, so need to plus one day
                        DateTime timeForWeekly = GlobalGameController.startDateTime + Singleton<PlayFabManager>.Instance.currentServerTime;
                        // The preview asks the weekly manager for the hero stone reward of the
                        // computed day. If there is none, it uses the powerup stone reward.
                        int weeklyCounter = timeForWeekly.DayOfYear + 1;
                        Reward heroReward = weeklyManager.GetHeroStoneRewardOfTheDay(weeklyCounter);
                        Reward puReward = weeklyManager.GetPuStoneRewardOfTheDay(weeklyCounter);
                        Sprite iconSprite = null;

                        if (heroReward.myRewardType != ItemType.none)
                        {
                            int hId;
                            // A hero ID that does not parse stays at 0 and is written back as "0".
                            // A parsed hero that is not available is swapped for the next
                            // available hero ID.
                            if (int.TryParse(heroReward.param_1, out hId))
                            {
                                if (!Singleton<HeroPool>.Instance.HasAvailableHero(hId))
                                {
                                    hId = Singleton<HeroPool>.Instance.GetNextAvailableHeroId(hId);
                                }
                            }
                            heroReward.param_1 = hId.ToString();
                            iconSprite = Singleton<ItemPool>.Instance.RewardToItem(heroReward).GetIconSprite();
                            tomorrowTooltip.tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.weeklyTomorrowTooltip,
                                Singleton<ItemPool>.Instance.RewardToItem(heroReward).GetDisplayName());
                        }
                        else if (puReward.myRewardType != ItemType.none)
                        {
                            iconSprite = Singleton<ItemPool>.Instance.RewardToItem(puReward).GetIconSprite();
                            tomorrowTooltip.tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.weeklyTomorrowTooltip,
                                Singleton<ItemPool>.Instance.RewardToItem(puReward).GetDisplayName());
                        }
                        tmrLoot.transform.Find("icon").GetComponent<Image>().sprite = iconSprite;
                    }
                }
                break;
        }

        // Super dust is always sorted first. Other items are ordered by the item's own comparison,
        // reversed, so the greatest comes first.
        guaranteedLoot.Sort((x, y) => (x.myItem is SuperDust) ? -1 : ((y.myItem is SuperDust) ? 1 : y.myItem.CompareTo(x.myItem)));
        randomLoot.Sort((x, y) => (x.myItem is SuperDust) ? -1 : ((y.myItem is SuperDust) ? 1 : y.myItem.CompareTo(x.myItem)));

        // Instantiate loot for randomloot
        foreach (var loot in randomLoot)
        {
            GameObject templ = Instantiate(imageTemplate);
            templ.transform.SetParent(lootPanel);
            templ.transform.localScale = Vector3.one;

            Sprite itemIcon = loot.myItem.GetIconSprite();
            string itemDescription = loot.myItem.GetDescription;

            // Do some magic for random item
            if (loot.myItem is SuperDust)
            {
                // Random super dust shows a question-mark icon and the drop-rate text instead of
                // the item's own icon and description.
                itemIcon = Singleton<GlobalGameController>.Instance.GetIcon("UI_superdust_unknown_unknown_questionmark");
                itemDescription = SuperdustLogic.GetRateDescription(currentMode, currentDifficulty, Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);
            }

            var templScript = templ.GetComponent<UI_LootTemplate>();
            templScript.setIconAndTooltipOnly(itemIcon, itemDescription, true);
            templScript.IsRandomSuperDustItem = true;
            templScript.randomIcon.SetActive(true);
        }

        // Instantiate loot for guaranteed loot
        foreach (var loot in guaranteedLoot)
        {
            GameObject templ = Instantiate(imageTemplate);
            templ.transform.SetParent(lootPanel);
            templ.transform.localScale = Vector3.one;
            if (loot.myItem.Type != ItemType.badge)
            {
                // Gold and gems show a drop cap: the chapter's maximum drop scaled by a multiplier
                // that depends on how often the level was played, rounded. For example, a maximum
                // of 100 with a multiplier of 0.5 gives a cap of 50 and the note "(100x50%)".
                if (loot.myItem.Type == ItemType.gold || loot.myItem.Type == ItemType.gems)
                {
                    int currentMaxLoot = 1;
                    int boosterLoot = 1;
                    int totalLootAmount = Singleton<PlayFabManager>.Instance.GetLevelPlayedAmount(curLevelPoint.id);
                    float currentMultiplier = GlobalSettings.LevelLootMultiplier(levelData.levelMode, totalLootAmount);
                    if (loot.myItem.Type == ItemType.gold)
                    {
                        lootTemplate_gold = templ.GetComponent<UI_LootTemplate>();
                        boosterLoot = GlobalSettings.MaxDroppableGoldAmount(levelData.levelMode, levelData.chapter);
                    }
                    else {
                        lootTemplate_gem = templ.GetComponent<UI_LootTemplate>();
                        boosterLoot = GlobalSettings.MaxDroppableGemAmount(levelData.levelMode, levelData.chapter);
                    }
                    currentMaxLoot = Mathf.RoundToInt(boosterLoot * currentMultiplier);
                    string multiplierDesc = string.Empty;
                    try
                    {
                        string multiplierStr = string.Empty;
                        if (currentMultiplier < 1)
                        {
                            multiplierStr = string.Format("({0}x{1:0}%)", boosterLoot, currentMultiplier * 100);
                        }
                        multiplierDesc = string.Format(Singleton<TextDatabase>.Instance.uielementData.tooltipItemDropCap,
                            currentMaxLoot, multiplierStr);
                    }
                    catch
                    {
                        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH))
                            Debug.LogError("Failed to show the item max droppable amount in prebattle panel. There is something wrong with the description data.");
                    }
                    string tooltip = string.Format("{0}\n{1}", loot.getDescription(), multiplierDesc);
                    templ.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(loot.myItem.GetIconSprite(), tooltip);
                }
                else {
                    templ.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(loot.myItem.GetIconSprite(), loot.getDescription());
                }
            }
            else {
                // Badges use only their display name as tooltip.
                templ.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(loot.myItem.GetIconSprite(), loot.myItem.DisplayName);
            }
        }
    }

    private void resetLootPanel()
    {
        foreach (Transform child in lootPanel)
        {
            GameObject.Destroy(child.gameObject);
        }
    }



    /// <summary>
    /// Rebuilds the challenge rows and the modifier list for the mode. Adventure also fixes the
    /// level's difficulty to the one chosen. Elite lists an elite row plus one row per valid
    /// challenge. The level's modifiers are reset to level 0 for normal and level 1 otherwise.
    /// Survival replaces the level's modifiers with the manager's challenges.
    /// </summary>
    public void initChallengePanel(LevelDifficulty difficulty)
    {
        resetChallengePanel();

        switch (currentMode)
        {
            case LevelMode.adventure:
                levelData.fixedDifficulty = difficulty;
                if (difficulty == LevelDifficulty.elite )
                {
                    if (levelData.challengeDataList.Count > 0)
                    {
                        GameObject item = Instantiate(ChallengeItemPrefab);
                        item.transform.SetParent(ChallengesPanel.transform, false);
                        item.transform.localScale = Vector3.one;
                        UI_PreAndPostBattleChallengeItem script = item.GetComponent<UI_PreAndPostBattleChallengeItem>();
                        script.SetElite(curLevelPoint.LevelProgressData);
                        for (int i = 0; i < levelData.challengeDataList.Count; i++)
                        {
                            LevelChallengeData data = levelData.challengeDataList[i];
                            var instance = LevelChallenge.GetChallengeInstance(data);
                            if (instance != null)
                            {
                                GameObject challengeItem = Instantiate(ChallengeItemPrefab);
                                challengeItem.transform.SetParent(ChallengesPanel.transform, false);
                                challengeItem.transform.localScale = Vector3.one;
                                UI_PreAndPostBattleChallengeItem challengeItemScript = challengeItem.GetComponent<UI_PreAndPostBattleChallengeItem>();
                                challengeItemScript.SetObjective(instance, curLevelPoint.LevelProgressData);
                            }
                        }
                    }
                }
                tempSurvivalChallenges.Clear();
                int startLevel;
                if (difficulty == LevelDifficulty.normal)
                    startLevel = 0;
                else
                    startLevel = 1;
                for (int i = 0; i < levelData.levelModList.Count; i++)
                {
                    var data = levelData.levelModList[i];
                    data.level = startLevel;
                    data.levelMode = LevelMode.adventure;
                    // Each edited modifier entry is written back into the list at its own index.
                    levelData.levelModList[i] = data;
                    var instance = LevelChallenge.GetChallengeInstance(data);
                    if (instance != null)
                    {
                        tempSurvivalChallenges.Add(instance);
                    }
                }
                break;

            case LevelMode.survival:
                var survivalManager = Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager;
                this.tempSurvivalChallenges.Clear();
                this.curLevelGenerationData.levelModList.Clear();

                // count how many challenges are hard
                int superModAmount = GlobalSettings.SurvivalModeSuperLevelModAmount(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);

                var survivalChallengeDatas = survivalManager.GetChallenges();
                foreach(var tempData in survivalChallengeDatas)
                {
                    LevelChallengeData data = tempData;
                    // The first `superModAmount` survival challenges are set to level 1. For
                    // example, with a count of 2 and four challenges, the first two are at level 1
                    // and the last two keep their own level.
                    if(superModAmount > 0)
                    {
                        data.level = 1;
                        --superModAmount;
                    }
                    data.levelMode = LevelMode.survival;
                    this.curLevelGenerationData.levelModList.Add(data);

                    var instance = LevelChallenge.GetChallengeInstance(data);
                    if (instance != null)
                    {
                        tempSurvivalChallenges.Add(instance);
                    }
                }

                break;
            case LevelMode.weekly:
                break;
        }
    }

    /// <summary>
    /// Only children with a challenge item script are removed; other children of the panel stay.
    /// </summary>
    private void resetChallengePanel()
    {
        foreach (Transform child in ChallengesPanel.transform)
        {
            if (child.GetComponent<UI_PreAndPostBattleChallengeItem>() != null)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Destroys every child of the panel except those named "AdButton", plus every object still in
    /// the list, then empties the list.
    /// </summary>
    public void destroyAndClearList(List<GameObject> theList, GameObject thePanel)
    {
        foreach (Transform child in thePanel.transform)
        {
            if (!child.name.Equals("AdButton"))
                GameObject.Destroy(child.gameObject);
        }
        if (theList != null)
        {
            foreach(GameObject go in theList)
            {
                if (go != null)
                    GameObject.Destroy(go);
            }
            theList.Clear();
        }
        else
            theList = new List<GameObject>();
    }



    /// <summary>
    /// Swaps the hero on the button whose hero ID matches `selectedHeroID`, keeping that button's
    /// powerup. Only the first match changes. The deck is saved, and the runtime hero sequence is
    /// rebuilt from the saved IDs. Solo loot, the rating and the multiplier UI are then refreshed.
    /// </summary>
    public void replaceSelectedWith(Hero newHero)
    {
        foreach (GameObject h in battleDeckList)
        {
            if (h.GetComponent<UI_Ark_HeroButton>().myHero.ID == selectedHeroID)
            {
                PowerupMetaData powerupData = h.GetComponent<UI_Ark_HeroButton>().myHero.powerupData;

                h.GetComponent<UI_Ark_HeroButton>().loadHero(newHero.ID, UI_HeroInformationPanel.infoType.battleDeck);
                h.GetComponent<UI_Ark_HeroButton>().setPowerup(powerupData);
                if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null)
                {
                    SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.heroInventoryWasChanged = true;
                    SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.battledeckWasChanged = true;
                }
                
                break;
            }
        }
        updatePlayerSave();

        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Clear();
        for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs.Length; i++)
        {
            int heroId = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs[i];
            Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(heroId);
            if (hero != null)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Add(hero);
            }
        }
        if (currentDifficulty == LevelDifficulty.solo)
        {
            initLootPanel(LevelDifficulty.solo);
        }
        ShowHeroRating();

        {
            var vmStatus = Singleton<GlobalGameController>.Instance.CurrentPlayer.CanUseVitalityMultiplierAdjuster(currentMode, currentDifficulty, curLevelPoint.id);
            ShowVitalityMultiplierUI(vmStatus);
        }
    }

    /// <summary>
    /// Writes the deck to the save as parallel hero ID and powerup index arrays. Empty slots become
    /// ID 0 and powerup -1. Gradual-unlock mode skips the save, so solo or hero-story picks leave
    /// the saved team unchanged.
    /// </summary>
    public void updatePlayerSave()
    {
        if (useHeroMode != UseHeroMode.canUseUnlockedHeroGradually)
        {
            Hero[] heroArray = createHeroArray();

            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs = new int[heroArray.Length];
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence = new int[heroArray.Length];
            for (int j = 0; j < heroArray.Length; j++) {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs[j] = 0;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[j] = -1;
                if (heroArray[j] != null) {
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs[j] = heroArray[j].ID;
                    // IndexOf returns -1 if the PowerupMetaData is not found, which leads to no powerup
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[j] = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.IndexOf(heroArray[j].powerupData);
                }
            }
        }
    }

    /// <summary>
    /// Returns exactly three slots whatever the deck holds. A button whose hero has a null name
    /// counts as empty, and slots beyond the deck stay null.
    /// </summary>
    public Hero[] createHeroArray()
    {
        Hero[] heroes = new Hero[3];
        for (int i = 0; i < battleDeckList.Count; i++) {
            if (battleDeckList[i].GetComponent<UI_Ark_HeroButton>().myHero.Name != null) {
                heroes[i] = battleDeckList[i].GetComponent<UI_Ark_HeroButton>().myHero;
            }
        }
        return heroes;
    }

    /// <summary>
    /// Turns off the elite decorations unless the adventure level supports and has unlocked elite.
    /// It does the same for solo decorations. The banner sound plays only when at least one of them
    /// is available.
    /// </summary>
    public void setBanners()
    {
        topBannerAudio.muteAudio = true;

        if (curLevelPoint.DynamicLevelData.supportEliteDifficulty && curLevelPoint.LevelProgressData.isUnlockElite && currentMode == LevelMode.adventure)
        {
            topBannerAudio.muteAudio = false;
        }
        else {
            EliteSkull.SetActive(false);
            EliteShortBanner.SetActive(false);
            EliteLongBanner.SetActive(false);
        }

        if (curLevelPoint.LevelProgressData.isUnlockSolo && levelData.supportEliteDifficulty && currentMode == LevelMode.adventure)
        {
            topBannerAudio.muteAudio = false;
        }
        else
        {
            SoloHelmet.SetActive(false);
            SoloShortBanner.SetActive(false);
            SoloLongBanner.SetActive(false);
        }
    }

    /// <summary>
    /// Cycles difficulty on each banner press: normal goes to elite when allowed. Elite goes to
    /// solo when allowed, otherwise back to normal. Solo returns to normal. Passing true rebuilds
    /// the challenge and deck panels too. The help-window flag is cleared first so the deck rebuild
    /// does not reuse that hero.
    /// </summary>
    public void pressBanner()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.didPressHelpWindowItem = false;
        if (currentDifficulty == LevelDifficulty.normal)
        {
            if (curLevelPoint.DynamicLevelData.supportEliteDifficulty && curLevelPoint.LevelProgressData.isUnlockElite && currentMode == LevelMode.adventure)
            {
                setEliteMode(true);
            }
        }
        else if (currentDifficulty == LevelDifficulty.elite)
        {
            // Unlike `init`, `setBanners` and the badge row, this check reads the level's solo
            // support flag rather than its elite flag.
            if (curLevelPoint.LevelProgressData.isUnlockSolo && levelData.supportSoloDifficulty && currentMode == LevelMode.adventure)
            {
                setSoloMode(true);
            }
            else {
                setNormalMode(true);
            }
        }
        else if (currentDifficulty == LevelDifficulty.solo)
        {
            setNormalMode(true);
        }
        ShowFirstKillIcon();
    }

    /// <summary>
    /// Sets elite decorations and background and restores the level's hero mode. It rebuilds loot
    /// and rating, and, when asked, challenges and deck. Elite is the only difficulty that checks
    /// and shows the vitality multiplier.
    /// </summary>
    public void setEliteMode(bool initPanels)
    {
        EliteLongBanner.SetActive(true);
        SoloLongBanner.SetActive(false);

        EliteShortBanner.SetActive(false);
        SoloShortBanner.SetActive(true);

        EliteSkull.SetActive(true);
        SoloHelmet.SetActive(false);
        setBanners();

        soloScrollview.SetActive(false);

        useHeroMode = curLevelPoint.DynamicLevelData.useHeroMode;
        BG.sprite = eliteBG;
        currentDifficulty = LevelDifficulty.elite;
        if (initPanels)
        {
            initChallengePanel(currentDifficulty);
            initBattleDeckPanel(levelData);
        }

        initLootPanel(currentDifficulty);
        ShowRecommendedRating();
        var vmStatus = Singleton<GlobalGameController>.Instance.CurrentPlayer.CanUseVitalityMultiplierAdjuster(currentMode, currentDifficulty, curLevelPoint.id);
        ShowVitalityMultiplierUI(vmStatus);
    }

    /// <summary>
    /// Solo forces gradual-unlock hero mode, so `updatePlayerSave` leaves the saved team alone. It
    /// shows the solo scroll view and resets and hides the multiplier.
    /// </summary>
    public void setSoloMode(bool initPanels)
    {
        EliteLongBanner.SetActive(true);
        SoloLongBanner.SetActive(true);

        EliteShortBanner.SetActive(false);
        SoloShortBanner.SetActive(false);

        EliteSkull.SetActive(false);
        SoloHelmet.SetActive(true);
        setBanners();

        soloScrollview.SetActive(true);

        BG.sprite = soloBG;
        currentDifficulty = LevelDifficulty.solo;
        useHeroMode = UseHeroMode.canUseUnlockedHeroGradually;
        if (initPanels)
        {
            initChallengePanel(currentDifficulty);
            initBattleDeckPanel(levelData);
        }
        initLootPanel(currentDifficulty);
        ShowRecommendedRating();
        HideVitalityMultiplierUI();
    }

    /// <summary>
    /// Normal restores the level's hero mode and resets and hides the multiplier.
    /// </summary>
    public void setNormalMode(bool initPanels)
    {
        EliteLongBanner.SetActive(false);
        SoloLongBanner.SetActive(false);

        EliteShortBanner.SetActive(true);
        SoloShortBanner.SetActive(true);

        EliteSkull.SetActive(false);
        SoloHelmet.SetActive(false);
        setBanners();

        soloScrollview.SetActive(false);

        useHeroMode = curLevelPoint.DynamicLevelData.useHeroMode;
        BG.sprite = normalBG;
        currentDifficulty = LevelDifficulty.normal;
        if (initPanels)
        {
            initChallengePanel(currentDifficulty);
            initBattleDeckPanel(levelData);
        }
        initLootPanel(currentDifficulty);
        ShowRecommendedRating();
        HideVitalityMultiplierUI();
    }

    /// <summary>
    /// Opens the help window for the survival or weekly ticket item, found by item type. Adventure
    /// levels do nothing.
    /// </summary>
    public void OnTicketHelpButtonClicked()
    {
        if (levelData.levelMode == LevelMode.survival)
        {
            var item = Singleton<ItemPool>.Instance.items.Find(itm => itm.Type== ItemType.survivalTicket);
            if (item != null)
            {
                SingleInstance<UI_CanvasOverlay>.Instance.helpWindowPanel.Init(item);
            }
        }
        else if (levelData.levelMode == LevelMode.weekly)
        {
            var item = Singleton<ItemPool>.Instance.items.Find(itm => itm.Type == ItemType.weeklyTicket);
            if (item != null)
            {
                SingleInstance<UI_CanvasOverlay>.Instance.helpWindowPanel.Init(item);
            }
        }
    }

    public void OnChallengeInfoButtonClicked()
    {
        ChallengeInfoPanel.initPanel(tempSurvivalChallenges, levelData.levelModAmount);
        ChallengeInfoPanel.showPanel();
    }

    /// <summary>
    /// Tier 1 is never locked, and a tier opens once the tier below it is the highest reached. For
    /// example, with highest tier 2, tier 3 is open and tier 4 is locked.
    /// </summary>
    private bool IsSurvivalTierLocked(int tier)
    {
        if (tier == 1)
            return false;
        return tier > Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.HighestSurvivalModeTier + 1;
    }
    /// <summary>
    /// Applies a newly picked survival tier, provided the tier is unlocked and survival is still
    /// available. It stores the tier as current and last played, and updates the bonus text and the
    /// level's attribute and modifier counts. It re-levels the modifiers and refreshes ratings,
    /// fight button and super dust tooltips, then moves the bonus text next to the loot.
    /// </summary>
    public void OnSurvivalModeTierChanged(int tier)
    {
        if (IsSurvivalTierLocked(tier))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH))
                Debug.LogErrorFormat("Failed to update the survival mode tier to {0}. The tier is still locked.", tier);
            return;
        }
        if (!survivalModeAvailable) return;

        int delay;
        var availabilityCode = Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.CheckAvailablity(out delay);
        if (availabilityCode != SurvivalLevelManager.Availablity_Code.available)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH))
                Debug.LogErrorFormat("Failed player current survival mode, code: {0}", availabilityCode);
            return;
        }

        Singleton<GlobalGameController>.Instance.currentSurvivalModeTier = tier;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastSurvivalModeTier = tier;

        if (tier > 1)
        {
            // Tier 1 shows no bonus. Higher tiers show the reward multiplier as a percentage, for
            // example 0.25 becomes "+25%".
            survivalRewardMultiplier.text = string.Format("+{0:0}%", GlobalSettings.SurvivalModeRewardMultiplier(tier) * 100);
        }
        else {
            survivalRewardMultiplier.text = string.Empty;
        }

        // Update level data
        curLevelGenerationData.extraZombieAttributeMultiplier = GlobalSettings.SurvivalModeZombieExtraAttributeMultiplier(tier);
        var levelModAmount = levelData.levelModAmount = GlobalSettings.SurvivalModeLevelModAmount(tier);
        var superLevelModAmount = levelData.superLevelModAmount = GlobalSettings.SurvivalModeSuperLevelModAmount(tier);

        // Update challenge
        for (int i = 0; i < curLevelGenerationData.levelModList.Count; i++)
        {
            // The first entries take the hard count (level 1) and the next ones the normal count
            // (level 0); later entries are untouched. For example, with 1 hard, 2 normal and 4
            // entries: entry 0 gets level 1, entries 1–2 get level 0 and entry 3 is unchanged.
            if (superLevelModAmount > 0)
            {
                var challenge = curLevelGenerationData.levelModList[i];
                if (challenge.level != 1)
                {
                    var challengeToEdit = curLevelGenerationData.levelModList[i];
                    challengeToEdit.level = 1;
                    curLevelGenerationData.levelModList[i] = challengeToEdit;
                }

                if (i < tempSurvivalChallenges.Count)
                {
                    tempSurvivalChallenges[i].level = 1;
                }
                --superLevelModAmount;
            }
            else if (levelModAmount > 0)
            {
                if (curLevelGenerationData.levelModList[i].level != 0)
                {
                    var challenge = curLevelGenerationData.levelModList[i];
                    challenge.level = 0;
                    curLevelGenerationData.levelModList[i] = challenge;
                }

                if (i < tempSurvivalChallenges.Count)
                {
                    tempSurvivalChallenges[i].level = 0;
                }
                --levelModAmount;
            }
        }

        // Update UI
        ShowRecommendedRating();
        ShowHeroRating();
        setFightButtonInteractable(true);

        // Update lootItem description
        foreach(Transform t in lootPanel)
        {
            // Only loot entries flagged both random and random super dust get the new tier's rate
            // text.
            var lootItem = t.GetComponent<UI_LootTemplate>();
            if(lootItem != null && lootItem.IsRandomItem && lootItem.IsRandomSuperDustItem)
            {
                string rateDescription = SuperdustLogic.GetRateDescription(LevelMode.survival, currentDifficulty, tier);
                lootItem.setToolTipText(rateDescription);
            }
        }

        StartCoroutine(AdjustSurvivalModeLootRewardTextPosition());
    }

    /// <summary>
    /// Greyscale 0 shows the button's images in colour when it can be pressed. Greyscale 1 greys
    /// them out when it cannot.
    /// </summary>
    public void setFightButtonInteractable(bool _value)
    {
        fightButton.interactable = _value;

        // Set fightButton greyscale when it is not interactable
		if(_value)
		{
			foreach (var v in fightButtonGreyscaleList)
			{
				v.SetGreyScale(0);
			}
		}
		else
		{
			foreach (var v in fightButtonGreyscaleList)
			{
				v.SetGreyScale(1);
			}
		}
    }

    /// <summary>
    /// Waits one frame so the loot row's children have been laid out before the survival bonus text
    /// is moved. It is then placed 50 units right of the last loot entry, or at the panel itself
    /// when the row is empty.
    /// </summary>
    private IEnumerator AdjustSurvivalModeLootRewardTextPosition()
    {
        yield return null;

        var lootMulRectTransform = survivalRewardMultiplier.rectTransform;
        var src = lootPanel.transform.position;
        if (lootPanel.childCount > 0)
        {
            var lastChildRectTransform = lootPanel.GetChild(lootPanel.childCount - 1).GetComponent<RectTransform>();
            src = lastChildRectTransform.position;
            src.x += 50f;
        }
        lootMulRectTransform.position = src;
    }

    // For multiple vitality
    public void AddVitalityMultiplier()
    {
        // Wired in `Awake` to the right arrow. It raises the multiplier by one when the player's
        // maximum allows.
        AdjustVitalityMultiplier(1);
    }

    // For multiple vitality
    public void ReduceVitalityMultiplier()
    {
        // Wired in `Awake` to the left arrow. It lowers the multiplier by one, never below 1.
        AdjustVitalityMultiplier(-1);
    }

    // For multiple vitality
    public void ResetVitalityMultiplier()
    {
        // Resets both the level's multiplier and the shared pre-battle item multiplier to 1,
        // except after entering battle, where the chosen multiplier must survive the panel
        // closing.
        if (enteredBattle) return;
        curLevelGenerationData.VitalityMultiplier = PrebattleItem.vitalityMultiplier = 1;
    }

    /// <summary>
    /// Shows or hides the multiplier control for a status. Not-elite, unknown and not-adventure
    /// statuses, or a battle already entered, change nothing. Available, not-VIP and missing-stars
    /// statuses show the panel; any other status hides it. When shown, the multiplier is clamped to
    /// the player's maximum and the cost and tag are refreshed. Loot tooltips are rewritten, item
    /// selections dropped and arrows enabled by status.
    /// </summary>
    private void ShowVitalityMultiplierUI(VitalityMultiplierStatus status)
    {
        if (enteredBattle ||
            status == VitalityMultiplierStatus.notEliteDifficulty
            || status == VitalityMultiplierStatus.unknown
            || status == VitalityMultiplierStatus.notAdventureMode)
            return;

        if (status == VitalityMultiplierStatus.available || status == VitalityMultiplierStatus.notVIP || 
            status == VitalityMultiplierStatus.notCollectAllStarsAndWings)
        {
            if (vitalityMultiplierPanel.activeSelf == false)
                vitalityMultiplierPanel.SetActive(true);
            bool allowReduce = true;
            bool allowIncrease = true;
            var leftRightToolTip = vitalityMultiplier_button_left.GetComponent<UI_TooltipHandler>();
            var rightToolTip = vitalityMultiplier_button_right.GetComponent<UI_TooltipHandler>();
            var player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
            int maxVM = player.MaxVitalityMultiplier(curLevelGenerationData.vitalityCost);

            // Clamps to 1..max for this level's vitality cost. For example, a stored 5 with a
            // maximum of 3 becomes 3. The result is copied into the shared pre-battle item
            // multiplier.
            curLevelGenerationData.VitalityMultiplier = Mathf.Clamp(curLevelGenerationData.VitalityMultiplier, 1, maxVM);
            var currentVM = PrebattleItem.vitalityMultiplier = curLevelGenerationData.VitalityMultiplier;
            if (status == VitalityMultiplierStatus.notVIP)
            {
                allowReduce = false;
                allowIncrease = false;
                leftRightToolTip.tooltipText = rightToolTip.tooltipText = Singleton<TextDatabase>.Instance.uielementData.vitalityMultiplierStatus_notVIP;
            }
            else if (status == VitalityMultiplierStatus.notCollectAllStarsAndWings)
            {
                allowReduce = false;
                allowIncrease = false;
                leftRightToolTip.tooltipText = rightToolTip.tooltipText = Singleton<TextDatabase>.Instance.uielementData.vitalityMultiplierStatus_notCollectAllStarsAndWings;
            }
            else
            {
                // Only the available status lets the arrows move. At 1 the left arrow stops, and
                // at the maximum the right arrow stops, with a different message when the deck
                // holds a borrowed hero.
                if (currentVM == 1)
                {
                    allowReduce = false;
                    leftRightToolTip.tooltipText = Singleton<TextDatabase>.Instance.uielementData.vitalityMultiplierStatus_reachZero;
                }
                if (currentVM == maxVM)
                {
                    allowIncrease = false;
                    try
                    {
                        var hasBorrowedHero = player.heroSequence.heros.Find(h => h.IsBorrowed) != null;
                        if (hasBorrowedHero)
                        {
                            rightToolTip.tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.vitalityMultiplierStatus_reachLimit_withBorrowedHero, maxVM);
                        }
                        else
                        {
                            rightToolTip.tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.vitalityMultiplierStatus_reachLimit, maxVM);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // The entry cost is re-read because the final vitality cost follows the multiplier.
            entryNumber.text = currentVitalityCost.ToString();

            if (currentVM > 1)
            {
                vitalityMultiplier_tag.SetActive(true);
                try
                {
                    vitalityMultiplier_tag.GetComponent<UI_TooltipHandler>().tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.vitalityMultiplier_d, currentVM);
                }
                catch { }
            }
            else {
                vitalityMultiplier_tag.SetActive(false);
            }

            vitalityMultiplier_text.text = string.Format("x{0}", currentVM);

            UpdateLootItemTooltipWithMultipleVitality();

            foreach (var item in itemDeckList)
            {
                var itemToken = item.GetComponentInChildren<UIPreBattlePurchaseButtons>();
                if (itemToken != null)
                {
                    itemToken.deselectPrebattleItem();
                    itemToken.updatePriceColor();
                }
            }

            // An arrow's tooltip can be pressed only while the arrow itself is disabled, so the
            // reason is reachable by tapping.
            leftRightToolTip.canPress = leftRightToolTip.canTriggerByPress = !allowReduce;
            rightToolTip.canPress = rightToolTip.canTriggerByPress = !allowIncrease;

            vitalityMultiplier_button_left.interactable = allowReduce;
            vitalityMultiplier_button_left.GetComponentInChildren<UIToggleImageGreyScale>().SetGreyScale(allowReduce ? 0 : 1);

            vitalityMultiplier_button_right.interactable = allowIncrease;
            vitalityMultiplier_button_right.GetComponentInChildren<UIToggleImageGreyScale>().SetGreyScale(allowIncrease ? 0 : 1);
        }
        else
        {
            HideVitalityMultiplierUI();
        }
    }

    /// <summary>
    /// Always resets the multiplier to 1 (unless a battle was entered). The item buttons are
    /// refreshed only when the panel was actually visible.
    /// </summary>
    private void HideVitalityMultiplierUI()
    {
        ResetVitalityMultiplier();
        if (vitalityMultiplierPanel.activeSelf)
        {
            vitalityMultiplierPanel.SetActive(false);
            foreach (var item in itemDeckList)
            {
                var itemToken = item.GetComponentInChildren<UIPreBattlePurchaseButtons>();
                if (itemToken != null)
                {
                    itemToken.deselectPrebattleItem();
                    itemToken.updatePriceColor();
                }
            }
        }
    }

    /// <summary>
    /// Applies a step only when the result stays within 1 and the player's maximum for this level's
    /// cost. For example, from 2 with a maximum of 3, +1 gives 3 and succeeds, and a second +1
    /// fails. Success redraws the UI as available.
    /// </summary>
    private bool AdjustVitalityMultiplier(int amountToAdd)
    {
        if (enteredBattle)
            return false;

        bool succeded = false;
        var player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        var newMulti = curLevelGenerationData.VitalityMultiplier + amountToAdd;
        var maxMulti = player.MaxVitalityMultiplier(curLevelGenerationData.vitalityCost);

        if (newMulti >= 1 && maxMulti >= newMulti)
        {
            curLevelGenerationData.VitalityMultiplier = newMulti;
            succeded = true;

            ShowVitalityMultiplierUI(VitalityMultiplierStatus.available);
        }

        return succeded;
    }

    /// <summary>
    /// Rewrites the gold and gem tooltips for the current multiplier, identified by the templates
    /// cached in `initLootPanel`. Each tooltip is the item's description plus the drop cap.
    /// </summary>
    private void UpdateLootItemTooltipWithMultipleVitality()
    {
        foreach (var lootTempl in lootPanel.GetComponentsInChildren<UI_LootTemplate>())
        {
            bool isGoldItem = lootTempl == lootTemplate_gold;
            bool isGemItem = lootTempl == lootTemplate_gem;

            if (isGoldItem || isGemItem)
            {
                int multi = curLevelGenerationData.VitalityMultiplier;
                int currentMaxLoot = 0;
                int boosterLoot = 0;
                string multiplierDesc = string.Empty;
                int totalLootAmount = Singleton<PlayFabManager>.Instance.GetLevelPlayedAmount(curLevelPoint.id);

                if (isGoldItem)
                {
                    boosterLoot = GlobalSettings.MaxDroppableGoldAmount(levelData.levelMode, levelData.chapter);
                }
                else {
                    boosterLoot = GlobalSettings.MaxDroppableGemAmount(levelData.levelMode, levelData.chapter);
                }

                if (multi > 1)
                {
                    // With a multiplier above 1, each extra play is counted as a further play of
                    // the level. For example, a multiplier of 3 after 10 plays sums the rounded
                    // caps for play counts 10, 11 and 12.
                    for (; multi > 0; --multi)
                    {
                        float currentMultiplier = GlobalSettings.LevelLootMultiplier(levelData.levelMode, totalLootAmount);

                        currentMaxLoot += Mathf.RoundToInt(boosterLoot * currentMultiplier);
                        totalLootAmount += 1;
                    }
                    multiplierDesc = string.Format(Singleton<TextDatabase>.Instance.uielementData.tooltipItemDropCap_multiVitality, curLevelGenerationData.VitalityMultiplier);
                }
                else {
                    // With a multiplier of 1, the cap matches the single-play value
                    // `initLootPanel` shows, including the "(max x percent)" note when the
                    // multiplier is below 1.
                    float currentMultiplier = GlobalSettings.LevelLootMultiplier(levelData.levelMode, totalLootAmount);

                    currentMaxLoot = Mathf.RoundToInt(boosterLoot * currentMultiplier);
                    try
                    {
                        if (currentMultiplier < 1)
                        {
                            multiplierDesc = string.Format("({0}x{1:0}%)", boosterLoot, currentMultiplier * 100);
                        }
                    }
                    catch
                    {
                        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH))
                            Debug.LogError("Failed to show the item max droppable amount in prebattle panel. There is something wrong with the description data.");
                    }
                }


                string description = string.Empty;
                try
                {
                    if (isGoldItem)
                    {
                        // Descriptions come from the "Gold" and "Gem" items. A failed lookup
                        // leaves the description empty and the cap line still shows.
                        description = Singleton<ItemPool>.Instance.ItemIdToItem("Gold").GetDescription;
                    }
                    else if (isGemItem)
                    {
                        description = Singleton<ItemPool>.Instance.ItemIdToItem("Gem").GetDescription;
                    }
                }
                catch { }

                multiplierDesc = string.Format(Singleton<TextDatabase>.Instance.uielementData.tooltipItemDropCap, currentMaxLoot, multiplierDesc);
                string tooltip = string.Format("{0}\n{1}", description, multiplierDesc);
                lootTempl.setToolTipText(tooltip);
            }
        }
    }
}
