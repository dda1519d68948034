/*
 * Makes a prop that, when struck by a ball after a cooldown or when destroyed, repeatedly damages
 * and affects everything inside a sphere around it. OnBallHit checks minTriggerInterval and calls
 * OnTriggered, which stamps lastTriggerTime and starts beginDamage. When FXActivatesOnDeathOnly is
 * set, the death path does the same through IDeath.OnDeath. Both schedule tick with
 * InvokeRepeating. Each tick scans the sphere, pushes and knocks down enemies, adds battle
 * effects, notifies ground surfaces and sends damage from CalculateDamage, then counts down
 * counter until the repeat is cancelled. Start sets up research bonuses and effect pools that the
 * ticks later read.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagingPropLogic : MonoBehaviour, IBallHit, IElemental , IDeath  {
	
	// Visual Effect
	public ParticleSystem fx_ready;
	/// <summary>
	/// fx_effect is cleared and played on a ball trigger, or activated and unparented on death so
	/// it can outlive the prop.
	/// </summary>
	public ParticleSystem fx_effect;

	// Collider Scanning Options
	public LayerMask damagableLayer;
	/// <summary>
	/// Radius of the sphere scanned in tick, of the explosion force falloff, and of the editor
	/// gizmo.
	/// </summary>
	public float radius;

	// Other
	[Header("Other")]
	public researchType myResearchType = researchType.none;
	public bool debugShowGizmos = true;

	[Header("Effects")]
	public BattleEffectName additionalEffect;
	public ElementType elementType;
	public BattleEffect.BasicParam effectParam;
	/// <summary>
	/// Filled only by the shock-crate research in Start; tick passes it to HandleEffectable right
	/// after the main effect.
	/// </summary>
	private BattleEffectName secondaryEffect;
	private BattleEffect.BasicParam secondaryParam;

	// Trigger Rate
	public float triggerRate  = 0.3f;
	/// <summary>
	/// Seconds that must pass since lastTriggerTime before a ball hit retriggers the prop or
	/// fx_ready replays.
	/// </summary>
	public float minTriggerInterval = 2.0f;
	/// <summary>
	/// lastTriggerTime holds Time.time of the last trigger, and Update does nothing while it is
	/// zero or less. With the default of 1 and an interval of 2, fx_ready first plays once
	/// Time.time passes 3.
	/// </summary>
	[HideInInspector]
	public float lastTriggerTime = 1.0f;

	// Damage
	[Header("Damage")]
	public float baseDamage = 60f;
	/// <summary>
	/// Both scaling factors multiply the current hero's damage and element damage in
	/// CalculateDamage; SetDamage zeroes them.
	/// </summary>
	public float elementScaling = 0.3f;
	public float physicalScaling = 0.075f;
	/// <summary>
	/// ticksPerSecond and duration fix the tick count: with 1 and 5, counter starts at 5 and tick
	/// runs five times, once per second.
	/// </summary>
	public float ticksPerSecond = 1;
	public float duration = 5;
	/// <summary>
	/// counter holds the remaining ticks; tick decrements it and cancels the repeat at zero or
	/// below.
	/// </summary>
	[HideInInspector]
	public float counter;
	/// <summary>
	/// Reused buffer for OverlapSphereNonAlloc, sized to 50 in Start, so one tick handles at most
	/// 50 colliders.
	/// </summary>
	private Collider[] colliderInRange;

	// Other Physic Special Effect
	[Header("Special Effects")]
	public bool appliesForce = false;
	/// <summary>
	/// Read only when appliesForce is also true; it swaps the straight push for an explosion force
	/// plus a blow-into-air.
	/// </summary>
	public bool appliesExplosionForce = false;
	public float forceStrength = 5000;
    public float upwardsExplosionForceMultiplier = 2;

    /**
      Cause Damage Effect On Death 
    */
    public bool FXActivatesOnDeathOnly = false;

    public LayerMask normalZombieLayer;
    public LayerMask flyingZombieLayer;

    /// <summary>
    /// Makes every enemy-layer collider in range fall down for knockdownDuration on each tick.
    /// </summary>
    public bool knocksZombieDown = false;

	public float knockdownDuration;

	[Header("Screen Shake")]
	public bool appliesShake = false;
	public float shakeDuration = 0; // time to end effect

	/// <summary>
	/// The prop itself, set in Start and passed as the damage source.
	/// </summary>
	private GameObject source;

	/// <summary>
	/// Research bonuses set in Start. The damage bonus is a fraction, so a research value of 25
	/// becomes 0.25 and scales damage by 1.25. bonusDuration is added to every effect's duration.
	/// </summary>
	private float bonusDamageMultiplier = 0;
	private float bonusDuration = 0;

	/// <summary>
	/// Passed to each IGroundSurface handler hit by the scan.
	/// </summary>
	public CleanOozeLevel cleanOozeLevel = CleanOozeLevel.normal;

	/// <summary>
	/// Runs once before any trigger. It allocates the scan buffer, primes fx_ready, warms the pool
	/// for this element's status effect, reads research upgrades and replaces a non-positive
	/// baseDamage with 320.
	/// </summary>
	void Start () {
		source = gameObject;

		colliderInRange = new Collider[50];

		UpdateFire();

		// Pools are extended only in the battle scene, with fifteen entries of burn, frozen or
		// shock to match this prop's element.
		if (GlobalGameController.currentScene.Equals("BattleScene")){
			if (elementType == ElementType.Fire)
			{
				Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 15);
			}

			if (elementType == ElementType.Water)
			{
				Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.frozen, 15);
			}

			if (elementType == ElementType.Electricity)
			{
				Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.shock, 15);
			}
		}

		if (myResearchType == researchType.prop_crate_ice)
		{
			bonusDamageMultiplier = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_crate_ice, upgradeType.crate_ice_damage)/100f;
			bonusDuration = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_crate_ice, upgradeType.crate_ice_duration);
		}

		if (myResearchType == researchType.prop_crate_shock)
		{
			bonusDamageMultiplier = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_crate_shock, upgradeType.crate_shock_damage)/100f;
			float reduceDefenseVal= Singleton<ResearchPool>.Instance.getFloat(researchType.prop_crate_shock, upgradeType.crate_shock_defensereduction)/100f;
			// A positive defense reduction becomes a secondary effect that reuses the main
			// effect's duration; for example, a research value of 20 gives a 0.2
			// reduceDefensePercent.
			if(reduceDefenseVal>0){
				secondaryEffect = BattleEffectName.reduceDefensePercent;
				secondaryParam = new BattleEffect.BasicParam(effectParam.duration, reduceDefenseVal, false); 
			}
		}

		// The fallback applies after research, so the bonus multiplier still scales it.
		if (baseDamage <= 0)
		{
			baseDamage = 320f;
		}
	}

	/// <summary>
	/// Pins damage to value, before the research bonus, by removing hero scaling.
	/// </summary>
	public void SetDamage(float value){
		baseDamage=value;
		physicalScaling=0;
		elementScaling=0;
	}

	/// <summary>
	/// Adds hero-scaled parts when a current hero exists, then applies the research bonus. For
	/// example, base 60 with hero damage 200 and element damage 100 at the default scalings gives
	/// 60+15+30=105, and a 0.25 bonus makes it 131.25.
	/// </summary>
	float CalculateDamage()
	{
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero != null)
		{
			// damage formula
			return (baseDamage + (physicalScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_Damage.CurrentValue) + (elementScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue)) * (1+bonusDamageMultiplier);
		}
		else
		{
			return baseDamage*(1+bonusDamageMultiplier);
		}
	}

	// Update is called once per frame
	void Update () {
		if (lastTriggerTime <= 0) {
			return;
		}

		UpdateFire ();
	}

	void UpdateFire()
	{
		// Replays the ready effect only after the cooldown and only if it is not already playing,
		// so calling this every frame does not restart it.
		if (Time.time - lastTriggerTime > minTriggerInterval && fx_ready != null && !fx_ready.isPlaying) {
			fx_ready.Play ();
		}
	}
		
	/// <summary>
	/// Starts the damage run only for death-only props. The effect is unparented so it keeps
	/// playing when the prop is removed, and the save's progress for myResearchType goes up by one.
	/// </summary>
	void IDeath.OnDeath( int deadWay = 0, bool random = true )
	{
		
		if ( FXActivatesOnDeathOnly == false )
			return;

        if (fx_effect != null)
        {
            fx_effect.gameObject.SetActive(true);
            fx_effect.gameObject.transform.SetParent(null);
        }

		counter = duration * ticksPerSecond; 
		if( ticksPerSecond <= 0 )
			ticksPerSecond = 1;

		if (myResearchType != researchType.none){
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata=>rdata.rType==myResearchType).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(myResearchType));
		}

		// The first tick fires immediately, then again every 1/ticksPerSecond seconds.
		InvokeRepeating( "tick", 0, 1f / ticksPerSecond);	

		if(appliesShake)
			PinballUtility.Instance.CameraShake(shakeDuration,0.5f,30,0,false);
		
    }
		
	void IDeath.OnDisappear(){
		
	}

	/// <summary>
	/// Ball-triggered start of the damage run; it does nothing for death-only props, so those never
	/// fire on hit. Clearing fx_effect before Play restarts it from an empty state.
	/// </summary>
	public void beginDamage()
	{
        if (FXActivatesOnDeathOnly == false)
        {
            // kick in effects
            if (fx_effect != null)
            {

                fx_effect.Clear();
                fx_effect.Play();
            }
            if (fx_ready != null)
                fx_ready.Stop();

            counter = duration * ticksPerSecond;
            if (ticksPerSecond <= 0)
                ticksPerSecond = 1;
            if (appliesShake)
                PinballUtility.Instance.CameraShake(shakeDuration, 0.5f, 30, 0, false);

            InvokeRepeating("tick", 0, 1f / ticksPerSecond);
        }
	}

    // Performs the actual detection and damage calculations
    void tick()
    {
		// Returns only colliders on damagableLayer, capped at the 50-entry buffer; entries past
		// colliderCount are left over from earlier scans and are ignored.
		int colliderCount = Physics.OverlapSphereNonAlloc (transform.position, radius, colliderInRange, damagableLayer);

		for (int i = 0; i < colliderCount; i++) {
			Collider col = colliderInRange [i];
			
			// Force and knockdown apply only to colliders on the enemy layer.
			if (col.gameObject.HasLayer(GlobalSettings.enemyLayer))
			{
				if (appliesForce )
				{
					Vector3 direction = (col.transform.position - transform.position);
					direction.Normalize();
					

					Rigidbody rb = col.GetComponent<Rigidbody>();
					if (rb != null)
					{
						// Colliders carrying ZombiePropLogic get the straight push instead of the
						// explosion.
						if (appliesExplosionForce && col.GetComponent<ZombiePropLogic>() == null)
						{
							// when knocked back
							// check if it will blow zombie to the air and make them faint
							if(col.GetComponent<IHealth>().CurrentHP <= CalculateDamage())
							{
								// When this tick's damage is at least the target's HP, BlowIntoAir
								// gets no landing callback; otherwise OnFallOnGround is passed.
								// Both branches then apply the same impulse.
								ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x, y) => {
									x.BlowIntoAir(knockdownDuration, true, null);
								});
								rb.AddExplosionForce(forceStrength, transform.position, radius, upwardsExplosionForceMultiplier, ForceMode.Impulse); //Explosion acceleration causes problem when checking the air state of physics
							}
							else
							{
								ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x, y) => {
									x.BlowIntoAir(knockdownDuration, true, (OnFallOnGround));
								});
								rb.AddExplosionForce(forceStrength, transform.position, radius, upwardsExplosionForceMultiplier, ForceMode.Impulse); //Explosion acceleration causes problem when checking the air state of physics
							}
						}
						else
						{
							// Impulse of forceStrength along the unit vector from the prop to the
							// target.
							rb.AddForce( direction * forceStrength, ForceMode.Impulse );
						}
					}
				}
				if (knocksZombieDown)
				{
					ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x, y) => {
						x.FallDown(knockdownDuration, true, true, FallDownAnimWay.random);
					});
				}

			}

			// Only objects in the Damagable Layer will recieve effects
			if (col.gameObject.HasLayer(damagableLayer)){
				// Handle Effectable
				HandleEffectable(col.gameObject,additionalEffect,effectParam);
				// The secondary effect is attempted on every tick as well; HandleEffectable skips
				// it when it is none.
				HandleEffectable(col.gameObject,secondaryEffect,secondaryParam);
			}
				
			// Ground surfaces hear about the blast whether or not they are enemies.
			if (ExecuteEvents.CanHandleEvent<IGroundSurface>(col.gameObject))
			{
				ExecuteEvents.Execute<IGroundSurface> (col.gameObject, null, (x, y) => {
					x.OnAffectedByExplosion(gameObject, cleanOozeLevel);
				});
			}

			// Handle Damage
			// First, for zombies
			if (col.gameObject.CompareTag( GlobalSettings.tag_zombie )) {
				// Zombies take damage through PropCalculate with the element and, when available,
				// the defender's Character. Props take the raw CalculateDamage value with no
				// relation. Damage is recomputed for each target.
				Character defender = null;
				var accessor = col.GetComponent<IAttributeContainerReference<Character>>();
				if (accessor != null)
				{
					defender = accessor.GetClassInstance();
				}
				ExecuteEvents.Execute<IOnAppyDamage>( col.gameObject, null, (x,y) => {
					x.OnApplyDamage (DamageCalculator.PropCalculate (elementType, CalculateDamage (), defender, source), true);
				});
			}

			if (col.gameObject.CompareTag( GlobalSettings.tag_prop)) {
				ExecuteEvents.Execute<IOnAppyDamage>( col.gameObject, null, (x,y) => {
					x.OnApplyDamage (new CalculatedDamageData ( CalculateDamage (), Relation.none, false, source), true);
				});
			}
		}

		// Counts once per tick, not per target.
		counter--;
        if (counter <= 0)
            CancelInvoke("tick");
    }

	/// <summary>
	/// Adds a fresh pooled effect to an IEffectable object, copying the param with bonusDuration
	/// added; for example, a duration of 3 plus a bonus of 2 gives 5. Nothing is added for none or
	/// when the pool returns null.
	/// </summary>
	public void HandleEffectable(GameObject obj, BattleEffectName battleEffectName, BattleEffect.BasicParam basicParam)
	{
		
		
		if (ExecuteEvents.CanHandleEvent<IEffectable>(obj))
		{
			
			if (battleEffectName != BattleEffectName.none)
			{
				BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get( battleEffectName );
				if (effect != null)
				{
					effect.param = new BattleEffect.BasicParam(basicParam.duration + bonusDuration, basicParam.initDegree, basicParam.isInfected);
					ExecuteEvents.Execute<IEffectable> (obj, null, (x,y) => {
						x.Add( effect ); 
					});
				}
			}
		}
	}

    /// <summary>
    /// Stamping lastTriggerTime first restarts the cooldown that OnBallHit and UpdateFire check.
    /// </summary>
    public void OnTriggered()
    {
        lastTriggerTime = Time.time;
        beginDamage();
    }

    /// <summary>
    /// Returns the index of the highest set bit. Mask 256 shifts nine times and gives 8, and a zero
    /// mask returns -1.
    /// </summary>
    int layerFromLayerMask(LayerMask theMask)
    {
        int bitmask = theMask.value;
        int result = 0;
        while (bitmask > 0)
        {
            bitmask = bitmask >> 1;
            result++;
        }
        return result - 1;
    }

	private void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
	{
	}

	/// <summary>
	/// An elapsed time exactly equal to the interval already retriggers here, while UpdateFire
	/// needs strictly more.
	/// </summary>
	public void OnBallHit(Collider ball, Vector3 position){
		
		if (Time.time - lastTriggerTime >= minTriggerInterval)
		{
			OnTriggered ();
		}
	}
		
	public ElementType GetElement(){
		return elementType;
	}
	public void SetElement(ElementType element){
		elementType = element;
	}

    /// <summary>
    /// Draws the scan radius in the editor only while not playing.
    /// </summary>
    void OnDrawGizmos()
    {
        if (debugShowGizmos == false || Application.isPlaying == true)
            return;

        Gizmos.color = new Color( 1, 0, 0, 0.25f );
        Gizmos.DrawSphere( transform.position, radius );
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere( transform.position, radius );
	}
}
