/*
 * Destroys a scene object at battle start if its name is already in the current save's unique
 * items list. Awake prefixes the name with the enclosing level's stageId so that names differ per
 * stage. The battle-began handler is subscribed only while the component is enabled.
 */
using UnityEngine;
public class SpawnOnlyOnce : MonoBehaviour {
	protected virtual void OnEnable()
	{
		BattleController.OnBattleBegan += this.BattleController_OnBattleBegan;
	}


	protected virtual void OnDisable()
	{
		BattleController.OnBattleBegan -= this.BattleController_OnBattleBegan;
	}

    public bool spawnOnlyOnce = true;
	void Awake()
	{
		LevelLogic level = transform.GetComponentInParent<LevelLogic>();
		// Names that already contain the stageId are left alone, so the prefix is never added
		// twice.
		if (level != null && !name.Contains(level.stageId)) 
		{
			name = string.Format ("{0}_{1}", level.stageId, name);
		}
	}
	void BattleController_OnBattleBegan ()
	{
		LevelLogic level = transform.GetComponentInParent<LevelLogic>();
		if (spawnOnlyOnce && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.uniqueItemsList.Contains(name))
		{
			Destroy (gameObject);
		}
	}
}
