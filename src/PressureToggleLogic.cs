/*
 * Toggle plate whose state flips each time an object on a valid layer enters, raising OnTriggered
 * or OnUntriggered. With canBeUntriggered false it becomes one-way. A positive triggerInterval
 * locks the plate after each toggle and shows DisabledMaterial until the lock ends.
 * playActiveEffectAndToggle plays an effect, then toggles after a wait. isTriggered is exposed
 * through IsTriggered, which the group controller reads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class PressureToggleLogic : MonoBehaviour {
    public bool canBeUntriggered = true;
    public float triggerInterval;
	public bool startTriggered;

	public Transform model; // the physical model of the pressure plate
	public MeshRenderer modelRenderer;
	public MeshRenderer indicatorRenderer;
	public Material UntriggeredMaterial;
	public Material TriggeredMaterial;
	public Material DisabledMaterial;

	public AudioClip sfx_toggled;

	public LayerMask validTriggerLayers;

	public UnityEvent OnTriggered;
	public UnityEvent OnUntriggered;
	Coroutine activation_coroutine;
	bool disabled;

	bool isTriggered;
	public bool IsTriggered {
		get { return isTriggered; }
		set { isTriggered = value; }
	}

	public ParticleSystem activation_fx;
	[Header ("Group Activation Effect")]
	public float activation_duration = 2.0f;

	/// <summary>
	/// Applies the start state without raising events and clears any lock left from before.
	/// </summary>
	void OnEnable() {
		disabled = false;
		if (startTriggered) {
			setPlateToTriggered ();
		} else {
			setPlateToUntriggered ();
		}

	}
	/// <summary>
	/// Resets to untriggered, so IsTriggered reads false while the plate is disabled.
	/// </summary>
	void OnDisable() {
		setPlateToUntriggered ();
	}

	void OnTriggerEnter(Collider other) {
		if (disabled) {
			return;
		}

		if (!other.gameObject.HasLayer(validTriggerLayers)) {
			return;
		}

		togglePlate ();

		// The lock starts even when a one-way plate did not change state.
		if (triggerInterval > 0) {
			StartCoroutine (triggerIntervalCoroutine ());
		}
	}

	public void togglePlate() {
        // The sound plays on every call, including when a triggered one-way plate stays triggered.
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_toggled);
		if (isTriggered) {
            if (canBeUntriggered)
            {
                // set to untriggered
                setPlateToUntriggered();
                OnUntriggered.Invoke();
            }
		} else {
			// set to triggered
			setPlateToTriggered ();
			OnTriggered.Invoke ();
		}
	}

	IEnumerator triggerIntervalCoroutine () {
		float timer = triggerInterval;
		// While set, OnTriggerEnter ignores entries; the visuals are restored from isTriggered
		// once the timer runs out.
		disabled = true;
		modelRenderer.material = DisabledMaterial;

		while (timer > 0f) {
			timer -= Time.deltaTime;
			yield return null;
		}

		disabled = false;
		if (isTriggered) {
			setPlateToTriggered ();
		} else {
			setPlateToUntriggered ();
		}
	}

	public void disablePlate() {
		// Stops the interval lock and any pending activation so neither can clear disabled later;
		// isTriggered is kept.
		StopAllCoroutines ();
		disabled = true;
		modelRenderer.material = DisabledMaterial;
	}
	public void enablePlate() {
		StopAllCoroutines ();
		disabled = false;
		if (isTriggered) {
			setPlateToTriggered ();
		} else {
			setPlateToUntriggered ();
		}
	}

	/// <summary>
	/// These helpers change state and visuals only; events are raised by togglePlate.
	/// </summary>
	void setPlateToUntriggered() {
		isTriggered = false;
		modelRenderer.material = UntriggeredMaterial;
		if (indicatorRenderer != null) {
			indicatorRenderer.material = UntriggeredMaterial;
		}
	}
	void setPlateToTriggered() {
		isTriggered = true;
		modelRenderer.material = TriggeredMaterial;
		if (indicatorRenderer != null) {
			indicatorRenderer.material = TriggeredMaterial;
		}
	}

	public void playActiveEffectAndToggle() {
		// A new call restarts the effect and wait instead of queuing a second toggle.
		if (activation_coroutine != null) {
			StopCoroutine (activation_coroutine);
		}
		activation_coroutine = StartCoroutine (playActiveEffectAndToggleCoroutine ());
	}

	IEnumerator playActiveEffectAndToggleCoroutine () {
		disabled = true;
		if (activation_fx != null) {
			activation_fx.Play ();
		}

		// Waits a fixed 2 seconds, during which the plate ignores entries.
		yield return new WaitForSeconds (2f);
		disabled = false;
		togglePlate ();
		activation_coroutine = null;
	}

}
