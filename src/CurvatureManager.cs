using UnityEngine;

/// <summary>
/// The camera effect that bends the map's world; the hero showcase turns it off while it plays.
/// </summary>
public class CurvatureManager : MonoBehaviour
{
}
