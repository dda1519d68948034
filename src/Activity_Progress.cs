using System;

/// <summary>
/// A rule that follows a standing of the player instead of counting actions: a hero's level (hero
/// id in param0) or the place in the event leaderboard (set from the server).
/// </summary>
[Serializable]
public class Activity_Progress : Activity_PlayerAction
{
    public enum progressType
    {
        specificHeroLevel,
        eventLeaderboard,
    }

    public progressType myType;
    public string param0;

    public override string getIDSuffix
    {
        get
        {
            return "_AP";
        }
    }

    public override string formatTiers()
    {
        return string.Empty;
    }

    /// <summary>
    /// The key is "ea_progress_" plus the type name; a missing key gives an empty title.
    /// </summary>
    public override string formatTitle()
    {
        string title;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("ea_progress_" + myType, out title))
            return title;
        return string.Empty;
    }

    public void updateProgress()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        switch (myType)
        {
            case progressType.specificHeroLevel:
                int heroId;
                Hero hero = int.TryParse(param0, out heroId) ? player.heroInventory.GetHero(heroId) : null;
                currentAmount = hero != null ? hero.Level : 0;
                break;
        }
    }
}
