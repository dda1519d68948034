using UnityEngine;

/// <summary>
/// The powerup card view of the overlay canvas.
/// </summary>
public class UI_PowerupCardPanel : MonoBehaviour
{
}
