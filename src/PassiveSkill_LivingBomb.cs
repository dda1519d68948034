/*
 * Sets off explosions on randomly chosen zombies each time the ball goes out of bounds. At level
 * 10 it also does this when a zombie damages the hero. Event subscriptions wait until the battle
 * has begun. Each explosion pushes nearby enemies with a physics impulse, knocks them into the air
 * for a level-based time, and deals hero-based damage to every enemy collider in its radius. From
 * level 5, two distinct zombies are chosen instead of one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Living Bomb passive skill . Use during battle and do as much as the author wants.
/// </summary>
public class PassiveSkill_LivingBomb : PassiveSkill {
	public DamageCalculator.Param param;
	public GameObject explosionFx;
	public AudioClip audio_explosion;
	public int baseForceStrengh;

	/// <summary>
	/// Because of Mathf.Max, levels below 5 count as 5. Level 3 gives 2.5 + 0.2 * 5 = 3.5, and
	/// level 8 gives 2.5 + 1.6 = 4.1.
	/// </summary>
	private float explosionRadius { get { return 2.5f + 0.2f * Mathf.Max (level, 5); } }
	private float damageMultiplier {
		get {
			switch (level) {
			case 1:
			case 2:
			case 3:
			case 4:
			case 5:
				return level;
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
				// For example, level 7 gives 5 + 2 * 5 = 15. Levels outside 1 to 10 fall back to
				// 1.
				return 5 + (level - 5) * 5;

			default:
				return 1f;
			}
		}
	}
	private float fallDownDuration {
		get {
			switch (level) {
			case 1:
				return 2.8f;
			case 2:
				return 3.2f;
			case 3:
				return 3.7f;
			case 4:
				return 4.4f;
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
				return 5.6f;

			default:
				return 1f;
			}
		}
	}

	int explodeTimes { get { if (activeMulti) return 2; else return 1; } }
	bool activeMulti { get { return level >= 5; } }
	bool activeOnHeroDamaged { get { return level >= 10; } }
	void OnEnable ()
	{
		StartCoroutine (DelayStart ());
	}
	IEnumerator DelayStart ()
	{
		// Subscriptions are delayed until the battle has begun, so events before that cause no
		// explosions.
		yield return new WaitUntil (() => SingleInstance<BattleController>.Instance.IsBattleBegan);
		PinballGameLogic.OnBallOutOfBounds += PinballGameLogic_OnBallOutOfBounds;
		DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
	}
	void OnDisable ()
	{
		PinballGameLogic.OnBallOutOfBounds -= PinballGameLogic_OnBallOutOfBounds;
		DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
	}

	void DamagableHeroLogic_OnHeroDamaged (Hero hero, CalculatedDamageData data)
	{
		if (activeOnHeroDamaged && DamageCalculator.IsDamageFromZombie (data)) {
			StartCoroutine (ExplosionCoroutine ());
		}
	}

	private void PinballGameLogic_OnBallOutOfBounds (PinballGameLogic obj)
	{
		StartCoroutine (ExplosionCoroutine ());
	}



	IEnumerator ExplosionCoroutine ()
	{
		if (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count == 0) { }
		else {
			// Store the chosen zombies in a list first. Must be different zombies.
			List<Vector3> chosenZombies = new List<Vector3> ();
			int aliveZombieCount = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count;
			for (int i = 0; i < aliveZombieCount; i++) {
				// Each zombie is picked with probability (picks still needed) / (zombies not yet
				// checked). This yields distinct zombies with equal chance. If fewer zombies are
				// alive than needed, every one is picked. For example, with one zombie and two
				// picks needed, the chance is 2/1.
				if (Random.Range (0f, 1f) < ((float)(explodeTimes - chosenZombies.Count) / (float)(aliveZombieCount - i))) {
					chosenZombies.Add (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies [i].transform.position);
				}
				if (chosenZombies.Count >= explodeTimes || aliveZombieCount == chosenZombies.Count)
					break;
			}

			foreach (Vector3 zombiePos in chosenZombies) {
				// The explosion uses the zombie's position at the time of choosing, with its
				// height set to 0.1.
				Explode (new Vector3 (zombiePos.x, 0.1f, zombiePos.z));
			}
		}

		yield return null;
	}


	void Explode (Vector3 explosionPos)
	{
		//physic explosion force
		Collider[] cols = new Collider[50];
		// At most 50 enemy colliders are collected. Any beyond that are not affected.
		int hitCount = Physics.OverlapSphereNonAlloc (explosionPos, explosionRadius, cols, GlobalSettings.enemyLayer);
		for (int i = 0; i < hitCount; i++) {
			Collider collider = cols [i];
			Rigidbody rigidbody = null;
			if (collider != null) {
				rigidbody = collider.GetComponent<Rigidbody> ();
				// Zombie props take damage but are not pushed.
				if (rigidbody != null && collider.GetComponent<ZombiePropLogic> () == null) {
					applyExplosionForce (rigidbody, explosionPos);
				}

				// Deal damage
				param.attackMultiplier = damageMultiplier;
				// Damage comes from the current hero, scaled by the level multiplier. It is
				// applied to every collider found, including ones without a rigidbody.
				CalculatedDamageData cdd = DamageCalculator.Calculate (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, null, 1, this.gameObject, param);
				ExecuteEvents.Execute<IOnAppyDamage> (collider.gameObject, null, (x, y) => x.OnApplyDamage (cdd));
			}
		}
		SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (explosionFx, explosionPos);
	}

	public void applyExplosionForce (Rigidbody rb, Vector3 position)
	{
		// The target is first told to faint for fallDownDuration, and then it gets a single
		// impulse with an upward modifier of 1.
		ExecuteEvents.Execute<IFaintable> (rb.gameObject, null, (x, y) => x.BlowIntoAir (fallDownDuration));
		rb.AddExplosionForce (baseForceStrengh, position, explosionRadius, 1f, ForceMode.Impulse);
	}
}
