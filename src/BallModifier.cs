/*
 * Base for skill items that sit under a pinball. Awake finds the parent PinballGameLogic and its
 * PinballPhysicalLogic and hooks the landing event, and the fever methods switch a temporary
 * boosted state on that ball. EnterFever moves the ball to the zombie-ignoring layer, adds three
 * attribute modifiers and shows a trigger child, and ExitFever undoes each of these with the same
 * modifier instances. A ball that lands while a global fever is running is pulled into fever, so
 * it joins a fever it missed. Subclasses override the empty hit, damage and charge hooks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier : SkillLogic, IFeverable
{
	public LayerMask hitLayer;
	public bool ignoreNormalBounceBallHitModifier;

	// what modifier belong to
	protected PinballGameLogic pinballGameLogic;
	public PinballGameLogic MyBall {
		get {
			return pinballGameLogic;
		}
	}

	protected PinballPhysicalLogic pinballPhysicLogic;
	public PinballPhysicalLogic MyBallPhysic {
		get {
			return pinballPhysicLogic;
		}
	}

	protected Vector3 tempPinballPosition;

	protected bool inFever = false;
	protected bool isPaused = false;

	protected AudioSource m_Audio;

	protected AttributeModifier feverBallSpeedMod;
	protected AttributeModifier feverBallRadiusMod;
	protected AttributeModifier feverBallDensityMod;

	protected LayerMask ballLayer;
	protected LayerMask ingoreZombieBallLayer;

	protected BallModifierFeverModeTrigger feverTrigger;

	protected virtual void Awake() {
		// GetComponentInParent means the modifier must sit at or under an object carrying
		// PinballGameLogic; otherwise the GetComponent call below throws a null reference.
		pinballGameLogic = GetComponentInParent<PinballGameLogic>();
		// Subscribes in Awake, unsubscribes in every OnDisable and resubscribes in OnEnable, so
		// the landing handler stays attached across disable and re-enable cycles.
		pinballPhysicLogic = pinballGameLogic.GetComponent<PinballPhysicalLogic>();
		pinballPhysicLogic.onLandOnGround += OnPinballLandOnGround;

		// These are created once and kept so ExitFever can remove the exact instances EnterFever
		// added. Speed uses linear multiplication by 1.3, while radius and density use the Equal
		// algorithm type with 1.5 and 0.4.
		feverBallSpeedMod = new AttributeModifier(1.3f, AttributeModifierAlgorithmType.LinearMultiplication);
		feverBallRadiusMod = new AttributeModifier(1.5f, AttributeModifierAlgorithmType.Equal);
		feverBallDensityMod = new AttributeModifier(0.4f, AttributeModifierAlgorithmType.Equal);

		// NameToLayer returns a layer index, not a bit mask, which is the form the
		// gameObject.layer assignments in EnterFever and ExitFever need.
		ballLayer = LayerMask.NameToLayer("Pinball");
		ingoreZombieBallLayer = LayerMask.NameToLayer("IgnoreZombiePinball");

		m_Audio = GetComponent<AudioSource>();
	}

	protected virtual void OnEnable() {
		if(pinballPhysicLogic != null) {
			// Removing before adding keeps exactly one subscription, because OnEnable also runs
			// right after Awake, which has already subscribed.
			pinballPhysicLogic.onLandOnGround -= OnPinballLandOnGround;
			pinballPhysicLogic.onLandOnGround += OnPinballLandOnGround;
		}
	}

	protected virtual void OnDisable() {
		// A modifier that is disabled and then re-enabled always comes back unpaused.
		isPaused = false;

		if(pinballGameLogic != null) {
			pinballGameLogic.GetComponent<PinballPhysicalLogic>().onLandOnGround -= OnPinballLandOnGround;
		}
	}
	
	protected virtual void Update() {

	}

	public virtual void DecorateDamageToTarget(ref CalculatedDamageData data, GameObject target) {
	}

	public virtual void OnExecuteTarget(GameObject target) {
	}

	public virtual void HitTarget(GameObject target) {
		
	}

	protected virtual void playAudio(AudioClip clip) {
		if(m_Audio != null) {
			AudioManager.PlayAudio(m_Audio, clip);
		}
		else {
			// The error is logged only when the audio genre allows low-degree logs; otherwise the
			// clip is simply not played.
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.AUDIO, DebugLogUtility.Degree.LOW))
				Debug.LogErrorFormat("{0} tried to play audio clip but is missing an AudioSource", gameObject.name);
		}
	}

	protected virtual void playAudio(AudioClip[] clips) {
		if(m_Audio != null) {
			AudioManager.PlayAudio(m_Audio, clips);
		}
		else {
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.AUDIO, DebugLogUtility.Degree.LOW))
				Debug.LogErrorFormat("{0} tried to play audio clip but is missing an AudioSource", gameObject.name);
		}
	}

	/// <summary>
	/// Raises the pinball on ground event.
	/// </summary>
	/// <param name="pinballPhysic">Pinball physic.</param>
	protected virtual void OnPinballLandOnGround(PinballPhysicalLogic pinballPhysic) {
		// In fever, the ball is re-levelled on every landing. Otherwise, a ball that lands while
		// the battle's fever manager reports fever calls EnterFever with 99.
		if(inFever) {
			SetPinballPhysicInFever(true, pinballPhysic);
		}
		else if(SingleInstance<BattleController>.Instance.feverManager.InFever) {
			EnterFever(99f);
		}
	}

	protected virtual void SetPinballPhysicInFever(bool enterFever, PinballPhysicalLogic pinballPhysic) {
		if(enterFever) {
			Quaternion pinballRot = pinballPhysic.transform.rotation;
			Vector3 eulerRot = pinballRot.eulerAngles;
			// Only the yaw is kept: for example, euler (10, 45, 5) becomes (0, 45, 0).
			// ApplyBallPhysicalAttributes then re-reads the attributes, which is how added or
			// removed modifiers take effect.
			eulerRot.x = eulerRot.z = 0f;
			pinballPhysic.transform.rotation = Quaternion.Euler(eulerRot);
		}

		pinballPhysic.ApplyBallPhysicalAttributes();
	}

	/// <summary>
	/// 實現 IFeverable.
	/// 注意:這邊的SurvivalMode 不用檢查,Fever 端會處理
	/// </summary>
	/// <param name="_chargeValue">Charge value.</param>
	public virtual void AddCharge(int _chargeValue) {
		
	}

	public virtual void SetPause(bool _isPaused) {
		isPaused = _isPaused;
	}

	public void AddDuration(float time) {
		
	}

	/// <summary>
	/// 實現 IFeverable.
	/// </summary>
	/// <param name="duration">Duration.</param>
	public virtual void EnterFever(float duration = 99f) {
		// The inFever guard makes repeated calls harmless, so each fever modifier is added only
		// once per fever.
		if(!inFever) {
			inFever = true;

			if(pinballGameLogic != null) {
				pinballGameLogic.gameObject.layer = ingoreZombieBallLayer;

				pinballPhysicLogic.MaxSpeedAttribute.AddModifier(feverBallSpeedMod);
				pinballPhysicLogic.RadiusAttribute.AddModifier(feverBallRadiusMod);
				pinballPhysicLogic.DensityAttribute.AddModifier(feverBallDensityMod);

				// 如果已經落地了, 就當作剛碰觸地面處理
				if(pinballPhysicLogic.IsOnGround) {
					SetPinballPhysicInFever(true, pinballPhysicLogic);
				}

				// The gameObject null check also catches a trigger whose object Unity has
				// destroyed. In that case a new trigger is loaded from Resources and parented
				// under this modifier; if the prefab is missing, no trigger is made.
				if(feverTrigger == null || feverTrigger.gameObject == null) {
					GameObject fxFeverTriggerPrefab = Resources.Load<GameObject>("Prefabs/Items/FeverModBallTrigger");
					if(fxFeverTriggerPrefab != null) {
						GameObject fxFeverTriggerInstance = Instantiate(fxFeverTriggerPrefab, transform);
						feverTrigger = fxFeverTriggerInstance.GetComponent<BallModifierFeverModeTrigger>();
						feverTrigger.SetOwner(this);
					}
				}
				else {
					feverTrigger.gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// 實現 IFeverable.
	/// </summary>
	public virtual void ExitFever() {
		if(inFever) {
			inFever = false;

			if(pinballGameLogic != null) {
				pinballGameLogic.gameObject.layer = ballLayer;

				pinballPhysicLogic.MaxSpeedAttribute.RemoveModifier(feverBallSpeedMod);
				pinballPhysicLogic.RadiusAttribute.RemoveModifier(feverBallRadiusMod);
				pinballPhysicLogic.DensityAttribute.RemoveModifier(feverBallDensityMod);
				// Called with false, so the rotation is left as it is and only the attributes are
				// reapplied without the fever modifiers.
				SetPinballPhysicInFever(false, pinballPhysicLogic);

				if(feverTrigger != null && feverTrigger.gameObject != null) {
					feverTrigger.gameObject.SetActive(false);
				}
			}
		}
	}

	public bool InFever {
		get {
			return inFever;
		}
	}
}
