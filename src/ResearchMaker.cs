/*
 * Loads the list of research entries from an XML database and writes it back to the same path. In
 * play mode the local file at ResearchDatabase.path is read into a new ConfigurationDataRaw under
 * the key "research", and that text is then deserialized. Outside play mode XMLIO.Load reads the
 * path directly. Saving puts researchs back into the database before exporting it.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

public class ResearchMaker : SingleInstance<ResearchMaker>
{
    public int debugTestLevel;

    public List<ResearchData> researchs;

    private ResearchDatabase researchDatabase = null;

    private ConfigurationDataRaw m_Configuration = null;

    public void LoadResearchDatabase()
    {
        if (Application.isPlaying)
        {
            // A new store is created on every load, before LoadAsset adds its "research" entry.
            m_Configuration = new ConfigurationDataRaw();

            string url = "https://files.example/StreamingAssets/Research/ResearchDatabase.xml";

            LoadAsset("research", url, GetDataFilePathOnCurrentDevice(ResearchDatabase.path));

            string file = m_Configuration.GetConfigurationFile("research");

            researchDatabase = XMLIO.Deserialization<ResearchDatabase>(file);
        }
        else
        {
            researchDatabase = XMLIO.Load<ResearchDatabase>(ResearchDatabase.path);
        }

        // A failed load is only logged, and researchs then becomes null below.
        if (researchDatabase == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.RESEARCH, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Failed to load research database at path: " + ResearchDatabase.path);
            }
        }
        else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.RESEARCH, DebugLogUtility.Degree.LOW))
        {
            Debug.LogFormat("Loaded file: {0}", ResearchDatabase.path);
        }

        // researchs refers to the loaded pool list itself, so edits to it change
        // researchDatabase.pool.
        researchs = researchDatabase != null ? researchDatabase.pool : null;
    }

    public void SaveResearchDatabase()
    {
        if (researchDatabase != null)
        {
            researchDatabase.pool = researchs;
            XMLIO.Export<ResearchDatabase>(researchDatabase, ResearchDatabase.path);
        }
        else
        {
            // If nothing was loaded, a new database is created so that the current researchs list
            // can still be exported.
            researchDatabase = new ResearchDatabase();
            researchDatabase.pool = researchs;
            XMLIO.Export<ResearchDatabase>(researchDatabase, ResearchDatabase.path);
        }
    }

    /// <summary>
    /// Returns the path unchanged.
    /// </summary>
    private string GetDataFilePathOnCurrentDevice(string path)
    {
        return path;
    }

    private void LoadAsset(string name, string url, string localPath)
    {
        // The text is read in full from the local file before it is stored.
        string fileText = System.IO.File.Exists(localPath) ? System.IO.File.ReadAllText(localPath) : string.Empty;

        // A missing local file is stored as an empty string under the given name.
        m_Configuration.files.Add(name, fileText);
    }

}
