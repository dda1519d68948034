/*
 * A single row in a help list. Init sets the level name and the elite or solo icon. It then either
 * applies a locked look or tints the background by comparing the level's rating with the player's
 * hero rating. OnClicked closes both help panels, flags which one was used, calls selectButton on
 * the selected ark panel button, sets the prebattle difficulty and starts the map camera's move to
 * the level. Finally it raises OnHelpWindowItemClicked. The isElite and isSolo flags set in Init
 * decide both the look and the difficulty chosen on click.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_HelpWindowItem : MonoBehaviour
{
    /// <summary>
    /// The event is static, so a listener subscribed once hears clicks from every row instance.
    /// </summary>
    public static event System.Action OnHelpWindowItemClicked;
    public TextMeshProUGUI levelName;
    public Image backgroundImage;

    public Image eliteIcon;
    public Image soloIcon;

    public Button goButton;

    public GameObject lockIcon;

    LevelPoint level;
    bool isElite;
    bool isSolo;
    bool isLocked;
    /// <summary>
    /// Both help panels read this to push locked rows to the end of their lists.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            return isLocked;
        }
    }

    /// <summary>
    /// Support for Solo mode
    /// </summary>
    public void Init(LevelPoint _level, bool _elite = false, bool _solo = false)
    {
        level = _level;
        if (level.LevelTextData != null)
        {
            levelName.text = _level.LevelTextData.Name;
        }
        else
        {
            levelName.text = "Solo Level " + level.id;
        }
        isSolo = _solo;
        // Solo overrides elite: Init(level, true, true) gives a solo row with no elite icon.
        isElite = _elite && !isSolo;
        eliteIcon.enabled = isElite;
        soloIcon.enabled = isSolo;

        // A solo row is locked when the level itself is locked, or when solo play on it is not
        // unlocked yet.
        if (level.LevelProgressData.st == LevelStatus.locked || (isSolo && !level.LevelProgressData.isUnlockSolo))
        {
            SetLocked();
        }
        else
        {
            LevelDifficulty difficulty = isElite ? LevelDifficulty.elite : LevelDifficulty.normal;
            LevelRatingDegree degree = level.DynamicLevelData.CompareLevelRatingToHeroRating(
                 difficulty,
                 GlobalGameController.Instance.CurrentPlayer.heroSequence.Rating
             );

            backgroundImage.color = GlobalSettings.GetLevelRatingDegreeColor(degree);
            goButton.gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// Support for weekly
    /// </summary>
    public void Init(LevelPoint _level, bool _elite = false)
    {
        level = _level;
        if (level.LevelTextData != null)
        {
            levelName.text = _level.LevelTextData.Name;
        }
        else
        {
            levelName.text = "Solo Level " + level.id;
        }
        // The weekly overload never touches soloIcon, so the icon keeps whatever state the prefab
        // has.
        isSolo = false;
        isElite = _elite;
        eliteIcon.enabled = isElite;

        if (level.LevelProgressData.st == LevelStatus.locked)
        {
            SetLocked();
        }
        else
        {
            LevelDifficulty difficulty = isElite ? LevelDifficulty.elite : LevelDifficulty.normal;
            LevelRatingDegree degree = level.DynamicLevelData.CompareLevelRatingToHeroRating(
                 difficulty,
                 GlobalGameController.Instance.CurrentPlayer.heroSequence.Rating
             );
            backgroundImage.color = GlobalSettings.GetLevelRatingDegreeColor(degree);
            goButton.gameObject.SetActive(true);
        }
    }

    void SetLocked()
    {
        // The grey-scale component is optional; without it, only the gray tint and the lock icon
        // mark the row.
        UIToggleImageGreyScale uiToggleImg = GetComponent<UIToggleImageGreyScale>();
        if (uiToggleImg != null)
        {
            uiToggleImg.SetGreyScale(1);
        }
        backgroundImage.color = Color.gray;
        lockIcon.SetActive(true);
        isLocked = true;
    }

    public void OnClicked()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.helpWindowPanel.Close();
        // Non-solo rows flag the regular help panel and solo rows flag the badge panel. Both
        // panels are closed regardless of which flag is set.
        if (!isSolo)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.helpWindowPanel.didPressHelpWindowItem = true;
        }

        SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.Close();
        if (isSolo)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.didPressHelpWindowItem = true;
        }

        UI_ArkPanelButton[] arkPanelButtons = SingleInstance<MapCanvas>.Instance.BottomPanel.GetComponentsInChildren<UI_ArkPanelButton>();
        // selectButton is called only on the first selected ark panel button found, and then the
        // loop stops.
        foreach(UI_ArkPanelButton arkPanelButton in arkPanelButtons)
        {
            if(arkPanelButton.selected)
            {
                arkPanelButton.selectButton();
                break;
            }
        }

        // With neither flag the difficulty is normal and with elite alone it is elite. A solo row
        // gets solo whatever isElite holds, though Init already clears isElite for solo rows.
        if (!isElite && !isSolo)
        {
            UI_PrebattlePanelScript.currentDifficulty = LevelDifficulty.normal;
        }
        else if (isElite && !isSolo)
        {
            UI_PrebattlePanelScript.currentDifficulty = LevelDifficulty.elite;
        }
        else
        {
            UI_PrebattlePanelScript.currentDifficulty = LevelDifficulty.solo;
        }

        SingleInstance<MapManager>.Instance.mapCamera.StartCoroutine(
            SingleInstance<MapManager>.Instance.mapCamera.HitLevelPoint(level)
        );

        if (OnHelpWindowItemClicked != null)
            OnHelpWindowItemClicked();
    }

}
