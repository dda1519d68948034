/*
 * Ranking tab button that swaps its sprite between on and off. When pressed, it switches every tab
 * off, lights itself, and asks the overlay's ranking panel to load the stats keyed by statName.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UI_RankingTab : MonoBehaviour
{
    public TMPro.TextMeshProUGUI text;
    [HideInInspector] public string statName;
    public Image myImage;

    public Sprite tabOn;
    public Sprite tabOff;

    public bool isEventAndHasRankingRewards;

    public void turnOn() { myImage.sprite = tabOn; }
    public void turnOff() { myImage.sprite = tabOff; }

    public void onPressed()
    {
        // Turning all tabs off before turnOn leaves this tab as the only one lit.
        SingleInstance<UI_CanvasOverlay>.Instance.RankingPanel.turnTabsOff();
        turnOn();
        SingleInstance<UI_CanvasOverlay>.Instance.RankingPanel.loadTab(statName, this);
    }
}
