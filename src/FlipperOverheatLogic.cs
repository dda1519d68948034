/*
 * Tracks heat for one flipper slot. Each press on m_Slot adds heat, and the amount grows once
 * rapid presses pass a threshold, while heat cools in every frame that is not overheated. Crossing
 * the limit clamps the heat, releases the flipper, starts a timed overheat with smoke, and raises
 * events. During overheat, presses add nothing and the paddle stays red. On exit, cooling runs six
 * times faster for a short while. Above 40% heat the paddle flashes between black and red, and the
 * flashes get faster as the heat rises.
 */
using UnityEngine;
using System;

public class FlipperOverheatLogic : MonoBehaviour {
	public float overheatTime = 4f;
	public float flipperOverheatThreshold = 10f;
	public float baseClickFlipperHeat = 0.5f;
	public float clickAccumulateMaxTime = 1.5f;
	public int clickAmountAccumulateThreshold = 5;
	public float clickAccumulateHeatMultiplier = 0.1f;
	public float baseFlipperCoolingSpeed = 2f;
	public float flipperCoolingMultilier = 1f;
	public ShipItemSlot m_Slot;

	public float currentFlipperHeat;
	private float lastClickFlipperTime = -99;
	private bool isOverHeat;
	private int currentClickAmountAccumulate;
	private float exitoverheatTime = 2;
	private float exitOverheatTimer;
	private float overHeatTimer;
	private float overHeatDegree;
	private float currentFlipperFlashTime;
	public float maxFlipperFlashTime = 0.2f;
	private float flipperFlashTimer;
	public FlipperPaddleLogic flipperPaddle;
	private FlipperPhysicalLogic flipper;
	private bool doFlash = true;
	private ParticleSystem flipperOverheatSmoke;
	private Color currentFlipperColor;

	public static event Action<FlipperOverheatLogic> OnFlipperOverheatEnter;
	public static event Action<FlipperOverheatLogic> OnFlipperOverheatExit;

	private void OnEnable() {
		FlipperPhysicalLogic.OnFlipperPressed += HandleOnFlipperPressed;
	}

	private void OnDisable() {
		FlipperPhysicalLogic.OnFlipperPressed -= HandleOnFlipperPressed;
	}

	/// <summary>
	/// With a threshold of 5 and a multiplier of 0.1, the 8th accumulated click gives 1.3, so the
	/// click adds 0.5 × 1.3 = 0.65 heat.
	/// </summary>
	float ClickHeatMultiplier { get { return currentClickAmountAccumulate <= clickAmountAccumulateThreshold ? 1 : 1 + (currentClickAmountAccumulate - clickAmountAccumulateThreshold) * clickAccumulateHeatMultiplier; } }
	float CurrentClickFlipperHeat { get { return baseClickFlipperHeat * ClickHeatMultiplier; } }
	float CurrentFlipperCoolingSpeed { get { return baseFlipperCoolingSpeed * flipperCoolingMultilier; } }

	// Use this for initialization
	void Start() {
		flipper = GetComponent<FlipperPhysicalLogic>();
		// Requires a child named ParticlePropSmoke and a paddle on the first grandchild.
		flipperOverheatSmoke = transform.Find("ParticlePropSmoke").GetComponent<ParticleSystem>();
		flipperPaddle = transform.GetChild(0).GetChild(0).GetComponent<FlipperPaddleLogic>();
		currentFlipperFlashTime = maxFlipperFlashTime;
	}

	// Update is called once per frame
	void Update() {
		if (!isOverHeat) {
			if (flipperPaddle != null) {
				overHeatDegree = currentFlipperHeat / flipperOverheatThreshold;
				if (overHeatDegree > 0.4f) {
					// The flash half-period shrinks as heat rises, for example 0.5 s at 50% and
					// 0.1 s at 90%. The 0.99 cap keeps it at no less than 0.01 s.
					currentFlipperFlashTime = (1 - Math.Min(overHeatDegree, 0.99f));
				}
			}

			if (overHeatDegree > 0.4f) {
				if (flipperFlashTimer > 0) {
					flipperFlashTimer -= Time.deltaTime;
					float degree = 1f - flipperFlashTimer / currentFlipperFlashTime;
					degree = Mathf.Clamp(degree, 0, 1);
					for (int i = 0; i < flipperPaddle.Renderers.Length; i++) {
						if (doFlash) {
							currentFlipperColor = Color.Lerp(Color.black, Color.red, degree);
						} else {
							currentFlipperColor = Color.Lerp(Color.red, Color.black, degree);
						}
						flipperPaddle.Renderers[i].material.color = currentFlipperColor;
					}
				} else if (flipperFlashTimer <= 0) {
					doFlash = !doFlash;
					flipperFlashTimer = currentFlipperFlashTime;
				}

			} else {
				for (int i = 0; i < flipperPaddle.Renderers.Length; i++) {
					currentFlipperColor = Color.white;
					flipperPaddle.Renderers[i].material.color = currentFlipperColor;
				}
			}


			// The boosted cooling ends once the timer drops below zero, which then restores the
			// multiplier to 1.
			if (exitOverheatTimer > 0) {
				exitOverheatTimer -= Time.deltaTime;
			} else if (exitOverheatTimer < 0) {
				exitOverheatTimer = 0;
				flipperCoolingMultilier = 1;
			}
			if (currentFlipperHeat > 0) {
				CoolDownFlipper();
			}
			if (currentClickAmountAccumulate > 0) {
				// The click streak resets after clickAccumulateMaxTime seconds without a press.
				if (Time.time - lastClickFlipperTime > clickAccumulateMaxTime) {
					currentClickAmountAccumulate = 0;
				}
			}

		} else {
			if (flipperPaddle != null) {
				overHeatDegree = 1;
				for (int i = 0; i < flipperPaddle.Renderers.Length; i++) {
					flipperPaddle.Renderers[i].material.color = Color.red;
				}
			}
			if (overHeatTimer > 0) {
				overHeatTimer -= Time.deltaTime;
			} else if (overHeatTimer < 0) {
				// Overheat ends on the frame after the timer goes negative, so it lasts a little
				// more than overheatTime.
				overHeatTimer = 0;
				ExitOverHeat();
			}
		}
	}

	void AddHeat() {
		currentClickAmountAccumulate++;
		lastClickFlipperTime = Time.time;
		currentFlipperHeat += CurrentClickFlipperHeat;
		if (currentFlipperHeat > flipperOverheatThreshold) {
			// Clamping means cooling starts from exactly the threshold. At 2 per second, a
			// threshold of 10 takes 5 s to cool, or about 0.83 s at the post-overheat rate of 12.
			currentFlipperHeat = flipperOverheatThreshold;
			EnterOverHeat();
		}
	}

	void CoolDownFlipper() {
		currentFlipperHeat -= CurrentFlipperCoolingSpeed * Time.deltaTime;
		if (currentFlipperHeat < 0) {
			currentFlipperHeat = 0;
		}
	}

	void EnterOverHeat() {
		isOverHeat = true;
		flipper.ReleaseFlipper(m_Slot);
		overHeatTimer = overheatTime;
		OnFlipperOverheatEnter?.Invoke(this);
		flipperOverheatSmoke.Play();
	}

	void ExitOverHeat() {
		isOverHeat = false;
		overHeatTimer = 0;
		exitOverheatTimer = exitoverheatTime;
		flipperCoolingMultilier = 6;
		OnFlipperOverheatExit?.Invoke(this);
		flipperOverheatSmoke.Stop();
	}

	void HandleOnFlipperPressed(FlipperPhysicalLogic sender, ShipItemSlot slot) {
		// The event is static and shared by all flippers, so each instance reacts only to its own
		// slot.
		if (slot != m_Slot) {
			return;
		}
		if (!isOverHeat) {
			AddHeat();
		}
	}



}
