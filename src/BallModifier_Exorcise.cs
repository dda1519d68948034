/*
 * Exorcise ball modifier: each hit on a target in the hit layer adds one stack of the exorcised
 * effect. It either stacks the existing effect or fetches a pooled one. Level drives the effect's
 * starting degree and the link damage given to every newly added exorcised effect. With defaults,
 * levels 3, 5, 6 and 10 unlock ballifying fully stacked zombies, death-link stacking, combo from
 * ballify clones, and a shared hero max-HP boost. Level must be set before hits so the ballify
 * prefab gets loaded. Ballify times are kept per target hash code, written on ballify and pruned
 * when enemies die.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Exorcise : BallModifier
{
	[Header("Exorcise")]
	public BattleEffect.BasicParam exorcisedEffectParam;
	/// <summary>
	/// The Level setter sets the starting degree to exorciseDegree_base + (level - 1) * growth, so
	/// level 3 gives 1 + 2 * 0.5 = 2.
	/// </summary>
	public float exorciseDegree_base = 1f;
	public float exorciseDegree_growth = 0.5f;
	
	[Header("Link")]
	public float linkDamage_base = 0.1f;
	public float linkDamage_growth = 0.05f;

	[Header("Death Link")]
	public int deathLink_level = 5;
	public int deathLink_threshold = 5;
	/// <summary>
	/// Counts deaths of exorcised enemies since the last death-link trigger, and goes back to 0
	/// each time it reaches deathLink_threshold.
	/// </summary>
	private int deathLink_count;

	[Header("Ballify")]
	public int ballify_level = 3;
	public int ballify_chance_base = 40;
	public int ballify_chance_growth = 30;
	public int ballify_chance_max = 80;
	/// <summary>
	/// Seconds that must pass before the same target can be ballified again.
	/// </summary>
	public int ballify_sameTargetInterval = 30;
	private GameObject ballifyPrefab;
	private BallifyLogicTalent ballifyInstance;
	/// <summary>
	/// Last ballify time per target, keyed by the target GameObject's hash code; created on the
	/// first ballify roll, with entries removed when that enemy dies.
	/// </summary>
	private Dictionary<int, float> ballify_ballifiedTimeDictionary;

	[Header("Zombie Ball Hit")]
	public int ballifyHit_level = 6;
	public SkillGrowableValue_Int ballifyHit_comboToAdd;
	
	[Header("Zombie Ball Bullseye")]
	public int bullseye_level = 10;
	public float bullseye_hpBoostPerHit = 0.01f;
	public float bullseye_hpBoostMax = 1f;
	/// <summary>
	/// One modifier instance shared by every hero; bullseye hits raise its value in place from 1,
	/// so every hero holding it sees each increase.
	/// </summary>
	private AttributeModifier bullseye_hpModifier = new AttributeModifier(1f, AttributeModifierAlgorithmType.LinearMultiplication);

	// This is the multiplier each [exorcised] effect give to the target
	private float linkDamageMultiplier
	{
		get
		{
			// Level is capped at 5, so base 0.1 and growth 0.05 give 0.1 at level 1, 0.2 at level
			// 3 and 0.3 at level 5 or above.
			int displayedLevel = Mathf.Min(level, 5);
			return linkDamage_base + (displayedLevel - 1) * linkDamage_growth;
		}
	}

	private int ballify_chance
	{
		get
		{
			// Chance in percent, 0 below level 3; defaults give 40 at level 3, 70 at level 4 and
			// min(100, 80) = 80 from level 5 on.
			if (level < 3)
				return 0;
			else
				return Mathf.Min(ballify_chance_base + (level - 3) * ballify_chance_growth, ballify_chance_max);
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
			// Reads level after base.Level has been assigned, so the degree tracks the new value.
			exorcisedEffectParam.initDegree = exorciseDegree_base + (level - 1) * exorciseDegree_growth;
			// The prefab is loaded once, the first time level reaches 3; HitTarget spawns from it
			// when ballifying.
			if (level >= 3 && ballifyPrefab == null)
			{
				ballifyPrefab = Resources.Load<GameObject>("Prefabs/Items/item_ballify_talent");
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		ignoreNormalBounceBallHitModifier = true;
		bullseye_hpModifier.level = 1;

		// Fills the pools up front so exorcised and timestop effects can be fetched during battle.
		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.exorcised, 30);
		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.timestop, 20);

		// Subscribed in Awake and removed in OnDestroy, unlike the OnEnable handlers, so linking
		// still runs while this component is disabled.
		EffectableObject.OnBattleEffectAdded += EffectableObject_OnBattleEffectAdded;
	}

	private void OnDestroy() 
	{
		EffectableObject.OnBattleEffectAdded -= EffectableObject_OnBattleEffectAdded;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
		PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
		HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
		PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
		HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
	}

	public override void HitTarget(GameObject target)
	{
		base.HitTarget(target);

		if (CustomMethods.HasLayer(target, hitLayer.value))
		{
            IEffectable effectable = target.GetComponent<IEffectable>();

            if (effectable == null)
                return;
			
			// The seal is added before the effect is read back, so the full-stack check counts
			// this hit's stack.
			AddSeal(effectable);

			// obtains the state after seal is added
			BattleEffect exo = effectable.GetEffect(BattleEffectName.exorcised);
			// Ballify needs a full stack, a direct shot, at least two zombies alive and a passing
			// roll; Random.Range(0, 101) returns 0 to 100, so a chance of 40 passes on 41 of 101
			// values.
			if (exo != null && exo.StackLevel >= exo.MaxStackLevel && pinballGameLogic.IsDirectShoot)
			{
				// Ballify!!!
				if (ballify_chance > 0 && SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count > 1 && UnityEngine.Random.Range(0, 101) <= ballify_chance)
				{
					if (this.ballify_ballifiedTimeDictionary == null)
					{
						ballify_ballifiedTimeDictionary = new Dictionary<int, float>(30);
					}

					ZombieLogic zombieLogic = target.GetComponent<ZombieLogic>();
					IHealth health = target.GetComponent<IHealth>();

					float lastBallifyTime = 0f;
					bool hasConfirmedBehaviour = true;
					int targetHashCode = target.GetHashCode();
					// A target never ballified before gets -interval as its last time, so
					// Time.time - (-30) > 30 passes for any positive time.
					if (!ballify_ballifiedTimeDictionary.TryGetValue(targetHashCode, out lastBallifyTime))
					{
						hasConfirmedBehaviour = false;
						lastBallifyTime = -ballify_sameTargetInterval;
					}

					// Skips bosses, targets without zombie logic or health, dead targets, and
					// targets ballified within the last ballify_sameTargetInterval seconds.
					if (zombieLogic != null && !zombieLogic.isBoss && health != null && !health.IsDead
					&& Time.time - lastBallifyTime > ballify_sameTargetInterval)
					{
						// Every effect on the target is cleared before the target is handed to the
						// ballify logic.
						effectable.KillAll();

						// One ballify object is spawned from the pool on first use and then
						// reused. If the spawn throws, the error is logged when gameplay logging
						// allows. The zombie change is then skipped, but the time is still
						// recorded.
						if (ballifyInstance == null)
						{
							try
							{
								ballifyInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.ballifyPrefab, Vector3.zero, null).GetComponent<BallifyLogicTalent>();
							}
							catch
							{
								if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
								{
									Debug.LogErrorFormat("failed to instantiate a new instance with ballify logic.");
								}
							}							
						}

						if (ballifyInstance != null)
						{
							ballifyInstance.changeZombie(target, exo.StackLevel);
						}

						// Updates the existing entry or adds a new one; any exception here is
						// swallowed.
						try
						{
							if (hasConfirmedBehaviour)
								ballify_ballifiedTimeDictionary[targetHashCode] = Time.time;
							else
								ballify_ballifiedTimeDictionary.Add(targetHashCode, Time.time);	
						}
						catch
						{
							// Do nothing
						}
					}
				}	
			}
		}
	}

	/// <summary>
	/// Adds one stack to an existing exorcised effect, or fetches a new one from the pool with
	/// exorcisedEffectParam and this modifier's owner; a null effectable or a null pooled effect
	/// leaves the target unchanged.
	/// </summary>
	private void AddSeal(IEffectable effectable)
	{
		if (effectable != null)
        {
            BattleEffect effect = effectable.GetEffect(BattleEffectName.exorcised);
            if (effect != null)
                effect.AddStack(1);

            else
            {
                effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.exorcised, exorcisedEffectParam, owner);
                if (effect != null)
                    effectable.Add(effect, false);
            }
        }
	}

	/// <summary>
	/// Trigger contact seals targets without the direct-shot check and never leads to a ballify.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		if (CustomMethods.HasLayer(other.gameObject, hitLayer.value))
		{
            IEffectable effectable = other.GetComponent<IEffectable>();
            AddSeal(effectable);
		}
	}

	private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
	{
		if (!CustomMethods.HasLayer(sender.gameObject, GlobalSettings.enemyLayer))
			return;
	
		// Before any ballify the dictionary is null; the resulting exception is caught so
		// death-link counting still runs.
		try
		{
			int senderHashCode = sender.gameObject.GetHashCode();
			if (ballify_ballifiedTimeDictionary.ContainsKey(senderHashCode))
			{
				ballify_ballifiedTimeDictionary.Remove(senderHashCode);
			}
		}
		catch
		{
			// Do nothing
		}

		// With defaults, from level 5 every fifth death of an exorcised enemy adds one stack to
		// each living zombie that already carries the effect.
		if (level < deathLink_level)
			return;

        IEffectable effectable = sender.GetComponent<IEffectable>();
		if (effectable != null && effectable.ContainsEffect(BattleEffectName.exorcised))
		{	
			deathLink_count++;
			if (deathLink_count >= deathLink_threshold)
			{
				deathLink_count = 0;
				// OnDeath effect triggered
				// Make all exorcised targets alive one more seal
				LevelLogic currentLevel = SingleInstance<BattleController>.Instance.CurrentStage;

				if (currentLevel == null)
					return;

				for(int i = 0; i < currentLevel.alivedZombies.Count; i++)
				{
					GameObject target = currentLevel.alivedZombies[i];
                    IEffectable targetEffectable = target != null ? target.GetComponent<IEffectable>() : null;
					if (targetEffectable != null && targetEffectable.ContainsEffect(BattleEffectName.exorcised))
					{
                        BattleEffect effect = targetEffectable.GetEffect(BattleEffectName.exorcised);
                        effect.AddStack(1);
					}
				}
			}
		}	
	}

	private void EffectableObject_OnBattleEffectAdded(EffectableObject effectable, BattleEffect effect)
	{
		// Links are made only while the owner is alive; any exorcised effect added to any
		// effectable object is linked, whatever its source.
		if (owner == null || owner.MyHealth == null || owner.MyHealth.IsDead)
			return;

		if (effect != null && effect is BattleEffectExorcised)
		{
			((BattleEffectExorcised)effect).LinkToOtherExorcisedObject(this.linkDamageMultiplier);
		}
	}

	private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
	{
		// From ballifyHit_level, hits by ballify clones on enemies add combo, with the amount read
		// from ballifyHit_comboToAdd at the current level.
		if (level >= ballifyHit_level && pinball.IsBallifyClone && CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
		{
			// Add combo
			SingleInstance<BattleController>.Instance.comboManager.AddCombo(ballifyHit_comboToAdd.finalValue(level));
			
			if (level >= this.bullseye_level)
			{
				// The shared modifier grows by 0.01 per direct hit until it has grown by 1; with
				// defaults that is 100 hits.
				if (isDirectShoot && this.bullseye_hpModifier.value < 1f + this.bullseye_hpBoostMax)
				{
					this.bullseye_hpModifier.value += this.bullseye_hpBoostPerHit;
					this.bullseye_hpModifier.value = Mathf.Min(this.bullseye_hpModifier.value, 1f + this.bullseye_hpBoostMax);

					// Every hero in the current player's sequence gets the modifier added again,
					// and its max HP is set to the attribute's current integer value.
					foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                    {
                        CustomAttribute heroHP = hero.GetAttribute(CharacterAttributeName.Health);
                        heroHP.AddModifier(this.bullseye_hpModifier);
                        hero.MyHealth.MaxHP = heroHP.CurrentIntValue;
                    }
				}
			}
		}
	}

	private void HeroSequence_OnHeroAddedInBattle(Hero hero)
	{
		// Heroes joining mid-battle get the shared modifier only once it has grown above 1, so
		// they start with the current boost.
		if (this.level >= bullseye_level && this.bullseye_hpModifier.value > 1f)
		{
			CustomAttribute heroHP = hero.GetAttribute(CharacterAttributeName.Health);
			heroHP.AddModifier(this.bullseye_hpModifier);
			hero.MyHealth.MaxHP = heroHP.CurrentIntValue;
		}
	}
}
