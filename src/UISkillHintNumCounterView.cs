/*
 * Shows a count-based hint during an ultimate's QTE. ShowUI builds one element per required input,
 * UpdateProgress greys out the element for each input made, and ShowUIHint adds a world-space
 * finger that taps through preset stage positions. The first accepted tap removes the finger and
 * stops its animation for the rest of this view's life.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UISkillHintNumCounterView : UISkillHintView
{
	public GameObject single_element_prefab;

	public Transform containter;

	public GameObject fingerPrefab;

	public GameObject fx_click;

	public List<Vector3> finger_click_positions;

	private GameObject fingerInstance;

	private void OnDisable()
	{
		// Coroutines are stopped only when a finger exists, since the animation runs only
		// alongside it.
		if (fingerInstance != null)
		{
			Object.Destroy(fingerInstance);
			StopAllCoroutines();
		}
	}

	private void Update()
	{
		if ((bool)MySkill && MySkill.InQTE && !hasTouchedScreen && Input.GetMouseButtonDown(0) && skill.CanInput)
		{
			// Once set, ShowUIHint returns early, so the finger is never shown again on this view.
			hasTouchedScreen = true;
			if (fingerInstance != null)
			{
				Object.Destroy(fingerInstance);
				StopAllCoroutines();
			}
		}
	}

	public void ShowUI(int maxNum)
	{
		base.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
		// Example: maxNum 3 creates three children under the container, in order.
		for (int i = 0; i < maxNum; i++)
		{
			GameObject element = Object.Instantiate(single_element_prefab);
			element.transform.SetParent(containter.transform, false);
			element.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// curNum is 1-based, so curNum 1 greys child 0. Exceptions of the two caught types are
	/// ignored, leaving the display unchanged.
	/// </summary>
	public void UpdateProgress(int curNum)
	{
		try
		{
			Transform child = containter.GetChild(curNum - 1);
			if (child != null)
			{
				child.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
			}
		}
		catch (System.ArgumentOutOfRangeException)
		{
		}
		catch (System.NullReferenceException)
		{
		}
	}

	public override void ShowUIHint()
	{
		if (hasTouchedScreen)
		{
			return;
		}
		base.ShowUIHint();
		if (fingerPrefab != null)
		{
			fingerInstance = Object.Instantiate(fingerPrefab);
			// Keeps world position while moving under the world UI, unlike the screen-space hints.
			fingerInstance.transform.SetParent(SingleInstance<WorldUILogic>.Instance.transform, true);
			fingerInstance.transform.localScale = Vector3.one;
			StartCoroutine(PlayFingerAnimation());
		}
	}

	/// <summary>
	/// Loops until coroutines are stopped. Each position waits 0.5 s, spawns the click effect, then
	/// waits 0.25 s, so three positions make a 2.25 s cycle. Unscaled time keeps the animation
	/// running while game time is slowed or paused.
	/// </summary>
	private IEnumerator PlayFingerAnimation()
	{
		Animator anim = fingerInstance.GetComponentInChildren<Animator>();
		while (true)
		{
			int i = 0;
			while (i < finger_click_positions.Count)
			{
				// Positions are offsets from the current stage, with the height pinned to 0.1.
				Vector3 pos = finger_click_positions[i] + SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
				pos.y = 0.1f;
				fingerInstance.transform.position = pos;
				anim.Play("UI_Hint_Meteor_Updown", -1, 0f);
				float timer = 0.5f;
				yield return new WaitUntil(() =>
				{
					if (timer > 0f)
					{
						timer -= Time.unscaledDeltaTime;
						return false;
					}
					return true;
				});
				if (fx_click != null)
				{
					Object.Instantiate(fx_click, pos, fx_click.transform.rotation);
				}
				timer = 0.25f;
				yield return new WaitUntil(() =>
				{
					if (timer > 0f)
					{
						timer -= Time.unscaledDeltaTime;
						return false;
					}
					return true;
				});
				i++;
			}
		}
	}
}
