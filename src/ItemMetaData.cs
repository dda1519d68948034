using System;

/// <summary>
/// One stack of an item in the player's inventory: catalog id, PlayFab instance id and amount
/// (remaining uses), with the expiry of a time-limited item.
/// </summary>
[Serializable]
public class ItemMetaData
{
    public string id;
    public string instanceId;
    public int amount;
    public DateTime? expiration;

    /// <summary>
    /// For the serialiser.
    /// </summary>
    private ItemMetaData()
    {
    }

    public ItemMetaData(string _id, string _instanceId, int _amount)
    {
        id = _id;
        instanceId = _instanceId;
        amount = _amount;
    }

    public ItemMetaData(string _id, string _instanceId, int _amount, DateTime? _expiration) : this(_id, _instanceId, _amount)
    {
        expiration = _expiration;
    }
}
