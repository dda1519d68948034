using System;

/// <summary>
/// Saved progress of one power-up of the player (PlayerSave.UpgradeData.powerupsSaveData), also
/// held by a hero as the power-up it carries into battle.
/// </summary>
[Serializable]
public class PowerupMetaData
{
    public PowerUp.Genre genre;
    public int tier;
    public int level;
    public int investment;
    public bool isNew = true;

    /// <summary>
    /// For the serialiser.
    /// </summary>
    private PowerupMetaData()
    {
    }

    public PowerupMetaData(PowerUp.Genre _genre)
    {
        genre = _genre;
    }

    public PowerupMetaData(PowerUp.Genre _genre, int _tier, int _level)
    {
        genre = _genre;
        tier = _tier;
        level = _level;
    }

    /// <summary>
    /// True while the next tier is within the maximum and the player holds the stones it costs.
    /// </summary>
    public bool canBeUpgraded()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        if (tier > Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.POWERUP_MAX_TIER)
            return false;
        PowerupStone stone = PowerupStone.getStone(genre, tier);
        if (stone == null)
            return false;
        return player.GetItemAmountByItemId(stone.ItemId) >= PowerupStone.totalStonesNeededToNextLevel(tier);
    }
}
