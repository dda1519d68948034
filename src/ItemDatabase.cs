using System;
using System.Collections.Generic;
using ZombieRollerz;

/// <summary>
/// The item table ItemPool builds its items from when the store catalog is out of reach (offline).
/// </summary>
[Serializable]
public class ItemDatabase
{
    public static string path = "Assets/Resources/Data/Item/ItemDatabase.json";

    public List<SerializedItemData> items = new List<SerializedItemData>();
}
