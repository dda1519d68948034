using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map of level points loaded into the map scene. Init sets up every level point from the save,
/// finds the point the player last played, the points just unlocked (interestedLevels, which the map
/// camera drops in one by one) and the survival and weekly points, then raises OnMapInitialized.
/// </summary>
public class Map : MonoBehaviour
{
    public static event Action<Map> OnMapInitialized;

    public Light mainLight;
    public MapZoneHandler mapZoneHandler;

    [HideInInspector] public LevelPoint[] levelPoints = new LevelPoint[0];
    [HideInInspector] public List<LevelPointPath> pathList = new List<LevelPointPath>();
    [HideInInspector] public List<LevelPoint> interestedLevels = new List<LevelPoint>();
    [HideInInspector] public LevelPoint currentPoint;
    [HideInInspector] public LevelPoint survivalStartLevelPoint;
    [HideInInspector] public LevelPoint weeklyLevelPoint;

    bool initialized;

    public bool Initialized
    {
        get { return initialized; }
    }

    void Awake()
    {
        levelPoints = GetComponentsInChildren<LevelPoint>(true);
        pathList = new List<LevelPointPath>(GetComponentsInChildren<LevelPointPath>(true));
        if (mapZoneHandler == null)
        {
            mapZoneHandler = GetComponentInChildren<MapZoneHandler>(true);
        }
    }

    public void Init()
    {
        interestedLevels.Clear();
        LevelPointProgressData lastPlayed = Singleton<GlobalGameController>.Instance.currentLevelPointData;
        LevelPoint farthest = null;
        foreach (LevelPoint levelPoint in levelPoints)
        {
            levelPoint.Init();
            LevelStatus status = levelPoint.LevelProgressData.st;
            if (status == LevelStatus.justUnlocked)
            {
                interestedLevels.Add(levelPoint);
            }
            if (lastPlayed != null && levelPoint.id == lastPlayed.id)
            {
                currentPoint = levelPoint;
            }
            if (status != LevelStatus.locked && (farthest == null || levelPoint.id > farthest.id))
            {
                farthest = levelPoint;
            }
            if (levelPoint.DynamicLevelData != null && levelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
            {
                weeklyLevelPoint = levelPoint;
            }
        }
        if (currentPoint == null)
        {
            currentPoint = farthest;
        }
        interestedLevels.Sort((a, b) => a.id.CompareTo(b.id));
        FindFurthestSurvivalLevel();

        initialized = true;
        if (OnMapInitialized != null)
        {
            OnMapInitialized(this);
        }
    }

    /// <summary>
    /// The survival point with the largest id that is not locked, else the first survival point.
    /// </summary>
    public void FindFurthestSurvivalLevel()
    {
        LevelPoint furthest = null;
        foreach (LevelPoint levelPoint in levelPoints)
        {
            if (levelPoint.DynamicLevelData == null || levelPoint.DynamicLevelData.levelMode != LevelMode.survival)
            {
                continue;
            }
            bool unlocked = levelPoint.LevelProgressData != null && levelPoint.LevelProgressData.st != LevelStatus.locked;
            if (furthest == null || (unlocked && levelPoint.id > furthest.id))
            {
                furthest = levelPoint;
            }
        }
        survivalStartLevelPoint = furthest;
    }

    /// <summary>
    /// Opens the prepare-battle panel of the tapped point.
    /// </summary>
    public void SelectLevelPoint(LevelPoint levelPoint)
    {
        SingleInstance<MapCanvas>.Instance.ShowInformationPanel(levelPoint);
    }
}
