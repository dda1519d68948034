/*
 * Handles damage, healing, death and rage for one zombie. OnApplyDamage is the core: it runs
 * incoming damage through a fixed chain of modifiers (the static callback lists, counter and
 * back-hit bonuses, a last-zombie crit roll, element resistance, the stage multiplier, the shield
 * and the health lock), then subtracts HP, shows popups, and raises death and enrage. SetActive
 * brings the zombie into battle by spawning its HP bar and starting a regeneration coroutine.
 * OnDisable returns the bar to the pool and resets per-spawn flags so a pooled zombie starts
 * clean. Update runs the invulnerability timer and the HP bar's follow and auto-hide, and
 * FixedUpdate removes zombies that leave the play area.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InfoQueue))]
public class DamagableZombieLogic : DamagableLogic, IFlipperHittable, IAttributeContainerReference<Character>, IInvulnerable, IEnragable, IShieldOwner
{
	/// <summary>
	/// Length of the white flash after a ball hit, turned into the cached WaitForSeconds in Awake.
	/// </summary>
	private const float damaged_TintChangeTime = 0.05f;
	/// <summary>
	/// Static and shared by every zombie; the first Awake that finds its name null or empty builds
	/// it, and later instances reuse it.
	/// </summary>
	private static EffectableObjectColorMod damaged_TintChangeMod;
	protected Zombie character;
	protected IEvolvable evolable;
	protected IAttackable attackable;
	protected InfoQueue infoQueue;
	protected CanvasGroup ui_hpBar_canvasGroup;
	protected UIZombieHpBar ui_zombie_hpBar;
	protected ElementOwner elementOwner;
	/// <summary>
	/// Popup text layout of label then number, e.g. "Crit! 120".
	/// </summary>
	protected const string ui_label_format = "{0} {1}";
	protected StringBuilder ui_stringBuilder;
	/// <summary>
	/// Cached popups for the simple battle UI, built lazily the first time their text is found
	/// empty.
	/// </summary>
	protected BattleInfo ui_battleInfo_crit;
	protected BattleInfo ui_battleInfo_bullseye;
	protected BattleInfo ui_battleInfo_counter;
	/// <summary>
	/// Bitmask of the ball and particle layers; a damage source on either layer can trigger a
	/// counter attack.
	/// </summary>
	protected int counterAttackLayer;
	/// <summary>
	/// When set, the collider is turned off on death whether or not the rigidbody's Y position is
	/// frozen.
	/// </summary>
	public bool forceDisableColliderOnDeath;

	[Range(0f, 1f)]
	public float sfx_damaged_rate = 0.3f;

	public float sfx_damaged_threshold = 15f;

	[Header("Hit Recovery")]
	protected IFaintable faintable;

	[Header("SFX")]
	public AudioClip[] sfx_flipperHit;

	public AudioClip[] sfx_damaged;

	public AudioClip[] sfx_critReceived;

	public AudioClip[] sfx_countered;

	/// <summary>
	/// When set, a ball hitting from more than 150 degrees off the zombie's forward adds bonus
	/// damage in OnApplyDamage.
	/// </summary>
	public bool weakOnBack;

	[Header("Enrage")]
	public float[] enrageThreshold;

	[Header("Others")]
	public float showHPBarDuration = 1f;

	protected float lastShowHpBarTime;

	/// <summary>
	/// Counted down in Update while invulnerable.
	/// </summary>
	protected float invulnerableTimer;

	private EffectableObjectColorMod invulnerable_colorMod;

	/// <summary>
	/// Index into enrageThreshold; OnDisable resets it to 0.
	/// </summary>
	protected int currentRageLevel;

	public GameObject fx_rage_prefab;

	protected bool isDeathDelayed;
	private IChangeColorMod changeColorMod;
	/// <summary>
	/// Counts down to the next one-second boundary check in FixedUpdate.
	/// </summary>
	private float checkPositionWithinBorder_timer = 1f;
	private WaitForSeconds waitForDamageTintChange;
	private IShield m_shield;
	/// <summary>
	/// Kept so SetActive(false) can stop regeneration, and so only one copy runs per activation.
	/// </summary>
	private Coroutine regenerateCoroutine;
	/// <summary>
	/// Static defaults; each Awake replaces them from the text database, or restores these literals
	/// if that lookup throws.
	/// </summary>
	protected static string ui_label_crit = "Crit!";
	protected static string ui_label_bullseye = "Bullseye!";
	protected static string ui_label_counter = "Counter!";

	public UIZombieHpBar MyHPBar { get { return ui_zombie_hpBar; } }

	/// <summary>
	/// Shared by all zombies and called with ref so they can change the damage. This list runs
	/// before any built-in modifier, and only for non-silent damage.
	/// </summary>
	public static List<BeforeZombieDamagedDelegate> beforeDecorateTakenDamageCallbackList = new List<BeforeZombieDamagedDelegate>();
	/// <summary>
	/// Runs after the shield and health lock and before the final clamp to zero, only for
	/// non-silent damage.
	/// </summary>
	public static List<BeforeZombieDamagedDelegate> beforeZombieDamagedCallbackList = new List<BeforeZombieDamagedDelegate>();

	public delegate void BeforeZombieDamagedDelegate(DamagableZombieLogic zombie, ref CalculatedDamageData damageData);

	public delegate void OnZombieDamagedDelegate(DamagableZombieLogic zombie, CalculatedDamageData damageData);

	public static event OnZombieDamagedDelegate BeforeZombieDamaged;

	public static event OnZombieDamagedDelegate OnZombieDamaged;

	/// <summary>
	/// Setting null hides the shield bar. Any assignment refreshes the HP bar, which also restarts
	/// its auto-hide timer.
	/// </summary>
	public IShield Shield
	{
		get
		{
			return m_shield;
		}
		set
		{
			m_shield = value;

			if (m_shield == null && ui_zombie_hpBar != null)
			{
				ui_zombie_hpBar.ShowSpecialBar(false);
			}

			ShowHpBar();
		}
	}

	/// <summary>
	/// Returns a still-active HP bar to the pool and drops the references so it is not returned
	/// twice. It then resets damage, invulnerability, flipper, shield and rage state for reuse.
	/// Shield = null goes through the setter, which finds no bar by then.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();

		if ((ui_zombie_hpBar != null) && (ui_zombie_hpBar.gameObject != null))
		{
			if (ui_zombie_hpBar.gameObject.activeInHierarchy)
			{
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ui_zombie_hpBar.gameObject);
			}

			ui_hpBar_canvasGroup = null;
			ui_zombie_hpBar = null;
		}

		isDamagable = true;
		isInvulnerable = false;
		ignoreFlipperHit = false;
		isDeathDelayed = false;
		Shield = null;
		currentRageLevel = 0;
		flipperHitAmount = 0;
	}

	/// <summary>
	/// Caches sibling components once. OnApplyDamage, Enrage and the flash coroutines rely on these
	/// references, so they must run after Awake.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		attackable = GetComponent<IAttackable>();
		doCountCombo = true;
		infoQueue = GetComponentInChildren<InfoQueue>();
		elementOwner = GetComponent<ElementOwner>();
		evolable = GetComponent<IEvolvable>();
		faintable = GetComponent<IFaintable>();
		changeColorMod = GetComponent<IChangeColorMod>();
		ui_stringBuilder = new StringBuilder(20);
		counterAttackLayer = GlobalSettings.ballLayer | GlobalSettings.particleLayer;

		// Falls back to the head position from GenericCharacterBody when no head transform was
		// assigned.
		if (headTransform == null)
		{
			GenericCharacterBody bodyReferenceHolder = GetComponent<GenericCharacterBody>();

			if (bodyReferenceHolder != null)
			{
				headTransform = bodyReferenceHolder.headTop;
			}
		}

		try
		{
			ui_label_counter = Singleton<TextDatabase>.Instance.uielementData.counter;
			ui_label_crit = Singleton<TextDatabase>.Instance.uielementData.crit;
			ui_label_bullseye = Singleton<TextDatabase>.Instance.uielementData.bullseye;
		}
		catch
		{
			ui_label_counter = "Counter!";
			ui_label_crit = "Crit!";
			ui_label_bullseye = "Bullseye!";
		}

		if (string.IsNullOrEmpty(damaged_TintChangeMod.name))
		{
			damaged_TintChangeMod = new EffectableObjectColorMod("z_damaged", false, Color.white, true, Color.white);
			damaged_TintChangeMod.priority = 10;
		}

		waitForDamageTintChange = new WaitForSeconds(damaged_TintChangeTime);

		// The invulnerable tint changes only the additive color and adds a gold rim;
		// InvulnerableCoroutine animates its additive value.
		invulnerable_colorMod = default(EffectableObjectColorMod);
		invulnerable_colorMod.name = "invulnerable_colorMod";
		invulnerable_colorMod.changeMain = false;
		invulnerable_colorMod.changeAdditive = true;
		invulnerable_colorMod.rim = new RimProperty(true, new Color(1f, 0.8f, 0.1f), 3f);
	}

	protected virtual void Update()
	{
		if (!isActivated || isDead)
		{
			return;
		}

		// The timer counts down each frame; exit happens on the first frame that finds it below
		// zero, for example 0.02 s left and a 0.03 s frame step gives -0.01 and exits on the next
		// frame.
		if (isInvulnerable)
		{
			if (invulnerableTimer > 0f)
				invulnerableTimer -= Time.deltaTime;

			else if (invulnerableTimer < 0f)
			{
				invulnerableTimer = 0f;
				ExitInvulnerable();
			}
		}

		if (showHPBar && ui_zombie_hpBar != null)
		{
			// Boss bars stay fixed. Other bars snap when more than 2 units away (squared distance
			// 4) and otherwise ease toward the head at 5 × deltaTime per frame.
			if (hpBarFollowObject && !character.IsBoss)
			{
				if (Vector3.SqrMagnitude(ui_zombie_hpBar.transform.position - HpBarPosition) > 4f)
				{
					ui_zombie_hpBar.transform.position = HpBarPosition;
				}
				else
				{
					ui_zombie_hpBar.transform.position = Vector3.Lerp(ui_zombie_hpBar.transform.position, HpBarPosition, 5f * Time.deltaTime);
				}
			}

			if (m_shield != null && ui_zombie_hpBar.bar_special != null)
			{
				ui_zombie_hpBar.bar_special.SetValue(m_shield.StackLevel);
			}
			if (m_shield == null && showHPBarDuration > 0f && Time.time - lastShowHpBarTime > showHPBarDuration)
			{
				HideHpBar();
			}
		}
	}

	/// <summary>
	/// Every second it checks the position against the stage's main zone. Leaving the vertical
	/// range -20 to 15, or going more than 5 units past the zone's left edge, its far edge (left −
	/// width) or its bottom, kills the zombie and removes it at once.
	/// </summary>
	protected virtual void FixedUpdate()
	{
		if (!isActivated)
		{
			return;
		}

		if (checkPositionWithinBorder_timer > 0f)
		{
			checkPositionWithinBorder_timer -= Time.deltaTime;
		}
		else
		{
			checkPositionWithinBorder_timer = 1f;

			Rect2D mainZone = SingleInstance<BattleController>.Instance.CurrentStage.MainZone;

			if (base.transform.position.y < -20f || base.transform.position.y > 15f || base.transform.position.x > mainZone.left + 5f || base.transform.position.x < mainZone.left - mainZone.width - 5f || base.transform.position.z > mainZone.bottom + 5f)
			{
				// OnDeath does nothing while invulnerable, but OnDisappear still runs and removes
				// the object.
				OnDeath();
				OnDisappear();
			}
		}
	}

	/// <summary>
	/// Casts to Zombie, so any other Character type throws InvalidCastException. It also links the
	/// data back to this GameObject.
	/// </summary>
	public void SetClassInstance(Character data)
	{
		character = (Zombie)data;
		character.MyGameObject = base.gameObject;
	}

	public virtual Character GetClassInstance()
	{
		return this.character;
	}

	/// <summary>
	/// A ball hit clears the flipper-ignore flag so the next flipper contact registers again.
	/// </summary>
	public override void OnBallHit(Collider ball, Vector3 position)
	{
		base.OnBallHit(ball, position);
		GameObject fx_go = SpawnParticle(fx_damaged_param);
		ToggleIgnoreFlipperHit(false);
	}

	/// <summary>
	/// Restarts the auto-hide clock and makes the bar opaque. With a shield, zero stacks hide the
	/// special bar. The first time the bar is shown, its max is set before the value.
	/// </summary>
	public override void ShowHpBar()
	{
		if (ui_zombie_hpBar == null)
		{
			return;
		}

		lastShowHpBarTime = Time.time;

		if (ui_hpBar_canvasGroup != null)
		{
			ui_hpBar_canvasGroup.alpha = 1f;
		}

		if (m_shield != null)
		{
			if (m_shield.StackLevel <= 0)
			{
				ui_zombie_hpBar.ShowSpecialBar(false);
			}
			else if (!ui_zombie_hpBar.bar_special.gameObject.activeSelf)
			{
				ui_zombie_hpBar.bar_special.gameObject.SetActive(true);
				ui_zombie_hpBar.bar_special.MaxValue = m_shield.MaxStackLevel;
				ui_zombie_hpBar.bar_special.SetValue(m_shield.StackLevel);
			}
			else
			{
				ui_zombie_hpBar.bar_special.SetValue(m_shield.StackLevel);
			}
		}
	}

	/// <summary>
	/// Bosses take the shared boss bar from BattleUILogic; other zombies pull a pooled bar from
	/// hpBarPrefab under the world UI panel. An existing bar is reused. Either way it is rebound to
	/// this zombie and given the current evolution tier.
	/// </summary>
	protected override void SpawnHpBar()
	{
		if (isDead)
		{
			return;
		}

		if (ui_zombie_hpBar == null)
		{
			if (character.IsBoss)
			{
				GameObject boss_hp_go = SingleInstance<BattleUILogic>.Instance.SpawnBossHpBar();

				if (boss_hp_go != null)
				{
					ui_zombie_hpBar = boss_hp_go.GetComponent<UIZombieHpBar>();
					ui_hpBar_canvasGroup = boss_hp_go.GetComponent<CanvasGroup>();
				}
			}
			else if (hpBarPrefab != null)
			{
				GameObject zombie_hp_go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hpBarPrefab, this.HpBarPosition, hpBarPrefab.transform.rotation, SingleInstance<WorldUILogic>.Instance.UIPanel);

				if (zombie_hp_go != null)
				{
					ui_zombie_hpBar = zombie_hp_go.GetComponent<UIZombieHpBar>();
					ui_hpBar_canvasGroup = zombie_hp_go.GetComponent<CanvasGroup>();
				}
			}
		}

		if (ui_zombie_hpBar != null)
		{
			ui_zombie_hpBar.bar_hp.Init(this);
			ui_zombie_hpBar.SetTier(GetComponent<IEvolvable>().Tier);
		}
	}

	/// <summary>
	/// Only fades the bar to transparent; the object stays spawned and keeps following.
	/// </summary>
	public override void HideHpBar()
	{
		if (ui_hpBar_canvasGroup != null)
		{
			ui_hpBar_canvasGroup.alpha = 0f;
		}
	}

	public void SetHpBarTier(int tier)
	{
		if (ui_zombie_hpBar != null)
		{
			ui_zombie_hpBar.SetTier(tier);
		}
	}

	/// <summary>
	/// Hooked in SetActive so an emptied HP bar hides itself.
	/// </summary>
	private void UIBar_OnUIBarReachedZero(UIBar uiBar)
	{
		if (uiBar != null)
		{
			uiBar.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Activation revives a dead zombie at full HP and resets rage to 0 through every IEnragable on
	/// the object. Regeneration starts only on an inactive-to-active change, so repeated
	/// SetActive(true) calls never stack coroutines. Deactivation stops regeneration and returns
	/// the HP bar to the pool.
	/// </summary>
	public override void SetActive(bool active)
	{
		bool previousState = isActivated;

		if (active)
		{
			isActivated = true;

			if (isDead)
			{
				Revive(1f);
			}

			ExecuteEvents.Execute<IEnragable>(gameObject, null, (x, y) => x.Enrage(0));
			isDeathDelayed = false;

			if (!previousState)
			{
				regenerateCoroutine = StartCoroutine(RegenerateLife());
			}

			if (showHPBar)
			{
				SpawnHpBar();

				if (ui_zombie_hpBar != null && ui_zombie_hpBar.bar_hp != null)
				{
					ui_zombie_hpBar.bar_hp.OnUIBarReachedZero = UIBar_OnUIBarReachedZero;
				}

				if (showHpBarOnActive)
				{
					ShowHpBar();
				}
				else
				{
					HideHpBar();
				}
			}
		}
		else
		{
			isActivated = false;

			if (regenerateCoroutine != null)
			{
				StopCoroutine(regenerateCoroutine);
				regenerateCoroutine = null;
			}

			if (showHPBar && (ui_zombie_hpBar != null) && (ui_zombie_hpBar.gameObject != null))
			{
				if (ui_zombie_hpBar.gameObject.activeInHierarchy)
				{
					SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ui_zombie_hpBar.gameObject);
				}

				ui_hpBar_canvasGroup = null;
				ui_zombie_hpBar = null;
			}
		}
	}

	/// <summary>
	/// Waits delay seconds of scaled time. If the zombie died meanwhile, it only triggers
	/// disappearance; otherwise it applies the stored damage.
	/// </summary>
	public IEnumerator ApplyDelayedDamage(CalculatedDamageData damageData, float delay)
	{
		yield return new WaitForSeconds(delay);

		if (isDead)
		{
			ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
		}
		else
		{
			OnApplyDamage(damageData, true);
		}
	}

	private IEnumerator ChangeTintColorOnDamaged()
	{
		changeColorMod.PushColorChange(damaged_TintChangeMod);
		yield return waitForDamageTintChange;
		changeColorMod.RemoveColorChange(damaged_TintChangeMod.name);
	}

	/// <summary>
	/// Order matters: flat bonuses are added first, the last-zombie roll triples that total, and
	/// element resistance then adjusts it. The stage multiplier scales the result before the shield
	/// and health lock see it. Invulnerable, inactive or dead zombies ignore damage entirely.
	/// </summary>
	public override void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
	{
		if (isInvulnerable || !isActivated)
		{
			return;
		}

		if (isDead)
		{
			return;
		}

		BattleController battleController = SingleInstance<BattleController>.Instance;

		if (!damageData.silent)
		{
			// Call all DecorateDamageBeforeTakenDelegate methods
			if (beforeDecorateTakenDamageCallbackList.Count > 0)
			{
				for (int i = 0; i < beforeDecorateTakenDamageCallbackList.Count; i++)
					beforeDecorateTakenDamageCallbackList[i].Invoke(this, ref damageData);
			}
		}

		// Counter bonus applies when the source is on the ball or particle layer and the zombie is
		// mid-attack, e.g. base 100 × multiplier 0.5 adds 50. Already-marked counters get no
		// second bonus.
		if (battleController.supportCounterAttack)
		{
			if (!damageData.isCounter &&
				attackable != null &&
				damageData.source != null &&
				damageData.source.HasLayer(counterAttackLayer) &&
				attackable.IsAttacking)
			{
				damageData.isCounter = true;
				float multiplier = battleController.CounterDamageMultiplier.CurrentValue;
				damageData.damage += (int)(damageData.baseDamage * multiplier);
			}
		}

		// Compares the direction to the source on the horizontal plane with forward. The bonus
		// factor 800 / (800 + base) × multiplier shrinks as base grows; base 200 and multiplier
		// 1.5 give 0.8 × 1.5 = 1.2, adding 240.
		if (weakOnBack &&
		    damageData.source != null &&
		    damageData.source.HasLayer(GlobalSettings.ballLayer))
		{
			Vector3 flatAngle = damageData.source.transform.position - transform.position;
			flatAngle.y = 0f;

			float angle_forward = Vector3.Angle(base.transform.forward, flatAngle);

			if (angle_forward > 150f)
			{
				float m = 800f / (800 + damageData.baseDamage) * battleController.CounterDamageMultiplier.CurrentValue;
				damageData.damage += (int)(damageData.baseDamage * m);
			}
		}

		// Stun additional damage for last zombie.
		if (battleController.CurrentStage.alivedZombies.Count == 1 &&
			battleController.CurrentStage.zombieWaves.Count == 0 &&
			damageData.source != null &&
			damageData.source.HasLayer(GlobalSettings.ballLayer) &&
			!character.IsBoss &&
			!damageData.isCritical)
		{
			// A 50% roll; success triples the damage and marks it critical, so the crit popup and
			// sound play.
			bool stun = UnityEngine.Random.Range(0, 100) < 50;

			if (stun)
			{
				damageData.isCritical = true;
				damageData.damage *= 3;
			}
		}

		// The resisted element damage replaces the raw element part. Element 40 at multiplier 0.5
		// gives 20, so 20 is removed: 100 becomes 80. The clamp keeps the result between 1 and
		// twice the incoming damage. Any exception leaves damage unchanged.
		if (damageData.elementType != ElementType.None && damageData.elementDamage > 0)
		{
			try
			{
				CharacterAttributeName attributeName;

				if (ElementRelation.GetElementResistanceAttributeOfElement(damageData.elementType, out attributeName))
				{
					float elementResistance = character.GetAttribute((int)attributeName).CurrentValue;
					float elementDamageMultiplier = DamageCalculator.DamageMultiplierElementResistance(elementResistance);

					int damageElementBefore = Mathf.RoundToInt(damageData.elementDamage * elementDamageMultiplier);
					int damageCalcBack = Mathf.Clamp(damageData.elementDamage - damageElementBefore, (-damageData.damage), (damageData.damage - 1));

					damageData.damage -= damageCalcBack;
				}
			}
			catch
			{
			}
		}

		damageData.damage = Mathf.RoundToInt(damageData.damage * battleController.zombieDamageMultiplier.CurrentValue);

		// The shield may absorb damage through ref; anything reduced to zero or below stops here
		// with no HP change and no popup.
		if (m_shield != null)
		{
			m_shield.BeforeDamaged(ref damageData, gameObject);

			// Prevent receiving any damage.
			if (damageData.damage <= 0)
			{
				return;
			}
		}

		// Prevents taking any damage after reach the health threshold.
		if (lockHealthThreshold > 0f && hitPoint - damageData.damage <= maxHitPoint * lockHealthThreshold)
		{
			if (hitPoint > maxHitPoint * lockHealthThreshold)
			{
				damageData.damage = (int)(hitPoint - lockHealthThreshold * maxHitPoint);
			}
			else return;
		}

		// Call BeforeZombieDamaged event
		if (!damageData.silent && DamagableZombieLogic.BeforeZombieDamaged != null)
			DamagableZombieLogic.BeforeZombieDamaged(this, damageData);

		// Call all BeforeZombieDamagedDelegate methods
		if (!damageData.silent && beforeZombieDamagedCallbackList.Count > 0)
		{
			for (int i = 0; i < beforeZombieDamagedCallbackList.Count; i++)
				beforeZombieDamagedCallbackList[i].Invoke(this, ref damageData);
		}

		// Callbacks may push damage negative, so it is floored at zero before use.
		damageData.damage = Mathf.Clamp(damageData.damage, 0, int.MaxValue);

		if (isDamagable && !isInvulnerable && damageData.damage > 0)
		{
			if (showHPBar && isActivated)
			{
				ShowHpBar();
			}

			if (doShowDamage)
			{
				if (infoQueue != null && !damageData.silent)
				{
					// The detailed UI shows label plus number in red at size 55, played at once,
					// with bullseye taking precedence over counter over crit. Plain hits show just
					// the number at 33 in the element relation color and wait in the queue.
					if (SingleInstance<BattleUILogic>.Instance.showDetailedBattleUI)
					{
						float size = 55f;
						Color elementColor = ElementRelation.GetElementRelationColor(damageData.elementEffect);

						// Clears the reused builder so text from the previous hit does not carry
						// over.
						ui_stringBuilder.Remove(0, ui_stringBuilder.Length);

						if (damageData.isBullseye)
						{
							ui_stringBuilder.AppendFormat(ui_label_format, ui_label_bullseye, damageData.damage);
							infoQueue.PlayInstantly(new BattleInfo(ui_stringBuilder.ToString(), Color.red, size));
						}
						else if (damageData.isCounter)
						{
							ui_stringBuilder.AppendFormat(ui_label_format, ui_label_counter, damageData.damage);
							AudioManager.PlayAudio(m_Audio, sfx_countered, false);
							infoQueue.PlayInstantly(new BattleInfo(ui_stringBuilder.ToString(), Color.red, size));
						}
						else if (damageData.isCritical)
						{
							ui_stringBuilder.AppendFormat(ui_label_format, ui_label_crit, damageData.damage);
							AudioManager.PlayAudio(m_Audio, sfx_critReceived, false);
							infoQueue.PlayInstantly(new BattleInfo(ui_stringBuilder.ToString(), Color.red, size));
						}
						else
						{
							size *= 0.6f;
							ui_stringBuilder.Append(damageData.damage);
							infoQueue.Enqueue(new BattleInfo(ui_stringBuilder.ToString(), elementColor, size));
						}
					}
					else
					{
						// The simple UI shows only the label for special hits and nothing for
						// plain ones.
						if (damageData.isBullseye)
						{
							if (string.IsNullOrEmpty(ui_battleInfo_bullseye.text))
							{
								ui_battleInfo_bullseye = new BattleInfo(ui_label_bullseye, Color.red, 55f);
							}

							infoQueue.Enqueue(ui_battleInfo_bullseye);
						}
						else if (damageData.isCounter)
						{
							if (string.IsNullOrEmpty(ui_battleInfo_counter.text))
							{
								ui_battleInfo_counter = new BattleInfo(ui_label_counter, Color.red, 55f);
							}

							infoQueue.Enqueue(ui_battleInfo_counter);
						}
						else if (damageData.isCritical)
						{
							if (string.IsNullOrEmpty(ui_battleInfo_crit.text))
							{
								ui_battleInfo_crit = new BattleInfo(ui_label_crit, Color.red, 55f);
							}

							infoQueue.Enqueue(ui_battleInfo_crit);
						}

						if (damageData.elementEffect != Relation.none && elementOwner != null)
						{
							elementOwner.ShowUIIndicator(false);
						}
					}
				}
			}

			// damageDealt gets the full damage, including any overkill beyond the remaining HP,
			// because HP is clamped afterwards.
			hitPoint -= damageData.damage;
			battleController.damageDealt += damageData.damage;

			// Only ball hits flash the zombie white.
			if (damageData.source != null && damageData.source.HasLayer(GlobalSettings.ballLayer))
			{
				StartCoroutine(ChangeTintColorOnDamaged());
			}

			if (!damageData.silent && DamagableZombieLogic.OnZombieDamaged != null)
				DamagableZombieLogic.OnZombieDamaged(this, damageData);

			if (!damageData.silent && delegateOnDamaged != null)
				delegateOnDamaged(this, damageData);

			if (hitPoint < 0)
			{
				hitPoint = 0;
			}

			// The kill is credited to the current hero when the source carries
			// PinballPhysicalLogic or HeroLogic, and flipper kills advance their quest counter.
			// Death then goes through IDeath on the object.
			if (CheckDeathCondition())
			{
				LastFatalDamageSource = damageData.source;

				if (damageData.source != null)
				{
					if (damageData.source.GetComponent<PinballPhysicalLogic>() != null)
					{
						Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
						hero.kills += 1;
					}
					if (damageData.source.GetComponent<HeroLogic>() != null)
					{
						Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
						hero.kills += 1;
					}
					if (damageData.source.GetComponent<FlipperPhysicalLogic>() != null)
					{
						Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.KilledByFlipper);
					}
				}

				ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath());
			}

			// At most one rage level is raised per hit, so a hit crossing two thresholds raises
			// the second on a later hit.
			if (currentRageLevel < enrageThreshold.Length && hitPoint < maxHitPoint * enrageThreshold[currentRageLevel])
			{
				ExecuteEvents.Execute<IEnragable>(gameObject, null, (x, y) => x.Enrage(currentRageLevel + 1));
			}
		}
	}

	/// <summary>
	/// Ignored if already dead or invulnerable. Killing while targeting something other than the
	/// ship counts toward the bystander quest. The collider turns off when forced or when the
	/// rigidbody's Y position is frozen.
	/// </summary>
	public override void OnDeath(int _deadWay = 0, bool random = true)
	{
		if (!isDead && !isInvulnerable)
		{
			base.OnDeath(_deadWay, random);

			if (ExecuteEvents.CanHandleEvent<IAttackable>(gameObject))
			{
				if (((IAttackable)GetComponent<IAttackable>()).AttackTarget != SingleInstance<BattleController>.Instance.ShipStim)
				{
					Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.KillBystander);
				}
			}

			Rigidbody rigid = GetComponent<Rigidbody>();
			if (forceDisableColliderOnDeath || ((rigid.constraints & RigidbodyConstraints.FreezePositionY) != 0))
			{
				GetComponent<Collider>().enabled = false;
			}

			AudioManager.PlayAudio(m_Audio, audio_OnDeath, false);
			ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDeath(_deadWay, random));

			ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnDeath());
			ExecuteEvents.Execute<IAttackable>(gameObject, null, (x, y) => x.StopAttack());
			ExecuteEvents.Execute<ISpellCaster>(gameObject, null, (x, y) => x.FinishCastSpell());

			ignoreFlipperHit = false;
		}
	}

	/// <summary>
	/// Without the frozen effect it waits disappearTime × Time.timeScale in scaled time, e.g. 2 at
	/// timeScale 0.5 waits 1 scaled second.
	/// </summary>
	protected override IEnumerator OnDeathCoroutine()
	{
		IEffectable effectable = GetComponent<IEffectable>();
		// 当前怪物中了Frozen效果，暂缓触发Disappear;
		if (effectable != null && effectable.ContainsEffect(BattleEffectName.frozen))
		{
			yield return new WaitForSeconds(0.1f);
		}
		else if (disappearTime > 0f)
		{
			yield return new WaitForSeconds(disappearTime * Time.timeScale);
		}

		ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
		yield break;
	}

	/// <summary>
	/// Clears every effect, then pools or destroys the object only when disappearOnDeath is set.
	/// </summary>
	public override void OnDisappear()
	{
		base.OnDisappear();

		SpawnParticle(fx_disappear_param);

		ExecuteEvents.Execute<IEffectable>(gameObject, null, (x, y) => x.KillAll());

		if (disappearOnDeath)
		{
			if (useObjectrPool)
			{
				Singleton<ZombiePool>.Instance.Add(base.gameObject);
			}
			else
			{
				Destroy(base.gameObject);
			}
		}
	}

	/// <summary>
	/// Healing is blocked when the battle's prevention level is at or above this heal's level,
	/// compared in enum order. HP is capped at max, and the bar is shown even when HP is already
	/// full.
	/// </summary>
	public override void OnHealed(int amount, HealingLevel healingLevel = HealingLevel.Low)
	{
		if (isDead)
		{
			return;
		}

		BattleController battleController = SingleInstance<BattleController>.Instance;

		if (battleController != null && battleController.preventEnemyHealingLevel >= healingLevel)
		{
			return;
		}

		ShowHpBar();

		hitPoint += amount;


		if (hitPoint > maxHitPoint)
		{
			hitPoint = maxHitPoint;
		}
	}

	/// <summary>
	/// Reads max HP fresh from the Health attribute, so attribute changes since the last spawn
	/// apply. It restores HP to that fraction, e.g. max 800 × 0.5 = 400, and re-enables the
	/// collider.
	/// </summary>
	public override void Revive(float reviveHPMultiplier)
	{
		isDead = false;

		MaxHP = (int)character.GetAttribute((int)CharacterAttributeName.Health).CurrentValue;

		hitPoint = (int)(maxHitPoint * reviveHPMultiplier);

		GetComponent<Collider>().enabled = true;

		ExecuteEvents.Execute<CharacterPhysics>(gameObject, null, (x, y) => x.ConstraintRigidbody());
	}

	/// <summary>
	/// Every 5 seconds it heals by the LifeRegeneration attribute at the default Low level, so
	/// battle healing prevention can block it. The first tick happens immediately.
	/// </summary>
	private IEnumerator RegenerateLife()
	{
		WaitForSeconds waitForNextTick = new WaitForSeconds(5f);
		int lifeRegen = 0;

		while (enabled)
		{
			lifeRegen = character.GetAttribute((int)CharacterAttributeName.LifeRegeneration).CurrentIntValue;

			if (lifeRegen > 0)
			{
				OnHealed(lifeRegen);
			}

			yield return waitForNextTick;
		}

		yield break;
	}

	/// <summary>
	/// Counts flipper contacts; OnDisable resets the count.
	/// </summary>
	public void OnFlipperHit(FlipperGameLogic flipper)
	{
		flipperHitAmount++;

		SpawnParticle(fx_damaged_param);

		if (m_Audio != null)
		{
			AudioManager.PlayAudio(m_Audio, sfx_flipperHit, false);
		}
	}

	/// <summary>
	/// Turning the ignore on is refused while fainted; turning it off always succeeds.
	/// </summary>
	public void ToggleIgnoreFlipperHit(bool ignore)
	{
		if (ignore && faintable != null)
		{
			if (faintable.InFaint)
			{
				return;
			}
		}

		ignoreFlipperHit = ignore;
	}

	private int flipperHitAmount;
	private bool ignoreFlipperHit;

	public bool IgnoreFlipperHit { get { return ignoreFlipperHit; } }



	protected bool isInvulnerable;

	public bool Invulnerable
	{
		get
		{
			return isInvulnerable;
		}
	}

	/// <summary>
	/// The large default keeps it invulnerable until ExitInvulnerable is called. Re-entering only
	/// extends the timer, e.g. 3 s left and a call with 2 keeps 3.
	/// </summary>
	public virtual void EnterInvulnerable(float time = 100000000f)
	{
		if (!isInvulnerable)
		{
			isInvulnerable = true;
			invulnerableTimer = time;

			StartCoroutine(InvulnerableCoroutine());
		}
		else
		{
			if (invulnerableTimer < time)
			{
				invulnerableTimer = time;
			}
		}
	}

	/// <summary>
	/// Clears only the invulnerable tint; InvulnerableCoroutine notices the flag on its next check
	/// and stops.
	/// </summary>
	public virtual void ExitInvulnerable()
	{
		if (isInvulnerable)
		{
			isInvulnerable = false;

			if (changeColorMod != null)
			{
				changeColorMod.RemoveColorChange(invulnerable_colorMod.name);
			}
		}
	}

	/// <summary>
	/// Every frame it pulses the additive tint from gold to black and back over 0.1 s of unscaled
	/// time, so pauses do not freeze it, re-pushing the modified copy each time. Without a color
	/// modifier it ends at once, but the timer in Update still works.
	/// </summary>
	private IEnumerator InvulnerableCoroutine()
	{
		if (changeColorMod == null)
		{
			yield break;
		}

		changeColorMod.PushColorChange(invulnerable_colorMod);

		Color colorModAdditiveMax = new Color(0.75f, 0.7f, 0f, 1f);
		Color colorModAdditiveMin = new Color(0f, 0f, 0f, 1f);

		invulnerable_colorMod.additive = colorModAdditiveMax;

		float colorChangeTime = 0.1f;
		float colorChangeTimer = colorChangeTime;
		bool isFading = true;

		yield return new WaitUntil(delegate
		{
			if (isInvulnerable == false)
			{
				return true;
			}

			if (isFading)
			{
				if (colorChangeTimer > 0f)
				{
					colorChangeTimer -= Time.unscaledDeltaTime;
				}
				else
				{
					isFading = false;
					colorChangeTimer = 0f;
				}
			}
			else
			{
				if (colorChangeTimer < colorChangeTime)
				{
					colorChangeTimer += Time.unscaledDeltaTime;
				}
				else
				{
					isFading = true;
					colorChangeTimer = colorChangeTime;
				}
			}

			invulnerable_colorMod.additive = Color.Lerp(colorModAdditiveMin, colorModAdditiveMax, colorChangeTimer / colorChangeTime);
			changeColorMod.PushColorChange(invulnerable_colorMod);

			return false;
		});

		ExitInvulnerable();
	}

	public int CurrentRageLevel { get { return currentRageLevel; } }

	/// <summary>
	/// Always records the level. Level 1 sends an idle but attack-ready zombie at the ship with a
	/// rage effect. Level 2 adds the fury effect to zombies of tier 3 or more. Other levels change
	/// only the stored value.
	/// </summary>
	public virtual void Enrage(int rageLevel)
	{
		currentRageLevel = rageLevel;

		if (currentRageLevel == 1)
		{
			if (attackable != null && attackable.AttackTarget == null)
			{
				if (attackable.IsAttackable)
				{
					if (fx_rage_prefab != null)
					{
						// Spawns the rage effect parented to the zombie, two units above its
						// origin times its vertical scale.
						SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_rage_prefab, transform.position + Vector3.up * 2f * transform.localScale.y, fx_rage_prefab.transform.rotation, transform);
					}

					GetComponent<ZombieLogic>().Alert(SingleInstance<BattleController>.Instance.ShipStim, false);
				}
			}
		}
		else if (currentRageLevel == 2)
		{
			if (evolable.Tier >= 3)
			{
				BattleEffect furyEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.fury, character);
				furyEffect.Sender = character;
				
				if (furyEffect != null)
				{
					ExecuteEvents.Execute<IEffectable>(gameObject, null, (x, y) => x.Add(furyEffect, false));
				}
			}
		}
	}
}
