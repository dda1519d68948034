using System;

/// <summary>
/// Saved progress of one zombie card (a zombie name and tier) the player has met. Kills fill the
/// card; reaching the kills its next level needs marks it upgradable.
/// </summary>
[Serializable]
public class ZombieCardMetaData
{
    public string zombieName;
    public int zombieTier;
    public bool isBoss;
    public int cardLevel = 1;
    public int killCount;
    public bool canUpgrade;
    public bool isNew = true;

    /// <summary>
    /// For the serialiser.
    /// </summary>
    private ZombieCardMetaData()
    {
    }

    public ZombieCardMetaData(string _zombieName, int _zombieTier, bool _isBoss)
    {
        zombieName = _zombieName;
        zombieTier = _zombieTier;
        isBoss = _isBoss;
    }

    /// <summary>
    /// killsPerUpgrade[n] is the kill count that card level n + 1 needs (ZombieData.getKillsPerUpgrade).
    /// </summary>
    public void increaseKillCount(int amount, int[] killsPerUpgrade)
    {
        killCount += amount;
        if (killsPerUpgrade != null && cardLevel < killsPerUpgrade.Length && killCount >= killsPerUpgrade[cardLevel])
            canUpgrade = true;
    }

    /// <summary>
    /// Orders by name, then by tier.
    /// </summary>
    public static int CompareTo(ZombieCardMetaData a, ZombieCardMetaData b)
    {
        int byName = string.CompareOrdinal(a.zombieName, b.zombieName);
        return byName != 0 ? byName : a.zombieTier.CompareTo(b.zombieTier);
    }
}
