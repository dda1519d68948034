using UnityEngine;

/// <summary>
/// The leaderboards: one tab per statistic; a tab loads the top entries and those around the
/// player.
/// </summary>
public class UI_RankingPanel : MonoBehaviour
{
    public const int topCount = 100;
    public const int nearbyCount = 10;

    public UI_RankingTab[] tabs;

    private string currentStatName;

    public void turnTabsOff()
    {
        foreach (UI_RankingTab tab in tabs)
        {
            tab.turnOff();
        }
    }

    public void loadTab(string statName, UI_RankingTab tab)
    {
        currentStatName = statName;
        Singleton<PlayFabManager>.Instance.getTopLeaderboard(statName, 0, topCount, null);
        Singleton<PlayFabManager>.Instance.getNearbyLeaderboard(statName, Singleton<PlayFabManager>.Instance.PlayFabId, nearbyCount, null);
    }
}
