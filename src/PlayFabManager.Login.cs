/*
 * Signs a player in to PlayFab by a custom id, a saved or newly generated device id, an iOS device
 * id, or a native social account, and wraps the client calls made after sign-in: Game Center
 * linking, adding a username and password, level-finish reporting, receipt validation, account
 * recovery, coupons, messages and ad checks. Every login request asks for the same combined player
 * info bundle and sends success into GenericOnLoginSuccess, so handling of the login result is
 * shared. The device-id and Game Center paths write the login method into the current player's
 * meta info before calling that shared handler. Native social login runs a timer coroutine next to
 * the platform authenticate call, and the two meet at the receivedAuthenticateCallback flag.
 * Level-finish reporting keeps its built payload in levelFinishParameter so a retry can resend it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;
using Action = System.Action;
using PlayFab.Json;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using System.Globalization;

public partial class PlayFabManager : Singleton<PlayFabManager> {
    /// <summary>
    /// Clears useSocialAccount before anything else, so even the empty-id early return leaves the
    /// player marked as not using a social account.
    /// </summary>
    public void LoginWithCustomId(string _id) {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.useSocialAccount = false;

        // A null or empty id is reported through LogFailure as AccountNotFound, and no request is
        // sent; LogFailure may have no subscribers, hence the null check.
        if (string.IsNullOrEmpty(_id)) {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
                Debug.LogError("Failed to login. The input custom id is empty.");
            if (LogFailure != null)
                LogFailure(PlayFabErrorCode.AccountNotFound);
            return;
        }

        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
            Debug.Log("Start login playfab with custom id: " + _id);

        // CreateAccount = true makes PlayFab create an account for a custom id it has not seen
        // instead of failing. The InfoRequestParameters bring currency, inventory, user data,
        // statistics, profile and title data back with the login result, so no separate fetches
        // are needed after sign-in.
        var request = new LoginWithCustomIDRequest {
            TitleId = TitleID,
            CustomId = _id,
            CreateAccount = true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams {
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
        };
		
		// Sent before the request, so each attempt, retries included, logs its own Login_Start.
		AnalyticsManager.sendLoginFunnelEvent (AnalyticsManager.loginFunnelEvent.Login_Start);

        // Failures do not reach GenericOnLoginFailed on this path; each error restarts the whole
        // login through RetryLoginWithCustomId, and this repeats for as long as errors come back.
        PlayFabClientAPI.LoginWithCustomID(request,
            GenericOnLoginSuccess,
            error => StartCoroutine(RetryLoginWithCustomId(_id, error)));
    }

    /// <summary>
    /// The error is passed in but not inspected, so every failure kind gets the same two-second
    /// wait.
    /// </summary>
    private IEnumerator RetryLoginWithCustomId(string id, PlayFabError error) {
        // wait 2 secs and retry
        yield return new WaitForSeconds(2);
        // Re-entering the public method rebuilds the request and clears useSocialAccount again.
        LoginWithCustomId(id);
    }
	    
    /// <summary>
    /// Sends the OS and device model from SystemInfo along with the id; its success goes straight
    /// to the shared handler without recording a login method in meta info.
    /// </summary>
    void LoginWithIOSDeviceId(string deviceId) {
        var request = new LoginWithIOSDeviceIDRequest {
            TitleId = TitleID,
            OS = SystemInfo.operatingSystem,
            DeviceModel = SystemInfo.deviceModel,
            DeviceId = deviceId,
            CreateAccount = true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams {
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
        };
        AnalyticsManager.sendLoginFunnelEvent (AnalyticsManager.loginFunnelEvent.Login_Start);

        PlayFabClientAPI.LoginWithIOSDeviceID(request,
            result => GenericOnLoginSuccess(result),
            GenericOnLoginFailed);
    }

    /// <summary>
    /// The device identifier is sent as a PlayFab custom id, so it shares the account space used by
    /// LoginWithCustomId; reusing savedDeviceId keeps the player on the same account across
    /// launches.
    /// </summary>
    public void LoginWithDeviceId()
    {
		string deviceUniqueIdentifier = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedDeviceId;
		// With no saved id a new GUID is made. It is only stored in the success callback, so if
		// the first attempt fails, the next call generates a different GUID.
		if (string.IsNullOrEmpty(deviceUniqueIdentifier))
			deviceUniqueIdentifier = GenerateUniqueIdentifier();

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
			Debug.Log("Start login playfab with device id: " + deviceUniqueIdentifier);
		
        var request = new LoginWithCustomIDRequest {
            TitleId = TitleID,
			CustomId = deviceUniqueIdentifier,
            CreateAccount = true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams {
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
        };
		
		AnalyticsManager.sendLoginFunnelEvent (AnalyticsManager.loginFunnelEvent.Login_Start);

        PlayFabClientAPI.LoginWithCustomID(request,
            result => {
                // Meta info is updated before GenericOnLoginSuccess runs, so the shared handler
                // already sees deviceId as the login method and the id saved.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.loginMethod = PlayerMetaInfo.LoginMethod.deviceId;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.useDeviceId = true;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedDeviceId = deviceUniqueIdentifier;
                GenericOnLoginSuccess(result);
            },
            GenericOnLoginFailed);
    }
	
	/// <summary>
	/// Guid.ToString() with no format argument gives the 36-character hyphenated form, 32 hex
	/// digits in groups of 8-4-4-4-12.
	/// </summary>
	private string GenerateUniqueIdentifier()
	{
		Guid g = Guid.NewGuid();
		string GuidString = g.ToString();
		return GuidString;
	}

    public void LoginWithNativeSocialPlatform() {
        // The timer coroutine starts before Authenticate, so it is already watching
        // receivedAuthenticateCallback when the platform answers; tryAuthenticateSocialTimes
        // counts each such attempt.
        if (!Social.localUser.authenticated) {
            StartCoroutine(AuthenticateSocialTimerCoroutine());
            Social.localUser.Authenticate(ProcessNativeSocialAuthenticate);
            tryAuthenticateSocialTimes++;
        }
        else {
            LoginPlayfabWithSocialAccount();
        }
    }

    /// <summary>
    /// The first wait ends on whichever comes first: the on-screen keyboard appears, the
    /// authenticate callback arrives, or the timer reaches authenciateSocialTime. Only the timeout
    /// case informs the auth panel.
    /// </summary>
    private IEnumerator AuthenticateSocialTimerCoroutine() {
        bool authenticateSocialTimeout = false;
        float timer = 0;
        yield return new WaitUntil(() => {
            if (TouchScreenKeyboard.visible) return true;
            if (receivedAuthenticateCallback) return true;
            if (timer >= authenciateSocialTime) {
                authenticateSocialTimeout = true;
                Singleton<UIGlobalCanvas>.Instance.uiAuthPanel.OnNativeSocialAuthenticateTimeout();
                return true;
            }

            // Time.deltaTime is added once per frame, so the limit is measured in scaled game
            // seconds; at 60 frames per second each check adds about 0.0167.
            timer += Time.deltaTime;
            return false;
        });
        // After a timeout the coroutine keeps waiting, with no limit, for a late callback or the
        // keyboard. A late callback hides this object's log entry only if the user did end up
        // authenticated, while the keyboard always hides it.
        if (authenticateSocialTimeout) {
            yield return new WaitUntil(() => {
                if (receivedAuthenticateCallback) {
                    if (Social.localUser.authenticated) Singleton<UIGlobalCanvas>.Instance.HideMyLog(this);
                    return true;
                }
                if (TouchScreenKeyboard.visible) {
                    Singleton<UIGlobalCanvas>.Instance.HideMyLog(this);
                    return true;
                }
                return false;
            });
        }
    }
    
    /// <summary>
    /// Raised after native social authentication complete,
    /// Success = true: Try to log in playfab using social account
    /// Success = false: Hide the loading panel
    /// </summary>
    /// <param name="success"></param>
    /// <param name="msg"></param>
    private void ProcessNativeSocialAuthenticate(bool success, string msg) {
        // Set first so the timer coroutine stops waiting whatever the outcome below, including the
        // already-logged-in return.
        receivedAuthenticateCallback = true;
        Debug.LogFormat("On native social authenticate: {0}. msg: {1}", success, msg);
        // An already logged-in session ignores the callback, which also skips the panel hiding and
        // the finish event.
        if (isLoggedIn) return;

        // A non-empty local user id overrides a false success flag. Reading Social.localUser can
        // throw; that is logged and success stays as the platform reported it.
        try {
            if (!string.IsNullOrEmpty(Social.localUser.id)) {
                success = true;
            }
        }
        catch (Exception e) {
            Debug.LogError("Failed to check local user id:" + e);
        }
        
        if (success) {
            Debug.LogFormat("User {0} {1} try to log in native social platform", Social.localUser.id, Social.localUser.userName);
            LoginPlayfabWithSocialAccount();
        }
        else {
            hideLoadingPanel();
            Debug.LogErrorFormat("User failed to sign in native social platform");
        }
        
        // The error text is chosen even when success is true. A msg containing "cancel" in any
        // letter case maps to error_gc_cancel, and anything else maps to error_gc_connection.
        string errMsg = string.Empty;
        if (msg.ContainsString("cancel", StringComparison.OrdinalIgnoreCase)) {
            errMsg = Singleton<TextDatabase>.Instance.uielementData.error_gc_cancel;
        }
        else errMsg = Singleton<TextDatabase>.Instance.uielementData.error_gc_connection;
        
        // Subscribers get both the final success flag and the chosen text and decide themselves
        // whether to show it.
        if (OnProcessNativeSocialAuthenticateFinish != null)
            OnProcessNativeSocialAuthenticateFinish(success, errMsg);
    }

    public void LoginPlayfabWithSocialAccount() {
        try {
            if (LogFailure != null)
                LogFailure(PlayFabErrorCode.AccountNotFound);
        }
        catch {
            if (LogFailure != null)
                LogFailure(PlayFabErrorCode.UnknownError);
        }
    }

    /// <summary>
    /// Uses Social.localUser.id as the Game Center player id, so native authentication must have
    /// succeeded first. On success it records nativeSocial and clears useDeviceId before the shared
    /// handler runs.
    /// </summary>
    void LoginWithGameCenter() {
        var request = new LoginWithGameCenterRequest {
            TitleId = TitleID,
            PlayerId = Social.localUser.id,
            CreateAccount = true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams {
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
        };
		
		AnalyticsManager.sendLoginFunnelEvent (AnalyticsManager.loginFunnelEvent.Login_Start);

        PlayFabClientAPI.LoginWithGameCenter(request,
            result => {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.loginMethod = PlayerMetaInfo.LoginMethod.nativeSocial;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.useDeviceId = false;
                GenericOnLoginSuccess(result);
            },
            GenericOnLoginFailed);
    }

    public void LinkWithGameCenter(Action<LinkGameCenterAccountResult, PlayFabError> callback = null) {
        // Returns without calling the callback when the social user is not authenticated, so a
        // caller waiting on the callback hears nothing in that case.
        if (!Social.localUser.authenticated) return;

        // The try only covers exceptions thrown while the request is built and sent; server
        // failures arrive through the error lambda. A caught exception is logged and the callback
        // is not called.
        try {
            var request = new LinkGameCenterAccountRequest {
                GameCenterId = Social.localUser.id
            };
            PlayFabClientAPI.LinkGameCenterAccount(request,
                result => {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
                        Debug.Log("Player has linked to game center account");
                    // The callback gets exactly one non-null argument: the result on success, or
                    // the error on failure.
                    if (callback != null) callback(result, null);
                },
                error => {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("Player failed to link to game center account");
                    if (callback != null) callback(null, error);
                });
        }
        catch {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
                Debug.LogError("Failed to link game center");
        }
    }

    /// <summary>
    /// Add users name password to play character which doesnot have it.
    /// playfab requires your username to be between 3 and 20 characters (simple ascii alphanumeric only).
    /// playfab requires your email to be valid.
    /// playfab requires your to be between 6 and 100 characters
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    /// <param name="email"></param>
    public void AddUserNamePassword(string userName, string password, string email, Action<AddUsernamePasswordResult, PlayFabError> OnAddUserNamePassword) {
        // Runs only when the logged-in account has no username yet; otherwise nothing is sent and
        // the callback is never called. combinedPlayerInfo must already hold account info from a
        // login.
        if (string.IsNullOrEmpty(combinedPlayerInfo.AccountInfo.Username)) {
            var request = new AddUsernamePasswordRequest {
                Username = userName,
                Password = password,
                Email = email
            };

            PlayFabClientAPI.AddUsernamePassword(request, result => {
                // The saved username is taken from the server result, while the password and email
                // saved are the values passed in.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedUsername = result.Username;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedPassword = password;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedEmail = email;

                // Records username and password as the login method and clears both the device-id
                // and social flags, so later logic no longer treats the player as a device-id or
                // social player.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.useDeviceId = false;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.useSocialAccount = false;

                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.loginMethod = PlayerMetaInfo.LoginMethod.playfab;

                if (OnAddUserNamePassword != null)
                    OnAddUserNamePassword(result, null);
            }, error => {
                if (OnAddUserNamePassword != null)
                    OnAddUserNamePassword(null, error);
            });
        }
    }

    public void LevelFinishCommunicate(BattleController.Result battleresult
        , Action<ExecuteCloudScriptResult> result, Action<PlayFabError> error
        , DateTime now, int vtMultiplier, string survivalTierPhase, bool isRetry) {
        // In offline mode nothing is sent and neither callback is called.
        if (Singleton<GlobalGameController>.Instance.offlineMode) return;

        // On a first call the payload is built and cached in levelFinishParameter. A retry skips
        // straight to the request and resends that cached payload, so battle values that changed
        // since are not picked up.
        if (!isRetry) {
            Dictionary<string, string> currentSave;
            // compressSave chooses between the PlayerSaveZipper output and the light JSON form;
            // both give a string dictionary that is serialized once more below.
            if (Singleton<GlobalGameController>.Instance.compressSave) {
                PlayerSaveZipper saveZipper = new PlayerSaveZipper();
                currentSave = saveZipper.GetZip();
            }
            else {
                currentSave = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.ConvertToJsonLight();
            }

            var tempReward = new Dictionary<string, int>();
            var rewardGems = new Dictionary<string, int>();
            var levelXPGain = new Dictionary<string, int>();
            // Only a win reports collected gems and coins, the in-battle temporary reward and
            // level XP, and it also fires EditPlayedRecord. A loss sends zero gems and gold with
            // empty reward and XP maps.
            if (battleresult == BattleController.Result.win) {
                rewardGems["gems"] = Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds;
                rewardGems["gold"] = Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins;
                tempReward = Singleton<GlobalGameController>.Instance.CurrentPlayer.tempRewardInBattle;
                levelXPGain = levelXPs;
                EditPlayedRecord(Singleton<GlobalGameController>.Instance.currentLevelPointData.id, vtMultiplier);
            }
            else {
                rewardGems["gems"] = 0;
                rewardGems["gold"] = 0;
            }

            // Award player's diamonds & coins
            var parameter = new {
                verified = isSessionVerified,
                vtMultiplier = vtMultiplier,
                survivalTierPhase = survivalTierPhase,
                save = JsonWrapper.SerializeObject(currentSave),
                tempReward = JsonWrapper.SerializeObject(tempReward),
                rewardGems = JsonWrapper.SerializeObject(rewardGems),
                levelXPGain = JsonWrapper.SerializeObject(levelXPGain)
            };
            
            // The parameter and the given time pass through
            // CustomMethods.DecorateRequestParameter, and that output is what gets cached for
            // retries.
            levelFinishParameter = CustomMethods.DecorateRequestParameter(parameter, now);
        }
        
        var request = new ExecuteCloudScriptRequest() {
            FunctionName = "LevelFinishSafe", // Arbitrary function name (must exist in your uploaded cloud.js file)
            FunctionParameter = levelFinishParameter,
            GeneratePlayStreamEvent = true, // Generate a "script execution" event when the script finishes executing (optional)
        };
        // Result and error go straight to the caller's callbacks; any retry is left to the caller
        // through isRetry.
        PlayFabClientAPI.ExecuteCloudScript(request, result, error, null);
    }

    /// <summary>
    /// Each failure schedules the same call again five seconds later through DelayedAction,
    /// repeating until a call succeeds.
    /// </summary>
    void EditPlayedRecord(int levelID, int vtMultiplier) {
        var request = new ExecuteCloudScriptRequest() {
            FunctionName = "EditPlayedRecord",
            FunctionParameter = new {
                levelID = levelID,
                vtMultiplier = vtMultiplier
            },
            GeneratePlayStreamEvent = true,
        };
        PlayFabClientAPI.ExecuteCloudScript(request, 
            res => {
                try {
                    // A missing result or FunctionResult is skipped quietly, and a deserialization
                    // exception is logged rather than thrown, so the played-record update simply
                    // does not apply.
                    if (res != null && res.FunctionResult != null)
                        DeserializeLevelPlayedAmountData(res.FunctionResult.ToString());
                }
                catch {
                    Debug.LogErrorFormat("Failed to deserialize played record from function result");
                }
            }, 
            err => StartCoroutine( DelayedAction(5f, () => EditPlayedRecord(levelID, vtMultiplier)) )
        );
    }

    // ------------------------------------------------------
    // IAP ------------------------------------------------
    // ------------------------------------------------------
    public void ValidateReceipt(ValidateIOSReceiptRequest request, Action<PurchaseEventArgs> resultCallback, Action<string, PlayFabErrorCode> errorCallback, PurchaseEventArgs peArgs) {
        // A server success hands back the caller's own PurchaseEventArgs so that purchase can be
        // completed; the PlayFab result itself is not used.
        PlayFabClientAPI.ValidateIOSReceipt(request,
            result => {
                resultCallback(peArgs);
            },
            error => {
                // The error reaches the caller as a localized message together with the raw code.
                errorCallback(GetTranslatedErrorCodeMsg(error.Error), error.Error);
            });
    }

    /// <summary>
    /// Same flow as the iOS overload; which one runs is decided at compile time by the request
    /// type.
    /// </summary>
    public void ValidateReceipt(ValidateGooglePlayPurchaseRequest request, Action<PurchaseEventArgs> resultCallback, Action<string, PlayFabErrorCode> errorCallback, PurchaseEventArgs peArgs) {
        PlayFabClientAPI.ValidateGooglePlayPurchase(request,
            result => {
                resultCallback(peArgs);
            },
            error => {
                errorCallback(GetTranslatedErrorCodeMsg(error.Error), error.Error);
            });
    }

    // ------------------------------------------------------
    // Tools ------------------------------------------------
    // ------------------------------------------------------
    public void displayLoadingPanel(bool autoFinish = true) {
        // waitingPanel may be null, and then both panel helpers do nothing.
        if (Singleton<UIGlobalCanvas>.Instance.waitingPanel != null)
            Singleton<UIGlobalCanvas>.Instance.waitingPanel.display(autoFinish);
    }

    public void hideLoadingPanel() {
        if (Singleton<UIGlobalCanvas>.Instance.waitingPanel != null)
            Singleton<UIGlobalCanvas>.Instance.waitingPanel.hide();
    }

    /// <summary>
    /// Logs the exception and hides the loading panel so the UI is not left blocked behind it.
    /// </summary>
    public void ExceptionHandler(Exception e) {
        Debug.LogError(e);
        hideLoadingPanel();
    }

    /// <summary>
    /// Looks up a key made of "warning_" and the enum name, so AccountNotFound gives
    /// warning_AccountNotFound. Whether or not the key is found, the text ends with a newline, the
    /// sendReport text and the numeric code from the int cast.
    /// </summary>
    public string GetTranslatedErrorCodeMsg(PlayFabErrorCode error) {
        var warningMsg = error.ToString();
        int code = (int) error;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("warning_" + error, out warningMsg))
            return warningMsg + "\n" + Singleton<TextDatabase>.Instance.uielementData.sendReport + " " + code;
        else
            return Singleton<TextDatabase>.Instance.uielementData.warning_unhandle + "\n" + Singleton<TextDatabase>.Instance.uielementData.sendReport + " " + code;
    }
    // ------------------------------------------------------
    // Account ----------------------------------------------
    // ------------------------------------------------------
    public void SendAccountRecoveryEmail(string email, Action resultCallback, Action<PlayFabErrorCode> errorCallback) {
        // The loading panel is shown before the request and hidden on both outcomes before the
        // caller is notified.
        displayLoadingPanel();

        var request = new SendAccountRecoveryEmailRequest {
            Email = email,
            TitleId = TitleID
        };

        PlayFabClientAPI.SendAccountRecoveryEmail(request, result => {
            hideLoadingPanel();
            resultCallback();
        }, error => {
            hideLoadingPanel();
            errorCallback(error.Error);
        });
    }

    // ------------------------------------------------------
    // Tools ------------------------------------------------
    // ------------------------------------------------------
    public void UseCoupon(string couponCode, Action<RedeemCouponResult> LogSuccess, Action<PlayFabError> LogFailure) {
        // Coupons are redeemed against CatalogName as the catalog version; inside this method the
        // LogFailure parameter hides the class member of the same name.
        var request = new RedeemCouponRequest();
        request.CatalogVersion = CatalogName;
        request.CouponCode = couponCode;

        PlayFabClientAPI.RedeemCoupon(request, LogSuccess, LogFailure);
    }

    // ------------------------------------------------------
    // Cloud Script -----------------------------------------
    // ------------------------------------------------------
    public void CleanMessages() {
        var request = new ExecuteCloudScriptRequest() {
            FunctionName = "deleteOldMessages", // Arbitrary function name (must exist in your uploaded cloud.js file)
            GeneratePlayStreamEvent = true,
        };

        // Success is ignored; each failure schedules another attempt one second later, repeating
        // as long as errors come back.
        PlayFabClientAPI.ExecuteCloudScript(request, result => {
            
        }, error => {
            StartCoroutine(DelayedAction(1, () => CleanMessages()));
            Debug.LogError("Cannot delete old messages. Retrying.");
        });
    }

    public void GetBurstChance() {
        var request = new ExecuteCloudScriptRequest() {
            FunctionName = "GetCurrentBurstChance",
            GeneratePlayStreamEvent = true,
        };
        PlayFabClientAPI.ExecuteCloudScript(request, result => {
            // The cloud result is read as a GenericResponse whose msg holds the chance as text.
            // Invariant culture means "0.25" parses on any device locale, and only a positive
            // value replaces SuperdustLogic.currentBurstChance; zero, negative or unparsable text
            // leaves it unchanged.
            var response = JsonUtility.FromJson<GenericResponse>(result.FunctionResult.ToString());
            double chance;
            if (double.TryParse(response.msg, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out chance) && chance > 0) SuperdustLogic.currentBurstChance = chance;
        }, error => {
            Debug.LogError("Cannot get burst chance");
        });
    }

    public void BackupPlayerData() {
        var request = new ExecuteCloudScriptRequest() {
            FunctionName = "BackupPlayerData", // Arbitrary function name (must exist in your uploaded cloud.js file)
            GeneratePlayStreamEvent = true,
        };

        // Both callbacks are empty, so neither success nor failure is reported or retried.
        PlayFabClientAPI.ExecuteCloudScript(request, result => { }, error => { });
    }

    ///  Callback signature: void(AdType, AdResponse)
    public void CheckAdAvailablity(AdType adType, Action<AdType, AdResponse> resultCallback, Action<PlayFabError> errorCallback) {
        // The ad type is sent by its enum name. The function result is turned into an AdResponse
        // by JsonUtility from its string form, and adType is passed back so one handler can serve
        // several ad types.
        var request = new ExecuteCloudScriptRequest() {
            FunctionName = "CheckAdsAvailability",
            FunctionParameter = new {
                adType = adType.ToString(),
            },
            GeneratePlayStreamEvent = true,
        };

        PlayFabClientAPI.ExecuteCloudScript(request,
            result => {
                AdResponse response = JsonUtility.FromJson<AdResponse>(result.FunctionResult.ToString());
                resultCallback(adType, response);
            },
            error => errorCallback(error));
    }

    /// <summary>
    /// Same request and parsing shape as CheckAdAvailablity; only the cloud function called
    /// differs.
    /// </summary>
    public void GetAdReward(AdType adType, Action<AdType, AdResponse> resultCallback, Action<PlayFabError> errorCallback) {
        var request = new ExecuteCloudScriptRequest() {
            FunctionName = "GetAdsReward",
            FunctionParameter = new {
                adType = adType.ToString(),
            },
            GeneratePlayStreamEvent = true,
        };

        PlayFabClientAPI.ExecuteCloudScript(request,
            result => {
                AdResponse response = JsonUtility.FromJson<AdResponse>(result.FunctionResult.ToString());
                resultCallback(adType, response);
            },
            error => errorCallback(error));
    }
}
