/*
 * Hides the listed particle objects during fever mode and shows them otherwise. The component
 * matches the current state when enabled and then follows OnEnterFever events.
 */
using UnityEngine;

public class ToggleParticleSystemInFeverMode : MonoBehaviour 
{
	public ParticleSystem[] particles;
	bool avaiable;

	void OnEnable()
	{
		HeroFeverManager feverManager = SingleInstance<BattleController>.Instance.feverManager;
		// With no fever manager, the method returns before subscribing, so no events are followed
		// until the next enable.
		if (feverManager == null) 
		{
			return;
		}

		Toggle(!feverManager.InFever);
		HeroFeverManager.OnEnterFever += HeroFeverManager_OnEnterFever;
	}

	void OnDisable()
	{
		HeroFeverManager.OnEnterFever -= HeroFeverManager_OnEnterFever;
	}


	void HeroFeverManager_OnEnterFever (bool enterFever)
	{
		Toggle(!enterFever);
	}

	void Toggle(bool active)
	{
		for (int i = 0; i < particles.Length; i++) 
		{
			// Null slots in the array are skipped.
			if (particles[i] != null) 
			{
				particles[i].gameObject.SetActive(active);
			}
		}
	}
}
