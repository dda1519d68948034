/*
 * Defines three quest kinds built on the Quest base: one advanced by finished battles that pass
 * optional limits, one advanced as listed quests are reported done, and one advanced by collected
 * amounts. Game code calls each type's Advance with the event's data. The quest then updates
 * currentAmount or its list of finished items, and calls questCompleted once its target is met.
 * levelCompleteQuest and collectQuest turn their targets into localized text through the
 * TextDatabase singleton. levelCompleteQuest and questCompleteQuest save and restore progress as a
 * three-string QuestProgress record, and each clone builds a fresh instance from a template's
 * settings.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Counts finished battles toward a target. Each limit field holds -1 when it is not checked.
/// myCompleteType decides how progress is kept: as a running sum in currentAmount for phase, level,
/// score and tier, or as a set of level ids in completedLevels for specificLevels.
/// </summary>
public class levelCompleteQuest : Quest
{
	public enum completeType
	{
		phase,
		level,
		score,
		specificLevels,
		tier
	}
	public enum difficultyType
	{
		any,
		normal,
		elite,
		solo
	}
	public enum heroCombinationType
	{
		any,
		required,
		forbidden,
		combination
	}
	public enum resultType
	{
		any,
		none,
		win,
		lose
	}
	/// <summary>
	/// Level ids already counted for a specificLevels quest. calculateAmount and
	/// loadFromProgressData keep it free of duplicates, and creatProgressData saves it.
	/// </summary>
	private List<int> completedLevels;
	public levelCompleteQuest.completeType myCompleteType;
	public levelCompleteQuest.difficultyType myDifficultyType;
	public LevelMode myModeType;
	public levelCompleteQuest.heroCombinationType myHeroCombinationType;
	public levelCompleteQuest.resultType myResultType;
	public List<int> neededLevels;
	/// <summary>
	/// Hero ids that Advance compares with the battle lineup when myHeroCombinationType is not any.
	/// Neither constructor fills it; clone copies it into a new list.
	/// </summary>
	public List<int> myHeroSequence;
	/// <summary>
	/// -1 disables each threshold. Advance treats minDeaths, maxSkillUses, minPropsBroke, maxDmgRec
	/// and maxBallLoss as upper bounds, where the battle value must be at most the field. It treats
	/// minLvlRating and minTier as lower bounds.
	/// </summary>
	public int minDeaths = -1;
	public int maxSkillUses = -1;
	public int maxDmgRec = -1;
	public int minPropsBroke = -1;
	public int maxBallLoss = -1;
	public int minLvlRating = -1;
	public int minTier = -1;
	/// <summary>
	/// ElementType.None means no element restriction, for heroes here and for powerups on the next
	/// field.
	/// </summary>
	public ElementType heroElement;
	public ElementType powerupElement;
	public levelCompleteQuest()
	{
		this.neededLevels = new List<int>();
		this.myHeroSequence = new List<int>();
		this.completedLevels = new List<int>();
		this.questClassification = QuestClassification.levelComplete;
	}
	/// <summary>
	/// Copies neededQLevels into a new list, so later changes to the caller's list do not reach
	/// this quest. The parameters are not in field order: damageTaken fills maxDmgRec, retrievals
	/// fills maxBallLoss and propsBroken fills minPropsBroke. myHeroSequence starts empty.
	/// </summary>
	public levelCompleteQuest(int Amount, levelCompleteQuest.completeType cmpType, levelCompleteQuest.difficultyType dType, LevelMode mType, levelCompleteQuest.heroCombinationType hcType, levelCompleteQuest.resultType rType, List<int> neededQLevels, int MinDeaths, int maxSkill, ElementType HeroElement, ElementType PowerElement, int propsBroken, int damageTaken, int retrievals, int levelRating, int tier)
	{
		this.neededLevels = new List<int>();
		this.myHeroSequence = new List<int>();
		this.completedLevels = new List<int>();
		this.questClassification = QuestClassification.levelComplete;
		this.neededAmount = Amount;
		this.myCompleteType = cmpType;
		this.myDifficultyType = dType;
		this.myModeType = mType;
		this.myHeroCombinationType = hcType;
		this.myResultType = rType;
		this.neededLevels = new List<int>(neededQLevels);
		this.minDeaths = MinDeaths;
		this.maxSkillUses = maxSkill;
		this.heroElement = HeroElement;
		this.powerupElement = PowerElement;
		this.minPropsBroke = propsBroken;
		this.maxDmgRec = damageTaken;
		this.maxBallLoss = retrievals;
		this.minLvlRating = levelRating;
		this.minTier = tier;
	}
	/// <summary>
	/// Returns the ids of hs.heros in lineup order. Advance uses the result only for Contains and
	/// Count checks, so the order does not matter there.
	/// </summary>
	public static List<int> convertHeroSequence(HeroSequence hs)
	{
		List<int> list = new List<int>();
		foreach (Hero current in hs.heros)
		{
			list.Add(current.ID);
		}
		return list;
	}
	/// <summary>
	/// Applies one battle result. The checks run in order and the method returns at the first one
	/// that fails. A battle either passes every active filter and reaches calculateAmount, or
	/// changes nothing. Amount is added to the running total, except for specificLevels, where
	/// Amount is the id of the finished level.
	/// </summary>
	public void Advance(int Amount, HeroSequence hs, levelCompleteQuest.completeType cType, LevelDifficulty LDType, LevelMode LMType, BattleController.Result result, int deaths, int skillUsage, int propsBroken, int damageTaken, int retrievals, int levelRating, int tier)
	{
		// Each threshold test passes when the field is negative or the battle value is within it.
		// For example, maxSkillUses 2 accepts skillUsage 0, 1 or 2 and rejects 3.
		if (this.maxSkillUses < 0 || skillUsage <= this.maxSkillUses)
		{
			if (this.minDeaths < 0 || deaths <= this.minDeaths)
			{
				if (this.minPropsBroke < 0 || propsBroken <= this.minPropsBroke)
				{
					if (this.maxDmgRec < 0 || damageTaken <= this.maxDmgRec)
					{
						if (this.maxBallLoss < 0 || retrievals <= this.maxBallLoss)
						{
							if (this.minLvlRating < 0 || this.minLvlRating <= levelRating)
							{
								if (this.minTier < 0 || this.minTier <= tier)
								{
									// cType must match exactly. There is no any value for the
									// completion type, so a phase report never advances a score
									// quest.
									if (this.myCompleteType == cType)
									{
										// convertDifficulty turns LevelDifficulty values other
										// than normal, elite and solo into any. Such a level then
										// only matches quests whose own difficulty is any.
										if (this.myDifficultyType == levelCompleteQuest.difficultyType.any || this.myDifficultyType == levelCompleteQuest.convertDifficulty(LDType))
										{
											if (this.myModeType == LevelMode.any || this.myModeType == LMType)
											{
												if (this.checkHeroElements(hs) && this.checkPowerupElements(hs))
												{
													// Likewise, a Result other than win, lose or none
													// converts to any, and only a quest whose result is
													// any accepts it.
													if (this.myResultType == levelCompleteQuest.resultType.any || this.myResultType == levelCompleteQuest.convertResult(result))
													{
														if (this.myHeroCombinationType == levelCompleteQuest.heroCombinationType.any)
														{
															this.calculateAmount(Amount);
														}
														else
														{
															List<int> lineup = levelCompleteQuest.convertHeroSequence(hs);
															// forbidden: if any hero of myHeroSequence is in the
															// lineup, the battle is rejected. An empty
															// myHeroSequence lets every lineup through.
															if (this.myHeroCombinationType == levelCompleteQuest.heroCombinationType.forbidden)
															{
																foreach (int heroId in this.myHeroSequence)
																{
																	if (lineup.Contains(heroId))
																	{
																		return;
																	}
																}
																this.calculateAmount(Amount);
															}
															else if (this.myHeroCombinationType == levelCompleteQuest.heroCombinationType.required)
															{
																// required: every listed hero must appear, and other
																// heroes are allowed too. For example, sequence
																// {3,5} accepts lineup {5,3,8} and rejects {3,8}.
																foreach (int heroId in this.myHeroSequence)
																{
																	if (!lineup.Contains(heroId))
																	{
																		return;
																	}
																}
																this.calculateAmount(Amount);
															}
															else if (this.myHeroCombinationType == levelCompleteQuest.heroCombinationType.combination && lineup.Count == this.myHeroSequence.Count)
															{
																foreach (int heroId in this.myHeroSequence)
																{
																	if (!lineup.Contains(heroId))
																	{
																		return;
																	}
																}
																this.calculateAmount(Amount);
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// True when no hero element is set, or when every non-null hero in the lineup has exactly
	/// heroElement. Null slots are skipped, so a lineup of only nulls passes.
	/// </summary>
	private bool checkHeroElements(HeroSequence hs)
	{
		if (this.heroElement == ElementType.None)
		{
			return true;
		}
		foreach (Hero current in hs.heros)
		{
			if (current != null && current.Element != this.heroElement)
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Looks up each equipped powerup's genre in the PowerupPool singleton and requires its
	/// elementType to equal powerupElement. Heroes without powerupData are skipped, so a lineup
	/// with no powerups passes.
	/// </summary>
	private bool checkPowerupElements(HeroSequence hs)
	{
		if (this.powerupElement == ElementType.None)
		{
			return true;
		}
		foreach (Hero current in hs.heros)
		{
			if (current != null && current.powerupData != null)
			{
				if (Singleton<PowerupPool>.Instance.getPowerup(current.powerupData.genre).elementType != this.powerupElement)
				{
					return false;
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Sum mode adds Amount and completes once currentAmount reaches neededAmount; for example,
	/// target 3 with Amounts 1, 1, 2 completes on the third call at 4. In specificLevels mode,
	/// Amount counts only if it is in neededLevels and not yet in completedLevels. For example,
	/// with needed {4,7}, the calls 4, 4, 7 complete on the third call.
	/// </summary>
	private void calculateAmount(int Amount)
	{
		if (this.myCompleteType != levelCompleteQuest.completeType.specificLevels)
		{
			this.currentAmount += Amount;
			if (this.currentAmount >= this.neededAmount)
			{
				this.questCompleted();
				return;
			}
		}
		else if (!this.completedLevels.Contains(Amount) && this.neededLevels.Contains(Amount))
		{
			this.completedLevels.Add(Amount);
			// Rechecks all of neededLevels after each new id, so completion does not depend on the
			// order in which levels are finished.
			bool allLevelsCompleted = true;
			for (int i = 0; i < this.neededLevels.Count; i++)
			{
				if (!this.completedLevels.Contains(this.neededLevels[i]))
				{
					allLevelsCompleted = false;
				}
			}
			if (allLevelsCompleted)
			{
				this.questCompleted();
			}
		}
	}
	/// <summary>
	/// Maps the battle result to resultType by matching names. Any other Result value yields any.
	/// </summary>
	public static levelCompleteQuest.resultType convertResult(BattleController.Result result)
	{
		if (result == BattleController.Result.win)
		{
			return levelCompleteQuest.resultType.win;
		}
		if (result == BattleController.Result.lose)
		{
			return levelCompleteQuest.resultType.lose;
		}
		if (result == BattleController.Result.none)
		{
			return levelCompleteQuest.resultType.none;
		}
		return levelCompleteQuest.resultType.any;
	}
	/// <summary>
	/// Maps the level difficulty to difficultyType by matching names. Any other value yields any.
	/// </summary>
	public static levelCompleteQuest.difficultyType convertDifficulty(LevelDifficulty LDType)
	{
		if (LDType == LevelDifficulty.normal)
		{
			return levelCompleteQuest.difficultyType.normal;
		}
		if (LDType == LevelDifficulty.elite)
		{
			return levelCompleteQuest.difficultyType.elite;
		}
		if (LDType == LevelDifficulty.solo)
		{
			return levelCompleteQuest.difficultyType.solo;
		}
		return levelCompleteQuest.difficultyType.any;
	}
	/// <summary>
	/// Overwrites the running total without comparing it to neededAmount, so it never calls
	/// questCompleted. loadFromProgressData uses it to restore sum-mode progress.
	/// </summary>
	public void setAmount(int Amount)
	{
		this.currentAmount = Amount;
	}
	/// <summary>
	/// Replaces completedLevels with a copy of completedQs. The ids are not checked against
	/// neededLevels or deduplicated here.
	/// </summary>
	public void setQuests(List<int> completedQs)
	{
		this.completedLevels = new List<int>(completedQs);
	}
	/// <summary>
	/// Clears both forms of progress. Settings and myHeroSequence are kept.
	/// </summary>
	public override void reset()
	{
		this.currentAmount = 0;
		this.completedLevels = new List<int>();
	}
	/// <summary>
	/// Builds string.Format arguments for the condition text. Sum mode puts the target as a string
	/// in slot 0, plus one value in slot 1: minTier if set, else minLvlRating if set. For example,
	/// neededAmount 5 with minLvlRating 3 gives {"5", 3}. specificLevels returns one comma-joined
	/// string, e.g. {4,7} gives {"4,7"}, and an empty list gives {""}.
	/// </summary>
	public override object[] getNumNeeded()
	{
		if (this.myCompleteType != levelCompleteQuest.completeType.specificLevels)
		{
			object[] countArgs = new object[1];
			if (this.minLvlRating >= 0)
			{
				countArgs = new object[2];
				countArgs[1] = this.minLvlRating;
			}
			if (this.minTier >= 0)
			{
				countArgs = new object[2];
				countArgs[1] = this.minTier;
			}
			countArgs[0] = this.neededAmount.ToString();
			return countArgs;
		}
		string levelIds = string.Empty;
		for (int i = 0; i < this.neededLevels.Count; i++)
		{
			if (i + 1 < this.neededLevels.Count)
			{
				levelIds = levelIds + this.neededLevels[i] + ",";
			}
			else
			{
				levelIds += this.neededLevels[i];
			}
		}
		object[] levelArgs = new object[1];
		levelArgs[0] = levelIds;
		return levelArgs;
	}
	/// <summary>
	/// Shows progress as current/needed and caps the shown current at the target; for example, 7 of
	/// 5 shows 5/5. specificLevels counts completed ids against the number of needed ids.
	/// </summary>
	public override string getProgress()
	{
		if (this.myCompleteType != levelCompleteQuest.completeType.specificLevels)
		{
			if (this.currentAmount <= this.neededAmount)
			{
				return this.currentAmount.ToString() + "/" + this.neededAmount;
			}
			return this.neededAmount + "/" + this.neededAmount;
		}
		else
		{
			int count = this.completedLevels.Count;
			return count.ToString() + "/" + this.neededLevels.Count;
		}
	}
	/// <summary>
	/// Returns the fraction of the target without a cap, so a sum-mode total past the target gives
	/// a value above 1.
	/// </summary>
	public override float getProgressValue()
	{
		if (this.myCompleteType != levelCompleteQuest.completeType.specificLevels)
		{
			return (float)this.currentAmount / (float)this.neededAmount;
		}
		return (float)this.completedLevels.Count / (float)this.neededLevels.Count;
	}
	/// <summary>
	/// Returns the running total for every complete type, including specificLevels, whose progress
	/// is kept in completedLevels instead.
	/// </summary>
	public override int getProgressInteger()
	{
		return this.currentAmount;
	}
	public override void setProgressInteger(int amount)
	{
		this.currentAmount = amount;
	}
	/// <summary>
	/// Builds the localized main condition from keys made of enum names. For level with result win,
	/// it looks up quest_lq_complete_level_win and formats it with neededAmount. phase and score
	/// use quest_lq_complete_phase or quest_lq_complete_score, without the result. specificLevels
	/// passes getNumNeeded's array as the format arguments, so {0} receives the id list. tier has
	/// no branch and returns an empty string.
	/// </summary>
	public override string getPrimaryCondition()
	{
		if (this.myCompleteType == levelCompleteQuest.completeType.level)
		{
			return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString() + "_" + this.myResultType.ToString()], this.neededAmount);
		}
		if (this.myCompleteType == levelCompleteQuest.completeType.phase || this.myCompleteType == levelCompleteQuest.completeType.score)
		{
			return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString()], this.neededAmount);
		}
		if (this.myCompleteType == levelCompleteQuest.completeType.specificLevels)
		{
			return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString() + "_" + this.myResultType.ToString()], this.getNumNeeded());
		}
		return string.Empty;
	}
	/// <summary>
	/// For level, phase and score it returns the template with its placeholder unfilled. For
	/// specificLevels it returns formatted text, with values from getNumNeeded.
	/// </summary>
	public override string getFormatPrimaryCondition()
	{
		if (this.myCompleteType == levelCompleteQuest.completeType.level)
		{
			return Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString() + "_" + this.myResultType.ToString()];
		}
		if (this.myCompleteType == levelCompleteQuest.completeType.phase || this.myCompleteType == levelCompleteQuest.completeType.score)
		{
			return Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString()];
		}
		if (this.myCompleteType == levelCompleteQuest.completeType.specificLevels)
		{
			return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString() + "_" + this.myResultType.ToString()], this.getNumNeeded());
		}
		return string.Empty;
	}
	/// <summary>
	/// Lists the main condition when primary is true, then one line per active limit in a fixed
	/// order: thresholds not equal to -1, then difficulty, hero combination, hero element and
	/// powerup element. Here element keys use the enum name unchanged, while the difficulty key is
	/// lowercased.
	/// </summary>
	public override List<string> getConditions(bool primary)
	{
		List<string> list = new List<string>();
		if (primary)
		{
			if (this.myCompleteType == levelCompleteQuest.completeType.level)
			{
				list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString() + "_" + this.myResultType.ToString()], this.neededAmount));
			}
			if (this.myCompleteType == levelCompleteQuest.completeType.phase || this.myCompleteType == levelCompleteQuest.completeType.score)
			{
				list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString()], this.neededAmount));
			}
			if (this.myCompleteType == levelCompleteQuest.completeType.specificLevels)
			{
				list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString() + "_" + this.myResultType.ToString()], this.getNumNeeded()));
			}
		}
		if (this.minDeaths != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_minDeaths, this.minDeaths));
		}
		if (this.maxSkillUses != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_maxSkills, this.maxSkillUses));
		}
		if (this.maxDmgRec != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_maxDamage, this.maxDmgRec));
		}
		if (this.minPropsBroke != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_propsBroken, this.minPropsBroke));
		}
		if (this.maxBallLoss != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_ballLoss, this.maxBallLoss));
		}
		if (this.minLvlRating != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_levelRating, this.minLvlRating));
		}
		if (this.minTier != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_minTier, this.minTier));
		}
		if (this.myDifficultyType != levelCompleteQuest.difficultyType.any)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_difficulty, Singleton<TextDatabase>.Instance.uielementDict[this.myDifficultyType.ToString().ToLower()]));
		}
		if (this.myHeroCombinationType != levelCompleteQuest.heroCombinationType.any)
		{
			// The combination template's {0} receives the localized hero names joined by
			// heroSequenceConversion. The key is quest_lq_hero_ followed by the combination type's
			// name.
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_hero_" + this.myHeroCombinationType.ToString()], this.heroSequenceConversion()));
		}
		if (this.heroElement != ElementType.None)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_heroElement, Singleton<TextDatabase>.Instance.uielementDict[this.heroElement.ToString()]));
		}
		if (this.powerupElement != ElementType.None)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_powerupElement, Singleton<TextDatabase>.Instance.uielementDict[this.powerupElement.ToString()]));
		}
		return list;
	}
	/// <summary>
	/// Builds the same list as getConditions, with two differences: main conditions for level,
	/// phase and score are added as raw templates, and element keys are lowercased before lookup.
	/// </summary>
	public override List<string> getFormatConditions(bool primary)
	{
		List<string> list = new List<string>();
		if (primary)
		{
			if (this.myCompleteType == levelCompleteQuest.completeType.level)
			{
				list.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString() + "_" + this.myResultType.ToString()]);
			}
			if (this.myCompleteType == levelCompleteQuest.completeType.phase || this.myCompleteType == levelCompleteQuest.completeType.score)
			{
				list.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString()]);
			}
			if (this.myCompleteType == levelCompleteQuest.completeType.specificLevels)
			{
				list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_complete_" + this.myCompleteType.ToString() + "_" + this.myResultType.ToString()], this.getNumNeeded()));
			}
		}
		if (this.minDeaths != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_minDeaths, this.minDeaths));
		}
		if (this.maxSkillUses != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_maxSkills, this.maxSkillUses));
		}
		if (this.maxDmgRec != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_maxDamage, this.maxDmgRec));
		}
		if (this.minPropsBroke != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_propsBroken, this.minPropsBroke));
		}
		if (this.maxBallLoss != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_ballLoss, this.maxBallLoss));
		}
		if (this.minLvlRating != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_levelRating, this.minLvlRating));
		}
		if (this.minTier != -1)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_minTier, this.minTier));
		}
		if (this.myDifficultyType != levelCompleteQuest.difficultyType.any)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_difficulty, Singleton<TextDatabase>.Instance.uielementDict[this.myDifficultyType.ToString().ToLower()]));
		}
		if (this.myHeroCombinationType != levelCompleteQuest.heroCombinationType.any)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_hero_" + this.myHeroCombinationType.ToString()], this.heroSequenceConversion()));
		}
		if (this.heroElement != ElementType.None)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_heroElement, Singleton<TextDatabase>.Instance.uielementDict[this.heroElement.ToString().ToLower()]));
		}
		if (this.powerupElement != ElementType.None)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_powerupElement, Singleton<TextDatabase>.Instance.uielementDict[this.powerupElement.ToString().ToLower()]));
		}
		return list;
	}
	/// <summary>
	/// Turns myHeroSequence into a comma-separated list of localized names, with no spaces after
	/// the commas. Each id is looked up in the HeroPool singleton, and its template Name, passed
	/// through removeSpaceAndLowercase, is the TextDatabase key. An empty sequence gives an empty
	/// string.
	/// </summary>
	public string heroSequenceConversion()
	{
		string heroNames = string.Empty;
		for (int i = 0; i < this.myHeroSequence.Count; i++)
		{
			if (i + 1 < this.myHeroSequence.Count)
			{
				heroNames = 
					heroNames 
					+ Singleton<TextDatabase>.Instance.uielementDict[this.removeSpaceAndLowercase(Singleton<HeroPool>.Instance.GetHeroTemplate(this.myHeroSequence[i]).Name)] 
					+ ",";
			}
			else
			{
				heroNames += Singleton<TextDatabase>.Instance.uielementDict[this.removeSpaceAndLowercase(Singleton<HeroPool>.Instance.GetHeroTemplate(this.myHeroSequence[i]).Name)];
			}
		}
		return heroNames;
	}
	/// <summary>
	/// Splits on single spaces and joins the pieces before lowercasing, so Ab Cd becomes abcd.
	/// Other whitespace, such as tabs, is kept.
	/// </summary>
	public string removeSpaceAndLowercase(string input)
	{
		string result = string.Empty;
		string[] words = input.Split(new char[]
		{
			' '
		});
		for (int i = 0; i < words.Length; i++)
		{
			string word = words[i];
			result += word;
		}
		result = result.ToLower();
		return result;
	}
	/// <summary>
	/// Passes completedLevels itself, not a copy, to the metadata object, together with the running
	/// total and the current state.
	/// </summary>
	public override QuestMetaData createMetaData()
	{
		return new levelCompleteQuestMetaData(this.questID, QuestClassification.levelComplete, this.getQuestState(), this.currentAmount, this.completedLevels);
	}
	/// <summary>
	/// Saves progress as {progress id, numeric quest state, progress}. Sum mode stores the total,
	/// e.g. 3. specificLevels stores each completed id after an underscore, so {4,7} becomes _4_7
	/// and an empty list becomes an empty string.
	/// </summary>
	public override QuestProgress creatProgressData()
	{
		QuestProgress questProgress = new QuestProgress();
		string progress = this.currentAmount.ToString();
		if (this.myCompleteType == levelCompleteQuest.completeType.specificLevels)
		{
			progress = string.Empty;
			for (int i = 0; i < this.completedLevels.Count; i++)
			{
				progress = progress + "_" + this.completedLevels[i];
			}
		}
		questProgress.q = new string[]
		{
			Quest.QuestIdToQuestProgressId(this.questID),
			((int)this.getQuestState()).ToString(),
			progress
		};
		return questProgress;
	}
	/// <summary>
	/// Reverses creatProgressData. The record must have exactly three entries and a numeric state.
	/// The state is assigned before the progress is read, so a later failure leaves the new state
	/// in place.
	/// </summary>
	public override bool loadFromProgressData(QuestProgress data)
	{
		if (data.q.Length != 3)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
			{
				UnityEngine.Debug.LogError(this.questID + " failed to load from quest progress data. The data size doesn't equal to 3.");
			}
			return false;
		}
		int state = 0;
		if (int.TryParse(data.q[1], out state))
		{
			this.questState = (Quest.QuestState)state;
		}
		else
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
			{
				UnityEngine.Debug.LogError(this.questID + " failed to load from quest progress data. The quest state can not be parsed.");
			}
			return false;
		}
		if (this.myCompleteType == levelCompleteQuest.completeType.specificLevels)
		{
			if (this.completedLevels == null)
			{
				this.completedLevels = new List<int>();
			}
			else
			{
				this.completedLevels.Clear();
			}
			// Splitting _4_7 on underscores yields an empty first part. That part fails TryParse
			// and is skipped, as is any other non-numeric or repeated part. This branch returns
			// true even when nothing parses.
			string[] parts = data.q[2].Split(new char[]
			{
				'_'
			});
			for (int i = 0; i < parts.Length; i++)
			{
				int completedLevel = 0;
				if (int.TryParse(parts[i], out completedLevel) && !this.completedLevels.Contains(completedLevel))
				{
					this.completedLevels.Add(completedLevel);
				}
			}
			return true;
		}
		// Sum mode needs q[2] to be a whole number. Anything else is logged and returns false.
		int amount = 0;
		if (int.TryParse(data.q[2], out amount))
		{
			this.setAmount(amount);
			return true;
		}
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
		{
			UnityEngine.Debug.LogErrorFormat("failed to load quest {0}, unknown error.", new object[]
			{
				this.questID
			});
		}
		return false;
	}
	/// <summary>
	/// Copies the template's settings, its target included, with fresh progress. neededLevels is
	/// copied into a new list.
	/// </summary>
	public override Quest clone()
	{
		Quest quest = new levelCompleteQuest(this.neededAmount, this.myCompleteType, this.myDifficultyType, this.myModeType, this.myHeroCombinationType, this.myResultType, this.neededLevels, this.minDeaths, this.maxSkillUses, this.heroElement, this.powerupElement, this.minPropsBroke, this.maxDmgRec, this.maxBallLoss, this.minLvlRating, this.minTier);
		quest.setGeneralInfo(this.questID, this.questType, this.isRepeatable, this.questLevel);
		quest.setPreReqs(this.questPreReqs);
		// The reward is built anew from the template's reward rather than sharing the template's
		// object.
		quest.questReward = new QuestReward(this.questReward);
		((levelCompleteQuest)quest).myHeroSequence = new List<int>(this.myHeroSequence);
		return quest;
	}
}
/// <summary>
/// Completes once every quest id in its list has been reported. questList holds the ids still
/// outstanding and shrinks with each Advance. requiredCompletionList keeps the full set, which
/// reset and the progress fraction use.
/// </summary>
public class questCompleteQuest : Quest
{
	private List<string> questList = new List<string>();
	public List<string> requiredCompletionList = new List<string>();
	public questCompleteQuest()
	{
		this.requiredCompletionList = new List<string>();
		this.questClassification = QuestClassification.questComplete;
	}
	public questCompleteQuest(List<string> quests)
	{
		this.questClassification = QuestClassification.questComplete;
		// questList gets its own copy, but requiredCompletionList holds the caller's list object
		// itself, so that list is shared with the caller.
		this.questList = (quests != null) ? new List<string>(quests) : null;
		this.requiredCompletionList = quests;
	}
	/// <summary>
	/// Fills only questList. requiredCompletionList keeps its empty initializer, so the progress
	/// fraction and integer are computed against a count of zero.
	/// </summary>
	public questCompleteQuest(string[] quests)
	{
		this.questList = new List<string>(quests);
	}
	/// <summary>
	/// Removes one occurrence of questID; an id not in the list removes nothing. A list holding an
	/// id twice needs that id reported twice. The quest completes when nothing is left.
	/// </summary>
	public void Advance(string questID)
	{
		this.questList.Remove(questID);
		if (this.questList.Count <= 0)
		{
			this.questCompleted();
		}
	}
	/// <summary>
	/// Stores the given list itself, so later removals by Advance also change the caller's list.
	/// </summary>
	public void setQuestList(List<string> QuestList)
	{
		this.questList = QuestList;
	}
	/// <summary>
	/// Refills the outstanding list with a copy of requiredCompletionList. A null required list
	/// leaves questList null.
	/// </summary>
	public override void reset()
	{
		this.questList = (this.requiredCompletionList != null) ? new List<string>(this.requiredCompletionList) : null;
	}
	public override void checkCompleted()
	{
		if (this.questList.Count <= 0)
		{
			this.questCompleted();
		}
	}
	/// <summary>
	/// Returns a plain-text count of outstanding ids, such as 2 Remaining. This text is not
	/// localized.
	/// </summary>
	public override string getProgress()
	{
		return this.questList.Count + " Remaining";
	}
	public override QuestMetaData createMetaData()
	{
		return new questCompleteQuestMetaData(this.questID, QuestClassification.questComplete, this.getQuestState(), this.questList);
	}
	/// <summary>
	/// Saves each outstanding id after an underscore, so {a1, b2} becomes _a1_b2. Ids must not
	/// contain underscores if they are to load back unchanged.
	/// </summary>
	public override QuestProgress creatProgressData()
	{
		QuestProgress questProgress = new QuestProgress();
		string remainingIds = string.Empty;
		for (int i = 0; i < this.questList.Count; i++)
		{
			remainingIds = remainingIds + "_" + this.questList[i];
		}
		questProgress.q = new string[]
		{
			Quest.QuestIdToQuestProgressId(this.questID),
			((int)this.getQuestState()).ToString(),
			remainingIds
		};
		return questProgress;
	}
	/// <summary>
	/// Rebuilds questList from the saved ids and skips the empty parts that the leading underscores
	/// produce. An empty string restores an empty list, which checkCompleted then treats as done.
	/// </summary>
	public override bool loadFromProgressData(QuestProgress data)
	{
		if (data.q.Length != 3)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
			{
				UnityEngine.Debug.LogError(this.questID + " failed to load from quest progress data. The data size doesn't equal to 3.");
			}
			return false;
		}
		int state = 0;
		if (int.TryParse(data.q[1], out state))
		{
			this.questState = (Quest.QuestState)state;
		}
		else
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
			{
				UnityEngine.Debug.LogError(this.questID + " failed to load from quest progress data. The quest state can not be parsed.");
			}
			return false;
		}
		if (this.questList == null)
		{
			this.questList = new List<string>();
		}
		else
		{
			this.questList.Clear();
		}
		string[] parts = data.q[2].Split(new char[]
		{
			'_'
		});
		for (int i = 0; i < parts.Length; i++)
		{
			string item = parts[i];
			if (item.Length > 0)
			{
				this.questList.Add(item);
			}
		}
		return true;
	}
	/// <summary>
	/// Returns the share of required quests already finished; for example, 4 required with 1
	/// outstanding gives 0.75.
	/// </summary>
	public override float getProgressValue()
	{
		return (float)(this.requiredCompletionList.Count - this.questList.Count) / (float)this.requiredCompletionList.Count;
	}
	public override int getProgressInteger()
	{
		return this.requiredCompletionList.Count - this.questList.Count;
	}
	/// <summary>
	/// Does nothing, because progress here is derived from the two lists.
	/// </summary>
	public override void setProgressInteger(int amount)
	{
	}
	/// <summary>
	/// The new quest's questList is a fresh copy, while its requiredCompletionList is the
	/// template's own list object.
	/// </summary>
	public override Quest clone()
	{
		Quest quest = new questCompleteQuest(this.requiredCompletionList);
		quest.setGeneralInfo(this.questID, this.questType, this.isRepeatable, this.questLevel);
		quest.setPreReqs(this.questPreReqs);
		quest.questReward = new QuestReward(this.questReward);
		return quest;
	}
}
/// <summary>
/// Counts collected resources of one collectType toward neededAmount. The count is either summed
/// across Advance calls or taken from a single call.
/// </summary>
public class collectQuest : Quest
{
	public enum collectType
	{
		powerups,
		heroes,
		gold,
		gems
	}
	public enum countType
	{
		singleSitting,
		cumulative
	}
	public collectQuest.collectType myCollectType;
	public collectQuest.countType myCountType;
	public collectQuest()
	{
		this.questClassification = QuestClassification.collect;
	}
	public collectQuest(collectQuest.collectType cType, collectQuest.countType ctType, int Amount)
	{
		this.questClassification = QuestClassification.collect;
		this.myCollectType = cType;
		this.myCountType = ctType;
		this.currentAmount = 0;
		this.neededAmount = Amount;
	}
	/// <summary>
	/// Reports of other collect types are ignored. In singleSitting mode the total is cleared
	/// first, so only this call's amount counts. With a target of 100, amounts 60 then 50 reach 110
	/// when cumulative, but stay at 50 when singleSitting.
	/// </summary>
	public void Advance(collectQuest.collectType type, int amount)
	{
		if (this.myCollectType == type)
		{
			if (this.myCountType == collectQuest.countType.singleSitting)
			{
				this.currentAmount = 0;
			}
			this.currentAmount += amount;
			if (this.currentAmount >= this.neededAmount)
			{
				this.questCompleted();
			}
		}
	}
	public void setAmount(int Amount)
	{
		this.currentAmount = Amount;
	}
	public override void reset()
	{
		this.currentAmount = 0;
	}
	/// <summary>
	/// Caps the shown current at the target, so 130 collected toward 100 shows 100/100.
	/// </summary>
	public override string getProgress()
	{
		if (this.currentAmount <= this.neededAmount)
		{
			return this.currentAmount.ToString() + "/" + this.neededAmount;
		}
		return this.neededAmount + "/" + this.neededAmount;
	}
	public override QuestMetaData createMetaData()
	{
		return new collectQuestMetaData(this.questID, QuestClassification.collect, this.getQuestState(), this.currentAmount);
	}
	public override object[] getNumNeeded()
	{
		object[] formatArgs = new object[1];
		formatArgs[0] = this.neededAmount.ToString();
		return formatArgs;
	}
	/// <summary>
	/// Returns the fraction without a cap, so over-collecting gives a value above 1.
	/// </summary>
	public override float getProgressValue()
	{
		return (float)this.currentAmount / (float)this.neededAmount;
	}
	public override int getProgressInteger()
	{
		return this.currentAmount;
	}
	public override void setProgressInteger(int amount)
	{
		this.currentAmount = amount;
	}
	/// <summary>
	/// quest_colq is formatted with the target as {0} and the localized name of the collect type as
	/// {1}.
	/// </summary>
	public override string getPrimaryCondition()
	{
		return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_colq"], this.neededAmount, Singleton<TextDatabase>.Instance.uielementDict[this.myCollectType.ToString()]);
	}
	/// <summary>
	/// Passes the literal text {0} as the first argument, so the result keeps a {0} placeholder for
	/// the target while the type name is already filled in.
	/// </summary>
	public override string getFormatPrimaryCondition()
	{
		return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_colq"], "{0}", Singleton<TextDatabase>.Instance.uielementDict[this.myCollectType.ToString()]);
	}
	public override List<string> getConditions(bool primary)
	{
		List<string> list = new List<string>();
		if (primary)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_colq"], this.neededAmount, Singleton<TextDatabase>.Instance.uielementDict[this.myCollectType.ToString()]));
		}
		// Only singleSitting quests get an extra line, taken from the quest_gl_singleSitting key.
		// cumulative adds nothing.
		if (this.myCountType != collectQuest.countType.cumulative)
		{
			list.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_gl_" + this.myCountType.ToString()]);
		}
		return list;
	}
	public override List<string> getFormatConditions(bool primary)
	{
		List<string> list = new List<string>();
		if (primary)
		{
			list.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_colq"], "{0}", Singleton<TextDatabase>.Instance.uielementDict[this.myCollectType.ToString()]));
		}
		if (this.myCountType != collectQuest.countType.cumulative)
		{
			list.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_gl_" + this.myCountType.ToString()]);
		}
		return list;
	}
	/// <summary>
	/// Copies settings only, so the new quest starts with currentAmount 0.
	/// </summary>
	public override Quest clone()
	{
		Quest quest = new collectQuest(this.myCollectType, this.myCountType, this.neededAmount);
		quest.setGeneralInfo(this.questID, this.questType, this.isRepeatable, this.questLevel);
		quest.setPreReqs(this.questPreReqs);
		quest.questReward = new QuestReward(this.questReward);
		return quest;
	}
}
