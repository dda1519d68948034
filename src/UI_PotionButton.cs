using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

/// <summary>
/// One XP potion on the hero panel: its icon and how many the player owns; pressing it feeds the
/// potion to the hero shown.
/// </summary>
public class UI_PotionButton : MonoBehaviour
{
    public Image potionImage;
    public Text potionAmount;

    private XpPotion myPotion;

    public void setPotion(XpPotion potion)
    {
        myPotion = potion;
        potionImage.sprite = potion.GetIconSprite();
        updateAmount();
    }

    public void updateAmount()
    {
        ItemMetaData owned = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(item => item.id.Equals(myPotion.ItemId));
        potionAmount.text = "x" + (owned != null ? owned.amount : 0);
    }

    public void OnPotionButtonPressed()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.OnXPButtonPressed(this, myPotion);
    }
}
