using System;
using System.Collections.Generic;

/// <summary>
/// The zombie table, loaded by ZombiePool from the "zombie" configuration file.
/// </summary>
[Serializable]
public class ZombieDatabase
{
    public static string path = "Assets/Resources/Data/Zombie/ZombieDatabase.json";

    public List<ZombieData> pool = new List<ZombieData>();
}
