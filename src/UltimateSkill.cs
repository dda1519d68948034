/*
 * Base logic for ultimate skills: energy cost, duration, cooldown, active state and QTE state.
 * CastSkillBegan marks the skill active, records the use time, starts SkillCoroutine on the
 * BattleController and raises OnSkillBegan. CastSkillOver stops that work, ends any QTE, adds the
 * skill to the save's learned list, then notifies the instance delegate before the static event.
 * Subclasses supply the coroutine bodies.
 */
using System;
using System.Collections;
using UnityEngine;

public class UltimateSkill : SkillLogic, IActive
{
	public int baseEnergyCost = 10;

	public int duration = 10;

	public int coolDown;

	public int energyCostGrowth;

	public int spellAnimId;

	public bool doCameraFocus = true;

	public bool showActiveTimer;

	/// <summary>
	/// Starting at -99 means InCooldown is false at startup for any cooldown up to 99 seconds.
	/// </summary>
	protected float lastUseSpellTime = -99f;

	protected Coroutine spellMainCoroutine;

	protected Coroutine spellHintCoroutine;

	protected bool learnedSkill;

	protected int cooldownMod;

	protected float energyMulitplier = 1f;

	protected CustomAttribute attribute_energyCost;

	protected CustomAttribute attribute_duration;

	protected bool canInput = true;

	protected float timer;

	public bool hasQte;

	protected bool inQte;

	public Action<UltimateSkill> delegateOnSkillFinished;

	protected bool isActive;

	public bool CanInput
	{
		get
		{
			return canInput;
		}
		set
		{
			canInput = value;
		}
	}

	public bool InQTE => inQte;

	/// <summary>
	/// Example: coolDown 20 with cooldownMod -5 gives 15.
	/// </summary>
	public float Cooldown => coolDown + cooldownMod;

	public CustomAttribute DurationAttribute
	{
		get
		{
			if (attribute_duration == null)
			{
				// Created on first access from duration. Later changes to the duration field do
				// not reach an attribute that already exists.
				attribute_duration = new CustomAttribute(duration);
			}
			return attribute_duration;
		}
	}

	public virtual float Duration
	{
		get
		{
			if (attribute_duration == null)
			{
				attribute_duration = new CustomAttribute(duration);
			}
			return attribute_duration.CurrentValue;
		}
	}

	public float EnergyMulitplier
	{
		get
		{
			return energyMulitplier;
		}
		set
		{
			energyMulitplier = value;
		}
	}

	public CustomAttribute EnergyCostAttribute
	{
		get
		{
			if (attribute_energyCost == null)
			{
				attribute_energyCost = new CustomAttribute(baseEnergyCost);
			}
			return attribute_energyCost;
		}
	}

	public int EnergyCost
	{
		get
		{
			// Example: base 10, growth 2, level 7. The level caps at 5, giving a base value of 10
			// + 4 × 2 = 18. A multiplier of 1.5 then gives 27, clamped to the 0–99 range. Each
			// read rewrites the attribute's BaseValue.
			int cappedLevel = Mathf.Min(5, level);
			EnergyCostAttribute.BaseValue = baseEnergyCost + (cappedLevel - 1) * energyCostGrowth;
			int energyCost = Mathf.Clamp(Mathf.RoundToInt(EnergyCostAttribute.CurrentValue * energyMulitplier), 0, 99);
			if (SingleInstance<BattleController>.Instance.bloodMagic)
			{
				// Blood magic scales the cost after the clamp, so this value can exceed 99.
				energyCost *= SingleInstance<BattleController>.Instance.bloodMagicEnergyToHpMul;
			}
			return energyCost;
		}
	}

	public Action<UltimateSkill> delegateOnSkillQteFinished { get; set; }

	public static event Action<UltimateSkill> OnSkillBegan;

	public static event Action<UltimateSkill> OnSkillFinished;

	public void OnHeroDead(Hero hero)
	{
		if (isActive)
		{
			if (spellMainCoroutine != null)
			{
				// The coroutines were started on the BattleController, so they must be stopped
				// there.
				SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);
			}
			if (spellHintCoroutine != null)
			{
				SingleInstance<BattleController>.Instance.StopCoroutine(spellHintCoroutine);
			}
			CastSkillOver();
		}
	}

	public virtual void SetActive(bool active)
	{
		if (isActive != active)
		{
			isActive = active;
		}
	}

	public bool IsActivated => isActive;

	public float LastUseSkillTime
	{
		get
		{
			return lastUseSpellTime;
		}
		set
		{
			lastUseSpellTime = value;
		}
	}

	public float RemainingActiveTime => timer;

	public virtual bool InCooldown => Time.time - lastUseSpellTime < Cooldown;

	public virtual void CastSkillBegan(GameObject target, Vector3 position)
	{
		SetActive(true);
		// Read before this cast ends, so it reflects whether an earlier cast already taught the
		// skill.
		learnedSkill = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.learnedSkills.Contains(SkillMeta.ID);
		LastUseSkillTime = Time.time;
		spellMainCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillCoroutine());
		if (UltimateSkill.OnSkillBegan != null)
		{
			UltimateSkill.OnSkillBegan(this);
		}
	}

	public virtual void CastSkillOver()
	{
		// The guard makes repeated calls do nothing, so the finish callbacks fire once per cast.
		if (!isActive)
		{
			return;
		}
		SetActive(false);
		if (spellMainCoroutine != null)
		{
			SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);
		}
		if (spellHintCoroutine != null)
		{
			SingleInstance<BattleController>.Instance.StopCoroutine(spellHintCoroutine);
		}
		if (inQte)
		{
			FinishQTE();
		}
		Player currentPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer;
		if (!currentPlayer.currentSave.basicData.learnedSkills.Contains(SkillMeta.ID))
		{
			currentPlayer.currentSave.basicData.learnedSkills.Add(SkillMeta.ID);
		}
		if (delegateOnSkillFinished != null)
		{
			delegateOnSkillFinished(this);
		}
		if (UltimateSkill.OnSkillFinished != null)
		{
			UltimateSkill.OnSkillFinished(this);
		}
	}

	public void EnterCooldown()
	{
		// Moving the use time back shortens the remaining cooldown. Example: a multiplier of 3
		// with a 15 s cooldown makes the skill ready after 12 s.
		LastUseSkillTime = Time.time - Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroSkillCooldownReduction);
	}

	public void SetTimer(float timeLeft)
	{
		timer = timeLeft;
	}

	protected virtual IEnumerator SkillCoroutine()
	{
		yield return null;
	}

	protected virtual IEnumerator SkillHintCoroutine()
	{
		yield return null;
	}

	protected virtual void FinishQTE()
	{
		// The QTE delegate fires only on the change from in-QTE to out of it.
		if (inQte)
		{
			inQte = false;
			if (delegateOnSkillQteFinished != null)
			{
				delegateOnSkillQteFinished(this);
			}
		}
	}
}
