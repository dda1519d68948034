using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One costume of the skin panel: its icon, a lock while the player doesn't own it, and a mark
/// on the one the hero wears.
/// </summary>
public class UI_SkinButton : MonoBehaviour
{
    public Image costumeImage;
    public GameObject lockObject;
    public GameObject wornObject;

    public Costume myCostume;

    public void init(Costume costume, bool isWorn)
    {
        myCostume = costume;
        costumeImage.sprite = costume.GetIconSprite();
        lockObject.SetActive(!costume.IsUnlocked);
        wornObject.SetActive(isWorn);
    }

    public void onPressed()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.SkinPanel.wearCostume(myCostume);
    }
}
