using System;
using System.Collections.Generic;

/// <summary>
/// How often the player has finished each level, as the server records it.
/// </summary>
[Serializable]
public class LevelPlayedAmountList
{
    [Serializable]
    public class LevelData
    {
        public int id;
        public int amount;
    }

    public List<LevelData> recordList = new List<LevelData>();
}
