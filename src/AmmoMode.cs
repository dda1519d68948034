/// <summary>
/// Movement modes passed to IAmmo.SetAmmoMode, with explicit values 0 to 2.
/// </summary>
public enum AmmoMode
{
    towardTarget = 0,
    keepDirection = 1,
    bezier = 2,
}
