/*
 * Runs a stackable fire damage-over-time effect on one target. Start works out a fixed per-tick
 * damage from the sender's stats, then lights the fire at once or after a short infection delay.
 * Update burns the fire down, rescales its particles and tint every few seconds, and applies the
 * stored damage each interval; Die returns the pooled visuals and resets the tuning fields.
 * StartBurn is where the fire is lit, spawning particles and, while passFireEnergy remains, a
 * halo. AddStack refills the fire to full and scales the per-tick damage up from the base that
 * Start stored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectBurn : BattleEffect 
{
	public const string kw_crit = "effect_burn_crit";

	public const int baseMaxStackLevel = 10;

	/// <summary>
	/// Fire strength from 0 to 1: it starts at the StartBurn degree, AddStack sets it back to 1,
	/// Update drains it each frame, and the effect dies once it drops below zero.
	/// </summary>
	private float fireDegree = 1f;
	/// <summary>
	/// Drain per second, recomputed in StartBurn so that a fresh fire lasts about the effect's
	/// duration.
	/// </summary>
	private float fireSizeDecreaseSpeed = 0.2f;
	/// <summary>
	/// Last particle size applied; Update also uses it to scale the tint, and both Update and
	/// StartBurn floor it at fireFXDegreeMin.
	/// </summary>
	private float fireFXDegree = 0.5f;
	private float fireFXRefreshTimer = 0;
	private const float fireFXDegreeMin = 0.5f;
	private const float fireFXRefreshTime = 3f;
	private GameObject fx_burn_instance;
	private ScaleParticles fx_burn_particleScale;
	private GameObject halo_instance;

	private const float extraDamageMulPerTier = 0.5f;

	// Resources加载
	private static GameObject fx_burn_prefab;
	private static string particle_fireParticle_path = GlobalGameAssetManager.GetResourcePath("ParticleZombieOnFire", PrefabsGenre.Particles);
	private static GameObject halo_prefab;
	private static string particle_fireHalo_path = GlobalGameAssetManager.GetResourcePath("FireHalo", PrefabsGenre.Prop);
	public GameObject override_fx_burn_prefab = null;
	/// <summary>
	/// The override wins when it is set; Die clears it, so it applies to one burn only.
	/// </summary>
	private GameObject current_fx_burn_prefab { get { return override_fx_burn_prefab ?? fx_burn_prefab; } }

	/// <summary>
	/// Delay before an infected burn lights, and the base seconds between damage ticks; StartBurn
	/// also uses the first as the upward spawn offset of the particles.
	/// </summary>
	private const float fireInfectedTime = 0.2f, fireDamageIntervalTime = 1f;

	// stackable
	// stacking fire == longer duration == bigger particles + bigger extra damage + faster spreading over time

	// 未被点燃时，accumulate “传火能量”
	// currently not included with save file nor level file
	public int passFireEnergy = 0;
	// currently not included with level file
	public const float passedFireMultiplier = 0.75f;

	public float fireDamageIntervalMod = 0f;
	/// <summary>
	/// Set by talents that decorate the burn: a blind effect to add with it, and a duration change.
	/// </summary>
	public bool appendBlindEffect;
	public BattleEffect.BasicParam blindParam;
	public float durationMod;
	/// <summary>
	/// Seconds between ticks; for example, a mod of -0.25 gives a tick every 0.75 s.
	/// </summary>
	public float FireDamageInterval {
		get {
			return fireDamageIntervalTime + fireDamageIntervalMod;
		}
	}

	private const float fireDamageMultiplier = 0.5f;
	public float fireDamageMultiplierMod = 0f;
	private const float fireExtraDamageMultiplier_PerStack = 0.5f;
	/// <summary>
	/// Element multiplier used by Start: 0.5 plus the mod plus 0.5 per sender tier, so a tier 2
	/// sender with no mod gives 1.5; with no sender only the base and the mod count.
	/// </summary>
	public float FireDamageMultiplier {
		get {
			float multiplier = fireDamageMultiplier + fireDamageMultiplierMod;
			if (sender != null) {
				multiplier += fireExtraDamageMultiplier_PerStack * sender.Tier;
			}
			return multiplier;
		}
	}

	private bool isOnFire = false;
	private float fireInfectedTimer = 0f, fireDamageIntervalTimer = 0f;

	private Color TintCurColor;
	private Color TintMaxColor = new Color(1f, 100f / 255f, 0f);
	private Color initFireFxColor;
	private Character targetCharacter;

    private DamageCalculator.Param dotDamageParam;
	private CalculatedDamageData dotDamage;
	/// <summary>
	/// Floor for the per-tick damage: Start never stores less than this, and Die restores
	/// baseDotDamage to it.
	/// </summary>
	private int defaultDotDamage = 3;
	/// <summary>
	/// Per-tick damage at one stack, kept so that AddStack scales from it instead of compounding.
	/// </summary>
	private int baseDotDamage = 3;

	private EffectableObjectColorMod colorMod;

	/// <summary>
	/// Static, so handlers hear every burn; onBeginBurn fires on each StartBurn call that passes
	/// its active check, and onBurnTick fires on each damage tick.
	/// </summary>
	public static event OnBurnEvent onBeginBurn;
	public static event OnBurnEvent onBurnTick;

	public BattleEffectBurn(Character _sender) {
		attribute.name = BattleEffectName.burn;
		attribute.element = ElementType.Fire;
		requireActivatedTarget = false;
		sender = _sender;

		genes = BattleEffectGenre.dot;

		// The damage calculated in Start ignores defense and applies the fire-versus-target
		// element relation.
		dotDamageParam = DamageCalculator.Param.Elemental;
		dotDamageParam.considerElementRelation = true;
		dotDamageParam.element = ElementType.Fire;
		dotDamageParam.ignoreDefense = true;

		colorMod = new EffectableObjectColorMod("be_b_color", false, Color.white, true, TintMaxColor);

		isStackable = true;
		maxStackLevel = baseMaxStackLevel;

		// The prefabs are shared by all instances; they are loaded once, and loaded again after
		// ClearReference nulls them.
		if (fx_burn_prefab == null) {
			fx_burn_prefab = Resources.Load<GameObject>(particle_fireParticle_path);
		}

		if (halo_prefab == null) {
			halo_prefab = Resources.Load<GameObject>(particle_fireHalo_path);
		}
	}

	public GameObject Target {
		get { return target; }
	}

	public float FireDegree {
		get { return fireDegree; }
	}

	public void SetDamageRange(int minDamage, int maxDamage) {
		dotDamageParam.damageRange = new Vector2(minDamage, maxDamage);
	}

	/// <summary>
	/// Clears only the shared static prefabs, which affects every burn; the next burn constructed
	/// reloads them.
	/// </summary>
	public override void ClearReference() {
		fx_burn_prefab = null;
		halo_prefab = null;
	}

	public override void Start (GameObject _target)
	{
		base.Start (_target);

		if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) {
			IAttributeContainerReference<Character> characterRef = target.GetComponent<IAttributeContainerReference<Character>>();
			if (characterRef != null) {
				targetCharacter = characterRef.GetClassInstance();
			}
		}

		// An infected burn waits fireInfectedTime in Update before lighting; otherwise the fire
		// starts right away at the given degree.
		if (!param.isInfected) {
			StartBurn(param.initDegree);
		}
		else {
			fireInfectedTimer = fireInfectedTime;
		}

		stackLevel = 1;

		// With the crit keyword on and a sender present, ticks can crit at half the chance
		// multiplier; otherwise crits are turned off.
		if (Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_crit) && sender != null)
		{
			dotDamageParam.critChanceMultiplier = 0.5f;
			dotDamageParam.critDamageMultiplier = 1f;
		}
		else
		{
			dotDamageParam.critChanceMultiplier = 0f;
			dotDamageParam.critDamageMultiplier = 0f;
		}

		// Attack contributes nothing unless the sender is a Zombie; in that case the element
		// multiplier is halved and the same value is used for attack, so 1.5 becomes 0.75 for
		// both.
		dotDamageParam.elementMultiplier = FireDamageMultiplier;
		dotDamageParam.attackMultiplier = 0;
		if (sender != null) {
			if (OverrideDamageSource == null) OverrideDamageSource = sender.MyGameObject;
			if (sender is Zombie) {
				dotDamageParam.elementMultiplier *= 0.5f;
				dotDamageParam.attackMultiplier = dotDamageParam.elementMultiplier;
			}
			// Damage is worked out once here with a multiplier of 1, and every tick reuses this
			// value until AddStack changes it.
			dotDamage = DamageCalculator.Calculate(sender
					, targetCharacter
					, 1f
					, OverrideDamageSource
					, dotDamageParam);
		} else {
			dotDamage = CalculatedDamageData.One;
		}
		// Raise the damage to at least 3 and keep elementDamage equal to the total.
		dotDamage.damage = Mathf.Max(dotDamage.damage, defaultDotDamage);
		dotDamage.elementDamage = dotDamage.damage;
        baseDotDamage = dotDamage.damage;
	}
	
	public override void Update ()
	{
		if (!isActive) return;

		base.Update();

		// Counts the infection delay down; once it goes below zero the fire lights and the effect
		// stops being infected.
		if (param.isInfected) {
			if (fireInfectedTimer > 0f) {
				fireInfectedTimer -= Time.deltaTime;
			} else if (fireInfectedTimer < 0f) {
				StartBurn(param.initDegree);
				fireInfectedTimer = 0f;
				param.isInfected = false;
			}
		}

		if (isOnFire) {
			if (fireDegree > 0f) {
				// Oil on the target keeps the fire from fading.
				if (!target_Effectable.ContainsEffect(BattleEffectName.oil)) {
					fireDegree -= fireSizeDecreaseSpeed * Time.deltaTime;
				}

				// Every fireFXRefreshTime seconds the size and tint are recomputed; fireDegree
				// 0.5, scale 1 and stack 1 of 10 give 0.5 × 2 / 11 ≈ 0.09, which is raised to the
				// 0.5 floor.
				if (fireFXRefreshTimer < 0f) {
					fireFXRefreshTimer = fireFXRefreshTime;
					if (fx_burn_instance != null && fx_burn_instance.activeInHierarchy) {
						fireFXDegree = fireDegree * target.transform.localScale.y
							* (stackLevel + 1) / (maxStackLevel + 1);
						fireFXDegree = Mathf.Max(fireFXDegree, fireFXDegreeMin);
						fx_burn_particleScale.particleSize = fireFXDegree;
						fx_burn_particleScale.UpdateScale();
					}

					// The tint follows the last computed particle size rather than fireDegree.
					TintCurColor = TintMaxColor * fireFXDegree;
                    if (target_Effectable != null) {
                        colorMod.additive = TintCurColor;
                        target_ChangeColorMod.PushColorChange(colorMod);
                    }
				} else if (fireFXRefreshTimer > 0f) {
					fireFXRefreshTimer -= Time.deltaTime;
				}

				// update particle position
				if (fx_burn_instance != null) fx_burn_instance.transform.position = target.transform.position;
				if (halo_instance != null) halo_instance.transform.position = target.transform.position;
			} else if (fireDegree < 0f) {
				fireDegree = 0f;

				Die();
			}
			
			// Ticks once the timer goes below zero and then rearms it; since StartBurn sets the
			// timer, the first tick comes one interval after lighting.
			if (fireDamageIntervalTimer < 0f) {
				ExecuteEvents.Execute<IOnAppyDamage>(target, null, delegate(IOnAppyDamage x, BaseEventData data) {
					x.OnApplyDamage(dotDamage, true);
				});

				fireDamageIntervalTimer = FireDamageInterval;

				if (onBurnTick != null) onBurnTick();
			} else if (fireDamageIntervalTimer > 0f) {
				fireDamageIntervalTimer -= Time.deltaTime;
			}
		}
	}

	public override void Die ()
	{
		if (!isActive) return;

		passFireEnergy = 0;

		// Tuning changed during this burn goes back to its defaults, so the next Start of this
		// object begins from them.
		isStackable = true;
		maxStackLevel = baseMaxStackLevel;
		fireDamageMultiplierMod = 0f;
		dotDamageParam.damageRange = Vector2.zero;
		baseDotDamage = defaultDotDamage;

		if (target_Effectable != null) {
			target_ChangeColorMod.RemoveColorChange(colorMod.name);
		}

		if (param.isInfected) {
			param.isInfected = false;
			fireInfectedTimer = 0f;
		}

		// Visuals go back to the battle pool rather than being destroyed, and the fire state is
		// zeroed.
		if (isOnFire) {
			isOnFire = false;
			if (fx_burn_instance != null) {
			    SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_burn_instance);
				fx_burn_instance = null;
			}
			if (halo_instance != null) {
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(halo_instance);
				halo_instance = null;
			}

			fireDegree = 0f;
			fireDamageIntervalTimer = 0f;
			fireFXRefreshTimer = 0f;
			if (ExecuteEvents.CanHandleEvent<CharacterAnim>(target)) {
				ZombieAnimLogic anim = target.GetComponent<ZombieAnimLogic>();
				if (anim != null) anim.OnAnimUnfire();
			}

		}

		override_fx_burn_prefab = null;

		base.Die ();
	}


	/// <summary>
	/// Lights the fire; it is called from Start or, for infected burns, from Update.
	/// </summary>
	private void StartBurn(float fDegree) {
		if (!isActive) {
			Die();
			return;
		}

		// A degree outside (0, 1] counts as a full fire of 1.
		if (fDegree <= 0f || fDegree > 1f) {
			fDegree = 1f;
		}

		if (onBeginBurn != null) onBeginBurn();

		// While already burning nothing more happens, though onBeginBurn has still fired.
		if (!isOnFire) {
			isOnFire = true;
			// Degree 1 over a 4 s duration gives 1/4 - 0.01 = 0.24 per second, about 4.2 s of
			// fire; a non-positive Duration uses 4 s.
			float _segmentTime = (Duration > 0) ? Duration : 4f;
			fireDegree = fDegree;
			fireSizeDecreaseSpeed = fireDegree / _segmentTime - 0.01f;

			fx_burn_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(current_fx_burn_prefab
					, target.transform.position + Vector3.up * fireInfectedTime
					, null);
			fx_burn_particleScale = fx_burn_instance.GetComponent<ScaleParticles>();
			// Size grows with target height and stacks as (stack+1)/(max+1), for example 2/11 at
			// one of ten stacks, and is never below 0.5.
			fireFXDegree = target.transform.localScale.y * (stackLevel + 1) / (maxStackLevel + 1);
			fx_burn_particleScale.particleSize = Mathf.Max(fireFXDegreeMin, fireFXDegree);
			fx_burn_particleScale.UpdateScale(true);

			if (passFireEnergy > 0) {
				passFireEnergy--;

				halo_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(halo_prefab,
						target.transform.position, null);
				FireHaloLogic logic = halo_instance.GetComponent<FireHaloLogic>();
				logic.SetSource(this);
			}

			if (ExecuteEvents.CanHandleEvent<CharacterAnim>(target)) {
				ZombieAnimLogic anim = target.GetComponent<ZombieAnimLogic>();
				if (anim != null) anim.OnAnimFire();
			}

			// Rearming both timers puts the first tick and the first visual refresh a full
			// interval after lighting.
			fireDamageIntervalTimer = FireDamageInterval;
			fireFXRefreshTimer = fireFXRefreshTime;

			if (target_Effectable != null) {
				TintCurColor = TintMaxColor * fireDegree;
				colorMod.additive = TintCurColor;
				target_ChangeColorMod.PushColorChange(colorMod);
			}
		}
	}

	public override void AddStack(int level = 1) {
		if (!isStackable) return;

		if (!isActive) {
			return;
		}

		// The fire returns to full but the drain rate set in StartBurn stays, so each refill buys
		// about 1 / fireSizeDecreaseSpeed seconds.
		fireDegree = 1f;

		// The increase is clamped so stacks never pass the cap; at the cap nothing below runs.
		int toAddLevel = Mathf.Min(level, maxStackLevel - stackLevel);
		if (toAddLevel > 0) {
			stackLevel += toAddLevel;
			stackLevel = Mathf.Min(stackLevel, MaxStackLevel);

			// Each stack above one adds half the base damage: a base of 3 gives 3 × 2 = 6 at stack
			// 3, and 16.5, truncated to 16, at stack 10.
			dotDamage.damage = (int)(baseDotDamage * (1f + (stackLevel - 1) * extraDamageMulPerTier));
			dotDamage.elementDamage = dotDamage.damage;

			if (fx_burn_particleScale != null) {
				// This size uses stack/max with no floor, so 5 of 10 stacks on a target of scale 1
				// gives 0.5; Update's next refresh recomputes it with its own formula.
				fireFXDegree = fireDegree * target.transform.localScale.y * stackLevel / maxStackLevel;
				fx_burn_particleScale.particleSize = fireFXDegree;
				fx_burn_particleScale.UpdateScale(true);
			}
		}
	}

	public delegate void OnBurnEvent();
}
