using System;
using System.Collections.Generic;

/// <summary>
/// The zombies a spawner releases at one difficulty, in order.
/// </summary>
[Serializable]
public class SpawnZombieSequence
{
    public LevelDifficulty difficulty = LevelDifficulty.normal;
    public List<SpawnZombieSequenceData> list = new List<SpawnZombieSequenceData>();
}
