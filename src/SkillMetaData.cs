/*
 * Wraps one skill's serialized record and exposes its identity, element, rarity and level limits.
 * Display name, per-level descriptions and hint come from TextDatabase's skill strings, matched by
 * className against ID, with placeholder text when no entry matches. The class also instantiates
 * the skill's prefab from Resources and configures its SkillLogic, loads and caches the icon,
 * decides which heroes may use the skill, and converts levels into tiers of five.
 */
using UnityEngine;

public class SkillMetaData : ILevelable
{
    public const string PREFAB_PREFIX = "Prefabs/Skills/";

	[System.Serializable]
	public class SerializedData
		{
			public string id;
            public Genre genre;
            public Rarity rarity;
            public ElementType element;
		    public int heroId;
            public string iconName;
            public bool isHidden;
            /// <summary>
            /// MaxLevel never reports below 5, so only values above 5 take effect.
            /// </summary>
            public int maxLevel = 5;
        }
    [System.Serializable]
    public class SkillString
    {
        
        public string className;
        public string name;
        public string description_1;
        public string description_2;
        public string description_3;
        public string description_4;
        public string description_5;
        public string description_6;
        public string description_7;
        public string description_8;
        public string description_9;
        public string description_10;
        public string hint;
    }
    [System.Serializable]
    public class ProgressData
    {
        /// <summary>
        /// Static fields, shared by every ProgressData.
        /// </summary>
        public static bool IsNewChanged = false;
        public static System.Collections.Generic.List<string> changedIDs = new System.Collections.Generic.List<string>();
        public string id;
        public int level;
        public bool isNew = true;
    }
    
    
    
	private const int minLevel = 1;
	SerializedData serializedData;
	Sprite icon;
    protected int level = 1;
    /// <summary>
    /// Levels per tier, used by CurrentTier and MaxTier.
    /// </summary>
    public const int SKILLLEVEL_RANGE_ONETIER = 5;

    // INSTANCIATION
    public SkillMetaData(SerializedData data)
    {
        serializedData = data;
    }


    // GETTERS & SETTERS
    public ElementType Element
    {
        get { return serializedData.element; }
    }

	public Rarity SkillRarity
	{
		get{ return serializedData.rarity; }
	}

    public string ID
    {
        get { return serializedData == null ? string.Empty : serializedData.id; }
    }
    public Genre SkillGenre
    {
        get
        {
            // With no record, the genre reads as ballModifier.
            return serializedData == null ? Genre.ballModifier : serializedData.genre;
        }
    }

    public virtual string DisplayName
    {
        get
        {
            int i;
            
            // Linear search on every access; the first entry whose className equals ID supplies
            // the name.
            i = Singleton<TextDatabase>.Instance.uielementData.skillStrings.FindIndex(
                s => s.className == this.ID);

            if (i > -1)
            {
                return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].name;
            }
            return "Skill DisplayName Placeholder";
        }
        
    }

    public virtual string Description(int level)
    {
        int i;
        i = Singleton<TextDatabase>.Instance.uielementData.skillStrings.FindIndex(
                    s => s.className == this.ID);
        
           if (i > -1)
        {
            // Levels 1 to 10 map to description_1 through description_10; any other level, or a
            // missing entry, gives the placeholder.
            switch (level)
            {
               
                case 1:

                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_1;



                case 2:
                    
                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_2;

                        
                            
              case 3:
                    
                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_3;
                            
                case 4:

                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_4;

                            
                case 5:

                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_5;

                
                case 6:
                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_6;
                                    
                case 7:

                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_7;
                
                case 8:
                                
                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_8;


                case 9:
                                
                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_9;


                case 10:
                    return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].description_10;

                    
                }
            return "Skill Description Placeholder";
        }
            return "Skill Description Placeholder";
        }
    


    public virtual string Hint
    {
        get {
            
        int i;
            i = Singleton<TextDatabase>.Instance.uielementData.skillStrings.FindIndex(
                s => s.className == this.ID);

            if (i > -1)
            {
                return Singleton<TextDatabase>.Instance.uielementData.skillStrings[i].hint;
            }
            return "Skill Hint Placeholder";
        }
    }

    public bool IsHidden
    {
        get { return serializedData.isHidden; }
    }

    /// <summary>
    /// The resource path is PREFAB_PREFIX plus the skill id, and the method returns null when no
    /// such prefab exists. The instantiated object must carry a SkillLogic.
    /// </summary>
    public SkillLogic InstantiateSkillLogic(Transform parent, int level)
    {
        
        var prefab = Resources.Load<GameObject>(PREFAB_PREFIX + serializedData.id);
        
        if (prefab == null)
        {
            return null;
        }
        
        var go = Object.Instantiate(prefab, parent);
        prefab = null;
        if (go != null)
        {
            var SkillLogic = go.GetComponent<SkillLogic>();
            // SkillMeta is assigned before Level so the level is clamped against this skill's
            // MaxLevel and not the default 5.
            SkillLogic.SkillMeta = this;
            SkillLogic.Level = level;
            SkillLogic.transform.localPosition = Vector3.zero;
            SkillLogic.transform.localRotation = Quaternion.identity;
            return SkillLogic;
        }
        return null;
    }

    public virtual Sprite Icon
	{
		get {
			// Tries Resources under Sprites/ first, then GlobalGameController.GetIcon; the result
			// stays cached until ClearIconReference.
			if (serializedData != null && icon == null)
				icon = Resources.Load<Sprite>("Sprites/"+serializedData.iconName);
			if (icon == null)
                icon = Singleton<GlobalGameController>.Instance.GetIcon(serializedData.iconName);
			return icon;
		}
	}
    public void ClearIconReference()
    {
        icon = null;
    }

    /// <summary>
    /// Hero ID 10000 is always rejected. A skill bound to a hero matches only that hero's
    /// AbsoluteID; otherwise it matches heroes of the same element, and element None matches no
    /// one.
    /// </summary>
    public bool IsValidForHero(Hero hero)
    {
        if (hero.ID == 10000)
            return false;
        
        if (serializedData.heroId > 0)
            return serializedData.heroId == hero.AbsoluteID;
        return serializedData.element != ElementType.None && serializedData.element == hero.Element;
    }

    /// <summary>
    /// Same rules, except the given id is compared directly with heroId.
    /// </summary>
    public bool IsValidForHero(int id, ElementType elem)
    {
        if (id == 10000)
            return false;

        if (serializedData.heroId > 0)
            return serializedData.heroId == id;
        return serializedData.element != ElementType.None && serializedData.element == elem;
    }

    public Hero getAssociatedHero()
    {
        // Prefers the player's own hero with that ID and otherwise takes it from HeroPool.
        Hero box = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros.Find(h => h.ID == serializedData.heroId);
        if (box != null)
            return box;
        return Singleton<HeroPool>.Instance.GetHero(serializedData.heroId);
    }

    public bool IsAvailable()
    {
        // False for skills not bound to a hero; otherwise reports the pooled hero's availability.
        return serializedData.heroId > 0 && Singleton<HeroPool>.Instance.GetHero(serializedData.heroId).IsAvailable;
    }

    // ILevelable
    public virtual int Level
    {
        get { return level; }
        set { level = Mathf.Clamp(value, minLevel, MaxLevel); }
    }

    public int MaxLevel
    {
        get
        {
            if (serializedData == null)
            {
                return 0;
            }
            // A stored maxLevel of 3 still gives 5, while 12 gives 12.
            var max = Mathf.Max(5, serializedData.maxLevel);
            return max;
        }
    }

    /// <summary>
    /// Rounds up, so levels 1 to 5 are tier 1 and 6 to 10 are tier 2; a MaxLevel of 12 makes
    /// MaxTier 3.
    /// </summary>
    public int CurrentTier { get { return Mathf.CeilToInt((float)level / SKILLLEVEL_RANGE_ONETIER); } }
    public int MaxTier { get { return Mathf.CeilToInt((float)MaxLevel / SKILLLEVEL_RANGE_ONETIER); } }

    public enum Genre
    {
        ballModifier,
        ultimate,
        passive,
        unknown = 100,
    }

    public enum Rarity
	{
        Unknown = -1,
		normal,
		epic,
        legendary
	}
	
	/// <summary>
	/// The copy shares the same SerializedData record and carries over only the level, clamped
	/// against that record's MaxLevel; the icon cache is not copied.
	/// </summary>
	public SkillMetaData Clone()
	{
		var c = new SkillMetaData(serializedData);
		c.Level = this.level;
		return c;
	}
}
