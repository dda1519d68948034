/*
 * Pressure plate that raises OnTriggered when an object on a valid layer steps on it and stays
 * pressed while anything remains and for at least triggerInterval. animationCoroutine presses the
 * plate, fires the trigger, counts it and waits; objectsOnPlateCoroutine periodically recounts
 * occupants with an overlap box and overwrites objectsOnPlate, the count both coroutines share
 * with the trigger callbacks. Two running flags keep each coroutine from starting twice.
 * maxTriggerCount caps presses, negative meaning unlimited, and once reached the plate shows
 * MaximumTriggerMaterial.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class PressurePlateLogic : MonoBehaviour {

	public bool startDisabled;
	/// <summary>
	/// Static, so the recount period is shared by every plate.
	/// </summary>
	public static float objectsOnPlateCheckTimer = 0.25f;

	public float triggerInterval;

	int triggerCount;
	public Transform model; // the physical model of the pressure plate
	public MeshRenderer modelRenderer;
	public Transform UntriggeredState;
	public Transform TriggeredState;

	public Material UntriggeredMaterial;
	public Material TriggeredMaterial;
	public Material MaximumTriggerMaterial;

	public AudioClip sfx_pressed;
	public AudioClip sfx_unpressed;

	public LayerMask validTriggerLayers;

	public UnityEvent OnTriggered;

	int objectsOnPlate;
	bool coroutineRunning;
	bool objCoroutineRunning;
	bool disabled;

	float animationTimer;

	void Start() {
		if (startDisabled) {
			disablePlate ();
		}
	}

	void OnEnable() {
		coroutineRunning = false;
		objectsOnPlate = 0;
		setPlateToUntriggered ();
	}
	void OnDisable() {
		coroutineRunning = false;
		objCoroutineRunning = false;
		objectsOnPlate = 0;
		setPlateToUntriggered ();
	}


	void OnTriggerEnter(Collider other) {
		if (disabled) {
			return;
		}

		// With the default -1 there is no cap; with 3, entries after the third press are ignored.
		if (maxTriggerCount >= 0 && triggerCount >= maxTriggerCount) {
			return;
		}

		if (!other.gameObject.HasLayer (validTriggerLayers)) {
			return;
		}

		// Counted even while already pressed, which keeps the current press held down.
		objectsOnPlate++;

		if (!coroutineRunning) {
			StartCoroutine (animationCoroutine ());
		}
		if (!objCoroutineRunning) {
			StartCoroutine (objectsOnPlateCoroutine ());
		}
	}

	void OnTriggerExit(Collider other) {

		if (!other.gameObject.HasLayer (validTriggerLayers)) {
			return;
		}

		// Guards against going negative, since the periodic recount may already have lowered the
		// count.
		if (objectsOnPlate > 0) {
			objectsOnPlate--;
		}
	}

	IEnumerator animationCoroutine() {

		coroutineRunning = true;

		animationTimer = 0f;
		model.position = TriggeredState.position;
		model.rotation = TriggeredState.rotation;
		modelRenderer.material = TriggeredMaterial;

		AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_pressed);

		invokeTrigger();
		triggerCount++;

		// Example with triggerInterval 1: an object leaving at 0.3 s still releases at 1 s; one
		// staying 5 s holds the plate until it leaves.
		while (animationTimer < triggerInterval || objectsOnPlate > 0) {
			animationTimer += Time.deltaTime;
			yield return null;
		}

		setPlateToUntriggered ();

		AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_unpressed);

		coroutineRunning = false;
	}

	IEnumerator objectsOnPlateCoroutine() {
		objCoroutineRunning = true;

		// Three slots means at most three occupants are counted per check.
		Collider[] results = new Collider[3];
		int NonNullCount = 0;
		while (objectsOnPlate > 0) {
			yield return new WaitForSeconds (objectsOnPlateCheckTimer);
			NonNullCount = 0;
			// Half extents of 0.5 make an axis-aligned one-unit cube centred on the plate.
			Physics.OverlapBoxNonAlloc (transform.position, Vector3.one*0.5f, results, Quaternion.identity, validTriggerLayers);
			for (int i = 0; i < results.Length; i++) {
				if (results [i] != null && results[i].gameObject.activeSelf) {
					NonNullCount++;
				}
				// Slots are cleared because the non-allocating call only writes the colliders it
				// finds, so stale entries would otherwise be counted again.
				results [i] = null;
			}
			// When the recount reaches zero this loop ends and the animation loop can release the
			// plate.
			objectsOnPlate = NonNullCount;
		}

		objCoroutineRunning = false;
	}

	public int maxTriggerCount = -1;
	public float triggerDelay = -1f;

	public void invokeTrigger() {
		// With a positive delay the event fires later, while triggerCount has already been
		// incremented by the caller.
		if (triggerDelay > 0) {
			StartCoroutine (delayInvoke ());
		} else {
			OnTriggered.Invoke ();
		}
	}
	IEnumerator delayInvoke() {
		float timer = triggerDelay;
		while (timer > 0f) {
			timer -= Time.deltaTime;
			yield return null;
		}
		OnTriggered.Invoke ();
	}

	public void disablePlate() {
		// Also stops any pending delayed invoke, so a delayed trigger is dropped; the model is
		// left where it is.
		StopAllCoroutines ();
		objectsOnPlate = 0;
		coroutineRunning = false;
		objCoroutineRunning = false;
		disabled = true;
		modelRenderer.material = MaximumTriggerMaterial;
	}
	public void enablePlate() {
		disabled = false;
		setPlateToUntriggered ();
	}

	void setPlateToUntriggered() {
		animationTimer = triggerInterval;
		model.position = UntriggeredState.position;
		model.rotation = UntriggeredState.rotation;
		// Picks the maximum material once triggerCount reaches a non-negative cap, e.g. cap 2
		// after two presses.
		if (triggerCount < maxTriggerCount || maxTriggerCount < 0) {
			modelRenderer.material = UntriggeredMaterial;
		} else {
			modelRenderer.material = MaximumTriggerMaterial;
		}
	}
}
