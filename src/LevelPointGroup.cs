/*
 * Resets the star rating parameters of every active DynamicLevelGenerater on this object or below
 * it, and replaces each generator's challenge list with one battle-time challenge whose param1 is
 * "100".
 */
using UnityEngine;
public class LevelPointGroup : MonoBehaviour
{
    public GameObject eliteStarPrefab;
    public GameObject challengeStarPrefab;

    public void InitLevelStarRatingParameters()
    {
       foreach(var generator in GetComponentsInChildren<DynamicLevelGenerater>())
        {
            generator.data.starRatingParameters.Init();
            var challenge = new LevelChallengeData(LevelChallenge.Type.battleTime);
            challenge.param1 = "100";
            generator.data.challengeDataList.Clear();
            generator.data.challengeDataList.Add(challenge);
        }
    }
}
