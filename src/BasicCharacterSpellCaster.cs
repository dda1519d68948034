/*
 * Times spell casts for a character. SetActive backdates the last cast time so that the first cast
 * waits for castSpellDelayAfterActive, StartCastSpell stamps the time and sends the spell
 * animation event, and CanCastSpell checks only the base cooldown, whatever the spell ID.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BasicCharacterSpellCaster : AbstracterCharacterSpellCaster, IActive, IEventSystemHandler
{
	public LayerMask effectableLayer;

	public float castSpellInterval = 5f;
	public float spellDuration = 8f;
	public float spellInitDegreeMultiplier = 1f;
	public float spellRadius = 6f;
	public float castSpellDelayAfterActive = 3f;

	protected IFaintable cre;
	protected IStimulatable stimulatable;
	protected ICrawl crawl;
	protected IAttributeContainerReference<Character> characterRef;

	private Color spellAreaColor = new Color(0, 0, 1, 0.2f);

	private void OnDisable()
	{
		// Puts the last cast far in the past so a re-enabled caster starts with no cooldown left.
		lastCastSpellTIme = -9999999f;
	}

	protected override void Awake()
	{
		base.Awake();

		characterRef = GetComponent<IAttributeContainerReference<Character>>();
		cre = GetComponent<IFaintable>();
		stimulatable = GetComponent<IStimulatable>();
		crawl = GetComponent<ICrawl>();
	}

	public override void SetActive(bool active)
	{
		base.SetActive(active);

		if (active)
		{
			// Activating at time 100 with an interval of 5 and a delay of 3 stores 98, as if the
			// last cast had happened 2 seconds earlier.
			lastCastSpellTIme = Time.time - castSpellInterval + castSpellDelayAfterActive;
		}
	}

	/// <summary>
	/// cre is read without a null check, so a faint component must be present; the stimulation and
	/// crawl components are optional.
	/// </summary>
	protected bool IsInterrupted
	{
		get
		{
			return !isActivated ||
					cre.InFaint ||
					(stimulatable != null && stimulatable.IsStimulated) ||
					SingleInstance<BattleController>.Instance.PauseZombieBehavior ||
					(crawl != null && crawl.isCrawling);
		}
	}

	public override void StartCastSpell(int spellID = 0)
	{
		lastCastSpellTIme = Time.time;

		ExecuteEvents.Execute<CharacterAnim>(
			gameObject,
			null,
			(x, y) =>
			{
				x.OnAnimSpell(spellID);
			});
	}

	public override bool CanCastSpell(int spellID)
	{
		return !InCoolDown;
	}

	public override float SpellInterval
	{
		// The configured interval, scaled by the base class's multiplier.
		get { return castSpellInterval * castSkillIntervalMultiplier; }
	}

	public override float SpellRadius
	{
		get { return spellRadius; }
	}

	private void OnDrawGizmos()
	{
		if (drawGizmos)
		{
			Gizmos.color = spellAreaColor;
			Gizmos.DrawSphere(transform.position, spellRadius);
		}
	}
}
