/*
 * Manages the weekly survival mode. It parses server title data into challenges, theme, opening
 * delay and deadline, decides from server time whether the mode is open, and keeps the player's
 * highest tier in sync through cloud script calls. Init must run first: until it parses a year and
 * week, availability reports serverDataNotPulled and the refresh check asks for a reload. The
 * highest tier is cleared before each fetch and counts as synced only after a script reply carries
 * code 0 and a non-negative tier; CheckAvailablity also requires that flag. Uploads go out only
 * while the mode is available, and they retry after network errors.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

/// <summary>
/// Shape of the JSON title data read by JsonUtility in Init. week is split as "year,week",
/// openDelay as "day,hour" and deadline as "hour,minute"; challenges holds LevelChallenge.Type
/// names.
/// </summary>
[System.Serializable]
public class SurvivalChallengeData
{
    public const string KEY = "SurvivalChallengesOfWeek";
    public const string KEY_RESET_DATA = "SurvivalModeWeeklyResetData";

    public string week;
    public string theme;
    public string openDelay;
    public string deadline;
    public List<string> challenges = new List<string>();

    public List<string> history = new List<string>();
}

public class SurvivalLevelManager
{
    public const int MAX_CHALLENGE_AMOUNT = 5;
    public const int FORCE_REFRESH_INTERVAL = 60;

    private SurvivalChallengeData challengeData = new SurvivalChallengeData();
    private SurvivalModeWeeklyResetData resetData = new SurvivalModeWeeklyResetData();
    private int lastUpdatedTimeInSeconds = 0;
    private LevelChallengeTheme theme;
    private int server_year;
    private int server_week;

    /// <summary>
    /// Defaults used until Init parses server values: open from day 0 at hour 12, and close at
    /// 23:00 on Sunday.
    /// </summary>
    private int openDelay_day = 0;
    private int openDelay_hour = 12; //UTC 12:00
    private int deadline_hour = 23; //UTC 23:00
    private int deadline_min = 0;
    public LevelChallengeTheme Theme { get { return theme; } }
    public int Deadline_Hour { get { return deadline_hour; } }
    public int Deadline_Minutes { get { return deadline_min; } }

    /// <summary>
    /// Builds the schedule text from a fixed Monday at openDelay_hour and a fixed Sunday at the
    /// deadline; openDelay_day is not used here. ToLocalTime treats these unspecified-kind dates as
    /// UTC, so the shown times and even the days move with the device's time zone. For example,
    /// Sunday 23:00 UTC shown at UTC+2 reads as Monday 01:00.
    /// </summary>
    public string SurvivalModeDescription
    {
        get
        {
            string res = string.Empty;
            DateTime date_openning = new DateTime(2019, 4, 8, openDelay_hour, 0, 0); //Mon 12:00 UTC
            date_openning = date_openning.ToLocalTime();
            string openningTime = date_openning.ToString("HH:mm");
            int day_open = (int)date_openning.DayOfWeek;
            string openDayName = string.Empty;
            Singleton<TextDatabase>.Instance.weekNamesDict.TryGetValue(day_open, out openDayName);

            DateTime date_closure = new DateTime(2019, 4, 7, deadline_hour, deadline_min, 0); //Sun 23:00 UTC
            date_closure = date_closure.ToLocalTime();
            string deadlineTime = date_closure.ToString("HH:mm");
            int day_closure = (int)date_closure.DayOfWeek;
            string deadlineDayName = string.Empty;
            Singleton<TextDatabase>.Instance.weekNamesDict.TryGetValue(day_closure, out deadlineDayName);
            
            res = string.Format(Singleton<TextDatabase>.Instance.uielementData.survivalMode_description, openDayName, openningTime, deadlineDayName, deadlineTime);

            return res;
        }
    }

    #region Challenges Data

    /// <summary>
    /// Lazily yields one LevelChallengeData for each challenge name that parses as a
    /// LevelChallenge.Type. Names that don't parse are skipped, so fewer items than entries can
    /// come back.
    /// </summary>
    public IEnumerable<LevelChallengeData> GetChallenges()
    {
        for(int i=0; i< challengeData.challenges.Count; i++)
        {
            LevelChallenge.Type type = LevelChallenge.Type.acceleration;

            if (EnumExtensions.TryParseEnum<LevelChallenge.Type>(type, challengeData.challenges[i], out type))
            {
                yield return new LevelChallengeData(type);
            }
        }
    }

    /// <summary>
    /// Asks for a reload in three cases: Init never parsed a week, the server week differs from the
    /// current one, or more than 60 seconds of game time have passed since the last successful
    /// load.
    /// </summary>
    public bool CheckForceRefresh()
    {
        bool refresh = false;
        if (!serverDataUpdated)
        {
            refresh = true;
        }
        else if (!CompareWeekOfYear())
        {
            refresh = true;
        }
        else if (Time.time - lastUpdatedTimeInSeconds > FORCE_REFRESH_INTERVAL)
        {
            refresh = true;
        }
        return refresh;
    }

    /// <summary>
    /// The checks run in order. Missing server data, an unsynced tier and a week mismatch take
    /// precedence over the time rules, and remainingHours is nonzero only for waitForDelay.
    /// </summary>
    public Availablity_Code CheckAvailablity(out int remainingHours)
    {
        remainingHours = 0;

        Availablity_Code res = Availablity_Code.available;

        if (!serverDataUpdated)
        {
            res = Availablity_Code.serverDataNotPulled;
        }
        else if(!highestTierUpdated)
        {
            res = Availablity_Code.highestTierNotSynced;
        }
        else if (!CompareWeekOfYear())
        {
            res = Availablity_Code.weekOfYearNotMatch;
        }
        else
        {
            // Server time is an offset from the Unix epoch. DayOfWeek runs from Sunday = 0 to
            // Saturday = 6.
            DateTime today = new DateTime(1970, 1, 1) + Singleton<PlayFabManager>.Instance.currentServerTime;
            int day = (int)today.DayOfWeek;

            int hour = today.Hour;
            int minute = today.Minute;
            if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW))
            {
                Debug.LogFormat("Current day of week: {0},hour: {1}, min: {2}", day, hour, minute);
            }
            //The current rule is that survival mode starts UTC 12:00 on Monday and close at Sunday 23:00
            if(day > 0)
            {
                // Monday to Saturday count as before opening when the day is earlier than the
                // opening day, or on the opening day when the hour is earlier. Example: openDelay
                // 1,12 at Monday 09:00 gives 1*24+12 - (1*24+9) = 3 hours.
                if (day < openDelay_day || (day == openDelay_day && hour < openDelay_hour))
                {
                    res = Availablity_Code.waitForDelay;
                    remainingHours = openDelay_day * 24 + openDelay_hour - (day * 24 + hour);
                    //have to min the value with 0 because that survivalMode on server would open on setting
                    remainingHours = Mathf.Max(0, remainingHours);
                }
            }

            // Only Sunday can be closed. With the default 23:00 deadline, 23:00 is still available
            // and 23:01 is closed.
            if (day == 0)
            {
                if (hour > deadline_hour || (hour == deadline_hour && minute > deadline_min))
                {
                    res = Availablity_Code.closed;
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Zero means the mode is open; every other code is a reason it can't be entered.
    /// </summary>
    public enum Availablity_Code
    {
        available = 0,
        errorWithUnknownReason = 1,
        serverDataNotPulled = 11,
        weekOfYearNotMatch = 12,
        waitForDelay = 13,
        closed = 14,
        highestTierNotSynced = 15,
    }

    #endregion

    #region Methods

    /// <summary>
    /// Set true as soon as the week field parses, even when that week is not the current one;
    /// CompareWeekOfYear checks the match separately.
    /// </summary>
    public bool serverDataUpdated = false;

    /// <summary>
    /// An empty titleData returns at once and keeps every earlier value. Otherwise defaults are
    /// restored before parsing, except deadline_hour and deadline_min, which keep their earlier
    /// values unless the server week matches.
    /// </summary>
    public void Init(string titleData, string survivalModeWeeklyResetData)
    {
        if (string.IsNullOrEmpty(titleData))
        {
            return;
        }

        serverDataUpdated = false;

        //default settings
        if (challengeData != null) challengeData.challenges.Clear();

        this.theme = LevelChallengeTheme.none;

        // If FromJson throws below, challengeData stays null and serverDataUpdated stays false.
        this.challengeData = null;

        this.openDelay_day = 0;
        this.openDelay_hour = 12;

        this.server_year = 1970;
        this.server_week = 1;

        #region deserialize data
        try
        {
            this.challengeData = JsonUtility.FromJson<SurvivalChallengeData>(titleData);

            string[] yearAndWeek = challengeData.week.Split(',');

            if(yearAndWeek.Length == 2 
                && int.TryParse(yearAndWeek[0], out server_year)
                && int.TryParse(yearAndWeek[1], out server_week))
            {
                //year and week on server are available


                this.serverDataUpdated = true;

                // Theme, delay and deadline are read only when the server week is the current
                // week; otherwise the defaults set above remain.
                if (CompareWeekOfYear())
                {
                    //the levelChallengeWeek on the server is the current week
                    //update refresh check time
                    this.lastUpdatedTimeInSeconds = Mathf.RoundToInt(Time.time);

                    //Theme
                    if (EnumExtensions.TryParseEnum<LevelChallengeTheme>(this.theme, this.challengeData.theme.ToString(), out this.theme))
                    {
                        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogFormat("Current theme for survival challenges is {0}", this.theme.ToString());
                    }
                    else
                    {
                        this.theme = LevelChallengeTheme.none;
                    }

                    //OpenDelay
                    string[] openning = challengeData.openDelay.Split(',');
                    // A value with no comma makes the [1] index throw. The outer catch then ends
                    // parsing, with serverDataUpdated already true.
                    if(int.TryParse(openning[0], out openDelay_day)
                        && int.TryParse(openning[1], out openDelay_hour))
                    {
                        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogFormat("The openning time for survival mode of current week is after {0} d {1} h.", openDelay_day, openDelay_hour);
                    }
                    else
                    {
                        openDelay_day = 0;
                        openDelay_hour = 12;
                    }

                    //Deadline
                    string[] deadline = challengeData.deadline.Split(',');
                    if(int.TryParse(deadline[0], out this.deadline_hour) && int.TryParse(deadline[1], out this.deadline_min))
                    {
                        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogFormat("The deadline time for survival mode of current week is after {0} hour {1} minute since Sunday 00:00 UTC.", deadline_hour, deadline_min);
                    }
                    else
                    {
                        deadline_hour = 23;
                        deadline_min = 0;
                    }
                }
                else
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogErrorFormat("The survival mode data on the server doesn't match the local year and week. Server {0} {1}.", server_year, server_week);
                }
            }

        }
        catch(Exception e)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogErrorFormat("Failed to init the survival mode level manager. Exception: {0}", e);
        }

        // Reset data is replaced only when a non-empty string arrives. If parsing fails, a default
        // instance with zero multipliers is used.
        if (!string.IsNullOrEmpty(survivalModeWeeklyResetData))
        {
            try
            {
                resetData = JsonUtility.FromJson<SurvivalModeWeeklyResetData>(survivalModeWeeklyResetData);
            }
            catch
            {
                resetData = new SurvivalModeWeeklyResetData();
            }
        }
        #endregion
    }

    /// <summary>
    /// Compares the server's year and week with the year of the current server time and the week
    /// that CustomMethods.GetWeekOfTheYear gives for it.
    /// </summary>
    private bool CompareWeekOfYear()
    {
        DateTime today = new DateTime(1970, 1, 1) + Singleton<PlayFabManager>.Instance.currentServerTime;

        int year_today = today.Year;
        int week_today = CustomMethods.GetWeekOfTheYear(today);

        bool cmp = server_year == year_today && server_week == week_today;

        return cmp;
    }

    #endregion

    /// <summary>
    /// Tier state has its own 360-second refresh window, measured in real time since startup. It is
    /// separate from the 60-second game-time window used for challenge data.
    /// </summary>
    private int highestSurvivalModeTier = 0;
    private bool highestTierUpdated = false;

    private int survivalTier_lastUpdateTimeInSeconds = 0;
    private const int survivalTier_updateInterval = 360;
    public int HighestSurvivalModeTier { get { return highestSurvivalModeTier; } }
    /// <summary>
    /// Stores the parsed tier and refreshes lastUpdatedTimeInSeconds, the stamp CheckForceRefresh
    /// reads. highestTierUpdated is left unchanged, and data that doesn't parse changes nothing.
    /// </summary>
    public void LoadHighestSurvivalTierFromTitleData(string data)
    {
        int h;
        if(int.TryParse(data, out h))
        {
            highestSurvivalModeTier = h;
            lastUpdatedTimeInSeconds = Mathf.RoundToInt(Time.time);
        }
    }

    public void ResetHighestSurvivalTier()
    {
        highestSurvivalModeTier = 0;
        highestTierUpdated = false;
    }

    /// <summary>
    /// True when no tier has been synced, or when more than 360 real seconds have passed since the
    /// last sync.
    /// </summary>
    public bool CheckForceRefreshHighestTier()
    {
        bool refresh = false;

        if (!highestTierUpdated || (Time.realtimeSinceStartup - survivalTier_lastUpdateTimeInSeconds) > survivalTier_updateInterval)
        {
            refresh = true;
        }

        return refresh;
    }

    /// <summary>
    /// Does nothing when not logged in, and the callback is not called either.
    /// </summary>
    public void GetHighestSurvivalTier(System.Action<bool, int> callback)
    {
        if (!PlayFabClientAPI.IsClientLoggedIn())
            return;
        
        ResetHighestSurvivalTier();// prevent cheat, when will delete the local value if server value can't be gotten.

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
        request.GeneratePlayStreamEvent = true;
        request.FunctionName = @"getSurvivalModeHighestTier";

        PlayFabClientAPI.ExecuteCloudScript(request,
            result =>
            {
                try
                {
                    // A reply that isn't a JsonObject, or whose values fail to parse, falls to the
                    // empty catch. The tier then stays cleared and not updated.
                    var json = (JsonObject)result.FunctionResult;
                    object bestTierValue;
                    int bestTier = -1;

                    object code;
                    int _code;


                    if (json.TryGetValue("code", out code) && int.TryParse(code.ToString(), out _code) && _code == 0)
                    {
                        if (json.TryGetValue("tier", out bestTierValue) && int.TryParse(bestTierValue.ToString(), out bestTier) && bestTier > -1)
                        {
                            highestSurvivalModeTier = bestTier;                            
                            survivalTier_lastUpdateTimeInSeconds = Mathf.RoundToInt(Time.realtimeSinceStartup);
                            highestTierUpdated = true;

                            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogFormat("Local surival mode highest tier is updated: {0}", bestTier);
                        }

                        object lastWeekProgressValue;
                        if(json.TryGetValue("survivalModeLastWeek", out lastWeekProgressValue))
                        {
                            try
                            {
                                // The nested value is serialized again with PlayFab's JSON so that
                                // Unity's JsonUtility can map it onto SurvivalProgressLastWeek.
                                string progressDataString = PlayFabSimpleJson.SerializeObject(lastWeekProgressValue);
                                SurvivalProgressLastWeek progress = JsonUtility.FromJson<SurvivalProgressLastWeek>(progressDataString);
                                List<Reward> rewards = null;
                                string desc;
                                if(DisplaySurvivalModeWeeklyProgressLastWeek(progress, out rewards, out desc))
                                {
                                    //send the rewards
                                    Singleton<PlayFabManager>.Instance.StartCoroutine(Singleton<PlayFabManager>.Instance.DelayShowRewardList(rewards, desc));
                                }
                            }
                            catch
                            {
                                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogErrorFormat("Failed to get data of survival mode last week.");
                            }
                        }

                    }

                }
                catch
                {
                    
                }

                if(!highestTierUpdated)
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogErrorFormat("Local surival mode highest tier can not be updated.");
                }

                if(callback != null)
                {
                    // The callback reads the tier through the global controller's current manager,
                    // not through this instance's field.
                    callback(highestTierUpdated, Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.HighestSurvivalModeTier);
                }
            },
            error =>
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogErrorFormat("Local surival mode highest tier can not be updated.");

                if(callback != null)
                {
                    callback(false, Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.HighestSurvivalModeTier);
                }
            }
        );

    }
    /// <summary>
    /// Uploads only while CheckAvailablity returns available; that check runs on the global
    /// controller's current manager.
    /// </summary>
    public void SetHighestSurvivalTier(int _tier)
    {
        int remainingHours;
        Availablity_Code code = Availablity_Code.available;
        try
        {
            code = Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.CheckAvailablity(out remainingHours);
        }
        catch
        {
            code = Availablity_Code.errorWithUnknownReason;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogErrorFormat("Failed to check availability of survival mode.");
        }

        bool availableForSetTier = (code == Availablity_Code.available);
        if (!availableForSetTier)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW)) Debug.LogErrorFormat("Failed to upload the highest survival tier to the server. The survival manager is not available now.");
            return;
        }

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
        request.GeneratePlayStreamEvent = true;
        request.FunctionName = @"setSurvivalModeHighestTier";
        request.FunctionParameter = _tier;

        PlayFabClientAPI.ExecuteCloudScript(request,
            result =>
            {
                try
                {
                    var json = (JsonObject)result.FunctionResult;
                    object bestTierValue;
                    int bestTier = -1;

                    object codeValue;
                    int _code;
                    // The local tier changes only on a reply with code 0 and a non-negative tier.
                    // A script-level failure is logged but not retried.
                    if( json.TryGetValue("code", out codeValue) && int.TryParse(codeValue.ToString(), out _code) && _code == 0)
                    {
                        if (json.TryGetValue("tier", out bestTierValue) && int.TryParse(bestTierValue.ToString(), out bestTier) && bestTier > -1)
                        {
                            highestSurvivalModeTier = bestTier;
                            survivalTier_lastUpdateTimeInSeconds = Mathf.RoundToInt(Time.realtimeSinceStartup);
                            highestTierUpdated = true;

                            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM)) Debug.LogFormat("Server and local surival mode highest tier is updated: {0}", bestTier);
                        }
                    }
                }
                catch
                {
                    
                }

                if (!highestTierUpdated)
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM)) Debug.LogErrorFormat("Server surival mode highest tier can not be updated.");
                }
            },
            error =>
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH)) Debug.LogErrorFormat("Server surival mode highest tier can not be updated.");

                // Only transport errors retry, once every 5 seconds. Each retry re-checks
                // availability, so retries stop once the mode is no longer available.
                Singleton<GlobalGameController>.Instance.StartCoroutine(DelayRetryUpdatingSurvivalTier(_tier));
            }
        );

    }

    private IEnumerator DelayRetryUpdatingSurvivalTier(int tier)
    {
        yield return new WaitForSeconds(5);
        SetHighestSurvivalTier(tier);
    }

    #region WeeklyLogProgress
    /// <summary>
    /// Mirrors the cloud script's survivalModeLastWeek object; JsonUtility fills its fields by
    /// these names.
    /// </summary>
    [Serializable]
    private class SurvivalProgressLastWeek
    {
        public int lastResetYear;
        public int lastResetWeek;
        public int tierLastWeek;
        public int tierThisWeek;
        public int dustReward;
    }

    /// <summary>
    /// Returns true with one skill dust reward and a description only when the player reached a
    /// tier last week and this reset week hasn't been shown yet. Weeks are compared by week number
    /// alone.
    /// </summary>
    private bool DisplaySurvivalModeWeeklyProgressLastWeek(SurvivalProgressLastWeek survivalProgress, out List<Reward> loot, out string description)
    {
        loot = null;
        description = string.Empty;
        if (survivalProgress == null)
        {
            return false;
        }

        int currentWeekOfYear = survivalProgress.lastResetWeek;

        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.displayedWeekOfSurvivalWeeklyProgress == currentWeekOfYear)
        {
            return false;
        }

        bool haveData = false;

        try
        {
            if(survivalProgress.tierLastWeek > 0)
            {
                loot = new List<Reward>(1) { new Reward(ItemType.skillDust, survivalProgress.dustReward) };

                // The third value is the next tier, capped at 66. For example, tierThisWeek 10
                // gives 11, and 70 gives 66.
                description = string.Format(Singleton<TextDatabase>.Instance.uielementData.survivalMode_weeklyInfo,
                    survivalProgress.tierLastWeek,
                    survivalProgress.dustReward,
                    Mathf.Min(survivalProgress.tierThisWeek + 1, 66) ); //next tier

                haveData = true;

                // The week is recorded only after the reward is built. A week with tier 0 is never
                // marked, so it is checked again on every fetch.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.displayedWeekOfSurvivalWeeklyProgress = currentWeekOfYear;

            }

        }
        catch
        {

        }
        return haveData;
    }

    #endregion

    #region Reset RULE
    /// <summary>
    /// Multipliers from the weekly reset JSON. keptTierMultiplier is a fraction, and
    /// dustRewardMultipliersToTier_base is added to the tier to form the dust multiplier.
    /// </summary>
    [Serializable]
    private class SurvivalModeWeeklyResetData
    {
        public float keptTierMultiplier;
        public int dustRewardMultipliersToTier_base;
    }

    /// <summary>
    /// Returns false with empty text until both the challenge data and the tier are synced.
    /// </summary>
    public bool GetSurvivalModeResetRuleDescription(out string description)
    {
        description = string.Empty;
        if (!serverDataUpdated || !highestTierUpdated)
        {
            return false;
        }

        bool success = false;

        // Example: keptTierMultiplier 0.5 gives 50. Tier 4 with base 2 gives a reward of
        // SigmaOfInt(4) * (4 + 2) = 10 * 6 = 60.
        int percentage = Mathf.RoundToInt(resetData.keptTierMultiplier * 100);
        int baseMultiplier = resetData.dustRewardMultipliersToTier_base;


        int reward = 0;

        int highCostMulti = highestSurvivalModeTier + baseMultiplier;
        reward += SigmaOfInt(highestSurvivalModeTier) * highCostMulti;

        try
        {
            description = string.Format(Singleton<TextDatabase>.Instance.uielementData.survivalMode_resetRule,
                percentage,
                reward,
                Singleton<TextDatabase>.Instance.uielementData.SkillDust_n);

            success = true;
        }
        catch
        {
            description = string.Empty;
        }

        return success;
    }

    /// <summary>
    /// Sums 1 through value in a loop. A value of 0 or below gives 0, and 4 gives 10.
    /// </summary>
    private int SigmaOfInt(int value)
    {
        int i = 1;
        int res = 0;
        while(i <= value)
        {
            res += i;
            i++;
        }
        return res;
    }
    #endregion

}
