/*
 * Lets a mage character pick a nearby zombie that is above ground, turn toward it and put one
 * random battle effect on it, showing a spell effect above it for one second. Update drives the
 * cycle: CanCastSpell finds and stores the target, and StartCastSpell leads to ExecuteSkill. The
 * Emission coroutine then applies the effect and calls FinishCastSpell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HumanMageSpellCaster : BasicCharacterSpellCaster
{
	public List<BattleEffectName> effects;
	public GameObject spellFx;
	public ParticleSystem smoke;
	private GameObject spellTarget;
	public GameObject SpellTarget {
		get {
			return this.spellTarget; 
		}
	}
	private IMovable movable;
	/// <summary>
	/// Holds one collider, so the overlap query reports at most one hit.
	/// </summary>
	private Collider[] spellTargets = new Collider[1];
	private float lastFindTargetTime = -99f;

	public override bool CanCastSpell (int spellID)
	{
		// The target search runs at most once every two seconds, and only outside cooldown.
		if (!this.InCoolDown && Time.time - this.lastFindTargetTime > 2f) {
			this.lastFindTargetTime = Time.time;
			// find available targets
			int findNum = Physics.OverlapSphereNonAlloc (this.transform.position, this.spellRadius, spellTargets, GlobalSettings.enemyLayer);
			if (findNum > 0 && ExecuteEvents.CanHandleEvent<IEffectable> (spellTargets [0].gameObject)) {
				for (int i = 0; i < findNum; i++) {
					GameObject targetObj = spellTargets [i].gameObject;
					ZombieLogic targetZombie = targetObj.GetComponent<ZombieLogic> ();
					if (targetZombie != null && !targetZombie.IsUnderground) {
						this.spellTarget = (spellTargets.GetRandomItemFromArray () as Collider).gameObject;
						return true;
					}
				}
			}
		}
		return false;
	}
	protected override void Awake ()
	{
		base.Awake ();
		this.movable = GetComponent<IMovable> ();
	}

	void Update ()
	{
		if (IsInterrupted) {
			if (isCastingSpell) {
				FinishCastSpell ();
			}
			return;
		}
		if (this.CanCastSpell (0)) {
			StartCastSpell (0);
		}

		if (this.spellTarget != null) {
			this.movable.RotateTo (this.spellTarget.transform.position);
		}
	}

	public override void ExecuteSkill ()
	{
		StartCoroutine (Emission ());
	}

	IEnumerator Emission ()
	{
		if (this.spellTarget == null) {
			this.FinishCastSpell ();
			yield break;
		}
		var org = this.spellFx.transform.localPosition;
		var parent = this.spellFx.transform.parent;
		// Moving the effect under the character's parent keeps it at the target's spot while the
		// character turns; its parent and local position are restored after the one-second wait.
		this.spellFx.transform.SetParent (this.gameObject.transform.parent, true);
		this.spellFx.SetActive (true);
		this.spellFx.transform.position = this.spellTarget.transform.position + Vector3.up * 1.5f;
		this.smoke.Play ();
		var effect = BattleEffect.GetEffect (effects [UnityEngine.Random.Range (0, this.effects.Count)]);
		// Duration and strength come from the caster's spell settings, and the effect is marked as
		// not infected.
		effect.param = new BattleEffect.BasicParam (spellDuration, 1 * spellInitDegreeMultiplier, _isInfected : false);
		ExecuteEvents.Execute <IEffectable> (this.spellTarget, null, (x, y) => x.Add (effect));
		yield return new WaitForSeconds (1f);
		this.spellFx.SetActive (false);
		this.spellFx.transform.SetParent (parent, true);
		this.spellFx.transform.localPosition = org;
		this.FinishCastSpell ();
		yield break;
	}
}
