using UnityEngine;

/// <summary>
/// The player survey of the overlay canvas.
/// </summary>
public class UI_Survey : MonoBehaviour
{
}
