/*
 * Turns a pair of lights and a child particle effect on or off to match the lighting preset of the
 * current day moment. While enabled it listens to day-moment switches and stage starts;
 * SwitchToMoment fetches the preset for the moment from the global configuration and applies it
 * through PreviewLightingPreset, which subclasses can override. The static turned-on event is
 * reachable through an instance property.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class PointLightSourceLogic : MonoBehaviour, ISwitchToMoment {
	public Light coreLight;
	public Light edgeLight;
	protected ParticleSystem particleFX;
	protected LightingPreset currentLightingPreset;

	public static event Action<PointLightSourceLogic> OnPointLightTurnedOn;
	/// <summary>
	/// Both accessors act on the static event, so setting it through any instance replaces the
	/// handlers shared by all point lights.
	/// </summary>
	public Action<PointLightSourceLogic> delegateOnPointLightTurnedOn {
		get { return OnPointLightTurnedOn; }
		set { OnPointLightTurnedOn = value; }
	}

	protected virtual void OnEnable () {
		GlobalDayTimeController.OnDaymomentSwitched += SwitchToMoment;
		BattleController.OnStageStart += GameController_OnLevelStart;
	}
	protected virtual void OnDisable () {
		GlobalDayTimeController.OnDaymomentSwitched -= SwitchToMoment;
		BattleController.OnStageStart -= GameController_OnLevelStart;
	}

	void Awake () {
		// Picks the first ParticleSystem on this object or its children; with none, particle
		// handling is skipped.
		particleFX = GetComponentInChildren<ParticleSystem> ();
	}

	public virtual void SwitchToMoment (DayMoment moment, bool instantly) {
		currentLightingPreset = Singleton<GlobalConfiguration>.Instance.lightingPresetPool.GetLightingPreset (moment);
		PreviewLightingPreset (currentLightingPreset);
	}


	/// <summary>
	/// Particles follow the core light: they stop only when a core light exists and is off, so with
	/// no core light they always play.
	/// </summary>
	public virtual void PreviewLightingPreset (LightingPreset lightPreset) {
		if (coreLight != null)
			coreLight.enabled = lightPreset.pointLightData.enabled;
		if (edgeLight != null)
			edgeLight.enabled = lightPreset.pointLightData.enabled;
		if (particleFX != null) {
			if (coreLight != null && !coreLight.enabled)
				particleFX.Stop ();
			else
				particleFX.Play ();
		}
	}

	/// <summary>
	/// Empty hook for subclasses that need to react to a stage start.
	/// </summary>
	protected virtual void GameController_OnLevelStart (int curLevel) {
	}
}
