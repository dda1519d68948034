/*
 * Wraps a PlayFab catalog item with a parsed CustomData dictionary, an item type, localized text
 * and an icon lookup. Init must run first because it fills the dictionary and type from
 * CustomData. The name and description getters then try the custom data key, then the text
 * database entry for the item ID, then the catalog's own field. Items sort by a fixed rank per
 * type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.ClientModels;

namespace ZombieRollerz
{
	public abstract class Item : CatalogItem
	{
		protected ItemType type;
		protected Dictionary<string, string> customDataDictionary;

		public ItemType Type
		{
			get { return type; }
			set { type = value; }
		}

		public virtual void Init()
		{
			// With no CustomData the dictionary stays null and type keeps its value; the getters
			// check for that null.
			if (string.IsNullOrEmpty(CustomData))
				return;

			customDataDictionary = PlayFabManager.deserializeString(CustomData);

			string type_value;
			if (customDataDictionary.TryGetValue("type", out type_value))
				EnumExtensions.TryParseEnum<ItemType>(type, type_value, out type);
		}

		//Return display name
		public virtual string GetDisplayName()
		{
			string return_name = string.Empty;
			if (customDataDictionary != null && customDataDictionary.TryGetValue(Singleton<TextDatabase>.Instance.Key_ItemName, out return_name))
				return return_name;
			
			// Text database keys are the item ID plus "_n" for names and "_d" for descriptions.
			if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(ItemId + "_n", out return_name))
				return_name = DisplayName;

			return return_name;
		}

		public Sprite GetIconSprite()
		{
			if (string.IsNullOrEmpty(ItemImageUrl))
				return null;

			Sprite return_sprite = null;

			//hero sprite
			if (this is HeroItem || this is BadgeItem)
				return Resources.Load<Sprite>("Sprites/" + ItemImageUrl);

			//shared			//_map
			if (! Singleton<GlobalGameController>.Instance.spriteList_Shared.dictionary.TryGetValue(ItemImageUrl, out return_sprite))
				Singleton<GlobalGameController>.Instance.spriteList_Map.dictionary.TryGetValue(ItemImageUrl, out return_sprite);

			return return_sprite;
		}

		public virtual string GetDescription
		{
			get {
				string return_description = string.Empty;

				if (customDataDictionary != null && customDataDictionary.TryGetValue(Singleton<TextDatabase>.Instance.Key_ItemDescription, out return_description))
					return return_description;

				if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(ItemId + "_d", out return_description))
					return return_description;

				return Description;
			}
		}

		/// <summary>
		/// Compares the type.
		/// </summary>
		public int CompareTo(Item y)
		{
			// Compares the type ranks from getValue: gold (1) against gems (2) gives -1, so gold
			// sorts first.
			return CompareType(type, y.type);
		}

		public int CompareType(ItemType a, ItemType b)
		{
			int A = getValue(a);
			int B = getValue(b);

			if (A > B)
				return 1;
			else if (A < B)
				return -1;
			else
				return 0;
		}

		/*
		 * Returns the type of the item
		 */
		public ItemType getType()
		{
			return type;
		}

		/*
		 * Returns value of type of item
		 */
		public static int getValue(ItemType it)
		{
			// Types not listed rank 0, so they sort before gold.
			switch (it)
			{
				case ItemType.gold:
					return 1;
				case ItemType.gems:
					return 2;
				case ItemType.survivalTicket:
					return 3;
				case ItemType.weeklyTicket:
					return 4;
				case ItemType.vitality:
					return 5;
				case ItemType.realMoney:
					return 6;
				case ItemType.xpPotion:
					return 7;
				case ItemType.powerupStone:
					return 9;
				case ItemType.soulStone:
					return 10;
				case ItemType.badge:
					return 63;
				default:
					return 0;
			}
		}
	}

	/*
	 * Class to serialize variables of item class to be saved in CustomData dictionary
	 */
	[System.Serializable]
	public class SerializedItemData
	{
		public string itemClass;
		public string itemID;
		public string itemType;
		public string displayName;
		public string description;
		public string imageUrl;
        public string customData;

		/// <summary>
		/// Only the class, ID and type are set here; the other fields stay null until assigned.
		/// </summary>
		public SerializedItemData(string _class, string _id, string _type)
		{
			this.itemClass = _class;
			this.itemID = _id;
			this.itemType = _type;
		}
	}
}
