using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One powerup of the laboratory's powerup list; a press opens its tiers in the powerup card panel.
/// </summary>
public class UI_Laboratory_PowerupItem : MonoBehaviour
{
    public Image powerupImage;
    public PowerupMetaData myPMD;

    public void init(PowerupMetaData pmd)
    {
        myPMD = pmd;
        puGenreImage genreImage = SingleInstance<UI_Global_PriceColorImage>.Instance.puGenreImageList.Find(pi => pi.genre == pmd.genre);
        if (genreImage != null)
        {
            powerupImage.sprite = genreImage.nonButtonImage;
        }
    }

    public void onPressed()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.PowerupCardPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.PowerupCardPanel.initPanel(myPMD);
    }
}
