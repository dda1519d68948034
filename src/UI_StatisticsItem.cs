using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One statistic on the profile screen: its name and value, and the tracked value it shows (null
/// for one that is not tracked).
/// </summary>
public class UI_StatisticsItem : MonoBehaviour
{
    public Text statNameText;
    public Text statValueText;
    public Statistics.trackValue stat;
}
