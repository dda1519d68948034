/*
 * Fills one loot tile from a reward, a saved inventory entry, a currency balance or a bare icon
 * with tooltip. Each setItem overload turns its input into an Item and a Reward and passes them to
 * show, which sets the icon, the amount text and the tooltip. Later calls like setItemAmount,
 * updateInventoryItem and DoubleLootAnim change only the stored reward amount and its text.
 */
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

/// <summary>
/// One loot tile: the icon and amount of a reward, an inventory stack or a currency, with its name
/// and description in the tooltip.
/// </summary>
public class UI_LootTemplate : MonoBehaviour
{
    public Image bgImage;
    public Image lootImage;
    public Text lootAmount;
    public GameObject randomIcon;

    public bool isInventoryItem;

    public Item MyItem { get; private set; }
    public Reward MyReward { get; private set; }
    public int heroID { get; private set; }
    public string Name { get; private set; }
    public bool IsRandomItem { get; private set; }
    public bool IsRandomSuperDustItem { get; set; }

    public bool IsHero
    {
        get { return MyItem is HeroItem; }
    }

    public bool IsCostume
    {
        get { return MyItem is Costume; }
    }

    public string Description
    {
        get { return GetComponent<UI_TooltipHandler>().tooltipText; }
    }

    public void setItem(Reward reward)
    {
        // Tests the reward type's enum name. Any type whose name begins with "random" marks the
        // tile as a random item.
        IsRandomItem = reward.myRewardType.ToString().StartsWith("random");
        show(Singleton<ItemPool>.Instance.RewardToItem(reward), reward);
    }

    public void setItem(ItemMetaData imd)
    {
        Reward reward = Singleton<ItemPool>.Instance.ItemIdToReward(imd.id);
        // The reward made from the id carries its own amount, which is replaced by the count the
        // player holds in this entry.
        reward.amount = imd.amount;
        show(Singleton<ItemPool>.Instance.ItemIdToItem(imd.id), reward);
    }

    /// <summary>
    /// A currency, with the amount the player holds.
    /// </summary>
    public void setItem(ItemType type)
    {
        int amount;
        // When the bank has no entry for the currency, TryGetValue leaves amount at 0 and the tile
        // shows no amount text.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank.TryGetValue(type, out amount);
        show(Singleton<ItemPool>.Instance.CurrencyItem(type), new Reward(type, amount));
    }

    public void setIconAndTooltipOnly(Sprite icon, string tooltip, bool isRandomItem = false)
    {
        IsRandomItem = isRandomItem;
        // Passes amount 0, so the amount text is cleared. MyItem and MyReward keep whatever they
        // held before.
        setIconAndTooltipOnly(icon, tooltip, 0);
    }

    public void setIconAndTooltipOnly(Sprite icon, string tooltip, int amount)
    {
        lootImage.sprite = icon;
        lootAmount.text = amount > 0 ? "x" + amount : string.Empty;
        Name = tooltip;
        setToolTipText(tooltip);
    }

    public void setToolTipText(string text)
    {
        GetComponent<UI_TooltipHandler>().tooltipText = text;
    }

    public void setItemAmount(int amount, bool showX = true)
    {
        // Reads the reward, changes its amount and stores it back. The stored amount then matches
        // the text that createItems and DoubleLootAnim later use.
        Reward reward = MyReward;
        reward.amount = amount;
        MyReward = reward;
        lootAmount.text = showX ? "x" + amount : amount.ToString();
    }

    /// <summary>
    /// Refreshes the amount of an inventory tile from what the player holds now.
    /// </summary>
    public void updateInventoryItem()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        int amount = 0;
        if (MyReward.isCurrency)
        {
            player.bank.TryGetValue(MyReward.myRewardType, out amount);
        }
        else
        {
            // Non-currency tiles look the item up by id in the player's items. When the player no
            // longer holds it, the amount falls back to 0 and the text reads "x0".
            ItemMetaData imd = player.items.Find(i => i.id == MyItem.ItemId);
            if (imd != null)
            {
                amount = imd.amount;
            }
        }
        setItemAmount(amount);
    }

    /// <summary>
    /// Sends the reward flying from this tile to its counter on the map.
    /// </summary>
    public void createItems()
    {
        SingleInstance<MapCanvas>.Instance.FXValueAdder.createAmount(MyReward.myRewardType, MyReward.amount, transform.position);
    }

    /// <summary>
    /// Shows the amount doubled, with a pop.
    /// </summary>
    public void DoubleLootAnim()
    {
        // Doubles the stored amount as well as the text, so 5 becomes "x10", and a second call
        // would give "x20".
        setItemAmount(MyReward.amount * 2);
        UISpritePop pop = GetComponent<UISpritePop>();
        if (pop != null)
        {
            pop.Pop();
        }
    }

    private void show(Item item, Reward reward)
    {
        MyItem = item;
        MyReward = reward;
        // Tiles that are not heroes get 0 as their hero id.
        heroID = item is HeroItem ? ((HeroItem)item).heroID : 0;
        Name = item != null ? item.GetDisplayName() : string.Empty;
        lootImage.sprite = item != null ? item.GetIconSprite() : null;
        // An amount of 3 shows "x3". Zero or a negative amount leaves the text empty.
        lootAmount.text = reward.amount > 0 ? "x" + reward.amount : string.Empty;
        // With no item, the name is empty and the icon cleared, but the previous tooltip text
        // stays.
        if (item != null)
        {
            setToolTipText(item.GetDescription);
        }
    }
}
