using System;

/// <summary>
/// Play time of one day, in seconds, kept in PlayerSave.BasicData.playTimeRecord.
/// </summary>
[Serializable]
public class PlayTimeRecord
{
    public string date;
    public int playTime;
}
