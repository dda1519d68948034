/*
 * Moves the object back and forth on its y axis without end using iTween, where each leg's
 * oncomplete starts the opposite leg.
 */
using UnityEngine;

public class FloatUpAndDown : MonoBehaviour {
	public float time = 1.0f;
	public float timeVariance = 0.1f;
	public float distance = 10f;
	public float distanceVariance = 0.1f;
	public bool ignoreTimeScale = false;

	void OnEnable() {
		// Randomises once per enable within ±variance: distance 10 with variance 0.1 lands in
		// 9.9–10.1.
		distance = distance - distanceVariance + Random.Range (0f, distanceVariance * 2);
		time = time - timeVariance + Random.Range(0f, timeVariance * 2);
		
		MoveDown();
	}

	void MoveDown() {
		iTween.MoveBy (gameObject, iTween.Hash ("y", distance, "time", time, "easeType", iTween.EaseType.linear, "oncomplete", "MoveUp", "ignoretimescale", ignoreTimeScale));
	}
	
	void MoveUp() {
		iTween.MoveBy (gameObject, iTween.Hash ("y", -distance, "time", time, "easeType", iTween.EaseType.linear, "oncomplete", "MoveDown", "ignoretimescale", ignoreTimeScale));
	}
}
