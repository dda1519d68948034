/*
 * Raises a damaging object up out of the ground, holds it for a moment, then sinks it back and
 * destroys it. Objects on the damagable layer that enter its trigger take damage, then are either
 * launched upward or sent into heavy hit recovery. Call initialize once the object is placed: it
 * records that spot as the top, moves the object startDepth lower and starts Thrust, which then
 * chains to Return. Only the launch branch remembers who it hit, so a target is launched once but
 * damaged on every entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SwordFromGroundLogic : MonoBehaviour {
	public int damage = 1;

	public GameObject AppearFX;
	public float thrustTime;
	public float pauseTime;
	float currentTime;
	public float startDepth;
	Vector3 endPosition;
	Vector3 startPosition;
	public LayerMask damagableLayer;
	public GameObject fx_hit;

	CalculatedDamageData damageData;
    
    [Header("Push Zombies Into The Air")]
    public bool knocksZombiesIntoAir;
    public float knockupStrength;
    public float airDuration;
    public float instantKillChance;

    private int[] randomChoices = { -1, 1 };

    List<Transform> thingsIHit = new List<Transform>();

	public void initialize() {
		// Starts from the One preset and replaces only its damage with the inspector value.
		damageData = CalculatedDamageData.One;
		damageData.damage = damage;

		// The appear effect is spawned turned 180 degrees about X relative to this object.
		Instantiate(AppearFX, transform.position, transform.rotation * Quaternion.Euler(180, 0, 0));
		endPosition = transform.position;
		// For example, with startDepth 2 and a placed height of 0, the sword starts at height -2.
		startPosition = transform.position + Vector3.down * startDepth;
		transform.position = startPosition;
		StartCoroutine(Thrust());
	}
	IEnumerator Thrust() {
		// The fraction currentTime / thrustTime climbs from 0 towards 1; the loop ends before it
		// reaches 1, so the last frame can stop just short of endPosition.
		while( currentTime < thrustTime ) {

			transform.position = Vector3.Slerp(startPosition, endPosition, currentTime / thrustTime);

			currentTime += Time.deltaTime;
			yield return null;
		}
		// Resetting lets Return reuse the same counter from zero.
		currentTime = 0;
		yield return new WaitForSeconds(pauseTime);
		StartCoroutine(Return());
	}

	IEnumerator Return() {
		while( currentTime < thrustTime ) {

			transform.position = Vector3.Slerp(endPosition, startPosition, currentTime / thrustTime);

			// Halving deltaTime makes the retreat take twice thrustTime, so 0.5 seconds up means 1
			// second down.
			currentTime += Time.deltaTime / 2;
			yield return null;
		}
        Destroy(gameObject);
	}

	void OnTriggerEnter(Collider other) {
		if( other.gameObject.HasLayer(damagableLayer.value) ) {
			ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null,
				(x, y) => { x.OnApplyDamage(damageData, true); }
			);

            if (knocksZombiesIntoAir)
            {
                // Re-entering the trigger won't launch the same target a second time.
                if (!thingsIHit.Contains(other.transform))
                {
                    ExecuteEvents.Execute<IFaintable>(other.gameObject, null,
                        (x, y) =>
                        {
                            // OnFallOnGround is handed over as the landing callback.
                            x.BlowIntoAir(airDuration, true, OnFallOnGround);
                        }
                    );
                    // Force is only added to a target that isn't already moving upward; a roll
                    // under instantKillChance (e.g. 0.1 gives about one in ten) applies five times
                    // knockupStrength.
                    if (other.GetComponent<Rigidbody>().velocity.y <= 0)
                    {
                        if (UnityEngine.Random.Range(0f, 1f) < instantKillChance)
                            other.GetComponent<Rigidbody>().AddForce(Vector3.up * knockupStrength * 5, ForceMode.Impulse);
                        else
                            other.GetComponent<Rigidbody>().AddForce(Vector3.up * knockupStrength, ForceMode.Impulse);
                    }

                    thingsIHit.Add(other.transform);
                }
            }
            else
            {
                ExecuteEvents.Execute<IFaintable>(other.gameObject, null,
                    (x, y) =>
                    {
                        x.EnterHitRecovery(1, HitDegree.heavy, HitAnimWay.normal);
                    }
                );
            }

            

			if( fx_hit != null ) {
				BattleController.Instance.gameObjectPool.Spawn(fx_hit, other.transform.position, fx_hit.transform.rotation, null);
			}
		}
	}

    /// <summary>
    /// Runs when a launched target lands: it clears that body's landing delegate so it won't fire
    /// again, and sends OnDisappear if the target's health reports it dead.
    /// </summary>
    private void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
    {
        CharacterPhysics fallenPhysics = go.GetComponent<CharacterPhysics>();
        if (fallenPhysics != null)
        {
            fallenPhysics.delegateOnFallOnGround = null;
            IHealth health = go.GetComponent<IHealth>();
            if (health.IsDead)
            {
                ExecuteEvents.Execute<IDeath>(go, null,
                    (x, y) => { x.OnDisappear(); }
                );
            }
        }
    }
}
