/*
 * Base hero icon. SetOwner shows the hero's portrait over a background tinted by the hero's
 * element. A zombie hero the current player doesn't know yet gets a placeholder head sprite
 * instead of its portrait.
 */
#pragma warning disable CS0649
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UIHeroIcon : MonoBehaviour, IHasOwner<Hero>
{
    public Image background;
    public Image icon;
    public Hero owner
    {
        get;
        set;
    }

    public virtual void SetOwner(Hero _owner)
    {
        // A null owner leaves the previous owner and visuals unchanged.
        if (_owner != null)
        {
            owner = _owner;
            
            bool knowZombie = Singleton<GlobalGameController>.Instance.CurrentPlayer.KnowZombie(owner.Name, owner.Tier);
            
            icon.sprite = knowZombie || !owner.IsZombie
                ? owner.Icon
                : Singleton<GlobalGameAssetManager>.Instance.GetSpriteByPath("Sprite/GDC_UI/UI_menu_zombie_head_unknown");
            
            background.color = ElementColor.GetElementColor(owner.Element);
        }
    }

    public Hero GetOwner()
    {
        return owner;
    }
}
