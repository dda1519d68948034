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
}
