/*
 * Turns the ball into a charged ice attack. Charge builds through AddCharge, or through combo
 * milestones from `comboProjectile_level`. When the ball is charged, it reaches the threshold and
 * shows the shell. The next qualifying hit in HitTarget spends the charge. That hit freezes the
 * target, deals extra damage and may launch ice projectiles. If the target is already frozen, it
 * also launches a ring of projectiles. Projectile count, damage and bounces grow with level, combo
 * and the owner's element attack. The Level setter keeps the freeze duration and the on-killing
 * switch in step with level.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_SplittingIce : BallModifier
{
	[Header("Charge")]
	public GameObject fx_shell;
	public int chargeThreshold = 5;
	private int chargeValue;
	private bool isCharged;

	[Header("Extra Damage")]
	public DamageCalculator.Param extraDamageParam;
	public float baseExtraDamageMultiplier = 1f;
	public float extraDamageMultiplierIncrement = 0.3f;
	public SkillGrowableValue_Float extraDamageMultiplierIncrement_tier2;

	/// <summary>
	/// Level 4 with the default fields gives 1 + 3 * 0.3 = 1.9, plus the tier-2 growable value.
	/// </summary>
	public float ExtraDamageMultiplier
	{
		get
		{
			return baseExtraDamageMultiplier + (level-1)*extraDamageMultiplierIncrement + extraDamageMultiplierIncrement_tier2.finalValue(level);
		}
	}

	[Header("Spliiting Ice")]
	public EffectableObjectColorMod colorMod;
	private BattleEffect.BasicParam frozenEffect_param;
	public float frozenEffect_baseDuration = 5f;
	public float frozenEffect_durationIncrement = 1f;
	public AudioClip[] audio_spawnProjectile;
	public AudioClip[] audio_spawnKillingProjectiles;

	[Header("Ice projectiles")]
	public bool sendProjectilesOnHit;
	public GameObject projectile_prefab;
	public float projectile_flySpeed = 15;
	public SkillGrowableValue_Float projectile_damageMul;
	public SkillGrowableValue_Float projectile_damageMul_tier2;

	public float Projectile_DamageMultiplier
	{
		get
		{
			return projectile_damageMul.finalValue(level) + projectile_damageMul_tier2.finalValue(level);
		}
	}

	public int projectile_onHit_baseAmount = 1;
	public int projectile_onHit_amountIncrement = 1;
	public int projectile_onHit_maxAmount = 6;
	public float sendProjectilesOnHitInterval = 0.5f;
	public int projectile_onHit_comboToAmount = 40;

	/// <summary>
	/// Base plus per-level increment plus one extra per 40 combo, capped at 6. Level 3 with combo
	/// 85 gives 1 + 2 + 2 = 5. Level 5 with combo 100 gives 7, which is capped to 6.
	/// </summary>
	public int Projectile_onHit_amount
	{
		get
		{
			int amount = projectile_onHit_baseAmount + Mathf.CeilToInt((level - 1)) * projectile_onHit_amountIncrement + SingleInstance<BattleController>.Instance.comboManager.CurrentCombo / projectile_onHit_comboToAmount;
			amount = Mathf.Min(projectile_onHit_maxAmount, amount);
			return amount;
		}
	}

	/// <summary>
	/// Starts far in the past so the first charged hit passes the interval check.
	/// </summary>
	private float lastSendProjectilesOnHitTime = -99f;

	[Header("Lvl 3+ Ice projectiles On Killing")]
	public bool sendProjectilesOnKilling;
	public int projectile_onKilling_baseAmount = 5;
	public int projectile_onKilling_amountIncrement = 2;
	public int projectile_onKilling_maxAmount = 15;

	/// <summary>
	/// Below level 3 the count is 0. The combo bonus shares the on-hit divisor: level 4 with combo
	/// 40 gives 5 + 2 + 1 = 8, capped at 15.
	/// </summary>
	public int Projectile_onKilling_amount
	{
		get
		{
			if(level < 3)
			{
				return 0;
			}

			int amount = projectile_onKilling_baseAmount + ((level - 3) * projectile_onKilling_amountIncrement) + SingleInstance<BattleController>.Instance.comboManager.CurrentCombo / projectile_onHit_comboToAmount;
			amount = Mathf.Min(projectile_onKilling_maxAmount, amount);
			return amount;
		}
	}

	[Header("Combo Projectile")]
	public int comboProjectile_level = 5;
	public SkillGrowableValue_Int comboProjectile_comboThreshold;

	[Header("Bouncy projectiles")]
	public int bounce_level = 10;
	public int bounce_elemAttackToBounceThreshold = 100;

	public override int Level 
	{
		get
		{
			return base.Level;
		}
		set
		{
			base.Level = value;

			frozenEffect_param.initDegree = 1;
			// Level 3 with defaults gives 5 + 1 * 2 = 7 seconds of freeze.
			frozenEffect_param.duration = frozenEffect_baseDuration + (frozenEffect_durationIncrement * (level - 1));

			if(level >= 3)
			{
				// Reset to false when the level is lowered below 3.
				sendProjectilesOnKilling = true;
			}
			else
			{
				sendProjectilesOnKilling = false;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// Sends this modifier's color mod to the pinball object through the event system.
		ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x,y)=>{
			x.PushColorChange(colorMod);
		});

		// Pre-fills the effect pool with 10 frozen and 20 chill effects.
		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.frozen, 10);
		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.chill, 20);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Each enable starts uncharged, with the shell hidden.
		UnchargeBall();

		// The subscription is to a static event, so it must be removed in OnDisable, or a disabled
		// or destroyed modifier would still be charged by combos.
		ComboManager.OnComboAdded += this.ComboManager_OnComboAdded;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		ComboManager.OnComboAdded -= this.ComboManager_OnComboAdded;
	}

	/// <summary>
	/// The guard makes repeated calls harmless; `chargeValue` resets so that counting starts again
	/// from zero.
	/// </summary>
	private void ChargeBall()
	{
		if(!isCharged)
		{
			chargeValue = 0;
			fx_shell.gameObject.SetActive(true);
			isCharged = true;
		}
	}

	private void UnchargeBall()
	{
		chargeValue = 0;
		fx_shell.gameObject.SetActive(false);
		isCharged = false;
	}

	public override void HitTarget(GameObject target)	
	{
		base.HitTarget(target);

		if (CustomMethods.HasLayer(target, hitLayer.value)) 
		{
			//try freeze
			IEffectable effectable = target.GetComponent<IEffectable>();

			if (effectable == null) 
			{
				//untarget entity, ignore!
				return;
			}

			// Only a charged hit spends the charge; hits on an uncharged ball add nothing here
			// beyond the base behaviour.
			if(isCharged)
			{
				UnchargeBall();

				// The ring fires only when the target was already frozen before this hit. The
				// freeze below is applied afterwards.
				if(sendProjectilesOnKilling && effectable.ContainsEffect(BattleEffectName.frozen))
				{
					playAudio(audio_spawnKillingProjectiles);
					int projectilesCount = Projectile_onKilling_amount;
					Vector3 spawnPosition = target.transform.position + Vector3.up;
					// Integer division spreads the projectiles evenly. With 8 projectiles the step
					// is 45, giving directions 45, 90, up to 360 degrees.
					int angleIncrement = 360 / projectilesCount;
					for (int i = 0; i < projectilesCount; i++) 
					{
						Quaternion rotation = Quaternion.Euler(0, angleIncrement * (i+1), 0);
						Vector3 direction = rotation * Vector3.forward;
						direction.y = 0;
						direction.Normalize();
						SendProjectiles(spawnPosition, direction);
					}
				}

				//freeze target
				BattleEffect freezeEffect = effectable.GetEffect(BattleEffectName.frozen);
				// An existing freeze is left as it is, so a repeat hit does not add a second
				// freeze.
				if (freezeEffect == null) 
				{
					freezeEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, frozenEffect_param, owner);
					effectable.Add(freezeEffect);
				}

				extraDamageParam.elementMultiplier = ExtraDamageMultiplier;

				CalculatedDamageData cdd = DamageCalculator.Calculate(owner, null, 1, gameObject, extraDamageParam);

				Character attackee01 = null;
				IAttributeContainerReference<Character> charContainer = target.GetComponent<IAttributeContainerReference<Character>>();
				if (charContainer != null)
				{
					attackee01 = charContainer.GetClassInstance();
				}
				CalculatedDamageData damageData = DamageCalculator.Calculate(owner, attackee01, 1, gameObject,extraDamageParam);
				
				ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x,y) => 
				{
					x.OnApplyDamage(damageData, true);
				});

				//Send projectiles, interval check must be passed
				if(sendProjectilesOnHit && Time.time - lastSendProjectilesOnHitTime > sendProjectilesOnHitInterval)
				{
					playAudio(audio_spawnProjectile);
					lastSendProjectilesOnHitTime = Time.time;
					int projectilesCount = Projectile_onHit_amount;
					Vector3 spawnPosition = target.transform.position + Vector3.up;
					for (int i = 0; i < projectilesCount; i++) 
					{
						var aliveZombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
						Predicate<GameObject> filter = (z) => z != target;
						GameObject ranTarget = CustomMethods.GetRandomItemFromList(aliveZombies, filter);

						if(ranTarget != null)
						{
							Vector3 direction = ranTarget.transform.position - target.transform.position;
							direction.y = 0;
							direction.Normalize();
							SendProjectiles(spawnPosition, direction);
						}
					}
				}
			}
		}
	}

	void SendProjectiles(Vector3 spawnPosition, Vector3 direction)
	{
		// Spawns one unit along the direction, facing it, and flies 20 units further at
		// `projectile_flySpeed`.
		var newEffect = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(projectile_prefab, spawnPosition + direction, Quaternion.LookRotation(direction, Vector3.up));
		if(newEffect != null)
		{
			var effectScript = newEffect.GetComponent<GenericAmmo>();
			effectScript.damageParam.elementMultiplier = Projectile_DamageMultiplier;
			effectScript.SetOwner(owner);
			effectScript.MoveTo(spawnPosition + direction*20, projectile_flySpeed, 10f);
			if(level >= bounce_level)
			{
				// From `bounce_level`, the bounce count is element attack divided by 100 and
				// floored, with a minimum of 1. An attack of 250 gives 2. Below that level it is
				// 0.
				int number = Mathf.FloorToInt(owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentIntValue / bounce_elemAttackToBounceThreshold);
				number = Mathf.Max(number, 1);
				((BouncyAmmo) effectScript).bounce_maxAmount = number;
			}
			else
			{
				((BouncyAmmo) effectScript).bounce_maxAmount = 0;
			}
			ExecuteEvents.Execute<IActive>(newEffect, null, (x,y)=>
			{
				x.SetActive(true);
			});
		}
	}

	/// <summary>
	/// Treats a missing, destroyed or inactive projectile as empty.
	/// </summary>
	private bool EmptyProjectile(GenericAmmo projectile)
	{
		if(projectile == null || projectile.gameObject == null || !projectile.isActiveAndEnabled)
		{
			return true;
		}
		return false;
	}

	public override void AddCharge(int _chargeValue) 
	{
		base.AddCharge(_chargeValue);

		// Charge is added only below the threshold. Crossing the threshold, for example going from
		// 4 to 6 with a threshold of 5, charges the ball.
		if (chargeValue < chargeThreshold) 
		{
			chargeValue += _chargeValue;
			if (chargeValue >= chargeThreshold) 
			{
				ChargeBall();
			}
		}
	}

	private void ComboManager_OnComboAdded(int currentCombo)
	{
		int comboThreshold = comboProjectile_comboThreshold.finalValue(level);
		// The check `comboThreshold > 0` guards the modulo. With a threshold of 10, the combo
		// values 10, 20, 30 and so on each charge the ball.
		if(currentCombo > 0 && level >= comboProjectile_level && comboThreshold > 0 && currentCombo % comboThreshold == 0)
		{
			ChargeBall();
		}
	}
}
