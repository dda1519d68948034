/*
 * Blends the scene's ambient light, camera background, main directional light and fog toward this
 * zone's settings. Start hides the zone's mesh and keeps its collider off until the map raises
 * OnMapInitialized. beginTransition runs transition as a coroutine on the current map's zone
 * handler, first stopping whatever that handler was running. transition calls setEnvironment each
 * frame with a growing fraction of transitionTime, and the static field records which zone is
 * transitioning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapZone : MonoBehaviour {
	private static MapZone activeTransitioningMapZone;
	[Header                ("Basic Info")]
	public float           transitionTime;
	[Header                ("Lighting and Environment")]
	public bool            changeLighting;
	public Color           myCameraSkyColor, mySkyColor, myEquatorColor, myGroundColor;
	public Light           myDirectionalLight;
	private Light          directionalLight;
	[Header                ("Fog")]
	public Color           fogColor;
	public FogMode         fogMode;
	[Header                ("FogMode Linear")]
	public float           fogStart;
	public float           fogEnd;
	[Header                ("FogMode Exponential")]
	public float           fogDensity;
	private Camera         cameraRef;

	void Start() {
		GetComponent<MeshRenderer>().enabled = false;
		GetComponent<Collider>().enabled     = false;
		// Subscribes to a static event; the handler removes itself, so the collider is enabled
		// once.
		Map.OnMapInitialized += onMapInitialized;
		cameraRef = SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<Camera>();
	}
	private void onMapInitialized(Map map) {
		GetComponent<Collider>().enabled = true;
		Map.OnMapInitialized            -= onMapInitialized;
	}
	public void beginTransition() {
		// Transitions run on the shared handler, so stopping its coroutines cancels any earlier
		// zone's blend before this one starts.
		SingleInstance<MapManager>.Instance.currentMap.mapZoneHandler.StopAllCoroutines();
		directionalLight = SingleInstance<MapManager>.Instance.currentMap.mainLight.gameObject.GetComponent<Light>();
		if(activeTransitioningMapZone != null)
		activeTransitioningMapZone.StopCoroutine(transition());
		activeTransitioningMapZone = this;
		SingleInstance<MapManager>.Instance.currentMap.mapZoneHandler.StartCoroutine(transition());
	}
	public IEnumerator transition() {
		float tTime = 0;
		cameraRef = SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<Camera>();
		// Nothing is blended when changeLighting is off or transitionTime is 0, which also avoids
		// dividing by zero.
		while(tTime < transitionTime && changeLighting) {
			// While the 3D model handler flag is set, the blend pauses and tTime doesn't advance,
			// so paused frames don't count toward transitionTime. Time.deltaTime is scaled time.
			if(!SingleInstance<MapManager>.Instance.currentMap.mapZoneHandler.is3dModelHandlerActive) {
				setEnvironment (tTime / transitionTime);
				tTime += Time.deltaTime;
			}
			yield return null;
		}
		if(activeTransitioningMapZone == this)
			activeTransitioningMapZone = null;
	}
	/// <summary>
	/// Each call lerps from the current values, not from fixed start values, so results compound:
	/// two calls at 0.5 move a setting 75% of the way to its target.
	/// </summary>
	public void setEnvironment(float time) {
		RenderSettings.        ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, mySkyColor, time);
		RenderSettings.        ambientEquatorColor = Color.Lerp(RenderSettings.ambientEquatorColor, myEquatorColor, time);
		RenderSettings.        ambientGroundColor = Color.Lerp (RenderSettings.ambientGroundColor, myGroundColor, time);
		RenderSettings.        ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, mySkyColor, time);
		// Use cameraRef.BackgroundColor to change skyColor;
		cameraRef.backgroundColor = Color.Lerp(cameraRef.backgroundColor, myCameraSkyColor, time);
		directionalLight.		  color = Color.Lerp(directionalLight.color, myDirectionalLight.color, time);
		directionalLight.		  intensity = Mathf.Lerp(directionalLight.intensity, myDirectionalLight.intensity, time);
		directionalLight.		  bounceIntensity = Mathf.Lerp(directionalLight.bounceIntensity, myDirectionalLight.bounceIntensity, time);
		directionalLight.transform.rotation = Quaternion.Slerp(directionalLight.transform.rotation, myDirectionalLight.transform.rotation, time);
		RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, fogColor, time);
		RenderSettings.        fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, fogStart, time);
		RenderSettings.        fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, fogEnd, time);
		RenderSettings.        fogDensity = Mathf.Lerp(RenderSettings.fogDensity, fogDensity, time);
	}
}
