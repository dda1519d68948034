/*
 * Plays through adventure levels automatically and estimates the coins and gems each level can
 * yield. RunTestCoroutine drives the flow, and every helper returns a bool so it can sit inside
 * WaitUntil. GetOpenStages and ClaimQuests return false until the battle or map is ready, so they
 * are polled each frame. For each level, the Calculate methods add expected drops to levelDropCoin
 * and levelDropDiam, SimulateQuest advances quests from the counted zombies, PickRewards credits
 * the estimate, a win is forced, and ProcessReportAndBank attributes the rest of the bank change
 * to quests. Map and result-page events set the flags the coroutine waits on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IncomeAutoTest : MonoBehaviour {

	/// <summary>
	/// These are per-event rates. Hit rates are multiplied by the expected hits per zombie, die
	/// rates apply once per kill, and the probabilities scale prop and collectible values.
	/// zombieDieCoin has no initializer, so a kill adds no coins beyond its hits.
	/// </summary>
	float zombieDieCoin;
	float zombieDieDiam = 0.001f;
	float zombieHitCoin = 0.2f;
	float zombieHitDiam = 0.001f;
	/// <summary>
	/// Expected hits per zombie: the weak count applies to zombies named Farmer, Male or Boy, and
	/// the strong count to all others and to elites.
	/// </summary>
	float zombieHitCountWeak = 1.5f;
	float zombieHitCountStrg = 4.5f;
	float propDieCoin = 2.5f;
	float propDieDiam = 0.001f;
	float propBreakProbability = 0.1f;
	float collectRewardsProbability = 0.4f;
	float openChestProbabiliy = 1.0f;
    float comboParameter = 0.006f;

    int zombieCountPerLevel, eliteZombieCountPerLevel;
    int missionCount, dailyCount, achievementCount, eliteCount, totalDailyCount, claimedDailyQuestID;

    /// <summary>
    /// The cumulate fields sum every level for the final report, the level fields are zeroed at the
    /// start of each level, and the lastBank fields hold the balance after the previous report.
    /// </summary>
    float cumulateDropCoin, cumulateDropDiam;
    float levelDropCoin, levelDropDiam;
    float lastBankCoin, lastBankDiam;
    float completeCoin, completeDiam;

	int levelID = 1;
    bool isShowingMap, isShowingResult;
	string curStageNames;
	int curLevelPointIndex;
    Test debugMethods;
	LevelPoint levelPoint;
	List<LevelLogic> openStages;

    void OnEnable()
    {
        Map.OnMapInitialized += DetectMapInitialized;
        BattleUILogic.OnBattleResultPageShown += DetectResultPage;
    }

    void OnDisable()
    {
        Map.OnMapInitialized -= DetectMapInitialized;
        BattleUILogic.OnBattleResultPageShown -= DetectResultPage;
    }

    void DetectMapInitialized(Map curMap)
    {
        isShowingMap = true;
    }

    void DetectResultPage(int curStage)
    {
        isShowingResult = true;
    }

    bool PressContinue()
    {
        // Presses Continue on the result page found under the battle UI, so that page must exist
        // once isShowingResult has been seen.
        UIBattleResultPage UIBattleResultPage = SingleInstance<BattleUILogic>.Instance.GetComponentInChildren<UIBattleResultPage>();
        UIBattleResultPage.Continue();
        return true;
    }

	public IEnumerator RunTestCoroutine() {
		yield return new WaitUntil(() => UnlockTutorial());
		FindObjectOfType<SettingMenuLogic>().OnStartGame();
		// Index 1 marks the first pass, which enters no level itself and waits for a battle that
		// is already running.
		curLevelPointIndex = 1;
		while(true) {
			zombieCountPerLevel = 0;
			eliteZombieCountPerLevel = 0;
			levelDropCoin = 0;
			levelDropDiam = 0;
			// Later passes pick the next open level point. A null result means no adventure level
			// is left, which ends the loop and writes the grand total.
			if(curLevelPointIndex != 1) {
				yield return new WaitUntil(() => GetLevelPoint());
				if(levelPoint == null) {
					break;
				} 
				yield return new WaitUntil(() => EnterLevel(levelPoint));
			}
			// Stages must be loaded first, because every Calculate step reads openStages and
			// SimulateQuest reads the zombie counts those steps produce.
			yield return new WaitUntil(() => GetOpenStages());
			yield return new WaitUntil(() => CalculatePrefabZombies());
			yield return new WaitUntil(() => CalculatePlaceholderZombies());
			yield return new WaitUntil(() => CalculateSpawnerZombies());
			yield return new WaitUntil(() => CalculatePropsDrop());
			yield return new WaitUntil(() => CalculateCollectiveReward());
			yield return new WaitUntil(() => CalculateChestDrop());
			yield return new WaitUntil(() => SimulateQuest());
			yield return new WaitForSeconds(2);
			yield return new WaitUntil(() => PickRewards());
			// Waits 300 frames of play before forcing the win, then 200 frames after the result
			// page before continuing.
			for(int i = 0; i < 300; i++) {
				yield return null;
			}
			SingleInstance<BattleController>.Instance.TestWinBattle();
			yield return new WaitUntil(() => isShowingResult);
            // The flag is consumed so that the next level waits for a fresh result page.
            isShowingResult = false;
			for(int i = 0; i < 200; i++) {
				yield return null;
			}
			yield return new WaitUntil(() => PressContinue());
			yield return new WaitUntil(() => ClaimQuests(curLevelPointIndex));

            yield return null;
            yield return new WaitUntil(() => ProcessReportAndBank());
            cumulateDropCoin += levelDropCoin;
            cumulateDropDiam += levelDropDiam;
			curLevelPointIndex++;
		}
		WriteReport("Total Pick Coin: "+cumulateDropCoin+". Total Pick Diamond: "+cumulateDropDiam);
	}

	/// <summary>
	/// Unlocks tutorials through the Test component, then turns daily quests off and missions on in
	/// the tutorial save data.
	/// </summary>
	bool UnlockTutorial() {
		debugMethods = FindObjectOfType<Test>();
		debugMethods.UnlockAllTutorial();
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.unlockedDailyQuest = false;
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.unlockedMission = true;
		return true;
	}

	bool GetLevelPoint() {
		bool foundPoint = false;
		// Candidates are just-unlocked or unfinished adventure points. A Puzzle candidate is taken
		// at once; otherwise the last candidate in array order wins.
		foreach(LevelPoint point in SingleInstance<MapManager>.Instance.currentMap.levelPoints) {
			if(point.LevelProgressData.st == LevelStatus.justUnlocked || point.LevelProgressData.st == LevelStatus.unFinished) {
				if(point.DynamicLevelData.levelMode != LevelMode.adventure) {
					continue;
				}
				if(point.type == LevelPointType.Puzzle) {
					levelPoint = point;
					foundPoint = true;
					return true;
				}
				levelPoint = point;
				foundPoint = true;
			}
		}
		if(!foundPoint) {
			levelPoint = null;
		} else {
			levelID = levelPoint.id;
		}
		return true;
	}

	bool EnterLevel(LevelPoint level) {
		level.EnterBattle();
		return true;
	}

	bool GetOpenStages() {
		// Returns false, so WaitUntil keeps polling, until the battle scene is loaded, the
		// controller exists, the battle has begun and at least one stage is listed.
		if(!GlobalGameController.currentScene.Equals("BattleScene") || 
			SingleInstance<BattleController>.Instance == null ||
			SingleInstance<BattleController>.Instance.IsBattleBegan == false) {
			return false;
		}
		openStages = SingleInstance<BattleController>.Instance.Stages;
		if(openStages.Count <= 0) {
			return false;
		}
		curStageNames = string.Empty;
		foreach(LevelLogic stage in openStages) {
			// Each stage is set to finish by itself. Names are appended with a trailing separator:
			// stages A and B give "A, B, ".
			stage.autoFinishStage = true;
			curStageNames = curStageNames.Insert(curStageNames.Length, stage.stageName+ ", ");
		}
		return true;
	}

	

	bool PickRewards() { 
        completeCoin = 0;
        completeDiam = 0;
        // The combo bonus grows with the square of the level's zombie count and is dropped below
        // 20 coins: 57 zombies give 19.49, so 0; 58 give 20.18; 100 give 60.
        float comboReward = comboParameter * zombieCountPerLevel * zombieCountPerLevel;
        if (comboReward < 20)
            comboReward = 0;
		levelDropCoin += comboReward;
		// Both totals are rounded to whole amounts when credited, so a level estimated at 0.4 gems
		// credits none.
		GlobalGameController.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gold, Mathf.RoundToInt(levelDropCoin)));
		GlobalGameController.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gems, Mathf.RoundToInt(levelDropDiam)));
		return true;
	}

	bool ProcessReportAndBank() {
		// QReward is the bank change not explained by completion rewards or the level estimate,
		// which covers quest claims and ClaimQuests bonuses. On the first report lastBankCoin is
		// 0, so that change covers the whole balance. Columns are padded with dots.
		float newBankCoin = GlobalGameController.Instance.CurrentPlayer.bank[ItemType.gold];
		float newBankDiam = GlobalGameController.Instance.CurrentPlayer.bank[ItemType.gems];
        WriteReport((levelID+"."+curStageNames).PadRight(88, '.') +
            (System.Math.Round(levelDropCoin) + "c, " + System.Math.Round(levelDropDiam) + "d").PadRight(14, '.') +
            ("CmpltReward: " + completeCoin + "c, " + completeDiam + "d").PadRight(25, '.') +
            "Daily: " + dailyCount + ", Mission: " + missionCount + ", Achvmt: " + achievementCount + ", " +
            ("QReward: " + System.Math.Round(newBankCoin-lastBankCoin-completeCoin-levelDropCoin) + "c, " + System.Math.Round(newBankDiam-lastBankDiam-completeDiam-levelDropDiam) + "d").PadRight(20, '.')
			+ "Bank: " + newBankCoin + "c, " + newBankDiam + "d");
		lastBankCoin = newBankCoin;
		lastBankDiam = newBankDiam;
		return true;
	}

	bool SimulateQuest() {
        // In the named tutorial stage, missions are initialized and 51 single combos are added.
        if (SingleInstance<BattleController>.Instance.CurrentStage.stageName.Equals("Tutorial_heroChange_1_0"))
        {
            QuestPool.Instance.initMissions();
            for(int i = 0; i < 51; i++)
                SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
        } 
		// Hero skill quests advance by the number of open stages, for more heroes as the run goes
		// on: index 6 to 10 advances hero 10001, 11 to 20 adds 10002, and above 20 adds 10003.
		if(curLevelPointIndex > 20) { 
			QuestPool.Instance.advanceHeroSkillQuests(10001, openStages.Count, typeof(UltimateSkill_Meteor).ToString());
			QuestPool.Instance.advanceHeroSkillQuests(10002, openStages.Count, typeof(UltimateSkill_IceWall).ToString());
			QuestPool.Instance.advanceHeroSkillQuests(10003, openStages.Count, typeof(UltimateSkill_Dance).ToString());
		} else if(curLevelPointIndex > 10) {
			QuestPool.Instance.advanceHeroSkillQuests(10001, openStages.Count, typeof(UltimateSkill_Meteor).ToString());
			QuestPool.Instance.advanceHeroSkillQuests(10002, openStages.Count, typeof(UltimateSkill_IceWall).ToString());
		} else if(curLevelPointIndex > 5) {
			QuestPool.Instance.advanceHeroSkillQuests(10001, openStages.Count, typeof(UltimateSkill_Meteor).ToString());
		} 
		if(curLevelPointIndex > 5) {
			QuestPool.Instance.advanceHeroDeathQuests(1);
		}
		// Only in-progress kill quests advance, by zombieCountPerLevel for the normal tier and
		// eliteZombieCountPerLevel for the elite tier. Quest data is saved afterwards.
		foreach(Quest quest in QuestPool.Instance.quests) {
			if(quest is KillQuest && quest.getQuestState() == Quest.QuestState.inprogress) {
				KillQuest kq = quest as KillQuest;
				kq.SimulateAdvance(ZombieTier.Normal, LevelMode.adventure, zombieCountPerLevel);
				kq.SimulateAdvance(ZombieTier.Elite, LevelMode.adventure, eliteZombieCountPerLevel);
			}
		}
		QuestPool.Instance.savePlayerQuestData();
		return true;
	}

	bool ClaimQuests(int levelPointIndex) {
		// Polled until the map-initialized event has fired and the map has level points. The flag
		// is then consumed for the next level.
		if(!isShowingMap) {
			return false;
		}
		if(SingleInstance<MapManager>.Instance.currentMap.levelPoints.Length < 1) {
			return false;
		}
		isShowingMap = false;
		dailyCount = 0;
		missionCount = 0;
		achievementCount = 0;
		eliteCount = 0;
        // The first level point gets a flat 100 gold. Quests are claimed only from the third index
        // onward, so indexes 1 and 2 claim none.
        if (levelPointIndex == 1)
        {
            GlobalGameController.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gold, 100));
        }
		if(levelPointIndex > 2) {
			foreach(Quest quest in QuestPool.Instance.getAllQuestsWith(Quest.QuestState.complete)) {
				QuestPool.Instance.claimQuest(quest.questID);
				switch(quest.questType) {
				case Quest.QuestType.dailyQuest:
					dailyCount++;
					totalDailyCount++;
					break;
				case Quest.QuestType.achievementQuest:
					achievementCount++;
					break;
				case Quest.QuestType.missionQuest:
					missionCount++;
					break;
				case Quest.QuestType.eliteMissionQuest:
					eliteCount++;
					break;
				default: 
					break;
				}
			}
		}
		// Bonuses fire once each, on reaching 2 and then 4 total daily quests claimed.
		if(claimedDailyQuestID == 0 && totalDailyCount >= 2) {
			GlobalGameController.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gold, 1000));
			claimedDailyQuestID = 1;
		}
		// Both bonuses can fire in one call. If totalDailyCount jumps from 1 to 4, the first
		// branch sets the marker to 1 and the second branch then sees it.
		if(claimedDailyQuestID == 1 && totalDailyCount >= 4) {
			GlobalGameController.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gems, 5));
			claimedDailyQuestID = 2;
		}
		return true;
	}

	void WriteReport(string content) {
	}

    //using Prefab has not handled elite count
	bool CalculatePrefabZombies() {
		// Collects ZombieLogic components under every open stage, inactive ones included. Each
		// adds 0.2 coins per expected hit plus zombieDieCoin: a Farmer yields 0.3 coins and any
		// other 0.9, with gems of 0.0025 and 0.0055.
		List<ZombieLogic> zombie = new List<ZombieLogic>();
		foreach(LevelLogic stage in openStages){
				zombie.AddRange(stage.GetComponentsInChildren<ZombieLogic>(true));
		}
		foreach(ZombieLogic zz in zombie) {
            float hitCount = zombieHitCountStrg;
            if (zz.zombieName.Equals("Farmer") || zz.zombieName.Equals("Male") || zz.zombieName.Equals("Boy"))
                hitCount = zombieHitCountWeak;
			levelDropCoin += zombieHitCoin * hitCount + zombieDieCoin;
            levelDropDiam += zombieHitDiam * hitCount + zombieDieDiam;
        }
		zombieCountPerLevel += zombie.Count;
		return true;
	}

	bool CalculatePlaceholderZombies() {
		// Each placeholder counts as one zombie and is classified by its first unit only, so units
		// must not be empty. A nonzero tier counts as elite and keeps the strong hit count.
		List<ZombiePlaceholder> zombieCluster = new List<ZombiePlaceholder>();
		foreach(LevelLogic stage in openStages) {
			zombieCluster.AddRange(stage.GetComponentsInChildren<ZombiePlaceholder>(true));
		}
		foreach(ZombiePlaceholder cluster in zombieCluster) {
            float hitCount = zombieHitCountStrg;
            if (cluster.units[0].zombieTier == 0)
            {
                if (cluster.units[0].zombieName.Equals("Farmer") || cluster.units[0].zombieName.Equals("Male") || cluster.units[0].zombieName.Equals("Boy"))
                    hitCount = zombieHitCountWeak;
            }
            else
                eliteZombieCountPerLevel++;
            levelDropCoin += zombieHitCoin * hitCount + zombieDieCoin;
            levelDropDiam += zombieHitDiam * hitCount + zombieDieDiam;
        }
		zombieCountPerLevel += zombieCluster.Count;
		return true;
	}

	bool CalculateSpawnerZombies() {
		List<ZombieSpawnerLogic> spawnerList = new List<ZombieSpawnerLogic>();
		foreach(LevelLogic stage in openStages) {
			spawnerList.AddRange(stage.GetComponentsInChildren<ZombieSpawnerLogic>(true));
		}
		foreach(ZombieSpawnerLogic spawner in spawnerList) {
			// Only the first normal-difficulty sequence of each spawner is counted, and each entry
			// is scaled by its amount: 10 weak zombies add 3 coins.
			SpawnZombieSequence zombieData = spawner.GetFirstZombieSequence(LevelDifficulty.normal);
			foreach(SpawnZombieSequenceData item in zombieData.list) {
                float hitCount = zombieHitCountStrg;
                if (item.tier == 0) {
                    if (item.zombieName.Equals("Farmer") || item.zombieName.Equals("Male") || item.zombieName.Equals("Boy"))
                        hitCount = zombieHitCountWeak;
                }
                else
                    eliteZombieCountPerLevel += item.amount;
                zombieCountPerLevel += item.amount;
                levelDropCoin += (zombieHitCoin * hitCount + zombieDieCoin) * item.amount;
                levelDropDiam += (zombieHitDiam * hitCount + zombieDieDiam) * item.amount;
            }
		}
		return true;
	}

	bool CalculatePropsDrop() {
		List<SpawnItemLogic> propList = new List<SpawnItemLogic>();
		foreach(LevelLogic stage in openStages) {
			propList.AddRange(stage.GetComponentsInChildren<SpawnItemLogic>(true));
		}
		// Each spawn item adds 2.5 times 0.1 = 0.25 coins and 0.0001 gems, whatever it holds.
		foreach(SpawnItemLogic prop in propList) {
				levelDropCoin += propDieCoin * propBreakProbability;
				levelDropDiam += propDieDiam * propBreakProbability;
		}
		return true;
	}

	bool CalculateCollectiveReward() {
		List<CollectiveReward> rewardList = new List<CollectiveReward>();
		foreach(LevelLogic stage in openStages) {
			rewardList.AddRange(stage.GetComponentsInChildren<CollectiveReward>(true));
		}
		// Gold and gem collectibles add 40 percent of their amount; other reward types add
		// nothing.
		foreach(CollectiveReward reward in rewardList) {
			if(reward.reward.myRewardType == ItemType.gold) {
				levelDropCoin += reward.amount * collectRewardsProbability;
			}
			if(reward.reward.myRewardType == ItemType.gems) {
				levelDropDiam += reward.amount * collectRewardsProbability;
			}
		}
		return true;
	}

	bool CalculateChestDrop() {
		List<TreasureLogic> chestList = new List<TreasureLogic>();
		foreach(LevelLogic stage in openStages) {
			chestList.AddRange(stage.GetComponentsInChildren<TreasureLogic>(true));
		}
		foreach(TreasureLogic chest in chestList) {
			// Each drop entry adds its expected value, dropRate times dropAmount, summed over both
			// the on-hit and on-death lists.
			foreach(DropItemInfo info in chest.GetComponent<DropItemLogic>().dropItemOnHitList) {
				if(info.genre == DropItemGenre.coin) {
					levelDropCoin += info.dropRate * info.dropAmount;
				}
				if(info.genre == DropItemGenre.diamond) {
					levelDropDiam += info.dropRate * info.dropAmount;
				}
			}
			foreach(DropItemInfo info in chest.GetComponent<DropItemLogic>().dropItemOnDeathList) {
				if(info.genre == DropItemGenre.coin) {
					levelDropCoin += info.dropRate * info.dropAmount;
				}
				if(info.genre == DropItemGenre.diamond) {
					levelDropDiam += info.dropRate * info.dropAmount;
				}
			}
			// After counting, the chest and any GenericDropChestController on its parent are
			// destroyed. The chest must have a parent and a DropItemLogic.
			if(chest.transform.parent.GetComponent<GenericDropChestController>() != null) {
				Destroy(chest.transform.parent.GetComponent<GenericDropChestController>());
			}
			Destroy(chest.gameObject);
		}
		return true;
	}
}
