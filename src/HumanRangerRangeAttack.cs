/*
 * Drives a ranged human that picks the first living zombie in range, chooses an ammo prefab by
 * weight and throws it. Update re-checks the current target each frame, searches for a new one at
 * most every half second, and starts the range attack when allowed. ShootAmmo then sends the
 * prepared ammo instance either as an IAmmo that moves to an aim point or as a bomb flown along an
 * arc. A static table of chance modifiers, shared by every ranger, raises the weight of keyed ammo
 * types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class HumanRangerRangeAttack : BasicCharacterRangeAttack
{
	public static Dictionary<string, float> humanRangerSpecialAttack_ChanceModifiers = new Dictionary<string, float> (1);
	private Collider[] zombies;
	private Vector3 lastTargetPosition;
	private float lastFindTargetTime = -99f;
	private float findTargetInterval = 0.5f;
	public float throwBombHeight = 4f;
	public float throwBombTime = 1f;

	/// <summary>
	/// Modifiers add up per key: calling with 0.2 and then 0.3 leaves 0.5.
	/// </summary>
	public static void ChangeSpecialAttackModifier (string key, float value)
	{
		if (!HumanRangerRangeAttack.humanRangerSpecialAttack_ChanceModifiers.ContainsKey (key)) {
			HumanRangerRangeAttack.humanRangerSpecialAttack_ChanceModifiers.Add (key, value);
		} else {
			HumanRangerRangeAttack.humanRangerSpecialAttack_ChanceModifiers [key] += value;
		}
	}

	/// <summary>
	/// Sets the key back to zero rather than removing it, and does nothing for an unknown key.
	/// </summary>
	public static void ResetSpecialAttackModifier (string key)
	{
		if (HumanRangerRangeAttack.humanRangerSpecialAttack_ChanceModifiers.ContainsKey (key)) {
			HumanRangerRangeAttack.humanRangerSpecialAttack_ChanceModifiers [key] = 0;
		}
	}

	protected override void Awake ()
	{
		base.Awake ();
		this.zombies = new Collider[1];
	}

	protected override void Update ()
	{
		if (!IsAttackable || SingleInstance<BattleController>.Instance.InCinematic) {
			if (isAttacking) {
				StopAttack ();
			}
			return;
		}
		if (!IsTargetAttackable (attackTarget)) {
			bool findTarget = false;
			if (Time.time - lastFindTargetTime > findTargetInterval) {
				
				lastFindTargetTime = Time.time;
				findTarget = FindPotentialTarget ();
			}
			// This also clears the target on frames where the half-second interval skips the
			// search.
			if (!findTarget) {
				SetAttackTarget (null);
			}
		} else {
			
			closetPointAroundTarget = GetClosetPositionNearTarget (attackTarget);
			CalculateDistance (AttackTarget);
			// Remembered so a thrown bomb or ammo still has an aim point if the target is gone by
			// the time of the throw.
			lastTargetPosition = attackTarget.transform.position;
			if (CanRangeAttacK ()) {
				StartCoroutine (RangeAttackCoroutine ());
			}
		}
	}

	protected override bool IsTargetAttackable (GameObject target)
	{
		if (!base.IsTargetAttackable (target)) {
			return false;
		}
		// Cells without the enemyCanAttack mode block targeting; a missing cell, or any exception
		// while looking it up, leaves the target attackable.
		try {
			StageArea area = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea;
			StageCoordinatePoint point = area.GetCoordinatePointFromWorldPosition (target.transform.position);
			if (point != null && !point.HasMode (StageModeMask.enemyCanAttack)) {
				return false;
			}
		} catch {
		}

		return true;
	}


	public override bool IsTargetWithinAttackRange {
		get {
			return distanceToTarget <= this.AttackRange;
		}
	}

	public override bool FindPotentialTarget ()
	{
		float attckRanged = AttackRange;
		List<GameObject> zombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
		for (int indexer = 0; indexer < zombies.Count; indexer++) {
			GameObject zombieTarget = zombies [indexer];
			// Compares squared horizontal distances to avoid a square root; the first attackable
			// zombie in list order wins, not the nearest one.
			float distance = CustomMethods.GetSquaredHorizontalDistance (zombieTarget.transform.position, this.transform.position);
			if (distance <= attckRanged * attckRanged) {
				// These fields are set before the check and keep the last in-range candidate even
				// when it is rejected.
				this.targetDamagable = zombieTarget.GetComponent<IDamagable> ();
				this.targetUnitSpace = zombieTarget.GetComponent<IUnitSpaceType> ();
				if (this.IsTargetAttackable (zombieTarget)) {
					this.SetAttackTarget (zombieTarget);
					return true;
				}
			}
		}
		return false;
	}

	protected override GameObject DecideBulletPrefab ()
	{
		GameObject bullet = ammo;
		if (this.ammos.Length > 0) {
			int totalWeight = 0;
			int extraWeight = 0;
			for (int i = 0; i < this.ammos.Length; i++) {
				extraWeight = 0;
				float modifier = 0f;
				if (HumanRangerRangeAttack.humanRangerSpecialAttack_ChanceModifiers.TryGetValue (this.ammos [i].key, out modifier)) {
					// Bonus weight is the base weight scaled by the key's modifier and rounded:
					// base 10 with modifier 0.3 gives 3.
					extraWeight = Mathf.RoundToInt (this.ammos [i].baseWeight * modifier);
					var ammodata = ammos [i];
					ammodata.extraWeight = extraWeight;
					ammos [i] = ammodata;
				}
				totalWeight += this.ammos [i].finalWeight;
			}
			// The roll covers 1..totalWeight inclusive, and each entry covers up to its running
			// total, so each entry's share follows its weight.
			int randomNum = UnityEngine.Random.Range (1, totalWeight + 1);
			int sum = 0;
			for (int i = 0; i < this.ammos.Length; i++) {
				// sum is the total of all earlier weights, so with weights 3 and 1, rolls 1 to 3
				// pick the first entry and roll 4 picks the second.
				sum += i <= 0 ? 0 : this.ammos [i - 1].finalWeight;
				if (randomNum <= this.ammos [i].finalWeight + sum) {
					bullet = this.ammos [i].prefab;
					break;
				}
			}
		}
		return bullet;
	}

	public override void ShootAmmo ()
	{
		if (this.ammo_instance == null) {
			return;
		}

		if (this.m_Audio != null && sfx_throw_normal != null && this.elemental.GetElement () == ElementType.None) {
			AudioManager.PlayAudio (this.m_Audio, this.sfx_throw_normal);
		}

		if (this.ammo_instance != null) {
			AutoRotate rotate = this.ammo_instance.GetComponent<AutoRotate> ();
			if (rotate != null) {
				rotate.enabled = true;
			}
			this.ammo_instance.transform.SetParent (null);
			IAmmo magicGrenade = this.ammo_instance.GetComponent<IAmmo> ();
			if (magicGrenade != null) {
				magicGrenade.SetOwner (this.characterRef.GetClassInstance ());
				magicGrenade.SetAttackTarget (this.attackTarget);
				Vector2 random = UnityEngine.Random.insideUnitCircle;
				Vector3 momentAttackTarget;
				// Against the ship with randomTargetPos on, the aim point is 2 units forward with
				// up to 2 units of sideways scatter.
				if (this.randomTargetPos && this.attackTarget == SingleInstance<BattleController>.Instance.ShipStim) {
					momentAttackTarget = this.attackTarget.transform.position + random.x * Vector3.right * 2 + Vector3.forward * 2;
				} else if (this.attackTarget != null) {
					momentAttackTarget = this.attackTarget.transform.position
					+ Vector3.up * 1f * this.attackTarget.transform.lossyScale.y + Vector3.forward * 0.2f;
				} else {
					momentAttackTarget = this.lastTargetPosition + Vector3.up;
				}
				magicGrenade.MoveTo (momentAttackTarget, this.throwSpeed, 10);
			} else {
				GenericBomb bomb = ammo_instance.GetComponent<GenericBomb> ();
				if (bomb != null) {
					bomb.SetOwner (this.characterRef.GetClassInstance ());
					bomb.SetActive (true);
					bomb.GetComponent<Collider> ().enabled = true;
					bomb.GetComponent<Rigidbody> ().isKinematic = true;
					// Running the arc on the battle controller keeps it going even if this
					// ranger's object is disabled.
					SingleInstance<BattleController>.Instance.StartCoroutine (ThrowBomb (bomb, ammo_instance.transform.position,
						this.lastTargetPosition, this.throwBombHeight, this.throwBombTime)
					);
				}
			}
		}
		// Cleared so the same instance is never thrown twice.
		this.ammo_instance = null;
	}

	IEnumerator ThrowBomb (GenericBomb bomb, Vector3 startPos, Vector3 endPos, float height, float time)
	{
		float t = 0;
		// The control point sits height above the midpoint, so the arc's peak at half time is
		// height/2 above it: 2 units with the default of 4.
		Vector3 mid = (startPos + endPos) / 2 + Vector3.up * height;
		// WaitUntil runs the predicate once per frame, so it both steps the bomb and ends the
		// wait; on the frame time is reached, physics resumes and the bomb explodes.
		yield return new WaitUntil (() => {
			if (t < time) {
				t += Time.deltaTime;
				bomb.transform.position = BezierCurve.GetPoint (startPos, mid, endPos, t / time);
				return false;
			} else {
				bomb.GetComponent<Rigidbody> ().isKinematic = false;
				bomb.Explode ();
				return true;
			}
		});
	}
}
