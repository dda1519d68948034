using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs the map scene: LoadMap adds the scene holding the map of level points, initializes the map
/// and raises OnMapLoaded.
/// </summary>
public class MapManager : SingleInstance<MapManager>
{
    public static event Action<Map> OnMapLoaded;

    public Map currentMap;
    public MapCamera mapCamera;
    public UI_3DModelHandler modelHandler;
    public Canvas worldCanvas;
    public bool inMapTutorial;

    public IEnumerator LoadMap()
    {
        if (currentMap == null)
        {
            AsyncOperation async = SceneManager.LoadSceneAsync(GlobalGameController.mapLevelScene, LoadSceneMode.Additive);
            yield return async;
            currentMap = FindObjectOfType<Map>();
        }
        if (currentMap == null)
        {
            Debug.LogError("[MAP] No map was found in scene " + GlobalGameController.mapLevelScene);
            yield break;
        }
        currentMap.Init();
        if (OnMapLoaded != null)
        {
            OnMapLoaded(currentMap);
        }
    }

    /// <summary>
    /// The level's name from the text data, or its id when it has none.
    /// </summary>
    public string getLevelName(int levelID)
    {
        TextDatabase.LevelDataWoID data;
        if (Singleton<TextDatabase>.Instance.levelDataDict != null && Singleton<TextDatabase>.Instance.levelDataDict.TryGetValue(levelID, out data) && !string.IsNullOrEmpty(data.Name))
        {
            return data.Name;
        }
        return levelID.ToString();
    }
}
