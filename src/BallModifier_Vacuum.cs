/*
 * Surrounds a ball with a trigger sphere that rolls a chance to catch zombies entering it. A
 * zombie caught this way takes a level-scaled hit and is then pulled toward the ball while the
 * ball is on the ground. From level 5, a caught zombie that leaves the sphere is chilled for 5
 * seconds. After the battle begins, a coroutine keeps resizing the trigger and its particle field,
 * and from level 10 it doubles them for part of each cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Vacuum : BallModifier
{
	private bool isShowing
	{
		get
		{
			return this.field.activeInHierarchy;
		}
	}

	private float radius
	{
		get
		{
			// Grows 0.5 per level up to level 5: level 1 gives 3.5 and level 5 or higher gives
			// 5.5.
			return 3f + 0.5f * Mathf.Min(5, this.level);
		}
	}

	private float probability
	{
		get
		{
			// Level 1 gives 0.35 and level 10 gives 0.8.
			return 0.3f + 0.05f * this.level;
		}
	}

	private float damageMultiplier
	{
		get
		{
			switch (this.level)
			{
			case 1:
			case 2:
			case 3:
			case 4:
			case 5:
				// Quadratic in level: level 4 gives 16 * 0.4 = 6.4, and level 6 gives 36 * 0.6 =
				// 21.6; levels outside 1 to 10 deal no extra damage.
				return (this.level * this.level) * 0.4f;
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
				return (this.level * this.level) * 0.6f;
			default:
				return 0f;
			}
		}
	}

	private bool activeSlow
	{
		get
		{
			return this.level >= 5;
		}
	}

	private bool activeRangeBoost
	{
		get
		{
			return this.level >= 10;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		this.field.SetActive(true);
		// The trigger is looked up on every enable because DelayStart and SetRadius need it.
		this.rangeTrigger = base.GetComponent<SphereCollider>();
		base.StartCoroutine(this.DelayStart());
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		this.field.SetActive(false);
	}

	private IEnumerator DelayStart()
	{
		yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
		// Repeating cycle: 10 s at normal radius, then 5 s at double radius from level 10, for as
		// long as the component stays enabled.
		while (base.isActiveAndEnabled)
		{
			this.SetRadius(1f);
			yield return new WaitForSeconds(10f);
			this.SetRadius(this.activeRangeBoost ? 2f : 1f);
			yield return new WaitForSeconds(5f);
		}
		yield break;
	}

	private void SetRadius(float multiplier)
	{
		this.rangeTrigger.radius = this.radius * multiplier;
		ParticleSystem.MainModule main = this.field.GetComponent<ParticleSystem>().main;
		// The particle start size is kept at four times the trigger radius; for example, a boosted
		// level 10 trigger of 11 gives a size of 44.
		main.startSize = this.radius * multiplier * 4f;
	}

	protected override void Update()
	{
		base.Update();
		// The field follows the ball horizontally and sits 0.49 below it, kept between 0.01 and 20
		// in height.
		float fieldHeight = Mathf.Clamp(base.transform.position.y - 0.49f, 0.01f, 20f);
		this.field.transform.position = new Vector3(base.transform.position.x, fieldHeight, base.transform.position.z);
	}

	private void OnTriggerEnter(Collider other)
	{
		// A collider that is already caught is skipped, so the chance is rolled once per entry; a
		// failed roll leaves it out of the list, so it can roll again when it next enters.
		if (CustomMethods.HasLayer(other.gameObject, this.hitLayer.value) && !this.affecttedZombies.Contains(other))
		{
			ZombieLogic zombieLogic = other.GetComponent<ZombieLogic>();
			if (zombieLogic != null && zombieLogic.IsActivated && !zombieLogic.IsUnderground && !zombieLogic.isCrawling && !zombieLogic.IsFallDown && !zombieLogic.isInTheAir && !zombieLogic.isBoss && zombieLogic.CanAffectPhysicalEffect && UnityEngine.Random.Range(0f, 1f) < this.probability)
			{
				GameObject dragFx = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.dragFxPrefab, other.transform.position, other.transform);
				dragFx.SetActive(true);
				Character classInstance = null;
				IAttributeContainerReference<Character> characterReference = other.GetComponent<IAttributeContainerReference<Character>>();
				if (characterReference != null)
				{
					classInstance = characterReference.GetClassInstance();
				}
				this.param.attackMultiplier = this.damageMultiplier;
				// The attack multiplier is written into the shared param just before each
				// calculation, so the current level's value is always used.
				CalculatedDamageData cdd = DamageCalculator.Calculate(this.owner, classInstance, 1f, base.gameObject, this.param);
				ExecuteEvents.Execute<DamagableZombieLogic>(other.gameObject, null, (x, y) => x.OnApplyDamage(cdd, true));
				this.affecttedZombies.Add(other);
				this.playAudio(this.audio_suck);
			}
		}
	}

	private void OnTriggerStay(Collider other)
	{
		// The pull is applied only while the parent ball is on the ground.
		if (this.affecttedZombies.Contains(other) && base.GetComponentInParent<PinballPhysicalLogic>().IsOnGround)
		{
			other.attachedRigidbody.AddForce(this.GetForce(other.transform.position));
		}
	}

	private void OnTriggerExit(Collider other)
	{
		// Leaving the sphere always releases the zombie; the chill is added only from level 5
		// while the ball is grounded.
		if (this.affecttedZombies.Contains(other))
		{
			this.affecttedZombies.Remove(other);
			if (this.activeSlow && base.GetComponentInParent<PinballPhysicalLogic>().IsOnGround)
			{
				IEffectable effectable = other.GetComponent<IEffectable>();
				if (effectable != null)
				{
					this.effectParam.duration = 5f;
					BattleEffectChill chill = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, this.effectParam, this.owner) as BattleEffectChill;
					effectable.Add(chill, false);
				}
			}
		}
	}

	private void OnDrawGizmos()
	{
		if (this.showGizmos)
		{
			Gizmos.color = new Color(1f, 0.3f, 0.2f, 0.5f);
			Gizmos.DrawSphere(base.transform.position, this.radius);
		}
	}

	private Vector3 GetForce(Vector3 origin)
	{
		Vector3 direction = base.transform.position - origin;
		direction = direction.normalized;
		// The direction is normalised in 3D and then loses its y, and any positive z part is
		// zeroed, so zombies are pulled sideways and toward negative z only; the strength is 80000
		// + 10000 per level, for example 110000 at level 3.
		return new Vector3(direction.x, 0f, ((base.transform.position - origin).normalized.z > 0f) ? 0f : (base.transform.position - origin).normalized.z) * (80000 + 10000 * this.level);
	}

	public GameObject dragFxPrefab;

	public GameObject field;

	public bool showGizmos;

	public DamageCalculator.Param param;

	private BattleEffect.BasicParam effectParam;

	public AudioClip[] audio_suck;

	private List<Collider> affecttedZombies = new List<Collider>();

	private SphereCollider rangeTrigger;

	private const float slowDuration = 5f;

	private const float rangeBoostDuration = 5f;

	private const float rangeBoostCycle = 15f;

	private const float rangeBoostMultiplier = 2f;
}
