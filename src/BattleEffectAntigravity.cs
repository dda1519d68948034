/*
 * Lifts a target off the ground for a stack-limited time and then drops it, driving the target's
 * Rigidbody, faint state, mass attribute and a pooled bubble particle. Start caches the Rigidbody
 * and ZombieLogic and calls beginEffect, which relies on applyPhysics to spawn the particle and
 * switch gravity off; AddStack re-enters beginEffect for each new stack. Update keeps the particle
 * on the target and counts customTimer down; when it goes below zero, endEffect restores gravity
 * and routes the landing to OnFallOnGround, either through BlowIntoAir or directly. Static events
 * let listeners react to the lift, drop and landing of any instance.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;

public class BattleEffectAntigravity : BattleEffect
{
    #region Alchemy Talents
    /// <summary>
    /// Shared by every instance: the launch branch in beginEffect, which frees rotation and applies
    /// the upward force and torque, runs only when this is true at the stack cap.
    /// </summary>
    public static bool canLift = false;
    public static bool talentElementalChaos = false;
    #endregion

	#region Variables
	/// <summary>
	/// Paths are resolved once per type; the prefabs themselves are loaded lazily by the
	/// constructor and released by ClearReference.
	/// </summary>
	static string particle_antigravity_path = GlobalGameAssetManager.GetResourcePath ("Particle_AntigravityBubbleStart", PrefabsGenre.Particles);
	static string particle_zombieLand_path = GlobalGameAssetManager.GetResourcePath ("ParticleGenericPropExplode", PrefabsGenre.Particles);
	static GameObject particle_antigravity_prefab;
	static GameObject particle_zombieLand_prefab;

    /// <summary>
    /// beginEffect sets timer to this value, so timer expiry and the resulting Die lie far beyond
    /// customTimer, which holds the actual lift duration.
    /// </summary>
    private float lifetime = 999999f;
    /// <summary>
    /// Never assigned here, so it keeps the float default of 0; beginEffect copies it into a
    /// non-positive initDegree, which selects the initDegree == 0 branches (drag 5 and the stronger
    /// lift force).
    /// </summary>
    private float defaultDegree;
    private float defaultDuration = 10f;
	private int defaultMaxStacks = 2;
	/// <summary>
	/// Height per stack in world units: beginEffect places the target at y = stackLevel * 0.2, e.g.
	/// 0.2 at stack 1.
	/// </summary>
	private float defaultYPositionMultiplierPerStack = 0.2f;

    private float pickedUpZombieOnFallDownFaintTime = 4f;
    private int pickedUpZombieDamagePerStack = 2;
    private float pickedUpZombieHealthPercentageDamage = 0.2f;

    private float nearbyZombieHitRecoveryFaintTime = 1.5f;
    private int nearbyZombieDamageAmount = 2;

	private GameObject antigravityParticleInstance;

	private float normalGravityMultiplier;
	/// <summary>
	/// Remaining lift time; Update counts it down only while timer is positive, and a negative
	/// value triggers endEffect.
	/// </summary>
	private float customTimer;

	/// <summary>
	/// Passed to OnZombieLand listeners as the cascade flag; Die resets it to false after endEffect
	/// has run.
	/// </summary>
	public bool canCascadeEffectOnDrop;
    /// <summary>
    /// Cleared by endEffect so that later Update calls return before touching the timers or the
    /// particle; beginEffect sets it again.
    /// </summary>
    public bool antigravActive = true;

    private Rigidbody targetRigidbody;
    private ZombieLogic targetZombieLogic;

	/// <summary>
	/// Shared modifier instances, so the same object can be removed later: Set900 replaces mass
	/// with 900 while floating, Infinite adds 9999999 for the drop, and OnFallOnGround removes
	/// both.
	/// </summary>
	private static AttributeModifier attrMass_Set900 = new AttributeModifier(900f, AttributeModifierAlgorithmType.Equal);
	private static AttributeModifier attrMass_Infinite = new AttributeModifier(9999999f, AttributeModifierAlgorithmType.Addition);
	#endregion

    #region Events
    /// <summary>
    /// Static events, so a subscriber receives lifts, drops and landings from every antigravity
    /// instance.
    /// </summary>
    public static event BattleEffectAntiGravity_OnLiftZombie OnLiftZombie;
    public static event BattleEffectAntiGravity_OnDropZombie OnDropZombie;
    public static event BattleEffectAntiGravity_OnZombieLand OnZombieLand;
    #endregion

    #region Event Delegates
    public delegate void BattleEffectAntiGravity_OnLiftZombie(GameObject target);
    public delegate void BattleEffectAntiGravity_OnDropZombie(GameObject target);
	public delegate void BattleEffectAntiGravity_OnZombieLand(GameObject target, bool cascade);
    #endregion

    /// <summary>
    /// Caps stacks at 2 and loads each particle prefab only when its static slot is empty, so later
    /// instances reuse the loaded assets.
    /// </summary>
    public BattleEffectAntigravity (Character _sender)
	{

		attribute.name = BattleEffectName.antigravity;
		attribute.element = ElementType.None;
		sender = _sender;

		genes = BattleEffectGenre.physics;
		isStackable = true;
		maxStackLevel = defaultMaxStacks;

		if (particle_antigravity_prefab == null) 
		{
			particle_antigravity_prefab = Resources.Load<GameObject> (particle_antigravity_path);
		}

		if (particle_zombieLand_prefab == null) 
		{
			particle_zombieLand_prefab = Resources.Load<GameObject> (particle_zombieLand_path);
		}
	}

	/// <summary>
	/// Drops the static prefab references; the next constructor reloads them from Resources.
	/// </summary>
	public override void ClearReference ()
	{
        particle_antigravity_prefab = null;
        particle_zombieLand_prefab = null;
    }

	public override void Start(GameObject _target)
    {
        base.Start(_target);

        // Cached before beginEffect because applyPhysics, endEffect and OnFallOnGround read these
        // fields, and each of them skips the physics steps when they are null.
        targetRigidbody = _target.GetComponent<Rigidbody>();
        targetZombieLogic = _target.GetComponent<ZombieLogic>();
        beginEffect(_target);
    }

	public override void Update()
    {
        if (!antigravActive)
        {
            return;
        }

        base.Update();

		if (antigravityParticleInstance != null) 
		{
            if (target != null)
            {
                // Keeps the bubble halfway up the target along its up axis; a target scaled 2 on Y
                // gets the particle 1 unit above its pivot.
                antigravityParticleInstance.transform.position = target.transform.position + target.transform.up * target.transform.localScale.y / 2;
            }
            else
            {
                // With the target gone, the particle goes back to the pool instead of being left
                // in the scene.
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(antigravityParticleInstance);
                antigravityParticleInstance = null;
            }
        }

        // Run Counter
        if (timer > 0)
		{
			// customTimer only counts while timer is positive; because timer starts huge, both
			// tick together during the lift.
			this.timer -= Time.deltaTime;
			this.customTimer -= Time.deltaTime;
		}
		else if (timer < 0)
		{
			this.timer = 0;
			this.Die();
		}

		// Once customTimer drops below zero the lift ends; endEffect clears antigravActive, so
		// this branch does not fire again until beginEffect runs.
		if (customTimer < 0)
		{
			this.endEffect ();
		}
	}

	/// <summary>
	/// Runs on Start and on every stack gained. Each call resets both timers and fires
	/// OnLiftZombie, then either hovers the target (below the stack cap) or, when canLift is set,
	/// launches it (at the cap).
	/// </summary>
	public void beginEffect(GameObject _target)
    {
        antigravActive = true;

        // Props and a missing target end the effect immediately instead of being lifted.
        if (this.target == null || _target.CompareTag(GlobalSettings.tag_prop))
        {
            this.Die();
            return;
        }

        // An unset duration falls back to 10 seconds and an unset degree to defaultDegree, so a
        // zero param still gives a working lift.
        if (this.param.duration <= 0)
        {
            this.param.duration = defaultDuration;
        }

        if (this.param.initDegree <= 0)
        {
            this.param.initDegree = defaultDegree;
        }

        this.timer = lifetime;
        this.customTimer = this.Duration;

        if (OnLiftZombie != null)
        {
            OnLiftZombie(target);
        }

        if (this.stackLevel < this.MaxStackLevel && this.target != null)
        {
             applyPhysics(target);
             // Sets an absolute height, not an offset: stack 0 puts the target at y = 0 and stack
             // 1 at y = 0.2. Freezing all rotation and X/Z position keeps it hovering in place.
             target.transform.position = new Vector3(this.target.transform.position.x, stackLevel * defaultYPositionMultiplierPerStack, this.target.transform.position.z);

             if (targetRigidbody != null)
             {
                 targetRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
             }
        }

        // Reached when AddStack hits the cap of 2 and canLift is true; X/Z stay frozen but
        // rotation is freed, so the torque spins the target.
        if (this.stackLevel >= this.MaxStackLevel && canLift)
        {
            applyPhysics(this.target);

            if (targetRigidbody != null)
            {
                targetRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
                if (param.initDegree == 0)
                {
                    // The int overload of Random.Range excludes its upper bound, so each torque
                    // axis is -1 or 0 before scaling. initDegree 0 gives the stronger upward push
                    // of 1,250,000; any other value pushes 500,000 with a larger torque.
                    targetRigidbody.AddTorque(new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1)) * 9000f);
                    targetRigidbody.AddForce(Vector3.up * 1250f * 1000);
                }
                else
                {
                    targetRigidbody.AddForce(Vector3.up * 500f * 1000);
                    targetRigidbody.AddTorque(new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1)) * 200f * 1000);
                }
            }

            // Plays the launch sound from the particle instance that applyPhysics has just
            // spawned.
            SimpleAudioSourceLogic _simpleAudioSource = antigravityParticleInstance.GetComponent<SimpleAudioSourceLogic>();
            if (_simpleAudioSource != null)
            {
                _simpleAudioSource.PlayAudioClips();
            }
        }
    }

	/// <summary>
	/// Replaces the bubble particle, faints obj for customTimer + 1 seconds (one second longer than
	/// the remaining lift) and plays its explosion animation. It then makes the Rigidbody
	/// weightless: mass set to 900, no gravity or angular drag, and drag 5 when initDegree is 0 or
	/// 0 otherwise. The particle is placed at target, not obj.
	/// </summary>
	public void applyPhysics(GameObject obj)
	{
		if (antigravityParticleInstance!=null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool (antigravityParticleInstance);
		}
        if (target != null)
        {
            antigravityParticleInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_antigravity_prefab, target.transform.position);
            antigravityParticleInstance.transform.localScale = Vector3.one;

            ExecuteEvents.Execute<IFaintable>(obj, null, (x, y) => x.EnterFaint(customTimer + 1));

            obj.GetComponent<ZombieAnimLogic>().OnAnimExplosion();

            if (targetRigidbody != null)
            {
                if (targetZombieLogic != null)
                {
                    targetZombieLogic.AddMassModifier(attrMass_Set900);
                }

                targetRigidbody.angularDrag = 0f;
                targetRigidbody.useGravity = false;

                if (param.initDegree == 0)
                {
                    targetRigidbody.drag = 5f;
                }
                else
                {
                    targetRigidbody.drag = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Ends the hover. Targets that accept physical effects are blown into the air with
    /// OnFallOnGround as the landing callback and get the huge additive mass in place of 900,
    /// gravity back and a downward velocity of 10. Other targets land at once through a direct
    /// OnFallOnGround call. The particle's clips play before it returns to the pool.
    /// </summary>
    public void endEffect()
    {
        antigravActive = false;

        if (target != null)
        {
            IFaintable _faintableObject = target.GetComponent<IFaintable>();
            // If zombie can be taken off after antigrav, do not activate here.
            if (_faintableObject.CanAffectPhysicalEffect)
            {
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.BlowIntoAir(1.5f, true, OnFallOnGround));

                if (targetRigidbody != null)
                {
                    if (targetZombieLogic != null)
                    {
                        targetZombieLogic.RemoveMassModifier(attrMass_Set900);
                        targetZombieLogic.AddMassModifier(attrMass_Infinite);
                    }
                    targetRigidbody.useGravity = true;
                    targetRigidbody.velocity = Vector3.down * 10;
                    targetRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
                }
            }
            else
            {
                OnFallOnGround(target, target.GetComponent<CharacterPhysics>());
            }

            if (OnDropZombie != null)
            {
                OnDropZombie(target);
            }
        }

		if (antigravityParticleInstance!=null) 
		{
			AudioManager.PlayAudio (Singleton<AudioManager>.Instance.audioSource_FX, antigravityParticleInstance.GetComponent<SimpleAudioSourceLogic> ().clips, false);
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool (antigravityParticleInstance);
			antigravityParticleInstance = null;
		}
    }

    public override void Die ()
	{		
		// Because endEffect runs first, a direct OnFallOnGround call still sees the current
		// canCascadeEffectOnDrop before it is reset below.
		endEffect();
		
		if (antigravityParticleInstance != null) 
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool (antigravityParticleInstance);
		}
		
		this.canCascadeEffectOnDrop = false;
        base.Die();
    }

    /// <summary>
    /// Landing handler: stands the target upright while keeping its yaw, freezes vertical position
    /// and tilt, removes both mass modifiers and applies heavy drag so the target stops sliding.
    /// </summary>
    private void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
    {
        // KnockOut Sample: Also can revert default
        go.transform.localEulerAngles = new Vector3(0f, go.transform.localEulerAngles.y, 0f);

        // Physics
        if (targetRigidbody != null)
        {
            targetRigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

            if (targetZombieLogic != null)
            {
                targetZombieLogic.RemoveMassModifier(attrMass_Set900);
                targetZombieLogic.RemoveMassModifier(attrMass_Infinite);
            }

            targetRigidbody.drag = 10f;
            targetRigidbody.angularDrag = 10f;
        }

        // Only a drop from the stack cap spawns the landing particle and raises OnZombieLand with
        // the cascade flag.
        if (stackLevel >= MaxStackLevel)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_zombieLand_prefab, go.transform.position);
            // Effect
            if (OnZombieLand != null)
            {
                OnZombieLand(go, canCascadeEffectOnDrop);
            }
        }

        // Stacks restart from zero after every landing.
        stackLevel = 0;

        CharacterPhysics _characterPhysics = go.GetComponent<CharacterPhysics>();
        if (_characterPhysics != null)
        {
            // The fall callback is cleared so a later fall does not re-enter this handler; a
            // target that died while in the air disappears only now, after landing.
            _characterPhysics.delegateOnFallOnGround = null;

            IHealth _health = go.GetComponent<IHealth>();
            if (_health.IsDead)
            {
                ExecuteEvents.Execute<IDeath>(go, null, (x, y) => x.OnDisappear());
            }
        }
    }

    /// <summary>
    /// The level argument is ignored: each call adds one stack and reruns beginEffect. From stack
    /// 0, the first call hovers the target at 0.2 and the second reaches the cap of 2 and, with
    /// canLift set, launches it. At the cap, a call only refreshes customTimer.
    /// </summary>
    public override void AddStack(int level = 1)
    {
        if (!isStackable)
        {
            return;
        }

        if (stackLevel < maxStackLevel)
        {
            this.stackLevel++;
            beginEffect(target);
        }
        else
        {
            this.customTimer = this.Duration;
		}
    }
}
