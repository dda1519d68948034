using System;
using System.Collections.Generic;

/// <summary>
/// The power-up table, loaded by PowerupPool from the "powerup" configuration file.
/// </summary>
[Serializable]
public class PowerupDatabase
{
    public static string path = "Assets/Resources/Data/Powerup/PowerupDatabase.json";

    public List<PowerUp.Attributes> powerups = new List<PowerUp.Attributes>();
}
