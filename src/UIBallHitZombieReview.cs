/*
 * Shows a rating word each time the ball hits an object on the Enemy layer, for as long as this
 * component is enabled. The hit handler compares the current hero's element with the struck
 * zombie's element. A strong result picks the next entry from label_strong and a weak result picks
 * the next entry from label_weak, each with its own color. One shared index steps through
 * whichever list is in use. The handler resets that index whenever the relation changes, so each
 * run of same-relation hits starts at the first word. Awake hides the empty label until the first
 * review calls SetActive(true).
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBallHitZombieReview : MonoBehaviour, IActive
{	
	public Text label;	
	public Color color_strong = Color.red;
	public Color color_weak = Color.grey;
	
	public string[] label_strong = new string[]{ "GOOD", "GREAT", "FANTASTIC" };
	public string[] label_weak = new string[]{ "BAD", "AWFUL", "TERRIBLE" };

	private Animator anim;
	private Relation previousRelation;
	private int zombieLayer;
	private int hitReviewID;
	private bool isActive;

	private void OnEnable ()
	{
		PinballPhysicalLogic.OnBallHitObject += PinballPhysicalLogic_OnBallHitObject;
	}

	private void OnDisable ()
	{
		PinballPhysicalLogic.OnBallHitObject -= PinballPhysicalLogic_OnBallHitObject;
	}

	private void Awake ()
	{
		if (label == null)
			label = GetComponentInChildren<Text>();
		
		if (label != null) {
			label.text = string.Empty;
			label.enabled = false;
		}
		anim = GetComponent<Animator>();
		// Stored as a single-bit mask, not a layer index, so the hit handler compares it with 1 <<
		// target.layer.
		zombieLayer = 1 << LayerMask.NameToLayer("Enemy");
	}

	/// <summary>
	/// Returns library[id] and then advances id, wrapping to 0 once id reaches the end; with three
	/// entries, successive calls use indices 0, 1, 2, 0. An empty array returns an empty string and
	/// leaves id unchanged.
	/// </summary>
	private string GetNextReivew (ref int id, ref string[] library)
	{
		if (library.Length > 0) {
			if (id < library.Length)
				return library[id++];
			else {
				id = 0;
				return library[id++];
			}
		}
		else return string.Empty;
	}

	private void ShowReview (Relation relation)
	{
		if (label == null)
			return;

		// A neutral relation leaves the label exactly as it was, hidden or still showing an
		// earlier review.
		if (relation == Relation.none)
			return;

		SetActive(true);
		
		if (relation == Relation.strong) {
			label.text = GetNextReivew(ref hitReviewID, ref label_strong);
			label.color = color_strong;
		} else if (relation == Relation.weak) {
			label.text = GetNextReivew(ref hitReviewID, ref label_weak);
			label.color = color_weak; 
		}
		if (anim != null)
			anim.Play("Popup");	
	}

	private void PinballPhysicalLogic_OnBallHitObject (GameObject sender, GameObject target)
	{		
		if (((1 << target.layer) == zombieLayer)) {
			var zombie = target.GetComponent<ZombieLogic>().ZombieInstance;
			var hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
			var r = ElementRelation.GetElementRelation(hero.Element, zombie.Element);
			// The strong and weak lists share hitReviewID, so without this reset a switch of
			// relation would continue at the old position.
			if (r != previousRelation)
				hitReviewID = 0;
			previousRelation = r;
			ShowReview(r);
		}
	}

	public void SetActive (bool active)
	{
		isActive = active;
		if (label != null)
			label.enabled = active;
	}

	public bool IsActivated {
		get {
			return isActive;
		}
	}
}
