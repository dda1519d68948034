/*
 * Filters debug messages by genre and degree against thresholds read once from a JSON text
 * resource. CanDisplayLog loads the thresholds on first use through Initialize, then compares the
 * caller's degree with the configured minimum for that genre. LogError logs only when that check
 * passes, and outside debug builds nothing passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PlayFab;
using PlayFab.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class DebugLogUtility
{
    private const string CONFIG_FILE_RESOURCE_PATH = "Data/Global/DebugLog";
    /// <summary>
    /// Minimum degree per genre; a genre absent from the config never shows, at any degree.
    /// </summary>
    private static Dictionary<LogGenre, Degree> degreeDictionary = null;
    private static bool initialized = false;

    public enum Degree
    {
        LOW = 10,
        MEDIUM = 20,
        HIGH = 30,
        HIGHEST = 99,
    }

    public enum LogGenre
    {
        SYSTEM = 0,
        PLAYFAB = 1,
        IAP = 2,
        PLAYER = 3,
        MAP = 4,
        GAMEPLAY = 5,
        UI = 11,
        AUDIO = 12,
        QUEST = 20,
        ANALYTIC = 21,
        RESEARCH = 22,
        STATISTIC = 23,
        DIALOG = 30,
        TUTORIAL = 31,
        EDITOR = 90,
        TEST = 100,
    }

    /// <summary>
    /// Expects a JSON object mapping genre names to degree names. Pairs where either side fails
    /// TryParseEnum are skipped, and a repeated genre keeps the last value. Any exception,
    /// including a missing resource, leaves initialized false, so the next call tries again.
    /// </summary>
    private static void Initialize()
    {
        if (initialized)
        {
            return;
        }

        try
        {
            TextAsset textData = Resources.Load<TextAsset>(CONFIG_FILE_RESOURCE_PATH);
            var rawData = textData.text;

            PlayFab.Json.JsonObject json = JsonWrapper.DeserializeObject<JsonObject>(rawData);

            degreeDictionary = new Dictionary<LogGenre, Degree>(json.Count);

            foreach (KeyValuePair<string, object> couple in json)
            {

                string layoutID = couple.Key;
                string implicitConfigs = couple.Value.ToString();

                LogGenre refLayout = LogGenre.TEST;
                Degree refDegree = Degree.LOW;


                if (EnumExtensions.TryParseEnum(LogGenre.TEST, layoutID, out refLayout) && EnumExtensions.TryParseEnum(Degree.LOW, implicitConfigs, out refDegree))
                {
                    degreeDictionary[refLayout] = refDegree;
                }
            }

            initialized = true;
        }
        catch
        {
            Debug.LogErrorFormat("Failed to initialize the debug log utility.");
        }
    }

    /// <summary>
    /// Without a degree, a message shows whenever its genre is configured at all.
    /// </summary>
    public static bool CanDisplayLog(LogGenre genre, Degree degree = Degree.HIGHEST)
    {

        if (!Debug.isDebugBuild)
            return false;

        if (!initialized)
        {
            Initialize();
        }

        if (!initialized)
        {
            return false;
        }

        bool is_valid = false;

        Degree release_degree = Degree.LOW;

        // A message passes when its degree is at or above the genre's threshold: with PLAYFAB set
        // to MEDIUM (20), HIGH (30) shows and LOW (10) does not.
        if (degreeDictionary.TryGetValue(genre, out release_degree) && degree >= release_degree)
        {
            is_valid = true;
        }

        return is_valid;

    }

    /// <summary>
    /// Logs the message as an error when its genre and degree pass CanDisplayLog.
    /// </summary>
    public static void LogError(LogGenre genre, Degree degree, string message)
    {
        if (CanDisplayLog(genre, degree))
            Debug.LogError(message);
    }
}
