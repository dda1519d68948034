/*
 * Fire slash ball modifier: a direct hit on a target in the hit layer adds a pooled burn and plays
 * the slash sound. It also spawns a pooled fire slash just past the target, along the ball's
 * flattened travel direction. From multiSlash_level, charge added through AddCharge buys up to
 * multiSlash_maxExtraSlash extra slashes. The next direct hit releases them one after another by
 * coroutine and then clears the charge. The Level setter caches the damage multiplier and burn
 * duration that every spawned slash receives, so it must run before hits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_FireSlash : BallModifier
{
	public GameObject fx_fireSlash_prefab;
	public BattleEffect.BasicParam burn_effect_param;
	[Header("Fire Slash")]
	public Color fireBallTintColor = new Color(1f, 100f / 255f, 0f);
	public float fx_fireSlash_positionOffset = 1.5f;
	public float damagePerLevel = 0.5f;
	public float damagePerLevel_tier2 = 0.5f;
	/// <summary>
	/// Cached copy of DamageMultiplier, refreshed in the Level setter so each slash spawn skips the
	/// loop.
	/// </summary>
	private float damageMultiplier = 1f;
	public float burnEffect_baseDuration = 1.5f;
	public float burnEffect_durationAdderPerLevel = 1f;
	private EffectableObjectColorMod colorMod;
	
	[Header("Charged Slash")]
	public int multiSlash_level = 10;
    public int multiSlash_chargeThreshold = 5;
	public int multiSlash_maxExtraSlash = 3;
    public float multiSlash_delay = 0.2f;
    public float multiSlash_offset = 0.5f;
    public ParticleSystem multiSlash_fx;
    private int multiSlash_extraSlashAmount;
    private int multiSlash_chargedPoint;

    public AudioClip audio_slash;
	public SkillGrowableValue_Int slash_scaleMul;
	[Header("Lvl2+ Burn zombies")]
	public bool canBurnZombies;

	public override int Level
	{
		get
		{
			return base.Level;
		}
		set
		{
            base.Level = value;
            damageMultiplier = DamageMultiplier;
			// With defaults the burn lasts 1.5 + (level - 2) seconds: 1.5 at level 2, 3.5 at level
			// 4 and 0.5 at level 1.
			burn_effect_param.duration = burnEffect_baseDuration + (level - 2) * burnEffect_durationAdderPerLevel;

			if (level >= 4)
			{
				// Set to true from level 4; nothing here sets it back when the level drops.
				ignoreNormalBounceBallHitModifier = true;
			}
		}
	}

	public float DamageMultiplier
	{
		get
		{
			// Adds damagePerLevel * i for each level i, plus damagePerLevel_tier2 * i for levels
			// above 5; with 0.5 each, level 3 gives 0.5 * 6 = 3 and level 6 gives 10.5 + 3 = 13.5.
			float result = 0;
			for (int i = 1; i <= level; i++)
            {
				result += this.damagePerLevel * i;
				if (i > 5)
				{
					result += this.damagePerLevel_tier2 * i;
				}
            }

            return result;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (pinballGameLogic != null)
			ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x, y) => x.PushColorChange(this.colorMod));
		// Any charge and stored extra slashes held before the modifier was disabled are dropped.
		ClearMultiSlashPoint();
	}

	protected override void Awake()
	{
		base.Awake();
		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 15);
		this.colorMod = new EffectableObjectColorMod("ballModIgnite", true, Color.white, true, fireBallTintColor);
	}

	public override void HitTarget(GameObject target)
	{
		base.HitTarget(target);

		if (CustomMethods.HasLayer(target, hitLayer.value) && pinballGameLogic.IsDirectShoot)
		{
			// Let's play burn at this time... Although it doesn't have burn flame, otherwise it has too many conditions to handle (just like echoing). 
			BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burn_effect_param, owner);
			ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effect, false));

			// Fire slash

			Vector3 targetPosition = target.transform.position;

			playAudio(audio_slash);
            
			// Direction runs from the ball's latest past-frame position to the target, flattened
			// to the ground plane.
			Vector3 shootDir = targetPosition - pinballPhysicLogic.LastestPastFrame;
			shootDir.y = 0; // I mean, I don't care 'bout whether the ball bounces or not...
			shootDir.Normalize();

			SpawnFireSlash(targetPosition, shootDir);

			// Multi-slash:  After hitting a target, the charge effect will be deleted, and it represent that the slash combo has finished.
			if (multiSlash_extraSlashAmount > 0)
			{
				// The amount is passed by value, so clearing the counter right after does not
				// shorten the coroutine.
				StartCoroutine(DelayedFireSlash(targetPosition, shootDir, multiSlash_extraSlashAmount));
				ClearMultiSlashPoint();
			}
		}
	}

	private IEnumerator DelayedFireSlash(Vector3 origin, Vector3 dir, int amount)
	{
		WaitForSeconds waitForNextTick = new WaitForSeconds(multiSlash_delay);

		for (int i = 0; i < amount; i++)
		{
			yield return waitForNextTick;
			
			// Each extra slash sits one more offset further along dir; defaults place them 0.5,
			// 1.0 and 1.5 units on, after 0.2, 0.4 and 0.6 seconds.
			Vector3 pos = origin + dir * (i + 1) * multiSlash_offset; 
			SpawnFireSlash(pos, dir);
		}
		
	}

	private void SpawnFireSlash(Vector3 position, Vector3 dir)
	{
		if(fx_fireSlash_prefab != null)
		{
			Vector3 pos = position;
			pos += dir * fx_fireSlash_positionOffset;

			// Ignore height
			Vector3 slashFxHeight = fx_fireSlash_prefab.transform.position;
			// Height comes from the prefab's own position, not from the target.
			pos.y = slashFxHeight.y;

			GameObject newEffect = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.fx_fireSlash_prefab, pos, Quaternion.LookRotation(dir, Vector3.up), null);
			
			FireSlash fireSlash = newEffect.GetComponent<FireSlash>();
			// The growable value is read as a percentage, so 150 gives a scale of 1.5.
			fireSlash.transform.localScale = Vector3.one * this.slash_scaleMul.finalValue(level) / 100f;
			fireSlash.Level = level;
			fireSlash.Init(owner, dir, this.damageMultiplier, this.canBurnZombies, this.burn_effect_param);
		}
	}

	public override void AddCharge(int _chargeValue)
    {
        base.AddCharge(_chargeValue);
        
        // One AddCharge call adds at most one extra slash: with threshold 5, a charge of 12 gives
        // one slash and leaves 7, which converts on the next call.
        if (level >= multiSlash_level && multiSlash_extraSlashAmount < multiSlash_maxExtraSlash)
        {
			multiSlash_chargedPoint += _chargeValue;
			if(multiSlash_chargedPoint >= multiSlash_chargeThreshold)
			{
				AddExtraSlash();
			}   
        }
    }

	private void AddExtraSlash()
    {
		if (multiSlash_extraSlashAmount < multiSlash_maxExtraSlash)
		{
			multiSlash_chargedPoint -= multiSlash_chargeThreshold;
			multiSlash_extraSlashAmount++;
			if (multiSlash_fx != null)
			{
				// The charge effect grows by half per stored slash: 1.5, 2 and 2.5 for one to
				// three slashes.
				multiSlash_fx.transform.localScale = Vector3.one * (1f + multiSlash_extraSlashAmount * 0.5f);
				if (!multiSlash_fx.isPlaying)
				{
					multiSlash_fx.Play();
				}
			}
		}
    }

	private void ClearMultiSlashPoint()
    {
        this.multiSlash_chargedPoint = 0;
        this.multiSlash_extraSlashAmount = 0;
		if (multiSlash_fx != null)
		{
			multiSlash_fx.Stop();
		}
    }
}
