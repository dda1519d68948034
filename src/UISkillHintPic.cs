/*
 * Shows one hint prefab instance under the battle UI as its first sibling, reusing it on later
 * calls.
 */
using UnityEngine;

public class UISkillHintPic : UISkillHintView
{
	public GameObject hintPrefab;

	private GameObject hint;

	public override void ShowUIHint()
	{
		base.ShowUIHint();
		if (hint == null)
		{
			hint = Object.Instantiate(hintPrefab);
		}
		hint.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
		hint.transform.SetAsFirstSibling();
	}

	/// <summary>
	/// Moves the hint back under this view instead of destroying it. The base Close is not called,
	/// so the view itself stays alive.
	/// </summary>
	public override void Close()
	{
		if (hint != null)
		{
			hint.transform.SetParent(base.transform, false);
		}
	}
}
