using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the activated special weeks, parsed from JSON.
/// 
/// Example: {"list":["weekly", "halloween"]}
/// 
/// </summary>
public static class SpecialWeeks
{
    /// <summary>
    /// Shape that JsonUtility maps the server text onto; the field name must stay "list" to match
    /// the JSON key.
    /// </summary>
    [System.Serializable]
    public class ActivatedWeeks
    {
        public List<string> list;
    }

    public const string key = "SpecialWeek";

    public const string leaderboardName = "Halloween_Score";

    static ActivatedWeeks activatedWeeks;

    /// <summary>
    /// Return the key of the first activated special week. Returns null if no week is activated.
    /// </summary>
    /// <returns></returns>
    public static string GetFirstActivatedWeekKey()
    {
        // A failed or missing Init leaves this null, so callers get null here, while an empty list
        // gives an empty string below.
        if (activatedWeeks == null || activatedWeeks.list == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogErrorFormat("Failed to find the first activated weeks key. The activated weeks instance is null.");
            }
            return null;
        }
        string key = String.Empty;
        if (ActivatedWeeksAmount > 0)
        {
            key = activatedWeeks.list[0];
        }
        return key;
    }

    /// <summary>
    /// Yields nothing, rather than throwing, when Init has not produced a list.
    /// </summary>
    public static IEnumerable<string> ActivatedWeeksKey()
    {
        if (activatedWeeks == null || activatedWeeks.list == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogErrorFormat("Failed to iterate the activated weeks key. The activated weeks instance is null.");
            }

            yield break;
        }
        // The count is read once before the loop, so entries added during iteration are not
        // yielded.
        int amount = ActivatedWeeksAmount;
        for (int i = 0; i < amount; i++)
        {
            yield return activatedWeeks.list[i];
        }
    }

    public static int ActivatedWeeksAmount
    {
        get
        {
            if (activatedWeeks == null || activatedWeeks.list == null)
            {
                return 0;
            }

            return activatedWeeks.list.Count;
        }
    }

    /// <summary>
    /// Parse first, then push each event's on/off state; if parsing throws, the event Init calls
    /// are skipped and the previous state stays.
    /// </summary>
    public static void Init(string jsonText)
    {
        try
        {
            activatedWeeks = JsonUtility.FromJson<ActivatedWeeks>(jsonText);
            // Special week init
            Halloween.Init(IsSpecialWeekActivated("halloween"));
            // Christmas matches on its own key constant, which differs from the plain string
            // literals used for the other events.
            Christmas.Init(IsSpecialWeekActivated(Christmas.key));
            ChineseNewYear.Init(IsSpecialWeekActivated("chinesenewyear"));

            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
            {
                UnityEngine.Debug.LogFormat("<color=green>[SPECIAL WEEK]</color>Special week is initialized. The first activated week is {0}.", GetFirstActivatedWeekKey());
            } 
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
            {
                UnityEngine.Debug.LogErrorFormat("Failed to initialize activated weeks from {0}", jsonText);
            }
        }
    }

    /// <summary>
    /// Return true if a certain week is activated. The input should be a special week key (i.e. "halloween").
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static bool IsSpecialWeekActivated(string id)
    {
        bool result = false;

        // Returns false if Init never produced a list.
        if (activatedWeeks == null || activatedWeeks.list == null)
        {
            return result;
        }
        for (int i = 0; i < activatedWeeks.list.Count; i++)
        {
            if (activatedWeeks.list[i] == id)
            {
                result = true;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Return true if any special week has score-based hostile ranking competition.
    /// </summary>
    /// <returns></returns>
    public static bool HasRankingCompetitionForSpecialWeeks()
    {
        bool result = false;

        if ((IsSpecialWeekActivated("halloween")) || (IsSpecialWeekActivated("chinesenewyear")))
        {
            result = true;
        }

        return result;
    }

    public static string SpecialWeekLeaderboardName()
    {
        // Order sets priority: when several events are active, the first match in this chain names
        // the leaderboard.
        if (IsSpecialWeekActivated("halloween"))
        {
            return Singleton<TextDatabase>.Instance.uielementData.lb_Halloween_Score;

        }
        if (IsSpecialWeekActivated(Christmas.key))
        {
            return Singleton<TextDatabase>.Instance.uielementData.lb_Christmas_Score;
        }
        if (IsSpecialWeekActivated("chinesenewyear"))
        {
            return Singleton<TextDatabase>.Instance.uielementData.lb_ChineseNewYear_Score;
        }


        // Fallback when none of the named events is active.
        return Singleton<TextDatabase>.Instance.uielementData.lb_SpecialEvent_Score;
    }



    /// <summary>
    /// Returns the reward information (i.e longest distance reached, overall longest distance, etc) about this activated week, for certain special weeks. The input key should be a genre string as a special week (i.e. Halloween). Returns null if any error occurred.
    /// </summary>
    /// <returns></returns>
    public static string GetRewardInfoOfSpecialWeek(string key)
    {
        // Make sure that global game controller is initialized.
        if (!GlobalGameController.initialized || Singleton<PlayFabManager>.Instance.playfabTitleData == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogErrorFormat("Failed to get reward info of first activated special week. GGC is not initilialized or the playfab title data is empty.");
            }
            return null;
        }

        string result = String.Empty;

        if (String.IsNullOrEmpty(key))
        {
            // Keep the default empty value we set for "result" earlier if the input is null or empty.
        }
        else
        {
            // Title data is looked up under the key with "_RewardInfo" appended, e.g. "Halloween"
            // becomes "Halloween_RewardInfo".
            key = key + "_RewardInfo";
            // TryGetValue sets result to null when the key is missing, so callers can get null
            // from here as well.
            if (Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue(key, out result))
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM))
                {
                    UnityEngine.Debug.LogFormat("Get the reward info of speical week {0}. Result: {1}", key, result);
                }
            }
            else
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.MEDIUM))
                {
                    UnityEngine.Debug.LogFormat("Failed to get the reward info of speical week {0}. The title data doesn't exist", key);
                }
            }
        }

        return result;
    }
}
