/*
 * Drives a seal-and-regress ultimate. It drops a large visual onto the stage in slow motion, then
 * walks the stage's alive enemy list. For each enemy that already carries the exorcised effect, or
 * that passes a level-gated chance roll, it starts a separate RegressTarget coroutine. Each target
 * either faints and regresses by one or two steps or, if it cannot regress, gets a timestop
 * effect, and is then exorcised. Higher levels add hp drops from low-tier targets and bonus damage
 * scaled by exorcised stacks. CastSkillBegan must run before SkillCoroutine, because it fills the
 * petrify parameters and the double-regression interval that the per-target coroutines read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UltimateSkill_Regression : UltimateSkill {
	[Header("Regression")]
	public GameObject	fx_regressionPrefab;
	public float		regression_interval = 0.2f;
	public float		regression_delay = 0.5f;

    private BattleEffect.BasicParam exorciseEffectParam;
	[Header("Petrify")]
	public int	petrifyEffect_duration_base = 3;
	public int	petrifyEffect_duration_growth = 1;
	public int	petrifyEffect_duration_max = 15;
    private BattleEffect.BasicParam petrifyEffectParam;
    public SkillGrowableValue_Int nonsealed_chance;
	public SkillGrowableValue_Int nonsealed_chance_growth_tier2;
    [Header("Apply to Non-Seal Enemy")]
	public int nonsealed_level = 3;
	
	/// <summary>
	/// Returns 0 below nonsealed_level. Otherwise it sums the first table, read at a level of at
	/// most 5, with the tier-2 table read at the real level; the result is a percent compared
	/// against a 0 to 99 roll.
	/// </summary>
	private int Nonsealed_chance
	{
		get
		{	if (level < nonsealed_level)
			{	return 0;
			}
			return nonsealed_chance.finalValue(Mathf.Min(level, 5)) + nonsealed_chance_growth_tier2.finalValue(level);
		}
	}
	
    [Header("Double Regression")]
    public SkillGrowableValue_Int doubleRegression_chance;
    private int doubleRegression_interval;
    private int doubleRegression_counter;
	
    public SkillGrowableValue_Float soulDrain_hp;
    public GameObject soulDrain_prefab;
    [Header("Soul Drain")]
    public int soulDrain_level = 5;
    private List<GameObject> soulDrain_drainedObjectList = new List<GameObject>(40);

    [Header("Damage To Max Sealed Enemy")]
	public int damageSealed_level = 10;
    public GameObject damageSealed_vfx_prefab;
    public DamageCalculator.Param damageSealed_damageParam;
	public int damageSealed_chancePerSeal = 25;

	[Header("VFX")]
	public RectTransform vfx;
	public float vfx_drop_duration = 0.2f;
	public float vfx_expand_duration = 0.2f;
	public int vfx_expand_maxScale = 10;
	private Vector3 vfx_initScale;

	[Header("SFX")]
	public AudioClip sfx_smash;
	public AudioClip sfx_regression;
	private AudioSource m_audio;

	private void Awake()
	{
		vfx_initScale	= vfx.transform.localScale;
		vfx.gameObject.SetActive(false);
		m_audio			= GetComponent<AudioSource>();
    }

	public override void CastSkillBegan( GameObject target, Vector3 position )
	{
		base.CastSkillBegan(target, position);
		inQte = true;

		petrifyEffectParam.initDegree	= 1;
		// Example: base 3 and growth 1 at level 5 give 3 + 4 = 7; at level 14 the raw 16 is capped
		// to 15 by the next line.
		petrifyEffectParam.duration		= petrifyEffect_duration_base + (level - 1) * petrifyEffect_duration_growth;
		petrifyEffectParam.duration		= Mathf.Min((float)petrifyEffect_duration_max, petrifyEffectParam.duration);
		
		//convert percentage chance to a certain number, denote it as X.
		//whenever an enemy is regressed, counter increase by one.
		//every x-th regressed enemy is double regressed.
		int chance = doubleRegression_chance.finalValue(level);
		if (chance > 0)
		{
			// Integer division: a chance of 30 gives 100 / 30 = 3, so every third regression is
			// double, and 60 gives 1, so every regression is double. A chance above 100 gives 0,
			// which RegressTarget treats as no doubling.
			doubleRegression_interval = Mathf.RoundToInt(100 / chance);
		}
	}

	protected override IEnumerator SkillCoroutine()
	{
		// Slow motion starts at 0.1 with a very long length and is ended explicitly by
		// StopSlowMotion after the loop, which is why the waits in between use real time.
		SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 10000000000000f);
		yield return StartCoroutine(VFX_Drop_Animation());
		yield return new WaitForSecondsRealtime(0.5f);
		LevelLogic stage			= SingleInstance<BattleController>.Instance.CurrentStage;
		float interval				= regression_interval;
		// The gap between enemies starts at regression_interval and shrinks by 10% per enemy. With
		// 0.2 it goes 0.2, 0.18, 0.162 and so on, and it can end slightly under 0.05 because it is
		// only multiplied while above the floor.
		float interval_decay		= 0.9f;
		float interval_min			= 0.05f;

		//regress all enemies
		for (int i = 0; i < stage.alivedZombies.Count; i++)
		{	GameObject enemy = stage.alivedZombies[i];
			if (enemy == null)
			{	continue;
			}
			if (enemy.activeSelf == false)
			{	continue;
			}
			int chanceToApplyToNonsealZombie = Nonsealed_chance;
			IEffectable effectable = enemy.GetComponent<IEffectable>();
			if (effectable == null)
			{	continue;
			}
			// Sealed enemies, those with exorcised, are always picked. Others are picked only when
			// the chance is positive and Random.Range(0, 100), which yields 0 to 99, is below it,
			// so a chance of 30 picks 30 of 100 values. RegressTarget is started without waiting,
			// so targets overlap.
			if (effectable.ContainsEffect(BattleEffectName.exorcised) || (chanceToApplyToNonsealZombie > 0 && UnityEngine.Random.Range(0, 100) < chanceToApplyToNonsealZombie))
			{	StartCoroutine(RegressTarget(enemy, effectable));
			}
			// This wait runs for every enemy that passed the checks above, picked or not, so the
			// sweep length does not depend on the rolls.
			yield return new WaitForSecondsRealtime(interval);
			if (interval > interval_min)
			{	interval *= interval_decay;
			}
		}

		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		FinishQTE();
		// Duration is waited in scaled time, after slow motion has stopped, before the closing
		// expand animation.
		yield return new WaitForSeconds(Duration);

		yield return StartCoroutine(VFX_Expand_Animation());
		CastSkillOver();
	}

	public override void CastSkillOver()
	{
		base.CastSkillOver();
		// Hides the visual also when the skill ends by a path other than the expand animation.
		vfx.gameObject.SetActive(false);
	}

	private IEnumerator RegressTarget(GameObject enemy, IEffectable effectable)
	{
		//play regression vfx
		Vector3 vfxPos				= enemy.transform.position;
		vfxPos.y					+= 0.1f;
		GameObject fx_regression	= SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_regressionPrefab, vfxPos, fx_regressionPrefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);

		//soul drain
        if (level >= soulDrain_level)
		{	DrainHpFromTarget(enemy);
		}
		

		//faint
		IRegression regression	= enemy.GetComponent<IRegression>();
		// Only enemies that report they can regress faint and regress. The rest fall to the else
		// branch and receive a timestop effect built from petrifyEffectParam.
		if (regression != null && regression.CanRegress())
		{
			ExecuteEvents.Execute<IFaintable>(enemy, null, (x, y) => {	x.EnterFaint(3);	});
			ExecuteEvents.Execute<CharacterAnimLogic>(enemy, null, (x, y) => {	x.OnAnimFaint(FaintAnimWay.paralysis);	});
			yield return new WaitForSecondsRealtime(regression_delay);
			// During the real-time delay the enemy may be destroyed or turned inactive. Unity's
			// overloaded null check reports destroyed objects as null, and in both cases the
			// coroutine stops before regressing or exorcising it.
			if (regression == null || enemy == null)
			{	yield break;
			}
			if (enemy.activeSelf == false)
			{	yield break;
			}
	
			int regressAmount		= 1;
			// The counter is shared by every target across the cast: with an interval of 3, the
			// third, sixth and ninth regressions use 2 steps.
			if (doubleRegression_interval > 0)
			{	doubleRegression_counter++;
				if (doubleRegression_counter >= doubleRegression_interval)
				{
					doubleRegression_counter = 0;
					regressAmount = 2;
				}
			}
			regression.Regress(regressAmount);
		}
		else
		{	BattleEffect effect		= Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.timestop, petrifyEffectParam, owner);
			effectable.Add(effect);
		}
		// Every target that reaches this point gets an exorcised effect, so while it remains, the
		// ContainsEffect check in SkillCoroutine picks that enemy without a roll. It is added
		// before the sealed-damage step, which reads the exorcised effect's stack level.
		BattleEffect exorciseEffect	= Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.exorcised, exorciseEffectParam, owner);
		effectable.Add(exorciseEffect);

		//deal additional damage to enemy if they are sealed
		if (level >= damageSealed_level)
		{	DealDamageToSealedEnemy(enemy, effectable);
		}
		AudioManager.PlayAudio(m_audio, sfx_regression, false);
	}

    private void DrainHpFromTarget(GameObject target)
    {
        IEvolvable regressionTarget = target.GetComponent<IEvolvable>();
        // Only targets with tier 1 or lower that are not already in the list drop a pickup, so one
        // enemy drops at most once while listed. The death handler is subscribed at that first
        // drain.
        if (regressionTarget != null && regressionTarget.Tier <= 1 && soulDrain_drainedObjectList.Contains(target) == false)
        {
            soulDrain_drainedObjectList.Add(target);
            DamagableLogic target_Damaglable = target.GetComponent<DamagableLogic>();
            if (target_Damaglable != null)
            {   target_Damaglable.delegateOnDeath += OnTargetDie;
            }
            Vector3 top = ObjectPhysicScale.GetGameObjectPhysicTop(target);
            GameObject drop = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(soulDrain_prefab, top, soulDrain_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
            if (drop != null)
            {
                // The amount is a fraction of the owner's max HP, never below 1. MaxHP 500 with a
                // value of 0.02 gives 10, and a fraction that rounds to 0 still yields 1.
                int drainedHp = Mathf.Max(1, Mathf.RoundToInt(owner.MyHealth.MaxHP * soulDrain_hp.finalValue(level)));
                drop.GetComponent<IDroppable>().OnDrop(drainedHp);
            }
        }
    }

    private void OnTargetDie(DamagableLogic damagable)
    {
        if (damagable == null || damagable.gameObject == null)
        {            return;        }
        GameObject target = damagable.gameObject;
        // Removing the dead target lets the same object drop a pickup again if it is regressed
        // later.
        if (soulDrain_drainedObjectList.Contains(target))
        {            soulDrain_drainedObjectList.Remove(target);        }
    }

    private void DealDamageToSealedEnemy(GameObject target, IEffectable effectable)
	{	if (target == null || effectable == null)
		{	return;
		}
		if (target.activeSelf == false)
		{	return;
		};
		BattleEffect exorcisedEffect		= effectable.GetEffect(BattleEffectName.exorcised);
		if (exorcisedEffect != null)
		{	int exorcisedStacks				= exorcisedEffect.StackLevel;
			// Each exorcised stack adds damageSealed_chancePerSeal percent. Random.Range(0, 101)
			// yields 0 to 100 and the test is <=, so with 2 stacks at 25, values 0 to 50 pass,
			// which is 51 of 101. With 4 stacks the chance is 100 and every roll passes.
			int exorcisedChance				= exorcisedStacks * damageSealed_chancePerSeal;
			if (UnityEngine.Random.Range(0, 101) <= exorcisedChance)
			{
				// The effect spawns halfway between the enemy's base and its physical top, shifted
				// 0.5 forward on z.
				Vector3 pos					= (ObjectPhysicScale.GetGameObjectPhysicTop(target) + target.transform.position) / 2;
				pos.z						+= 0.5f;
				SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(damageSealed_vfx_prefab, pos);

				Character targetCharacter	= null;
				// targetCharacter stays null when the enemy has no character reference component,
				// and is passed to the calculator as null.
				IAttributeContainerReference<Character> cr = target.GetComponent<IAttributeContainerReference<Character>>();
				if (cr != null)
				{	targetCharacter			= cr.GetClassInstance();
				}
				CalculatedDamageData damageData		= DamageCalculator.Calculate(owner, targetCharacter, 1, gameObject, damageSealed_damageParam);
				ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => {	x.OnApplyDamage(damageData, true); });
			}
		}
	}
	
	private IEnumerator VFX_Drop_Animation()
	{	yield return new WaitForSecondsRealtime(0.5f);
		vfx.SetParent(null);
		// The landing point is x 0, just above the ground, 16 units in front of the stage centre
		// on z; the start is 30 units higher.
		Vector3 destination			= new Vector3(0, 0.01f, -16 + SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z);
		Vector3 startPosition		= destination;
		startPosition.y				+= 30;
		vfx.localScale				= vfx_initScale;
		vfx.position				= startPosition;
		vfx.localRotation			= Quaternion.Euler(90, 180, 0);
		vfx.gameObject.SetActive(true);
		float timer					= vfx_drop_duration;
		// Unscaled time is used because the game is in slow motion. If the skill is deactivated
		// the loop stops early, but the line after it still snaps the visual to the landing point.
		while (IsActivated && timer > 0)
		{	timer					-= Time.unscaledDeltaTime;
			vfx.position			= Vector3.Lerp(startPosition, destination, 1f - timer / vfx_drop_duration);
			yield return null;
		}
		vfx.position				= destination;
		// The smash sound and camera shake play only if the skill is still active after the drop.
		if (IsActivated)
		{	AudioManager.PlayAudio(m_audio, sfx_smash, false);
			SingleInstance<PinballUtility>.Instance.CameraShake(1, 1, 60, 1, true);
		}
		yield return new WaitForSecondsRealtime(0.5f);
	}

	private IEnumerator VFX_Expand_Animation()
	{
		// Scaled time is used here because slow motion has ended. With a max scale of 10 the
		// visual grows to ten times its initial scale over vfx_expand_duration and is then hidden.
		Vector3 targetScale		= vfx_initScale * vfx_expand_maxScale;
		float timer				= vfx_expand_duration;
		while (IsActivated && timer > 0)
		{	vfx.localScale		= Vector3.Lerp(vfx_initScale, targetScale, 1 - timer / vfx_expand_duration);
			timer				-= Time.deltaTime;
			yield return null;
		}
		vfx.gameObject.SetActive(false);
	}
	
}
