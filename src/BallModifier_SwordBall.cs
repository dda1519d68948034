/*
 * Gives the ball a set of orbiting swords. When the modifier is first enabled in "BattleScene", a
 * coroutine waits for the battle to begin. It then instantiates the equipment prefab and
 * configures it from level-based values: sword count, rotation speed, sword size, attack and
 * piercing multipliers. Later enables and disables only show or hide that instance and hide its
 * sword objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_SwordBall : BallModifier
{
	public GameObject ballEquipment;
	private GameObject ballEquipment_instance;

	List<GameObject> swordList = new List<GameObject>();

	/// <summary>
	/// Level 3 gives 3 swords; from level 5 there are always 5.
	/// </summary>
	public int swordCount
	{
		get
		{
			return Mathf.Min(level, 5);
		}
	}

	public float rotateSpeed
	{
		get
		{
			// Level 10 gives 0.05 * 10 + 1.1 = 1.6.
			return 0.05f*level+1.1f;
		}
	}

	private bool activeBigSword
	{
		get
		{
			return level >= 5;
		}
	}

	private bool activePiecing
	{
		get
		{
			return level >= 10;
		}
	}

	private float piercingMultiplier
	{
		get
		{
			if(activePiecing)
			{
				return 2f;
			}
			return 1f;
		}
	}

	private float attackMultiplier
	{
		get
		{
			switch(level)
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				{
					return 1f;
				}
				case 6:
				{
					return 1.5f;
				}
				case 7:
				{
					return 2f;
				}
				case 8:
				{
					return 2.5f;
				}
				case 9:
				{
					return 3f;
				}
				case 10:
				{
					return 3.5f;
				}
			}
			return 1f;
		}
	}

	private BallEquipment.EquipmentType swordType
	{
		get
		{
			if(activeBigSword)
			{
				return BallEquipment.EquipmentType.BigSword;
			}
			return BallEquipment.EquipmentType.SmallSword;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if(ballEquipment_instance != null)
		{
			ballEquipment_instance.SetActive(true);

			// The sword child objects start hidden on re-enable.
			var swordSetups = ballEquipment_instance.GetComponentsInChildren<SwordAnimCallback>();
			foreach(var item in swordSetups)
			{
				item.gameObject.SetActive(false);
			}
		}
		else
		{
			// Outside "BattleScene", no equipment is created.
			if(GlobalGameController.currentScene == "BattleScene")
			{
				StartCoroutine(DelayStart());
			}
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if(ballEquipment_instance != null)
		{
			ballEquipment_instance.SetActive(false);

			var swordSetups = ballEquipment_instance.GetComponentsInChildren<SwordAnimCallback>();
			foreach(var item in swordSetups)
			{
				item.gameObject.SetActive(false);
			}
		}
	}

	private IEnumerator DelayStart()
	{
		yield return new WaitUntil(()=> 
		{
			return SingleInstance<BattleController>.Instance.IsBattleBegan;
		});
		ballEquipment_instance = Instantiate(ballEquipment);
		var swordSetup = ballEquipment_instance.GetComponent<BallEquipment>();
		// The level-based values are read once, here, when the instance is configured.
		swordSetup.SetEquipment(pinballGameLogic, swordType, rotateSpeed, swordCount, hitLayer, attackMultiplier, piercingMultiplier);
	}
}
