/*
 * Runs a boss zombie's attack loop. Update starts CastSpellCoroutine whenever no spell is running,
 * spellInterval has passed and the boss stands within reachDestinationDistance of its current
 * waypoint; each run plays one spellRotation entry. The entries turn the boss and lob ooze
 * projectiles, spin it while it sprays ooze and rings the arena, summon zombies on live ooze
 * patches, move it between three waypoints, or drain the other zombies to power a timed laser that
 * raised blockers can stop. The ooze kind is shared through currentOoze, where null means a random
 * pick per shot weighted by voidOozeChance. In parallel, chargeCoroutine fills a fury bar, Update
 * drops ooze while the boss walks, and static collision and damage hooks are attached only during
 * the explode spell.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using static UnityEngine.EventSystems.ExecuteEvents;
using System.Linq;

/// <summary>
/// Spell list for the poison cannoneer boss zombie.
/// </summary>
public class ZombiePoisonCannoneerSpellcaster : BasicCharacterSpellCaster
{
	/// <summary>
	/// Entries a designer lists in spellRotation; CastSpellCoroutine compares the current entry
	/// against each value in turn, so one entry runs at most one branch.
	/// </summary>
	public enum SpellName
	{
		fireCannonAtRandomPosition,
		fireCannonAtFixedPosition,
		fireHorizontalLineAtPlayer,
		fireVerticalLineAtPlayer,
		fireRandomLineAtPlayer,
		explode,
		summonAdds,
		fireLaser,
		move,
		/// <summary>
		/// Explicit values put the three ooze selectors at 10, 11 and 12. They only set currentOoze
		/// and then clear the interval timer, so the rotation moves on without a pause.
		/// </summary>
		selectNormalOoze = 10,
		selectVoidOoze,
		selectRandomOoze
	}

	/// <summary>
	/// Minimum seconds between the start of one spell and the start of the next, measured from
	/// lastCastSpellTime.
	/// </summary>
	public float spellInterval = 1;
	[Header("Spell Variables")]
	public List<SpellName> spellRotation;
	/// <summary>
	/// Position in spellRotation. It advances after every cast and wraps to 0 past the last entry.
	/// </summary>
	int spellIndex;
	/// <summary>
	/// Time the current or last spell started. Selector spells set it to 0, which lets CanCastSpell
	/// pass again at once.
	/// </summary>
	float lastCastSpellTime;

	/// <summary>
	/// Distance between neighbouring shots in the five-shot line, so a spacing of 4 covers 16 units
	/// end to end.
	/// </summary>
	[Header("Fire Line")]
	public float spacing = 4;

	[Header("Fire Cannon (Fixed)")]
	public List<Transform> spellFixedFirePositionList;
	public float spellFixedFireMinDistance;
	public float explodeRadius;
	public float explodePrepareTime;
	public float explodeRotSpeed;
	[Header("Explode")]
	public int explodeAmountCreated = 8;
	public int ringAmount = 2;
	public float ringInterval = 4;
	public GameObject explodeFX;
	public ParticleSystem ps_PrepareExplode;
	public float explodeCamShakeDur;
	public float explodeCamShakeInten;
	public float explodeCamShakeFreq;
	public float explodeHealthReq;
	public float explodeSpinAmount;
	public GameObject giddyParticle;
	public float giddyTime;
	bool isGiddy;
	public float giddyDamageMultiplier = 0.5f;
	CalculatedDamageData giddyBonusDamage;

	[Header("Cannon")]
	public GameObject oozePoisonProjectile;
	public GameObject oozeVoidProjectile;
	public Transform oozeProjectileSpawnTransform;
	public float rotateSpeed;
	public float cannonPrepareTime;
	public ParticleSystem ps_CannonPrepare;
	public ParticleSystem ps_CannonShoot;
	public float cannonFireCamShakeDur;
	public float cannonFireCamShakeInten;
	public float cannonFireCamShakeFreq;
	public AudioClip sfx_shootSound;

	[Header("Ooze")]
	public GameObject oozePrefab;
	public GameObject oozePrefabVoid;
	/// <summary>
	/// Chance that a random ooze pick is void. At 0.25, a roll below 0.75 gives poison and anything
	/// else gives void.
	/// </summary>
	[Range(0, 1)]
	public float voidOozeChance;
	public float oozeDuration;
	public AudioClip sfx_projImpact;
	/// <summary>
	/// Distance the boss must walk before Update drops another ooze patch. The patch lands half
	/// this distance further along the direction of travel.
	/// </summary>
	[Header("Drop Ooze")]
	public float dropOozeDistTraveled = 4;
	/// <summary>
	/// Distance walked since the last dropped patch. Spell_Move presets it to the threshold, so a
	/// patch drops on the first moving frame.
	/// </summary>
	float currentDistTraveled;
	Vector3 previousPosition;
	GameObject currentOoze;

	[Header("Summon Zombie")]
	public List<ZombieCount> zombieNames;
	[Serializable]
	public class ZombieCount
	{
		public string zombieName;
		public int zombieTier;
		public float weight;
	}
	public float summonEachZombieInterval = 0.5f;
	public int zombieAmount = 1;
	/// <summary>
	/// Sum of all zombieNames weights, built in Awake and used as the upper bound of the weighted
	/// roll.
	/// </summary>
	float totalWeight = 0;
	/// <summary>
	/// Shared with every projectile through Init and later read by spell_SummonAdds to find active
	/// ooze patches.
	/// </summary>
	List<IGroundSurface> oozeList;
	/// <summary>
	/// Set when the summon animation starts. ExecuteSkill clears it, which releases the wait in
	/// spell_SummonAdds.
	/// </summary>
	bool inSummonAnimation;

	public Transform centerPosition;
	public Transform leftPosition;
	public Transform rightPosition;
	[Header("Move")]
	public float reachDestinationDistance = 2;
	/// <summary>
	/// Waypoint the boss is walking to or standing on. Spells are only cast near it, so a move
	/// spell holds the rotation until the boss arrives.
	/// </summary>
	private Transform currentPosition;

	[Header("Laser")]
	public GameObject absorbLifePrefab;
	public float timeNeededPerZombie = 0.25f;
	public ParticleSystem ps_BeginAbsorb;
	public ParticleSystem ps_AbsorbAmountFX;
	public float ps_AbsorbAmount_BaseSize = 1.2f;
	public float ps_AbsorbAmount_SizePerLife = 0.1f;
	public float ps_AbsorbAmount_MaxSize = 3f;
	public ParticleSystem ps_AbsorbRateFX;
	public float ps_AbsorbRate_BaseRate = 10f;
	public float ps_AbsorbRate_RatePerLife = 1f;
	public float ps_AbsorbRate_MaxRate = 30f;
	public ParticleSystem ps_AbsorbLife;
	/// <summary>
	/// Number of zombies drained in the current laser spell. It scales the FX, the laser duration
	/// and the damage per tick.
	/// </summary>
	float absorbZombieCount;
	public float bonusDamagePerLifeAbsorbed = 30f;
	DamageCalculator.Param damageParam;
	public float damagePerTick = 300f;
	public float timePerLifeAbsorbed = 1f;
	public float laserTicksPerSecond = 4;
	public float laserFireTime = 3;
	public float maxLaserFireTime = 12;
	public float laserChargeTime = 10;
	public float debugLaserTotalDamage;
	public float laserFinishPauseTime = 3;
	public List<laserBlocker> laserBlockingList;
	/// <summary>
	/// One object that can stand in the laser's path. When several block at once, the one with the
	/// highest priority wins.
	/// </summary>
	[Serializable]
	public class laserBlocker
	{
		public int priority;
		public GameObject blockingObject;
		public float blockHeight;
		public ParticleSystem blockedParticleSystem;
		public MoveBetweenPoints_Ext movebetweenPointRef;
		public float returnDurationWhenLasered;
		/// <summary>
		/// True once the blocking object's world height has reached blockHeight; at exactly
		/// blockHeight it already blocks.
		/// </summary>
		public bool IsBlocking
		{
			get
			{
				return blockHeight <= blockingObject.transform.position.y;
			}
		}
	}
	public ParticleSystem ps_SprayPrepare;
	public ParticleSystem ps_SprayUnblocked;
	public float laserCamShakeInten;
	public float laserCamShakeFreq;
	public float laserPrepareCamMultiplier;
	/// <summary>
	/// True from the start of the laser spell until its firing loop ends. It keeps the void armor
	/// re-applied and holds back OnVoidArmorRemoved.
	/// </summary>
	bool isInLaserSpell = false;

	public delegate void CannoneerFury(int furyDegree);
	public event CannoneerFury OnCannoneerFury;
	public delegate void CannoneerDisabled(GameObject cannoneer);
	public event CannoneerDisabled OnCannoneerDisabled;
	/// <summary>
	/// Charge needed for one fury level. With chargeSpeed 1, charge grows by 1 per second, so a
	/// level takes 300 seconds.
	/// </summary>
	public float chargeMax = 300;
	public float chargeSpeed = 1;
	public int maxFuryDegree = 2;
	[Header("FuryBar")]
	public bool canApplyFury;
	public ParticleSystem ps_OnMaxCharge;
	public ParticleSystem ps_ChargePersistentFX;

	[Header("Spell Events")]
	public UnityEvent OnZombieBeginSpin;
	public UnityEvent OnZombieFinishSpin;
	public UnityEvent OnZombieBeginLaser;
	public UnityEvent OnZombieFinishLaser;
	public UnityEvent OnFinishLaserSpell;
	public UnityEvent OnVoidArmorRemoved;

	// References.
	private IHealth myHealth;
	private AudioSource m_Audio;
	private BasicCharacterMove basicCharacterMoveInstance;
	private Rigidbody m_rigidbody;
	protected IEffectable myEffectable;
	protected ZombieLogic myZombieLogic;

	/// <summary>
	/// Fury levels reached so far, counted up to maxFuryDegree.
	/// </summary>
	private int furyValue;
	private float currentCharge = 0;
	private bool chargeRoutineRunning;
	private bool isCheckingForVoidArmor;

	protected UIZombieHpBar ui_zombie_hpBar;

	/// <summary>
	/// Perform foor initial values.
	/// </summary>
	protected override void Awake()
	{
		// Caches the sibling components that the spells drive, then puts the boss on its center
		// waypoint.
		base.Awake();

		basicCharacterMoveInstance = GetComponent<BasicCharacterMove>();
		m_rigidbody = GetComponent<Rigidbody>();
		oozeList = new List<IGroundSurface>();
		myEffectable = GetComponent<IEffectable>();
		myZombieLogic = GetComponent<ZombieLogic>();
		myHealth = GetComponent<IHealth>();

		// Starting the timer at the current time delays the first spell by a full spellInterval.
		lastCastSpellTime = Time.time;

		// Every game starts at the center, so the first move spell always goes to a random side.
		currentPosition = centerPosition;
		basicCharacterMoveInstance.SetDestination(currentPosition);

		// Sums the weights once here, so zombieNames weights edited after Awake are not reflected
		// in totalWeight.
		totalWeight = 0;
		for (int i = 0; i < zombieNames.Count; i++)
		{
			totalWeight += zombieNames[i].weight;
		}

		m_Audio = GetComponent<AudioSource>();

		currentOoze = null;
	}

	/// <summary>
	/// Determine if the script should perform updates.
	/// </summary>
	/// <param name="active"></param>
	public override void SetActive(bool active)
	{
		base.SetActive(active);

		// On deactivation this unhooks the static damage callback, tells listeners the boss is
		// disabled and fires both finish events so spin and laser effects stop.
		if (!active)
		{
			DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(DamagableZombieLogic_BeforeZombieDamaged);
			// This only clears the flag and does not stop a running charge coroutine; a later
			// SetActive(true) may start another one.
			chargeRoutineRunning = false;

			if (OnCannoneerDisabled != null)
				OnCannoneerDisabled(this.gameObject);

			//stop all ongoing effects
			if (OnZombieFinishSpin != null)
				OnZombieFinishSpin.Invoke();
			if (OnZombieFinishLaser != null)
				OnZombieFinishLaser.Invoke();
		}
		else
		{
			// Fury charging starts only when enabled in the inspector and no charge coroutine is
			// marked as running.
			if (canApplyFury && !chargeRoutineRunning)
				StartCoroutine(chargeCoroutine());

			DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(DamagableZombieLogic_BeforeZombieDamaged);
		}
	}

	#region Update
	public void Update()
	{
		// While walking, adds up the frame-to-frame distance. Each time the total reaches
		// dropOozeDistTraveled, an ooze projectile spawns ahead of the boss and the total resets.
		if (basicCharacterMoveInstance.IsMoving)
		{
			currentDistTraveled += (transform.position - previousPosition).magnitude;
			if (currentDistTraveled >= dropOozeDistTraveled)
			{
				// With dropOozeDistTraveled 4, a boss moving along +x at (10,0,0) spawns ooze at
				// (12,0,0), half the threshold ahead.
				Vector3 direction = transform.position - previousPosition;
				direction.Normalize();
				SpawnOozeProjectile(transform.position + direction * dropOozeDistTraveled / 2);
				currentDistTraveled = 0;
			}
			// Updated only while moving, so the next moving frame measures from the last position
			// seen during movement.
			previousPosition = transform.position;
		}

		// An interruption calls FinishCastSpell if a spell is flagged as running and skips casting
		// for that frame. Ooze dropping above still runs.
		if (this.IsInterrupted)
		{
			if (this.isCastingSpell)
			{
				this.FinishCastSpell();
			}
			return;
		}

		// The id argument is ignored by both calls; the spell comes from spellRotation.
		if (this.CanCastSpell(0))
			this.StartCastSpell(0);
	}
	/// <summary>
	/// Both hooks are static, so they are detached here to keep them from calling back into a
	/// disabled caster.
	/// </summary>
	private void OnDisable()
	{
		OozeProjectileLogic.onCollisionWithLayer -= onOozeProjCollideWithLayer;
		DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(DamagableZombieLogic_BeforeZombieDamaged);
	}
	#endregion

	#region SpellCast
	/// <summary>
	/// Determine if the spellcaster can cast any spells.
	/// </summary>
	/// <returns></returns>
	public override bool CanCastSpell(int spellId)
	{
		// All three conditions must hold: no spell running, more than spellInterval seconds since
		// the last start, and within reachDestinationDistance of the current waypoint.
		return !this.isCastingSpell && Time.time - lastCastSpellTime > spellInterval && (currentPosition.position - transform.position).magnitude <= reachDestinationDistance;
	}

	/// <summary>
	/// Perform spell check to see if it's valid to cast any spells.
	/// </summary>
	/// <param name="spellId"></param>
	public override void StartCastSpell(int spellId)
	{
		// The guard stops a second coroutine from starting in the same frame. isCastingSpell is
		// cleared only at the end of CastSpellCoroutine.
		if (!this.isCastingSpell)
		{
			this.isCastingSpell = true;
			lastCastSpellTime = Time.time;
			StartCoroutine(CastSpellCoroutine());
		}
	}

	/// <summary>
	/// Perform spell in coroutine.
	/// </summary>
	/// <returns></returns>
	public IEnumerator CastSpellCoroutine()
	{
		// The distance is checked again because the boss may have been pushed off its waypoint; if
		// it is out of range, no spell runs and the flag is simply cleared.
		if ((currentPosition.position - transform.position).magnitude <= reachDestinationDistance)
		{
			Execute<CharacterAnim>(this.gameObject, null, delegate (CharacterAnim x, BaseEventData y)
			{
				x.OnAnimIdle(IdleAnimWay.normal);
			});
			// Idle animation is requested before and after a half-second pause, before the spell
			// itself starts.
			yield return new WaitForSeconds(0.5f);
			Execute<CharacterAnim>(this.gameObject, null, delegate (CharacterAnim x, BaseEventData y)
			{
				x.OnAnimIdle(IdleAnimWay.normal);
			});

			// Spell coroutines are awaited through yield return, so the rotation does not advance
			// until the chosen spell finishes. The exception is move, which only sets a
			// destination.
			if (spellRotation[spellIndex] == SpellName.fireCannonAtRandomPosition)
				yield return StartCoroutine(spell_FireCannonAtRandomLocation());

			if (spellRotation[spellIndex] == SpellName.fireCannonAtFixedPosition)
				yield return StartCoroutine(spell_FireCannonAtFixedLocation(spellFixedFirePositionList));

			if (spellRotation[spellIndex] == SpellName.fireHorizontalLineAtPlayer)
				yield return StartCoroutine(spell_FireLineAtPlayer(true));


			if (spellRotation[spellIndex] == SpellName.fireVerticalLineAtPlayer)
				yield return StartCoroutine(spell_FireLineAtPlayer(false));

			if (spellRotation[spellIndex] == SpellName.fireRandomLineAtPlayer)
			{
				// A fair coin picks the orientation: a roll of 0.5 or higher gives the horizontal
				// line.
				if (UnityEngine.Random.Range(0f, 1f) >= 0.5f)
					yield return StartCoroutine(spell_FireLineAtPlayer(true));
				else
					yield return StartCoroutine(spell_FireLineAtPlayer(false));
			}
			if (spellRotation[spellIndex] == SpellName.summonAdds)
				yield return StartCoroutine(spell_SummonAdds());

			if (spellRotation[spellIndex] == SpellName.explode)
				yield return StartCoroutine(Spell_Explode());

			if (spellRotation[spellIndex] == SpellName.fireLaser)
				yield return StartCoroutine(spell_FireLaserAtPlayer());

			if (spellRotation[spellIndex] == SpellName.move)
				Spell_Move();

			// Selector entries change currentOoze for every later shot and spawn until another
			// selector runs. Null means each shot rolls its own kind.
			if (spellRotation[spellIndex] == SpellName.selectNormalOoze)
			{
				currentOoze = oozePrefab;
				// Resetting the timer to 0 makes both the wait below and the interval check in
				// CanCastSpell pass immediately, once game time exceeds 4 seconds and
				// spellInterval.
				lastCastSpellTime = 0;
			}				
			if (spellRotation[spellIndex] == SpellName.selectVoidOoze)
			{
				currentOoze = oozePrefabVoid;
				lastCastSpellTime = 0;
			}				
			if (spellRotation[spellIndex] == SpellName.selectRandomOoze)
			{
				currentOoze = null;
				lastCastSpellTime = 0;
			}				

			// The index advances before the final wait, which ends once more than 4 seconds have
			// passed since lastCastSpellTime; isCastingSpell stays true until the line after it.
			spellIndex++;
			if (spellIndex >= spellRotation.Count)
				spellIndex = 0;

			//if some spells take long, we gotta wait until it finishes.
			yield return new WaitUntil(() => !this.isCastingSpell || Time.time - lastCastSpellTime > 4);
		}

		// Clearing the flag here lets Update start the next spell once spellInterval and the
		// waypoint distance allow it.
		this.isCastingSpell = false;
	}

	/// <summary>
	/// When the spell hit.
	/// </summary>
	public override void OnSpellAnimHit()
	{
		
	}

	/// <summary>
	/// Perform the actual skill.
	/// </summary>
	public override void ExecuteSkill()
	{
		base.ExecuteSkill();

		// This is the release signal that spell_SummonAdds waits for after starting the spell
		// animation.
		inSummonAnimation = false;
	}

	/// <summary>
	/// Finish the spell cast.
	/// </summary>
	public override void FinishCastSpell()
	{

	}
	#endregion

	#region Cannon
	/// <summary>
	/// Fire cannon sfx and vfx.
	/// </summary>
	public void FireCannonSfxVfx()
	{
		// Shared by every cannon spell at the moment of firing: camera shake, the long hit
		// animation and the shoot sound.
		SingleInstance<PinballUtility>.Instance.CameraShake(cannonFireCamShakeDur, cannonFireCamShakeInten, cannonFireCamShakeFreq);
		Execute<CharacterAnimLogic>(
			this.gameObject, null, delegate (CharacterAnimLogic x, BaseEventData y)
		{
			x.OnAnimHit(HitAnimWay.longer);
		});

		AudioManager.PlayAudio(m_Audio, sfx_shootSound);
	}

	/// <summary>
	/// Picks one fixed target group whose root lies at least spellFixedFireMinDistance away, aims
	/// at the group's centre, then fires one shot at the root and one at each direct child.
	/// </summary>
	public IEnumerator spell_FireCannonAtFixedLocation(List<Transform> positionList)
	{
		// If there is a required distance then process to filter.
		List<Transform> validTransforms = new List<Transform>();
		// Fixed positions closer than spellFixedFireMinDistance are left out. An empty result
		// falls back to the full list.
		if (spellFixedFireMinDistance > 0)
		{
			for (int i = 0; i < positionList.Count; i++)
			{
				Vector3 direction = positionList[i].position - transform.position;
				if (direction.magnitude >= spellFixedFireMinDistance)
				{
					validTransforms.Add(positionList[i]);
				}
			}
		}
		else
		{
			validTransforms = positionList;
		}

		// If every group was filtered out as too close, the whole list is used again, so a shot is
		// still fired.
		if (validTransforms.Count == 0)
			validTransforms = positionList;

		// The integer overload of Random.Range excludes its upper bound, so every index from 0 to
		// Count-1 can be picked.
		var chosenTransform = validTransforms[UnityEngine.Random.Range(0, validTransforms.Count)];
		// Averages the root with its direct children. With the root at (0,0,0) and children at
		// (3,0,0) and (0,0,3), the aim point is (1,0,1).
		Vector3 averagePosition = chosenTransform.position;
		foreach (Transform t in chosenTransform)
		{
			averagePosition += t.position;
		}
		averagePosition /= chosenTransform.childCount + 1;

		// The prepare effect plays only after the turn finishes, and the shot follows
		// cannonPrepareTime seconds later.
		yield return RotateToTarget(averagePosition);
		ps_CannonPrepare.Play(true);

		yield return new WaitForSeconds(cannonPrepareTime);

		ps_CannonPrepare.Stop(true);
		ps_CannonShoot.Play();

		FireCannonSfxVfx();
		// The Transform overload lets each target's name override the ooze kind for that single
		// shot.
		FireCannon(chosenTransform, oozeProjectileSpawnTransform.position, oozeProjectileSpawnTransform.position.y);
		foreach (Transform t in chosenTransform)
		{
			FireCannon(t, oozeProjectileSpawnTransform.position, oozeProjectileSpawnTransform.position.y);
		}
	}

	/// <summary>
	/// Temporarily sets currentOoze from the target's name and returns the previous value so the
	/// caller can restore it. Names are matched case-insensitively in the order poison, void, both;
	/// a name with no match leaves currentOoze unchanged.
	/// </summary>
	public GameObject checkOverrideOozeTransform(Transform t)
	{
		GameObject beforeInstance = currentOoze;

		// Because poison is tested first, a name containing both "poison" and "void" gets poison
		// ooze.
		if (t.name.ToLower().Contains("poison"))
		{
			// override and revert later
			currentOoze = oozePrefab;
			return beforeInstance;
		}			
		if (t.name.ToLower().Contains("void"))
		{
			currentOoze = oozePrefabVoid;
			return beforeInstance;
		}			
		if (t.name.ToLower().Contains("both"))
		{
			currentOoze = null;
			return beforeInstance;
		}
		return beforeInstance;
	}
	/// <summary>
	/// Same sequence as the fixed version, but with one shot at a random attackable stage point
	/// using the current ooze selection.
	/// </summary>
	public IEnumerator spell_FireCannonAtRandomLocation()
	{
		var randomPosition = getRandomLocation();

		yield return RotateToTarget(randomPosition);
		ps_CannonPrepare.Play(true);

		yield return new WaitForSeconds(cannonPrepareTime);

		ps_CannonPrepare.Stop(true);
		ps_CannonShoot.Play();

		FireCannonSfxVfx();
		FireCannon(currentOoze, randomPosition, oozeProjectileSpawnTransform.position, oozeProjectileSpawnTransform.position.y);
	}

	/// <summary>
	/// Aims at the player's ship, then fires five shots centred on the ground point halfway between
	/// boss and ship.
	/// </summary>
	public IEnumerator spell_FireLineAtPlayer(bool horizontal)
	{
		yield return RotateToTarget(SingleInstance<BattleController>.Instance.ShipStim.transform.position);
		ps_CannonPrepare.Play(true);

		yield return new WaitForSeconds(cannonPrepareTime);

		ps_CannonPrepare.Stop(true);
		ps_CannonShoot.Play();

		FireCannonSfxVfx();

		// Y is flattened to 0 so the line lies on the ground. With the boss at (0,2,0) and the
		// ship at (10,0,20), the centre is (5,0,10).
		Vector3 halfwayPoint = (transform.position + SingleInstance<BattleController>.Instance.ShipStim.transform.position) / 2f;
		halfwayPoint = new Vector3(halfwayPoint.x, 0, halfwayPoint.z);

		// After turning to face the ship, right runs across the line to the player and forward
		// runs along it.
		Vector3 direction = transform.right;
		if (!horizontal)
			direction = transform.forward;
		// Offsets of 0, +spacing, +2·spacing, -spacing and -2·spacing; with spacing 4 the shots
		// land at 0, ±4 and ±8 units from the centre.
		FireCannon(currentOoze, halfwayPoint, oozeProjectileSpawnTransform.position, oozeProjectileSpawnTransform.position.y);
		FireCannon(currentOoze, halfwayPoint + direction * spacing, oozeProjectileSpawnTransform.position, oozeProjectileSpawnTransform.position.y);
		FireCannon(currentOoze, halfwayPoint + direction * spacing * 2, oozeProjectileSpawnTransform.position, oozeProjectileSpawnTransform.position.y);
		FireCannon(currentOoze, halfwayPoint - direction * spacing, oozeProjectileSpawnTransform.position, oozeProjectileSpawnTransform.position.y);
		FireCannon(currentOoze, halfwayPoint - direction * spacing * 2, oozeProjectileSpawnTransform.position, oozeProjectileSpawnTransform.position.y);
	}

	// allows for override
	public void FireCannon(Transform transform, Vector3 spawnPosition, float spawnHeight)
	{
		// The parameter named transform hides the component's own transform inside this method, so
		// the target position below is the target's.
		GameObject cachedCurrentOoze = checkOverrideOozeTransform(transform);

		FireCannon(currentOoze, transform.position, spawnPosition, spawnHeight);
		// Restores the selection saved before the name override, so a named target does not change
		// later shots.
		currentOoze = cachedCurrentOoze;
	}

	public void FireCannon(GameObject oozeToSpawn, Vector3 pos, Vector3 spawnPosition, float spawnHeight)
	{
		// if particular tag, spawn that type
		// else randomly spawn default particle

		if (oozeToSpawn == null)
		{
			// A roll below 1 - voidOozeChance gives poison. With voidOozeChance 0 the roll always
			// gives poison, and with 1 it always gives void.
			bool isPosion = UnityEngine.Random.Range(0f, 1f) < 1f - voidOozeChance;
			oozeToSpawn = isPosion ? oozePrefab : oozePrefabVoid;
		}

		// The projectile prefab follows the ooze kind: only void ooze uses the void projectile,
		// and anything else uses the poison one.
		GameObject projectilePrefab = oozePoisonProjectile;
		if (oozeToSpawn == oozePrefabVoid)
			projectilePrefab = oozeVoidProjectile;

		var shotLazorEffectGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(projectilePrefab, spawnPosition, Quaternion.identity, SingleInstance<BattleController>.Instance.CurrentStage.transform);
		// If the pool returns nothing, the shot is dropped quietly.
		if (shotLazorEffectGO == null)
		{
			return;
		}

		shotLazorEffectGO.GetComponent<OozeProjectileLogic>().Init(oozeToSpawn, characterRef.GetClassInstance(), oozeList, oozeDuration, sfx_projImpact);
		
		// Cos(x) = Opp/Hyp
		var forceVector = CustomMethods.CalculatgeProjectileForce(Time.fixedDeltaTime, 45f, 0.7f, spawnHeight, (pos - new Vector3(oozeProjectileSpawnTransform.position.x, 0, oozeProjectileSpawnTransform.position.z)).magnitude);
		// forceVector is computed for a 45 degree launch from spawnHeight over the flat distance
		// between the spawn transform and the target. The direction mixes the toward-target vector
		// and world up with equal cos and sin weights of 45 degrees, so a level target gives a 45
		// degree elevation.
		Vector3 projDvrction = (pos - transform.position).normalized * Mathf.Cos(0.7853982f) + Vector3.up * Mathf.Sin(0.7853982f);
		projDvrction = projDvrction.normalized;
		shotLazorEffectGO.GetComponent<Rigidbody>().AddForce(projDvrction * forceVector, ForceMode.Acceleration);
	}

	/// <summary>
	/// Attached only during Spell_Explode. Each non-void projectile that reports a collision spawns
	/// zombies where it hit.
	/// </summary>
	void onOozeProjCollideWithLayer(GameObject proj)
	{
		if (proj != null && proj.GetComponent<OozeProjectileLogic>() != null && proj.GetComponent<OozeProjectileLogic>().GetOozePrefab != oozePrefabVoid)
		{
			PickRandomZombieAndSpawnAtPosition(proj.transform.position);
		}
	}

	/// <summary>
	/// Turns to the ship, knocks down every other zombie, then spins for explodePrepareTime while
	/// spraying ooze. It may ring the arena with ooze, then leaves the boss giddy and taking extra
	/// damage for giddyTime.
	/// </summary>
	public IEnumerator Spell_Explode()
	{
		yield return RotateToTarget(SingleInstance<BattleController>.Instance.ShipStim.transform.position);
		float timer = 0;

		ps_PrepareExplode.Play(true);
		if (OnZombieBeginSpin != null)
			OnZombieBeginSpin.Invoke();


		// Subscribed for the whole spell, including the giddy phase, and detached near the end of
		// this coroutine.
		OozeProjectileLogic.onCollisionWithLayer += onOozeProjCollideWithLayer;

		Execute<CharacterAnimLogic>(this.gameObject, null, delegate (CharacterAnimLogic x, BaseEventData y)
		{
			x.OnAnimWalk(WalkAnimWay.exorcised);
		});

		// Fall down all alive zombies
		for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
		{
			if (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i] != this.gameObject)
			{
				Execute<IFaintable>(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i], null, delegate (IFaintable x, BaseEventData y)
				{
					x.FallDown(explodePrepareTime, true, true, FallDownAnimWay.random);
				});
			}
		}

		// Spreads explodeSpinAmount extra shots over the spin. With a 4-second prepare and 8
		// spins, one shot goes every 0.5 seconds, and the timer starts full so the first shot
		// fires on the first frame.
		float shootExtraOozeInterval = explodePrepareTime / explodeSpinAmount;
		float oozeSpitTimer = shootExtraOozeInterval;
		// Each frame adds explodeRotSpeed degrees per second of yaw through the rigidbody, so the
		// spin keeps working with physics.
		while (timer <= explodePrepareTime)
		{
			SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 0.5f * explodeCamShakeInten, explodeCamShakeFreq);

			Vector3 newRotatationVector = transform.localRotation.eulerAngles;
			newRotatationVector.y += explodeRotSpeed * Time.deltaTime;
			Quaternion newRotation = Quaternion.Euler(newRotatationVector);
			m_rigidbody.MoveRotation(newRotation);
			timer += Time.deltaTime;

			oozeSpitTimer += Time.deltaTime;
			if (oozeSpitTimer >= shootExtraOozeInterval)
			{
				Vector3 randomPosition = getRandomLocation();
				// These shots start from half the boss's scale height above its position rather
				// than from the cannon muzzle.
				FireCannon(currentOoze, randomPosition, transform.position + Vector3.up * transform.localScale.y/2, transform.localScale.y/2);
				oozeSpitTimer = 0;
			}
			yield return null;
		}

		Execute<ZombieAnimLogic>(this.gameObject, null, delegate (ZombieAnimLogic x, BaseEventData y)
		{
			x.OnAnimUnExorcise();
		});
		ps_PrepareExplode.Stop(true);

		Transform lookTarget = SingleInstance<BattleController>.Instance.ShipStim.transform;
		transform.LookAt(lookTarget, Vector3.up);

		// The ooze rings only appear when the health fraction is at or below explodeHealthReq. At
		// 0.5, a boss on 400 of 1000 HP explodes and one on 600 does not.
		if (((float)myHealth.CurrentHP / (float)myHealth.MaxHP) <= explodeHealthReq)
		{
			SingleInstance<PinballUtility>.Instance.CameraShake(explodeCamShakeDur, explodeCamShakeInten, explodeCamShakeFreq);
			SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explodeFX, transform.position);

			// Integer division, so the angle is always a whole number of degrees; with 8
			// projectiles each step is 45 degrees.
			float individualSpacingAngle = 360 / explodeAmountCreated;
			// num ring we want
			for (int j = 0; j < ringAmount; j++)
			{
				for (int i = 0; i < explodeAmountCreated; i++)
				{
					// Ring j sits j·ringInterval further out and is rotated by half a step per
					// ring. With radius 5, interval 4 and 8 projectiles, ring 1 lies at radius 9
					// with points at 22.5, 67.5 and so on.
					Vector3 pos = Quaternion.Euler(0, individualSpacingAngle * i + (j*individualSpacingAngle/2), 0) * (Vector3.right * (explodeRadius + (j * ringInterval))) + transform.position;
					SpawnOozeProjectile(pos);
				}
			}
		}

		if (OnZombieFinishSpin != null)
			OnZombieFinishSpin.Invoke();

		// Make it dizzy for xxx seconds, increase damage taken for xx seconds.
		giddyParticle.SetActive(true);
		// isGiddy turns on the damage bonus in DamagableZombieLogic_BeforeZombieDamaged while the
		// callback is registered.
		isGiddy = true;
		BattleEffect reduceDefenseBE = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.reduceDefense, myZombieLogic.ZombieInstance);
		// The defense reduction lasts giddyTime + 0.9 seconds, matching the 0.9-second hit pause
		// plus the giddy wait below.
		BattleEffect.BasicParam reduceDefenseParam = new BattleEffect.BasicParam(giddyTime + 0.9f, 1f);
		reduceDefenseBE.param = reduceDefenseParam;
		Execute<IEffectable>(this.gameObject, null, delegate (IEffectable x, BaseEventData y)
		{
			x.Add(reduceDefenseBE);
		});

		// Registered here and removed after the giddy wait. SetActive(false) and OnDisable also
		// remove it if the boss is turned off mid-spell.
		DamagableZombieLogic.beforeZombieDamagedCallbackList.Add(DamagableZombieLogic_BeforeZombieDamaged);
		Execute<CharacterAnimLogic>(this.gameObject, null, delegate (CharacterAnimLogic x, BaseEventData y)
		{
			x.OnAnimHit(HitAnimWay.longer);
		});

		yield return new WaitForSeconds(0.9f);

		Execute<CharacterAnimLogic>(this.gameObject, null, delegate (CharacterAnimLogic x, BaseEventData y)
		{
			x.OnAnimIdle(IdleAnimWay.stupid);
		});

		// After the giddy phase, the boss re-targets the ship and stops reacting to projectile
		// collisions. The final two-second wait delays the next spell.
		yield return new WaitForSeconds(giddyTime);
		giddyParticle.SetActive(false);
		isGiddy = false;

		Execute<IEffectable>(this.gameObject, null, delegate (IEffectable x, BaseEventData y)
		{
			x.Remove(reduceDefenseBE);
		});
		DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(DamagableZombieLogic_BeforeZombieDamaged);

		GetComponent<ZombieLogic>().Alert(SingleInstance<BattleController>.Instance.ShipStim);
		OozeProjectileLogic.onCollisionWithLayer -= onOozeProjCollideWithLayer;

		yield return new WaitForSeconds(2);
	}

	/// <summary>
	/// Places an ooze projectile directly at pos with no launch force, unlike FireCannon. Points
	/// outside the stage are skipped, and points without the enemy-attack mode are skipped unless a
	/// coordinate with that mode lies within 5 of it.
	/// </summary>
	public void SpawnOozeProjectile(Vector3 pos)
	{
		// if invalid point, just don't spawn.
		bool validPosition = true;

		// A null coordinate means pos is outside the stage area, so nothing spawns.
		StageCoordinatePoint coordPoint = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea.GetCoordinatePointFromWorldPosition(pos);
		//if out of bounds
		if (coordPoint == null)
		{
			validPosition = false;
		}

		// if spawning on err-existant point
		if (coordPoint != null && !coordPoint.HasMode(StageModeMask.enemyCanAttack))
		{
			validPosition = false;

			var nearby = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea.GetNearbyCoordinates(new IntVector2(pos), 5, StageModeMask.enemyCanAttack);
			if (nearby.Count > 0)
			{
				var pickedCoord = nearby[0];
				for (int i = 0; i < nearby.Count; i++)
				{
					var diff = pickedCoord.position - pos;
					if (diff.magnitude > (nearby[i].position - pos).magnitude)
					{
						pickedCoord = nearby[i];
					}
				}

				validPosition = true;
			}
		}

		// The ooze choice and projectile choice follow the same rules as FireCannon, including a
		// per-spawn random roll when currentOoze is null.
		if (validPosition)
		{
			// if particular tag, spawn that type
			// else randomly spawn default particle
			GameObject oozeToSpawn = currentOoze;
			if (oozeToSpawn == null)
			{
				bool isPosion = UnityEngine.Random.Range(0f, 1f) < 1f - voidOozeChance;
				oozeToSpawn = isPosion ? oozePrefab : oozePrefabVoid;
			}

			GameObject projectilePrefab = oozePoisonProjectile;
			if (oozeToSpawn == oozePrefabVoid)
				projectilePrefab = oozeVoidProjectile;

			// The projectile is parented under the current stage, as in FireCannon.
			var shotLazorEffectGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(projectilePrefab, pos, Quaternion.identity, SingleInstance<BattleController>.Instance.CurrentStage.transform);
			if (shotLazorEffectGO == null)
			{
				return;
			}
			shotLazorEffectGO.GetComponent<OozeProjectileLogic>().Init(oozeToSpawn, characterRef.GetClassInstance(), oozeList, oozeDuration, sfx_projImpact);
		}
	}
	#endregion

	#region Move

	/// <summary>
	/// Alternates between the center and a side waypoint. From the center, left or right is picked
	/// with equal chance; from either side, the boss always goes back to the center.
	/// </summary>
	private void Spell_Move()
	{
		// A null waypoint is handled like the center, so the boss heads to a side.
		if (currentPosition == centerPosition || currentPosition == null)
		{
			float rnd = UnityEngine.Random.Range(0f, 1f);
			if (rnd > 0.5f)
				currentPosition = leftPosition;
			else
				currentPosition = rightPosition;
		}
		else
		{
			currentPosition = centerPosition;
		}
		// Presetting the counter drops an ooze patch on the first frame of movement.
		currentDistTraveled = dropOozeDistTraveled;
		basicCharacterMoveInstance.SetDestination(currentPosition);
	}

	/// <summary>
	/// Starts the spell animation, waits until ExecuteSkill clears inSummonAnimation, then walks
	/// through the shared ooze list.
	/// </summary>
	public IEnumerator spell_SummonAdds()
	{
		inSummonAnimation = true;

		Execute<CharacterAnimLogic>(
			this.gameObject, null, delegate (CharacterAnimLogic x, BaseEventData y)
		{
			x.OnAnimSpell(0, 1, true);
		});

		// If ExecuteSkill is never called, this wait never ends and the rotation stops at this
		// spell.
		yield return new WaitUntil(() => !inSummonAnimation);


		// Each activated, non-void patch spawns zombies at its position. Void patches and inactive
		// or null entries are skipped, but each entry still costs one summonEachZombieInterval
		// wait.
		for (int i = 0; i < oozeList.Count; i++)
		{
			if (oozeList[i] != null)
			{
				if (oozeList[i].IsActivated)
				{
					if ((oozeList[i].MyGameObject.GetComponent<GroundSurfaceOozeVoid>()) == null)
						PickRandomZombieAndSpawnAtPosition(oozeList[i].MyGameObject.transform.position);
				}				
			}
			yield return new WaitForSeconds(summonEachZombieInterval);
		}
	}

	/// <summary>
	/// Passed to CrawlOntoGround, so each summoned zombie targets the player's ship once it has
	/// surfaced.
	/// </summary>
	private void OnSummonedZombieCrawlOntoGround(ZombieLogic zombie)
	{
		zombie.Alert(SingleInstance<BattleController>.Instance.ShipStim);
	}

	/// <summary>
	/// Rolls once over the weights and spawns zombieAmount copies of the chosen zombie, each diving
	/// underground at once and then crawling up.
	/// </summary>
	public void PickRandomZombieAndSpawnAtPosition(Vector3 position)
	{
		// Walks the weights, subtracting each until the roll falls inside one. With weights 1 and
		// 3 and a roll of 2.5, the first check fails and leaves 1.5, and the second picks index 1.
		// The roll variable is then reused as the index.
		float rnd = UnityEngine.Random.Range(0f, totalWeight);
		for (int i = 0; i < zombieNames.Count; i++)
		{
			if (rnd < zombieNames[i].weight)
			{
				rnd = i;
				break;
			}
			else
			{
				rnd -= zombieNames[i].weight;
			}
		}
		// Every copy is spawned at the same position with the same name and tier.
		for (int i = 0; i < zombieAmount; i++)
		{
			var mechaobitGO = Singleton<ZombiePool>.Instance.Spawn(zombieNames[(int)rnd].zombieName, position, Quaternion.Euler(Vector3.forward), transform.parent,1,zombieNames[(int)rnd].zombieTier, ElementType.Nature);
			SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(mechaobitGO);
			if (mechaobitGO != null)
			{
				var zombie = mechaobitGO.GetComponent<ZombieLogic>();

				// The zombie is sent underground before it is activated, so it appears by crawling
				// out rather than standing there.
				zombie.DiveUndergroundImmediatelly();
				zombie.CrawlOntoGround(OnSummonedZombieCrawlOntoGround);

				Execute<IActive>(mechaobitGO, null, delegate (IActive x, BaseEventData y)
				{
					x.SetActive(true);
				});
			}
		}
	}
	#endregion

	#region GetRandomLocation
	/// <summary>
	/// Prefers a random unlocked stage point that allows enemy attacks, each with equal chance.
	/// Without a stage area or any such point, it falls back to a random spot in the stage's main
	/// zone.
	/// </summary>
	public Vector3 getRandomLocation()
	{
		if (SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea != null)
		{
			// The candidate list is rebuilt on every call, so unlocking points mid-fight widens
			// the choice at once.
			var movementZone = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea.pointList.FindAll(coordMatch => coordMatch.HasMode(StageModeMask.enemyCanAttack) && coordMatch.isUnlocked);
			if (movementZone.Count > 0)
			{
				return movementZone[UnityEngine.Random.Range(0, movementZone.Count)].position;
			}
		}
		return Rect2D.GetRandomLocation(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 5, -10);
	}
	/// <summary>
	/// Turns the boss a little each frame until it faces the target on the horizontal plane, then
	/// ends. Callers await it so firing waits for the turn.
	/// </summary>
	IEnumerator RotateToTarget(Vector3 position)
	{
		while (true)
		{
			Vector3 lookDirection = position - transform.position;
			// Dropping the height difference keeps the boss upright and turning only around Y.
			lookDirection.y = 0;

			Quaternion lookRotation = Quaternion.LookRotation(lookDirection, Vector3.up); // Get rotation towards target

			if (RotateTo(lookRotation))
				yield break;

			yield return null; // wait till next frame
		}
	}

	/// <summary>
	/// Turns at most rotateSpeed degrees per second. With rotateSpeed 90, a 45 degree turn takes
	/// about half a second.
	/// </summary>
	private bool RotateTo(Quaternion direction)
	{
		float singleStep = rotateSpeed * Time.deltaTime;
		Quaternion newDirection = Quaternion.RotateTowards(transform.rotation, direction, singleStep);
		transform.rotation = newDirection;

		// Finishes when under one degree from the target, so the final sub-degree gap is not
		// closed.
		return Quaternion.Angle(newDirection, direction) < 1;
	}
	#endregion

	#region LaserSpell
	/// <summary>
	/// Adds a void armor effect with a very long duration to the boss.
	/// </summary>
	public void applyVoidArmor()
	{
		BattleEffect beTemp = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.voidArmor, GetComponent<ZombieLogic>().ZombieInstance);
		beTemp.param = new BattleEffect.BasicParam(999999f, 0.99999f);
		// The ignoreImmunity genre is removed from the immunities before the effect is added and
		// restored right after, so the add is not blocked by that immunity.
		Execute<IEffectImmune>(
			this.gameObject, null, delegate (IEffectImmune x, BaseEventData y)
		{
			x.RemoveImmunedEffectGenere(BattleEffectGenre.ignoreImmunity);
		});
		Execute<IEffectable>(
			this.gameObject, null, delegate (IEffectable x, BaseEventData y)
		{
			x.Add(beTemp);
		});
		Execute<IEffectImmune>(
			this.gameObject, null, delegate (IEffectImmune x, BaseEventData y)
		{
			x.AddImmunedEffectGenere(BattleEffectGenre.ignoreImmunity);
		});
	}

	/// <summary>
	/// Checks every frame of the laser spell and puts void armor back whenever it is missing. The
	/// armor watcher starts only if it is not already running.
	/// </summary>
	public IEnumerator LaserReapplyVoidArmor()
	{
		while (isInLaserSpell)
		{
			// If void armor don't exist, reapply one.
			if (!myEffectable.ContainsEffect(BattleEffectName.voidArmor))
			{
				applyVoidArmor();
				if (!isCheckingForVoidArmor)
					StartCoroutine(checkForVoidArmor());
			}

			yield return null;
		}

		// One last check after the laser ends leaves the boss armored when the spell finishes.
		if (!myEffectable.ContainsEffect(BattleEffectName.voidArmor))
		{
			applyVoidArmor();
			if (!isCheckingForVoidArmor)
				StartCoroutine(checkForVoidArmor());
		}
	}

	/// <summary>
	/// Kills each other active zombie one by one, sending a life particle from it to the cannon
	/// muzzle and growing the absorb FX with each kill.
	/// </summary>
	public IEnumerator AbsorbLife()
	{
		// Iterates a copy, so changes to the stage's zombie list during the waits do not affect
		// the loop.
		List<GameObject> currentAlivedZombies = new List<GameObject>(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies);
		// These are ParticleSystem module structs; assigning their properties writes straight to
		// the particle systems.
		var size = ps_AbsorbAmountFX.sizeOverLifetime;
		var rate = ps_AbsorbRateFX.emission;

		for (int i = 0; i < currentAlivedZombies.Count; i++)
		{
			// The shake is triggered for every entry, including skipped ones, but only drained
			// zombies cost a timeNeededPerZombie wait.
			SingleInstance<PinballUtility>.Instance.CameraShake(timeNeededPerZombie, laserCamShakeInten* laserPrepareCamMultiplier, laserCamShakeFreq * laserPrepareCamMultiplier);
			if (currentAlivedZombies[i] != null)
			{
				if (currentAlivedZombies[i] != this.gameObject)
				{
					if (currentAlivedZombies[i].activeSelf)
					{
						GameObject particle = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(absorbLifePrefab, currentAlivedZombies[i].transform.position + Vector3.up);
						particle.GetComponent<FlyLogic>().SetTarget(currentAlivedZombies[i].transform.position + Vector3.up, oozeProjectileSpawnTransform);

						Execute<IDeath>(currentAlivedZombies[i], null, delegate (IDeath x, BaseEventData y)
						{
							x.OnDeath(0, true);
						});
						absorbZombieCount++;
						// After 5 kills, the size is 1.2 + 0.5 = 1.7 and the rate is 10 + 5 = 15,
						// clamped at 3 and 30 respectively.
						size.size = Mathf.Clamp(ps_AbsorbAmount_BaseSize + ps_AbsorbAmount_SizePerLife * absorbZombieCount, ps_AbsorbAmount_BaseSize, ps_AbsorbAmount_MaxSize);
						rate.rateOverTime = Mathf.Clamp(ps_AbsorbRate_BaseRate + ps_AbsorbRate_RatePerLife * absorbZombieCount, ps_AbsorbRate_BaseRate, ps_AbsorbRate_MaxRate);
						yield return new WaitForSeconds(timeNeededPerZombie);
					}
				}
			}
		}
		yield return new WaitForSeconds(2);
	}

	/// <summary>
	/// Arms void armor upkeep, aims near the ship, knocks down and drains the other zombies,
	/// charges for laserChargeTime, then fires ticks whose count and damage grow with the drained
	/// lives.
	/// </summary>
	public IEnumerator spell_FireLaserAtPlayer()
	{
		isInLaserSpell = true;
		// Runs alongside this coroutine and keeps checking isInLaserSpell.
		StartCoroutine(LaserReapplyVoidArmor());

		// The aim point is two units along world -x from the ship.
		yield return RotateToTarget(SingleInstance<BattleController>.Instance.ShipStim.transform.position - (Vector3.right * 2));
		if (OnZombieBeginLaser != null)
			OnZombieBeginLaser.Invoke();

		ps_BeginAbsorb.Play();
		SingleInstance<PinballUtility>.Instance.CameraShake(explodeCamShakeDur, explodeCamShakeInten, explodeCamShakeFreq);

		// Fall down all alive zombies
		for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
		{
			if (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i] != this.gameObject)
			{
				Execute<IFaintable>(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i], null, delegate (IFaintable x, BaseEventData y)
				{
					// Knocked-down zombies stay down for a very long time, and AbsorbLife then
					// kills the active ones.
					x.FallDown(999999f, true, true, FallDownAnimWay.random);
				});
			}
		}

		// Reset before draining, so only this cast's kills count.
		absorbZombieCount = 0;
		yield return StartCoroutine(AbsorbLife());

		ps_SprayPrepare.Play(true);
		SingleInstance<PinballUtility>.Instance.CameraShake(laserChargeTime, laserCamShakeInten * laserPrepareCamMultiplier, laserCamShakeFreq * laserPrepareCamMultiplier);
		yield return new WaitForSeconds(laserChargeTime);
		ps_SprayPrepare.Stop(true);

		laserBlocker previousBlocker = null;
		laserBlocker currentBlocker = null;

		float timer = 0;
		// With laserFireTime 3, 5 lives and timePerLifeAbsorbed 1, the laser fires for 8 seconds,
		// capped at maxLaserFireTime and never below laserFireTime.
		float currentLaserFireTime = Mathf.Clamp(laserFireTime + absorbZombieCount * timePerLifeAbsorbed, laserFireTime, maxLaserFireTime);
		while (timer < currentLaserFireTime)
		{
			// Remembering the last tick's blocker lets its particles stop once a different
			// blocker, or none, takes over.
			previousBlocker = currentBlocker;
			currentBlocker = GetCurrentBlocker();

			if (previousBlocker != currentBlocker && previousBlocker != null)
			{
				previousBlocker.blockedParticleSystem.Stop();
			}
			SingleInstance<PinballUtility>.Instance.CameraShake(1 / laserTicksPerSecond, laserCamShakeInten, laserCamShakeFreq);
			if (currentBlocker == null)
			{
				ps_SprayUnblocked.Play(true);
				StopAllBlockedParticleSystems();

				// if nothing blocks laser, do the tick damage
				Character targetCharacter = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
				// Each unblocked tick deals damagePerTick plus the per-life bonus through
				// DamageCalculator. With 300, 5 lives and 30, the base is 450.
				damageParam.damageMode = DamageMode.fixedValue;
				damageParam.baseDamage = damagePerTick + absorbZombieCount*bonusDamagePerLifeAbsorbed;
				CalculatedDamageData damageData = DamageCalculator.Calculate(characterRef.GetClassInstance(), targetCharacter, 1, gameObject, damageParam);
				Execute<IOnAppyDamage>(SingleInstance<BattleController>.Instance.ShipStim, null, delegate (IOnAppyDamage x, BaseEventData y)
				{
					x.OnApplyDamage(damageData);
				});
			}
			else
			{
				ps_SprayUnblocked.Stop(true);
				currentBlocker.blockedParticleSystem.Play(true);

				// A blocker hit by the laser is sent back to normal over
				// returnDurationWhenLasered, unless its mover is already in the starting state.
				if (currentBlocker.movebetweenPointRef.MyMovingState != MoveBetweenPoints_Ext.MovingState.starting)
					currentBlocker.movebetweenPointRef.returnToNormal(currentBlocker.returnDurationWhenLasered);
			}


			// Time advances in fixed steps: 8 seconds at 4 ticks per second gives 32 ticks, with
			// no wait after the last one.
			timer += 1 / laserTicksPerSecond;


			// stop counting down after the last spell has finished
			if (timer < currentLaserFireTime)
			{
				yield return new WaitForSeconds(1 / laserTicksPerSecond);
			}
		}

		ps_SprayUnblocked.Stop();
		StopAllBlockedParticleSystems();
		// Clearing the flag ends the armor loop's per-frame checks and lets checkForVoidArmor
		// raise OnVoidArmorRemoved again.
		isInLaserSpell = false;
		if (OnZombieFinishLaser != null)
			OnZombieFinishLaser.Invoke();
		yield return new WaitForSeconds(laserFinishPauseTime);
		if (OnFinishLaserSpell != null)
			OnFinishLaserSpell.Invoke();
	}

	/// <summary>
	/// Returns the blocking entry with the highest priority, or null if nothing blocks. On equal
	/// priority the earlier list entry is kept.
	/// </summary>
	public laserBlocker GetCurrentBlocker()
	{
		laserBlocker highestBlocker = null;
		for (int i = 0; i < laserBlockingList.Count; i++)
		{
			if (laserBlockingList[i].IsBlocking)
			{
				// A strict comparison means a later entry replaces the current pick only with a
				// higher priority.
				if (highestBlocker == null || highestBlocker.priority < laserBlockingList[i].priority)
				{
					highestBlocker = laserBlockingList[i];
				}
			}
		}
		return highestBlocker;
	}
	/// <summary>
	/// Stops every blocker's particle system, whether or not it was playing.
	/// </summary>
	public void StopAllBlockedParticleSystems()
	{
		for (int i = 0; i < laserBlockingList.Count; i++)
		{
			laserBlockingList[i].blockedParticleSystem.Stop(true);
		}
	}
	#endregion

	#region FuryMechanics

	/// <summary>
	/// Waits for the battle to start outside a cinematic, shows the fury bar, then fills it over
	/// time and raises OnCannoneerFury at each level up to maxFuryDegree.
	/// </summary>
	public IEnumerator chargeCoroutine()
	{
		chargeRoutineRunning = true;

		// The bar is only shown and filled during live battle; charge does not start during a
		// cinematic.
		yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan && !SingleInstance<BattleController>.Instance.InCinematic);

		spawnFuryBar();

		yield return new WaitUntil(() => ui_zombie_hpBar != null);

		currentCharge = 0;
		// Charge grows by chargeSpeed per second. On reaching chargeMax it resets to 0, the level
		// count rises and listeners receive the new level.
		while (furyValue < maxFuryDegree)
		{
			currentCharge += Time.deltaTime * chargeSpeed;
			ui_zombie_hpBar.bar_special.SetValue(currentCharge);

			// The overflow above chargeMax is dropped on reset rather than carried into the next
			// level.
			if (currentCharge >= chargeMax)
			{
				furyValue++;
				currentCharge = 0;
				ps_OnMaxCharge.Play();
				ps_ChargePersistentFX.Play();
				if (OnCannoneerFury != null)
					OnCannoneerFury(furyValue);
			}

			if (furyValue >= maxFuryDegree)
				yield break;

			yield return null;
		}

		// set to max
		ui_zombie_hpBar.bar_special.SetValue(chargeMax);
		chargeRoutineRunning = false;
	}

	/// <summary>
	/// Reuses the zombie HP bar's special bar as the fury bar, sized to chargeMax and shown empty
	/// at once.
	/// </summary>
	public void spawnFuryBar()
	{
		ui_zombie_hpBar = GetComponent<DamagableZombieLogic>().MyHPBar;
		ui_zombie_hpBar.bar_special.gameObject.SetActive(true);
		ui_zombie_hpBar.bar_special.MaxValue = chargeMax;
		ui_zombie_hpBar.bar_special.SetValue(0);
		ui_zombie_hpBar.bar_special.UpdateInstantly();
	}

	#endregion

	#region applyDamageBonus

	/// <summary>
	/// Registered only during the giddy phase. While isGiddy is set, damage to this boss goes up by
	/// giddyDamageMultiplier, truncated to an int. At 0.5, a 101 hit becomes 151.
	/// </summary>
	private void DamagableZombieLogic_BeforeZombieDamaged(DamagableZombieLogic zombie, ref CalculatedDamageData damageData)
	{
		// Skips damage to any other zombie, since the callback list receives every damaged zombie.
		if (zombie != null && isGiddy)
			if (zombie.gameObject == this.gameObject)
				damageData.damage += (int)(damageData.damage*giddyDamageMultiplier);
	}

	#endregion

	/// <summary>
	/// Polls every quarter second until void armor is gone or no effect component exists. It then
	/// raises OnVoidArmorRemoved, but not while the laser spell runs.
	/// </summary>
	private IEnumerator checkForVoidArmor()
	{
		isCheckingForVoidArmor = true;
		bool isVoidArmored = true;
		// The loop runs at least once, so even if the armor is already gone the event fires after
		// a 0.25-second delay.
		while (isVoidArmored && myEffectable != null)
		{
			isVoidArmored = myEffectable.ContainsEffect(BattleEffectName.voidArmor);
			yield return new WaitForSeconds(0.25f);
		}

		// since fights between this and void armor are usually continuous, i'll force it to only trigger when its not literally in a laser spell
		// mostly for storyboard purposes.
		if (OnVoidArmorRemoved != null && !isInLaserSpell)
			OnVoidArmorRemoved.Invoke();
		isCheckingForVoidArmor = false;
	}

	#region DebugGizmos

	/// <summary>
	/// Shows the three waypoints and their links in the editor, with the current one in red.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		// Editor-only estimate for the base laser: 300 damage × 4 ticks × 3 seconds gives 3600. It
		// leaves out the drained-life bonus and the extra firing time.
		debugLaserTotalDamage = damagePerTick * laserTicksPerSecond * laserFireTime;

		Gizmos.color = Color.white;
		if (leftPosition != null)
			Gizmos.DrawWireSphere(leftPosition.position, 1);
		if (centerPosition != null)
			Gizmos.DrawWireSphere(centerPosition.position, 1);
		if (rightPosition != null)
			Gizmos.DrawWireSphere(rightPosition.position, 1);

		if (leftPosition != null && centerPosition != null)
			Gizmos.DrawLine(leftPosition.position, centerPosition.position);

		if (rightPosition != null && centerPosition != null)
			Gizmos.DrawLine(centerPosition.position, rightPosition.position);

		Gizmos.color = Color.red;
		if (currentPosition != null)
			Gizmos.DrawWireSphere(currentPosition.position, 1.5f);
	}

	/// <summary>
	/// Draws each fixed target group with its averaged aim point, colour-coded to match the name
	/// rules of checkOverrideOozeTransform.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (spellFixedFirePositionList != null && spellFixedFirePositionList.Count > 0)
		{
			for (int i = 0; i < spellFixedFirePositionList.Count; i++)
			{
				if (spellFixedFirePositionList[i] == null)
					continue;
				// Uses the same root-plus-children average as spell_FireCannonAtFixedLocation, so
				// the white line shows the real aim point.
				Vector3 averagePosition = spellFixedFirePositionList[i].position;
				foreach (Transform t in spellFixedFirePositionList[i])
				{
					averagePosition += t.position;
				}
				averagePosition /= spellFixedFirePositionList[i].childCount + 1;

				Gizmos.color = Color.white;
				Gizmos.DrawLine(transform.position, averagePosition);

				Gizmos.color = gizmo_ShootPositionColor(spellFixedFirePositionList[i]);
				Gizmos.DrawLine(spellFixedFirePositionList[i].position, averagePosition);
				Gizmos.DrawWireSphere(spellFixedFirePositionList[i].position, 1f);

				foreach (Transform t in spellFixedFirePositionList[i])
				{
					Gizmos.color = gizmo_ShootPositionColor(t);
					Gizmos.DrawLine(averagePosition, t.position);
					Gizmos.DrawWireSphere(t.position, 1f);
				}
			}
		}
	}

	/// <summary>
	/// Uses the same name tests in the same order as checkOverrideOozeTransform: magenta for
	/// poison, black for void, blue for both and white for no match.
	/// </summary>
	Color gizmo_ShootPositionColor(Transform t)
	{
		if (t.name.ToLower().Contains("poison"))
		{
			return Color.magenta;
		}
		if (t.name.ToLower().Contains("void"))
		{
			return Color.black;
		}
		if (t.name.ToLower().Contains("both"))
		{
			return Color.blue;
		}
		return Color.white;
	}

	#endregion
}
