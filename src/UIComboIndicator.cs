using UnityEngine;

/// <summary>
/// The combo count of the ball hit review.
/// </summary>
public class UIComboIndicator : MonoBehaviour
{
}
