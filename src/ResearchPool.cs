/*
 * Builds a lookup of research definitions by type and answers upgrade queries against the player's
 * progress. Init must run before any query. It deserializes the "research" text held by
 * GlobalGameController, gives the current save a researchMetaData entry for each research type,
 * and fills researchDictionary. A research level n in the save unlocks the first n entries of that
 * type's upgradeList. getInteger and getFloat read the string paramValue of the highest unlocked
 * entry for an upgradeType and fall back to 0.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ResearchPool: Singleton<ResearchPool> 
{
    //---member variables---
    private ResearchDatabase researchDatabase = null;

    public List<ResearchData> researchs;

    public Dictionary<researchType, ResearchData> researchDictionary;
    //---construction and initialisation---
    protected ResearchPool()
    {
       
    }

    public void Init()
    {
        LoadResearchDatabase();
        // If loading failed, researchDatabase is null and this copy throws before the dictionary
        // is built.
        researchs = new List<ResearchData>(researchDatabase.pool);

        researchDictionary = new Dictionary<researchType, ResearchData>();

        // Places this object's transform at (999, 999, 999).
        this.transform.position = Vector3.one * 999;

        foreach (var rData in researchs)
        {
            //Initialize save
            var rDataSave = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(r => r.rType == rData.rType);
            // A type with no save entry gets one at level 0, marked new, with amount 0. Later
            // getResearchLevel calls then find an entry for every type in the database.
            if(rDataSave == null)
            {
                var newrData = new researchMetaData();
                newrData.cardLevel = 0;
                newrData.isNew = true;
                newrData.rAmount = 0;
                newrData.rType = rData.rType;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Add(newrData);
            }

            // Dictionary.Add throws if the database lists the same rType twice.
            researchDictionary.Add(rData.rType, rData);
        }

        // Once Init returns, researchs is empty, so every lookup goes through researchDictionary.
        researchs.Clear();
    }

    //---methods---

    public List<upgradeType> getUpgrades(researchType rType)
    {
        List<upgradeType> upgrades = new List<upgradeType>();

        // The indexer throws for a type that is not in the dictionary, so the null check only
        // catches a null stored value.
        var rData = researchDictionary[rType];

        if (rData != null)
        {
            // For example, level 2 returns the paramEnum of entries 0 and 1, repeats included. A
            // level above the array length throws.
            var upgradeCount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getResearchLevel(rType);
            for (int i = 0; i < upgradeCount; i++)
            {
                upgrades.Add(rData.upgradeList[i].paramEnum);
            }
        }
        return upgrades;
    }

    public ConditionUpgrade[] getConditionUpgradeArray(researchType rType)
    {
        // Returns the stored array whatever the level.
        return researchDictionary[rType].upgradeList;
    }

    public List<ConditionUpgrade> getConditionUpgradeList(researchType rType)
    {
        List<ConditionUpgrade> conditionUpgradeList = new List<ConditionUpgrade>();

        ResearchData rData;

        // Before Init this returns an empty list.
        if(researchDictionary!=null)
             rData = researchDictionary[rType];
        else return conditionUpgradeList;

        if (rData != null)
        {
            var upgradeCount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getResearchLevel(rType);
            // Walks the unlocked entries from the highest down and keeps the first one seen for
            // each paramEnum, so each type appears once with its latest value. For example, level
            // 3 with [A=1, B=5, A=2] gives [A=2, B=5].
            for (int i = upgradeCount - 1; i >= 0; i--)
            {
                if (conditionUpgradeList.Find(cu => cu.paramEnum == rData.upgradeList[i].paramEnum) == null)
                {
                    conditionUpgradeList.Add(rData.upgradeList[i]);
                }
            }
        }

        return conditionUpgradeList;
    }

    public ConditionUpgrade getConditionUpgrade(researchType rType, upgradeType uType)
    { 
        List<ConditionUpgrade> upgradeList = getConditionUpgradeList(rType);

        foreach (ConditionUpgrade upgrade in upgradeList)
        {
            if (upgrade.paramEnum == uType)
            {
                return upgrade;
            }
        }

        // Null means the type has no unlocked entry at the current level.
        return null;
    }

    public int getInteger(researchType rType, upgradeType uType)
    {
        // Unavailable research returns 0 whatever its level.
        if(!isAvailable(rType))
        {
            return 0;
        }

        int result = 0;

        var upgrade = getConditionUpgrade(rType, uType);
        if (upgrade != null)
        {
            // Uses the current culture; text that does not parse gives 0.
            if (int.TryParse(upgrade.paramValue, out result))
            {
                return result;
            }
        }
        return 0;
    }

    /// <summary>
    /// Same fallbacks as getInteger, with 0f. Parsing uses the invariant culture.
    /// </summary>
    public float getFloat(researchType rType, upgradeType uType)
    {
        if (!isAvailable(rType))
        {
            return 0f;
        }

        float result = 0f;

        var upgrade = getConditionUpgrade(rType, uType);
        if (upgrade != null)
        {
            // With the invariant culture, "1,000.5" parses as 1000.5 on any device.
            if (float.TryParse(upgrade.paramValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
        }

        return 0f;
    }

    public ResearchData getData(researchType rType)
    {
        return researchDictionary[rType];
    }

    public bool isAvailable(researchType rType)
    {
        // False before Init; after Init an unknown type throws from the indexer.
        return (researchDictionary!=null && researchDictionary[rType].isAvailable);
    }

    public void LoadResearchDatabase()
    {
        // Reads the text that GlobalGameController stores under "research".
        string file = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("research");

        researchDatabase = XMLIO.Deserialization<ResearchDatabase>(file);

        if (researchDatabase == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.RESEARCH, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Failed to load research database at path: " + ResearchDatabase.path);
            }
        }
    }

    /// <summary>
    /// Writes the database as it was deserialized. Nothing is written when loading failed.
    /// </summary>
    public void SaveResearchDatabase()
    {
        if (researchDatabase != null)
        {
            XMLIO.Export<ResearchDatabase>(researchDatabase, ResearchDatabase.path);
        }
    }
}
