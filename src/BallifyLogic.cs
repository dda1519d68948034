/*
 * Turns every living, active, non-boss zombie that carries the exorcised effect into a temporary
 * pinball, and later turns each ball back into its zombie. OnEnable collects the zombies with
 * their stack counts and starts changeZombies, which starts one changeSingleZombie coroutine per
 * zombie with a shrinking delay between them. Each converted zombie gets a ballHealth record in
 * ballsOnField and a lifetimeCoroutine. The pinball, flipper and out-of-bounds event handlers
 * damage or reset those records, and ballHealth.OnDeath returns the ball to the pool and restores
 * or kills the zombie. The static markedZombies list is shared by all instances and stops a zombie
 * from being converted twice while a conversion is in progress or a ball is on the field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class BallifyLogic : MonoBehaviour, IElemental {

	/// <summary>
	/// Seconds of unscaled time that changeSingleZombie waits for the faint animation; the crush
	/// sound starts at half of it, about 0.371 s, and the transform FX spawns once less than 0.1 s
	/// remains.
	/// </summary>
	public const float BALLIFY_ANIM_TIME = .7428571f;
	public UltimateSkill_Ballify myBallifySkill;
	/// <summary>
	/// Fallback damage per hit when myBallifySkill is unset: this factor times the hero's current
	/// element damage, rounded up, so 0.2 × 47 gives 10.
	/// </summary>
	public float onHitElementScaling = .2f;
	/// <summary>
	/// Ball lifetime for one exorcised stack; each further stack adds additionalDurationPerStack,
	/// so base 5, extra 2 and 3 stacks give 5 + 2 × 2 = 9 seconds.
	/// </summary>
	public float baseDurationPerStack;
	public float additionalDurationPerStack;
	/// <summary>
	/// Factor applied to the gap between conversions after each zombie, so the gaps shrink
	/// geometrically.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float delayDecayBetweenChanges = .85f;
	public GameObject HPBarPrefab;
	public GameObject changeToAndFromBallFX;
	/// <summary>
	/// First gap, in unscaled seconds, that changeZombies waits after starting the first
	/// conversion.
	/// </summary>
	public float delayBetweenChanges;
	/// <summary>
	/// Seconds the sword FX takes to drop onto a zombie before its ball is spawned.
	/// </summary>
	public float dropSwordTime = .3f;

	/// <summary>
	/// Set to true in changeZombies when all balls are done spawning
	/// </summary>
	[HideInInspector]
	public bool doneChanging = false;

	/// <summary>
	/// If this is true, balls don't disappear on onCollisionEnter
	/// </summary>
	[HideInInspector]
	public bool ballsOnlyDisappearOnTimer = false;

	/// <summary>
	/// If this is true, balls take damage from everything they come in contact with
	/// (not just pinballs)
	/// </summary>
	[HideInInspector]
	public bool ballsReceiveDamageFromEverything = false;

	/// <summary>
	/// If this is true, balls create an explosion when they disappear
	/// </summary>
	[HideInInspector]
	public bool ballsExplodeOnDeath = false;

	/// <summary>
	/// If this is true, balls get bigger after each collision
	/// </summary>
	[HideInInspector]
	public bool ballsMorphOnMultipleCollisions = false;

	/// <summary>
	/// Copied into each new ballHealth; it raises the damage of later hits on that ball.
	/// </summary>
	public float damagePerHitMultiplier = 0f;
	/// <summary>
	/// Fraction of a ball's max HP removed once per second by lifetimeCoroutine; 0.05 on 300 max HP
	/// removes 15 each second.
	/// </summary>
	public float percentHPLossPerSecond = 0f;

	[Header("Effects")]

	public GameObject fx_sword_prefab;

	public GameObject fx_ballify_smoke;
	public GameObject explosionFX;
	public BattleEffectName additionalEffect = BattleEffectName.none;
	public ElementType elementType;
	public BattleEffect.BasicParam effectParam;

	public CalculatedDamageData defaultDamageData;
	
	public LayerMask damagableLayer;
	public float radius;
	/// <summary>
	/// Impulse used by applyForce and applyExplosionForce; pinballs get it times
	/// pinballForceMultiplier, so 5000 × 0.001 = 5.
	/// </summary>
	public float forceStrength=5000;
	public float pinballForceMultiplier = .001f;
	public float upwardsExplosionForceMultiplier = 2;

	/// <summary>
	/// Only its length is read, to size the hit buffer in explode, so at most 50 colliders are
	/// handled per explosion.
	/// </summary>
	private Collider[] colliderInRange = new Collider[50];

	
	[Header("Special Effects")]
	public bool appliesForce;
	public bool appliesExplosionForce;
	public bool knocksZombieDown;
	public float knockdownDuration;
	
	[Header("Screen Shake")]
	public bool appliesShake;
	public float shakeDuration;

	protected ZombieLogic[] zombieList;
	/// <summary>
	/// Balls currently standing in for zombies; the hit handlers search it to find the record for a
	/// given ball.
	/// </summary>
	protected List<ballHealth> ballsOnField = new List<ballHealth>();
	/// <summary>
	/// Zombies to convert, paired with their exorcised stack level; filled in OnEnable and shuffled
	/// in changeZombies.
	/// </summary>
	protected List<objectStacks> zombiesExorcised;

	public static event OnAllZombiesChanged onAllZombiesChanged;
	/// <summary>
	/// Static, so the marks persist across instances and scene restarts; an entry is removed on
	/// every abort path in changeSingleZombie and in OnDisappear.
	/// </summary>
	public static List<GameObject> markedZombies = new List<GameObject>();
	/// <summary>
	/// Scratch values reset for each ball inside ballHitObject's loop; they carry nothing between
	/// calls.
	/// </summary>
	private bool isZombieOrOtherPinball;
	private bool talentActiveAndIsProp;
	private bool talentActiveAndIsFlipper;
	/// <summary>
	/// Unscaled countdown that CoroutineTimer decrements; changeZombies sets it to the next gap.
	/// </summary>
	private float timer;
	protected BorderGroupLogic[] bglList;

#region SFX
	[Header("SFX")]
	public AudioClip[] sfx_onZombieTurnIntoBall_Begin_ZombiePanic;
	public AudioClip sfx_onZombieTurnIntoBall_Begin_ZombieCrush;
	public AudioClip sfx_onZombieReturnToNormal;
	protected AudioSource m_Audio;
#endregion

	public delegate void OnAllZombiesChanged();

	/// <summary>
	/// Gathers targets, starts the conversion sequence, and subscribes the handlers that OnDisable
	/// unsubscribes.
	/// </summary>
	protected virtual void OnEnable() {
		m_Audio = GetComponent<AudioSource>();

		zombiesExorcised = new List<objectStacks>();
		zombieList = FindObjectsOfType<ZombieLogic>();

		for(int i = 0; i < zombieList.Length; i++) {
			// Only zombies with an EffectableObject are checked; a zombie gets one entry for each
			// exorcised effect in its list, each with that effect's stack level.
			if(zombieList[i].GetComponent<EffectableObject>() != null) {
				foreach(BattleEffect be in zombieList[i].GetComponent<IEffectable>().List) {
					if(be.EffectName == BattleEffectName.exorcised) {
						if(zombieList[i].GetComponent<IHealth>().CurrentHP > 0 &&
						   zombieList[i].gameObject.activeSelf &&
						   !(zombieList[i]).isBoss)
						{
							zombiesExorcised.Add(new objectStacks(zombieList[i].gameObject, be.StackLevel));
						}
					}
				}
			}
		}
		// The array is only needed for the scan above, so it is replaced with an empty one.
		zombieList = new ZombieLogic[0]; //deletes zombieList

		StartCoroutine(changeZombies());

		//subscribes to relevant events
		PinballPhysicalLogic.OnBallHitObject += ballHitObject;
		PinballGameLogic.OnBallifyBallOutOfBounds += onBallOutOfBounds;
		FlipperPhysicalLogic.OnFlipperHitBall += flipperHitBall;
		// Border groups of the current stage; changeSingleZombie skips any zombie outside a
		// BallifyBorder group. When this is still null the border test is skipped.
		bglList = BattleController.Instance.CurrentStage.GetComponentsInChildren<BorderGroupLogic>(false);
	}

	/// <summary>
	/// WaitUntil predicate that counts timer down in unscaled time and succeeds once it reaches
	/// zero, so the gaps ignore time scale.
	/// </summary>
	private bool CoroutineTimer () {
		if(timer > 0f) {
			timer -= Time.unscaledDeltaTime;
			return false;
		}
		else {
			return true;
		}
	}

	/// <summary>
	/// Starts each conversion and waits timer, the gap before decay, before the next. With a 1 s
	/// start and 0.85 decay the gaps are 1, 0.85, 0.7225 s and so on; from the 25th zombie onward
	/// the decayed delay (0.85^25 ≈ 0.017) is at or under 0.02, so each later zombie waits one
	/// frame. When the loop ends doneChanging is set and onAllZombiesChanged is raised, before the
	/// last conversions have finished animating.
	/// </summary>
	public IEnumerator changeZombies() {
		var delay = delayBetweenChanges;
		yield return new WaitUntil(CoroutineTimer); //difference from just using timer = delay; is that this way, changing zombies start immediately.

		// Shuffling randomizes which zombies get the long early gaps.
		CustomMethods.ShuffleList<objectStacks>(zombiesExorcised);

		for(int i = 0; i < zombiesExorcised.Count; i++) {
			StartCoroutine(changeSingleZombie(zombiesExorcised[i]));
			timer = delay;

			delay *= delayDecayBetweenChanges;
			//as soon as delay reaches 0f, all zombies in the list will be changed in a single frame (unless they die to some other means without going through changeSingleZombie)
			//so we manually stop here.
			if(delay > 0.02f) {
				yield return new WaitUntil(CoroutineTimer);
			}
			else {
				yield return null;
			}
		}
		
		doneChanging = true;
		if(onAllZombiesChanged != null) {
			onAllZombiesChanged();
		}
	}

	/// <summary>
	/// Converts one zombie: sword drop, faint animation, then the swap to a ball with an HP bar and
	/// lifetime. Every exit after the zombie is marked returns the pooled sword or ball it took.
	/// </summary>
	protected IEnumerator changeSingleZombie(objectStacks target) {
		//important. if zombie hasn't finished turning into a ball yet, AND playtesting a new level/or restarting the level
		//a bug crops up where the zombie immunity gets messed up.
		if(markedZombies.Contains(target.obj)) {
			yield break;
		}
		markedZombies.Add(target.obj);

		//calculate if any ballifies are restricted in where they can take effect
		if(bglList != null) {
			for(var i = 0; i < bglList.Length; i++) {
				if(bglList[i].type == BorderGroupLogic.Type.BallifyBorder) {
					if(bglList[i].IsWithinBorder(target.obj) == false) {
						markedZombies.Remove(target.obj);
						yield break;
					}
				}
			}
		}

		Vector3 pos = target.obj.transform.position;
		// The sword keeps its prefab height and drops to 0.2 below the zombie's position.
		pos.y = fx_sword_prefab.transform.position.y;
		var fx_sword = BattleController.Instance.gameObjectPool.Spawn(fx_sword_prefab, pos, fx_sword_prefab.transform.rotation);
		var fx_sword_moveAnim = fx_sword.GetComponent<MoveToAnimation>();
		var isSwordAnimDone = false;
		fx_sword_moveAnim.MoveTo(target.obj.transform.position + Vector3.down * .2f,
			dropSwordTime,
			EaseType.none,
			null, 
			delegate(GameObject go) {
				isSwordAnimDone = true;
		});
		yield return new WaitUntil(()=> isSwordAnimDone);

		// The ball is spawned as a grounded ballify clone owned by the current hero.
		var param = new SpawnPinballParam {
			name = "zombieBall",
			isClone = true,
			isBallifyClone = true,
			onGround = true,
			owner = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero
		};

		//sometimes the coroutine'll play twice on the same object, this is a perfectly normal thing that happens.
		//if it does happen this'll stop the second call in its tracks
		if(target == null || target.obj == null) {
			BattleController.Instance.gameObjectPool.AddObjectToPool(fx_sword);
			yield break;
		}

		//creates ball
		var tempBallGo = Singleton<PinballPool>.Instance.Spawn(param);

		//somehow even your own pinball can't be spawned in. stop everything.
		if(tempBallGo == null) {
			BattleController.Instance.gameObjectPool.AddObjectToPool(fx_sword);
			markedZombies.Remove(target.obj);
			yield break;
		}

		// The collider stays off until the ball is placed, so it cannot hit anything during the
		// animation.
		tempBallGo.GetComponent<Collider>().enabled = false;

		//prepares ball for collisions and such
		var tier = target.obj.GetComponent<IEvolvable>().Tier;
		var targetHealth = target.obj.GetComponent<IHealth>();
		// Start height grows with tier: tier 2 gives 0.5 + 0.0325 × 2 = 0.565 above the zombie.
		// This position is where onBallOutOfBounds sends the ball back.
		ballHealth tempBH = new ballHealth(
			tempBallGo, 
			target.obj, 
			targetHealth.CurrentHP, 
			target.obj.transform.position + Vector3.up * (.5f + .0325f * tier));

		if(tempBH.CurrentHP > 0) {
			tempBH.damageMultiplierPerHit = damagePerHitMultiplier;
			// Faint and invulnerability last 2 s, longer than BALLIFY_ANIM_TIME, so the zombie
			// stays disabled and protected until it is hidden. Its animator runs on unscaled time
			// to match the unscaled wait below.
			ExecuteEvents.Execute<IFaintable>(target.obj, null, (x,y)=>x.EnterFaint(2f));
			ExecuteEvents.Execute<CharacterAnim>(target.obj, null, (x,y)=>x.OnAnimFaint(FaintAnimWay.ballify));
			ExecuteEvents.Execute<IInvulnerable>(target.obj, null, (x,y)=>x.EnterInvulnerable(2f));
			ExecuteEvents.Execute<EffectableObject>(target.obj, null, (x,y)=>x.SetActive(false));
			ExecuteEvents.Execute<ZombieAnimLogic>(target.obj, null, (x,y)=>x.SetAnimatorUpdateMode(AnimatorUpdateMode.UnscaledTime));
			var animTimer = BALLIFY_ANIM_TIME;
			AudioManager.PlayAudio(m_Audio, sfx_onZombieTurnIntoBall_Begin_ZombiePanic, false);
			AudioManager.PlayAudio(m_Audio, sfx_onZombieTurnIntoBall_Begin_ZombieCrush, false, animTimer / 2f);

			var spawnedBallifyFx = false;
			yield return new WaitUntil(()=>{
				if(animTimer > 0f) {
					animTimer -= Time.unscaledDeltaTime;
					if(animTimer < .1f && !spawnedBallifyFx) {
						//ballify FX
						spawnedBallifyFx = true;
						Vector3 ballifyFxPos = target.obj.transform.position;
						ballifyFxPos.y += 1f;
						ballifyFxPos.z += 0.5f;
						BattleController.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, ballifyFxPos);
					}
					return false;
				}
				else {
					return true;
				}
			});

			// HP is checked again because the zombie can still die during the animation; then the
			// ball is returned and the zombie unmarked.
			if(targetHealth.CurrentHP > 0) {
				BattleController.Instance.gameObjectPool.Spawn(fx_ballify_smoke, target.obj.transform.position + Vector3.up * 1f, fx_ballify_smoke.transform.rotation);

				//spawns in zombie ball, spawns in hp bar
				target.obj.SetActive(false);
				var pbl = tempBallGo.GetComponent<PinballPhysicalLogic>();
				// Radius grows with tier: tier 2 gives a 1.3× multiplier.
				pbl.RadiusAttribute.AddModifier(new AttributeModifier(1f + .15f * tier, AttributeModifierAlgorithmType.LinearMultiplication));
				tempBallGo.transform.position = new Vector3(target.obj.transform.position.x, 0f, target.obj.transform.position.z) + Vector3.up * (.5f + .0325f * tier);

				pbl.ApplyBallPhysicalAttributes(true);
				tempBallGo.GetComponent<Collider>().enabled = true;

				tempBH.spawnHPBar(HPBarPrefab);
				// Lifetime is base plus extra time per stack beyond the first; it starts only
				// after the ball is live.
				StartCoroutine(lifetimeCoroutine(tempBH, baseDurationPerStack + (target.stacks-1) * additionalDurationPerStack));
				ballsOnField.Add(tempBH);
			}
			else {
				markedZombies.Remove(target.obj);
				Singleton<PinballPool>.Instance.Add(tempBallGo);
			}


			BattleController.Instance.gameObjectPool.AddObjectToPool(fx_sword);
		}
		else {
			BattleController.Instance.gameObjectPool.AddObjectToPool(fx_sword);
			markedZombies.Remove(target.obj);
			Singleton<PinballPool>.Instance.Add(tempBallGo);
		}
	}
	
	void OnDisable() {
		//unsubscribes to relevant events
		PinballPhysicalLogic.OnBallHitObject -= ballHitObject;
		PinballGameLogic.OnBallifyBallOutOfBounds -= onBallOutOfBounds;
		FlipperPhysicalLogic.OnFlipperHitBall -= flipperHitBall;
	}

	/// <summary>
	/// Flipper hits scale damage by the hits counted in ballHitObject: base 10, 3 hits and
	/// multiplier 0.5 give 10 + 10 × 3 × 0.5 = 25. This handler does not count a hit or remove dead
	/// records; lifetimeCoroutine removes them once IsDead is set.
	/// </summary>
	protected void flipperHitBall (FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot) {
		foreach(var ballHp in ballsOnField) {
			//if ball is ours and the hp indicates we should still be there, do stuff
			if(ballHp.myBall == ball.gameObject && ballHp.hitPoint > 0) {
				var damage = 0;
				if(myBallifySkill != null) {
					damage = Mathf.CeilToInt(myBallifySkill.CalculatedDamageOnHit);
				}
				else {
					damage = Mathf.CeilToInt(onHitElementScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue);
				}
				//Additional damage calculation = base value + (base value * currentHits * damagePerHitMultiplier)


				if(ballHp.damageMultiplierPerHit > 0f) {
					// The cast to int truncates the scaled damage.
					damage = (int)(damage + (damage*ballHp.currentHits*ballHp.damageMultiplierPerHit));
				}




				ballHp.hitPoint -= damage;
				ballHp.damageSustained += damage;
				// In timer-only mode HP can go below zero here and the ball stays until its
				// lifetime ends.
				if(ballHp.hitPoint <= 0 && !ballsOnlyDisappearOnTimer) {
					BattleController.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, ballHp.myBall.transform.position);
					ballHp.OnDeath();
				}
			}
		}
	}

	/// <summary>
	/// Handles any pinball collision, and acts only when the sender is one of our balls. Zombies
	/// and pinballs always count as hits; damagable props count only when
	/// ballsReceiveDamageFromEverything is set.
	/// </summary>
	protected void ballHitObject (GameObject sender, GameObject target) {
		foreach(var ballHp in ballsOnField) {
			isZombieOrOtherPinball = ballHp.myBall == sender &&
							 (target.GetComponent<ZombieLogic>() != null ||
							  target.GetComponent<PinballPhysicalLogic>() != null);

			talentActiveAndIsProp = ballsReceiveDamageFromEverything &&
							 ballHp.myBall == sender && 
							(target.GetComponent<DamagablePropLogic>() != null ||
							 target.GetComponent<DamagableStaticPropLogic>() != null);

			if(ballHp.hitPoint > 0) {
				if(isZombieOrOtherPinball || talentActiveAndIsProp) {
					// Only zombie or pinball collisions count toward growth. Every tenth one
					// scales the ball and its mass by 1.15, lifts it by half the added height (1 →
					// 1.15 lifts 0.075), raises the HP bar by a quarter (0.0375) and adds 2.5 s
					// that the running lifetimeCoroutine picks up.
					if(ballsMorphOnMultipleCollisions == true && isZombieOrOtherPinball == true) {
						ballHp.morphCollisions++;
						if(ballHp.morphCollisions >= 10) {
							ballHp.morphCollisions = 0;
							ballHp.myBall.transform.localScale *= 1.15f;
							ballHp.myBall.transform.position += Vector3.up * (ballHp.myBall.transform.localScale.y - 1)/2;
							ballHp.myBall.GetComponent<Rigidbody>().mass *= 1.15f;
							ballHp.hpBarVerticalOffset += (ballHp.myBall.transform.localScale.y - 1)/4;
							ballHp.myLifetime += 2.5f;
						}
					}

					var damage = 0;
					if(myBallifySkill != null) {
						damage = Mathf.CeilToInt(myBallifySkill.CalculatedDamageOnHit);
					}
					else {
						damage = Mathf.CeilToInt(onHitElementScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue);
					}
					//Additional damage calculation = base value + (base value * damagePerHitMultiplier)
					if(ballHp.damageMultiplierPerHit > 0f) {
						// Unlike flipper hits, this multiplier ignores currentHits: 10 with 0.5
						// gives 15.
						damage = (int)(damage + (damage*ballHp.damageMultiplierPerHit));
					}
					ballHp.hitPoint -= damage;
					ballHp.damageSustained += damage;
					ballHp.currentHits++;
					if(ballHp.hitPoint <= 0 && !ballsOnlyDisappearOnTimer) {
						if(ballHp.myBall != null) {
							BattleController.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, ballHp.myBall.transform.position);
							if(ballsExplodeOnDeath) {
								StartCoroutine(explode(ballHp.myBall.transform.position));
							}
						}

						ballHp.OnDeath();
					}
				}
			}
		}

		// Dead records are removed after the loop, not inside the foreach; in timer-only mode they
		// stay for lifetimeCoroutine to handle.
		if(ballsOnlyDisappearOnTimer == false) {
			ballsOnField.RemoveAll(bh=>bh.hitPoint <= 0);
		}
	}

	//used internally, once the lifetimeCoroutine is done.
	private void ballObjOutOfTime(ballHealth bh) {
		if(bh.myBall != null) {
			AudioManager.PlayAudio(m_Audio, sfx_onZombieReturnToNormal, false);
			BattleController.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, bh.myBall.transform.position);
		}
		bh.OnDeath();
		ballsOnField.Remove(bh);
	}
	
	/// <summary>
	/// Handles the out-of-bounds event for the ball whose PinballGameLogic matches. The ball is
	/// moved to its start point before OnDeath, so the zombie reappears under that point, and the
	/// FX spawns there. The record stays in the list until lifetimeCoroutine sees IsDead.
	/// </summary>
	protected void onBallOutOfBounds (PinballGameLogic pgl) {
		foreach(ballHealth bh in ballsOnField) {
			if(bh.pgl == pgl) {
				bh.returnToStartPosition();
				BattleController.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, bh.myBall.transform.position);
			}
		}
	}

	/// <summary>
	/// Runs once per ball each frame until its lifetime runs out or it dies, applying percent-HP
	/// loss and keeping the HP bar over the ball. Lifetime counts down in scaled time, unlike the
	/// unscaled conversion waits.
	/// </summary>
	public IEnumerator lifetimeCoroutine(ballHealth bh, float startLifetime) {
		bh.myLifetime = startLifetime;
		while(bh != null && bh.myLifetime > 0f && !bh.IsDead) {
			//percent hp damage per second
			if(percentHPLossPerSecond > 0f && Time.time - bh.lastDamageTime > 1f) {
				bh.lastDamageTime = Time.time;
				// The loss is truncated to an int, so small percentages of small max HP remove
				// nothing.
				bh.hitPoint -= (int)(percentHPLossPerSecond*bh.maxHitPoint);
				bh.damageSustained += (int)(percentHPLossPerSecond*bh.maxHitPoint);
				bh.currentHits++;
				if(bh.hitPoint <= 0 && !ballsOnlyDisappearOnTimer) {
					if(bh.myBall != null) {
						BattleController.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, bh.myBall.transform.position);
						if(ballsExplodeOnDeath) {
							StartCoroutine(explode(bh.myBall.transform.position));
						}
					}
					bh.OnDeath();
				}
			}
			
			

			bh.myLifetime -= Time.deltaTime;
			bh.transformHPBar();
			yield return null;
		}
		if(bh != null) {
			// If the ball already died (by damage or out of bounds), OnDeath has run, so the
			// out-of-time path is skipped and the ball only leaves the field list. Otherwise in
			// timer-only mode it always runs, even at zero HP.
			if(!bh.IsDead && (bh.CurrentHP > 0 || ballsOnlyDisappearOnTimer)) {
				ballObjOutOfTime(bh);
			}
			else {
				ballsOnField.Remove(bh);
			}
		}
	}

	/// <summary>
	/// Spawns the explosion FX, then handles one collider per frame, so effects on several targets
	/// spread over frames. Damage comes only from myBallifySkill's explosion damage, with no
	/// element-scaling fallback, and is all counted as element damage.
	/// </summary>
	IEnumerator explode (Vector3 position) {
		Instantiate(explosionFX, position, Quaternion.identity);

		var hits = new Collider[colliderInRange.Length];
		int numcol = Physics.OverlapSphereNonAlloc(position, radius, hits, damagableLayer);
		for(int i = 0; i < numcol; i++) {
			Collider col = hits[i];

			Rigidbody tempRigidBody = null;
			if(col != null) {
				tempRigidBody = col.GetComponent<Rigidbody>();
				// Straight push away from the center only when explosion force is off;
				// ZombiePropLogic objects are never pushed.
				if(appliesForce && !appliesExplosionForce) {
					Vector3 forceDirection = col.transform.position - position;
					forceDirection.Normalize();
					if(tempRigidBody != null && col.GetComponent<ZombiePropLogic>() == null) {
						applyForce(tempRigidBody, forceDirection);
					}
				}
				if(appliesExplosionForce && tempRigidBody != null && col.GetComponent<ZombiePropLogic>() == null) {
					applyExplosionForce(tempRigidBody, position);
				}
				// Knockdown is skipped with explosion force because applyExplosionForce already
				// calls BlowIntoAir.
				if(knocksZombieDown && !appliesExplosionForce) {
					ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x,y)=>x.FallDown(knockdownDuration, true, true, FallDownAnimWay.random));
				}

				if(ExecuteEvents.CanHandleEvent<IEffectable>(col.gameObject) && additionalEffect != BattleEffectName.none) {
					// A new pooled effect instance is fetched for each collider.
					BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam);
					if(effect != null) {
						ExecuteEvents.Execute<IEffectable>(col.gameObject, null, (x,y)=>x.Add(effect));
					}
				}
				if(ExecuteEvents.CanHandleEvent<IGroundSurface>(col.gameObject)) {
					ExecuteEvents.Execute<IGroundSurface>(col.gameObject, null, (x,y)=>x.OnAffectedByExplosion(gameObject, CleanOozeLevel.normal));
				}

				
				CalculatedDamageData damageData = new CalculatedDamageData(myBallifySkill.CalculatedExplosionDamage, Relation.none, false, myBallifySkill.GetOwner().MyGameObject);
				damageData.elementDamage = damageData.damage;
				ExecuteEvents.Execute<IOnAppyDamage>( col.gameObject, 
					null, 
						(x,y)=>x.OnApplyDamage(damageData));
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Impulse along the given direction; pinballs get it scaled down by pinballForceMultiplier.
	/// </summary>
	public void applyForce (Rigidbody rb, Vector3 force) {
		if(rb.GetComponent<PinballPhysicalLogic>() != null) {
			rb.AddForce(force * forceStrength * pinballForceMultiplier, ForceMode.Impulse); //makes pinballs travel slower
		}
		else {
			rb.AddForce(force * forceStrength, ForceMode.Impulse);
		}
	}
	
	/// <summary>
	/// Blows faintable targets into the air, then adds an upward-biased explosion impulse over the
	/// explosion radius.
	/// </summary>
	public void applyExplosionForce (Rigidbody rb, Vector3 position) {
		ExecuteEvents.Execute<IFaintable>(rb.gameObject, null, (x,y)=>x.BlowIntoAir(knockdownDuration, true, null));
		if(rb.GetComponent<PinballPhysicalLogic>() != null) {
			rb.AddExplosionForce(forceStrength * pinballForceMultiplier, position, radius, upwardsExplosionForceMultiplier, ForceMode.Impulse); //makes pinballs travel slower
		}
		else {
			rb.AddExplosionForce(forceStrength, position, radius, upwardsExplosionForceMultiplier, ForceMode.Impulse);
		}
	}

	#region IElemental implementation
	public ElementType GetElement() {
		return elementType;
	}

	public void SetElement(ElementType element) {
		elementType = element;
	}
	#endregion

	[System.Serializable]
	protected class objectStacks {
		public GameObject obj;
		public int stacks;

		public objectStacks(GameObject target, int stackCount) {
			obj = target;
			stacks = stackCount;
		}
	}

	[System.Serializable]
	public class ballHealth : IHealth, IDeath {
		public GameObject myBall;
		public GameObject myZombie;
		public ZombieLogic myZombieLogic;
		public PinballGameLogic pgl;
		
		public int damageSustained;
		public int hitPoint = 10;
		public int maxHitPoint = 10;
		public int morphCollisions;
		public float myLifetime;
		public float damageMultiplierPerHit;
		public float hpBarVerticalOffset = .75f;
		public float lastDamageTime;
		public int currentHits;
		private UIZombieHpBar myHPBar;

		protected int prevMaxHitPoint;
		protected bool isDead;
		private Vector3 startingPosition;

		/// <summary>
		/// The zombie must have a ZombieLogic, since max HP is read from it; the current HP carries
		/// over so damage to the ball is damage to the zombie.
		/// </summary>
		public ballHealth(GameObject ball, GameObject zombie, int startingHealth, Vector3 startPos) {
			myBall = ball;
			myZombie = zombie;
			if(zombie != null) {
				myZombieLogic = zombie.GetComponent<ZombieLogic>();
			}
			hitPoint = startingHealth;
			maxHitPoint = myZombieLogic.ZombieInstance.MyHealth.MaxHP;
			startingPosition = startPos;
			currentHits = 0;
			lastDamageTime = Time.time;

			pgl = ball.GetComponent<PinballGameLogic>();
		}

		/// <summary>
		/// Needs spawnHPBar to have run first, since myHPBar is set only there.
		/// </summary>
		public void transformHPBar() {
			if(myBall != null) {
				myHPBar.transform.position = myBall.transform.position + Vector3.up * hpBarVerticalOffset;
			}
		}

		/// <summary>
		/// Spawns the bar under the world UI panel and binds it to this record.
		/// </summary>
		public void spawnHPBar(GameObject prefab) {
			var hpbar = BattleController.Instance.gameObjectPool.Spawn(
				prefab, 
				myBall.transform.position + Vector3.up * hpBarVerticalOffset, 
				prefab.transform.rotation,
				WorldUILogic.Instance.UIPanel
			);
			myHPBar = hpbar.GetComponent<UIZombieHpBar>();
			myHPBar.bar_hp.Init(this);
		}

		public void despawnHPBar() {
			if(myHPBar != null) {
				BattleController.Instance.gameObjectPool.AddObjectToPool(myHPBar.gameObject);
			}
		}

		/// <summary>
		/// Moves the ball back to its start point, then kills it, which restores the zombie there.
		/// </summary>
		public void returnToStartPosition() {
			myBall.transform.position = startingPosition;
			OnDeath(0);
		}

		#region IHealth implementation
		public bool IsDead
		{
			get{ return isDead; }
			set{ isDead = value; }
		}

		public int MaxHP
		{
			get { return maxHitPoint; }
			// Zero sets max to the current HP. Otherwise HP rises by any growth since the last
			// value set and is clamped: previous 100, new 120, HP 50 gives 70.
			set {
				if(value == 0) {
					maxHitPoint = hitPoint;
					return;
				}

				maxHitPoint = value;
				int hpDiff = maxHitPoint - prevMaxHitPoint;
				if(hpDiff > 0)
				{
					hitPoint += hpDiff;
				}

				if(hitPoint > maxHitPoint)
				{
					hitPoint = maxHitPoint;
				}

				prevMaxHitPoint = maxHitPoint;
			}
		}

		public int CurrentHP
		{
			get { return hitPoint; }
			set { hitPoint = value; }
		}

		/// <summary>
		/// Ignored after death; otherwise clamped at max HP.
		/// </summary>
		public void OnHealed(int amount, HealingLevel healingLevel = HealingLevel.Low)
		{
			if(isDead){
				return;
			}
				
			hitPoint += amount;

			if (hitPoint > maxHitPoint) {
				hitPoint = maxHitPoint;
			}
		}

		public void Revive(float reviveHPMultiplier)
		{
		}
		#endregion
		private int debugOnDeathCalls;

		#region IDeath implementation

		/// <summary>
		/// OnDisappear runs before hitPoint is zeroed, so the zombie gets back the ball's remaining
		/// HP; IsDead makes lifetimeCoroutine stop and drop this record.
		/// </summary>
		public void OnDeath(int deadWay = 0, bool random = true)
		{
			debugOnDeathCalls++;
			OnDisappear();
			hitPoint = 0;
			isDead = true;
		}

		/// <summary>
		/// Undoes the conversion. With the ball present, a living zombie reappears on the ground
		/// under it with at least 1 HP (−5 becomes 1), a dead one is removed from the stage, and
		/// the bar and ball return to their pools. With the ball gone, the zombie is moved to (0,
		/// 0, 1000), given full HP and hit with 100000 damage credited to the hero. Either way its
		/// mark is cleared.
		/// </summary>
		public void OnDisappear()
		{
			//in the event that the ball is dead (lifetime is over and such)
			if(myBall != null) {
				if(myZombieLogic != null && !myZombieLogic.ZombieInstance.MyHealth.IsDead) {
					myZombie.SetActive(true);
					myZombie.GetComponent<Collider>().enabled = true;
					ExecuteEvents.Execute<IActive>(myZombie, null, (x,y)=>x.SetActive(true));
					myZombie.transform.position = new Vector3(myBall.transform.position.x, 0f, myBall.transform.position.z);

					myZombie.GetComponent<IHealth>().CurrentHP = Mathf.Max(1, hitPoint);
				}

				if(myZombieLogic != null && myZombieLogic.ZombieInstance.MyHealth.IsDead) {
					BattleController.Instance.CurrentStage.RemoveZombie(myZombie);
				}

				despawnHPBar();

				Singleton<PinballPool>.Instance.Add(myBall);
			}
			else {
				//in the event that it has been killed normally (such as by the player hitting it with a normal ball)
				var tempDamage = new CalculatedDamageData(100000, Relation.none, false, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject);
				myZombie.SetActive(true);
				myZombie.GetComponent<Collider>().enabled = true;
				ExecuteEvents.Execute<IActive>(myZombie, null, (x,y)=>x.SetActive(true));
				myZombie.transform.position = new Vector3(0f, 0f, 1000f);

				myZombie.GetComponent<IHealth>().CurrentHP = Mathf.Max(1, maxHitPoint);
				ExecuteEvents.Execute<IOnAppyDamage>( myZombie, 
					null, 
						(x,y)=>x.OnApplyDamage(tempDamage));
			}

			markedZombies.Remove(myZombie);
		}
		#endregion
	}
}
