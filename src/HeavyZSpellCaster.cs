/*
 * Runs a boss's spell casting. Each frame Update starts the first spell that CanCastSpell allows,
 * in a fixed priority order: summon pinball, summon ice mages, throw zombie, smash ground, summon
 * multiple pinballs. Spells are carried out partly by coroutines and partly by animation events
 * (ThrowBallStart/Complete, PrepareThrowZombie, ThrowZombie, RightSmash/LeftSmash,
 * SmashGroundFinish), so the animator must fire those events in order. The flags isCastingSpell,
 * isThrowingZombie and isSmashingGround are shared across these paths, and FinishCastSpell resets
 * them. Ice mage deaths update the boss's movement speed, and once none remain they reopen the
 * incubators. Hero ultimate-skill events supply the ice walls and the bell that ground smashes
 * damage.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeavyZSpellCaster : BasicCharacterSpellCaster
{
	/// <summary>
	/// HandleOnTakeDamage reads this state, which the grab animation sets through
	/// PrepareThrowZombie. A ball hit interrupts a throw in canBreak or canInterrupt; in
	/// unbreakable it is ignored.
	/// </summary>
	public enum PrepareThrowZombieState
	{
		canBreak = 0,
		canInterrupt,
		unbreakable
	}

	private UnityEngine.GameObject pinball;
	private GenericCharacterBody body;
	private BasicCharacterMove movable;
	private HeavyZDamagableLogic damagable;
	private HeavyZLogic logic;
	private IFaintable faintable;
	private IAttackable attackable;
	private IHealth health;

	public UnityEngine.GameObject laserPrefab;
	public UnityEngine.ParticleSystem laserReceiver;
	/// <summary>
	/// SpawnIceMages indexes this array by iceMages.Count, so it needs at least iceMageNum entries.
	/// </summary>
	public UnityEngine.Vector3[] offsets;
	public UnityEngine.GameObject collectiveHP;


	public int serveForce = 1000;
	public Vector3 serveBallForce = new Vector3(0f, 5000f, 10000f);
	public float stopCastSpellDistance = 10f;
	/// <summary>
	/// OnEnable fills this list with one laser per ice mage slot. The laser at index i belongs to
	/// the i-th mage spawned in a wave.
	/// </summary>
	[HideInInspector]
	public List<UnityEngine.GameObject> lasers;

	private float lastCheckIceMageTime;
	private int iceMageElementId = 0;
	/// <summary>
	/// Awake shuffles this list. Each wave takes the next element and wraps at the end, so four
	/// waves use four different elements before any repeats.
	/// </summary>
	private List<ElementType> iceMageElementList = new List<ElementType> { ElementType.Fire, ElementType.Water, ElementType.Electricity, ElementType.Nature };

	// Boss call ice mage
	[UnityEngine.HeaderAttribute("Spawn Ice Mages")]
	public int iceMageNum = 6;
	public float spawnIceMageInterval = 45f;
	public float speedMultiplier = 1.6f;
	public float iceMageHpMultiplier = 0.4f;
	public float oneLaserDuration = 2f;

	/// <summary>
	/// The negative start times make the elapsed-time checks in CanCastSpell pass from the first
	/// frame. For example, with lastIceMageAllDieTime = -99 and an interval of 45, Time.time 0
	/// gives 99, which is at least 45.
	/// </summary>
	private float lastSpawnIceMageTime = -40f;
	private float lastIceMageAllDieTime = -99f;
	/// <summary>
	/// The speed modifier equals baseMoveSpeed * speedMultiplier^mageCount. With 6 mages that is
	/// 0.1 * 1.6^6 ≈ 1.68; with 5 it is ≈ 1.05.
	/// </summary>
	private float baseMoveSpeed = .1f;
	private float CheckIceMageInterval = 1f;
	[HideInInspector]
	public List<UnityEngine.GameObject> iceMages;
	private AttributeModifier icemageSpeedMod;

	// I/O
	public AudioSource s_Audio;
	public AudioClip sfx_chargingLoop;

	// Smash Ground
	public GameObject shockWavePrefab;
	public GameObject shockWaveExplosionPrefab;
	public ParticleSystem leftSmallWave;
	public ParticleSystem rightSmallWave;
	public ParticleSystem leftBigWave;
	public ParticleSystem rightBigWave;
	private List<UnityEngine.GameObject> iceWalls;
	private UnityEngine.GameObject bell;

	[HeaderAttribute("Smash ground")]
	public float smashGroundCharacterDamageMultiplier = .5f;
	public float smashGroundPropDamageMultiplier = 2f;
	public  float smashDelay = 4f;
	private float lastSmashFinishTime = -99f;
	[HideInInspector]
	public bool isSmashingGround = false;

	// Throw Zombie
	[HeaderAttribute("Throw Zombie")]
	public float throwZombieInterval = 5f;
	public float grabZombieRadius = 6f;
	public float prepareThrowZombieTime = 4f;
	public float throwZombieDuration = 2f;
	public float throwZombieHeight = 10f;
	public float explosionDamageMultiplier = 1f;
	public float throwZombieInteruptDamageMultiplier = 0.005f;
	private float lastThrowZombieTime = -99f;

	private string anim_grabZombie_r = "GrabZombie_Right";
	private string anim_grabZombie_l = "GrabZombie_Left";

	public GameObject incubators;
	public GameObject fx_chargeThrow_prefab;
	public GameObject fx_throwZombieExplosion;

	private bool isThrowingZombie = false;
	private UnityEngine.GameObject chosenZombie;
	/// <summary>
	/// Fixed buffer for Physics.OverlapSphereNonAlloc; any overlaps beyond 10 colliders are not
	/// returned.
	/// </summary>
	private Collider[] smallZombies = new Collider[10];
	private GameObject trailPrefab;
	private PrepareThrowZombieState prepareThrowingZombieState;

	private GameObject fx_chargeThrow_instance;
	private bool throwZombieInterrupted = false;

	// Kick Ball
	[HeaderAttribute("Kick Ball")]
	public float kickBallForce = 10000f;
	public float maxKickBallDistance = 5f;

	// Summon multiple pinball
	[HeaderAttribute("Summon Multiple Pinballs")]
	public float summonMultipleBallInterval = 15f;
	private float lastSummonMultipleBallTime = -99f;
	private int summonMultipleBallCount = 0;
	/// <summary>
	/// The spawn count grows with each cast but is capped at 3. The first cast spawns 1 ball, the
	/// second 2, and every later cast 3.
	/// </summary>
	public int summonMultipleBallAmount { get { return Mathf.Min(summonMultipleBallCount, 3); } }
	private bool lastFrameMove = false;

	enum SpellName
	{
		summonPinball,
		summonIceMage,
		throwZombie,
		smashGround,
		summonMultiplePinball
	}
	
	/// <summary>
	/// Caches the sibling components that the spells use and builds one additive speed modifier.
	/// The same modifier object is reused for every ice mage count change.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		body = GetComponent<GenericCharacterBody>();
		movable = GetComponent<BasicCharacterMove>();
		damagable = GetComponent<HeavyZDamagableLogic>();
		logic = GetComponent<HeavyZLogic>();
		faintable = GetComponent<IFaintable>();
		attackable = GetComponent<IAttackable>();
		health = GetComponent<IHealth>();
		icemageSpeedMod = new AttributeModifier(0f, AttributeModifierAlgorithmType.Addition);

		CustomMethods.ShuffleList(iceMageElementList);
	}

	/// <summary>
	/// Subscribes to hero ultimate skills so ice walls and the bell can be captured. Resets the
	/// mage list and instantiates iceMageNum hidden lasers parented to the boss.
	/// </summary>
	void OnEnable()
	{
		UltimateSkill.OnSkillFinished += HandleHeroSkill;
		iceMages = new List<UnityEngine.GameObject>();
		lasers = new List<UnityEngine.GameObject>();
		for (int i = 0; i < iceMageNum; ++i)
		{
			UnityEngine.GameObject laser = UnityEngine.Object.Instantiate(laserPrefab, base.gameObject.transform.position + UnityEngine.Vector3.down, UnityEngine.Quaternion.identity);
			laser.transform.SetParent(transform);
			laser.SetActive(false);
			lasers.Add(laser);
		}
		// The trail object inside the laser prefab serves as the template for the trail attached
		// to thrown zombies.
		trailPrefab = laserPrefab.GetComponentInChildren<TrailRenderer>().gameObject;
	}

	void OnDisable()
	{
		// Unsubscribes from the static event so a disabled caster stops receiving hero skills.
		UltimateSkill.OnSkillFinished -= HandleHeroSkill;
	}
	
	private void Update()
	{
		// An interruption ends any spell in progress and blocks new casts for this frame.
		if (IsInterrupted)
		{
			if (isCastingSpell)
			{
				FinishCastSpell();
			}
			return;
		}

		if (isCastingSpell)
			return;

		// The else-if chain means at most one spell starts per frame, and earlier entries win when
		// several are castable.
		if (CanCastSpell((int)SpellName.summonPinball))
		{
			StartCastSpell((int)SpellName.summonPinball);
		}
		else if (CanCastSpell((int)SpellName.summonIceMage))
		{
			StartCastSpell((int)SpellName.summonIceMage);
		}
		else if (CanCastSpell((int)SpellName.throwZombie))
		{
			StartCastSpell((int)SpellName.throwZombie);
		}
		else if (CanCastSpell((int)SpellName.smashGround))
		{
			StartCastSpell((int)SpellName.smashGround);
		}
		else if (CanCastSpell((int)SpellName.summonMultiplePinball))
		{
			StartCastSpell((int)SpellName.summonMultiplePinball);
		}
	}

	public override void SetActive(bool active)
	{
		base.SetActive(active);
		// Activation spawns the boss's single pinball from the pool and hides it. The
		// summonPinball spell is castable only while that ball exists and is inactive.
		if (active)
		{
			// spawn pinball
			var param = new SpawnPinballParam();
			param.name = "heavyZ";
			param.owner = characterRef.GetClassInstance(); ;
			pinball = Singleton<PinballPool>.Instance.Spawn(param);
			pinball.SetActive(false);
		}
	}

	// Event
	public void HandleOnTakeDamage(CalculatedDamageData damageData)
	{
		// if is throwing zombie, check if break it;
		if (isThrowingZombie && damageData.source != null && CustomMethods.HasLayer(damageData.source, GlobalSettings.ballLayer))
		{
			// This only runs when the damage source is on the ball layer during a throw. Setting
			// the flag and firing "trigThrow" early leads to ThrowZombie with
			// throwZombieInterrupted true: the boss takes self-damage and the zombie lands near
			// the stage unharmed.
			if (prepareThrowingZombieState == PrepareThrowZombieState.canInterrupt
					|| prepareThrowingZombieState == PrepareThrowZombieState.canBreak)
			{
				throwZombieInterrupted = true;
				GetComponentInChildren<Animator>().SetTrigger("trigThrow");
			}
		}
	}

	/// <summary>
	/// Only the z distance is compared. For example, a ship at z 0 and the boss at z 8 with a
	/// threshold of 10 returns true, which blocks ice mages, zombie throws and ground smashes.
	/// </summary>
	public bool TooCloseToShip
	{
		get
		{
			Vector3 shipPos = SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
			return (Mathf.Abs(shipPos.z - transform.position.z) <= stopCastSpellDistance);
		}
	}
	public override bool CanCastSpell(int spellID)
	{	
		if (GetComponent<HeavyZDamagableLogic>().IsDead)
			return false;

		switch (spellID)
		{
			case (int)SpellName.summonPinball:
				// The first pinball is served only at rage level 0 and outside the base cooldown,
				// and only while it is not already in play.
				return pinball != null
					&& !pinball.activeInHierarchy
					&& damagable.CurrentRageLevel == 0
					&& !InCoolDown;
			case (int)SpellName.summonIceMage:

				// Ice mages come only at heavyZRageLevel 1, at least spawnIceMageInterval seconds
				// after the previous wave fully died, never during a throw, and only when no mage
				// is alive.
				if (damagable.heavyZRageLevel != 1 || Time.time - lastIceMageAllDieTime < spawnIceMageInterval || isThrowingZombie)
					return false;

				if (TooCloseToShip)
					return false;

				if (iceMages.Count > 0)
				{
					return false;
				}

				return true;
			case (int)SpellName.throwZombie:
				// Throws share rage level 1 with mage waves but need every mage dead, so throws
				// fill the gaps between waves.
				if (Time.time - lastThrowZombieTime < throwZombieInterval || damagable.heavyZRageLevel != 1)
				{
					return false;
				}

				// forbid if too close to heromodel
				if (TooCloseToShip)
					return false;
				// check if icemages are alive
				if (iceMages.Count > 0)
					return false;

				return true;
			case (int)SpellName.smashGround:
				// A smash needs living mages and smashDelay seconds since both the wave spawn and
				// the previous smash. For example, with a delay of 4 and a wave at t=10, the
				// earliest smash is just after t=14.
				if (isSmashingGround || iceMages.Count <= 0 || TooCloseToShip || Time.time - lastSpawnIceMageTime <= smashDelay || Time.time - lastSmashFinishTime <= smashDelay)
					return false;
				return true;
			case (int)SpellName.summonMultiplePinball:
				// At rage level 2 or above, multiple balls are summoned once per
				// summonMultipleBallInterval.
				if (damagable.CurrentRageLevel < 2 || Time.time - lastSummonMultipleBallTime <= summonMultipleBallInterval)
					return false;
				return true;
		}
		return false;
	}

	public override void StartCastSpell(int spellID = 0)
	{
		switch (spellID)
		{
			case (int)SpellName.summonPinball:
				// The summonPinball branch does not set isCastingSpell, so the animation events
				// carry the cast.
				lastCastSpellTIme = Time.time;
				SpawnBall();
				break;
			case (int)SpellName.summonIceMage:
				lastSpawnIceMageTime = Time.time;
				// isCastingSpell stays false during the mage wave so Update can still choose other
				// spells, such as smash ground, while the mages are alive.
				isCastingSpell = false;
				StartCoroutine(SpawnIceMages());
				break;
			case (int)SpellName.throwZombie:
				lastThrowZombieTime = Time.time;
				// The flag is set before GrabZombie, because GrabZombie may call FinishCastSpell
				// immediately when no zombie is in reach.
				isCastingSpell = true;
				GrabZombie();
				break;
			case ((int)SpellName.smashGround):
				SmashGround();
				break;
			case ((int)SpellName.summonMultiplePinball):
				SummonMultipleBall();
				break;
		}
	}

	public override void FinishCastSpell()
	{
		isCastingSpell = false;
		// A zombie still held at this point was never thrown, for example after an interruption.
		// It is moved to the stage and killed so it does not stay attached to the hand.
		if (isThrowingZombie)
		{
			isThrowingZombie = false;

			if (chosenZombie != null)
			{
				chosenZombie.transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);
				ExecuteEvents.Execute<IDeath>(chosenZombie, null, (x, y) => x.OnDeath(0, true));
				ExecuteEvents.Execute<IDeath>(chosenZombie, null, (x, y) => x.OnDisappear());
				chosenZombie = null;
			}
			prepareThrowingZombieState = PrepareThrowZombieState.unbreakable;
			if (fx_chargeThrow_instance != null)
			{
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_chargeThrow_instance);
				fx_chargeThrow_instance = null;
			}
			// Restores the normal hit degree that the cast raised to super.
			ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.heavy);
		}
		if (isSmashingGround)
		{
			isSmashingGround = false;
			GetComponentInChildren<Animator>().SetTrigger("trigIdle");
			// Stamping the finish time restarts the smashDelay gap that CanCastSpell checks.
			lastSmashFinishTime = Time.time;
			ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.heavy);
		}
	}

	void SmashGround()
	{
		isSmashingGround = true;
		isCastingSpell = true;
		// The boss uses the super hit degree for the whole smash, and FinishCastSpell or
		// SmashGroundFinish restores heavy.
		ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.super);
		if (iceWalls != null)
		{
			// Walls destroyed since capture compare equal to null and are pruned before
			// DamageIceWall picks random indexes.
			iceWalls.RemoveAll(item => item == null);
		}
		GetComponentInChildren<Animator>().Play("SmashGroundHurt");
	}

	/// <summary>
	/// Each iteration picks a random index. A live wall is killed and removed; a null slot uses up
	/// that iteration without being removed.
	/// </summary>
	private void DamageIceWall(int count)
	{
		if (iceWalls == null)
			return;

		for(int i = 0;i < count; ++i)
		{
			if(iceWalls.Count <= 0)
			{
				break;
			}

			int index = UnityEngine.Random.Range(0, iceWalls.Count);
			if(iceWalls[index] != null)
			{
				iceWalls[index].GetComponent<DamagableStaticPropLogic>().OnDeath(0, true);
				iceWalls.RemoveAt(index);
			}
		}
	}

	private void DamageBell(float damageMultiplier)
	{
		if (bell == null)
			return;
		// Damage is computed with smashGroundPropDamageMultiplier and a null defender, then
		// delivered to the bell through IOnAppyDamage.
		var damageData = DamageCalculator.Calculate(characterRef.GetClassInstance(), null, smashGroundPropDamageMultiplier, gameObject);
		ExecuteEvents.Execute<IOnAppyDamage>(bell, null, (x, y) => x.OnApplyDamage(damageData));
	}

	public void RightSmash(int order)
	{
		// Animation event; ignored unless a smash is in progress, so late events after a finish or
		// interrupt do nothing.
		if (!isSmashingGround)
			return;

		DamageIceWall(2);

		DamageBell(0.5f);
		
		rightSmallWave.Play();
		// Every hit breaks up to two walls and damages the bell. Only orders divisible by 3 (0, 3,
		// 6…) add the big wave and a shockwave on the ship; for example, order 4 plays the small
		// wave only.
		if (order % 3 == 0)
		{
			StartCoroutine(ShockWaveDamageHero(true));
			rightBigWave.Play();
		}
		SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 1f, 30, 0, false);
	}

	public void LeftSmash(int order)
	{
		if (!isSmashingGround)
			return;

		DamageIceWall(2);

		DamageBell(0.5f);

		leftSmallWave.Play();
		if (order % 3 == 0)
		{
			// Same as RightSmash, but the left-hand effects play.
			StartCoroutine(ShockWaveDamageHero(false));
			leftBigWave.Play();
		}
		SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 1f, 30, 0, false);
	}

	IEnumerator ShockWaveDamageHero(bool rightHand)
	{
		// After 0.2 s, damage is applied to the ship against the current hero, and an explosion is
		// spawned under the ship at y 0.1.
		yield return new WaitForSeconds(0.2f);
		var damageData = DamageCalculator.Calculate(characterRef.GetClassInstance(), Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, smashGroundCharacterDamageMultiplier, gameObject);
		ExecuteEvents.Execute<IOnAppyDamage>(SingleInstance<BattleController>.Instance.ShipStim, null, (x, y) => x.OnApplyDamage(damageData));
		Vector3 pos = SingleInstance<BattleController>.Instance.ShipStim.transform.position;
		pos.y = 0.1f;
		Instantiate(shockWaveExplosionPrefab, pos, shockWaveExplosionPrefab.transform.rotation);
	}

	public void SmashGroundFinish()
	{
		// End-of-smash animation event. It clears the flags and, if mages remain, restarts the
		// receiver charge effect for the next smashDelay.
		isCastingSpell = false;
		isSmashingGround = false;
		lastSmashFinishTime = Time.time;
		if(iceMages.Count > 0)
		{
			StartCoroutine(LaserReceiverCharging(smashDelay));
		}
		ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.heavy);
	}

	void HandleHeroSkill(UltimateSkill skill)
	{
		// Keeps references to the walls and bell created by hero skills so ground smashes can
		// damage them.
		if (skill is UltimateSkill_IceWall)
		{
			UltimateSkill_IceWall icewall = (UltimateSkill_IceWall)skill;
			iceWalls = icewall.IcewallList;
		}
		else if (skill is UltimateSkill_BlackSmith)
		{
			UltimateSkill_BlackSmith bigsword = (UltimateSkill_BlackSmith)skill;
			bell = bigsword.BellInstance;
		}
	}

	IEnumerator SpawnIceMages()
	{
		// The boss cannot be stimulated and the incubators are off while a wave is alive;
		// OnIceMageDie restores both.
		logic.canStimulated = false;
		lastSpawnIceMageTime = Time.time;
		incubators.SetActive(false);
		ElementType element = iceMageElementList[iceMageElementId];
		Color eColor = ElementColor.GetElementColor(element);
		// The wave colour is the element colour with alpha 100/255, used for the laser trails and
		// the receiver particles.
		Color tint = new Color(eColor.r, eColor.g, eColor.b, 100f / 255);
		++iceMageElementId;
		if (iceMageElementId >= iceMageElementList.Count)
			iceMageElementId = 0;
		// Elite and solo difficulties spawn tier 2 mages; every other difficulty spawns tier 1.
		int tier = (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo) ? 2 : 1;

		// Fills the list up to iceMageNum. The offset index equals the current count, so mage i
		// uses offsets[i].
		while (iceMages.Count < iceMageNum)
		{
			// spawn clamped within the round edges
			Vector3 position = transform.position;
			// x is set to 0 so spawns line up from the arena centre at the boss's y and z before
			// the offset; the result is then clamped into the stage's main zone.
			position.x = 0;
			Vector3 spawnPosition = position + offsets[iceMages.Count];
			Rect2D.ClampVector3(ref spawnPosition, SingleInstance<BattleController>.Instance.CurrentStage.MainZone);

			var ice = Singleton<ZombiePool>.Instance.Spawn("IceMage", spawnPosition, Quaternion.identity,
			SingleInstance<BattleController>.Instance.CurrentStage.transform,
			iceMageHpMultiplier, tier, element);
			ZombieLogic ice_logic = ice.GetComponent<ZombieLogic>();
			ice_logic.CrawlOntoGround(OnZombieCrawledOnToGround);
			// New mages are frozen, immobile and non-attacking until OnZombieCrawledOnToGround
			// activates them and targets the ship.
			ice_logic.FreezeRigidbody();
			ice.GetComponent<IMovable>().IsMovable = false;
			ice.GetComponent<IAttackable>().IsAttackable = false;
			var damagable = ice.GetComponent<DamagableZombieLogic>();
			damagable.delegateOnDeath += OnIceMageDie;
			// drop rate +10% on each mage
			var dropItem = ice.GetComponent<DropItemLogic>().dropItemOnDeathList[1];
			dropItem.dropRate += 0.1f;
			ice.GetComponent<DropItemLogic>().dropItemOnDeathList[1] = dropItem;
			iceMages.Add(ice);
			// After Add, Count - 1 is the new mage's index, which pairs it with its own laser.
			lasers[iceMages.Count - 1].GetComponentInChildren<TrailRenderer>().material.SetColor("_TintColor", tint);
			StartCoroutine(EmitLaser(lasers[iceMages.Count - 1], ice));
		}
		yield return new WaitForSeconds(3f);
		// modify move speed
		icemageSpeedMod.SetValue(baseMoveSpeed * Mathf.Pow(speedMultiplier, iceMages.Count));
		characterRef.GetClassInstance().GetAttribute((int)CharacterAttributeName.MovementSpeed).AddModifier(icemageSpeedMod);
		movable.IsMovable = true;

		
		GetComponentInChildren<Animator>().ResetTrigger("trigIdle");
		GetComponentInChildren<Animator>().SetTrigger("trigWalk");

		laserReceiver.startColor = tint;
		laserReceiver.Play();
		// Starts the receiver's stepped charge effect and the looping charge sound that
		// OnIceMageDie stops.
		StartCoroutine(LaserReceiverCharging(smashDelay));
		AudioManager.PlayAudio(s_Audio, sfx_chargingLoop, true);
	}

	IEnumerator LaserReceiverCharging(float duration)
	{
		// Splits the duration into five steps with emission rates 1, 3, 5, 7 and 9. For example, a
		// duration of 4 gives 0.8 s per step.
		float levelCount = 5;
		float levelDuration = duration / levelCount;
		var em = laserReceiver.emission;
		for (int i = 0;i < levelCount; ++i)
		{
			em.rate = new ParticleSystem.MinMaxCurve(2 * i + 1);
			yield return new WaitForSeconds(levelDuration);
		}
	}

	IEnumerator EmitLaser(UnityEngine.GameObject laser, UnityEngine.GameObject iceMage)
	{
		// After 1 s, the laser repeats a flight while its mage is alive. startPos stays fixed at
		// the mage's first position.
		yield return new WaitForSeconds(1f);
		Vector3 startPos = iceMage.transform.position + Vector3.up;
		laser.transform.position = startPos;
		laser.SetActive(true);
		while (iceMage != null && iceMage.activeInHierarchy && !iceMage.GetComponent<IHealth>().IsDead)
		{
			// The laser snaps to the boss and then to the mage for one frame each, before the arc
			// begins.
			laser.transform.position = gameObject.transform.position + Vector3.down;
			yield return null;
			laser.transform.position = iceMage.transform.position + Vector3.down; 
			yield return null;

			float ratio = 0f;
			// Quadratic Bezier from the mage to 5 units above the boss, with its control point 6
			// units above the midpoint, lasting oneLaserDuration seconds. The alive check runs
			// only between flights, so a flight in progress completes.
			while (ratio < 1f)
			{
				Vector3 heavyZHeadTop = transform.position + Vector3.up * 5;
				laser.transform.position = BezierCurve.GetPoint(startPos, (heavyZHeadTop + startPos) / 2+ Vector3.up * 6, heavyZHeadTop, ratio);
				ratio += Time.deltaTime / oneLaserDuration;
				yield return null;
			}
		}
		laser.SetActive(false);
	}

	private void OnIceMageDie(DamagableLogic zombie)
	{
		// Unsubscribes and adds another 0.1 to the drop rate at index 1 before the drop happens.
		zombie.delegateOnDeath -= OnIceMageDie;
		// drop rate +10% on each mage
		var dropItem = zombie.GetComponent<DropItemLogic>().dropItemOnDeathList[1];
		dropItem.dropRate += 0.1f;
		zombie.GetComponent<DropItemLogic>().dropItemOnDeathList[1] = dropItem;
		// The mage is removed only while the boss lives, so a dead boss keeps its list.
		if (!GetComponent<HeavyZDamagableLogic>().IsDead)
		{
			iceMages.Remove(zombie.gameObject);
		}

		if (iceMages.Count != 0)
		{
			// The speed is recomputed from the remaining count. For example, going from 6 to 5
			// mages drops it from about 1.68 to 1.05.
			icemageSpeedMod.SetValue(baseMoveSpeed * Mathf.Pow(speedMultiplier, iceMages.Count));
			characterRef.GetClassInstance().GetAttribute((int)CharacterAttributeName.MovementSpeed).AddModifier(icemageSpeedMod);
		}
		else
		{
			// Speed modifiers are cleared and movement is stopped only when the boss is not too
			// close to the ship.
			if (!TooCloseToShip)
			{
				characterRef.GetClassInstance().GetAttribute((int)CharacterAttributeName.MovementSpeed).ClearModifier();
				movable.isMovable = false;
			}
			logic.canStimulated = true;
			// Starts the spawnIceMageInterval wait for the next wave.
			lastIceMageAllDieTime = Time.time;
			GetComponentInChildren<Animator>().ResetTrigger("trigWalk");
			GetComponentInChildren<Animator>().SetTrigger("trigIdle");
			FinishCastSpell();
			laserReceiver.Stop();
			incubators.SetActive(true);
			foreach (ZombieSpawnerLogic zsl in incubators.GetComponentsInChildren<ZombieSpawnerLogic>())
			{
				zsl.SetActive(true);
			}
			AudioManager.Stop(s_Audio);
			// Backdating by 3 s means a throw becomes castable 2 s later with the default 5 s
			// interval.
			lastThrowZombieTime = Time.time - 3f;
		}
	}

	void OnZombieCrawledOnToGround(ZombieLogic zombie)
	{
		// Callback from CrawlOntoGround that activates the mage and sets the ship as its attack
		// target.
		ExecuteEvents.Execute<IActive>(zombie.gameObject, null, (x, y) => x.SetActive(true));
		ExecuteEvents.Execute<IAttackable>(zombie.gameObject, null, (x, y) => x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim.gameObject));
	}
	
	void GrabZombie()
	{
		bool rightHand = true;
		// search for smallZombies

		int len = Physics.OverlapSphereNonAlloc(transform.position, grabZombieRadius, smallZombies, GlobalSettings.enemyLayer);
		for (int i = 0; i < len; ++i)
		{
			if (smallZombies[i].gameObject == gameObject)
				continue;
			BasicCharacterMeleeAttack attack = smallZombies[i].GetComponent<BasicCharacterMeleeAttack>();
			if (attack != null )
			{
				chosenZombie = smallZombies[i].gameObject;
				break;
			}
		}
		// With nothing to grab, the cast ends at once. lastThrowZombieTime was already set, so the
		// next attempt waits the full interval.
		if (chosenZombie == null)
		{
			FinishCastSpell();
			return;
		}

		// A zombie with a smaller x than the boss goes to the left hand. The right hand plays its
		// state directly; the left hand uses a trigger.
		if (chosenZombie.transform.position.x - gameObject.transform.position.x < 0)
		{
			rightHand = false;
		}

		isThrowingZombie = true;
		GetComponentInChildren<Animator>().ResetTrigger("trigGrabLeft");
		GetComponentInChildren<Animator>().ResetTrigger("trigThrow");
		if (rightHand)
		{
			GetComponentInChildren<Animator>().Play(anim_grabZombie_r);
		}
		else
		{
			GetComponentInChildren<Animator>().SetTrigger("trigGrabLeft");
		}

		Transform hand = rightHand ? GetComponent<GenericCharacterBody>().rightHand : GetComponent<GenericCharacterBody>().leftHand;

		/* LOGIC */
		throwZombieInterrupted = false;
		lastThrowZombieTime = Time.time;
		// The held zombie gets a long faint, no collider, kinematic physics, a zeroed hand-local
		// transform, cleared effects and long invulnerability. The interrupted branch of
		// ThrowZombieCoroutine undoes these.
		ExecuteEvents.Execute<IFaintable>(chosenZombie, null, (x, y) => x.EnterFaint(999999));
		chosenZombie.GetComponent<Collider>().enabled = false;
		chosenZombie.GetComponent<Rigidbody>().isKinematic = true;
		
		chosenZombie.transform.SetParent(hand);
		chosenZombie.transform.localPosition = Vector3.zero;
		chosenZombie.transform.localRotation = Quaternion.identity;
		ExecuteEvents.Execute<IEffectable>(chosenZombie, null, (x, y) => x.KillAll());
		ExecuteEvents.Execute<IInvulnerable>(chosenZombie, null, (x, y) => x.EnterInvulnerable(100000000f));
		ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.super);


	}

	// Animation Event
	public void PrepareThrowZombie(PrepareThrowZombieState state, bool rightHand)
	{
		// Animation event. Entering canBreak spawns the charge effect once at the chosen hand,
		// with a particle lifetime matching prepareThrowZombieTime.
		prepareThrowingZombieState = state;
		
		if (state == PrepareThrowZombieState.canBreak)
		{
			if (fx_chargeThrow_instance == null && fx_chargeThrow_prefab != null)
			{
				Transform hand = rightHand ? GetComponent<GenericCharacterBody>().rightHand : GetComponent<GenericCharacterBody>().leftHand;
				fx_chargeThrow_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_chargeThrow_prefab, Vector3.zero, hand);
				fx_chargeThrow_instance.transform.localPosition = Vector3.zero;
				fx_chargeThrow_instance.GetComponent<ParticleSystem>().startLifetime = prepareThrowZombieTime;
				fx_chargeThrow_instance.GetComponent<ParticleSystem>().Play();
			}
		}
	}

	// Animation Event
	public void PrepareThrowZombieFinished(bool rightHand)
	{
		// From here until the throw, ball hits no longer interrupt.
		prepareThrowingZombieState = PrepareThrowZombieState.unbreakable;
	}

	// Animation Event
	public void ThrowZombie(bool rightHand)
	{
		if (chosenZombie != null)
		{
			// Releases the zombie to physics and the stage, returns the charge effect to the pool,
			// and lets the coroutine fly it.
			ExecuteEvents.Execute<IFaintable>(chosenZombie, null, (x, y) => x.BlowIntoAir(99f));
			chosenZombie.GetComponent<Rigidbody>().isKinematic = false;
			chosenZombie.transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);

			if (fx_chargeThrow_instance != null)
			{
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_chargeThrow_instance);
				fx_chargeThrow_instance = null;
			}

			StartCoroutine(ThrowZombieCoroutine(chosenZombie));
		}

		// chosenZombie and isThrowingZombie are cleared before FinishCastSpell, so its branch that
		// kills a held zombie skips the zombie just thrown.
		chosenZombie = null;
		isThrowingZombie = false;
		FinishCastSpell();
		ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.heavy);
	}

	IEnumerator ThrowZombieCoroutine(GameObject _chosenZombie)
	{
		float duration = 0;

		Vector3 startPos = _chosenZombie.transform.position;
		// The default target is the ship plus 0.5 up, replaced by the boss's attack target when
		// one is set.
		Vector3 endPos = SingleInstance<BattleController>.Instance.ShipStim.transform.position + Vector3.up * 0.5f;
		if (attackable.AttackTarget != null)
		{
			endPos = attackable.AttackTarget.transform.position + Vector3.up * 0.5f;
		}
		else
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
				Debug.LogError("Attack target is missing during throwing zombie.");
		}
		// The control point sits throwZombieHeight above the midpoint. It is computed before an
		// interruption moves endPos, so the arc's peak stays over the original path.
		Vector3 midPos = ((startPos + endPos) / 2) + Vector3.up * throwZombieHeight;

		GameObject trail = null;
		if (throwZombieInterrupted)
		{
			var selfDamageData = CalculatedDamageData.One;
			// Self-damage is round(multiplier * MaxHP). For example, 0.005 * 20000 gives 100,
			// flagged as a counter.
			selfDamageData.damage = Mathf.RoundToInt(throwZombieInteruptDamageMultiplier * health.MaxHP);
			selfDamageData.isCounter = true;
			ExecuteEvents.Execute<IOnAppyDamage>(gameObject, null, (x, y) => x.OnApplyDamage(selfDamageData));
			// The interrupted landing point is 12 units behind the stage centre, with an integer x
			// offset from -4 to 3.
			endPos = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + new Vector3(UnityEngine.Random.Range(-4, 4), 0, -12);
		}
		else
		{
			trail = Instantiate(trailPrefab, _chosenZombie.transform.position, Quaternion.identity);
			trail.transform.parent = _chosenZombie.transform;
			trail.transform.localPosition += Vector3.up * 0.5f;
			trail.GetComponent<TrailRenderer>().time = 0.8f;
		}


		yield return new WaitUntil(() =>
		{
			// The flight lasts throwZombieDuration, plus 1 s when interrupted. With a 2 s
			// duration, an interrupted flight runs 3 s and passes ratios up to 1.5.
			if (duration >= throwZombieDuration + (!throwZombieInterrupted ? 0 : 1))
				return true;
			_chosenZombie.transform.position = BezierCurve.GetPoint(startPos, midPos, endPos, duration / throwZombieDuration);
			duration += Time.deltaTime;
			return false;
		});
		yield return null;
		// An interrupted zombie returns to normal play: it loses invulnerability and effects,
		// stands up, and regains its collider and physics.
		if (throwZombieInterrupted)
		{
			ZombieLogic logic = _chosenZombie.GetComponent<ZombieLogic>();
			ExecuteEvents.Execute<IInvulnerable>(_chosenZombie, null, (x, y) => x.ExitInvulnerable());
			ExecuteEvents.Execute<IEffectable>(_chosenZombie, null, (x, y) => x.KillAll());
			ExecuteEvents.Execute<IFaintable>(_chosenZombie, null, (x, y) => x.ExitFaint());
			ExecuteEvents.Execute<CharacterAnim>(_chosenZombie, null, (x, y) => x.OnAnimStandUp());
			_chosenZombie.GetComponent<Collider>().enabled = true;
			_chosenZombie.GetComponent<Rigidbody>().isKinematic = false;
		}
		else
		{
			if (trail != null)
				Destroy(trail);
			if (fx_throwZombieExplosion != null)
				Instantiate(fx_throwZombieExplosion, _chosenZombie.transform.position, fx_throwZombieExplosion.transform.rotation);
			// When the ship is the target, damage is calculated against the current hero;
			// otherwise a null defender is used and damage goes to the attack target. The zombie
			// then dies and disappears.
			if(attackable.AttackTarget == SingleInstance<BattleController>.Instance.ShipStim)
			{
				var damageData = DamageCalculator.Calculate(characterRef.GetClassInstance(), Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero,
				explosionDamageMultiplier, _chosenZombie);
				ExecuteEvents.Execute<IOnAppyDamage>(SingleInstance<BattleController>.Instance.ShipStim, null, (x, y) => x.OnApplyDamage(damageData));
			}
			else
			{
				CalculatedDamageData damageData =	DamageCalculator.Calculate(characterRef.GetClassInstance(), null, explosionDamageMultiplier, _chosenZombie);
				ExecuteEvents.Execute<IOnAppyDamage>(GetComponent<IAttackable>().AttackTarget, null, (x, y) => x.OnApplyDamage(damageData));
			}
			ExecuteEvents.Execute<IDeath>(_chosenZombie, null, (x, y) => x.OnDeath(0, true));
			ExecuteEvents.Execute<IDeath>(_chosenZombie, null, (x, y) => x.OnDisappear());
		}
	}

	private void SpawnBall()
	{
		// The collider stays off for 1.5 s so the ball does not collide while the throw animation
		// carries it; ThrowBall then fires ThrowBallStart and ThrowBallComplete.
		pinball.GetComponent<Collider>().enabled = false;
		StartCoroutine(HandlePinballCollider());
		GetComponentInChildren<Animator>().Play("ThrowBall");
		ExecuteEvents.Execute<IFaintable>(gameObject, null, (x,y) => x.MyHitDegree = HitDegree.super);
	}

	public void KillBall()
	{
		if(pinball != null && pinball.activeInHierarchy)
		{
			pinball.GetComponent<PinballHeavyZGameLogic>().OnDisappear();
		}
	}

	// Animation Event
	public void ThrowBallStart()
	{
		// Animation event that shows the ball in the right hand as kinematic so it follows the
		// hand.
		if (pinball != null && !pinball.activeInHierarchy)
		{
			pinball.SetActive(true);
			pinball.transform.SetParent(body.rightHand);
			pinball.transform.localPosition = Vector3.zero;
			pinball.GetComponent<Rigidbody>().isKinematic = true;
		}
	}

	// Animation Event
	public void ThrowBallComplete()
	{
		if(pinball != null && pinball.activeInHierarchy)
		{
			// Returns the ball to the stage and serves it with serveBallForce.
			// ForceMode.Acceleration makes the push independent of the ball's mass.
			pinball.transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);
			pinball.GetComponent<Rigidbody>().isKinematic = false;
			pinball.GetComponent<Rigidbody>().AddForce(serveBallForce, ForceMode.Acceleration);
		}
		ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.MyHitDegree = HitDegree.heavy);
	}

	private IEnumerator HandlePinballCollider()
	{
		yield return new WaitForSeconds(1.5f);
		pinball.GetComponent<Collider>().enabled = true;
	}

	// summon multiple pinball
	void SummonMultipleBall()
	{
		lastSummonMultipleBallTime = Time.time;
		// The counter increments before spawning, so the first cast already spawns one ball.
		summonMultipleBallCount++;
		var param = new SpawnPinballParam();
		param.name = "heavyZ";
		param.owner = characterRef.GetClassInstance();
		param.onGround = false;
		for (int i = 0; i < summonMultipleBallAmount; ++i)
		{
			// Balls spawn in the air, 20 units along -z from the stage centre, then randomised
			// horizontally by CustomMethods.
			Vector3 position = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 20;
			position = CustomMethods.RandomHorizontalPointInsideUnit(position, 2f, 20);
			param.position = position;
			var ball = Singleton<PinballPool>.Instance.Spawn(param);
		}
	}

	public void StartKickBall()
	{
		// The kick animation starts only while the boss is not fainted.
		if (!faintable.InFaint)
		{
			ExecuteEvents.Execute<HeavyzAnimLogic>(gameObject, null, (x, y) => x.OnAnimKickball(true));
		}
	}

	public void KickBall()
	{
		// check distance
		if (pinball != null && pinball.activeSelf)
		{
			// The squared distance is compared with maxKickBallDistance, so a value of 5 means a
			// reach of about 2.24 units. The push direction is flattened to the horizontal plane.
			if(Vector3.SqrMagnitude(transform.position - pinball.transform.position) <= maxKickBallDistance)
			{
				Vector3 dir = pinball.transform.position - transform.position;
				dir.y = 0;
				dir = dir.normalized;
				pinball.GetComponent<Rigidbody>().AddForce(dir * kickBallForce, ForceMode.Force);
			}
		}
	}
}
