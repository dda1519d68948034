/// <summary>
/// Settable Level with a read-only MaxLevel.
/// </summary>
public interface ILevelable
{
    int Level { get; set; }

    int MaxLevel { get; }
}
