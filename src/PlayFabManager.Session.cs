/*
 * Logs a player in to PlayFab by username and password, registers new accounts, and replays a
 * saved login from stored player metadata. Every successful login goes through
 * GenericOnLoginSuccess, which checks for bans, version lists and maintenance before it sets
 * isLoggedIn, starts data and leaderboard requests, and calls VerifySession. VerifySession asks a
 * cloud script to check the stored sessionTicket. A good reply starts AutoUpdateSessionTicket,
 * which pings the server every 30 real-time seconds while isSessionVerified stays true. A failed
 * check or a restart flag forces the game to quit and stops that coroutine. The code shares
 * combinedPlayerInfo, sessionTicket, currentServerTime, timeValString and the verification request
 * IDs.
 */
using System;
using System.Linq;
using System.Collections;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

using Firebase.Messaging;

public partial class PlayFabManager : Singleton<PlayFabManager>
{
	/// <summary>
	/// Shared success handler for the login calls. It stops early for a banned account, for a
	/// missing or unlisted "version" entry, or for a matching maintenance notice. Only after these
	/// checks does it store login state, fire the follow-up requests and verify the session.
	/// </summary>
	private void GenericOnLoginSuccess(LoginResult result)
	{
		// Stored before the ban check, so a banned account's payload still stays cached here.
		combinedPlayerInfo = result.InfoResultPayload;

		AnalyticsManager.sendLoginFunnelEvent (AnalyticsManager.loginFunnelEvent.Login_Success);
		// A banned login returns before sessionTicket and isLoggedIn are set, so later
		// VerifySession calls return at their guard.
		if (combinedPlayerInfo.AccountInfo.TitleInfo.isBanned.Value)
		{
			hideLoadingPanel();

			Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(Singleton<PlayFabManager>.Instance.GetTranslatedErrorCodeMsg(PlayFabErrorCode.AccountBanned), this, false, false, false, true, true, null, "confirm", null);

			if(LogFailure != null)
			{
				LogFailure(PlayFabErrorCode.AccountBanned);
			}

			return;
		}

		// VerifySession sends this ticket to the cloud script, so it must be set before the call
		// further down.
		sessionTicket = result.SessionTicket;

		Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID = result.InfoResultPayload.AccountInfo.PlayFabId;
		Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedUsername = result.InfoResultPayload.AccountInfo.Username;
		Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedDisplayName = result.InfoResultPayload.AccountInfo.TitleInfo.DisplayName;

		// Swaps a null read-only data map for an empty one, so later lookups on combinedPlayerInfo
		// see an empty map.
		if (combinedPlayerInfo.UserReadOnlyData == null)
		{
			combinedPlayerInfo.UserReadOnlyData = new Dictionary<string, UserDataRecord>();
		}

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
			UnityEngine.Debug.LogFormat("<color=red>[Login]</color> Last Login Date time: {0}", combinedPlayerInfo.AccountInfo.TitleInfo.LastLogin.Value);

		// Seconds since the Unix epoch at last login; a LastLogin of 1970-01-02 00:00 gives 86400
		// seconds. VerifySession and AutoUpdateSessionTicket later overwrite it with the time the
		// server returns.
		currentServerTime = (System.DateTime)combinedPlayerInfo.AccountInfo.TitleInfo.LastLogin - new System.DateTime(1970, 1, 1);

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
			UnityEngine.Debug.LogFormat("<color=red>[Login]</color> Last Login server time:{0}", (currentServerTime).TotalSeconds);

		// Check if the client is the new version.
		string tmpStr = string.Empty;
		string curVersion = Application.version;
		// "version" is a comma-separated list matched by exact string equality, so "1.0.0,1.0.1"
		// accepts only those two strings, and " 1.0.1" with a leading space would not match. A
		// missing or empty entry returns at the else branch with no message and without hiding the
		// loading panel.
		if (combinedPlayerInfo.TitleData.TryGetValue("version", out tmpStr) && !string.IsNullOrEmpty(tmpStr))
		{
			string[] vs = tmpStr.Split(',');
			bool isNewVersion = false;
			foreach(string v in vs)
			{
				if(curVersion.Equals(v))
				{
					isNewVersion = true;
					// playfabTitleData is stored only when the running version is listed.
					playfabTitleData = combinedPlayerInfo.TitleData;
					break;
				}
			}

			// An unlisted version shows the update prompt and ends the login here.
			if(!isNewVersion)
			{
				Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(Singleton<TextDatabase>.Instance.uielementData.pleaseupdate, this, false, true, false, true, true, null, "confirm", null);
				return;
			}
		}
		else
		{
			return;
		}

		// Only show this message once. This information will be store in the client's title data after update.
		tmpStr = string.Empty;
		// "LatestVersion" uses the same matching, but a mismatch only shows the prompt. It passes
		// a different flag and does not return, so the login carries on.
		if(combinedPlayerInfo.TitleData.TryGetValue("LatestVersion", out tmpStr) && !string.IsNullOrEmpty(tmpStr))
		{
			string[] vs = tmpStr.Split(',');
			bool isNewVersion = false;
			foreach(string v in vs)
			{
				if(curVersion.Equals(v))
				{
					isNewVersion = true;
					break;
				}
			}

			if(!isNewVersion)
			{
				Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(Singleton<TextDatabase>.Instance.uielementData.pleaseupdate, this, false, true, false, false, true, null, "confirm", null);
			}
		}

		tmpStr = string.Empty;
		if (combinedPlayerInfo.TitleData.TryGetValue ("MaintenanceInfo", out tmpStr) && !String.IsNullOrEmpty(tmpStr))
		{
			// Try new way.
			try
			{
				// Maintenance blocks the login only when isMaintenance is set, the running version
				// is in versions, and the player's PlayFabId is not in us. A parsed notice that
				// fails any of these lets the login continue without trying the legacy format.
				MTInfo tmpMTInfo = JsonUtility.FromJson<MTInfo>(tmpStr);
				if(tmpMTInfo.isMaintenance
					&& tmpMTInfo.versions.Contains(Application.version)
					&& !tmpMTInfo.us.Contains(this.PlayFabId))
				{
					// Both Chinese languages get msgCN; every other language gets msgEN.
					if (Singleton<TextDatabase>.Instance.currentLanguage == Language.zhCN || Singleton<TextDatabase>.Instance.currentLanguage == Language.zhTW)
					{
						Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(tmpMTInfo.msgCN, this, false, true, false, true, true, null, "confirm", null);
					}
					else
					{
						Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(tmpMTInfo.msgEN, this, false, true, false, true, true, null, "confirm", null);	
					}

					return;
				}
			}
			catch(Exception)
			{
				// Failed to parse. So we try old way.

				// If it's too short, we can't possibly be containing a message
				if(tmpStr.Length > 20)
				{
					// Legacy format is "<Chinese text>;<English text>". It is used only when the
					// string is longer than 20 characters and splits into at least two parts;
					// otherwise the login continues.
					string[] tmpMaintanenceMsg = tmpStr.Split(';');
					if(tmpMaintanenceMsg.Length > 1)
					{
						if (Singleton<TextDatabase>.Instance.currentLanguage == Language.zhCN || Singleton<TextDatabase>.Instance.currentLanguage == Language.zhTW)
						{
							Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(tmpMaintanenceMsg[0], this, false, true, false, true, true, null, "confirm", null);
						}
						else
						{
							Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(tmpMaintanenceMsg[1], this, false, true, false, true, true, null, "confirm", null);					
						}

						return;
					}
				}
			}


		}
			
		// Token registered only after logged in.
		if (Singleton<GlobalGameController>.Instance.isFirebaseReady)
		{
			// Push registration needs the PlayFabId from this login, so it runs only after the
			// checks above have passed.
			RegisterForPush ();
		}

		hideLoadingPanel();
		// VerifySession returns at once unless this flag is true, so it must be set before the
		// VerifySession call below.
		isLoggedIn = true;
			
		if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
			UnityEngine.Debug.Log("Got PlayFabID: " + PlayFabId);


		BackupPlayerData();     
		CleanMessages();             
		Singleton<PlayFabManager>.Instance.getCatalogItems(Singleton<PlayFabManager>.Instance.CatalogName);
		Singleton<PlayFabManager>.Instance.GetFriendsList();
		Singleton<PlayFabManager>.Instance.getTitleNews(100, null);

		// Each statistic gets a top board and a board around this player; Zombie_Score is skipped
		// while ChineseNewYear is activated.
		getTopLeaderboard("Highest_Survival_Phase", 0, UI_RankingPanel.topCount);
		getNearbyLeaderboard("Highest_Survival_Phase", PlayFabManager.Instance.PlayFabId, UI_RankingPanel.nearbyCount);
		getTopLeaderboard("Highest_Survival_Score", 0, UI_RankingPanel.topCount);
		getNearbyLeaderboard("Highest_Survival_Score", PlayFabManager.Instance.PlayFabId, UI_RankingPanel.nearbyCount);
		if(!ChineseNewYear.IsActivated)
		{
			getTopLeaderboard(Statistics.trackedStatistic.Zombie_Score.ToString(), 0, UI_RankingPanel.topCount);
			getNearbyLeaderboard(Statistics.trackedStatistic.Zombie_Score.ToString(), PlayFabManager.Instance.PlayFabId, UI_RankingPanel.nearbyCount);
		}

		getTopLeaderboard(Statistics.trackedStatistic.Battle_Power.ToString(), 0, UI_RankingPanel.topCount);
		getNearbyLeaderboard(Statistics.trackedStatistic.Battle_Power.ToString(), PlayFabManager.Instance.PlayFabId, UI_RankingPanel.nearbyCount);


		getBundleStore();
		InitSkillValueData();

		// Load Special Weeks
		InitSpeicalWeeks();
		// Update gold and dust amounts to stat
		for (int i = 0; i < combinedPlayerInfo.PlayerStatistics.Count; i++)
		{
			// Copies each non-null server statistic into Statistics. Entries that map to S_None
			// are ignored, and the flag set after the loop records that this copy is done.
			if (combinedPlayerInfo.PlayerStatistics[i] != null)
			{
				Statistics.trackedStatistic tmpTrackStat = Singleton<Statistics>.Instance.statValueToTrackedStatistic(combinedPlayerInfo.PlayerStatistics[i]);
				if (tmpTrackStat != Statistics.trackedStatistic.S_None)
				{
					Singleton<Statistics>.Instance.serverSetValue(tmpTrackStat, combinedPlayerInfo.PlayerStatistics[i].Value);
				}
			}
		}

		Singleton<Statistics>.Instance.initializedWithServerStats = true;

		//deserialize level played amount
		UserDataRecord playFabTimestampData;
		// "PlayedToday" holds the level play counts; when the key is absent the counts are left as
		// they are.
		if (result.InfoResultPayload.UserReadOnlyData != null && result.InfoResultPayload.UserReadOnlyData.TryGetValue ("PlayedToday", out playFabTimestampData)) {
			DeserializeLevelPlayedAmountData (playFabTimestampData.Value);			
		}

		//get halloween scoreboard
		if (SpecialWeeks.ActivatedWeeksAmount > 0) {
			string weekKey = SpecialWeeks.GetFirstActivatedWeekKey ();
			// The first activated special week only decides whether the fixed "Halloween_Score"
			// boards are fetched; its key is not used to name them.
			if(SpecialWeeks.IsSpecialWeekActivated(weekKey))
			{
				getTopLeaderboard ("Halloween_Score", 0, UI_RankingPanel.topCount);
				getNearbyLeaderboard ("Halloween_Score", PlayFabManager.Instance.PlayFabId, UI_RankingPanel.nearbyCount);
			}
		}

		// Init badges info at the client
		string honorBadgePlayerData = null;
		// When "HonorBadges" is absent, TryGetValue leaves null, and Initialize receives null.
		combinedPlayerInfo.TitleData.TryGetValue("HonorBadges", out honorBadgePlayerData);
		Singleton<GlobalGameController>.Instance.CurrentHonorBadgeManager.Initialize (honorBadgePlayerData);


		if (Singleton<GlobalGameController>.Instance.isFirebaseReady)
		{
			// Register FCM Events
			FirebaseMessaging.TokenReceived += OnTokenReceived;
			FirebaseMessaging.MessageReceived += OnMessageReceived;
		}


		// The newDevice flag is ignored at login, while server and internal restart flags are
		// honoured.
		VerifySession(requireRestartOnDifferentDevice:false, checkInternalTitleDataForRestart:true);
		CosumeDuplicatedHero(false);
		AddPendingSuperdust ();
		GetBurstChance ();

		if(ebh != null)
		{
			// ebh is called with false once all login steps have been started.
			ebh(false);
		}
	}

	private void GenericOnLoginFailed(PlayFabError error)
	{
		// Hides the loading panel and hands the PlayFab error code to LogFailure when one is
		// registered.
		hideLoadingPanel ();

		if(LogFailure != null)
		{
			LogFailure(error.Error);
		}
	}

	// Notification
	private void RegisterForPush()
	{
		// Needs both a push token and a PlayFabId; when either is empty it returns without sending
		// a request.
		if (String.IsNullOrEmpty (pushToken) || String.IsNullOrEmpty (Singleton<PlayFabManager>.Instance.PlayFabId))
			return;

		var request = new AndroidDevicePushNotificationRegistrationRequest { DeviceToken = pushToken, SendPushNotificationConfirmation = true, ConfirmationMessage = "Push notifications registered successfully" };
		PlayFabClientAPI.AndroidDevicePushNotificationRegistration(request, OnPfAndroidReg, OnPfFail);
	}

	private void OnPfAndroidReg(AndroidDevicePushNotificationRegistrationResult result)
	{
		if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
			UnityEngine.Debug.Log("PlayFab: Push Registration Successful");
	}

	private void OnPfFail(PlayFabError error)
	{
		// Failures are only logged, at HIGH log level.
		if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
			UnityEngine.Debug.Log("PlayFab: api error: " + error.GenerateErrorReport());
	}

	public void VerifySession(bool showLoadingPanel = false, bool requireRestartOnDifferentDevice = false, bool checkServerTitleDataForRestart = true, bool checkInternalTitleDataForRestart = true)
	{
		// Skips the check after a forced quit, while another check is pending, or before login,
		// and marks the session unverified in each case.
		if (Singleton<GlobalGameController>.Instance.ForceQuit || this.HasOngoingSessionVerificationRequest || !this.isLoggedIn)
		{
			isSessionVerified = false;
			return;
		}

		// The frame count tags this request. A reply clears currentVerifySessionRequestId back to
		// -1 only while no newer request has replaced it, and nullifiedSessionRequestIdList is
		// matched against this same ID.
		int requestId = currentVerifySessionRequestId = UnityEngine.Time.frameCount;

		// Setting this false also ends an AutoUpdateSessionTicket loop at its next check, after
		// its current wait.
		isSessionVerified = false;

		if (showLoadingPanel) {
			displayLoadingPanel(false);
		}

		PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
		{
			FunctionName = "VerifySessionTicket",
			FunctionParameter = new {
				ticket = sessionTicket,
				uuid = PlayFabSettings.DeviceUniqueIdentifier,
				clientVersion = Application.version,
				checkServerRestart = "true",
				checkPlayerVerify = "true",
			},
			GeneratePlayStreamEvent = true
		}, (sessionResult) =>
		{	
			// After a forced quit the reply is dropped, and the loading panel is not hidden.
			if(Singleton<GlobalGameController>.Instance.ForceQuit)
			{
				return;
			}

			if (showLoadingPanel) {
				this.hideLoadingPanel();
			}

			if(currentVerifySessionRequestId == requestId)
			{
				currentVerifySessionRequestId = -1;
			}

			JsonObject result = (JsonObject)sessionResult.FunctionResult;   
		
			// Obtain server time
			object tmpTimeObj; 
			// When "serverTime" is missing, ToString on null throws. The exception is logged, and
			// the previous timeValString is parsed below.
			try {
				result.TryGetValue("serverTime", out tmpTimeObj);
				timeValString = tmpTimeObj.ToString();
			} catch (Exception exception) {
				UnityEngine.Debug.LogError (exception);
			}

			// remove decimals
			int dotIndex = timeValString.LastIndexOf(".");
			if (dotIndex >= 0) {
				timeValString = timeValString.Substring(0, timeValString.LastIndexOf("."));
			}

			int time = int.Parse(timeValString);
			currentServerTime = TimeSpan.FromSeconds(double.Parse(timeValString));
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
				UnityEngine.Debug.LogFormat("<color=red>[VerifySession]</color>:Server Time is {0}", time);

			object tmpObj;
			// A code of "0" means the ticket is valid. Any other code, or no code, goes to the
			// else branch, which forces a quit.
			if (result.TryGetValue("code", out tmpObj) && tmpObj.ToString() == "0") 
			{
				object restartObj;
				object serverRestartObj;
				object playerRestartObj;
				
				bool shouldRestart = false;
				bool serverRestart = false;
				bool playerRestart = false;
				
				// The server is always asked to check restarts. These parameters only decide which
				// reply flags the client acts on, and each flag counts only when its value's text
				// is "true".
				if (requireRestartOnDifferentDevice)
				{
					shouldRestart = result.TryGetValue ("newDevice", out restartObj) && restartObj.ToString () == "true";
				}
				
				// Check if player needs to restart
				if (checkServerTitleDataForRestart)
				{
					serverRestart = result.TryGetValue("serverRestart", out serverRestartObj) && serverRestartObj.ToString() == "true";
				}

				if (checkInternalTitleDataForRestart)
				{
					playerRestart = result.TryGetValue("playerRestart", out playerRestartObj) && playerRestartObj.ToString() == "true";
				}
				
				// The restart check comes before the nullified check, so a restart flag forces a
				// quit even for a request that has been nullified.
				if (shouldRestart || serverRestart || playerRestart) 
				{
					isSessionVerified = false;
					// Popup Window.
					// Should let the server send message.
					UnityEngine.Time.timeScale = 0f;
					string currentLanguageString = string.Empty;
					bool getMessageToDisPlay = false;
					if(serverRestart || playerRestart)
					{
						object serverMsgObj;
						if (result.TryGetValue("msg", out serverMsgObj) && !string.IsNullOrEmpty(serverMsgObj.ToString()))
						{
							try
							{
								object currentLanMsg;
								// The server message is a JSON object keyed by the Language enum
								// name, such as "zhCN". If the cast fails or the key is missing,
								// the local text below is used instead.
								JsonObject msgJson = (JsonObject)serverMsgObj;
								if(msgJson.TryGetValue(Singleton<TextDatabase>.Instance.currentLanguage.ToString(), out currentLanMsg))
								{
									currentLanguageString = currentLanMsg.ToString();
									getMessageToDisPlay = true;
								}
							}
							catch (Exception exception)
							{
								UnityEngine.Debug.LogError (exception);
							}
						}
					}
					
					if(!getMessageToDisPlay)
					{
						// A new device gets the restart text; both server and player restarts
						// share the serverRestart text.
						if(shouldRestart)
						{
							currentLanguageString = Singleton<TextDatabase>.Instance.uielementData.info_playfab_verifySession_restart;
						}
						else if(serverRestart) // Server ask to restart
						{
							currentLanguageString = Singleton<TextDatabase>.Instance.uielementData.info_playfab_verifySession_serverRestart;
						}
						else // serverRestart Can be also triggered by player's server not up to date
						{
							currentLanguageString = Singleton<TextDatabase>.Instance.uielementData.info_playfab_verifySession_serverRestart;
						}
					}
					
					Singleton<UIGlobalCanvas>.Instance.sessionLog.ShowLog(currentLanguageString, false, false, false, true, null, "confirm", null, null);
					UnityEngine.Debug.LogErrorFormat(currentLanguageString);
					Singleton<GlobalGameController>.Instance.SetForceQuit();

					if (autoUpdateSessionTicketCoroutine != null)
					{
						this.StopCoroutine(autoUpdateSessionTicketCoroutine);
						autoUpdateSessionTicketCoroutine = null;
					}
				} 
				else if(nullifiedSessionRequestIdList.Contains(requestId))
				{
					// This request is nullified. Do nothing.
					nullifiedSessionRequestIdList.Remove(requestId);
					
					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
						UnityEngine.Debug.LogErrorFormat("Failed to verify session. The last login is nullified.");
				}
				else 
				{
					isSessionVerified = true;
					
					// Restart auto update session coroutine
					if (autoUpdateSessionTicketCoroutine != null)
					{
						// Any running loop is stopped first, so only one update loop runs at a
						// time.
						this.StopCoroutine(autoUpdateSessionTicketCoroutine);
					}
					autoUpdateSessionTicketCoroutine = this.StartCoroutine(AutoUpdateSessionTicket());

					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
						UnityEngine.Debug.Log("Your session is verified.");
				}

			} 
			else 
			{
				isSessionVerified = false;
				string warningMessage = Singleton<TextDatabase>.Instance.uielementData.info_playfab_verifySession_fail;

				// Any failure code shows the session dialog and forces a quit.
				Singleton<UIGlobalCanvas>.Instance.sessionLog.ShowLog(warningMessage, false, false, false, true, null, "confirm", null, null);
				Singleton<GlobalGameController>.Instance.SetForceQuit();

				if (autoUpdateSessionTicketCoroutine != null)
				{
					this.StopCoroutine(autoUpdateSessionTicketCoroutine);
					autoUpdateSessionTicketCoroutine = null;
				}
				
				if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGHEST))
					UnityEngine.Debug.LogErrorFormat("Failed to verify session. The account is logged in on another device.");
			}
		}, (error) =>
		{
			if(Singleton<GlobalGameController>.Instance.ForceQuit)
			{
				return;
			}
			
			// A nullified request is removed and nothing else happens, so the loading panel stays
			// shown and currentVerifySessionRequestId is not reset.
			if(nullifiedSessionRequestIdList.Contains(requestId))
			{
				// This request is nullified. Do nothing.
				nullifiedSessionRequestIdList.Remove(requestId);
			}
			else
			{
				if (showLoadingPanel) {
					this.hideLoadingPanel();
				}

				if(currentVerifySessionRequestId == requestId)
				{
					currentVerifySessionRequestId = -1;
				}

				// Network-level failures retry rather than quit; reply-level failures are handled
				// in the success callback above.
				RetryVerifySession(requireRestartOnDifferentDevice, Singleton<TextDatabase>.Instance.uielementData.info_playfab_verifySession_fail_internet);
				UnityEngine.Debug.LogErrorFormat("Failed to verify session. Error: {0}. Details: {1}", error.ErrorMessage, error.ErrorDetails);
			}
		});
	}

	private void RetryVerifySession(bool requireRestartOnDifferentDevice, string logInfo)
	{
		// In "MapCore" the player sees a retry dialog, and the retry shows the loading panel.
		// Elsewhere the retry is handed to DelayedAction with 10.0f and no dialog.
		if(GlobalGameController.currentScene == "MapCore")
		{
			Singleton<UIGlobalCanvas>.Instance.sessionLog.ShowLog(logInfo, false, true, false, true, () => {
				VerifySession(true, requireRestartOnDifferentDevice);
				Singleton<UIGlobalCanvas>.Instance.sessionLog.HideLog();
			}, Singleton<TextDatabase>.Instance.uielementData.retry, null, null);
		}
		else
		{
			this.StartCoroutine(DelayedAction(10.0f, () => {
				VerifySession(false, requireRestartOnDifferentDevice);
			}));
		}
	}

	IEnumerator AutoUpdateSessionTicket()
	{
		// WaitForSecondsRealtime ignores timeScale, so the pings continue while a restart dialog
		// has set it to 0.
		float time = 30.0f;
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "UpdateSessionTicket",
			FunctionParameter = new {
				action = "active"
			},
			GeneratePlayStreamEvent = true
		};

		// One request is sent per interval whether or not earlier replies have arrived. Errors are
		// ignored, and a reply's "time" value overwrites currentServerTime with the same decimal
		// stripping as VerifySession.
		while (isSessionVerified) 
		{
			PlayFabClientAPI.ExecuteCloudScript(request, (result)=>{
				JsonObject res = (JsonObject)result.FunctionResult;
				// Update server time in seconds
				object tmpTimeObj;
				res.TryGetValue("time", out tmpTimeObj);
				timeValString = tmpTimeObj.ToString();

				// remove decimals
				int dotIndex = timeValString.LastIndexOf(".");
				if (dotIndex >= 0) {
					timeValString = timeValString.Substring(0, timeValString.LastIndexOf("."));
				}

				int serverTime = int.Parse(timeValString);
				currentServerTime = TimeSpan.FromSeconds(double.Parse(timeValString));
				if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
					UnityEngine.Debug.LogFormat("<color=red>[UpdateSession]</color>:Server Time is {0}", serverTime);
			}, (error)=>{});
			yield return new WaitForSecondsRealtime(time);
		}
	}

	public void PauseSessionTicket()
	{
		// Sends "pause" without waiting for the reply; both callbacks are empty.
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "UpdateSessionTicket",
			FunctionParameter = new {
				action = "pause"
			},
			GeneratePlayStreamEvent = true
		};

		PlayFabClientAPI.ExecuteCloudScript(request, 
			(result) => {}, 
			(error) => {});
	}

	public void EndSessionTicket()
	{
		// Sends "end" the same way, ignoring both the result and any error.
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "UpdateSessionTicket",
			FunctionParameter = new {
				action = "end"
			},
			GeneratePlayStreamEvent = true
		};

		PlayFabClientAPI.ExecuteCloudScript(request, 
			(result) => {}, 
			(error) => {});
	}

	public void AutoLoginWithPlayfab()
	{
		// Chooses how to replay the login from the saved metadata and needs a non-empty savedID.
		// nativeSocial and deviceId take priority. Any other method uses the saved username and
		// password when both are present, and otherwise reports AccountNotFound.
		PlayerMetaInfo currentMetaInfo = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo;

		if (!String.IsNullOrEmpty (currentMetaInfo.savedID)) 
		{
			if (currentMetaInfo.loginMethod == PlayerMetaInfo.LoginMethod.nativeSocial) 
			{
				LoginWithNativeSocialPlatform ();
			}	
			else if (currentMetaInfo.loginMethod == PlayerMetaInfo.LoginMethod.deviceId) 
			{
				LoginWithDeviceId ();
			} 
			else if (!String.IsNullOrEmpty ( currentMetaInfo.savedUsername ) && !String.IsNullOrEmpty( currentMetaInfo.savedPassword ))
			{
				Singleton<PlayFabManager>.Instance.LoginWithPlayfab(currentMetaInfo.savedUsername, currentMetaInfo.savedPassword);
			}
			else if(LogFailure != null)
			{
				LogFailure(PlayFabErrorCode.AccountNotFound);
			}
		} 
		else if(LogFailure != null)
		{
			LogFailure(PlayFabErrorCode.AccountNotFound);
		}
	}

	public void LoginWithPlayfab(string _name, string _password)
	{
		// An empty name reports AccountNotFound without sending a request.
		if (String.IsNullOrEmpty (_name)) {
			UnityEngine.Debug.LogError ("Failed to login. The input user name is empty.");

			if(LogFailure != null)
			{
				LogFailure(PlayFabErrorCode.AccountNotFound);
			}
			return;
		}
			
		// The password is saved before the request, so it stays stored even if this attempt fails.
		Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedPassword = _password;
		AnalyticsManager.sendLoginFunnelEvent (AnalyticsManager.loginFunnelEvent.Login_Start);	
		PlayFabClientAPI.LoginWithPlayFab(new LoginWithPlayFabRequest()
		{
			TitleId = TitleID,
			Username = _name,
			Password = _password,
			InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
			{
				GetUserVirtualCurrency = true,		
				GetUserInventory = true,
				GetUserData = true,
				GetUserAccountInfo = true,
				GetUserReadOnlyData = true,
				GetPlayerStatistics = true,
				GetPlayerProfile = true,
				GetTitleData = true,
				ProfileConstraints = new PlayerProfileViewConstraints {
					ShowDisplayName = true,
					ShowLastLogin = true,
					ShowTotalValueToDateInUsd = true
				}
			}
		}, (result) =>
		{
			// Marks the login as PlayFab, so AutoLoginWithPlayfab later takes the username and
			// password branch.
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.loginMethod = PlayerMetaInfo.LoginMethod.playfab;
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.useSocialAccount = false;
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.useDeviceId = false;
			
			GenericOnLoginSuccess(result); 
		}, delegate(PlayFabError error) {
			// With the auth panel open the failure goes straight to LogFailure. Otherwise a dialog
			// offers a retry with the same credentials, and its last callback reports the failure.
			if (Singleton<UIGlobalCanvas>.Instance.uiAuthPanel.IsOpened)
			{
				GenericOnLoginFailed(error);
			}
			else
			{
				string message;
				// Looks up a message keyed by the error name, such as "warning_AccountNotFound",
				// and falls back to the generic login error plus the code.
				if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("warning_" + error.Error.ToString(), out message)) 
				{
					message = string.Format("{0}\n{1}", Singleton<TextDatabase>.Instance.uielementData.error_login, error.Error);
				}
		
				Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(message, this, false, false, false, false, true, () => {
					   LoginWithPlayfab(_name, _password);
				},
				Singleton<TextDatabase>.Instance.uielementData.retry, 
				() => {
					GenericOnLoginFailed(error);
				});
			}
	
		});
	}

	public void registerWithPlayfab(string rUsername, string rPassword, string displayName)
	{																	
		// Only username and password are required, so no email is sent.
		var request = new RegisterPlayFabUserRequest()
		{
			TitleId = TitleID,
			Password = rPassword,
			Username = rUsername,
			DisplayName = displayName,
			RequireBothUsernameAndEmail = false,
		};

		// The loading panel stays up after success, until the login started by
		// AutoLoginWithPlayfab hides it.
		displayLoadingPanel(true);

		PlayFabClientAPI.RegisterPlayFabUser(request, (result) => {

			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID = result.PlayFabId;
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedUsername = rUsername;

			// If .savedDisplayName is already filled, it means the user has entered a display name before (AUTH_NAME).
			if (string.IsNullOrEmpty(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedDisplayName))
			{
				Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedDisplayName = displayName;
			}

			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedPassword = rPassword;
			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				UnityEngine.Debug.Log("Register a new account with username: " + rUsername);

			// Logs in with the credentials just saved, as long as loginMethod is neither
			// nativeSocial nor deviceId.
			AutoLoginWithPlayfab();

		}, (error) =>{

			hideLoadingPanel();

			// Not a valid login
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID = string.Empty;
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedUsername = string.Empty;

			// Callback
			if(ebo != null)
			{
				ebo(error.Error);
			}

			string tMStr;
			// The same "warning_" lookup as login, falling back to PlayFab's own error message and
			// details.
			if(!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("warning_" + error.Error.ToString(), out tMStr))
			{
				tMStr = String.Format("Failed to login. Error: {0}. Details: {1}", error.ErrorMessage, error.ErrorDetails);
			}


			Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(tMStr, this, false, false, false, false, true, null, "confirm", null);

			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				UnityEngine.Debug.LogError("Failed to register a new account with username: " + rUsername + ". Error: " + error.ErrorMessage + ". Details:" + error.ErrorDetails);
		});
	}
}
