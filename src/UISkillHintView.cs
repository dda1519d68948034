/*
 * Base hint view for an ultimate skill. It shows the skill's hint text only while the skill is not
 * yet in the player's learned list, and tracks whether the screen has been touched, which
 * subclasses use to suppress their finger hints.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISkillHintView : MonoBehaviour
{
	public Text textHint;

	protected bool hasTouchedScreen;

	protected UltimateSkill skill;

	public UltimateSkill MySkill
	{
		get
		{
			return skill;
		}
		set
		{
			skill = value;
		}
	}

	public virtual bool HasPlayerPassedSkillTutorial
	{
		get
		{
			// With no skill assigned, the tutorial counts as passed, so no text is shown.
			if (skill == null)
			{
				return true;
			}
			return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.learnedSkills.Contains(skill.SkillMeta.ID);
		}
	}

	protected virtual void Awake()
	{
		if (textHint != null)
		{
			// The text starts hidden; ShowUIHint turns it on only when the tutorial is still
			// pending.
			textHint.enabled = false;
		}
	}

	public virtual void Close()
	{
		Object.Destroy(base.gameObject);
	}

	public virtual void ShowUIHint()
	{
		if ((bool)skill && !HasPlayerPassedSkillTutorial && textHint != null)
		{
			textHint.enabled = true;
			textHint.text = skill.SkillMeta.Hint;
		}
	}
}
