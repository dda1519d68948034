using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toggles the prebattle difficulty between normal and elite. It writes the shared static
/// UI_PrebattlePanelScript.currentDifficulty and rebuilds that panel's challenge and loot views.
/// Enabling reads the label back from the static; disabling resets only the label.
/// </summary>
public class UI_DifficultyDropdown : MonoBehaviour
{
	public void OnClick()
	{
		this.isNormal = !this.isNormal;
		this.text.text = ((!this.isNormal) ? "Elite" : "Normal");
		LevelDifficulty currentDifficulty;
		if (this.isNormal)
		{
			currentDifficulty = LevelDifficulty.normal;
		}
		else
		{
			currentDifficulty = LevelDifficulty.elite;
		}
		UI_PrebattlePanelScript.currentDifficulty = currentDifficulty;
		this.prebattlePanel.initChallengePanel(UI_PrebattlePanelScript.currentDifficulty);
		this.prebattlePanel.initLootPanel(UI_PrebattlePanelScript.currentDifficulty);
	}

	private void OnEnable()
	{
		this.isNormal = (UI_PrebattlePanelScript.currentDifficulty == LevelDifficulty.normal);
		this.text.text = ((!this.isNormal) ? "Elite" : "Normal");
	}

	private void OnDisable()
	{
		this.text.text = "Normal";
	}

	public UI_PrebattlePanelScript prebattlePanel;

	public Text text;

	private bool isNormal = true;
}
