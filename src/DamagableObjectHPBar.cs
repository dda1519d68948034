/*
 * Health bar that follows any IHealth owner and returns itself to the object pool when a battle or
 * stage ends. Init binds the owner and snaps the bar to the owner's current health. After that,
 * each Update copies the owner's maximum and current HP into the bar before the base bar logic
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamagableObjectHPBar : UIBar
{
	protected IHealth owner;
	private float lastMaxHp;
	

	protected override void OnEnable()
	{
		// These callbacks are registered in OnEnable and removed in OnDisable, so a pooled,
		// inactive bar never receives them.
		BattleController.OnBattleOverCallbackList.Add(HandleOnBattleOver);
		BattleController.OnStageFinishedCallbackList.Add(HandleOnLevelFinished);
	}


	protected override void OnDisable()
	{
		BattleController.OnBattleOverCallbackList.Remove(HandleOnBattleOver);
		BattleController.OnStageFinishedCallbackList.Remove(HandleOnLevelFinished);
	}


	private void HandleOnLevelFinished(int levelID)
	{
		// Pooling, not destroying, lets the bar be spawned again and re-bound with Init.
		SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
	}


	private void HandleOnBattleOver(int levelID, bool result)
	{
		SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
	}


	public void Init(IHealth _owner)
	{
		owner = _owner;
		maxValue = owner.MaxHP;
		SetValue(owner.CurrentHP);
        UpdateInstantly();
	}


	protected override void Update()
	{
		if (owner != null) {
			if (owner.MaxHP != lastMaxHp) {
				maxValue = owner.MaxHP;
			}
			SetValue(owner.CurrentHP);
		}

		// The base update runs after the new value is set, so the bar animates toward this frame's
		// HP.
		base.Update();

		if (owner != null) {
			lastMaxHp = owner.CurrentHP;
		}
	}
}
