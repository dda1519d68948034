using System.Collections.Generic;

/// <summary>
/// The raw text of the game's configuration files, by name ("global", "hero", "zombie", ...), as
/// GlobalGameController.LoadDataFile reads them from the shipped resources.
/// </summary>
public class ConfigurationDataRaw
{
    public Dictionary<string, string> files = new Dictionary<string, string>();

    /// <summary>
    /// The file's text, or null when no file of that name was loaded.
    /// </summary>
    public string GetConfigurationFile(string name)
    {
        string file;
        files.TryGetValue(name, out file);
        return file;
    }
}
