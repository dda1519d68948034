/*
 * Rebuilds a list of powerup cards and applies a chosen powerup to a stored hero button. showPanel
 * records the button, rebuilds the cards through init, then shows the base panel. Saved powerups
 * come first, one card per genre, followed by empty cards for available genres the save lacks.
 * replacePowerupWith relies on that stored button, refreshes any open prebattle or hero panel,
 * then notifies listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZombieRollerz;

/// <summary>
/// UI_Panel for cards that are displayed for selection after selecting a powerup node on the PowerupSelectionPanel.
/// </summary>
public class UI_PowerupSelectionPanel : UI_Panel
{
    public GameObject panelReference;
    public GameObject powerupCardPrefab;

    /// <summary>
    /// Set only by showPanel(UI_Ark_HeroButton); replacePowerupWith needs it, so the panel must be
    /// opened through that overload first.
    /// </summary>
    private UI_Ark_HeroButton currentButtonData;

    /// <summary>
    /// While false, hidePanel returns without hiding the panel.
    /// </summary>
    [HideInInspector] public bool canHidePanel = true;

    /// <summary>
    /// Per-instance callback; it runs before the static OnPowerupReplaced event.
    /// </summary>
    public Action <UI_Ark_HeroButton, PowerupMetaData> delegateOnPowerupReplaced = null;

    public static event Action<UI_Ark_HeroButton, PowerupMetaData> OnPowerupReplaced = null;

    public void showPanel(UI_Ark_HeroButton buttonData)
    {
        currentButtonData = buttonData;
        init();
        showPanel();
    }

    public void init()
    {
        // destroy every child
        foreach(Transform child in panelReference.transform)
        {
            Destroy(child.gameObject);
        }

        // Genres that already have a card, so duplicate save entries for one genre give a single
        // card, built from the first entry.
        List<PowerUp.Genre> alreadyAdded = new List<PowerUp.Genre>();

        //populate with unlocked powerups. While this is happening, add already unlocked powerups to the alreadyAdded list
        foreach (PowerupMetaData pmd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData)
        {
            if (!alreadyAdded.Contains(pmd.genre))
            {
                alreadyAdded.Add(pmd.genre);
                GameObject powerupCard = Instantiate(powerupCardPrefab, transform.position, transform.rotation);
                powerupCard.transform.SetParent(panelReference.transform);
                // SetParent keeps world scale by default, so the scale is reset to match the
                // panel.
                powerupCard.transform.localScale = Vector3.one;
                if(PowerUpCard.getCard(pmd.genre) == null)
                {
                    // Ensures getCard on the next line returns a card for this genre.
                    PowerUpCard.addCard(pmd.genre, 1);
                }
                powerupCard.GetComponent<UI_PowerupCard>().initPanel(PowerUpCard.getCard(pmd.genre), false);
            }
        }

        //populate locked powerups
        foreach (PowerUp.Attributes pad in Singleton<PowerupPool>.Instance.powerups)
        {
            // Genres with no save entry get an empty card only when available to the player.
            if (!alreadyAdded.Contains(pad.genre) && pad.isAvailableToPlayer)
            {
                GameObject powerupCard = Instantiate(powerupCardPrefab, transform.position, transform.rotation);
                powerupCard.transform.SetParent(panelReference.transform);
                powerupCard.transform.localScale = Vector3.one;
                powerupCard.GetComponent<UI_PowerupCard>().initEmptyPanel();
            }
        }
    }

    public void replacePowerupWith(PowerupMetaData pmd)
    {
        currentButtonData.setPowerup(pmd);

        //fix prebattle panel contents
        if (SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.background.activeSelf)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.updatePlayerSave();
        }

        //fix hero panel contents
        if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.isLoaded)
        {
            SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.updatePlayerSave();
        }

        delegateOnPowerupReplaced?.Invoke(currentButtonData, pmd);
        OnPowerupReplaced?.Invoke(currentButtonData, pmd);
    }

    public void hidePanel()
    {
        if (!canHidePanel) return;
        base.hidePanel();
    }
}
