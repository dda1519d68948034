using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The power-ups of the game, from the power-up table.
/// </summary>
public class PowerupPool : Singleton<PowerupPool>
{
    public List<PowerUp.Attributes> powerups = new List<PowerUp.Attributes>();

    protected PowerupPool() {}

    public void Init()
    {
        string file = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("powerup");
        PowerupDatabase database = string.IsNullOrEmpty(file) ? null : JsonIO.Deserialization<PowerupDatabase>(file);
        if (database == null)
        {
            Debug.LogError("Failed to load power-up database at path: " + PowerupDatabase.path);
            return;
        }
        powerups = database.powerups;
    }

    /// <summary>
    /// The power-up of that genre, or null.
    /// </summary>
    public PowerUp.Attributes getPowerup(PowerUp.Genre genre)
    {
        return powerups.Find(p => p.genre == genre);
    }
}
