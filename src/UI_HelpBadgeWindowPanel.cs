/*
 * Builds the solo-badge help popup for one hero. Init shows the panel and uses the player's
 * farthest reached level point to choose between the lock notice and the description view. It
 * fills in the hero's badge icon, name and description. It then collects the current map's
 * adventure levels that support elite difficulty, are solo-unlocked and that the hero has not
 * finished solo. Those levels are sorted by normal-difficulty rating and spawned as solo-mode
 * UI_HelpWindowItem rows, with locked rows moved to the end. The levels list is created in Awake,
 * so Init relies on Awake having run.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

public class UI_HelpBadgeWindowPanel : UI_Panel
{
    [Header("Reference")]
    public TextMeshProUGUI titleText;
    public Transform itemPanels;
    public Image itemIcon;
    public Text itemName;
    public Text itemDescription;
    public GameObject descObject;
    public GameObject panelObject;
    public GameObject lockObject;
    public Text lockText;

    /// <summary>
    /// Init sets this to false and a solo UI_HelpWindowItem click sets it to true, so callers can
    /// tell whether the popup was left through a row.
    /// </summary>
    public bool didPressHelpWindowItem = false;
    public Hero CurrentHero;

    [Header("Item")]
    public GameObject itemPrefab;



    List<LevelPoint> levels;
    void Awake()
    {
        levels = new List<LevelPoint>();
        titleText.text = Singleton<TextDatabase>.Instance.uielementData.helpwindowBadge;
    }

	public void Init(Hero hero)
	{
        didPressHelpWindowItem = false;
        CurrentHero = hero;
        Show();
        panelObject.SetActive(true);
        lockObject.SetActive(false);
        descObject.SetActive(true);
        // When farthestLevelPointId is below 20, the panel and description are hidden and the lock
        // notice is formatted with 20 and the badges-per-skill-point setting. The rest of Init
        // still runs, so rows are still built under the hidden panel.
        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 20)
        {
            panelObject.SetActive(false);
            lockObject.SetActive(true);
            descObject.SetActive(false);
            lockText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.soloModeLockDescription, 20,GlobalGameController.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT);
        }

        levels.Clear();

        itemIcon.sprite = CurrentHero.SoloBadgeIcon;
        string translator;
        // The hero name is reduced by KeepAlphabeticalAndTransToLower and looked up in
        // uielementDict. On a miss, the raw hero name goes into the badge format instead; both
        // branches set the same description.
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name), out translator))
        {
            itemName.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.heroBadge, translator);
            itemDescription.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.soloModeHelpDescription, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT);
        }
        else
        {
            itemName.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.heroBadge, hero.Name);
            itemDescription.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.soloModeHelpDescription,Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT);
        }
        // A borrowed hero gets no candidate levels, so the list stays empty and only the old rows
        // are removed.
        if (!hero.IsBorrowed)
        {
            for (int i = 0; i < SingleInstance<MapManager>.Instance.currentMap.levelPoints.Length; i++)
            {
                LevelPoint level = SingleInstance<MapManager>.Instance.currentMap.levelPoints[i];

                if (level.DynamicLevelData.levelMode == LevelMode.survival)
                {
                    continue;
                }

                if (level.DynamicLevelData.levelMode == LevelMode.adventure)
                {
                    if (level.lockedBySectionDoor)
                    {
                        continue;
                    }

                    if (level.DynamicLevelData.supportEliteDifficulty && !hero.HasFinishedSoloLevel(level.id)
                        && level.LevelProgressData.isUnlockSolo)
                    {
                        levels.Add(level);
                    }
                }
                else if (level.DynamicLevelData.levelMode == LevelMode.weekly)
                {
                }
            }
        }

        // Existing rows are destroyed before new ones are spawned, so the container is rebuilt
        // from this call's list.
        Clear();

        // Sorts ascending by normal rating, so a level rated 120 comes before one rated 300.
        levels.Sort(
            delegate (LevelPoint x, LevelPoint y)
            {
                return (x.DynamicLevelData.GetRating(LevelDifficulty.normal).CompareTo(y.DynamicLevelData.GetRating(LevelDifficulty.normal)));
            }
        );

        for (int i = 0; i < levels.Count; i++)
        {
            GameObject item = Instantiate(itemPrefab);
            item.transform.SetParent(itemPanels);
            item.transform.localScale = Vector3.one;
            // The arguments false, true select the three-argument Init with elite off and solo on.
            // Each row therefore shows the solo icon and is locked unless the level's isUnlockSolo
            // is set.
            item.GetComponent<UI_HelpWindowItem>().Init(levels[i], false, true);
        }

        UI_HelpWindowItem[] helpWindowItems = itemPanels.GetComponentsInChildren<UI_HelpWindowItem>();
        foreach(UI_HelpWindowItem helpWindowItem in helpWindowItems)
        {
            // Each locked row is moved to the bottom in turn, so unlocked rows keep their rating
            // order and locked rows keep theirs after them.
            if(helpWindowItem.IsLocked)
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
