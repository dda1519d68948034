/*
 * Every interval seconds, after a 5 second delay, ends the defense debuff on the zombies chosen
 * last time and puts a fresh reduceDefense effect on up to affectAmount randomly picked living
 * zombies. affectedTargetList carries the chosen targets from one tick to the next so that their
 * effect can be ended. From combo_level on, one roll per enable may subscribe a handler that adds
 * a combo whenever the ball hits a debuffed enemy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PassiveSkill_ReduceZombieDefense : PassiveSkill
{
	//Reduce defense of random zombies every x seconds

	[Header("Unpurgable")]
	public int unpurgable_level = 9;

	[Header("Extra Combo")]
	public int combo_level = 10;
	public int combo_addComboChance = 50;

	public int interval = 10;
    public int baseAmount = 1;
    public int amountIncrement = 1;

    public int baseDefenseReduction = 6;
    public int defenseReductionIncrement = 1;
	public SkillGrowableValue_Int defenseReductionIncrement_tier2;

	List<IEffectable> affectedTargetList;
	List<GameObject> randomZombieList;
	BattleEffect.BasicParam effectParam;

	/// <summary>
	/// With the defaults, level 3 gives 1 + 2 * 1 = 3 targets per tick.
	/// </summary>
	public int affectAmount { get { return baseAmount + (level - 1) * amountIncrement; } }
    /// <summary>
    /// With the defaults, level 4 gives 6 + 3 = 9, plus the tier-2 value for that level.
    /// </summary>
    public int defenseReduction { get { return baseDefenseReduction + (level - 1) * defenseReductionIncrement + defenseReductionIncrement_tier2.finalValue(level); } }

	void Awake()
	{
		affectedTargetList = new List<IEffectable>(5);
		randomZombieList = new List<GameObject>(30);
	}

	void OnEnable()
	{
		StartCoroutine(MainCoroutine());
	}

	void OnDisable()
	{
		PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
	}

	IEnumerator MainCoroutine()
	{
		// Built once, so the interval read here sets the wait for the whole run; changing interval
		// later does not alter it.
		WaitForSeconds waitForNextTick = new WaitForSeconds(interval);
		affectedTargetList.Clear();

		yield return new WaitForSeconds(5);
		// Random.Range(0, 100) returns 0 to 99, so the default chance of 50 passes half the time.
		// The roll happens once per coroutine start.
		if (level>= combo_level && Random.Range(0,100)< combo_addComboChance)
		{
			PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
		}

		// The loop ends at its next check after the component is disabled.
		while (enabled)
		{
			effectParam.duration = interval;
            effectParam.initDegree = defenseReduction;

            //Clear up previous affected targets
            for (int i = 0; i < affectedTargetList.Count; i++)
			{
				IEffectable effectable = affectedTargetList[i];
				if (effectable != null)
				{
					BattleEffect effect = effectable.GetEffect(BattleEffectName.reduceDefense);
					if (effect != null)
					{
						// Only the effect named reduceDefense is ended, and null entries are
						// skipped.
						effect.Die();
					}
				}
			}
			affectedTargetList.Clear();

			//Find random living zombies to afflict debuff
			LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;
			// The copy is shuffled, so the first affectAmount zombies that have IEffectable form a
			// random pick. Zombies without IEffectable are skipped and do not use up a slot.
			CustomMethods.CopyAndShuffle(randomZombieList, stage.alivedZombies);

			//Add defense debuff to chosen targets
			for (int i = 0; i < randomZombieList.Count && affectedTargetList.Count < affectAmount; i++)
			{
				GameObject zombie = randomZombieList[i];
                IEffectable effectable = zombie.GetComponent<IEffectable>();
				if (effectable != null)
				{
					affectedTargetList.Add(effectable);

                    BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.reduceDefense, effectParam, owner);                 

                    if (level>=unpurgable_level)
					{
						effect.canBePurged = false;
					}

					effectable.Add(effect);

				}
			}
			yield return waitForNextTick;
		}
	}

	private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
	{
		//Only add combos if enemy is hit
		if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
		{
			IEffectable effectable = target.GetComponent<IEffectable>();
			if (effectable != null)
			{
				//only add combos if the enemy is inflicted with the debuff
				if (effectable.ContainsEffect(BattleEffectName.reduceDefense) || effectable.ContainsEffect(BattleEffectName.reduceDefensePercent))
				{
					SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
				}
			}
		}

	}
}
