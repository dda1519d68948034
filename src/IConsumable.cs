/// <summary>
/// Price in an ItemType currency, with a read-only IsAffordable check against it.
/// </summary>
public interface IConsumable
{
    ItemType Currency { get; set; }

    int Price { get; set; }

    bool IsAffordable { get; }
}
