/*
 * Turns the ship's save-ball zone into a knock-back wave. Once the battle has begun, the zone is
 * switched on and its hit event is subscribed; from flipper_level on, a flipper hitting a zombie
 * also fires a wave. GenerateWave acts only while isActivated is true: it switches the zone off
 * and starts EnterCoolDown, which restores both after cooldown seconds. PushOut plays the wave
 * effect, may relaunch the ball beside a flipper, and starts PushOutZombies, which pushes
 * colliders within radius for a short run of frames and adds knock-down and burn on the last
 * frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PassiveSkill_NoBallAllow : PassiveSkill
{
	//Activate when the pinball hits the rear ballblock, it creates a wave of force that sends the pinball back into play and push or knock down nearby zombies


	[Header("Knock Down")]
	public int knockdown_level = 5;

	[Header("Activate by flippers")]
	public int flipper_level = 10;

	[Header("Fire Push")]
	public int firePush_level = 9;


	public LayerMask layerMask;

	public ParticleSystem waveFx;


	public AudioClip audio_wave;
	public AudioClip audio_wave2;

	public bool testNoCD;

	/// <summary>
	/// Reused buffer for OverlapSphereNonAlloc, so at most 50 colliders are affected per wave and
	/// any beyond that are ignored.
	/// </summary>
	Collider[] zombies = new Collider[50];
	/// <summary>
	/// Starts true so the first hit after the zone is activated fires a wave; EnterCoolDown clears
	/// it for the length of the cooldown.
	/// </summary>
	bool isActivated = true;

	public SkillGrowableValue_Float knockdown_duration;
	public SkillGrowableValue_Int knockdown_threshold;
	int knockDownIndex = 0;

	public SkillGrowableValue_Int firePush_duration;
	public BattleEffect.BasicParam firePush_burnParam;

	/// <summary>
	/// Level 3 gives 14; level 5 and above reach the cap of 18.
	/// </summary>
	public float radius { get { return Mathf.Min(8 + 2 * level, 18); } }
	/// <summary>
	/// Level 4 gives 12 seconds; level 6 and above stay at the floor of 6.
	/// </summary>
	public float cooldown { get { if (testNoCD) { return 0; } return Mathf.Max(24 - 3 * level, 6); } }
	float startSize { get { return 4 + 0.6f * level; } }
	/// <summary>
	/// Level is capped at 5: level 2 gives 140000 backward, level 5 or more gives 200000.
	/// </summary>
	Vector3 pushForce { get { int capLvl = Mathf.Min(5, level); return Vector3.back * (100000 + 20000 * capLvl); } }

	private void OnEnable()
	{
		StartCoroutine(DelayStart());
	}

	private void OnDisable()
	{
		// Both unsubscribing and switching the zone off go through BattleController, so both are
		// skipped when no instance exists.
		if (SingleInstance<BattleController>.Instance != null)
		{
			SingleInstance<BattleController>.Instance.Ship.saveBallZone.onSaveBallZoneHitBall -= onSaveBallZoneHitBall;
			DeactivateZone();
		}

		FlipperGameLogic.afterFlipperHitZombie -= AfterFlipperHitZombie;
	}

	private void onSaveBallZoneHitBall(Collider ball)
	{
		GenerateWave(ball, true, true);
	}

	private void GenerateWave(Collider ball, bool pushBall, bool pushZombie)
	{
		if (isActivated)
		{
			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_wave);
			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_wave2);

			DeactivateZone();
			StartCoroutine(EnterCoolDown());

			PushOut(ball, pushBall, pushZombie);
		}
	}

	IEnumerator DelayStart()
	{
		yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
		ActivateZone();
		SingleInstance<BattleController>.Instance.Ship.saveBallZone.onSaveBallZoneHitBall += onSaveBallZoneHitBall;
		if (level >= flipper_level) { FlipperGameLogic.afterFlipperHitZombie += AfterFlipperHitZombie; }
	}

	IEnumerator EnterCoolDown()
	{
		isActivated = false;
		yield return new WaitForSeconds(cooldown);
		ActivateZone();
		isActivated = true;
	}


	void PushOut(Collider ball, bool pushBall, bool pushZombie)
	{
		waveFx.transform.position = SingleInstance<BattleController>.Instance.Ship.saveBallZone.transform.position;
		var main = waveFx.main;
		main.startSize = startSize;

		waveFx.Play();

		if (pushBall)
		{
			try
			{
				// Frame-count parity picks the flipper, so the side depends on the frame rather
				// than a random roll. The ball is then placed 3 units behind that flipper at
				// height 5.
				bool useLeft = !CustomMethods.IsEven(Time.frameCount);
				Vector3 pos = useLeft ? SingleInstance<BattleController>.Instance.Ship.leftFlipper.transform.position : SingleInstance<BattleController>.Instance.Ship.rightFlipper.transform.position;
				pos.z -= 3;
				pos.y = 5;
				ball.transform.position = pos;

				PinballPhysicalLogic ppl = ball.GetComponent<PinballPhysicalLogic>();
				if (ppl!=null)
				{
					// Velocity is zeroed so motion from before the teleport is dropped before
					// OnShoot.
					ppl.MyRigidBody.velocity = Vector3.zero;
					ppl.OnShoot();
				}	           
			}
			catch
			{
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) { Debug.LogErrorFormat("Failed to return the ball {0} back to the level.", name); }
			}
		}

		if (pushZombie)
		{
			StartCoroutine(PushOutZombies());
		}
	}

	IEnumerator PushOutZombies()
	{
		firePush_burnParam.duration = firePush_duration.finalValue(level);

		//knock down
		int knockDownThreshold = knockdown_threshold.finalValue(level);
		knockDownThreshold = Mathf.Max(1, knockDownThreshold);

		int count = Physics.OverlapSphereNonAlloc(SingleInstance<BattleController>.Instance.Ship.saveBallZone.transform.position, radius, zombies, layerMask);
		// The push lasts about 0.4 seconds, counted in frames: a target frame rate of 60 gives 24
		// frames of force.
		int frameAmount = Mathf.RoundToInt(Application.targetFrameRate * 0.4f);
		for (int i = 0; i < frameAmount; i++)
		{
			for (int j = 0; j < count; j++)
			{
				//AddForce
				if (zombies[j].attachedRigidbody != null)
				{
					zombies[j].attachedRigidbody.AddForce(pushForce);
				}

				//KnockDown
				if (i == frameAmount - 1 && level >= knockdown_level && knockDownIndex >= knockDownThreshold)
				{
					knockDownIndex = 1;
					IFaintable faint = zombies[j].GetComponent<IFaintable>();
					if (faint != null)
					{
						faint.FallDown(knockdown_duration.finalValue(level), false, true, FallDownAnimWay.random);
					}
				}

				knockDownIndex++;

				// The burn uses firePush_burnParam, whose duration was set from firePush_duration
				// when this wave started.
				if (i == frameAmount - 1 && level >= firePush_level)
				{
					IEffectable effectable = zombies[j].GetComponent<IEffectable>();
					if (effectable!=null)
					{
						BattleEffect burn = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, firePush_burnParam, owner);
						effectable.Add(burn);
					}
				}
			}

			yield return null;
		}
	}

	void ActivateZone()
	{
		SingleInstance<BattleController>.Instance.Ship.saveBallZone.SetActive(true);
	}

	void DeactivateZone()
	{
		SingleInstance<BattleController>.Instance.Ship.saveBallZone.SetActive(false);
	}

	void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData)
	{
		if (isActivated)
		{
			// A flipper wave pushes no ball but still deactivates the zone and starts the shared
			// cooldown.
			GenerateWave(null, false, true);
		}
	}
}
