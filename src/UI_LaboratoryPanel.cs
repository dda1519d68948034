/*
 * Builds the laboratory's card panels from the research pool, the zombie pool and the current
 * player's saved powerups, and later refreshes the level texts of the cards it built. loadPanel
 * empties all four panels and instantiates every card again. The update methods only rewrite level
 * texts on cards that already exist, so they depend on loadPanel having run first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The laboratory: a card for each available research, props and ship parts in their own
/// panels, a card for each tier of each zombie, a row for each of the player's power-ups, with
/// the card frames of the research levels.
/// </summary>
public class UI_LaboratoryPanel : MonoBehaviour
{
    [Header("Card frames")]
    public Sprite normalCard;
    public Sprite eliteCard;
    public Sprite masterCard;
    public Sprite maxCard;

    [Header("Panels")]
    public GameObject propCardPanel;
    public GameObject shipCardPanel;
    public GameObject propCardButtonPrefab;
    public GameObject zombieCardPanel;
    public GameObject zombieCardButtonPrefab;
    public GameObject powerupPanel;
    public GameObject powerupItemPrefab;

    public List<UI_UnknowndustButton> unknownDustButtonList = new List<UI_UnknowndustButton>();

    /// <summary>
    /// Rebuilds every panel from scratch, so calling it again replaces the cards rather than adding
    /// duplicates.
    /// </summary>
    public void loadPanel()
    {
        clearPanel(propCardPanel);
        clearPanel(shipCardPanel);
        clearPanel(zombieCardPanel);
        clearPanel(powerupPanel);
        foreach (ResearchData rd in Singleton<ResearchPool>.Instance.researchDictionary.Values)
        {
            if (!rd.isAvailable)
            {
                continue;
            }
            // Research in the ship group goes to the ship panel and every other group to the prop
            // panel. Both kinds use the same prop card prefab.
            GameObject panel = rd.rgType == researchGroupType.ship ? shipCardPanel : propCardPanel;
            GameObject card = Instantiate(propCardButtonPrefab, panel.transform);
            // Resets the card to unit scale, so it is not shrunk or stretched by the panel's
            // layout.
            card.transform.localScale = Vector3.one;
            card.GetComponent<UI_PropCardButton>().init(rd);
            card.GetComponent<UI_PropCardButton>().updateLevelText();
        }
        foreach (Zombie z in Singleton<ZombiePool>.Instance.zombies)
        {
            // Makes one card per tier. A zombie with three tiers gives three cards.
            foreach (ZombieData.ZombieCardStructure zcs in z.BaseData.tiers)
            {
                GameObject card = Instantiate(zombieCardButtonPrefab, zombieCardPanel.transform);
                card.transform.localScale = Vector3.one;
                card.GetComponent<UI_ZombieCardButton>().init(z.BaseData, zcs.associatedTier);
                if (card.GetComponent<UI_ZombieCardButton>().isValidCard)
                {
                    card.GetComponent<UI_ZombieCardButton>().updateLevelText();
                }
                else
                {
                    card.GetComponent<UI_ZombieCardButton>().setEmptySprite(normalCard);
                }
            }
        }
        foreach (PowerupMetaData pmd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData)
        {
            GameObject item = Instantiate(powerupItemPrefab, powerupPanel.transform);
            item.transform.localScale = Vector3.one;
            item.GetComponent<UI_Laboratory_PowerupItem>().init(pmd);
        }
    }

    public void updatePropPanel()
    {
        updateCards(propCardPanel);
    }

    public void updateShipPanel()
    {
        updateCards(shipCardPanel);
    }

    public void updateZombieCardPanel()
    {
        // GetComponentsInChildren without arguments skips inactive cards, so hidden cards keep
        // their old level text.
        foreach (UI_ZombieCardButton card in zombieCardPanel.GetComponentsInChildren<UI_ZombieCardButton>())
        {
            card.updateLevelText();
        }
    }

    private void updateCards(GameObject panel)
    {
        foreach (UI_PropCardButton card in panel.GetComponentsInChildren<UI_PropCardButton>())
        {
            card.updateLevelText();
        }
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame. The loop over the children is therefore
    /// not disturbed, but the old cards are still found by the update methods until the next frame.
    /// </summary>
    private void clearPanel(GameObject panel)
    {
        foreach (Transform child in panel.transform)
        {
            Destroy(child.gameObject);
        }
    }
}
