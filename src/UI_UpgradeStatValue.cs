/*
 * Displays one hero attribute in a text field, and can show it counting toward a new value.
 * setInitValue must come first: it binds the hero and attribute that every later read uses.
 * updateValue either jumps straight to the live value or starts a coroutine that interpolates the
 * display from the old value to the new one over timeNeededToChange seconds. The text uses the
 * upgrade format, with a second gain figure, when levels or tiers were added, and the tooltip is
 * set for the three high-level attributes.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class UI_UpgradeStatValue : MonoBehaviour
{
	public CharacterAttributeName m_AttributeName;

	public string stringFormatNormal;

	public string stringFormatUpgrade;

	/// <summary>
	/// Chosen in updateValue; updateText picks its branch by comparing this string to
	/// stringFormatNormal.
	/// </summary>
	private string stringFormat;

	public TextMeshProUGUI text;

	public float modifier = 1f;

	public float timeNeededToChange = 1f;

	/// <summary>
	/// displayValue is what is shown, currentValue the settled value an animation starts from, and
	/// lastTargetValue the target of the most recent animation.
	/// </summary>
	private float displayValue;

	private float currentValue;

	private float lastTargetValue;

	/// <summary>
	/// Seconds left in the running animation; 0 or below means none is running.
	/// </summary>
	private float timeElapsed;

	private int upgradedLevelAmount = 1;

	private CustomAttribute m_Attribute;

	private Hero m_Hero;

	public UISpriteShine.Param assignButtonShineParam;

	private UI_TooltipHandler tooltipHandler;

	private int evolvedTierAmount = 0;

	private void Awake()
	{
		this.tooltipHandler = base.GetComponent<UI_TooltipHandler>();
	}

	public void setInitValue(Hero hero)
	{
		this.m_Attribute = hero.GetAttribute((int)this.m_AttributeName);
		this.m_Hero = hero;
	}

	public void updateValue(bool immediatelly, int upgradedLevel, int evolvedTier)
	{
		this.upgradedLevelAmount = upgradedLevel;
		this.evolvedTierAmount = evolvedTier;

		if (immediatelly)
		{
			float attributeValue = this.GetAttributeValue;
			// An immediate update also moves the base value, so a later animated change starts
			// from here.
			this.displayValue = (this.currentValue = attributeValue);
		}
		else if (this.GetAttributeValue != this.lastTargetValue)
		{
			base.StopAllCoroutines();
			// If an earlier animation was cut short, the new one starts from that animation's
			// target, not from a value it never reached.
			if (this.timeElapsed > 0f)
			{
				this.currentValue = this.lastTargetValue;
			}
			base.StartCoroutine(this.animateValueChange(this.currentValue));
		}
		if (upgradedLevel > 0 || evolvedTierAmount > 0)
		{
			stringFormat = stringFormatUpgrade;
		}
		else
		{
			stringFormat = stringFormatNormal;
		}
		updateText();
	}

	private void updateText()
	{
		if (stringFormat == stringFormatNormal)
		{
			this.text.text = string.Format(stringFormat, this.displayValue * modifier);
		}
		else 
		{
			// Tier bonus gained by evolving: the bonus at the current tier minus the bonus at the
			// tier before the evolved tiers.
			int tierBuffChange = Hero.AllBonusBuffFromTier(m_Hero.Tier) - Hero.AllBonusBuffFromTier(m_Hero.Tier - evolvedTierAmount);
			// The second figure is the per-level unit times modifier times levels, plus the tier
			// gain; a unit of 2, modifier 1, three levels and a tier gain of 5 show 11.
			this.text.text = string.Format(stringFormat, this.displayValue * modifier, GetUpdateValue * modifier * this.upgradedLevelAmount + tierBuffChange);
		}
		if (m_AttributeName == CharacterAttributeName.HighLevelHealth)
		{
			this.tooltipHandler.tooltipText = this.m_Hero.Tooltip_HighLevelHealth;
		}
		else if (m_AttributeName == CharacterAttributeName.HighLevelAttack)
		{
			this.tooltipHandler.tooltipText = this.m_Hero.Tooltip_HighLevelAttack;
		}
		else if (m_AttributeName == CharacterAttributeName.HighLevelMagic)
		{
			this.tooltipHandler.tooltipText = this.m_Hero.Tooltip_HighLevelMagic;
		}
	}

	public IEnumerator animateValueChange(float startValue)
	{
		this.lastTargetValue = this.GetAttributeValue;
		this.timeElapsed = this.timeNeededToChange;
		// Pops only when the shown value actually changes.
		if (this.displayValue != this.lastTargetValue)
		{
			base.GetComponent<UISpritePop>().Pop();
		}
		while (this.timeElapsed > 0f)
		{
			this.timeElapsed -= Time.deltaTime;
			// The weight drops from 1 to 0, moving the display from startValue to the live value;
			// with start 100, target 150 and a one-second duration, 0.25 seconds in shows 112.5.
			// Lerp clamps the weight, so an overshooting last frame shows the target.
			this.displayValue = Mathf.Lerp(this.GetAttributeValue, startValue, this.timeElapsed / this.timeNeededToChange);
			this.updateText();
			yield return null;
		}
		// The live value is read again when settling, so a change during the animation still ends
		// on the right number.
		this.currentValue = this.GetAttributeValue;
		this.displayValue = this.currentValue;
		this.updateText();
		yield break;
	}

	private float GetAttributeValue
	{
		get
		{
			if (this.m_Attribute == null)
			{
				return 0f;
			}
			return this.m_Attribute.CurrentValue;
		}
	}

	private float GetUpdateValue
	{
		get
		{
			if (this.m_Attribute == null)
			{
				return 0f;
			}
			// Without a bound hero the upgrade unit is taken at level 1.
			int lvl = this.m_Hero == null ? 1 : this.m_Hero.Level;
			return this.m_Attribute.GetUpgradeUnit(lvl);
		}
	}
}
