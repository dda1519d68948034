/*
 * Turns enemy hits by the main ball into lightning waves for the skill's duration. Casting
 * subscribes OnBallHitObject to the main ball and fires one wave at once. Every
 * calculatedHitsRequired-th enemy hit fires another wave, possibly followed by a red double wave
 * from level 6, and at level 10 waves also fire on a timer. Each wave rolls once per alive zombie,
 * one per frame. Each struck zombie loses any dance effect and takes hitstun and damage, and from
 * level 3 it gets a dance effect lasting calculatedStunDuration.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UltimateSkill_TerribleTerribleLuck : UltimateSkill {

	[Header("Level 1-5")]
	public GameObject fx_ballAttachment;
	public GameObject fx_lightning_prefab;
	private BattleEffect.BasicParam shockEffect_param;
	public int baseHitsRequired;
	public float durationPerLevel;
	public int hitsPerLevel;
	public float baseChanceForLightningStrike;
	public float chanceForLightningStrikePerLevel;
	public float baseDamageScaling;
	public float damageScalingPerLevel;

	[Header("Level 3-5")]
	public float baseStunDuration;
	public float stunDurationPerLevel;
	public float hitstunTime = 0.25f;
	

	[Header("Level 5")]
	public float chanceIncreasePerActivation;
	public float damageIncreasePerActivation;

	[Header("Level 6-10")]
	public float L6_BaseDamageMultiplier = 1;
	public float L6_damageMultiplierPerlevel = 1;
	public float L6_BaseDoubleActivationChance = 0.2f;
	public float L6_doubleActivationChancePerLevel = 0.2f;

	[Header("Level 10")]
	public float L10_ActivationInterval;
	private float L10_LastActivationTime;



	protected GameObject fxAttachment_Instance;

	private PinballGameLogic mainBall;
	private PinballPhysicalLogic mainBallPhysicalLogic;

	protected CalculatedDamageData calculatedDamageData;
	protected int currentActivations;
	protected float calculatedDamagePerStrike { get { 
			// From level 5, each counted activation adds damageIncreasePerActivation of the base.
			// With scaling 1 + 0.5 per level, level 5 gives 3, times attack 100 is 300, and with
			// 0.1 per activation after 3 activations it becomes 390.
			if (Level >= 5)
			{	return (baseDamageScaling + damageScalingPerLevel * (Level - 1)) * owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue * (1f + damageIncreasePerActivation * currentActivations);	}
			else 
			{	return (baseDamageScaling + damageScalingPerLevel * (Level - 1)) * owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue;	}
		} 
	//Higher level: + chance and + dmg each bounce
	}
	//Low level: fixed dmg, fixed chance
	protected float calculatedChancePerStrike { 
		get { 
			// This is compared against a 0 to 1 float roll, so it is a fraction. From level 5 it
			// grows by chanceIncreasePerActivation per counted activation and can exceed 1, at
			// which point every zombie is struck.
			if (Level >= 5)
			{	return baseChanceForLightningStrike + chanceForLightningStrikePerLevel * (Level - 1) + chanceIncreasePerActivation * currentActivations;	}
			else
			{	return baseChanceForLightningStrike + chanceForLightningStrikePerLevel * (Level - 1);	}
		}
	}
	protected int calculatedHitsRequired;
	protected int currentHits;
	protected float calculatedStunDuration;
	//Level 6: double activation
	protected float calculatedDoubleActivationChance;
	protected float calculatedL6DamageMultiplier
	{	get
		{	if (Level >= 6)
			{	return 1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);	}
			else
			{	return 1f;
			}
		}
	}


	public override int Level
	{
		get {
			return base.Level;
		}
		set {
			base.Level = value;
			// These are precomputed when the level is set, so each hit and strike reads plain
			// fields. Hits required grow by hitsPerLevel per level above 1, and stun starts at
			// level 3. With the defaults, the double chance is 0.2 at level 6 and 1.0 at level 10.
			calculatedHitsRequired			= baseHitsRequired + hitsPerLevel * (value - 1);
			if (value >= 3)
			{	calculatedStunDuration		= baseStunDuration + stunDurationPerLevel * (value - 3);	}
			else 
			{	calculatedStunDuration		= 0f;	}
			if (value >= 6)
			{	calculatedDoubleActivationChance = L6_BaseDoubleActivationChance + L6_doubleActivationChancePerLevel * (value - 6);	}
			else
			{	calculatedDoubleActivationChance = 0;	}
		}
	}

	public override float Duration {
		get {
			// Duration grows by durationPerLevel for each level from 2 up to 5 and stops growing
			// after 5.
			return base.Duration + durationPerLevel * (Mathf.Clamp(Level, 0, 5) - 1);
		}
	}

	public void setDamage(){
		// Damage is truncated to an int. calculatedDamageData is one shared field written at the
		// start of every wave, so zombies struck later by an earlier wave that is still running
		// receive the newest values.
		calculatedDamageData.damage = (int)(calculatedDamagePerStrike * calculatedL6DamageMultiplier);
		calculatedDamageData.elementDamage = calculatedDamageData.damage; 
		calculatedDamageData.source = owner.MyGameObject;
	}

	public override void CastSkillBegan( GameObject target, Vector3 position )
	{
		// The attachment is created at the origin; SkillCoroutine moves it onto the ball each
		// frame.
		fxAttachment_Instance			= GameObject.Instantiate(fx_ballAttachment, Vector3.zero, fx_ballAttachment.transform.rotation);
		mainBall						= owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
		mainBallPhysicalLogic			= mainBall.GetComponent<PinballPhysicalLogic>();
		base.CastSkillBegan(target, position);

		currentHits						= 0;
		currentActivations				= 0;
		// The subscription is removed in CastSkillOver, and the hit and activation counts restart
		// each cast.
		SingleInstance<BattleController>.Instance.MainBall.delegateOnBallHitObject += OnBallHitObject;

		// The opening wave counts as an activation, so from level 5 it raises chance and damage
		// for later waves.
		callDownLightningStrike(true);
	}

	protected override IEnumerator SkillCoroutine()
	{	yield return null;
		timer							= Duration;
		yield return new WaitUntil(()=>{
			// Counts down in scaled time; once the timer drops below zero the wait ends, and
			// CastSkillOver unsubscribes and destroys the attachment.
			if (timer < 0)
			{	return true;
			}
			if (fxAttachment_Instance != null && mainBall != null)
			{	fxAttachment_Instance.transform.position	= mainBall.transform.position;
			}
			//level 10: every x seconds
			if (Level >= 10 && Time.time - L10_LastActivationTime > L10_ActivationInterval)
			{	callDownLightningStrike(true);
				L10_LastActivationTime	= Time.time;
			}
			timer							-= Time.deltaTime;
			return false;
		});
		CastSkillOver();
	}

	public override void CastSkillOver()
	{
		if (!isActive)
		{	return;	}
		base.CastSkillOver();
		if (fxAttachment_Instance != null)
		{	Destroy(fxAttachment_Instance);
			fxAttachment_Instance		= null;
		}
		SingleInstance<BattleController>.Instance.MainBall.delegateOnBallHitObject -= OnBallHitObject;
	}

	///EFFECTS
	public void callDownLightningStrike(bool isActualStrike){
		// Only actual strikes increase currentActivations; double activations pass true as
		// isFromDoubleActivation and are drawn red.
		if (isActualStrike){	currentActivations++;	}
		StartCoroutine(strikeAllZombies(!isActualStrike));
	}

	private IEnumerator strikeAllZombies(bool isFromDoubleActivation){
		setDamage();
		// The chance is read once per wave, just after setDamage fixes the damage. Zombies are
		// checked one per frame, and the list count is re-read each iteration.
		float currentChance = calculatedChancePerStrike;
		for(int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++){
			if (UnityEngine.Random.Range(0f,1f) <= currentChance 
				&& SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i] != null 
				&& SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i].activeSelf)
			{	StartCoroutine(SpawnLightning(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i], isFromDoubleActivation));
			}
			yield return null;
		}
	}

	private IEnumerator SpawnLightning(GameObject zombie, bool isFromDoubleActivation){
		Vector3 startPos					= zombie.transform.position;
		startPos.y							= 0.1f;

		GameObject fx_lightning				= GameObject.Instantiate(fx_lightning_prefab, startPos, fx_lightning_prefab.transform.rotation);
		if (fx_lightning != null)
		{	IHealth health					= zombie.GetComponent<IHealth>();
			ParticleSystem.MainModule psm	= fx_lightning.GetComponent<ParticleSystem>().main;
			ParticleSystem.MinMaxGradient psmmg	= new ParticleSystem.MinMaxGradient();
			if (isFromDoubleActivation)
			{	psmmg.color					= Color.red;
			}
			else 
			{	psmmg.color					= UnityEngine.Random.ColorHSV();
			}
			psm.startColor					= psmmg;
			// A dead zombie gets only the visual. For a living one, the dance effect is ended
			// first, then hitstun and damage are sent through the event system.
			if (!health.IsDead)
			{	//Cancel Hypnotize
				BattleEffect temp			= zombie.GetComponent<IEffectable>().GetEffect(BattleEffectName.dance);
				if (temp != null)
				{	temp.Die();
				}
				//Hit Recover
				ExecuteEvents.Execute<IFaintable>(zombie, null, (x, y) => {	x.EnterHitRecovery(hitstunTime, HitDegree.mid, HitAnimWay.normal); });
				//Damage
				ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) => {	x.OnApplyDamage(calculatedDamageData, true); });
				yield return new WaitForSeconds(hitstunTime);
				// After the hitstun wait the zombie is checked again. From level 3, a pooled dance
				// effect has its duration overwritten with calculatedStunDuration before it is
				// added.
				if (!health.IsDead && Level >= 3)
				{	//shock
					BattleEffect shockEffect	= Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.dance, shockEffect_param, owner);
					shockEffect.param.duration	= calculatedStunDuration;
					ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => {	x.Add(shockEffect);	});
				}
			}
		}
	}

	//Trigger from ball hit event
	private void OnBallHitObject(PinballGameLogic ball, GameObject target, Vector3 position, bool isDirectShoot){
		if (target.HasLayer(GlobalSettings.enemyLayer))
		{	currentHits++;
			// With 5 hits required, the 5th, 10th and 15th enemy hits trigger a wave, and each of
			// those waves may be followed by a double wave when the level-6 chance roll passes.
			if (currentHits % calculatedHitsRequired == 0)
			{	callDownLightningStrike(true);
				if (calculatedDoubleActivationChance > 0 && UnityEngine.Random.Range(0f, 1f) <= calculatedDoubleActivationChance)
				{	callDownLightningStrike(false);
				}
			}
		}
	}
}
