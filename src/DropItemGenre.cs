/// <summary>
/// Kinds of dropped item; unknown is the implicit zero default.
/// </summary>
public enum DropItemGenre
{
    unknown,
    coin,
    energy,
    diamond,
    hp
}
