/*
 * Runs the game's whole lifetime from one controller. Initialize runs once. It loads the player,
 * picks a PlayFab title ID, logs in, reads JSON data from Resources into m_Configuration and
 * starts the shared pools, then routes to whichever scene is active. GoToScene, EnterMap,
 * EnterBattle and EnterMenu load scenes asynchronously and then run a matching After coroutine,
 * which sets currentScene, fires OnLoadSceneFinished and changes which sprite lists GetIcon
 * searches. The static status can only move away from initializing, and it gates session checks in
 * the focus handler. After SignOut, the focus, pause and quit handlers stop saving, and
 * Reinitialize rebuilds the player and login.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using Firebase;
using PlayFab;

public class GlobalGameController : Singleton<GlobalGameController>
{
	// Game level relative related
	public static DateTime startDateTime = new DateTime(1970, 1, 1);
	/// <summary>
	/// Set at the end of Initialize to the name of the scene that was active at startup, before any
	/// scene change.
	/// </summary>
	public static string firstScene = GlobalGameController.menuScene;
	/// <summary>
	/// Updated by GoToScene before the load starts and again by each After coroutine once a load
	/// ends. The pause and quit handlers compare it with mapScene to decide between a full save and
	/// a meta-only save.
	/// </summary>
	public static string currentScene = GlobalGameController.menuScene;
	/// <summary>
	/// Starts as initializing. SetGameStatus refuses to set it back, so once the first map load or
	/// battle entry moves it on, it never returns to initializing.
	/// </summary>
	private static GlobalGameStatus status = GlobalGameStatus.initializing;

    public bool enableAds = true;
    public bool testRequestReview = true;

    /// <summary>
    /// When true, the next AfterLoadedSettingMenu sends the player straight on to the map instead
    /// of fading in the menu. Reinitialize sets it back to true.
    /// </summary>
    private bool firstTimeEnterSettingScene = true;

    // Scene names
    public const string mapScene = "MapCore";
	public const string mapLevelScene = "Map_Universal";
	public const string menuScene = "SettingMenu";
	public const string battleScene = "BattleScene";

	public GlobalGameInitData m_initData;


	// Game play relative
	public bool offlineMode = false;
	public bool simulateAssetBundleMode = false;
	public bool testAllTutorials = false;
	public bool useLocalPlayerSave = false;
	public bool compressSave;
	public bool forcingQuit = false;
	public bool isFirebaseReady = false;
	
	public SpriteReferenceList spriteList_Shared;
	public SpriteReferenceList spriteList_Map;
	public SpriteReferenceList spriteList_Battle;
    public int promotion_playerVisitStoreButNotBuyAmount;

    public static bool initialized = false;
	public bool HasInternetAccess => hasInternetAccess;

    public bool useOverrideHeroSequence { get; set; }
    public int[] overrideHeroSequence { get; set; }
	public bool freeRevive { get; set; }
    /// <summary>
    /// Holds the earliest realtimeSinceStartup at which the focus handler may verify the session
    /// again. Starting at -99 lets the first check pass at once.
    /// </summary>
    private float lastAutoVerifySessionTime = -99;
    public bool displayedHealthGameWarning { get; set; }
	public bool loadedMapOrBattleOnce {get; set;}

    // Game time record
    public int startGameTime { get; set; }
	/// <summary>
	/// Whole seconds since startGameTime. For example, Time.time 125.7 with startGameTime 20 gives
	/// FloorToInt(105.7) = 105.
	/// </summary>
	public int TotalGameTime => Mathf.FloorToInt(Time.time - startGameTime);
    /// <summary>
    /// Time of the last virtual currency refresh on focus. Starting at -99 lets the first refresh
    /// pass at once.
    /// </summary>
    private float lastRefershServerTime = -99;
	/// <summary>
	/// Returns false until global settings are loaded. After that, it is true when
	/// Application.version is matched by censorshipBundleVersion.Contains.
	/// </summary>
	public bool IsCurrentVersionUnderCensorship
	{
		get
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW))
			{
				Debug.LogFormat("Check if current version <{0}> is under censorship.", Application.version);
			}
			return CurrentGlobalSetting != null && CurrentGlobalSetting.censorshipBundleVersion != null && CurrentGlobalSetting.censorshipBundleVersion.Contains(Application.version);
		}
	}

	public static event Action OnInitialized;

	public static Device m_device = Device.Editor;
	public static bool isLargePhone = false;
	public static GraphicQuality graphicQuality = GraphicQuality.high;

	/// <summary>
	/// DetectDevice sets this to faux on Android. On the first battle, AfterLoadedBattleScene may
	/// replace it through MyShadowQuality.
	/// </summary>
	private static ShadowQuality shadowQuality = ShadowQuality.real;

	// General data
	private Player player;
	private GlobalSettings globalSetting;

	// Loaded from Resources
	private Player playerPrefab;
	private LevelMetaInfoList levelMetaInfoList;

	/// <summary>
	/// Only declared here; no method in this class reads or writes it.
	/// </summary>
	private bool confirmLoadedLevel;
	private bool hasInternetAccess; // Not accurate due to iOS "Allow Cellular Data is off" bug

    private WeeklyLevelManager weeklyLevelManager;
    private SurvivalLevelManager survivalLevelManager;
    private HonorBadgeManager honorBadgeManager;
    private BundleManager bundleManager;

    public int currentSurvivalModeTier = 1;

    public MultipleLanguageFonts multiLanguageFonts;

    // Level related
    public LevelPointProgressData currentLevelPointData;
    public List<int> pendingUnlockList;
    public Player CurrentPlayer => player;
	public LevelMetaInfoList LevelMetaInfo => levelMetaInfoList;
    public WeeklyLevelManager CurrentWeeklyLevelManager => weeklyLevelManager;
    public SurvivalLevelManager CurrentSurvivalLevelManager => survivalLevelManager;
    public HonorBadgeManager CurrentHonorBadgeManager => honorBadgeManager;
    public BundleManager CurrentBundleManager => bundleManager;

    /// <summary>
    /// Protected so that code outside the class, other than subclasses, cannot create instances
    /// with new.
    /// </summary>
    protected GlobalGameController()
    {
    }

    /// <summary>
    /// The setter also copies the value into the player's meta info when a player exists, so the
    /// choice is saved with the meta info.
    /// </summary>
    public static ShadowQuality MyShadowQuality
	{
		get => shadowQuality;
		set
		{
			shadowQuality = value;
			if (Singleton<GlobalGameController>.Instance.player != null)
				Singleton<GlobalGameController>.Instance.player.metaInfo.shadowQuality = shadowQuality;
		}
	}

	public DynamicLevelGenerationData m_DynamicLevelGenerationData
	{
		get => dynamicLevelGenerationData;
		set => dynamicLevelGenerationData = value;
	}

	public GlobalSettings CurrentGlobalSetting => globalSetting;

	private DynamicLevelGenerationData dynamicLevelGenerationData;
	/// <summary>
	/// A copy of the level data passed to Initialize. LoadMapCoroutine uses it to replay level 1
	/// when the player has not finished it yet.
	/// </summary>
	private DynamicLevelGenerationData initDynamicLevelData;

	/// <summary>
	/// Once set, OnApplicationFocus, OnApplicationPause and OnApplicationQuit return at their first
	/// check. No method in this class clears it.
	/// </summary>
	private bool forceQuit;

	public bool ForceQuit => forceQuit;

	public void SetForceQuit()
	{
		forceQuit = true;
	}

	public static event Action<string> OnLoadSceneStart;
	public static event Action<string> OnLoadSceneFinished;

	/// <summary>
	/// On gaining focus, it may verify the PlayFab session, refresh virtual currency and cancel
	/// notifications. On losing focus, it schedules Android notifications and may drop a pending
	/// session request.
	/// </summary>
	private void OnApplicationFocus(bool hasFocus)
    {
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM))
        {
            Debug.Log("On Application Focus: " + hasFocus);
        }
		
		if(forceQuit)
			return;

		if (hasFocus)
		{
            // Verification waits until status has left initializing. The deadline is pushed 3
            // seconds ahead, so repeated focus events within 3 seconds run it only once.
            if (initialized && !offlineMode && GetGameStatus != GlobalGameStatus.initializing && Time.realtimeSinceStartup > lastAutoVerifySessionTime)
            {
                lastAutoVerifySessionTime = Time.realtimeSinceStartup + 3f;

                // A full verification is requested only on the map, when the session is not yet
                // verified or the player has used more than one device. In other statuses, a light
                // verification is requested.
                bool fullVerification = false;
                if (GetGameStatus == GlobalGameStatus.map)
                {
                    if (!Singleton<PlayFabManager>.Instance.isSessionVerified)
                    {
                        fullVerification = true;
                    } else
                    {
                        if (player.HasUsedMultipleDevices())
                        {
                            fullVerification = true;
                        }
                    }
                }

                // In the editor, verification runs only when the init data's checkSessionOnFocus
                // is set. On devices it always runs once the checks above pass.
                if (Application.isEditor)
                {
                    if (m_initData.checkSessionOnFocus)
                    {
						Singleton<PlayFabManager>.Instance.VerifySession(fullVerification);
                    }
                } else
                {
					Singleton<PlayFabManager>.Instance.VerifySession(fullVerification);
				}

            }

			// Refresh virtual currency value
            if (initialized && currentScene == mapScene && !offlineMode && (Time.realtimeSinceStartup - lastRefershServerTime) > 3f)
			{
				// Throttled to one refresh per 3 seconds, and only while on the map scene and
				// online.
				lastRefershServerTime = Time.realtimeSinceStartup;
                if (Singleton<PlayFabManager>.Instance != null)
                    Singleton<PlayFabManager>.Instance.getVirtualCurrency();
			}

			if (initialized)
			{
                Singleton<PlayFabManager>.Instance.CancelAllNotification();
			}
		}
		else
		{
			if (initialized)
            {
				// The inactivity notification is scheduled with a three-day span.
				Singleton<PlayFabManager>.Instance.SendAndroidPushNotification_Inactivity(new TimeSpan(3, 0, 0, 0));
				
				Singleton<PlayFabManager>.Instance.SendAndroidPushNotification_MaxEnergy();

                if (GetGameStatus != GlobalGameStatus.initializing)
                {
					// When a pending session request is dropped, the deadline is reset to now, so
					// the next focus gain can verify again without waiting out the 3 seconds.
					bool nullified = Singleton<PlayFabManager>.Instance.NullifyCurrentSessionRequest();
                    if (nullified)
                    {
                        lastAutoVerifySessionTime = Time.realtimeSinceStartup;
                    }
                }
			}
		}
	}

	/// <summary>
	/// Unity calls this with true when the app goes to the background. Saving happens only then,
	/// but the PlayFab backup at the end runs on both pause and resume.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM))
		{
			Debug.Log("On Application Paused: " + pauseStatus);
		}

		if(forceQuit)
			return;

		if (!initialized)
			return;

		// Sent before the forcingQuit check, so the quit analytics event still goes out when
		// saving is skipped.
		AnalyticsManager.applicationQuitEvent();

		if (forcingQuit)
			return;

		if (pauseStatus)
		{
			// A full save needs a loaded save, the map scene and a verified session. In every
			// other case only the meta info is written, so level progress is not saved mid-battle.
			if (player.currentSave != null && currentScene.Equals(mapScene) && Singleton<PlayFabManager>.Instance.isSessionVerified)
				player.SaveData();
			else
			{
				if (player.metaInfo != null)
					PlayerSaveIO.Save(player.metaInfo);
			}
		}

		Singleton<PlayFabManager>.Instance.BackupPlayerData();
	}

	/// <summary>
	/// Adds this session's play time to the meta info first. If the controller is initialized and
	/// forcingQuit is false, it then backs up, schedules notifications and saves, using the same
	/// full or meta-only choice as the pause handler.
	/// </summary>
	private void OnApplicationQuit()
	{
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
		{
			Debug.Log("On Application Quit");
		}

		if(forceQuit)
			return;

		// Record time investment before metaInfo being saved.
		player.metaInfo.timeInvestment += TotalGameTime;

        // Everything from here needs Initialize to have finished; before that only the time
        // investment above is updated.
        if (!initialized)
			return;

		AnalyticsManager.applicationQuitEvent();

		if (forcingQuit)
			return;

		Singleton<PlayFabManager>.Instance.BackupPlayerData();

		Singleton<PlayFabManager>.Instance.SendAndroidPushNotification_Inactivity(new TimeSpan(3, 0, 0, 0));
		Singleton<PlayFabManager>.Instance.SendAndroidPushNotification_MaxEnergy();

		if(player != null)
		{
			if (currentScene.Equals(mapScene) && player.currentSave != null && Singleton<PlayFabManager>.Instance.isSessionVerified)
			{
				// The play time record goes into the save only on the full-save path, next to
				// SaveData.
				player.currentSave.AddPlayTimeRecord(TotalGameTime);
				player.SaveData();
			}
			else
			{
				if (player.metaInfo != null)
					PlayerSaveIO.Save(player.metaInfo);
			}
		}
	}

	/// <summary>
	/// Starts the asynchronous load of the SHARED sprite list. GetIcon searches that list first,
	/// and it is never unloaded.
	/// </summary>
	private void Awake()
	{
		currentScene = menuScene;

		// Load the static game modules
		StartCoroutine(LoadSpriteReferenceList("SHARED", (list) =>
		{
			spriteList_Shared = list;
			spriteList_Shared.OnLoad();
		}));
	}

    /// <summary>
    /// Deletes the local meta info and save and destroys the player object. It resets the play
    /// clock and the highest survival tier, and signs out of PlayFab when online. Finally it
    /// freezes the game and asks the user to restart.
    /// </summary>
    public void SignOut()
    {
        if (initialized)
        {
            Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
        }

        PlayerSaveIO.DeleteMetaInfo();
        PlayerSaveIO.DeleteSave();
        Destroy(player.gameObject);

        player = null;

        startGameTime = (int)Time.time;

		survivalLevelManager.ResetHighestSurvivalTier();

        // Will also trigger skip tutorial event.
        if (!offlineMode)
        {
            Singleton<PlayFabManager>.Instance.SignOut();
        }
		
        // With timeScale 0 the game stops advancing. The restart message is shown and SetForceQuit
        // silences the lifecycle handlers, so the deleted data is not saved again on pause or
        // quit.
        Time.timeScale = 0f;
		Singleton<UIGlobalCanvas>.Instance.sessionLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.restartGame, false, false, false, true, null, "confirm");
		SetForceQuit();
    }

    /// <summary>
    /// Unity maps the Android back button to KeyCode.Escape, so this handles both back and Escape.
    /// </summary>
    private void Update()
	{
        // Quitting is blocked during the map tutorial and whenever a BattleController exists.
        // Otherwise, an open panel is popped first, and the quit confirmation appears only when no
        // panel is open.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            bool canQuitGame = true;
            if (SingleInstance<MapManager>.Instance != null)
            {
                if (SingleInstance<MapManager>.Instance.inMapTutorial)
                {
                    canQuitGame = false;
                }
            }
            if(SingleInstance<BattleController>.Instance != null)
            {
                canQuitGame = false;
            }

            if (canQuitGame)
            {

                if (SingleInstance<UI_PanelController>.Instance != null)
                {
                    if (!SingleInstance<UI_PanelController>.Instance.hasItems)
					{
						Singleton<UIGlobalCanvas>.Instance.ShowLog<GlobalGameController>(Singleton<TextDatabase>.Instance.uielementData.quitGameConfirmation, this,
							false, true, false, false, true,
							() =>
							{
								Application.Quit();
							},
							Singleton<TextDatabase>.Instance.uielementData.confirm, null);
					}
                    else
						SingleInstance<UI_PanelController>.Instance.popPanel();
                } else
                {
					Singleton<UIGlobalCanvas>.Instance.ShowLog<GlobalGameController>(Singleton<TextDatabase>.Instance.uielementData.quitGameConfirmation, this,
							false, true, false, false, true,
							() =>
							{
								Application.Quit();
							},
							Singleton<TextDatabase>.Instance.uielementData.confirm, null);
                }
            }
        }
    }

	public static GlobalGameStatus GetGameStatus => status;

	/// <summary>
	/// Any request to set initializing is refused, with an error log when that log level is
	/// enabled, and status keeps its value.
	/// </summary>
	private static void SetGameStatus(GlobalGameStatus _status)
	{
		if (_status == GlobalGameStatus.initializing)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGHEST))
			{
				Debug.LogError("[System] We should never set status back to initializing.");
			}
			return;
		}

		status = _status;
	}

	/// <summary>
	/// The order matters. LoadPlayer must run before anything reads player.metaInfo, and
	/// LoadDataFile must fill m_Configuration before the offline settings parse and
	/// LevelMetaInfoList read it. If player.Init fails, the coroutine stops with initialized still
	/// false and OnInitialized not raised. Several Init coroutines below are started without
	/// waiting, so they may finish after initialized becomes true.
	/// </summary>
	public IEnumerator Initialize(DynamicLevelGenerationData _dynamicLevelGenerationData, GlobalGameInitData initData)
	{
		// iOS or Android
		assetBundlePath = Application.streamingAssetsPath + "/AssetBundles/iOS";
		// The init data is copied into public flags here; LoginCoroutine later forces two of them
		// to true in offline mode.
		m_initData = initData;
		m_Configuration = new ConfigurationDataRaw();

		dynamicLevelGenerationData = _dynamicLevelGenerationData;
		initDynamicLevelData = dynamicLevelGenerationData;

		simulateAssetBundleMode = initData.simulateAssetBundleMode;

		useOverrideHeroSequence = initData.useOverrideHeroSequence;
		overrideHeroSequence = initData.overrideHeroSequence;

		freeRevive = initData.alwaysFreeRevive;

		testAllTutorials = initData.testAllTutorial;
		useLocalPlayerSave = initData.useLocalPlayerSave;

		offlineMode = initData.offlineMode;
		compressSave = initData.compressSave;
        enableAds = initData.enableAds;

        // DetectDevice sets the default quality. SetGraphicQualityInMetaInfo then either keeps
        // that default or replaces it with the player's saved values.
        DetectDevice();
		InitAudio();
		InitGlobalCanvas();
		HeroXpRequirement.Initialize();
		Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn();

		var param = new LoadingPage.LoadingParam()
		{
			showHint = false,
		};
		Singleton<UIGlobalCanvas>.Instance.loadingPage.StartLoading(param);
		Singleton<SensitiveWordPool>.Instance.Initialize();

		yield return null;

		LoadPlayer();

		yield return null;

        // The dependency check finishes later, so isFirebaseReady may still be false while the
        // rest of Initialize runs; nothing here waits for it.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            DependencyStatus dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                isFirebaseReady = true;
            }
            else
            {
                Debug.LogError(string.Format(
                  "Could not resolve all Firebase dependencies: {0}",
                  dependencyStatus));
            }
        });

        // The player has play before and has already performed a login.
        string titleV = player.metaInfo.savedTitle;
		// When the app version matches the saved one, the saved title ID is reused with no
		// request. An empty saved title falls back to the default ID constant.
		if (Application.version.Equals(player.metaInfo.savedAppVersion))
		{
			if (string.IsNullOrEmpty(titleV))
			{
				// Old player
				PlayFabManager.TitleID = "YOUR_PLAYFAB_TITLE_ID";

				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
				{
					Debug.LogError("UNITY metainfo empty titleid, set to " + PlayFabManager.TitleID);
				}
			}
			else
			{
				PlayFabManager.TitleID = titleV;
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
				{
					Debug.Log("UNITY get titleid from metainfo, set to " + PlayFabManager.TitleID);
				}
			}
		}
		// PlayFab global server.
		else
		{
			// The body is a JSON object holding the app version, sent with PUT.
			string req = "{\"version\":\"" + Application.version + "\"}";
			string url = "https://api.example/Release/gettitleid";
			var www = UnityWebRequest.Put(url, req);
			www.SetRequestHeader("Content-Type", "application/json");
			www.SetRequestHeader("Accept", "text/json");
			// A 5-second timeout. A timeout counts as an error, which falls back to the default
			// title ID.
			www.timeout = 5;
			yield return www.Send();

			if (www.isError)
			{
				Debug.LogError((www.error));
				PlayFabManager.TitleID = "YOUR_PLAYFAB_TITLE_ID";
			}
			else
			{
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
				{
					Debug.Log("Get titleid from server: " + www.downloadHandler.text);
				}

				string titleId = www.downloadHandler.text;
				// Quotes are stripped, so a JSON string response such as "ABC" becomes ABC before
				// it is compared.
				titleId = titleId.Replace("\"", string.Empty);
				// Only one of the three title IDs known to PlayFabManager is accepted. Accepting
				// one also saves it with the current app version, so the next launch of the same
				// version reuses it without this request.
				if (titleId.Equals(PlayFabManager.landetraGlobalTitleID)
					|| titleId.Equals(PlayFabManager.landetraGlobalStagingTitleID)
					|| titleId.Equals(PlayFabManager.internalTitleID))
				{
					PlayFabManager.TitleID = titleId;
                    player.metaInfo.savedTitle = PlayFabManager.TitleID;
                    player.metaInfo.savedAppVersion = Application.version;
                    PlayerSaveIO.Save(player.metaInfo);
				}
				else
				{
					PlayFabManager.TitleID = "YOUR_PLAYFAB_TITLE_ID";

					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
					{
						Debug.LogError("UNITY titleid response error, set to " + PlayFabManager.TitleID);
					}
				}
			}
		}

		// Globals
        survivalLevelManager = new SurvivalLevelManager();
        // Created before InitPlayfabManager. SignOut and the code after player.Init call into
        // survivalLevelManager.
        honorBadgeManager = new HonorBadgeManager();
        bundleManager = new BundleManager();

        InitPlayfabManager();
		( Singleton<Purchaser>.Instance).GetInstanceID();

		yield return null;

		// Needs the player's meta info, so it must follow LoadPlayer. SetGraphicQuality then
		// applies the result and writes it back.
		SetGraphicQualityInMetaInfo();
		SetGraphicQuality(graphicQuality);

		// Texts are loaded in the player's saved language before login, so the loading and error
		// messages can use them.
		yield return Singleton<TextDatabase>.Instance.StartCoroutine(Singleton<TextDatabase>.Instance.Init(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.language));

		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.1f);

		// Does not continue until PlayFab reports logged in or guest mode, or offlineMode becomes
		// true.
		yield return StartCoroutine(LoginCoroutine());

		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.1f);

		// Assets
		yield return StartCoroutine(LoadDataFile());

		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.1f);

		yield return null;

        // Online, GlobalSettings and WeeklyLevelManager load in parallel coroutines that are not
        // awaited. Offline, global settings are parsed from the "global" entry that LoadDataFile
        // stored, and an empty GlobalSettings is used if parsing returns null.
        if (!offlineMode)
        {
            globalSetting = new GlobalSettings();
            StartCoroutine(globalSetting.Init());

            yield return null;

            weeklyLevelManager = new WeeklyLevelManager();
            StartCoroutine(weeklyLevelManager.Init());

            yield return null;
        } else
        {
            string file = m_Configuration.GetConfigurationFile("global");
            globalSetting = JsonIO.Deserialization<GlobalSettings>(file);
            if (globalSetting == null)
            {
                Debug.LogError("Failed to load global setting. Create a new one");
                globalSetting = new GlobalSettings();
            }

        }

		( Singleton<CommunicationController>.Instance).GetInstanceID();

		// Including this one, the ten AddProgress(0.01f) calls below add 0.1 in total. With the
		// three 0.1 steps above, Initialize adds 0.4 to the loading bar, plus the continuous 0.1
		// that LoginCoroutine adds.
		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		(Singleton<GlobalGameAssetManager>.Instance).GetInstanceID();
		Singleton<GlobalConfiguration>.Instance.Init();
        // Built from m_Configuration, so it relies on the "levelMeta" entry stored by
        // LoadDataFile.
        levelMetaInfoList = new LevelMetaInfoList(m_Configuration);

		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		(Singleton<PinballPool>.Instance).GetInstanceID();
		Singleton<SkillPool>.Instance.Init();

		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		// HeroPool, and ItemPool below, are started but not awaited. AfterLoadedBattleScene waits
		// for ItemPool.initialized before it sets up a battle.
		StartCoroutine(Singleton<HeroPool>.Instance.Init());

        (Singleton<KeywordPool>.Instance).GetInstanceID();


		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		(Singleton<GlobalDayTimeController>.Instance).GetInstanceID();
        (Singleton<QuestPool>.Instance).GetInstanceID();


		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		(Singleton<ActivityPool>.Instance).GetInstanceID();
        Singleton<PowerupPool>.Instance.Init();


		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		(Singleton<ResearchPool>.Instance).GetInstanceID();

        (Singleton<UnityAdManager>.Instance).GetInstanceID();


		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		(Singleton<Statistics>.Instance).GetInstanceID();

		StartCoroutine(Singleton<ItemPool>.Instance.Init());

		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		// Runs after all pools are set up. A failure shows an error message and stops Initialize
		// before survival tiers, level data and scene routing are set.
		bool success = player.Init();


		if (!success)
		{
            Singleton<UIGlobalCanvas>.Instance.ShowLog<GlobalGameController>(Singleton<TextDatabase>.Instance.uielementData.error_initPlayer, this, false, true, false, true, true, null, "confirm", null);
            yield break;
		}

        survivalLevelManager.GetHighestSurvivalTier(null);
        currentSurvivalModeTier = player.currentSave.basicData.lastSurvivalModeTier;

        Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.01f);

		// Awaited because BattleEffectPool, touched on the next line, relies on ZombiePool being
		// initialized.
		yield return StartCoroutine(Singleton<ZombiePool>.Instance.Init());

		// Should be called after ZombiePool has been initialized
		( Singleton<BattleEffectPool>.Instance).GetInstanceID();

		// The current level point's progress entry is fetched, or added as locked if the save has
		// none yet.
		currentLevelPointData =
			player.currentSave.mapData.GetOrAddLevelProgressData(player.currentSave.mapData.currentLevelPointID, LevelStatus.locked);

		// Dialog Manager
		Instantiate(Resources.Load("Prefabs/System/DialogManager") as GameObject);
		 Singleton<DialogManager>.Instance.GetInstanceID();

		 Singleton<DialogEventManager>.Instance.GetInstanceID();

		// The play clock starts here, so loading time is not counted in TotalGameTime.
		startGameTime = (int)Time.time;

		// Set player creation time
		if (player.metaInfo.realTimeCreation == 0)
		{
			// Stored as seconds since 1970-01-01, using local DateTime.Now rather than UTC. It is
			// written only while the value is still 0, so a player's creation time is set once.
			player.metaInfo.realTimeCreation = (DateTime.Now - new DateTime(1970,1,1)).TotalSeconds;
		}

		// After this point the focus, pause and quit handlers do their full work, and listeners on
		// OnInitialized run.
		initialized = true;
		OnInitialized?.Invoke();

		// Routing depends on which scene was open at launch. The menu scene leads on to the map on
		// first entry. A battle scene uses the level data's own day moment and first level 0. Any
		// other scene name gets no follow-up.
		var activeScene = SceneManager.GetActiveScene();
		firstScene = activeScene.name;
		if (activeScene.name.Equals(menuScene))
		{
			StartCoroutine(AfterLoadedSettingMenu());
			
		}
		else if (activeScene.name.Equals(battleScene))
		{
			Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn();
			Singleton<GlobalDayTimeController>.Instance.currentDayMoment = dynamicLevelGenerationData.dayMoment;

			StartCoroutine(AfterLoadedBattleScene(0));
		}
		else if (activeScene.name.Equals(mapScene))
		{
			StartCoroutine(AfterLoadedMapCore());
		}
	}

	// For DeviceID Login and login cancellation.
	public IEnumerator Reinitialize()
	{
		// LoadPlayer creates a new Player only when none exists, which is the case after SignOut
		// destroyed it.
		LoadPlayer();

		yield return null;

		// The current title ID and app version are written to the new meta info, so the next
		// launch takes the same-version path and skips the title ID request.
		player.metaInfo.savedTitle = PlayFabManager.TitleID;
		player.metaInfo.savedAppVersion = Application.version;

		 Singleton<DialogEventManager>.Instance.ReInit();
		 Singleton<QuestPool>.Instance.resetData();

		// Load the game scene
		LoadingPage.LoadingParam param = new LoadingPage.LoadingParam()
		{
			showHint = false,
		};
		Singleton<UIGlobalCanvas>.Instance.loadingPage.StartLoading(param);

		// This first menu load runs AfterLoadedSettingMenu while firstTimeEnterSettingScene is
		// still false, so the menu just fades in.
		yield return StartCoroutine(LoadSettingMenuCoroutine());

		// Texts reload in the background and are not awaited before login continues.
		Singleton<TextDatabase>.Instance.StartCoroutine(Singleton<TextDatabase>.Instance.Init(Singleton<GlobalGameController
		                                                                                                  >.Instance.CurrentPlayer.metaInfo
		                                                                                                  .language));

		// The flags are reset after the menu has loaded. Setting firstTimeEnterSettingScene back
		// to true makes the final AfterLoadedSettingMenu call go on to the map. Clearing
		// loadedMapOrBattleOnce makes the next scene load send the login funnel event again.
		initialized = false;
        firstTimeEnterSettingScene = true;
		loadedMapOrBattleOnce = false;

		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.1f);
		yield return StartCoroutine(LoginCoroutine());

		bool success = player.Init();

		if (!success)
		{
			Singleton<UIGlobalCanvas>.Instance.ShowLog<GlobalGameController>(Singleton<TextDatabase>.Instance.uielementData.error_initPlayer, this, false, true, false, true, true, null, "confirm", null);
            yield break;

        }

        // Unlike Initialize, this does not call GetHighestSurvivalTier again; only the last tier
        // stored in the save is used.
        currentSurvivalModeTier = player.currentSave.basicData.lastSurvivalModeTier;

        currentLevelPointData =
			player.currentSave.mapData.GetOrAddLevelProgressData(player.currentSave.mapData.currentLevelPointID, LevelStatus.locked);

		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddProgress(0.1f);

		startGameTime = (int)Time.time;

		initialized = true;
		OnInitialized?.Invoke();

		StartCoroutine(AfterLoadedSettingMenu());

	}

	/// <summary>
	/// Offline mode also forces simulated asset bundles and local player saves.
	/// </summary>
	public IEnumerator LoginCoroutine()
	{
		Singleton<UIGlobalCanvas>.Instance.loadingPage.AddContinousProgress(0.1f, 30);

		if (offlineMode)
		{
			simulateAssetBundleMode = true;
			useLocalPlayerSave = true;
		}
		else
		{
			Singleton<PlayFabManager>.Instance.AutoLoginWithPlayfab();

			// The wait can end in three ways: PlayFab logs in, it falls back to guest mode, or
			// offlineMode is switched on elsewhere.
			yield return new WaitUntil(() => offlineMode || Singleton<PlayFabManager>.Instance.isLoggedIn || Singleton<PlayFabManager>.Instance.isGuestMode);
		}
	}

	private string configurationBundlePath
	{
		get
		{
			string bundlePath = Application.streamingAssetsPath + "/iOS/AssetBundle/AssetBundle";
			bundlePath = "file://" + bundlePath;
			return bundlePath;
		}
	}

	/// <summary>
	/// Returns the path unchanged.
	/// </summary>
	public string GetDataFilePathOnCurrentDevice(string path)
	{
		return path;
	}

	// For 2D texture only
	private IEnumerator DownloadAndCacheAssetBundleAsync<T>(string url, 
		string subPath, // Directory
		Action<T> delegateAddAsset) where T : UnityEngine.Object 
	{
        // The coroutine does nothing unless simulateAssetBundleMode is on.
        if (simulateAssetBundleMode)
        {
			url = GetDataFilePathOnCurrentDevice(url + "/" + subPath);

			// Wait for the AssetBundle cache maintainer to come up.
			yield return new WaitUntil(() => Caching.ready);
            
			using (UnityWebRequest www = new UnityWebRequest(url))
			{
				// Download and save AssetBundle and data
				var downloadHandler = new DownloadHandlerAssetBundle(url, uint.MaxValue, 0);
				// The handler gets version uint.MaxValue and CRC 0, which Unity treats as no CRC
				// check.
				www.downloadHandler = downloadHandler; 

				// Any download error throws, which ends the coroutine before any asset reaches the
				// delegate.
				yield return www.Send();

				if (www.error != null)
				{
					throw new Exception("WWW download had an error:" + www.error);
				}

				AssetBundle assetBundle = downloadHandler.assetBundle;

				// Assets are always loaded as Sprite and then cast to T with as. Any asset that is
				// not a T reaches the delegate as null.
				AssetBundleRequest textureBundleRequest = assetBundle.LoadAllAssetsAsync<Sprite>();
				yield return textureBundleRequest;

				if (textureBundleRequest.isDone)
				{
					for (int i = 0; i < textureBundleRequest.allAssets.Length; ++i)
					{
						T texture2D_item = (textureBundleRequest.allAssets[i]) as T;
						if (delegateAddAsset != null)
							delegateAddAsset(texture2D_item);
					}
				}
				
				// Unload(false) frees the bundle's data but keeps the sprites already handed out.
				assetBundle.Unload(false);
				assetBundle = null;
			}
        }
	}

	/// <summary>
	/// Loads the prefab at Resources path "Sprites/" + _name. The callback runs only when that
	/// asset is a GameObject, and it receives the prefab's SpriteReferenceList component.
	/// </summary>
	private IEnumerator LoadSpriteReferenceList(string _name, Action<SpriteReferenceList> callback)
	{
		
		var request = Resources.LoadAsync<GameObject>("Sprites/" + _name);
		
		yield return request.isDone;
		
		var spriteListObject = request.asset as GameObject;
		if (spriteListObject != null)
		{
			var file = spriteListObject.GetComponent<SpriteReferenceList>();
			callback(file);
		}
		
		spriteListObject = null;
	}

	/// <summary>
	/// Setting the ref parameter to null clears the caller's field, so GetIcon stops searching that
	/// list. A list that is null or has a null dictionary is left as it is.
	/// </summary>
	private void UnloadSpriteReferenceList(ref SpriteReferenceList list)
	{
		if (list == null || list.dictionary == null)
			return;

		list = null;
	}
	
	/// <summary>
	/// Reads every data file into m_Configuration under short keys such as "hero" and "item". The
	/// loads are spread over several frames with yield return null.
	/// </summary>
	private IEnumerator LoadDataFile()
	{
		// Load data
		LoadAsset("global", GlobalSettings.path);
		LoadAsset("quest", QuestDatabase.path);
		LoadAsset("activity", ActivityDatabase.path);

		yield return null;

		LoadAsset("powerup", PowerupDatabase.path);
		LoadAsset("research", ResearchDatabase.path);
		LoadAsset("hero",  HeroDatabase.path);
		LoadAsset("zombie", ZombieDatabase.path);

		yield return null;

		LoadAsset("lighting", LightingPresetPool.lightingPresetsDataPath);
		LoadAsset("levelMeta", LevelMetaInfoList.path);
		LoadAsset("skill", SkillDatabase.path);
		
		yield return null;

		LoadAsset("levelPool", LevelGenerator.levelPoolPath);
		LoadAsset("prefabs", GlobalGameAssetManager.prefabMetaDataBundlePath);
		
		yield return null;

		LoadAsset("item", ItemDatabase.path);
	}

	/// <summary>
	/// Turns an editor asset path into a Resources path; for example,
	/// Assets/Resources/Data/hero.json becomes Data/hero. The text is stored under name, replacing
	/// an older entry. If nothing is found, any earlier entry is left as it is.
	/// </summary>
	public void LoadAsset(string name, string localPath)
	{
		localPath = localPath.Replace("Assets/Resources/", string.Empty);
		localPath = localPath.Replace(".json", string.Empty);
		localPath = localPath.Replace(".xml", string.Empty);
		
		var jsonTextFile = Resources.Load<TextAsset>(localPath);
		if (jsonTextFile != null)
		{
			if (m_Configuration.files.ContainsKey(name))
				m_Configuration.files[name] = jsonTextFile.text;
			else
				m_Configuration.files.Add(name, jsonTextFile.text);
		}
	}
	
	/// <summary>
	/// Uses the same path rewriting as the instance overload, but returns the text directly, or
	/// null when no TextAsset exists at that path.
	/// </summary>
	public static string LoadAsset(string localPath)
	{
		localPath = localPath.Replace("Assets/Resources/", string.Empty);
		localPath = localPath.Replace(".json", string.Empty);
		localPath = localPath.Replace(".xml", string.Empty);
		
		var asset = Resources.Load<TextAsset>(localPath);
		if (asset == null)
		{
			return null;
		}
		
		return asset.text;
	}

	/// <summary>
	/// Set to the iOS bundle folder under streaming assets at the start of Initialize, on every
	/// platform.
	/// </summary>
	public static string assetBundlePath; // For loading from iOS Asset Bundle

	/// <summary>
	/// Filled by LoadAsset and read by GetConfigurationFile, LevelMetaInfoList and the offline
	/// global settings parse.
	/// </summary>
	public ConfigurationDataRaw m_Configuration;
	/// <summary>
	/// Set just before the battle scene starts loading. AfterLoadedBattleScene subtracts it to time
	/// the first battle load. When the game starts in the battle scene, it is still 0, so the whole
	/// time since launch is counted.
	/// </summary>
	private float startLoadBattleSceneTime;

	/// <summary>
	/// Joins the elapsed real time and a random number from 0 to 9999 with no separator; for
	/// example, 12.5 and 42 give "12.542".
	/// </summary>
	private string GenerateRandomDeviceID()
	{
		string deviceId = string.Format("{0}{1}", Time.realtimeSinceStartup.ToString(),
			UnityEngine.Random.Range(0, 10000));
		return deviceId;
	}

	/// <summary>
	/// All three levels target 60 fps, and only the quality level differs: high uses level 6,
	/// normal level 7, and anything else, such as low, level 8. The choice is also written to the
	/// player's meta info, so a player must already be loaded.
	/// </summary>
	public void SetGraphicQuality(GraphicQuality quality)
	{
		graphicQuality = quality;
		Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.graphicQuality = quality;
		if (graphicQuality == GraphicQuality.high)
		{
			Application.targetFrameRate = (int)FrameRateQuality.high;
			QualitySettings.SetQualityLevel(6);
		}
		else if (graphicQuality == GraphicQuality.normal)
		{
			Application.targetFrameRate = (int)FrameRateQuality.high;

			QualitySettings.SetQualityLevel(7);
		}
		else
		{
			Application.targetFrameRate = (int)FrameRateQuality.high;
			QualitySettings.SetQualityLevel(8);
		}

		// vSyncCount 0 turns off v-sync, which makes Unity use targetFrameRate.
		QualitySettings.vSyncCount = 0;
	}

	/// <summary>
	/// The editors and Android default to high graphics, and Android also uses faux shadows. Other
	/// platforms keep the current static values, and m_device stays Editor unless the platform is
	/// Android.
	/// </summary>
	private void DetectDevice()
	{
		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
			graphicQuality = GraphicQuality.high;
		else if (Application.platform == RuntimePlatform.Android)
		{
			m_device = Device.Android;
			graphicQuality = GraphicQuality.high;
			shadowQuality = ShadowQuality.faux;
        }

        // Height over width. For example, 2436 by 1125 gives about 2.17 and counts as a large
        // phone, while 1920 by 1080 gives about 1.78 and does not.
        float ratio = (float)Screen.height * 1.0f / Screen.width;
        if (ratio > 1.8f)
            isLargePhone = true;

        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
        {
            Debug.Log("Application run on platform: " + Application.platform);
        }

    }

	/// <summary>
	/// Once the player's quality has been set automatically, the saved graphics and shadow values
	/// replace the detected ones. Before that, the detected defaults are written into the meta
	/// info.
	/// </summary>
	private void SetGraphicQualityInMetaInfo()
	{
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.autoAssignedGraphicQuality)
		{
			graphicQuality = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.graphicQuality;
			shadowQuality = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.shadowQuality;
		}
		else
		{
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.graphicQuality = graphicQuality;
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.shadowQuality = shadowQuality;
		}
	}

	/// <summary>
	/// A GlobalCanvas prefab is created only when none exists in the loaded scenes, so a canvas
	/// already placed in the scene is reused.
	/// </summary>
	private void InitGlobalCanvas()
	{
		UIGlobalCanvas gc = FindObjectOfType<UIGlobalCanvas>();
		if (gc == null)
		{
			var globalCanvasResources = Resources.Load("Prefabs/UI/GlobalCanvas") as GameObject;
			Instantiate(globalCanvasResources);
		}

		 Singleton<UIGlobalCanvas>.Instance.GetInstanceID();
	}

	/// <summary>
	/// The title data manager is set up before the PlayFab manager. Each one comes from its
	/// Resources prefab only if none is found in the scene.
	/// </summary>
	private void InitPlayfabManager()
	{
		PlayFabTitleDataManager pt = FindObjectOfType<PlayFabTitleDataManager>();
		if (pt == null)
		{
			var playFabTitleData = Resources.Load("Prefabs/System/PlayFabTitleDataManager") as GameObject;
			Instantiate(playFabTitleData);
		}

		 Singleton<PlayFabTitleDataManager>.Instance.GetInstanceID();

		PlayFabManager pm = FindObjectOfType<PlayFabManager>();
		if (pm == null)
		{
			var playFabManager = Resources.Load("Prefabs/System/PlayFabManager") as GameObject;
			Instantiate(playFabManager);
		}

		 Singleton<PlayFabManager>.Instance.GetInstanceID();
	}

	/// <summary>
	/// The prefab is loaded on every call, but a Player is created only when none exists. It is
	/// created as a child of this object.
	/// </summary>
	private void LoadPlayer()
	{
		// Load player -- it is made to be singleton
		playerPrefab = Resources.Load("Prefabs/General/Player", typeof(Player)) as Player;

        if (player == null)
        {
            player = Instantiate(playerPrefab, transform.position, Quaternion.identity);
			player.transform.SetParent(transform);
		}
	}

	/// <summary>
	/// A new AudioManager is created only when the scene has none.
	/// </summary>
	private void InitAudio()
	{
		if (FindObjectOfType<AudioManager>() == null)
		{
			AudioManager audioManagerPrefab = Resources.Load("Prefabs/System/AudioManager", typeof(AudioManager)) as AudioManager;
			Instantiate(audioManagerPrefab);
			 Singleton<AudioManager>.Instance.GetInstanceID();
		}
	}

	// The setting menu level
	private IEnumerator AfterLoadedSettingMenu()
	{
		// Reports the menu as loaded. The first time, it goes straight on to the map; on later
		// entries, the menu fades in.
		currentScene = menuScene;
		OnLoadSceneFinished?.Invoke(menuScene);

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
		{
			Debug.Log("<color=green>[GLOBAL] </color>Finish loading setting menu scene.");
		}

        if (firstTimeEnterSettingScene)
        {
            firstTimeEnterSettingScene = false;

            GoToScene(mapScene);
        } else
		{
            Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn();
        }

		yield return 0;
	}

	// The battle sheet that players play pachinko.
	private IEnumerator AfterLoadedBattleScene(int _firstLevelID)
	{
		// The login funnel event is sent once per login, on the first map or battle load.
		// Reinitialize resets the flag.
		if (!loadedMapOrBattleOnce)
		{
			loadedMapOrBattleOnce = true;
			AnalyticsManager.sendLoginFunnelEvent(AnalyticsManager.loginFunnelEvent.Login_LoadMapOrBattle);
		}

		currentScene = battleScene;
		OnLoadSceneFinished?.Invoke(battleScene);

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
		{
			Debug.Log("<color=green>[GLOBAL] </color>Finish loading battle scene.");
		}

		// The map sprite list is released on entering battle, so GetIcon then searches only the
		// shared and battle lists.
		UnloadSpriteReferenceList(ref spriteList_Map);

		// Online and not in guest mode, the battle waits until ItemPool has finished and the
		// player has at least one pre-battle purchase. After that, the free pre-battle ad item is
		// cleared.
		if (!offlineMode && !Singleton<PlayFabManager>.Instance.isGuestMode)
		{
			// Validate the ads for the prebattle item
			yield return new WaitUntil(() => Singleton<ItemPool>.Instance.initialized && player.purchaseBeforeBattle.Count > 0);
			Singleton<UnityAdManager>.Instance.freePrebattleItem = string.Empty;
		}

        // BattleController setup is part of the load time measured below.
        yield return StartCoroutine(SingleInstance<BattleController>.Instance.Initalize(dynamicLevelGenerationData, _firstLevelID));

        // Runs only once for each player's meta info. A load time over 20 seconds gives normal
        // graphics with fast shadows, over 10 gives high with fast shadows, and 10 or less gives
        // high with real shadows. For example, 25 seconds gives normal with fast shadows, and 8
        // gives high with real shadows.
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.autoAssignedGraphicQuality)
		{
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.autoAssignedGraphicQuality = true;

			float loadTime = Time.time - startLoadBattleSceneTime;
			if (loadTime > 35)
			{
				SetGraphicQuality(GraphicQuality.normal);
				MyShadowQuality = ShadowQuality.fast;
			}
			else if (loadTime > 20)
			{
				SetGraphicQuality(GraphicQuality.normal);
				MyShadowQuality = ShadowQuality.fast;
			}
			else if (loadTime > 10)
			{
				SetGraphicQuality(GraphicQuality.high);
				MyShadowQuality = ShadowQuality.fast;
                
			}
			else
			{
				SetGraphicQuality(GraphicQuality.high);
				MyShadowQuality = ShadowQuality.real;
			}
		}
	}

	// Multiple Levels embedded in a single map.
	private IEnumerator AfterLoadedMapCore()
	{
		if (!loadedMapOrBattleOnce)
		{
			loadedMapOrBattleOnce = true;
			AnalyticsManager.sendLoginFunnelEvent(AnalyticsManager.loginFunnelEvent.Login_LoadMapOrBattle);

			// A player signed in by device ID who has reached at least level point 3 is reminded
			// once per login to register a full account.
			if (player.metaInfo.loginMethod == PlayerMetaInfo.LoginMethod.deviceId
			   && player.currentSave.mapData.farthestLevelPointId >= 3)
			{
				Singleton<UIGlobalCanvas>.Instance.ShowLog<GlobalGameController>(Singleton<TextDatabase>.Instance.uielementData.info_registerFullAccount, this, false, true, false, false, true, null, "confirm", null);
			}
		}

		currentScene = mapScene;

		yield return StartCoroutine(SingleInstance<MapManager>.Instance.LoadMap());
		// Status becomes map only after MapManager has loaded the map, and from then on the focus
		// handler may verify the session.
		SetGameStatus(GlobalGameStatus.map);

		// The battle sprite list is released so GetIcon searches only the shared and map lists
		// while on the map.
		UnloadSpriteReferenceList(ref spriteList_Battle);

		OnLoadSceneFinished?.Invoke(mapScene);

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
		{
			Debug.Log("<color=green>[GLOBAL] </color>Finish loading map scene.");
		}
        
    }

	public void EnterMenu()
	{
		StartCoroutine(LoadSettingMenuCoroutine());
	}

	/// <summary>
	/// Any running battle is quit and awaited before the menu scene starts loading. The fade out
	/// starts while the scene is already loading.
	/// </summary>
	private IEnumerator LoadSettingMenuCoroutine()
	{
		var battleControllerRes = FindObjectOfType<BattleController>();
		if (battleControllerRes != null)
		{
			yield return battleControllerRes.StartCoroutine(battleControllerRes.QuitBattleCoroutine());
		}
		
		OnLoadSceneStart?.Invoke(menuScene);

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
		{
			Debug.Log("<color=green>[GLOBAL] </color>Start loading setting menu scene.");
		}

		AsyncOperation async = SceneManager.LoadSceneAsync(menuScene);

		Singleton<UIGlobalCanvas>.Instance.screenFader.FadeOut();

		yield return async;

		yield return StartCoroutine(AfterLoadedSettingMenu());

	}

	/// <summary>
	/// Status becomes battle before loading starts. Hero icons and mentor asset references are
	/// cleared first, so the old scene's sprites are not kept.
	/// </summary>
	public void EnterBattle(int firstLevelID = 0)
	{
		SetGameStatus(GlobalGameStatus.battle);

		foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
		{
			hero.ClearIcon();
		}

		Singleton<UIGlobalCanvas>.Instance.uiMentor.ClearAssetReference();

		StartCoroutine(LoadBattleSceneCoroutine(firstLevelID));
	}

	/// <summary>
	/// Stores the level data, progress and pending unlocks used by the battle, and resets the gems
	/// and gold spent in it.
	/// </summary>
	public void EnterBattle(DynamicLevelGenerationData levelData, LevelPointProgressData levelProgressData, List<int> pendingList, int firstLevelID = 0)
    {
        dynamicLevelGenerationData = levelData;
  
        currentLevelPointData = levelProgressData;

        player.TemporarilyUsedGem = 0;
        player.TemporarilyUsedGold = 0;

        if (Singleton<PlayFabManager>.Instance != null)
        {
            if (levelData.levelMode == LevelMode.weekly)
            {
                // The first entry to a weekly level records the server day once, as whole days
                // with the fraction dropped; for example, 19000.7 days becomes 19000.
                if (player.currentSave.basicData.firstEnterWeeklyDay <= 0)
                    player.currentSave.basicData.firstEnterWeeklyDay = (int)Singleton<PlayFabManager>.Instance.currentServerTime.TotalDays;
            }
        }

        pendingUnlockList = pendingList;
        EnterBattle(firstLevelID);
    }

	public void EnterMap()
	{
        Singleton<UIGlobalCanvas>.Instance.uiMentor.ClearAssetReference();
		StartCoroutine(LoadMapCoroutine());
		// The player's inventory is requested online while the map loads, without waiting for it.
		if (!offlineMode)
			Singleton<PlayFabManager>.Instance.getCurrentUserInventory();
	}

	public void GoToScene(string sceneName)
	{
		// currentScene is set before the load, so it names the target even while loading. A name
		// that matches none of the three scenes only changes currentScene.
		currentScene = sceneName;

		if (sceneName.Equals(menuScene))
		{
			EnterMenu();
		}
		else if (sceneName.Equals(battleScene))
		{
			EnterBattle();
		}
		else if (sceneName.Equals(mapScene))
		{
			EnterMap();
		}
	}

	private IEnumerator LoadBattleSceneCoroutine(int _firstLevelID)
	{
		// The faded loading page with hints appears only once a map or battle has already loaded;
		// the first load keeps the startup loading page. In that case, the load waits for the fade
		// in to finish.
		if (loadedMapOrBattleOnce)
		{
			bool isFadeIn = false;
			Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn(() =>
			{
				 isFadeIn = true;
			});
			Singleton<UIGlobalCanvas>.Instance.loadingPage.StartLoading(
				new LoadingPage.LoadingParam()
				{
					showHint = true,
					state = string.Empty,
					targetScene = battleScene,
					levelId = currentLevelPointData != null ? currentLevelPointData.id : 1
				});
			yield return new WaitUntil(() => isFadeIn);
		}
	
		OnLoadSceneStart?.Invoke(battleScene);

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
		{
			Debug.Log("<color=green>[GLOBAL] </color>Start loading battle menu scene.");
		}

        // Zombies from any earlier battle are cleared before the new scene loads.
        Singleton<ZombiePool>.Instance.Clear();

		// Prepare day moment for the battle
		DayMoment dayMoment = DayMoment.noon;
		// Level data with randomDayMoment picks morning or dusk, each half the time, since
		// Range(0, 2) on ints returns 0 or 1. Otherwise the level's own day moment is used.
		if (dynamicLevelGenerationData.randomDayMoment)
		{
			// Range(0, 2) on ints returns 0 or 1, so morning and dusk each come up half the
			// time.
			dayMoment = UnityEngine.Random.Range(0, 2) == 0 ? DayMoment.morning : DayMoment.dusk;
		}
		else
		{
			dayMoment = dynamicLevelGenerationData.dayMoment;
		}

		Singleton<GlobalDayTimeController>.Instance.currentDayMoment = dayMoment;


		// Proceed to load battle scene
		startLoadBattleSceneTime = Time.time;

		// The battle sprite list loads alongside the scene and is not awaited.
		StartCoroutine(LoadSpriteReferenceList("BATTLE", (list) =>
		{
			spriteList_Battle = list;
			spriteList_Battle.OnLoad();
		}));

		AsyncOperation async = SceneManager.LoadSceneAsync(battleScene);
		yield return async;
		yield return StartCoroutine(AfterLoadedBattleScene(_firstLevelID));
	}

	private IEnumerator LoadMapCoroutine()
	{
		// If the player lose the level first level, fast forward to bypass that
		var firstLevelProgressData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.GetOrAddLevelProgressData(1, LevelStatus.unFinished);
		// If level 1 is not finished, the map is skipped and level 1 is replayed from the data
		// Initialize received, with level 2 pending unlock. Reading the entry adds it as
		// unFinished if it was missing.
		if (firstLevelProgressData.st != LevelStatus.hasFinished)
		{
			var pendingList = new List<int>();
			pendingList.Add(2);

			// A short wait of 0.1 seconds before the battle starts.
			yield return new WaitForSeconds(.1f);
			EnterBattle(initDynamicLevelData, firstLevelProgressData, pendingList);
			yield break;
		}

		// Any running battle is quit and awaited before the map starts loading.
		var battleControllerRes = FindObjectOfType<BattleController>();
		if (battleControllerRes != null)
		{
			yield return battleControllerRes.StartCoroutine(battleControllerRes.QuitBattleCoroutine());
		}

		yield return null;

		StartCoroutine(LoadSpriteReferenceList("MAP", (list) =>
		{
			spriteList_Map = list;
			spriteList_Map.OnLoad();
		}));
		
		OnLoadSceneStart?.Invoke(mapScene);

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
		{
			Debug.Log("<color=green>[GLOBAL] </color>Start loading setting map scene.");
		}

		// Load the game scene
		if (loadedMapOrBattleOnce)
		{
			// As in the battle load, the loading page appears only after a first map or battle has
			// loaded. The load waits until the fader no longer reports isFadeOut.
			Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn();
			Singleton<UIGlobalCanvas>.Instance.loadingPage.StartLoading(
            new LoadingPage.LoadingParam()
            {
                showHint = true,
                state = string.Empty,
                targetScene = mapScene,
                levelId = currentLevelPointData != null ? currentLevelPointData.id : 1
			});

            yield return new WaitUntil(() => Singleton<UIGlobalCanvas>.Instance.screenFader.isFadeOut == false);
        }

		yield return null;

		AsyncOperation async = SceneManager.LoadSceneAsync(mapScene);

		// Scene progress fills only half the loading bar; for example, 0.6 progress shows as 0.3.
		yield return new WaitUntil(() =>
		{
			if (async.isDone)
				return true;
			else
			{
				Singleton<UIGlobalCanvas>.Instance.loadingPage.UpdateProgress(async.progress / 2);
				return false;
			}
		});

		yield return StartCoroutine(AfterLoadedMapCore());
	}

	/// <summary>
	/// Solo mode unlocks once the farthest level point reached is 20 or more.
	/// </summary>
	public bool soloModeIsUnlocked => CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 20;

    // Internet Status
    public IEnumerator TestConnection()
	{
		// Loops until reachability is anything other than NotReachable. Each failed check shows a
		// message and waits for the user to press retry before checking again.
		hasInternetAccess = false;
		while (!hasInternetAccess)
		{
			// The wait scales with timeScale: 0.5 seconds at normal speed, and no wait while the
			// game is frozen at 0.
			yield return new WaitForSeconds(0.5f * Time.timeScale);

			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				hasInternetAccess = false;
			}
			else
			{
				hasInternetAccess = true;
			}

			bool retry = false;
			if (!hasInternetAccess)
			{
				Singleton<UIGlobalCanvas>.Instance.ShowLog<GlobalGameController>(Singleton<TextDatabase>.Instance.uielementData.info_internet_noAccess, this, false, false, false, true, true, (
	                () =>
	                {
		                retry = true;
	                }),
                    "confirm", null);

				yield return new WaitUntil(() => retry == true);
			}
            yield return null;
        }
	}

	/// <summary>
	/// Searches the shared, map and battle lists in that order and returns the first match. It
	/// returns null when no list has the name. Any exception, such as from a list whose dictionary
	/// is null, is swallowed and the value found so far is returned.
	/// </summary>
	public Sprite GetIcon(string _name)
	{
		Sprite icon = null;
		try
		{
			if (spriteList_Shared == null
				|| !spriteList_Shared.dictionary.TryGetValue(_name, out icon))
				if (spriteList_Map == null
				    || !spriteList_Map.dictionary.TryGetValue(_name, out icon))
					if (spriteList_Battle != null)
					{
						spriteList_Battle.dictionary.TryGetValue(_name, out icon);
					}
		}
		catch
		{
		}

		return icon;
	}

    /// <summary>
    /// SetGraphicQuality maps high to quality level 6, normal to 7 and low to 8.
    /// </summary>
    public enum GraphicQuality
    {
        low,
        normal,
        high,
    }

    public enum ShadowQuality
    {
        real,
        faux,
        fast
    }

    /// <summary>
    /// The values are frame rates, and SetGraphicQuality casts them to int for
    /// Application.targetFrameRate.
    /// </summary>
    public enum FrameRateQuality
    {
        low = 30,
        high = 60
    }

    /// <summary>
    /// DetectDevice sets only Editor and Android; iPhone and iPad are not assigned in this class.
    /// </summary>
    public enum Device
    {
        Editor,
        iPhone,
        iPad,
        Android
    }

    public enum GlobalSceneID
    {
        settingLevel,
        battleLevel,
        sandBox
    }
}
