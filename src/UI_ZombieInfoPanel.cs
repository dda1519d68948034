using UnityEngine;

/// <summary>
/// The description of a zombie.
/// </summary>
public class UI_ZombieInfoPanel : MonoBehaviour
{
}
