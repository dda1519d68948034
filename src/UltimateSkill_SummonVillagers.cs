/*
 * Lets the player pick a ground spot for summoning one villager while play is slowed.
 * SkillCoroutine starts the hint and slow motion, then polls the input controller each frame and
 * feeds CheckPlayerInput until inQte is cleared. Dragging moves a ground marker toward the latest
 * position accepted by GetValidSpawnPosition. Lifting the first touch spawns the villager chosen
 * by tier and ends the skill through FinishQTE and CastSkillOver. SetTier picks the villager type
 * and scales energy and duration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UltimateSkill_SummonVillagers : UltimateSkill, IEvolvable {
	private bool hasValidPosition;
	private Vector3 spawnPosition;
	private Vector3 lastSpawnPosition;
	private Vector3 curPosition;
	private GameObject groundMark_instance;
	private UISkillHintPointView ui_hint_point_instance;
	public GameObject groundMask_prefab;
	public GameObject ui_hint_prefab;

	private string villager_ranger_name	= "HumanRanger";
	private string villager_bomber_name	= "HumanBomber";
	private string villager_mage_name	= "HumanMage";

	private int tier;
	private int maxTier = 3;

	public override void CastSkillBegan( GameObject target, Vector3 position )
	{
		// A second cast while active is ignored, so the marker and positions are not reset
		// mid-placement.
		if (isActive)
		{	return;
		}
		base.CastSkillBegan(target, position);
		hasValidPosition		= false;
		// This default spot is used until a valid drag happens: 10 units behind the stage centre
		// on z, at y 0.1.
		spawnPosition			= SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 10;
		spawnPosition.y			= 0.1f;
		lastSpawnPosition		= spawnPosition;
		curPosition				= spawnPosition;
		// The marker is created only if it is missing; FinishQTE destroys it, so each cast
		// normally gets a new one.
		if (groundMark_instance == null)
		{	groundMark_instance	= GameObject.Instantiate(groundMask_prefab, spawnPosition, groundMask_prefab.transform.rotation);
		}
	}

	protected override IEnumerator SkillCoroutine()
	{
		yield return null;
		inQte = true;

		spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());
		yield return null;

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 10000000000000f);
		// The predicate runs each frame and reads the current touch state; it returns true only
		// after FinishQTE clears inQte.
		yield return new WaitUntil(()=>{
			if (!inQte)
			{	return true;
			}
			CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
			return false;
		});
	}

	protected override IEnumerator SkillHintCoroutine()
	{
		ui_hint_point_instance			= GameObject.Instantiate(ui_hint_prefab).GetComponent<UISkillHintPointView>();
		if (ui_hint_point_instance != null)
		{	ui_hint_point_instance.MySkill			= this;
			if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
			{	ui_hint_point_instance.ShowUIHint();
			}
		}
		yield return null;
	}
	
	public override void CastSkillOver()
	{
		if (!isActive)
		{	return; 
		}
		base.CastSkillOver();
		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
	}
	
	void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
	{	if (!inQte)
		{	return;
		}
		// Only touch ID 0 counts; other touches neither move the marker nor spawn.
		if (touchID == 0 && (phase == TouchPhase.Began || phase == TouchPhase.Moved))
		{	
			RaycastHit rayCastHitInfo;
			Ray ray = Camera.main.ScreenPointToRay(position);
			if (Physics.Raycast(ray, out rayCastHitInfo, 100, GlobalSettings.groundLayer))
			{	//valid
				hasValidPosition = true;
				curPosition = rayCastHitInfo.point;
	
				// A squared distance above 0.1 means a move of more than about 0.32 units from the
				// last spawn spot. Smaller moves, and spots that fail the validity check, keep the
				// old spawn position.
				if (Vector3.SqrMagnitude(curPosition - lastSpawnPosition) > 0.1f)
				{	if (GetValidSpawnPosition(ref curPosition))
					{	spawnPosition = curPosition;
					}
				}
			}
			if (groundMark_instance != null)
			{	groundMark_instance.transform.position	= Vector3.Lerp(lastSpawnPosition, spawnPosition, 25 * Time.deltaTime);
			}
			lastSpawnPosition = spawnPosition;
		}
		else if (touchID == 0  && phase == TouchPhase.Ended && hasValidPosition)
		{	SpawnVillager(spawnPosition);
			FinishQTE();
		}
	}

	private bool GetValidSpawnPosition(ref Vector3 position)
	{
		Rect2D mainZone	= SingleInstance<BattleController>.Instance.CurrentStage.MainZone;
		float padding = 1;
		Vector3 pos		= position;
		// Pulls the point inside the stage's main zone before the distance check against the ship.
		Rect2D.ClampVector3(ref pos, mainZone, 4);


		float sqrDis = Vector3.SqrMagnitude(pos - (SingleInstance<BattleController>.Instance.ShipStim.transform.position));
		// Within 5 units of the ship, or farther than 27, this corrects the z of pos. The sphere
		// check below uses the corrected pos.
		if (sqrDis < 25)
		{	pos.z = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 5;
		} else if (sqrDis > (27 * 27))
		{	pos.z = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 27;
		}

		// The spot is valid only if a 0.5-radius sphere at the corrected point touches none of the
		// unwalkable, destructable or character layers. On failure the ref position is left
		// unchanged.
		if (Physics.CheckSphere(pos, 0.5f, GlobalSettings.unwalkableLayer | GlobalSettings.destructable | GlobalSettings.characterLayer) == false)
        {	position = pos;
			position.y = 0.1f;
			return true;
		}
		else
		{	return false;
		}
	}

	protected override void FinishQTE()
	{	if (!inQte)
		{	return;
		}
		base.FinishQTE();
		if (groundMark_instance != null)
		{	Destroy(groundMark_instance);
		}
		ui_hint_point_instance.Close();
		CastSkillOver();
	}

	private string HumanName {
		get
		{	if (tier <= 1)
			{	return villager_ranger_name;
			}
			else if (tier == 2)
			{	return villager_bomber_name;
			}
			else
			{	return villager_mage_name;
			}
		}
	}

	public void SetTier(int _tier)
	{	float multiplier			= 1;
		tier						= _tier;
		// Tier 1 or less gives energy 1 and duration x1. Tier 2 gives energy 2 and x1.25, and tier
		// 3 gives energy 1.4 and x1.5. A tier above 3 leaves energyMulitplier as it was and uses
		// x1. Each call adds another multiplier modifier to DurationAttribute.
		if (tier <= 1)
		{	energyMulitplier		= 1;
			multiplier				= 1 + 0;
		}
		if (tier == 2)
		{	energyMulitplier		= 2;
			multiplier				= 1 + 0.25f;
		}
		if (tier == 3)
		{	energyMulitplier		= 1.4f;
			multiplier				= 1 + 0.5f;
		}
        DurationAttribute.AddModifier(new AttributeModifier(multiplier, AttributeModifierAlgorithmType.LinearMultiplication));
	}

	public int Tier
	{	get
		{	return tier;
		}
	}
	public int MaxTier {
		get {
			return maxTier;
		}
		set {
			maxTier = value;
		}
	}

	private void SpawnVillager(Vector3 pos)
	{
		// Elite and solo difficulties spawn the villager at level 2; all others spawn it at level
		// 1.
		int lv						= (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo) ? 2 : 1;
		GameObject instance			= Singleton<ZombiePool>.Instance.Spawn(HumanName, pos, Quaternion.Euler(0, 180, 0), SingleInstance<BattleController>.Instance.CurrentStage.transform, 1, lv, ElementType.None);
		if (instance != null)
		{	HumanLogic hl			= instance.GetComponent<HumanLogic>();
			hl.ActivateAll();
			hl.isOnCage				= false;
			hl.enableBallHitBuff	= true;
			DamagableLogic dl		= hl.GetComponent<DamagableLogic>();
			dl.unitSpaceType		= UnitSpaceType.ground;
			StimulatorLogic sl		= instance.GetComponent<StimulatorLogic>();
			sl.enabled				= true;
			sl.SetActive(true);
			NormalBounceLogic be	= instance.GetComponent<NormalBounceLogic>();
			if (be == null)
			{	be					= instance.AddComponent<NormalBounceLogic>();
			}
			Rigidbody rb			= instance.GetComponent<Rigidbody>();
			// A very large mass means things that hit the rigidbody barely move it, and the
			// non-trigger collider below makes those collisions solid.
			rb.mass					= 9999;
			be.bounceBackStrength	= BounceStrength.High;
			be.SetBounce(true);
			instance.GetComponent<Collider>().isTrigger	= false;
		}
	}
}
