/*
 * Drone that latches onto one target, hovers around it with jittery offsets and deals electric
 * damage on a fixed tick. This lasts until an engagement timer runs out, the target's HP reaches
 * zero or the target deactivates. setTarget starts an engagement, FixedUpdate drives movement,
 * expiry and the damage ticks, and erraticMovement picks each new hover offset. With no target the
 * drone circles a ball transform. SetTier must run first, since it supplies the damage scaling,
 * tick interval and engagement length, plus the optional defense modifier that setTarget applies
 * and expiry removes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;

public class DroneHarassAttack : Drone {
	public LayerMask attackableLayer;
	public GameObject target;
	public Transform ballTransform;

	private Vector3 destination;
	private Vector3 cDestination;
	public float verticalOffset;
	public float lerpSpeed;

    private CalculatedDamageData damageData;

    private bool attacking = true;
	public float attackPauseTime;
	public float attackPositionVariance;
	private float attackTimer;
	private float maxAttackTimer;
	/// <summary>
	/// Default engagement length in seconds; SetTier overwrites it, with 0 if the parameter fails
	/// to parse.
	/// </summary>
	private float maxAttackTime = 8f;
    public float CalculatedDamage
    {
        get
        {
            // Example: tier 3, scaling 20 and Attack 100 give 30 + 20 = 50.
            return (10f * currentTier) + ((baseDamageScaling / 100f) * GetCharacterOwner().GetAttribute(CharacterAttributeName.Attack).CurrentValue);
        }
    }

	public float secondsPerTick;
	public float damageDelay;
	private float damageTimer;
	public int droneNumber;

	private float baseDamageScaling;
    public bool canFever;
	private bool upper = true;
    private bool defenseReduction;
    private AttributeModifier defModifier;

    private float lastTriggerTime;
	
	public void setTarget(GameObject obj)
	{
		// A new target is accepted only when none is held, so calls during an engagement are
		// ignored.
		if(target == null)
		{
			target = obj;
			attacking = true;
			attackTimer = 0;
			// The first damage tick waits damageDelay; later ticks use secondsPerTick.
			damageTimer = damageDelay;
			maxAttackTimer = maxAttackTime;
		    if (defenseReduction && target.GetComponent<ZombieLogic>() != null)
		    {
		        target.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute(CharacterAttributeName.Defense).AddModifier(defModifier);
		        var zq = target.GetComponent<InfoQueue>();
		        // The defense message is queued only when the target's info queue is empty, so it
		        // is not stacked behind other messages.
		        if (zq != null && zq.queue.Count == 0)
		        {
		            zq.Enqueue(new BattleInfo(string.Format(Singleton<TextDatabase>.Instance.uielementData.reduceDefense, 1), UIStatic.UI_color_positive, 55f));
		        }
		    }
		}
	}

    public void FixedUpdate() {
		if (target != null && target.activeSelf) {
			// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so these countdowns
			// run in physics time.
			if (maxAttackTimer > 0)
				maxAttackTimer -= Time.deltaTime;
			else {
			    // Expiry undoes the defense reduction before releasing the target and skips the
			    // rest of this step.
			    if (defenseReduction && target.GetComponent<ZombieLogic>() != null)
			    {
			        target.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute(CharacterAttributeName.Defense).RemoveModifier(defModifier);
			    }
			    target = null;
				return;
			}

				// Lerping by lerpSpeed * deltaTime eases toward the target plus the current
				// offset, so each new offset from erraticMovement shows as a smooth drift.
				transform.position = Vector3.Lerp (transform.position, target.transform.position + destination, lerpSpeed * Time.deltaTime);
				// attackTimer starts at 0 in setTarget, so the first offset is chosen on the
				// second step, once the timer has gone negative.
				if (attackTimer < 0) {
                    erraticMovement ();
					if (ExecuteEvents.CanHandleEvent<IHealth> (target)) {
						// A target with no HP left is dropped here, so the damage block below
						// finds it null, skips the hit and still resets damageTimer.
						if (target.GetComponent<IHealth> ().CurrentHP <= 0)
							target = null;
					}

				} else {
					attackTimer -= Time.deltaTime;
				}

				if (damageTimer <= 0) {
					if (target != null) {
                    setDamage ((int)CalculatedDamage);
						ExecuteEvents.Execute<IOnAppyDamage> (target.gameObject, null, (x, y) => x.OnApplyDamage (damageData, true));
					}
				// The timer resets whether or not damage was sent; a secondsPerTick of 0 makes
				// every fixed step a tick.
				damageTimer = secondsPerTick;
				} else {
					damageTimer -= Time.deltaTime;
				}
		} else {
			target = null;
		    if (ballTransform != null)
		    {
		        // Without a target the drone faces the ball and eases toward a point above it at
		        // height 1 + 0.25 * droneNumber, swaying up to 3 units along its own right axis.
		        // For example, droneNumber 2 gives height 1.5 and a sway of 3 * sin(3t).
		        transform.rotation = Quaternion.LookRotation(ballTransform.position - transform.position);
		        transform.position = Vector3.Lerp(transform.position,
		            ballTransform.position + Vector3.up * (1 + 0.25f*droneNumber) +
		            transform.right*Mathf.Sin(Time.time*(1 + droneNumber))*3, 2 * Time.deltaTime);
		    }
		    else
		    {
                // With no ball the drone is placed at the world origin.
                transform.position = Vector3.zero;
		    }
		}
	
	}

    /// <summary>
    /// Each call switches between an attack offset and a retreat offset, then rearms attackTimer
    /// with attackPauseTime scaled by a random 0.9 to 1.1. Attack offsets lie
    /// attackPositionVariance away from a point verticalOffset above the target, in any direction.
    /// With canFever they lie 2.5 times as far, in the horizontal plane. Retreat offsets use half
    /// the variance. For example, verticalOffset 2 and variance 4 put attack points 4 units from
    /// (0,2,0), fever points 10 units out and retreat points 2 units out.
    /// </summary>
    private void erraticMovement()
    {
        Vector3 rNum = UnityEngine.Random.onUnitSphere;
        if (attacking)
        {
            if (canFever)
            {
                rNum = new Vector3(UnityEngine.Random.Range(-1.0F, 1.0F), 0, UnityEngine.Random.Range(-1.0F, 1.0F));
                rNum.Normalize();
                destination = Vector3.up * verticalOffset + rNum * attackPositionVariance * 2.5f;
            }
            else
            {
                destination = Vector3.up * verticalOffset + rNum * attackPositionVariance;
            }
        }
        else
        {
            destination = Vector3.up * verticalOffset + rNum * attackPositionVariance / 2;
        }
        attacking = !attacking;
        attackTimer = attackPauseTime * UnityEngine.Random.Range(.9F, 1.1F);
    }
    /// <summary>
    /// Works like erraticMovement, but the non-fever offset alternates between the upper and lower
    /// hemispheres. The drone turns gradually toward the target plus that offset, and its resulting
    /// forward unit vector is stored in destination. It reads target.transform, so a target must be
    /// set.
    /// </summary>
    private void circularMovement()
    {
        Vector3 rNum = UnityEngine.Random.onUnitSphere;
        if (upper)
        {
            rNum = new Vector3(rNum.x, Mathf.Abs(rNum.y), rNum.z);
        }
        else
        {
            rNum = new Vector3(rNum.x, -Mathf.Abs(rNum.y), rNum.z);
        }

        upper = !upper;
        if (attacking)
        {
            if (canFever)
            {
                rNum = new Vector3(UnityEngine.Random.Range(-1.0F, 1.0F), 0, UnityEngine.Random.Range(-1.0F, 1.0F));
                rNum.Normalize();
                cDestination = Vector3.up * verticalOffset + rNum * attackPositionVariance * 2.5f;
            }
            else
            {
                cDestination = Vector3.up * verticalOffset + rNum * attackPositionVariance;
            }
        }
        else
        {
            cDestination = Vector3.up * verticalOffset + rNum * attackPositionVariance / 2;
        }
        attacking = !attacking;
        attackTimer = attackPauseTime * UnityEngine.Random.Range(.9F, 1.1F);

        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(target.transform.position + cDestination - transform.position), Time.deltaTime);
        destination = transform.forward;
    }

	void OnTriggerEnter(Collider other) {
        // At most one trigger per second is handled. lastTriggerTime updates on every trigger past
        // the cooldown, even non-attackable ones, and since it starts at 0, triggers before one
        // second of game time are ignored.
        if (Time.time - lastTriggerTime > 1)
        {
            lastTriggerTime = Time.time;
            if (CustomMethods.HasLayer(1 << other.gameObject.layer, attackableLayer.value))
            {
                // Touching the held target only plays feedback and hit recovery; its damage comes
                // from the FixedUpdate ticks.
                if (target != null && other.gameObject == target.gameObject)
                {
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitEffect, transform.position);
                    AudioManager.PlayAudio(m_Audio, sfx_hit, false);
                    ExecuteEvents.Execute<IFaintable>(other.gameObject, null,
                        (x, y) => x.EnterHitRecovery(0.3f, HitDegree.mid, HitAnimWay.normal));
                }
                else if (canFever && target != null && other.gameObject != target.gameObject)
                {
                    // With canFever, other attackable objects touched during an engagement also
                    // take a full damage hit; with no held target neither branch runs.
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitEffect, transform.position);
                    AudioManager.PlayAudio(m_Audio, sfx_hit, false);
                    ExecuteEvents.Execute<IFaintable>(other.gameObject, null,
                        (x, y) => x.EnterHitRecovery(0.3f, HitDegree.mid, HitAnimWay.normal));
                    setDamage((int) (CalculatedDamage));
                    ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null,
                        (x, y) => x.OnApplyDamage(damageData, true));
                }
            }
        }
    }
    public void setDamage(int damage)
    {
        damageData.damage = damage;
        damageData.elementDamage = damage;
        damageData.elementType = ElementType.Electricity;
    }
	public override void SetTier(int _tier)
	{
		base.SetTier (_tier);
		int parsedScaling = 1;
		// A failed parse leaves baseDamageScaling unchanged.
		if(int.TryParse(powerup.getParamAttributeBetween(0, false), out parsedScaling))
			baseDamageScaling = parsedScaling;

        // Parameters 1 and 2 are parsed with the invariant culture, so a dot is the decimal
        // separator. float.TryParse writes 0 on failure, which makes every fixed step a damage
        // tick or ends engagements at once.
        float.TryParse(powerup.getParamAttributeBetween(1, true), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out secondsPerTick);
        float.TryParse(powerup.getParamAttributeBetween(2, true), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out maxAttackTime);
	    defenseReduction = powerup.GetCurrentTierAttribute.param4 == "True";
	    // A fresh additive -1 Defense modifier is built on each SetTier call; setTarget adds this
	    // instance and expiry removes it.
	    defModifier = new AttributeModifier(-1f, AttributeModifierAlgorithmType.Addition);
    }
}
