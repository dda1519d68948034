using ZombieRollerz;

/// <summary>
/// An item bought with a virtual currency for a price, as the prebattle items are.
/// </summary>
[System.Serializable]
public abstract class ConsumableItem : Item, IConsumable
{
    protected int price;
    private ItemType currency = ItemType.gold;

    public ItemType Currency
    {
        get { return currency; }
        set { currency = value; }
    }

    public virtual int Price
    {
        get { return price; }
        set { price = value; }
    }

    public bool IsAffordable
    {
        get
        {
            int balance;
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.bank.TryGetValue(currency, out balance) && balance >= Price;
        }
    }

    /// <summary>
    /// Whether the player may use the item yet.
    /// </summary>
    public virtual bool isUnlocked
    {
        get { return true; }
    }
}
