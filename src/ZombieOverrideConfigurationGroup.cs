/*
 * In Awake, gives every AbstractCharacterLogic under this object, including one on the object
 * itself, a ZombieOverrideConfiguration that refers to this group's data.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZombieOverrideConfigurationGroup : MonoBehaviour
{
	public ZombieOverrideConfigurationData data;

	void Awake()
	{		
		// This runs once, so characters added later get no configuration from here.
		List<AbstractCharacterLogic> zombies = new List<AbstractCharacterLogic>(GetComponentsInChildren<AbstractCharacterLogic>());
		for(int i = 0; i < zombies.Count; i++)
		{
			AbstractCharacterLogic z = zombies[i];
			ZombieOverrideConfiguration cfg  = z.gameObject.AddComponent<ZombieOverrideConfiguration>();
			cfg.data = this.data;
		}
	}
}
