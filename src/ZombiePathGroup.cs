/*
 * Assigns a path to each zombie that spawns, from the spawner found on this object or its children
 * or from a ZombiePhaseGroup on this same GameObject, and sets whether the zombie patrols back and
 * forth. The single path is used unless multi_path has entries, in which case one of those is
 * picked at random for each zombie.
 */
using System;
using UnityEngine;
public class ZombiePathGroup : MonoBehaviour
{
	//僵尸的路径，用于设置double路径点，
	public CustomPath path;
	//多条路径，如果设置，每个僵尸就会随机选择一条路径
	public CustomPath[] multi_path;
	//巡逻模式，是否按照路径往返运动
	public bool patrolAlongPath;

	private IZombieSpawner zombieSpawner;
	void Awake()
	{
		zombieSpawner = GetComponentInChildren<IZombieSpawner>();
	}
    
	void OnEnable()
	{
        if (zombieSpawner != null)
        {
            IZombieSpawner toNotify = zombieSpawner;
            toNotify.delegateOnZombieSpawned += OnZombieSpawned;
        }
		ZombiePhaseGroup.OnSpawnZombie += ZombiePhaseGroup_OnSpawnZombie;
	}
	
	void OnDisable()
	{
        if (zombieSpawner != null)
        {
            IZombieSpawner toNotify = zombieSpawner;
            toNotify.delegateOnZombieSpawned -= OnZombieSpawned;
        }
		ZombiePhaseGroup.OnSpawnZombie -= ZombiePhaseGroup_OnSpawnZombie;
	}

	void ZombiePhaseGroup_OnSpawnZombie(ZombiePhaseGroup zombiePhaseGroup, GameObject zombie)
    {
		//如果发起事件的是这个路径点组件，并且绑定的路径不为空
		if (zombiePhaseGroup.gameObject == this.gameObject && path != null)
        {
			IPathMovable movable = zombie.GetComponent<IPathMovable>();
			if (multi_path == null || multi_path.Length == 0)
			{
				movable.SetPath(path);
			}
			else
			{
				//如果有多条路径，每个僵尸就会随机选择一条路径
				int i = UnityEngine.Random.Range(0, multi_path.Length);
				// Random.Range with int arguments excludes the maximum, so three paths give index
				// 0, 1 or 2.
				movable.SetPath(multi_path[i]);
			}
			//是否按照路径往返运动
			movable.PatrolAlongPath = patrolAlongPath;
        }
    }

	//僵尸产生的时候添加路径
	void OnZombieSpawned(IZombieSpawner zombieSpawner, GameObject zombie)
	{
		// When path is not set, nothing is assigned, even if multi_path has entries.
		if(path != null)
		{
			IPathMovable movable = zombie.GetComponent<IPathMovable>();
			// Zombies without an IPathMovable are left unchanged.
			if(movable != null)
			{
				if (multi_path == null || multi_path.Length == 0)
				{
					movable.SetPath(path);
				}
				else
				{
					int i = UnityEngine.Random.Range(0, multi_path.Length);
					movable.SetPath(multi_path[i]);
				}
				movable.PatrolAlongPath = patrolAlongPath;
			}
		}
	}

	void OnDrawGizmos()
	{
		if (path != null && path.poinList.Count > 0 && transform.childCount > 0)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				// In the editor, draws a line from each child to the first point of path.
				Gizmos.DrawLine(transform.GetChild(i).position, path.poinList[0].position);
			}
		}
	}
}
