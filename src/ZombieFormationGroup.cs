/*
 * While enabled, subscribes to the spawn event of the IZombieSpawner on this GameObject and to the
 * static ZombiePhaseGroup.OnSpawnZombie, and holds a Formation set in the inspector.
 */
using UnityEngine;

public class ZombieFormationGroup : MonoBehaviour
{
	public Formation formation;
	private IZombieSpawner zombieSpawner;
#region Mono
	void Awake()
	{
		zombieSpawner = GetComponent<IZombieSpawner>();
	}
	void OnEnable()
	{
		if(zombieSpawner != null)
		{
			IZombieSpawner toNotify = zombieSpawner;
			toNotify.delegateOnZombieSpawned += OnZombieSpawned;
		}
		ZombiePhaseGroup.OnSpawnZombie += ZombiePhaseGroup_OnSpawnZombie;
	}
	
	/// <summary>
	/// Unsubscribes both handlers so the static event stops referencing this component once it is
	/// disabled.
	/// </summary>
	void OnDisable()
	{
		if(zombieSpawner != null)
		{
			IZombieSpawner toNotify = zombieSpawner;
			toNotify.delegateOnZombieSpawned -= OnZombieSpawned;
		}
		ZombiePhaseGroup.OnSpawnZombie -= ZombiePhaseGroup_OnSpawnZombie;
	}
#endregion

	void ZombiePhaseGroup_OnSpawnZombie(ZombiePhaseGroup zombiePhaseGroup, GameObject zombie)
    {

	}

	//僵尸产生事件
	void OnZombieSpawned(IZombieSpawner zombieSpawner, GameObject zombie)
	{

	}
}
