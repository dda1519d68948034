using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One powerup card of the selection panel: the genre's image and how many cards the player has;
/// an empty card stands for a genre not owned yet. A press gives the card's powerup to the hero
/// the panel was opened for.
/// </summary>
public class UI_PowerupCard : MonoBehaviour
{
    public Image powerupImage;
    public Text amountText;
    public GameObject lockObject;

    public PowerUpCard card;
    public PowerupMetaData myPMD;

    public void initPanel(PowerUpCard _card, bool isLocked)
    {
        card = _card;
        myPMD = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Find(pmd => pmd.genre == card.genre);
        puGenreImage genreImage = SingleInstance<UI_Global_PriceColorImage>.Instance.puGenreImageList.Find(pi => pi.genre == card.genre);
        if (genreImage != null)
        {
            powerupImage.sprite = genreImage.nonButtonImage;
        }
        amountText.text = card.amount.ToString();
        lockObject.SetActive(isLocked);
    }

    public void initEmptyPanel()
    {
        card = null;
        myPMD = null;
        powerupImage.enabled = false;
        amountText.text = string.Empty;
        lockObject.SetActive(true);
    }

    public void onPressed()
    {
        if (myPMD == null)
        {
            return;
        }
        SingleInstance<UI_CanvasOverlay>.Instance.PowerupSelectionPanel.replacePowerupWith(myPMD);
        SingleInstance<UI_CanvasOverlay>.Instance.PowerupSelectionPanel.hidePanel();
    }
}
