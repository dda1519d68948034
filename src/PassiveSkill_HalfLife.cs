/*
 * Drains HP from the player's heroes on a repeating timer and turns the owner's missing HP into
 * Nature damage against every living zombie. OnEnable starts dealDamageCoroutine, which waits for
 * the battle to begin and counts down the interval only while the stage is active. Each time the
 * interval runs out it launches a separate dealDamage run. That run first hurts the current hero
 * or all heroes, then reads the owner's health to size the zombie hit. The Level setter caches the
 * missing-HP multiplier, while the level 3, 6 and 10 terms are read from Level each time they are
 * used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class PassiveSkill_HalfLife : PassiveSkill
{
	/// <summary>
	/// When true, each tick hits every living hero in the sequence; when false, only the current
	/// hero.
	/// </summary>
	public bool dealDamageToAllHeroes;

	public bool canKillInactiveHeroes;

	public bool canKillPrimaryHero;

	public AudioClip[] audio_hit;

	[Header("Level 1-5")]
	public float hpLossPercent = 0.03f;

	public float baseHPDamageMultiplier = 0.3f;

	public float hpDamageMultiplierPerLevel = 0.1f;

	public float calculateInterval = 10f;

	[Header("Level 3-5")]
	public float baseExtraDamagePercentPerEffect;

	public float extraDamagePercentPerEffect;

	[Header("Level 5")]
	public float HPBelowHitStunRequirement;

	public float hitstunTime;

	[Header("Level 6-10")]
	public float L6_BaseDamageMultiplier = 1f;

	public float L6_damageMultiplierPerlevel = 1f;

	[Header("Level 10")]
	public float L10_TickSpeedMultiplier = 0.5f;

	public float L10_DamageLossMultiplier = 0.75f;

	public float L10_HpLossMultiplier = 0.25f;

	[Header("FX")]
	public GameObject hitFX;

	public Vector3 spawnOffset;

	public GameObject clockPrefab;

	protected Image clockImage;

	protected float calculatedDamagePerEffect;

	protected float calculatedHPDamageMultiplier;

	/// <summary>
	/// Truncated to int where it is used, so fractional results are dropped.
	/// </summary>
	protected float calculatedDamagePerInterval
	{
		get
		{
			return this.hpLossPercent * this.owner.MyHealth.MaxHP;
		}
	}

	/// <summary>
	/// With base 0.1 and step 0.05, level 5 yields 0.2 extra per counted debuff.
	/// </summary>
	protected float calculatedExtraDamagePercentPerEffect
	{
		get
		{
			if (this.Level >= 3)
			{
				return this.baseExtraDamagePercentPerEffect + this.extraDamagePercentPerEffect * (this.Level - 3);
			}
			return 0f;
		}
	}

	/// <summary>
	/// With the defaults, level 6 gives 2 and level 8 gives 4. Below level 6 it stays at 1, so it
	/// leaves the hit unchanged.
	/// </summary>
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
			// Level 1 gives the base value; with the defaults, level 5 gives 0.3 + 0.4 = 0.7 of
			// the owner's missing HP.
			this.calculatedHPDamageMultiplier = this.baseHPDamageMultiplier + this.hpDamageMultiplierPerLevel * (value - 1);
		}
	}

	protected void OnEnable()
	{
		base.StartCoroutine(this.dealDamageCoroutine());
	}

	protected void OnDisable()
	{
		// Stopping all coroutines also ends any dealDamage run that is still stepping through the
		// zombie list.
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
		// The countdown starts only after the battle has begun, so the first tick comes one full
		// interval later.
		yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
		float timer;
		// Level is read here and at each reset, so a level change takes effect from the next
		// interval. With the defaults, level 10 ticks every 5 seconds instead of every 10.
		if (this.Level >= 10)
		{
			timer = this.calculateInterval * this.L10_TickSpeedMultiplier;
		}
		else
		{
			timer = this.calculateInterval;
		}
		while (true)
		{
			// While the stage is not active the coroutine pauses, and the timer keeps whatever
			// time it had left.
			if (SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage)
			{
				yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage);
			}
			if (timer <= 0f)
			{
				if (this.Level >= 10)
				{
					timer = this.calculateInterval * this.L10_TickSpeedMultiplier;
				}
				else
				{
					timer = this.calculateInterval;
				}
				// Each tick runs as its own coroutine, so the countdown keeps going while the hits
				// are spread over frames.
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
		if (this.Level >= 10)
		{
			// At level 10 the default keeps a quarter of the self-damage: 30 becomes 7 after
			// truncation.
			damageData.damage = (int)(damageData.damage * this.L10_HpLossMultiplier);
		}
		if (this.dealDamageToAllHeroes)
		{
			this.dealDamageToAll(damageData);
		}
		else
		{
			this.dealDamageToCurrentHero(damageData);
		}
		// Missing HP is read after the self-damage has been dispatched, clamped between the
		// per-tick loss and MaxHP, then scaled. Example: MaxHP 1000, CurrentHP 600, level 1 gives
		// clamp(400, 30, 1000) × 0.3 = 120. An owner at full health still gives 30 × 0.3 = 9.
		damageData.damage = (int)(Mathf.Clamp((float)(this.owner.MyHealth.MaxHP - this.owner.MyHealth.CurrentHP), this.calculatedDamagePerInterval, (float)this.owner.MyHealth.MaxHP) * this.calculatedHPDamageMultiplier);
		int baseDamage = damageData.damage;
		// Count is re-read on every pass, so zombies added or removed while this run is spread
		// over frames change which ones it reaches.
		List<GameObject> zombieList = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
		for (int i = 0; i < zombieList.Count; i++)
		{
			if (!(zombieList[i] == null))
			{
				if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage)
				{
					// Reset from the stored base, because the struct is reused for every zombie
					// and the previous zombie changed it.
					damageData.damage = baseDamage;
					damageData.damage = (int)(damageData.damage * this.calculatedL6DamageMultiplier);
					if (this.Level >= 10)
					{
						// At level 10 each hit is weaker but ticks come faster: 240 becomes 180
						// with the default 0.75.
						damageData.damage = (int)(damageData.damage * this.L10_DamageLossMultiplier);
					}
					ZombieLogic zombieLogic = zombieList[i].GetComponent<ZombieLogic>();
					if (zombieLogic != null)
					{
						if (this.Level >= 3)
						{
							// Example: 120 damage with a 0.2 per-debuff rate and 2 counted effects
							// gives 120 × 1.4 = 168. Element damage and the Nature type are filled
							// in only from level 3.
							damageData.damage = (int)(damageData.damage * (1f + this.calculatedExtraDamagePercentPerEffect * this.getDebuffCount(zombieLogic.GetComponent<IEffectable>().List)));
							damageData.elementDamage = damageData.damage;
							damageData.elementType = ElementType.Nature;
							// The stun test uses the zombie's HP fraction before this hit lands.
							if (this.Level >= 5 && (float)zombieLogic.ZombieInstance.MyHealth.CurrentHP / (float)zombieLogic.ZombieInstance.MyHealth.MaxHP <= this.HPBelowHitStunRequirement)
							{
								ExecuteEvents.Execute<IFaintable>(zombieList[i], null, delegate(IFaintable x, BaseEventData y)
								{
									x.EnterHitRecovery(this.hitstunTime, HitDegree.mid, HitAnimWay.normal, true);
								});
							}
						}
						SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.hitFX, zombieList[i].transform.position + this.spawnOffset, Quaternion.identity);
						ExecuteEvents.Execute<IOnAppyDamage>(zombieList[i], null, delegate(IOnAppyDamage x, BaseEventData y)
						{
							x.OnApplyDamage(damageData, true);
						});
						AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, this.audio_hit, false);
					}
					// One zombie is handled per frame, but only while the stage is active. When
					// the stage is inactive, the remaining zombies are skipped without waiting.
					yield return null;
				}
			}
		}
		yield break;
	}

	private void dealDamageToAll(CalculatedDamageData damageData)
	{
		foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
		{
			if (!hero.MyHealth.IsDead)
			{
				// A hero this hit would finish is first set to 1 HP. It stays there if the
				// matching canKill flag is false, and takes the full damage if it is true.
				if (hero.MyHealth.CurrentHP <= damageData.damage)
				{
					hero.MyHealth.CurrentHP = 1;
					if (!this.canKillInactiveHeroes && hero != Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
					{
						continue;
					}
					if (!this.canKillPrimaryHero && hero == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
					{
						continue;
					}
				}
				SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.hitFX, hero.MyGameObject.transform.position + this.spawnOffset, Quaternion.identity);
				ExecuteEvents.Execute<IOnAppyDamage>(hero.MyGameObject, null, delegate(IOnAppyDamage x, BaseEventData y)
				{
					x.OnApplyDamage(damageData, true);
				});
			}
		}
	}

	private void dealDamageToCurrentHero(CalculatedDamageData damageData)
	{
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.IsDead)
		{
			return;
		}
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.CurrentHP <= damageData.damage)
		{
			Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.CurrentHP = 1;
			if (!this.canKillPrimaryHero)
			{
				return;
			}
		}
		SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.hitFX, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.transform.position + this.spawnOffset, Quaternion.identity);
		ExecuteEvents.Execute<IOnAppyDamage>(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject, null, delegate(IOnAppyDamage x, BaseEventData y)
		{
			x.OnApplyDamage(damageData, true);
		});
	}

	/// <summary>
	/// Counts effects that have a non-null Sender which is not a Zombie, so effects applied by
	/// zombies and effects with no sender are ignored.
	/// </summary>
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
}
