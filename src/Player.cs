/*
 * Keeps one player's runtime state: currency bank, PlayFab item inventory, heroes and their battle
 * order, owned skills, energy, zombie cards and the persisted PlayerSave. Awake builds the empty
 * containers; Init then runs LoadData, rebuilds heroes from the save (InitHeros), orders them
 * (InitHeroSequence) and grants the tutorial heroes and skills that the farthest reached level
 * calls for. Rewards flow either into per-battle counters (PickRewardInBattle) or straight to the
 * server (PickRewardPermantently). Static BattleController, GlobalGameController and damage
 * events, subscribed in OnEnable, drive the battle lifecycle. Several methods read the player
 * through Singleton<GlobalGameController>.Instance.CurrentPlayer rather than this.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class Player : MonoBehaviour {
	/// <summary>
	/// Static events shared by every Player; each passes the raising Player as its first argument
	/// so subscribers can tell which instance changed.
	/// </summary>
	public static event Action<Player, Reward> OnPlayerGetReward;
	public static event Action<Player, int> OnPlayerAddEnergy;
	public static event Action<Player, int> OnPlayerMaxEnergyChanged;
	/// <summary>
	/// Raised from AddEnergy with the amount just added, not the total, whenever current energy
	/// already covers the current hero's skill cost.
	/// </summary>
	public static event Action<Player, int> OnPLayerHasEnergyForSkill;
	public static event Action<Player, int> OnPlayerLoseEnergy;
	public static event Action<Player> OnPlayerKilled;
	public static event Action<Player, Hero> OnPlayerAddHero;
	/// <summary>
	/// player setting onLoadSaveData.
	/// </summary>
	public static event OnPlayerLoadData onPlayerLoadData;
	public delegate void OnPlayerLoadData();

	/// <summary>
	/// Raised by the TemporarilyUsedGold and TemporarilyUsedGem setters with the clamped amount, on
	/// every assignment, even when the value did not change.
	/// </summary>
	public static event OnTemporaryCurrencyChanged onTemporaryCurrencyChanged;
	public delegate void OnTemporaryCurrencyChanged(Player player, ItemType currency, int currentAmount);

	/// <summary>
	/// Balance per currency type. Awake seeds nine keys at zero and LoadData resets them to
	/// starting values, so gold and gems are always present when subFromBank and checkLuck index
	/// them directly.
	/// </summary>
	public Dictionary<ItemType, int> bank;
	/// <summary>
	/// Gold and gems reserved but not yet spent; getFromBank subtracts them from the bank balance.
	/// Never below zero because the setters clamp.
	/// </summary>
	private int temporarilyUsedGold;
	private int temporarilyUsedGem;
	public int maxCoins;
	public int maxLevel;
	/// <summary>
	/// Non-currency loot gathered during a battle, keyed by item id with summed amounts; only
	/// PickRewardInBattle writes to it here.
	/// </summary>
	public Dictionary<string, int> tempRewardInBattle;
	/// <summary>
	/// Created in Awake by Aes.Create, which generates a random key and IV, so the encrypted
	/// counters below can only be read back within the same run. Any access to collectedCoins or
	/// collectedDiamonds before Awake has run would fail on the null aes.
	/// </summary>
	private Aes aes;
	/// <summary>
	/// Encrypted text of the per-battle coin and diamond counts; set through the collectedCoins and
	/// collectedDiamonds properties, never read directly.
	/// </summary>
	private byte[] encryptedCollectedCoin;
	private byte[] encryptedCollectedDiamond;
	public int maxHP = 1000;
	public float passLevelReviveHPMultiplier = 0.1f;
	public List<PrebattleItem> purchaseBeforeBattle = new List<PrebattleItem>();

	/// <summary>
	/// Stores the value as its decimal string encrypted with aes. The getter decrypts and parses;
	/// if parsing fails the result stays 0. Example: with 10 stored, collectedCoins += 5 decrypts
	/// "10", parses 10 and encrypts "15".
	/// </summary>
	public int collectedCoins {
		get {
			int result = 0;
			int.TryParse(CustomMethods.DecryptStringFromBytes_Aes(encryptedCollectedCoin, aes.Key, aes.IV), out result);
			return result;
		} set {
			encryptedCollectedCoin = CustomMethods.EncryptStringToBytes_Aes(value.ToString(), aes.Key, aes.IV);
		}
	}

	/// <summary>
	/// Same encrypted storage as collectedCoins, using its own byte array so the two counts stay
	/// independent.
	/// </summary>
	public int collectedDiamonds {
		get {
			int result = 0;
			int.TryParse(CustomMethods.DecryptStringFromBytes_Aes(encryptedCollectedDiamond, aes.Key, aes.IV), out result);
			return result;
		} set {
			encryptedCollectedDiamond = CustomMethods.EncryptStringToBytes_Aes(value.ToString(), aes.Key, aes.IV);
		}
	}

	/// <summary>
	/// Reset in HandleOnBattleBegan and raised in HandleOnDamagableObjectDie only for objects on
	/// the enemy layer, once the prologue flag is set.
	/// </summary>
	private int killedZombiesAmount;

	public int KilledZombiesAmount { get { return killedZombiesAmount; } }

	public int ValueToDate { get; set; }

	/// <summary>
	/// Player meta info saved in app cache.
	/// </summary>
	public PlayerMetaInfo metaInfo;
	/// <summary>
	/// The player save holding current player current save.
	/// </summary>
	public PlayerSave currentSave;
	/// <summary>
	/// Local mirror of the PlayFab inventory, matched either by catalog id or by instance id; Awake
	/// replaces it with a fresh list.
	/// </summary>
	public List<ItemMetaData> items = new List<ItemMetaData>();

	/// <summary>
	/// Returns null before a sequence exists; otherwise defers to the sequence's own choice of
	/// current hero.
	/// </summary>
	public Hero CurrentHero {
		get {
			if (heroSequence == null)
				return null;
			return heroSequence.CurrentHero;
		}
	}
	public HeroSequence heroSequence;
	public Player.HeroInventory heroInventory;
	public EnergyInventory energyInventory;

	/// <summary>
	/// Sums field n over map entries whose status is hasFinished; entries in any other status add
	/// nothing. Example: finished entries with n = 3 and 2 plus an unlocked one with n = 1 give 5.
	/// </summary>
	public int NormalStarsCount {
		get {
			int normalStarsSum = 0;
			foreach (LevelPointProgressData lppd in currentSave.mapData.mapLevelProgressList) {
				if (lppd.st == LevelStatus.hasFinished)
					normalStarsSum += lppd.n;
			}
			return normalStarsSum;
		}
	}
	/// <summary>
	/// Adds both e and c of every finished entry, so a finished entry with e = 2 and c = 1
	/// contributes 3.
	/// </summary>
	public int EliteStarsCount {
		get {
			int eliteStarsSum = 0;
			foreach (LevelPointProgressData lppd in currentSave.mapData.mapLevelProgressList) {
				if (lppd.st == LevelStatus.hasFinished) {
					eliteStarsSum += lppd.e;
					eliteStarsSum += lppd.c;
				}
			}
			return eliteStarsSum;
		}
	}

	/// <summary>
	/// True only while the save has not yet set tutorialData.prologueLevel and the init data
	/// enables prologue stages; it reads the save of GlobalGameController's current player.
	/// </summary>
	public bool ShouldPlayPrologueLevel {
		get {
			return !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel &&
			Singleton<GlobalGameController>.Instance.m_initData.playPrologueStages;
		}
	}

	/// <summary>
	/// True while items holds an entry with the hard-coded id; the UpdateLocalItem overloads keep
	/// that entry even when its amount drops to zero, so the flag survives.
	/// </summary>
	public bool isVIP {
		get {
			return items.FindIndex(x => x.id.Equals("com.landetra.pinballquest.adsremoval")) >= 0;
		}
	}

	/// <summary>
	/// Exact, case-sensitive match on the catalog id; the amount of the matching entry is not
	/// checked.
	/// </summary>
	public bool ownsBundleItem(string bundleID) {
		return items.FindIndex(x => x.id.Equals(bundleID)) >= 0;
	}

	/// <summary>
	/// Negative assignments are stored as 0; getFromBank reads this value to show the spendable
	/// gold balance.
	/// </summary>
	public int TemporarilyUsedGold {
		get {
			return temporarilyUsedGold;
		}
		set {
			temporarilyUsedGold = Mathf.Max(0, value);
			if (null != onTemporaryCurrencyChanged)
				onTemporaryCurrencyChanged(this, ItemType.gold, temporarilyUsedGold);
		}
	}

	public int TemporarilyUsedGem {
		get {
			return temporarilyUsedGem;
		}
		set {
			temporarilyUsedGem = Mathf.Max(0, value);
			if (null != onTemporaryCurrencyChanged)
				onTemporaryCurrencyChanged(this, ItemType.gems, temporarilyUsedGem);
		}
	}

	/// <summary>
	/// Builds every container Init, LoadData and the event handlers rely on, so Awake must run
	/// before Init. Loads the cached meta info from disk and starts from an empty PlayerSave; the
	/// bank gets zero for every currency key.
	/// </summary>
	void Awake() {
		heroInventory = new Player.HeroInventory();
		heroSequence = new HeroSequence(3);
		energyInventory = new EnergyInventory();
		metaInfo = PlayerSaveIO.LoadMeta();
		currentSave = new PlayerSave();
		tempRewardInBattle = new Dictionary<string, int>();
		items = new List<ItemMetaData>();
		bank = new Dictionary<ItemType, int>(8);

		setBank(ItemType.gold, 0);
		setBank(ItemType.gems, 0);
		setBank(ItemType.vitality, 0);
		setBank(ItemType.survivalTicket, 0);
		setBank(ItemType.weeklyTicket, 0);
		setBank(ItemType.dailyScore, 0);
		setBank(ItemType.questScore, 0);
		setBank(ItemType.realMoney, 0);
		setBank(ItemType.skillDust, 0);

		// Created last in Awake; nothing above touches the encrypted counters.
		aes = Aes.Create ();
	}

	public bool Init(bool loadServerData = true) {

		// On a failed load Init returns before heroes are rebuilt, leaving the previous inventory
		// and sequence untouched.
		bool result = LoadData(loadServerData);
		if (!result)
			return false;
		InitHeros();
		InitHeroSequence();
		bool appNeedSkills = false;
		// Collects every skill granted below so they can be sent to PlayFab in a single AddSkills
		// call at the end.
		List<SkillMetaData.ProgressData> skillsToAdd = new List<SkillMetaData.ProgressData>();
		/// for getting skill in pre-stage and skillcard unlock-time
		if (1 == currentSave.mapData.farthestLevelPointId) {
			string iSkillName = typeof(BallModifier_Ignite).ToString();
			// InitHeros adds hero 10001 to the save whenever it is missing, so this lookup
			// normally finds it.
			Hero bow = heroInventory.GetHero(10001);
			// A level of 0 or less from GetrEquippedSkillLevel is treated as not equipped, while
			// GetSkillLevel returning below 0 means the skill is not owned.
			if (bow.GetrEquippedSkillLevel(iSkillName) <= 0) {
				if (GetSkillLevel (iSkillName) < 0)
					AddSkill (iSkillName, 1);
				bow.EquipSkill (iSkillName , SkillMetaData.Genre.ballModifier, 0, 1);
				skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(BallModifier_Ignite).ToString(), level = 1 });
				appNeedSkills = true;
			}
		}
		else if (currentSave.mapData.farthestLevelPointId > 1) {
			if (GetSkillLevel(typeof(BallModifier_Ignite).ToString()) < 0) {
				AddSkill (typeof(BallModifier_Ignite).ToString(), 1);
				skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(BallModifier_Ignite).ToString(), level = 1 });
				appNeedSkills = true;
			}
		}
		// Meteor is equipped at level 2 only once tutorialData.firstGatcha is set. With farthest
		// level 2 and the flag unset, neither branch runs, because the else-if needs a level above
		// 2.
		if (2 == currentSave.mapData.farthestLevelPointId && currentSave.tutorialData.firstGatcha) {
			string gM = typeof(UltimateSkill_Meteor).ToString();
			Hero bow = heroInventory.GetHero (10001);
			if (bow.GetrEquippedSkillLevel (gM) <= 0) {
				if (GetSkillLevel (gM) < 0)
					AddSkill (gM, 1);
				bow.EquipSkill (gM, SkillMetaData.Genre.ultimate, 1, 1);
				skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(UltimateSkill_Meteor).ToString(), level = 1 });
				appNeedSkills = true;
			}
		}
		else if (currentSave.mapData.farthestLevelPointId > 2) {
			if (GetSkillLevel(typeof(UltimateSkill_Meteor).ToString()) < 0) {
				AddSkill (typeof(UltimateSkill_Meteor).ToString(), 1);
				skillsToAdd.Add (new SkillMetaData.ProgressData () { id = typeof(UltimateSkill_Meteor).ToString(), level = 1 });
				appNeedSkills = true;
			}
		}
		// From level 3 onward hero 10002 is created if missing, owned by the current player's
		// savedID, before its skills are handled.
		if (currentSave.mapData.farthestLevelPointId >= 3) {
			/// Unlock Bear Trainer
			Hero bear = heroInventory.GetHero(10002);
			if (null == bear) {
				HeroMetaData bearMeta = new HeroMetaData();
				bearMeta.id = 10002;
				bearMeta.ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID;
				bear = AddHero (bearMeta);
			}
			// Only at exactly level 3 are both skills equipped on the hero; at level 4 and above
			// they are only made owned.
			if (3 == currentSave.mapData.farthestLevelPointId) {
				string chillSkillId = typeof(BallModifier_Chill).ToString();
				string iceWall = typeof(UltimateSkill_IceWall).ToString();

				if (bear.GetrEquippedSkillLevel (chillSkillId) <= 0) {
					if (GetSkillLevel (chillSkillId) < 0)
						AddSkill (chillSkillId, 1);
					bear.EquipSkill (chillSkillId, SkillMetaData.Genre.ballModifier, 0, 1);
					skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(BallModifier_Chill).ToString(), level = 1 });
					appNeedSkills = true;
				}
				if (bear.GetrEquippedSkillLevel (iceWall) <= 0) {
					if (GetSkillLevel (iceWall) < 0)
						AddSkill (iceWall, 1);
					bear.EquipSkill (iceWall, SkillMetaData.Genre.ultimate, 1, 1);
					skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(UltimateSkill_IceWall).ToString(), level = 1 });
					appNeedSkills = true;
				}
			}
			else if (currentSave.mapData.farthestLevelPointId > 3) {
				if (GetSkillLevel(typeof(BallModifier_Chill).ToString()) < 0) {
					AddSkill (typeof(BallModifier_Chill).ToString(), 1);
					skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(BallModifier_Chill).ToString(), level = 1 });
					appNeedSkills = true;
				}
				if (GetSkillLevel(typeof(UltimateSkill_IceWall).ToString()) < 0) {
					AddSkill (typeof(UltimateSkill_IceWall).ToString(), 1);
					skillsToAdd.Add (new SkillMetaData.ProgressData () { id = typeof(UltimateSkill_IceWall).ToString(), level = 1 });
					appNeedSkills = true;
				}
			}
		}

		// Same unlock pattern for hero 10003 from level 6 onward, with its two skills equipped
		// only at exactly level 6.
		if (currentSave.mapData.farthestLevelPointId >= 6) {
			/// Unlock Clown
			Hero clown = heroInventory.GetHero(10003);
			if (null == clown) {
				HeroMetaData clownMeta = new HeroMetaData();
				clownMeta.id = 10003;
				clownMeta.ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID;
				clown = AddHero (clownMeta);
			}
			if (6 == currentSave.mapData.farthestLevelPointId) {
				string reHit = typeof(BallModifier_Rehit).ToString();
				string clownskill = typeof(UltimateSkill_Dance).ToString();

				if (clown.GetrEquippedSkillLevel (reHit) <= 0) {
					if (GetSkillLevel (reHit) < 0)
						AddSkill (reHit, 1); 
					clown.EquipSkill (reHit, SkillMetaData.Genre.ballModifier, 0, 1);
					skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(BallModifier_Rehit).ToString(), level = 1 });
					appNeedSkills = true;
				}
				if (clown.GetrEquippedSkillLevel (clownskill) <= 0) {
					if (GetSkillLevel (clownskill) < 0)
						AddSkill (clownskill, 1);
					clown.EquipSkill (clownskill, SkillMetaData.Genre.ultimate, 1, 1);
					skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(UltimateSkill_Dance).ToString(), level = 1 });
					appNeedSkills = true;
				}
			} 
			else if (currentSave.mapData.farthestLevelPointId > 6) {
				if (GetSkillLevel(typeof(BallModifier_Rehit).ToString()) < 0) {
					AddSkill (typeof(BallModifier_Rehit).ToString(), 1);
					skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(BallModifier_Rehit).ToString(), level = 1 });
					appNeedSkills = true;
				}
				if (GetSkillLevel(typeof(UltimateSkill_Dance).ToString()) < 0) {
					AddSkill (typeof(UltimateSkill_Dance).ToString(), 1);
					skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(UltimateSkill_Dance).ToString(), level = 1 });
					appNeedSkills = true;
				}
			}
		}
		// One upload for all skills granted above; nothing is sent when every skill was already
		// owned or equipped.
		if (appNeedSkills)
			Singleton<PlayFabManager>.Instance.AddSkills (skillsToAdd, true);
		return true;
	}

	/// <summary>
	/// Adds the hero to the InHero list and HeroInventory list.
	/// </summary>
	/// <param name="heroMetaData">Hero meta data.</param>
	public Hero AddHero (HeroMetaData heroMetaData) {
		// The duplicate check uses the id before any negation, so a borrowed hero can sit beside
		// an owned hero with the same base id; a second non-borrowed copy is refused with null.
		if (heroInventory.ContainsHero (heroMetaData.id) && !heroMetaData.isBorrowed) {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.LOW))
				Debug.LogError("Failed to add hero. Player already has this hero");
			return	null;
		}
		if (heroMetaData.isBorrowed) {
			// Marks in the save that a borrowed hero is present; the borrowed hero's remaining
			// uses are tracked in heroData and checked when MapCore loads.
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHero = true;
			// A borrowed hero is kept under the negative of the friend's hero id (Hero.IsBorrowed).
			heroMetaData.id = -Mathf.Abs(heroMetaData.id);
		}
		else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.LOW))
			Debug.Log(string.Format("Player adds a new hero: {0}", heroMetaData.id));

		// The metadata is appended to the save before the pool lookup, so the save list and the
		// inventory list grow together.
		currentSave.heroData.heros.Add (heroMetaData);
		Hero hero = Singleton<HeroPool>.Instance.GetHero (heroMetaData);
		if (heroMetaData.isBorrowed)
			hero.CurXP = heroMetaData.currentXP;   /// Borrowed hero's xp is stored in HeroMetaData.currentXp due to lack of HeroMetaData
		heroInventory.Heros.Add(hero);

		// Online, owned heroes take xp and tier from the PlayFab user data key "<id>_xp", e.g.
		// "10002_xp". When the key is absent or its JSON fails to parse, tier and xp are set to 0,
		// unlike InitHeros, which then leaves the pool values.
		if (!Singleton<GlobalGameController>.Instance.offlineMode && !hero.IsBorrowed) {
			string key = hero.ID + "_xp";
			UserDataRecord record = null;
			int xp = 0;
			int tier = 0;
			if (null != Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserData
			    && (Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserData.TryGetValue (key, out record))) {
				try {
					HeroXpTier heroXpTier = JsonUtility.FromJson<HeroXpTier> (record.Value);
					xp = heroXpTier.xp;
					tier = heroXpTier.tier;
				} catch (Exception) {
				}
			}
			hero.SetTier(tier);
			hero.CurXP = xp;
		}

		// The collect-heroes quest gets the full count of non-borrowed heroes, not an increment,
		// and only after the game controller has finished initializing.
		if (GlobalGameController.initialized)
			Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.heroes, heroInventory.Heros.FindAll(heroI => !heroI.IsBorrowed).Count);
		if (null != OnPlayerAddHero)
			OnPlayerAddHero(this, hero);
		// Flags the map's hero panel to rebuild its content and hidden state the next time it is
		// shown.
		if (SingleInstance<MapCanvas>.Instance != null && SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null) {
			SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.heroInventoryWasChanged = true;
			SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.heroHiddenWasChanged = true;
		}
		return hero;
	}

	/// <summary>
	/// Removes the hero and HeroMetaData from InHero List in currentSave and HeroInventory List in currentPlayer.
	/// </summary>
	/// <param name="hero">Hero.</param>
	public void RemoveHero (Hero hero) {
		// A hero not in the inventory is ignored. Otherwise the first save entry with its id and
		// the inventory entry are removed, and every sequence slot holding its id is set to 0, the
		// empty marker InitHeroSequence skips.
		if (heroInventory.Heros.Contains (hero)) {
			int i = currentSave.heroData.heros.FindIndex (h => h.id == hero.ID);
			if (i > -1)
				currentSave.heroData.heros.RemoveAt (i);
			heroInventory.Heros.Remove (hero);
			for (int j = 0; j < currentSave.heroData.heroSequenceIDs.Length; j++) {
				if (currentSave.heroData.heroSequenceIDs [j] == hero.ID)
					currentSave.heroData.heroSequenceIDs [j] = 0;
			}
		}
	}
	/// <summary>
	/// Set by the PlayFab reset callbacks and consumed by the WaitUntil predicates in ResetData,
	/// which clear them again once seen.
	/// </summary>
	bool isDataReset;
	bool isInventoryReset;

	public void InitHeros () {
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.HIGH))
			Debug.Log("[PLAYER] Start initialize heros");
		/// Give a basic hero when data is new or reset. So the player can at least not stuck.
		if (!currentSave.heroData.heros.Exists (hmd => hmd.id == 10001)) {
			HeroMetaData bowHero = new HeroMetaData(10001, 1);
			currentSave.heroData.heros.Add (bowHero);
		}
		// FindIndex finds only the first id 10000 entry, so a single entry is removed per call.
		int index = currentSave.heroData.heros.FindIndex (hmd => hmd.id == 10000); /// Remove the test hero in android debug build
		if (index > -1)
			currentSave.heroData.heros.RemoveAt(index);
		// The inventory is rebuilt from scratch, so heroes added at runtime but absent from the
		// save are dropped.
		heroInventory.ClearHeros ();
		for (int i = 0; i < currentSave.heroData.heros.Count; i++) {
			HeroMetaData heroMetaData = currentSave.heroData.heros [i];
			// Entries without an owner adopt the cached savedID, but only once that id is known.
			if (string.IsNullOrEmpty (heroMetaData.ownerId) && !string.IsNullOrEmpty (metaInfo.savedID)) {
				heroMetaData.ownerId = metaInfo.savedID;
			}
			// Entries the pool cannot resolve are skipped, leaving them in the save but out of the
			// inventory.
			Hero hero = Singleton<HeroPool>.Instance.GetHero(heroMetaData);
			if (null != hero) {
				heroInventory.Heros.Add(hero);
			}
			else {
				continue;
			}

			// Skill levels and xp are synced from the server only online, outside guest mode, and
			// for non-borrowed heroes.
			if (!Singleton<GlobalGameController>.Instance.offlineMode &&
				!Singleton<PlayFabManager>.Instance.isGuestMode &&
				!hero.IsBorrowed) {

				for (int j = 0; j < hero.Skills.Length; j++) {
					int level;
					if (!string.IsNullOrEmpty(hero.Skills[j].id)) {
						level = GetSkillLevel(hero.Skills[j].id);
						if (level < 0) {
							/// the player has no the skill
							hero.UnequipSkill(hero.Skills[j].id);
						}
						else {
							// An equipped skill that is owned takes its owned level, so the hero
							// always carries the player's current level of that skill.
							hero.Skills[j].level = level;
						}
					}
				}
				/// hero exp and skill level load from playfab
				string key = hero.ID + "_xp";
				UserDataRecord record = null;
				int xp = 0;
				int tier = 0;
				if (null != Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserData
				    && (Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserData.TryGetValue (key, out record))) {
					try {
						HeroXpTier heroXpTier = JsonUtility.FromJson<HeroXpTier> (record.Value);
						xp = heroXpTier.xp;
						tier = heroXpTier.tier;

						// Tier and xp change only when the record exists and parses, so heroes
						// without a record keep the values the pool gave them.
						hero.SetTier(tier);
						hero.CurXP = xp;
					} catch (Exception) {
					}
				}
			}
		}
		// Runs as a coroutine because it must wait for ItemPool to finish initializing, which Init
		// cannot block on.
		StartCoroutine(CheckAndFillMissingHeroInTitleData());
	}

	/// <summary>
	/// Reconciles the item inventory with heroes and skills: each owned hero item yields its hero
	/// when missing, and each bundle whose catalog custom data lists skills raises those skills to
	/// the bundled level. Granted skills are uploaded together at the end.
	/// </summary>
	IEnumerator CheckAndFillMissingHeroInTitleData() {
		bool needUploadSkills = false;
		List<SkillMetaData.ProgressData> skillsToAddList = new List<SkillMetaData.ProgressData>();
		yield return new WaitUntil(() => {
			return Singleton<ItemPool>.Instance.initialized;
		});
		for (int i = 0; i < items.Count; i++) {
			// Inventory entries with no matching catalog item are logged and skipped rather than
			// stopping the pass.
			ZombieRollerz.Item item = Singleton<ItemPool>.Instance.items.Find (itm => itm.ItemId.Equals (items [i].id));
			if (null == item) {
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.HIGH))
					Debug.LogErrorFormat("Found an invalid item in player inventory with id <{0}>", items[i].id);
				continue;
			}
			if (item is HeroItem) {
				HeroItem heroItm = item as HeroItem;
				if (!heroInventory.ContainsHero(heroItm.heroID)) {
					// The hero is added only when the pool still has it available, and AddHero
					// itself refuses duplicates.
					if (Singleton<HeroPool>.Instance.HasAvailableHero(heroItm.heroID)) {
						HeroMetaData heroMetaData = new HeroMetaData() { id = heroItm.heroID, ownerId = metaInfo.savedID };
						AddHero(heroMetaData);
					}
				}
			} else if (item.Bundle != null && item.Bundle.BundledItems != null && item.Bundle.BundledItems.Count > 0 && !string.IsNullOrEmpty(item.CustomData)) {
				CatalogItem csItem = Singleton<PlayFabManager>.Instance.getCatalogItem(item.ItemId);
				if (csItem == null) {
					continue;
				}
				Dictionary<string, string> csItemCustomData = PlayFabManager.deserializeString(csItem.CustomData);
				string skills;
				if (csItemCustomData.TryGetValue("skills", out skills)) {
					// Format is "id@level" entries separated by commas. Example: "A@3,B@7," gives
					// "A@3", "B@7" and an empty entry, which is skipped; B's 7 is clamped to 5. A
					// level that fails to parse becomes 0 and is then clamped to 1.
					string[] skillSlotArray = skills.Split(',');
					if (skillSlotArray != null) {
						foreach (string slot in skillSlotArray) {
							if (slot.Length <= 0) {
								continue;
							}
							string[] cols = slot.Split('@');
							if (cols.Length != 2) {
								continue;
							}

							string skillId = cols[0], skillLevel = cols[1];
							int level = 1;

							int.TryParse(skillLevel, out level);
							level = Mathf.Clamp(level, 1, 5);

							SkillMetaData sd = Singleton<SkillPool>.Instance.GetSkill(skillId);
							// Raises a skill only when the owned level (-1 if not owned) is below
							// the bundle level, so existing higher levels are kept and nothing is
							// re-uploaded.
							if (sd != null && GetSkillLevel(sd) < level) {
								AddSkill(skillId, level);
								needUploadSkills = true;
								skillsToAddList.Add(new SkillMetaData.ProgressData() {
									id = skillId,
									level = level
								});
							}
						}
					}
				}	
			}
		}
		if (needUploadSkills) {
			Singleton<PlayFabManager>.Instance.AddSkills(skillsToAddList, true);
		}
	}

	/// <summary>
	/// Rebuilds the battle order from heroData.heroSequenceIDs in slot order, skipping 0 and ids
	/// not in the inventory, and stops at HeroSequence.MAX_HERO_NUM heroes. Needs InitHeros first
	/// so the lookups succeed.
	/// </summary>
	public void InitHeroSequence () {
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.HIGH))
			Debug.Log("[PLAYER] Start initialize the hero sequence.");
		heroSequence.heros.Clear ();
		int heroCount = 0;
		for (int i = 0; i < currentSave.heroData.heroSequenceIDs.Length; i++) {
			int id = currentSave.heroData.heroSequenceIDs [i];
			if (id != 0) {
				Hero hero = heroInventory.GetHero (id);
				if (null != hero) {
					heroSequence.heros.Add (hero);
					heroCount++;
					if (heroCount >= HeroSequence.MAX_HERO_NUM)
						break;
				}
			}
		}
		heroSequence.initilalized = true;
	}

	/// <summary>
	/// Does nothing when no hero in the sequence can still fight.
	/// </summary>
	public void ChooseNextHero () {
		if (heroSequence.HasAvailableHero ())
			heroSequence.ChooseNextHero(true);
	}

	/// <summary>
	/// Revives all heros in the hero sequence with that hero's maxHP times the given multiplier.
	/// </summary>
	/// <param name="reviveHPMultiplier">Revive HP percentage.</param>
	public void ReviveAll (float reviveHPMultiplier = 1f) {
		// Sends the IRevive event to each sequence hero's GameObject; every component on it
		// implementing IRevive receives the multiplier. HandleOnLevelFinished uses
		// passLevelReviveHPMultiplier, 0.1 by default, between stages.
		for (int i = 0; i < heroSequence.heros.Count; i++) {
			Hero hero = heroSequence.heros [i];
			ExecuteEvents.Execute<IRevive> (hero.MyGameObject, null, (x, y) => {
				x.Revive (reviveHPMultiplier);
			});
		}
	}

	#region Floating Reward

	/// <summary>
	/// Pick the reward in battle.
	/// </summary>
	public void PickRewardInBattle(Reward reward) {
		// Rewards of type none are dropped before any multiplier or event.
		if (reward.myRewardType == ItemType.none)
			return;

		if (reward.myRewardType == ItemType.gems) {
			// The amount is scaled by the battle's gem multiplier and truncated, and the Reward
			// itself is changed, so OnPlayerGetReward listeners see the scaled amount. Example: 7
			// × 1.5 = 10.5 becomes 10.
			reward.amount = (int)((float)reward.amount * SingleInstance<BattleController>.Instance.gemMultiplier);
			collectedDiamonds += reward.amount;
			if (null != OnPlayerGetReward)
				OnPlayerGetReward (this, reward);
		}
		else if (reward.myRewardType == ItemType.gold) {
			// Gold works like gems, using coinMultiplier. Example: 5 × 2.0 = 10 coins added to the
			// encrypted counter.
			reward.amount = (int)((float)reward.amount * SingleInstance<BattleController>.Instance.coinMultiplier);
			collectedCoins += reward.amount;
			if (null != OnPlayerGetReward)
				OnPlayerGetReward (this, reward);
		}	
		else {
			// Other types are summed per item id in tempRewardInBattle with no multiplier and no
			// event; rewards with no matching item are dropped.
			ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(reward);
			/// powerupStone, xpPotion Or soulStone
			if (item != null) {
				if (!tempRewardInBattle.ContainsKey(item.ItemId)) {
					tempRewardInBattle.Add(item.ItemId, reward.amount);
				}
				else {
					tempRewardInBattle[item.ItemId] += reward.amount;
				}
			}
		}
	}

	/// <summary>
	/// Pick the reward permantently.
	/// </summary>
	public void PickRewardPermantently(Reward reward) {
		if (reward.myRewardType == ItemType.none)
			return;

		// Currency-like rewards go to PlayFab as virtual currency; the local bank is not changed
		// here. The reward panel entry uses the first ItemPool item of the same type, named by the
		// text entry "<itemId>_n".
		if (reward.myRewardType == ItemType.gems || reward.myRewardType == ItemType.gold ||
			reward.myRewardType == ItemType.vitality || reward.myRewardType == ItemType.dailyScore ||
			reward.myRewardType == ItemType.survivalTicket || reward.myRewardType == ItemType.weeklyTicket) {
			string PlayFabVirtualCurrencyKey = PlayFabManager.ItemTypeToVirtualCurrency(reward.myRewardType);
			if (SingleInstance<UI_RewardPanel>.Instance != null) {
				SingleInstance<UI_RewardPanel>.Instance.addList(
					new UI_RewardPanel.IconName(Singleton<ItemPool>.Instance.items.Find(iitem => { return iitem.getType() == reward.myRewardType; }).GetIconSprite()
						, Singleton<TextDatabase>.Instance.uielementDict[Singleton<ItemPool>.Instance.items.Find(iitem => { return iitem.getType() == reward.myRewardType; }).ItemId + "_n"], reward.amount, false));
			}
			// Types that map to no virtual currency key are only shown, never credited.
			if (!string.IsNullOrEmpty(PlayFabVirtualCurrencyKey))
				Singleton<PlayFabManager>.Instance.addCurrency(PlayFabVirtualCurrencyKey, reward.amount);
			return;
		}
		else if (reward.myRewardType == ItemType.powerupStone || reward.myRewardType == ItemType.xpPotion || reward.myRewardType == ItemType.soulStone) {
			ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(reward);
			if (item != null) {
				if (SingleInstance<UI_RewardPanel>.Instance != null) {
					SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"], reward.amount, false));
				}
					
				AddItem(item.ItemId, reward.amount);
			}
		}
		else if (reward.myRewardType == ItemType.randomHeroStone) {
			// Each unit is rolled separately. When no hero stone can be rolled, the unit turns
			// into GEMREWARDFORMAXHEROSTONE gems, sent both as a gem Reward through this method
			// and as an AddItem of the gems currency item.
			for (int i = 0; i < reward.amount; i++) {
				ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RandomHeroStone(reward.param_1);
				if (item == null) {
					Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
					AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					continue;
				}

				if (SingleInstance<UI_RewardPanel>.Instance != null) {
					SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
				}
				AddItem(item.ItemId, 1);
			}
		}
		else if (reward.myRewardType == ItemType.randomHeroStone_Owned) {
			// Owned-hero stones have no fallback: a failed roll simply grants nothing for that
			// unit.
			for (int i = 0; i < reward.amount; i++) {
				ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RandomHeroStone_Owned(reward.param_1);
				if (item != null) {
					if (SingleInstance<UI_RewardPanel>.Instance != null) {
						SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
					}
					AddItem(item.ItemId, 1);
				}
			}
		}
		else if (reward.myRewardType == ItemType.randomHeroStone_Upgradeable) {
			// Upgradeable-hero stones fall back to the same gem compensation as plain hero stones.
			for (int i = 0; i < reward.amount; i++) {
				ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RandomHeroStone_Upgradeable(reward.param_1);
				if (item != null) {
					if (SingleInstance<UI_RewardPanel>.Instance != null) {
						SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
					}
					AddItem(item.ItemId, 1);
				}
				else {
					Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
					AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
				}
			}
		}
		else if (reward.myRewardType.ToString().Contains("randomPUStone")) {
			for (int i = 0; i < reward.amount; i++) {
				ZombieRollerz.Item item = getRandomPUStone(reward);
				if (item == null) {
					Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
					AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					continue;
				}
				if (SingleInstance<UI_RewardPanel>.Instance != null) {
					SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
				}
				AddItem(item.ItemId, 1);
			}
		}
		else if (reward.myRewardType.ToString().Contains("randomHeroPUStone")) {
			for (int i = 0; i < reward.amount; i++) {
				// Range(0, 2) on ints returns 0 or 1, so each unit is a hero stone or a power-up
				// stone with equal odds.
				bool isHeroStone = UnityEngine.Random.Range(0, 2) == 0 ? false : true;
				if (isHeroStone) {
					ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RandomHeroStone(reward.param_1);
					if (item != null) {
						if (SingleInstance<UI_RewardPanel>.Instance != null) {
							SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
						}
						AddItem(item.ItemId, 1);
					}
					else {
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				}
				else {
					ZombieRollerz.Item item = getRandomPUStone(reward);
					if (item != null) {
						if (SingleInstance<UI_RewardPanel>.Instance != null) {
							SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
						}
						AddItem(item.ItemId, 1);
					}
					else {
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				}
			}
		}
		else if (reward.myRewardType.ToString().Contains("randomOwnedPUStone")) {
			// Same coin flip, with owned-hero stones on one side; both sides fall back to gems.
			for (int i = 0; i < reward.amount; i++) {
				bool isHeroStone = UnityEngine.Random.Range(0, 2) == 0 ? false : true;
				if (isHeroStone) {
					ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RandomHeroStone_Owned(reward.param_1);
					if (item != null) {
						if (SingleInstance<UI_RewardPanel>.Instance != null) {
							SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
						}
						AddItem(item.ItemId, 1);
					}
					else {
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				}
				else {
					ZombieRollerz.Item item = getRandomPUStone(reward);
					if (item != null) {
						if (SingleInstance<UI_RewardPanel>.Instance != null) {
							SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
						}
						AddItem(item.ItemId, 1);
					}
					else {
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				}
			}
		}
		else if (reward.myRewardType.ToString().Contains("randomUpgradeablePUStone")) {
			// Same coin flip, with upgradeable-hero stones on the hero side.
			for (int i = 0; i < reward.amount; i++) {
				bool isHeroStone = UnityEngine.Random.Range(0, 2) == 0 ? false : true;
				if (isHeroStone) {
					ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RandomHeroStone_Upgradeable(reward.param_1);
					if (item != null) {
						if (SingleInstance<UI_RewardPanel>.Instance != null) {
							SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
						}
						AddItem(item.ItemId, 1);
					}
					else {
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				}
				else {
					ZombieRollerz.Item item = getRandomPUStone(reward);
					if (SingleInstance<UI_RewardPanel>.Instance != null) {
						SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(item.GetIconSprite(), Singleton<TextDatabase>.Instance.uielementDict[item.ItemId + "_n"]));
					}
					AddItem(item.ItemId, 1);
				}
			}
		}
		else if (reward.myRewardType.ToString().Contains("randomHeroCharacter")) {
			// addRandomHero, which grants the hero, is called only while a reward panel instance
			// exists.
			for (int i = 0; i < reward.amount; i++) {
				if (SingleInstance<UI_RewardPanel>.Instance != null) {
					UI_RewardPanel.IconName reward_icon = addRandomHero(reward);
					if (reward_icon != null) {
						SingleInstance<UI_RewardPanel>.Instance.addList(reward_icon);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reads the star bounds from the enum name split on '_'. Example: a name such as X_2_4 passes
	/// 2 and 4 to randomPUStone; a name without exactly three parts uses 1 and 1. int.Parse throws
	/// when a part is not numeric.
	/// </summary>
	public static ZombieRollerz.Item getRandomPUStone(Reward reward) {
		string[] rewardType = (reward.myRewardType).ToString().Split('_');

		if (rewardType.Length != 3) {
			return Singleton<ItemPool>.Instance.randomPUStone(1, 1);
		}
		int lowerbound = int.Parse(rewardType[1]);
		int upperbound = int.Parse(rewardType[2]);
		return Singleton<ItemPool>.Instance.randomPUStone(lowerbound, upperbound);
	}

	/// <summary>
	/// Picks a star in [lower, upper] from the enum name, then a random hero of that star that is
	/// available, not borrowed and not owned. With no candidate it credits upper ×
	/// GEMREWARDFORMAXHEROPERSTAR gems and returns null; a badly formed name returns a "Parse
	/// Error" icon and grants nothing.
	/// </summary>
	public UI_RewardPanel.IconName addRandomHero(Reward reward) {
		string[] rewardType = (reward.myRewardType).ToString().Split('_');
		if (rewardType.Length != 3) {
			return new UI_RewardPanel.IconName(null, "Parse Error", 1, false);
		}
		int lowerbound = int.Parse(rewardType[1]);
		int upperbound = int.Parse(rewardType[2]);
		// Integer Range excludes its upper bound, hence the +1: bounds 2 and 4 give 2, 3 or 4.
		int star = UnityEngine.Random.Range(lowerbound, upperbound + 1);

		List<Hero> heroList = Singleton<HeroPool>.Instance.GetAllHeros().FindAll (h => {
			return (h.Star == star) && (!h.IsBorrowed) && (!heroInventory.ContainsHero(h.ID)) && h.IsAvailable;
		});
		if (heroList.Count > 0) {
			Hero hero = heroList[UnityEngine.Random.Range(0, heroList.Count)];
			HeroMetaData hmd = new HeroMetaData () { 
				id = hero.ID,
				ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID
			};
			/// Player already has that hero
			if (heroInventory.ContainsHero(hmd.id) && !hmd.isBorrowed) {
				// Compensation scales with the hero's star: a 3-star hero gives 3 ×
				// GEMREWARDFORMAXHEROPERSTAR gems.
				Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, hero.Star * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROPERSTAR));
				return null;
			}
			List<ZombieRollerz.Item> itemList = Singleton<ItemPool>.Instance.items.FindAll (tempItem => { return tempItem is HeroItem; });
			HeroItem heroItem;
			if (null != itemList && itemList.Count > 0) {
				// The hero is granted on the server and added locally only when a HeroItem with
				// its id exists; the icon is returned either way.
				heroItem = itemList.Find (hItem => (hItem as HeroItem).heroID == hmd.id) as HeroItem;
				if (null != heroItem) {
					string[] itemIds = { heroItem.ItemId };
					Singleton<PlayFabManager>.Instance.GrantItem(itemIds);
					Singleton<GlobalGameController>.Instance.CurrentPlayer.AddHero(hmd);
				}
			}
			string heroName = string.Empty;
			// The localized name is looked up under a key built by
			// CustomMethods.KeepAlphabeticalAndTransToLower, falling back to the raw name.
			if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name), out heroName)) {
				heroName = hero.Name;
			}
			return new UI_RewardPanel.IconName(hero.DialogIcon, heroName);
		}
		else {
			Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, upperbound * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROPERSTAR));
		}
		return null;
	}
	/// <summary>
	/// Get a hero from a certain star that the player has not got
	/// </summary>
	/// <param name="min">Minimum.</param>
	/// <param name="max">Max.</param>
	public int GetOneUnrecruitedHeroId(int min = 2, int max = 3) {
		// Only chooses an id; nothing is granted. Defaults draw a 2- or 3-star hero, and 0 means
		// none of that star is left to recruit.
		int star = UnityEngine.Random.Range(min, max + 1);
		List<Hero> heroList = Singleton<HeroPool>.Instance.GetAllHeros().FindAll (h => {
			return (h.Star == star) && (!heroInventory.ContainsHero (h.ID)) && (!h.IsBorrowed) && h.IsAvailable;
		});
		if (heroList.Count > 0) {
			Hero hero = heroList [UnityEngine.Random.Range (0, heroList.Count)];
			if (!heroInventory.ContainsHero (hero.ID)) {
				return hero.ID;
			}
		}
		return 0;
	}
	#endregion

	#region Bank

	public void addToBank(ItemType item, int amount) {
		// Missing keys are created with the amount; negative amounts are accepted and lower the
		// balance.
		if (bank.ContainsKey(item)) {
			bank[item] += amount;
		} else {
			bank.Add(item, amount);
		}
		// Until ActivityPool is ready only the balance changes, so balances set during loading
		// raise no activity or quest progress.
		if (!Singleton<ActivityPool>.Instance.initialized)
			return;
		Activity.collectItem_Add(item, amount);
		checkLuck(item);
	}

	/// <summary>
	/// A currency not in the bank is ignored entirely. The balance may go negative, and bankrupt
	/// quests count only an exact zero: gold or gems at 0 advances one quest, both at 0 advances
	/// the all-currencies quest.
	/// </summary>
	public void subFromBank(ItemType item, int amount) {
		if (bank.ContainsKey(item)) {
			bank[item] -= amount;
			if (!Singleton<ActivityPool>.Instance.initialized)
				return;
			Activity.consumeItem_Add(item, string.Empty, amount);
			checkLuck(item);
			if (bank[item] == 0 && (item == ItemType.gems || item == ItemType.gold)) {
				Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(1, SpecialUniqueQuest.countType.BankruptOneCurrency);
			}
			if (bank[ItemType.gems] == 0 && bank[ItemType.gold] == 0) {
				Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(1, SpecialUniqueQuest.countType.BankruptAllCurrencies);
			}
		}
	}

	/// <summary>
	/// Overwrites the balance with no activity or quest tracking, which suits default values during
	/// loading.
	/// </summary>
	public void setBank(ItemType item, int amount) {
		if (bank.ContainsKey(item)) {
			bank[item] = amount;
		} else {
			bank.Add(item, amount);
		}
	}

	/// <summary>
	/// Spendable balance after temporary reservations. Example: 500 gold with TemporarilyUsedGold
	/// 120 returns 380. Other currencies have no reservation, and a missing key returns 0.
	/// </summary>
	public int getFromBank(ItemType itemType) {
		int usedCurrency = 0;
		if (itemType == ItemType.gold) {
			usedCurrency = TemporarilyUsedGold;
		}
		else if (itemType == ItemType.gems) {
			usedCurrency = TemporarilyUsedGem;
		}

		int balance = 0;
		if (bank.TryGetValue(itemType, out balance)) {
			return (balance - usedCurrency);
		}
		return 0;
	}

	#endregion

	/// <summary>
	/// Checks the luck.
	/// </summary>
	/// <param name="item">Item.</param>
	public void checkLuck(ItemType item) {
		// The item argument is not read: every call re-checks gold and gems on their own (length
		// 4) and gold followed by gems as one digit string (length 8). Example: gold 1234 and gems
		// 56 give "123456".
		int condition;

		condition = SpecialUniqueQuest.checkLuckyCondition(bank[ItemType.gold].ToString(), 4);
		Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(condition, SpecialUniqueQuest.countType.LuckyDigitOneCurrency);

		condition = SpecialUniqueQuest.checkLuckyCondition(bank[ItemType.gems].ToString(), 4);
		Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(condition, SpecialUniqueQuest.countType.LuckyDigitOneCurrency);

		if (bank.ContainsKey(ItemType.gold) && bank.ContainsKey(ItemType.gems)) {
			condition = SpecialUniqueQuest.checkLuckyCondition(bank[ItemType.gold].ToString() + bank[ItemType.gems].ToString(), 8);
			Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(condition, SpecialUniqueQuest.countType.LuckyDigitAllCurrencies);
		}
	}

	/// <summary>
	/// Call this function after player finish a level.
	/// </summary>
	public void playerFinishLevel() {
		// Offline the counts go into the local bank; online PlayFabManager.finishLevel receives
		// them. Quests and statistics advance in both cases, and the counters themselves are reset
		// only when the next battle begins.
		if (Singleton<GlobalGameController>.Instance.offlineMode) {
			addToBank(ItemType.gold, collectedCoins);
			addToBank(ItemType.gems, collectedDiamonds);
		}
		else
			Singleton<PlayFabManager>.Instance.finishLevel(collectedCoins, collectedDiamonds);
		Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.gold, collectedCoins);
		Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.gems, collectedDiamonds);
		Singleton<Statistics>.Instance.addValue (Statistics.trackedStatistic.S_Gems_Collected, this.collectedDiamonds);
		Singleton<Statistics>.Instance.addValue (Statistics.trackedStatistic.S_Gold_Collected, this.collectedCoins);
	}

	/// <summary>
	/// Loads the player currentSave and playerSaveMeta.
	/// </summary>
  	public bool LoadData (bool loadServerData = true) {
		/// Set default bank data.
		setBank(ItemType.gold, 0);
		setBank(ItemType.gems, 0);
		// Starting balances, applied on every load before the save source is chosen: 5 vitality, 3
		// survival tickets, 3 weekly tickets, zero for the rest.
		setBank(ItemType.vitality, 5);
		setBank(ItemType.survivalTicket, 3);
		setBank(ItemType.weeklyTicket, 3);
		setBank(ItemType.dailyScore, 0);
		setBank(ItemType.questScore, 0);
		setBank(ItemType.realMoney, 0);
		setBank(ItemType.skillDust, 0);

		// Offline or local-save mode starts from a fresh PlayerSave. Online with loadServerData
		// the save depends on updateCurrentUserTitleData, and a failure returns false before any
		// pool is initialized. With loadServerData false the current save is kept.
		if (Singleton<GlobalGameController>.Instance.offlineMode || Singleton<GlobalGameController>.Instance.m_initData.useLocalPlayerSave) {
			currentSave = new PlayerSave ();
		} else if (loadServerData){
			if (!Singleton<PlayFabManager>.Instance.updateCurrentUserTitleData()) {
				return false;
			}
		}
		Singleton<QuestPool>.Instance.Init();
		// ActivityPool.Init runs as a coroutine on ActivityPool, so it can still be running when
		// LoadData returns; addToBank and subFromBank skip tracking until it reports initialized.
		Singleton<ActivityPool>.Instance.StartCoroutine(Singleton<ActivityPool>.Instance.Init());
		Singleton<ResearchPool>.Instance.Init ();
		Singleton<Statistics>.Instance.Init ();

		// Negative refresh counters are replaced by 9999999.
		if (currentSave.basicData.refreshLimitedStoreTimesLeft < 0) {
			currentSave.basicData.refreshLimitedStoreTimesLeft = 9999999;
		}
		if (currentSave.basicData.refreshMissionTimesLeft < 0) {
			currentSave.basicData.refreshMissionTimesLeft = 9999999;
		}

		// With ads disabled, double loot is switched on for every load.
		if (!Singleton<GlobalGameController>.Instance.enableAds) {
			/// Set double loot always on.
			currentSave.tutorialData.doubleloot = true;
		}

		/// Unlock get hero stone
		int index = -1;
		// FindIndex gives -1 for a missing entry, so a never-reached level 10 leaves the flag
		// untouched.
		index = currentSave.mapData.mapLevelProgressList.FindIndex((LevelPointProgressData x) => { return x.id == 10;});
		if (index >= 0 && currentSave.mapData.mapLevelProgressList[index].st == LevelStatus.hasFinished) {
			currentSave.tutorialData.getHeroStone = true;
		}

		/// Unlock pu stone
		index = currentSave.mapData.mapLevelProgressList.FindIndex((LevelPointProgressData x) => { return x.id == 22;});
		if (index >= 0 && currentSave.mapData.mapLevelProgressList[index].st == LevelStatus.hasFinished) {
			currentSave.tutorialData.getpustone = true;
		}
		/// When level 72 is finished, also unlock level 73 and level 72001.
		index = currentSave.mapData.mapLevelProgressList.FindIndex((LevelPointProgressData x) => { return x.id == 72; });
		if (index >= 0 && currentSave.mapData.mapLevelProgressList[index].st == LevelStatus.hasFinished) {
			// The extra levels are added only when absent, so a status they already have is not
			// reset to justUnlocked.
			index = currentSave.mapData.mapLevelProgressList.FindIndex((LevelPointProgressData x) => { return x.id == 73; });
			if (index < 0) {
				currentSave.mapData.GetOrAddLevelProgressData(73, LevelStatus.justUnlocked);
			}
			index = currentSave.mapData.mapLevelProgressList.FindIndex((LevelPointProgressData x) => { return x.id == 72001; });
			if (index < 0) {
				currentSave.mapData.GetOrAddLevelProgressData(72001, LevelStatus.justUnlocked);
			}
		}

		// Level 80001 follows the same rule once level 80 is finished.
		index = currentSave.mapData.mapLevelProgressList.FindIndex ((LevelPointProgressData x) => { return x.id == 80; });
		if (index >= 0 && currentSave.mapData.mapLevelProgressList[index].st == LevelStatus.hasFinished) {
			index = currentSave.mapData.mapLevelProgressList.FindIndex((LevelPointProgressData x) => { return x.id == 80001; });
			if (index < 0) {
				currentSave.mapData.GetOrAddLevelProgressData(80001, LevelStatus.justUnlocked);
			}
		}
		if (currentSave != null && currentSave.zombieData != null && currentSave.zombieData.knownZombies != null) {
			// Keeps known zombie cards in ZombieCardMetaData.CompareTo order after loading.
			currentSave.zombieData.knownZombies.Sort(ZombieCardMetaData.CompareTo);
		}
		// Raised last, after defaults and every save adjustment above.
		if (onPlayerLoadData != null)
			onPlayerLoadData.Invoke();
		return true;
	}

	/// <summary>
	/// Save the player's meta (without PlayerSave) and currentSave to app cache, also upload currentSave to PlayFab server.
	/// </summary>
	public void SaveData (bool uploadToServer = true) {
		// Writes the meta to disk, copies quest data, the current level id, hero state and
		// activity data into currentSave, then uploads it unless offline or uploadToServer is
		// false. The copying must come before the upload for the server to receive current data.
		if (null == metaInfo || null == currentSave) {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.HIGHEST))
				Debug.LogError("Failed to save data, there is no valid meta info nor player save");
			return;
		}
		PlayerSaveIO.Save(metaInfo);
		/// Save QuestSave To currentPlayer.
		Singleton<QuestPool>.Instance.savePlayerQuestData();
		/// Save currentStage id to current save.
		try {
			// A null reference while reading the level point is logged and the save carries on.
			if (Singleton<GlobalGameController>.Instance.currentLevelPointData != null)
				currentSave.mapData.currentLevelPointID = Singleton<GlobalGameController>.Instance.currentLevelPointData.id;
		}
		catch (NullReferenceException e) {
			Debug.LogError(e);
		}
		UpdateHeroMetaDataFromHeros();
		/// Save Activity To currentPlayer.
		Singleton<ActivityPool>.Instance.savePlayerActivityData();
		if (!Singleton<GlobalGameController>.Instance.offlineMode && uploadToServer) {
			Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData();
		}
	}

	public IEnumerator ResetData () {
		// Clears local state first. The local save is deleted and replaced, quests, analytics
		// toggles and meta times are reset, and realTimeCreation restarts the clock read by
		// getRealTimeInvestment.
		bank.Clear();
		items.Clear();
		heroInventory.Heros.Clear();
		heroSequence.heros.Clear();

		Singleton<GlobalGameController>.Instance.startGameTime = (int)Time.time;

		PlayerSaveIO.DeleteSave ();
		currentSave = new PlayerSave ();
		Singleton<QuestPool>.Instance.resetData ();
		AnalyticsManager.analyticToggleList.Clear ();
		metaInfo.analyticToggleList = new List<string>();
		metaInfo.timeInvestment = 0;
		// Seconds since 1970-01-01 on the local clock; getRealTimeInvestment measures from the
		// same base, so the difference is consistent.
		metaInfo.realTimeCreation = (DateTime.Now - new DateTime (1970, 1, 1)).TotalSeconds;
		Singleton<DialogEventManager>.Instance.ReInit ();

		if (!Singleton<GlobalGameController>.Instance.offlineMode) {
			// Subscribing before the request means a callback that arrives quickly is still seen.
			PlayFabManager.OnResetData += PlayFabManager_OnResetData;
			Singleton<PlayFabManager>.Instance.ResetData ();
			Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
			// The predicate runs once per frame and subtracts Time.deltaTime, giving about 10
			// seconds of game time; at 60 fps that is about 600 checks.
			float timer = 10f;
			yield return new WaitUntil (() => {
				if (timer > 0) {
					// The flag is cleared once seen so the next reset starts from false. A
					// callback reporting failure leaves it false, so the wait runs until the
					// timeout shows the error and then continues.
					if (isDataReset) {
						isDataReset = false;
						return true;
					}
					timer -= Time.deltaTime;
					return false;
				}
				else {
					Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_resetCurrency, this, false, true);
					return true;
				}
			});
			Singleton<PlayFabManager>.Instance.ResetInventory ();
			PlayFabManager.OnResetInventory += PlayFabManager_OnResetInventory;
			timer = 10f;
			yield return new WaitUntil (() => {
				if (timer > 0) {
					if (isInventoryReset) {
						isInventoryReset = false;
						return true;
					}
					timer -= Time.deltaTime;
					return false;
				}
				else {
					Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_resetInventory, this, false, true);
					return true;
				}
			});
		}

		// Rebuilds heroes and tutorial grants from the new save without fetching server data,
		// since loadServerData is false.
		Init(false);

		// Waits one frame before hiding the loading panel and showing the reset message.
		yield return null;

		Singleton<PlayFabManager>.Instance.hideLoadingPanel();

		Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.resetData, this, false, true);
	}

	/// <summary>
	/// Each handler unsubscribes itself, so one request receives exactly one callback.
	/// </summary>
	private void PlayFabManager_OnResetData(bool success) {
		isDataReset = success;
		PlayFabManager.OnResetData -= PlayFabManager_OnResetData;
	}

	private void PlayFabManager_OnResetInventory(bool success) {
		isInventoryReset = success;
		PlayFabManager.OnResetInventory -= PlayFabManager_OnResetInventory;
	}

	/// <summary>
	/// Copies runtime hero state into the first save entry with the same id; borrowed heroes match
	/// because their ids are negative in both lists.
	/// </summary>
	public void UpdateHeroMetaDataFromHeros () {
		List<HeroMetaData> heros = currentSave.heroData.heros;
		foreach (Hero hero in heroInventory.Heros) {
			HeroMetaData meta = heros.Find (m => m.id == hero.ID);
			meta.UpdateFromHero (hero);
		}
	}
		
	public int CurrentEnergy
	{
		get { 
			return energyInventory.currentEnergy;
		}
	}

	/// <summary>
	/// Clamped to zero or more; AddEnergy subtracts what is actually added, and HandleOnBattleOver
	/// resets the field directly. Example: potential 5 and AddEnergy(8) leave 0.
	/// </summary>
	private int potentialEnergy;
	public int PotentialEnergy
	{
		get {
			return potentialEnergy;
		}
		set {
			potentialEnergy = Mathf.Max (0, value);
		}
	}

	public void Die () {
		// Called from HandleOnHeroDead when no revive booster or fighting hero is left; the first
		// death also unlocks the revive tutorial flag.
		currentSave.basicData.deathCount++;
		if (!currentSave.tutorialData.unlockPbRevive) {
			currentSave.tutorialData.unlockPbRevive = true;
		}
		if (null != OnPlayerKilled)
			OnPlayerKilled (this);
	}

	#region Energy
	public void AddEnergy(int amount)
	{
		// The potential amount shrinks by the same amount the inventory gains.
		PotentialEnergy -= amount;
		energyInventory.Add(amount);
		if (null != OnPlayerAddEnergy)
			OnPlayerAddEnergy (this, amount);
		if (null != CurrentHero) {
			HeroSpellCaster heroSpellCaster = CurrentHero.MyGameObject.GetComponent<HeroSpellCaster> ();
			if (heroSpellCaster.CurrentSkill != null) {
				// Fires on every addition while energy meets the skill cost, not only when the
				// cost is first reached.
				if (CurrentEnergy >= heroSpellCaster.CurrentSkill.EnergyCost) {
					if (null != OnPLayerHasEnergyForSkill)
						OnPLayerHasEnergyForSkill (this, amount);
				}
			}

			// Blood magic heals bloodMagicEnergyRegenToHpMul × amount. Example: multiplier 2 and 5
			// energy heal 10. Any exception, such as a missing BattleController, is logged instead
			// of thrown.
			try {
				if (SingleInstance<BattleController>.Instance.bloodMagic) {
					CurrentHero.MyHealth.OnHealed(SingleInstance<BattleController>.Instance.bloodMagicEnergyRegenToHpMul * amount, HealingLevel.Low);
				}
			} catch {
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
					Debug.LogErrorFormat("Failed to use blood magic.");
				}
			}
		}
	}

	public bool LoseEnergy(int amount)
	{
		try {
			if (SingleInstance<BattleController>.Instance.bloodMagic) {
				/// Blood magic pays the cost with hp, only when more hp is left than the cost.
				if (CurrentHero.MyHealth.CurrentHP > amount) {
					CurrentHero.MyHealth.CurrentHP -= amount;
					return true;
				}
				else {
					return false;
				}
			}
		} catch {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
				Debug.LogError("Failed to use blood magic to lose energy.");
			}
		}
		// Energy is spent only when the whole amount is available; otherwise nothing changes and
		// false is returned.
		if (energyInventory.currentEnergy >= amount) {
			energyInventory.Lose(amount);
			if (null != OnPlayerLoseEnergy)
				OnPlayerLoseEnergy (this, amount);
			return true;
		}
		return false;
	}

	public void AddMaxEnergyModifier(AttributeModifier mod)
	{
		// Removal needs the same modifier instance that was added.
		energyInventory.MaxEnergyAttribute.AddModifier(mod);
	}

	public void RemoveMaxEnergyModifier(AttributeModifier mod)
	{
		energyInventory.MaxEnergyAttribute.RemoveModifier(mod);
	}

	public bool CanAfford(int amount)
	{
		return energyInventory.CanAfford(amount);
	}
	#endregion
		
	#region Zombie Card Logic
	/// <summary>
	/// Static callbacks run in list order by MeetNewZombie; being static, the list outlives scene
	/// changes, so registrants must remove their own entries.
	/// </summary>
	public static List<System.Action<Player, string, int>> OnPlayerMetNewZombieCallbackList = new List<Action<Player, string, int>>(50);
	public void MeetNewZombie (string zombie, int tier, bool boss) {
		// Zombies met before the prologue flag is set are not recorded.
		if (!currentSave.tutorialData.prologueLevel) {
			return;
		}
		// Identity is name plus tier; the boss flag is stored on the new card but not compared, so
		// a boss of an already known tier adds nothing.
		if (!KnowZombie (zombie, tier)) {
			currentSave.zombieData.knownZombies.Add (new ZombieCardMetaData (zombie, tier, boss));
			for (int i = 0; i < OnPlayerMetNewZombieCallbackList.Count; i++) {
				OnPlayerMetNewZombieCallbackList [i] (this, zombie, tier);
			}
		}
	}

	public bool KnowZombie (string zombie, int tier) {
		// Reads the save of GlobalGameController's current player, not this instance's
		// currentSave.
		for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Count; i++) {
			ZombieCardMetaData zcData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies [i];
			if (zcData.zombieName == zombie && tier == zcData.zombieTier)
				return true;
		}
		return false;
	}

	/// <summary>
	/// For each tier of the named zombie whose card type matches and that has a card, adds the
	/// value at index cardLevel - 1, capped at the last entry. Example: values [0.05, 0.1, 0.2] and
	/// card level 5 add 0.2. A card at level 0 stops that zombie's remaining tiers.
	/// </summary>
	public float GetTotalZombieCardMultiplier (string zombieName, ZombieData.ZombieCardType zct) {
		float value = 0f;
		foreach (Zombie z in Singleton<ZombiePool>.Instance.zombies) {
			foreach (ZombieData.ZombieCardStructure zcs in z.BaseData.tiers) {
				if (zcs.type == zct && z.Name == zombieName &&
					(currentSave.getZombieCardMetaData(z.Name, zcs.associatedTier) != null)) {
					int level = currentSave.getZombieCardMetaData (z.Name, zcs.associatedTier).cardLevel - 1;
					if (level < 0)
						break;
					if (level < zcs.valuePerUpgrade.Count) {
						value += zcs.valuePerUpgrade [level];
					}
                    else {
						value += zcs.valuePerUpgrade [zcs.valuePerUpgrade.Count - 1];
					}
				}
			}
		}
		return value;
	}

	/// <summary>
	/// Same sum across every zombie, except that a level-0 card skips only its own tier instead of
	/// ending the zombie's loop.
	/// </summary>
	public float GetTotalZombieCardMultiplier (ZombieData.ZombieCardType zct) {
		float value = 0f;
		foreach (Zombie z in Singleton<ZombiePool>.Instance.zombies) {
			foreach (ZombieData.ZombieCardStructure zcs in z.BaseData.tiers) {
				if (zcs.type == zct && (currentSave.getZombieCardMetaData (z.Name, zcs.associatedTier) != null)) {
					int level = currentSave.getZombieCardMetaData (z.Name, zcs.associatedTier).cardLevel - 1;
					if (level >= 0) {
						if (level < zcs.valuePerUpgrade.Count) {
							value += zcs.valuePerUpgrade [level];
						} else {
							value += zcs.valuePerUpgrade [zcs.valuePerUpgrade.Count - 1];
						}
					}
				}        
			}
		}
		return value;
	}
	#endregion

	#region Item Logic

	public ItemMetaData GetItemMetaDataByItemId (string itemId) {
		// Returns the first entry with that catalog id, or null.
		int i = items.FindIndex (item => item.id.Equals (itemId));
		if (i > -1)
			return items [i];
		return null;
	}

	/// <summary>
	/// Both amount lookups return 0 when nothing matches, so a missing item reads the same as an
	/// empty stack.
	/// </summary>
	public int GetItemAmountByItemId (string itemId) {
		int i = items.FindIndex (item => item.id.Equals (itemId));
		if (i > -1)
			return items [i].amount;
		return 0;
	}

	public int GetItemAmountByItemInstanceId (string itemInstanceId) {
		int i = items.FindIndex (item => item.instanceId.Equals (itemInstanceId));
		if (i > -1)
			return items [i].amount;
		return 0;
	}

	/// <summary>
	/// Add an item locally and on the server.
	/// </summary>
	/// <param name="itemId">Item identifier as on the PlayFab storefront.</param>
	/// <param name="amount">Amount to be consumed.</param>
	public void AddItem (string itemId, int amount) {
		// Offline the call is refused with a log. Otherwise an existing stack gets a server use
		// change of +amount and a new item is granted. items itself is not changed here; the
		// UpdateLocalItem overloads bring server results into it.
		if (Singleton<GlobalGameController>.Instance.offlineMode) {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.LOW))
				Debug.LogError("Failed to add item in offline mode.");
			return;
		}
		int i = items.FindIndex (itm => itm.id.Equals (itemId));
		if (i > -1) {
			Singleton<PlayFabManager>.Instance.ModifyItemUses (items [i].instanceId, amount);
		} else {
			Singleton<PlayFabManager>.Instance.GrantItem (new string[] { itemId }, amount);
		}
	}

	/// <summary>
	/// Removes an item and on the server.
	/// </summary>
	/// <param name="itemId">Item identifier as on the PlayFab storefront.</param>
	/// <param name="amount">Amount to be consumed.</param>
	/// <returns>True if successfully perform this operation, or false if the inventory does not contain this item or the amount of item is not enough.</returns>
	public bool RemoveItem (string itemId, int amount) {
		// Checks the local amount before asking the server to take uses away, and returns true
		// once the request is sent rather than after the server confirms.
		if (Singleton<GlobalGameController>.Instance.offlineMode) {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.LOW))
				Debug.LogError("Failed to remove item in offline mode.");
			return false;
		}
		int i = items.FindIndex (itm => itm.id.Equals (itemId));
		if (i > -1) {
			if (items [i].amount >= amount) {
				Singleton<PlayFabManager>.Instance.ModifyItemUses (items [i].instanceId, -amount);
				return true;
			} else {
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.LOW))
					Debug.LogErrorFormat("There are not enough item {0} in players inventory.", itemId);
				return false;
			}
		} else {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.LOW))
				Debug.LogErrorFormat("Player doesn't have any item {0}.", itemId);
			return false;
		}
	}

	/// <summary>
	/// Update a local item by item instance from PlayFab.
	/// </summary>
	/// <param name="itemInstance">PlayFab item instance.</param>
	public void UpdateLocalItem (ItemInstance itemInstance) {
		// Looks for the instance id first, then the catalog id (adopting the new instance id), and
		// otherwise appends an entry. Missing RemainingUses counts as 0, and this overload never
		// removes entries.
		int i = items.FindIndex (itm => itm.instanceId.Equals (itemInstance.ItemInstanceId));
		if (i > -1) {
			items [i].amount = itemInstance.RemainingUses.GetValueOrDefault();
		} else {
			i = items.FindIndex (itm => itm.id.Equals (itemInstance.ItemId));
			if (i > -1) {
				items [i].instanceId = itemInstance.ItemInstanceId;
				items [i].amount = itemInstance.RemainingUses.GetValueOrDefault();
			} else {
				ItemMetaData newMetaData;
				if (itemInstance.Expiration == null)
					newMetaData = new ItemMetaData (itemInstance.ItemId, itemInstance.ItemInstanceId, itemInstance.RemainingUses.GetValueOrDefault());
				else
					newMetaData = new ItemMetaData (itemInstance.ItemId, itemInstance.ItemInstanceId, itemInstance.RemainingUses.GetValueOrDefault(), itemInstance.Expiration);
				items.Add (newMetaData);
			}
		}
	}

	/// <summary>
	/// Update a local item by a given metadata.
	/// </summary>
	/// <param name="metaData">Metadata of an item.</param>
	public void UpdateLocalItem (ItemMetaData metaData) {
		// An amount of 0 removes the matched entry except for the id isVIP checks, so that flag
		// stays true; entries matched only by catalog id are updated but never removed.
		int i = items.FindIndex (itm => itm.instanceId.Equals (metaData.instanceId));
		if (i > -1) {
			items [i].amount = metaData.amount;
			if (metaData.amount == 0 && metaData.id != "com.landetra.pinballquest.adsremoval")
				items.RemoveAt (i);
		} else {
			i = items.FindIndex (itm => itm.id.Equals (metaData.id));
			if (i > -1) {
				items[i].instanceId = metaData.instanceId;
				items [i].amount = metaData.amount;
			} else {
				items.Add (metaData);
			}
		}
	}

	/// <summary>
	/// Update a local item by a given metadata.
	/// </summary>
	/// <param name="itemInstanceId">Item instance id from PlayFab.</param>
	/// <param name="remainedUses">Current uses of that item.</param>
	public void UpdateLocalItem (string itemInstanceId, int remainedUses) {
		// Matches only by instance id; an unknown instance is logged and nothing is added.
		int i = items.FindIndex (itm => itm.instanceId.Equals (itemInstanceId));
		if (i > -1) {
			items [i].amount = remainedUses;
			if (remainedUses == 0 && items [i].id != "com.landetra.pinballquest.adsremoval") {
				items.RemoveAt (i);
			}
		} else {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.LOW))
				Debug.LogErrorFormat("Failed to update local item: there is not a local item with instance id {0} in the player inventory", itemInstanceId);
		}
	}

	public void AddLocalItem (ItemMetaData imd) {
		// Local-only merge by catalog id, adding to the existing amount; nothing is sent to the
		// server.
		int i = items.FindIndex (_imd => _imd.id == imd.id);
		if (i < 0) {
			items.Add (imd);
		} else {
			items [i].amount += imd.amount;
		}
	}
	#endregion

	#region Skill Logic

	public SkillMetaData.Genre GetSkillGenre (string id) {
		// Skills unknown to SkillPool report Genre.unknown, so GetNewSkillCount never counts them
		// under a real genre.
		SkillMetaData sd = Singleton<SkillPool>.Instance.GetSkill(id);
		if (sd != null)
			return sd.SkillGenre;
		else
			return SkillMetaData.Genre.unknown;
	}

	/// <summary>
	/// Gets the number of skills that not viewed in player inventory.
	/// </summary>
	/// <returns>The new skill count.</returns>
	/// <param name="genre">Genre.</param>
	public int GetNewSkillCount (SkillMetaData.Genre genre) {
		// A skill counts as new until SetSkillNovelty clears its isNew flag.
		return currentSave.skillData.ownedSkills.FindAll (pd => pd.isNew && GetSkillGenre (pd.id) == genre).Count;
	}

	/// <summary>
	/// Gets the number of skills that not viewed in player inventory.
	/// </summary>
	/// <returns>The new skill count.</returns>
	public int GetNewSkillCount () {
		return currentSave.skillData.ownedSkills.FindAll (pd => pd.isNew).Count;
	}

	public void SetSkillNovelty (SkillMetaData skillMeta, bool value) {
		// Skills the player does not own are ignored.
		int i = currentSave.skillData.ownedSkills.FindIndex (s => s.id == skillMeta.ID);
		if (i > -1) {
			currentSave.skillData.ownedSkills[i].isNew = value;
		}
	}

	public bool GetSkillNovelty (SkillMetaData skillMeta) {
		int i = currentSave.skillData.ownedSkills.FindIndex (s => s.id == skillMeta.ID);
		if (i > -1) {
			return currentSave.skillData.ownedSkills [i].isNew;
		}
		return false;
	}

	public int GetSkillLevel (SkillMetaData skillMeta) {
		// -1 means not owned; callers test < 0 for that, since SetSkill may store level 0.
		int i = currentSave.skillData.ownedSkills.FindIndex (s => s.id == skillMeta.ID);
		if (i > -1) {
			return currentSave.skillData.ownedSkills [i].level;
		}
		return -1;
	}

	public int GetSkillLevel (string skillId) {
		int i = currentSave.skillData.ownedSkills.FindIndex (s => s.id == skillId);
		if (i > -1) {
			return currentSave.skillData.ownedSkills [i].level;
		}
		return -1;
	}

	/// <summary>
	/// Adds the skill to player skill data.
	/// </summary>
	/// <returns><c>true</c>, if skill was added, <c>false</c> if maxLevel skill already exists.</returns>
	/// <param name="skillMeta">Skill meta.</param>
	/// <param name="_level">Level.</param>
	public bool AddSkill (SkillMetaData skillMeta, int _level) {
		return AddSkill (skillMeta.ID, _level);
	}

	/// <summary>
	/// Adds the skill to player skill data.
	/// </summary>
	/// <returns><c>true</c>, if skill was added, <c>false</c> if maxLevel skill already exists.</returns>
	/// <param name="skillId">skill Id.</param>
	/// <param name="_level">Level.</param>
	public bool AddSkill (string skillId, int _level) {
		// A new skill is added at the given level. An owned skill only ever rises: owned 2,
		// AddSkill(4) stores 4 and returns true; AddSkill(3) then returns false. Only a rise
		// notifies owned, available heroes through CompareSkillWithEquippedSkills.
		int i = currentSave.skillData.ownedSkills.FindIndex (s => s.id == skillId);
		if (i < 0) {
			currentSave.skillData.ownedSkills.Add (new SkillMetaData.ProgressData () { id = skillId, level = _level });
			return true;
		}
		else {
			if (currentSave.skillData.ownedSkills[i].level < _level) {
				currentSave.skillData.ownedSkills[i].level = _level;
				for (int j = 0; j < heroInventory.Heros.Count; j++) {
					Hero iHero = heroInventory.Heros[j];
					if (iHero.IsBorrowed || !iHero.IsAvailable)
						continue;
					iHero.CompareSkillWithEquippedSkills(skillId, _level);
				}
				return true;
			}
			/// player already has greater maxLevel skill
			return false;
		}
	}

	public double getRealTimeInvestment() {
		// Seconds since the realTimeCreation stored by ResetData, both taken from local time since
		// 1970.
		return (DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds - metaInfo.realTimeCreation;
	}

	/// <summary>
	/// Sets the skill in player skill data.
	/// </summary>
	/// <returns><c>true</c>, if skill was set, <c>false</c> otherwise.</returns>
	/// <param name="skillId">Skill Id.</param>
	/// <param name="_level">Level.</param>
	public bool SetSkill (string skillId, int _level) {
		// Unlike AddSkill this overwrites, so it can lower a level; it always returns true and
		// does not touch equipped hero skills.
		int i = currentSave.skillData.ownedSkills.FindIndex (s => s.id == skillId);
		if (i < 0) {
			currentSave.skillData.ownedSkills.Add (new SkillMetaData.ProgressData () { id = skillId, level = _level });
			return true;
		}
		else {
			currentSave.skillData.ownedSkills[i].level = _level;
			return true;
		}
	}

	public int GetHeroIdWhoEquippedSkill(string skillId) {
		// Returns the first non-borrowed hero carrying the skill in any slot, or 0 when none does.
		foreach (Hero hero in heroInventory.Heros) {
            if (hero.IsBorrowed)
                continue;
            for (int i = 0; i < hero.Skills.Length; i++) {
				if (hero.Skills[i].id == skillId)
					return hero.ID;
			}
		}
		return 0;
	}

	public void ClearSkills() {
		// Clears only the saved skill list; skills already equipped on heroes stay as they are.
		currentSave.skillData.ownedSkills.Clear();
	}

	public void GetAllSkills(int level = 1) {
		// Debug builds only: every pool skill with an id is set to the level clamped to
		// 1..MaxLevel, and each equipped slot is set the same way.
		if (Debug.isDebugBuild) {
			foreach (SkillMetaData sd in Singleton<SkillPool>.Instance.GetSkills(s => !string.IsNullOrEmpty(s.ID))) {
				SetSkill(sd.ID, Mathf.Clamp(level, 1, sd.MaxLevel));
			}
			foreach (Hero hero in heroInventory.Heros) {
				for (int i = 0; i < hero.Skills.Length; i++) {
					HeroSkilData skillData = hero.Skills[i];
					SkillMetaData sd = Singleton<SkillPool>.Instance.GetSkill(skillData.id);
					if (sd != null) {
						skillData.level = Mathf.Clamp(level, 1, sd.MaxLevel);
						// Writes the changed entry back into the array, which matters if
						// HeroSkilData is a value type.
						hero.Skills[i] = skillData;
					}
				}
			}
		}
		
	}
	#endregion

	public VitalityMultiplierStatus CanUseVitalityMultiplierAdjuster(LevelMode levelMode, LevelDifficulty difficulty, int levelId) {
		VitalityMultiplierStatus status = VitalityMultiplierStatus.unknown;
		// Checks run in order and the first failure is returned. Example: adventure, elite, VIP, 3
		// stars and 1 wing returns notCollectAllStarsAndWings; every path assigns a status, so
		// unknown is never returned.
		int star = currentSave.mapData.GetStarOfLevel(levelId);
		int wing = currentSave.mapData.GetWingsOfLevel(levelId);
		bool hasStar = star == 3;
		bool hasWing = wing == 2;

		if (levelMode != LevelMode.adventure) {
			status = VitalityMultiplierStatus.notAdventureMode;
		}
		else if (difficulty != LevelDifficulty.elite) {
			status = VitalityMultiplierStatus.notEliteDifficulty;
		}
		else if (!isVIP) {
			status = VitalityMultiplierStatus.notVIP;
		}
		else if (!hasStar || !hasWing) {
			status = VitalityMultiplierStatus.notCollectAllStarsAndWings;
		}
		else {
			status = VitalityMultiplierStatus.available;
		}

		return status;
	}

	public int MaxVitalityMultiplier(int baseVitalityCost) {
		// Vitality divided by the base cost, floored and clamped to 1..10, then capped by the
		// borrowed hero's remaining uses when one is in the sequence. Example: 47 vitality at cost
		// 6 gives 7; with 3 borrowed uses left, 3. A cost of 0 or too little vitality gives 1.
		int multiplier = 1;
		int currentVitality = getFromBank(ItemType.vitality);
		bool hasBorrowHero = false;
		int borrowHeroRemainingUse = currentSave.heroData.borrowedHeroRemainingUse;

		foreach(Hero hero in heroSequence.heros) {
			if (hero.IsBorrowed) {
				hasBorrowHero = true;
				break;
			}
		}

		if (baseVitalityCost > 0 && currentVitality >= baseVitalityCost) {
			multiplier = (int)currentVitality / baseVitalityCost;
			multiplier = Mathf.Clamp(multiplier, 1, 10);
			// if a borrow hero exist
			if (hasBorrowHero) {
				multiplier = Mathf.Min(multiplier, borrowHeroRemainingUse);
			}
		}
		return multiplier;
	}

	public void AddDeviceLoginInfo(string id, int totalDaysNow) {
		// Keeps one entry per device with its latest day count, then drops entries at least
		// maxDays old. Example: maxDays 30 and day 100 drop an entry from day 70 and keep one from
		// day 71.
		List<PlayerDeviceLoginInfo> infos = currentSave.basicData.deviceLoginInfoList;
		bool exist = false;
		for (int i = 0; i < infos.Count; i++) {
			PlayerDeviceLoginInfo info = infos[i];
			if (info.deviceId == id) {
				exist = true;
				if (totalDaysNow > infos[i].totalDays) {
					// The entry is copied, changed and stored back, which updating a value-type
					// list element requires.
					PlayerDeviceLoginInfo tempInfo = infos[i];
					tempInfo.totalDays = totalDaysNow;
					infos[i] = tempInfo; 
				}
			}
		}
		if (!exist) {
			infos.Add(new PlayerDeviceLoginInfo(){ deviceId = id, totalDays = totalDaysNow });
		}

		int maxDays = Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.playerDeviceLoginRecordMaxDays;
		infos.RemoveAll(_info =>
			totalDaysNow - _info.totalDays >= maxDays);
	}

	public bool HasUsedMultipleDevices() {
		// Counts only the devices left after AddDeviceLoginInfo's pruning, so an old device stops
		// counting once it expires.
		int deviceCount = currentSave.basicData.deviceLoginInfoList.Count;
		return deviceCount > 1;
	}

	#region HeroInventory Class

	/// <summary>
	/// Player hero inventory.
	/// </summary>
	public class HeroInventory {
		/// <summary>
		/// The hero list.
		/// </summary>
		private List<Hero> m_Heros;

		/// <summary>
		/// Initializes a new instance of the <see cref="Player+HeroInventory"/> class.
		/// </summary>
		public HeroInventory () {
			m_Heros = new List<Hero> ();
		}

		/// <summary>
		/// Gets the heros.
		/// </summary>
		/// <value>The heros.</value>
		public List<Hero> Heros {
			get {
				return m_Heros;
			}
		}

		/// <summary>
		/// Adds Rating for available heroes, optionally skipping borrowed ones, plus 10 per
		/// power-up tier in the save. Example: heroes rated 120 and 80 and power-ups at tiers 2 and
		/// 3 give 200 + 50 = 250.
		/// </summary>
		public int Rating (bool ignoreBorrowedHero) {
			int aRating = 0;
			for (int i = 0; i < m_Heros.Count; i++) {
				Hero hero = m_Heros [i];
				if (!hero.IsAvailable)
					continue;
				if (ignoreBorrowedHero && hero.IsBorrowed)
					continue;
				aRating += hero.Rating;
			}

			int powerUpRating = 0;
			// The nested class has no link to its Player, so it reads the save through
			// GlobalGameController's current player.
			for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Count; i++) {
				/// Pu tier
				PowerupMetaData tempPUData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData[i];
				if (null != tempPUData) {
					int puTier = tempPUData.tier;
					powerUpRating += puTier * 10;
				}
			} 

			return aRating + powerUpRating;
		}

		/// <summary>
		/// Gets the first hero in the hero list.
		/// </summary>
		/// <value>The first hero.</value>
		public Hero FirstHero {
			get {
				if (Heros.Count > 0)
					return m_Heros [0];
				else
					return null;
			}
		}

		/// <summary>
		/// Get the hero in the list with a given id.
		/// </summary>
		/// <returns>The hero.</returns>
		/// <param name="id">Identifier.</param>
		public Hero GetHero (int id) {
			// Borrowed heroes are stored under negative ids, so looking one up by the friend's
			// positive id finds nothing.
			return m_Heros.Find (h => h.ID == id);
		}

		/// <summary>
		/// Get the hero in the list with a given match.
		/// </summary>
		/// <returns>The hero.</returns>
		/// <param name="id">Identifier.</param>
		public Hero GetHero (int id, System.Predicate<Hero> match) {
			return m_Heros.Find (match);
		}

		/// <summary>
		/// Return true if the list contains the hero with given heroID.
		/// </summary>
		/// <returns><c>true</c>, if hero was containsed, <c>false</c> otherwise.</returns>
		/// <param name="heroID">Hero I.</param>
		public bool ContainsHero (int heroID) {
			// A null list counts as not containing the hero.
			if (m_Heros == null)
				return false;
			return m_Heros.FindIndex (h => h.ID == heroID) > -1;
		}

		public bool HasBorrowedHero() {
			return m_Heros.FindIndex (h => h.IsBorrowed) > -1;
		}

		/// <summary>
		/// Clears the hero.
		/// </summary>
		public void ClearHeros () {
			m_Heros.Clear ();
		}

		public int GetUnusedHeroId(int[] ids) {
			// Returns the first inventory hero whose id is not in ids, or 0 when all are used.
			Hero h = Heros.Find(hero => (CustomMethods.FindIndexInArray<int>(ids, hero.ID) < 0));
			if (h != null)
				return h.ID;
			return 0;
		}

		public int GetUnusedHeroId(int[] ids, System.Predicate<int> match) {
			// Like the overload above, but it also skips id 10000 and heroes rejected by match.
			Hero h = Heros.Find(hero => (CustomMethods.FindIndexInArray<int>(ids, hero.ID) < 0 && hero.ID != 10000 && match.Invoke(hero.ID)));
			if (h != null)
				return h.ID;
			return 0;
		}

		public Hero GetUnusedHero(List<Hero> heros, System.Predicate<int> match) {
			// Compares against a hero list by id instead of an id array, with the same 10000 and
			// match filters.
			return Heros.Find(hero => (heros.FindIndex(_h => _h.ID == hero.ID) < 0 && hero.ID != 10000 && match.Invoke(hero.ID)));
		}
	}
	#endregion

	#region MonoBehaviour Callback

	/// <summary>
	/// OnEnable register to corresponding events.
	/// </summary>
	void OnEnable () {
		// Every subscription here is removed in OnDisable; a static event would otherwise keep
		// calling a disabled or destroyed Player.
		GlobalGameController.OnLoadSceneFinished += GlobalGameController_OnLoadSceneFinished;
		BattleController.OnBattleBegan += HandleOnBattleBegan;
		BattleController.OnStageFinished += HandleOnLevelFinished;
		BattleController.OnBattleOver += HandleOnBattleOver;
		BattleController.OnBattleQuit += BattleController_OnBattleQuit;
		DamagableLogic.OnDamagableObjectDie += HandleOnDamagableObjectDie;
		BattleButtonReload.OnReloadButtonClicked += HandleOnReloadButtonClicked;
		DamagableHeroLogic.OnHeroDead += HandleOnHeroDead;
	}

	/// <summary>
	/// OnDisable unregister corresponding events.
	/// </summary>
	void OnDisable () {
		GlobalGameController.OnLoadSceneFinished -= GlobalGameController_OnLoadSceneFinished;
		BattleController.OnBattleBegan -= HandleOnBattleBegan;
		BattleController.OnStageFinished -= HandleOnLevelFinished;
		BattleController.OnBattleOver -= HandleOnBattleOver;
		BattleController.OnBattleQuit -= BattleController_OnBattleQuit;
		DamagableLogic.OnDamagableObjectDie -= HandleOnDamagableObjectDie;
		BattleButtonReload.OnReloadButtonClicked -= HandleOnReloadButtonClicked;
		DamagableHeroLogic.OnHeroDead -= HandleOnHeroDead;
	}
	#endregion

	#region Callback
	
	private void GlobalGameController_OnLoadSceneFinished(string sceneName) {
		/// BattleScene
		if (sceneName.Equals("BattleScene")) {
			int gemCost = 0;
			int coinCost = 0;
			foreach (PrebattleItem pi in purchaseBeforeBattle) {
				if (pi.isSelected) {
					if (pi.Currency == ItemType.gems) {
						gemCost += pi.Price;
					}
					else if (pi.Currency == ItemType.gold) {
						coinCost += pi.Price;
					}
					pi.purchase();
				}
			}
			if (!Singleton<GlobalGameController>.Instance.offlineMode) {
				Singleton<CommunicationController>.Instance.SubtractVCPrebattle("GM", gemCost);
				Singleton<CommunicationController>.Instance.SubtractVCPrebattle("GC", coinCost);
			}
			energyInventory.Clear();
			if (ShouldPlayPrologueLevel) {
				// When the game started directly in BattleScene, the prologue sequence depends on
				// which scenes are loaded; otherwise it depends on level point 1 being current.
				if (GlobalGameController.firstScene.Equals("BattleScene")) {
					for (int i = 0; i < SceneManager.sceneCount; i++) {
						Scene scene = SceneManager.GetSceneAt(i);
						if (scene.isLoaded) {
							if (scene.name == "Pre_prologue_0_0" || scene.name == "Prologue_2ndGen") {
								heroSequence.GeneratePrologueLevelHeroSequence();
							}
						}
					}
				}
				else if (Singleton<GlobalGameController>.Instance.currentLevelPointData != null && 
					Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 1) {
					heroSequence.GeneratePrologueLevelHeroSequence();
				}
			}

			// An empty sequence, or an override request, is filled automatically before spawning.
			if (heroSequence.heros.Count == 0 ||
				Singleton<GlobalGameController>.Instance.useOverrideHeroSequence) {
				heroSequence.AutoFill();
			}

			if (heroSequence.heros.Count > 0)
				heroSequence.InstantiateAllHeros ();
		}
		/// MapCore
		else if (sceneName.Equals("MapCore")) {
			// Once the borrowed hero's uses are spent, its id is kept in
			// metaInfo.expiredBorrowedHero and it is removed from the save, inventory and
			// sequence.
			if (currentSave.heroData.borrowedHeroRemainingUse <= 0) {
				Hero borrowHero = null;
				foreach (Hero hero in heroInventory.Heros) {
					if (hero.IsBorrowed) {
						borrowHero = hero;
						break;
					}
				}
				if (borrowHero != null) {
					Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero = borrowHero.ID;
					RemoveHero(borrowHero);
				}
			}
			if (!Singleton<GlobalGameController>.Instance.offlineMode) {
				// Online, an owned "randomHeroCharacter" item is consumed by instance id each time
				// the map loads.
				ItemMetaData iMetaData = items.Find(imd => imd.id.Equals("randomHeroCharacter"));
				if (null != iMetaData)
					Singleton<PlayFabManager>.Instance.CosumeRandomHeroItem (iMetaData.instanceId);
			}
		}
	}
	private void HandleOnDamagableObjectDie (DamagableLogic sender) {
		/// Update the zombie card progress before prepare game
		if (!Singleton<GlobalGameController> .Instance.CurrentPlayer .currentSave .tutorialData .prologueLevel) {
			return;
		}
		if (CustomMethods.HasLayer (sender.gameObject, GlobalSettings.enemyLayer)) {
			killedZombiesAmount++;
			ZombieLogic zombLogic = sender.GetComponent<ZombieLogic> ();
			if (null != zombLogic) {
				/// Activity count kills
				Activity.KillZombie_Add (zombLogic.zombieName, zombLogic.Tier);
				// A boss matches the first card with its name whatever the tier; other zombies
				// need the exact tier.
				ZombieCardMetaData zcmData =  currentSave .zombieData .knownZombies .Find (zcmdf => zcmdf.zombieName == zombLogic.zombieName && (zcmdf.zombieTier == zombLogic.Tier || zombLogic.isBoss));
				if (null != zcmData) {
					/// if it is from a boss
					if (zombLogic.isBoss) {
						zcmData.increaseKillCount (1, zombLogic.ZombieInstance .BaseData .getKillsPerUpgrade (zombLogic.Tier));
					}
					else {
						/// react to kill chain
						if (1 == zombLogic.Tier) {
							zcmData.increaseKillCount (1, zombLogic.ZombieInstance .BaseData .getKillsPerUpgrade (1));
						} else if (2 == zombLogic.Tier) {
							ZombieCardMetaData oneTierCardData =  currentSave .zombieData .knownZombies .Find (zcmdf => zcmdf.zombieName == zombLogic.zombieName && zcmdf.zombieTier == 1);
							if (null != oneTierCardData) {
								oneTierCardData.increaseKillCount (2, zombLogic.ZombieInstance .BaseData .getKillsPerUpgrade (1));
							}
							zcmData.increaseKillCount (1, zombLogic.ZombieInstance .BaseData .getKillsPerUpgrade (2));
						} else if (3 == zombLogic.Tier) {
							ZombieCardMetaData oneTierCardData =  currentSave .zombieData .knownZombies .Find (zcmdf => zcmdf.zombieName == zombLogic.zombieName && zcmdf.zombieTier == 1);
							ZombieCardMetaData twoTierCardData =  currentSave .zombieData .knownZombies .Find (zcmdf => zcmdf.zombieName == zombLogic.zombieName && zcmdf.zombieTier == 2);
							if (null != oneTierCardData) {
								oneTierCardData.increaseKillCount (3, zombLogic.ZombieInstance .BaseData .getKillsPerUpgrade (1));
							}
							if (null != twoTierCardData) {
								twoTierCardData.increaseKillCount (2, zombLogic.ZombieInstance .BaseData .getKillsPerUpgrade (2));
							}
							zcmData.increaseKillCount (1, zombLogic.ZombieInstance .BaseData .getKillsPerUpgrade (3));
						} 
					}
				}
			} else {
				// Props count against the first card with their name, using the tier 1
				// kills-per-upgrade rate.
				ZombiePropLogic zombPropLogic = sender.GetComponent<ZombiePropLogic>();
				if (null != zombPropLogic) {
					/// Activity count kills
					Activity.KillZombie_Add (zombPropLogic.zombieName, zombPropLogic.Tier);
					ZombieCardMetaData zcmData = currentSave .zombieData .knownZombies .Find (zcmdf => zcmdf.zombieName == zombPropLogic.zombieName);
					if (null != zcmData)
						zcmData .increaseKillCount (1, zombPropLogic.ZombieInstance .BaseData .getKillsPerUpgrade (1));
				}
			}
		}
	}

	private void HandleOnBattleBegan () {
		killedZombiesAmount = 0;
		// An assignment expression yields the assigned value, so both counters are encrypted as 0
		// without decrypting either.
		collectedDiamonds = collectedCoins = 0;
		heroSequence.OnBattleBegan ();
	}

	private void HandleOnBattleOver (int curLevel, bool win) {
		// Resets the order and potential energy after every battle, won or lost.
		heroSequence.CurrentOrder = 0;
		potentialEnergy = 0;
		LevelPointProgressData lppd = Singleton<GlobalGameController>.Instance.currentLevelPointData;
		if (win) {
			maxLevel = SingleInstance<BattleController>.Instance.TotalStageNum;
			if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
				Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.SetHighestSurvivalTier(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);
			}
			try {
				// Level unlock rewards fire only on the first completion, because the status is
				// set to hasFinished afterwards.
				if (lppd.st != LevelStatus.hasFinished) {
                    if (lppd.id == 1) {
                        currentSave.tutorialData.unlock_map = true;
                        /// Finish prologue.
                        currentSave.tutorialData.prologueLevel = true;
                    }
                    else if (lppd.id == 3) {
                        /// Unlock map drag.
                        currentSave.tutorialData.hasUnlockedMapDrag = true;
						// The addedbear flag stops a second grant. Skills are equipped at the
						// owned level when it is 1 or more, otherwise at 1 after granting them;
						// Init instead always equips at level 1.
						if (!currentSave.tutorialData.addedbear) {
							List<SkillMetaData.ProgressData> skillsToAdd = new List<SkillMetaData.ProgressData>(2);
							/// Unlock Bear Trainer
							HeroMetaData bearMeta = new HeroMetaData();
							bearMeta.id = 10002;
							bearMeta.ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID;
							Singleton<GlobalGameController>.Instance.CurrentPlayer.AddHero (bearMeta);

							Hero bear = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero (10002);
							string iChillId = typeof(BallModifier_Chill).ToString ();
							string iIceWallId = typeof(UltimateSkill_IceWall).ToString ();

							int iChillLevel = GetSkillLevel (iChillId);
							if (iChillLevel < 1) {
								iChillLevel = 1;
								AddSkill (iChillId, 1);
								skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(BallModifier_Chill).ToString(), level = 1 });
							}
							bear.EquipSkill (iChillId, SkillMetaData.Genre.ballModifier, 0, iChillLevel);

							iChillLevel = GetSkillLevel (iIceWallId);
							if (iChillLevel < 1) {
								iChillLevel = 1;
								AddSkill (iIceWallId, 1);
								skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(UltimateSkill_IceWall).ToString(), level = 1 });
							}
							bear.EquipSkill (iIceWallId, SkillMetaData.Genre.ultimate, 1, iChillLevel);
							// Called even when both skills were already owned, in which case the
							// list is empty.
							Singleton<PlayFabManager>.Instance.AddSkills (skillsToAdd, true);
							currentSave.tutorialData.addedbear = true;
							currentSave.tutorialData.unlockPbEnergy = true;
						}
					}
                    else if (lppd.id == 6) {
						if (!currentSave.tutorialData.addedclown) {
							List<SkillMetaData.ProgressData> skillsToAdd = new List<SkillMetaData.ProgressData>(2);
							/// Unlock Clown
							HeroMetaData clownMeta = new HeroMetaData();
							clownMeta.id = 10003;
							clownMeta.ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID;
							Singleton<GlobalGameController>.Instance.CurrentPlayer.AddHero (clownMeta);

							Hero clown = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero (10003);
							string reHitId = typeof(BallModifier_Rehit).ToString ();
							string clownSkillId = typeof(UltimateSkill_Dance).ToString ();
							int level = GetSkillLevel (reHitId);
							if (level < 1) {
								level = 1;
								AddSkill (reHitId, 1);
								skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(BallModifier_Rehit).ToString(), level = 1 });
							}
							clown.EquipSkill (reHitId, SkillMetaData.Genre.ballModifier, 0, level);

							level = GetSkillLevel (clownSkillId);
							if (level < 1) {
								level = 1;
								AddSkill (clownSkillId, 1);
								skillsToAdd.Add (new SkillMetaData.ProgressData () {id = typeof(UltimateSkill_Dance).ToString(), level = 1 });
							}
							clown.EquipSkill (clownSkillId, SkillMetaData.Genre.ultimate, 1, level);
							Singleton<PlayFabManager>.Instance.AddSkills (skillsToAdd, true);
							currentSave.tutorialData.addedclown = true;
						}
					}
                    else if (lppd.id == 8) {
                        currentSave.tutorialData.unlockPbMercenary = true;
                    }
                    else if (lppd.id == 15) {
                        currentSave.basicData.lastRefreshLimitedShopTimeSeconds = 0;
                    }
				}
				lppd.st = LevelStatus.hasFinished;
				foreach (int  i in Singleton<GlobalGameController>.Instance.pendingUnlockList) {
					// Each pending level is fetched or created as locked and then set to
					// justUnlocked, whether it was new or already present.
					LevelPointProgressData lppdTemp = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.GetOrAddLevelProgressData(i, LevelStatus.locked);
					lppdTemp.st = LevelStatus.justUnlocked;
				}
			}
			catch (NullReferenceException) {
				// A null reference in the win branch is blamed on the missing level point or
				// pending unlock list; other causes are swallowed without a log.
				if (lppd == null) {
					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre .PLAYER , DebugLogUtility .Degree .LOW ))
						Debug .LogError ("Failed to find current level point data");
				} else if (null == Singleton<GlobalGameController>.Instance.pendingUnlockList) {
					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre .PLAYER , DebugLogUtility .Degree .LOW ))
						Debug .LogError ("Failed to find current level point pending unlock list");
				}
			}
		} else {
			// Keeps the larger of maxLevel and the failed stage + 1. Example: maxLevel 3 and stage
			// 4 give 5.
			maxLevel = SingleInstance<BattleController>.Instance.CurrentStageId + 1 <= maxLevel ? maxLevel : SingleInstance<BattleController>.Instance.CurrentStageId + 1;
		}
		// Prebattle items that are still available are reset, so unused boosters do not carry into
		// the next battle.
		for (int i = 0; i < purchaseBeforeBattle.Count; i++) {
			if (purchaseBeforeBattle [i].IsAvailable) {
				purchaseBeforeBattle [i].reset();
			}
		}
	}

	private void HandleOnReloadButtonClicked () {
		// Each reload click counts toward the ball-retrieve quest before the main ball is
		// retrieved.
		Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.BallRetrieveCounter);
		SingleInstance<BattleController>.Instance.RetrieveBall (SingleInstance<BattleController>.Instance.MainBall, true);
	}

	private void HandleOnLevelFinished (int curLevel) {
		// Finishing stage 1 of level point 1 marks the prologue done even before the whole battle
		// ends.
		if (Singleton<GlobalGameController>.Instance.currentLevelPointData != null && Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 1 && SingleInstance<BattleController>.Instance.CurrentStageId == 1) {
			currentSave.tutorialData.prologueLevel = true;
		}
		// Heroes are revived between stages only, not after the final one.
		if (curLevel != SingleInstance<BattleController>.Instance.FinalStageId)
			ReviveAll (passLevelReviveHPMultiplier);
	}

	private void BattleController_OnBattleQuit () {
	}
	/// <summary>
	/// Handles the on hero dead.
	/// </summary>
	/// <param name="hero">Hero.</param>
	private void HandleOnHeroDead (Hero hero) {
		// A remaining revive booster is used first and reset, so it saves only one death.
		// Otherwise the next hero is chosen if the current one is dead, and Die runs only when no
		// hero is left.
		PrebattleItem revive = purchaseBeforeBattle.Find (item => item is PrebattleItemRevive);
        if (revive != null && revive.IsAvailable) {
            revive.runBooster();
            revive.reset();
        } else if (heroSequence.HasAvailableHero()) {
			/// In case the hero death during the init stage.
			if (CurrentHero.MyHealth.IsDead) {
				ChooseNextHero();
			}
		}
		else {
            Die();
		}
	}

    public void UploadBasicData() {
            // Uploads basicData alone as JSON under the title data key "basic", without the rest
            // of the save.
            Dictionary<string, string> data = new Dictionary<string, string>{
                { "basic", JsonUtility.ToJson(currentSave.basicData, false) }
            };
            Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(data);
        }

    public void UploadSkillData() {
        }

    #endregion
}
