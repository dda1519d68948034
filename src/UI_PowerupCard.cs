using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One powerup card of the selection panel: the genre's image and how many cards the player has;
/// an empty card stands for a genre not owned yet.
/// </summary>
public class UI_PowerupCard : MonoBehaviour
{
    public Image powerupImage;
    public Text amountText;
    public GameObject lockObject;

    public PowerUpCard card;

    public void initPanel(PowerUpCard _card, bool isLocked)
    {
        card = _card;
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
        powerupImage.enabled = false;
        amountText.text = string.Empty;
        lockObject.SetActive(true);
    }
}
