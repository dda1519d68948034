/*
 * Runs a water puddle that chills zombies while they stand in it. A ball entering, or an elemental
 * explosion, can charge it with an element for a while. The addElement coroutine sets
 * additiveElem, swaps effects, audio and material, and starts CheckOverlappedCollider, which keeps
 * applying slips (water) or shocks and defense cuts (electricity) to zombies in range until the
 * charge ends; AffectZombie applies the same element action at once when a zombie enters.
 * Disabling stops all coroutines, so OnEnable undoes any charge left half applied.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class GroundSurfaceWater : GroundSurfaceObject
{
	public float checkIceInterval, checkElecInterval;

	public float fallDownDuration, shockDuration;

	public float elementDuration;

	public ParticleSystem iceFogFx, elecFx, waterFx, dyingFx;

    public BattleEffect.BasicParam chillParam;

    [HideInInspector]
	public ElementType additiveElem;
	public GameObject fx_ballEnter_prefab;

	private Coroutine checkOverlappedColliderCoroutine;
	private bool isDying;

	[Header("Frozen")]
	public Renderer surfaceRenderer;
	private Material defaultMat;
	public Material frozenMat;

    [Header("Audio")]
	public AudioClip sfx_frozen;
	public AudioClip sfx_shocked;

	float slipPercentDamage;
	float reduceDefenseMultiplier;
	float bossSlipMultiplier = 0.1f;

	protected override void Awake()
	{
		base.Awake();

		defaultMat = surfaceRenderer.sharedMaterial;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// A charge cut short by disabling is cleared here so the surface can be charged again.
		if (additiveElem != ElementType.None)
		{
			AudioManager.Stop(m_Audio);
			if (additiveElem == ElementType.Water)
				waterFx.Play();
			iceFogFx.Stop();
			iceFogFx.Clear();
			elecFx.Stop();
			surfaceRenderer.materials = new Material[] { defaultMat };
			checkOverlappedColliderCoroutine = null;
			additiveElem = ElementType.None;
		}

		SetActive(true);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Stops addElement before it can reset additiveElem, along with the overlap check and any
		// pending slips or shocks.
		StopAllCoroutines();
	}

	void Start()
	{
		TransformMesh();

		if (GlobalGameController.currentScene.Equals("BattleScene"))
		{
			// Prewarms 20 shock effects in the pool for GetShocked to use.
			Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.shock, 20);
		}
		// Research values are stored as percentages, so 5 becomes 0.05. A zero value turns off
		// slip damage or the defense cut below.
		slipPercentDamage = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_surface_water, upgradeType.surface_water_slippercentdamage) / 100f;
		reduceDefenseMultiplier = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_surface_water, upgradeType.surface_water_defensereduction) / 100f;
		// Outside debug builds, each puddle that starts credits one unit of water research.
		if (!Debug.isDebugBuild)
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_surface_water).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_surface_water));
	}

	protected override void Update()
	{
		// Does not call the base Update, and the lifetime only runs while active. The dying effect
		// starts once the timer drops below 10 seconds. A timer that goes negative is clamped to 0
		// and switches the puddle off, while one already at exactly 0 does nothing.
		if (isActive)
		{
			//reduce lifeTimer to kill the object itself
			if (lifeTimer > 0)
			{
				lifeTimer -= Time.deltaTime;
				if (lifeTimer < 10 && !isDying)
				{
					dyingFx.Play();
					isDying = true;
				}
			}
			else if (lifeTimer < 0)
			{
				lifeTimer = 0;
				SetActive(false);
			}
		}
	}

	public override void SetActive(bool active)
	{
		if (!active)
			elecFx.gameObject.SetActive(false);
		base.SetActive(active);
	}

	public override void OnTriggerEnter(Collider col)
	{
		if (!isActive)
			return;

		if (col.gameObject.HasLayer(GlobalSettings.enemyLayer) && doAffectZombie)
			AffectZombie(col.gameObject);

		if (col.gameObject.HasLayer(GlobalSettings.ballLayer) && doAffectBall)
		{
			ballInTouch = col.GetComponent<PinballPhysicalLogic>();
			AffectBall(col.gameObject);

			// The splash spawns half a unit from the ball toward the puddle's center, and not
			// while the puddle is frozen.
			if (additiveElem != ElementType.Water && fx_ballEnter_prefab != null)
			{
				Vector3 tartgetVector = col.transform.position;
				tartgetVector += (transform.position - tartgetVector).normalized * 0.5f;
				BattleController.Instance.gameObjectPool.Spawn(fx_ballEnter_prefab, tartgetVector, fx_ballEnter_prefab.transform.rotation);
			}
		}
	}

	IEnumerator CheckOverlappedCollider(float _interval)
	{
		WaitForSeconds waitForInterval = new WaitForSeconds(_interval);

		// Each pass waits first, so the first check comes one interval after charging. The loop
		// ends at the first wake-up after the charge clears.
		while (additiveElem != ElementType.None)
		{
			yield return waitForInterval;

			// The sphere matches the puddle's collider in world space, with its radius scaled by
			// the x scale only. Hits beyond the buffer's length are not returned.
			int count = Physics.OverlapSphereNonAlloc(transform.TransformPoint(sphereCollider.center), sphereCollider.radius * transform.lossyScale.x, checkOverlayColliderHeap, GlobalSettings.enemyLayer);
			for (int i = 0; i < count; ++i)
			{
				GameObject obj = checkOverlayColliderHeap[i].gameObject;

				if (doAffectZombie)
				{
					if (additiveElem == ElementType.Water)
					{
						BasicCharacterMove bcm = obj.GetComponent<BasicCharacterMove>();

						// Only moving zombies slip. Each pass starts a new slip for every one of
						// them, and WaitAndFallDown skips those already fainted.
						if (bcm == null || bcm.IsMoving == false)
							continue;

						StartCoroutine(WaitAndFallDown(obj, UnityEngine.Random.Range(0.8f, 1.5f), obj.GetComponent<IFaintable>()));
					}
					else if (additiveElem == ElementType.Electricity)
					{
						StartCoroutine(GetShocked(UnityEngine.Random.Range(0.8f, 1.5f), obj, obj.GetComponent<IFaintable>()));
					}
				}
			}
		}
	}

	public override void OnTriggerExit(Collider col)
	{
		if (!isActive)
			return;

		if (col.gameObject.HasLayer(GlobalSettings.ballLayer) && doAffectBall)
		{
			ballInTouch = null;
			StopAffectBall(col.gameObject);
		}
		if (col.gameObject.HasLayer(GlobalSettings.enemyLayer) && doAffectZombie)
		{
			// The chill only lasts while the zombie is inside, so leaving ends it.
			IEffectable eff = col.gameObject.GetComponent<IEffectable>();
			if (eff != null && eff.ContainsEffect(BattleEffectName.chill))
				eff.GetEffect(BattleEffectName.chill).Die();
		}
	}

    public override void AffectZombie(GameObject zombie)
	{
		if (ExecuteEvents.CanHandleEvent<IEffectable>(zombie) && zombie.CompareTag(GlobalSettings.tag_zombie))
		{
			if (!zombie.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.chill))
			{
				BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, chillParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
				if (effect != null)
					ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(effect, false));
			}

			// Applies the current charge at once on entry, using the same random 0.8 to 1.5 second
			// delay as the periodic check.
			switch (additiveElem)
			{
				case ElementType.Water:
					BasicCharacterMove bcm = zombie.GetComponent<BasicCharacterMove>();

					if (bcm == null || bcm.IsMoving == false)
						break;

					StartCoroutine(WaitAndFallDown(zombie, UnityEngine.Random.Range(0.8f, 1.5f), zombie.GetComponent<IFaintable>()));
					break;
				case ElementType.Electricity:
					StartCoroutine(GetShocked(UnityEngine.Random.Range(0.8f, 1.5f), zombie, zombie.GetComponent<IFaintable>()));
					break;
			}
		}
	}

	public override void AffectBall(GameObject ball)
	{
		// Only an uncharged puddle reacts, and the hero's element decides the charge. An element
		// other than water or electricity adds no charge, though research is still credited.
		if (additiveElem == ElementType.None)
		{
			Hero _hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
			StartCoroutine(addElement(elementDuration, _hero.Element));

			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_surface_water).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_surface_water));
		}
	}

	public override void StopAffectBall(GameObject ball)
	{
	
	}

	public override void OnAffectedByExplosion(GameObject explosion, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
	{
		// A puddle with under 4 seconds left, or one already charged, ignores explosions. The
		// element comes from the explosion's IElemental, and both the element and object base
		// handlers run.
		if (lifeTimer < 4 || additiveElem != ElementType.None)
			return;

		IElemental elemental = explosion.GetComponent<IElemental>();
		if (elemental != null)
            OnAffectedByExplosion(elemental.GetElement(), cleanLevel);

        base.OnAffectedByExplosion(explosion, cleanLevel);
	}

    public override void OnAffectedByExplosion(ElementType elementType, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
    {
        if (lifeTimer < 4 || additiveElem != ElementType.None)
			return;

        // Explosions charge for a fixed 15 seconds, while balls use elementDuration.
        StartCoroutine(addElement(15, elementType));

        base.OnAffectedByExplosion(elementType, cleanLevel);
    }

	IEnumerator WaitAndFallDown(GameObject obj, float seconds, IFaintable faintable)
	{
		// A zombie without IFaintable, or one already fainted, is skipped. The check happens
		// before the wait, not after it.
		if (faintable == null || faintable.InFaint)
			yield break;

		if (seconds > 0)
			yield return new WaitForSeconds(seconds);
		float dur = fallDownDuration * UnityEngine.Random.Range(0.8f, 1.2f);
		faintable.FallDown(dur, false, true, FallDownAnimWay.random);

		if (slipPercentDamage > 0)
		{
			IHealth health = obj.GetComponent<IHealth>();
			// Damage is a fraction of max HP, scaled by bossSlipMultiplier for bosses and rounded
			// up. A fraction of 0.05 on 300 HP gives 15, or 1.5 rounded to 2 for a boss.
			float damage = slipPercentDamage * health.MaxHP;
            ZombieLogic obj_zl = obj.GetComponent<ZombieLogic>();
            if (obj_zl.isBoss) damage *= bossSlipMultiplier;
            CalculatedDamageData damageData = new CalculatedDamageData(Mathf.CeilToInt(damage), Relation.none, false, null);
			ExecuteEvents.Execute<IOnAppyDamage>(obj, null, (x, y) => x.OnApplyDamage(damageData, true));
		}
	}

	IEnumerator GetShocked(float seconds, GameObject zombie, IFaintable faintable)
	{
		if (faintable == null || faintable.InFaint)
			yield break;

		yield return new WaitForSeconds(seconds);
		float dur = shockDuration * UnityEngine.Random.Range(0.8f, 1.2f);

		BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
        if (effect != null)
        {
            effect.param = new BattleEffect.BasicParam(dur, 1, false);
            ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(effect, false));
        }
		if (reduceDefenseMultiplier > 0)
		{
			BattleEffect reduceDefenseEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.reduceDefensePercent, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
			if (reduceDefenseEffect != null)
			{
				reduceDefenseEffect.param = new BattleEffect.BasicParam(dur, reduceDefenseMultiplier, false);
				ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(reduceDefenseEffect, false));
			}
		}
	}

	IEnumerator addElement(float duration, ElementType elem)
	{
		// Both handled elements set their own interval, and any other element ends the coroutine
		// before any state changes.
		float interval = 5f;
		switch (elem)
		{
			case ElementType.Water:
				waterFx.Stop();
				iceFogFx.Play();
				interval = checkIceInterval;

				AudioManager.Stop(m_Audio);
				AudioManager.PlayAudio(m_Audio, sfx_frozen, false);

				surfaceRenderer.materials = new Material[] { defaultMat, frozenMat };
				break;
			case ElementType.Electricity:
				AudioManager.Stop(m_Audio);

				elecFx.Play();
				interval = checkElecInterval;

				// The electric sound loops for the length of the charge, while the frozen sound
				// plays once.
				AudioManager.PlayAudio(m_Audio, sfx_shocked, true);
				break;
			default:
				yield break;
		}
		// Set only after the element is known to be handled, so an unknown element leaves the
		// puddle uncharged.
		additiveElem = elem;

		if (checkOverlappedColliderCoroutine != null)
			StopCoroutine(checkOverlappedColliderCoroutine);

		checkOverlappedColliderCoroutine = StartCoroutine(CheckOverlappedCollider(interval));

		yield return new WaitForSeconds(duration);

		AudioManager.Stop(m_Audio);

		switch (elem)
		{
			case ElementType.Water:
				waterFx.Play();
				iceFogFx.Stop();
				iceFogFx.Clear();

				surfaceRenderer.materials = new Material[] { defaultMat };
				break;
			case ElementType.Electricity:
				elecFx.Stop();
				break;
		}
		// Clearing the element lets CheckOverlappedCollider exit at its next wake-up and lets a
		// ball charge the puddle again.
		additiveElem = ElementType.None;
	}
}
