/*
 * Carries override data; on death it removes only this component.
 */
using UnityEngine;

public class ZombieOverrideConfiguration : MonoBehaviour, IDeath
{
	public ZombieOverrideConfigurationData data;
	
	public void OnDeath(int deadWay = 0, bool random = true)
	{
		Destroy(this);
	}

	public void OnDisappear()
	{
	}
}
