using System;
using UnityEngine;

/// <summary>
/// One wave of zombies of a stage's phase. AddWave tells the stage a wave is under way and
/// CompleteWave that all of its zombies have come out; the stage waits for the waves of a phase
/// before it moves on.
/// </summary>
public class ZombieWave : MonoBehaviour, ILevelID
{
    public static event Action<ZombieWave> OnZombieWaveAdded;
    public static event Action<ZombieWave> OnZombieWaveCompleted;

    public int phase = 1;

    public int LevelID { get; set; }

    public void AddWave()
    {
        if (OnZombieWaveAdded != null)
        {
            OnZombieWaveAdded(this);
        }
    }

    public void CompleteWave()
    {
        if (OnZombieWaveCompleted != null)
        {
            OnZombieWaveCompleted(this);
        }
    }
}
