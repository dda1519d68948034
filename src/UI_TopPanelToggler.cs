/*
 * Controls the top currency bar: which of its vitality, coin and gem tabs show, whether their
 * buttons appear, and where the bar sits among its siblings. OnEnable shows the buttons only once
 * the player's farthest reached level point is 5 or more. Start records the bar's starting sibling
 * index so returnToNormal can put it back after bringToFront or sendToBack. setSubPanelPattern
 * maps each sub-panel type to a pattern; the map pattern shows all three tabs, while every
 * sub-panel pattern hides vitality and keeps coin and gem.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TopPanelToggler : SingleInstance<UI_TopPanelToggler>
{
    public GameObject vitalityTab;
    public GameObject coinTab;
    public GameObject gemTab;
    public GameObject vtButton;
    public GameObject gcButton;
    public GameObject gmButton;
    public Image vtImage;
    /// <summary>
    /// Sibling index recorded in Start; reads 0 until Start has run.
    /// </summary>
    private int normalIndex;

    void OnEnable()
    {
        // Point IDs below 5 hide all three buttons, so a player at point 4 sees none and one at
        // point 5 sees all.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 5)
        {
            vtButton.SetActive(false);
            gcButton.SetActive(false);
            gmButton.SetActive(false);
        }
        else
        {
            vtButton.SetActive(true);
            gcButton.SetActive(true);
            gmButton.SetActive(true);
        }
        // Reapplied on every enable, so the vitality icon follows whatever sprite the shared
        // price-colour component holds at that moment.
        vtImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.vitImage;
    }
    void Start()
    {
        normalIndex = transform.GetSiblingIndex();       
    }

    public void bringToFront()
    {
        transform.SetAsLastSibling();
    }

    public void returnToNormal()
    {
        // Restores the index taken in Start; sibling order sets draw order, so this puts the bar
        // back in its original layering.
        transform.SetSiblingIndex(normalIndex);
    }

    public void sendToBack()
    {
        transform.SetAsFirstSibling();
    }

    public void setSubPanelPattern(UI_ArkSubPanel.typeOfPanel panelType)
    {
        // A panel type with no case here leaves the tabs as they were.
        switch (panelType)
        {
            case UI_ArkSubPanel.typeOfPanel.shop:
                setShopPattern();
                break;
            case UI_ArkSubPanel.typeOfPanel.quests:
                setQuestPattern();
                break;
            case UI_ArkSubPanel.typeOfPanel.heroes:
                setHeroesPattern();
                break;
            case UI_ArkSubPanel.typeOfPanel.laboratory:
                setLaboratoryPattern();
                break;
            case UI_ArkSubPanel.typeOfPanel.settings:
                setSettingsPattern();
                break;
        }
    }

    public void setMapPattern()
    {
        activateTab(vitalityTab);
        activateTab(coinTab);
        activateTab(gemTab);
    }

    public void setShopPattern()
    {
        deactivateTab(vitalityTab);
        activateTab(coinTab);
        activateTab(gemTab);
    }

    public void setQuestPattern()
    {
        deactivateTab(vitalityTab);
        activateTab(coinTab);
        activateTab(gemTab);
    }

    public void setHeroesPattern()
    {
        deactivateTab(vitalityTab);
        activateTab(coinTab);
        activateTab(gemTab);
    }

    public void setLaboratoryPattern()
    {
        deactivateTab(vitalityTab);
        activateTab(coinTab);
        activateTab(gemTab);
    }

    public void setSettingsPattern()
    {
        deactivateTab(vitalityTab);
        activateTab(coinTab);
        activateTab(gemTab);
    }

    public void activateTab(GameObject tab)
    {
        tab.SetActive(true);
    }

    public void deactivateTab(GameObject tab)
    {
        tab.SetActive(false);
    }
}
