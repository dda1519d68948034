/// <summary>
/// The zombie table as GlobalData holds it.
/// </summary>
public interface IZombieData
{
}
