using System;

/// <summary>
/// One entry of a spawn sequence: how many zombies of a name and tier to release, and their element
/// (None leaves it to the spawner).
/// </summary>
[Serializable]
public struct SpawnZombieSequenceData
{
    public string zombieName;
    public int amount;
    public int tier;
    public ElementType element;

    public SpawnZombieSequenceData(string _zombieName, int _amount, int _tier)
    {
        zombieName = _zombieName;
        amount = _amount;
        tier = _tier;
        element = ElementType.None;
    }
}
