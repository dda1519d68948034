/*
 * Serializable container for the list of serialized skill data, with a static path for its JSON
 * asset file.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SkillDatabase
{
    public static string path = "Assets/Resources/" + string.Format("Data/Hero/Skills.json", new object[0]);
    public List<SkillMetaData.SerializedData> skillData;
    public SkillDatabase()
    {
        this.skillData = new List<SkillMetaData.SerializedData>();
    }
}
