/*
 * Keeps the in-memory hero roster. Init reads the "hero" configuration file into a HeroDatabase
 * and builds one Hero per entry. It then waits for PlayFab title data and marks heroes switched
 * off there as unavailable. The GetHero lookups return the result of Clone with metadata applied,
 * while GetHeroTemplate hands out the pooled entry itself. The next-ID helper takes the list's
 * first and last entries as the ID range.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroPool :  Singleton<HeroPool>
{
    public List<Hero> heros;
    HeroDatabase heroDatabase;

    protected HeroPool () {}

    /// <summary>
    /// A coroutine: heros is filled before the wait, but availability is only applied once PlayFab
    /// title data has at least one entry.
    /// </summary>
    public System.Collections.IEnumerator Init()
    {
        LoadHeroDatabase();
        
        string availableHerosString = string.Empty;
        Dictionary<string, bool> availableHeros = new Dictionary<string, bool>(8);

        heros = new List<Hero>();
        for (int i = 0; i < heroDatabase.pool.Count; i++)
        {
            HeroData data = heroDatabase.pool[i];
            Hero hero = new Hero(data.name);
            hero.LoadData(data);
            heros.Add(hero);
        }

        // check from playfab whether the hero is available or not
        yield return new WaitUntil(() => Singleton<PlayFabManager>.Instance.playfabTitleData.Count > 0 );

        if (Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue("AvailableHeros", out availableHerosString))
        {
            availableHeros = PlayFab.Json.JsonWrapper.DeserializeObject<Dictionary<string, bool>>(availableHerosString);
        }

        for (int i = 0; i < heros.Count; i++)
        {
            Hero hero = heros[i];
            bool available = true;
            // The JSON maps hero ID strings to flags, so {"3": false} disables hero 3. IDs that
            // are absent or set to true keep the value LoadData gave them.
            if (availableHeros.TryGetValue(hero.ID.ToString(), out available) && !available)
            {
                hero.available = false;
            }
        }
    }

    public void LoadHeroDatabase()
    {
        // Needs GlobalGameController to exist already. A null result is only logged, and Init
        // needs a non-null database to read pool from.
        var c = Singleton<GlobalGameController>.Instance.m_Configuration;
        string heroData = c.GetConfigurationFile("hero");
        this.heroDatabase = JsonIO.Deserialization<HeroDatabase>(heroData);

        if (heroDatabase == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
            Debug.LogError("Failed to load hero database at path: " + HeroDatabase.path);

        if (heroDatabase == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
            Debug.LogError("Failed to load hero attribute upgrade database at path: " + HeroAttributeUpgradeDatabase.path);
    }

    public void SaveHeroDatabase()
    {
        if (heroDatabase != null)
            JsonIO.ExportObjectToJsonFile(heroDatabase, HeroDatabase.path, true);
    }

    /// <summary>
    /// Destroys any object the hero already has, then parents the new one under the pool at local
    /// origin. Returns null for a null hero.
    /// </summary>
    public GameObject InstantiateHero(Hero hero)
    {
        if (hero != null)
        {
            if (hero.MyGameObject != null)
                GameObject.Destroy(hero.MyGameObject);

            hero.InstantiateGameObject();

            hero.MyGameObject.transform.SetParent(transform);
            hero.MyGameObject.transform.localPosition = Vector3.zero;
            return hero.MyGameObject;
        }
        return null;
    }

    public Hero GetHero(HeroMetaData meta)
    {
        if (heros == null) 
        {
            return null;
        }
        
        int createId = meta.id;
        // A negative ID is looked up by its absolute value, so -7 finds template 7. The meta
        // handed to InitFromMetaData is not changed and still carries -7.
        if (createId < 0) 
        {
            createId = Mathf.Abs(createId); //for duplicated hero from npc
        }

        for (int i = 0; i < heros.Count; i++)
        {
            if (heros[i].ID.Equals(createId))
            {
                Hero heroClone = heros[i].Clone();
                heroClone.InitFromMetaData(meta);
                return heroClone;
            }
        }

        return null;
    }

    public Hero GetHero(int id)
    {
        if (heros == null)
        {
            return null;
        }
        
        if (id < 0) 
        {
            id = Mathf.Abs(id);
        }
        
        for (int i = 0; i < heros.Count; i++)
        {
            if (heros[i].ID == id)
            {
                Hero heroClone = heros[i].Clone();
                // Unlike the overload above, the metadata is built here from the absolute ID, with
                // 0 as the second value.
                heroClone.metaData = new HeroMetaData(id, 0);
                return heroClone;
            }
        }
        return null;
    }

    public Hero GetHeroTemplate(int id)
    {
        if (heros == null) 
        {
            return null;
        }
        for (int i = 0; i < heros.Count; i++)
        {
            if (heros[i].ID == id) 
            {
                // Returns the pooled entry itself rather than a clone. Negative IDs are not folded
                // here, so -7 finds nothing.
                return heros[i];
            }
        }
        return null;
    }

    public List<Hero> GetAllHeros()
    {
        return heros;
    }

    public List<Hero> GetAllHeros (System.Predicate<Hero> match) 
    {
        // heros is null until Init runs, so this throws before then; the same holds for HasHero
        // and HasAvailableHero.
        return heros.FindAll(match);
    }

    public bool HasHero(int id)
    {
        return heros.Find(h => h.ID == id) != null;
    }
    
    public bool HasAvailableHero (int id) 
    {
        return heros.Find(h => h.ID == id && h.IsAvailable) != null;
    }

    public int GetRandomAvailableHeroId () 
    {
        // Makes up to 100 random picks and returns 0 if none of them is available.
        for (int i = 100; i > 0; i--)
        {
            Hero randomHero = CustomMethods.GetRandomItemFromList<Hero>(heros);
            if (randomHero.IsAvailable)
            {
                return randomHero.ID;
            }
        }
        return 0;
    }

    public int GetNextAvailableHeroId (int id) 
    {
        for (int i = 100; i > 0; i--)
        {
            id++;
            // Walks IDs upward and wraps to the first entry's ID once past the last entry's. With
            // IDs 1 to 5 and hero 5 unavailable, input 4 tries 5, then wraps to 1. Gives up with 0
            // after 100 steps.
            if (id > heros[heros.Count - 1].ID)
            {
                id = heros[0].ID;
            }
            if (HasAvailableHero(id))
            {
                return id;
            }
        }
        return 0;
    }
}

[System.Serializable]
public class HeroAttributeUpgradeDatabase
{
    /// <summary>
    /// LoadHeroDatabase names this path in its second error message.
    /// </summary>
    public static string path = string.Format("Assets/Resources/Data/Hero/HeroAttributeUpgrade.json");

    [System.Serializable]
    public class Data
    {
        public CharacterAttributeName attribute;
        public float upgradeUnit;
    }

    public List<Data> dataList;
}

/// <summary>
/// The hero table, loaded by HeroPool from the "hero" configuration file.
/// </summary>
[System.Serializable]
public class HeroDatabase
{
    /// <summary>
    /// SaveHeroDatabase writes here, whereas loading goes through the "hero" configuration file.
    /// </summary>
    public static string path = "Assets/Resources/Data/Hero/HeroDatabase.json";

    public List<HeroData> pool = new List<HeroData>();
}
