/*
 * On each cannon release, the current level point data's n is reset to 0 and freshly initialized
 * star rating parameters are installed with a standard duration of 10 seconds. Handlers are
 * subscribed in OnEnable and removed in OnDisable. The stage-start flag set by one handler
 * releases the coroutine started on enable, which then waits 5 real-time seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetTestSceneLogicLZ : MonoBehaviour
{
    bool stageStart;

    void OnEnable()
    {
        CannonLogic.OnCannonReleased += SetStarRatingParameters;
        BattleController.OnStageStart += OnStageStart;
        StartCoroutine(HowDoYouWantThisLevelLikeHuh());
    }

    void OnDisable()
    {
        CannonLogic.OnCannonReleased -= SetStarRatingParameters;
        BattleController.OnStageStart -= OnStageStart;
    }

    void OnStageStart(int stage)
    {
        stageStart = true;
    }

    void SetStarRatingParameters(GameObject ball)
    {
        GlobalGameController.Instance.currentLevelPointData.n = 0;
        BattleController.Instance.starRatingLogic.parameters = new StarRatingDynamicParameters();
        BattleController.Instance.starRatingLogic.parameters.Init();
        BattleController.Instance.starRatingLogic.parameters.standardDuration = 10f;
    }

    IEnumerator HowDoYouWantThisLevelLikeHuh()
    {
        yield return new WaitUntil(() => stageStart);
        yield return new WaitForSecondsRealtime(5);
    }
}
