/*
 * Lets a bomber character throw a randomly chosen explosive toward a random point in the stage's
 * main zone. CanCastSpell picks the landing point whenever cooldown has ended. ExecuteSkill later
 * picks an explosive by weight, spawns it at the left hand and starts an arc coroutine toward that
 * stored point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HumanBomberSpellCaster : BasicCharacterSpellCaster
{
	[TooltipAttribute ( "Probabilities indicate their appearance frequency. Sum doesn't have to be 1." )]
	public List<ExplosiveContainer> explosives;
	public float durationInAir = 0.5f;
	private Vector3 dest;
	private Transform leftHand;
	private IAttackable attackable;
	public Vector3 Destination
	{
		get
		{
			return this.dest;
		}
	}
	// Use this for initialization
	void OnEnable ()
	{
		// The left hand is both the spawn point and the start of the arc for each throw.
		this.leftHand = base.GetComponent<GenericCharacterBody> ().leftHand;
	}

	public override bool CanCastSpell (int spellID)
	{
		if (!this.InCoolDown) {
			this.dest = Rect2D.GetRandomLocation (SingleInstance<BattleController>.Instance.CurrentStage.MainZone);
			return true;
		}
		return false;
	}

	public override void ExecuteSkill ()
	{
		int prefabId = -1;
		float totalProb = 0;
		foreach (var explosive in explosives) {
			totalProb += explosive.totalProbability;
		}
		// Weighted pick: with weights 1 and 3 the roll lies in 0..4; a roll of 0.5 stops at entry
		// 0, while a roll of 2 passes it and stops at entry 1.
		float current_prob = UnityEngine.Random.Range (0, totalProb);
		float sum = 0;
		for (int i = 0; i < explosives.Count; i++) {
			sum += explosives [i].totalProbability;
			if (current_prob <= sum) {
				prefabId = i;
				break;
			}
		}
		var containerData = explosives [prefabId];
		if (containerData.Check ()) {
			var target = GameObject.Instantiate (explosives [prefabId].GetRandomVersionByProbability (), this.leftHand.position, Quaternion.identity);
			StartCoroutine (ThrowExplosiveContainer (target, this.dest));
		}
		// The spell finishes at once, while the throw goes on in its coroutine.
		FinishCastSpell ();
	}

	IEnumerator ThrowExplosiveContainer (GameObject target, Vector3 dest)
	{
		int times = Mathf.FloorToInt (this.durationInAir / Time.deltaTime);
		Vector3 start = this.leftHand.position;
		Vector3 mid = (dest - start) / 3 + start + Vector3.up * 2f;
		for (int i = 0; i < times; i++) {
			target.transform.position = BezierCurve.GetPoint (start, mid, dest, i * 1.0f / times);
			yield return null;
		}
	}
}
