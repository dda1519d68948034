using UnityEngine;

/// <summary>
/// Shows the stars and wings the player has earned.
/// </summary>
public class UI_StarsAndWingDisplay : MonoBehaviour
{
}
