/*
 * Makes a wall brick break apart: Break may attach a pooled trail effect, then a coroutine waits a
 * random delay, scatters a random number of pooled destroy effects around the brick and destroys
 * the brick. Both effects are scaled through their ScaleParticles component, which each spawned
 * prefab must carry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BreakableWallComponent : MonoBehaviour
{
    public GameObject particleBrickDestroy;
    public GameObject particleBrickTrail;
    protected GameObject particleBrickTrailInstance;
    public float createBrickTrailChance = 0.3f;
    public float brickDestroyMaxTime = 2;
    public float brickDestroyMinTime = 1.5f;
    public int particleBrickDestroyAmouontMin = 1;
    public int particleBrickDestroyAmountMax = 2;
    public float particleBrickTrailScaleMultiplier = 1;
    public float particleBrickDestroyScaleMultiplier = 1;

    protected float brickDestroyTimer;

	void Start () {
	}

	public void Break () {
        // The trail appears only when Random.Range(0f, 1f) falls below createBrickTrailChance, so
        // the default 0.3 gives a trail on about three breaks in ten.
        if (particleBrickTrail != null && Random.Range(0f, 1f) < createBrickTrailChance) {
            particleBrickTrailInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (
                particleBrickTrail,
                transform.position,
                particleBrickTrail.transform.rotation);
            // Parented to the brick and placed first among its children, so the trail follows the
            // brick and goes when the brick is destroyed.
            particleBrickTrailInstance.transform.SetParent (transform);
            particleBrickTrailInstance.transform.SetAsFirstSibling ();

            ScaleParticles scaleParticles = particleBrickTrailInstance.GetComponent<ScaleParticles>();
            scaleParticles.particleSize = particleBrickDestroyScaleMultiplier;
            scaleParticles.UpdateScale();
        }

		// The float overload is used, so the defaults give a delay anywhere between 1.5 and 2
		// seconds before Land spawns the debris.
		brickDestroyTimer = Random.Range (brickDestroyMinTime, brickDestroyMaxTime);

        StartCoroutine (Land ());
	}

	public IEnumerator Land () {
		yield return new WaitForSeconds (brickDestroyTimer);

		if (particleBrickDestroy != null) {
            // The int overload of Random.Range excludes its upper bound, so +1 makes the maximum
            // reachable: min 1 and max 2 give 1 or 2 effects.
            int amount = Random.Range (particleBrickDestroyAmouontMin, particleBrickDestroyAmountMax + 1);
            for (int i = 0; i < amount; ++i) {
                GameObject newParticle = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
                    particleBrickDestroy, 
                    transform.position + new Vector3(Random.Range(-1f, 1f) * particleBrickDestroyScaleMultiplier, 0, Random.Range(-1f, 1f) * particleBrickDestroyScaleMultiplier),
                    particleBrickDestroy.transform.rotation);

                ScaleParticles scaleParticles = newParticle.GetComponent<ScaleParticles>();
                scaleParticles.particleSize = particleBrickDestroyScaleMultiplier;
                scaleParticles.UpdateScale();
            }
        }

		Destroy (gameObject);
	}
}
