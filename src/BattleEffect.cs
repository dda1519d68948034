/*
 * Base for timed status effects on a target object, plus a factory that maps an effect name to a
 * new instance. Start binds the effect to a target and caches that target's effect container and
 * colour component. Subclasses count the timer field down in Update and call Die when it runs out.
 * Die clears modifiers and stack bonus, and only for an active effect unregisters it, clears the
 * target and fires the die callback once. The base duration comes from the param and is passed
 * through a modifiable attribute.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

[Serializable]
public class BattleEffect : IBattleEffect, IActive, IStackable, IBallHit, IEventSystemHandler
{
	public CustomAttribute DurationAttribute
	{
		get
		{
			return this.durationAttribute;
		}
	}

	public float Duration
	{
		get
		{
			// The param's duration is copied into the attribute's base on every read, so duration
			// modifiers apply on top of whatever the param holds now.
			this.durationAttribute.BaseValue = this.param.duration;
			return this.durationAttribute.CurrentValue;
		}
	}

	public GameObject OverrideDamageSource { get; set; }

	public static BattleEffect GetEffect(BattleEffectName battleEffectName)
	{
		switch (battleEffectName)
		{
		// none and any unlisted name fall back to a burn effect, and tank maps to the do-nothing
		// effect.
		case BattleEffectName.none:
			return new BattleEffectBurn(null);
		case BattleEffectName.burn:
			return new BattleEffectBurn(null);
		case BattleEffectName.frozen:
			return new BattleEffectFrozen(null);
		case BattleEffectName.dance:
			return new BattleEffectDance(null);
		case BattleEffectName.chill:
			return new BattleEffectChill(null);
		case BattleEffectName.accelerate:
			return new BattleEffectAccelerate(null);
		case BattleEffectName.poisoned:
			return new BattleEffectPoison(null);
		case BattleEffectName.shock:
			return new BattleEffectShock(null);
		case BattleEffectName.dimish:
			return new BattleEffectDimish(null);
		case BattleEffectName.blind:
			return new BattleEffectBlind(null);
		case BattleEffectName.oil:
			return new BattleEffectOil(null);
		case BattleEffectName.timestop:
			return new BattleEffectTimestop(null);
		case BattleEffectName.minimizer:
			return new BattleEffectMinimizer(null);
		case BattleEffectName.voided:
			return new BattleEffectVoided(null);
		case BattleEffectName.exorcised:
			return new BattleEffectExorcised(null);
		case BattleEffectName.antigravity:
			return new BattleEffectAntigravity(null);
		case BattleEffectName.fury:
			return new BattleEffectFury(null);
		case BattleEffectName.cursedFire:
			return new BattleEffectCursedFire(null);
		case BattleEffectName.reduceDefense:
			return new BattleEffectReduceDefense(null);
		case BattleEffectName.charm:
			return new BattleEffectCharm(null);
		case BattleEffectName.energySucker:
			return new BattleEffectEnergySucker(null);
		case BattleEffectName.reverse:
			return new BattleEffectReverse(null);
		case BattleEffectName.tank:
			return new BattleEffectNone(null);
		case BattleEffectName.reduceDefensePercent:
			return new BattleEffectReduceDefensePercent(null);
		case BattleEffectName.voidArmor:
			return new BattleEffectVoidArmor(null);
		case BattleEffectName.reduceElementalResistance:
			return new BattleEffectReduceElementalResistance(null);
		default:
			return new BattleEffectBurn(null);
		}
	}

	public void SetActive(bool active)
	{
		this.isActive = active;
	}

	public bool IsActivated
	{
		get
		{
			return this.isActive;
		}
	}

	public virtual void Start(GameObject _target)
	{
		this.SetActive(true);
		this.target = _target;
		// Components are searched in the target's children too, so the target can be the root of a
		// character.
		this.target_Effectable = this.target.GetComponentInChildren<IEffectable>();
		this.target_ChangeColorMod = this.target.GetComponentInChildren<IChangeColorMod>();
		this.stackLevel = 1;
	}

	public virtual void Update()
	{
	}

	public virtual void Die()
	{
		// These resets happen even for an inactive effect; everything below runs only for an
		// active one, so a second Die does no further work.
		this.durationAttribute.ClearModifier();
		this.stackMod = 0;
		this.OverrideDamageSource = null;
		if (this.isActive)
		{
			// The target is saved before it is cleared so the callback still receives it; the
			// callback is then dropped so it fires only once.
			GameObject oldTarget = this.target;
			this.SetActive(false);
			if (this.target_Effectable != null)
			{
				this.target_Effectable.Remove(this);
			}
			this.timer = 0f;
			this.target = null;
			this.target_Effectable = null;
			if (this.onEffectDieDelegate != null)
			{
				this.onEffectDieDelegate(this, oldTarget);
				this.onEffectDieDelegate = null;
			}
		}
	}

	public virtual void ClearReference()
	{
	}

	public Character Sender
	{
		get
		{
			return this.sender;
		}
		set
		{
			this.sender = value;
		}
	}

	public virtual BattleEffectName EffectName
	{
		get
		{
			return this.attribute.name;
		}
	}

	public BattleEffectGenre EffectGenre
	{
		get
		{
			return this.genes;
		}
	}

	public ElementType Element
	{
		get
		{
			return this.attribute.element;
		}
	}

	public virtual void OnBallHit(Collider ball, Vector3 position)
	{
	}

	public void ResetTimeToMaxDuration()
	{
		this.timer = this.Duration;
	}

	public void AddTimeToTimer(float extraDuration)
	{
		this.timer += extraDuration;
	}

	public virtual void AddStack(int level = 1)
	{
	}

	public virtual void RemoveStack(int level = 1)
	{
	}

	public virtual void ClearStack()
	{
		this.stackLevel = 0;
	}

	public bool IsStackable
	{
		get
		{
			return this.isStackable;
		}
		set
		{
			this.isStackable = value;
		}
	}

	public int StackLevel
	{
		get
		{
			return this.stackLevel;
		}
		set
		{
			this.stackLevel = value;
		}
	}

	public int MaxStackLevel
	{
		get
		{
			// The stack bonus is added on read but not stored: setting 3 with stackMod 1 reads
			// back 4, and Die resets the bonus to 0.
			return this.maxStackLevel + this.stackMod;
		}
		set
		{
			this.maxStackLevel = value;
		}
	}

	public BattleEffect.BasicAttribute attribute;

	public BattleEffect.BasicParam param;

	public bool durationFade;

	public int stackMod;

	public bool dieOnTargetDeath;

	protected Character sender;

	protected BattleEffectGenre genes;

	protected GameObject target;

	protected IEffectable target_Effectable;

	protected IChangeColorMod target_ChangeColorMod;

	protected float timer;

	public BattleEffect.OnEffectDie onEffectDieDelegate;

	public bool requireActivatedTarget = true;

	/// <summary>
	/// The constructor argument is the default base duration; Duration overwrites the base from the
	/// param on every read.
	/// </summary>
	protected CustomAttribute durationAttribute = new CustomAttribute(5f);

	protected bool isActive;

	protected bool isStackable;

	protected int stackLevel;

	public bool canBePurged = true;

	protected int maxStackLevel = 2;

	public delegate void OnEffectDie(BattleEffect effect, GameObject target);

	[Serializable]
	public struct BasicParam
	{
		public BasicParam(float _duration, float _initDegree, bool _isInfected = false)
		{
			this.duration = _duration;
			this.initDegree = _initDegree;
			this.isInfected = _isInfected;
		}

		public void SetValue(BattleEffect.BasicParam _param)
		{
			this.duration = _param.duration;
			this.initDegree = _param.initDegree;
			this.isInfected = _param.isInfected;
		}

		public void SetDuration(float _duration)
		{
			this.duration = _duration;
		}

		public void SetDegree(float _degree)
		{
			this.initDegree = _degree;
		}

		public float duration;

		public float initDegree;

		public bool isInfected;
	}

	[Serializable]
	public struct BasicAttribute
	{
		public BattleEffectName name;

		public ElementType element;
	}
}
