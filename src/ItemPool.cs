using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using ZombieRollerz;

/// <summary>
/// Every item of the game as a typed Item: built from the store catalog when online, from the
/// shipped item table offline. Also turns rewards into the items that stand for them.
/// </summary>
public class ItemPool : Singleton<ItemPool>
{
    public List<Item> items = new List<Item>();
    public bool initialized;

    protected ItemPool() {}

    public IEnumerator Init()
    {
        initialized = false;
        items = new List<Item>();
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            string file = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("item");
            ItemDatabase database = string.IsNullOrEmpty(file) ? null : JsonIO.Deserialization<ItemDatabase>(file);
            if (database != null)
                foreach (SerializedItemData data in database.items)
                    Add(CreateItem(data.itemClass, data.itemType, data.customData), data.itemID, data.displayName, data.description, data.imageUrl, data.customData);
        }
        else
        {
            yield return new WaitUntil(() => Singleton<PlayFabManager>.Instance.catalogItems != null && Singleton<PlayFabManager>.Instance.catalogItems.Catalog != null);
            foreach (CatalogItem catalogItem in Singleton<PlayFabManager>.Instance.catalogItems.Catalog)
            {
                Item item = CreateItem(null, null, catalogItem.CustomData);
                item.VirtualCurrencyPrices = catalogItem.VirtualCurrencyPrices;
                item.RealCurrencyPrices = catalogItem.RealCurrencyPrices;
                item.Tags = catalogItem.Tags;
                item.Consumable = catalogItem.Consumable;
                item.Container = catalogItem.Container;
                item.Bundle = catalogItem.Bundle;
                item.CanBecomeCharacter = catalogItem.CanBecomeCharacter;
                item.IsStackable = catalogItem.IsStackable;
                item.IsTradable = catalogItem.IsTradable;
                Add(item, catalogItem.ItemId, catalogItem.DisplayName, catalogItem.Description, catalogItem.ItemImageUrl, catalogItem.CustomData);
            }
        }
        initialized = true;
    }

    private void Add(Item item, string id, string displayName, string description, string imageUrl, string customData)
    {
        item.ItemId = id;
        item.DisplayName = displayName;
        item.Description = description;
        item.ItemImageUrl = imageUrl;
        item.CustomData = customData;
        item.Init();
        items.Add(item);
    }

    /// <summary>
    /// An instance of the item class an item table entry (or a catalog item's custom data
    /// "itemClass") names, or else of the class of its item type (custom data "type").
    /// </summary>
    private static Item CreateItem(string itemClass, string itemType, string customData)
    {
        if (string.IsNullOrEmpty(itemClass) && !string.IsNullOrEmpty(customData))
            PlayFabManager.deserializeString(customData).TryGetValue("itemClass", out itemClass);
        Type classType = string.IsNullOrEmpty(itemClass) ? null : Type.GetType(itemClass);
        if (classType != null && typeof(Item).IsAssignableFrom(classType) && !classType.IsAbstract)
            return (Item)Activator.CreateInstance(classType);

        if (string.IsNullOrEmpty(itemType) && !string.IsNullOrEmpty(customData))
            PlayFabManager.deserializeString(customData).TryGetValue("type", out itemType);
        ItemType type = ItemType.none;
        if (itemType != null)
            EnumExtensions.TryParseEnum<ItemType>(type, itemType, out type);
        switch (type)
        {
            case ItemType.soulStone: return new SoulStone();
            case ItemType.powerupStone: return new PowerupStone();
            case ItemType.xpPotion: return new XpPotion();
            case ItemType.costume: return new Costume();
            case ItemType.gacha: return new GachaItem();
            case ItemType.GachaTicket: return new GachaTicket();
            case ItemType.SuperDust: return new SuperDust();
            case ItemType.HeroCharacter: return new HeroItem();
            case ItemType.Powerup: return new PowerupItem();
            default: return new Currency();
        }
    }

    public List<Costume> CostumeList
    {
        get
        {
            List<Costume> costumes = new List<Costume>();
            foreach (Item item in items)
                if (item is Costume costume)
                    costumes.Add(costume);
            return costumes;
        }
    }

    public Item ItemIdToItem(string itemId)
    {
        return items.Find(item => item.ItemId == itemId);
    }

    /// <summary>
    /// The item that stands for a currency type (the first item of that type).
    /// </summary>
    public Item CurrencyItem(ItemType type)
    {
        return items.Find(item => item.Type == type);
    }

    /// <summary>
    /// One of the item, as a reward with the parameters its type uses.
    /// </summary>
    public Reward ItemIdToReward(string itemId)
    {
        Item item = ItemIdToItem(itemId);
        if (item == null)
            return Reward.None;
        if (item is SoulStone soulStone)
            return new Reward(ItemType.soulStone, 1, soulStone.heroID.ToString());
        if (item is PowerupStone stone)
            return new Reward(ItemType.powerupStone, 1, stone.genre.ToString(), stone.tier.ToString());
        if (item is SuperDust dust)
            return new Reward(ItemType.SuperDust, 1, dust.Element.ToString(), ((int)dust.Rarity).ToString());
        return new Reward(item.Type, 1);
    }

    /// <summary>
    /// The item a reward gives: matched on the hero id of a soul stone, the genre and tier of a
    /// power-up stone, the element and rarity of super dust; else the first item of the type.
    /// </summary>
    public Item RewardToItem(Reward reward)
    {
        switch (reward.myRewardType)
        {
            case ItemType.soulStone:
                return items.Find(item => item is SoulStone s && s.heroID.ToString() == reward.param_1);
            case ItemType.powerupStone:
                return items.Find(item => item is PowerupStone p && p.genre.ToString() == reward.param_1 && p.tier.ToString() == reward.param_2);
            case ItemType.SuperDust:
                return items.Find(item => item is SuperDust d && d.Element.ToString() == reward.param_1 && ((int)d.Rarity).ToString() == reward.param_2);
            default:
                return CurrencyItem(reward.myRewardType);
        }
    }

    /// <summary>
    /// The soul stone of a random available hero (of the star in param when it is a number).
    /// </summary>
    public Item RandomHeroStone(string param)
    {
        return RandomSoulStone(param, hero => hero.IsAvailable, Singleton<HeroPool>.Instance.GetAllHeros());
    }

    /// <summary>
    /// The soul stone of a random hero the player owns.
    /// </summary>
    public Item RandomHeroStone_Owned(string param)
    {
        return RandomSoulStone(param, hero => !hero.IsBorrowed, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros);
    }

    /// <summary>
    /// The soul stone of a random owned hero below its top tier; null when there is none.
    /// </summary>
    public Item RandomHeroStone_Upgradeable(string param)
    {
        return RandomSoulStone(param, hero => !hero.IsBorrowed && hero.Tier < hero.MaxTier, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros);
    }

    private Item RandomSoulStone(string param, Predicate<Hero> match, List<Hero> heros)
    {
        int star;
        bool byStar = int.TryParse(param, out star);
        List<Item> stones = items.FindAll(item => item is SoulStone s && heros != null && heros.Exists(h => h.ID == s.heroID && match(h) && (!byStar || h.Star == star)));
        return stones.Count > 0 ? stones[UnityEngine.Random.Range(0, stones.Count)] : null;
    }

    /// <summary>
    /// A random power-up stone with a tier from lowerTier to upperTier.
    /// </summary>
    public Item randomPUStone(int lowerTier, int upperTier)
    {
        List<Item> stones = items.FindAll(item => item is PowerupStone p && p.tier >= lowerTier && p.tier <= upperTier);
        return stones.Count > 0 ? stones[UnityEngine.Random.Range(0, stones.Count)] : null;
    }
}
