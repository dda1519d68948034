using UnityEngine;

/// <summary>
/// The view of a hero the player does not own yet.
/// </summary>
public class UI_UnknownHeroPanel : MonoBehaviour
{
}
