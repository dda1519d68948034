/*
 * Part of the PlayFabManager singleton. It holds the title IDs, title-data key names, callback
 * delegate types and small result containers used by the rest of the class. Its methods call
 * PlayFab cloud script functions through PlayFabClientAPI.ExecuteCloudScript, and most of them
 * reissue the request about 5 seconds after a failure. It also reads per-level play counts from
 * levelPlayedAmountList. Local Android notifications are timed from vitalityRechargeTime and
 * vitalityRefreshTimer and all go through PushAndroidNotification, which cancels any pending
 * notification with the same id before scheduling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Rewired;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Xml.Serialization;
using UnityEngine.UI;
using Area730.Notifications;


public partial class PlayFabManager : Singleton<PlayFabManager> {


    public static string internalTitleID = "YOUR_INTERNAL_TITLE_ID";
    public static string landetraGlobalStagingTitleID = "YOUR_GLOBAL_STAGING_TITLE_ID";
    public static string landetraGlobalTitleID = "YOUR_GLOBAL_TITLE_ID";

    /// <summary>
    /// Static initializers run in textual order, so internalTitleID is already assigned when
    /// TitleID copies it; reassigning internalTitleID later does not change TitleID.
    /// </summary>
    public static string TitleID = internalTitleID;

    public static string titleKey_weekly = "WeeklyLevelData";
    public static string titleKey_activity = "ActivityDatabase";
    public static string titleKey_activitySeasonal = "ActivityDatabaseSeasonal";
    public static string titleKey_activitySeasonal2 = "ActivityDatabaseSeasonal2";
    public static string titleKey_activityEvent = "ActivityDatabaseEvent";

    // Callback Tasks
    public delegate void OnVirtualCurrencyReceived();
    public delegate void OnAddCurrencyCallback(bool successful);
    public delegate void OnAddLocalCurrencyCallback();
    public delegate void OnSubtractCurrencyCallback(string code, int amount, bool successful);
    public delegate void OnSubtractLocalCurrencyCallback();
    public delegate void OnPlayerFinishLevelCallback(bool successful);
    public delegate void OnMiscPurchase(bool successful);
    public delegate void OnPlayerGotServerTime();
    public delegate void OnUpgradeSkillDust(bool result, string skillId, int skillLevel);
    public delegate void OnLoginSuccessEvent(bool newAccount);
    public delegate void OnRegistrationAttempt(bool successful, PlayFabError error);
    public delegate void OnRetrievedUserData(Dictionary<string, UserDataRecord> dataList);
    public delegate void OnRetrievedLoginRewards(LoginRewardBundle loginRewardList, bool doReceived);
    public delegate void OnReceivedStoreData(ReceiveStoreDataResult result);
    public delegate void OnPurchaseItem(PurchaseItemResult result);
    public delegate void OnModifiedItemUse(ModifyItemUsesResult result);

    

    /// <summary>
    /// itemList starts as an empty list, so a default result has no items rather than a null list.
    /// </summary>
    public class ReceiveStoreDataResult
    {
        public bool success = false;
        public string storeID;
        public string catalogID;
        public List<StoreItem> itemList = new List<StoreItem>();
    }
    /// <summary>
    /// Unlike ReceiveStoreDataResult, itemList here starts null until something assigns it.
    /// </summary>
    public class PurchaseItemResult
    {
        public bool success = false;
        public List<ItemInstance> itemList;
    }
    public class GrantItemResult
    {
        public bool success = false;
        public List<ItemMetaData> itemList;
    }
    public class ModifyItemUsesResult
    {
        public bool succeess = false;
        public string itemInstanceId;
        public int remainingUses;
    }

    public class FriendInfoResult
    {
        public string titleInfo;
        public string signature;
        public PlayerSave.HerosData heroData;
        public PlayerSave.BasicData basicData;
    }

    public delegate void FreeBundleClaimDelegate(int code, string msg, string bundleID);

    public enum dicType
    {
        none,
        heroData
    }


    [Serializable]
    public class currencyCode
    {
        public string name, code;
        public currencyCode( string Name, string Code){
            name = Name;
            code = Code;
        }
    }

    [Serializable]
    public class miscItems
    {

        public StoreItem energyPanelVitalityItem, energyPanelVitalityItem_Free, postBattleReviveItem, survivalTicketItem;

        public List<StoreItem> preBattleItemList = new List<StoreItem>();
        public List<StoreItem> costumeItemList = new List<StoreItem>();

        /// <summary>
        /// Looks up each item's catalog entry through the singleton and sorts it into slots by tag.
        /// </summary>
        public void setItems(List<StoreItem> items)
        {
            // The pre-battle and costume lists are cleared, and duplicates are skipped in the
            // pre-battle list.
            preBattleItemList.Clear();
            costumeItemList.Clear();
            // Each item is checked against every tag on its own, so one item can fill several
            // slots. For the single-item fields, a later matching item overwrites an earlier one,
            // so the last match in the list wins. The costume list has no Contains check, so the
            // same item added twice appears twice.
            for (int i = 0; i < items.Count; i++)
            {
                if (Singleton<PlayFabManager>.Instance.getCatalogItem(items[i].ItemId).Tags.Contains("Vitality"))
                {
                    energyPanelVitalityItem = items[i];
                }
                if (Singleton<PlayFabManager>.Instance.getCatalogItem(items[i].ItemId).Tags.Contains("Vitality_Free"))
                {
                    energyPanelVitalityItem_Free = items[i];
                }
                if (Singleton<PlayFabManager>.Instance.getCatalogItem(items[i].ItemId).Tags.Contains("PreBattleItem") && !preBattleItemList.Contains(items[i]))
                {
                    preBattleItemList.Add(items[i]);
                }
                if (Singleton<PlayFabManager>.Instance.getCatalogItem(items[i].ItemId).Tags.Contains("ReviveAfter"))
                {
                    postBattleReviveItem = items[i];
                }
                if (Singleton<PlayFabManager>.Instance.getCatalogItem(items[i].ItemId).Tags.Contains("survivalTicket"))
                {
                    survivalTicketItem = items[i];
                }
                if(Singleton<PlayFabManager>.Instance.getCatalogItem(items[i].ItemId).Tags.Contains("Costume")) {
                    costumeItemList.Add(items[i]);
                }
            }
        }
    }
    
    public class SkillValue
    {
        public int[] value = new int[] { 500, 1000, 5000, 20000, 100000 };
        public int[] skillToDustRatio = new int[] { 10, 10, 5, 5, 4 };
        public float rarity_1_multiplier = 2.5f;
        public float rarity_2_multiplier = 10;
    }


    /// <summary>
    /// Asks the server to credit pending superdust and reacts to the numeric code in its reply.
    /// </summary>
    public void AddPendingSuperdust()
    {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "AddPendingSuperdust",
            GeneratePlayStreamEvent = true
        };
        PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
            // The cloud script result is turned back into text and parsed with JsonUtility into
            // GenericResponse, so only fields GenericResponse declares are read.
            GenericResponse response = JsonUtility.FromJson<GenericResponse>(result.FunctionResult.ToString());

            switch (response.code)
            {
                // Codes 0 and 1 both refresh the local inventory with no callback. Code 2 retries
                // the whole call by method name after 5 seconds. Any other code does nothing.
                case 0:
                case 1:
                    getCurrentUserInventory(null);
                    break;
                case 2:
                    Invoke("AddPendingSuperdust", 5);
                    break;
            }

        }, error => {

            // A transport or API error also retries after 5 seconds with no cap on attempts.
            // Invoke runs on scaled game time, so a time scale of zero delays the retry.
            Invoke("AddPendingSuperdust", 5);
        }, null, null);
    }


    /// <summary>
    /// The enums are sent as their integer values, so the server side must match their ordinal
    /// order.
    /// </summary>
    public void RefreshLevelRecord( LevelRecordsLogic.RecordType rType, int levelID, LevelMode mode, LevelDifficulty difficulty, string nickname)
    {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "RefreshLevelRecord",
            FunctionParameter = new
            {
                recordType = (int)rType,
                levelId = levelID,
                levelMode = (int)mode,
                levelDifficulty = (int)difficulty,
                nickName = nickname
            },
            GeneratePlayStreamEvent = true
        };

        // A successful call needs no client work; only the failure path acts.
        PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {

        }, error => {

            // A failed request is reissued with the same arguments after the delay in
            // WaitForLevelRecordRetry, with no cap on attempts.
            StartCoroutine(WaitForLevelRecordRetry(rType,levelID,mode,difficulty,nickname));

        }, null, null);
    }

    IEnumerator WaitForLevelRecordRetry(LevelRecordsLogic.RecordType rType, int levelID, LevelMode mode, LevelDifficulty difficulty, string nickname)
    {
        // Real-time waiting keeps the retry running even while the game's time scale is zero.
        yield return new WaitForSecondsRealtime(5);
        RefreshLevelRecord(rType,levelID,mode ,difficulty,nickname);
    }

    /// <summary>
    /// If parsing throws, the assignment never happens and the previously loaded list stays in
    /// place.
    /// </summary>
    void DeserializeLevelPlayedAmountData(string value)
    {
        try
        {
            levelPlayedAmountList = JsonUtility.FromJson<LevelPlayedAmountList>(value);
        }
        catch
        {
            Debug.LogErrorFormat("Failed to deserialize level played amount list.");
        }
    }

    /// <summary>
    /// Returns the amount of the first record whose id matches, or 0 when none matches. A null list
    /// or null record list throws inside the try, is logged, and also yields 0.
    /// </summary>
    public int GetLevelPlayedAmount(int levelId)
    {
        int levelPlayed = 0;
        try
        {
            for (int i = 0; i < levelPlayedAmountList.recordList.Count; i++)
            {
                LevelPlayedAmountList.LevelData levelData = levelPlayedAmountList.recordList[i];
                if (levelData.id == levelId)
                {
                    levelPlayed = levelData.amount;
                    break;
                }
            }
        }
        catch
        {
            Debug.LogErrorFormat("Failed to get the level played amount of id {0}. The level list has some problems.", levelId);
        }

        return levelPlayed;
    }

    public void AddSkills(List<SkillMetaData.ProgressData> skillsToAdd, bool allowRetry)
    {
        // Returns before any network call, so an empty request is never sent.
        if (skillsToAdd == null || skillsToAdd.Count <= 0)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Failed to add skills to player's title data on playfab. The input skill list is null or empty.");
            }
            return;
        }

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "AddSkills",
            FunctionParameter = new
            {
                skills = skillsToAdd.ToArray()
            },
            GeneratePlayStreamEvent = true
        };

        try
        {
            PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
            {
                try
                {
                    // The result is expected to be a JSON object. Its "msg" value is only logged,
                    // and any cast or lookup failure falls into the catch below.
                    JsonObject functionResult = (JsonObject)result.FunctionResult;
                    object msgObj;
                    string msg = string.Empty;
                    if (functionResult.TryGetValue("msg", out msgObj))
                    {
                        msg = msgObj.ToString();
                    }
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
                    {
                        Debug.Log("Add Skill Result: " + msg);
                    }
                }
                catch
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
                    {
                        Debug.LogErrorFormat("Failed to add skills to player's title data on playfab. Can not deserialize or analyze the function result.");
                    }
                }

            }, error => {

                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogErrorFormat("Failed to add skills to player's title data on playfab. Error: {0}.", error.Error);
                }
                // With allowRetry set, the same list is resent every 5 seconds until a call
                // succeeds, with no cap on attempts.
                if (allowRetry)
                {
                    StartCoroutine(DelayedAction(5f, () => AddSkills(skillsToAdd, allowRetry)));
                }

            }, null, null);
        }
        catch (Exception e)
        {
            ExceptionHandler(e);
        }
    }

    /// <summary>
    /// Runs after a map loads. It refreshes the limited store once its timer has reached zero or
    /// below, then re-pulls four title-data keys with no callbacks.
    /// </summary>
    void MapManager_OnMapLoaded(Map map)
    {
        if (limitedStoreTimer <= 0)
        {
            refreshLimitedStore(true);
        }
        List<string> keys = new List<string>();
        keys.Add("SpecialWeek");
        keys.Add("SurvivalChallengesOfWeek");
        keys.Add("Superdust");
        keys.Add("LevelRecords");
        RepullTitleData(keys, null, null);
    }

#region Custom Methods

    public void AddAllItems()
    {

    }

    
    #region VitalityNotification
    public float calculateTimeNeededForMaxEnergy ()
    {
        int max = vitalityRechargeTime.RechargeMax;
        int current = Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality];
        // Gives the seconds per single recharge. Operations run left to right: 24 hours divided by
        // recharges per day, then times 3600. For example, 48 recharges a day gives 0.5 × 3600 =
        // 1800 seconds.
        float time = 24f / Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.VITALITYRECHARGESPERDAY * 60 * 60;
        float difference = 0;
        if(current < max){
            // The charge in progress counts as vitalityRefreshTimer and the remaining whole
            // charges as full intervals. With max 10, current 7, 1800 s per charge and a 600 s
            // timer, the result is 1800 × 2 + 600 = 4200 seconds. At or above max, the result
            // stays 0.
            difference = ((time) * (max - current - 1)) + vitalityRefreshTimer;
        }
        return difference;
    }
    #endregion

    #region ios push notification
    public void sendIosPushNotification_Inactivity (int days)
    {

    }
    public void sendIosPushNotification_InactivitySeconds(int seconds)
    {
       

    }

    public void sendIosPushNotification_MaxEnergy ()
    {
        
    }

    public void iosPushNotification (DateTime fireDate, string message ,bool replace )
    {
     
    }
    #endregion
    #region Android Push Notification
    public void SendAndroidPushNotification_Inactivity (TimeSpan timeSpan, int id = notification_id_inactivity)
    {
        // The TimeSpan overload of setDelay takes the wait directly. The id defaults to
        // notification_id_inactivity, so repeated calls replace one another.
        NotificationBuilder builder = new NotificationBuilder(id, Application.productName, TextDatabase.Instance.uielementData.notification_inactivity);
        builder.setTicker(TextDatabase.Instance.uielementData.notification_inactivity).setDelay(timeSpan);
        PushAndroidNotification(builder, id);
    }
    public void SendAndroidPushNotification_InactivitySeconds(int seconds, int id)
    {
        NotificationBuilder builder = new NotificationBuilder(id, Application.productName, TextDatabase.Instance.uielementData.notification_inactivity);
        // seconds × 1000 converts to milliseconds in int arithmetic, so the value stays in range
        // only up to 2,147,483 seconds.
        builder.setTicker(TextDatabase.Instance.uielementData.notification_inactivity).setDelay(seconds * 1000);
        PushAndroidNotification(builder, id);
    }

    public void SendAndroidPushNotification_MaxEnergy ()
    {
        // The calculation reads vitalityRechargeTime.RechargeMax, so nothing is scheduled before
        // that data exists.
        if(vitalityRechargeTime == null)
        {
            return;
        }
            
        float timeNeeded = calculateTimeNeededForMaxEnergy();
        // Only waits of at least 20 minutes (1200 s) get a notification. The 4200 s example would
        // be scheduled 4,200,000 ms ahead, while a 0 result from a full bar is skipped.
        if ((timeNeeded) >= 20 * 60)
        {


            // The fixed id 2 means each new full-energy notification replaces the one still
            // pending.
            NotificationBuilder builder2 = new NotificationBuilder(2, Application.productName, TextDatabase.Instance.uielementData.notification_vitalifyFull);
            builder2.setTicker(TextDatabase.Instance.uielementData.notification_vitalifyFull).setDelay((long)(timeNeeded * 1000));
            PushAndroidNotification(builder2, 2);
        }
    }
    
    public void PushAndroidNotification(NotificationBuilder builder, int id)
    {
        // Cancelling the id first keeps a rescheduled notification from stacking on an earlier one
        // with the same id.
        AndroidNotifications.cancelNotification(id);
        // Icon, sound and vibration pattern are applied here, so callers only set id, text and
        // delay.
        builder.setLargeIcon("ic_stat_skeleton");
        builder.setSound("notification_sound_1");
        builder.setVibrate(new long[] { 500, 500, 500, 500 });
        AndroidNotifications.scheduleNotification(builder.build());
    }

    public void CancelAllNotification()
    {
        // A failure in the native cancel call is only logged, so callers never see an exception.
        try
        {
            AndroidNotifications.cancelAll();
        }
        catch (Exception e)
        {
            Debug.LogError("There is something wrong with canceling all notifications. Error: " + e);
        }
    }



    #endregion
    #endregion
}
