/*
 * Stops the bonfire's audio and hides its fire particles whenever the global day controller
 * switches to a moment that does not support light, and restarts both otherwise. It listens only
 * while enabled, subscribing in OnEnable and unsubscribing in OnDisable.
 */
using UnityEngine;

public class BonfireLogic : MonoBehaviour, ISwitchToMoment
{
	public Light m_Light;

	protected AudioSource m_Audio;

	public ParticleSystem fx_fire;

	public float breathPeriod = 2;
	public float breathDiff = 0.2f;
	
	float baseRange;
	float breathRangeStart;
	float breathRangeEnd;
	bool isZoomIn;
	float breathTimer;
	float breathProgress;

	Collider m_Collider;

	void OnEnable () {
		GlobalDayTimeController.OnDaymomentSwitched += SwitchToMoment;
	}

	void OnDisable () {
		GlobalDayTimeController.OnDaymomentSwitched -= SwitchToMoment;
	}

	void Awake () {
        m_Audio = GetComponent<AudioSource> ();
        // Without an assigned effect, the first ParticleSystem on this object or its children is
        // used.
        if (fx_fire == null) {
            fx_fire = GetComponentInChildren<ParticleSystem> ();
        }

		breathTimer = breathPeriod;
		if (m_Light != null) {
			baseRange = m_Light.range;	
		}

		// Needs a Collider on this object; it is switched off here.
		m_Collider = GetComponent<Collider> ();
		m_Collider.enabled = false;
	}

	public void SwitchToMoment (DayMoment moment, bool instantly) {
		if (!GlobalDayTimeController.DoesDayMomentSupportLight (moment)) {
			if (m_Audio != null) {
                m_Audio.Stop ();
            }
            if (fx_fire != null) {
                fx_fire.gameObject.SetActive (false);
            }
		} else {
            if (m_Audio != null) {
                m_Audio.Play ();
            }
            if (fx_fire != null) {
                fx_fire.gameObject.SetActive (true);
            }
		}
	}
}
