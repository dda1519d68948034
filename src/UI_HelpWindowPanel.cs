/*
 * Fills a help popup that shows where a given item can be earned. Init titles the popup by item
 * kind, shows it, fills the icon, name and description, and then scans the current map's level
 * points for rewards whose id matches the item. Adventure levels qualify through their star reward
 * lists, split into a normal range and an elite-plus-challenge range, each starting at offsets
 * taken from the level's progress data. Weekly levels qualify through their super rewards. Matches
 * become normal rows followed by elite rows, each group sorted by the rating at its difficulty,
 * with locked rows moved last.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

public class UI_HelpWindowPanel : UI_Panel 
{
    [Header("Reference")]
    public TextMeshProUGUI titleText;
    public Transform itemPanels;
    public Image itemIcon;
    public Text itemName;
    public Text itemDescription;
    public Text itemDescription2;

	public bool didPressHelpWindowItem = false;
	public Hero CurrentHero;
    [Header("Item")]
    public GameObject itemPrefab;



    List<LevelPoint> normalLevels;
    List<LevelPoint> eliteLevels;
    void Awake()
    {
        normalLevels = new List<LevelPoint>();
        eliteLevels = new List<LevelPoint>();
    }

	public void Init(ZombieRollerz.Item targetItem)
	{
        // The second description is cleared first because only survival tickets write to it.
        itemDescription2.text = string.Empty;
        if (targetItem is PowerupStone)
        {
            titleText.text = Singleton<TextDatabase>.Instance.uielementData.helpwindowPUStone;
        }
        else if (targetItem is SoulStone)
        {
            titleText.text = Singleton<TextDatabase>.Instance.uielementData.helpwindowHeroStone;
        }
        Show();
		normalLevels.Clear();
        eliteLevels.Clear();
		// A null item stops here, after the panel is shown; the existing rows are not cleared.
		if (targetItem == null)
		{
			return;
		}


		itemIcon.sprite = targetItem.GetIconSprite();
		string translator;
		// Item names are looked up in uielementDict under the item id plus "_n". On a miss, the
		// item's DisplayName is used.
		if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(targetItem.ItemId + "_n", out translator))
		{
			itemName.text = translator;
		}
		else
		{
			itemName.text = targetItem.DisplayName;
		}

		if (targetItem is Currency)
		{
			itemDescription.text = string.Empty;
            if (targetItem.Type == ItemType.survivalTicket)
            {
                string itemDesctipt = Singleton<TextDatabase>.Instance.uielementData.SurvivalTicket_d;
				// If reading the survival manager's description or reset rule throws, the catch
				// shows only the ticket text. itemDescription2 keeps whatever was written before
				// the failure.
				try
				{
					itemDescription2.text = Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.SurvivalModeDescription;
					string des = string.Empty;
					if(Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.GetSurvivalModeResetRuleDescription(out des))
					{
						itemDescription2.text += des;
					}
					itemDescription.text = string.Format("{0}", itemDesctipt);
				}
				catch
				{
					itemDescription.text = itemDesctipt;
				}
			}

            if (targetItem.Type == ItemType.weeklyTicket)
            {
                itemDescription.text = Singleton<TextDatabase>.Instance.uielementData.WeeklyTicke_d;
            }
			
		}
		else if (targetItem is SoulStone)
		{
			itemDescription.text = Singleton<TextDatabase>.Instance.uielementData.helpwindow_findSoulStones;
		}
		else if (targetItem is PowerupStone)
		{
			itemDescription.text = Singleton<TextDatabase>.Instance.uielementData.helpwindow_findPUStones;
		}

		for (int i = 0; i < SingleInstance<MapManager>.Instance.currentMap.levelPoints.Length; i++)
		{
			LevelPoint level = SingleInstance<MapManager>.Instance.currentMap.levelPoints[i];

            if (level.DynamicLevelData.levelMode == LevelMode.survival)
            {
                continue;
            }

			if(level.DynamicLevelData.levelMode == LevelMode.adventure)
			{
				if(level.lockedBySectionDoor)
				{
					continue;
				}
				// Normal reward slots are scanned from index LevelProgressData.n up to
				// maxNormalStar, so n = 1 with maxNormalStar = 3 checks rewards[1] and rewards[2].
				// Indices past rewards.Count are skipped, and the first match adds the level once
				// and ends the loop.
				for (int j = level.LevelProgressData.n; j < level.DynamicLevelData.starRatingParameters.maxNormalStar; j++)
				{
					if (j < level.DynamicLevelData.starRatingParameters.rewards.Count)
					{
						RewardListData rewardList = level.DynamicLevelData.starRatingParameters.rewards[j];
						// A reward matches when ItemPool turns it into an item whose ItemId equals
						// the target's. Rewards that map to null never match.
						int index = rewardList.rewardList.FindIndex(delegate(Reward rwd)
						{
							ZombieRollerz.Item rewardItem = Singleton<ItemPool>.Instance.RewardToItem(rwd);
							if (rewardItem != null)
							{
								if (rewardItem.ItemId.Equals(targetItem.ItemId))
								{
									return true;
								}
							}
							return false;
						});
						if (index >= 0)
						{
							normalLevels.Add(level);
							break;
						}
					}
				}

				// Elite and challenge slots follow the normal slots in the same rewards list. The
				// scan runs from maxNormalStar + e + c up to, but not including, the sum of all
				// three maxima. With maxima of 3, 3 and 3, e = 1 and c = 0, it checks indices 4 to
				// 8. Matches here are listed as elite rows.
				for (int j = level.DynamicLevelData.starRatingParameters.maxNormalStar + level.LevelProgressData.e + level.LevelProgressData.c; j < level.DynamicLevelData.starRatingParameters.maxNormalStar + level.DynamicLevelData.starRatingParameters.maxEliteStar + level.DynamicLevelData.starRatingParameters.maxChallengeStar; j++)
				{
					if (j < level.DynamicLevelData.starRatingParameters.rewards.Count)
					{
						RewardListData rewardList = level.DynamicLevelData.starRatingParameters.rewards[j];
						int index = rewardList.rewardList.FindIndex(delegate(Reward rwd)
						{
							ZombieRollerz.Item rewardItem = Singleton<ItemPool>.Instance.RewardToItem(rwd);
							if (rewardItem != null)
							{
								if (rewardItem.ItemId.Equals(targetItem.ItemId))
								{
									return true;
								}
							}
							return false;
						});
						if (index >= 0)
						{
							eliteLevels.Add(level);
							break;
						}
					}
				}
			}
            else if (level.DynamicLevelData.levelMode == LevelMode.weekly)
            {
				// Weekly levels are checked only against superRewards, and on a match they are
				// listed with the elite rows.
				int index = level.DynamicLevelData.starRatingParameters.superRewards.FindIndex(delegate (Reward rwd)
				{
					ZombieRollerz.Item rewardItem = Singleton<ItemPool>.Instance.RewardToItem(rwd);
					if (rewardItem != null)
					{
						if (rewardItem.ItemId.Equals(targetItem.ItemId))
						{
							return true;
						}
					}
					return false;
				});
				if (index >= 0)
				{
					eliteLevels.Add(level);
				}
            }
		}

		Clear();

		normalLevels.Sort(
			delegate (LevelPoint x, LevelPoint y)
			{
				return (x.DynamicLevelData.GetRating(LevelDifficulty.normal).CompareTo(y.DynamicLevelData.GetRating(LevelDifficulty.normal)));
			}
		);
		// Each group sorts ascending: elite rows by elite rating and normal rows by normal rating.
		eliteLevels.Sort(
			delegate(LevelPoint x, LevelPoint y)
			{
				return (x.DynamicLevelData.GetRating(LevelDifficulty.elite).CompareTo(y.DynamicLevelData.GetRating(LevelDifficulty.elite)));
			}
		);

		// Normal rows are added before elite rows, so all normal rows come first until locked rows
		// are moved to the end.
		for (int i = 0; i < normalLevels.Count; i++)
		{
			GameObject item = Instantiate(itemPrefab);
			item.transform.SetParent(itemPanels);
			item.transform.localScale = Vector3.one;
            item.GetComponent<UI_HelpWindowItem>().Init(normalLevels[i], false, false);
		}

		for (int i = 0; i < eliteLevels.Count; i++)
		{
			GameObject item = Instantiate(itemPrefab);
			item.transform.SetParent(itemPanels);
			item.transform.localScale = Vector3.one;
            // The arguments true, false select the three-argument Init with solo off. These rows,
            // weekly ones included, lock only on the level's own status and pick elite difficulty
            // on click.
            item.GetComponent<UI_HelpWindowItem>().Init(eliteLevels[i], true, false);
		}

        UI_HelpWindowItem[] helpWindowItems = itemPanels.GetComponentsInChildren<UI_HelpWindowItem>();
        foreach (UI_HelpWindowItem helpWindowItem in helpWindowItems)
        {
            if (helpWindowItem.IsLocked)
            {
                helpWindowItem.transform.SetAsLastSibling();
            }
        }
	}

	public void Show() 
    {
		showPanel();
	}

    public void Close()
    {
        hidePanel();
    }

    void Clear()
    {
        for (int i = itemPanels.childCount - 1; i >= 0; i--)
        {
            Destroy(itemPanels.GetChild(i).gameObject);
        }
    }
}
