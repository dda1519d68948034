/*
 * Adds the stat modifiers set in the inspector to zombies. It does this when the spawner on the
 * same GameObject raises its spawn event, or when a ZombiePhaseGroup on this same GameObject
 * activates a zombie. Both paths end in ApplyMod, which adds each modifier to the matching
 * attribute and copies a changed Health value into the IHealth max HP. For timed modifiers,
 * ApplyMod starts a coroutine on this component that removes the modifier later and, for Health,
 * syncs max HP again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ZombieAttributeModifierGroup : MonoBehaviour
{
	//批量给怪物增加属性，需要在编辑器内填写
	public CharacterAttributeModifier[] mods;
	private IZombieSpawner zombieSpawner;
	private ZombiePhaseGroup zombiePhaseGroup;
#region Mono
	void Awake()
	{
		zombieSpawner = GetComponent<IZombieSpawner>();
	}

	/// <summary>
	/// Looks up the spawner again if Awake found none; these subscriptions are undone in OnDisable
	/// so the static phase-group event does not keep calling a disabled component.
	/// </summary>
	void OnEnable()
	{
		if(zombieSpawner == null){
			zombieSpawner = GetComponent<IZombieSpawner>();
		}
		if(zombieSpawner != null)
		{
			IZombieSpawner toNotify = zombieSpawner;
			toNotify.delegateOnZombieSpawned += OnZombieSpawned;
		}
		ZombiePhaseGroup.OnActivateZombie += ZombiePhaseGroup_OnActivateZombie;
	}

	void OnDisable()
	{
		if(zombieSpawner != null)
		{
			IZombieSpawner toNotify = zombieSpawner;
			toNotify.delegateOnZombieSpawned -= OnZombieSpawned;
		}
		ZombiePhaseGroup.OnActivateZombie -= ZombiePhaseGroup_OnActivateZombie;
	}
	/// <summary>
	/// 被动初始化
	/// </summary>
	/// <param name="phaseGroup"></param>
	/// <param name="zombie"></param>
	void ZombiePhaseGroup_OnActivateZombie(ZombiePhaseGroup phaseGroup, GameObject zombie)
	{
		// The static event fires for every phase group in the scene, so only zombies from the
		// group on this GameObject are modified.
		if(phaseGroup.gameObject == this.gameObject)
		{
			ApplyMod(zombie.GetComponent<ZombieLogic>());
		}
	}
	/// <summary>
	/// 怪物生成的时候加属性
	/// </summary>
	/// <param name="zombieSpawner"></param>
	/// <param name="zombie"></param>
	void OnZombieSpawned(IZombieSpawner zombieSpawner, GameObject zombie)
	{
		ApplyMod(zombie.GetComponent<ZombieLogic>());
	}
#endregion

#region Method
	/// <summary>
	/// 批量增加属性
	/// </summary>
	/// <param name="targets"></param>
	public void ApplyMods(List<ZombieLogic> targets)
	{
		for(int i = 0; i < targets.Count; i++)
		{
			ApplyMod(targets[i]);
		}
	}
	/// <summary>
	/// 增加属性
	/// </summary>
	/// <param name="target"></param>
	public void ApplyMod(ZombieLogic target)
	{
		if(target != null)
		{
			Zombie zombie = target.ZombieInstance;
			for(int i = 0; i < mods.Length; i++)
			{
				CharacterAttributeModifier mod = mods[i];
				// Modifiers whose algorithm is None are skipped, and attributes the zombie does
				// not have are ignored.
				if(mod.algorithm != AttributeModifierAlgorithmType.None)
				{
					//给怪物添加属性
					CustomAttribute attribute = zombie.GetAttribute((int)mod.attributeName);
					if(attribute != null)
					{
						attribute.AddModifier(mod.Mod);
						//同步血量在外面血条
						if(mod.attributeName == CharacterAttributeName.Health)
						{
							// The int cast drops any fraction, so a current value of 150.7 gives
							// MaxHP 150.
							zombie.MyGameObject.GetComponent<IHealth>().MaxHP = (int)zombie.GetAttribute((int)CharacterAttributeName.Health).CurrentValue;
						}
						//如果有时间限制，时间到了要删除属性
						if(mod.modDuration > 0)
						{
							// Health removal goes through the wrapper coroutine so max HP is
							// synced again after the modifier is gone.
							if(mod.attributeName == CharacterAttributeName.Health)
							{
								StartCoroutine(DelayedRemoveMaxHealthCoroutine(zombie, attribute, mod.Mod, mod.modDuration));
							}
							else
							{
								StartCoroutine(DelayedRemoveAttributeCoroutine(attribute, mod.Mod, mod.modDuration));
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// 等待一定时间删除属性
	/// </summary>
	/// <param name="attribute"></param>
	/// <param name="mod"></param>
	/// <param name="duration"></param>
	/// <returns></returns>
	private IEnumerator DelayedRemoveAttributeCoroutine(CustomAttribute attribute, AttributeModifier mod, float duration)
	{
		if(attribute != null && duration > 0)
		{
			yield return new WaitForSeconds(duration);
			// Removal here does not update the health bar maximum; DelayedRemoveMaxHealthCoroutine does.
			attribute.RemoveModifier(mod);
		}
		else
		{
			yield return 0;
		}
	}
	/// <summary>
	/// 等待一定时间删除最大血量属性并同步血条
	/// </summary>
	private IEnumerator DelayedRemoveMaxHealthCoroutine(Zombie zombie, CustomAttribute attribute, AttributeModifier mod, float duration)
	{
		// Waits for the plain removal to finish before reading the attribute's new value.
		yield return StartCoroutine(DelayedRemoveAttributeCoroutine(attribute, mod, duration));
		if(zombie.MyGameObject != null)
		{
			zombie.MyGameObject.GetComponent<IHealth>().MaxHP = (int)attribute.CurrentValue;
		}
	}
#endregion
}
