/*
 * Marks zombies that the ball hits directly or that enter its trailing sphere trigger, attaching a
 * pooled beacon and a color mod to each. After a delay it shrinks every marked zombie, moves it to
 * a hole beacon placed at the ball or at a random stage point, grows it back and damages it. The
 * first mark of a cycle starts timerCoroutine. That coroutine places the hole, waits
 * calculatedTeleportDuration and then starts teleportAll, which runs one teleport coroutine per
 * zombie and then clears the shared zombieTimePairs, beaconList and counters. The Level setter
 * derives all per-level values, including the slow data that marking reads at level 3 and above.
 * At level 6 and above, marked zombies also lose a share of their HP on an interval, and at level
 * 10 damage to the ship shrinks with the number of marked zombies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_TeleportBeacon : BallModifier
{
	[Header("FX")]
	public GameObject TeleportFX;
	public GameObject ZombieTeleportBeacon;
	public Vector3 zombieBeaconOffset;
	public GameObject BallTeleportBeacon_Hole;
	public Vector3 ballBeaconOffset_Hole;
	public EffectableObjectColorMod zombieColorModWhenTeleporting;
    public GameObject aoeFXPrefab;
	[Header("Audio")]
	public AudioClip audio_mark;
	public AudioClip audio_shrink;
	public AudioClip audio_grow;
	public AudioClip audio_restored;
	/// <summary>
	/// These flags make the shrink, grow and restored sounds play once per wave, even though one
	/// teleport coroutine runs per zombie. They are reset at the end of timerCoroutine and in
	/// OnDisable.
	/// </summary>
	private bool playingShrink;
	private bool playingGrow;
	private bool playingRestored;
	[Header("Level 1-5")]
    public teleportMechanic TeleportMechanic;
	public float baseTeleportDuration;
	public float teleportDurationPerLevel;
    protected float baseCooldownPerZombie;
	protected float cooldownPerZombiePerLevel;
	protected float baseTeleportCount = 1000;	// overwritten in Level property to be large value
	protected float teleportCountPerLevel = 1000;
    protected float baseBonusCount = 1000;
	protected float bonusCountperLevel = 1000;
    /// <summary>
    /// Only used to lengthen the hole beacon's lifetime, which gets twice this value added.
    /// </summary>
    public float teleportationDelay;
	public bool attemptSmoothTeleportation;
	public float shrinkTime;
	public float limboTime;
	public float growTime;
	public float baseDamageToAll;
	public float damageToAllPerLevel;
	public float baseAdditionalDamagePerZombie;
	public float additionalDamagerPerZombiePerLevel;
	public bool disableZombieCollidersWhenTeleporting;
	public bool hasAOECollider;
    public float baseAOERadius;
    public float AOERadiusPerLevel;
	/// <summary>
	/// Passed as the last argument to Rect2D.GetRandomLocation when no attackable stage point is
	/// available.
	/// </summary>
	public float maxZTeleportationDestination;

    [Header ("Level 6-10")]
	public float L6_BaseDamageMultiplier = 1;
    public float L6_damageMultiplierPerlevel = 1;
    /// <summary>
    /// Fraction of MaxHP removed per tick. With the defaults, level 8 gives 0.01 + 0.0025 * 2 =
    /// 0.015, so 1.5% of MaxHP every L6_percentHPLossInterval seconds.
    /// </summary>
    public float L6_BasePercentHPLoss = 0.01f;
    public int L6_RandomLocationAttempts = 3;
    public float L6_percentHPLossPerLevel = 0.0025f;
    public float L6_percentHPLossInterval = 1f;

	[Header("Level 10")]
	public float L10_DamageReductionPerBeacon = 0.005f;

    [Header("Level 3-5")]
	public float baseSlow;
	public float slowPerLevel;
	protected CharacterAttributeModifier attributeModifierData;
	protected AttributeModifier attributeModifier;

	[Header("Level 5")]
	public bool dealsAdditionalDamage;
	public float teleportDamage;
	public bool markAdditionalZombie;
	public bool requiresDirectHitForAdditionalMark;
	protected float calculatedDamageToAll;
	protected float calculatedAdditionalDamagePerZombie;
	public float CalculatedTeleportDuration
	{
		get { return calculatedTeleportDuration; }
	}
    protected float calculatedTeleportDamage
    {
        // Extra flat damage added in teleport only at level 5 and above when dealsAdditionalDamage
        // is set.
        get { return teleportDamage * owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue * calculatedL6DamageMultiplier; }
    }
	/// <summary>
	/// Base damage plus a bonus for each zombie beyond the first, scaled by the owner's Attack and
	/// the level 6 multiplier, then truncated. Example: damageToAll 10, additional 2, 4 zombies,
	/// Attack 5, multiplier 1 gives (10 + 2 * 3) * 5 = 80. A count of 0 makes the bonus term
	/// negative.
	/// </summary>
	protected int calculateDamage (int zombies)
	{
		return (int)((calculatedDamageToAll + calculatedAdditionalDamagePerZombie * (zombies - 1)) * owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue * calculatedL6DamageMultiplier);
	}
	protected float calculatedTeleportDuration;
	protected float calculatedCooldownPerZombie;
	protected float calculatedTeleportCount;
    protected float calculatedL6PercentHPLoss
    {
        get 
        {
            if (Level >= 6)
            {
                return L6_BasePercentHPLoss + L6_percentHPLossPerLevel * (Level - 6);
            }
            return 0;
        }
    }

    protected float calculatedL6DamageMultiplier
    {
        get
        {
            if (Level >= 6)
            {
                return 1 + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
            }
            return 1;
        }
    }
	protected float calculatedAOERadius;
	/// <summary>
	/// Marked zombies mapped to a time stamp: mark time plus calculatedTeleportDuration for a new
	/// mark, or Time.time plus the timer field for a repeat mark. teleportAll compares these stamps
	/// with its own start time.
	/// </summary>
	protected Dictionary<GameObject, float> zombieTimePairs;
	protected List<GameObject> beaconList;
	/// <summary>
	/// Keeps a second timerCoroutine from starting while one is active; it is cleared after the
	/// grow phase.
	/// </summary>
	protected bool timerIsRunning;
	/// <summary>
	/// True from the start of teleportAll until its cleanup. While set, it blocks new marks and the
	/// level 6 HP ticks.
	/// </summary>
	protected bool isTeleporting;
	protected float timer;
	/// <summary>
	/// Mirrors zombieTimePairs.Count after each new mark so addTarget can compare it with
	/// calculatedTeleportCount.
	/// </summary>
	protected int currentTeleportCount;
	protected GameObject ballBeacon_Hole;
	protected SphereCollider mySphereCollider;
	protected GameObject aoeFXInstance;
    protected float lastPercentHPDamageTime;
	
	public enum teleportMechanic
	{
		teleportToBall,
		teleportToRandomLocation
	}
	protected override void Awake ()
	{
        base.Awake();
		// Created here because Update, OnDisable and marking all use them before any Level change.
		zombieTimePairs = new Dictionary<GameObject, float>();
		beaconList = new List<GameObject>();
	}
	protected override void OnEnable()
	{
		base.OnEnable ();
		DamagableLogic.OnDamagableObjectDie += OnDamagableDied;
		DamagableShip.beforeSufferDamage += beforeShipSufferDamage;
        // Resetting the stamp makes the first level 6 HP tick wait a full interval after enabling.
        lastPercentHPDamageTime = Time.time;

		// spawn field fx now that we are enabled
		if (hasAOECollider)
		{
			if (aoeFXInstance != null)
			{
                aoeFXInstance.SetActive (true);
			}
		}
		else
		{
			if (aoeFXInstance != null)
			{
                aoeFXInstance.SetActive (false);
			}
		}
	}
	protected override void OnDisable ()
	{
		base.OnDisable ();
		DamagableLogic.OnDamagableObjectDie -= OnDamagableDied;
		DamagableShip.beforeSufferDamage -= beforeShipSufferDamage;

        // This stops only the coroutines started on this component. shrinkAndGrow and
        // restoreRadius run on BattleController and carry on, which is why shrinkAndGrow checks
        // gameObject.activeSelf.
        StopAllCoroutines();
        // Runs before zombieTimePairs.Clear so the zombies still in the dictionary get their
        // colliders, color mods and slow back.
        restoreAllZombies();
        timerIsRunning = false;
		isTeleporting = false;
		currentTeleportCount = 0;
		playingGrow = false;
		playingShrink = false;
		playingRestored = false;
		zombieTimePairs.Clear();
		foreach (GameObject go in beaconList)
		{
			if (go != null)
			{
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(go);
			}
		}
		if (ballBeacon_Hole != null)
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool (ballBeacon_Hole);

		// Prevent Field FX from persisting through summons
		if (aoeFXInstance != null)
		{
			aoeFXInstance.SetActive(false);
		}
	}
	public override int Level
	{
		get
		{
			return 	base.Level;
		}
		set
		{
			base.Level = value;
			// Example: base 3, 0.5 per level, level 4 gives 3 + 0.5 * 3 = 4.5 seconds before the
			// teleport.
			calculatedTeleportDuration = baseTeleportDuration + teleportDurationPerLevel * (value - 1);
			calculatedCooldownPerZombie = baseCooldownPerZombie + cooldownPerZombiePerLevel * (value - 1);
			// Reset on every level change; from level 3 up the bonus is added, so with the default
			// fields level 4 gives 1000 + 1000 + 1000 = 3000.
			calculatedTeleportCount = 1000;
			calculatedDamageToAll = baseDamageToAll + damageToAllPerLevel * (value - 1);
			calculatedAdditionalDamagePerZombie = baseAdditionalDamagePerZombie + additionalDamagerPerZombiePerLevel * (value - 1);
            // setAOECollider reads Level, so base.Level must be set before this call.
            if (hasAOECollider) {
			    setAOECollider();
            }
			if (value >= 3)
			{
				calculatedTeleportCount += baseBonusCount + bonusCountperLevel * (value - 3);
				// Slow scaling stops at level 5 because the level is clamped; levels above 5 keep
				// the level 5 slow. Below level 3 attributeModifierData stays unset, so
				// shrinkAndGrow and restoreAllZombies check the level before reading it.
				attributeModifierData = new CharacterAttributeModifier(CharacterAttributeName.MovementSpeed, baseSlow + slowPerLevel * (Mathf.Clamp(value,0,5) - 3), AttributeModifierAlgorithmType.LinearMultiplication);
			}
		}
	}
    /// <summary>
    /// Radius grows with level up to level 5 and stays at the level 5 value above it. Example: base
    /// 2, 0.5 per level, level 3 gives 2 + 0.5 * 2 = 3. The FX is scaled uniformly to the radius
    /// and hidden here; Update shows it again on the next frame.
    /// </summary>
    private void setAOECollider ()
	{
		// cache field collider reference
        if (mySphereCollider == null) {
            mySphereCollider = GetComponent<SphereCollider>();
        }
        
		mySphereCollider.enabled = true;
		mySphereCollider.radius = baseAOERadius + AOERadiusPerLevel * (Mathf.Clamp(Level,0,5) - 1);
		if (aoeFXInstance == null)
		{
			aoeFXInstance = GameObject.Instantiate(aoeFXPrefab);
		}

		aoeFXInstance.transform.localScale = Vector3.one * mySphereCollider.radius;
		aoeFXInstance.SetActive(false);
	}
	
	protected override void Update ()
	{
		base.Update ();
		// Keeps this object, and with it the trigger sphere, on the ball so OnTriggerEnter marks
		// zombies the ball passes near.
		this.transform.position = MyBall.transform.position;
		if (hasAOECollider && aoeFXInstance != null)
		{
            aoeFXInstance.SetActive(true);
			aoeFXInstance.transform.position = MyBall.transform.position;
		}

        // Level 6 Rupture effect -- applies HP damage to zombies every L6_percentHPLossInterval seconds, per zombie.
        if (Level >= 6 && zombieTimePairs.Count > 0 && Time.time - lastPercentHPDamageTime >= L6_percentHPLossInterval && !isTeleporting)
        {
            CalculatedDamageData damageData = new CalculatedDamageData();

            IHealth health;
            // Loops over a copy of the keys so the dictionary can change during the damage calls
            // (OnDamagableDied removes zombies that die) without breaking the loop.
            List<GameObject> keyList = new List<GameObject>(zombieTimePairs.Keys);
            for (int i = 0; i < keyList.Count; i++) {
                if (keyList[i] != null) {
                    health = keyList[i].GetComponent<IHealth>();
                    if (health != null)
                    {
                        damageData = new CalculatedDamageData();
                        // Truncated to int. Example: MaxHP 2000 at level 6 gives 20 damage; a
                        // small MaxHP can give 0.
                        damageData.damage = (int)(health.MaxHP * calculatedL6PercentHPLoss);
                        damageData.source = this.owner.MyGameObject;
                        damageData.elementDamage = damageData.damage;
                        damageData.elementType = ElementType.Nature;
                        ExecuteEvents.Execute<IOnAppyDamage>(keyList[i], null, (x, y) => x.OnApplyDamage(damageData, true));
                    }
                }
            }

            lastPercentHPDamageTime = Time.time; 
        }
	}
	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.HasLayer(hitLayer.value))
		{
			ZombieLogic zl = other.GetComponent<ZombieLogic>();
			// Trigger marks skip zombies that are inactive, underground, crawling, fallen,
			// airborne or bosses. Direct hits through HitTarget check only the layer.
			if (zl != null && zl.IsActivated && !zl.IsUnderground && !zl.isCrawling && !zl.IsFallDown && !zl.isInTheAir && !zl.isBoss)
			{
				// This one-second hit recovery is applied even if applyTeleportMark then refuses
				// the mark because a teleport is under way or the cap is reached.
				ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x,y)=>x.EnterHitRecovery(1, HitDegree.mid, HitAnimWay.normal, false));
				applyTeleportMark(other.gameObject);
			}
		}	
	}
	public override void HitTarget(GameObject target)
	{
		base.HitTarget (target);
		applyTeleportMark(target);
	}
	/// <summary>
	/// A new mark adds a beacon, a color mod, a sound and, at level 3 and above, the slow. Marking
	/// an already-marked zombie only refreshes its time stamp. The level 5 extra mark runs even
	/// when the first mark was refused, but not while teleporting.
	/// </summary>
	public void applyTeleportMark(GameObject target){
		if (isTeleporting == false && target.HasLayer(hitLayer.value))
		{
			if (addTarget(target))
			{
				currentTeleportCount = zombieTimePairs.Count;
				ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y)=> x.PushColorChange(zombieColorModWhenTeleporting));
				GameObject marker = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ZombieTeleportBeacon, target.transform.position + zombieBeaconOffset, Quaternion.identity);
				marker.transform.SetParent(target.transform);
				// SetParent keeps the world position, so the offset is applied again in the
				// zombie's local space.
				marker.transform.localPosition = zombieBeaconOffset;
				beaconList.Add(marker);
				playAudio(audio_mark);
				if (timerIsRunning == false)
					StartCoroutine(timerCoroutine());
				if (Level >= 3)
				{
					// Needs a ZombieLogic on the target and attributeModifierData, which the Level
					// setter builds only for levels of 3 or more.
					applyModifier (target.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute((int)attributeModifierData.attributeName));
				}
			}
			if (Level >= 5 && markAdditionalZombie)
			{
				// && binds tighter than ||, so this reads (requires direct hit and the shot was
				// direct) or no direct hit required.
				if (requiresDirectHitForAdditionalMark && MyBall.IsDirectShoot || !requiresDirectHitForAdditionalMark)
				{
					// The random pick can land on the zombie just marked; addTarget then only
					// refreshes it and returns false.
					target = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[UnityEngine.Random.Range(0, SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count)];
					// Unlike trigger marks, this random pick checks only the layer, not the
					// zombie's state.
					if (target.HasLayer(hitLayer.value) && addTarget(target))
					{
						currentTeleportCount = zombieTimePairs.Count;
						ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y)=> x.PushColorChange(zombieColorModWhenTeleporting));
						
						GameObject marker = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ZombieTeleportBeacon, target.transform.position + zombieBeaconOffset, Quaternion.identity);
						marker.transform.SetParent(target.transform);
						marker.transform.localPosition = zombieBeaconOffset;
						beaconList.Add(marker);
						playAudio(audio_mark);
						if (timerIsRunning == false)
							StartCoroutine(timerCoroutine());
						if (Level >= 3)
						{
							applyModifier (target.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute((int)attributeModifierData.attributeName));
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Replaces the ballBeacon_Hole reference used by teleportTarget, so a zombie lands at the hole
	/// spawned most recently.
	/// </summary>
	public void spawnBallBeaconHole(Vector3 position, float lifetime, float smalltime, float smallSize)
	{
		ballBeacon_Hole = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (BallTeleportBeacon_Hole, position);
		ballBeacon_Hole.GetComponent<TeleportBeaconFxHandler>().setLifetime(lifetime, smalltime, smallSize);
	}
	/// <summary>
	/// Prefers a random unlocked stage point flagged enemyCanAttack and falls back to a random spot
	/// in the main zone when there is no stage area or no such point.
	/// </summary>
	public Vector3 getRandomLocation()
	{
		if (SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea != null)
        {
            List<StageCoordinatePoint> attackablePoints = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea.pointList.FindAll(coordMatch => coordMatch.HasMode(StageModeMask.enemyCanAttack) && coordMatch.isUnlocked);
			if (attackablePoints.Count > 0) {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
                    Debug.Log("Teleport Beacon choosing a random teleportation point in StageCoordinatePoint with mask: enemyCanAttack");
                }
				return attackablePoints[UnityEngine.Random.Range(0, attackablePoints.Count)].position;
			}
		}

        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
            Debug.Log("Teleport Beacon using fallback option due to no StageCoordinatePoint with mask: enemyCanAttack");
        }

		return Rect2D.GetRandomLocation(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 5, maxZTeleportationDestination);
	}
	/// <summary>
	/// Timeline: the random-location hole is placed at once; after calculatedTeleportDuration,
	/// teleportAll starts; after shrinkTime, the ball-mode hole appears and follows the ball
	/// through limbo; then come the grow wait, the release of timerIsRunning and a half-duration
	/// wait before the sound flags reset.
	/// </summary>
	protected IEnumerator timerCoroutine()
	{
		timerIsRunning = true;
		if (TeleportMechanic == teleportMechanic.teleportToRandomLocation)
		{
			Vector3 spawnPoint = getRandomLocation();
			// select the location closest to the ship
			if (Level >= 6)
			{
				Vector3 tempSpawnPoint;
				// Keeps the sample with the smallest z out of L6_RandomLocationAttempts tries in
				// total: the first pick plus this many minus one.
				for (int i = 0; i < L6_RandomLocationAttempts - 1; i++)
				{
					tempSpawnPoint = getRandomLocation();
					if (tempSpawnPoint.z < spawnPoint.z)
					{
						spawnPoint = tempSpawnPoint;
					}
				}
			}
			// Hole lifetime covers the wait, limbo, grow and twice teleportationDelay. Example:
			// duration 3, limbo 1, grow 0.5, delay 0.25 give lifetime 5 and second argument 4.
			spawnBallBeaconHole(spawnPoint + ballBeaconOffset_Hole, calculatedTeleportDuration + limboTime + growTime + teleportationDelay * 2, calculatedTeleportDuration + limboTime, 3);
		}
		yield return new WaitForSeconds(calculatedTeleportDuration);
		// Started separately so this coroutine's own shrink and limbo timeline runs alongside the
		// per-zombie teleports.
		StartCoroutine(teleportAll());
		yield return new WaitForSeconds(shrinkTime);
		GameObject tempRef = null;
		// In ball mode the hole is spawned only after the shrink and moved to the ball every frame
		// of limbo. teleportTarget reads its position when limbo ends, so zombies appear where the
		// ball is at that moment.
		if (TeleportMechanic == teleportMechanic.teleportToBall)
		{
			spawnBallBeaconHole(MyBall.transform.position + ballBeaconOffset_Hole, limboTime + growTime + teleportationDelay * 2, limboTime, 3f);
			tempRef = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(TeleportFX, MyBall.transform.position);
		}
		float timer = 0;
		while (timer < limboTime)
		{
			timer += Time.deltaTime;
			if (TeleportMechanic == teleportMechanic.teleportToBall)
			{
				ballBeacon_Hole.transform.position = MyBall.transform.position + ballBeaconOffset_Hole;
				if (tempRef != null)
				{
					tempRef.transform.position = MyBall.transform.position;
				}
			}
			yield return null;
		}
		yield return new WaitForSeconds(growTime);
		// Cleared after growTime so a mark arriving after this starts a new cycle; isTeleporting
		// still blocks marks until teleportAll finishes.
		timerIsRunning = false;
		yield return new WaitForSeconds(calculatedTeleportDuration/2);
		playingGrow = false;
		playingShrink = false;
		playingRestored = false;
	}
	protected IEnumerator ballBeaconHolePositionCoroutine()
	{
		float timer = 0;
		float totalTime = calculatedTeleportDuration;
		while (timer < totalTime)
		{
			ballBeacon_Hole.transform.position = MyBall.transform.position + ballBeaconOffset_Hole;
			timer += Time.deltaTime;
			yield return null;
		}
	}
	/// <summary>
	/// The cap is checked first, so once it is reached even a repeat mark is not refreshed. Returns
	/// true only for a zombie not yet in the dictionary.
	/// </summary>
	protected bool addTarget(GameObject target)
	{
		if (calculatedTeleportCount > currentTeleportCount)
		{
			if (zombieTimePairs.ContainsKey(target))
			{
				zombieTimePairs[target] = Time.time + timer;
				return false;
			}
			else
			{
				zombieTimePairs.Add(target, Time.time + calculatedTeleportDuration);
				return true;
			}
		}
		return false;
	}
	protected void teleportTarget(GameObject target)
	{
		// Scatters the landing spot by up to 0.25 either way in x and z, sets y to 0 and clamps z
		// to at most 5 below the ship's z. Example: ship z 10 and hole z 8 put the zombie at z 5.
		target.transform.position = new Vector3(ballBeacon_Hole.transform.position.x - 0.25f + UnityEngine.Random.Range(0, 0.5f), 0,
												Mathf.Clamp(ballBeacon_Hole.transform.position.z - 0.25f + UnityEngine.Random.Range(0, 0.5f), -99999, -5 + SingleInstance<BattleController>.Instance.Ship.transform.position.z));
	}

	protected bool isTargetDead(GameObject target)
	{
		// Assumes any non-null target has an IHealth component.
		if (target == null || target.GetComponent<IHealth>().IsDead)
			return true;
		else
			return false;
	}
	
	/// <summary>
	/// Runs per zombie: it stuns the zombie for the whole shrink, limbo and grow span and hands the
	/// scaling to shrinkAndGrow on BattleController. When limbo ends it moves the zombie. After the
	/// grow it re-enables the collider, deals damage and removes the color mod. shrinkAndGrow's
	/// reset to y 0 comes 0.1 seconds after this move and keeps the current x and z.
	/// </summary>
	protected IEnumerator teleport(GameObject target)
	{
		IHealth health = target.GetComponent<IHealth>();
		Collider col = target.GetComponent<Collider>();
		if (health.IsDead == false)
		{
			ExecuteEvents.Execute<IFaintable>(target, null, (x, y) =>
				x.EnterHitRecovery(shrinkTime + limboTime + growTime, HitDegree.mid, HitAnimWay.normal, false));
			ExecuteEvents.Execute<IFaintable>(target, null, (x, y) =>
				x.EnterFaint(shrinkTime + limboTime + growTime));
			if (disableZombieCollidersWhenTeleporting)
			{
				col.enabled = false;
			}
			SingleInstance<BattleController>.Instance.StartCoroutine(shrinkAndGrow(target, shrinkTime, limboTime, growTime));
		}
		if (playingShrink == false)
		{
			playingShrink = true;
			playAudio(audio_shrink);
		}

		yield return new WaitForSeconds(shrinkTime);
		yield return new WaitForSeconds(limboTime);
		if (playingGrow == false)
		{
			playingGrow = true;
			playAudio(audio_grow);
		}

		if (health.IsDead == false)
		{
			teleportTarget(target);
		}
		if (attemptSmoothTeleportation)
		{
			// A non-capsule collider becomes null here, and restoreRadius then does nothing.
			SingleInstance<BattleController>.Instance.StartCoroutine(restoreRadius(col as CapsuleCollider));
		}
		yield return new WaitForSeconds(growTime);
		
		if (playingRestored == false)
		{
			playingRestored = true;
			playAudio(audio_restored);
		}

		if (disableZombieCollidersWhenTeleporting)
		{
			col.enabled = true;
		}
        
		if (health.IsDead == false)
		{
			CalculatedDamageData damageData = new CalculatedDamageData();
			if (Level >= 5 && dealsAdditionalDamage)
			{
				// Uses zombieTimePairs.Count at damage time; zombies removed by OnDamagableDied
				// lower the per-zombie bonus.
				damageData.damage = (int)(calculatedTeleportDamage + calculateDamage(zombieTimePairs.Count));
			}
			else
			{
				damageData.damage = calculateDamage(zombieTimePairs.Count);
			}
			damageData.source = this.owner.MyGameObject;
			damageData.elementDamage = damageData.damage;
			damageData.elementType = ElementType.Nature;
			ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
				x.OnApplyDamage(damageData, true));
			ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y) => x.RemoveColorChange(zombieColorModWhenTeleporting.name));
		}
	}
	/// <summary>
	/// Scales the target to zero, drops it to y -1, waits, lifts it back to y 0 and grows it to the
	/// ZombieLogic initial scale, or to its starting scale without ZombieLogic. If this component's
	/// object goes inactive, the shrink ends early and the wait is skipped, but the grow still
	/// runs.
	/// </summary>
	protected IEnumerator shrinkAndGrow (GameObject target, float shrinkTime, float delay, float growTime)
	{
		float timer = 0;
		Vector3 normalScale = target.transform.localScale;
		SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(TeleportFX, target.transform.position);
		while (timer < shrinkTime && gameObject.activeSelf)
		{
			target.transform.localScale = Vector3.Lerp(normalScale, Vector3.zero, timer/shrinkTime);
			timer += Time.deltaTime;
			yield return null;
		}
		target.transform.position = new Vector3(target.transform.position.x, -1, target.transform.position.z);
		if (gameObject.activeSelf)
			yield return new WaitForSeconds(delay + 0.1f);
		timer = 0;
		Vector3 initScaleValue = normalScale;
		ZombieLogic tempZL = target.GetComponent<ZombieLogic>();
		if (tempZL != null)
		{
			initScaleValue = tempZL.getInitScale();
		}
		target.transform.position = new Vector3(target.transform.position.x, 0, target.transform.position.z);
		SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(TeleportFX, target.transform.position);
		while (timer < growTime)
		{
			target.transform.localScale = Vector3.Lerp(Vector3.zero, initScaleValue, timer/growTime);
			timer += Time.deltaTime;
			yield return null;
		}
		// The slow lasts until the zombie has fully regrown.
		if (Level >= 3)
			removeModifier(target.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute((int)attributeModifierData.attributeName));
		target.transform.localScale = initScaleValue;
	}
	/// <summary>
	/// Ramps the capsule radius from 0 back to its original value over 0.5 seconds. Teleported
	/// zombies land within 0.5 units of the hole and of each other.
	/// </summary>
	protected IEnumerator restoreRadius(CapsuleCollider cc)
	{
		if (cc != null)
		{
			float origRadius = cc.radius;
			cc.radius = 0;
			float colliderTimer = 0;
			while (colliderTimer < 0.5f)
			{
				cc.radius = Mathf.Lerp(0, origRadius, colliderTimer/0.5f);
				colliderTimer += Time.deltaTime;
				yield return null;
			}
			cc.radius = origRadius;
		}
	}
	protected IEnumerator teleportAll()
	{
		// Set before anything else so that marks arriving during the wave are refused.
		isTeleporting = true;
		float teleportTimeStamp = Time.time;
		foreach (GameObject g in beaconList)
		{
			if (g != null)
			{
				g.transform.SetParent(null);
				// Detaches each beacon from its zombie and places it at height 0.25 before the
				// beacons are pooled below.
				g.transform.position = new Vector3(g.transform.position.x, 0.25f, g.transform.position.z);
			}
		}

		foreach (var pair in zombieTimePairs)
		{
			// don't teleport zombies that were added if they were already near the ballBeacon_Hole during the last activation and currently has a Teleport Beacon
			if (teleportTimeStamp - pair.Value <= calculatedTeleportDuration)
				if (!isTargetDead(pair.Key))
					StartCoroutine(teleport(pair.Key));
		}

		// clean up the beacons before everything else
		foreach (GameObject g in beaconList)
		{
			if (g != null)
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool (g);
		}

		// Waits the same total as each teleport coroutine.
		yield return new WaitForSeconds(shrinkTime);
		yield return new WaitForSeconds(limboTime);
		yield return new WaitForSeconds(growTime);
		// The extra frame gives the per-zombie teleports, which read zombieTimePairs.Count for
		// damage, a chance to finish before the dictionary is cleared.
		yield return null;
		currentTeleportCount = 0;
		beaconList.Clear();
		zombieTimePairs.Clear();
		isTeleporting = false;
	}

	/// <summary>
	/// Re-enables colliders and removes color mods and, at level 3 and above, the slow from every
	/// zombie still marked. Called from OnDisable.
	/// </summary>
	public void restoreAllZombies()
	{
		foreach (var pair in zombieTimePairs)
		{
			pair.Key.GetComponent<Collider>().enabled = true;
			ExecuteEvents.Execute<IChangeColorMod>(pair.Key, null, (x, y) => x.RemoveColorChange(zombieColorModWhenTeleporting.name));
			if (Level >= 3)
				removeModifier(pair.Key.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute((int)attributeModifierData.attributeName));
		}
	}
	/// <summary>
	/// Subscribed to a static event, so it fires for any damagable that dies; removing a key that
	/// is not present does nothing. This lowers the counts used for teleport damage and for the
	/// level 10 reduction.
	/// </summary>
	public void OnDamagableDied(DamagableLogic sender)
	{
		zombieTimePairs.Remove(sender.gameObject);
	}
	
	/// <summary>
	/// Adding and removing both pass attributeModifierData.Mod, storing it in attributeModifier
	/// first.
	/// </summary>
	private void applyModifier(CustomAttribute cAttribute)
	{
		attributeModifier = attributeModifierData.Mod;
		cAttribute.AddModifier(attributeModifier);
	}
	
	private void removeModifier(CustomAttribute cAttribute)
	{
		attributeModifier = attributeModifierData.Mod;
		cAttribute.RemoveModifier(attributeModifier);
	}

	/// <summary>
	/// Changes the damage through ref before the ship applies it. Example: 30 marked zombies give
	/// 0.005 * 30 = 0.15, so 100 damage becomes 85; the clamp keeps the result from going below
	/// zero.
	/// </summary>
	private void beforeShipSufferDamage (DamagableShip ship, ref CalculatedDamageData damageData)
	{
		// Level 10: incr. survivability based on # of beacons
		if (Level >= 10) {
			if (damageData.damage > 0) {
				float finalDamageReduction = Mathf.Clamp(L10_DamageReductionPerBeacon * zombieTimePairs.Count, 0f, 1f);
				damageData.damage = (int)(damageData.damage * (1 - finalDamageReduction));
			}
		}
	}
}
