/*
 * Draws one flipper's heat bar. Each frame, while the flipper is not overheated, the shown heat
 * moves toward FlipperOverheatLogic.currentFlipperHeat at a fixed rate. The fill amount and
 * gradient color follow the shown heat divided by the threshold read in Start. An overheat-enter
 * event for the tracked flipper pins the bar full, with the gradient's end color, and Update stops
 * changing it until the exit event arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlipperHeatLogicUI : MonoBehaviour
{
	private Image heatBarBottom;

	private Image heatBarFill;

	private bool isOverheat;

	private float maxHeavValue = 1f;

	private float currentHeatValue;

	private float targetHeatValue;

	private float heatRatio;

	private float showHeatTextSpeed = 10f;

	public FlipperOverheatLogic flipperOverheatLogic;

	public Gradient heatColor;

	private void OnEnable()
	{
		FlipperOverheatLogic.OnFlipperOverheatEnter += HandleOnFlipperOverheatEnter;
		FlipperOverheatLogic.OnFlipperOverheatExit += HandleOnFlipperOverheatExit;
	}

	private void OnDisable()
	{
		FlipperOverheatLogic.OnFlipperOverheatEnter -= HandleOnFlipperOverheatEnter;
		FlipperOverheatLogic.OnFlipperOverheatExit -= HandleOnFlipperOverheatExit;
	}

	private void HandleOnFlipperOverheatExit(FlipperOverheatLogic flipper)
	{
		// The overheat events are static and fire for every flipper, so only the tracked one is
		// acted on.
		if (flipper.Equals(flipperOverheatLogic))
		{
			isOverheat = false;
		}
	}

	private void HandleOnFlipperOverheatEnter(FlipperOverheatLogic flipper)
	{
		if (flipper.Equals(flipperOverheatLogic))
		{
			isOverheat = true;
			heatBarFill.color = heatColor.Evaluate(1f);
			heatBarFill.fillAmount = 1f;
		}
	}

	private void Awake()
	{
		heatBarBottom = GetComponent<Image>();
		// The fill image is the Image on the first child, and the bottom image is on this object.
		heatBarFill = base.transform.GetChild(0).GetComponent<Image>();
	}

	private void Start()
	{
		if (flipperOverheatLogic == null)
		{
			// When no flipper is assigned, any FlipperOverheatLogic found in the scene is used.
			flipperOverheatLogic = Object.FindObjectOfType<FlipperOverheatLogic>();
		}
		try
		{
			// If no flipper exists, the NullReferenceException is logged and maxHeavValue stays at
			// 1.
			maxHeavValue = flipperOverheatLogic.flipperOverheatThreshold;
		}
		catch (System.NullReferenceException ex)
		{
			Debug.LogError(ex);
		}
		heatBarFill.color = heatColor.Evaluate(0f);
		heatBarFill.fillAmount = 0f;
	}

	private void Update()
	{
		if (!(flipperOverheatLogic != null) || isOverheat)
		{
			return;
		}
		targetHeatValue = flipperOverheatLogic.currentFlipperHeat;
		if (targetHeatValue != currentHeatValue)
		{
			int direction = ((!(targetHeatValue > currentHeatValue)) ? (-1) : 1);
			// Each frame moves the value by showHeatTextSpeed times deltaTime; for example, 10 ×
			// 0.02 gives 0.2.
			currentHeatValue += direction * showHeatTextSpeed * Time.deltaTime;
			// This clamps any overshoot. For example, current 0.9 and target 1 step to 1.1, and 1
			// × (1.1 − 1) > 0, so the value is set to 1.
			if (direction * (currentHeatValue - targetHeatValue) > 0f)
			{
				currentHeatValue = targetHeatValue;
			}
			// For example, a threshold of 5 and a shown heat of 2.5 give a ratio of 0.5, which is
			// a half-filled bar with the mid-gradient color.
			heatRatio = currentHeatValue / maxHeavValue;
			heatBarFill.fillAmount = heatRatio;
			heatBarFill.color = heatColor.Evaluate(heatRatio);
		}
	}
}
