using System;

/// <summary>
/// One equipped skill slot of a hero: the skill id and its level. Stored in HeroMetaData.skills as
/// "id@level", the same slot form the catalog's "skills" custom data uses.
/// </summary>
[Serializable]
public struct HeroSkilData
{
    /// <summary>
    /// The empty slot: an empty id, level 0.
    /// </summary>
    public static readonly HeroSkilData None = new HeroSkilData { id = string.Empty };

    public string id;
    public int level;

    /// <summary>
    /// Reads "id@level". A missing or unreadable level gives 0.
    /// </summary>
    public void LoadFromStringData(string data)
    {
        string[] cols = data.Split('@');
        id = cols[0];
        level = 0;
        if (cols.Length > 1)
            int.TryParse(cols[1], out level);
    }

    /// <summary>
    /// An empty slot gives an empty string, which LoadFromStringData's callers read as None.
    /// </summary>
    public string ToStringData()
    {
        if (string.IsNullOrEmpty(id))
            return string.Empty;
        return id + "@" + level;
    }
}
