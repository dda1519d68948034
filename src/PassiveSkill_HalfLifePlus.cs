/*
 * Deals periodic Nature damage to every living zombie, sized from flat per-level values plus the
 * owner's element attack and scaled by each zombie's remaining HP. OnEnable subscribes to zombie
 * activation and to the shared before-damage hook and starts the tick coroutine; OnDisable undoes
 * all three. Each tick launches dealDamage, which walks the zombie list one zombie per frame. From
 * level 6, newly activated non-boss zombies lose a share of their HP, and at level 10 the hook
 * raises every damage passing through it. The Level setter caches the flat terms, while the
 * attack-scaled terms are read each time they are used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PassiveSkill_HalfLifePlus : PassiveSkill
{
	[Header("Level 1-5")]
	public float baseDamagePerInterval;

	public float damagePerIntervalPerLevel;

	public float baseZombieScalingDamage;

	public float zombieScalingDamage;

	public float calculateInterval = 10f;

	/// <summary>
	/// The range of zombie HP fractions that getDamageProportion maps onto damageProportion; x and
	/// y are the two ends.
	/// </summary>
	public Vector2 hpProportion;

	public Vector2 damageProportion;

	public AudioClip[] audio_hit;

	[Header("Level 3-5")]
	public float baseExtraDamagePerEffect;

	public float extraDamagePerDebuffPerEffect;

	public float baseExtraZombieScalingDamage;

	public float extraZombieScalingDamage;

	[Header("Level 5")]
	public float HPBelowHitStunRequirement;

	public float hitstunTime;

	[Header("Level 6-10")]
	public float L6_BaseDamageMultiplier = 1f;

	public float L6_damageMultiplierPerlevel = 1f;

	public float L6_BaseHealthReduction = 0.1f;

	public float L6_healthReductionPerLevel = 0.0125f;

	[Header("Level 10")]
	public float L10_bonusDamageFromAllSources = 0.15f;

	[Header("FX")]
	public GameObject hitFX;

	public Vector3 spawnOffset;

	public GameObject clockPrefab;

	protected Image clockImage;

	protected float calculatedDamagePerInterval;

	protected float calculatedDamagePerEffect;

	protected float calculatedL6HealthReduction;

	protected float calculatedZombieDamageScaling
	{
		get
		{
			// Scales with the owner's element attack, read at each tick, so buffs to it
			// apply immediately.
			return (this.baseZombieScalingDamage + this.zombieScalingDamage * (this.Level - 1)) * this.owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;
		}
	}

	/// <summary>
	/// Per-debuff attack scaling, zero below level 3. For each counted effect it is added to the
	/// flat per-debuff amount.
	/// </summary>
	protected float calculatedZombieDamageScalingPerEffect
	{
		get
		{
			if (this.Level >= 3)
			{
				return (this.baseExtraZombieScalingDamage + this.extraZombieScalingDamage * (this.Level - 3)) * this.owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;
			}
			return 0f;
		}
	}

	protected float calculatedL6DamageMultiplier
	{
		get
		{
			if (this.Level >= 6)
			{
				return 1f + this.L6_BaseDamageMultiplier + this.L6_damageMultiplierPerlevel * (this.Level - 6);
			}
			return 1f;
		}
	}

	public override int Level
	{
		get
		{
			return base.Level;
		}
		set
		{
			base.Level = value;
			// Level 1 uses the base amount, and each level above adds one step.
			this.calculatedDamagePerInterval = this.baseDamagePerInterval + this.damagePerIntervalPerLevel * (value - 1);
			if (this.Level >= 3)
			{
				this.calculatedDamagePerEffect = this.baseExtraDamagePerEffect + this.extraDamagePerDebuffPerEffect * (value - 3);
			}
			else
			{
				this.calculatedDamagePerEffect = 0f;
			}
			if (this.Level >= 6)
			{
				// With the defaults, level 6 removes 10% and level 10 removes 0.1 + 4 × 0.0125 =
				// 15%.
				this.calculatedL6HealthReduction = this.L6_BaseHealthReduction + this.L6_healthReductionPerLevel * (value - 6);
			}
			else
			{
				this.calculatedL6HealthReduction = 0f;
			}
		}
	}

	protected void OnEnable()
	{
		ZombieLogic.OnZombieActivated += this.ZombieLogic_OnZombieActivated;
		DamagableZombieLogic.beforeZombieDamagedCallbackList.Add(new DamagableZombieLogic.BeforeZombieDamagedDelegate(this.DamagableZombieLogic_BeforeZombieDamaged));
		base.StartCoroutine(this.dealDamageCoroutine());
	}

	protected void OnDisable()
	{
		ZombieLogic.OnZombieActivated -= this.ZombieLogic_OnZombieActivated;
		// A new delegate over the same method and target compares equal, so Remove finds the one
		// added in OnEnable.
		DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(new DamagableZombieLogic.BeforeZombieDamagedDelegate(this.DamagableZombieLogic_BeforeZombieDamaged));
		base.StopAllCoroutines();
		if (this.clockImage != null)
		{
			this.clockImage.gameObject.SetActive(false);
		}
	}

	protected void createUIObject()
	{
		if (this.clockImage == null)
		{
			this.clockImage = Object.Instantiate<GameObject>(this.clockPrefab, SingleInstance<BattleUILogic>.Instance.transform, true).GetComponent<Image>();
		}
		this.clockImage.rectTransform.anchoredPosition = new Vector2(0f, 525f);
		this.clockImage.gameObject.SetActive(true);
	}

	protected IEnumerator dealDamageCoroutine()
	{
		yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
		// The interval here does not change with level.
		float timer = this.calculateInterval;
		while (true)
		{
			if (SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage)
			{
				yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage);
			}
			if (timer <= 0f)
			{
				timer = this.calculateInterval;
				base.StartCoroutine(this.dealDamage());
			}
			timer -= Time.deltaTime;
			yield return null;
		}
		yield break;
	}

	protected IEnumerator dealDamage()
	{
		CalculatedDamageData damageData = default(CalculatedDamageData);
		damageData.damage = (int)this.calculatedDamagePerInterval;
		damageData.source = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject;
		// Base damage is the flat amount plus the attack-scaled amount, each truncated to int
		// separately. Example: flat 50 plus 0.5 × 80 element attack gives 50 + 40 = 90.
		damageData.damage += (int)this.calculatedZombieDamageScaling;
		int baseDamage = damageData.damage;
		List<GameObject> zombieList = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
		for (int i = 0; i < zombieList.Count; i++)
		{
			if (!(zombieList[i] == null))
			{
				if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage)
				{
					damageData.damage = baseDamage;
					ZombieLogic zombieLogic = zombieList[i].GetComponent<ZombieLogic>();
					if (zombieLogic != null)
					{
						// Read before the hit, so both the stun test and the damage proportion use
						// the zombie's HP as it stands.
						float hpFraction = (float)zombieLogic.ZombieInstance.MyHealth.CurrentHP / (float)zombieLogic.ZombieInstance.MyHealth.MaxHP;
						if (this.Level >= 3)
						{
							// Each counted effect adds the flat and attack-scaled per-effect
							// amounts, and the sum is then truncated: 2 effects at 15 + 10 give 50
							// extra. This bonus is added before the HP proportion and the level 6
							// multiplier scale the total.
							damageData.damage += (int)((this.calculatedDamagePerEffect + this.calculatedZombieDamageScalingPerEffect) * this.getDebuffCount(zombieLogic.GetComponent<IEffectable>().List));
							if (this.Level >= 5 && hpFraction <= this.HPBelowHitStunRequirement)
							{
								ExecuteEvents.Execute<IFaintable>(zombieList[i], null, delegate(IFaintable x, BaseEventData y)
								{
									x.EnterHitRecovery(this.hitstunTime, HitDegree.mid, HitAnimWay.normal, true);
								});
							}
						}
						// Example: 140 damage with proportion 1.25 and level 6 multiplier 2 gives
						// 175, then 350.
						damageData.damage = (int)(damageData.damage * this.getDamageProportion(hpFraction));
						damageData.damage = (int)(damageData.damage * this.calculatedL6DamageMultiplier);
						// Element damage and the Nature type are set at every level here.
						damageData.elementDamage = damageData.damage;
						damageData.elementType = ElementType.Nature;
						SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.hitFX, zombieList[i].transform.position + this.spawnOffset, Quaternion.identity);
						ExecuteEvents.Execute<IOnAppyDamage>(zombieList[i], null, delegate(IOnAppyDamage x, BaseEventData y)
						{
							x.OnApplyDamage(damageData, true);
						});
						AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, this.audio_hit, false);
					}
					// One zombie is handled per frame, and only while the stage is active.
					yield return null;
				}
			}
		}
		yield break;
	}

	protected float getDamageProportion(float currentHPPercent)
	{
		// InverseLerp clamps to 0..1, so HP fractions outside hpProportion take the end values.
		// Example: hpProportion (0.2, 1) and damageProportion (1.5, 1) map a zombie at 0.6 HP to t
		// = 0.5 and a factor of 1.25; a zombie at 0.1 HP gets 1.5.
		return Mathf.Lerp(this.damageProportion.x, this.damageProportion.y, Mathf.InverseLerp(this.hpProportion.x, this.hpProportion.y, currentHPPercent));
	}

	protected int getDebuffCount(List<BattleEffect> list)
	{
		int debuffCount = 0;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].Sender != null && !(list[i].Sender is Zombie))
			{
				debuffCount++;
			}
		}
		return debuffCount;
	}

	private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
	{
		// Level is checked at activation, so zombies activated before the skill reached level 6
		// are not reduced later.
		if (this.Level >= 6)
		{
			base.StartCoroutine(this.applyHealthReduction(zombie));
		}
	}

	protected IEnumerator applyHealthReduction(ZombieLogic zombie)
	{
		// Bosses are never reduced.
		if (!zombie.isBoss)
		{
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			// The zombie may have been destroyed or killed during the five-frame wait, which is
			// why these checks come first.
			if (zombie != null && zombie.ZombieInstance != null && !zombie.ZombieInstance.MyHealth.IsDead)
			{
				// Example: at level 8 the reduction is 0.125, so 1000 current HP becomes 875. The
				// clamp keeps at least 1 HP, so this never kills.
				int reducedHP = (int)(zombie.ZombieInstance.MyHealth.CurrentHP * (1f - this.calculatedL6HealthReduction));
				reducedHP = Mathf.Clamp(reducedHP, 1, zombie.ZombieInstance.MyHealth.MaxHP);
				zombie.ZombieInstance.MyHealth.CurrentHP = reducedHP;
			}
		}
		yield break;
	}

	private void DamagableZombieLogic_BeforeZombieDamaged(DamagableZombieLogic zombie, ref CalculatedDamageData damageData)
	{
		if (this.Level >= 10)
		{
			// Each component is raised separately and truncated: 200 becomes 230 at the default
			// 0.15.
			damageData.damage += (int)(damageData.damage * this.L10_bonusDamageFromAllSources);
			damageData.elementDamage += (int)(damageData.elementDamage * this.L10_bonusDamageFromAllSources);
			damageData.physicalDamage += (int)(damageData.physicalDamage * this.L10_bonusDamageFromAllSources);
		}
	}
}
