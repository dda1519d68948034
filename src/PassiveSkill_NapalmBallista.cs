using UnityEngine;
using System.Collections;

public class PassiveSkill_NapalmBallista : PassiveSkill
{
    //Applies Ignite to enemys that come in contact with the trail the balls leaves at start of its trajectory
    //L6-L10 increase trail length
    [Header("Level 1-5")]
    public LayerMask hitLayer;
    public GameObject fireTrailPrefab;
    public float baseTrailDuration;
    public float trailDurationPerlevel;
    public float baseIgniteDuration;
    public float igniteDurationPerLevel;
    [Header("Level 1-5")]
    public float baseFireTrailDamageScale;
    public float fireTrailDamageScalePerLevel;
    public float fireTrailTicksPerSecond;
	[Header("Level 5")]
	public float trailThicknessMultiplier;

	[Header("FX")]
	public GameObject ballistaFXAttachment;
	public GameObject trailFXAttachment;

	[Header("VFX")]
	public int baseEmissionRate = 20;
	public float emissionRateAreaMultiplier = 1f;

    protected const int maxTrailLength = 42;

    protected float calculatedFireTrailDuration;
    protected float calculatedIgniteDuration;
    /// <summary>
    /// Zero below level 1. Otherwise the per-level scale is multiplied by the owner's current
    /// AttackPower, which is read on every access, so each trail uses the value at the moment it is
    /// created.
    /// </summary>
    protected float calculatedDamageScale { get { if (Level >= 1) { return ((baseFireTrailDamageScale + fireTrailDamageScalePerLevel * (Level - 1))) * owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue; } else return 0f; } }

    protected bool createdFireTrail;

    //Instances
    protected GameObject ballistaFXInstance;
	protected GameObject trailFXInstance;
	protected GameObject currentTrailInstance;

	[Header("Level 6-10")]
	//Length
	public float L6_BaseDamageMultiplier = 1f;
	public float L6_damageMultiplierPerlevel = 1f;
	public float L6_baseLengthMultiplier = 0.2f;
	public float L6_lengthMultiplierPerLevel = 0.2f;

	/// <summary>
	/// Values multiply. With the defaults at level 6 this gives 1 + 1 + 0 = 2, so the trail does
	/// double damage.
	/// </summary>
	protected float calculatedL6DamageMultiplier { get { if (Level >= 6) { return 1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6); } return 1f; } }
	/// <summary>
	/// Returns 0 below level 6, so trailLength is only the flat 1.5 there. From level 6 up, for
	/// example with the defaults at level 8, it is 1 + 0.2 + 0.2*2 = 1.6 times the shot distance.
	/// </summary>
	protected float calculatedL6LengthMultiplier { get { if (Level >= 6) { return 1f + L6_baseLengthMultiplier + L6_lengthMultiplierPerLevel * (Level - 6); } return 0f; } }

	[Header("Level 10")]
	//Movement speed
	public float L10_SpeedMultiplier = 0.5f;

    private bool ballistaImpact;
    private bool coroutineRunning;

	private void OnEnable()
	{
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += onBallistaImpact;
		PinballPhysicalLogic.OnLandOnground += onLandOnGround;
		CannonLogic.OnCannonActivated += onCannonActivated;
	}

	private void OnDisable()
	{
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= onBallistaImpact;
		CannonLogic.OnCannonActivated -= onCannonActivated;
		PinballPhysicalLogic.OnLandOnground -= onLandOnGround;

		if (ballistaFXInstance != null) { ballistaFXInstance.SetActive(false); }
		if (trailFXInstance != null) { trailFXInstance.SetActive(false); }
	}

	public override int Level
	{
		get
		{
			return base.Level;
		}

		set
		{
			base.Level = value;

			// Both durations are recomputed only here. A Level assignment must happen before any
			// trail is created, or the duration fields stay 0.
			calculatedFireTrailDuration = baseTrailDuration + trailDurationPerlevel * (value - 1);
			calculatedIgniteDuration = baseIgniteDuration + igniteDurationPerLevel * (value - 1);
		}
	}

	//Instantiate the napalm trail between the start and end positions
	private GameObject createFireTrail(Vector3 endPosition, Vector3 startPosition, bool main)
	{
		//If there's a creation request while there's an active one, destroy it and create a new one
		if (main && currentTrailInstance != null) { Destroy(currentTrailInstance); }

        Vector3 direction = (endPosition - startPosition);
        direction.Normalize();

        float defaultTrailLength = (1.5f);
        // Example at level 6 with a shot distance of 10: 1.5 + 10 * 1.2 = 13.5. The value is
        // clamped to maxTrailLength at level 6 and above.
        float trailLength = ((defaultTrailLength) + (endPosition - startPosition).magnitude * calculatedL6LengthMultiplier);

        //Extend the napalm
        //Add 1.5f to have napalm fully cover the area
        //L6 - We add the trail length at start to make sure the entire pinball trajectory is covered by the FX, even when there's no actual hits
        if (Level >= 6)
        {
            // From level 6 the trail is rebuilt from the ship outward along the shot direction, so
            // it can run past the impact point.
            endPosition = startPosition + direction * Mathf.Clamp(trailLength, 0, maxTrailLength);
        }
        else
        {
            endPosition = endPosition + direction * 1.5f;
        }

        //Prevent from napalm ending up in the sky
        endPosition = new Vector3(endPosition.x, 0.01f, endPosition.z);
        startPosition = new Vector3(startPosition.x, 0.01f, startPosition.z);

        //Instantiate and scale
		GameObject resultObject = Instantiate(fireTrailPrefab, (endPosition + startPosition) / 2, Quaternion.identity);

        resultObject.transform.rotation = Quaternion.LookRotation(endPosition - startPosition, Vector3.up);
        // The prefab is assumed to span one unit along local Z, so the Z scale equals the trail
        // length in world units.
        resultObject.transform.localScale = new Vector3(0.3f, 1, (endPosition - startPosition).magnitude);
		if (main) { currentTrailInstance = resultObject; }
		ParticleSystem particleSystem = resultObject.GetComponentInChildren<ParticleSystem>();

		var emission = particleSystem.emission;
		if (Level>= 5)
		{
            // The emission rate grows with the trail length, and also with the thickness from
            // level 5, so particle density stays roughly even over the area.
            emission.rateOverTime = (baseEmissionRate + emissionRateAreaMultiplier * trailLength * trailThicknessMultiplier);
        } else
		{
            emission.rateOverTime = (baseEmissionRate + emissionRateAreaMultiplier * trailLength);
        }

		DamagableOnTouch_Ext doo = resultObject.GetComponent<DamagableOnTouch_Ext>();
		doo.damagableLayerWhenTouching = hitLayer;
		doo.additionalEffect = BattleEffectName.burn;
		doo.effectParam.duration = calculatedIgniteDuration;
		doo.effectParam.initDegree = 1f;
		// The min and max damage are the same value, so each tick does fixed damage. The cast to
		// int truncates the fraction.
		doo.SetDamage((int)(calculatedDamageScale * calculatedL6DamageMultiplier), (int)(calculatedDamageScale * calculatedL6DamageMultiplier));
		doo.SetOwner(owner);
		doo.damageMode = DamagableOnTouch.DamageMode.fix;
		doo.dealsDamageOnTick = true;
		doo.ticksPerSecond = fireTrailTicksPerSecond;

		//Destroy the napalm
		SingleInstance<BattleController>.Instance.StartCoroutine(destroyFireTrailAfterDuration(resultObject, calculatedFireTrailDuration));
		//L5 - Scale Trail walkthrough hitbox
		if (Level >= 5) { resultObject.transform.localScale = new Vector3(resultObject.transform.localScale.x * trailThicknessMultiplier, resultObject.transform.localScale.y, resultObject.transform.localScale.z); }
		//L10 - Add movement speed debuff to enemies affected by the passive
		if (Level >= 10)
		{
			doo.appliesModifier = true;
			doo.attributeModifierData = new CharacterAttributeModifier(CharacterAttributeName.MovementSpeed, L10_SpeedMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
		}
		else
		{
			doo.appliesModifier = false;
		}

		return resultObject;
	}

	private void createBallistaFXInstance()
	{
		ballistaFXInstance = Instantiate(ballistaFXAttachment);
		ballistaFXInstance.SetActive(false);
	}

	private void createNapalmInstance()
	{
		trailFXInstance = Instantiate(trailFXAttachment);
		trailFXInstance.SetActive(false);
	}

	private IEnumerator destroyFireTrailAfterDuration(GameObject fireTrail, float dur)
	{
		// The countdown uses scaled deltaTime, so the trail lasts longer while the game is paused
		// or slowed.
		while (dur > 0)
		{
			dur -= Time.deltaTime;
			yield return null;
		}
		if (fireTrail != null)
			Destroy(fireTrail);
	}

	private IEnumerator attachFXToBall()
	{
		coroutineRunning = true;

		// The FX follows the main ball every frame until an impact or a landing sets
		// ballistaImpact. The flag is reset here, so the next shot can start the loop again.
		while (!ballistaImpact)
		{
			if (trailFXInstance != null)
			{
				if (SingleInstance<BattleController>.Instance.MainBall != null)
				{
					trailFXInstance.transform.position = SingleInstance<BattleController>.Instance.MainBall.transform.position;
					trailFXInstance.SetActive(true);
				} else
				{
					trailFXInstance.SetActive(false);
				}			
			}
			else
			{
				createNapalmInstance();
			}

			yield return null;
		}
		ballistaImpact = false;
		coroutineRunning = false;
	}

	//When the cannon fires during the current level
	private void onCannonActivated(CannonLogic cl)
	{
		//Assume the next OnBallistaImpact will be the first one to occur
		createdFireTrail = false;
        //Create and set the ballista fx instance surounding the ship
        if (ballistaFXInstance == null)
		{
			createBallistaFXInstance();
		}
		ballistaFXInstance.SetActive(true);
		ballistaFXInstance.transform.SetParent(cl.frontPosition);
		ballistaFXInstance.transform.localPosition = Vector3.zero;

		//Clear the particle
		if (trailFXInstance != null)
		{
			trailFXInstance.GetComponentInChildren<ParticleSystem>().Clear();
		}

		// A second coroutine is never started, because two loops would race over the
		// ballistaImpact flag.
		if (!coroutineRunning)
		{
			StartCoroutine(attachFXToBall());
		}
		else
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
			{
				Debug.Log("The coroutine for PassiveSkill_NapalmBallista is already running");
			}
		}
	}

	private void onLandOnGround(PinballPhysicalLogic pinball)
	{
		// A landing is treated like an impact with no target. The keepDefaultLogic result is
		// discarded.
		bool keepDefaultLogic = false;
		onBallistaImpact(pinball, null, ref keepDefaultLogic);
	}

	//Shooting downwards
	private void onBallistaImpact(PinballPhysicalLogic ppl, GameObject impactedObject, ref bool keepDefaultLogic)
	{
        ballistaImpact = true; //Trigger to remove fx
		// ballistaFXInstance is created on the first cannon activation, so it may still be null
		// here.
		if (ballistaFXInstance != null) { ballistaFXInstance.SetActive(false); } //Remove FX region
		//Create a trail for the first apparition only
		if (!createdFireTrail)
        {
            createFireTrail(ppl.transform.position, SingleInstance<BattleController>.Instance.Ship.transform.position, true);
            createdFireTrail = true;
        }							   
	}
}
