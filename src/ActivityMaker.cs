/*
 * Loads, merges and saves activity databases that are stored as single-line JSON under
 * Assets/Resources. Each Load*Database method sets exactly one loaded flag and then calls
 * LoadActivityDatabase, which also reloads hero and zombie data and looks up the MAP and SHARED
 * sprite lists. The matching Save*Database method writes activityList back only when its own flag
 * is set, so edits go to the file they were read from. LoadAll instead merges all four files into
 * one list and sets only loadedMultiple, so no Save method writes after it. StringCompressor is a
 * separate gzip-plus-Base64 helper.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using FullSerializer;

public class ActivityMaker : MonoBehaviour
{
    #region Fields
    public ActivityDatabase activityDatabase;
    public HeroDatabase heroDatabase;
    public ZombieDatabase zombDatabase;

    /// <summary>
    /// The list that is edited and written back; after a single-file load it is the same list
    /// object as activityDatabase.pool.
    /// </summary>
    [HideInInspector]
    public List<EventActivity> activityList = new List<EventActivity>();
    public List<HeroData> heroList = new List<HeroData>();
    public List<ZombieData> zombList = new List<ZombieData>();

    public SpriteReferenceList srl_map;
    public SpriteReferenceList srl_shared;
    public UnityEngine.Sprite iconPathSprite;
    private ConfigurationDataRaw m_Configuration;
    /// <summary>
    /// Compared with a file's character count on load and save; exceeding it only turns the log
    /// into an error, and nothing is blocked.
    /// </summary>
    public const int TitleDataMaxByteSize = 20000;

    /// <summary>
    /// Each Load*Database method and LoadAll leave exactly one of these true; the Save methods test
    /// them to decide whether a file may be overwritten.
    /// </summary>
    public bool loadedPermanent = false;
    public bool loadedEvent = false;
    public bool loadedSeasonal = false;
    public bool loadedSeasonal2 = false;
    public bool loadedMultiple = false;

    public string tempHist_EventID;
    public string tempHist_RuleID;
    public List<string> activityIDHistory = new List<string>();
    public List<string> ruleIDHistory = new List<string>();

    /// <summary>
    /// Permanent file path, equal to ActivityDatabase.path.
    /// </summary>
    private string pathPermanent = String.Format("{0}Data/Activities/ActivityDatabase.json", "Assets/Resources/");
    private string pathSeasonal = String.Format("{0}Data/Activities/ActivityDatabaseSeasonal.json", "Assets/Resources/");
    private string pathEvent = String.Format("{0}Data/Activities/ActivityDatabaseEvent.json", "Assets/Resources/");
    private string pathSeasonal2 = String.Format("{0}Data/Activities/ActivityDatabaseSeasonal2.json", "Assets/Resources/");
    #endregion
    #region Load/Save
    /// <summary>
    /// heroList refers to the deserialized pool list itself, so changes to one show in the other.
    /// </summary>
    public void LoadHeroDatabase()
    {
        heroDatabase = JsonIO.LoadAndDeserialization<HeroDatabase>(HeroDatabase.path);
        heroList = heroDatabase.pool;
    }

    public void LoadZombDatabase()
    {
        zombDatabase = JsonIO.LoadAndDeserialization<ZombieDatabase>(ZombieDatabase .path);
        zombList = zombDatabase.pool;
    }

    /// <summary>
    /// Flags are set before loading so that only SavePermanentDatabase can write afterwards.
    /// </summary>
    public void LoadPermanentDatabase()
    {
        loadedPermanent = true;
        loadedEvent = false;
        loadedSeasonal = false;
        loadedSeasonal2 = false;
        loadedMultiple = false;
        LoadActivityDatabase(pathPermanent, "Permanent");
    }

    public void LoadSeasonalDatabase()
    {
        loadedPermanent = false;
        loadedEvent = false;
        loadedSeasonal = true;
        loadedSeasonal2 = false;
        loadedMultiple = false;
        LoadActivityDatabase(pathSeasonal, "Seasonal");
    }

    public void LoadEventDatabase()
    {
        loadedPermanent = false;
        loadedEvent = true;
        loadedSeasonal = false;
        loadedSeasonal2 = false;
        loadedMultiple = false;
        LoadActivityDatabase(pathEvent, "Event");
    }

    public void LoadSeasonal2Database()
    {
        loadedPermanent = false;
        loadedEvent = false;
        loadedSeasonal = false;
        loadedSeasonal2 = true;
        loadedMultiple = false;
        LoadActivityDatabase(pathSeasonal2, "Seasonal2");
    }

    /// <summary>
    /// This guard keeps activityList from being written into the permanent file when it came from
    /// another file or from LoadAll.
    /// </summary>
    public void SavePermanentDatabase()
    {
        if (loadedPermanent) { SaveActivityDatabase(pathPermanent, "Permanent"); }
    }

    public void SaveSeasonalDatabase()
    {
        if (loadedSeasonal) { SaveActivityDatabase(pathSeasonal, "Seasonal"); }
    }

    public void SaveEventDatabase()
    {
        if (loadedEvent) { SaveActivityDatabase(pathEvent, "Event"); }
    }

    public void SaveSeasonal2Database()
    {
        if (loadedSeasonal2) { SaveActivityDatabase(pathSeasonal2, "Seasonal2"); }
    }

    /// <summary>
    /// Loads the permanent file, then appends the seasonal, seasonal2 and event activities in that
    /// order. Because activityList is the permanent database's pool object, the appended items also
    /// end up in activityDatabase.pool. Every Save method is disabled afterwards.
    /// </summary>
    public void LoadAll()
    {
        LoadHeroDatabase();
        LoadZombDatabase();
        loadedPermanent = false;
        loadedEvent = false;
        loadedSeasonal = false;
        loadedSeasonal2 = false;
        loadedMultiple = true;
        // This needs active scene objects named MAP and SHARED; GameObject.Find returns null
        // otherwise and the GetComponent call then throws.
        srl_map = GameObject.Find("MAP").GetComponent<SpriteReferenceList>();
        srl_shared = GameObject.Find("SHARED").GetComponent<SpriteReferenceList>();
        StreamReader reader = new StreamReader(pathPermanent);
        // Only the first line is read, because SaveActivityDatabase writes the compressed JSON
        // with a single WriteLine.
        string dataAsJson = reader.ReadLine();
        fsData data = fsJsonParser.Parse(dataAsJson);
        object deserialized = null;
        fsSerializer serializer = new fsSerializer();
        fsResult result = serializer.TryDeserialize(data, typeof(ActivityDatabase), ref deserialized);
        // Throws if deserialization failed or produced warnings, which stops the merge at this
        // file.
        result.AssertSuccessWithoutWarnings();

        activityDatabase = deserialized as ActivityDatabase;
        reader.Close();
        // Later Add calls grow this same list rather than a copy.
        activityList = activityDatabase.pool;
        // load seasonal activities
        reader = new StreamReader(pathSeasonal);
        dataAsJson = reader.ReadLine();
        data = fsJsonParser.Parse(dataAsJson);
        deserialized = null;
        serializer = new fsSerializer();
        fsResult result2 = serializer.TryDeserialize(data, typeof(ActivityDatabase), ref deserialized);
        result2.AssertSuccessWithoutWarnings();

        ActivityDatabase activityDatabaseS = deserialized as ActivityDatabase;
        reader.Close();
        // Activities keep their file order, and no duplicate check is made, so an activity present
        // in two files appears twice.
        foreach (EventActivity ea in activityDatabaseS.pool)
        {
            activityList.Add(ea);
        }
        reader = new StreamReader(pathSeasonal2);
        dataAsJson = reader.ReadLine();
        data = fsJsonParser.Parse(dataAsJson);
        deserialized = null;
        serializer = new fsSerializer();
        fsResult result3 = serializer.TryDeserialize(data, typeof(ActivityDatabase), ref deserialized);
        result3.AssertSuccessWithoutWarnings();
        ActivityDatabase activityDatabaseS2 = deserialized as ActivityDatabase;
        reader.Close();
        foreach (EventActivity ea in activityDatabaseS2.pool)
        {
            activityList.Add(ea);
        }

        reader = new StreamReader(pathEvent);
        dataAsJson = reader.ReadLine();
        data = fsJsonParser.Parse(dataAsJson);
        deserialized = null;
        serializer = new fsSerializer();
        // These are the same steps as for the other files, chained into one statement.
        serializer.TryDeserialize(data, typeof(ActivityDatabase), ref deserialized).AssertSuccessWithoutWarnings();
        ActivityDatabase activityDatabaseE = deserialized as ActivityDatabase;
        reader.Close();
        foreach (EventActivity ea in activityDatabaseE.pool)
        {
            activityList.Add(ea);
        }
    }

    /// <summary>
    /// tempType only labels the log messages. Callers set the loaded flags first; this method
    /// leaves them untouched.
    /// </summary>
    public void LoadActivityDatabase(string path, string tempType)
    {
        LoadHeroDatabase();
        LoadZombDatabase();
        srl_map = GameObject.Find("MAP").GetComponent<SpriteReferenceList>();
        srl_shared = GameObject.Find("SHARED").GetComponent<SpriteReferenceList>();

        StreamReader reader = new StreamReader(path);
        string dataAsJson = reader.ReadLine();

        // Multiplying by 2 and dividing by 2.0 leaves the character count as a float: a
        // 15000-character line gives 15000, which is under the 20000 limit.
        float tempByteCount = (float)dataAsJson.Length * 2 / 2.0f;
        if (tempByteCount > TitleDataMaxByteSize)
        {
            if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Loading {2} Activity Database with OverLimit ByteCount:{0}/{1}", tempByteCount, TitleDataMaxByteSize, tempType);
            }   
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogFormat("Loading {2} Activity Database with ByteCount:{0}/{1}", tempByteCount, TitleDataMaxByteSize, tempType);
            }  
        }

        fsData data = fsJsonParser.Parse(dataAsJson);
        object deserialized = null;
        fsSerializer serializer = new fsSerializer();
        serializer.TryDeserialize(data, typeof(ActivityDatabase), ref deserialized).AssertSuccessWithoutWarnings();
        activityDatabase = deserialized as ActivityDatabase;
        reader.Close();

        // The as-cast yields null when the deserialized object is not an ActivityDatabase.
        if (activityDatabase == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Failed to load activity database at path: " + path);
            }
        }
        // activityList now shares its list object with activityDatabase.pool.
        activityList = activityDatabase.pool;
    }

    /// <summary>
    /// Builds a fresh wrapper around activityList, serializes it to compressed JSON and overwrites
    /// the file at path with one line. The size check only changes which log is written.
    /// </summary>
    public void SaveActivityDatabase(string path, string tempType)
    {
        activityDatabase = new ActivityDatabase();
        if (activityDatabase != null)
        {
            activityDatabase.pool = activityList;
            fsData data;
            fsSerializer serializer = new fsSerializer();
            fsResult result = serializer.TrySerialize(typeof(ActivityDatabase), activityDatabase, out data);
            result.AssertSuccessWithoutWarnings();
            StreamWriter writer = new StreamWriter(path);

            // Compressed JSON has no line breaks, so the single ReadLine in the load methods reads
            // the whole file back.
            string tempDataString = fsJsonPrinter.CompressedJson(data);
            float tempByteCount = (float)tempDataString.Length * 2 / 2.0f;
            if(tempByteCount > TitleDataMaxByteSize)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogErrorFormat("Saving {2} Activity Database with OverLimit ByteCount:{0}/{1}", tempByteCount, TitleDataMaxByteSize, tempType);
                }
            }
            else
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogFormat("Saving {2} Activity Database with ByteCount:{0}/{1}", tempByteCount, TitleDataMaxByteSize, tempType);
                }
            }
            writer.WriteLine(tempDataString);
            writer.Close();
        }
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    private string GetDataFilePathOnCurrentDevice(string path)
    {
        string protocol = "file://";

        return path;
    }

    /// <summary>
    /// Creates a WWW request for localPath and stores its text under name in m_Configuration.files.
    /// </summary>
    private void LoadAsset(string name, string url, string localPath)
    {
        WWW www = new WWW(localPath);

        float loadingTime = Time.time;

        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {

        }
        else if (string.IsNullOrEmpty(www.text))
        {

        }

        m_Configuration.files.Add(name, www.text);
    }
    #endregion

    /// <summary>
    /// Encodes text as a 4-byte original-length prefix followed by gzip data, all in Base64;
    /// DecompressString reads that same layout back.
    /// </summary>
    internal static class StringCompressor
    {
        public static string CompressString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            var memoryStream = new MemoryStream();
            // leaveOpen true keeps memoryStream usable after the gzip stream is disposed, and that
            // disposal flushes the last gzip block before the length is read.
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(bytes, 0, bytes.Length);
            }

            memoryStream.Position = 0;

            var compressedData = new byte[memoryStream.Length];
            memoryStream.Read(compressedData, 0, compressedData.Length);

            // Bytes 0 to 3 hold the uncompressed UTF-8 length from BitConverter, in machine byte
            // order, and the gzip data follows from byte 4. Example: 10 bytes of text that
            // compress to 30 bytes give a 34-byte buffer and 48 Base64 characters.
            var gZipBuffer = new byte[compressedData.Length + 4];
            Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(bytes.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
        }

        public static string DecompressString(string compressedText)
        {
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);
            using (var memoryStream = new MemoryStream())
            {
                // The length prefix sizes the output buffer exactly.
                int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                var buffer = new byte[dataLength];

                // Rewinds so the gzip stream reads from the start of the copied data.
                memoryStream.Position = 0;
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    // Read is repeated until the buffer is full or the stream ends.
                    int total = 0, read = 0;
                    while (total < buffer.Length && (read = gZipStream.Read(buffer, total, buffer.Length - total)) > 0) { total += read; }
                }

                // If the stream ends early, the unfilled bytes stay zero and decode as NUL
                // characters.
                return Encoding.UTF8.GetString(buffer);
            }
        }
    }
}
