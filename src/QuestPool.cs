/*
 * Builds the game's runtime quest list from the XML quest database and keeps it in step with the
 * player's save and with PlayFab. Init loads the database, copies its pool, loads saved progress,
 * sets starting states and then groups quests into buckets by classification. The advance methods
 * use those buckets to push game events into in-progress quests. Claims go through claimQuestList,
 * which merges rewards and calls a cloud script; the success callback marks the stored quests
 * claimed and tops up missions. Mission slots are refilled either at once or after a timer stored
 * in the save's questBasic data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System;

public class QuestPool : Singleton<QuestPool>
{

	/// <summary>
	/// Declared for callers; nothing in this class raises this event.
	/// </summary>
	public delegate void ClaimAllCallback ( bool successful );
	public static event ClaimAllCallback claimAllCallback;
	/// <summary>
	/// Raised through updateQuestEvent with the ID of each pool quest an advance method has just
	/// advanced.
	/// </summary>
	public delegate void OnQuestUpdated ( string id );
	public static event OnQuestUpdated onQuestUpdated;
	/// <summary>
	/// Raised at the end of resetDailies, after the reset data has been handed to the upload call.
	/// </summary>
	public delegate void OnDailiesResetted ();
	public static event OnDailiesResetted onDailiesResetted;
	/// <summary>
	/// Stays null until Init runs, which is why resetDailies and overrideQuestStates wait for it
	/// before going on.
	/// </summary>
	public List<Quest> quests;

	/// <summary>
	/// Holds one bucket per quest classification. initBuckets only appends to it, so it must be
	/// cleared before it is rebuilt, as resetData does.
	/// </summary>
	public List<QuestBucket> questBuckets = new List<QuestBucket>();

	/// <summary>
	/// When the save's missionsCompleted counter equals this value, updateMissionsCompleted
	/// activates an elite mission and sets the counter back to zero.
	/// </summary>
	public int numNeededForEliteMissionQuest = 10;
	/// <summary>
	/// Target number of mission slots, counted as complete plus in-progress mission quests plus
	/// pending mission timers. Elite missions are not part of this count.
	/// </summary>
	public int numMissionsToDisplay = 4;
	public int numSecondsForResetMission = 21600;

	public QuestDatabase questDatabase;

	/// <summary>
	/// Holds the list from the latest claimQuestList call. The cloud script success callback claims
	/// whatever this holds when the response arrives.
	/// </summary>
	private List<Quest> combinedQuests = new List<Quest>();
	/// <summary>
	/// Random rewards rolled for the latest claim. After the server accepts the claim they are
	/// shown on the reward panel, except quest score.
	/// </summary>
	private List<combinedReward> combinedRewards = new List<combinedReward>();
	private int totalGold = 0;
	private int totalGems = 0;

	/// <summary>
	/// Set at the end of loadPlayerQuestData and cleared by resetData. overrideQuestStates waits
	/// until it is true, so server claims are applied on top of loaded progress and not overwritten
	/// by it.
	/// </summary>
	private bool loadedPlayerData = false;

	#region Properties
	/// <summary>
	/// True when at least one quest is complete but not yet claimed. Claimed quests do not count.
	/// </summary>
	public bool hasCompletedQuest {
		get {
			return ( quests.Find ( q => q.getQuestState () == Quest.QuestState.complete ) != null );
		}
	}

	public bool hasCompletedDailies {
		get {
			return ( quests.Find ( q => q.getQuestState () == Quest.QuestState.complete && q.questType == Quest.QuestType.dailyQuest ) != null );
		}
	}

	public bool hasCompletedAchievements {
		get {
			return ( quests.Find ( q => q.getQuestState () == Quest.QuestState.complete && q.questType == Quest.QuestType.achievementQuest ) != null );
		}
	}

	/// <summary>
	/// Missions here cover both normal and elite mission quests.
	/// </summary>
	public bool hasCompletedMissions {
		get {
			return ( quests.Find ( q => q.getQuestState () == Quest.QuestState.complete && ( q.questType == Quest.QuestType.missionQuest || q.questType == Quest.QuestType.eliteMissionQuest ) ) != null );
		}
	}

	/// <summary>
	/// Counts complete, unclaimed quests of every type. The three counts below split this by type,
	/// with elite missions included in the mission count.
	/// </summary>
	public int completedQuestNum {
		get {
			return quests.FindAll ( q => q.getQuestState () == Quest.QuestState.complete ).Count;
		}
	}
	public int completedDailyNum {
		get {
			return quests.FindAll ( q => q.getQuestState () == Quest.QuestState.complete && q.questType == Quest.QuestType.dailyQuest ).Count;
		}
	}
	public int completedAchievementNum {
		get {
			return quests.FindAll ( q => q.getQuestState () == Quest.QuestState.complete && q.questType == Quest.QuestType.achievementQuest ).Count;
		}
	}

	public int completedMissionNum {
		get {
			return quests.FindAll ( q => q.getQuestState () == Quest.QuestState.complete && ( q.questType == Quest.QuestType.missionQuest || q.questType == Quest.QuestType.eliteMissionQuest ) ).Count;
		}
	}



	#endregion

	#region General Quest Logic

	/// <summary>
	/// The order matters. The database must exist before its pool is copied. Saved progress is
	/// loaded before initQuestData, so quests already in progress, complete or claimed keep their
	/// states. Buckets are built last, from the final list. The new list holds the same Quest
	/// objects as the database pool.
	/// </summary>
	public void Init ()
	{
		LoadQuestDatabase ();
		quests = new List<Quest> ( questDatabase.pool );
		loadPlayerQuestData ();
		initQuestData ();
		initBuckets ();
		// Moves this object's transform far away from the origin.
		transform.position = Vector3.one * 999;
	}

	/// <summary>
	/// Adds each quest to the bucket matching its classification, creating the bucket when it is
	/// first needed. The existing list is not cleared, so calling this twice adds each quest to its
	/// bucket again.
	/// </summary>
	public void initBuckets ()
	{
		foreach ( var q in quests ) {
			var qb = questBuckets.Find ( qb1 => qb1.bucketClass == q.questClassification );
			if ( qb != null )
				qb.quests.Add ( q );
			else
				questBuckets.Add ( new QuestBucket ( q.questClassification, q ) );
		}
	}

	/// <summary>
	/// Only quests whose prerequisites are met and that are not in progress, complete or claimed
	/// change state here. Missions become available, which puts them in the pool for random
	/// activation. Every other type starts in progress straight away.
	/// </summary>
	public void initQuestData ()
	{
		foreach ( var q in quests ) {
			if ( q.preReqsAreCompleted () && q.getQuestState () != Quest.QuestState.complete && q.getQuestState () != Quest.QuestState.claimed && q.getQuestState () != Quest.QuestState.inprogress ) {
				if ( q.questType == Quest.QuestType.missionQuest || q.questType == Quest.QuestType.eliteMissionQuest )
					q.setQuestState ( Quest.QuestState.available );
				else
					q.setQuestState ( Quest.QuestState.inprogress );
			}
		}
	}

	/// <summary>
	/// Reloads a fresh database and skips loadPlayerQuestData, so every quest starts from its
	/// database state. That state is then written into the current save. loadedPlayerData stays
	/// false until progress is loaded again.
	/// </summary>
	public void resetData ()
	{
		loadedPlayerData = false;
		quests.Clear ();
		LoadQuestDatabase ();
		quests = new List<Quest> ( questDatabase.pool );

		initQuestData ();
		questBuckets.Clear ();
		initBuckets ();
		savePlayerQuestData ();
	}


	/// <summary>
	/// Coroutine. It waits one frame at a time until the quest list exists and is not empty.
	/// </summary>
	public IEnumerator resetDailies ()
	{
		while ( quests == null || quests.Count <= 0 )
			yield return null;

		foreach ( var q in quests ) {
			if ( q.questType == Quest.QuestType.dailyQuest ) {
				// Each daily is reset. Only dailies whose prerequisites are met are put back in
				// progress.
				q.reset ();
				if ( q.preReqsAreCompleted () )
					q.setQuestState ( Quest.QuestState.inprogress );
			}
		}

		GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.hasClaimedDailies.Clear ();

		// The save is refreshed before the zipper packs the progress and basic data below.
		savePlayerQuestData ();

		var zipper = new PlayerSaveZipper ();
		var questBasicAndProgressData = new Dictionary<string, string> () {
			{ "questProgress", zipper.ZipQuestProgressData () },
			{ "questBasic", zipper.ZipQuestBasicData () },
		};

		// The claimed list is built after the reset, so it reflects the dailies' new states. All
		// three keys go up in one upload call.
		List<string> questIDList = new List<string> ();
		foreach ( var q in quests ) {
			if ( q.getQuestState () == Quest.QuestState.claimed )
				questIDList.Add ( Quest.QuestIdToQuestProgressId ( q.questID ) );
		}

		questBasicAndProgressData.Add ( "questClaimData", JsonWrapper.SerializeObject ( questIDList.ToArray () ) );

		Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData ( questBasicAndProgressData );

		if ( onDailiesResetted != null )
			onDailiesResetted ();
	}

	/// <summary>
	/// Uploads the progress IDs of every claimed quest, then saves and uploads quest progress and
	/// basic data in a second call.
	/// </summary>
	public void serverUpdateClaimedQuests()
	{
		Dictionary<string, string> questClaimData = new Dictionary<string, string> ();
		List<string> questIDList = new List<string> ();
		foreach ( var q in quests ) {
			if ( q.getQuestState () == Quest.QuestState.claimed )
				questIDList.Add ( Quest.QuestIdToQuestProgressId ( q.questID ) );
		}

		questClaimData.Add ( "questClaimData", JsonWrapper.SerializeObject ( questIDList.ToArray () ) );
		Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData ( questClaimData );

		updateServerQuestProgress ();
	}

	/// <summary>
	/// Refreshes the save's quest progress list before it is zipped, then uploads it together with
	/// the questBasic data.
	/// </summary>
	public void updateServerQuestProgress()
	{
		savePlayerQuestData ();

		var zipper = new PlayerSaveZipper ();
		var questProgressData = new Dictionary<string, string> () {
			{ "questBasic", zipper.ZipQuestBasicData () },
			{ "questProgress", zipper.ZipQuestProgressData () }
		};
		Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData ( questProgressData );
	}	

	/// <summary>
	/// Sends a claim to the "claimQuestSafe" cloud script. i_questIDs carries the progress IDs of
	/// all claimed quests, including those claimed earlier, not only the new ones.
	/// </summary>
	public void serverClaimQuest ( string[] i_vcCodes, int[] i_vcAmounts, string[] i_itemIds, int[] i_itemAmounts, string[] i_questIDs )
	{
		// Empty code and item ID arrays are sent as null. The amount arrays are sent as they are,
		// even when empty.
		if ( i_vcCodes != null && i_vcCodes.Length == 0 )
			i_vcCodes = null;
		if ( i_itemIds != null && i_itemIds.Length == 0 )
			i_itemIds = null;

		// The anonymous type's property names become the parameter names the cloud script
		// receives: virtualCurrency, vcAmounts, i_itemIds, i_itemAmounts and questIDs.
		var data = new {
			virtualCurrency = i_vcCodes,
			vcAmounts = i_vcAmounts,
			i_itemIds,
			i_itemAmounts,
			questIDs = i_questIDs
		};

		var request = new ExecuteCloudScriptRequest () {
			FunctionName = "claimQuestSafe",
			FunctionParameter = CustomMethods.DecorateRequestParameter ( data, DateTime.Now ),
			GeneratePlayStreamEvent = true
		};

		// The loading panel is hidden on the error path and on the accepted path. When the
		// response code is 1 it stays up behind the error log.
		Singleton<PlayFabManager>.Instance.displayLoadingPanel ( true );

		PlayFabClientAPI.ExecuteCloudScript ( request, result => {
			CloudScriptCustomResponse res = JsonUtility.FromJson<CloudScriptCustomResponse> ( result.FunctionResult.ToString () );
			// Response code 1 means the server refused the claim. The game sets forcingQuit and
			// shows a restart message, and no quest is claimed.
			if ( res.code == 1 ) {
				GlobalGameController.Instance.forcingQuit = true;
				Singleton<UIGlobalCanvas>.Instance.ShowLog<QuestPool> ( ( Singleton<TextDatabase>.Instance.uielementData.error_claim ) + "\n"
				+ ( Singleton<TextDatabase>.Instance.uielementData.restartGame ), this, false, true, false, true, false, null, "confirm", null );
			} else {
				// An elite mission claim advances two counters, CompleteMission and
				// CompleteEliteMission. A normal mission advances only CompleteMission.
				foreach ( var q in combinedQuests ) {
					q.claim ( false );
					if ( q.questType == Quest.QuestType.dailyQuest )
						Singleton<QuestPool>.Instance.advanceSimpleCounterQuests ( 1, SimpleCounterQuest.countType.CompleteDaily );

					if ( q.questType == Quest.QuestType.missionQuest || q.questType == Quest.QuestType.eliteMissionQuest )
						Singleton<QuestPool>.Instance.advanceSimpleCounterQuests ( 1, SimpleCounterQuest.countType.CompleteMission );

					if ( q.questType == Quest.QuestType.eliteMissionQuest )
						Singleton<QuestPool>.Instance.advanceSimpleCounterQuests ( 1, SimpleCounterQuest.countType.CompleteEliteMission );
				}

				// Refills the mission slots. For example, with numMissionsToDisplay 4, one
				// complete mission, one in-progress mission and one pending timer, the count is 3
				// and one random mission is activated.
				int curNumMissions = getAllQuestsWith ( Quest.QuestType.missionQuest, Quest.QuestState.complete ).Count +
				getAllQuestsWith ( Quest.QuestType.missionQuest, Quest.QuestState.inprogress ).Count + GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers.Count;
				if ( curNumMissions < numMissionsToDisplay ) {
					for ( int i = curNumMissions; i < numMissionsToDisplay; i++ )
						activateRandomQuestWithQuestType ( Quest.QuestType.missionQuest );
				}
				if ( SingleInstance<UI_RewardPanel>.Instance != null ) {
					foreach ( var cr in combinedRewards ) {
						if ( cr.myReward.myRewardType != ItemType.questScore )
							SingleInstance<UI_RewardPanel>.Instance.addList ( cr.myReward, cr.random );
					}
				}

				// The quest panel callback gets true on this path and on the error path alike.
				if ( SingleInstance<MapCanvas>.Instance != null && SingleInstance<MapCanvas>.Instance.QuestPanel != null )
					SingleInstance<MapCanvas>.Instance.QuestPanel.claimAllCallback ( true );

				if ( SingleInstance<UI_RewardPanel>.Instance != null )
					SingleInstance<UI_RewardPanel>.Instance.showPanel ();

				// Currency and inventory are fetched again so the client reflects what the server
				// granted.
				Singleton<PlayFabManager>.Instance.getVirtualCurrency ( true );
				Singleton<PlayFabManager>.Instance.getCurrentUserInventory ();
				Singleton<PlayFabManager>.Instance.hideLoadingPanel ();
			}
		}, error => {
			if ( SingleInstance<MapCanvas>.Instance != null && SingleInstance<MapCanvas>.Instance.QuestPanel != null )
				SingleInstance<MapCanvas>.Instance.QuestPanel.claimAllCallback ( true );
			Singleton<PlayFabManager>.Instance.hideLoadingPanel ();
			Debug.LogError ( error.ErrorMessage );
		} );
	}

	#endregion

	#region Mission Logic

	/// <summary>
	/// Makes eligible mission and elite mission quests available, as initQuestData does, then fills
	/// free mission slots using the same count as the claim callback.
	/// </summary>
	public void initMissions ()
	{
		foreach ( var q in quests ) {
			if ( q.questType == Quest.QuestType.missionQuest || q.questType == Quest.QuestType.eliteMissionQuest ) {
				if ( q.preReqsAreCompleted () && q.getQuestState () != Quest.QuestState.complete && q.getQuestState () != Quest.QuestState.claimed && q.getQuestState () != Quest.QuestState.inprogress )
					q.setQuestState ( Quest.QuestState.available );
			}
		}

		int curNumMissions = getAllQuestsWith ( Quest.QuestType.missionQuest, Quest.QuestState.complete ).Count +
		getAllQuestsWith ( Quest.QuestType.missionQuest, Quest.QuestState.inprogress ).Count + GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers.Count;
		if ( curNumMissions < numMissionsToDisplay ) {
			for ( int i = curNumMissions; i < numMissionsToDisplay; i++ )
				activateRandomQuestWithQuestType ( Quest.QuestType.missionQuest );
		}
	}

	/// <summary>
	/// Only in-progress quests are checked, and null entries are skipped. Complete or claimed
	/// quests are never checked again here.
	/// </summary>
	public void checkAllQuestsForCompletion ()
	{
		if ( quests != null ) {
			for ( int i = 0; i < quests.Count; i++ ) {
				if ( quests [ i ] != null && quests [ i ].getQuestState () == Quest.QuestState.inprogress )
					quests [ i ].checkCompleted ();
			}
		}
	}

	public void updateMissionsCompleted ( int questLevel )
	{
		// Raises currentMissionTier to the highest id / 10 among finished levels that count as
		// quest progress. Integer division means level id 37 gives tier 3. The tier never goes
		// down.
		foreach ( var a in GlobalGameController.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList ) {
			if ( a.st == LevelStatus.hasFinished && GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.currentMissionTier < a.id / 10
				&& GlobalGameController.Instance.LevelMetaInfo.CountAsQuestProgress ( a.id ) )
				GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.currentMissionTier = a.id / 10;
		}
		GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionsCompleted++;

		// This is an equality check against numNeededForEliteMissionQuest. On that branch an elite
		// mission is activated, no timer is added and the counter returns to zero.
		if ( GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionsCompleted == numNeededForEliteMissionQuest ) {
			activateRandomQuestWithQuestType ( Quest.QuestType.eliteMissionQuest );
			GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionsCompleted = 0;
		} else if ( GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers.Count + getAllQuestsWith ( Quest.QuestType.missionQuest, Quest.QuestState.inprogress ).Count < 4 ) {
			// The start time is the current UTC time in seconds since DateTime's epoch. The
			// duration is base plus questLevel times the per-level value; for example, a base of
			// 600 with 60 per level at quest level 3 gives 780 seconds.
			GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers.Add ( new UI_MissionTimerItem.missionTimer ( TimeSpan.FromTicks ( DateTime.UtcNow.Ticks ).TotalSeconds, GlobalGameController.Instance.CurrentGlobalSetting.MISSION_REFRESHTIMERBASE + questLevel * GlobalGameController.Instance.CurrentGlobalSetting.MISSION_REFRESHTIMERPERLEVEL ) );
			var zipper = new PlayerSaveZipper ();
			var questBasic = new Dictionary<string, string> () {
				{ "questBasic", zipper.ZipQuestBasicData () }
				};
			Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData ( questBasic );
		}
	}

	/// <summary>
	/// A timer has expired when its duration minus the time since it was stored is zero or less.
	/// For example, stored at 1000, duration 300, now 1350 gives -50, so it has expired. Expired
	/// timers are collected first and removed afterwards, because removing them inside the for loop
	/// would skip entries.
	/// </summary>
	public void updateMissionTimers ()
	{
		List<UI_MissionTimerItem.missionTimer> itemsToRemove = new List<UI_MissionTimerItem.missionTimer> ();
		for ( int i = 0; i < GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers.Count; i++ ) {
			if ( GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers [ i ].timerDuration - ( TimeSpan.FromTicks ( DateTime.UtcNow.Ticks ).TotalSeconds - GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers [ i ].storedTime ) <= 0 )
				itemsToRemove.Add ( GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers [ i ] );
		}

		foreach ( var mT in itemsToRemove ) {
			GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers.Remove ( mT );
			// Each expired timer activates one random mission. This method does not upload
			// anything.
			activateRandomQuestWithQuestType ( Quest.QuestType.missionQuest );
		}
	}

	/// <summary>
	/// discardID must match a quest in the list. The discarded quest goes back to available before
	/// the random pick runs, so the same quest can be picked again.
	/// </summary>
	public void discardAndGetNewMission ( Quest.QuestType missionType, string discardID )
	{
		var q = getQuestWithID ( discardID );
		q.reset ();
		q.setQuestState ( Quest.QuestState.available );
		activateRandomQuestWithQuestType ( missionType );
		updateServerQuestProgress ();

	}

	/// <summary>
	/// Candidates are available quests of the given type whose questLevel is at or below the save's
	/// currentMissionTier, since comparator -1 means less than or equal.
	/// </summary>
	public void activateRandomQuestWithQuestType ( Quest.QuestType qType )
	{
		var qList = getAllQuestsWith ( qType, Quest.QuestState.available, GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.currentMissionTier, -1 );
		var newQuests = new List<Quest> ();
		foreach ( var q in qList ) {
			var isCurrentlyAvaliable = true;
			if ( q is levelCompleteQuest ) {
				var lcq = q as levelCompleteQuest;
				// For combination or required hero setups, each hero in the sequence must be
				// available. Heroes missing from HeroPool are ignored, and the check stops at the
				// first unavailable hero.
				if ( lcq.myHeroCombinationType == levelCompleteQuest.heroCombinationType.combination || lcq.myHeroCombinationType == levelCompleteQuest.heroCombinationType.required ) {
					foreach ( var heroID in lcq.myHeroSequence ) {
						if ( isCurrentlyAvaliable ) {
							var matchID = heroID;
							var hero = Singleton<HeroPool>.Instance.heros.Find ( her => her.ID == matchID );
							if ( hero != null )
								isCurrentlyAvaliable = hero.available;
						}
					}
				}
			}
			// Weighting: each quest is added questLevel times, so a level 3 quest is three times
			// as likely as a level 1 quest. A quest of level 0 or below is never picked.
			if ( isCurrentlyAvaliable )
				for ( int i = 0; i < q.questLevel; i++ )
					newQuests.Add ( q );
		}

		// When there is no candidate, nothing is activated and no slot is filled.
		if ( newQuests.Count > 0 ) {
			var randQ = newQuests [ UnityEngine.Random.Range ( 0, newQuests.Count ) ];
			randQ.setQuestState ( Quest.QuestState.inprogress );
		}
	}

	/// <summary>
	/// True when any quest lists qID among its prerequisites.
	/// </summary>
	public bool hasSubsequentQuests ( string qID )
	{
		return quests.FindIndex ( q => q.questPreReqs.Contains ( qID ) ) >= 0;
	}

	/// <summary>
	/// questLevelComparator follows isQuestLevelProper: 0 equal, 1 at least, -1 at most, 2 above,
	/// -2 below.
	/// </summary>
	public List<Quest> getAllQuestsWith ( Quest.QuestType qType, Quest.QuestState qState, int questLevel, int questLevelComparator )
	{
		return quests.FindAll ( q => q.getQuestState () == qState && q.questType == qType && isQuestLevelProper ( q.questLevel, questLevel, questLevelComparator ) );
	}

	public List<Quest> getAllQuestsWith ( Quest.QuestType qType, Quest.QuestState qState, int questLevel )
	{
		return quests.FindAll ( q => q.getQuestState () == qState && q.questType == qType && q.questLevel == questLevel );
	}

	public List<Quest> getAllQuestsWith ( Quest.QuestType qType, Quest.QuestState qState )
	{
		return quests.FindAll ( q => q.getQuestState () == qState && q.questType == qType );
	}

	/// <summary>
	/// Matches quests of either type in the given state.
	/// </summary>
	public List<Quest> getAllQuestsWith ( Quest.QuestType qType, Quest.QuestType q2Type, Quest.QuestState qState )
	{
		return quests.FindAll ( q => q.getQuestState () == qState && ( q.questType == qType || q.questType == q2Type ) );
	}

	public List<Quest> getAllQuestsWith ( Quest.QuestState qState )
	{
		return quests.FindAll ( q => q.getQuestState () == qState );
	}



	/// <summary>
	/// Runs overrideQuestStates as a coroutine on this component.
	/// </summary>
	public void StartOverrideQuestStates ( string serverQuestData )
	{
		StartCoroutine ( overrideQuestStates ( serverQuestData ) );
	}

	/// <summary>
	/// Applies the server's list of claimed progress IDs. It first waits until the quest list
	/// exists, server time has been pulled and local progress is loaded.
	/// </summary>
	public IEnumerator overrideQuestStates ( string serverQuestData )
	{
		while ( quests == null || ( !Singleton<PlayFabManager>.Instance.pulledServerTime || !loadedPlayerData ) )
			yield return null;



		var questIDList = JsonWrapper.DeserializeObject<string[]> ( serverQuestData );
		for ( int i = 0; i < questIDList.Length; i++ ) {
			var q = getQuestWithID ( Quest.QuestProgressIdToQuestId ( questIDList [ i ] ) );
			// IDs that match no quest are skipped silently.
			if ( q == null )
				continue;
			// A claimed mission goes back to available with zero progress, so it rejoins the
			// random pool and is not kept as claimed.
			if ( q.questType == Quest.QuestType.missionQuest || q.questType == Quest.QuestType.eliteMissionQuest ) {
				q.setQuestState ( Quest.QuestState.available );
				q.setProgressInteger ( 0 );
			} else if ( q.questType == Quest.QuestType.dailyQuest ) {
				// A daily stays claimed only while no daily reset has happened and the timer has
				// not reached zero. Otherwise it restarts in progress with zero progress.
				if ( !Singleton<PlayFabManager>.Instance.didResetDailies && !Singleton<PlayFabManager>.Instance.timerDidHitZero ) {
					q.setQuestState ( Quest.QuestState.claimed );
				} else {
					q.setQuestState ( Quest.QuestState.inprogress );
					q.setProgressInteger ( 0 );
				}
			} else {
				q.setQuestState ( Quest.QuestState.claimed );
			}
		}

		// Eligible missions are then refreshed and slots filled, and the resulting claimed list
		// and progress are uploaded.
		initMissions ();
		serverUpdateClaimedQuests ();
	}

	#endregion

	#region Claiming

	/// <summary>
	/// Rewards that Reward.isSameReward treats as equal are summed; for example, two quests each
	/// giving 50 of the same currency become a single 100 entry. Offline, only the merge and the
	/// stored lists change, and nothing is sent or claimed.
	/// </summary>
	public void claimQuestList ( List<Quest> claimableQuests )
	{
		List<Reward> combinedCurrencyRewards = new List<Reward> ();
		combinedRewards.Clear ();

		// This stores the caller's list itself, not a copy.
		combinedQuests = claimableQuests;

		foreach ( var q in claimableQuests ) {
			foreach ( var r in q.questReward.rewardList ) {
				var i = combinedCurrencyRewards.FindIndex ( re => Reward.isSameReward ( re, r ) );
				if ( i >= 0 )
					combinedCurrencyRewards [ i ] += r;
				else
					combinedCurrencyRewards.Add ( r );
			}
		}

		if ( !GlobalGameController.Instance.offlineMode ) {
			List<string> CCodes = new List<string> ();
			List<int> CAmounts = new List<int> ();

			List<string> ItemIDs = new List<string> ();
			List<int> ItemAmounts = new List<int> ();

			List<string> QuestIDs = new List<string> ();

			// Random rewards are rolled from the merged list. Currency rewards go out as a
			// currency code and amount, and every other reward goes out as an item ID from
			// ItemPool.
			combinedRewards = Reward.generateRandomRewards ( combinedCurrencyRewards );
			foreach ( var r in combinedRewards ) {
				if ( r.myReward.isCurrency ) {
					CCodes.Add ( Singleton<PlayFabManager>.Instance.CurrencyToCCode ( r.myReward.myRewardType ) );
					CAmounts.Add ( r.myReward.amount );
				} else {
					ItemIDs.Add ( Singleton<ItemPool>.Instance.RewardToItem ( r.myReward ).ItemId );
					ItemAmounts.Add ( r.myReward.amount );
				}
			}

			// The quest ID list is the full claimed set: quests already claimed plus those being
			// claimed now.
			foreach ( var q in quests ) {
				if ( q.getQuestState () == Quest.QuestState.claimed || claimableQuests.Contains ( q ) )
					QuestIDs.Add ( Quest.QuestIdToQuestProgressId ( q.questID ) );
			}

			serverClaimQuest ( CCodes.ToArray (), CAmounts.ToArray (), ItemIDs.ToArray (), ItemAmounts.ToArray (), QuestIDs.ToArray () );
		}
	}


	/// <summary>
	/// Claims every complete quest of either type. The other overloads narrow to one type or cover
	/// all complete quests.
	/// </summary>
	public void claimAllClaimableQuests ( Quest.QuestType questType, Quest.QuestType quest2Type )
	{
		var claimableQuests = getAllQuestsWith ( questType, quest2Type, Quest.QuestState.complete );
		claimQuestList ( claimableQuests );
	}

	public void claimAllClaimableQuests ( Quest.QuestType questType )
	{
		var claimableQuests = getAllQuestsWith ( questType, Quest.QuestState.complete );
		claimQuestList ( claimableQuests );
	}

	public void claimAllClaimableQuests ()
	{
		var claimableQuests = getAllQuestsWith ( Quest.QuestState.complete );
		claimQuestList ( claimableQuests );
	}

	/// <summary>
	/// An unknown ID still leads to a claim call, made with an empty quest list.
	/// </summary>
	public void claimQuest ( string questID )
	{

		List<Quest> claimableQuests = new List<Quest> ();
		var q = quests.Find ( que => que.questID == questID );
		if ( q != null )
			claimableQuests.Add ( q );

		claimQuestList ( claimableQuests );
	}


	#endregion

	#region Advance Quests

	public void updateQuestEvent ( string id )
	{
		if ( onQuestUpdated != null )
			onQuestUpdated ( id );
	}


	/// <summary>
	/// Every advance method follows the same pattern. Only in-progress quests in the matching
	/// bucket are advanced, and each one raises onQuestUpdated. Activity quests of the same type
	/// are then advanced whatever their state, and they raise no event.
	/// </summary>
	public void advanceKillQuests ( DamagableLogic dLogic, LevelMode Mode, int Amount )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.kill );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is KillQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as KillQuest ).Advance ( dLogic, Mode, Amount );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is KillQuest ) {
					( ( a as Activity_Quest ).myQuest as KillQuest ).Advance ( dLogic, Mode, Amount );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as advanceKillQuests, using the collect bucket.
	/// </summary>
	public void advanceCollectQuests ( collectQuest.collectType cType, int Amount )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.collect );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is collectQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as collectQuest ).Advance ( cType, Amount );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is collectQuest ) {
					( ( a as Activity_Quest ).myQuest as collectQuest ).Advance ( cType, Amount );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern, using the levelComplete bucket. Every level result value is passed through to
	/// each quest's Advance.
	/// </summary>
	public void advanceLevelCompleteQuests ( int Amount, HeroSequence hs, levelCompleteQuest.completeType cType, LevelDifficulty LDType, LevelMode LMType,
	                                         BattleController.Result result, int deaths, int skillUsage, int damageTaken, int propsDestroyed,
	                                         int retrievals, int levelRating, int tier )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.levelComplete );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is levelCompleteQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as levelCompleteQuest ).Advance ( Amount, hs, cType, LDType, LMType, result, deaths, skillUsage, propsDestroyed, damageTaken, retrievals, levelRating, tier );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is levelCompleteQuest ) {
					( ( a as Activity_Quest ).myQuest as levelCompleteQuest ).Advance ( Amount, hs, cType, LDType, LMType, result, deaths, skillUsage, propsDestroyed, damageTaken, retrievals, levelRating, tier );
				}
			}
		}
	}

	/// <summary>
	/// questID names the quest that was just completed. It is forwarded to each quest-complete
	/// quest.
	/// </summary>
	public void advanceQuestCompleteQuests ( string questID )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.questComplete );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is questCompleteQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as questCompleteQuest ).Advance ( questID );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is questCompleteQuest ) {
					( ( a as Activity_Quest ).myQuest as questCompleteQuest ).Advance ( questID );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern for fever quests. Only the amount is passed.
	/// </summary>
	public void advanceFeverQuests ( int Amount )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.fever );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is FeverQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as FeverQuest ).Advance ( Amount );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is FeverQuest ) {
					( ( a as Activity_Quest ).myQuest as FeverQuest ).Advance ( Amount );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern for combo quests.
	/// </summary>
	public void advanceComboQuests ( int Amount )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.combo );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is ComboQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as ComboQuest ).Advance ( Amount );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is ComboQuest ) {
					( ( a as Activity_Quest ).myQuest as ComboQuest ).Advance ( Amount );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern for hero death quests.
	/// </summary>
	public void advanceHeroDeathQuests ( int Amount )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.heroDeath );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is heroDeathQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as heroDeathQuest ).Advance ( Amount );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is heroDeathQuest ) {
					( ( a as Activity_Quest ).myQuest as heroDeathQuest ).Advance ( Amount );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern. The research type is passed after the amount.
	/// </summary>
	public void advanceResearchQuests ( int Amount, researchQuest.researchType typeResearch )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.research );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is researchQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as researchQuest ).Advance ( Amount, typeResearch );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is researchQuest ) {
					( ( a as Activity_Quest ).myQuest as researchQuest ).Advance ( Amount, typeResearch );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern for hero skill quests, keyed by hero ID and skill name.
	/// </summary>
	public void advanceHeroSkillQuests ( int heroID, int Amount, string skillname )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.heroSkill );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is HeroSkillQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as HeroSkillQuest ).Advance ( heroID, Amount, skillname );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is HeroSkillQuest ) {
					( ( a as Activity_Quest ).myQuest as HeroSkillQuest ).Advance ( heroID, Amount, skillname );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern. Each quest's Advance receives the effect, the count type and then the amount.
	/// </summary>
	public void advanceBattleEffectQuest ( int Amount, BattleEffectName effect, BattleEffectQuest.countType type )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.battleEffect );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is BattleEffectQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as BattleEffectQuest ).Advance ( effect, type, Amount );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is BattleEffectQuest ) {
					( ( a as Activity_Quest ).myQuest as BattleEffectQuest ).Advance ( effect, type, Amount );
				}
			}
		}
	}

	/// <summary>
	/// Also called from the claim callback to count completed dailies, missions and elite missions.
	/// </summary>
	public void advanceSimpleCounterQuests ( int Amount, SimpleCounterQuest.countType type )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.simpleCounter );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is SimpleCounterQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as SimpleCounterQuest ).Advance ( Amount, type );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is SimpleCounterQuest ) {
					( ( a as Activity_Quest ).myQuest as SimpleCounterQuest ).Advance ( Amount, type );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern for special unique quests.
	/// </summary>
	public void advanceSpecialUniqueQuests ( int Amount, SpecialUniqueQuest.countType type )
	{
		var bucket = questBuckets.Find ( qb => qb.bucketClass == QuestClassification.specialUnique );
		if ( bucket != null ) {
			foreach ( var q in bucket.quests ) {
				if ( q is SpecialUniqueQuest && q.getQuestState () == Quest.QuestState.inprogress ) {
					( q as SpecialUniqueQuest ).Advance ( Amount, type );
					updateQuestEvent ( q.questID );
				}
			}
		}

		foreach ( var eA in Singleton<ActivityPool>.Instance.activities ) {
			foreach ( var a in eA.activities ) {
				if ( a is Activity_Quest && ( a as Activity_Quest ).myQuest is SpecialUniqueQuest ) {
					( ( a as Activity_Quest ).myQuest as SpecialUniqueQuest ).Advance ( Amount, type );
				}
			}
		}
	}

	#endregion

	#region File Management

	/// <summary>
	/// Rebuilds the save's progress list from scratch, one entry per quest in list order. An
	/// existing list is reused after being cleared.
	/// </summary>
	public void savePlayerQuestData ()
	{
		if ( GlobalGameController.Instance.CurrentPlayer.currentSave.questProgress.quests != null )
			GlobalGameController.Instance.CurrentPlayer.currentSave.questProgress.quests.Clear ();
		else
			GlobalGameController.Instance.CurrentPlayer.currentSave.questProgress.quests = new List<QuestProgress> ();
		foreach ( var q in quests ) {
			GlobalGameController.Instance.CurrentPlayer.currentSave.questProgress.quests.Add ( q.creatProgressData () );
		}
	}

	/// <summary>
	/// Must run after the quest list exists, because each entry is matched through getQuestWithID.
	/// The first element of an entry's q array is its progress ID. Entries with an empty q array
	/// are skipped. Unmatched IDs are logged only when quest logging at high degree is enabled.
	/// </summary>
	public void loadPlayerQuestData ()
	{
		if ( GlobalGameController.Instance.CurrentPlayer.currentSave.questProgress.quests == null )
			GlobalGameController.Instance.CurrentPlayer.currentSave.questProgress.quests = new List<QuestProgress> ();

		foreach ( var qpd in GlobalGameController.Instance.CurrentPlayer.currentSave.questProgress.quests ) {
			if ( qpd.q.Length > 0 ) {
				var id = Quest.QuestProgressIdToQuestId ( qpd.q [ 0 ] );
				var q = getQuestWithID ( id );
				if ( q != null )
					q.loadFromProgressData ( qpd );
				else if ( DebugLogUtility.CanDisplayLog ( DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH ) )
					Debug.Log ( "Can't find QuestID(" + id + ") when loading player Data, has it changed?" );
			}
		}

		loadedPlayerData = true;
	}

	/// <summary>
	/// Filters on type and met prerequisites only, whatever state the quest is in.
	/// </summary>
	public List<Quest> getAllQuestsWithTypeAndPrereqsCompleted ( Quest.QuestType type )
	{
		var tempQuests = new List<Quest> ();
		foreach ( var q in quests ) {
			if ( q.preReqsAreCompleted () && type == q.questType )
				tempQuests.Add ( q );
		}

		return tempQuests;
	}

	/// <summary>
	/// Linear search that returns the first quest with this ID, or null.
	/// </summary>
	public Quest getQuestWithID ( string id )
	{
		foreach ( var q in quests ) {
			if ( q.questID == id )
				return q;
		}
		return null;
	}

	/// <summary>
	/// Compares the argument with questID, so it behaves exactly like getQuestWithID.
	/// </summary>
	public Quest getQuestWithName ( string name )
	{
		foreach ( var q in quests ) {
			if ( q.questID == name )
				return q;
		}
		return null;
	}

	/// <summary>
	/// Reads the "quest" configuration file and deserializes it. A null result is only logged, and
	/// only when quest logging allows it. Init and resetData read its pool straight after.
	/// </summary>
	public void LoadQuestDatabase ()
	{
		var configuration = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile ( "quest" );
		questDatabase = XMLIO.Deserialization<QuestDatabase> ( configuration );
		if ( questDatabase == null && DebugLogUtility.CanDisplayLog ( DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH ) ) {
			Debug.LogError ( "Failed to load quest database at path: " + QuestDatabase.path );
		}
	}

	/// <summary>
	/// Writes the database to QuestDatabase.path. Does nothing when no database is loaded.
	/// </summary>
	public void SaveQuestDatabase ()
	{
		if ( questDatabase != null ) {
			XMLIO.Export<QuestDatabase> ( questDatabase, QuestDatabase.path );
		}
	}
	#endregion

	#region Utility


	/// <summary>
	/// Counts quests of every type and state that have exactly this level.
	/// </summary>
	public int getNumberOfQuestsWithLevel ( int level )
	{
		var count = 0;
		foreach ( var q in quests ) {
			if ( q.questLevel == level )
				count++;
		}
		return count;
	}

	/// <summary>
	/// Uses the same comparator codes as isQuestLevelProper. Any other comparator value counts
	/// nothing and returns 0.
	/// </summary>
	public int getNumberOfQuestsWithLevel ( int level, int comparator )
	{
		var count = 0;
		foreach ( var q in quests ) {
			if ( comparator == 0 && q.questLevel == level )
				count++;
			if ( comparator == 1 && q.questLevel >= level )
				count++;
			if ( comparator == -1 && q.questLevel <= level )
				count++;
			if ( comparator == 2 && q.questLevel > level )
				count++;
			if ( comparator == -2 && q.questLevel < level )
				count++;
		}
		return count;
	}

	/// <summary>
	/// For example, questLevel 2, level 3 and comparator -1 return true, because 2 is at most 3.
	/// With comparator 2, the same values return false. Unknown comparator values always return
	/// false.
	/// </summary>
	public bool isQuestLevelProper ( int questLevel, int level, int comparator )
	{
		if ( comparator == 0 && questLevel == level )
			return true;
		if ( comparator == 1 && questLevel >= level )
			return true;
		if ( comparator == -1 && questLevel <= level )
			return true;
		if ( comparator == 2 && questLevel > level )
			return true;
		if ( comparator == -2 && questLevel < level )
			return true;
		return false;
	}
	#endregion




}
