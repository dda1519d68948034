/*
 * Keeps the player's PlayFab title data in step with the local save by re-zipping chosen save
 * sections on a timer and uploading only those that changed. A map-load event starts the upload
 * coroutine, which waits for the game controller, then runs Initialize to read settings and seed
 * the last-known values from PlayFab's stored user data. Each pass compares fresh zips against
 * those values and sends all changed keys in one call. Keys that other code stamped within the
 * last few seconds are skipped. Entering battle from the prepare panel stops the loop until the
 * next map load.
 */
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AutoDataUploader : MonoBehaviour
{
    /// <summary>
    /// Seconds; a key stamped by other upload paths less than this long ago is not uploaded by this
    /// loop.
    /// </summary>
    private const int MIN_UPLOAD_INTERVAL = 5;

    private float uploadingInterval;
    private List<string> keysToUpload = new List<string>();
    /// <summary>
    /// Static so other code can stamp a key without a reference to this component; maps save key to
    /// the Time.time of its last outside upload.
    /// </summary>
    private static Dictionary<string, float> kvpUploadingTimeFromOtherFunctions = new Dictionary<string, float>(10);
    /// <summary>
    /// Starts as PlayFab's stored value and is then replaced by each zipped string; only keys
    /// present here are ever checked, so a key missing from UserData at initialization is never
    /// uploaded.
    /// </summary>
    private Dictionary<string, string> previousKeyValueDictionary = new Dictionary<string, string>();

    public AutoDataUploader()
    {
    }

    public static void UpdateAllKeysUploadingTimeFromOtherFunctions()
    {
        UpdateKeyUploadingTimeFromOtherFunctions("basic");
        UpdateKeyUploadingTimeFromOtherFunctions("items");
        UpdateKeyUploadingTimeFromOtherFunctions("map");
        UpdateKeyUploadingTimeFromOtherFunctions("hero");
        UpdateKeyUploadingTimeFromOtherFunctions("questBasic");
        UpdateKeyUploadingTimeFromOtherFunctions("questProgress");
        UpdateKeyUploadingTimeFromOtherFunctions("upgrades");
        UpdateKeyUploadingTimeFromOtherFunctions("zombie");
        UpdateKeyUploadingTimeFromOtherFunctions("tutorial");
    }

    public static void UpdateKeyUploadingTimeFromOtherFunctions(string key)
    {
        try
        {
            // The indexer adds or overwrites, so stamping the same key again just refreshes its
            // time.
            kvpUploadingTimeFromOtherFunctions[key] = Time.time;
        }
        catch
        {
        }
    }

    private void OnEnable()
    {
        MapManager.OnMapLoaded += MapManager_OnMapLoaded;
        MapCanvas.OnEnterBattleFromPrepareBattlePanel += MapCanvas_OnEnterBattleFromPrepareBattlePanel;
    }

    private void OnDisable()
    {
        MapManager.OnMapLoaded -= MapManager_OnMapLoaded;
        MapCanvas.OnEnterBattleFromPrepareBattlePanel -= MapCanvas_OnEnterBattleFromPrepareBattlePanel;
    }

    private bool Initialize()
    {
        GlobalSettings globalSetting = Singleton<GlobalGameController>.Instance.CurrentGlobalSetting;
        PlayFabManager playFabManager = Singleton<PlayFabManager>.Instance;

        if (!globalSetting.autoDataUploading_enabled)
        {
            // Disabling the component also runs OnDisable, which unsubscribes from map loads, so
            // the loop is not started again.
            enabled = false;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
                Debug.LogFormat("<color=red>[AUTO UPLOADER]</color> Auto Uploader is disabled.");
            return false;
        }

        uploadingInterval = globalSetting.autoDataUploading_interval;
        keysToUpload = globalSetting.autoDataUploading_keys;

        foreach (KeyValuePair<string, UserDataRecord> kvp in playFabManager.combinedPlayerInfo.UserData)
        {
            // The ContainsKey check lets a later map load call this again without throwing on keys
            // already seeded.
            if (keysToUpload.Contains(kvp.Key) && !previousKeyValueDictionary.ContainsKey(kvp.Key))
            {
                previousKeyValueDictionary.Add(kvp.Key, kvp.Value.Value);
            }
        }

        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
            Debug.LogFormat("<color=green>[AUTO UPLOADER]</color> Auto Uploader is initialized. It will upload some data every {0} sec in the map.", uploadingInterval);
        return true;
    }

    private IEnumerator AutoUploadingCoroutine()
    {
        // Initialize reads the game controller's settings, so it must not run before the
        // controller is ready.
        yield return new WaitUntil(() => GlobalGameController.initialized);

        if (!Initialize())
            yield break;
        var zipper = new PlayerSaveZipper();
        var playfabManager = Singleton<PlayFabManager>.Instance;
        // Built once, so the interval is fixed at initialization and the first pass happens a full
        // interval after the map loads.
        var waitForNextUploading = new WaitForSeconds(uploadingInterval);
        var pendingList = new Dictionary<string, string>(keysToUpload.Count);

        while (enabled)
        {
            yield return waitForNextUploading;

            pendingList.Clear();
            foreach (string key in keysToUpload)
            {
                string playFabData;
                string zippedData;
                if (previousKeyValueDictionary.TryGetValue(key, out playFabData) && GetZippedDataOfKey(key, zipper, out zippedData))
                {
                    float lastModifiedTime;
                    // Example: other code stamps "map" at time 100; a pass at 103 sees 3 < 5,
                    // skips the upload but stores the current zip, so a pass at 106 uploads only
                    // if the data has changed again.
                    if (kvpUploadingTimeFromOtherFunctions.TryGetValue(key, out lastModifiedTime) && (Time.time - lastModifiedTime) < MIN_UPLOAD_INTERVAL)
                    {
                        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
                            Debug.LogFormat("<color=yellow>[AUTO UPLOADER]</color> Auto Uploader can not upload key <{0}>. It has been uploaded from other methods.", key);
                        previousKeyValueDictionary[key] = zippedData;
                    }
                    else if (!playFabData.Equals(zippedData))
                    {
                        pendingList.Add(key, zippedData);
                        previousKeyValueDictionary[key] = zippedData;
                    }
                }
            }
            if (pendingList.Count > 0)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
                    Debug.LogFormat("<color=green>[AUTO UPLOADER]</color> Auto Uploader is uploading {0} data.", pendingList.Count);
                // One request carries every changed key of this pass.
                Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(pendingList);
            }
        }
    }

    private bool GetZippedDataOfKey(string key, PlayerSaveZipper zipper, out string zippedData)
    {
        zippedData = null;
        switch (key)
        {
            case "basic":
                zippedData = zipper.ZipBasicData();
                break;

            case "hero":
                zippedData = zipper.ZipHeroData();
                break;

            case "items":
                zippedData = zipper.ZipItemsData();
                break;

            case "map":
                zippedData = zipper.ZipMapData();
                break;

            case "questBasic":
                zippedData = zipper.ZipQuestBasicData();
                break;

            case "questProgress":
                zippedData = zipper.ZipQuestProgressData();
                break;

            case "tutorial":
                zippedData = zipper.ZipTutorialData();
                break;

            case "upgrades":
                zippedData = zipper.ZipUpData();
                break;

            case "zombie":
                zippedData = zipper.ZipZombieData();
                break;
        }
        // Keys without a case leave the value null, so they are skipped along with empty zips.
        return !string.IsNullOrEmpty(zippedData);
    }

    private void MapManager_OnMapLoaded(Map map)
    {
        StartCoroutine(AutoUploadingCoroutine());
    }

    private void MapCanvas_OnEnterBattleFromPrepareBattlePanel(LevelPoint levelPoint)
    {
        // Stops the upload loop for the battle; the next map load starts a new one.
        StopAllCoroutines();
    }
}
