/*
 * Runs a caged human that calls for help, climbs onto its cage once freed, and becomes a zombie if
 * it dies anywhere but on top of the cage. Once the cage opens, ClimbCage animates the human onto
 * it, and death starts TurnIntoZombie, which swaps in a pooled zombie and destroys the human.
 * SetActive lazily builds the Zombie attribute data from zombieName, and the tier and health
 * members read it. Faint, fall and airborne state live in shared fields: FallDown, BlowIntoAir and
 * EnterHitRecovery set them, Update and OnCollisionEnter end them, and OnDisable resets them.
 * KnockDownOnBounce knocks the character down when it hits a bounce object fast enough.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.EventSystems;

public partial class HumanLogic : AbstractCharacterLogic,
	IAttributeContainerReference<Character>,
	IFaintable,
    CharacterPhysics,
	IDeath,
	IEvolvable,
	IBallHit
{
	/// <summary>
	/// Hides the base member and starts true, so every human begins caged; CallForHelp keeps
	/// looping while it stays true.
	/// </summary>
	new public bool isInCage = true;
	public bool doCallForHelp = true;
    [HideInInspector]
	public bool isOnShip;
	/// <summary>
	/// Set once the climb finishes or by ActivateAll; while true, death spawns no zombie and stage
	/// end plays the celebration.
	/// </summary>
	public bool isOnCage;
	public bool isShutup;
	public string zombieName;
    public GameObject dropOnGroundFXPrefab;
    [Range(0, 1)]
	public float sfx_grunt_rate = 0.5f;
	public SkinnedMeshRenderer humanSkin;
	public AudioClip[] sfx_grunt;
	
	static public event System.Action OnHumanClimbedUp;

	/// <summary>
	/// When true, CallForHelp always shows the last line of the dialog list, which the random pick
	/// never reaches.
	/// </summary>
	public bool isOneMoreHit
	{
		get;
		set;
	}

	public Zombie ZombieInstance
	{
		get
		{
			return zombieInstance;
		}
	}

	/// <summary>
	/// Switches off the cage's damage and stimulation first so it stops reacting while the human
	/// climbs it.
	/// </summary>
	public void OnCageOpen(GameObject cage)
	{
		isInCage = false;
		cage.GetComponent<DamagableLogic>().isDamagable = false;
		cage.GetComponent<DamagableLogic>().enabled = false;
		cage.GetComponent<StimulatorLogic>().enabled = false;
		StartCoroutine(ClimbCage(cage));
	}

	/// <summary>
	/// Counts frames, not seconds, so its length depends on frame rate: 30 frames of 0.05 move 1.5
	/// units forward, 20 turns of 9 degrees make a half turn, and 40 frames follow an arc to 2
	/// units above the cage, followed by another half turn.
	/// </summary>
	IEnumerator ClimbCage(GameObject cage)
	{
		for (int i = 0; i < 30; i++)
		{
			transform.position += Vector3.forward * 0.05f;
			yield return null;
		}
		for (int i = 0; i < 20; i++)
		{
			transform.Rotate(0, 9, 0);
			yield return null;
		}
		
		Vector3 start = transform.position;
		Vector3 end = cage.transform.position + Vector3.up * 2;
		ExecuteEvents.Execute<PedestriansAnimLogic>(gameObject, null, (x, y) => x.OnAnimJump());
		for (int i = 0; i < 40; i++)
		{
			// Halfway through the 40-frame arc the animation switches from the jump to the fall.
			if (i == 20)
			{
				ExecuteEvents.Execute<PedestriansAnimLogic>(gameObject, null, (x, y) => x.OnAnimJumpFall());
			}
			// The control point sits 5 units above the midpoint, and t runs from 0.025 to exactly
			// 1, so the last frame lands on the end point.
			transform.position = BezierCurve.GetPoint(start,
				(start + end) / 2f + Vector3.up * 5,
				end, (i + 1) / 40f);
			yield return null;
		}
		for (int i = 0; i < 20; i++)
		{
			transform.Rotate(0, 9, 0);
			yield return null;
		}
		
		// Damage and stimulation come back only after landing, so the human can't be hit
		// mid-climb.
		GetComponent<StimulatorLogic>().enabled = true;
		GetComponent<DamagableLogic>().isDamagable = true;
		ExecuteEvents.Execute<IActive>(gameObject, null, (x, y) => x.SetActive(true));
		cage.layer = LayerMask.NameToLayer("Default");
		if (OnHumanClimbedUp != null)
		{
			OnHumanClimbedUp();
		}
		isOnCage = true;
	}

	/// <summary>
	/// Puts the human straight into the on-cage state without the climb.
	/// </summary>
	public void ActivateAll()
	{
		ExecuteEvents.Execute<IActive>(gameObject, null, (x, y) => x.SetActive(true));
		GetComponent<DamagableLogic>().isDamagable = true;
		isOnCage = true;
		isInCage = false;
		isOneMoreHit = false;
	}

	/// <summary>
	/// Leaves the human on the ground with 1 HP; isOnCage stays false, so a later death still turns
	/// it into a zombie.
	/// </summary>
	public void OnCageBroken(GameObject cage)
	{
		isInCage = false;
		GetComponent<StimulatorLogic>().enabled = true;
		ExecuteEvents.Execute<IActive>(gameObject, null, (x, y) => x.SetActive(true));
		GetComponent<DamagableLogic>().isDamagable = true;
        GetComponent<DamagableLogic>().CurrentHP = 1;
		GetComponent<DamagableLogic>().unitSpaceType = UnitSpaceType.ground;
	}
	
	/// <summary>
	/// The death way and random flag are ignored; only the on-cage check decides.
	/// </summary>
	void IDeath.OnDeath(int deadWay, bool random)
	{
		if (isOnCage)
		{
			return;
		}
		StartCoroutine(TurnIntoZombie());
	}

	void IDeath.OnDisappear()
	{

	}

	/// <summary>
	/// Spawns the zombie one tier above the human, hidden and without a collider, and copies the
	/// human's DeadWay into the zombie's FallWay so its fall pose matches.
	/// </summary>
	IEnumerator TurnIntoZombie()
	{
		yield return new WaitForSeconds(0.5f);
		float interval = 0.4f;
		transferredZombie = Singleton<ZombiePool>.Instance.Spawn(
			"Boy",
			transform.position,
			transform.rotation,
			transform.parent,
			1,
			Tier + 1,
			ElementType.None
		);
		transferredZombie.transform.localScale = transform.localScale;
		SkinnedMeshRenderer zombieSkin = transferredZombie.GetComponentInChildren<SkinnedMeshRenderer>();
		Collider zombieCol = transferredZombie.GetComponent<Collider>();

		zombieSkin.enabled = false;
		zombieCol.enabled = false;

		ZA_Manager zaManager = transferredZombie.GetComponent<ZA_Manager>();

		if (zaManager != null)
		{
			zaManager.clearAttachments();
			// Zero attachments stops the converted zombie from carrying any.
			zaManager.maxAttachmentsOnAZombie = 0;
		}
		
		float deadway = GetComponentInChildren<Animator>().GetFloat("DeadWay");
		transferredZombie.GetComponentInChildren<Animator>().SetFloat("FallWay", deadway);
		transferredZombie.GetComponentInChildren<Animator>().Play("FallDown", -1, 1);
		// The interval shrinks by 0.6 each pass: 0.4, 0.24, 0.144, 0.0864, 0.05184, then stops at
		// 0.031. That gives five swaps lasting about 1.84 seconds in total.
		while (interval > 0.05f)
		{
			humanSkin.enabled = true;
			zombieSkin.enabled = false;
			yield return new WaitForSeconds(interval / 1);
			// Both objects are kept on the same spot while their visibility alternates.
			transferredZombie.transform.position = transform.position;
			humanSkin.enabled = false;
			zombieSkin.enabled = true;
			yield return new WaitForSeconds(interval / 1);
			transform.position = transferredZombie.transform.position;
			interval *= 0.6f;
		}
		zombieCol.enabled = true;
		transferredZombie.GetComponentInChildren<Animator>().Play("StandUp");
		ExecuteEvents.Execute<IActive>(transferredZombie, null, (x, y) => x.SetActive(true));

        // Tier still reads the human's data here, so this matches the tier used at spawn.
        ExecuteEvents.Execute<IEvolvable>(transferredZombie, null, (x, y) => x.SetTier(Tier + 1));
        SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(transferredZombie);
		if (onHumanTransferToZombie != null)
		{
			onHumanTransferToZombie(gameObject, transferredZombie);
		}
		// The stage and the callback are notified before this call, so the callback receives both
		// objects.
		GameObject.Destroy(gameObject);
	}

	/// <summary>
	/// isCalling stops HandleOnEnterPhase from starting a second copy. The first line waits 2 to 3
	/// seconds, then for any cinematic to end, then 2 more seconds.
	/// </summary>
	IEnumerator CallForHelp()
	{
		isCalling = true;
		yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 3f));
		yield return new WaitWhile(() => SingleInstance<BattleController>.Instance.InCinematic);
		yield return new WaitForSeconds(2);
		string[] dialogList = Singleton<TextDatabase>.Instance.dialogData.human_ranger_callhelp;
		while (isInCage)
		{
			int dialogIndex;
			if (!isOneMoreHit)
			{
				// The integer Range excludes its maximum, so the picks cover 0 to Length-2 and the
				// last line is reserved for isOneMoreHit.
				dialogIndex = UnityEngine.Random.Range(0, dialogList.Length - 1);
			}
			else
			{
				dialogIndex = dialogList.Length - 1;
			}
			// isShutup only hides the bubble; the loop keeps running until the human is freed.
			if (!isShutup)
			{
				UIDialogBubble dialog = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, Vector2.up * 3, dialogList[dialogIndex],
					DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.normal, 1, 2, 1);
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 4f));
		}
		isCalling = false;
	}

	/// <summary>
	/// Unlike the help calls, this bubble uses the typing style and the caller's display range.
	/// </summary>
	public UIDialogBubble Speak(string str, float min = 2, float max = 3)
	{
		return Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, Vector2.up * 3, str,
					DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, min, max, 0.7f);
	}


	void HandleOnEnterPhase(LevelLogic level, int phase)
	{
		if (isOnShip || !isInCage)
		{
			return;
		}
		// Reacts only to phases of the level this human is parented under.
		if (level.LevelID == GetComponentInParent<LevelLogic>().LevelID)
		{
			if (phase >= 1 && isInCage && !isCalling && doCallForHelp)
			{
				StartCoroutine(CallForHelp());
			}
		}
	}
	void HandleOnStageFinished(int stageId)
	{
		// A human on the ship ignores every stage except the last, whose id is TotalStageNum-1.
		if (isOnShip && stageId < SingleInstance<BattleController>.Instance.TotalStageNum - 1)
		{
			return;
		}
		if (isOnCage && !GetComponent<IHealth>().IsDead)
		{
			transform.rotation = Quaternion.identity;
			GetComponentInChildren<Animator>().Play("Celebrate");
		}
	}

	protected virtual void OnEnable()
	{
		LevelLogic.OnEnterPhase += HandleOnEnterPhase;
		BattleController.OnStageFinishedCallbackList.Add(HandleOnStageFinished);
	}

	/// <summary>
	/// Clears faint, fall and air state and restores movement and constraints, so a re-enabled
	/// object starts from a clean state; -99 puts the last faint far in the past.
	/// </summary>
	protected virtual void OnDisable()
	{
		StopAllCoroutines();
		IsFallDown = false;
		InFaint = false;
		isInTheAir = false;
		isActivated = false;
		ConstraintRigidbody();
		lastEnterFaintTime = -99;
		faintDuration = 0;
		ExecuteEvents.Execute<IMovable>(gameObject, null, (x, y) => x.IsMovable = true);
		LevelLogic.OnEnterPhase -= HandleOnEnterPhase;
		BattleController.OnStageFinishedCallbackList.Remove(HandleOnStageFinished);
	}

	/// <summary>
	/// The original constraints, drag and angular drag recorded here are what ConstraintRigidbody
	/// and FreezeRigidbody restore. accelerateParam is overwritten here, replacing any inspector
	/// value.
	/// </summary>
	protected virtual void Awake()
	{
		m_Collider = GetComponent<Collider>();
		m_Rigidbody = GetComponent<Rigidbody>();
		characterMove = GetComponent<IMovable>();
		characterAttackable = GetComponent<BasicCharacterRangeAttack>();
		m_RigidboyContraints = m_Rigidbody.constraints;
		initDrag = m_Rigidbody.drag;
		initAngularDrag = m_Rigidbody.angularDrag;
		m_Audio = GetComponent<AudioSource>();
		characterHealth = GetComponent<IHealth>();
		invulnerable = GetComponent<IInvulnerable>();
		m_Rigidbody.centerOfMass = Vector3.up * 0.75f;
		characterBody = GetComponent<GenericCharacterBody>();
		effectable = GetComponent<IEffectable>();
		accelerateParam = new BattleEffect.BasicParam(5, 1.5f, false);
	}

	protected virtual void Update()
	{
		if (!IsActivated)
		{
			return;
		}
		// FallDown sets this to 0.5; once it drops below zero it resets to 0 and the collider
		// returns if the human is still fallen.
		if (resetColliderAfterFalldownTimer > 0)
		{
			resetColliderAfterFalldownTimer -= Time.deltaTime;
		}
		else if (resetColliderAfterFalldownTimer < 0)
		{
			resetColliderAfterFalldownTimer = 0;
			if (isFallDown)
			{
				ToggleCollider(true);
			}
		}
		// Ends the faint once its time has passed, e.g. entered at 10 s for 3 s, it ends on the
		// first frame at or after 13 s.
		if (inFaint && Time.time - lastEnterFaintTime >= faintDuration)
		{
			ExitFaint();
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		// Only landings after BlowIntoAir count; the layer is turned into a bit so it can be
		// tested against the ground mask.
		if (isInTheAir && CustomMethods.HasLayer(1 << collision.collider.gameObject.layer, GlobalSettings.groundLayer))
		{
			isInTheAir = false;
			IsFallDown = true;
			ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimFallDown(FallDownAnimWay.random));
			Vector3 euler = transform.rotation.eulerAngles;
			// Keeps the yaw and clears pitch and roll, so the body lies level after tumbling.
			euler.x = euler.z = 0;
			transform.rotation = Quaternion.Euler(euler);
			FreezeRigidbody();
			if (dropOnGroundFXPrefab != null)
			{
				SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(dropOnGroundFXPrefab, transform.position, dropOnGroundFXPrefab.transform.rotation, null);
			}
			if (OnFallOnGround != null)
			{
				// The callback is cleared before it runs, so each registration fires on one
				// landing only, and a handler may register again for the next.
				Action<GameObject, CharacterPhysics> handler = OnFallOnGround;
				OnFallOnGround = null;
				handler(gameObject, this);
			}
		}
	}

	public override void SetActive(bool active)
	{
		// Only a change of state does anything; deactivating just clears the flag.
		if (isActivated != active)
		{
			if (active)
			{
				if (zombieInstance == null)
				{
					// The Zombie data is cloned from the pool template named by zombieName, so
					// edits don't touch the shared copy.
					Zombie instance = Singleton<ZombiePool>.Instance.GetZombie(zombieName).Clone();
					ExecuteEvents.Execute<IAttributeContainerReference<Character>>(gameObject, null, (x, y) => x.SetClassInstance(instance));
				}
				// Any non-zero difficulty starts the human at tier 2, otherwise tier 1.
				int tier = SingleInstance<BattleController>.Instance.CurrentDifficulty != 0 ? 2 : 1;
				ExecuteEvents.Execute<IEvolvable>(gameObject, null, (x, y) => x.SetTier(tier));
				m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
			}
			isActivated = active;
		}
	}

	public override void EnterPhase(int phase)
	{
	}
}
public partial class HumanLogic : IEvolvable
{
	public void SetTier(int _tier)
	{
		// Clamps into 1..MaxTier, e.g. 5 with a MaxTier of 3 becomes 3. The health attribute for
		// the new tier then becomes MaxHP.
		int tier = Mathf.Clamp(_tier, 1, MaxTier);
		if (zombieInstance != null)
		{
			zombieInstance.SetTier(tier);
		}
		ExecuteEvents.Execute<IHealth>(gameObject, null, (x, y) => x.MaxHP = (int)zombieInstance.GetAttribute(CharacterAttributeName.Health).CurrentValue);
	}

	/// <summary>
	/// Without Zombie data the tier reads as 1 and MaxTier as 3, and setting MaxTier does nothing.
	/// </summary>
	public int Tier
	{
		get
		{
			if (zombieInstance != null)
			{
				return zombieInstance.Tier;
			}
			else
			{
				return 1;
			}
		}
	}

	public int MaxTier
	{
		get
		{
			if (zombieInstance != null)
			{
				return zombieInstance.MaxTier;
			}
			else
			{
				return 3;
			}
		}
		set
		{
			if (zombieInstance != null)
			{
				zombieInstance.MaxTier = value;
			}
		}
	}

}
public partial class HumanLogic : IAttributeContainerReference<Character>
{
	public virtual void SetClassInstance(Character instance)
	{
		// The cast requires a Zombie; any other Character throws InvalidCastException.
		zombieInstance = (Zombie)instance;
		zombieInstance.MyGameObject = gameObject;
		ExecuteEvents.Execute<IElemental>(gameObject, null, (x, y) => x.SetElement(zombieInstance.BaseElement));
	}

	public virtual Character GetClassInstance()
	{
		return zombieInstance;
	}
}
public partial class HumanLogic : IFaintable
{
	public bool CanAffectPhysicalEffect
    {
        get { return canAffectPhysicalEffect; }
    }

	public bool InFaint
	{
		get
		{
			return inFaint;
		}
		set
		{
			inFaint = value;
		}
	}

	public bool IsFallDown
	{
		get
		{
			return isFallDown;
		}
		set
		{
			isFallDown = value;
		}
	}

	public float FaintDuration
	{
		get
		{
			return faintDuration;
		}
		set
		{
			faintDuration = value;
		}
	}

	/// <summary>
	/// Entered at 10 s for 3 s, this reads 1.5 at 11.5 s and turns negative once the faint has run
	/// out.
	/// </summary>
	public float RestFaintDuration
	{
		get
		{
			return faintDuration - (Time.time - lastEnterFaintTime);
		}
	}

	public void RefreshTimer()
	{
		lastEnterFaintTime = Time.time;
	}

	public float HitRecoveryTimeMultiplier
	{
		set { hitRecoverTimeMultiplier = value; }
	}

	/// <summary>
	/// A new faint always starts. During a faint, a request replaces the current one only if it is
	/// longer than the time left: with 1.5 s left, 1 s is refused and 2 s restarts the faint from
	/// now.
	/// </summary>
	public bool EnterFaint(float duration)
	{
		if (!InFaint)
		{
			InFaint = true;
			faintDuration = duration;
			lastEnterFaintTime = Time.time;
			return true;
		}
		else
		{
			if (duration > RestFaintDuration)
			{
				faintDuration = duration;
				lastEnterFaintTime = Time.time;
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Restores constraints and the collider, then a fallen character gets up and a standing one
	/// plays the recover animation.
	/// </summary>
	public virtual void ExitFaint()
	{
		if (InFaint)
		{
			InFaint = false;
			faintDuration = 0;
			ConstraintRigidbody();
			ToggleCollider(true);
			if (!isFallDown)
			{
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimUnfaint());
			}
			else
			{
				GetUp();
			}
		}
	}

	public bool FallDown(float duration = 10, bool disableCollider = true, bool playAnim = true, FallDownAnimWay falldownAnimWay = FallDownAnimWay.random)
	{
		// Refuses when physical effects are off, when invulnerable, when a longer faint is already
		// running, or when dead.
		if (!canAffectPhysicalEffect || GetComponent<IInvulnerable>().Invulnerable)
		{
			return false;
		}

		if (InFaint && RestFaintDuration > duration)
		{
			return false;
		}
		if (characterHealth.IsDead)
		{
			return false;
		}
		// If the character is already down this changes nothing but still returns true.
		if (!IsFallDown)
		{
			IsFallDown = true;
			if (playAnim)
			{
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimFallDown(falldownAnimWay));
			}
			EnterFaint(duration);
			if (disableCollider)
			{
				// The collider is off for 0.5 s; Update switches it back on afterwards.
				resetColliderAfterFalldownTimer = 0.5f;
				ToggleCollider(false);
			}
			ExecuteEvents.Execute<IEquipmentOwner>(gameObject, null, (x, y) => x.UnequipAll());
		}
		return true;
	}

	public void GetUp()
	{
		if (characterHealth.IsDead)
		{
			return;
		}
		// The stand-up animation plays only when activated, but the fallen flag and equipment are
		// restored either way.
		if (isActivated)
		{
			ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimStandUp());
		}
		IsFallDown = false;
		ExecuteEvents.Execute<IEquipmentOwner>(gameObject, null, (x, y) => x.EquipAll());
	}
}
public partial class HumanLogic
{
	public bool BlowIntoAir(float duration, bool enableCollider = true, System.Action<GameObject, CharacterPhysics> delegateOnFallOnGround = null)
	{
		if (!canAffectPhysicalEffect)
		{
			return false;
		}
		// Frees every axis and drops linear drag so the hit can throw the body. isInTheAir lets
		// OnCollisionEnter handle the landing.
		FreeRigidboy();
		isInTheAir = true;
		EnterFaint(duration);
		ToggleCollider(enableCollider);
		// The callback is added, not replaced, and is removed once the character lands.
		OnFallOnGround += delegateOnFallOnGround;
		gameObject.GetComponent<ZombieAnimLogic>().OnAnimExplosion();
		return true;
	}
}
public partial class HumanLogic
{
	public void EnterHitRecovery(float faintTime, HitDegree hitDegree = HitDegree.mid, HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false)
	{
		// Hits weaker than hitDefense, or any hit while invulnerable, are ignored.
		if (hitDegree < hitDefense || invulnerable.Invulnerable)
		{
			return;
		}
		// A running faint isn't extended; only a fallen character plays the hit animation.
		if (inFaint)
		{
			if (isFallDown)
			{
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimHit(hitAnimWay, false, false));
			}
		}
		else
		{
			// The stun lasts faintTime times the multiplier, e.g. 0.5 s × 1 = 0.5 s. A multiplier
			// of zero or less skips the stun but still plays the hit.
			if (hitRecoverTimeMultiplier > 0)
			{
				EnterFaint(faintTime * hitRecoverTimeMultiplier);
			}
			ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimHit(hitAnimWay, false, false));
		}
	}
}
public partial class HumanLogic
{
    public HitDegree MyHitDegree
    {
        get { return hitDefense; }
        set { hitDefense = value; }
    }

    public override string CharacterName
    {
        get
        {
            return zombieName;
        }
    }
	protected Zombie zombieInstance;

	protected IMovable characterMove;
    protected BasicCharacterRangeAttack characterAttackable;
	protected IHealth characterHealth;
	protected IInvulnerable invulnerable;

	
    /// <summary>
    /// Captured in Awake and restored by ConstraintRigidbody.
    /// </summary>
    protected RigidbodyConstraints m_RigidboyContraints;

    protected Vector3 initScale;
    protected GenericCharacterBody characterBody;
    protected float initDrag;
    protected float initAngularDrag;
    protected bool isCalling;
}
public partial class HumanLogic
{
    [Header("Ball Hit")]
    public bool enableBallHitBuff;
	/// <summary>
	/// Health given on every ball hit while enableBallHitBuff is on.
	/// </summary>
	public int ballHitHealAmount = 2;
	public BattleEffect.BasicParam accelerateParam;
	protected IEffectable effectable;
}
public partial class HumanLogic
{
	/// <summary>
	/// Holds the zombie spawned by TurnIntoZombie.
	/// </summary>
	public GameObject transferredZombie;
	public bool canAffectPhysicalEffect = true;
	
	public HitDegree hitDefense = HitDegree.mid;
	/// <summary>
	/// Scales faint time in EnterHitRecovery; zero or less disables the stun.
	/// </summary>
	public float hitRecoverTimeMultiplier = 1;

    protected bool inFaint;
    protected bool isFallDown;
    [HideInInspector]
	public bool isInTheAir;
    protected float faintDuration;
    protected float lastEnterFaintTime;
    protected float resetColliderAfterFalldownTimer;
    /// <summary>
    /// Callback for the next landing; OnCollisionEnter clears it before running it.
    /// </summary>
    private Action<GameObject, CharacterPhysics> OnFallOnGround;

    /// <summary>
    /// Called with the human and its replacement zombie just before the human is destroyed.
    /// </summary>
    public Action<GameObject, GameObject> onHumanTransferToZombie;
}
public partial class HumanLogic
{
	public Rigidbody CurrentRigidbody
	{
		get 
		{
			return m_Rigidbody;
		}
	}
}

public partial class HumanLogic : CharacterPhysics
{
    public bool IsOnGround
    {
        // An exact float comparison, so it is true only at height exactly 0.
        get { return transform.position.y == 0; }
    }

	public Action<GameObject, CharacterPhysics> delegateOnFallOnGround
	{
        get { return OnFallOnGround; }
        set { OnFallOnGround = value; }
	}

    /// <summary>
    /// Angular drag is left as it is; only linear drag is removed.
    /// </summary>
    public virtual void FreeRigidboy()
    {
        m_Rigidbody.constraints = RigidbodyConstraints.None;
        m_Rigidbody.drag = 0;
    }

    public virtual void ConstraintRigidbody()
    {
        m_Rigidbody.constraints = m_RigidboyContraints;
        m_Rigidbody.drag = initDrag;
        m_Rigidbody.angularDrag = initAngularDrag;
    }

    /// <summary>
    /// Also zeroes velocity so the body stops where it landed.
    /// </summary>
    public virtual void FreezeRigidbody()
    {
        m_Rigidbody.velocity = Vector3.zero;
        m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
        m_Rigidbody.drag = initDrag;
        m_Rigidbody.angularDrag = initAngularDrag;
    }

    /// <summary>
    /// A missing collider is logged, so callers carry on.
    /// </summary>
    public virtual void ToggleCollider(bool enable)
    {
        try
        {
            m_Collider.enabled = enable;
        }
        catch (NullReferenceException e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Undoes airborne physics: collider on, Awake's constraints and drags back, and the body
    /// non-kinematic.
    /// </summary>
    private void ResetPhysics()
    {
		ToggleCollider(true);
		ConstraintRigidbody();
		CurrentRigidbody.isKinematic = false;
    }
}
public partial class HumanLogic
{
    public void OnBallHit(Collider ball, Vector3 position)
    {
        if (!enableBallHitBuff)
        {
            return;
        }
		ExecuteEvents.Execute<IHealth>(gameObject, null, (x, y) => x.OnHealed(ballHitHealAmount, HealingLevel.Low));
		// The speed effect is added only when absent, so repeated hits neither stack nor refresh
		// it; it is credited to the current player's hero.
		if (!effectable.ContainsEffect(BattleEffectName.accelerate))
		{
			var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, 
				Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
			effect.param = accelerateParam;
			effectable.Add(effect, false);
		}
    }

}
/// <summary>
/// A one-off knock-down trigger that removes itself when its object is disabled.
/// </summary>
public class KnockDownOnBounce : MonoBehaviour
{
	private Rigidbody m_RigidBody;

	void Awake()
	{
		m_RigidBody = GetComponent<Rigidbody>();
	}

	void OnDisable()
    {
        Destroy(this);
    }

    void OnCollisionEnter(Collision col)
    {
    	if (ExecuteEvents.CanHandleEvent<NormalBounceLogic>(col.collider.gameObject) && m_RigidBody != null)
    	{
    		// A squared speed of 25 means a speed of at least 5; the fall lasts 5 s and the
    		// collider stays on.
    		if (m_RigidBody.velocity.sqrMagnitude >= 25f)
    		{
				ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => x.FallDown(5, false, true, FallDownAnimWay.random));	
    		}
    	}
    }
}
