using ZombieRollerz;

/// <summary>
/// A stone that raises a power-up of its genre to the next tier, from the catalog (custom data
/// "genre" and "tier").
/// </summary>
[System.Serializable]
public class PowerupStone : Item
{
    public PowerUp.Genre genre;
    public int tier;

    public PowerupStone()
    {
        this.type = ItemType.powerupStone;
    }

    public override void Init()
    {
        base.Init();
        if (customDataDictionary == null)
            return;
        string value;
        if (customDataDictionary.TryGetValue("genre", out value))
            EnumExtensions.TryParseEnum<PowerUp.Genre>(genre, value, out genre);
        if (customDataDictionary.TryGetValue("tier", out value))
            int.TryParse(value, out tier);
    }

    /// <summary>
    /// The stone of that genre and tier, or null.
    /// </summary>
    public static PowerupStone getStone(PowerUp.Genre genre, int tier)
    {
        return Singleton<ItemPool>.Instance.items.Find(item => item is PowerupStone stone && stone.genre == genre && stone.tier == tier) as PowerupStone;
    }

    /// <summary>
    /// Stones a power-up of the given tier spends to reach the next one: 10 more for each tier.
    /// </summary>
    public static int totalStonesNeededToNextLevel(int tier)
    {
        return 10 * (tier + 1);
    }
}
