/*
 * Keeps the state shared by this partial PlayFab singleton: currency codes, store names, cached
 * PlayFab results, per-store caches, timers, session-request ids and the events other code listens
 * to. Update advances the timers and a clock in unscaled time, and currentServerTime adds that
 * clock to the last server time pulled. Store caches are read and written by matching a store ID
 * against the configurable store names. getVirtualCurrency pulls balances into the current
 * player's bank and restarts the vitality countdown. The reset methods report their outcome
 * through events, and the Firebase handlers keep the push token and log incoming messages.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;

public partial class PlayFabManager : Singleton<PlayFabManager> {

	public const string itemTag_itemBundle = "ItemBundle";
	public const string itemTag_onlyOneVc = "OnlyOneVC";
	public const string itemTag_NotInventory = "NotInventory";
	public const string itemTag_NotVisible = "NotVisible";
	public const string default_Password = "<default-password>";
	public const string defaultTitleID = "<playfab-title-id>";
	public const string VIP_ITEMID = "com.landetra.pinballquest.adsremoval";

	[Header("Currency")]
	public const string gemCode = "GM";
	public const string goldCode = "GC";
	public const string vitalityCode = "VT";
	public const string realMoneyCode = "RM";
	public const string survivalTicketsCode = "ST";
	public const string weeklyTicketsCode = "WT";
	public const string dailyScoreCode = "DS";
	public const string skillDustCode = "SD";

	public bool forceReset;
	public bool timerDidHitZero;
	public bool shouldResetDailyQuestPanel;
	/// <summary>
	/// Stays at -1 until getVirtualCurrency first sets it to the server's seconds-to-recharge.
	/// </summary>
	private float vitalityRefreshTime;
	[HideInInspector]
	public VirtualCurrencyRechargeTime vitalityRechargeTime;
	private bool initLimitedStoreTimer;
	private bool waitingForRefreshServerCallback;
	private bool waitingForVitalityServerCallback;
	[HideInInspector]
	public GetCatalogItemsResult catalogItems;
	private GetTitleNewsResult titleNewsResult;
	private Dictionary<string, GetLeaderboardResult> topLeaderboardResult = new Dictionary<string, GetLeaderboardResult>();
	private Dictionary<string, GetLeaderboardAroundPlayerResult> nearLeaderboardResult = new Dictionary<string, GetLeaderboardAroundPlayerResult>();
	private TimeSpan lastPullServerTime;
	private float ingameUnscaledTime;
	public string m_userName;
	public Dictionary<string, string> playfabTitleData;
	public GetPlayerCombinedInfoResultPayload combinedPlayerInfo;
	public List<FriendInfo> friendList;
	public List<MessageDataItem> messageList;
	public bool isLoggedIn;
	private LevelPlayedAmountList levelPlayedAmountList;

	[Header("Verify Session")]
	public string sessionTicket;
	public bool isSessionVerified;
	public bool isGuestMode;
	public bool isGuestModeWaitForClose;
	[HideInInspector]
	public Dictionary<string, int> levelXPs;
	public bool pulledServerTime;
	public bool didResetDailies;
	protected bool isUpdatingDailies;

	[Header("Firebase Messaging")]
	public string pushToken;
	public string lastMsg;
	private object levelFinishParameter;
	private List<StoreItem> newLimitedItemsToDisplay;
	public List<StoreItem> currentLimitedItemsToDisplay;

	private string timeValString;
	private GetUserDataRequest getMessageListRequest;
	private SkillValue skillValueData;
	private const int VERIFYSESSION_RETRY_DELAY_INBATTLE = 10;
	private Coroutine autoUpdateSessionTicketCoroutine;
	private const float authenciateSocialTime = 15f;
	public int tryAuthenticateSocialTimes;
	private bool receivedAuthenticateCallback;
	public const int notification_id_inactivity = 1;
	public const int notification_id_maxEnergy = 2;

	/// <summary>
	/// Seconds, counted down by Update without clamping, so it keeps falling below zero until
	/// something resets it.
	/// </summary>
	public float refreshTimer = 85000f;
	public float vitalityRefreshTimer = -1f;
	[HideInInspector]
	public float limitedStoreTimer = 28800f;

	[Header("Shop")]
	public string CatalogName = "EVMEZACatalog";
	public string GemStoreName = "GemStore";
	public string GoldStoreName = "GoldStore";
	public string LimitedStoreName = "LimitedStore";
	public string MiscellaneousStoreName = "MiscellaneousStore";
	public string PotionStoreName = "PotionStore";
	public string QuickBuyStoreName = "QuickBuyStore";
	public string BundleStoreName = "BundleStore";
	public string GachaStoreName = "GachaStore";
	public Dictionary<string, string> nearDailyLeaderboardForFriendSuggestion = new Dictionary<string, string>();
	[HideInInspector]
	public miscItems miscItemData = new miscItems();
	/// <summary>
	/// -1 means no verification request is in flight; HasOngoingSessionVerificationRequest tests
	/// against it.
	/// </summary>
	private int currentVerifySessionRequestId = -1;
	/// <summary>
	/// Collects the ids that NullifyCurrentSessionRequest takes off the current slot.
	/// </summary>
	private List<int> nullifiedSessionRequestIdList = new List<int>();
	public ReceiveStoreDataResult limitedStoreCache = new ReceiveStoreDataResult();
	public ReceiveStoreDataResult potionStoreCache = new ReceiveStoreDataResult();
	public ReceiveStoreDataResult goldStoreCache = new ReceiveStoreDataResult();
	public ReceiveStoreDataResult gemStoreCache = new ReceiveStoreDataResult();
	public ReceiveStoreDataResult quickBuyStoreCache = new ReceiveStoreDataResult();
	public ReceiveStoreDataResult bundleStoreCache = new ReceiveStoreDataResult();
	public ReceiveStoreDataResult gachaStoreCache = new ReceiveStoreDataResult();

	/// <summary>
	/// Protected, so only this class and its subclasses can construct it with new.
	/// </summary>
	protected PlayFabManager() {
	}

	/// <summary>
	/// The static event would keep a reference to this component, so the handler is added here and
	/// removed in OnDisable to pair each enable with one disable.
	/// </summary>
	private void OnEnable() {
		MapManager.OnMapLoaded += MapManager_OnMapLoaded;
	}

	private void OnDisable() {
		MapManager.OnMapLoaded -= MapManager_OnMapLoaded;
	}

	// Accumulates the unscaled seconds that currentServerTime adds to the last pulled server time,
	// and counts the limited store's, the daily reset's and the vitality recharge's timers down by them.
	private void Update() {
		// Time.unscaledDeltaTime keeps these counting while the game is paused or slowed by
		// Time.timeScale.
		ingameUnscaledTime += Time.unscaledDeltaTime;
		limitedStoreTimer -= Time.unscaledDeltaTime;
		refreshTimer -= Time.unscaledDeltaTime;
		vitalityRefreshTimer -= Time.unscaledDeltaTime;
	}

	[HideInInspector]
	public string PlayFabId {
		get {
			// Read from the current player's saved meta info on each access, not kept on this
			// class.
			return Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID;
		}
	}

	public GetTitleNewsResult TitleNewsResult {
		get {
			return titleNewsResult;
		}
	}

	public Dictionary<string, GetLeaderboardResult> TopLeaderboardResult {
		get {
			return topLeaderboardResult;
		}
	}

	public Dictionary<string, GetLeaderboardAroundPlayerResult> NearLeaderboardResult {
		get {
			return nearLeaderboardResult;
		}
	}

	public int EventLeaderboardScore {
		get {
			// Returns the first entry of the cached around-player board for this statistic, or 0
			// until that board has been fetched into NearLeaderboardResult.
			if (NearLeaderboardResult.ContainsKey("Halloween_Score")) {
				return NearLeaderboardResult["Halloween_Score"].Leaderboard[0].StatValue;
			}
			return 0;
		}
	}

	public TimeSpan currentServerTime {
		get {
			// A TimeSpan tick is 100 ns, so seconds are multiplied by 10,000,000; for example, 2.5
			// s since the last pull adds 25,000,000 ticks.
			return lastPullServerTime + new TimeSpan((long)(ingameUnscaledTime * 10000000f));
		}
		set {
			// Setting a new server time restarts the local clock at zero, so time counted before
			// the pull is not added twice.
			lastPullServerTime = value;
			ingameUnscaledTime = 0f;
		}
	}

	public bool forceRefreshLimitedStore {
		get;
		set;
	}

	public bool HasOngoingSessionVerificationRequest {
		get {
			return currentVerifySessionRequestId > -1;
		}
	}

	/// <summary>
	/// Returns true only when a request was in flight; its id is moved to the nullified list and
	/// the slot goes back to -1, so a second call returns false.
	/// </summary>
	public bool NullifyCurrentSessionRequest() {
		bool wasNullified = false;
		if (HasOngoingSessionVerificationRequest) {
			nullifiedSessionRequestIdList.Add(currentVerifySessionRequestId);
			currentVerifySessionRequestId = -1;
			wasNullified = true;
		}
		return wasNullified;
	}

	public long CreatedTimeInSeconds {
		get {
			if (combinedPlayerInfo != null && combinedPlayerInfo.AccountInfo != null) {
				// Seconds since 1900-01-01, not the Unix epoch (a count past int range, hence long).
				// Returns 0 when account info has not been received.
				return (long)combinedPlayerInfo.AccountInfo.Created.Subtract(new DateTime(1900, 1, 1)).TotalSeconds;
			}
			return 0;
		}
	}

	public static event OnPlayerGotServerTime onPlayerGotServerTime;

	public static event OnReceivedStoreData onReceivedStoreData;

	public static event OnPurchaseItem onPurchaseItem;

	public static event OnMiscPurchase onMiscPurchase;

	public static event OnPlayerFinishLevelCallback onPlayerFinishLevelCallback;

	public static event OnSubtractCurrencyCallback onSubtractCurrencyCallback;

	public static event OnAddCurrencyCallback onAddCurrencyCallback;

	public static event OnSubtractLocalCurrencyCallback onSubtractLocalCurrencyCallback;

	public static event OnAddLocalCurrencyCallback onAddLocalCurrencyCallback;

	public static event OnRegistrationAttempt onRegistrationAttempt;

	public static event OnRetrievedLoginRewards onRetrievedLoginRewards;

	public static event OnVirtualCurrencyReceived onVirtualCurrencyReceived;

	/// <summary>
	/// Instance events below need a reference to the singleton, while these static ones can be
	/// subscribed to without one.
	/// </summary>
	public static event OnLoginSuccessEvent ebh;

	public static event Action<PlayFabErrorCode> LogFailure;

	public static event Action<PlayFabErrorCode> ebo;

	public static event OnRetrievedUserData ebf;

	public static event Action<bool, string> OnProcessNativeSocialAuthenticateFinish;

	public static event Action OnRetrievedMessageList;

	public static event Action OnRetrievedFriendList;

	public static event Action<bool> onUploadUserData;

	public static event Action<bool> OnResetData;

	public static event Action<bool> OnResetInventory;

	public event OnModifiedItemUse onModifyItemUsesCallback;

	public event Action<GetCatalogItemsResult> onGetCatalogItemCallback;

	public static class UserData {
		public static class Key {
			/// <summary>
			/// Aliases of the PlayerSave keys, so callers can reach them through
			/// PlayFabManager.UserData.Key.
			/// </summary>
			public const string BASIC = PlayerSave.basicDataKey;
			public const string ITEM = PlayerSave.itemsDataKey;
			public const string HERO = PlayerSave.heroDataKey;
			public const string UPGRADE = PlayerSave.upDataKey;
			public const string MAP = PlayerSave.mapDataKey;
			public const string TUTORIAL = PlayerSave.tutorialDataKey;
			public const string QUEST_BASIC = PlayerSave.questBasicDataKey;
			public const string QUEST_PROGRESS = PlayerSave.questProgressDataKey;
			public const string ZOMBIE = PlayerSave.zombieDataKey;
			public const string BUNDLE = PlayerSave.bundleDataKey;
			public const string QUEST_CLAIM_DATA = PlayerSave.questClaimDataKey;
		}
	}

	/// <summary>
	/// Runs the action once the given seconds of game time have passed.
	/// </summary>
	public IEnumerator DelayedAction(float delay, Action action) {
		// WaitForSeconds uses scaled time, so with Time.timeScale at 0 the action is held back,
		// unlike the unscaled timers in Update; the method does nothing unless started with
		// StartCoroutine.
		yield return new WaitForSeconds(delay);
		action();
	}

	/// <summary>
	/// The cached content of a store, or null while that store has not been received yet (or has
	/// no cache).
	/// </summary>
	public ReceiveStoreDataResult getStoreCache(string storeID) {
		ReceiveStoreDataResult cache = null;
		// An ID matching none of these names, MiscellaneousStoreName included, leaves cache null.
		if (storeID == LimitedStoreName) cache = limitedStoreCache;
		else if (storeID == PotionStoreName) cache = potionStoreCache;
		else if (storeID == GoldStoreName) cache = goldStoreCache;
		else if (storeID == GemStoreName) cache = gemStoreCache;
		else if (storeID == QuickBuyStoreName) cache = quickBuyStoreCache;
		else if (storeID == BundleStoreName) cache = bundleStoreCache;
		else if (storeID == GachaStoreName) cache = gachaStoreCache;
		// A cache object that exists but whose success flag is false is treated as not received.
		return cache != null && cache.success ? cache : null;
	}

	private void setStoreCache(string storeID, ReceiveStoreDataResult result) {
		// An unknown store ID is ignored and no cache changes.
		if (storeID == LimitedStoreName) limitedStoreCache = result;
		else if (storeID == PotionStoreName) potionStoreCache = result;
		else if (storeID == GoldStoreName) goldStoreCache = result;
		else if (storeID == GemStoreName) gemStoreCache = result;
		else if (storeID == QuickBuyStoreName) quickBuyStoreCache = result;
		else if (storeID == BundleStoreName) bundleStoreCache = result;
		else if (storeID == GachaStoreName) gachaStoreCache = result;
	}

	/// <summary>
	/// Pulls the player's virtual currencies into the bank and the vitality's recharge time into its
	/// countdown; with notify, the listeners of onVirtualCurrencyReceived are told once they are in.
	/// </summary>
	public void getVirtualCurrency(bool notify = false) {
		try {
			// The catch below covers only issuing the request; the lambdas run later, when the
			// response arrives.
			PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), result => {
				foreach (KeyValuePair<string, int> currency in result.VirtualCurrency) {
					ItemType type = virtualCurrencyToItemType(currency.Key);
					// Codes that virtualCurrencyToItemType maps to ItemType.none are skipped and
					// leave the bank unchanged.
					if (type != ItemType.none)
						Singleton<GlobalGameController>.Instance.CurrentPlayer.setBank(type, currency.Value);
				}
				if (result.VirtualCurrencyRechargeTimes != null) {
					result.VirtualCurrencyRechargeTimes.TryGetValue(vitalityCode, out vitalityRechargeTime);
					// Update counts this down from the server's seconds-to-recharge.
					vitalityRefreshTimer = vitalityRechargeTime.SecondsToRecharge;
				}
				// Raised only after every balance has been stored, so listeners read updated
				// banks; on error nothing is raised and the failure is only logged.
				if (notify && onVirtualCurrencyReceived != null)
					onVirtualCurrencyReceived();
			}, error => {
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
					Debug.Log("Error getting virtual currency: " + error.ErrorMessage);
			});
		} catch (Exception e) {
			ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Counts the bundles of the bundle store that carry a free gift (a version above 0) not yet
	/// claimed, by the same test as the bundle buttons' notice dots.
	/// </summary>
	public int calculateClaimableFreeBundles() {
		ReceiveStoreDataResult store = getStoreCache(BundleStoreName);
		// Without the bundle store cache or the combined player info there is nothing to compare,
		// so the count is 0.
		if (store == null || combinedPlayerInfo == null)
			return 0;
		UserDataRecord claimData = null;
		combinedPlayerInfo.UserReadOnlyData.TryGetValue("FreeBundleClaimData", out claimData);
		int count = 0;
		foreach (StoreItem item in store.itemList) {
			CatalogItem cItem = getCatalogItem(item.ItemId);
			string ver;
			int version;
			// For example, an item "B1" whose custom data holds ver "2" counts unless the claim
			// record's text contains "B1_v2"; a missing, unparsable or zero version never counts.
			if (cItem != null && deserializeString(cItem.CustomData).TryGetValue("ver", out ver) && int.TryParse(ver, out version) && version > 0
				&& (claimData == null || !claimData.Value.Contains(string.Format("{0}_v{1}", cItem.ItemId, version))))
				count++;
		}
		return count;
	}

	/// <summary>
	/// Resets the player's data on the server by uploading the freshly made save; OnResetData tells
	/// whether the upload went through.
	/// </summary>
	public void ResetData() {
		Action<bool> handler = null;
		// Declared as null first so the lambda can refer to itself and unsubscribe after its first
		// call, forwarding just one upload result.
		handler = success => {
			onUploadUserData -= handler;
			if (OnResetData != null)
				OnResetData(success);
		};
		// Subscribed before the upload starts so a result raised during uploadCurrentUserTitleData
		// is not missed.
		onUploadUserData += handler;
		uploadCurrentUserTitleData();
	}

	/// <summary>
	/// Asks the server to clear the player's inventory; OnResetInventory tells whether it did.
	/// </summary>
	public void ResetInventory() {
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
			FunctionName = "resetInventory",
			FunctionParameter = new {},
			GeneratePlayStreamEvent = true
		};
		// Any reply reaching the success callback is reported as true; the result's content is not
		// read.
		PlayFabClientAPI.ExecuteCloudScript(request, result => {
			if (OnResetInventory != null)
				OnResetInventory(true);
		}, error => {
			if (OnResetInventory != null)
				OnResetInventory(false);
		});
	}

	private void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token) {
		// Stored before RegisterForPush runs, so that call can read the new token.
		pushToken = token.Token;
		RegisterForPush();
	}

	private void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e) {
		// Only logs, and only when the PLAYFAB genre allows LOW-degree logs; the message content
		// is not used.
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
			Debug.Log("Received a new push message.");
	}
}
