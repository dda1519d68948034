/*
 * Surrounds the ball with a field that can pull nearby zombies toward it and, on their way out,
 * reverse them and at higher levels poison them. Every level-dependent value (trigger radius, pull
 * chance, effect duration, damage multiplier, pull force) is read from `level` through the
 * properties below. Trigger enter decides, once per zombie, whether it is pulled, and adds it to
 * `affecttedZombies`. Trigger stay pushes only listed zombies, and only while the ball is on the
 * ground. Trigger exit removes the zombie from the list and applies the effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_SpaceSwirl : BallModifier
{
	public GameObject noneDraggalbeDamageFx;
	public GameObject dragFxPrefab;

	[Header("Spawn References")]
	public GameObject field;
	public ParticleSystem fieldLight;
	public bool showGizmos;

	public DamageCalculator.Param param;
	public AudioClip[] audio_suck;

	private BattleEffect.BasicParam effectParam;

	/// <summary>
	/// True while the field object is active in the scene hierarchy.
	/// </summary>
	private bool isShowing
	{
		get
		{
			return this.field.activeInHierarchy;
		}
	}

	private bool activeDamage
	{
		get 
		{
			return level >= 3;
		}
	}

	private bool activeDurationBoostAndPoison
	{
		get
		{
			return level >= 5;
		}
	}

	private bool activeDamageNonDraggable
	{
		get 
		{
			return level >= 10;
		}
	}

	/// <summary>
	/// Sets both the trigger size and the field's particle size in DelayStart. Levels above 5 fall
	/// back to 3.
	/// </summary>
	private float radius
	{
		get
		{
			switch(level)
			{
				case 1:
				case 2:
				{
					return 3f;
				}
				case 3:
				{
					return 3.5f;
				}
				case 4:
				{
					return 4f;
				}
				case 5:
				{
					return 4.5f;
				}
			}
			return 3f;
		}
	}

	/// <summary>
	/// Chance per entering zombie of being pulled. Level 6 gives .35 + 1 * .5 = 0.85. From level 7
	/// the value is above 1, so every roll passes.
	/// </summary>
	private float probability
	{
		get
		{
			switch(level)
			{
				case 1:
					return .25f;
				case 2:
				case 3:
					return .3f;
				case 4:
				case 5:
					return .35f;
				case 6:
				case 7:
				case 8:
				case 9:
				case 10:
					return .35f + (level-5) * .5f;
			}
			return .3f;
		}
	}

	/// <summary>
	/// How long the reverse effect lasts; four times this value is used for the poison. Levels
	/// above 5 fall back to 3.
	/// </summary>
	private float duration
	{
		get
		{
			switch(level)
			{
				case 1:
				{
					return 3f;
				}
				case 2:
				case 3:	
				{
					return 3.5f;
				}
				case 4:
				case 5:
				{
					return 4f;
				}
			}
			return 3f;
		}
	}

	private const float damageNonDraggableMultiplier = 30f;
	/// <summary>
	/// Sets `param.elementMultiplier` for the pull damage, which is only dealt from level 3. For
	/// levels 6 to 10 the result is (level-4)*4, so level 6 gives 8 and level 10 gives 24.
	/// </summary>
	private float damageMultiplier
	{
		get
		{
			switch(level)
			{
				case 1:	case 2:
				{
					return 0;
				}
				case 3:	
				{
					return 1.5f;
				}
				case 4:
				{
					return 2.5f;
				}
				case 5:
				{
					return 5f;
				}
				case 6: case 7: case 8: case 9: case 10:
				{
					return (level-4)*4;
				}
			}
			return 0f;
		}
	}

	private SphereCollider rangeTrigger;

	/// <summary>
	/// Colliders that passed the pull roll and are still inside the trigger; only these receive
	/// force and the exit effects.
	/// </summary>
	List<Collider> affecttedZombies = new List<Collider>();
	
	protected override void OnEnable()
	{
		base.OnEnable();
		field.SetActive(true);
		rangeTrigger = GetComponent<SphereCollider>();
		// Sizing waits for the battle to begin, so the trigger keeps its prefab radius until then.
		StartCoroutine(DelayStart());
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		field.SetActive(false);
	}

	private IEnumerator DelayStart()
	{
		yield return new WaitUntil(()=> 
		{
			return SingleInstance<BattleController>.Instance.IsBattleBegan;
		});
		rangeTrigger.radius = radius;
		var mainModule = field.GetComponent<ParticleSystem>().main;
		// The particle sizes are scaled from the radius: level 3 gives 3.5 * 4 = 14 for the field
		// and 10 for the light.
		mainModule.startSize = radius*4;
		var mainModuleLight = fieldLight.main;
		mainModuleLight.startSize = radius*4 - 4;
	}

	protected override void Update()
	{
		base.Update();

		// Keeps the field under the ball, about half a unit lower, with its height held between
		// 0.01 and 20.
		float yValue = Mathf.Clamp(transform.position.y - .49f, 0.01f, 20f);
		field.transform.position = new Vector3(transform.position.x, yValue, transform.position.z);
	}

	public Vector3 spawnOffset;
    private void OnTriggerEnter(Collider other) 
	{
        // The Contains check skips zombies already being pulled, so they are neither rolled again
        // nor hit again by the non-draggable damage.
        if (CustomMethods.HasLayer(other.gameObject, hitLayer.value) && !affecttedZombies.Contains(other))
		{
			ZombieLogic zLogic = other.GetComponent<ZombieLogic>();

			// Only active, standing, grounded, non-boss zombies that accept physical effects can
			// be pulled.
			if(zLogic != null && zLogic.IsActivated && !zLogic.IsUnderground && !zLogic.isCrawling && !zLogic.IsFallDown && !zLogic.isInTheAir && !zLogic.isBoss && zLogic.CanAffectPhysicalEffect)
			{
				if(UnityEngine.Random.Range(0f,1f) < probability)
				{
					GameObject fx = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(dragFxPrefab, other.transform.position, other.transform);
					fx.SetActive(true);
					// The fx is parented to the zombie's transform, so it moves with the zombie.
					if(activeDamage)
					{
						param.elementMultiplier = damageMultiplier;
						Character attackee01 = null;
						IAttributeContainerReference<Character> charContainer = other.GetComponent<IAttributeContainerReference<Character>>();
						if (charContainer != null)
						{
							attackee01 = charContainer.GetClassInstance();
						}
						CalculatedDamageData cdd = DamageCalculator.Calculate(owner, attackee01, 1, gameObject, param);
						ExecuteEvents.Execute<DamagableZombieLogic>(other.gameObject, null, (x,y)=>{
							x.OnApplyDamage(cdd, true);
						});
					}
					affecttedZombies.Add(other);
					playAudio(audio_suck);
				}
			}

			// From level 10, targets that cannot be pulled take flat damage with multiplier 30
			// instead. This also covers colliders on the hit layer that have no ZombieLogic.
			if(activeDamageNonDraggable)
			{
				// Only targets that fail the CanAffectPhysicalEffect check reach this branch;
				// zombies that fail the other checks are neither pulled nor damaged here.
				if(zLogic == null || !zLogic.CanAffectPhysicalEffect)
				{
					Character attackee01 = null;
					IAttributeContainerReference<Character> charContainer = other.GetComponent<IAttributeContainerReference<Character>>();
					if (charContainer != null)
					{
						attackee01 = charContainer.GetClassInstance();
					}
					var fx01 = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(noneDraggalbeDamageFx, other.transform.position + spawnOffset, Quaternion.identity);
					// `param` is shared with the pull damage, so its multiplier must be set again
					// before each Calculate call.
					param.elementMultiplier = damageNonDraggableMultiplier;
					CalculatedDamageData cdd = DamageCalculator.Calculate(owner, attackee01, 1, gameObject, param);
					ExecuteEvents.Execute<DamagableLogic>(other.gameObject, null, (x,y)=>{
						x.OnApplyDamage(cdd, true);
					});
				}
			}
        } 
    }

    private void OnTriggerStay(Collider other) 
	{
		// The pull needs the parent pinball to be on the ground; an airborne ball leaves listed
		// zombies alone.
		if(affecttedZombies.Contains(other) && GetComponentInParent<PinballPhysicalLogic>().IsOnGround)
		{
			other.attachedRigidbody.AddForce(GetForce(other.transform.position));
		}
    }

    private void OnTriggerExit(Collider other) {
        if(affecttedZombies.Contains(other))
		{
			affecttedZombies.Remove(other);

			// Effects are applied only when the ball is on the ground at the moment the zombie
			// leaves. Otherwise the zombie is simply dropped from the list.
			if(GetComponentInParent<PinballPhysicalLogic>().IsOnGround)
			{
				var effectableOwner = other.GetComponent<IEffectable>();
				if(effectableOwner != null)
				{
					
					effectParam.duration = duration;
					var myEffect = (BattleEffectReverse)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.reverse, effectParam, owner);
					// From level 5 the reverse effect can stack, and a poison effect lasting four
					// times the duration is added too.
					myEffect.SetStackable(activeDurationBoostAndPoison);
					effectableOwner.Add(myEffect);

					if(activeDurationBoostAndPoison)
					{
						effectParam.duration = duration*4;
						var poisonEffect = (BattleEffectPoison)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, effectParam, owner);
						effectableOwner.Add(poisonEffect);
					}
				}
			}
		}
    }

	void OnDrawGizmos()
	{
		if(showGizmos)
		{
			Gizmos.color = new Color(1, 0.3f, 0.2f, 0.5f);
			Gizmos.DrawSphere(transform.position, radius);
		}
	}

	/// <summary>
	/// Builds a horizontal push toward the ball. X follows the normalized direction. Z is kept only
	/// when it is negative, meaning the ball lies at lower z than the zombie; otherwise it is
	/// zeroed. The vector is not normalized again, so the force is at most (80000 + 10000*level),
	/// which is 110000 at level 3.
	/// </summary>
	private Vector3 GetForce(Vector3 origin)
	{
		Vector3 direction = (transform.position - origin).normalized;

		Vector3 forceDirection = new Vector3(direction.x, 0f, (transform.position - origin).normalized.z > 0? 0f : (transform.position - origin).normalized.z);
		return forceDirection * (80000 + 10000*level);
	}
}
