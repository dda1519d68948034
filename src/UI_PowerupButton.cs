using UnityEngine;

/// <summary>
/// A button that opens a powerup.
/// </summary>
public class UI_PowerupButton : MonoBehaviour
{
}
