/*
 * Shows a bell-style finger hint at a fixed spot on the battle UI until the player touches the
 * screen during the QTE. Close and OnDisable both destroy the finger.
 */
using UnityEngine;

public class UISkillHintPointView : UISkillHintView
{
	public GameObject fingerPrefab;

	private GameObject fingerInstance;

	private void OnDisable()
	{
		if (fingerInstance != null)
		{
			Object.Destroy(fingerInstance);
		}
	}

	private void Update()
	{
		// A held button counts as well as a new press. Unlike the counter view, this check does
		// not wait for the skill to accept input.
		if ((bool)MySkill && MySkill.InQTE && (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0)))
		{
			hasTouchedScreen = true;
			if (fingerInstance != null)
			{
				Object.Destroy(fingerInstance);
			}
		}
	}

	public override void ShowUIHint()
	{
		if (!hasTouchedScreen)
		{
			base.ShowUIHint();
			fingerInstance = Object.Instantiate(fingerPrefab);
			fingerInstance.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
			// The finger is placed 600 units above the anchor point.
			fingerInstance.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 600f);
			fingerInstance.GetComponentInChildren<Animator>().Play("UI_Hint_Bell");
		}
	}

	public override void Close()
	{
		base.Close();
		if (fingerInstance != null)
		{
			Object.Destroy(fingerInstance);
		}
	}
}
