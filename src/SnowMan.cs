/*
 * An IceWall variant that lobs a pooled snowball, once per interval, at the first active target
 * found within a radius and inside the stage's main zone. A coroutine counts down the interval and
 * calls the shot routine. Each ball hit switches the freeze animation to a different one of four
 * variants.
 */
using System.Collections;
using UnityEngine;

public class SnowMan : IceWall, IBallHit
{
	public Transform shootSnowballAnchor;

	public GameObject snowball_prefab;

	public float shootSnowballAngle = 75f;

	public float detectTargetRadius = 20f;

	public LayerMask explosionLayer;

	public float shootSnowballInterval = 1f;

	/// <summary>
	/// The buffer holds three entries, so each shot considers at most three nearby colliders.
	/// </summary>
	private Collider[] potentialTargetsHeap;

	private int anim_hash_freezeWay;

	private int anim_hash_freeze;

	private Animator anim;

	private int currentFreezeway;

	private Coroutine shootSnowballRoutine;

	/// <summary>
	/// Overrides the base OnEnable without calling it. The method resets the freeze state directly
	/// and restarts the shooting loop, stopping any earlier loop first.
	/// </summary>
	protected override void OnEnable()
	{
		canFreezeZombie = true;
		lastCheckFreezeZombieTime = Time.time;
		if (shootSnowballRoutine != null)
		{
			StopCoroutine(shootSnowballRoutine);
		}
		shootSnowballRoutine = StartCoroutine(ShootSnowballCoroutine());
	}

	protected override void Awake()
	{
		base.Awake();
		potentialTargetsHeap = new Collider[3];
		anim = GetComponentInChildren<Animator>();
		anim_hash_freezeWay = Animator.StringToHash("FreezeWay");
		anim_hash_freeze = Animator.StringToHash("Freeze");
		currentFreezeway = Random.Range(0, 4);
	}

	private void Start()
	{
		// Starts the loop only if OnEnable has not already started one.
		if (shootSnowballRoutine == null)
		{
			shootSnowballRoutine = StartCoroutine(ShootSnowballCoroutine());
		}
	}

	/// <summary>
	/// The interval counts down by frame time and the shot fires once the timer drops below zero.
	/// With an interval of 1, the first shot comes slightly after 1 second. base.enabled is checked
	/// only between shots, so the loop ends after the next shot once the component is disabled.
	/// </summary>
	private IEnumerator ShootSnowballCoroutine()
	{
		float timer = shootSnowballInterval;
		while (base.enabled)
		{
			yield return new WaitUntil(() =>
			{
				if (timer < 0f)
				{
					timer = shootSnowballInterval;
					ShootSnowBall();
					return true;
				}
				timer -= Time.deltaTime;
				return false;
			});
		}
	}

	private void ShootSnowBall()
	{
		// Fills the reused buffer and returns how many of its slots hold valid colliders.
		int hitCount = Physics.OverlapSphereNonAlloc(base.transform.position, detectTargetRadius, potentialTargetsHeap, explosionLayer);
		int targetIndex = -1;
		for (int i = 0; i < hitCount; i++)
		{
			// Every collider on the layer is expected to carry an IActive component. The first
			// active one inside the main zone is picked.
			if (potentialTargetsHeap[i].GetComponent<IActive>().IsActivated && Rect2D.ContainsPosition(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, potentialTargetsHeap[i].transform.position))
			{
				targetIndex = i;
				break;
			}
		}
		if (targetIndex == -1)
		{
			return;
		}
		GameObject target = potentialTargetsHeap[targetIndex].gameObject;
		GameObject snowball = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(snowball_prefab, shootSnowballAnchor.position, snowball_prefab.transform.rotation);
		// The pool may return nothing; in that case no shot is fired.
		if (!(snowball != null))
		{
			return;
		}
		RigidbodyAmmo component = snowball.GetComponent<RigidbodyAmmo>();
		Rigidbody snowballBody = snowball.GetComponent<Rigidbody>();
		float horizontalDistance = CustomMethods.GetHorizontalDistance(base.transform.position, target.transform.position);
		float force = CustomMethods.CalculatgeProjectileForce(Time.deltaTime, shootSnowballAngle, 1f, shootSnowballAnchor.position.y, horizontalDistance);
		// Aims above the target by distance × tan(angle) to make a lob. At 75° and 4 units away,
		// tan 75° ≈ 3.73, so the aim point is about 14.9 units up. The direction is measured from
		// the snowman's position, not from the anchor.
		Vector3 direction = target.transform.position + Vector3.up * horizontalDistance * Mathf.Tan(shootSnowballAngle * Mathf.Deg2Rad) - base.transform.position;
		direction = direction.normalized;
		// Acceleration mode ignores the body's mass.
		snowballBody.AddForce(force * direction, ForceMode.Acceleration);
	}

	public void OnBallHit(Collider ball, Vector3 position)
	{
		// Rerolls until the variant differs from the current one. With four possible values, the
		// loop ends quickly.
		int newFreezeway = currentFreezeway;
		while (newFreezeway == currentFreezeway)
		{
			newFreezeway = Random.Range(0, 4);
		}
		currentFreezeway = newFreezeway;
		anim.SetFloat(anim_hash_freezeWay, currentFreezeway);
		anim.Play(anim_hash_freeze, -1, 0f);
	}
}
