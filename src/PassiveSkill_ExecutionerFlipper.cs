/*
 * Attaches two axe objects to the ship's flippers and, while not in cooldown, turns a flipper hit
 * on a zombie into an execution: damage is set to the maximum, kick force is overridden, and
 * effects and sounds play. Update drives the axes, which swing to the execution angle and then
 * keep turning in one-second steps over the cooldown toward almost a full turn, resting again once
 * it ends. From level 5, each execution raises a shared attack multiplier on all heroes by 0.02.
 * At level 10, every second execution cuts the remaining cooldown to one second.
 */
using UnityEngine;

/// <summary>
/// Axes on the flippers execute the hit zombie, then turn back and recharge over a cooldown
/// </summary>
public class PassiveSkill_ExecutionerFlipper : PassiveSkill
{
	[Header ("Axe")]
	public GameObject left_Axe;
	public GameObject right_Axe;
	public ParticleSystem fx_left_Axe;
	public ParticleSystem fx_right_Axe;
	public ParticleSystem fx_recharge_left_Axe;
	public ParticleSystem fx_recharge_right_Axe;
	float left_Axe_initAngle;
	float right_Axe_initAngle;
	Quaternion left_Axe_targetRot;  //target rot for smooth when idle
	Quaternion right_Axe_targetRot;  //target rot for smooth when idle
	public AudioClip audio_execute;
	public AudioClip audio_execute2;
	public float overrideKickZombieForce = 2500000;

	/// <summary>
	/// Starting at -99 keeps InCooldown false at startup for any cooldown up to 30 seconds.
	/// </summary>
	float lastExecuteTime = -99;
	float lastRotateAxeTime = -99;
	int currentExecution;

	const float eachTimeAttackBoost = 0.02f;
	const int executionNeed = 2;
	const float axeExecuteAngle = -179;

	/// <summary>
	/// Cooldown in seconds falls from 30 at level 1 by 3 per level to 6 at levels 9 and 10. Any
	/// other level gives 0, which never counts as cooling down.
	/// </summary>
	int Cooldown
	{
		get
		{
			switch (level)
			{
			case 1: 
				return 30; 
			case 2: 
				return 27; 
			case 3: 
				return 24; 
			case 4: 
				return 21; 
			case 5: 
				return 18; 
			case 6: 
				return 15; 
			case 7: 
				return 12; 
			case 8: 
				return 9; 
			case 9: 
				return 6; 
			case 10: 
				return 6; 
			default: 
				return 0; 
			}
		}
	}

	bool InCooldown => Time.time - lastExecuteTime < Cooldown;

	bool activeAddAttack => level >= 5;
	bool activeRecharge => level >= 10;

	void OnEnable ()
	{
		FlipperGameLogic.beforeFlipperHitZombie += BeforeFlipperHitZombie;
		left_Axe.SetActive (true);
		right_Axe.SetActive (true);
	}

	void OnDisable ()
	{
		FlipperGameLogic.beforeFlipperHitZombie -= BeforeFlipperHitZombie;
		left_Axe.SetActive (false);
		right_Axe.SetActive (false);

		if (activeAddAttack)
		{
			foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
			{
				hero.Attribute_HighLevelAttack.RemoveModifier (atkModifier);
			}
		}
	}

	/// <summary>
	/// Each axe is reparented under its flipper at the local origin with identity rotation, so both
	/// initial angles read as 0 and the targets start at rest.
	/// </summary>
	void Awake ()
	{
		left_Axe.transform.SetParent (SingleInstance<BattleController>.Instance.Ship.leftFlipper.transform);
		left_Axe.transform.localPosition = Vector3.zero;
		left_Axe.transform.localRotation = Quaternion.identity;
		left_Axe.transform.localScale = Vector3.one;
		left_Axe_initAngle = left_Axe.transform.localRotation.eulerAngles.y;

		right_Axe.transform.SetParent (SingleInstance<BattleController>.Instance.Ship.rightFlipper.transform);
		right_Axe.transform.localPosition = Vector3.zero;
		right_Axe.transform.localRotation = Quaternion.identity;
		right_Axe.transform.localScale = Vector3.one;
		right_Axe_initAngle = right_Axe.transform.localRotation.eulerAngles.y;

		left_Axe_targetRot = left_Axe.transform.localRotation;
		right_Axe_targetRot = right_Axe.transform.localRotation;

		// Starts at 1 and is only ever increased, in BeforeFlipperHitZombie.
		atkModifier = new AttributeModifier (1f, AttributeModifierAlgorithmType.LinearMultiplication);
	}

	void Update ()
	{
		if (InCooldown)
		{
			// During cooldown the target is recomputed at most once per second. With a 30 s
			// cooldown, 15 s after an execution anglePerSec is -90, so the target is -269 degrees;
			// at the end it reaches -359.
			if (Time.time - lastRotateAxeTime > 1)
			{
				lastRotateAxeTime = Time.time;
				var total = Cooldown;
				var delta = Time.time - lastExecuteTime;
				var anglePerSec = -180 * delta / total;
				left_Axe_targetRot = Quaternion.Euler (0, left_Axe_initAngle + axeExecuteAngle + anglePerSec, 0);
				right_Axe_targetRot = Quaternion.Euler (0, right_Axe_initAngle + axeExecuteAngle + anglePerSec, 0);
				// The higher smoothing makes the axe catch up quickly to each one-second target.
				currentSmooth = axe_rotateSmoothInCooldown;
			}
		} else
		{
			left_Axe_targetRot = Quaternion.Euler (0, left_Axe_initAngle, 0);
			right_Axe_targetRot = Quaternion.Euler (0, right_Axe_initAngle, 0);
		}

		// Each frame moves the axe a fraction currentSmooth * deltaTime of the way toward its
		// target, so it eases instead of snapping.
		left_Axe.transform.localRotation = Quaternion.Lerp (left_Axe.transform.localRotation, left_Axe_targetRot,
			currentSmooth * Time.deltaTime);
		right_Axe.transform.localRotation = Quaternion.Lerp (right_Axe.transform.localRotation, right_Axe_targetRot,
			currentSmooth * Time.deltaTime);
	}

	float currentSmooth = 10;
	public float axe_rotateSmooth = 10;
	public float axe_rotateSmoothInCooldown = 50;
	AttributeModifier atkModifier;
	/// <summary>
	/// The ref parameters let it replace this hit's damage and kick force; during cooldown they are
	/// left unchanged.
	/// </summary>
	void BeforeFlipperHitZombie (FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce)
	{
		if (!InCooldown)
		{
			lastExecuteTime = Time.time;
			lastRotateAxeTime = Time.time;

			damageData.damage = CalculatedDamageData.Max.damage;
			kickZombieForce = overrideKickZombieForce;

			if (activeAddAttack)
			{
				// The same modifier object is added to every hero after its value grows by 0.02,
				// giving 1.02 after the first execution and 1.04 after the second.
				atkModifier.SetValue (atkModifier.value + eachTimeAttackBoost);
				foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
				{
					hero.Attribute_HighLevelAttack.AddModifier (atkModifier);
				}
			}
			if (activeRecharge)
			{
				++currentExecution;
				if (currentExecution >= executionNeed)
				{
					currentExecution = 0;
					// Backdates the execution time so only one second of cooldown remains: at
					// level 10 (6 s cooldown) it becomes now minus 5.
					lastExecuteTime = Time.time - (Cooldown - 1);
					fx_recharge_left_Axe.Play ();
					fx_recharge_right_Axe.Play ();
				}
			}
			fx_left_Axe.Play ();
			fx_right_Axe.Play ();
			left_Axe_targetRot = Quaternion.Euler (0, left_Axe_initAngle + axeExecuteAngle, 0);
			right_Axe_targetRot = Quaternion.Euler (0, right_Axe_initAngle + axeExecuteAngle, 0);
			// Normal smoothing is used for the swing to the execution angle; Update switches to
			// the cooldown smoothing after about a second.
			currentSmooth = axe_rotateSmooth;
			AudioManager.PlayAudio (Singleton<AudioManager>.Instance.audioSource_FX, audio_execute);
			AudioManager.PlayAudio (Singleton<AudioManager>.Instance.audioSource_FX, audio_execute2);
		}
	}
}
