using UnityEngine;

/// <summary>
/// A chest on the stage that the player opens by tapping it; the polar bear tutorial points at it.
/// </summary>
public class ClickablelChestLogic : MonoBehaviour
{
}
