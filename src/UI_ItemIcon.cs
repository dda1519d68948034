using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets its Image to the icon of the pool item whose id matches itemID; the current sprite is kept
/// when there is no match or no icon.
/// </summary>
public class UI_ItemIcon : MonoBehaviour 
{
	/// <summary>
	/// The item identifier. We will look for this item in the item pool to get the sprite accodingly
	/// 
	/// </summary>
	public string itemID;

	Image image;
	void Awake()
	{
		image = GetComponent<Image>();
	}

	/// <summary>
	/// Runs in Start rather than Awake so the item pool is filled first, as long as the pool loads
	/// in its own Awake.
	/// </summary>
	void Start () 
	{
		ZombieRollerz.Item item = Singleton<ItemPool>.Instance.items.Find
        (
            delegate(ZombieRollerz.Item it)
            {
              return  it.ItemId.Equals(itemID);
            }
        );
		if(item != null)
		{
			Sprite sprite = item.GetIconSprite();
			if(sprite != null)
			{
				image.sprite = sprite;
			}
		}
    }
}
