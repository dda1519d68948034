/*
 * Plays the main light's thunder at random intervals between interalMin and intervalMax seconds,
 * beginning whenever a stage starts. Each stage start launches another loop, and disabling stops
 * all of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThunderLogic : MonoBehaviour, ILevelID
{
    public float interalMin = 5f;
    public float intervalMax = 10f;

    void OnEnable()
    {
        BattleController.OnStageStart += GameController_OnLevelStart;
    }
    void GameController_OnLevelStart(int curLevel)
    {
        StartCoroutine(PlayCouroutine());
    }

    void OnDisable()
    {
        BattleController.OnStageStart -= GameController_OnLevelStart;
        StopAllCoroutines();
    }

    public int LevelID { get; set; }


    IEnumerator PlayCouroutine()
    {
        while(enabled)
        {
            yield return new WaitForSeconds(Random.Range(interalMin, intervalMax));
            BattleController.Instance.mainLight.PlayThunder();
        }
    }
}
