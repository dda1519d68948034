/*
 * Looks up the stored holder of a per-level record, such as firstKill, from title data fetched
 * through PlayFab. The data is stored as JSON under one key and grouped first by record type, then
 * by level, mode and difficulty. Every lookup parses the JSON again. Lookups return a PlayerRecord
 * whose info tells why no record was found or whether one exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelRecordsLogic
{
    public const string Key = "LevelRecords";
    public enum RecordType : int
    {
        none,
        firstKill,
    }
    /// <summary>
    /// Values below 100 are lookup failures and values from 100 upward mean a valid record, so
    /// NobodyYet is 100 and Somebody is 101.
    /// </summary>
    public enum RecordInfo : int
    {
        None, // we dont have the data yet
        NotInitialized,
        RecordTypeUnrecognized,
        NoRecordForThisLevel,

        // vaild records
        NobodyYet = 100,
        Somebody, 
    }
    [Serializable]
    public struct LevelRecord
    {
        public int levelID;
        public LevelMode mode;
        public LevelDifficulty dif;
        public PlayerRecord pRecord;
    }
    [Serializable]
    public struct LevelRecords
    {
        public RecordType type;
        public List<LevelRecord> records;
    }
    [Serializable]
    public struct LevelRecordsData
    {
        public bool isInitilized;
        public List<LevelRecords> data;
    }
    [Serializable]
    public struct PlayerRecord
    {
        public RecordInfo info;
        public string id;
        public string name;
        public string time;
    }
    

    public static LevelRecordsData Data
    {
        get
        {
            LevelRecordsData data = new LevelRecordsData();
            string tempDataString;

            // When the key is missing, the default struct is returned with isInitilized false and
            // data null, which GetPlayerRecord reports as NotInitialized.
            if (Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue(Key, out tempDataString))
            {
                data = JsonUtility.FromJson<LevelRecordsData>(tempDataString);
             
            }
            return data;
        }
    }
    
    public static PlayerRecord GetPlayerRecord(RecordType rType, int levelId, LevelMode mode, LevelDifficulty difficulty)
    {
        var data = LevelRecordsLogic.Data;
        if (data.isInitilized == false)
            return new PlayerRecord { info = RecordInfo.NotInitialized };

        var index = data.data.FindIndex(x => x.type == rType);
        if (index < 0)
            return new PlayerRecord { info = RecordInfo.RecordTypeUnrecognized };

        var tempLevelRecords = data.data[index];
        var tempList = tempLevelRecords.records;

        foreach(var entry in tempList)
        {
            // The first entry matching all three keys wins.
            if (entry.levelID == levelId && entry.mode == mode && entry.dif == difficulty)
            {
                return entry.pRecord;
            }
        }
        return new PlayerRecord { info = RecordInfo.NoRecordForThisLevel };
    }
    
}
