/// <summary>
/// Returns the implementer's coordinate as an IntVector2.
/// </summary>
public interface IGetCoordinate
{
    IntVector2 GetCoordinate();
}
