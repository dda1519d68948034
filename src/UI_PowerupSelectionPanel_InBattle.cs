using UnityEngine;

/// <summary>
/// The powerup choice offered during a battle.
/// </summary>
public class UI_PowerupSelectionPanel_InBattle : MonoBehaviour
{
}
