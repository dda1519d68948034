using System;
using System.Collections.Generic;

/// <summary>
/// The map's level points with their star rating data, as the economy sheet import updates and
/// saves them.
/// </summary>
[Serializable]
public class MapLevelDataList
{
    public static string path = "Assets/Resources/Data/Level/MapLevelData.json";

    public List<LevelPointMetaData> levelMetaDataList = new List<LevelPointMetaData>();

    public void Save()
    {
        JsonIO.ExportObjectToJsonFile(this, path, true);
    }
}
