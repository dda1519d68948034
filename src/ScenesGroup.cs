/*
 * Keeps a list of additively loaded level scenes by name, next to a list of their LevelLogic
 * components. Each stage is placed at z = -53 × index, and its LevelID is set to that index.
 * Entering the next stage triggers a delayed unload of the earlier scenes, and quitting a battle
 * unloads and forgets them all. Delete removes the same index from both lists, so it relies on
 * both lists being in the same order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class ScenesGroup : MonoBehaviour
{
    public List<string> scenes;
    public List<LevelLogic> stages;

    /// <summary>
    /// This is the spacing along z between stages. For example, stage 2 sits at z = -106.
    /// </summary>
    const int depth = 53;

    /// <summary>
    /// Any negative value turns off the delayed unload in HandleOnEnterNextLevel.
    /// </summary>
    [HideInInspector]
    public float unloadFinishedLevelTime = 2.4f;
    /// <summary>
    /// Built once in Start, so changing unloadFinishedLevelTime after Start doesn't change the
    /// wait.
    /// </summary>
    WaitForSeconds waitForUnloadFinishedLevel;

    /// <summary>
    /// Creates the list on first use, so callers never receive null.
    /// </summary>
    public List<string> SceneList
    {
        get
        {
            if (scenes == null)
            {
                scenes = new List<string>(5);
            }

            return scenes;
        }
    }

    private void OnEnable()
    {
        BattleController.OnEnterNextStage += HandleOnEnterNextLevel;
        BattleController.OnBattleQuit += GameController_OnBattleQuit;
    }
    private void OnDestroy()
    {
        BattleController.OnEnterNextStage -= HandleOnEnterNextLevel;
        BattleController.OnBattleQuit -= GameController_OnBattleQuit;
    }
    private void Start()
    {
        waitForUnloadFinishedLevel = new WaitForSeconds(unloadFinishedLevelTime);
    }

    /// <summary>
    /// A scene name that is already listed is ignored. Only the first root object with a LevelLogic
    /// is added, and a scene without one adds a name but no stage.
    /// </summary>
    public void Add(Scene scene)
    {
        if (!SceneList.Contains(scene.name))
        {
            SceneList.Add(scene.name);

            GameObject[] Level = scene.GetRootGameObjects();
            LevelLogic levelLogic = null;
            foreach (GameObject go in Level)
            {
                levelLogic = go.GetComponent<LevelLogic>();
                if (levelLogic != null)
                {
                    stages.Add(levelLogic);
                    break;
                }
            }

            AdjustLevelsPosition();
        }
    }
    /// <summary>
    /// Unloads the scene synchronously and drops it from both lists. Repositioning then moves each
    /// later stage up one slot, so its z rises by 53 and its LevelID drops by one.
    /// </summary>
    public void Delete(Scene scene)
    {
        int index = SceneList.IndexOf(scene.name);

        if (index != -1)
        {
            SceneManager.UnloadScene(SceneList[index]);

            SceneList.RemoveAt(index);
            stages.RemoveAt(index);

            AdjustLevelsPosition();
        }
    }

    /// <summary>
    /// Works on every loaded LevelLogic found in the scenes rather than on the stages list, in the
    /// order FindObjectsOfType returns them.
    /// </summary>
    public static void FindAndAdjustLevelsPosition()
    {
        LevelLogic[] stages = FindObjectsOfType<LevelLogic>();

        for (int i = 0; i < stages.Length; i++)
        {
            stages[i].LevelID = i;
            stages[i].transform.position = new Vector3(0f, 0f, -depth * i);
        }
    }
    public void AdjustLevelsPosition()
    {
        for (int i = 0; i < stages.Count; i++)
        {
            stages[i].LevelID = i;
            stages[i].transform.position = new Vector3(0f, 0f, -depth * i);
        }
    }

    /// <summary>
    /// Index 0 is skipped, so the first scene stays loaded, although all names and stages are still
    /// cleared. A LevelLogic root is deactivated only when it is the scene's single root object,
    /// and any exception from reading the roots is swallowed.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < SceneList.Count; i++)
        {
            if (i > 0)
            {
                Scene scene = SceneManager.GetSceneByName(SceneList[i]);

                try
                {
                    GameObject[] goInScene = scene.GetRootGameObjects();

                    if (goInScene.Length == 1 && goInScene[0] != null && goInScene[0].GetComponent<LevelLogic>() != null)
                    {
                        goInScene[0].SetActive(false);
                    }
                }
                catch { }

                if (scene.IsValid())
                {
                    SceneManager.UnloadSceneAsync(scene);
                }
            }
        }
        if (SceneList != null)
            SceneList.Clear();
        if (stages != null)
            stages.Clear();
    }

    public void UnloadSceneBeforeCurrentStage(int currentStageId)
    {
        StartCoroutine(UnloadSceneCoroutine(currentStageId));
    }

    /// <summary>
    /// stageId is clamped to the last stage. For example, 5 with three stages becomes 2, so scenes
    /// 0 and 1 are unloaded while their names stay in the list.
    /// </summary>
    IEnumerator UnloadSceneCoroutine(int stageId)
    {
        //waiting until the stage unloaded
        yield return waitForUnloadFinishedLevel;

        if (stageId >= stages.Count)
        {
            stageId = stages.Count - 1;
        }

        for (int i = 0; i < stageId; i++)
        {
            Scene scene = SceneManager.GetSceneByName(scenes[i]);

            if (scene.IsValid())
            {
                SceneManager.UnloadSceneAsync(scene);
            }
        }
    }

    void HandleOnEnterNextLevel(int currentStageId)
    {
        if (unloadFinishedLevelTime < 0)
        {
            return;
        }

        UnloadSceneBeforeCurrentStage(currentStageId);
    }

    void GameController_OnBattleQuit()
    {
        Clear();
    }
}
