using System;

/// <summary>
/// How often a survival mode spawner (of zombies, props, chests, special modes or rain) comes up:
/// a weight from initWeght kept between minWeight and maxWeight, changed after each success or
/// failure; the first phase it may come in; the score a spawn costs; and the spawn speed range.
/// </summary>
[Serializable]
public struct SurvivalModeSpawnerAttribute
{
    public float initWeght;
    public float minWeight;
    public float maxWeight;
    public float weightChangeOnSuccess;
    public float weightChangeOnFailure;
    public int minPhase;
    public int score;
    public float speedParam;
    public float minSpeed;
    public float maxSpeed;
}
