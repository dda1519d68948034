/*
 * Drives a 0–1 progress bar on the battle UI during a QTE. It also shows an ice-wall finger hint
 * until the first screen press in the QTE.
 */
using UnityEngine;

public class UISkillHintProgressView : UISkillHintView
{
	public UIBar progressBar;

	public GameObject fingerPrefab;

	private GameObject fingerInstance;

	private void Update()
	{
		if ((bool)MySkill && MySkill.InQTE && Input.GetMouseButtonDown(0))
		{
			hasTouchedScreen = true;
			if (fingerInstance != null)
			{
				Object.Destroy(fingerInstance);
			}
		}
	}

	private void OnDisable()
	{
		if (fingerInstance != null)
		{
			Object.Destroy(fingerInstance);
		}
	}

	public void ShowUI()
	{
		base.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
		// Fixes the range to 0–1 and snaps the bar to empty, so UpdateProgress expects values as a
		// fraction.
		progressBar.MaxValue = 1f;
		progressBar.SetValue(0f);
		progressBar.UpdateInstantly();
	}

	public void UpdateProgress(float progress)
	{
		// Sets only the target value; the bar's own update handles the display.
		progressBar.SetValue(progress);
	}

	public override void ShowUIHint()
	{
		if (!hasTouchedScreen)
		{
			base.ShowUIHint();
			fingerInstance = Object.Instantiate(fingerPrefab);
			fingerInstance.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
			fingerInstance.GetComponent<RectTransform>().anchoredPosition = new Vector2(-200f, 600f);
			fingerInstance.GetComponentInChildren<Animator>().Play("UI_Hint_Icewall");
		}
	}
}
