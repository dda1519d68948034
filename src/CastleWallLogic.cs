/*
 * Drives the castle wall's gate and break sequence. Awake collects thirteen brick objects from the
 * animator's children. OnOpenGate and OnDestroyCastleWall fire animator triggers, and the destroy
 * path schedules one delayed smoke coroutine per brick. Random trails become each brick's first
 * child, which is the same child the delayed coroutine later checks for a ParticleSystem to stop.
 */
using System.Collections;
using UnityEngine;

public class CastleWallLogic : WallLogic
{
    public GameObject particleBrickDestroy, particleBrickTrail;

    private GameObject[] bricksToBeDestroyed;
    /// <summary>
    /// Sets the size of the array built in Awake; the gate slot castleGateInsideNumber (12) is its
    /// last entry.
    /// </summary>
    private int bricksToBeDestroyedCount = 13;
    private int castleGateInsideNumber = 12;
    protected float createBrickTrailChance = 0.3f;
    protected float brickDestroyMaxTime = 2.5f;
    protected float brickDestroyMinTime = 2.0f;

    private MeshMerger meshMerger;

    protected override void Awake()
    {
        base.Awake();

        anim = GetComponentInChildren<Animator>();
        // This only logs; Awake goes on with whatever animator was found.
        if (anim == null || anim.name != "Wall_Castle_ani")
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogError("Cannot find castle wall animator");
            }

        }

        bricksToBeDestroyed = new GameObject[bricksToBeDestroyedCount];
        for (int i = 0; i < bricksToBeDestroyedCount; ++i)
        {
            // Slots 0 to 11 map to children 2 to 13 (i + 2), and the gate slot takes child 35
            // instead.
            if (i == castleGateInsideNumber)
            {
                bricksToBeDestroyed[i] = anim.transform.GetChild(35).gameObject;
            }
            else
            {
                bricksToBeDestroyed[i] = anim.transform.GetChild(i + 2).gameObject;
            }
        }

        meshMerger = GetComponentInChildren<MeshMerger>();
    }

    public override void OnOpenGate()
    {
        anim.SetTrigger("trigOpen");
    }

    public override void OnDestroyCastleWall()
    {
        // MeshMerger is optional; when present it is resumed before the break begins.
        if (meshMerger != null)
        {
            meshMerger.Resume();
        }

        Instantiate(particleCastleWallHitByShip, transform.GetChild(0).position, particleCastleWallHitByShip.transform.rotation);
        anim.SetTrigger("trigBreak");

        GameObject particleTrail = null;
        for (int i = 0; i < bricksToBeDestroyedCount; ++i)
        {
            // The coroutines are hosted on the BattleController instance, so they keep running
            // even if this wall is disabled or destroyed. Each brick waits a random 2.0 to 2.5
            // seconds.
            SingleInstance<BattleController>.Instance.StartCoroutine(DelayCreateBrickDestroySmoke(i, Random.Range(brickDestroyMinTime, brickDestroyMaxTime)));

            // About 30% of bricks get a trail. SetAsFirstSibling makes it child 0, which
            // DelayCreateBrickDestroySmoke stops later.
            if (UnityEngine.Random.Range(0, 1.0f) < createBrickTrailChance)
            {
                particleTrail = Instantiate(particleBrickTrail, bricksToBeDestroyed[i].transform.position, particleBrickTrail.transform.rotation);
                particleTrail.transform.SetParent(bricksToBeDestroyed[i].transform);
                particleTrail.transform.SetAsFirstSibling();
            }
        }

        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_onDestroyed);
            AudioManager.PlayAudio(m_Audio, sfx_onDestroyedSecondary);
        }

    }

    IEnumerator DelayCreateBrickDestroySmoke(int i, float delay)
    {
        yield return new WaitForSeconds(delay);

        try
        {
            if (i == castleGateInsideNumber)
            {
                // The gate spawns six puffs in a 3 by 2 grid around its child 0. k%3 of 0, 1, 2
                // gives x offsets of -3, -1.5 and 0, and k/3 gives a z offset of 0 for k<3 and 3
                // for k>=3.
                for (int k = 0; k < 6; ++k)
                {
                    Vector3 pos = bricksToBeDestroyed[i].transform.GetChild(0).position;
                    pos.x += ((k % 3) - 2) * 1.5f;
                    pos.z += Mathf.FloorToInt(k / 3) * 3.0f;
                    GameObject particleDestroy = Instantiate(particleBrickDestroy, pos, particleBrickDestroy.transform.rotation);
                }
            }
            else
            {
                GameObject particleDestroy = Instantiate(particleBrickDestroy, bricksToBeDestroyed[i].transform.position, particleBrickDestroy.transform.rotation);
            }
        }
        catch
        {
            // Any exception while spawning, such as a destroyed brick, ends the coroutine here and
            // skips the trail stop below.
            yield break;
        }

        // Stops the brick's first-child particle system, which is the trail if one was added. The
        // guards cover destroyed bricks and bricks without children.
        if (bricksToBeDestroyed[i] != null
            && bricksToBeDestroyed[i].transform.childCount > 0
            && bricksToBeDestroyed[i].transform.GetChild(0).GetComponent<ParticleSystem>())
        {
            bricksToBeDestroyed[i].transform.GetChild(0).GetComponent<ParticleSystem>().Stop();
        }
    }

}
