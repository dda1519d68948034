/*
 * Tracks the powerup instances spawned in battle and creates new ones by genre. It looks up a
 * cached prefab first and otherwise loads the prefab named in the serialized genre table from
 * Resources. It also answers queries over the player's saved powerup data, such as the highest
 * unlocked level and whether a hero in the current sequence carries a given powerup. The prefab
 * cache is cleared when BattleController raises its quit event, which the manager listens to only
 * while enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroPowerUpManager : MonoBehaviour
{
    [System.Serializable]
    public struct PowerupPrefabReference
    {
        public PowerUp.Genre genre;
        public string prefabPath;
    }

    public List<PowerupPrefabReference> powerUpPrefabs;

    private List<PowerUp> loadedPrefabList;
    private List<PowerUp> existedPowerup;
    private int gatheredPowerupInBattle;

    public int GatheredPowerupInBattle
    {
        get
        {
            return gatheredPowerupInBattle;
        }
    }

    public bool AllPowerupReachedMax
    {
        get
        {
            return true;
        }
    }

    public List<PowerupMetaData> powerupList
    {
        get
        {
            // Returns the save's own list, so changes made through it change the current player's
            // save data.
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData;
        }
    }

    private void OnEnable()
    {
        BattleController.OnBattleQuit += GameController_OnBattleQuit;
    }

    private void OnDisable()
    {
        BattleController.OnBattleQuit -= GameController_OnBattleQuit;
    }

    private void Awake()
    {
        // loadedPrefabList starts with capacity 4 and is emptied when the battle quits;
        // GetPowerupPrefab reads it without a null check.
        existedPowerup = new List<PowerUp>();
        gatheredPowerupInBattle = 0;
        loadedPrefabList = new List<PowerUp>(4);
    }

    public void PushPowerupToList(PowerUp powerup)
    {
        // Keeps each instance at most once.
        if (!existedPowerup.Contains(powerup))
        {
            existedPowerup.Add(powerup);
        }
    }

    public void RemovePowerupFromList(PowerUp powerup)
    {
        for (int i = 0; i < existedPowerup.Count; i++)
        {
            if (existedPowerup[i] == powerup)
            {
                existedPowerup.Remove(powerup);
            }
        }
    }

    private GameObject GetPowerupPrefab(PowerUp.Genre genre)
    {        
        // Cached prefabs are matched by the genre in their PowerUp attributes.
        int temp = loadedPrefabList.FindIndex((PowerUp pu) => pu.MyAttributes.genre == genre);
        if (temp >= 0)
        {
            return loadedPrefabList[temp].gameObject;
        }
        int otherTemp = powerUpPrefabs.FindIndex((PowerupPrefabReference pu) => pu.genre == genre);
        if (otherTemp >= 0)
        {
            // Paths are relative to Prefabs/Items under a Resources folder. Resources.Load yields
            // null when nothing is found there, and GetPowerupInstance treats that as no prefab.
            string prefabPath = string.Format("Prefabs/Items/{0}", powerUpPrefabs[otherTemp].prefabPath);
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            return prefab;
        }
        return null;
    }

    public PowerUp GetPowerupInstance(PowerUp.Genre genre)
    {
        GameObject prefab = GetPowerupPrefab(genre);
        if (prefab != null)
        {
            GameObject pu = Instantiate(prefab);
            PowerUp myPu = pu.GetComponent<PowerUp>();
            // Registers the new instance in the tracked list.
            PushPowerupToList(myPu);
            return myPu;
        }
        return null;
    }

    public void ClearAllPowerup()
    {
        loadedPrefabList.Clear();
    }

    //  Whether the powerup is in any one of our current heros loadout
    public bool IsPowerupUsedByCurrentHeros(PowerupMetaData pmd)
    {
        for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; i++)
        {
            HeroLogic hl = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[i].MyGameObject.GetComponent<HeroLogic>();
            // Matches only heroes that currently hold a powerup and whose powerupData equals the
            // given entry.
            if (hl.MyPowerup != null && hl.powerupData == pmd)
            {
                return true;
            }
        }
        return false;
    }

    public static int GetMaxTierOfAllUnlockedPowerup()
    {
        // Returns the highest level across all saved powerups. For example, levels 2, 5 and 3 give
        // 5, and an empty save list gives -1.
        int tier = -1;
        foreach (PowerupMetaData pd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData)
        {
            if (pd.level > tier)
            {
                tier = pd.level;
            }
        }
        return tier;
    }

    public static int GetMaxTierOfUnlockedPowerup(PowerUp.Genre genre)
    {
        int tier = -1;
        foreach (var pd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData)
        {
            if (pd.genre == genre)
            {
                if (pd.level > tier)
                {
                    tier = pd.level;
                }
                // Stops at the first entry of the genre, so the result is that entry's level, or
                // -1 when no entry matches.
                break;
            }
        }
        return tier;
    }

    private void GameController_OnBattleQuit()
    {
        ClearAllPowerup();
    }
}
