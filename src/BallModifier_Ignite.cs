/*
 * Ignite ball modifier built on the burn modifier: each hit on an effectable target in the hit
 * layer adds a stack to its existing burn, or attaches a pooled burn set up from the current
 * level. From flame_level, the flame starts when both flipper buttons are pressed within a few
 * frames while the ball rests on the ground touching neither flipper. It freezes the ball and runs
 * while both buttons are held and energy pays a tick each second. It aims at the nearest enemy,
 * rechecked at most once per interval, and each energy charge is shown through the InfoQueue.
 * Flippers are read only after the battle begins, so the flame cannot start earlier.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Ignite : BallModifier_Burn
{
	public SkillGrowableValue_Int maxStack_stacks;

	[Header("Max stack level")]
	public int maxStack_level = 5;

	[Header("Pass Burn")]
	public int passBurn_level = 3;

	[Header("Flame")]
	public ParticleSystem flame_fx;
	public DamageCalculator.Param flame_damageParam;
	public DamagableOnTouch_Ext flame_hitBox;
	public int flame_level = 10;

	private bool flame_activation = false;
	private float flame_lastEnergyCostTime = 0f;
	public int flame_energyCost_start = 5;
	public int flame_energyCost_tick = 1;
	private EnergyInventory energyInventory;

	private FlipperPhysicalLogic flipper_l, flipper_r;
	private int flipper_l_frame, flipper_r_frame;

	public float flame_adjustDirection_interval = 1f;
	private float flame_adjustDirection_lastTime;
	private Collider[] flame_nearbyEnemies;
	public Sprite flame_energyIcon;
	private InfoQueue flame_infoQueue;
	private BattleInfo flame_reduceEnergyInfo;
	private StringBuilder flame_energyTextStringBuilder;

	public override int Level
	{
		get
		{
			return base.Level;
		}
		set
		{
			base.Level = value;
			// The info queue and text builder exist only from flame_level; below it
			// ShowEnergyCosumeInfo returns without showing anything.
			if (level >= flame_level)
			{
				flame_infoQueue = GetComponent<InfoQueue>();
				flame_energyTextStringBuilder = new StringBuilder(3); // Max 9. 
			}
		}
	}

	protected override void Awake() 
	{
		base.Awake();
		this.colorMod = new EffectableObjectColorMod("ballModIgnite", true, Color.white, true, fireBallTintColor);
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 30);
		burnEffect_param.duration = this.BurnEffectDuration;
		burnEffect_param.initDegree = 1; // We don't support over-maximum-power burn, great
			
		if (flame_fx != null)
			flame_fx.gameObject.SetActive(false);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		StartCoroutine(DelayInitialize());
	}

	protected override void OnDisable() 
	{
		base.OnDisable();
		this.StopShootingFlame();
	}

	private IEnumerator DelayInitialize()
	{
		// Waits across frames until the battle controller exists and the battle has begun; until
		// then the null flipper references keep Update from starting the flame.
		yield return new WaitUntil(() => SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.IsBattleBegan);
		this.flipper_l = SingleInstance<BattleController>.Instance.Ship.leftFlipper;
		this.flipper_r = SingleInstance<BattleController>.Instance.Ship.rightFlipper;
	}

	protected override void Update()
	{
		base.Update();

		if (level >= this.flame_level)
		{
			var input = SingleInstance<InputController>.Instance;
			// Each flipper keeps the frame of its last down press, and later frames keep that old
			// value.
			flipper_l_frame = input.IsPressingLeftDown ? Time.frameCount : flipper_l_frame;
			flipper_r_frame = input.IsPressingRightDown ? Time.frameCount : flipper_r_frame;

			// The flame starts only if both presses fall close together: the two frames' offsets
			// from the current frame must sum to under 3 in size. Presses this frame and 2 frames
			// ago (0 + -2) pass, while a press 5 frames ago does not. The ball must also be on the
			// ground and touching neither flipper, or an active flame stops.
			if (flipper_l != null && !flipper_l.IsTouchingBall
			&& flipper_r != null && !flipper_r.IsTouchingBall
			&& pinballPhysicLogic.IsOnGround)
			{
				// Ignore press frame
				if (!this.flame_activation && Mathf.Abs(flipper_l_frame + flipper_r_frame - 2 * Time.frameCount) < 3)
				{
					this.StartShootingFlame();
				}

				if (this.flame_activation)
				{
					// While active, holding both buttons keeps the flame going; releasing either
					// one stops it.
					if (input.IsPressingLeft && input.IsPressingRight)
					{
						this.ShootFlame();
					}
					else
					{
						this.StopShootingFlame();
					}
				}
			}
			else
			{
				if (this.flame_activation)
				{
					this.StopShootingFlame();
				}
			}
		}
	}

	public override void HitTarget(GameObject target)
	{
		base.HitTarget(target);

		if (CustomMethods.HasLayer(target, hitLayer.value) && ExecuteEvents.CanHandleEvent<IEffectable>(target))
		{
            EffectableObject effectableObject = target.GetComponent<EffectableObject>();
			
			BattleEffect effect = effectableObject.GetEffect(BattleEffectName.burn);
			if (effect == null)
			{
                BattleEffectBurn burn = (BattleEffectBurn)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, this.burnEffect_param, this.owner);
				if (burn != null)
				{
					burn.OverrideDamageSource = gameObject;
					burn.fireDamageIntervalMod = burnEffect_damageIntervalMod.finalValue(level);

					// Note: we don't use BattleEffectFire because the damage calculation is different if "not direct shooted"
					burn.fireDamageMultiplierMod = this.BurnEffectDamageMod;

					// Burns pass 1 fire energy below passBurn_level and 2 from it on.
					int passFire = level < passBurn_level ? 1 : 2;
					burn.passFireEnergy = passFire;

					// From maxStack_level the burn stacks up to maxStack_stacks at this level, and
					// doOverrideBurnEffectFx stays true for later hits too.
					if (level >= maxStack_level)
					{
						burn.IsStackable = true;
						burn.MaxStackLevel = maxStack_stacks.finalValue(level);

						doOverrideBurnEffectFx = true;
					}

					if (this.doOverrideBurnEffectFx && override_fx_burn_prefab != null)
					{
						burn.override_fx_burn_prefab = this.override_fx_burn_prefab;
					}

					ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(burn, false));
				}
			}
			else
			{
				// A target already burning gets one stack, whatever its source.
				effect.AddStack(1);
			}
		}
	}

	private void StartShootingFlame()
	{
		if (energyInventory == null)
		{
			energyInventory = Singleton<GlobalGameController>.Instance.CurrentPlayer.energyInventory;
		}

		// Starting needs a ball that is not already kinematic and enough energy for one tick; the
		// tick is charged at once, and the damage computed here is kept for the whole flame.
		if (!this.flame_activation && !pinballPhysicLogic.MyRigidBody.isKinematic 
		&& energyInventory.CanAfford(this.flame_energyCost_tick))
		{
			this.flame_activation = true;
			// A kinematic rigidbody holds the ball in place while flaming; StopShootingFlame turns
			// this back off.
			pinballPhysicLogic.MyRigidBody.isKinematic = true;

			// Do not let the ball slope motion affect my flame direction
			Vector3 pinballRotation = pinballGameLogic.transform.rotation.eulerAngles;
			pinballRotation.x = 0f;
			pinballRotation.z = 0f;
			pinballGameLogic.transform.rotation = Quaternion.Euler(pinballRotation);

			if (!flame_fx.gameObject.activeSelf)
			{
				flame_fx.gameObject.SetActive(true);
			}
			flame_fx.Play();

			flame_hitBox.gameObject.SetActive(true);
			flame_hitBox.SetOwner(this.owner);
			{
				CalculatedDamageData data = DamageCalculator.Calculate(this.owner, null, 1, this.gameObject, flame_damageParam);
				flame_hitBox.SetDamage(data.damage, data.elementDamage, 0);
				
				flame_fx.transform.position = transform.position + new Vector3(0, 1, 0);
				// The flame starts at identity rotation and AdjustFlameDirection turns it only if
				// its interval has passed since the last adjustment.
				flame_fx.transform.rotation = Quaternion.identity;

				energyInventory.Lose(this.flame_energyCost_tick);
				ShowEnergyCosumeInfo(flame_energyCost_tick);
				flame_lastEnergyCostTime = Time.time;

				AdjustFlameDirection();
			}
		}
			
	}

	private void ShootFlame()
	{
		if (energyInventory.CanAfford(this.flame_energyCost_tick))
		{
			// A tick is charged once more than 1 second has passed since the last charge, fixed
			// rather than tied to the aim interval; when energy runs short the flame stops.
			if (Time.time - flame_lastEnergyCostTime > 1f)
			{
				flame_lastEnergyCostTime = Time.time;
				energyInventory.Lose(this.flame_energyCost_tick);
				ShowEnergyCosumeInfo(flame_energyCost_tick);
			}

			AdjustFlameDirection();
		}
		else
		{
			this.StopShootingFlame();
		}
	}

	private void StopShootingFlame()
	{
		// Does nothing when the flame is not active, so OnDisable and Update can call it at any
		// time.
		if (this.flame_activation)
		{
			this.flame_activation = false;
			this.flame_fx.Stop();
			this.flame_hitBox.gameObject.SetActive(false);
			pinballPhysicLogic.MyRigidBody.isKinematic = false;
		}
	}

	private void AdjustFlameDirection()
	{
		// Aiming is rechecked at most once per flame_adjustDirection_interval seconds (default 1).
		if (Time.time - this.flame_adjustDirection_lastTime > this.flame_adjustDirection_interval)
		{
			this.flame_adjustDirection_lastTime = Time.time;

			// Consider Spawn Cause OverlapSphere's alot of allocation, let's just reserve a buffer
			if (this.flame_nearbyEnemies == null)
			{
				// Hit ten at most is enough in most of the case
				this.flame_nearbyEnemies = new Collider[10];
			}

			// Let's find the nearest zombie
			bool foundAtLeastOne = false;
			float shortestDistanceSquared = 999999f;
			Vector3 nearestZombiePosition = this.transform.position;

			// Searches a radius of 10 on the enemy layer; the buffer holds 10 colliders, so any
			// further ones in range are not considered.
			int amountFound = Physics.OverlapSphereNonAlloc(this.transform.position, 10, this.flame_nearbyEnemies, GlobalSettings.enemyLayer);
			for (int i = 0; i < amountFound; i++)
			{	
				Vector3 zombiePos = this.flame_nearbyEnemies[i].transform.position;
				float distanceSquared = (this.transform.position - zombiePos).sqrMagnitude;
				if (distanceSquared < shortestDistanceSquared)
				{
					foundAtLeastOne = true;
					shortestDistanceSquared = distanceSquared;
					nearestZombiePosition = zombiePos;
				}
			}

			// With no enemy in range the flame keeps its previous rotation.
			if (foundAtLeastOne)
			{
				Vector3 flameShootDir = nearestZombiePosition - this.transform.position;
				flameShootDir.y = 0f; // No vertical flame

				Quaternion lookRotation = Quaternion.LookRotation(flameShootDir, Vector3.up);
				this.flame_fx.transform.rotation = lookRotation;
			}
		}
	}

	private void ShowEnergyCosumeInfo(int energyCost)
	{
		if (this.flame_infoQueue == null || this.flame_energyTextStringBuilder == null)
		{
			return;
		}

		try
		{
			// The builder is cleared and reused, so a cost of 1 yields the text "-1".
			this.flame_energyTextStringBuilder.Remove(0, flame_energyTextStringBuilder.Length);
			this.flame_energyTextStringBuilder.AppendFormat("-{0}", energyCost);

			this.flame_reduceEnergyInfo.text = flame_energyTextStringBuilder.ToString();
			this.flame_reduceEnergyInfo.icon = flame_energyIcon;
			this.flame_reduceEnergyInfo.size = 55;
			this.flame_reduceEnergyInfo.color = Color.white;
			this.flame_infoQueue.Enqueue(flame_reduceEnergyInfo);
		}
		catch
		{
			// Any exception while filling or enqueuing the info is logged when medium gameplay
			// logging is enabled, and the flame carries on.
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
			{
				Debug.LogErrorFormat("Failed to show reducing energy info in skill {0}.", this.name);
			}
		}
	}
}
