/// <summary>
/// Bounce strength levels whose explicit values rise unevenly from 0 to 3500.
/// </summary>
public enum BounceStrength
{
    None = 0,
    Low = 1000,
    Mid = 2250,
    High = 3100,
    Extreme = 3500
}
