using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The weekly mode's schedule, read from the "WeeklyLevelData" title data: the level of each day
/// of the week (Sunday first), the challenges, the default super rewards and the daily rotation of
/// hero stone and power-up stone rewards.
/// </summary>
public class WeeklyLevelManager
{
    [Serializable]
    public class Data
    {
        public List<WeeklyLevelData> weeklyLevelDataList = new List<WeeklyLevelData>();
        public List<WeeklyChallengData> weeklyChallengeData = new List<WeeklyChallengData>();
        public List<Reward> defaultRewardData = new List<Reward>();
        public List<Reward> heroStoneRewards = new List<Reward>();
        public List<Reward> puStoneRewards = new List<Reward>();
    }

    public List<WeeklyLevelData> weeklyLevelDataList = new List<WeeklyLevelData>();
    public List<WeeklyChallengData> weeklyChallengeData = new List<WeeklyChallengData>();
    public List<Reward> defaultRewardData = new List<Reward>();
    private List<Reward> heroStoneRewards = new List<Reward>();
    private List<Reward> puStoneRewards = new List<Reward>();

    public IEnumerator Init()
    {
        yield return new WaitUntil(() => Singleton<PlayFabManager>.Instance.playfabTitleData != null && Singleton<PlayFabManager>.Instance.playfabTitleData.Count > 0);

        string json;
        if (!Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue(PlayFabManager.titleKey_weekly, out json) || string.IsNullOrEmpty(json))
            yield break;
        Data data = JsonIO.Deserialization<Data>(json);
        if (data == null)
            yield break;
        weeklyLevelDataList = data.weeklyLevelDataList;
        weeklyChallengeData = data.weeklyChallengeData;
        defaultRewardData = data.defaultRewardData;
        heroStoneRewards = data.heroStoneRewards;
        puStoneRewards = data.puStoneRewards;
    }

    /// <summary>
    /// The hero stone reward of that day of the year, or Reward.None when there is none.
    /// </summary>
    public Reward GetHeroStoneRewardOfTheDay(int dayOfYear)
    {
        return RewardOfTheDay(heroStoneRewards, dayOfYear);
    }

    public Reward GetPuStoneRewardOfTheDay(int dayOfYear)
    {
        return RewardOfTheDay(puStoneRewards, dayOfYear);
    }

    private static Reward RewardOfTheDay(List<Reward> rewards, int dayOfYear)
    {
        if (rewards == null || rewards.Count == 0)
            return Reward.None;
        return rewards[Mathf.Abs(dayOfYear) % rewards.Count];
    }
}
