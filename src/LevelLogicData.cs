using UnityEngine;

/// <summary>
/// Settings of a stage for one difficulty: the length and the low-enemy threshold of each phase,
/// the enemy count that starts each phase's final rush, the weather, and an optional camera pose
/// for the stage and for aiming.
/// </summary>
public class LevelLogicData : ScriptableObject
{
    public int[] phaseDuration = new int[0];
    public int[] phaseLowEnemyThreshold = new int[0];
    public int[] finalRushEnemyAmountThreshold = new int[0];
    public Weather weather = Weather.sunny;

    [Header("Camera")]
    public bool overrideCameraTransform;
    public Vector3 overrideCameraPosition;
    public Vector3 overrideCaemraRotation;
    public bool overrideCameraAimingTransform;
    public Vector3 overrideCameraAimingPosition;
    public Vector3 overrideCaemraAimingRotation;
}
