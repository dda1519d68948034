/// <summary>
/// Body parts as bits of a death way: a death that takes every part at once passes _ALL.
/// </summary>
public static class PartBitmask
{
    public const int _ALL = ~0;
}
