/*
 * Holds one player's persistent state, split into serializable sections that the constructor
 * creates with their field defaults. Each Convert method turns a chosen set of sections into a
 * dictionary that maps a key constant to that section's JsonUtility JSON string; the methods
 * differ only in which sections they include. Small lookups answer questions about zombie cards
 * and research levels, and AddPlayTimeRecord updates play-time totals. MapProgressData keeps
 * per-level progress and bulk unlock operations, and several of its members read the
 * GlobalGameController singleton rather than this object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

public class PlayerSave
{
    /// <summary>
    /// These strings are the keys of the dictionaries built by the Convert methods, so any code
    /// that reads those dictionaries back must use the same values.
    /// </summary>
    public const string basicDataKey = "basic";
    public const string itemsDataKey = "items";
    public const string bundleDataKey = "bundle";
    public const string heroDataKey = "hero";
    public const string upDataKey = "upgrades";
    public const string mapDataKey = "map";
  	public const string tutorialDataKey = "tutorial";
    public const string questBasicDataKey = "questBasic";
    public const string questProgressDataKey = "questProgress";
	  public const string questClaimDataKey = "questClaimData";
	  public const string zombieDataKey = "zombie";
	  public const string skillKey = "skill";

    public PlayerSave.BasicData basicData;
	public SkillData skillData;
    public PlayerSave.ItemsData itemsData;
    public PlayerSave.HerosData heroData;
    public PlayerSave.UpgradeData upData;
    public PlayerSave.MapProgressData mapData;
    public PlayerSave.TutorialData tutorialData;

    public PlayerSave.QuestBasicData questBasic;
    public PlayerSave.QuestProgressData questProgress;
	  public ZombieProgressData zombieData;

    /// <summary>
    /// Every section field is non-null after construction, so the Convert methods and lookups below
    /// can dereference them without checks.
    /// </summary>
    public PlayerSave()
    {
        //basic data
        basicData = new BasicData();
        skillData = new SkillData();
        //items data
        itemsData = new PlayerSave.ItemsData();
        //hero data
        heroData = new PlayerSave.HerosData();
        //upgrade data
        upData = new PlayerSave.UpgradeData();

        //player map data
        mapData = new PlayerSave.MapProgressData();

        tutorialData = new PlayerSave.TutorialData();

        //player runtime quest data
        questBasic = new PlayerSave.QuestBasicData();
        questProgress = new PlayerSave.QuestProgressData();
        
		//player runtime zombie card data
        zombieData = new PlayerSave.ZombieProgressData();
    }

    /// <summary>
    /// Builds eight entries: basic, items, hero, upgrades, map, tutorial, questBasic and
    /// questProgress. It matches ConvertToJson except that the zombie section is left out.
    /// </summary>
    public Dictionary<string, string> ConvertToJsonLight()
    {
        // Dictionary.Add throws on a duplicate key, so each key constant may be added only once
        // per call.
        Dictionary<string, string> json = new Dictionary<string, string>();
        json.Add(basicDataKey, JsonUtility.ToJson(basicData));

        json.Add(itemsDataKey, JsonUtility.ToJson(itemsData));

        json.Add(heroDataKey, JsonUtility.ToJson(heroData));

        json.Add(upDataKey, JsonUtility.ToJson(upData));

        json.Add(mapDataKey, JsonUtility.ToJson(mapData));
	      json.Add(tutorialDataKey, JsonUtility.ToJson(tutorialData));

        json.Add(questBasicDataKey, JsonUtility.ToJson(questBasic));
        json.Add(questProgressDataKey, JsonUtility.ToJson(questProgress));

        return json;
    }

    /// <summary>
    /// Builds nine entries: the eight from ConvertToJsonLight plus the zombie section under
    /// zombieDataKey.
    /// </summary>
    public Dictionary<string, string> ConvertToJson()
    {
        Dictionary<string, string> json = new Dictionary<string, string>();
        json.Add(basicDataKey, JsonUtility.ToJson(basicData));

        json.Add(itemsDataKey, JsonUtility.ToJson(itemsData));

        json.Add(heroDataKey, JsonUtility.ToJson(heroData));

        json.Add(upDataKey, JsonUtility.ToJson(upData));

        json.Add(mapDataKey, JsonUtility.ToJson(mapData));
        json.Add(tutorialDataKey, JsonUtility.ToJson(tutorialData));

        json.Add(questBasicDataKey, JsonUtility.ToJson(questBasic));
        json.Add(questProgressDataKey, JsonUtility.ToJson(questProgress));
		    json.Add(zombieDataKey, JsonUtility.ToJson(zombieData));

        return json;
    }

    /// <summary>
    /// Returns a one-entry dictionary, so only the items section is serialized.
    /// </summary>
    public Dictionary<string, string> ConvertToJsonItemsData()
    {
        Dictionary<string, string> json = new Dictionary<string, string>();

        json.Add(itemsDataKey, JsonUtility.ToJson(itemsData));

        return json;
    }

    public ZombieCardMetaData getZombieCardMetaData(string zombieName, int tier)
    {
        // List.Find returns the first card that matches both name and tier, or the type's default
        // (null for a class) when none matches.
        return zombieData.knownZombies.Find((zcmd) => { return zcmd.zombieName == zombieName && zcmd.zombieTier == tier; });
    }

    public int getResearchLevel(researchType rType)
    {
        // Returns the cardLevel of the first entry with a matching rType, or -1 when there is
        // none. On a hit the list is searched twice.
        if (upData.researchSaveData.Find((rData) => { return rData.rType == rType; }) != null)
        {
            return upData.researchSaveData.Find((rData) => { return rData.rType == rType; }).cardLevel;
        }
        return -1;
    }

    /// <summary>
    /// Adds time to totalTime and to today's entry of playTimeRecord (appended when the last entry
    /// is of another day). The list keeps the last 10 entries.
    /// </summary>
    public void AddPlayTimeRecord(int time)
    {
        basicData.totalTime += time;
        // The date string comes from the device's local clock, so "today" changes at local
        // midnight. The fixed yyyy-MM-dd format makes an exact string compare identify the same
        // day.
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        if (basicData.playTimeRecord.Count > 0 && basicData.playTimeRecord[basicData.playTimeRecord.Count - 1].date == today)
            basicData.playTimeRecord[basicData.playTimeRecord.Count - 1].playTime += time;
        else
            basicData.playTimeRecord.Add(new PlayTimeRecord { date = today, playTime = time });
        // Trims from the front, so the oldest days go first. For example, with 10 entries, a new
        // day makes 11 and RemoveRange(0, 1) drops the first one.
        if (basicData.playTimeRecord.Count > 10) {
            basicData.playTimeRecord.RemoveRange(0, basicData.playTimeRecord.Count - 10);
        }
    }

	[System.Serializable]
	public class BasicData
	{
        public bool firstTimeInLimitedShop = true;
        /// <summary>
        /// Starts at -1, which the existing comment marks as a free refresh; no other value is
        /// handled in this class.
        /// </summary>
        public int refreshLimitedStoreTimesLeft = -1;//-1 => free refresh
        public int refreshMissionTimesLeft = -1;//-1 => free refresh
        public bool muteSFX;
        public bool muteBGM;

        public int totalTime;
        public int deathCount;
        public int weeklyRewardDropTimes;
        public bool fakeLimitedItemSequenceAfterRescueClown;

      // Survival Mode
		public int survivalTicketsPurchased;
		public int survivalAttemptsToday;
		public int weeklyAttemptsToday; // weekly survial - maxLevel
		public int survivalMaxTier; // weekly survival - maxLevel
        /// <summary>
        /// Survival-tier progress starts at 1 and not 0.
        /// </summary>
        public int lastSurvivalModeTier = 1;
        public int displayedWeekOfSurvivalWeeklyProgress;
        public int firstEnterWeeklyDay;

        // Access data in globalGameController.userData.serverTime (this is updated every mainMenu open)
        /** This keep track of the server time when the book is refreshed last time. Also, the time difference(serverTime - lastWeeklyDropTime) represent what level of book should player get */
        public int lastServerTimeSeconds;
        /** This keep track of the server time when the limited store is refreshed last time. */
        public int lastRefreshLimitedShopTimeSeconds;
        /** This keep track of the server time when the last weekly book is given last time. */
        public int lastWeeklyRewardTime;

        public int totalLoginDays;
        /// <summary>
        /// A new save counts as already logged in on one day.
        /// </summary>
        public int loginDays = 1;
        public int loginDaysClaimed;
        public bool showLoginRewardPanel;
        public int energyPurchasesAttempted;
        public int energyPurchasesAttemptedToday;

        // Social
        public VTOption vtOption;
        public List<string> sentFriends = new List<string>();
        public List<string> askedFriends = new List<string>();
        public bool sentAllToday;
        public bool askedAllToday;
        public bool wasVIP;
        public List<string> dailyBundleIds = new List<string>();
        /// <summary>
        /// A new save allows one display-name edit.
        /// </summary>
        public int editDisplayNameAmountLeft = 1;
        public int changedNameAmount;
	    public int facebookShareCount;

        // Statistics over play time
        public List<Statistics.trackValue> savedStatistics = new List<Statistics.trackValue>();

        // Skill Cards
        public List<string> learnedSkills = new List<string>();

        /// <summary>
        /// This keeps the data of what device ID the player used to login to this game account
        /// You can use thisplayer ID (FB ID / Google Play Account ID / Apple Account) to login from a new device
        /// </summary>
        public List<PlayerDeviceLoginInfo> deviceLoginInfoList = new List<PlayerDeviceLoginInfo>();
        /// <summary>
        /// AddPlayTimeRecord appends to this list in date order and keeps at most the 10 most
        /// recent days.
        /// </summary>
        public List<PlayTimeRecord> playTimeRecord = new List<PlayTimeRecord>();
	}

  [System.Serializable]
  public class SkillData
  {
    public List<SkillMetaData.ProgressData> ownedSkills = new List<SkillMetaData.ProgressData>();
  }

	[System.Serializable]
	public class ItemsData
	{
        public List<LimitedStoreItemMeta> limitedSlotItems = new List<LimitedStoreItemMeta>();
        public List<string> hasPurchasedItems = new List<string>();
        public List<string> uniqueItemsList = new List<string>();
	}

    /// <summary>
    /// Nothing in this class links the two lists by index or keeps their lengths equal.
    /// </summary>
    [System.Serializable]
    public class BundlePurchaseData
    {
        public List<string> uniqueBundleList = new List<string>();
        public List<int> uniqueBundlePurchaseCountList = new List<int>();
    }

	[System.Serializable]
	public class HerosData
	{
        public bool borrowedHero;
        /// <summary>
        /// A new save starts with three uses of a borrowed hero.
        /// </summary>
        public int borrowedHeroRemainingUse = 3;
        /// <summary>
        /// Starts as an empty array rather than null, so code can read Length on a fresh save.
        /// </summary>
        public int[] heroSequenceIDs = new int[]{};

		public List<HeroMetaData> heros = new List<HeroMetaData>();
	}

	[System.Serializable]
	public class UpgradeData
	{
        /// <summary>
        /// Each read rebuilds the genre list with uniquePowerupList, so this costs a pass over
        /// powerupsSaveData every time.
        /// </summary>
        public int UniquePowerupCount { get { return uniquePowerupList().Count; } }
        public int[] powerupSequence = new int[]{};
        public List<PowerupMetaData> powerupsSaveData = new List<PowerupMetaData>();
        public List<PowerUpCard> powerupCardData = new List<PowerUpCard>();

        public int totalPowerUpUpgrades
        {
            get
            {
                // Counts each tier above 1 as one upgrade. For example, entries at tiers 1, 3 and
                // 2 give 0 + 2 + 1 = 3.
                int t = 0;
                for (int i = 0; i < powerupsSaveData.Count; i++)
                    t += (powerupsSaveData[i].tier - 1);
                return t;
            }
        }

        public List<PowerUp.Genre> uniquePowerupList()
        {
            // Collects distinct genres in first-seen order. List.Contains makes this quadratic in
            // the number of entries.
            List<PowerUp.Genre> t = new List<PowerUp.Genre>();
            for (int i = 0; i < powerupsSaveData.Count; i++)
                if (!t.Contains(powerupsSaveData[i].genre))
                    t.Add(powerupsSaveData[i].genre);
            return t;
        }

	    public List<researchMetaData> researchSaveData = new List<researchMetaData>();
		}

  /// <summary>
  /// Every flag defaults to false except the three purchasedPrebattle flags, which start true.
  /// </summary>
  [System.Serializable]
  public class TutorialData
  {
    public bool completedTutorialAnalytics;
    public bool unlockShop;
    public bool unlocklmtshop;
    public bool unlockQuest;
    public bool unlockHero;
    public bool unlockLab;
    public bool unlockSetting;
    public bool unlocksocial;
    public bool unlock_map;
    public bool unlockPbEnergy;
    public bool unlockPbMercenary;
    public bool unlockPbRevive;
    public bool hasUnlockedMapDrag;
    public bool unlockedDailyQuest;
    public bool unlockedMission;
    public bool prologueLevel;
    public bool shoot;
    public bool flipper;
    public bool flipperAim;
    public bool skill;
    public bool switchHero;
    public bool ballDrop;
    public bool energy;
    public bool powerup;
    public bool flipperHit;
    public bool bearSkillLine;
    public bool reshoot;
    public bool element;
    public bool bossIntro;
    public bool bearSkill;
    public bool revive;
    public bool surfaceWater;
    public bool surfaceOil1;
    public bool surfaceOil2;
    public bool addedbear;
    public bool addedclown;
    public bool doubleloot;
    public bool cheatHpDrop;
    public bool bearRecruit;
    public bool ClownRecruit;
    public bool clownIntro;
    public bool setupPowerup;
    public bool buyPbEnergy;
    public bool buyPbRevive;
    public bool buyPbMencenary;
    public bool survival;
    public bool weekly1;
    public bool weekly2;
    public bool heroLvlUp;
    public bool heroUpgrade2;
    public bool heroGetXpPotion;
    public bool heroDrinkXp;
    public bool zShield;
    public bool midline;
    public bool getHeroStone;
    public bool heroStone;
    public bool heroStoneUpgrade;
    public bool unlockZombieGallery;
    public bool puEquip;
    public bool unlockDailyEvent;
    public bool thirdFailure;
    public bool rain;
    public bool eliteMode;
    public bool getpustone;
    public bool usepustone;
    public bool puUpgrade;
    public bool questPanel;
    public bool unlockChapter;
    public bool social1;
    public bool social2;
    public bool solo;

	  // Engagement goals
    public bool hasUpgradedFirstPowerup;
    public bool hasBoughtFirstItem;
    public bool hasWatchedFirstVideo;
    public bool hasBoughtFirstPrebattleItem;
    public bool hasTappedFirstMapItem;
    public bool hasPressedSurveyButton;
    public bool hasObtainedQuestbook;
    public bool hasGalleryKey;
    public bool hasSentGotGift;
    public bool hasChooseVT;
    public bool refillVT;
    public bool firstEnterMap;
    public bool firestory;
    public bool interlude1;
    public bool interlude2;
    public bool interlude3;
    public bool c1begin;
    public bool c4end;
    public bool forceLV1;
    public bool forceLV2;
	  public bool purchasedPrebattleEnergy = true;
	  public bool purchasedPrebattleRevive = true;
	  public bool purchasedPrebattleMercenary = true;

    public bool firstGatcha;
    public bool secondGatcha;
    public bool thirdGatcha;
    public bool fourthGatcha;
    public bool fifthGatcha;
    public bool fakeGatcha1;
    public bool fakeGatcha2;
    public bool fakeGatcha3;
    public bool fakeGatcha4;
    public bool fakeGatcha5;

    public List<string> finishedDialogTopics = new List<string>();
  }


	[Serializable]
	public class MapProgressData
	{
		public int unlockedDoorID;
		public int currentLevelPointID = 1;
		public List<LevelPointProgressData> mapLevelProgressList = new List<LevelPointProgressData>();
		/// <summary>
		/// JsonUtility skips private fields that lack SerializeField, so this flag is not saved and
		/// is false again on any instance rebuilt from JSON.
		/// </summary>
		private bool unlockAllLevels = false;

		/// <summary>
		/// Returns the status of the first entry with this id, skipping null entries. If no entry
		/// exists, the level counts as locked.
		/// </summary>
		public LevelStatus GetLevelStatus(int levelId)
		{
			LevelStatus status = LevelStatus.locked;
			for (int i = 0, cnt = mapLevelProgressList.Count; i < cnt; i++)
			{
				var data = mapLevelProgressList[i];
				if (data != null && data.id == levelId)
				{
					status = data.st;
					break;
				}
			}
			return status;
		}

		/// <summary>
		/// Returns the entry's n value, or 0 when no entry has this id.
		/// </summary>
		public int GetStarOfLevel(int levelId)
		{
			int star = 0;
			for (int i = 0, cnt = mapLevelProgressList.Count; i < cnt; i++)
			{
				var data = mapLevelProgressList[i];
				if (data != null && data.id == levelId)
				{
					star = data.n;
					break;
				}
			}
			return star;
		}

		public int GetWingsOfLevel(int levelId)
		{
			int wing = 0;
			for (int i = 0, cnt = mapLevelProgressList.Count; i < cnt; i++)
			{
				var data = mapLevelProgressList[i];
				if (data != null && data.id == levelId)
				{
					// Wings are the sum of e and c. After CompleteAllMapEliteLevel both are 1, so
					// the result is 2.
					wing = data.e + data.c;
					break;
				}
			}
			return wing;
		}

		public int farthestLevelPointId {
			get {
				// Returns the highest id among finished entries on the main path. The result is 0
				// when the list is null or no entry qualifies.
				if (mapLevelProgressList == null)
					return 0;

				int fartherID = 0;
				for(int i = 0; i < mapLevelProgressList.Count; i++){
					int dataID = mapLevelProgressList[i].id;
					bool isDataOnMainPath = GlobalGameController.Instance.LevelMetaInfo.IsLevelOnMainPath(dataID);
					if(mapLevelProgressList[i].st == LevelStatus.hasFinished && dataID > fartherID){
						if(isDataOnMainPath){
							fartherID = dataID;
						}
					}
				}
				return fartherID;
			}
		}

		public int totalNormalStar {
			get {
				// Both star totals come from the current player object, not from the entries in
				// this list.
				return GlobalGameController.Instance.CurrentPlayer.NormalStarsCount;
			}
		}

		public int totalEliteStar {
			get {
				return GlobalGameController.Instance.CurrentPlayer.EliteStarsCount;
			}
		}

		/// <summary>
		/// If an entry with this id exists, it is returned as is and levelStatus is ignored.
		/// Otherwise a new entry is appended with levelStatus, unless unlockAllLevels is set; then
		/// it is overridden to finished with 3 stars.
		/// </summary>
		public LevelPointProgressData GetOrAddLevelProgressData(int _id, LevelStatus levelStatus = LevelStatus.locked)
		{
			// The predicate reads data.id without a null test, unlike the getters above.
			int index = mapLevelProgressList.FindIndex((LevelPointProgressData data) => data.id == _id);
			if (index < 0) {
				LevelPointProgressData data = new LevelPointProgressData (_id, levelStatus);
				mapLevelProgressList.Add (data);

				// Check if unlock all levels
				if (unlockAllLevels) {
					data.n = 3;
					data.st = LevelStatus.hasFinished;
				}

				return data;
			}
			return mapLevelProgressList [index];
		}

		public void ResetMapLevelData()
		{
			// Only the status is reset; stars, wings and ids stay as they were.
			for (int i = 0; i < mapLevelProgressList.Count; i++)
			{
				mapLevelProgressList[i].st = LevelStatus.locked;
			}
		}

		/// <summary>
		/// Sets the flag first so that entries created later by GetOrAddLevelProgressData also
		/// start finished with n of 3. Entries with id up to and including lastLevelId get n = 3 and st =
		/// hasFinished; every other existing entry gets st = unFinished, so this can also relock
		/// finished levels above lastLevelId. With lastLevelId = 5, ids 1 to 5 become finished and id 6 becomes
		/// unFinished.
		/// </summary>
		public void UnlockMapCount(int lastLevelId)
		{
			unlockAllLevels = true;

			for (int i = 0; i < mapLevelProgressList.Count; i++)
			{
				if (mapLevelProgressList[i].id <= lastLevelId)
				{
					mapLevelProgressList[i].n = 3;
					mapLevelProgressList[i].st = LevelStatus.hasFinished;
				}
				else
				{
					mapLevelProgressList[i].st = LevelStatus.unFinished;
				}
			}
		}

		public void UnlockAllMapLevel()
		{
			// Star counts come from the level metadata's normal-star maximum for each id. Entries
			// created later by GetOrAddLevelProgressData get a fixed 3 stars instead, because only
			// the flag carries over.
			unlockAllLevels = true;

			for (int i = 0; i < mapLevelProgressList.Count; i++)
			{
				var levelData = mapLevelProgressList[i];
				int star = GlobalGameController.Instance.LevelMetaInfo.MaxNormalStars(levelData.id);

				mapLevelProgressList[i].n = star;
				mapLevelProgressList[i].st = LevelStatus.hasFinished;
			}
		}

		public void CompleteAllMapEliteLevel()
		{
			// Marks every existing entry finished with n = 3 and e = c = 1. Only entries already
			// in the list are affected.
			unlockAllLevels = true;

			for (int i = 0; i < mapLevelProgressList.Count; i++)
			{
				mapLevelProgressList[i].n = 3;
				mapLevelProgressList[i].e = 1;
				mapLevelProgressList[i].c = 1;
				mapLevelProgressList[i].st = LevelStatus.hasFinished;
			}
		}

		public void CompleteAllSoloLevel()
		{
			unlockAllLevels = true;

			// Works on the current player's hero list through the global controller and does not
			// touch mapLevelProgressList.
			List<HeroMetaData> heroList = GlobalGameController.Instance.CurrentPlayer.currentSave.heroData.heros;
			foreach(HeroMetaData hero in heroList) {
				if (hero != null) {
					// Adds solo level indices 0 to 56 to each non-null hero. The Contains check
					// keeps the list free of duplicates, so repeated calls add nothing new.
					for (int i = 0; i < 57; i++) {
						if (!hero.completedSoloLevels.Contains(i)) {
							hero.completedSoloLevels.Add(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Load and write back unlocked/finished level list sent back by backend server
		/// </summary>
		/// <param name="finishedLevels">Finished levels.</param>
		/// <param name="unlockedLevels">Unlocked levels.</param>
		public void UnlockMapLevels(List<int> finishedLevels, List<int> unlockedLevels)
		{
			// Both loops walk backwards, so new entries are appended in reverse input order. The
			// explicit st assignment is needed for ids that already exist, because
			// GetOrAddLevelProgressData ignores the status for those. It also overrides the
			// finished default applied when unlockAllLevels is set.
			for (int i = finishedLevels.Count - 1; i >= 0; i--)
			{
				LevelPointProgressData levelData = GetOrAddLevelProgressData(finishedLevels[i], LevelStatus.hasFinished);
				levelData.st = LevelStatus.hasFinished;
			}

			// This loop runs after the finished loop, so an id in both lists ends up unFinished.
			// For example, finished [3] and unlocked [3] leave level 3 unFinished.
			for (int i = unlockedLevels.Count - 1; i >= 0; i--)
			{
				LevelPointProgressData levelData = GetOrAddLevelProgressData(unlockedLevels[i], LevelStatus.unFinished);
				levelData.st = LevelStatus.unFinished;
			}
		}
	}

	[System.Serializable]
	public class QuestBasicData
	{
		public List<UI_MissionTimerItem.missionTimer> missionTimers = new List<UI_MissionTimerItem.missionTimer>();
		public List<int> hasClaimedDailies = new List<int>();
		public int currentMissionsCompleted;
		public int missionsCompleted;
		/// <summary>
		/// Mission tiers start at 1 on a new save.
		/// </summary>
		public int currentMissionTier = 1;
		public List<EventActivityMetaData> savedActivities = new List<EventActivityMetaData>();
	}

	[System.Serializable]
	public class QuestProgressData
	{
		public List<QuestProgress> quests = new List<QuestProgress>();
	}

	[System.Serializable]
	public class ZombieProgressData
	{
		/// <summary>
		/// getZombieCardMetaData searches this list by both name and tier.
		/// </summary>
		public List<ZombieCardMetaData> knownZombies = new List<ZombieCardMetaData>();
	}
}
