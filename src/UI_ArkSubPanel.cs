/*
 * Controls one ark sub-panel: whether its content is shown or replaced by a lock overlay, and how
 * that content is filled. The lock state follows the matching tutorial unlock flag of the current
 * save. loadPanel is the entry point from the tab buttons: it brings the content back from the
 * cache through the panels handler, then does a full load the first time or when shouldReload is
 * set, and a lighter refresh otherwise. Each load method checks its own flag, so a panel whose
 * feature is still locked is locked again and loses its loaded state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ArkSubPanel : MonoBehaviour
{
    public enum typeOfPanel { shop, quests, heroes, laboratory, settings }

    public bool hasLoaded;
    public bool shouldReload;


    public typeOfPanel panelType;

    public GameObject contentReference;
    public GameObject[] otherReferences;
    public GameObject lockObject;
    public Text lockedText;

    public string lockedTextDescription;

    /// <summary>
    /// Sets only the lock state from the flag for the given type, without filling any content.
    /// </summary>
    public void initPanel(typeOfPanel panel)
    {
        switch (panel)
        {
            case typeOfPanel.shop:
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockShop)
                {
                    unlockPanel();
                }
                else
                {
                    lockPanel();
                }
                break;
            case typeOfPanel.quests:
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockQuest)
                {
                    unlockPanel();
                }
                else
                {
                    lockPanel();
                }

                break;
            case typeOfPanel.heroes:
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockHero)
                {
                    unlockPanel();
                }
                else
                {
                    lockPanel();
                }
                break;
            case typeOfPanel.laboratory:
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockLab)
                {
                    unlockPanel();
                }
                else
                {
                    lockPanel();
                }
                break;
            case typeOfPanel.settings:
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockSetting)
                {
                    unlockPanel();
                }
                else
                {
                    lockPanel();
                }
                break;
        }
    }

    public void loadShop()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockShop)
        {
            unlockPanel();

            // Store retrieval is skipped when no PlayFab manager instance exists, but the gacha
            // buttons are enabled either way.
            if (Singleton<PlayFabManager>.Instance != null)
            {
                Singleton<PlayFabManager>.Instance.retrieveAllStores();
            }

            SingleInstance<MapCanvas>.Instance.GatchaShop.enableButtons();
        }
        else
        {
            lockPanel();
        }
    }

    public void loadQuests()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockQuest)
        {
            unlockPanel();
            SingleInstance<MapCanvas>.Instance.QuestPanel.loadPanel();
        }
        else
        {
            lockPanel();
        }
    }

    public void loadHeroes()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockHero)
        {
            unlockPanel();
            SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.loadAll();
        }
        else
        {
            lockPanel();
        }
    }

    public void loadLaboratory()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockLab)
        {
            unlockPanel();
            SingleInstance<MapCanvas>.Instance.LaboratoryPanel.loadPanel();
        }
        else
        {
            lockPanel();
        }
    }

    public void loadSettings()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockSetting)
        {
            unlockPanel();
            SingleInstance<MapCanvas>.Instance.SettingsPanel.init();
        }
        else
        {
            lockPanel();
        }
    }

    public void loadPanel()
    {
        SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.loadPanel(panelType);
        SingleInstance<MapCanvas>.Instance.TopPanelToggler.setSubPanelPattern(panelType);
        // shouldReload is not cleared here, so while it stays set every visit performs the full
        // load.
        if (!hasLoaded || shouldReload) {
            hasLoaded = true;
            loadPanelOneTime(panelType);
        }
        else if (hasLoaded) {
            updatePanel(panelType);
        }
    }

    /// <summary>
    /// Hides the content and extra references, shows the lock object when there is one, and fills
    /// the lock text from the database key made of the panel type plus the lock suffix, for example
    /// shop_lock_d. Clearing hasLoaded makes the next loadPanel do a full load once the feature is
    /// unlocked.
    /// </summary>
    public void lockPanel()
    {
        contentReference.SetActive(false);
        for (int i = 0; i < otherReferences.Length; i++)
        {
            otherReferences[i].SetActive(false);
        }

        if (lockObject != null)
        {
            lockObject.SetActive(true);
        }
        Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(panelType.ToString() + "_lock_d",out lockedTextDescription);
        lockedText.text = lockedTextDescription;
        hasLoaded = false;
    }

    /// <summary>
    /// Does not set hasLoaded; loadPanel does that before the full load.
    /// </summary>
    public void unlockPanel()
    {
        contentReference.SetActive(true);
        for (int i = 0; i < otherReferences.Length; i++)
        {
            otherReferences[i].SetActive(true);
        }

        if (lockObject != null)
        {
            lockObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs every load method on this one panel, each checking its own tutorial flag, then sets
    /// the lock state from this panel's own flag.
    /// </summary>
    public void updateAllPanels()
    {
        // The side effects of every unlocked feature run here too, such as store retrieval and
        // hero loading, whatever this panel's own type is.
        loadShop();
        loadQuests();
        loadHeroes();
        loadLaboratory();
        loadSettings();
        initPanel(panelType);
    }

    /// <summary>
    /// Full load for the type: the unlock check, unlocking or locking, and filling the feature's
    /// panel.
    /// </summary>
    public void loadPanelOneTime(typeOfPanel panel)
    {
        switch (panel)
        {
            case typeOfPanel.shop:
                loadShop();
                break;
            case typeOfPanel.quests:
                loadQuests();
                break;
            case typeOfPanel.heroes:
                loadHeroes();
                break;
            case typeOfPanel.laboratory:
                loadLaboratory();
                break;
            case typeOfPanel.settings:
                loadSettings();
                break;
        }
    }

    /// <summary>
    /// Refresh on revisits: shop and laboratory do nothing, heroes reload the inventory, and
    /// settings update their inventory. Quests reload fully only when a daily reset is pending
    /// while the daily tab is shown, or when the last quest load did not finish.
    /// </summary>
    public void updatePanel(typeOfPanel panel)
    {
        switch (panel)
        {
            case typeOfPanel.shop:
                break;
            case typeOfPanel.quests:
                if ((Singleton<PlayFabManager>.Instance.shouldResetDailyQuestPanel && SingleInstance<MapCanvas>.Instance.QuestPanel.myPanel == UI_QuestPanel.currentPanel.dailyP) || SingleInstance<MapCanvas>.Instance.QuestPanel.didNotFinishLoading)
                {
                    loadQuests();
                }
                break;
            case typeOfPanel.heroes:
                {
                    SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.loadInventory();
                }
                break;
            case typeOfPanel.laboratory:
                break;
            case typeOfPanel.settings:
                {
                    SingleInstance<MapCanvas>.Instance.SettingsPanel.updateInventory();
                    
                }
                break;
        }
    }
}
