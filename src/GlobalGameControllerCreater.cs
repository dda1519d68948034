/*
 * Bootstraps the shared game controller. One frame after Awake, it creates and initializes the
 * singleton controller if none exists, hands it the language font object, and records the first
 * scene's name.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class GlobalGameControllerCreater : MonoBehaviour
{

    public GlobalGameInitData initData;

    public static string startScene;
    static bool didSendLaunchFlag = false;

    void Awake ()
    {
        StartCoroutine(initializeRoutine());
    }

    private IEnumerator initializeRoutine()
    {
        if (!didSendLaunchFlag)
        {
            didSendLaunchFlag = true;
        }

        // Waiting one frame lets every other object's Awake run before the existence check below.
        yield return null;

        if (FindObjectOfType<GlobalGameController>() == null)
        {
            var gs = Singleton<GlobalGameController>.Instance;
            gs.StartCoroutine(gs.Initialize(GetComponent<DynamicLevelGenerater>().data, initData));

            var lang = GetComponentInChildren<MultipleLanguageFonts>();
            if (lang != null)
            {
                gs.multiLanguageFonts = lang;
                lang.transform.SetParent(gs.transform);
            }
        }

        Scene activeScene = SceneManager.GetActiveScene();
        // Static and set only while empty, so it keeps the first scene's name across later scene
        // loads.
        if (string.IsNullOrEmpty(startScene))
            startScene = activeScene.name;
        yield return null;
    }
}
