/*
 * Serializes as an XML ResearchDatabase root element whose list appears as Pool, holding one
 * Research element per entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("ResearchDatabase")]
public class ResearchDatabase
{
    [XmlArray("Pool")]
    [XmlArrayItem("Research")]
    public List<ResearchData> pool = new List<ResearchData>();
    /// <summary>
    /// Format with no arguments returns the path text unchanged.
    /// </summary>
    public static string path = string.Format("Assets/Resources/Data/Research/ResearchDatabase.xml", new object[0]);
    public ResearchDatabase()
    {
        this.pool = new List<ResearchData>();
    }
}
