/*
 * Handles player data against PlayFab: cloud script calls that spend XP potions or evolve a hero,
 * loading saved user data records into the local PlayerSave, uploading display name, signature,
 * team and statistics, fetching leaderboards, and deriving skill values from title data. Most
 * methods build a PlayFab request and send it. Their callbacks then change state on shared
 * singletons, mainly GlobalGameController's CurrentPlayer, and then invoke the caller's optional
 * callback. Cloud script replies are read as JSON objects, and a "code" of "0" counts as success.
 * The skill value methods read skillValueData, which InitSkillValueData fills from the cached
 * "Skills" title data.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

public partial class PlayFabManager : Singleton<PlayFabManager>
{
    /// <summary>
    /// Sends the used potion list and hero id to the "HeroUseXpPotions" cloud script. On success it
    /// applies the server's XP, quantities and quest progress, then uploads the hero save. initXp
    /// is the value CurXP is reset to on every failure path, both for a non-zero code and for a
    /// transport error.
    /// </summary>
    public void HeroUseXpPotions(Hero hero, List<ItemMetaData> _usedXpPotions, int initXp, Action<bool> onUploadedHeroXpInfo = null)
    {
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "HeroUseXpPotions",
            FunctionParameter = new { hero_id = hero.ID, _xpPotions = _usedXpPotions },
            GeneratePlayStreamEvent = true,
        };
        PlayFabClientAPI.ExecuteCloudScript(request, 
            result => 
            {
                bool processSucceeded = false;

                // The cloud script's FunctionResult is treated as a JSON object, and the keys
                // "code", "xp" and "xpPotionInfo" are looked up in it.
                var jsonValue = (PlayFab.Json.JsonObject)result.FunctionResult;

                object codeValue = null;

                // Success needs the "code" key to be present and its string form to be exactly
                // "0". A missing key or any other value, such as "3", takes the failure branch
                // below.
                if (jsonValue.TryGetValue("code", out codeValue) && codeValue.ToString() == "0")
                {
                    processSucceeded = true;

                    object expObj = null;
                    int exp = 0;

                    // processSucceeded stays true only when "xp" is present and parses as an int.
                    // If it does not, the flag turns false, but the potion quantity update and the
                    // hero upload further down still run.
                    if (jsonValue.TryGetValue("xp", out expObj) && Int32.TryParse(expObj.ToString(), out exp))
                    {
                        
                        // Activity is told about the potions before the list is cleared at the end
                        // of this block. The order matters because the same list object is emptied
                        // afterwards.
                        Activity.drinkXP_Add(_usedXpPotions);

                        hero.CurXP = exp;

                        //research mission to progress
                        for(int i=0; i<_usedXpPotions.Count; i++)
                        {
                            // Each potion entry advances the xppotion research quests by its own
                            // amount. For example, entries with amounts 3 and 2 make two calls,
                            // advancing by 3 and then by 2.
                            Singleton<QuestPool>.Instance.advanceResearchQuests(_usedXpPotions[i].amount, researchQuest.researchType.xppotion);
                        }

                        // This clears the caller's list object itself, so after a successful XP
                        // update the caller sees an empty list.
                        _usedXpPotions.Clear();
                    }
                    else
                    {
                        processSucceeded = false;
                    }

                    object xpPotionInfosObj = null;
                    // "xpPotionInfo" is expected to be a list of JSON objects, each with an "id"
                    // and a "use" field. "use" is parsed as an int and becomes the item's new
                    // amount.
                    if (jsonValue.TryGetValue("xpPotionInfo", out xpPotionInfosObj))
                    {
                        List<object> xpPotionInfosList = (List<object>)xpPotionInfosObj;
                        foreach (object data in xpPotionInfosList)
                        {
                            PlayFab.Json.JsonObject eachJson = (PlayFab.Json.JsonObject)data;

                            object idObj = null, amountObj = null;
                            int left = 0;

                            if (eachJson.TryGetValue("id", out idObj) &&
                                eachJson.TryGetValue("use", out amountObj) &&
                                Int32.TryParse(amountObj.ToString(), out left))
                            {
                                // Potion items are matched by instanceId, unlike HeroEvolve, which
                                // matches stones by id. Entries with no matching item, or with an
                                // unparsable "use", are skipped.
                                ItemMetaData itemMetaData = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(imd => imd.instanceId == idObj.ToString());

                                if (itemMetaData != null)
                                {
                                    itemMetaData.amount = left;
                                }
                            }
                        }
                    }

                    // Hero metadata is refreshed from the Hero objects before heroData is
                    // serialised, so the upload carries the new CurXP.
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.UpdateHeroMetaDataFromHeros();

                    var upload = new Dictionary<string, string>();
                    // The hero save is stored under the "hero" key, the same key
                    // GetPlayerDataFromJson reads back with JsonUtility.
                    upload.Add("hero", JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData));

                    // Instant upload
                    Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(upload);
                }
                else
                {
                    hero.CurXP = initXp;

                    // When the reply has no "code" key, the log shows "900" in place of a server
                    // code.
                    string returnCode = (codeValue == null) ? "900" : codeValue.ToString();

                    Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_useXpPotion + returnCode, this);
                    
                    // The failure path ends the hero data transfer and then calls
                    // getCurrentUserInventory. The success path calls neither.
                    Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();

                    getCurrentUserInventory();
                }

                // Invoke passed callback
                if (onUploadedHeroXpInfo != null)
                {
                    // The callback gets processSucceeded. This can be false even when the server
                    // returned code 0, namely when "xp" was missing or not an int.
                    onUploadedHeroXpInfo(processSucceeded);
                }
            },
            error =>
            {
                // On a transport error, XP is restored and the log message has the numeric
                // PlayFabErrorCode appended.
                hero.CurXP = initXp;

                Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_useXpPotion + ((int)(error.Error)), this);

                Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();

                getCurrentUserInventory();

                // Invoke passed callback
                if (onUploadedHeroXpInfo != null)
                {
                    onUploadedHeroXpInfo(false);
                }
            }
        );
    }

    /// <summary>
    /// Asks the "HeroEvolve" cloud script to evolve the hero using the given stone and gold cost.
    /// On success it deducts gold locally, updates the stone's remaining uses and sets the new
    /// tier. The callback receives true only when the server code is "0".
    /// </summary>
    public void HeroEvolve(Hero hero, ItemMetaData stoneMetaData, int goldCost, Action<bool> callback = null)
    {
        // Prepare request
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "HeroEvolve",
            FunctionParameter = new { hero_id = hero.ID, stone_info = stoneMetaData, gold_need = goldCost },
            GeneratePlayStreamEvent = true,
        };

        // The transfer is started before sending. Each of the three outcomes (success code, other
        // code, transport error) calls FinishHeroDataTransfer, so start and finish stay paired.
        Singleton<CommunicationController>.Instance.StartHeroDataTransfer();

        // Send request
        PlayFabClientAPI.ExecuteCloudScript(request,
            result =>
            {
                bool processSucceeded = false;

                // The reply is read as a JSON object in the same way as in HeroUseXpPotions.
                var jsonValue = (PlayFab.Json.JsonObject)result.FunctionResult;

                object codeValue = null;

                // The success rule is the same as for potions: a "code" key whose string is "0".
                if (jsonValue.TryGetValue("code", out codeValue) && codeValue.ToString() == "0")
                {
                    processSucceeded = true;

                    // Instant show
                    subtractLocalCurrency(PlayFabManager.goldCode, goldCost);

                    // Update stone's left usage
                    object stone_left = null;
                    // "stoneRemainUse" is optional. When it is present and parses, it overwrites
                    // the amount of the first inventory item whose id equals the stone's id.
                    if (jsonValue.TryGetValue("stoneRemainUse", out stone_left))
                    {
                        int left = 0;
                        if (Int32.TryParse(stone_left.ToString(), out left))
                        {
                            ItemMetaData usedStoneMetaData = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(imd => imd.id == stoneMetaData.id);

                            if (usedStoneMetaData != null)
                            {
                                usedStoneMetaData.amount = left;
                            }
                        }
                    }

                    // Update hero tier
                    object tier = null;
                    // The hero's tier changes only when "tier" is present and parses as an int.
                    // Otherwise the hero keeps its current tier even though the call succeeded.
                    if (jsonValue.TryGetValue("tier", out tier))
                    {
                        int newTier = 0;
                        if (Int32.TryParse(tier.ToString(), out newTier))
                        {
                            hero.SetTier(newTier);
                        }
                    }

                    Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();
                }
                else
                {
                    Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();

                    // A missing code is shown as "900", as in HeroUseXpPotions.
                    string returnCode = (codeValue == null) ? "900" : codeValue.ToString();

                    Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_evolve + returnCode, this);
                }

                // Invoke passed callback
                if (callback != null)
                {
                    callback(processSucceeded);
                }
            },
            error =>
            {
                Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();

                // The transport error log here carries only the message text, with no error code
                // appended.
                Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_evolve, this);

                // Invoke passed callback
                if (callback != null)
                {
                    callback(false);
                }
            }
        );
    }

    /// <summary>
    /// Loads the keyed user data records into the current PlayerSave. Returns true immediately for
    /// an empty dictionary. Otherwise it converts the five known sections and then returns the
    /// result of PlayerSaveZipper.UnZip, so per-section conversion failures never make it return
    /// false.
    /// </summary>
    private bool GetPlayerDataFromJson(Dictionary<string, UserDataRecord> data)
    {
        // read from json
        // basic data
        // skill
        // item
        // hero
        // upgrade

        if (data.Count == 0)
        {
            return true;
        }

        // Each section below is written into this save's field only when its key exists and
        // converts. A missing key leaves that field as it was.
        PlayerSave backupCurrentSave = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave;

        // The unconverted part should remain unchanged, and other parts should be copied from backup

        if (!ConvertOneDataFromJson<PlayerSave.BasicData>("basic", data, ref backupCurrentSave.basicData) && Debug.isDebugBuild)
        {
            Debug.LogError("player's basic data is not converted correctly.");
        }

        if (!ConvertOneDataFromJson<PlayerSave.SkillData>("skill", data, ref backupCurrentSave.skillData) && Debug.isDebugBuild)
        {
            Debug.LogError("player's skill data is not converted correctly.");
        }

        if (!ConvertOneDataFromJson<PlayerSave.ItemsData>("items", data, ref backupCurrentSave.itemsData) && Debug.isDebugBuild)
        {
            Debug.LogError("player's item data is not converted correctly.");
        }

        if (!ConvertOneDataFromJson<PlayerSave.HerosData>("hero", data, ref backupCurrentSave.heroData) && Debug.isDebugBuild)
        {
            Debug.LogError("player's hero data is not converted correctly.");
        }

        if (!ConvertOneDataFromJson<PlayerSave.UpgradeData>("upgrades", data, ref backupCurrentSave.upData) && Debug.isDebugBuild)
        {
            Debug.LogError("player's upgrade data is not converted correctly.");
        }

        PlayerSaveZipper zipper = new PlayerSaveZipper();
        // UnZip gets the full record dictionary after the per-key conversions, and its result is
        // the method's return value.
        bool success = zipper.UnZip(data);

        if (!success)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Looks up key in data and parses the record's Value with JsonUtility.FromJson. It assigns
    /// target and returns true only when the key exists and the parsed result is not null. For
    /// example, a missing "skill" key returns false and leaves target untouched. For a non-nullable
    /// value type T, the null check is always passed.
    /// </summary>
    private bool ConvertOneDataFromJson<T>(string key, Dictionary<string, UserDataRecord> data, ref T target)
    {
        UserDataRecord record = null;
        if (data.TryGetValue(key, out record))
        {
            T result = JsonUtility.FromJson<T>(record.Value);
            if (result != null)
            {
                target = result;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Requests the listed keys of the given player's user data. On success the returned record
    /// dictionary is passed to ebf, if it is set. The loading panel is shown before the request and
    /// hidden in both callbacks.
    /// </summary>
    public void getUserData(string id, List<string> keyList)
    {
        GetUserDataRequest request = new GetUserDataRequest()
        {
            PlayFabId = id,
            Keys = keyList,
        };

        try
        {
            displayLoadingPanel();
            PlayFabClientAPI.GetUserData(request,
                (result) =>
                {
                    hideLoadingPanel();

                    // ebf is only invoked on success. On error the only effects are an optional
                    // log entry and hiding the panel.
                    if (ebf != null)
                    {
                        ebf(result.Data);
                    }
                },
                (error) =>
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
                    {
                        Debug.Log("Error Obtaining User Data");
                    }
                    hideLoadingPanel();
                }
            );
        }
        catch (Exception e)
        {
            // Exceptions thrown synchronously while sending are passed to ExceptionHandler instead
            // of propagating to the caller.
            ExceptionHandler(e);
        }
    }

    /// <summary>
    /// Changes the title display name, subject to a local allowance in
    /// basicData.editDisplayNameAmountLeft. When the allowance is 0 or below, no request is sent
    /// and the callback gets false with OverLimit.
    /// </summary>
    public void updateUserTitleDisplayName(string _displayName, Action<bool, PlayFabErrorCode> callback = null)
    {
        int left = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.editDisplayNameAmountLeft;
        if (left <= 0)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
            {
                Debug.LogErrorFormat("Failed to edit display name. The amount runs out.");
            }

            if (callback != null)
            {
                callback(false, PlayFabErrorCode.OverLimit);
            }
            return;
        }

        UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest()
        {
            DisplayName = _displayName,
        };

        try
        {
            displayLoadingPanel();
            PlayFabClientAPI.UpdateUserTitleDisplayName(request,
                (result) =>
                {
                    // Cost one chance to edit display name
                    if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedDisplayName != result.DisplayName)
                    {
                        // An attempt costs a chance only when the server's returned name differs
                        // from the saved one. For example, with "Cat" saved, setting "Cat" again
                        // leaves the counter unchanged, while setting "Dog" lowers it from 2 to 1.
                        // The counter is changed only locally here.
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.editDisplayNameAmountLeft--;
                    }

                    // The saved name is updated only after the comparison above, so the comparison
                    // sees the previous name.
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedDisplayName = result.DisplayName;
                    hideLoadingPanel();

                    if (callback != null)
                    {
                        callback(true, PlayFabErrorCode.Success);
                    }
                },
                (error) =>
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
                    {
                        Debug.Log("Error Updating User Display Name");
                        Debug.Log(error.ErrorMessage);
                    }
                    hideLoadingPanel();

                    if (callback != null)
                    {
                        // The callback receives the PlayFab error code, letting callers tell
                        // rejections apart.
                        callback(false, error.Error);
                    }
                }
            );
        }
        catch (Exception e)
        {
            ExceptionHandler(e);
        }
    }

    /// <summary>
    /// Publishes the player's hero order, powerup order and powerup levels as public user data.
    /// </summary>
    public void updatePlayerTeam()
    {
        // Prepare the power level data
        PlayerSave.UpgradeData upData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData;
        // powerLevels runs parallel to powerupSequence. An index outside powerupsSaveData leaves a
        // 0 level. For example, sequence [2, -1] with three saved powerups gives [level of powerup
        // 2, 0].
        int[] powerLevels = new int[upData.powerupSequence.Length];
        for (int i = 0; i < powerLevels.Length; i++)
            if (upData.powerupSequence[i] >= 0 && upData.powerupSequence[i] < upData.powerupsSaveData.Count)
                powerLevels[i] = upData.powerupsSaveData[upData.powerupSequence[i]].level;
        
        // Prepare new team request
        UpdateUserDataRequest request = new UpdateUserDataRequest()
        {
            Data = new Dictionary<string, string>
            {
                { "pTeam_HeroSequence",  JsonWrapper.SerializeObject(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs) },
                { "pTeam_PowerSequence",  JsonWrapper.SerializeObject(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence) },
                { "pTeam_PowerLevels",  JsonWrapper.SerializeObject(powerLevels) },
            },
            Permission = UserDataPermission.Public
        };
        
        try
        {
            // Nothing happens on success. Errors are only logged, at the LOW degree, and no
            // callback is reported to the caller.
            PlayFabClientAPI.UpdateUserData(request,
                (result) =>
                {

                },
                (error) =>
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
                    {
                        Debug.Log("Error Updating Player Team");
                        Debug.Log(error.ErrorMessage);
                    }
                }
            );
        }
        catch (Exception e)
        {
            ExceptionHandler(e);
        }
    }

    /// <summary>
    /// Publishes the signature as public user data. savedSignature is changed only after the server
    /// accepts it, so a failed upload keeps the previous local value.
    /// </summary>
    public void updatePlayerSignature(string signature, System.Action<bool, PlayFabError> callback)
    {
        // Prepare new signature request
        UpdateUserDataRequest request = new UpdateUserDataRequest()
        {
            Data = new Dictionary<string, string>
            {
                { "signature",  signature},
            },
            Permission = UserDataPermission.Public
        };

        try
        {
            displayLoadingPanel();
            PlayFabClientAPI.UpdateUserData(request,
                (result) =>
                {
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedSignature = signature;

                    hideLoadingPanel();

                    if (callback != null)
                    {
                        callback(true, null);
                    }
                },
                (error) =>
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
                    {
                        Debug.Log("Error Updating User Signature");
                        Debug.Log(error.ErrorMessage);
                    }
                    hideLoadingPanel();

                    if (callback != null)
                    {
                        // The callback gets the full PlayFabError on failure and null on success.
                        callback(false, error);
                    }
                }
            );
        }
        catch (Exception e)
        {
            ExceptionHandler(e);
        }
    }

    /// <summary>
    /// Updates the statistics.
    /// </summary>
    /// <param name="updateList">Update list.</param>
    /// <param name="retryUploading">Retry uploading if the uploading is not successful.</param>
    public void updateStatistics(List<StatisticUpdate> updateList, bool retryUploading = false, Action<UpdatePlayerStatisticsResult> onSuccess = null, Action onFail = null)
    {
        #region Validation
        // Uploads are refused until Statistics has been initialised with the server's values. In
        // that case no callback runs.
        if (!Singleton<Statistics>.Instance.initializedWithServerStats)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
            {
                Debug.LogErrorFormat("Failed to update statistics, the statistics list was never initialized with the server's stats");
            }

            // Don't upload the statistics
            return;
        }

        if (updateList == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
            {
                Debug.LogErrorFormat("Failed to update statistics, the update list is null.");
            }

            return;
        }

        // Prevent uploading the statistics of the survival mode when the survival mode is not available
        int buildNumber;
        SurvivalLevelManager.Availablity_Code code = SurvivalLevelManager.Availablity_Code.available;

        try
        {
            // The survival availability check can throw. Any exception is treated as
            // errorWithUnknownReason, which counts as unavailable below.
            code = Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.CheckAvailablity(out buildNumber);
        }
        catch
        {
            code = SurvivalLevelManager.Availablity_Code.errorWithUnknownReason;

            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
            {
                Debug.LogErrorFormat("Failed to check availability of survival mode.");
            }
        }

        bool survivalAvailable = (code == SurvivalLevelManager.Availablity_Code.available);

        if (!survivalAvailable)
        {
            int listSizeBeforeRemove = updateList.Count;

            // Removes from the caller's list every statistic whose name contains "survival",
            // ignoring case. For example, "SurvivalWave" is dropped while "TotalKills" stays. The
            // list is modified in place.
            updateList.RemoveAll(su => CustomMethods.ContainsString(su.StatisticName, "survival", StringComparison.OrdinalIgnoreCase));

            int listSizeAfterRemove = updateList.Count;

            if (listSizeAfterRemove < listSizeBeforeRemove && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
            {
                Debug.LogErrorFormat("Remove all survival related statistics from the list becaus the survival mode is not available now. Amount before: {0}. Amount after: {1}", listSizeBeforeRemove, listSizeAfterRemove);
            }
        }

        // Don't upload the statistics if the list is empty
        if (updateList.Count == 0)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
            {
                Debug.LogErrorFormat("Failed to update statistics, the update list is empty.");
            }

            return;
        }
        #endregion

        // Prepare new stats request
        UpdatePlayerStatisticsRequest request = new UpdatePlayerStatisticsRequest()
        {
            Statistics = updateList
        };

        try
        {
            PlayFabClientAPI.UpdatePlayerStatistics(request,
                (result) =>
                {
                    // Invoke passed callback
                    if (onSuccess != null)
                    {
                        // onSuccess receives the PlayFab result unchanged.
                        onSuccess(result);
                    }
                },
                (error) =>
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
                    {
                        Debug.Log("Error Updating Player Stats");
                        Debug.Log(error.ErrorMessage);
                    }

                    // Invoke passed callback
                    if (onFail != null)
                    {
                        // onFail runs on every failed attempt, including each retry below, so it
                        // can fire more than once for one call.
                        onFail();
                    }

                    #region Retry
                    // With retryUploading set, only survival statistics are retried. The list is
                    // cut down in place and the whole method is called again after 5 seconds with
                    // the same callbacks. For example, a failed {TotalKills, SurvivalWave} upload
                    // retries {SurvivalWave}. Retries continue while attempts fail and the list
                    // still has entries. The recursive call re-runs the validation, so the
                    // survival filter can empty the list and stop them.
                    if (retryUploading)
                    {
                        try
                        {
                            // Keep only the survival statistics for the retry
                            updateList.RemoveAll(su => !CustomMethods.ContainsString(su.StatisticName, "survival", StringComparison.OrdinalIgnoreCase));

                            if (updateList.Count > 0)
                            {
                                // DelayedAction is run as a coroutine on this component, so the
                                // retry depends on this object staying active.
                                StartCoroutine(DelayedAction(5f, () =>
                                {
                                    updateStatistics(updateList, retryUploading, onSuccess, onFail);
                                }));
                            }
                        }
                        catch { }
                    }
                    #endregion
                }
            );
        }
        catch(Exception e)
        {
            ExceptionHandler(e);
        }
    }

    /// <summary>
    /// Gets the stats with begin and end position on the leaderboard.
    /// </summary>
    /// <param name="statName">Stat name.</param>
    /// <param name="startPos">Start position.</param>
    /// <param name="results">Amount of result per page.</param>
    /// <param name="callback">Callback after got the result from PlayFab.</param>
    public void getTopLeaderboard(string statName, int startPos, int results, Action<string, GetLeaderboardResult, PlayFabError> callback = null)
    {
        // Fetches leaderboard entries for statName starting at startPos, returning up to results
        // rows.
        GetLeaderboardRequest request = new GetLeaderboardRequest()
        {
            StatisticName = statName,
            StartPosition = startPos,
            MaxResultsCount = results
        };

        try
        {
            PlayFabClientAPI.GetLeaderboard(request,
                (result) =>
                {
                    // The latest successful result for each statistic name replaces any earlier
                    // one in topLeaderboardResult. A failed fetch leaves the earlier cached entry
                    // in place.
                    if (!topLeaderboardResult.ContainsKey(statName))
                    {
                        topLeaderboardResult.Add(statName, result);
                    }
                    else
                    {
                        topLeaderboardResult[statName] = result;
                    }

                    if (callback != null)
                    {
                        // The callback gets the statistic name with either the result or the
                        // error, and the other argument is null.
                        callback(statName, result, null);
                    }
                },
                (error) =>
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
                    {
                        Debug.Log("Error Getting Leaderboard");
                        Debug.Log(error.ErrorMessage);
                    }

                    if (callback != null)
                    {
                        callback(statName, null, error);
                    }
                }
            );
        }
        catch (Exception e)
        {
            ExceptionHandler(e);
        }
    }

    /// <summary>
    /// Gets the stats with the given user's position.
    /// </summary>
    /// <param name="statName">Stat name.</param>
    /// <param name="pfID">Player Id on PlayFab.</param>
    /// <param name="results">Amount of result per page.</param>
    /// <param name="callback">Callback after got the result from PlayFab.</param>
    public void getNearbyLeaderboard(string statName, string pfID, int results, Action<string, GetLeaderboardAroundPlayerResult, PlayFabError> callback = null)
    {
        // Fetches up to results leaderboard rows around the given player for statName.
        GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest()
        {
            StatisticName = statName,
            PlayFabId = pfID,
            MaxResultsCount = results
        };

        try
        {
            PlayFabClientAPI.GetLeaderboardAroundPlayer(request,
                (result) =>
                {
                    // Cached per statistic name in nearLeaderboardResult, kept separate from the
                    // top leaderboard cache and overwritten on each success.
                    if (!nearLeaderboardResult.ContainsKey(statName))
                    {
                        nearLeaderboardResult.Add(statName, result);
                    }
                    else
                    {
                        nearLeaderboardResult[statName] = result;
                    }

                    if (callback != null)
                    {
                        callback(statName, result, null);
                    }
                },
                (error) =>
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
                    {
                        Debug.Log("Error Getting Leaderboard: " + error.ErrorMessage);
                    }

                    if (callback != null)
                    {
                        callback(statName, null, error);
                    }
                }
            );
        }
        catch (Exception e)
        {
            ExceptionHandler(e);
        }
    }

    public void getLoginRewards()
    {
        // Reads the already cached playfabTitleData, so no request is sent here. The rewards come
        // from the "TieredLoginRewards" entry.
        string rawValue = string.Empty;

        if(playfabTitleData.TryGetValue("TieredLoginRewards", out rawValue))
        {
            // The stored string is deserialised into a LoginRewardBundle with JsonIO.
            LoginRewardBundle rewardBundle = JsonIO.Deserialization<LoginRewardBundle>(rawValue);
            // When the key exists but deserialization gives null, or onRetrievedLoginRewards is
            // unset, nothing is reported. The false notification happens only when the key is
            // missing.
            if(rewardBundle != null && onRetrievedLoginRewards != null)
            {
                onRetrievedLoginRewards(rewardBundle, true);
                return;
            }
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB))
            {
                Debug.Log("Error Getting Login Rewards");
            }

            if (onRetrievedLoginRewards != null)
            {
                onRetrievedLoginRewards(null, false);
            }
        }
    }

    public void getAllTitleData()
    {
        // Requests the title data entries named here, including the activity and weekly keys held
        // in titleKey_activity and titleKey_weekly.
        PlayFab.ClientModels.GetTitleDataRequest titleDataRequest = new PlayFab.ClientModels.GetTitleDataRequest()
        {
            Keys = new List<string>()
            {
                titleKey_activity,
                "AvailableHeros",
                "CatfishBallsBasic",
                "CatfishBallsHero",
                "GlobalSetting",
                "TieredLoginRewards",
                titleKey_weekly,
                "version",
            },
        };

        // Both callbacks are empty, so this method neither stores nor forwards the returned title
        // data.
        PlayFabClientAPI.GetTitleData(titleDataRequest,
            (result) =>
            {

            },
            (error) =>
            {

            });
    }

    // ==================================================== Skill Value =============================================

    private void InitSkillValueData()
    {
        // Reads "Skills" from the cached title data, takes its "skillValue" entry, turns that
        // entry into a string with ToString and deserialises it into SkillValue.
        string skillRawDataStr = string.Empty;
        if (playfabTitleData.TryGetValue("Skills", out skillRawDataStr))
        {
            Dictionary<string, object> skillDataDic = PlayFab.Json.JsonWrapper.DeserializeObject<Dictionary<string, object>>(skillRawDataStr);

            object skillValueData = null;
            if (skillDataDic.TryGetValue("skillValue", out skillValueData))
            {
                this.skillValueData = PlayFab.Json.JsonWrapper.DeserializeObject<SkillValue>(skillValueData.ToString());
            }
        }

        // If any step left skillValueData null, a default SkillValue is created. Later skill value
        // lookups therefore do not meet a null field after this runs. A value set by an earlier
        // call is kept when the key is missing.
        if (this.skillValueData == null)
        {
            Debug.LogError("Failed to initialize a skill value data from title data, create a default one");

            this.skillValueData = new SkillValue();
        }
    }

    /// <summary>
    /// Returns the skill's value at its current level, scaled by rarity. Returns -1 for a null
    /// skill. Epic uses rarity_1_multiplier, legendary uses rarity_2_multiplier, and any other
    /// rarity uses 1.
    /// </summary>
    public int GetSkillValueOfCurrentLevel(SkillMetaData skillMetaData)
    {
        if (skillMetaData == null)
        {
            return -1;
        }

        float rarityMultiplier = 1f;
        SkillMetaData.Rarity rarity = skillMetaData.SkillRarity;
        if (rarity == SkillMetaData.Rarity.epic)
        {
            rarityMultiplier = skillValueData.rarity_1_multiplier;
        }
        else if (rarity == SkillMetaData.Rarity.legendary)
        {
            rarityMultiplier = skillValueData.rarity_2_multiplier;
        }

        // Skill level start from 1, subtract it for convenient array access
        int currentLevel = Mathf.Clamp(skillMetaData.Level - 1, 0, skillMetaData.MaxLevel - 1);

        // Needs skillValueData.value to have at least MaxLevel entries. Level is 1-based, so level
        // 3 with MaxLevel 10 reads index 2. With value[2] = 45 and a multiplier of 1.5, the result
        // is 67, because the cast truncates 67.5.
        int value = skillValueData.value[currentLevel];
        value = (int)(value * rarityMultiplier);

        return value;
    }

    /// <summary>
    /// Returns what the next level needs as a Reward. Up to level 4 this is skill dust. From level
    /// 5 it is SuperDust tagged with the skill's element and numeric rarity. It returns (none, -1)
    /// for a null skill, a skill at or above MaxLevel, or missing superdust data.
    /// </summary>
    public Reward GetSkillValueOfNextLevel(SkillMetaData skillMetaData)
    {
        if (skillMetaData == null || skillMetaData.Level >= skillMetaData.MaxLevel)
        {
            return new Reward(ItemType.none, -1);
        }

        if (skillMetaData.Level <= 4)
        {
            float rarityMultiplier = 1f;
            SkillMetaData.Rarity rarity = skillMetaData.SkillRarity;
            if (rarity == SkillMetaData.Rarity.epic)
            {
                rarityMultiplier = skillValueData.rarity_1_multiplier;
            }
            else if (rarity == SkillMetaData.Rarity.legendary)
            {
                rarityMultiplier = skillValueData.rarity_2_multiplier;
            }

            // The level is not reduced by 1 here, so index Level addresses the next level's entry.
            // For example, a level 2 skill reads value[2], the level 3 value.
            int currentLevel = Mathf.Clamp(skillMetaData.Level, 0, skillMetaData.MaxLevel - 1);

            int value = skillValueData.value[currentLevel];
            value = (int)(value * rarityMultiplier);

            return new Reward(ItemType.skillDust, value);
        }
        else
        {
            SuperdustLogic.SuperdustData superdustData = SuperdustLogic.Data;

            // Superdust costs start at level 5, which maps to index 0, so level 7 reads
            // upgradeNeeded[2]. The reward is used only when the data is initialised and holds
            // that index.
            if(superdustData.isInitilized && superdustData.upgradeNeeded.Count > (skillMetaData.Level - 5))
            {
                return new Reward(ItemType.SuperDust,  superdustData.upgradeNeeded[skillMetaData.Level - 5], skillMetaData.Element.ToString(), ((int)skillMetaData.SkillRarity).ToString());
            }
            else
            {
                return new Reward(ItemType.none, -1);
            }
        }
    }

    /// <summary>
    /// Converts a skill to dust by dividing its current rarity-scaled value by skillToDustRatio at
    /// the same clamped index, then truncating. For example, a value of 75 with a ratio of 2.5
    /// gives 30.
    /// </summary>
    public int GetSkillToDustAmount(SkillMetaData skillMetaData)
    {
        int skillValue = GetSkillValueOfCurrentLevel(skillMetaData);

        // Skill level start from 1, subtract it for convenient array access
        int currentLevel = Mathf.Clamp(skillMetaData.Level - 1, 0, skillMetaData.MaxLevel - 1);

        float toDustRatio = skillValueData.skillToDustRatio[currentLevel];
        int dustAmount = (int)(skillValue / toDustRatio);
        return dustAmount;
    }

    // ==================================================== PLAY FAB CLOUD FUNCTIONS =============================================
    public void ConvertUnknownDust(int _amount, string _beforeID, string _targetID, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
    {
        // Passes amount, beforeID and targetID to the "ConvertUnknownDust" cloud script. The raw
        // result or error goes unchanged to the callbacks, which are called without a null check,
        // so both must be supplied.
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "ConvertUnknownDust",
            FunctionParameter = new { amount = _amount, beforeID = _beforeID, targetID = _targetID },
            GeneratePlayStreamEvent = true,
        };
        PlayFabClientAPI.ExecuteCloudScript(request,
            result =>
            {
                resultCallback(result);
            },
            error =>
            {
                errorCallback(error);
            }
        );
    }
}
