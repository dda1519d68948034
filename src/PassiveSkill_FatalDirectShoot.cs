/*
 * Listens for ball hits on enemy zombies and decides whether a hit is fatal. A fatal hit deals
 * damage calculated with a level-based attack multiplier and shows a popup. If the zombie dies and
 * a handler blows it into the air, its rigidbody is kicked. For direct shots, a random roll whose
 * upper bound shrinks from 200 near the ship to 100 far away is judged by a Weight object that
 * updates itself on success or failure.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;

/// <summary>
/// A direct shot may become fatal and deal multiplied damage; the chance depends on the distance to the ship.
/// From a certain level the damage grows with the distance, and at the highest level a fatal shot makes the next shots fatal too.
/// </summary>
public class PassiveSkill_FatalDirectShoot : PassiveSkill
{
	public float maxDistance = 30;
	public float minDistance = 5;

	public float baseChance = 0.02f;
	public float chanceIncrement = 0.01f;
	/// <summary>
	/// With the defaults, level 1 gives 0.02 and each level adds 0.01, so level 10 gives 0.11.
	/// </summary>
	float FatalChance => baseChance + (level - 1) * chanceIncrement;
	public float baseDamageMultiplier = 15;
	public float damageMultiplierIncrement = 4;
	public SkillGrowableValue_Float damageMultiplier_v2;
	/// <summary>
	/// With the defaults, level 1 gives 15 and level 5 gives 31, plus what damageMultiplier_v2
	/// yields for the level.
	/// </summary>
	float DamageMultiplier => baseDamageMultiplier + (level - 1) * damageMultiplierIncrement + damageMultiplier_v2.finalValue (level);

	public DamageCalculator.Param damageParam;
	public float kickZombieForce = 1500000;
	public Vector3 kickZombieDirection = new Vector3 (0, 1, -0.5f);
	public int randomUpperBoundMax = 200; // boost at min distance (+0%)
	public int randomUpperBoundMin = 100; // boost at max range (+100%)
	public override int Level
	{
		get
		{
			return base.Level;
		}
		// Keeps fatalWeight in step with the level: currentValue is FatalChance as a truncated
		// whole percent, and valueMod_fail is sixty times the chance, truncated.
		set
		{
			base.Level = value;
			var chance = FatalChance;
			fatalWeight.currentValue = (int)(FatalChance * 100);
			fatalWeight.valueMod_fail = (int)(6 * chance * 10);
		}
	}
	public Weight fatalWeight;

	[Header ("Damage To Further Enemy")]
	public int distToDamage_level = 6;
	public SkillGrowableValue_Float distToDamage_damageMulPerUnit;
	public int distToDamage_minDist = 10; // after this distance, this effect will be applied
	[Header ("Multiple Fatal")]
	public int multipleFatal_level = 10;
	public int multipleFatal_amount = 2; // amount of next shots that will be sure fatal
	int multipleFatal_curAmount;

	void OnEnable ()
	{
		PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
	}

	void PinballGameLogic_OnBallHitObject (PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
	{
		// Non-enemies are ignored; non-direct hits pass only while multipleFatal_amount is
		// positive, and then only a pending guaranteed shot can make them fatal.
		if (!target.HasLayer (GlobalSettings.enemyLayer) || (!isDirectShoot && multipleFatal_amount <= 0))
			return;
		var zombieLogic = target.GetComponent<ZombieLogic> ();
		if (zombieLogic == null)
			return;

		var onDamageHandler = target.GetComponent<IOnAppyDamage> ();
		if (onDamageHandler == null)
			return;

		var health = target.GetComponent<IHealth> ();
		if (health == null)
			return;

		var successFatalShoot = false;
		// Pending guaranteed shots are used first and count as a weight success without any roll.
		if (multipleFatal_curAmount > 0)
		{
			--multipleFatal_curAmount;
			fatalWeight.OnSuccess ();
			successFatalShoot = true;
		} else if (isDirectShoot)
		{
			var shipPos = SingleInstance<BattleController>.Instance.Ship.transform.position;
			var pos = target.transform.position;
			var distance = Mathf.Abs (pos.z - shipPos.z);

			// With the defaults, a zombie 17.5 units from the ship gives 0.5 here and 0.5 after
			// inversion, so upperBound is 150 and the roll falls in 0 to 149.
			var alpha = (distance - minDistance) / (maxDistance - minDistance);
			alpha = 1 - Mathf.Clamp01 (alpha);
			var upperBound = (int)(randomUpperBoundMin + alpha * (randomUpperBoundMax - randomUpperBoundMin));
			upperBound = Mathf.Clamp (upperBound, randomUpperBoundMin, randomUpperBoundMax);
			var value = UnityEngine.Random.Range (0, upperBound);

			if (fatalWeight.CompareValue (value))
			{
				fatalWeight.OnSuccess ();
				successFatalShoot = true;
				if (level >= multipleFatal_level)
				{
					// At multipleFatal_level, a fatal direct shot makes the next
					// multipleFatal_amount qualifying hits fatal.
					multipleFatal_curAmount = multipleFatal_amount;
				}
			} else
				fatalWeight.OnFail ();
		}

		if (successFatalShoot)
		{
			damageParam.attackMultiplier = DamageMultiplier;
			var effectextraDamageMultiplier = 1.0f;
			if (level >= distToDamage_level)
			{
				// Uses the hit point's horizontal distance to ShipStim, not the z-gap to Ship used
				// for the chance. Beyond distToDamage_minDist the multiplier becomes 1 plus
				// distance times the per-unit value.
				var dist = hitPosition.GetHorizontalDistance (SingleInstance<BattleController>.Instance.ShipStim.transform.position);
                if (dist > distToDamage_minDist)
				{
                    effectextraDamageMultiplier += dist * distToDamage_damageMulPerUnit.finalValue(level);
				}
			}
			var damageData = DamageCalculator.Calculate (owner, zombieLogic.GetClassInstance (), effectextraDamageMultiplier, this.gameObject, damageParam);
			onDamageHandler.OnApplyDamage (damageData, true);

			var zombiePosInScreen = Camera.main.WorldToScreenPoint (ObjectPhysicScale.GetGameObjectPhysicTop (target));
			var message = string.Format ("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.fatal, damageData.damage);
			SingleInstance<PinballUtility>.Instance.PopupIndicator (zombiePosInScreen, message, 55, 
				false, Color.red, 0f, UIDynamicText.PopupStyle.normal);

			// Only a kill can trigger the kick, and only if an IFaintable handler reports the
			// zombie was blown into the air and it has a Rigidbody.
			if (health.IsDead)
			{
				var effectMainFlipperIsBlowZombie = false;
				ExecuteEvents.Execute<IFaintable> (target, null, (x, y) => effectMainFlipperIsBlowZombie = x.BlowIntoAir (9999f));

				if (effectMainFlipperIsBlowZombie)
				{
					var rb = target.GetComponent<Rigidbody> ();
					if (rb != null)
						rb.AddForce (kickZombieDirection * kickZombieForce);
				}
			}
		}
	}

	void OnDisable ()
	{
		PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
	}
}
