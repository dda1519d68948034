/*
 * Saves a hero from fatal damage once per cooldown by hooking the hero fatal-damage callback list,
 * then freezes the area with a nova and keeps the hero invulnerable. Awake builds the callback
 * once, and OnEnable and OnDisable add and remove that same instance. A successful trigger stamps
 * lastTriggerTime and runs MainCoroutine on the battle controller. The coroutine applies
 * invulnerability and slow motion, shows the owner's dialog and spawns the nova. It then waits two
 * real-time seconds, heals at level 10 and ends the slow motion.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_IceBlock : PassiveSkill
{
	private DamagableHeroLogic.BeforeSufferFatalDamageCallback beforeHeroSufferFatalDamageCallback;

	public float cooldown;

	public float effect_baseDuration;

	public float effect_durationIncrement;

	public GameObject fx_nova_prefab;

	private float lastTriggerTime;

	[Header("Lvl 3+ CD Reduction")]
	public float cooldownMultiplier;

	[Header("Lvl 5+ Nova Damage")]
	public bool enableNovaDamage;

	private const float healingAmount = 1f;

	public float novaDamageMultiplier
	{
		get
		{
			// Levels 5 to 10 map to rising multipliers of the owner's element attack for the nova
			// hit; any other level gives 0.
			switch (this.level)
			{
			case 5:
				return 10f;
			case 6:
				return 50f;
			case 7:
				return 100f;
			case 8:
				return 150f;
			case 9:
				return 200f;
			case 10:
				return 250f;
			default:
				return 0f;
			}
		}
	}

	private bool activeHealingDying
	{
		get
		{
			return this.level >= 10;
		}
	}

	private float FrozenEffect_duration
	{
		get
		{
			// Levels above 5 add no further duration. Example: base 2 and increment 0.5 give 4 at
			// level 5 and still 4 at level 7.
			return this.effect_baseDuration + ((float)Mathf.Min(5, this.level) - 1f) * this.effect_durationIncrement;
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
			// Pre-pools 30 chill and 30 frozen effects each time Level is set.
			Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.chill, 30);
			Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.frozen, 30);
			if (this.level >= 3)
			{
				this.cooldown *= this.cooldownMultiplier;
			}
			if (this.level >= 5)
			{
				this.enableNovaDamage = true;
			}
		}
	}

	private void Awake()
	{
		// Set far in the past so the first fatal hit always passes the cooldown test.
		this.lastTriggerTime = -99999f;
		this.beforeHeroSufferFatalDamageCallback = new DamagableHeroLogic.BeforeSufferFatalDamageCallback
		{
			priority = 10,
			callback = new DamagableHeroLogic.BeforeSufferFatalDamageDelegate(this.DamagableHeroLogic_BeforeHeroSufferFatalDamage)
		};
	}

	private void OnEnable()
	{
		// The same callback instance is added here and removed in OnDisable, so Remove can find it
		// in the list.
		DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Add(this.beforeHeroSufferFatalDamageCallback);
	}

	private void OnDisable()
	{
		DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Remove(this.beforeHeroSufferFatalDamageCallback);
	}

	private bool DamagableHeroLogic_BeforeHeroSufferFatalDamage(Hero _hero, GameObject killer)
	{
		// Returns true only when the skill triggers, and false while it is on cooldown.
		if (Time.time - this.lastTriggerTime > this.cooldown)
		{
			this.lastTriggerTime = Time.time;
			// Started on the battle controller, so the effect keeps running if this component is
			// disabled partway through.
			SingleInstance<BattleController>.Instance.StartCoroutine(this.MainCoroutine(_hero));
			return true;
		}
		return false;
	}

	private IEnumerator MainCoroutine(Hero _hero)
	{
		ExecuteEvents.Execute<IInvulnerable>(_hero.MyGameObject, null, delegate(IInvulnerable x, BaseEventData y)
		{
			x.EnterInvulnerable(this.FrozenEffect_duration);
		});
		SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 10f);
		for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; i++)
		{
			Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[i];
			// The dialog goes to the owner's slot in the sequence, found by ID, which is not
			// necessarily the saved hero's slot.
			if (hero.ID == ((Hero)this.owner).ID)
			{
				Singleton<DialogManager>.Instance.HeroIconFastDialog(i, Singleton<TextDatabase>.Instance.gameplayData.TalentPassive_IceBlock_speaking, 0.2f, 999f);
			}
		}
		if (this.fx_nova_prefab != null)
		{
			GameObject novaObject = UnityEngine.Object.Instantiate<GameObject>(this.fx_nova_prefab, _hero.MyGameObject.transform.position, this.fx_nova_prefab.transform.rotation);
			Nova nova = novaObject.GetComponentInChildren<Nova>();
			nova.effectName = BattleEffectName.frozen;
			nova.effectParam.SetDuration(this.FrozenEffect_duration);
			if (this.enableNovaDamage)
			{
				nova.canDealDamage = true;
				nova.damageData.damage = (int)(this.novaDamageMultiplier * this.owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentValue);
			}
		}
		float timer = 2f;
		// Counted in unscaled time so the slow motion started above does not stretch the
		// two-second wait.
		yield return new WaitUntil(delegate()
		{
			if (timer > 0f)
			{
				timer -= Time.unscaledDeltaTime;
				return false;
			}
			return true;
		});
		if (this.activeHealingDying)
		{
			// At level 10 the hero is healed by their full MaxHP before the slow motion ends.
			_hero.MyHealth.OnHealed(_hero.MyHealth.MaxHP, HealingLevel.High);
		}
		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		yield break;
	}
}
