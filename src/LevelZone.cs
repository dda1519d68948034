/// <summary>
/// The standard zones of a stage, relative to the stage: the main play zone and the zone the ball
/// moves in. A stage may override either.
/// </summary>
public static class LevelZone
{
    public static readonly Rect2D mainZone = new Rect2D(6f, -4f, 12f, 33f);
    public static readonly Rect2D ballZone = new Rect2D(11f, 1f, 22f, 37f);
}
