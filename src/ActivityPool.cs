/*
 * Loads the game's events and keeps the player's progress in them in step with the save. Init runs
 * as a coroutine. Online, it waits for title data and reads up to four activity tables. If none of
 * them gave an event, it reads the shipped table instead. It then copies the saved progress onto
 * the loaded rules and sets initialized. Saving and updating return early until then.
 * savePlayerActivityData writes progress back into the same save list, and the claim callbacks
 * call it to persist the change of a claim mark.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FullSerializer;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// The events the game runs, read from the activity tables (title data when online, else the
/// shipped "activity" file), with the player's progress in them, which lives in the save's
/// QuestBasicData.savedActivities.
/// </summary>
public class ActivityPool : Singleton<ActivityPool>
{
    public List<EventActivity> activities = new List<EventActivity>();
    public bool initialized;
    /// <summary>
    /// Set once the server time is known, from when events are timed by it.
    /// </summary>
    public bool canUpdateActivities;

    protected ActivityPool() {}

    public IEnumerator Init()
    {
        // Resetting here empties the list, so ActiveRules yields nothing while a repeated Init
        // reloads.
        initialized = false;
        activities = new List<EventActivity>();

        if (!Singleton<GlobalGameController>.Instance.offlineMode)
        {
            // The coroutine waits here until the title data dictionary exists and holds at least
            // one entry.
            yield return new WaitUntil(() => Singleton<PlayFabManager>.Instance.playfabTitleData != null && Singleton<PlayFabManager>.Instance.playfabTitleData.Count > 0);
            Dictionary<string, string> titleData = Singleton<PlayFabManager>.Instance.playfabTitleData;
            // The order of these keys is the order of events in activities. loadPlayerActivityData
            // uses Find, so an eventID repeated across tables gets its saved progress only on the
            // first event.
            foreach (string key in new[] { PlayFabManager.titleKey_activity, PlayFabManager.titleKey_activitySeasonal, PlayFabManager.titleKey_activitySeasonal2, PlayFabManager.titleKey_activityEvent })
            {
                string json;
                if (titleData.TryGetValue(key, out json))
                    AddDatabase(json);
            }
        }
        // This also covers online play when every title key was missing or held no events. Offline
        // mode always lands here.
        if (activities.Count == 0)
            AddDatabase(Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("activity"));

        loadPlayerActivityData();
        initialized = true;
    }

    /// <summary>
    /// Adds the events of one activity table, written by the activity maker with FullSerializer so
    /// each rule keeps its type.
    /// </summary>
    private void AddDatabase(string json)
    {
        // A missing or empty table adds nothing and is not reported.
        if (string.IsNullOrEmpty(json))
            return;
        try
        {
            object deserialized = null;
            // FullSerializer reads the type data written into the table, so each rule is rebuilt
            // as its own Activity subclass. A parse that throws is logged below, and only this
            // table is skipped.
            new fsSerializer().TryDeserialize(fsJsonParser.Parse(json), typeof(ActivityDatabase), ref deserialized);
            ActivityDatabase database = deserialized as ActivityDatabase;
            if (database == null)
            {
                Debug.LogError("Failed to read an activity database.");
                return;
            }
            // Events from several tables are appended to one list.
            activities.AddRange(database.pool);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// This is read anew on each use, so it always points at the current player's save.
    /// </summary>
    private List<EventActivityMetaData> SavedActivities => Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities;

    private void loadPlayerActivityData()
    {
        // A saved entry whose event is no longer loaded is skipped here. savePlayerActivityData
        // never removes it either, so it stays in the save.
        foreach (EventActivityMetaData meta in SavedActivities)
        {
            EventActivity eventActivity = activities.Find(e => e.eventID == meta.eventID);
            if (eventActivity == null)
                continue;
            foreach (EventActivityMetaData.RuleProgress progress in meta.rules)
            {
                // Only Activity_PlayerAction rules carry progress, matched by ruleID. Other rule
                // kinds, and ids no longer present, are skipped.
                Activity_PlayerAction rule = eventActivity.activities.Find(a => a.ruleID == progress.ruleID) as Activity_PlayerAction;
                if (rule == null)
                    continue;
                rule.currentAmount = progress.currentAmount;
                // The list is copied, so later claims change the live rule and not the saved
                // entry.
                rule.ClaimedRewards = new List<int>(progress.claimedRewards);
            }
        }
    }

    /// <summary>
    /// Writes every event's progress into the save; an event is new until the player has opened it.
    /// </summary>
    public void savePlayerActivityData()
    {
        // During Init, events exist before their progress is loaded. Writing then would replace
        // the stored rule progress with empty counts.
        if (!initialized)
            return;
        List<string> opened = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.playerEventActivityHistoryList;
        List<EventActivityMetaData> saved = SavedActivities;
        foreach (EventActivity eventActivity in activities)
        {
            EventActivityMetaData meta = saved.Find(m => m.eventID == eventActivity.eventID);
            if (meta == null)
            {
                meta = new EventActivityMetaData { eventID = eventActivity.eventID };
                saved.Add(meta);
            }
            // isNew is recomputed on every save. With no history list, every event counts as new.
            meta.isNew = opened == null || !opened.Contains(eventActivity.eventID);
            // The rule list is rebuilt from scratch, so rules dropped from an event also drop out
            // of the save.
            meta.rules.Clear();
            foreach (Activity activity in eventActivity.activities)
            {
                if (activity is Activity_PlayerAction rule)
                    meta.rules.Add(new EventActivityMetaData.RuleProgress { ruleID = rule.ruleID, currentAmount = rule.currentAmount, claimedRewards = new List<int>(rule.ClaimedRewards) });
            }
        }
    }

    /// <summary>
    /// Brings the rules that follow the player's standing up to date.
    /// </summary>
    public void updateActivities()
    {
        if (!initialized)
            return;
        foreach (EventActivity eventActivity in activities)
        {
            foreach (Activity activity in eventActivity.activities)
            {
                // Each of these recomputes currentAmount from the player's state. An
                // Activity_Progress of type eventLeaderboard keeps its value, because its
                // updateProgress handles only hero levels.
                if (activity is Activity_Progress progress)
                    progress.updateProgress();
                else if (activity is Activity_SkillOwnership ownership)
                    ownership.updateProgress();
                else if (activity is Activity_Quest quest)
                    quest.updateProgress();
                else if (activity is Activity_Collection_Costume costume)
                    costume.updateProgress();
            }
        }
    }

    /// <summary>
    /// Running, unfinished events with a reward to claim.
    /// </summary>
    public int numberClaimableEvents()
    {
        // This counts events, not tiers. An event with three claimable tiers adds one.
        int amount = 0;
        foreach (EventActivity eventActivity in activities)
            if (eventActivity.isEventActive && !eventActivity.isComplete() && eventActivity.numberClaimableSubEvents() > 0)
                amount++;
        return amount;
    }

    /// <summary>
    /// Asks the server to grant a claimed tier's rewards with the updated quest data. The tier is
    /// already marked claimed; a refused claim takes the mark back, a granted one refreshes the
    /// tier rows.
    /// </summary>
    public void serverClaimQuest(string[] i_vcCodes, int[] i_vcAmounts, string[] i_itemIds, int[] i_itemAmounts, string questBasic, Activity_PlayerAction apa, int index, List<combinedReward> combinedRewards)
    {
        // Offline, no request is sent and the tier keeps its claimed mark.
        if (Singleton<GlobalGameController>.Instance.offlineMode)
            return;
        // Empty code or item arrays are sent as null.
        if (i_vcCodes != null && i_vcCodes.Length == 0)
            i_vcCodes = null;
        if (i_itemIds != null && i_itemIds.Length == 0)
            i_itemIds = null;

        // The anonymous object's member names become the parameter names the cloud function reads.
        // The currency codes go under virtualCurrency.
        var data = new
        {
            virtualCurrency = i_vcCodes,
            vcAmounts = i_vcAmounts,
            i_itemIds,
            i_itemAmounts,
            questBasic
        };
        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "claimActivitySafe",
            FunctionParameter = CustomMethods.DecorateRequestParameter(data, DateTime.Now),
            GeneratePlayStreamEvent = true
        };

        // Both callbacks hide this panel again.
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            CloudScriptCustomResponse res = result.FunctionResult != null ? JsonUtility.FromJson<CloudScriptCustomResponse>(result.FunctionResult.ToString()) : default(CloudScriptCustomResponse);
            // Code 1 means the claim was refused. The tier's mark is taken back, saved, and an
            // error is shown.
            if (res.code == 1)
            {
                apa.ClaimedRewards.Remove(index);
                savePlayerActivityData();
                Singleton<UIGlobalCanvas>.Instance.ShowLog<ActivityPool>(Singleton<TextDatabase>.Instance.uielementData.error_claim, this, false, true, false, true, false, null, "confirm", null);
            }
            else if (SingleInstance<UI_RewardPanel>.Instance != null)
            {
                foreach (combinedReward cr in combinedRewards)
                    SingleInstance<UI_RewardPanel>.Instance.addList(cr.myReward, cr.random);
                SingleInstance<UI_RewardPanel>.Instance.showPanel();
            }
            // The tier rows refresh on any non-refused result, even when no reward panel was
            // there.
            if (res.code != 1)
                UI_EventPanel_TieredRewardPanel.eventCallback();
            // Currencies and inventory are fetched again after either answer, so the client
            // follows what the server granted.
            Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
            Singleton<PlayFabManager>.Instance.getCurrentUserInventory();
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        }, error =>
        {
            // When the call itself fails, the mark is taken back and saved as for a refusal. The
            // error is only logged.
            apa.ClaimedRewards.Remove(index);
            savePlayerActivityData();
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
            Debug.LogError(error.ErrorMessage);
        });
    }
}
