/*
 * Links two level points on the map and reveals the stones between them. When the map reports it
 * is initialized, the path registers itself in its start point's connectedPaths and hides its
 * stones unless the end point is finished or unfinished. ActivatePath later reveals the stones one
 * by one for a just-unlocked end point, then raises OnLevelPathUnlocked with the path and both
 * points.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelPointPath : MonoBehaviour
{
    [HideInInspector]
    public GameObject stonePrefab;
    public LevelPoint startLevelPoint;
    public LevelPoint endLevelPoint;
    public List<GameObject> stones;
    [Tooltip("0 indicates auto")]
    public int stoneNum;

    //animation data
    float stoneAppearDelay = 0.1f;
    float stoneAppearDuration = 0.1f;
    public float buildingDropDuration = 2.0f;
    public float buildingDropHeight = 50f;
    public float fingerHeight = 15f;
    public float endlevelPointRadius = 0.45f;
    public float startlevelPointRadius = 0.45f;

    /// <summary>
    /// Raised only after every stone has appeared; listeners receive the path, its start point and
    /// its end point.
    /// </summary>
    public static event System.Action<LevelPointPath, LevelPoint, LevelPoint> OnLevelPathUnlocked;

    void OnEnable()
    {
        // Paired with OnDisable, so only enabled paths react to map initialization.
        Map.OnMapInitialized += Map_OnMapInitialized;
    }

    void OnDisable()
    {
        Map.OnMapInitialized -= Map_OnMapInitialized;
    }

    void Map_OnMapInitialized(Map map)
    {
        Init();
    }

    private void Init()
    {
        // The Contains guard keeps repeated map initializations from adding this path twice;
        // startLevelPoint must be assigned.
        if (!startLevelPoint.connectedPaths.Contains(this))
        {
            startLevelPoint.connectedPaths.Add(this);
        }

        if (endLevelPoint == null || endLevelPoint.LevelProgressData == null)
            return;

        // Stones stay visible only for ends that are finished or unfinished; locked and
        // just-unlocked ends start hidden so that ActivatePath can reveal them.
        if (endLevelPoint.LevelProgressData.st != LevelStatus.hasFinished &&
            endLevelPoint.LevelProgressData.st != LevelStatus.unFinished)
        {
            foreach (GameObject stone in stones)
            {
                if (stone != null)
                {
                    stone.SetActive(false);
                }
            }
        }
    }

    public void ActivatePath(float duration, float delay)
    {
        StartCoroutine(ShowPathCoroutine(duration, delay));
    }

    private IEnumerator ShowPathCoroutine(float duration, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (stones.Count > 0)
        {
            // Spreads the duration evenly over the stones: 1 second over 5 stones gives 0.2 s
            // between stones, so the event fires about 1.2 s after the delay.
            stoneAppearDelay = duration / (float) stones.Count;
        }

        // Nothing is revealed and no event is raised unless the end point is just unlocked.
        if (endLevelPoint.LevelProgressData.st == LevelStatus.justUnlocked)
        {
            foreach(GameObject stoneObject in stones)
            {
                stoneObject.gameObject.SetActive(true);
                PathStone stone = stoneObject.GetComponent<PathStone>();
                StartCoroutine(stone.ScaleUpWithDelay(0, stoneAppearDuration));
                yield return new WaitForSeconds(stoneAppearDelay);
            }

            yield return new WaitForSeconds(stoneAppearDelay);
            if (OnLevelPathUnlocked != null)
                OnLevelPathUnlocked(this, startLevelPoint, endLevelPoint);
            
        }
    }

}
