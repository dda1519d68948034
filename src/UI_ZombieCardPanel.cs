using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The large view of one zombie card of the laboratory.
/// </summary>
public class UI_ZombieCardPanel : UI_Panel
{
    public Image cardImage;

    public ZombieData zombieData;
    public int tier;

    public void initPanel(ZombieData _zombieData, int _tier)
    {
        zombieData = _zombieData;
        tier = _tier;
        Sprite cardSprite;
        if (Singleton<GlobalGameController>.Instance.spriteList_Map.dictionary.TryGetValue(zombieData.getZombieCardStructure(tier).iconPath, out cardSprite))
        {
            cardImage.sprite = cardSprite;
        }
    }

    /// <summary>
    /// Raises the card one level when its kills have reached the next level; whether it can rise
    /// again is checked against the threshold after that.
    /// </summary>
    public void upgrade()
    {
        ZombieCardMetaData zcmd = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getZombieCardMetaData(zombieData.name, tier);
        if (zcmd == null || !zcmd.canUpgrade)
        {
            return;
        }
        zcmd.cardLevel++;
        zcmd.canUpgrade = false;
        zcmd.increaseKillCount(0, zombieData.getKillsPerUpgrade(tier));
        SingleInstance<MapCanvas>.Instance.LaboratoryPanel.updateZombieCardPanel();
        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountLaboratoryDots();
    }
}
