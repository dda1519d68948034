/*
 * Singleton holding a shared UI mask material reference.
 */
using UnityEngine;

[System.Serializable]
public class GameObjectManager : Singleton<GameObjectManager>
{
	public Material mat_ui_mask;

	protected GameObjectManager()
	{ }
}
