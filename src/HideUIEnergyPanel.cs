/*
 * When a stage whose number equals LevelID starts and the save's energy tutorial flag is false,
 * hides the first child of the scene's EnergyPanel one frame later.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class HideUIEnergyPanel : MonoBehaviour, ILevelID {
	EnergyPanel uienergyPanel;

	void OnEnable() {
		BattleController.OnStageStart += Handle_GameController_OnLevelStart;
	}

	void OnDisable() {
		BattleController.OnStageStart -= Handle_GameController_OnLevelStart;
	}

	#region ILevelID implementation
	public int LevelID { get; set; }
	#endregion

	void Handle_GameController_OnLevelStart (int curLevel) {
		if(curLevel != LevelID)
			return;
		if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy) {
			StartCoroutine (HideUIEnergyPanelCoroutine ());
		}
	}

	IEnumerator HideUIEnergyPanelCoroutine() {
		yield return null;	// have to wait at least 1 update for panel to be spawned...

		uienergyPanel = FindObjectOfType<EnergyPanel> ();
		if (uienergyPanel != null) {
			// Only the panel's first child is turned off; the panel itself stays active, and a
			// missing panel is skipped.
			uienergyPanel.transform.GetChild (0).gameObject.SetActive (false);
		}
	}
}
