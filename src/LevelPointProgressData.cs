using System;

/// <summary>
/// Saved progress of one level point of the map (PlayerSave.MapProgressData.mapLevelProgressList).
/// The short field names keep the uploaded map data small.
/// </summary>
[Serializable]
public class LevelPointProgressData
{
    public int id;
    /// <summary>
    /// Status of the level point.
    /// </summary>
    public LevelStatus st;
    /// <summary>
    /// Normal stars earned.
    /// </summary>
    public int n;
    /// <summary>
    /// Elite star: 1 once the level was won in elite difficulty.
    /// </summary>
    public int e;
    /// <summary>
    /// Challenge star: 1 once every elite challenge of the level was completed.
    /// </summary>
    public int c;

    /// <summary>
    /// For the serialiser.
    /// </summary>
    private LevelPointProgressData()
    {
    }

    public LevelPointProgressData(int _id, LevelStatus _st)
    {
        id = _id;
        st = _st;
    }

    /// <summary>
    /// Elite difficulty opens once the level is finished.
    /// </summary>
    public bool isUnlockElite => st == LevelStatus.hasFinished;

    /// <summary>
    /// Solo mode opens after completing the elite challenge of the level.
    /// </summary>
    public bool isUnlockSolo => c > 0;
}
