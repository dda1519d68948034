/*
 * Scene-level holder of shared game data: currency caps, server endpoint and data-path constants,
 * per-level flags, and inspector-assigned prefab references for heroes, zombies, crates, battle
 * effects and loot. Object pools register in the static poolList through AddObjectPool and are
 * found by name through FindObjectPool or GetInstanceFromPool, so every GlobalData instance shares
 * one registry. Start launches DoStart as a separate coroutine, which waits for the UI canvas
 * prefabs to preload and then runs InitializeStatic and the in-game and in-profile message
 * handlers, in that order. Reset clears the cry-sequence and victory flags and empties both fever
 * PowerUp lists.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

[ExecutionOrder(76)]
public partial class GlobalData : WaitableManager<GlobalData>
{
	public const string RECEIPT_DATA_PATH = "receipt.bin";

	/// <summary>
	/// Every currency cap here is 10000.
	/// </summary>
	public const int MAXCOIN = 10000;
	public const int MAXREALMONEY = 10000;
	public const int MAXGEMS = 10000;
	public const int MAX_LIMITEDSTORECOIN = 10000;
	/// <summary>
	/// Bug-report collection endpoints for three environments, told apart by the suffix of the
	/// constant name.
	/// </summary>
	public const string MISSINGREPORT_CLIENT = "https://www.jsonstudio.com/?open=functions&appid=YOUR_CLIENT_APP_ID&env=11&func=bugReportCollection&apikey=YOUR_CLIENT_API_KEY";
    public const string MISSINGREPORT_STAGING = "https://www.jsonstudio.com/?open=functions&appid=YOUR_STAGING_APP_ID&env=11&func=bugReportCollection&apikey=YOUR_STAGING_API_KEY";
    public const string MISSINGREPORT_PROD = "https://www.jsonstudio.com/?open=functions&appid=YOUR_PROD_APP_ID&env=11&func=bugReportCollection&apikey=YOUR_PROD_API_KEY";
	public const string SHOP_POST_SAME_CURR_TYPE = "http://api-legacy.example/GetShopPackageInfo";

    public const string SHOP_POST_URL = "https://api-staging.example/GetShopPackageInfo";
    public const string APIURL = "https://api-staging.example";
    
	public const string SUPPORT_PATH = "https://support.example";

	/// <summary>
	/// Data asset paths without file extensions; the consts that are not public can be reached only
	/// from inside GlobalData, including its other partial declarations.
	/// </summary>
	const string STIM_PATH = "Data/StimulateData";
	public const string GLOBALDATA = "Data/CharacterRelatedData/Attributes/GlobalData";
	public const string HERODATA = "Data/CharacterRelatedData/Attributes/HeroData";
	const string AXEDATA = "Data/CharacterRelatedData/Attributes/AimerData";
	const string RAILDATA = "Data/CharacterRelatedData/Attributes/WellData";
	const string CRATE_ATTRIBUTES = "Data/CharacterRelatedData/Attributes/CrateData";
	public const string ZOMBIEDATA_PATH = "Data/ZombieData";
	const string SHIPATTIBUTE_PATH = "Data/CharacterRelatedData/Attributes/ShipData";

	public IZombieData zombieData;

	//PowerUp
	public List<PowerUp> fever_BigBall = new List<PowerUp>();
	/// <summary>
	/// GetFeverBG searches both fever lists, checking fever_Multiplier before fever_BigBall, and
	/// Reset empties them.
	/// </summary>
	public List<PowerUp> fever_Multiplier = new List<PowerUp>();

	/*
	 * 在OnLevelStart/OnLevelFinished中执行相关操作
	 * 在Selection页面的OnUILoad中执行相关Reset操作
	*/

	public bool StartCrySequence = false;   //命中oozeGate
	/// <summary>
	/// Reset puts all three of these flags back to false.
	/// </summary>
	public bool EndCrySequence = false;     //命中oozeGate
	public bool showVictoryFlash = false;   //胜利后的动画效果



	// Shared
	public static List<ObjectPool> poolList = new List<ObjectPool>();

	public GameObject prefabCanvas;

	public GameObject prefabBall;

	public GameObject prefabBallPowerUpNone_NoTrail;
	public GameObject prefabBallPowerUpNone_Trail;
	public GameObject prefabBallPowerUpNone_FullTrail;

	public GameObject prefabPowerUpIndicator;

	public GameObject iterator_BaoQuan;		//对应webdata BaoQuan

	//Lab 尸朋所  (应该是存放zombielogic的，之前命名存在问题)
	public GameObject prefabShield;     //shield_
	public GameObject prefabWeapon;     //Weapon_
	public GameObject prefabAxe;  //Axe_
	public GameObject prefabCrate;      //XXX_
	public GameObject prefabSailor;     //pir_
	public GameObject goPickAxeZombie;  //Miner_
	public GameObject prefabCaveShield; //Mole_
    public GameObject gobjMoleSpecial; //Mole_



	/// <summary>
	/// Header only labels inspector sections; public GameObject fields are serialized by Unity and
	/// can be assigned in the inspector.
	/// </summary>
	[Header("Prefabs_Heroes")]
	public List<GameObject> prefabOfHeroes = new List<GameObject>();

	[Header("Prefabs_Girl")]
	public GameObject prefabGuard; 	//右侧新手导航

	public GameObject prefabHinttingArrow;

	[Header("Prefabs_Zombie")]
	public GameObject prefabZombieGroundBase;

	public GameObject prefabZombieGroundLv1;
	public GameObject prefabZombieGroundLv2;
	public GameObject prefabZombieGroundLv3;

	public GameObject prefabZombieGroundLv2AND3;//使用Lv2AND3，checkout Zombie.cs中GetPrefabZombie函数

	public GameObject prefabZombieGroundElite_ice;
	public GameObject prefabZombieGroundElite_shock;

	public GameObject prefabZombieGroundElite_ice_PickAxe;
	public GameObject prefabZombieGroundElite_shock_PickAxe;

	public GameObject prefabZombieGroundElite_ice_Weapon;
	public GameObject prefabZombieGroundElite_shock_Weapon;

	public GameObject prefabZombieGroundElite_ice_Shield;
	public GameObject prefabZombieGroundElite_shock_Shield;

	public GameObject[] prefabZombieGroundEliteBoss;

	public GameObject prefabZombieAirBase;
	public GameObject prefabZombieAirLv1_V;
	public GameObject prefabZombieAirLv2AND3_V;

	public GameObject prefabZombieAirElite_ice;
	public GameObject prefabZombieAirElite_shock;

	public GameObject[] prefabZombieAirEliteBoss;

	public GameObject[] prefabZombies;
	public GameObject[] prefabEliteZombies;

	public GameObject[] prefabOfClownMachines;

	[Header("Prefabs_Crate")]
	public GameObject prefabCrateBase;

	public GameObject prefabCratePlain;
	public GameObject prefabCrateIce;
	public GameObject prefabCrateExplosive;
	public GameObject prefabCrateShock;

    public GameObject prefabPinkCratePlain;



	[Header("Prefabs_BattleEffect")]
	public GameObject prefabFreeze;
	public GameObject prefabShock;
	public GameObject prefabOnFire;          // 燃烧 ~ OnFire
    public GameObject[] prefabDots;
	public GameObject prefabPoison;
	public GameObject prefabSlow;
	public GameObject prefabSlowOnBall;
    public GameObject prefabExposure;
    public GameObject prefabBurn;   //灼烧【注意跟“燃烧“prefabOnFire 区分开来");

	//闪光和魔法都是Light Module用来声光效果模拟
	public GameObject prefabSamePaticleSlow;
	public GameObject prefabFlanch;
	public GameObject prefabKnockback;
	public GameObject prefabStun;
	public GameObject prefabBeSnared;
	public GameObject prefabBlind;
    public GameObject prefabSlipper;

	public GameObject prefabAssistedByTwoPartyEffect;

	public GameObject prefabReflexParticle;
	public GameObject prefabReflectEffect;

	public GameObject prefabExplosion;
	public GameObject prefabExplosionPlain;
	public GameObject prefabExplosionFire;
	public GameObject prefabExplosionIce;
	public GameObject prefabExplosionShock;

	public GameObject prefabConversion_Ice;
	public GameObject prefabConversion_Shock;

	public GameObject[] prefabCrateAtlas;

	public GameObject prefabBossPhase02OpenBarrel;

	public GameObject prefabZombieSpell_IceCircle;
	public GameObject prefabZombieSpell_ShockCircle;
	public GameObject prefabZombieSpell_ForceField;

	[Header("Item")]
	public GameObject goLootCoin;
	public GameObject goLootTreasurePot;
	public GameObject goPotionItem;
	public GameObject goTreasureItem;

	public GameObject prefabIconPrefabCanvas;

	public GameObject prefabLightning;
	public GameObject prefabLightningOtherCamera;

	public GameObject prefabCoin;

	/// <summary>
	/// An instance method that writes to the static list, so pools added through any instance land
	/// in the same registry; nothing here checks for duplicates, so adding a pool twice adds a
	/// second entry.
	/// </summary>
	public void AddObjectPool(ObjectPool pool)
	{
		poolList.Add(pool);
	}

	/// <summary>
	/// Scans poolList in registration order and returns the first match. With _withExtraInfo true
	/// it compares the pool's name; otherwise it compares mainPrefabName. If two pools share a
	/// mainPrefabName, the one registered earlier wins. When nothing matches, it logs the name and
	/// returns null.
	/// </summary>
	public static ObjectPool FindObjectPool(string _objName, bool _withExtraInfo = false)
	{
		for (int i = 0; i < poolList.Count; i++)
		{
			if (_withExtraInfo)
			{
				if (poolList[i].name == _objName)
				{
					return poolList[i];
				}
			}
			else
			{
				if (poolList[i].mainPrefabName == _objName)
				{
					return poolList[i];
				}
			}
		}

		Utils.logr.Log("Could not find ObjectPool with name " + _objName);

		return null;
	}

	/// <summary>
	/// Requires a registered pool that matches _objName; the lookup result is used directly and
	/// _count is passed to ObjectPool.Get.
	/// </summary>
	public static GameObject GetInstanceFromPool(string _objName, int _count = 0, bool _withExtraInfo = false)
	{
		return FindObjectPool(_objName, _withExtraInfo).Get(_count);
    }

	/// <summary>
	/// A null powerUp gives null. Otherwise it returns the feverBG of the first PowerUp with the
	/// same element, searching fever_Multiplier before fever_BigBall. If both lists hold a fire
	/// PowerUp, the multiplier entry's feverBG is returned; with no element match the result is
	/// null.
	/// </summary>
	public GameObject GetFeverBG(PowerUp powerUp = null)
	{
		if (powerUp == null)
		{
			return null;
		}
		else
		{
			for (int i = 0; i < fever_Multiplier.Count; i++)
			{
				if (fever_Multiplier[i].element == powerUp.element)
				{
					return fever_Multiplier[i].feverBG;
				}
			}

			for (int i = 0; i < fever_BigBall.Count; i++)
			{
				if (fever_BigBall[i].element == powerUp.element)
				{
					return fever_BigBall[i].feverBG;
				}
			}
		}

		return null;
	}

    protected override void Awake()
    {
		base.Awake();
    }

    // Use this for initialization
    override public IEnumerator Start()
	{
	    // DoStart runs as its own coroutine, and base.Start's enumerator is returned without
	    // waiting for it, so code running right after Start cannot assume InitializeStatic has
	    // run.
	    StartCoroutine(DoStart());
		return base.Start();
	}


    IEnumerator DoStart()
    {
        //Let's preload some ui prefabs since we are going to need them
        yield return
            StartCoroutine(AssestsBundleManager.Manager.PreloadGroupCanvasPrefab(PrefabsGenre.UI, null,
                allUIpreloaded: () => { logr.Log("Global start, HandleInProfileGlobalmesage"); }));

        // Runs only after the UI group preload coroutine has finished, because of the yield return
        // above.
        InitializeStatic();

        //receive 2 in inGame message, and forward to ui
        HandleInGameGlobalMessage();

        HandleInProfileGlobalMessage();

    }

    /*
     * 在Selection页面的OnUILoad中执行相关Reset操作
    */
    public new void Reset ()
	{
		// Declared new, so it hides rather than overrides any base Reset; a call through a
		// base-class reference does not reach this method.
		StartCrySequence = false;
        EndCrySequence = false; 
        showVictoryFlash = false;

		// Clearing drops the list entries but leaves the PowerUp objects themselves untouched.
		fever_Multiplier.Clear();
		fever_BigBall.Clear();
	}
}
