/*
 * An XML root that holds the quest pool, stored as a Pool element of Quest items at
 * Assets/Resources/Data/Quests/QuestDatabase.xml.
 */
using System.Xml.Serialization; 
using System.Collections.Generic;

[XmlRoot("QuestDatabase")]
public class QuestDatabase
{
    [XmlArray("Pool"), XmlArrayItem("Quest")]
    public List<Quest> pool = new List<Quest>();
    public static string path = string.Format("{0}Data/Quests/QuestDatabase.xml", "Assets/Resources/");

    public QuestDatabase() { pool = new List<Quest>(); }
}
