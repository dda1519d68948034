using UnityEngine;

/// <summary>
/// One level objective on the battle result page.
/// </summary>
public class UIPostbattlelevelObjectiveItem : MonoBehaviour
{
}
