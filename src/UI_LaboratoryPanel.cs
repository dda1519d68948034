using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The laboratory: a card for each available research, props and ship parts in their own
/// panels, with the card frames of the research levels.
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

    public List<UI_UnknowndustButton> unknownDustButtonList = new List<UI_UnknowndustButton>();

    public void loadPanel()
    {
        clearPanel(propCardPanel);
        clearPanel(shipCardPanel);
        foreach (ResearchData rd in Singleton<ResearchPool>.Instance.researchs)
        {
            if (!rd.isAvailable)
            {
                continue;
            }
            GameObject panel = rd.rgType == researchGroupType.ship ? shipCardPanel : propCardPanel;
            GameObject card = Instantiate(propCardButtonPrefab, panel.transform);
            card.transform.localScale = Vector3.one;
            card.GetComponent<UI_PropCardButton>().init(rd);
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

    private void updateCards(GameObject panel)
    {
        foreach (UI_PropCardButton card in panel.GetComponentsInChildren<UI_PropCardButton>())
        {
            card.updateLevelText();
        }
    }

    private void clearPanel(GameObject panel)
    {
        foreach (Transform child in panel.transform)
        {
            Destroy(child.gameObject);
        }
    }
}
