/*
 * Builds the prebattle hero picker and marks which heroes may join the battle deck. init clears
 * the panel and creates one button per hero in the current save, skipping ids 10000 and 0.
 * setButtons then resets every button and disables those that are invalid for the current level or
 * already in the prebattle deck. Both displayPanel overloads show the panel, run init when
 * isInitialized is false, and then call setButtons. The button of the selected deck hero is made
 * to quiver and is kept in quiveringButton so that hidePanel can stop it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Prebattle_HeroInventoryFiller : UI_Panel
{
    private bool isInitialized;

    public GameObject panelReference;

    public GameObject buttonPrefab;

    private UI_Ark_HeroButton quiveringButton;

    public void init()
    {
        foreach (Transform child in panelReference.transform)
        {
            Destroy(child.gameObject);
        }
        foreach (HeroMetaData md in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heros)
        {
            if (md.id != 10000 && md.id != 0)
            {
                // The new button starts at this panel's world position, and SetParent keeps that
                // world transform, so the local scale is set back to one to undo the scale change
                // from reparenting.
                GameObject thereButton = Instantiate(buttonPrefab, transform.position, transform.rotation) as GameObject;
                thereButton.transform.SetParent(panelReference.transform);
                thereButton.transform.localScale = Vector3.one;
                thereButton.GetComponent<UI_Ark_HeroButton>().loadHero(md.id, UI_HeroInformationPanel.infoType.recruited);
                thereButton.GetComponent<UI_Ark_HeroButton>().setEmpty();
            }
        }
    }

    public void displayPanel()
    {
        showPanel();

        if (isInitialized)
        {
            setButtons();
        }
        else
        {
            init();
            setButtons();
        }
    }
    public void displayPanel(Hero hero)
    {
        showPanel();

        if (isInitialized)
        {
            setButtons();
        }
        else
        {
            init();
            setButtons();
        }
    }
    public void setButtons()
    {
        // The first pass resets each button to enabled with no check mark, so state from an
        // earlier call does not carry over, and then locks the heroes that the current level
        // rejects.
        foreach (Transform child in panelReference.transform)
        {
            UI_Ark_HeroButton thisButton = child.GetComponent<UI_Ark_HeroButton>();
            thisButton.gameObject.GetComponent<Button>().interactable = true;
            thisButton.checkMarkImage.gameObject.SetActive(false);
            if(!SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.CurrentLevelGenerationData.IsHeroValidForCurrentLevel(thisButton.myID))
            {
                UI_TooltipHandler newTooltip = thisButton.GetComponent<UI_TooltipHandler>();

                thisButton.gameObject.GetComponent<Button>().interactable = false;
                // A button without a tooltip handler is still disabled and greyed, just without
                // the explanation text.
                if (newTooltip != null)
                {
                    newTooltip.canPress = true;
                    newTooltip.canTriggerByPress = true;
                    newTooltip.tooltipText = Singleton<TextDatabase>.Instance.uielementData.heronotallowed;
                }

                foreach(UIToggleImageGreyScale greyScale in thisButton.GetComponentsInChildren<UIToggleImageGreyScale>())
                {
                    greyScale.SetGreyScale(1.0f);
                }
            }
        }
        // The second pass compares every deck slot with every button by hero id; matching heroes
        // are disabled and checked.
        foreach (GameObject battleDeck in SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.battleDeckList)
        {
            foreach (Transform child in panelReference.transform)
            {
                UI_Ark_HeroButton thisButton = child.GetComponent<UI_Ark_HeroButton>();
                if (battleDeck.GetComponent<UI_Ark_HeroButton>().myHero.ID == thisButton.myID)
                {
                    thisButton.gameObject.GetComponent<Button>().interactable = false;
                    thisButton.checkMarkImage.gameObject.SetActive(true);
                    if (thisButton.myID == SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.selectedHeroID)
                    {
                        thisButton.beginQuiver();
                        quiveringButton = thisButton;
                    }
                }
            }
        }
    }
    public override void hidePanel()
    {
        base.hidePanel();
        stopQuiver();
    }
    public void stopQuiver()
    {
        if (quiveringButton != null)
        {
            quiveringButton.endQuiver();
        }
    }
}
